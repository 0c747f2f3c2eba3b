/*
 * Holds the game's global player state in static fields, loads it from PlayerPrefs in Awake and
 * writes changes back through small mutators, flushing PlayerPrefs when the app quits, loses focus
 * or pauses. It also drives cloud backup and restore: a button handler checks sign-in, one
 * reusable prompt chains sign-in and a confirmation, and then a hand-built JSON item is PUT to, or
 * fetched from, a DynamoDB table over HTTP, with the callback showing a result message. Converting
 * XP to levels depends on cumulative totals that Awake builds. Other parts send the Escape key to
 * the highest-priority back button and read deep-link invites once per URL.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using AppAdvisory.social;
using System;
using System.Collections.Generic;
using DDBHelper;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Per-player match counters, read as JSON from the "playerStats" pref in Awake, which falls
    /// back to a zeroed instance when parsing gives null.
    /// </summary>
    [System.Serializable]
    public class Stats
    {
        public int onlineFirstPlaces;
        public int onlineSecondPlaces;
        public int onlineThirdPlaces;
        public int onlineKills;
        public int onlineMatches;
        public int offlineEasyWins;
        public int offlineMediumWins;
        public int offlineHardWins;
        public int offlineProWins;
        public int offlineKills;
        public int offlineMatches;
    }

    /// <summary>
    /// Mirrors the attribute-value JSON that a GET returns, so JsonUtility can parse it. Each
    /// attribute is wrapped in an object keyed by its type: SS for a string set, S for a string and
    /// N for a number. N arrives as a string, which the restore callback parses with int.Parse.
    /// </summary>
    [System.Serializable]
    public class DBRestoreResponse
    {
        [System.Serializable]
        public class ProfileItem
        {
            [System.Serializable]
            public class StringSet
            {
                public string[] SS;
            }

            [System.Serializable]
            public class String
            {
                public string S;
            }

            [System.Serializable]
            public class Integer
            {
                public string N;
            }

            public StringSet clothingList;
            public StringSet friendsList;
            public Integer ammoLevel;
            public Integer armorLevel;
            public Integer coinMultLevel;
            public Integer speedLevel;
            public Integer coins;
            public Integer gems;
            public Integer xp;
            public Integer trophyUnlocked;
            public String friendId;
        }

        /// <summary>
        /// Checked for null, and for a non-empty clothing list, before the restore callback applies
        /// any value.
        /// </summary>
        public ProfileItem Item;
    }

    /// <summary>
    /// Static, so the chosen mode outlives this object and is readable anywhere without a
    /// reference; defaults to SOLO.
    /// </summary>
    private static GameType _selectedGameType = GameType.SOLO;

    public static GameType SelectedGameType
    {
        get { return _selectedGameType; }
        set { _selectedGameType = value; }
    }

    /// <summary>
    /// The game-type buttons' click: the type as the int the inspector passes.
    /// </summary>
    public void SelectGameType(int gameType)
    {
        SelectedGameType = (GameType)gameType;
    }

    /// <summary>
    /// Prompt and result panels of the cloud backup flow, toggled by ShowCloudPrompt,
    /// ShowCloudMessage and CloseCloudPanels.
    /// </summary>
    [SerializeField] GameObject cloudPrompt;
    [SerializeField] GameObject cloudMessage;
    [SerializeField] Text cloudPromptText;
    [SerializeField] Text cloudMessageText;
    [SerializeField] BestScoresUI bestScoresUI;

    /// <summary>
    /// Awake unlocks these on the first run by setting a pref keyed by each id to 1, and picks one
    /// of each list at random as the first outfit.
    /// </summary>
    private string[] defaultUnlockedShirtIds = new string[] { "clothing_shirt_001", "clothing_shirt_01" };
    private string[] defaultUnlockedPantIds = new string[] { "clothing_pants_00", "clothing_pants_01" };
    /// <summary>
    /// Pool from which Awake picks a default head once and then keeps it in prefs.
    /// </summary>
    private string[] starterHeads = new string[] { "male_head_00", "male_head_01", "male_head_02", "male_head_03", "female_head_00", "female_head_01", "female_head_02", "female_head_03" };

    /// <summary>
    /// Single slot for the prompt's accept action. Each ShowCloudPrompt overwrites it, so only the
    /// action of the most recently shown prompt runs.
    /// </summary>
    private Action cloudPromptAcceptAction;

    #region Static AR

    [SerializeField] Material _arStencilMaterial;
    /// <summary>
    /// Copied from the serialized field in Awake so code without a reference to this object can
    /// reach the material.
    /// </summary>
    public static Material arStencilMaterial;

    #endregion

    public static Difficulty difficulty = Difficulty.MEDIUM;
    public static bool aimAssist = true;
    public static bool gameInvites = true;
    public static bool arMode = false;
    public static float arTwistAngle = 0.0f;
    [SerializeField] GameObject arModeButton;

    /// <summary>
    /// Device score that Awake derives from memory sizes and from CPU frequency times core count;
    /// the worked example is in Awake.
    /// </summary>
    public static float performanceRating;

    public static string defaultHeadId;

    // Persistent State
    public static Stats playerStats;
    public static int numCoins;
    public static int numGems;
    public static int speedLevel;
    public static int armorLevel;
    public static int ammoLevel;
    public static int coinMultLevel;
    public static int matchesRun;
    public static int menuTutorialStatus;
    /// <summary>
    /// XP needed to go from the previous level to each level; Awake sums these into levelXpTotals.
    /// Past the last level, every further level costs the last step, 2000.
    /// </summary>
    public static int[] levelXpSteps = new int[] { 
        0, // level 0
        100, 105, 115, 125, 140, 165, 200, 250, 325, 400, 500, 650, 775, 900, 1200, 1500, 2000, // levels 1 to 17
    };
    /// <summary>
    /// Cumulative XP at which each level starts, e.g. 0, 100, 205, 320 … 9450 for level 17. Null
    /// until Awake runs, so the level conversions need Awake to have run first.
    /// </summary>
    public static int[] levelXpTotals;

    /// <summary>
    /// Last deep-link URL each parser has handled. The two are kept apart so the friend parser and
    /// the lobby parser can each act on the same URL once.
    /// </summary>
    private static string lastProcessedUrl = string.Empty;
    private static string lastProcessedLobbyUrl = string.Empty;

    /// <summary>
    /// Entry point of backup. A signed-out user first gets a prompt whose accept starts sign-in; a
    /// signed-in user goes straight to the confirmation prompt.
    /// </summary>
    public void OnBackupUnlockablesPressed()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Forward);
        if (Social.Active.localUser == null || !Social.Active.localUser.authenticated)
        {
            ShowCloudPrompt(Localizer.String("gr_194", false, "Google Play") + " " + Localizer.String("gr_198", false), AuthenticateForBackup);
        }
        else
        {
            OnAuthenticatedForBackup();
        }
    }

    public void OnRestoreUnlockablesPressed()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Forward);
        if (Social.Active.localUser == null || !Social.Active.localUser.authenticated)
        {
            ShowCloudPrompt(Localizer.String("gr_195", false, "Google Play") + " " + Localizer.String("gr_198", false), AuthenticateForRestore);
        }
        else
        {
            OnAuthenticatedForRestore();
        }
    }

    public void AuthenticateForBackup()
    {
        // Runs when sign-in finishes. A failure, or a user whose id equals the fixed value checked
        // here, ends the flow with a message instead of the confirmation.
        Social.localUser.Authenticate(success =>
        {
            if (success && !Social.localUser.id.Equals("1000"))
            {
                OnAuthenticatedForBackup();
            }
            else
            {
                ShowCloudMessage(Localizer.String("gr_199", false));
            }
        });
    }

    public void AuthenticateForRestore()
    {
        // Same sign-in handling as AuthenticateForBackup, but it leads to the restore confirmation
        // instead.
        Social.localUser.Authenticate(success =>
        {
            if (success && !Social.localUser.id.Equals("1000"))
            {
                OnAuthenticatedForRestore();
            }
            else
            {
                ShowCloudMessage(Localizer.String("gr_199", false));
            }
        });
    }

    /// <summary>
    /// Second confirmation before any network call; accepting it runs StoreSaveState.
    /// </summary>
    public void OnAuthenticatedForBackup()
    {
        ShowCloudPrompt(Localizer.String("gr_200", false), delegate
        {
            StoreSaveState();
        });
    }

    public void OnAuthenticatedForRestore()
    {
        ShowCloudPrompt(Localizer.String("gr_200", false), delegate
        {
            RestoreSaveState();
        });
    }

    private void ShowCloudPrompt(string message, Action acceptAction)
    {
        cloudPromptText.text = message;
        cloudPromptAcceptAction = acceptAction;
        cloudPrompt.SetActive(true);
    }

    private void ShowCloudMessage(string message)
    {
        cloudMessageText.text = message;
        cloudMessage.SetActive(true);
    }

    /// <summary>
    /// Panels are hidden before the action runs because the action may open the next prompt, as the
    /// sign-in prompt leads to the confirmation. Closing them afterwards would hide that prompt.
    /// </summary>
    public void OnCloudPromptAccept()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Forward);

        CloseCloudPanels();
        
        if(cloudPromptAcceptAction != null)
        {
            cloudPromptAcceptAction();
        }
    }

    public void OnCloudPromptCancel()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Back);

        CloseCloudPanels();
    }

    private void CloseCloudPanels()
    {
        cloudPrompt.SetActive(false);
        cloudMessage.SetActive(false);
    }

    /// <summary>
    /// Collects every unlocked clothing id known to PrefabFactory. It sends them in one item
    /// together with the upgrade levels, currencies, XP, trophies and friend data; the response
    /// goes to OnSaveStateStored.
    /// </summary>
    public void StoreSaveState()
    {
        List<string> unlockedIds = new List<string>();
        string[] clothingIds = PrefabFactory.Instance().ClothingIds();
        foreach (string clothingId in clothingIds)
        {
            if(Clothing.IsIdUnlocked(clothingId))
            {
                unlockedIds.Add(clothingId);
            }
        }

        // Builds the JSON array by hand: ids a and b give ["a","b"], and no unlocked ids give [].
        string unlockedIdsMarshalled = "[";
        for(int i = 0; i < unlockedIds.Count; i++)
        {
            if (i < unlockedIds.Count - 1)
            {
                unlockedIdsMarshalled += string.Format("\"{0}\",", unlockedIds[i]);
            }
            else
            {
                unlockedIdsMarshalled += string.Format("\"{0}\"", unlockedIds[i]);
            }
        }
        unlockedIdsMarshalled += "]";

        string friendsListMarshalled = NetworkManagerWiz.Instance().FriendsListMarshalled();

        // Two names are sent: userName is the signed-in account's name, and displayName is the
        // name kept in prefs (default "unknown"). Both go through the String wrapper, which gives
        // {"S":"name"} with JsonUtility's escaping.
        string playerName = PlayerPrefs.GetString("playerName", "unknown");
        string storedPlayerName = playerName;
        string googlePlayUserId = Social.localUser.id;
        playerName = Social.Active.localUser.userName;

        string userIdPrefix = "AND";
        // Doubled braces are literal braces in string.Format. The clothing and friends sets are
        // left out entirely when empty, since the SS type does not accept an empty set; their {1}
        // and {13} placeholders then go unused, which string.Format allows. The key is the prefix
        // and the user id joined by a colon, so id 42 gives AND:42. The xp value comes from the
        // highScore pref.
        string bodyStr = string.Format(
            "{{\"Item\": {{" +
            "\"userId\" : {{ \"S\": \"{0}\" }}," +
            (!unlockedIdsMarshalled.Equals("[]") ? "\"clothingList\" : {{ \"SS\": {1} }}," : string.Empty) +
            (!friendsListMarshalled.Equals("[]") ? "\"friendsList\" : {{ \"SS\": {13} }}," : string.Empty) +
            "\"ammoLevel\" : {{ \"N\": \"{2}\" }}," +
            "\"armorLevel\" : {{ \"N\": \"{3}\" }}," +
            "\"coinMultLevel\" : {{ \"N\": \"{4}\" }}," +
            "\"speedLevel\" : {{ \"N\": \"{5}\" }}," +
            "\"userName\" : {6}," +
            "\"displayName\" : {12}," +
            "\"coins\" : {{ \"N\": \"{7}\" }}," +
            "\"gems\" : {{ \"N\": \"{8}\" }}," +
            "\"xp\" : {{ \"N\": \"{9}\" }}," +
            "\"trophyUnlocked\" : {{ \"N\": \"{10}\" }}," +
            "\"friendId\" : {{ \"S\": \"{11}\" }}" +
            "}}," +
            "\"TableName\": \"GunsRoyale\"}}",
            string.Format("{0}:{1}", userIdPrefix, googlePlayUserId), unlockedIdsMarshalled,
            ammoLevel, armorLevel, coinMultLevel, speedLevel, JsonUtility.ToJson(new DBRestoreResponse.ProfileItem.String { S = playerName }),
            numCoins, numGems, PlayerPrefs.GetInt("highScore", 0), PlayerPrefs.GetInt("trophyUnlocked", 0),
            PlayerPrefs.GetString("friendId"), JsonUtility.ToJson(new DBRestoreResponse.ProfileItem.String { S = storedPlayerName }), friendsListMarshalled);

        DynamoDBHTTP.Instance().SendWWWRequest(DBOperation.PUT, bodyStr, OnSaveStateStored);
    }

    /// <summary>
    /// Requests the item by the same prefixed key that StoreSaveState writes, so a backup is found
    /// only for the same signed-in user id.
    /// </summary>
    public void RestoreSaveState()
    {
        string googlePlayUserId = Social.localUser.id;
        string userIdPrefix = "AND";
        string bodyStr = string.Format("{{\"Key\": {{\"userId\" : {{ \"S\": \"{0}\" }}}},\"TableName\": \"GunsRoyale\"}}",
            string.Format("{0}:{1}", userIdPrefix, googlePlayUserId));

        DynamoDBHTTP.Instance().SendWWWRequest(DBOperation.GET, bodyStr, OnSaveStateRestored);
    }

    /// <summary>
    /// Only HTTP 200 counts as success; a null response or any other status code shows the failure
    /// message.
    /// </summary>
    private void OnSaveStateStored(WWW response)
    {
        if (response != null && Util.GetResponseCode(response) == 200)
        {
            SoundManager.PlaySound2D(GameSound.Menu_Results_Regular);
            ShowCloudMessage(Localizer.String("gr_211", false));
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            ShowCloudMessage(Localizer.String("gr_212", false));
        }
    }

    /// <summary>
    /// Applies a backup in place. A failed or empty response, or a body that parses to null, shows
    /// one error message. A row without a non-empty clothing list shows another and changes
    /// nothing. Otherwise each numeric field present is parsed, assigned to its static and written
    /// to prefs, and absent fields keep their current values.
    /// </summary>
    private void OnSaveStateRestored(WWW response)
    {
        if(response != null && Util.GetResponseCode(response) == 200 && !string.IsNullOrEmpty(response.text))
        {
            DBRestoreResponse restoreResponse = JsonUtility.FromJson<DBRestoreResponse>(response.text);
            if(restoreResponse != null)
            {
                if(restoreResponse.Item != null && restoreResponse.Item.clothingList != null && 
                    restoreResponse.Item.clothingList.SS != null && restoreResponse.Item.clothingList.SS.Length > 0)
                {
                    // Shared
                    if(restoreResponse.Item.ammoLevel != null && !string.IsNullOrEmpty(restoreResponse.Item.ammoLevel.N))
                    {
                        ammoLevel = int.Parse(restoreResponse.Item.ammoLevel.N);
                        PlayerPrefs.SetInt("ammoLevel", ammoLevel);
                    }
                    if(restoreResponse.Item.armorLevel != null && !string.IsNullOrEmpty(restoreResponse.Item.armorLevel.N))
                    {
                        armorLevel = int.Parse(restoreResponse.Item.armorLevel.N);
                        PlayerPrefs.SetInt("armorLevel", armorLevel);
                    }
                    if (restoreResponse.Item.coinMultLevel != null && !string.IsNullOrEmpty(restoreResponse.Item.coinMultLevel.N))
                    {
                        coinMultLevel = int.Parse(restoreResponse.Item.coinMultLevel.N);
                        PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
                    }
                    if (restoreResponse.Item.speedLevel != null && !string.IsNullOrEmpty(restoreResponse.Item.speedLevel.N))
                    {
                        speedLevel = int.Parse(restoreResponse.Item.speedLevel.N);
                        PlayerPrefs.SetInt("speedLevel", speedLevel);
                    }
                    // Restore replaces rather than merges: every known id missing from the backup
                    // is locked, and backup ids that PrefabFactory does not know are ignored.
                    if (restoreResponse.Item.clothingList != null && restoreResponse.Item.clothingList.SS != null)
                    {
                        // Unlocked clothing
                        List<string> unlockedClothingIds = new List<string>(restoreResponse.Item.clothingList.SS);
                        string[] clothingIds = PrefabFactory.Instance().ClothingIds();
                        foreach (string clothingId in clothingIds)
                        {
                            if (!string.IsNullOrEmpty(clothingId))
                            {
                                if (unlockedClothingIds.Contains(clothingId))
                                {
                                    Clothing.UnlockId(clothingId);
                                }
                                else
                                {
                                    Clothing.LockId(clothingId);
                                }
                            }
                        }
                    }
                    if(restoreResponse.Item.friendsList != null && restoreResponse.Item.friendsList.SS != null)
                    {
                        // Each stored friend entry is handed to AddFriend in the marshalled form
                        // it was saved in.
                        foreach(string friendMarshalledInfo in restoreResponse.Item.friendsList.SS)
                        {
                            NetworkManagerWiz.Instance().AddFriend(friendMarshalledInfo, null);
                        }
                    }

                    // Compatibility
                    if (restoreResponse.Item.coins != null && !string.IsNullOrEmpty(restoreResponse.Item.coins.N))
                    {
                        numCoins = int.Parse(restoreResponse.Item.coins.N);
                        PlayerPrefs.SetInt("numCoins", numCoins);
                    }
                    if (restoreResponse.Item.gems != null && !string.IsNullOrEmpty(restoreResponse.Item.gems.N))
                    {
                        numGems = int.Parse(restoreResponse.Item.gems.N);
                        PlayerPrefs.SetInt("numGems", numGems);
                    }
                    if (restoreResponse.Item.xp != null && !string.IsNullOrEmpty(restoreResponse.Item.xp.N))
                    {
                        // Stored XP goes back into the highScore pref, the same pref
                        // StoreSaveState reads it from.
                        int xp = int.Parse(restoreResponse.Item.xp.N);
                        PlayerPrefs.SetInt("highScore", xp);
                    }
                    if (restoreResponse.Item.trophyUnlocked != null && !string.IsNullOrEmpty(restoreResponse.Item.trophyUnlocked.N))
                    {
                        int trophyUnlocked = int.Parse(restoreResponse.Item.trophyUnlocked.N);
                        TrophiesManager.trophyUnlocked = trophyUnlocked;
                        PlayerPrefs.SetInt("trophyUnlocked", trophyUnlocked);
                    }
                    if(restoreResponse.Item.friendId != null && !string.IsNullOrEmpty(restoreResponse.Item.friendId.S))
                    {
                        PlayerPrefs.SetString("friendId", restoreResponse.Item.friendId.S);
                    }

                    // Refreshes on-screen values after the statics change. A best-scores panel
                    // that is already active gets OnEnable called directly, because Unity does not
                    // call it again while the panel stays enabled.
                    CurrencyUI.Instance().UpdateUI();

                    if (bestScoresUI != null && bestScoresUI.gameObject.activeSelf)
                    {
                        bestScoresUI.OnEnable();
                    }

                    SoundManager.PlaySound2D(GameSound.Menu_Results_Regular);
                    ShowCloudMessage(Localizer.String("gr_213", false));
                }
                else
                {
                    SoundManager.PlaySound2D(GameSound.Menu_Error);
                    ShowCloudMessage(Localizer.String("gr_214", false));
                }
            }
            else
            {
                SoundManager.PlaySound2D(GameSound.Menu_Error);
                ShowCloudMessage(Localizer.String("gr_215", false));
            }
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            ShowCloudMessage(Localizer.String("gr_215", false));
        }
    }

    /// <summary>
    /// With the default table, 300 XP fails 300 &lt; 100 and 300 &lt; 205 but passes 300 &lt; 320,
    /// giving level 2. At or past 9450 XP, the level is 17 plus the whole 2000-XP steps beyond it,
    /// so 13450 gives 19 and 10000 gives 17. XP below 100, negatives included, gives 0.
    /// </summary>
    public static int XpToLevel(int xp)
    {
        if(xp >= levelXpTotals[levelXpTotals.Length - 1])
        {
            return levelXpTotals.Length - 1 + (xp - levelXpTotals[levelXpTotals.Length - 1]) / levelXpSteps[levelXpSteps.Length - 1];
        }
        for(int level = 0; level < levelXpTotals.Length - 1; ++level)
        {
            if(xp < levelXpTotals[level + 1])
            {
                return level;
            }
        }
        return 0;
    }

    /// <summary>
    /// Inverse of XpToLevel. Levels up to 17 read the table, and each level past 17 adds 2000, so
    /// level 19 gives 9450 + 2 × 2000 = 13450.
    /// </summary>
    public static int LevelToXp(int level)
    {
        if(level > levelXpTotals.Length - 1)
        {
            return levelXpTotals[levelXpTotals.Length - 1] + (level - (levelXpTotals.Length - 1)) * levelXpSteps[levelXpSteps.Length - 1];
        }
        return levelXpTotals[level];
    }

    /// <summary>
    /// Fraction of the way through the current level, clamped to 0..1 by InverseLerp. 300 XP lies
    /// in level 2 (205 to 320), giving (300 − 205) / 115 ≈ 0.83.
    /// </summary>
    public static float ProgressToNextLevelNormalized(int xp)
    {
        int currentLevel = XpToLevel(xp);
        int currLevelXp = LevelToXp(currentLevel);
        int nextLevelXp = LevelToXp(currentLevel + 1);
        return Mathf.InverseLerp(currLevelXp, nextLevelXp, xp);
    }

    // Use this for initialization
    void Awake()
    {
        // Hides the cloud panels and their text objects first, so none shows at start.
        hideCloud();
        arStencilMaterial = _arStencilMaterial;

        // Both toggles default to on when no pref exists yet.
        aimAssist = PlayerPrefs.GetInt("aimAssist", 1) == 1;
        gameInvites = PlayerPrefs.GetInt("gameInvites", 1) == 1;

        // Calculate levels
        levelXpTotals = new int[levelXpSteps.Length];
        // levelXpTotals[i] becomes the sum of steps 0..i, which is the XP needed to reach level i.
        int xp = 0;
        for (int i = 0; i < levelXpTotals.Length; i++)
        {
            xp += levelXpSteps[i];
            levelXpTotals[i] = xp;
        }

        Application.targetFrameRate = 60;

        // Kept across scene loads, so this object keeps serving the static state and the Escape
        // handling.
        DontDestroyOnLoad(gameObject);

        if (!PlayerPrefs.HasKey("friendId"))
        {
            // A 32-character hex id with the dashes removed. It is created once and then sent in
            // backups and set again by restores.
            PlayerPrefs.SetString("friendId", Guid.NewGuid().ToString().Replace("-", string.Empty));
        }

        // Define the default head and put it away for the initial upload
        if (!PlayerPrefs.HasKey("defaultHeadId"))
        {
            // Random.Range with ints excludes the upper bound, so every index of starterHeads can
            // be picked and none falls past the end.
            defaultHeadId = starterHeads[UnityEngine.Random.Range(0, starterHeads.Length)];
            PlayerPrefs.SetString("defaultHeadId", defaultHeadId);
        }
        else
        {
            defaultHeadId = PlayerPrefs.GetString("defaultHeadId");
        }

        // Unlock default clothes
        foreach (string shirtId in defaultUnlockedShirtIds)
        {
            // Set only when the key is missing, so a value already stored for the id is kept.
            if (!PlayerPrefs.HasKey(shirtId))
            {
                PlayerPrefs.SetInt(shirtId, 1);
            }
        }
        foreach (string pantId in defaultUnlockedPantIds)
        {
            if (!PlayerPrefs.HasKey(pantId))
            {
                PlayerPrefs.SetInt(pantId, 1);
            }
        }

        // Start the player with default clothes
        if (!PlayerPrefs.HasKey("hasBeenDressed"))
        {
            Clothing.SelectClothing(Clothing.Type.SHIRT, defaultUnlockedShirtIds[UnityEngine.Random.Range(0, defaultUnlockedShirtIds.Length)]);
            Clothing.SelectClothing(Clothing.Type.PANTS, defaultUnlockedPantIds[UnityEngine.Random.Range(0, defaultUnlockedPantIds.Length)]);
            PlayerPrefs.SetInt("hasBeenDressed", 1);
        }

        // New players start with 40 coins and no gems.
        numCoins = PlayerPrefs.GetInt("numCoins", 40);
        numGems = PlayerPrefs.GetInt("numGems", 0);

        speedLevel = PlayerPrefs.GetInt("speedLevel", 0);
        armorLevel = PlayerPrefs.GetInt("armorLevel", 0);
        ammoLevel = PlayerPrefs.GetInt("ammoLevel", 0);
        coinMultLevel = PlayerPrefs.GetInt("coinMultLevel", 0);

        // Loaded levels are clamped to 0..5, e.g. a stored 7 becomes 5 and −1 becomes 0.
        if(speedLevel < 0) { speedLevel = 0; }
        else if(speedLevel > 5) { speedLevel = 5; }

        if(armorLevel < 0) { armorLevel = 0; }
        else if(armorLevel > 5) { armorLevel = 5; }

        if(ammoLevel < 0) { ammoLevel = 0; }
        else if(ammoLevel > 5) { ammoLevel = 5; }

        if(coinMultLevel < 0) { coinMultLevel = 0; }
        else if(coinMultLevel > 5) { coinMultLevel = 5; }

        matchesRun = PlayerPrefs.GetInt("matchesRun", 0);
        menuTutorialStatus = PlayerPrefs.GetInt("menuTutorialStatus", 0);

        // The memory term lies 40% of the way from system memory to graphics memory. The speed
        // term is CPU MHz times cores, and the rating lies 70% of the way toward speed. For
        // example, 4000 and 1000 MB give 2800; 2000 MHz on 8 cores gives 16000; the rating is 2800
        // + 0.7 × 13200 = 12040.
        int performanceMemory = Mathf.RoundToInt(Mathf.Lerp(SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, 0.4f));
        int performanceSpeed = SystemInfo.processorFrequency * SystemInfo.processorCount;
        performanceRating = Mathf.RoundToInt(Mathf.Lerp(performanceMemory, performanceSpeed, 0.7f));

        // When parsing gives null, a zeroed Stats is used, so later reads of playerStats find an
        // instance.
        playerStats = JsonUtility.FromJson<Stats>(PlayerPrefs.GetString("playerStats", string.Empty));
        if (playerStats == null)
        {
            playerStats = new Stats();
        }
    }

    /// <summary>
    /// Flips the setting, stores it as 1 or 0 and returns the new value for the caller's UI;
    /// ToggleAimAssist works the same way.
    /// </summary>
    public static bool ToggleInvites()
    {
        gameInvites = !gameInvites;
        PlayerPrefs.SetInt("gameInvites", gameInvites ? 1 : 0);
        return gameInvites;
    }

    public static bool ToggleAimAssist()
    {
        aimAssist = !aimAssist;
        PlayerPrefs.SetInt("aimAssist", aimAssist ? 1 : 0);
        return aimAssist;
    }

    public static void SetDoneTutorial()
    {
        PlayerPrefs.SetInt("didTutorial", 1);
    }

    /// <summary>
    /// Only the key's presence matters, not its stored value.
    /// </summary>
    public static bool HasDoneTutorial()
    {
        return PlayerPrefs.HasKey("didTutorial");
    }

    public static void IncrementMenuTutorialStatus()
    {
        menuTutorialStatus++;
        PlayerPrefs.SetInt("menuTutorialStatus", menuTutorialStatus);
    }

    /// <summary>
    /// Gives a new player a random name and hides the AR button on unsupported devices. It then
    /// flushes prefs and initializes the leaderboard once, guarded by a static flag that survives
    /// reloads of this object.
    /// </summary>
    void Start()
    {
        if (!PlayerPrefs.HasKey("playerName"))
        {
            PlayerPrefs.SetString("playerName", GameController.RandomName());
        }

        if (!ArSupportWrapper.Instance().ArIsSupported())
        {
            DebugWindow.PrintMessage("Disabling AR!", Color.red);
            arModeButton.gameObject.SetActive(false);
        }
        else
        {
            DebugWindow.PrintMessage("Allowing AR!", Color.green);
        }

        AppAdvisory.social.LeaderboardManager.LEADERBOARDID = "YOUR_LEADERBOARD_ID";
        PlayerPrefs.Save();
        if (!AppAdvisory.social.LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED)
        {
            AppAdvisory.social.LeaderboardManager.Init();
        }
        AppAdvisory.social.LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = true;
    }

    /// <summary>
    /// A negative amount spends coins; only gains advance coin missions.
    /// </summary>
    public static void GetCoins(int num)
    {
        numCoins += num;
        PlayerPrefs.SetInt("numCoins", numCoins);

        if(num > 0)
        {
            MissionsManager.Instance().ProgressMissions(MissionGoal.COINS, num);
        }        
    }

    public static void GetGems(int num)
    {
        numGems += num;
        PlayerPrefs.SetInt("numGems", numGems);
    }

    public static void UpgradeSpeed()
    {
        speedLevel++;
        PlayerPrefs.SetInt("speedLevel", speedLevel);
    }

    public static void UpgradeArmor()
    {
        armorLevel++;
        PlayerPrefs.SetInt("armorLevel", armorLevel);
    }

    public static void UpgradeAmmo()
    {
        ammoLevel++;
        PlayerPrefs.SetInt("ammoLevel", ammoLevel);
    }

    public static void UpgradeCoinMult()
    {
        coinMultLevel++;
        PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
    }

    public static void IncrementMatchRun()
    {
        matchesRun++;
        PlayerPrefs.SetInt("matchesRun", matchesRun);
    }

    /// <summary>
    /// PlayerPrefs writes stay in memory until saved. This flushes them, and the quit, focus-loss
    /// and pause hooks below call it so changes reach storage.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.Save();
    }

    void OnApplicationQuit()
    {
        GameController.Save();
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            GameController.Save();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            GameController.Save();
        }
    }

    private void Update()
    {
        // In Unity, Escape also receives the Android back button.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Go through all back buttons in the scene and 
            // activate the one with the highest priority
            BackButton callButton = null;
            BackButton[] backButtons = FindObjectsOfType<BackButton>();
            foreach (BackButton button in backButtons)
            {
                if (button.gameObject.activeInHierarchy)
                {
                    // The strict comparison means that on a tie the first button found keeps the
                    // press, and FindObjectsOfType gives no set order.
                    if (callButton == null || button.priority > callButton.priority)
                    {
                        callButton = button;
                    }
                }
            }
            if (callButton != null)
            {
                callButton.Press();
            }
        }
    }

    /// <summary>
    /// Bots get the localized prefix plus the AI count padded to two digits, so 7 gives 07. Players
    /// get the localized word plus a random number from 000 to 999.
    /// </summary>
    public static string RandomName(bool bot = false)
    {
        if (bot)
        {
            int numBots = MatchManager.Instance().NumAiPlayers();
            return string.Format(Localizer.String("gr_169", false) + numBots.ToString("D2"));
        }
        return string.Format("{0} {1}", Localizer.String("gr_138", false), UnityEngine.Random.Range(0, 1000).ToString("D3"));
    }

    /// <summary>
    /// Each URL is handled once: the tracker is updated whether or not the link's fields are valid,
    /// so a bad link is not retried. The literal text "null" counts as no link. Returns true only
    /// when a friend id other than "null" and a display name are both present.
    /// </summary>
    public static bool ParseFriendInvite(out string friendId, out string displayName)
    {
        friendId = null;
        displayName = null;
        string url = AndroidDeepLink.GetURL();
        if(!url.Equals("null") && !url.Equals(lastProcessedUrl))
        {
            string parsedFriendId = AndroidDeepLink.GetValueInString("friendId");
            string parsedDisplayName =  AndroidDeepLink.GetValueInString("displayName");
            lastProcessedUrl = url;
            if(!string.IsNullOrEmpty(parsedFriendId) && !parsedFriendId.Equals("null") && !string.IsNullOrEmpty(parsedDisplayName))
            {
                friendId = parsedFriendId;
                displayName = parsedDisplayName;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Follows the same once-per-URL rule as ParseFriendInvite but with its own tracker, and the id
    /// must also pass the lobby manager's validity check.
    /// </summary>
    public static bool ParseLobbyInvite(out string lobbyId)
    {
        lobbyId = null;
        string url = AndroidDeepLink.GetURL();
        if(!url.Equals("null") && !url.Equals(lastProcessedLobbyUrl))
        {
            string parsedLobbyId = AndroidDeepLink.GetValueInString("lobbyId");
            lastProcessedLobbyUrl = url;
            if(!string.IsNullOrEmpty(parsedLobbyId) && LobbyManager.Instance().IsValidGameLobbyId(parsedLobbyId))
            {
                lobbyId = parsedLobbyId;
                return true;
            }
        }
        return false;
    }

    public void hideCloud()
    {
        cloudMessage.gameObject.SetActive(false);
        cloudMessageText.gameObject.SetActive(false);
        cloudPrompt.gameObject.SetActive(false);
        cloudPromptText.gameObject.SetActive(false);
    }
}
