using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Real-time timers kept in PlayerPrefs, so they run on while the app is closed: the reward-box
/// cooldown, the special-offer window and the daily count of rewarded ads watched.
/// </summary>
public class WizTimer : MonoBehaviour
{
    private static WizTimer instance;

    /// <summary>
    /// Rewarded ads that may be offered per day.
    /// </summary>
    [SerializeField]
    private int maxRewardedAdsPerDay = 10;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static WizTimer Instance()
    {
        return instance;
    }

    public void SetNewPrizeTime(float minutes)
    {
        SetTime("prizeTime", DateTime.UtcNow.AddMinutes(minutes));
    }

    /// <summary>
    /// Seconds until the reward box may open again, 0 once it may.
    /// </summary>
    public float GetTimeLeft()
    {
        return Mathf.Max(0f, (float)(GetTime("prizeTime") - DateTime.UtcNow).TotalSeconds);
    }

    public bool PrizeAvailable()
    {
        return GetTimeLeft() <= 0f;
    }

    /// <summary>
    /// The remaining cooldown as "mm:ss", or "h:mm:ss" from one hour up.
    /// </summary>
    public string GetTimerString()
    {
        TimeSpan left = TimeSpan.FromSeconds(Mathf.CeilToInt(GetTimeLeft()));
        if (left.TotalHours >= 1)
        {
            return string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
        }
        return string.Format("{0:00}:{1:00}", left.Minutes, left.Seconds);
    }

    /// <summary>
    /// Opens the special-offer window for the given minutes; 0 closes it.
    /// </summary>
    public void SetNewSOTime(int minutes)
    {
        SetTime("specialOfferTime", DateTime.UtcNow.AddMinutes(minutes));
    }

    public bool SpecialOfferAvailable()
    {
        return DateTime.UtcNow < GetTime("specialOfferTime");
    }

    public bool RewardedAdsAvailable()
    {
        return RewardedAdsToday() < maxRewardedAdsPerDay;
    }

    /// <summary>
    /// Counts a watched rewarded ad towards today's limit.
    /// </summary>
    public void RewardedAdWatched()
    {
        int count = RewardedAdsToday() + 1;
        PlayerPrefs.SetString("rewardedAdsDay", Today());
        PlayerPrefs.SetInt("rewardedAdsCount", count);
    }

    private int RewardedAdsToday()
    {
        return PlayerPrefs.GetString("rewardedAdsDay", string.Empty) == Today() ? PlayerPrefs.GetInt("rewardedAdsCount", 0) : 0;
    }

    private static string Today()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static void SetTime(string key, DateTime time)
    {
        PlayerPrefs.SetString(key, time.Ticks.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A timer never set reads as already expired.
    /// </summary>
    private static DateTime GetTime(string key)
    {
        long ticks;
        if (long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
        {
            return new DateTime(ticks, DateTimeKind.Utc);
        }
        return DateTime.MinValue;
    }
}
