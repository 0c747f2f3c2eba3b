using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coin and gem counters of the menus. The GiveRewarded* calls add the currency once the reward
/// lands (after the delay in seconds, at the earliest the next frame), play the reward burst of the
/// given source and redraw.
/// </summary>
public class CurrencyUI : MonoBehaviour
{
    private static CurrencyUI instance;

    [SerializeField]
    private GameObject bar;
    [SerializeField]
    private Text coinsText;
    [SerializeField]
    private Text gemsText;
    /// <summary>
    /// Reward bursts by source index (0 menu, 1 trophy, 2 match results); optional.
    /// </summary>
    [SerializeField]
    private ParticleSystem[] coinBursts = new ParticleSystem[0];
    [SerializeField]
    private ParticleSystem[] gemBursts = new ParticleSystem[0];

    private void Awake()
    {
        instance = this;
    }

    public static CurrencyUI Instance()
    {
        return instance;
    }

    public void UpdateUI()
    {
        coinsText.text = GameController.numCoins.ToString();
        gemsText.text = GameController.numGems.ToString();
    }

    public void Show(bool show)
    {
        bar.SetActive(show);
        if (show)
        {
            UpdateUI();
        }
    }

    public void GiveRewardedCoins(int amount, int source, float delay)
    {
        StartCoroutine(GiveAfter(amount, false, source, delay));
    }

    public void GiveRewardedGems(int amount, int source, float delay)
    {
        StartCoroutine(GiveAfter(amount, true, source, delay));
    }

    private IEnumerator GiveAfter(int amount, bool gems, int source, float delay)
    {
        yield return new WaitForSeconds(delay);
        Give(amount, gems, source);
    }

    private void Give(int amount, bool gems, int source)
    {
        ParticleSystem[] bursts = gems ? gemBursts : coinBursts;
        if (gems)
        {
            GameController.GetGems(amount);
        }
        else
        {
            GameController.GetCoins(amount);
        }
        GameController.Save();
        if (source < bursts.Length && bursts[source] != null)
        {
            bursts[source].Play();
        }
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
        UpdateUI();
    }
}
