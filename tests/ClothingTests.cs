/*
 * Exercises Clothing through xUnit: each test starts the host with TestHost.Start, builds pieces
 * from PrefabFactory prefabs, and checks combo generation, stat mappings, rigging onto a Body,
 * world models and the PlayerPrefs flags for owned and selected items. Private bones and part
 * arrays are fetched by field name through SceneKit.Get. Drop rates live in the shared object
 * returned by ServerSideSettings.CurrentSettings(); DropRates rewrites them by reflection, and a
 * test that changes them calls DropRates() with no names afterwards to put the shipped rates back
 * for the tests that follow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Clothing stats, armor drops, combos, rigging on a body, world models and the owned and
/// worn flags.
/// </summary>
public class ClothingTests
{
    /// <summary>
    /// Each call instantiates a new piece from the factory, which is why the tests below can count
    /// live Clothing objects before and after.
    /// </summary>
    private static Clothing Make(string id)
    {
        return PrefabFactory.Instance().CreateClothingPrefab(id).GetComponent<Clothing>();
    }

    private static Transform Bone(Body body, string field)
    {
        return (Transform)SceneKit.Get(body, field);
    }

    /// <summary>
    /// The result is cast to a ClothingPart array, so a field name that yields anything else fails
    /// here with an InvalidCastException rather than in the assertion.
    /// </summary>
    private static ClothingPart[] Parts(Clothing clothing, string field)
    {
        return (ClothingPart[])SceneKit.Get(clothing, field);
    }

    /// <summary>
    /// The named drop rates of the settings become 1 and the others 0; none named restores the
    /// shipped rates.
    /// </summary>
    internal static void DropRates(params string[] named)
    {
        // The shipped rates are parsed again from the ServerSideSettings text asset on every call,
        // so restoring never depends on values a test may already have overwritten.
        var shipped = JsonUtility.FromJson<ServerSideSettings.Settings>(Resources.Load<TextAsset>("ServerSideSettings").text);
        foreach (var f in typeof(ServerSideSettings.Settings).GetFields().Where(f => f.Name.EndsWith("DropRate")))
        {
            // Example: DropRates("maskDropRate") sets maskDropRate to 1 and every other field
            // ending in DropRate to 0; DropRates() copies each field back from the shipped
            // settings. The boxed float only fits fields declared as float.
            f.SetValue(ServerSideSettings.CurrentSettings(), named.Length == 0 ? f.GetValue(shipped) : named.Contains(f.Name) ? 1f : 0f);
        }
    }

    [Fact]
    public void ARareBodyArmorComboIsRiggedRecycledAndShownInTheWorld()
    {
        TestHost.Start();
        Clothing piece = Make("armor_body_00");
        piece.Generate(Rarity.RARE);
        Clothing.ClothingComboDescriptor combo = piece.comboDescriptor;
        // A rare body-armor piece is expected to grow into a three-part combo, which the rigging
        // and world-model checks below rely on.
        Assert.Equal((Clothing.Type.BODY_ARMOR, Rarity.RARE, 3), (combo.type, combo.rarity, combo.clothingParts.Length));

        Body body = Body.Create(true);
        body.RigClothing(piece);
        // Rigging moves the first body part under the body's bodyParent bone; Recycle then hands
        // it back to the piece's own transform.
        Assert.Same(Bone(body, "bodyParent"), Parts(piece, "bodyParts")[0].transform.parent);
        piece.Recycle();
        Assert.Same(piece.transform, Parts(piece, "bodyParts")[0].transform.parent);

        GameObject world = Clothing.CreateWorldModelFromDescriptor(combo);
        // The world model gets one child per combo part, three here.
        Assert.Equal(3, world.transform.childCount);
    }

    /// <summary>
    /// Armor is unclamped, speed and visibility clamp to 0.75..1.25; the upgrade bonuses map levels
    /// 0..5 onto 0..3, clamped.
    /// </summary>
    [Theory]
    [InlineData(-10f, 0f, 0.75f, 2, 1.2f)]
    [InlineData(0f, 0.3f, 1f, 0, 0f)]
    [InlineData(5f, 0.45f, 1.125f, 5, 3f)]
    [InlineData(15f, 0.75f, 1.25f, 7, 3f)]
    [InlineData(-20f, -0.3f, 0.75f, -1, 0f)]
    public void StatsMapOntoMultipliersAndLevelsOntoBonuses(float stat, float armor, float speed, int level, float bonus)
    {
        // Armor follows 0.3 + 0.03 × stat with no clamp: -10 gives 0, 5 gives 0.45, -20 gives
        // -0.3. Speed and visibility follow 1 + 0.025 × stat clamped to 0.75..1.25: 15 gives
        // 1.375, clamped to 1.25. Comparison is to 4 decimals.
        Assert.Equal(armor, Clothing.ActualArmor(stat), 4);
        Assert.Equal(speed, Clothing.ActualSpeed(stat), 4);
        Assert.Equal(speed, Clothing.ActualVisibility(stat), 4);
        // Each bonus is 0.6 per level clamped to 0..3: level 2 gives 1.2, 7 gives 4.2 clamped to
        // 3, -1 gives -0.6 clamped to 0.
        Assert.Equal(bonus, Clothing.ArmorBonus(level), 4);
        Assert.Equal(bonus, Clothing.SpeedBonus(level), 4);
        Assert.Equal(bonus, Clothing.CapacityBonus(level), 4);
    }

    [Fact]
    public void RandomArmorTypeFollowsTheDropRatesAndKeepsGlovesOutOfBaseItems()
    {
        TestHost.Start();
        try
        {
            // With only the mask rate at 1, every draw must be a mask whichever value is passed to
            // RandomArmorType.
            DropRates("maskDropRate");
            Assert.All(Enumerable.Range(0, 20), i => Assert.Equal(Clothing.Type.MASK, Clothing.RandomArmorType(i % 2 == 0)));

            DropRates("beltDropRate", "glovesDropRate");
            // Belt and gloves both have rate 1, yet passing true must still yield only belts, so
            // gloves are left out in that mode.
            Assert.All(Enumerable.Range(0, 30), i => Assert.Equal(Clothing.Type.BELT, Clothing.RandomArmorType(true)));
            // Passing false must let both types appear; the set check needs each of them drawn at
            // least once in 60 draws.
            var drawn = new HashSet<Clothing.Type>(Enumerable.Range(0, 60).Select(i => Clothing.RandomArmorType(false)));
            Assert.Equal(new[] { Clothing.Type.GLOVES, Clothing.Type.BELT }, drawn.OrderBy(t => t));
        }
        finally
        {
            // Runs even when an assertion fails, so the shared settings never keep the rigged
            // rates for later tests.
            DropRates();
        }
    }

    /// <summary>
    /// Gloves, body armor and jacket combine into body armor (+1 uncommon, +2 rare), leg armor and
    /// belt into leg armor (+1 rare), others stay alone; rarity follows the part count, never below
    /// the piece's own; stats are summed.
    /// </summary>
    [Theory]
    [InlineData("armor_body_00", Rarity.RARE, 3, Clothing.Type.BODY_ARMOR, Rarity.RARE)]
    [InlineData("armor_gloves_01", Rarity.UNCOMMON, 2, Clothing.Type.BODY_ARMOR, Rarity.UNCOMMON)]
    [InlineData("armor_jacket_00", Rarity.COMMON, 1, Clothing.Type.BODY_ARMOR, Rarity.COMMON)]
    [InlineData("armor_legs_00", Rarity.RARE, 2, Clothing.Type.LEG_ARMOR, Rarity.UNCOMMON)]
    [InlineData("armor_belt_20", Rarity.UNCOMMON, 1, Clothing.Type.LEG_ARMOR, Rarity.RARE)]
    [InlineData("armor_body_20", Rarity.COMMON, 1, Clothing.Type.BODY_ARMOR, Rarity.RARE)]
    [InlineData("armor_mask_10", Rarity.RARE, 1, Clothing.Type.MASK, Rarity.UNCOMMON)]
    public void GenerateCombinesPiecesAndRatesByPartCount(string id, Rarity asked, int parts, Clothing.Type type, Rarity rarity)
    {
        TestHost.Start();
        // Counted first so that the final check measures only what this test adds.
        int live = Object.FindObjectsOfType<Clothing>().Length;
        Clothing piece = Make(id);
        piece.Generate(asked);
        Clothing.ClothingComboDescriptor c = piece.comboDescriptor;

        // The result rarity follows part count and the piece's own tier, not the asked rarity:
        // armor_mask_10 asked RARE stays alone and comes out UNCOMMON, while armor_body_20 asked
        // COMMON comes out RARE.
        Assert.Equal((parts, type, rarity), (c.clothingParts.Length, c.type, c.rarity));
        // The generating piece is always the first part of its own combo.
        Assert.Equal(id, c.clothingParts[0].id);
        Assert.Equal(parts, c.clothingParts.Select(p => p.type).Distinct().Count());
        // Every added part's id ends in two digits whose tens digit must lie between 0 and the
        // asked rarity's integer value; for example an id ending in 20 gives 2.
        Assert.All(c.clothingParts.Skip(1), p => Assert.InRange(int.Parse(p.id.Substring(p.id.Length - 2)) / 10, 0, (int)asked));
        Assert.Equal(c.clothingParts.Sum(p => p.armorStat), c.armorStat, 4);
        Assert.Equal(c.clothingParts.Sum(p => p.speedStat), c.speedStat, 4);
        Assert.Equal(Clothing.ActualArmor(c.armorStat), c._actualArmor);
        Assert.Equal(Clothing.ActualSpeed(c.speedStat), c._actualSpeed);
        // Exactly one more Clothing than before, the piece made here, so generating the combo
        // leaves no further Clothing behind.
        Assert.Equal(live + 1, Object.FindObjectsOfType<Clothing>().Length);
    }

    /// <summary>
    /// Parts of the body's gender go onto its bones at zero pose, the others hide; head parts follow
    /// the head (lowered on request) into their slot; Recycle brings back the authored poses.
    /// </summary>
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void RigMovesPartsByGenderAndRecycleRestoresThem(bool male, bool lowered)
    {
        TestHost.Start();
        string id = "clothing_shirt_10";
        // The pose is set on the factory's registered entry, not on an instance, so the shirt made
        // below starts from this authored pose; index 0 is the male variant and 1 the female one.
        Transform authored = Parts(PrefabFactory.Instance().clothingEntries.First(e => e.id == id).gameObject.GetComponent<Clothing>(), "rightArmParts")[male ? 0 : 1].transform;
        authored.localPosition = new Vector3(0.1f, 0.2f, 0.3f);
        authored.localScale = new Vector3(2f, 2f, 2f);
        Body body = Body.Create(male);
        Clothing shirt = Make(id);
        Clothing hat = Make("clothing_hat_10");
        body.RigClothing(shirt);
        // The third argument lowers head parts, which the position check below expects to move
        // them 0.04 down.
        body.RigClothing(hat, true, lowered);

        ClothingPart arm = Parts(shirt, "rightArmParts")[male ? 0 : 1], other = Parts(shirt, "rightArmParts")[male ? 1 : 0];
        Assert.True(arm.gameObject.activeSelf && arm.transform.parent == Bone(body, "rightArm"));
        // Zero pose means local position zero and local scale one; the tuple compares Vector3
        // through Equals, so both must match exactly, not within the == tolerance.
        Assert.Equal((Vector3.zero, Vector3.one), (arm.transform.localPosition, arm.transform.localScale));
        Assert.True(!other.gameObject.activeSelf && other.transform.parent == shirt.transform);
        ClothingPart brim = Parts(hat, "headParts_B")[male ? 0 : 1];
        Assert.Same(Bone(body, "headParent_B"), brim.transform.parent);
        // The brim sits in the headParent_B slot but is positioned at the headParent bone, minus
        // 0.04 on y when lowered; the comparison is exact.
        Assert.Equal(Bone(body, "headParent").position + Vector3.up * (lowered ? -0.04f : 0f), brim.transform.position);
        Assert.Same(Bone(body, "bodyParent"), shirt.transform.parent);

        shirt.Recycle();
        // Recycle reactivates the hidden variant, puts the worn part back under the shirt and
        // deactivates the shirt itself.
        Assert.True(other.gameObject.activeSelf && arm.transform.parent == shirt.transform && !shirt.gameObject.activeSelf);
        // The authored local pose set on the factory entry above is restored exactly.
        Assert.Equal((new Vector3(0.1f, 0.2f, 0.3f), new Vector3(2f, 2f, 2f)), (arm.transform.localPosition, arm.transform.localScale));
        Assert.Same(ObjectPoolManager.Instance.transform, shirt.transform.parent);
    }

    /// <summary>
    /// Rigging with purge recycles what is worn of the same type only; without it both stay.
    /// </summary>
    [Fact]
    public void RigWithPurgeReplacesTheSameTypeOnly()
    {
        TestHost.Start();
        Body body = Body.Create(false);
        Clothing first = Make("clothing_shirt_00"), pants = Make("clothing_pants_00"), second = Make("clothing_shirt_01");
        body.RigClothing(first);
        body.RigClothing(pants);
        // Passing false skips the purge, so the first shirt must remain active alongside the
        // second.
        body.RigClothing(second, false);
        Assert.True(first.gameObject.activeSelf);
        // The default call purges: both earlier shirts are recycled while the pants, of another
        // type, stay active.
        body.RigClothing(Make("clothing_shirt_02"));
        Assert.Equal((false, false, true), (first.gameObject.activeSelf, second.gameObject.activeSelf, pants.gameObject.activeSelf));
    }

    [Fact]
    public void WorldModelCopiesEachPartsModelAndRecyclesThePieces()
    {
        TestHost.Start();
        int live = Object.FindObjectsOfType<Clothing>().Length;
        var combo = new Clothing.ClothingComboDescriptor { type = Clothing.Type.LEG_ARMOR };
        combo.clothingParts = new[] { new Clothing.ClothingDescriptor { id = "armor_legs_10" }, new Clothing.ClothingDescriptor { id = "armor_belt_01" } };
        GameObject world = Clothing.CreateWorldModelFromDescriptor(combo);

        Assert.Equal("WorldModel_LEG_ARMOR", world.name);
        // The world model is placed 10 units below the origin; Assert.Equal uses Vector3.Equals
        // here, so the position must be exact.
        Assert.Equal(Vector3.down * 10f, world.transform.position);
        // Only direct children are listed, one copied model per part in descriptor order, each
        // named after its part id.
        Assert.Equal(new[] { "armor_legs_10 WorldModel(Clone)", "armor_belt_01 WorldModel(Clone)" }, world.GetComponentsInChildren<Transform>().Where(t => t.parent == world.transform).Select(t => t.name));
        // The Clothing count is unchanged, so the pieces used to copy the models do not stay live.
        Assert.Equal(live, Object.FindObjectsOfType<Clothing>().Length);

        // A null descriptor or one with no parts yields null rather than an empty model.
        Assert.Null(Clothing.CreateWorldModelFromDescriptor(null));
        combo.clothingParts = new Clothing.ClothingDescriptor[0];
        Assert.Null(Clothing.CreateWorldModelFromDescriptor(combo));
    }

    [Fact]
    public void UnlockAndLockKeepOneFlagPerId()
    {
        TestHost.Start();
        // This id counts as unlocked at start without any call in this test.
        Assert.True(Clothing.IsIdUnlocked("clothing_glasses_26"));
        Clothing shoes = Make("clothing_shoes_20");
        Assert.False(shoes.IsUnlocked());
        shoes.Unlock();
        Assert.True(Clothing.IsIdUnlocked("clothing_shoes_20"));

        Clothing.LockId("clothing_shoes_20");
        // LockId deletes the PlayerPrefs key instead of writing a locked value.
        Assert.False(PlayerPrefs.HasKey("clothing_shoes_20"));
        PlayerPrefs.SetInt("clothing_shoes_20", 2);
        // A stored value of 2 does not count as unlocked, so IsUnlocked checks the value and not
        // merely that the key exists.
        Assert.False(shoes.IsUnlocked());
        Clothing.UnlockId("clothing_shoes_20");
        Assert.True(shoes.IsUnlocked());
        // UnlockId also logs UNLOCK.ID= followed by the id, which TestHost.Logged looks for.
        Assert.True(TestHost.Logged("UNLOCK.ID=clothing_shoes_20"));
    }

    /// <summary>
    /// Five types keep a selection under their own key; deselecting stores empty; other types keep
    /// nothing.
    /// </summary>
    [Theory]
    [InlineData(Clothing.Type.SHIRT, "selectedClothing_Torso")]
    [InlineData(Clothing.Type.PANTS, "selectedClothing_Legs")]
    [InlineData(Clothing.Type.SHOES, "selectedClothing_Feet")]
    [InlineData(Clothing.Type.MASK, "selectedClothing_Face")]
    [InlineData(Clothing.Type.HAT, "selectedClothing_Head")]
    [InlineData(Clothing.Type.GLOVES, null)]
    public void SelectAndDeselectStorePerType(Clothing.Type type, string key)
    {
        TestHost.Start();
        Clothing.SelectClothing(type, "item_7");
        // Types without a key, GLOVES here, read back an empty string even right after
        // SelectClothing.
        Assert.Equal(key == null ? "" : "item_7", Clothing.SelectedClothingId(type));
        Clothing.DeselectClothing(type);
        Assert.Equal("", Clothing.SelectedClothingId(type));
        // Deselecting writes an empty string and keeps the key; for a type with no key this line
        // always passes.
        Assert.True(key == null || PlayerPrefs.HasKey(key));
    }
}
