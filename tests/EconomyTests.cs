/*
 * xUnit tests that drive the menu scene through TestHost. Each test starts a fresh launch with
 * Start, seeding int PlayerPrefs and clothing unlocks. It then presses UI handlers by object and
 * method name, advances simulated time with TestHost.Wait, and reads static game state,
 * PlayerPrefs, scene activity and label text. The crate tests share prizeSteps and OpenCrate,
 * which fire the crate's animation events directly instead of waiting for the clips. The reward
 * box tests read WizTimer. The store tests go through Purchaser, using TestStore.Approve to let a
 * chosen product succeed.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The prize crate, the reward box and the store, from the menu scene as the example builds it.
/// </summary>
public class EconomyTests
{
    /// <summary>
    /// Animation events in the order the crate needs them: open, give, then show the text. A step's
    /// target is picked by its prefix: names starting with "Prize" go to PrizePanel and the rest to
    /// LootBox.
    /// </summary>
    private static readonly string[] prizeSteps = { "PrizePanel.DoPrizeCrate", "LootBox.OpenLootBox", "LootBox.GiveLoot", "LootBox.ShowItemUIText" };

    /// <summary>
    /// activeInHierarchy is false if any parent is inactive, so an object inside a hidden panel
    /// reads as inactive even when its own flag is set.
    /// </summary>
    private static bool Active(string name)
    {
        return SceneKit.Find(name).activeInHierarchy;
    }

    /// <summary>
    /// A first launch on the given int prefs and clothing unlocks. Purchaser keeps its store in a
    /// static field that outlives the engine reset between tests; a launch starts without one.
    /// </summary>
    private static void Start(string[] unlocked, params (string key, int value)[] prefs)
    {
        TestHost.Start(() =>
        {
            // GetField looks the private static field up by its name string. If the field is
            // renamed it returns null, and SetValue then throws a NullReferenceException instead
            // of clearing the store.
            typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (var pref in prefs)
            {
                // A key given twice keeps its last value, because each SetInt overwrites the one
                // before.
                PlayerPrefs.SetInt(pref.key, pref.value);
            }
            // A null list counts as no unlocks. Each outfit is marked owned as an int pref of 1
            // stored under its own id.
            foreach (string id in unlocked ?? new string[0])
            {
                PlayerPrefs.SetInt(id, 1);
            }
        });
    }

    /// <summary>
    /// Outfit ids with the numbers given (1x uncommon, 2x rare) and the named uncommon and rare ids.
    /// </summary>
    private static string[] Tiers(params string[] numbers)
    {
        var ids = new System.Collections.Generic.List<string>();
        foreach (string type in new string[] { "shirt", "pants", "shoes", "glasses", "hat" })
        {
            foreach (string n in numbers)
            {
                // Tiers("20", "21") gives two ids for each of the five types, such as
                // clothing_shirt_20 and clothing_shirt_21, which is 10 ids. With the 10 named ids
                // added, it returns 20.
                ids.Add("clothing_" + type + "_" + n);
            }
        }
        ids.AddRange(new string[] { "clothing_shirt_12", "clothing_shirt_40", "clothing_pants_30", "clothing_pants_32", "clothing_shoes_35",
            "clothing_shoes_37", "clothing_glasses_26", "clothing_glasses_37", "clothing_hat_30", "clothing_hat_33" });
        return ids.ToArray();
    }

    /// <summary>
    /// The crate from the character menu: the spin, then the animation events up to the prize.
    /// </summary>
    private static void OpenCrate()
    {
        // The character menu is opened first. OpenPrizeCrate charges the coins and starts the
        // spin, and the events then run at once with no wait for the spin clip.
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        TestHost.Press("PrizePanel", "PrizePanel.OpenPrizeCrate");
        foreach (string step in prizeSteps)
        {
            TestHost.Press(step.StartsWith("Prize") ? "PrizePanel" : "LootBox", step);
        }
    }

    [Fact]
    public void PrizeCrateCostsHundredAndEquipsItsPrize()
    {
        // 150 coins pays for one crate at 100, which leaves the 50 checked both in the static
        // count and in the CoinsText label.
        Start(null, ("numCoins", 150));
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        TestHost.Press("PrizePanel", "PrizePanel.OpenPrizeCrate");
        Assert.Equal(50, GameController.numCoins);
        Assert.Equal("50", TestHost.Text("CoinsText"));
        Assert.True(Active("RayBlocker"));
        Animation spin = TestHost.Find<Animation>("PrizePanel");
        Assert.True(spin.IsPlaying("spinCommon") || spin.IsPlaying("spinRare") || spin.IsPlaying("spinEpic"));
        // The first crate gives a shirt: the common one for a common spin, else the uncommon one.
        string prize = spin.IsPlaying("spinCommon") ? "clothing_shirt_02" : "clothing_shirt_12";
        // The ratchet loops through the spin, past its half-second clip.
        TestHost.Wait(1f);
        Assert.True(TestHost.Find<AudioSource>("AudioSource2D").isPlaying);

        foreach (string step in prizeSteps)
        {
            TestHost.Press(step.StartsWith("Prize") ? "PrizePanel" : "LootBox", step);
        }
        // The prize is owned once GiveLoot has run, before FinishLootBox is pressed.
        // PlayButtons1stTime shows because this is the first crate.
        Assert.True(Clothing.IsIdUnlocked(prize));
        Assert.True(Active("PlayButtons1stTime"));
        TestHost.Press("LootBox", "LootBox.FinishLootBox", "true");
        // Finishing with "true" equips the prize in the shirt slot and moves the menu tutorial to
        // step 1. The crate's menu controller is gone a second later.
        Assert.Equal(prize, Clothing.SelectedClothingId(Clothing.Type.SHIRT));
        Assert.Equal(1, GameController.menuTutorialStatus);
        TestHost.Wait(1f);
        Assert.False(Active("LootBoxMenuController"));
    }

    [Fact]
    public void FinishedCrateOpensAgainThroughTheMenuController()
    {
        // 100 coins is exactly one crate. After finishing and waiting, Open with "0" on the
        // controller shows the LootBox again.
        Start(null, ("numCoins", 100));
        OpenCrate();
        TestHost.Press("LootBox", "LootBox.FinishLootBox", "true");
        TestHost.Wait(1f);
        TestHost.Press("LootBoxMenuController", "LootBoxMenuController.Open", "0");
        Assert.True(Active("LootBox"));
    }

    [Fact]
    public void PrizeCrateWithTooFewCoinsOnlyPlaysTheErrorSound()
    {
        // 99 is one coin short of the 100 price. Nothing is charged, the spin does not start and
        // RayBlocker stays off, but a sound still plays on AudioSource2D.
        Start(null, ("numCoins", 99));
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(1f);
        TestHost.Press("PrizePanel", "PrizePanel.OpenPrizeCrate");

        Assert.Equal(99, GameController.numCoins);
        Assert.False(Active("RayBlocker"));
        Assert.False(TestHost.Find<Animation>("PrizePanel").isPlaying);
        Assert.True(TestHost.Find<AudioSource>("AudioSource2D").isPlaying);
    }

    /// <summary>
    /// The 5th and 8th crates are forced uncommon and rare; a rarity with nothing locked falls
    /// back to the next one that has.
    /// </summary>
    [Theory]
    [InlineData(4, false, "spinRare")]
    [InlineData(7, false, "spinEpic")]
    [InlineData(7, true, "spinRare")]
    public void CrateRarityIsForcedAndCorrected(int opened, bool raresOwned, string spin)
    {
        // numLootOpened holds the crates already opened, so 4 makes this the 5th crate and 7 the
        // 8th. The forced uncommon plays spinRare and the forced rare plays spinEpic. Tiers("20",
        // "21") owns every rare outfit, so the 8th crate drops to spinRare.
        Start(raresOwned ? Tiers("20", "21") : null, ("numCoins", 100), ("numLootOpened", opened));
        // The crate opens with no press on the character menu first, unlike in OpenCrate.
        TestHost.Press("PrizePanel", "PrizePanel.OpenPrizeCrate");

        Assert.True(TestHost.Find<Animation>("PrizePanel").IsPlaying(spin));
    }

    /// <summary>
    /// A duplicate offers the respin by rewarded video when one is ready; watching it restarts the
    /// crate without counting another opening mission.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DuplicatePrizeOffersRespinByVideo(bool video)
    {
        // Both first-crate shirts are owned, the common 02 and the uncommon 12, so whichever spin
        // comes up, the prize is a duplicate.
        Start(new string[] { "clothing_shirt_02", "clothing_shirt_12" }, ("numCoins", 100));
        AdColony.Ads.rewardedVideoReady = video;
        OpenCrate();
        Assert.True(Active("TryAgain"));
        // With a video ready, RePlay offers the respin. Without one, PlayButtons shows in its
        // place.
        Assert.Equal(video, Active("RePlay"));
        Assert.Equal(!video, Active("PlayButtons"));

        TestHost.Wait(2.5f);
        TestHost.Press("LootBox", "LootBox.PressedWatchAdForRespin");
        // With a video, watching restarts the crate (CrateIn plays) and TryAgain closes. Without
        // one, TryAgain stays open. In both cases no second 100 coins is charged, so the count
        // stays at 0.
        Assert.Equal(video, TestHost.Find<Animation>("LootBox").IsPlaying("CrateIn"));
        Assert.Equal(!video, Active("TryAgain"));
        Assert.Equal(0, GameController.numCoins);
        if (video)
        {
            // GiveLoot runs again after the respin, but mission_OPEN_LOOT stays at the 1 the first
            // crate gave.
            TestHost.Press("LootBox", "LootBox.GiveLoot");
            Assert.Equal(1, PlayerPrefs.GetInt("mission_OPEN_LOOT"));
        }
    }

    [Fact]
    public void FourthCommonCrateGivesGems()
    {
        // numLootOpened 3 makes this the 4th crate. Tiers unlocks the uncommon and rare outfits
        // named by 10/11 and 20/21.
        Start(Tiers("10", "11", "20", "21"), ("numCoins", 100), ("numLootOpened", 3));
        OpenCrate();
        Assert.True(Active("Gems"));
        Assert.True(Active("AcceptGemsButton"));
        TestHost.Press("LootBox", "LootBox.FinishLootBox", "true");
        TestHost.Wait(1f);

        // Finishing pays 3 gems, and the open counter goes from the seeded 3 to 4.
        Assert.Equal(3, GameController.numGems);
        Assert.Equal(4, PlayerPrefs.GetInt("numLootOpened"));
    }

    [Theory]
    [InlineData("10", true, false)]
    [InlineData("20", false, true)]
    public void PremiumPrizePanelDisablesTiersWithNothingLocked(string tier, bool blueDone, bool purpleDone)
    {
        // Replace turns "10" into "11" and "20" into "21". The first row therefore owns every
        // uncommon, which disables the blue tier, and the second owns every rare, which disables
        // the purple one. A disabled tier shows its overlay and turns its Button off.
        Start(Tiers(tier, tier.Replace('0', '1')));
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");

        Assert.Equal(blueDone, Active("BlueDisabled"));
        Assert.Equal(!blueDone, TestHost.Find<UnityEngine.UI.Button>("BlueButton").enabled);
        Assert.Equal(purpleDone, Active("PurpleDisabled"));
        Assert.Equal(!purpleDone, TestHost.Find<UnityEngine.UI.Button>("PurpleButton").enabled);
    }

    /// <summary>
    /// From play: a first match, the first crate, the character menu again (tutorial step 2), then
    /// the box opens after the video and waits 7 minutes.
    /// </summary>
    [Fact]
    public void RewardBoxOpensAfterTheFirstMatchAndCrate()
    {
        Start(null);
        // A full first match: play, wait for the match to run, kill the local player, take the
        // free coins, then go home. PrizeButton must still be hidden at that point.
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(14f);
        NetworkedPlayer.myPlayer.Die(null, NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(5f);
        TestHost.Press("MenuMatchOverMP", "MenuMatchOverMP.FreeCoinsPressed");
        TestHost.Wait(8f);
        TestHost.Press("SingleHomeButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(0.1f);
        Assert.False(Active("PrizeButton"));
        OpenCrate();
        TestHost.Press("LootBox", "LootBox.FinishLootBox", "true");
        TestHost.Wait(1f);
        // Back, character, back: this second visit to the character menu is what brings
        // PrizeButton up.
        TestHost.Press("CharacterBackButton", "MenuSwitchButton.OnClick");
        TestHost.Press("CharacterButton", "MenuSwitchButton.OnClick");
        TestHost.Press("CharacterBackButton", "MenuSwitchButton.OnClick");
        TestHost.Wait(0.1f);
        Assert.True(Active("PrizeButton"));

        int coins = GameController.numCoins;
        TestHost.Press("RewardBox", "RewardBox.WatchVidForReward");
        // Substring(1) drops the label's first character before parsing. The prize must be 20 to
        // 32 coins, and it is added 3 seconds later.
        int prize = int.Parse(TestHost.Text("CoinPrizeText").Substring(1));
        Assert.InRange(prize, 20, 32);
        TestHost.Wait(3f);
        Assert.Equal(coins + prize, GameController.numCoins);
        Assert.False(Active("PrizeButton"));
        // The fill bar starts near empty. After CheckTime the label matches WizTimer's string and
        // reads 07:00, or 06:59 if a second has already passed.
        Assert.InRange(TestHost.Find<UnityEngine.UI.Image>("FillTimer").fillAmount, 0f, 0.01f);
        TestHost.Press("RewardBox", "RewardBox.CheckTime");
        Assert.Equal(WizTimer.Instance().GetTimerString(), TestHost.Text("TimerText"));
        Assert.Contains(TestHost.Text("TimerText"), new string[] { "07:00", "06:59" });
    }

    /// <summary>
    /// After the 2nd, 3rd and later prizes the box waits 20, 60 and 120 minutes (the 1st's 7 is
    /// above); the fill bar starts empty over that wait.
    /// </summary>
    [Theory]
    [InlineData(1, 20)]
    [InlineData(2, 60)]
    [InlineData(3, 120)]
    [InlineData(6, 120)]
    public void RewardBoxWaitsLongerAfterEachPrize(int prizes, int minutes)
    {
        // matchesRun 1 and tutorial 2 are the conditions that make the box available. prizeNum
        // seeds how many prizes have already been given.
        Start(null, ("matchesRun", 1), ("menuTutorialStatus", 2), ("prizeNum", prizes));
        TestHost.Press("RewardBox", "RewardBox.WatchVidForReward");
        TestHost.Wait(3f);

        // The time left is in seconds, within 10 below the full wait. For prizes 2 the range is
        // 3590 to 3600. The row with 6 prizes shows the wait stops growing at 120 minutes.
        Assert.InRange(WizTimer.Instance().GetTimeLeft(), minutes * 60 - 10, minutes * 60);
        Assert.InRange(TestHost.Find<UnityEngine.UI.Image>("FillTimer").fillAmount, 0f, 0.01f);
        Assert.True(Active("TimeButton"));
    }

    [Theory]
    [InlineData(0, 2, true)]
    [InlineData(1, 1, true)]
    [InlineData(1, 2, false)]
    public void RewardBoxStaysShutUntilReady(int matchesRun, int tutorial, bool video)
    {
        // Each row lacks one condition: no match run, the tutorial not yet at step 2, or no video
        // ready. Any one of these keeps both the prize and time buttons hidden.
        Start(null, ("matchesRun", matchesRun), ("menuTutorialStatus", tutorial));
        AdColony.Ads.rewardedVideoReady = video;
        TestHost.Wait(0.1f);
        Assert.False(Active("PrizeButton"));
        Assert.False(Active("TimeButton"));
    }

    [Fact]
    public void RewardBoxWithoutVideoGivesNothing()
    {
        Start(null, ("matchesRun", 1), ("menuTutorialStatus", 2));
        AdColony.Ads.rewardedVideoReady = false;
        TestHost.Press("RewardBox", "RewardBox.WatchVidForReward");
        TestHost.Wait(3f);

        // 40 is the coin count of a fresh launch here, as in the store tests. The prize count
        // stays 0 and the prize remains available.
        Assert.Equal(40, GameController.numCoins);
        Assert.Equal(0, PlayerPrefs.GetInt("prizeNum"));
        Assert.True(WizTimer.Instance().PrizeAvailable());
    }

    [Fact]
    public void StoreShowsTabsAndOffersAndRefusesUnpaidPurchases()
    {
        // matchesRun 3 lets ShowOneTime below bring up the first one-time offer.
        Start(null, ("matchesRun", 3));
        Purchaser store = Purchaser.Instance();
        store.ShowCoins();
        Assert.True(Active("CoinGroup") && Active("CoinTab") && Active("RegularFrame"));
        Assert.False(Active("GemGroup") || Active("GemTab"));
        store.ShowGems();
        Assert.True(Active("GemGroup") && Active("GemTab") && Active("FreeGemsButton"));
        Assert.False(Active("CoinGroup"));

        foreach (string buy in new string[] { "BuyCoins1", "BuyCoins2", "BuyCoins3", "BuyGems1", "BuyGems2", "BuyGems3", "BuyPack1", "BuyPack2", "BuyPack3", "BuyChristmasPack", "BuyNoAds" })
        {
            // Eleven buy handlers are pressed with nothing approved. Each adds one PaymentDeclined
            // line to the log and grants no coins, gems, no-ads flag or outfit.
            TestHost.Press("Purchaser", "Purchaser." + buy);
        }
        Assert.Equal(11, TestHost.Log.FindAll(line => line.Contains("PaymentDeclined")).Count);
        Assert.Equal(40, GameController.numCoins);
        Assert.Equal(0, GameController.numGems);
        Assert.Equal(0, AdController.noAds);
        Assert.False(Clothing.IsIdUnlocked("clothing_shirt_40"));
        TestHost.Press("Purchaser", "Purchaser.Dismiss");
        Assert.False(Active("StoreCanvas"));

        store.ShowOneTime();
        Assert.True(Active("OneTimeFrame") && Active("Offer1") && Active("Character1"));
        // Showing the offer moves iapOffer from 0 to 1.
        Assert.Equal(1, PlayerPrefs.GetInt("iapOffer"));
        TestHost.Press("Purchaser", "Purchaser.BuyNoAds");
        // This BuyNoAds press from the one-time frame adds no PaymentDeclined line, so the count
        // stays at 11.
        Assert.Equal(11, TestHost.Log.FindAll(line => line.Contains("PaymentDeclined")).Count);
        TestHost.Press("Purchaser", "Purchaser.Dismiss");
        Assert.False(Active("StoreCanvas"));
    }

    /// <summary>
    /// The one-time offers come after 3, 51 and 121 matches, each once.
    /// </summary>
    [Theory]
    [InlineData(0, 2, null, 0)]
    [InlineData(0, 3, "Offer1", 1)]
    [InlineData(1, 50, null, 1)]
    [InlineData(1, 51, "Offer2", 2)]
    [InlineData(2, 121, "Offer3", 3)]
    public void OneTimeOffersFollowMatchCount(int step, int matchesRun, string offer, int nextStep)
    {
        // step is the stored iapOffer stage, and the offer shows only if matchesRun has reached
        // that stage's count. For example, (1, 50) is one match short of 51, so nothing shows and
        // the stage stays 1. (1, 51) shows Offer2 and moves the stage to 2.
        Start(null, ("iapOffer", step), ("matchesRun", matchesRun));
        Purchaser.Instance().ShowOneTime();

        Assert.Equal(offer != null, Active("StoreCanvas"));
        Assert.Equal(offer != null, WizTimer.Instance().SpecialOfferAvailable());
        Assert.True(offer == null || Active(offer));
        Assert.Equal(nextStep, PlayerPrefs.GetInt("iapOffer"));
    }

    /// <summary>
    /// An approved purchase grants what ProcessPurchase names, confirms and closes the store.
    /// </summary>
    [Theory]
    [InlineData("BuyCoins1", "Coins1", 0, 300, 0, 0)]
    [InlineData("BuyGems2", "Gems2", 0, 0, 150, 0)]
    [InlineData("BuyPack1", "Pack1", 0, 300, 30, 1)]
    [InlineData("BuyPack2", "Pack2", 1, 700, 150, 1)]
    [InlineData("BuyPack3", "Pack3", 0, 600, 200, 1)]
    [InlineData("BuyNoAds", "NoAds", 0, 0, 0, 1)]
    [InlineData("BuyChristmasPack", "PackChristmas", 0, 0, 10, 1)]
    public void ApprovedPurchaseGrantsItsGoods(string buy, string product, int noAds, int coins, int gems, int noAdsAfter)
    {
        Start(null, ("noAds", noAds));
        Purchaser.Instance().ShowCoins();
        // The product id is read from Purchaser's public static kProductID field for that product,
        // so only that product is approved.
        TestStore.Approve((string)typeof(Purchaser).GetField("kProductID" + product).GetValue(null));
        TestHost.Press("Purchaser", "Purchaser." + buy);

        // Coins start at 40. Pack2 adds 700, so the count and the CoinsText label both read 740.
        // The Pack2 row seeds noAds 1 to show an existing flag stays 1.
        Assert.Equal(40 + coins, GameController.numCoins);
        Assert.Equal(gems, GameController.numGems);
        Assert.Equal(noAdsAfter, PlayerPrefs.GetInt("noAds"));
        Assert.True(Active("ConfirmationPanel"));
        Assert.False(Active("StoreCanvas"));
        Assert.Equal((40 + coins).ToString(), TestHost.Text("CoinsText"));
        if (product == "PackChristmas")
        {
            Assert.All(new string[] { "clothing_shoes_37", "clothing_shirt_40", "clothing_pants_32", "clothing_hat_30", "clothing_glasses_37" }, id => Assert.True(Clothing.IsIdUnlocked(id)));
            Assert.Equal(1, PlayerPrefs.GetInt("BoughtChristmasPack"));
            // activeSelf is checked because the button's own flag is cleared whatever its parents'
            // state.
            Assert.False(SceneKit.Find("ChristmasOfferButton").activeSelf);
        }
    }
}
