using UnityEngine;
using Xunit;

/// <summary>
/// The results of a match (MenuMatchOverMP) and the offers, coins and gems they give.
/// </summary>
public class ResultsTests
{
    private static bool Active(string name)
    {
        return SceneKit.Find(name).activeInHierarchy;
    }

    private static void Start(params (string key, int value)[] prefs)
    {
        TestHost.Start(() =>
        {
            foreach (var pref in prefs)
            {
                PlayerPrefs.SetInt(pref.key, pref.value);
            }
        });
        GameController.difficulty = Difficulty.MEDIUM;
        MenuMatchOverMP.coinsCollected = 0;
    }

    /// <summary>
    /// Starts an offline match from the play button and runs it for that long (players spawn
    /// after about 12 s).
    /// </summary>
    private static MatchManager PlayMatch(float seconds = 14f)
    {
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(seconds);
        return MatchManager.Instance();
    }

    [Fact]
    public void MatchResultsAreCountedOnceAndGrantTheirRewards()
    {
        Start(("trophyXP", 95));
        MatchManager match = PlayMatch();
        NetworkedPlayer.myPlayer.Die(null, NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(1.5f);

        Assert.Equal(string.Format("{0}/{0}", match.TotalPlayers()), TestHost.Text("RankValueText"));
        Assert.Equal("0", TestHost.Text("KillCountValueText"));
        Assert.Equal("0%", TestHost.Text("GearValueText"));
        int points = PlayerPrefs.GetInt("highScore");
        Assert.Equal("GR_179: " + points, TestHost.Text("ScoreValueText"));
        Assert.Equal((points / 10).ToString(), TestHost.Text("CoinsValueText"));
        Assert.Equal(points, PlayerPrefs.GetInt("mission_XP"));
        Assert.Equal(1, GameController.playerStats.offlineMatches);
        MenuMatchOverMP.Instance().Populate(1, 10);
        Assert.Equal(1, GameController.playerStats.offlineMatches);
        Assert.Equal(points, PlayerPrefs.GetInt("highScore"));

        // 95 + at least 5 points reach the first trophy, which shows before the results.
        TestHost.Wait(3.5f);
        Assert.True(Active("MenuMatchOverMP"));
        Assert.Equal(1, TrophiesManager.trophyUnlocked);
        Assert.True(Active("Trophy1"));
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.TrophyPrizeAccepted");
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.DoResultsMenu");
        TestHost.Wait(0.1f);
        Assert.Equal(5, GameController.numGems);
        Assert.Equal(40 + points / 10, GameController.numCoins);
        Assert.True(Active("FreeCoinsButton"));
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.FreeCoinsPressed");
        TestHost.Wait(0.1f);
        Assert.Equal(100 + points / 10, GameController.numCoins);

        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.PlayAgain", "\"\"");
        TestHost.Wait(1f);
        Assert.NotNull(PhotonNetwork.room);
        Assert.NotSame(match, MatchManager.Instance());
    }

    /// <summary>
    /// Points = 100 for rank + the difficulty's share for kills (of outOf - 1) + 50 for gear, kept
    /// in 5..250 (0 when the player never spawned); coins = points / (10 - coin level). Gear here is
    /// one worn piece of the given rarity besides the common pistol (0 of 30) and five empty slots.
    /// </summary>
    [Theory]
    [InlineData(true, 1, 10, 4, Difficulty.MEDIUM, Rarity.UNCOMMON, 0, "10%", 149, 14)]
    [InlineData(true, 2, 3, 2, Difficulty.EASY, Rarity.RARE, 0, "15%", 107, 10)]
    [InlineData(true, 10, 10, 0, Difficulty.HARD, Rarity.COMMON, 5, "5%", 5, 1)]
    [InlineData(true, 1, 10, 9, Difficulty.PRO, Rarity.RARE, 3, "15%", 250, 35)]
    [InlineData(false, 1, 10, 0, Difficulty.MEDIUM, Rarity.RARE, 0, "--", 0, 0)]
    public void PointsAndCoinsFollowTheFormula(bool spawned, int rank, int outOf, int kills, Difficulty difficulty, Rarity gear, int coinLevel, string gearText, int points, int coins)
    {
        Start(("coinMultLevel", coinLevel));
        GameController.difficulty = difficulty;
        MatchManager match = PlayMatch(spawned ? 14f : 2f);
        Assert.Equal(spawned, NetworkedPlayer.myPlayer.hasSpawned);
        NetworkedPlayer.myPlayer.ClothingDescriptors()[0] = new Clothing.ClothingComboDescriptor { rarity = gear };
        match.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, 0, PhotonNetwork.player, -1, 0, kills, 0);

