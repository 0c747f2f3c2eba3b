/*
 * Drives the start menu. MenusManager.OpenMenu calls OpenMenu, which forces offline mode,
 * refreshes settings, sound, trophies, rank and the spend badge, and picks title animations from
 * the menu just left. DoStartStuff then shows the tutorial, promo and offer buttons and tries a
 * lobby rejoin. The private doTutorial flag carries a tutorial request from OpenMenu to
 * DoStartStuff, and the static showFlag counts opens across instances. Update greys out the
 * friends button while offline, and the Toggle methods flip a setting and play the matching slide
 * animation.
 */
using UnityEngine;
using System.Collections;
using AdColony;
using AppAdvisory.social;
using System.Collections.Generic;

public class MenuStart : Menu {
    public Animation onlineToggleAnim;
    public Animation soundToggleAnim;
    public Animation aimAssistToggleAnim;
    public Animation inviteToggleAnim;
    bool soundOn = true;

    [SerializeField]
    private Animator titleAnim;
    [SerializeField]
    private Animator menuAnim;
    [SerializeField]
    private PromoButton crossPromo;
    [SerializeField]
    private GameObject freeGemsButton;
    [SerializeField]
    private RewardBox rewardBox;
    [SerializeField]
    private UnityEngine.UI.Text highestRankText;
    [SerializeField]
    private GameObject tutorialCharButton;
    [SerializeField]
    private GameObject tutorialPrompt;
    [SerializeField]
    private GameObject spendNotification;
    [SerializeField]
    private UnityEngine.UI.Text notificationCount;
    [SerializeField]
    private UpgradeBar upgrader;
    [SerializeField]
    private UnityEngine.UI.Text rank;
    [SerializeField]
    private GameObject[] trophyIcons;
    [SerializeField]
    private GameObject specialOfferButton, christmasOfferButton;
    [SerializeField]
    private LobbyManager lobbyManager;
    [SerializeField]
    private GameObject gameLobbyMenuObj, matchmakingMenuObj;
    [SerializeField]
    private GameObject friendsButtonGreyOut;
    /// <summary>
    /// Time.time at which Update next refreshes the friends grey-out; it starts at 0, so the first
    /// Update with the menu shown refreshes at once.
    /// </summary>
    private float nextFriendsGreyOut;

    /// <summary>
    /// Set in OpenMenu and consumed once by DoStartStuff, which shows the tutorial character button
    /// and clears it.
    /// </summary>
    private bool doTutorial = false;

    private UnityEngine.SocialPlatforms.ILeaderboard leaderboard;

    void Start() {
        highestRankText.text = "GLOBAL RANK: --";

        // GetComponentsInChildren includes this object's own Transform and, by default, skips
        // inactive children; only children with these three exact names are switched off.
        foreach (Transform child in GetComponentsInChildren<Transform>()) {
            print("[*&^%$#@!`] Just Test Stub");
            print("[*&^%$#@!`] MenuStart's Children:" + child.name);
            if (child.name.Equals ("ButtonNews" )) {
				child.gameObject.SetActive(false);
			} else if (child.name.Equals ("Guns_Royale_Title" )) {
				child.gameObject.SetActive(false);
			} else if (child.name.Equals("TitleAnimation" )) {
				child.gameObject.SetActive(false);
			}
        }

    }

    void Update ()
    {
        // Throttled to one refresh every 0.2 seconds while the base class's menu object is active;
        // e.g. a refresh at 3.0s sets the next one for 3.2s.
        if (menuObj.activeSelf && Time.time >= nextFriendsGreyOut)
        {
            friendsButtonGreyOut.SetActive(NetworkManagerWiz.IsInOfflineMode());
            nextFriendsGreyOut = Time.time + 0.2f;
        }
    }

    public static int showFlag;

