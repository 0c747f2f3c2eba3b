/*
 * If server settings disallow team-based modes, enabling this button clicks it in code, which
 * forces the solo choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolosButton : MonoBehaviour {

    private void OnEnable() {
        if (!ServerSideSettings.CurrentSettings().allowTeamBasedModes) {
            GetComponent<Button>().onClick.Invoke();
        }
    }
}
