using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tuning values, news, update prompt and alerts. The defaults ship as the data file
/// Resources/ServerSideSettings.json; FetchSettings replaces them with a newer document of the
/// same shape read from the URL in the setting SERVER_SETTINGS_URL (unset or empty: defaults stay).
/// </summary>
public class ServerSideSettings : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
        public int[] maxAiPlayers = new int[0];
        public bool xmasOfferEnabled;
        public int xmasOfferMonth;
        public bool popupAds;

        public bool allowTeamBasedModes;
        public bool closeFullRooms;
        public bool closeOnResurrect;
        public bool forceSpawns;
        public bool safeForceSpawns;
        public bool resurrect;
        public bool safeResurrect;
        public bool masterLootRecovery;
        public bool lootSetupRecovery;
        public bool lootSetupRecovery_onJoin;
        public bool otherLootRecovery;
        public bool safeLootRecovery;
        public int extra_numDrops;
        public float offlineMatchmakingLength;
        public float onlineMatchmakingLength;
        public string[] itemBlacklist = new string[0];

        public float pistolDropRate;
        public float smgDropRate;
        public float shotgunDropRate;
        public float rifleDropRate;
        public float backpackDropRate;
        public float shoesDropRate;
        public float beltDropRate;
        public float legArmorDropRate;
        public float maskDropRate;
        public float headArmorDropRate;
        public float jacketDropRate;
        public float bodyArmorDropRate;
        public float glovesDropRate;

        public string news = string.Empty;
        public int latestVersion;
        public int alertId;
        public string alertMessage = string.Empty;

        /// <summary>
        /// Bots allowed on a map; maps past the end of the list use the last entry.
        /// </summary>
        public int MaxAiPlayers(int mapId)
        {
            return maxAiPlayers[Mathf.Min(mapId, maxAiPlayers.Length - 1)];
        }

        public bool ShouldShowXmasOffer()
        {
            return xmasOfferEnabled && DateTime.Now.Month == xmasOfferMonth;
        }

        public bool UsePopupAds()
        {
            return popupAds;
        }
    }

    /// <summary>
    /// Version of this build, compared with Settings.latestVersion.
    /// </summary>
    public const int VersionCode = 1;
    private const string DefaultsResource = "ServerSideSettings";

    private static ServerSideSettings instance;
    private static Settings current;

    [SerializeField]
    private GameObject newsButton;
    [SerializeField]
    private Text newsText;
    [SerializeField]
    private GameObject updatePrompt;

    private bool fetching;
    private bool fetched;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static ServerSideSettings Instance()
    {
        return instance;
    }

    public static Settings CurrentSettings()
    {
        if (current == null)
        {
            current = JsonUtility.FromJson<Settings>(Resources.Load<TextAsset>(DefaultsResource).text);
        }
        return current;
    }

    /// <summary>
    /// Reads newer settings once per session; force reads again. Nothing happens while a read is
    /// running or when no URL is set.
    /// </summary>
    public void FetchSettings(bool force)
    {
        string url = Environment.GetEnvironmentVariable("SERVER_SETTINGS_URL");
        if (fetching || (fetched && !force) || string.IsNullOrEmpty(url))
        {
            return;
        }
        StartCoroutine(Fetch(url));
    }

    private IEnumerator Fetch(string url)
    {
        fetching = true;
        WWW www = new WWW(url);
        yield return www;
        fetching = false;
        if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
        {
            Debug.Log("ServerSideSettings: fetch failed: " + www.error);
            yield break;
        }
        Settings fetchedSettings = JsonUtility.FromJson<Settings>(www.text);
        if (fetchedSettings != null)
        {
            current = fetchedSettings;
            fetched = true;
            UpdateNews();
        }
    }

    public void UpdateNews()
    {
        string news = CurrentSettings().news;
        newsButton.SetActive(!string.IsNullOrEmpty(news));
        newsText.text = news;
    }

    /// <summary>
    /// Shows the update prompt when the settings name a newer version; returns whether it showed.
    /// </summary>
    public bool DoUpdatePrompts()
    {
        bool newer = CurrentSettings().latestVersion > VersionCode;
        updatePrompt.SetActive(newer);
        return newer;
    }

    /// <summary>
    /// Shows the current alert once: its id is remembered after it has been shown.
    /// </summary>
    public void DoAlerts()
    {
        Settings settings = CurrentSettings();
        if (!string.IsNullOrEmpty(settings.alertMessage) && settings.alertId != PlayerPrefs.GetInt("lastAlertId", 0))
        {
            PlayerPrefs.SetInt("lastAlertId", settings.alertId);
            ConfirmationWindow.Instance().Open(settings.alertMessage);
        }
    }
}
