using UnityEngine;

/// <summary>
/// Ads through the ad service: interstitials, rewarded videos whose reward is granted by RewardID
/// when the video completes, and the no-ads flag (PlayerPrefs "noAds").
/// </summary>
public class AdController : MonoBehaviour
{
    public enum RewardID
    {
        COINS_20,
        RE_SPIN,
        PRIZE_BOX_COINS
    }

    /// <summary>
    /// 1 once ads were bought off.
    /// </summary>
    public static int noAds;
    /// <summary>
    /// Set when the results screen offers a rewarded video.
    /// </summary>
    public static bool vidOffered;

    private static AdController instance;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        noAds = PlayerPrefs.GetInt("noAds", 0);
    }

    public static AdController Instance()
    {
        return instance;
    }

    /// <summary>
    /// Whether a video is loaded. Players without ads still get it (RewardBox skips the video
    /// for them itself).
    /// </summary>
    public bool IsRewardedVideoAvailable()
    {
        return AdColony.Ads.IsRewardedVideoReady();
    }

    public bool ShowInterstitialAd()
    {
        if (noAds == 1)
        {
            return false;
        }
        return AdColony.Ads.ShowInterstitial();
    }

    public void ShowRewardedVideoAd(RewardID id)
    {
        if (!AdColony.Ads.IsRewardedVideoReady())
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            return;
        }
        AdColony.Ads.ShowRewardedVideo(completed =>
        {
            if (completed)
            {
                WizTimer.Instance().RewardedAdWatched();
                GrantReward(id);
            }
        });
    }

    private void GrantReward(RewardID id)
    {
        switch (id)
        {
            case RewardID.COINS_20:
                MenuMatchOverMP.Instance().FinishedRewardedVideo();
                break;
            case RewardID.RE_SPIN:
                FindObjectOfType<LootBox>().RestartLootbox();
                break;
            case RewardID.PRIZE_BOX_COINS:
                FindObjectOfType<RewardBox>().OpenBox();
                break;
        }
    }

    public void NoAdsPurchased()
    {
        noAds = 1;
        PlayerPrefs.SetInt("noAds", 1);
        PlayerPrefs.Save();
    }
}
