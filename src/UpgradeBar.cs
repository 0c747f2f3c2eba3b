using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Upgrade shop: speed, armor, ammo and coin multiplier (index 0..3), each levelled 0..MaxLevel
/// with gems. price[level] is the gem cost of the next level.
/// </summary>
public class UpgradeBar : MonoBehaviour
{
    private const int MaxLevel = 5;

    public int[] price = new int[] { 10, 20, 40, 80, 160 };

    [SerializeField]
    private Text[] levelTexts = new Text[4];
    [SerializeField]
    private Text[] priceTexts = new Text[4];

    private void OnEnable()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        for (int i = 0; i < levelTexts.Length; i++)
        {
            int level = Level(i);
            levelTexts[i].text = string.Format("{0}/{1}", level, MaxLevel);
            priceTexts[i].text = level < MaxLevel ? price[level].ToString() : "--";
        }
    }

    /// <summary>
    /// Wired to the buy buttons with the upgrade's index. Fails with the error sound at the top
    /// level or without enough gems.
    /// </summary>
    public void Upgrade(int upgrade)
    {
        int level = Level(upgrade);
        if (level >= MaxLevel || GameController.numGems < price[level])
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            return;
        }

        GameController.GetGems(-price[level]);
        switch (upgrade)
        {
            case 0:
                GameController.UpgradeSpeed();
                break;
            case 1:
                GameController.UpgradeArmor();
                break;
            case 2:
                GameController.UpgradeAmmo();
                break;
            default:
                GameController.UpgradeCoinMult();
                break;
        }
        GameController.Save();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
        CurrencyUI.Instance().UpdateUI();
        UpdateUI();
    }

    private static int Level(int upgrade)
    {
        switch (upgrade)
        {
            case 0:
                return GameController.speedLevel;
            case 1:
                return GameController.armorLevel;
            case 2:
                return GameController.ammoLevel;
            default:
                return GameController.coinMultLevel;
        }
    }
}
