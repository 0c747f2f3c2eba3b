using UnityEngine;

/// <summary>
/// Settings screen. The remove-ads button hides once ads were bought off.
/// </summary>
public class SettingsMenu : Menu
{
    [SerializeField]
    private GameObject removeAdsButton;

    public override void OpenMenu()
    {
        base.OpenMenu();
        CheckNoAds();
    }

    public void CheckNoAds()
    {
        removeAdsButton.SetActive(AdController.noAds == 0);
    }
}
