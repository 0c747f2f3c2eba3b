/*
 * Tests for Gun. The static stat conversions (damage, period, angle, range, burst timing and
 * capacity bonuses) are checked as pure functions with no scene. Guns built through PrefabFactory,
 * Generate and CreateFromDescriptor need TestHost.Start first, since they use prefabs and the
 * ObjectPoolManager. Recycle parks a gun and its attachments in the pool, and a later
 * CreateFromDescriptor can hand the same object back. For that reason the loops recycle each gun,
 * and the pool tests check that a reused gun keeps nothing from its last build.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Gun stats, descriptors, attachments by rarity, the bonus gun and the pool.
/// </summary>
public class GunTests
{
    private static Gun Make(string id)
    {
        return PrefabFactory.Instance().CreateGunPrefab(id).GetComponent<Gun>();
    }

    private static Gun.GunDescriptor Descriptor(string baseId, params string[] attachmentIds)
    {
        // Only baseId and attachmentIds change. Every other field, including the stats, keeps the
        // 1911 defaults, and the params array itself becomes attachmentIds.
        Gun.GunDescriptor d = Gun.DefaultDescriptor();
        d.baseId = baseId;
        d.attachmentIds = attachmentIds;
        return d;
    }

    private static Transform Mount(Gun gun, GunAttachment.Type type)
    {
        // The private field name is built from the enum: MAGAZINE becomes
        // "magazineAttachmentPoint".
        return (Transform)SceneKit.Get(gun, type.ToString().ToLower() + "AttachmentPoint");
    }

    private static GunAttachment[] Added(Gun gun)
    {
        // Default parts on the mounts are filtered out, so the result holds only the attachments a
        // descriptor or roll added.
        return gun.GetComponentsInChildren<GunAttachment>().Where(a => !gun.IsDefaultAttachment(a)).ToArray();
    }

    [Fact]
    public void TheStandGunAGeneratedGunAndItsCopy()
    {
        TestHost.Start();
        Gun shown = TestHost.Find<Gun>("pistol_1911(Clone)");
        Assert.Equal("pistol_1911", shown.descriptor.baseId);
        // The 1911 already standing in the menu scene has a known damage-per-second value, checked
        // to 4 decimals.
        Assert.Equal(0.2584f, shown.Dps(), 4);

        Gun rolled = Make("rifle_00");
        rolled.Generate(Rarity.RARE);
        Gun.GunDescriptor d = rolled.descriptor;
        Assert.InRange(d.attachmentIds.Length, 2, 3);
        // The rolled gun is recycled before CreateFromDescriptor, so the copy rebuilds the same
        // attachments from the descriptor alone. The "(Clone)" suffix is stripped and both sides
        // are sorted before they are compared.
        rolled.Recycle();

        Gun copy = Gun.CreateFromDescriptor(d);
        Assert.Equal(d.attachmentIds.OrderBy(s => s), Added(copy).Select(a => a.name.Replace("(Clone)", "")).OrderBy(s => s));
        // The cast to int must be 0 or 1, meaning COMMON or UNCOMMON.
        Assert.InRange((int)Gun.GenerateBonusDescriptor().rarity, 0, 1);
    }

    [Fact]
    public void DefaultDescriptorIsABare1911WithItsNumbersFilled()
    {
        // No TestHost.Start here: DefaultDescriptor and the actual-value fields need no scene.
        Gun.GunDescriptor d = Gun.DefaultDescriptor();
        Assert.Equal(("pistol_1911", Gun.Type.PISTOL, Rarity.COMMON, 1, 0, -1), (d.baseId, d.type, d.rarity, d.bursts, d.capacity, d.worldCounterpartId));
        Assert.Equal((1f, 2f, 2f), (d.damageStat, d.rateOfFireStat, d.accuracyStat));
        Assert.Empty(d.attachmentIds);
        // These match the per-type mappings below. For a pistol, stat 1 gives a 0.57 period and a
        // 5.6 angle, and stat 2 gives 0.54 and 5.2, a drop of 0.03 and 0.4 per point.
        Assert.Equal(0.136f, d._actualDamage, 4);
        Assert.Equal(0.54f, d._actualPeriod, 4);
        Assert.Equal(5.2f, d._actualAngle, 4);
        Assert.Equal(10f, d._actualRange);
    }

    /// <summary>
    /// Stats 0..10 map each type's ends; outside that they are clamped.
    /// </summary>
    [Theory]
    [InlineData(Gun.Type.PISTOL, 1f, 0.136f, 0.57f, 5.6f, 10f)]
    [InlineData(Gun.Type.SMG, 5f, 0.045f, 0.1f, 6.5f, 17f)]
    [InlineData(Gun.Type.RIFLE, 5f, 0.11f, 0.1375f, 5f, 21f)]
    [InlineData(Gun.Type.SHOTGUN, 10f, 0.13f, 0.3f, 5f, 11f)]
    [InlineData(Gun.Type.RIFLE, -3f, 0.02f, 0.2f, 8f, 21f)]
    [InlineData(Gun.Type.SMG, 12f, 0.07f, 0.05f, 3f, 17f)]
    public void StatsMapPerTypeAndClamp(Gun.Type type, float stat, float damage, float period, float angle, float range)
    {
        // A burst count of 1 gives the unscaled damage. Range depends on the type alone, not on
        // any stat.
        Assert.Equal(damage, Gun.ActualDamage(stat, type, 1), 4);
        Assert.Equal(period, Gun.ActualPeriod(stat, type), 4);
        // The last two rows lie outside 0 to 10. Rifle at -3 returns its stat-0 values (0.02, 0.2,
        // 8), and SMG at 12 returns its stat-10 values (0.07, 0.05, 3).
        Assert.Equal(angle, Gun.ActualAngle(stat, type), 4);
        Assert.Equal(range, Gun.ActualRange(type));
    }

    /// <summary>
    /// Pistol and shotgun bursts split damage and fire follow-ups fast; SMG and rifle bursts multiply
    /// damage and wait five periods after a burst; other burst sizes leave damage alone.
    /// </summary>
    [Theory]
    [InlineData(Gun.Type.PISTOL, 2, 0.665f, 0.6f, 0.15f)]
    [InlineData(Gun.Type.SHOTGUN, 3, 0.43f, 0.6f, 0.1f)]
    [InlineData(Gun.Type.SMG, 2, 2.75f, 3f, 0.6f)]
    [InlineData(Gun.Type.RIFLE, 3, 2.33f, 3f, 0.6f)]
    [InlineData(Gun.Type.RIFLE, 4, 1f, 3f, 0.6f)]
    [InlineData(Gun.Type.PISTOL, 1, 1f, 0.6f, 0.6f)]
    public void BurstsScaleDamageAndTiming(Gun.Type type, int bursts, float factor, float afterBurst, float withinBurst)
    {
        // factor is damage per shot relative to bursts of 1. Two pistol shots at 0.665 total 1.33.
        // An SMG burst of 2 gives 2.75 times the damage, and a rifle burst of 4 is left unchanged.
        Assert.Equal(Gun.ActualDamage(4f, type, 1) * factor, Gun.ActualDamage(4f, type, bursts), 5);
        // The last argument is the shot's place in the burst. Both 0 and the full burst count give
        // the after-burst wait, and 1 gives the gap inside the burst. With a 0.6 period, pistol
        // and shotgun wait 0.6 after a burst, while SMG and rifle wait 3, which is 5 × 0.6.
        Assert.Equal(afterBurst, Gun.BurstPeriod(0.6f, type, bursts, 0), 5);
        Assert.Equal(withinBurst, Gun.BurstPeriod(0.6f, type, bursts, 1), 5);
        Assert.Equal(afterBurst, Gun.BurstPeriod(0.6f, type, bursts, bursts), 5);
    }

    [Theory]
    [InlineData(5f, 25, 2, 12)]
    [InlineData(0.1f, 1, 1, 1)]
    [InlineData(0f, 0, 0, 0)]
    [InlineData(20f, 100, 8, 50)]
    public void CapacityBonusesAreUnclampedAndAtLeastOneForAnyStat(float stat, int smg, int shotgun, int rifle)
    {
        int s, g, r;
        // Stat 5 gives 25, 2 and 12, and stat 20 gives 100, 8 and 50, so there is no clamp at 10.
        // At 0.1 the raw values fall below one but each comes out 1. A stat of 0 gives 0.
        Gun.ActualCapacityBonuses(stat, out s, out g, out r);
        Assert.Equal((smg, shotgun, rifle), (s, g, r));
    }

    /// <summary>
    /// Ten seconds of fire, with each type's burst timing; a shotgun shot is five pellets.
    /// </summary>
    [Theory]
    [InlineData("pistol_01", 0.3323f)]
    [InlineData("smg_01", 0.4008f)]
    [InlineData("rifle_01", 0.7392f)]
    [InlineData("shotgun_01", 0.8439f)]
    public void DpsAveragesTenSecondsOfFire(string id, float dps)
    {
        TestHost.Start();
        // Needs a running host so Make can build from the prefab. Checked to 3 decimals.
        Assert.Equal(dps, Make(id).Dps(), 3);
    }

    [Fact]
    public void CreateFromDescriptorRigsAttachmentsOnTheirMounts()
    {
        TestHost.Start();
        // Two muzzles are given but only three attachments end up on the gun, so the muzzle mount
        // takes one.
        Gun.GunDescriptor d = Descriptor("smg_00", "attachment_magazine_01", "attachment_muzzle_00", "attachment_muzzle_01", "attachment_grip_00");
        Gun gun = Gun.CreateFromDescriptor(d);

        // Each added part is parented to its own mount at local zero. Adding a magazine hides
        // DefaultMAGAZINE, while DefaultSTOCK stays since no stock was given.
        Assert.All(Added(gun), a => Assert.True(a.transform.parent == Mount(gun, a.type) && a.transform.localPosition == Vector3.zero));
        Assert.Equal(3, Added(gun).Length);
        Assert.False(Mount(gun, GunAttachment.Type.MAGAZINE).Find("DefaultMAGAZINE").gameObject.activeSelf);
        Assert.True(Mount(gun, GunAttachment.Type.STOCK).Find("DefaultSTOCK").gameObject.activeSelf);
        // The muzzle_01 build sets silenced on the very descriptor that was passed in, which the
        // gun keeps as its own.
        Assert.True(d.silenced);
        Assert.Same(d, gun.descriptor);

        // A pistol has no grip mount: the grip goes back to the pool; a plain muzzle does not silence.
        d = Descriptor("pistol_1911", "attachment_grip_00", "attachment_muzzle_00");
        gun = Gun.CreateFromDescriptor(d);
        Assert.Equal(new[] { GunAttachment.Type.MUZZLE }, Added(gun).Select(a => a.type));
        Assert.False(d.silenced);
        // The search includes inactive children, because a part returned to the pool is inactive.
        Assert.Contains(ObjectPoolManager.Instance.GetComponentsInChildren<GunAttachment>(true), a => a.name == "attachment_grip_00(Clone)");
    }

    /// <summary>
    /// Common 0 attachments, uncommon 1, rare 2 or 3 (both come up); the 1911 is never common. The
    /// modifiers add to the stats before conversion.
    /// </summary>
    [Theory]
    [InlineData("rifle_00", Rarity.COMMON, Rarity.COMMON, 0, 0)]
    [InlineData("rifle_00", Rarity.UNCOMMON, Rarity.UNCOMMON, 1, 1)]
    [InlineData("rifle_00", Rarity.RARE, Rarity.RARE, 2, 3)]
    [InlineData("pistol_1911", Rarity.COMMON, Rarity.UNCOMMON, 1, 1)]
    public void GenerateRollsAttachmentsByRarity(string id, Rarity asked, Rarity rarity, int min, int max)
    {
        TestHost.Start();
        var counts = new HashSet<int>();
        // Sixty rolls, with each gun recycled so the next Make can reuse it. counts collects every
        // attachment count seen, and for a rare gun both 2 and 3 must appear.
        for (int i = 0; i < 60; i++)
        {
            Gun gun = Make(id);
            gun.Generate(asked);
            Gun.GunDescriptor d = gun.descriptor;
            GunAttachment[] added = Added(gun);
            counts.Add(added.Length);
            Assert.Equal(rarity, d.rarity);
            Assert.Equal(d.attachmentIds.Length, added.Length);
            // No two added parts share a type, so each mount takes at most one.
            Assert.Equal(added.Length, added.Select(a => a.type).Distinct().Count());
            // Each attachment's modifiers are added to the base stats before conversion. The
            // period is then converted from the final rate-of-fire stat.
            Assert.Equal(gun.baseDamageStat + added.Sum(a => a.damageModifier), d.damageStat, 4);
            Assert.Equal(gun.baseCapacity + added.Sum(a => a.capacityModifier), d.capacity);
            Assert.Equal(Gun.ActualPeriod(d.rateOfFireStat, d.type), d._actualPeriod);
            gun.Recycle();
        }
        Assert.Equal(Enumerable.Range(min, max - min + 1), counts.OrderBy(c => c));
    }

    /// <summary>
    /// The bonus gun is common or uncommon (the 1911 only uncommon) and its temporary gun is gone
    /// after the frame.
    /// </summary>
    [Fact]
    public void BonusDescriptorsAreCommonOrUncommonAndLeaveNoGun()
    {
        TestHost.Start();
        // FindObjectsOfType counts only active objects, so guns parked inactive in the pool are
        // left out of both counts.
        int guns = Object.FindObjectsOfType<Gun>().Length;
        var rarities = new HashSet<Rarity>();
        for (int i = 0; i < 40; i++)
        {
            Gun.GunDescriptor d = Gun.GenerateBonusDescriptor();
            rarities.Add(d.rarity);
            // The attachment count equals the rarity's int value: 0 for common and 1 for uncommon.
            // No 1911 comes out common.
            Assert.Equal((int)d.rarity, d.attachmentIds.Length);
            Assert.False(d.baseId == "pistol_1911" && d.rarity == Rarity.COMMON);
        }
        Assert.Equal(new[] { Rarity.COMMON, Rarity.UNCOMMON }, rarities.OrderBy(r => r));
        // One 16 ms frame is run before counting again, because the temporary guns are gone only
        // after the frame.
        EngineHost.RunFrame(0.016f);
        Assert.Equal(guns, Object.FindObjectsOfType<Gun>().Length);
    }

    [Fact]
    public void RecycleReturnsAttachmentsAndGunAndAReuseStartsClean()
    {
        TestHost.Start();
        Gun.GunDescriptor d = Descriptor("rifle_00", "attachment_magazine_01", "attachment_muzzle_01");
        Gun gun = Gun.CreateFromDescriptor(d);
        GunAttachment magazine = Added(gun).First(a => a.type == GunAttachment.Type.MAGAZINE);
        gun.Recycle();

        Transform pool = ObjectPoolManager.Instance.transform;
        Assert.False(gun.gameObject.activeSelf);
        // After Recycle the gun is inactive under the pool's transform, and its magazine is moved
        // there too.
        Assert.Same(pool, gun.transform.parent);
        Assert.Same(pool, magazine.transform.parent);

        Gun again = Gun.CreateFromDescriptor(Descriptor("rifle_00"));
        // The pool returns the same gun object. Built bare, it has no added parts, DefaultMAGAZINE
        // is shown again and silenced is false.
        Assert.Same(gun, again);
        Assert.Empty(Added(again));
        Assert.True(Mount(again, GunAttachment.Type.MAGAZINE).Find("DefaultMAGAZINE").gameObject.activeSelf);
        Assert.False(again.descriptor.silenced);

        Gun third = Gun.CreateFromDescriptor(d);
        // Building from the magazine descriptor again takes the pooled magazine instance back.
        Assert.Contains(magazine, Added(third));
    }
}
