/*
 * Tests the prize, prefab and random-id logic of the PrefabFactory singleton, each test on a fresh
 * engine and prefs file from TestHost.Start. The helpers read the factory's organizedEntries by
 * field name, pick starter ids by a bitmask of tiers, unlock them to set what the player owns, and
 * draw prizes that go straight back to the pool. Tests that set the server item blacklist clear it
 * again, mostly right after the call under test or in a finally block, so later assertions and
 * tests see an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Prefabs by id, prizes, corrected rarity, random ids, skin materials, the pickup indicator,
/// starter entries and the rarity table.
/// </summary>
public class PrefabFactoryTests
{
    /// <summary>
    /// Calls Instance() on each use and keeps no reference, so after a TestHost.Start the factory
    /// of the current engine is used.
    /// </summary>
    private static PrefabFactory Factory { get { return PrefabFactory.Instance(); } }

    private static PrefabFactory.OrganizedEntries Organized
    {
        // Reads the factory's organizedEntries field by name through SceneKit.Get and casts it to
        // its nested type.
        get { return (PrefabFactory.OrganizedEntries)SceneKit.Get(Factory, "organizedEntries"); }
    }

    /// <summary>
    /// Bit r of tierMask selects rarityList[r] of every starter list, for r from 0 to 2; mask 6
    /// (binary 110) gives tiers 1 and 2, mask 7 all three. withBlacklisted false drops ids on the
    /// loot-box blacklist.
    /// </summary>
    private static IEnumerable<string> StarterIds(int tierMask, bool withBlacklisted)
    {
        return Organized.starterClothingList.SelectMany(cl => Enumerable.Range(0, 3).Where(r => (tierMask & (1 << r)) != 0).SelectMany(r => cl.rarityList[r].ids))
            .Where(id => withBlacklisted || !Organized.lootBoxBlacklist.Contains(id));
    }

    private static void Own(int tierMask, bool withBlacklisted = true)
    {
        foreach (string id in StarterIds(tierMask, withBlacklisted))
        {
            Clothing.UnlockId(id);
        }
    }

    /// <summary>
    /// Passes false as the second argument, unlike the fixed-id shirt prizes. The prize is recycled
    /// at once but its Clothing reference is still returned, so callers can read rarity and
    /// IsUnlocked; null means nothing was left to win.
    /// </summary>
    private static Clothing Draw(Rarity rarity, bool noDuplicates = false)
    {
        Clothing prize = Factory.CreateRandomPrizeClothing(rarity, false, noDuplicates);
        if (prize != null)
        {
            prize.Recycle();
        }
        return prize;
    }

    [Fact]
    public void PrefabsByIdPrizesAndTheStarterEntries()
    {
        TestHost.Start();
        Assert.Equal("female_head_02", Factory.CreateHeadPrefab("female_head_02").GetComponent<Head>().Id());
        Assert.Equal("clothing_shirt_12", Factory.CreateRandomPrizeClothing(Rarity.RARE, true, false).Id());

        // Nothing is owned after Start, so RARE is not corrected and the prize comes out rare and
        // locked.
        Clothing prize = Factory.CreateRandomPrizeClothing(Factory.CorrectedRarity(Rarity.RARE), false, false);
        Assert.Equal(Rarity.RARE, prize.rarity);
        Assert.False(prize.IsUnlocked());
        prize.Recycle();
        // The recycled prize is handed out again when the same id is created, which shows clothing
        // comes from the pool.
        Assert.Same(prize.gameObject, Factory.CreateClothingPrefab(prize.Id()));

        // The hat entries match every hat id of all three tiers in list order, loot-box
        // blacklisted ones included.
        Assert.Equal(StarterIds(7, true).Where(id => id.StartsWith("clothing_hat_")), Factory.StarterClothingEntries(Clothing.Type.HAT).Select(e => e.id));
    }

    /// <summary>
    /// Unknown ids give the first entry (clothing logs it); all but heads come from the pool.
    /// </summary>
    [Fact]
    public void UnknownIdsFallBackToTheFirstEntry()
    {
        TestHost.Start();
        Assert.Equal(Factory.clothingEntries[0].id, Factory.CreateClothingPrefab("nope").GetComponent<Clothing>().Id());
        Assert.True(TestHost.Logged("FOUND NO ID nope"));
        Assert.Equal(Factory.weaponEntries[0].id, Factory.CreateGunPrefab("nope").GetComponent<Gun>().Id());
        // Attachments carry the "(Clone)" suffix of an instantiated copy; returning this one to
        // the pool makes the next create of the first id reuse it.
        GameObject attachment = Factory.CreateAttachmentPrefab("nope");
        Assert.Equal(Factory.attachmentEntries[0].id + "(Clone)", attachment.name);
        Assert.Equal("male_head_00", Factory.CreateHeadPrefab("nope").GetComponent<Head>().Id());
        ObjectPoolManager.DestroyPooled(attachment);
        Assert.Same(attachment, Factory.CreateAttachmentPrefab(Factory.attachmentEntries[0].id));
        // Heads are not pooled, so two creates of one id give two objects.
        Assert.NotSame(Factory.CreateHeadPrefab("male_head_01"), Factory.CreateHeadPrefab("male_head_01"));
    }

    /// <summary>
    /// Duplicates refused: an unowned winnable item of the highest tier at or below the target that
    /// has one; nothing left gives null. Shirts-only prizes are fixed ids.
    /// </summary>
    [Theory]
    [InlineData(0, Rarity.RARE, 2)]
    [InlineData(4, Rarity.RARE, 1)]
    [InlineData(6, Rarity.RARE, 0)]
    [InlineData(0, Rarity.COMMON, 0)]
    [InlineData(7, Rarity.UNCOMMON, -1)]
    public void RandomPrizeTakesTheHighestTierWithSomethingUnowned(int ownedTiers, Rarity target, int tier)
    {
        TestHost.Start();
        // With the tier mask, 4 owns tier 2 so RARE falls to tier 1, 6 leaves only tier 0, and 7
        // owns everything so every draw is null (tier -1).
        Own(ownedTiers);
        // The shirts-only prize ignores ownership: clothing_shirt_02 for COMMON, clothing_shirt_12
        // for the other targets in the rows.
        Assert.Equal(target == Rarity.COMMON ? "clothing_shirt_02" : "clothing_shirt_12", Factory.CreateRandomPrizeClothing(target, true, false).Id());
        // Ten draws, since a single random pick could pass by chance.
        for (int i = 0; i < 10; i++)
        {
            Clothing prize = Draw(target, true);
            Assert.Equal(tier < 0, prize == null);
            if (prize != null)
            {
                Assert.Equal((Rarity)tier, prize.rarity);
                Assert.False(prize.IsUnlocked());
                Assert.DoesNotContain(prize.Id(), Organized.lootBoxBlacklist);
            }
        }
    }

    /// <summary>
    /// Owned items come back only once the tier holds enough of them (8 common, 4 otherwise), never
    /// twice in a row, and never when duplicates are refused.
    /// </summary>
    [Theory]
    [InlineData(Rarity.UNCOMMON, 4, true)]
    [InlineData(Rarity.COMMON, 7, false)]
    [InlineData(Rarity.COMMON, 8, true)]
    public void RandomPrizeNeverGivesTwoDuplicatesInARow(Rarity target, int owned, bool duplicates)
    {
        TestHost.Start();
        // Tier index equals the Rarity value; blacklisted ids are left out, so only winnable ones
        // are counted.
        string[] tier = StarterIds(1 << (int)target, false).ToArray();
        // Unlocks just enough still-locked ids to bring the owned count up to owned, e.g. 7 for
        // the common row.
        foreach (string id in tier.Where(id => !Clothing.IsIdUnlocked(id)).Take(owned - tier.Count(Clothing.IsIdUnlocked)))
        {
            Clothing.UnlockId(id);
        }
        Assert.Equal(owned, tier.Count(Clothing.IsIdUnlocked));

        // last holds whether the previous draw was a duplicate and any whether one ever came up;
        // 60 draws give room for repeats.
        bool last = false, any = false;
        for (int i = 0; i < 60; i++)
        {
            bool duplicate = Draw(target).IsUnlocked();
            Assert.False(last && duplicate);
            last = duplicate;
            any |= duplicate;
        }
        Assert.Equal(duplicates, any);
        // With duplicates refused, none of 20 draws is an owned item even though the tier holds
        // enough of them.
        Assert.All(Enumerable.Range(0, 20), i => Assert.False(Draw(target, true).IsUnlocked()));
    }

    /// <summary>
    /// A tier with nothing unowned moves to the nearest tier that has some (uncommon tries common
    /// first); all owned keeps the target. The loot-box blacklist is not applied.
    /// </summary>
    [Theory]
    [InlineData(0, true, Rarity.RARE, Rarity.RARE)]
    [InlineData(4, true, Rarity.RARE, Rarity.UNCOMMON)]
    [InlineData(6, true, Rarity.RARE, Rarity.COMMON)]
    [InlineData(2, true, Rarity.UNCOMMON, Rarity.COMMON)]
    [InlineData(3, true, Rarity.UNCOMMON, Rarity.RARE)]
    [InlineData(1, true, Rarity.COMMON, Rarity.UNCOMMON)]
    [InlineData(3, true, Rarity.COMMON, Rarity.RARE)]
    [InlineData(7, true, Rarity.COMMON, Rarity.COMMON)]
    [InlineData(4, false, Rarity.RARE, Rarity.RARE)]
    public void CorrectedRarityMovesToTheNearestTierLeft(int ownedTiers, bool withBlacklisted, Rarity target, Rarity corrected)
    {
        TestHost.Start();
        // In the last row rare is owned except its loot-box blacklisted items; those still count
        // as unowned, so RARE is kept.
        Own(ownedTiers, withBlacklisted);
        Assert.Equal(corrected, Factory.CorrectedRarity(target));
    }

    /// <summary>
    /// Winnable tier 1 and tier 2 items left locked; the blacklisted ones don't count.
    /// </summary>
    [Theory]
    [InlineData(0, true, true)]
    [InlineData(2, false, true)]
    [InlineData(4, true, false)]
    public void LockedTierChecksSkipBlacklistedItems(int ownedTiers, bool blues, bool purples)
    {
        TestHost.Start();
        // Leaves blacklisted items locked; mask 2 owns the rest of tier 1, so no blues count as
        // locked while purples do, and mask 4 the reverse.
        Own(ownedTiers, false);
        Assert.Equal((blues, purples), (Factory.AnyBluesLocked(), Factory.AnyPurplesLocked()));
    }

    [Fact]
    public void RandomGunAndArmorIdsFollowRatesTiersAndTheBlacklist()
    {
        TestHost.Start();
        // Kept to clear the item blacklist in the finally block.
        ServerSideSettings.Settings s = ServerSideSettings.CurrentSettings();
        try
        {
            // With the drop rates set by ClothingTests.DropRates("shotgunDropRate"), 20 gun draws
            // all land in the shotgun ids.
            ClothingTests.DropRates("shotgunDropRate");
            Assert.All(Enumerable.Range(0, 20), i => Assert.Contains(Factory.RandomGunPrefabId(), Organized.shotgunIds));
            // 300 bonus draws reach every weapon entry and nothing else.
            Assert.Equal(Factory.weaponEntries.Select(e => e.id).OrderBy(id => id), Enumerable.Range(0, 300).Select(i => Factory.RandomBonusGunId()).Distinct().OrderBy(id => id));

            // Blacklists all shotguns and SMGs and one head.
            s.itemBlacklist = Organized.shotgunIds.Concat(Organized.smgIds).Concat(new[] { "male_head_00" }).ToArray();
            // The picked gun is blacklisted, so the result is empty.
            Assert.Equal("", Factory.RandomGunPrefabId());
            // The SMG pick still returns an SMG id although all of them are blacklisted.
            Assert.Contains(Factory.RandomSmgPrefabId(), Organized.smgIds);
            Assert.Contains("", Enumerable.Range(0, 50).Select(i => Factory.RandomBonusGunId()));
            Assert.Contains("", Enumerable.Range(0, 100).Select(i => Factory.RandomHeadPrefabId()));
            Assert.True(Factory.IsBlackListed("male_head_00"));
            // The blacklist check is case-sensitive and gives false for null.
            Assert.False(Factory.IsBlackListed("MALE_HEAD_00") || Factory.IsBlackListed(null));
        }
        finally
        {
            ClothingTests.DropRates();
            s.itemBlacklist = new string[0];
        }
        // Armor draws every tier up to the rarity, base items only when asked.
        Assert.Equal("armor_belt_00 armor_belt_01 armor_belt_10 armor_belt_11", string.Join(" ", Enumerable.Range(0, 80).Select(i => Factory.RandomArmorPrefabId(Rarity.UNCOMMON, Clothing.Type.BELT, false)).Distinct().OrderBy(id => id)));
        Assert.Equal("armor_mask_00 armor_mask_10 armor_mask_20", string.Join(" ", Enumerable.Range(0, 80).Select(i => Factory.RandomArmorPrefabId(Rarity.RARE, Clothing.Type.MASK, true)).Distinct().OrderBy(id => id)));
        // Shirts give an empty id here.
        Assert.Equal("", Factory.RandomArmorPrefabId(Rarity.RARE, Clothing.Type.SHIRT, false));
    }

    /// <summary>
    /// Ids on both the gun's and the mount's lists; a whitelist limits them and overrides the
    /// blacklist; a server-blacklisted pick gives empty.
    /// </summary>
    [Theory]
    [InlineData(Gun.Type.PISTOL, GunAttachment.Type.GRIP, null, null, "")]
    [InlineData(Gun.Type.SHOTGUN, GunAttachment.Type.MUZZLE, null, null, "attachment_muzzle_00")]
    [InlineData(Gun.Type.SMG, GunAttachment.Type.MUZZLE, "attachment_muzzle_02", "attachment_muzzle_02", "attachment_muzzle_02")]
    [InlineData(Gun.Type.SMG, GunAttachment.Type.MUZZLE, null, "attachment_muzzle_00 attachment_muzzle_01", "attachment_muzzle_02")]
    public void RandomAttachmentIdsFitGunAndMount(Gun.Type gun, GunAttachment.Type mount, string whitelist, string blacklist, string id)
    {
        TestHost.Start();
        // A missing whitelist becomes an empty array, while a missing blacklist stays null.
        string[] white = whitelist == null ? new string[0] : whitelist.Split(' '), black = blacklist == null ? null : blacklist.Split(' ');
        // Twenty draws of the same value show the row has one candidate at most.
        for (int i = 0; i < 20; i++)
        {
            Assert.Equal(id, Factory.RandomAttachmentId(gun, mount, white, black));
        }
        try
        {
            // Putting the expected id on the server blacklist empties the result; in the first row
            // the id is already empty.
            ServerSideSettings.CurrentSettings().itemBlacklist = new[] { id };
            Assert.Equal("", Factory.RandomAttachmentId(gun, mount, white, black));
        }
        finally
        {
            ServerSideSettings.CurrentSettings().itemBlacklist = new string[0];
        }
    }

    /// <summary>
    /// Heads already flagged in the prefs weigh 1 against 100; starter slots stay empty 20% of the
    /// time (hats 90%) and skip blacklisted ids.
    /// </summary>
    [Fact]
    public void RandomHeadAndStarterIds()
    {
        TestHost.Start();
        // Every head but the first is flagged in the prefs with 1, so the first one outweighs the
        // rest.
        foreach (PrefabFactory.PrefabEntry entry in Factory.headEntries.Skip(1))
        {
            PlayerPrefs.SetInt(entry.id, 1);
        }
        string id;
        // Counts the draws that return true and give the first head; 30 of 40 is the lower bound
        // the test accepts.
        int fresh = Enumerable.Range(0, 40).Count(i => Factory.RandomHeadOrClothingId(out id) && id == Factory.headEntries[0].id);
        Assert.InRange(fresh, 30, 40);

        // About 30 of 300 hat draws are expected to be non-empty; 10 to 60 leaves room for chance.
        int hats = Enumerable.Range(0, 300).Count(i => Factory.RandomStarterHatId() != "");
        Assert.InRange(hats, 10, 60);
        string[] shirts = Factory.StarterClothingEntries(Clothing.Type.SHIRT).Select(e => e.id).ToArray();
        // All starter shirts but the first are blacklisted, so draws can only give that shirt or
        // empty.
        ServerSideSettings.CurrentSettings().itemBlacklist = shirts.Skip(1).ToArray();
        string[] drawn = Enumerable.Range(0, 300).Select(i => Factory.RandomStarterShirtId()).ToArray();
        ServerSideSettings.CurrentSettings().itemBlacklist = new string[0];
        Assert.Equal(new[] { "", shirts[0] }, drawn.Distinct().OrderBy(s => s));
        // An empty slot in 20% of 300 draws is about 60; 30 to 100 is the range accepted.
        Assert.InRange(drawn.Count(s => s == ""), 30, 100);
        // An empty string sorts first, so the maximum starts with the shoes prefix as long as one
        // of the 20 draws gave a shoe.
        Assert.StartsWith("clothing_shoes_", Enumerable.Range(0, 20).Max(i => Factory.RandomStarterShoeId()));
    }

    [Fact]
    public void SkinMaterialsAreCachedPerColourAndMaterialName()
    {
        TestHost.Start();
        Material skin = new Material(Shader.Find("Standard")) { name = "Skin" };
        // The tinted copy is red and named "SkinMaterial " plus the source's name.
        Material tinted = Factory.SkinMaterial(Color.red, skin);
        Assert.Equal((Color.red, "SkinMaterial Skin"), (tinted.color, tinted.name));
        Assert.NotSame(skin, tinted);
        // A different material object, copied from skin, gets the cached red material back.
        Assert.Same(tinted, Factory.SkinMaterial(Color.red, new Material(skin)));
        Assert.NotSame(tinted, Factory.SkinMaterial(Color.white, skin));
    }

    /// <summary>
    /// The indicator turns with the game camera (135 degrees off its heading), shows the amount
    /// and its type's icon, and goes back to the pool after a moment.
    /// </summary>
    [Theory]
    [InlineData(0f, AmmoPickupUI.IndicatorType.HEALTH)]
    [InlineData(-150f, AmmoPickupUI.IndicatorType.GRENADE)]
    public void PickupUIFacesTheGameCamera(float cameraYaw, AmmoPickupUI.IndicatorType type)
    {
        TestHost.Start();
        // A camera object named GameCamera, pitched 60 degrees, with Camera and GameCamera
        // components.
        GameObject view = new GameObject("GameCamera");
        view.transform.rotation = Quaternion.Euler(60f, cameraYaw, 0f);
        view.AddComponent<Camera>();
        view.AddComponent<GameCamera>();

        AmmoPickupUI ui = Factory.CreatePickupUI(type, 3, new Vector3(1f, 2f, 3f));
        Assert.Equal(new Vector3(1f, 2f, 3f), ui.transform.position);
        // Only yaw is compared: for -150 the indicator faces -15 degrees with no pitch.
        Assert.InRange(Quaternion.Angle(Quaternion.Euler(0f, cameraYaw + 135f, 0f), ui.transform.rotation), 0f, 0.01f);
        Assert.Equal("+3", ui.GetComponentInChildren<Text>().text);
        // The only Image among the children is the icon named for the type.
        Assert.Equal(new[] { type == AmmoPickupUI.IndicatorType.HEALTH ? "HealthIcon" : "GrenadeIcon" }, ui.GetComponentsInChildren<Image>().Select(i => i.name));
        // After two seconds the indicator has been deactivated, i.e. returned to the pool.
        TestHost.Wait(2f);
        Assert.False(ui.gameObject.activeSelf);
    }

    /// <summary>
    /// Every tier of the type's starter list, in order, without blacklisted ids; types without a
    /// list give none.
    /// </summary>
    [Fact]
    public void StarterEntriesListEveryTierWithoutBlacklistedIds()
    {
        TestHost.Start();
        // The pants starter list is the second one; its three tiers are joined in order.
        string[] pants = Enumerable.Range(0, 3).SelectMany(r => Organized.starterClothingList[1].rarityList[r].ids).ToArray();
        ServerSideSettings.CurrentSettings().itemBlacklist = new[] { pants[1] };
        PrefabFactory.PrefabEntry[] entries = Factory.StarterClothingEntries(Clothing.Type.PANTS);
        // Cleared right after the call, before any assertion can fail and leave it set.
        ServerSideSettings.CurrentSettings().itemBlacklist = new string[0];
        Assert.Equal(pants.Where((id, i) => i != 1), entries.Select(e => e.id));
        Assert.All(entries, e => Assert.Equal(e.id, e.gameObject.GetComponent<Clothing>().Id()));
        // GLOVES has no starter list, and COUNT is not a real type.
        Assert.Empty(Factory.StarterClothingEntries(Clothing.Type.GLOVES));
        Assert.Empty(Factory.StarterClothingEntries(Clothing.Type.COUNT));
    }

    /// <summary>
    /// Body and leg armor are rated by armor and speed within the entry's range (rare: one above 0.7
    /// and the other above 0.4); other types and types without an entry keep their rarity.
    /// </summary>
    [Theory]
    [InlineData(Clothing.Type.BODY_ARMOR, 8f, 5f, Rarity.RARE)]
    [InlineData(Clothing.Type.LEG_ARMOR, 5f, 8f, Rarity.RARE)]
    [InlineData(Clothing.Type.BODY_ARMOR, 5f, 5f, Rarity.UNCOMMON)]
    [InlineData(Clothing.Type.LEG_ARMOR, 30f, 3f, Rarity.COMMON)]
    [InlineData(Clothing.Type.MASK, 9f, 9f, Rarity.UNCOMMON)]
    [InlineData(Clothing.Type.BELT, 9f, 9f, Rarity.UNCOMMON)]
    public void RarityTableRatesBodyAndLegArmor(Clothing.Type type, float armor, float speed, Rarity rarity)
    {
        // Body, leg and mask entries, each with maximum stats of 10, so stats become fractions of
        // 10.
        var table = new PrefabFactory.ClothingRarityTable();
        table.entries = new[] { Clothing.Type.BODY_ARMOR, Clothing.Type.LEG_ARMOR, Clothing.Type.MASK }
            .Select(t => new PrefabFactory.ClothingRarityTable.Entry { type = t, maxArmorStat = 10f, maxSpeedStat = 10f, maxVisibilityStat = 10f }).ToArray();
        var combo = new Clothing.ClothingComboDescriptor { type = type, armorStat = armor, speedStat = speed, rarity = Rarity.UNCOMMON };
        // Body at 8 and 5 gives 0.8 and 0.5, rare; 5 and 5 stays uncommon; leg at 30 and 3 gives
        // 3.0 but speed 0.3, common; mask and the unlisted belt keep UNCOMMON.
        Assert.Equal(rarity, table.GetRarity(combo));
    }
}
