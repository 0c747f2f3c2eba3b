using UnityEngine;

/// <summary>
/// Character menu: the clothing panels, the soldier stand and the prize crate, with the coin bar
/// shown.
/// </summary>
public class MenuCharacter : Menu
{
    private const int CratePrice = 100;

    private static MenuCharacter instance;

    /// <summary>
    /// Shown over the crate button while the player has fewer coins than a crate costs.
    /// </summary>
    [SerializeField]
    private GameObject crateButtonGreyOut;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public static MenuCharacter Instance()
    {
        return instance;
    }

    public override void OpenMenu()
    {
        base.OpenMenu();
        // Step 1 of the menu tutorial points the player here; opening the menu completes it.
        if (GameController.menuTutorialStatus == 1)
        {
            GameController.IncrementMenuTutorialStatus();
        }
        CurrencyUI.Instance().Show(true);
        CheckCoins();
    }

    /// <summary>
    /// Redraws what depends on the coin count.
    /// </summary>
    public void CheckCoins()
    {
        CurrencyUI.Instance().UpdateUI();
        crateButtonGreyOut.SetActive(GameController.numCoins < CratePrice);
    }
}