        MenuMatchOverMP.Instance().Populate(rank, outOf);
        GameController.difficulty = Difficulty.MEDIUM;

        Assert.Equal(gearText, TestHost.Text("GearValueText"));
        Assert.Equal("GR_179: " + (spawned ? points.ToString() : "--"), TestHost.Text("ScoreValueText"));
        Assert.Equal(coins.ToString(), TestHost.Text("CoinsValueText"));
        Assert.Equal(points, PlayerPrefs.GetInt("highScore"));
        Assert.Equal(spawned ? kills : 0, GameController.playerStats.offlineKills);
    }

    /// <summary>
    /// The results offer free coins on the first and every tenth match, else the loot box from 100
    /// coins, else the rewarded video when one is ready, else no-ads.
    /// </summary>
    [Theory]
    [InlineData(0, 40, true, "FreeCoinsButton")]
    [InlineData(9, 40, true, "FreeCoinsButton")]
    [InlineData(4, 100, true, "LootBoxButton")]
    [InlineData(4, 0, true, "RewardedAdButton")]
    [InlineData(4, 0, false, "NoAdsButton")]
    public void ResultsOfferWhatTheirRulesPick(int matchesRun, int coins, bool video, string offer)
    {
        Start(("matchesRun", matchesRun), ("numCoins", coins));
        AdColony.Ads.rewardedVideoReady = video;
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.DoResultsMenu");

        foreach (string button in new string[] { "FreeCoinsButton", "LootBoxButton", "RewardedAdButton", "NoAdsButton" })
        {
            Assert.Equal(button == offer, SceneKit.Find(button).activeSelf);
        }
        Assert.Equal(matchesRun + 1, PlayerPrefs.GetInt("matchesRun"));
        Assert.Equal(matchesRun != 0 || coins < 40, SceneKit.Find("ContinueButtons").activeSelf);
    }

    /// <summary>
    /// Free coins drop by 10 a time to 20; reaching 100 coins offers the loot box.
    /// </summary>
    [Theory]
    [InlineData(0, 60, true)]
    [InlineData(3, 30, false)]
    [InlineData(7, 20, false)]
    public void FreeCoinsShrinkToTwenty(int given, int coinsWon, bool lootBox)
    {
        Start(("numPrizesGiven", given));
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.FreeCoinsPressed");
        TestHost.Wait(2f);

        Assert.Equal(40 + coinsWon, GameController.numCoins);
        Assert.Equal("+" + coinsWon, TestHost.Text("GetCoinsText"));
        Assert.Equal(given + 1, PlayerPrefs.GetInt("numPrizesGiven"));
        Assert.Equal(lootBox, SceneKit.Find("LootBoxButton").activeSelf);
    }

    [Theory]
    [InlineData(true, 60)]
    [InlineData(false, 40)]
    public void RewardedVideoGivesTwentyCoinsOnlyWhenWatched(bool video, int coins)
    {
        Start();
        AdColony.Ads.rewardedVideoReady = video;
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.WatchAdPressed");
        TestHost.Wait(0.5f);

        Assert.Equal(coins, GameController.numCoins);
        Assert.Equal(video, Active("ConfirmationPanel"));
    }
}
