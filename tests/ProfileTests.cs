/*
 * Drives cloud backup and restore, the sign-in prompt, the level display and deep-link invites
 * through the menu scene, then checks the XP table and invite parsing directly. The sign-in
 * identity and the invite URL come from environment variables that With sets for one test only.
 * Starting PlayerPrefs are written in TestHost.Start's callback so the scene reads them when it
 * loads. Prompts and messages are checked by the exact text their labels show.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The profile jobs (cloud backup, progression and invites) through the example's menu
/// scene, then the rules they rest on: the XP table and deep-link invite parsing.
/// </summary>
public class ProfileTests
{
    /// <summary>
    /// Runs the test with the settings given (name, value pairs), clearing them afterwards.
    /// </summary>
    private static void With(Action test, params string[] settings)
    {
        // Settings must come as name, value pairs: with an odd count, settings[i + 1] is out of
        // range and throws before the test runs.
        for (int i = 0; i < settings.Length; i += 2)
        {
            Environment.SetEnvironmentVariable(settings[i], settings[i + 1]);
        }
        try
        {
            test();
        }
        finally
        {
            // Setting a variable to null removes it, so a failing test leaves no setting behind
            // for the next one. Values that existed before the test are not restored.
            for (int i = 0; i < settings.Length; i += 2)
            {
                Environment.SetEnvironmentVariable(settings[i], null);
            }
        }
    }

    private static void Accept()
    {
        // Accepts whichever cloud prompt is open, whether backup or restore.
        TestHost.Press("GameController", "GameController.OnCloudPromptAccept");
    }

    [Fact]
    public void BackupThenChangeThenRestoreBringsTheProfileBack()
    {
        With(() =>
        {
            TestHost.Start(() =>
            {
                PlayerPrefs.SetInt("numCoins", 300);
                PlayerPrefs.SetInt("numGems", 50);
                PlayerPrefs.SetInt("speedLevel", 2);
                PlayerPrefs.SetInt("clothing_hat_01", 1);
            });
            TestHost.Press("GameController", "GameController.OnBackupUnlockablesPressed");
            Assert.Equal("gr_200", TestHost.Text("CloudPrompt"));
            Accept();
            Assert.Equal("gr_211", TestHost.Text("CloudMessage"));

            // The upgrade takes speed from 2 to 3 and costs 40 gems (50 to 10), and GetCoins(-200)
            // takes 300 coins to 100. Every value now differs from the backup.
            TestHost.Press("UpgradeBar", "UpgradeBar.Upgrade", "0");
            GameController.GetCoins(-200);
            Clothing.LockId("clothing_hat_01");
            Assert.Equal(new[] { 100, 10, 3 }, new[] { GameController.numCoins, GameController.numGems, GameController.speedLevel });

            // A restore puts back the three backed-up counters, writes speedLevel to PlayerPrefs,
            // unlocks the hat again and refreshes the gem label.
            TestHost.Press("GameController", "GameController.OnRestoreUnlockablesPressed");
            Accept();
            Assert.Equal("gr_213", TestHost.Text("CloudMessage"));
            Assert.Equal(new[] { 300, 50, 2 }, new[] { GameController.numCoins, GameController.numGems, GameController.speedLevel });
            Assert.Equal(2, PlayerPrefs.GetInt("speedLevel"));
            Assert.True(Clothing.IsIdUnlocked("clothing_hat_01"));
            Assert.Equal("50", TestHost.Text("GemsText"));
        }, "SOCIAL_USER_ID", "g123", "SOCIAL_USER_NAME", "Ann");
    }

    [Fact]
    public void NotSignedInShowsTheSignInPromptThenTheFailure()
    {
        // With no SOCIAL_USER_ID set, a backup asks for sign-in first. Accepting closes the prompt
        // and shows a failure message, which the escape key then closes.
        TestHost.Start();
        TestHost.Press("GameController", "GameController.OnBackupUnlockablesPressed");
        Assert.Equal("gr_194 Google Play gr_198", TestHost.Text("CloudPrompt"));
        Accept();
        Assert.False(SceneKit.Find("CloudPrompt").activeSelf);
        Assert.Equal("gr_199", TestHost.Text("CloudMessage"));
        Program.Run(new[] { "key", "escape" });
        Assert.False(SceneKit.Find("CloudMessage").activeSelf);
    }

    [Fact]
    public void RestoreWithoutABackupShowsTheFailureAndKeepsTheProfile()
    {
        With(() =>
        {
            // The user id has no stored backup, so the restore fails and the seeded 70 coins stay.
            TestHost.Start(() => PlayerPrefs.SetInt("numCoins", 70));
            TestHost.Press("GameController", "GameController.OnRestoreUnlockablesPressed");
            Accept();
            Assert.Equal("gr_214", TestHost.Text("CloudMessage"));
            Assert.Equal(70, GameController.numCoins);
        }, "SOCIAL_USER_ID", "nobody");
    }

    [Fact]
    public void LevelNamesAndADeepLinkInviteFromTheStartMenu()
    {
        string lobby = "00112233445566778899aabbccddeeff";
        With(() =>
        {
            // A highScore of 250 shows level 2 with the bar filled to 45/115. The saved player
            // name is a fixed prefix with a three-digit suffix.
            TestHost.Start(() => PlayerPrefs.SetInt("highScore", 250));
            Assert.Equal("2", TestHost.Text("LevelText"));
            Assert.Equal(45f / 115f, TestHost.Find<Image>("LevelProgressFill").fillAmount, 4);
            Assert.Matches("^gr_138 [0-9]{3}$", PlayerPrefs.GetString("playerName"));

            // After 28 seconds the invite has been acted on. The friend from the URL is listed,
            // the room joined is named by the lobby id, and every bot has a distinct fake name
            // made of a prefix and two digits.
            TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
            TestHost.Wait(28f);
            Assert.Contains(NetworkManagerWiz.Instance().Friends(), f => f.friendId == "c0ffee" && f.displayName == "Ann B");
            Assert.Equal(lobby, PhotonNetwork.room.Name);
            string[] bots = UnityEngine.Object.FindObjectsOfType<AIPlayer>().Select(b => (string)SceneKit.Get(b, "fakeName")).ToArray();
            Assert.NotEmpty(bots);
            Assert.All(bots, name => Assert.Matches("^gr_169[0-9]{2}$", name));
            Assert.Equal(bots.Length, bots.Distinct().Count());

            // Starting again after leaving neither rejoins the lobby nor adds the friend a second
            // time, because the URL is handled once.
            TestHost.Press("QuitButton", "BackButton.Press");
            TestHost.Press("LeaveButton", "MenuSwitchButton.OnClick");
            TestHost.Press("MenuStart", "MenuStart.DoStartStuff");
            TestHost.Wait(1f);
            Assert.False(PhotonNetwork.inRoom);
            Assert.Single(NetworkManagerWiz.Instance().Friends());
        }, "DEEP_LINK_URL", "https://game.example/join?friendId=c0ffee&displayName=Ann+B&lobbyId=" + lobby);
        // After a restart the friend is still listed, so the invited friend is kept across runs.
        TestHost.Restart();
        Assert.Contains(NetworkManagerWiz.Instance().Friends(), f => f.friendId == "c0ffee" && f.displayName == "Ann B");
    }

    [Theory]
    [InlineData(99, 0, 0, 0.99f)]
    [InlineData(100, 1, 100, 0f)]
    [InlineData(9449, 16, 7450, 1999f / 2000f)]
    [InlineData(9450, 17, 9450, 0f)]
    [InlineData(12449, 18, 11450, 0.5f - 1f / 2000f)]
    public void XpTableLevelsAndProgress(int xp, int level, int levelXp, float progress)
    {
        // Worked rows: at 9449 XP the player is level 16, which starts at 7450, and progress
        // 1999/2000 puts level 17 at 9450. At 12449 XP, level 18 starts at 11450, so progress is
        // 999/2000 = 0.4995.
        TestHost.Start();
        Assert.Equal(level, GameController.XpToLevel(xp));
        Assert.Equal(levelXp, GameController.LevelToXp(level));
        Assert.Equal(progress, GameController.ProgressToNextLevelNormalized(xp), 4);
    }

    /// <summary>
    /// Each case uses its own URL: an invite URL is handled once per process.
    /// </summary>
    [Theory]
    [InlineData("https://game.example/a?friendId=f1&displayName=Bo&lobbyId=0123456789abcdef0123456789abcdef", "f1", "Bo", true)]
    [InlineData("https://game.example/b?friendId=f2&lobbyId=0123456789ABCDEF0123456789ABCDEF", null, null, false)]
    [InlineData("https://game.example/c?friendId=null&displayName=Bo&lobbyId=0123456789abcdef0123456789abcde", null, null, false)]
    public void DeepLinkInvitesAreParsedFromTheUrl(string url, string friendId, string displayName, bool lobby)
    {
        With(() =>
        {
            TestHost.Start();
            string id, name, lobbyId;
            // The first URL parses both invites. The second has no displayName, so the friend
            // invite fails, and its upper-case lobby id is rejected. The third has friendId
            // "null", so the friend invite fails, and its 31-character lobby id is rejected.
            Assert.Equal(friendId != null, GameController.ParseFriendInvite(out id, out name));
            Assert.Equal(friendId, id);
            Assert.Equal(displayName, name);
            Assert.Equal(lobby, GameController.ParseLobbyInvite(out lobbyId));
            // Parsing a second time returns false for both invites even when the first parse
            // failed, so a single handling uses up the URL.
            Assert.False(GameController.ParseFriendInvite(out id, out name));
            Assert.False(GameController.ParseLobbyInvite(out lobbyId));
        }, "DEEP_LINK_URL", url);
    }
}
