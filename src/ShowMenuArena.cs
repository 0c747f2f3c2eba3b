/*
 * Shows the menu arena whenever this object is enabled, if the arena singleton exists.
 */
using UnityEngine;

public class ShowMenuArena : MonoBehaviour {


    private void OnEnable() {
        if (MenuArena.Instance() != null) {
            MenuArena.Instance().Show();
        }
    }
}
