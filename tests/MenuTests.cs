/*
 * The menu scene is driven by button presses, key presses, pause and resume, and checked through
 * PlayerPrefs, the static GameController fields and on-screen texts. TestHost.Start can seed
 * PlayerPrefs before boot, and TestHost.Restart boots again with the stored prefs, so many tests
 * store a value in one session and read it back in the next. The tests cover first-boot profile
 * defaults, clamping of stored upgrade levels, menu switching, the tutorial prompt and tutorial,
 * settings toggles, escape handling, social and share prizes, the rate-us prompt, a downloaded
 * promo, and the soldier stand and best-rank snapshot.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu jobs played through the example's menu scene, then the rules they rest on.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// activeInHierarchy is false when any parent is inactive, not only the object itself.
    /// </summary>
    private static bool Active(string objectName)
    {
        return SceneKit.Find(objectName).activeInHierarchy;
    }

    [Fact]
    public void BootSetsUpTheProfileAndASecondStartReadsItBack()
    {
        TestHost.Start();
        Assert.True(Active("StartPanel"));
        // A fresh profile starts with 40 coins.
        Assert.Equal(40, GameController.numCoins);
        string friendId = PlayerPrefs.GetString("friendId");
        // The friend id is 32 lowercase hex characters, and the head is one of eight defaults.
        Assert.Matches("^[0-9a-f]{32}$", friendId);
        string head = PlayerPrefs.GetString("defaultHeadId");
        Assert.Matches("^(male|female)_head_0[0-3]$", head);
        Assert.Contains(Clothing.SelectedClothingId(Clothing.Type.SHIRT), new[] { "clothing_shirt_001", "clothing_shirt_01" });
        Assert.Contains(Clothing.SelectedClothingId(Clothing.Type.PANTS), new[] { "clothing_pants_00", "clothing_pants_01" });
        Assert.Equal("GLOBAL RANK: --", TestHost.Text("HighestRankText"));
        Assert.Equal("GR_56: gr_57", TestHost.Text("Rank"));
        // With no stored best rank, the default of 1000 is written.
        Assert.Contains("\"rank\":1000", PlayerPrefs.GetString("highScoreInfo"));

        PlayerPrefs.SetInt("numCoins", 75);
        // A restart keeps PlayerPrefs, so the stored friend id, head and coin count are read back
        // rather than made again.
        TestHost.Restart();
        TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
        Assert.Equal(friendId, PlayerPrefs.GetString("friendId"));
        Assert.Equal(head, GameController.defaultHeadId);
        Assert.Equal("75", TestHost.Text("CoinsText"));
    }

    [Fact]
    public void StoredUpgradeLevelsAreClampedAndStatsAndTrophyReadBack()
    {
        TestHost.Start(() =>
        {
            PlayerPrefs.SetInt("speedLevel", 9);
            PlayerPrefs.SetInt("armorLevel", -3);
            PlayerPrefs.SetInt("ammoLevel", 4);
            PlayerPrefs.SetInt("trophyUnlocked", 3);
            PlayerPrefs.SetString("playerStats", "{\"onlineKills\":7}");
        });
        // The stored levels are clamped: 9 becomes 5, -3 becomes 0, 4 stays, and the
        // coin-multiplier level with no stored value reads 0.
        Assert.Equal(new[] { 5, 0, 4, 0 }, new[] { GameController.speedLevel, GameController.armorLevel, GameController.ammoLevel, GameController.coinMultLevel });
        Assert.Equal("5/5", TestHost.Text("SpeedLevelText"));
        // A level at its maximum shows 5/5, with "--" for the price.
        Assert.Equal("--", TestHost.Text("SpeedPriceText"));
        Assert.Equal("7", TestHost.Text("OnlineKillsText"));
        Assert.Equal("GR_56: gr_60", TestHost.Text("Rank"));
        // The stored trophy value 3 lights the third icon but not the fourth.
        Assert.True(Active("TrophyIcon3"));
        Assert.False(Active("TrophyIcon4"));
    }

    [Fact]
    public void MenusSwitchAndPlayJoinsAMatchThatTheLeaveButtonEnds()
    {
        TestHost.Start();
        TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
        Assert.True(Active("TutorialPrompt"));

        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        Assert.True(Active("CharacterPanel"));
        Assert.False(Active("StartPanel"));
        TestHost.Press("CharacterBackButton", "MenuSwitchButton.OnClick");
        Assert.True(Active("StartPanel"));
        // lastMenu keeps the menu that was just left.
        Assert.Equal(MenuType.CHARACTER, MenusManager.lastMenu);

        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(1f);
        Assert.True(PhotonNetwork.inRoom);
        Assert.NotNull(MatchManager.Instance());
        Assert.False(Active("StartPanel"));

        // The quit press comes first and the leave button second; half a second later the match is
        // gone and the start panel is back.
        TestHost.Press("QuitButton", "BackButton.Press");
        TestHost.Press("LeaveButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(0.5f);
        Assert.True(Active("StartPanel"));
        Assert.Null(SceneKit.Find("MatchManager"));
    }

    [Theory]
    [InlineData(1, false, false)]
    [InlineData(0, true, false)]
    public void TutorialPromptShowsOnlyBeforeAnyMatchOrTutorial(int matchesRun, bool didTutorial, bool shown)
    {
        // The prompt is hidden once a match has been run or the tutorial has been done.
        TestHost.Start(() =>
        {
            PlayerPrefs.SetInt("matchesRun", matchesRun);
            if (didTutorial)
            {
                GameController.SetDoneTutorial();
            }
        });
        TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
        Assert.Equal(shown, Active("TutorialPrompt"));
    }

    [Fact]
    public void PromptedTutorialEndsWhenItsHologramsAreHitAndCountsNoMatch()
    {
        TestHost.Start();
        TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
        Program.Run(new string[] { "click", "TutorialButton" });
        TestHost.Wait(1f);
        // The tutorial runs as a TutorialManager match and has already started within 1 s.
        Assert.True(MatchManager.Instance() is TutorialManager && MatchManager.Instance().MatchStarted());
        for (int i = 1; i <= 3; i++)
        {
            // Hitting all three holograms ends the tutorial.
            TestHost.Press("HologramEnemy#" + i, "HologramEnemy.Hit");
        }
        TestHost.Wait(1f);
        Assert.True(Active("StartPanel"));
        Assert.False(Active("MatchOverPanel"));
        Assert.True(GameController.HasDoneTutorial());
        // The tutorial returns to the start panel without a match-over screen, marks itself done
        // and leaves matchesRun at 0.
        Assert.Equal(0, GameController.matchesRun);
        TestHost.Restart();
        TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
        Assert.False(Active("TutorialPrompt"));
    }

    [Fact]
    public void TogglesFlipAreStoredAndReadBackOnRestart()
    {
        TestHost.Start();
        TestHost.Press("SettingsButton", "MenuSwitchButton.OnClick");
        TestHost.Press("MenuStart", "MenuStart.ToggleSound");
        TestHost.Press("MenuStart", "MenuStart.ToggleAimAssist");
        TestHost.Press("MenuStart", "MenuStart.ToggleInvites");
        Assert.Equal(0f, AudioListener.volume);
        // The three toggles start on; one press each turns them off, stores 0 and, for sound,
        // mutes the AudioListener.
        Assert.Equal(new[] { 0, 0, 0 }, new[] { PlayerPrefs.GetInt("sound"), PlayerPrefs.GetInt("aimAssist"), PlayerPrefs.GetInt("gameInvites") });
        TestHost.Press("MenuStart", "MenuStart.ToggleOnline");
        Assert.False(NetworkManagerWiz.IsInOfflineMode());

        // Volume is set back to 1 by hand, so the check after restart shows the stored sound
        // setting rather than a leftover value.
        AudioListener.volume = 1f;
        TestHost.Restart();
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(GameController.aimAssist);
        Assert.False(GameController.gameInvites);
        // After restart, offline mode reads true again even though the toggle had turned it off.
        Assert.True(NetworkManagerWiz.IsInOfflineMode());
        TestHost.Press("MenuStart", "MenuStart.ToggleSound");
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
    }

    [Fact]
    public void EscapePressesTheHighestActiveBackButtonAndQuitBackExits()
    {
        TestHost.Start();
        TestHost.Press("SettingsButton", "MenuSwitchButton.OnClick");
        Program.Run(new[] { "key", "escape" });
        // Escape from the settings panel goes back to the start panel.
        Assert.True(Active("StartPanel"));

        ConfirmationWindow.Instance().Open("x");
        Program.Run(new[] { "key", "escape" });
        // With the confirmation window open, escape closes it and does not exit.
        Assert.False(Active("ConfirmationPanel"));
        Assert.False(TestHost.Logged("ILBridge.exit"));

        Program.Run(new[] { "key", "escape" });
        // Escape on the start panel calls the exit bridge.
        Assert.True(TestHost.Logged("AndroidJava: org.roid.sharp.ILBridge.exit("));
    }

    [Fact]
    public void SocialLinkUnlocksTheEntryOnceOnReturnAndRateUsCountsAndRates()
    {
        TestHost.Start();
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        // Every Clothing that wakes unlocks the social pieces, so one is locked as a cloud restore would.
        Clothing.LockId("clothing_shoes_35");
        ClothingPanelEntry entry = SceneKit.Find("ShoesEntries").GetComponentsInChildren<ClothingPanelEntry>()
            .First(e => (string)SceneKit.Get(e, "id") == "clothing_shoes_35");
        // Refresh makes the entry show the locked state set just before.
        entry.Refresh();
        entry.OnPressed();
        Assert.True(TestHost.Logged("OpenURL: https://www.youtube.com/example"));
        // Pressing the entry opens its link but leaves the piece locked until the app returns.
        Assert.False(Clothing.IsIdUnlocked("clothing_shoes_35"));

        Program.Run(new[] { "pause" });
        Program.Run(new[] { "resume" });
        // The pause and resume pair counts as the return, which unlocks the piece and shows a
        // prize message.
        Assert.True(Clothing.IsIdUnlocked("clothing_shoes_35"));
        Assert.Equal("Prize Unlocked!", TestHost.Text("MessageText"));
        ConfirmationWindow.Instance().Close();
        Program.Run(new[] { "pause" });
        Program.Run(new[] { "resume" });
        // A second return shows no message, so the unlock is reported once.
        Assert.False(Active("ConfirmationPanel"));

        Assert.Equal(1, PlayerPrefs.GetInt("gameLaunchesRateUs"));
        TestHost.Restart();
        // Each start adds one to gameLaunchesRateUs.
        Assert.Equal(2, PlayerPrefs.GetInt("gameLaunchesRateUs"));
        TestHost.Press("RateUsPrompt", "RateUsPrompt.PressedYes");
        Assert.Equal(1, PlayerPrefs.GetInt("DidRateUs"));
        // Pressing yes stores DidRateUs = 1 and opens the store page.
        Assert.True(TestHost.Logged("OpenURL: https://play.google.com/store/apps/details?id=com.example.game"));
    }

    [Fact]
    public void SharePrizeUnlocksOnlyOnACompletedShare_RateUsPromptShowsOnTheFourthLaunch()
    {
        // Three stored launches make this start the fourth, which shows the rate-us panel.
        TestHost.Start(() => PlayerPrefs.SetInt("gameLaunchesRateUs", 3));
        Assert.True(Active("RateUsPanel"));
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        Clothing.LockId("clothing_shirt_000");
        ClothingPanelEntry entry = SceneKit.Find("ShirtEntries").GetComponentsInChildren<ClothingPanelEntry>()
            .First(e => (string)SceneKit.Get(e, "id") == "clothing_shirt_000");
        entry.OnPressed();
        HighScoreSnapshot.Instance().Share(entry);
        // Starting a share does not unlock the prize; only the "COMPLETED" share result does.
        Assert.False(Clothing.IsIdUnlocked("clothing_shirt_000"));
        TestHost.Press("HighScoreSnapshot", "HighScoreSnapshot.FinishedSharing", "COMPLETED");
        Assert.True(Clothing.IsIdUnlocked("clothing_shirt_000"));
    }

    /// <summary>
    /// Serves the promo icon (a PNG) and link from 127.0.0.1 and runs the sessions in real time.
    /// </summary>
    [Fact]
    public void SecondSessionShowsThePromoAndAClickOpensItsLinkOnce()
    {
        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
        int port = 0;
        HttpListener listener = null;
        // Ports are tried upward from 18900 until one binds; a port in use throws
        // HttpListenerException and the next one is tried.
        for (int p = 18900; listener == null; p++)
        {
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                listener.Start();
                port = p;
            }
            catch (HttpListenerException)
            {
                listener = null;
            }
        }
        Thread server = new Thread(() =>
        {
            // The server answers one request at a time until Stop makes GetContext throw, and that
            // ends the thread.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                string path = context.Request.Url.AbsolutePath;
                // Only /icon.png and /link.txt return bodies; any other path gets an empty 404.
                byte[] body = path == "/icon.png" ? png : path == "/link.txt" ? System.Text.Encoding.UTF8.GetBytes("https://promo.example/game") : new byte[0];
                context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        // A background thread cannot keep the test process alive if the listener is never stopped.
        server.IsBackground = true;
        server.Start();
        string root = "http://127.0.0.1:" + port + "/";
        // These variables point the promo download at the local server for the sessions below.
        Environment.SetEnvironmentVariable("PROMO_TEXTURE_URL", root + "icon.png");
        Environment.SetEnvironmentVariable("PROMO_LINK_URL", root + "link.txt");
        try
        {
            TestHost.Start();
            TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
            // The first session shows no promo.
            Assert.Null(SceneKit.Find("PromoButton"));

            TestHost.Restart();
            TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
            // Program.Wait runs 1.5 s of real time, so the local downloads can finish.
            Program.Wait(1.5f);
            Assert.True(Active("PromoWidget"));
            TestHost.Press("PromoButton", "PromoButton.OnClick");
            // The click opens the served link exactly once and removes the button.
            Assert.Single(TestHost.Log, line => line.Contains("OpenURL: https://promo.example/game"));
            Assert.Null(SceneKit.Find("PromoButton"));

            TestHost.Restart();
            TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
            Program.Wait(1.5f);
            // After a click, later sessions show no promo.
            Assert.Null(SceneKit.Find("PromoButton"));

            Environment.SetEnvironmentVariable("PROMO_LINK_URL", root + "missing.txt");
            TestHost.Restart();
            TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
            // When the link download returns 404, the button is made at first and removed once the
            // failed download has been handled.
            Assert.NotNull(SceneKit.Find("PromoButton"));
            Program.Wait(1.5f);
            Assert.Null(SceneKit.Find("PromoButton"));
        }
        finally
        {
            // The environment is cleared and the listener stopped even when an assertion fails, so
            // later tests do not see the promo server.
            Environment.SetEnvironmentVariable("PROMO_TEXTURE_URL", null);
            Environment.SetEnvironmentVariable("PROMO_LINK_URL", null);
            listener.Stop();
        }
    }

    [Fact]
    public void SoldierStandWearsTheSelectionAndRemoveButtonTakesAPieceOff()
    {
        TestHost.Start();
        Transform stand = (Transform)SceneKit.Get(SoldierStand.Instance(), "bodyParent");
        string shirt = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
        Assert.Equal(Head.SelectedHeadId(), stand.GetComponentInChildren<Head>().Id());
        Assert.Contains(shirt, stand.GetComponentsInChildren<Clothing>().Select(c => c.Id()));
        // The stand holds the selected head and clothing, and the pistol_1911 gun.
        Assert.Equal("pistol_1911", stand.GetComponentInChildren<Gun>().Id());

        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        TestHost.Press("ShirtRemoveButton", "RemoveButton.OnPressed");
        // Removing the shirt sets its selection to an empty string and takes it off the stand,
        // while the pants stay on.
        Assert.Equal(string.Empty, Clothing.SelectedClothingId(Clothing.Type.SHIRT));
        Assert.DoesNotContain(shirt, stand.GetComponentsInChildren<Clothing>().Select(c => c.Id()));
        Assert.Contains(Clothing.SelectedClothingId(Clothing.Type.PANTS), stand.GetComponentsInChildren<Clothing>().Select(c => c.Id()));
    }

    [Theory]
    [InlineData(2, 4, "2nd")]
    [InlineData(1, 5, "1st")]
    [InlineData(1000, 0, "")]
    public void StoredBestRankPosesTheSnapshotAndShowsThePictureButton(int rank, int pose, string rankText)
    {
        string info = "{\"rank\":" + rank + ",\"headId\":\"female_head_00\",\"baseClothingIds\":[\"clothing_shirt_001\"],\"armor\":[],\"guns\":[{\"baseId\":\"smg_00\",\"rarity\":1,\"type\":1}]}";
        TestHost.Start(() => PlayerPrefs.SetString("highScoreInfo", info));
        HighScoreSnapshot snapshot = HighScoreSnapshot.Instance();
        Assert.True(Active("SnapshotDisplay"));
        SceneKit.Find("PictureButton").SetActive(false);
        snapshot.MakeHighestSnapshot();
        // The picture button stays hidden while the snapshot is being made and returns after 0.3
        // s.
        Assert.False(SceneKit.Find("PictureButton").activeSelf);
        TestHost.Wait(0.3f);
        Transform body = (Transform)SceneKit.Get(snapshot, "bodyParent");
        Assert.Equal(pose, body.GetComponentInChildren<Animator>().GetInteger("Pose"));
        Assert.Equal("female_head_00", body.GetComponentInChildren<Head>().Id());
        Assert.Equal("smg_00", body.GetComponentInChildren<Gun>().Id());
        GameObject[] plaques = (GameObject[])SceneKit.Get(snapshot, "rankPlaqueImages");
        // Of the three plaques, only the one at index rank - 1 is shown, so rank 1000 shows none.
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i == rank - 1), plaques.Select(p => p.activeSelf));
        Assert.Equal(rankText, ((Text)SceneKit.Get(snapshot, "rankText")).text);
        Assert.True(SceneKit.Find("PictureButton").activeSelf);
    }

    [Fact]
    public void EmptyStoredBestRankIsReplacedByTheDefault()
    {
        TestHost.Start(() => PlayerPrefs.SetString("highScoreInfo", string.Empty));
        // An empty stored value is replaced by the default profile with rank 1000 and the
        // pistol_1911 gun.
        Assert.Equal(1000, HighScoreSnapshot.highestRank);
        Assert.Contains("\"rank\":1000", PlayerPrefs.GetString("highScoreInfo"));
        Assert.Contains("pistol_1911", PlayerPrefs.GetString("highScoreInfo"));
    }
}