    public override void OpenMenu() {
        Debug.Log ("[*&^%$#@!`] MenuStart->OpenMenu() start....");

        // Random.Range(0,10) returns 0 to 9, so 0, 1 and 2 pass, a 3 in 10 chance. showFlag is
        // static and only incremented at the end of OpenMenu, so the first open skips this call
        // and makes the one-time bridge call further down instead.
        if ((UnityEngine.Random.Range(0,10) < 3) && (showFlag > 0)){
            new AndroidJavaClass("org.roid.sharp.ILBridge").CallStatic("mediaLoadInter");
        }

        inviteToggleAnim.gameObject.SetActive(false);
        onlineToggleAnim.gameObject.SetActive(false);

        NetworkManagerWiz.Instance().EnterOfflineMode(false);

        Debug.Log ("[*&^%$#@!`] MenuStart->OpenMenu() OfflineMode setted");


        ServerSideSettings.Instance().FetchSettings(false);
        base.OpenMenu();

        rewardBox.Activate();

        // lastMenu holds the menu just left, because MenusManager.OpenMenu records it before
        // calling this method. Returning from the character or friends menu keeps the title state;
        // any other origin replays the title and hides currency until DoStartStuff shows it.
        if (MenusManager.lastMenu != MenuType.CHARACTER && MenusManager.lastMenu != MenuType.FRIENDS)
        {
            menuAnim.SetTrigger("Reset");
            titleAnim.SetTrigger("TitleLoad");

            CurrencyUI.Instance().Show(false);

            if (GameController.menuTutorialStatus == 1)
            {
                doTutorial = true;
            }
        }
        else if (MenusManager.lastMenu == MenuType.FRIENDS)
        {
            CurrencyUI.Instance().Show(true);
        }
        else if (GameController.menuTutorialStatus == 1)
        {
            tutorialCharButton.SetActive(true);
        }

        // Only an explicit stored 0 mutes; a missing key means sound on, matching the values
        // ToggleSound writes.
        if (PlayerPrefs.HasKey("sound") && PlayerPrefs.GetInt("sound") == 0) {
            soundOn = false;
            AudioListener.volume = 0.0f;
        }
        else {
            soundOn = true;
            AudioListener.volume = 1.0f;
        }

        UpdateFreeGemsButton();

        UpdateGlobalRankText();


        CheckSpendNotification();

        // Icon i shows when i is at most trophyUnlocked: with 2 unlocked, icons 0 to 2 show, and
        // with a negative value none do.
        for (int i = 0; i < trophyIcons.Length; i++)
            trophyIcons[i].SetActive(i <= TrophiesManager.trophyUnlocked);

        // Maps trophyUnlocked 0 to 7 onto the localized keys gr_57 to gr_64; any value outside
        // that range shows "--".
        string newRank;
        if (TrophiesManager.trophyUnlocked == 7)
            newRank = Localizer.String("gr_64");
        else if (TrophiesManager.trophyUnlocked == 6)
            newRank = Localizer.String("gr_63");
        else if (TrophiesManager.trophyUnlocked == 5)
            newRank = Localizer.String("gr_62");
        else if (TrophiesManager.trophyUnlocked == 4)
            newRank = Localizer.String("gr_61");
        else if (TrophiesManager.trophyUnlocked == 3)
            newRank = Localizer.String("gr_60");
        else if (TrophiesManager.trophyUnlocked == 2)
            newRank = Localizer.String("gr_59");
        else if (TrophiesManager.trophyUnlocked == 1)
            newRank = Localizer.String("gr_58");
        else if (TrophiesManager.trophyUnlocked == 0)
            newRank = Localizer.String("gr_57");
        else
            newRank = "--";
        rank.text = Localizer.String("gr_56", true) + ": " + newRank;
        JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.START);

        ServerSideSettings.Instance().UpdateNews();
        // Alerts run only when DoUpdatePrompts returns false, so they are skipped on any open
        // where it returns true.
        if (!ServerSideSettings.Instance().DoUpdatePrompts())
        {
            ServerSideSettings.Instance().DoAlerts();
        }

        if (showFlag == 0)
        {
            new AndroidJavaClass("org.roid.sharp.ILBridge").CallStatic("mediaLoadBanner");
        }
        showFlag++;

