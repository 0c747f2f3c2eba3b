/*
 * On each enable, turns off the blue or purple button and shows its disabled overlay when
 * PrefabFactory reports no locked loot-box-eligible id in the uncommon or rare tier. While the
 * panel stays enabled, these states are not refreshed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PremiumPrizePanel : MonoBehaviour
{

    [SerializeField]
    private Button blueButton;
    [SerializeField]
    private GameObject blueDisabled;
    [SerializeField]
    private Button purpleButton;
    [SerializeField]
    private GameObject purpleDisabled;

    private void OnEnable()
    {
        if (!PrefabFactory.Instance().AnyBluesLocked())
        {
            blueButton.enabled = false;
            blueDisabled.SetActive(true);
        }
        else
        {
            blueButton.enabled = true;
            blueDisabled.SetActive(false);
        }

        if (!PrefabFactory.Instance().AnyPurplesLocked())
        {
            purpleButton.enabled = false;
            purpleDisabled.SetActive(true);
        }
        else
        {
            purpleButton.enabled = true;
            purpleDisabled.SetActive(false);
        }
    }
}
