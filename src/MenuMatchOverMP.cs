/*
 * Builds and runs the end-of-match results screen for both offline bot matches and online matches.
 * Populate runs once per match: it scores the player's rank, kills and equipped gear, turns the
 * score into coins, updates saved stats, missions, the leaderboard total, the high-score snapshot
 * and trophy progress, and records the placement and whether a trophy was unlocked. OpenMenu then
 * reads that state to pick the trophy or plain results animation. DoResultsMenu grants the coins
 * and chooses which extra reward button (free coins, loot box or rewarded video) to show. The
 * static coinsCollected and the donePopulate flag are shared between these steps, and PlayAgain or
 * ClearDonePopulate must reset the flag before the next match can be scored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene menu with a static accessor set in Awake; if several instances wake, the last one to run
/// Awake is the one Instance returns.
/// </summary>
public class MenuMatchOverMP : Menu
{
    /// <summary>
    /// Each non-null entry is re-enabled every time the menu opens.
    /// </summary>
    [SerializeField]
    private Button[] playAgainButtons;
    [SerializeField]
    private Animator pictureButton;
    [SerializeField]
    private Animator dmAnimator; //Death Menu Animator
    [SerializeField]
    private GameObject continueButtons;
    [SerializeField]
    private GameObject singleHomeButton;
    [SerializeField]
    private GameObject rewardedAdButton;
    [SerializeField]
    private GameObject RateUsButton;
    public GameObject noAdsButton;
    public Text noAdsSpecialOffer;
    [SerializeField]
    private GameObject freeCoinsButton;
    [SerializeField]
    private GameObject lootBoxButton;
    [SerializeField]
    private PrizePanel prizePanel;
    /// <summary>
    /// Populate walks trophies by index and uses the same index into trophyTitles and the three
    /// band arrays, so those arrays must be at least as long as trophies.
    /// </summary>
    [SerializeField]
    private GameObject[] trophies;
    [SerializeField]
    private GameObject[] trophyTitles;
    [SerializeField]
    private GameObject[] topBands;
    [SerializeField]
    private GameObject[] midBands;
    [SerializeField]
    private GameObject[] bottomBands;
    [SerializeField]
    private Text trophyKills;    
    [SerializeField]
    private LootBoxMenuController lootBox;
    [SerializeField]
    private Text getCoinsText;
    [SerializeField]
    private ParticleSystem confettii;

    [SerializeField]
    private Text killsLabelText;
    [SerializeField]
    private Text rankValueText;
    [SerializeField]
    private Text killCountValueText;
    [SerializeField]
    private Text gearValueText;
    [SerializeField]
    private Text scoreValueText;
    [SerializeField]
    private Text coinsValueText;
    [SerializeField]
    private Text coinsCalcText;
    [SerializeField]
    private Transform trophyBodyParent;

    /**********************************************/

    private const int pointsPerKill = 10;
    private const int pointsPerLevel = 5;
    private const int pointsPerCoin = 1;
    /// <summary>
    /// Coins earned by the last scored match; Populate writes it and GiveCollectedCoins and
    /// DoResultsMenu read it later, so Populate has to run first.
    /// </summary>
    public static int coinsCollected;
    private static MenuMatchOverMP menu;
    /// <summary>
    /// Set once Populate has scored a match, so repeated calls for the same match do nothing until
    /// PlayAgain or ClearDonePopulate clears it.
    /// </summary>
    private bool donePopulate;
    /// <summary>
    /// Final rank for this match, or 0 when the player never spawned; ResultsSound plays the
    /// first-place sound only when this is 1.
    /// </summary>
    private int placement;
    /// <summary>
    /// Set by Populate when a trophy unlocks and consumed by the next OpenMenu.
    /// </summary>
    private bool newTrophy;
    /// <summary>
    /// Results screens shown by this instance; drives the rewarded-video cadence in DoResultsMenu.
    /// </summary>
    private int localMatchesRun;
    /// <summary>
    /// Stays true across matches until the rewarded-video button is actually shown.
    /// </summary>
    private bool doRewardedVid;
    private int prizeType;


    public void GiveCollectedCoins()
    {
        CurrencyUI.Instance().GiveRewardedCoins(MenuMatchOverMP.coinsCollected, 2, 0f);
    }

    public void GiveRewardedCoins(int amount)
    {
        CurrencyUI.Instance().GiveRewardedCoins(amount, 0, 0f);
    }

    /// <summary>
    /// base.Awake runs first so the Menu setup is done before the instance becomes reachable
    /// through Instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        menu = this;
    }

    public static MenuMatchOverMP Instance()
    {
        return menu;
    }

    /// <summary>
    /// Scores the match and pushes the results into labels, saved stats, missions and trophies;
    /// rank is 1-based and outOf is the player count.
    /// </summary>
    public void Populate(int rank, int outOf)
    {
        // Tutorial matches, matches the game already treats as ended, and a second call for the
        // same match all leave the screen unchanged.
        if (donePopulate || MatchManager.isInTutorial || MatchManager.Instance().GameHasEnded())
        {
            return;
        }

        // A local player that exists but never spawned gets dashes instead of numbers, zero points
        // and zero coins.
        bool nonEnding = false;
        if (NetworkedPlayer.myPlayer != null)
        {
            if (!NetworkedPlayer.myPlayer.hasSpawned)
            {
                nonEnding = true;
            }
        }

        ScoreboardEntry entry;
        int kills = 0;
        // Kills stay 0 when no scoreboard entry is found for the local player.
        if(MatchManager.Instance().MyScore(out entry))
        {
            kills = entry.kills;
        }

        int points = 0;

        // The live player's gear is preferred; otherwise the cached descriptors are used, and with
        // neither the arrays stay empty so gear scores 0 of 0.
        Clothing.ClothingComboDescriptor[] myClothingDescriptors = new Clothing.ClothingComboDescriptor[0];
        if (NetworkedPlayer.myPlayer != null)
        {
            myClothingDescriptors = NetworkedPlayer.myPlayer.ClothingDescriptors();
        }
        else if(NetworkedPlayer.myClothingDescriptors != null)
        {
            myClothingDescriptors = NetworkedPlayer.myClothingDescriptors;
        }

        Gun.GunDescriptor[] myGunDescriptors = new Gun.GunDescriptor[0];
        if (NetworkedPlayer.myPlayer != null)
        {
            myGunDescriptors = NetworkedPlayer.myPlayer.GunDescriptors();
        }
        else if(NetworkedPlayer.myGunDescriptors != null)
        {
            myGunDescriptors = NetworkedPlayer.myGunDescriptors;
        }

        int gearScore = 0;
        int gearScoreMax = 0;

        // Each slot adds 30 to the maximum even when its descriptor is null, so empty slots pull
        // the percentage down. Rare adds 30, uncommon 20 and anything else 10.
        foreach (Clothing.ClothingComboDescriptor desc in myClothingDescriptors)
        {
            if(desc != null)
            {
                switch(desc.rarity)
                {
                    case Rarity.UNCOMMON:
                        gearScore += 20;
                        break;
                    case Rarity.RARE:
                        gearScore += 30;
                        break;
                    default:
                        gearScore += 10;
                        break;
                }
            }
            gearScoreMax += 30;
        }

        foreach(Gun.GunDescriptor desc in myGunDescriptors)
        {
            if(desc !=null)
            {
                switch(desc.rarity)
                {
                    case Rarity.UNCOMMON:
                        gearScore += 20;
                        break;
                    case Rarity.RARE:
                        gearScore += 30;
                        break;
                    default:
                        gearScore += 10;
                        break;
                }

                // Pistols score 10 below their rarity, so a common pistol adds 0 and a rare one
                // 20.
                if(desc.type == Gun.Type.PISTOL)
                {
                    gearScore -= 10;
                }
            }
            gearScoreMax += 30;
        }

        rankValueText.text = string.Format("{0}/{1}", rank.ToString(), outOf.ToString());

        // Offline matches put a difficulty-specific localized prefix in a tinted color tag before
        // the kills label; online matches show the plain label.
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            switch (GameController.difficulty)
            {
                case Difficulty.EASY:
                    killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_164", true), Localizer.String("gr_79", false));
                    break;
                case Difficulty.MEDIUM:
                    killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_165", true), Localizer.String("gr_79", false));
                    break;
                case Difficulty.HARD:
                    killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_166", true), Localizer.String("gr_79", false));
                    break;
                case Difficulty.PRO:
                    killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_167", true), Localizer.String("gr_79", false));
                    break;
            }
        }
        else
        {
            killsLabelText.text = Localizer.String("gr_79", false);
        }

        if(nonEnding)
        {
            killCountValueText.text = "--";
            gearValueText.text = "--";
        }
        else
        {
            killCountValueText.text = string.Format("{0}", kills.ToString());
            // Max(1, …) keeps an empty loadout from dividing by zero. Example: rare and common
            // clothing plus a common pistol gives 30+10+0 = 40 of 90, and 44.4 rounds up to 45%.
            gearValueText.text = string.Format("{0}%", Mathf.CeilToInt((float)gearScore / Mathf.Max(1, gearScoreMax) * 100f));
        }

        donePopulate = true;

        

        // Collects the ids of the selected hat, mask, shirt, pants and shoes, skipping empty
        // slots, for the snapshots below.
        List<string> baseClothingIds = new List<string>();

        string id = Clothing.SelectedClothingId(Clothing.Type.HAT);
        if (!string.IsNullOrEmpty(id))
        {
            baseClothingIds.Add(id);
        }

        id = Clothing.SelectedClothingId(Clothing.Type.MASK);
        if (!string.IsNullOrEmpty(id))
        {
            baseClothingIds.Add(id);
        }

        id = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
        if (!string.IsNullOrEmpty(id))
        {
            baseClothingIds.Add(id);
        }

        id = Clothing.SelectedClothingId(Clothing.Type.PANTS);
        if (!string.IsNullOrEmpty(id))
        {
            baseClothingIds.Add(id);
        }

        id = Clothing.SelectedClothingId(Clothing.Type.SHOES);
        if (!string.IsNullOrEmpty(id))
        {
            baseClothingIds.Add(id);
        }

        // Kill points scale with offline difficulty: 50 easy, 100 medium and online, 150 hard, 200
        // pro.
        float pointsPerBot = 100f;
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            switch (GameController.difficulty)
            {
                case Difficulty.EASY:
                    pointsPerBot = 50f;
                    break;
                case Difficulty.MEDIUM:
                    break;
                case Difficulty.HARD:
                    pointsPerBot = 150f;
                    break;
                case Difficulty.PRO:
                    pointsPerBot = 200f;
                    break;

            }
        }

        if(nonEnding)
        {
            pointsPerBot = 0f;
        }

        // Unity's InverseLerp clamps to 0..1 and returns 0 when both ends are equal, so a
        // one-player match gets nothing from rank or kills. Example: rank 1 of 10 on medium with 9
        // kills and 50% gear gives 100 + 100 + 25 = 225.
        points = Mathf.RoundToInt(
                        (100f * Mathf.InverseLerp(outOf, 1f, rank))
                        +
                        (pointsPerBot * Mathf.InverseLerp(0f, outOf - 1f, kills))
                        +
                        (50f * Mathf.InverseLerp(0, gearScoreMax, gearScore)));
        // Clamped to 5..250 before the non-spawn override, so a player who never spawned still
        // ends at 0.
        if (points < 5)
        {
            points = 5;
        }
        else if (points > 250)
        {
            points = 250;
        }

        if(nonEnding)
        {
            points = 0;
        }

        if(nonEnding)
        {
            coinsCollected = 0;
            scoreValueText.text = string.Format("{0}: {1}", Localizer.String("gr_179", true), "--");
            coinsValueText.text = coinsCollected.ToString();
            coinsCalcText.text = string.Format("{0}/{1} =", Localizer.String("gr_179", true), (pointsPerKill - GameController.coinMultLevel).ToString());
        }
        else
        {
            // Integer division truncates: 225 points at coinMultLevel 0 gives 225/10 = 22 coins,
            // and a higher coinMultLevel lowers the divisor and raises the payout.
            coinsCollected = points / (pointsPerKill - GameController.coinMultLevel);

            scoreValueText.text = string.Format("{0}: {1}", Localizer.String("gr_179", true), points.ToString());
            coinsValueText.text = coinsCollected.ToString();
            coinsCalcText.text = string.Format("{0}/{1} =", Localizer.String("gr_179", true), (pointsPerKill - GameController.coinMultLevel).ToString());


            if (NetworkManagerWiz.IsInOfflineMode())
            {
                // An offline win needs first place against at least one other player, and the win
                // is counted under the current difficulty.
                if (rank == 1 && outOf > 1)
                {
                    switch (GameController.difficulty)
                    {
                        case Difficulty.EASY:
                            GameController.playerStats.offlineEasyWins++;
                            break;
                        case Difficulty.MEDIUM:
                            GameController.playerStats.offlineMediumWins++;
                            break;
                        case Difficulty.HARD:
                            GameController.playerStats.offlineHardWins++;
                            break;
                        case Difficulty.PRO:
                            GameController.playerStats.offlineProWins++;
                            break;
                    }
                }                    
                
                GameController.playerStats.offlineKills += kills;
                GameController.playerStats.offlineMatches++;
            }
            else
            {
                // Online podium places are only counted in matches with three or more players.
                if(outOf >= 3)
                {
                    switch(rank)
                    {
                        case 1:
                            GameController.playerStats.onlineFirstPlaces++;
                            break;
                        case 2:
                            GameController.playerStats.onlineSecondPlaces++;
                            break;
                        case 3:
                            GameController.playerStats.onlineThirdPlaces++;
                            break;
                    }
                }
                
                GameController.playerStats.onlineKills += kills;
                GameController.playerStats.onlineMatches++;
            }

            // Stats are saved only after a match that actually counted, and only when
            // serialization produced text.
            string serializedStats = JsonUtility.ToJson(GameController.playerStats);
            if (!string.IsNullOrEmpty(serializedStats))
            {
                PlayerPrefs.SetString("playerStats", serializedStats);
                PlayerPrefs.Save();
            }
        }

        // Win missions advance even when the player never spawned, because this check does not
        // look at nonEnding.
        if ((rank == 1) && (outOf > 1))
        {
            if (NetworkManagerWiz.IsInOfflineMode())
            {
                switch (GameController.difficulty)
                {
                    case Difficulty.EASY:
                        MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_EASY, 1);
                        break;
                    case Difficulty.MEDIUM:
                        MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_MEDIUM, 1);
                        break;
                    case Difficulty.HARD:
                        MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_HARD, 1);
                        break;
                    case Difficulty.PRO:
                        MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_PRO, 1);
                        break;
                }
            }
            else
            {
                MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_ONLINE, 1);
            }
        }

        MissionsManager.Instance().ProgressMissions(MissionGoal.GEAR_SCORE, gearScore);
        MissionsManager.Instance().ProgressMissions(MissionGoal.XP, points);

        // The leaderboard value is a running total of points from every match, not the best single
        // match.
        int localHighScore = PlayerPrefs.GetInt("highScore", 0);
        localHighScore += points;
        PlayerPrefs.SetInt("highScore", localHighScore);
        AppAdvisory.social.LeaderboardManager.ReportScore(localHighScore);

        // The high-score snapshot info is replaced when this rank ties or beats the stored best
        // rank, or when no best rank has been stored yet.
        if (rank <= HighScoreSnapshot.highestRank || HighScoreSnapshot.highestRank <= 0)
        {
            HighScoreSnapshot.Instance().SaveInfo(Head.SelectedHeadId(), baseClothingIds.ToArray(), myClothingDescriptors, myGunDescriptors, nonEnding ? 0 : rank);
        }

        // Builds both the high-score and the share snapshots three seconds later, passing rank 0
        // when the player never spawned.
        StartCoroutine(WaitThenMakeSnapshot(3f, Head.SelectedHeadId(), baseClothingIds.ToArray(), myClothingDescriptors, myGunDescriptors, nonEnding ? 0 : rank));

        placement = nonEnding ? 0 : rank;

        trophyKills.text = TrophiesManager.Instance().GetCurrentTargetXP().ToString();
        // trophyKills first shows the current target; when SubmitXP reports an unlock, it shows
        // the target of the unlocked trophy and only that trophy's visuals stay active.
        if (TrophiesManager.Instance().SubmitXP(points))
        {
            trophyKills.text = TrophiesManager.Instance().GetTargetXP(TrophiesManager.trophyUnlocked).ToString();

            newTrophy = true;

            for (int i = 0; i < trophies.Length; i++)
            {

                trophies[i].SetActive(i == TrophiesManager.trophyUnlocked);
                trophyTitles[i].SetActive(i == TrophiesManager.trophyUnlocked);
                topBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
                midBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
                bottomBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
            }
        }
    }

    /// <summary>
    /// Builds the high-score and share snapshots from the same data once the wait has passed.
    /// </summary>
    private IEnumerator WaitThenMakeSnapshot(float waitTime, string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] clothingDescriptors, Gun.GunDescriptor[] gunDescriptors, int rank)
    {
        yield return new WaitForSeconds(waitTime);
        HighScoreSnapshot.Instance().MakeSnapshot(headId, baseClothingIds, clothingDescriptors, gunDescriptors, rank);
        ShareSnapshot.Instance().MakeSnapshot(headId, baseClothingIds, clothingDescriptors, gunDescriptors, rank);
    }

    /// <summary>
    /// Re-enables the play-again buttons and shows the results. The picture button stays hidden
    /// until ShowPictureButton is called.
    /// </summary>
    public override void OpenMenu()
    {
        base.OpenMenu();


        foreach(Button button in playAgainButtons)
        {
            if(button != null)
            {
                button.enabled = true;
            }
        }

        pictureButton.gameObject.SetActive(false);

        // Only the no-trophy path calls DoResultsMenu and ResultsSound from here; newTrophy is
        // cleared so the next opening takes that path.
        if(newTrophy)
        {
            dmAnimator.SetTrigger("GetTrophy");
            SoundManager.PlaySound2D(GameSound.Menu_TrophyAward, 1f);
            newTrophy = false;
        }
        else
        {
            dmAnimator.SetTrigger("NoTrophy");
            DoResultsMenu();
            ResultsSound();
        }

        RateUsButton.gameObject.SetActive(false);

        foreach(Transform item in GetComponentsInChildren<Transform>())
        {
            Debug.Log("[*&^%$#@!`] MenuMatchOverMP's child.name=" + item.name);
        }

        CurrencyUI.Instance().Show(true);

        // Random.Range over ints excludes 10, so the native bridge call below runs in 3 of 10
        // openings.
        if (Random.Range(0, 10) < 3)
        {
            using (AndroidJavaClass bridgeClass = new AndroidJavaClass("org.roid.sharp.ILBridge"))
            {
                bridgeClass.CallStatic("mediaLoadInter");
            }
        }
    }

    public void ResultsSound()
    {
        if(placement == 1)
        {
            SoundManager.PlaySound2D(GameSound.Menu_Results_First, 1f);
            confettii.Play();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1f);
        }
    }

    /// <summary>
    /// Counts the match, grants this match's coins, then resets the extra buttons and shows at most
    /// one of them.
    /// </summary>
    public void DoResultsMenu()
    {
        JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.DEATH);

        GameController.IncrementMatchRun();
        localMatchesRun++;

        // Computed before the grant and adds coinsCollected explicitly, so it already includes
        // this match's coins.
        int totalCoins = GameController.numCoins + coinsCollected;

        GiveCollectedCoins();

        continueButtons.SetActive(true);
        singleHomeButton.SetActive(false);
        noAdsButton.SetActive(false);
        rewardedAdButton.SetActive(false);
        freeCoinsButton.SetActive(false);
        lootBoxButton.SetActive(false);

        // localMatchesRun has just been incremented, so this fires on results screens 1, 4, 7 and
        // so on, provided a video is available.
        if (AdController.Instance().IsRewardedVideoAvailable() && (localMatchesRun + 2) % 3 == 0)
        {
            doRewardedVid = true;
        }

        // Whether the no-ads button shows follows the result of the interstitial call, and only
        // for players without no-ads after their first match.
        if (AdController.noAds == 0 && GameController.matchesRun > 1)
        {
            noAdsButton.SetActive(AdController.Instance().ShowInterstitialAd());

            if(WizTimer.Instance().SpecialOfferAvailable())
            {
                noAdsSpecialOffer.gameObject.SetActive(true);
            }
            else
            {
                noAdsSpecialOffer.gameObject.SetActive(false);
            }
        }

        // The free-coins button has first priority, on the first match and on every 10th match.
        // Otherwise a loot box is offered at 100 or more coins, and after that the pending
        // rewarded video.
        if ((GameController.matchesRun == 1) || (GameController.matchesRun % pointsPerKill == 0))
        {
            noAdsButton.SetActive(false);
            freeCoinsButton.SetActive(true);

            // On the first match with 40 or more coins, the continue buttons are hidden;
            // OfferLootCrate later shows the single home button in this case.
            if (GameController.matchesRun == 1 && totalCoins >= 40)
            {
                continueButtons.SetActive(false);
            }
        }
        else if(totalCoins >= 100)
        {
            noAdsButton.SetActive(false);
            lootBoxButton.SetActive(true);
        }
        else if(doRewardedVid)
        {
            noAdsButton.SetActive(false);
            rewardedAdButton.SetActive(true);
            AdController.vidOffered = true;
            doRewardedVid = false;
        }
    }

    /// <summary>
    /// Grants a fixed 20 coins for a finished video and offers the loot crate if that brings the
    /// balance to 100.
    /// </summary>
    public void FinishedRewardedVideo()
    {
        rewardedAdButton.SetActive(false);
        GiveRewardedCoins(20);

        ConfirmationWindow.Instance().Open(Localizer.String("gr_77", false, "20"));
        getCoinsText.text = "+" + 20;
        dmAnimator.SetTrigger("GetCoins");

        if(GameController.numCoins + 20 >= 100)
        {
            StartCoroutine(OfferLootCrate());
        }
    }

    public void ShowPictureButton()
    {
        pictureButton.gameObject.SetActive(true);
        pictureButton.Play("pictureButton_appear");
    }

    /// <summary>
    /// Clears donePopulate so the next match can be scored. A non-empty name joins that room;
    /// otherwise a random room is joined with fill-room matchmaking.
    /// </summary>
    public void PlayAgain(string name, bool friendGame = false)
    {
        donePopulate = false;

        dmAnimator.SetTrigger("static");

        MatchManager.Instance().CleanUp();

        SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1f);
        if (!string.IsNullOrEmpty(name))
        {
            NetworkManagerWiz.Instance().JoinGame(name, false, friendGame);
        }
        else
        {
            NetworkManagerWiz.Instance().JoinRandomGame(false, MatchmakingMode.FillRoom);
        }
    }

    public void OpenPrizeCrate()
    {
        prizePanel.OpenPrizeCrate();

        dmAnimator.SetTrigger("static");

        // The loot box button hides six seconds after opening only if the balance dropped under
        // 100.
        StartCoroutine(CheckNumCoinStatus());
    }

    private IEnumerator CheckNumCoinStatus()
    {
        yield return new WaitForSeconds(6f);
        if (GameController.numCoins < 100)
        {
            this.lootBoxButton.SetActive(false);
        }
    }

    /// <summary>
    /// The payout falls by 10 for each earlier claim and stays at the floor after four: 60, 50, 40,
    /// 30, then 20 from then on. The claim count is kept in PlayerPrefs.
    /// </summary>
    public void FreeCoinsPressed()
    {
        using (AndroidJavaClass bridgeClass = new AndroidJavaClass("org.roid.sharp.ILBridge"))
        {
            bridgeClass.CallStatic("mediaLoadInter");
        }

        freeCoinsButton.SetActive(false);
        int timesReceived = PlayerPrefs.GetInt("numPrizesGiven", 0);
        int coinsWon = 60 - (pointsPerKill * Mathf.Min(4, timesReceived));
        GiveRewardedCoins(coinsWon);
        getCoinsText.text = "+" + coinsWon;
        PlayerPrefs.SetInt("numPrizesGiven",(timesReceived + 1));
        dmAnimator.SetTrigger("GetCoins");

        if (GameController.numCoins + coinsWon >= 100)
        {
            StartCoroutine(OfferLootCrate());
        }
    }

    /// <summary>
    /// Shows the loot box after 1.8 seconds. On the first match it also shows the single home
    /// button six seconds after that.
    /// </summary>
    private IEnumerator OfferLootCrate()
    {
        yield return new WaitForSeconds(1.8f);
        lootBoxButton.SetActive(true);
        if (GameController.matchesRun == 1)
        {
            yield return new WaitForSeconds(6f);
            singleHomeButton.SetActive(true);
        }
    }

    public void WatchAdPressed()
    {
        AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
    }

    /// <summary>
    /// Dismisses the trophy animation and grants 5 gems.
    /// </summary>
    public void TrophyPrizeAccepted()
    {
        AndroidJavaClass bridgeClass = new AndroidJavaClass("org.roid.sharp.ILBridge");
        bridgeClass.CallStatic("mediaLoadInter");

        dmAnimator.SetTrigger("Dismiss");
        CurrencyUI.Instance().GiveRewardedGems(5, 1, 0);
    }

    /// <summary>
    /// Lets Populate score again without going through PlayAgain.
    /// </summary>
    public void ClearDonePopulate()
    {
        donePopulate = false;
    }

}