        Debug.Log ("[@!] start IAB -> addPurchase()");
        AndroidJavaClass cls_phelper = new AndroidJavaClass("org.roid.purchase.PurchaseHelper");
        cls_phelper.CallStatic("addPurchase");

    }

    void UpdateGlobalRankText ()
    {
    }

    IEnumerator WaitForLeaderboardInitializationThenUpdateGlobalRank ()
    {
        // Polls at the end of each frame for up to 10 seconds; the rank text is updated only if
        // the leaderboard finished initializing within that window.
        float maxWaitTime = Time.time + 10;
        while (Time.time < maxWaitTime && !LeaderboardManager.IsInitialized())
            yield return new WaitForEndOfFrame();
        if (LeaderboardManager.IsInitialized())
            UpdateGlobalRankText();
    }

    public void DoStartStuff ()
    {
        if (doTutorial)
        {
            tutorialCharButton.SetActive(true);
            doTutorial = false;
        }

        if (GameController.matchesRun == 0 && !GameController.HasDoneTutorial())
        {
            tutorialPrompt.SetActive(true);
        }

        // Once Destroy completes, Unity's overloaded null check treats crossPromo as null, so
        // later calls skip this block.
        if (crossPromo != null)
        {
            if (AdController.noAds == 0)
            {
                crossPromo.Present();
            }
            else
            {
                Destroy(crossPromo.gameObject);
            }
        }

        CurrencyUI.Instance().Show(true);


        Purchaser.Instance().ShowOneTime();
        if (WizTimer.Instance().SpecialOfferAvailable())
        {
            specialOfferButton.SetActive(true);
        }
        else
        {
            specialOfferButton.SetActive(false);
        }

        // The Christmas button needs the special offer button hidden. GetInt returns 0 for a
        // missing key, so a player with no stored purchase qualifies. This method only turns the
        // button on.
        if (!specialOfferButton.activeSelf && PlayerPrefs.GetInt("BoughtChristmasPack") == 0 && ServerSideSettings.CurrentSettings().ShouldShowXmasOffer())
        {
            christmasOfferButton.SetActive(true);
        }

        StartCoroutine(ProcessDeepLink(true));

        lobbyManager.TryRejoin();
    }

    public override void CloseMenu() {
        base.CloseMenu();

        CurrencyUI.Instance().Show(false);
        gameLobbyMenuObj.SetActive(false);
        matchmakingMenuObj.SetActive(false);
    }

    public void ToggleSound () {
        if (soundOn) {
            AudioListener.volume = 0.0f;
            PlayerPrefs.SetInt("sound", 0);
            soundToggleAnim.Play("toggleSlideOff");
            soundOn = false;
        }
        else {
            AudioListener.volume = 1.0f;
            PlayerPrefs.SetInt("sound", 1);
            soundToggleAnim.Play("toggleSlideOn");
            soundOn = true;
        }
    }

    public void ToggleInvites ()
    {
        // The slide follows the value read before the toggle: an enabled setting plays the off
        // slide. ToggleAimAssist below uses the same pattern.
        if (GameController.gameInvites == true) {
            GameController.ToggleInvites();
            inviteToggleAnim.Play("toggleSlideOff");

        } else{
            GameController.ToggleInvites();
            inviteToggleAnim.Play("toggleSlideOn");
        }
    }

    public void ToggleAimAssist ()
    {
        if (GameController.aimAssist == true) {
            GameController.ToggleAimAssist();
            aimAssistToggleAnim.Play("toggleSlideOff");

        } else{
            GameController.ToggleAimAssist();
            aimAssistToggleAnim.Play("toggleSlideOn");
        }
    }

    public void ToggleOnline ()
    {
        // Sound and slide follow the mode before the switch: while offline, it plays the forward
        // sound and slides on as it leaves offline mode.
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            onlineToggleAnim.Play("toggleSlideOn");
            SoundManager.PlaySound2D(GameSound.Menu_Forward);
            NetworkManagerWiz.Instance().ExitOfflineMode();
        }
        else
        {
            onlineToggleAnim.Play("toggleSlideOff");
            SoundManager.PlaySound2D(GameSound.Menu_Back);
            NetworkManagerWiz.Instance().EnterOfflineMode(false);
        }
    }

    public void ShowStartCharacter ()
    {
    }

    public void PlayWhoosh ()
    {
        SoundManager.PlaySound2D(GameSound.Menu_TitleSound);
    }

    public void PlayChing ()
    {
    }

    public void PlayMusic ()
    {
        SoundManager.PlayMenuMusic();
    }

    public void UpdateFreeGemsButton ()
    {
        freeGemsButton.SetActive(true);
    }

    public void CheckSpendNotification ()
    {
        // The lowest of the four upgrade levels, capped at 4, indexes the gem price; e.g. levels
        // 3, 1, 2, 5 give index 1, and all levels at 6 give index 4.
        int level = Mathf.Min
        (
            GameController.speedLevel,
            GameController.ammoLevel,
            GameController.armorLevel,
            GameController.coinMultLevel,
            4
        );

        int price = upgrader.price[level];

        // The three checks set the badge: one affordable currency shows "1", both show "2" as the
        // second check overwrites, and neither hides it. E.g. 150 coins, 10 gems and a price of 20
        // give "1".
        if (GameController.numCoins >= 100 || GameController.numGems >= price)
        {
            spendNotification.SetActive(true);
            notificationCount.text = "1";
        }

        if (GameController.numCoins >= 100 && GameController.numGems >= price)
        {
            spendNotification.SetActive(true);
            notificationCount.text = "2";
        }

        if (GameController.numCoins < 100 && GameController.numGems < price)
        {
            spendNotification.SetActive(false);
        }
    }
}
