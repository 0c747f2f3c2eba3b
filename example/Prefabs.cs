/*
 * Builds placeholder prefabs in code and keeps them in static fields, so PrefabFactory and
 * HologramEnemy can later be filled as if from the editor. Build must run first: it creates four
 * shared materials, then heads, two bodies, clothing, attachments and guns, adds each to an
 * id-keyed entry list, and sorts clothing and guns into OrganizedEntries tables by type and tier.
 * WireFactory and WireHologram only copy those static references out, so calling them before Build
 * hands out nulls. Parallel tables indexed by enum value hold the item data, and small bit masks
 * pick the limbs, mounts and gun types each item uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The project's prefab assets as blank placeholders: heads, bodies, clothing and armor with their
/// parts, guns with attachment points, attachments, the ragdoll, the hologram enemy's effects, the
/// pickup indicator and the Photon prefabs (registered under their resource names). WireFactory
/// fills PrefabFactory's lists with them, as its inspector would.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Number of rarity tiers. Every [type, tier] grid below has this second size, and item tiers
    /// come from an id's number divided by 10, capped at 2 so they stay in range.
    /// </summary>
    private const int Tiers = 3;

    /// <summary>
    /// Per Clothing.Type: the id prefix of outfit items (starter clothing) and of armor items.
    /// </summary>
    private static readonly string[] outfitPrefix = { "clothing_shirt", "clothing_pants", null, "clothing_shoes", null, null, null, "clothing_glasses", "clothing_hat", null, null, null };
    /// <summary>
    /// Both prefix arrays are read at every index below Clothing.Type.COUNT, so each needs at least
    /// that many entries. A null means the type has no items of that kind. Index 3 has both
    /// prefixes, so that type gets outfit items and armor items.
    /// </summary>
    private static readonly string[] armorPrefix = { null, null, "armor_gloves", "armor_boots", "armor_legs", "armor_body", "armor_belt", "armor_mask", null, "armor_backpack", "armor_jacket", "armor_helmet" };

    /// <summary>
    /// Per Clothing.Type: the limbs its parts go on, one bit per entry of partFields.
    /// </summary>
    private static readonly int[] limbs = { 7, 24, 6, 24, 24, 1, 1, 32, 64, 1, 7, 64 };
    /// <summary>
    /// Bit f of a limbs entry selects partFields[f], so this order must match the bit layout. Each
    /// name is also the Clothing field the parts are written to. For example, 7 sets bits 0 to 2
    /// (body and both arms), 24 sets bits 3 and 4 (both legs), and 64 selects headParts_B only.
    /// </summary>
    private static readonly string[] partFields = { "bodyParts", "rightArmParts", "leftArmParts", "rightLegParts", "leftLegParts", "headParts_A", "headParts_B" };

    /// <summary>
    /// Every type gets the numbers 00, 01, 10, 11, 20, 21; the tier is the number's tens (at most
    /// 2). Outfit types also get the ids the game's code names: defaults, prize shirts, social
    /// unlocks and the Christmas pack (both kept out of loot boxes).
    /// </summary>
    private static readonly int[] numbers = { 0, 1, 10, 11, 20, 21 };
    /// <summary>
    /// Each named id whose prefix matches an outfit type is added to that type's starter ids unless
    /// already present. "clothing_shirt_000" differs from the generated "clothing_shirt_00", so
    /// both are built. Every social and Christmas id below also appears here, which is how those
    /// items get built at all.
    /// </summary>
    private static readonly string[] namedIds = { "clothing_shirt_000", "clothing_shirt_001", "clothing_shirt_02", "clothing_shirt_12", "clothing_shirt_40", "clothing_pants_30", "clothing_pants_32", "clothing_shoes_35", "clothing_shoes_37", "clothing_glasses_26", "clothing_glasses_37", "clothing_hat_30", "clothing_hat_33" };
    /// <summary>
    /// Paired by index with socialUnlocks, so "clothing_glasses_26" (index 1) unlocks through
    /// FACEBOOK_LIKE. The two arrays must stay the same length and order.
    /// </summary>
    private static readonly string[] socialIds = { "clothing_shirt_000", "clothing_glasses_26", "clothing_pants_30", "clothing_shoes_35", "clothing_hat_33" };
    private static readonly Clothing.UnlockType[] socialUnlocks = { Clothing.UnlockType.SHARE_SOCIAL, Clothing.UnlockType.FACEBOOK_LIKE, Clothing.UnlockType.TWITTER_FOLLOW, Clothing.UnlockType.YOUTUBE_SUBSCRIBE, Clothing.UnlockType.RATE_US };
    /// <summary>
    /// Items listed here get UnlockType.NONE instead of LOOTBOX. They also go into the loot box
    /// blacklist together with the social ids.
    /// </summary>
    private static readonly string[] christmasIds = { "clothing_shoes_37", "clothing_shirt_40", "clothing_pants_32", "clothing_hat_30", "clothing_glasses_37" };

    /// <summary>
    /// Mount bits and attachment-fit bits: 1 << (int)GunAttachment.Type and 1 << (int)Gun.Type.
    /// </summary>
    private const int GRIP = 1, MAGAZINE = 2, MUZZLE = 4, OPTIC = 8, STOCK = 16;
    /// <summary>
    /// The gun-type bits assume Gun.Type PISTOL to SHOTGUN are 0 to 3, because BuildGuns tests bit
    /// g for gun-type index g.
    /// </summary>
    private const int PISTOL = 1, SMG = 2, RIFLE = 4, SHOTGUN = 8;
    /// <summary>
    /// Index m is cast to GunAttachment.Type in BuildGuns, so this order must match both the enum
    /// and the mount bits above.
    /// </summary>
    private static readonly string[] mountFields = { "gripAttachmentPoint", "magazineAttachmentPoint", "muzzleAttachmentPoint", "opticAttachmentPoint", "stockAttachmentPoint" };

    /// <summary>
    /// In the mounts column, for example, pistol_1911 has MAGAZINE | MUZZLE | OPTIC = 2 | 4 | 8 =
    /// 14, so it gets only magazine, muzzle and optic points. Its grip and stock fields are never
    /// set.
    /// </summary>
    private static readonly (string id, Gun.Type type, int bursts, float damage, float rate, float accuracy, int capacity, int mounts)[] guns = {
        ("pistol_1911", Gun.Type.PISTOL, 1, 1f, 2f, 2f, 8, MAGAZINE | MUZZLE | OPTIC),
        ("pistol_01", Gun.Type.PISTOL, 3, 3f, 4f, 3f, 12, MAGAZINE | MUZZLE | OPTIC),
        ("smg_00", Gun.Type.SMG, 1, 3f, 6f, 3f, 25, GRIP | MAGAZINE | MUZZLE | OPTIC | STOCK),
        ("smg_01", Gun.Type.SMG, 3, 4f, 5f, 4f, 30, GRIP | MAGAZINE | MUZZLE | OPTIC | STOCK),
        ("rifle_00", Gun.Type.RIFLE, 1, 5f, 4f, 6f, 30, GRIP | MAGAZINE | MUZZLE | OPTIC | STOCK),
        ("rifle_01", Gun.Type.RIFLE, 2, 6f, 3f, 7f, 20, GRIP | MAGAZINE | MUZZLE | OPTIC | STOCK),
        ("shotgun_00", Gun.Type.SHOTGUN, 1, 5f, 2f, 3f, 6, MAGAZINE | MUZZLE | OPTIC | STOCK),
        ("shotgun_01", Gun.Type.SHOTGUN, 2, 6f, 3f, 2f, 8, MAGAZINE | MUZZLE | OPTIC)
    };

    /// <summary>
    /// Ids are numbered per attachment type in table order, so the three MUZZLE rows become
    /// attachment_muzzle_00 to _02. Traced through the fits column, pistols accept four of these:
    /// magazine_00, muzzle_00, muzzle_01 and optic_00.
    /// </summary>
    private static readonly (GunAttachment.Type type, bool silences, float damage, float rate, float accuracy, int capacity, int fits)[] attachments = {
        (GunAttachment.Type.GRIP, false, 0f, 0f, 1f, 0, SMG | RIFLE | SHOTGUN),
        (GunAttachment.Type.GRIP, false, 0f, -1f, 2f, 0, SMG | RIFLE),
        (GunAttachment.Type.MAGAZINE, false, 0f, 0f, 0f, 6, PISTOL | SMG | RIFLE | SHOTGUN),
        (GunAttachment.Type.MAGAZINE, false, 0f, -1f, 0f, 15, SMG | RIFLE),
        (GunAttachment.Type.MUZZLE, false, 0f, 0f, 1f, 0, PISTOL | SMG | RIFLE | SHOTGUN),
        (GunAttachment.Type.MUZZLE, true, -1f, 0f, 0f, 0, PISTOL | SMG | RIFLE),
        (GunAttachment.Type.MUZZLE, true, 0f, 0f, -1f, 0, SMG | RIFLE),
        (GunAttachment.Type.OPTIC, false, 0f, 0f, 2f, 0, PISTOL | SMG | RIFLE | SHOTGUN),
        (GunAttachment.Type.OPTIC, false, 0f, -1f, 3f, 0, SMG | RIFLE),
        (GunAttachment.Type.STOCK, false, 0f, 0f, 1f, 0, SMG | RIFLE | SHOTGUN),
        (GunAttachment.Type.STOCK, false, 1f, 0f, 2f, 0, RIFLE)
    };

    /// <summary>
    /// One instance of each material is assigned as sharedMaterial to every model that uses it, so
    /// editing one changes all prefabs that share it.
    /// </summary>
    private static Material skinMaterial, clothMaterial, metalMaterial, plainMaterial;

    /// <summary>
    /// State filled by Build and read later by WireFactory. Running Build again replaces every list
    /// and creates new prefabs.
    /// </summary>
    private static List<PrefabFactory.PrefabEntry> headEntries, clothingEntries, weaponEntries, attachmentEntries;
    private static Body maleBody, femaleBody;
    private static GameObject ragdoll, hologramSpawn, hologramDie;
    private static AmmoPickupUI pickupUI;
    private static PrefabFactory.OrganizedEntries organized;

    /// <summary>
    /// The materials, lists and OrganizedEntries must exist before any builder runs, since the
    /// builders add to them directly.
    /// </summary>
    public static void Build()
    {
        skinMaterial = Mat("Skin");
        clothMaterial = Mat("Cloth");
        metalMaterial = Mat("Metal");
        plainMaterial = Mat("Plain");
        headEntries = new List<PrefabFactory.PrefabEntry>();
        clothingEntries = new List<PrefabFactory.PrefabEntry>();
        weaponEntries = new List<PrefabFactory.PrefabEntry>();
        attachmentEntries = new List<PrefabFactory.PrefabEntry>();
        organized = new PrefabFactory.OrganizedEntries();

        // i below 4 gives the male heads and i % 4 numbers them, so the ids run male_head_00 to
        // 03, then female_head_00 to 03.
        for (int i = 0; i < 8; i++)
        {
            BuildHead(i < 4, i % 4);
        }
        maleBody = BuildBody(true);
        femaleBody = BuildBody(false);
        // BuildClothing and BuildGuns also fill the organized tables that WireFactory hands over.
        BuildClothing();
        BuildGuns();
        ragdoll = BuildRagdoll();
        BuildHologramEffects();
        pickupUI = BuildPickupUI();

        // Player, AI player and pickups are registered under "Prefabs/" plus their name, while the
        // physics box below is registered under its bare name.
        BuildPlayer("Player", false);
        BuildPlayer("AIPlayer", true);
        BuildPickup<GrenadePickup>("GrenadePickup");
        BuildPickup<HealthPickup>("HealthPickup");

        GameObject box = SceneKit.Prefab("Physics Box");
        box.AddComponent<PhotonView>();
        box.AddComponent<Rigidbody2D>();
        box.AddComponent<OnAwakePhysicsSettings>();
        box.AddComponent<BoxCollider>();
        Model(box.transform, "Model", plainMaterial);
        EngineHost.RegisterResource("Physics Box", box);
    }

    /// <summary>
    /// Sets every serialized field of a PrefabFactory from the prefabs Build made.
    /// </summary>
    public static void WireFactory(PrefabFactory factory)
    {
        // Some fields are set by name through SceneKit.Set, others are assigned directly.
        SceneKit.Set(factory, "pickupUI", pickupUI);
        SceneKit.Set(factory, "maleBody", maleBody);
        SceneKit.Set(factory, "femaleBody", femaleBody);
        // ToArray copies each list, so the factory sees only entries added before this call.
        factory.headEntries = headEntries.ToArray();
        factory.clothingEntries = clothingEntries.ToArray();
        factory.weaponEntries = weaponEntries.ToArray();
        factory.attachmentEntries = attachmentEntries.ToArray();
        SceneKit.Set(factory, "ragdollPrefab", ragdoll);
        SceneKit.Set(factory, "organizedEntries", organized);
    }

    private static Material Mat(string name)
    {
        Material material = new Material(Shader.Find("Standard"));
        material.name = name;
        return material;
    }

    private static GameObject Model(Transform parent, string name, Material material)
    {
        // Returns the renderer's GameObject so callers can hang extra components, such as SkinPart
        // or ClothingPart, on the new model.
        MeshRenderer renderer = SceneKit.Child<MeshRenderer>(parent, name);
        renderer.sharedMaterial = material;
        return renderer.gameObject;
    }

    private static Transform Bone(string name, Transform parent, float x, float y)
    {
        // Bones sit in the XY plane, since z is always 0.
        Transform bone = SceneKit.Obj(name, parent).transform;
        bone.localPosition = new Vector3(x, y, 0f);
        return bone;
    }

    private static PrefabFactory.PrefabEntry Entry(string id, GameObject gameObject)
    {
        PrefabFactory.PrefabEntry entry = new PrefabFactory.PrefabEntry();
        entry.id = id;
        entry.gameObject = gameObject;
        return entry;
    }

    private static void BuildHead(bool male, int n)
    {
        // The number is padded to two digits; for example, female with n = 2 gives
        // "female_head_02".
        string id = string.Format("{0}_head_{1:D2}", male ? "male" : "female", n);
        GameObject go = SceneKit.Prefab(id);
        Head head = go.AddComponent<Head>();
        go.AddComponent<BodyPart>();
        SceneKit.Set(head, "id", id);
        head.male = male;
        // n / 3f is a float, so skin tones step evenly from the light colour at n = 0 to the dark
        // one at n = 3. With n = 1 it is a third of the way. Integer division would leave heads 0
        // to 2 identical.
        head.skinColor = Color.Lerp(new Color(1f, 0.86f, 0.72f, 1f), new Color(0.42f, 0.28f, 0.18f, 1f), n / 3f);
        Model(go.transform, "Skin", skinMaterial).AddComponent<SkinPart>();
        SceneKit.Set(head, "normalFace", Model(go.transform, "NormalFace", plainMaterial));
        SceneKit.Set(head, "shootingFace", Model(go.transform, "ShootingFace", plainMaterial));
        headEntries.Add(Entry(id, go));
    }

    /// <summary>
    /// Bones under an animated rig; the aim pivot sits on the hips, beside the spine that holds the
    /// head and arms, so RigAimUpPivot can hang them under it.
    /// </summary>
    private static Body BuildBody(bool male)
    {
        GameObject go = SceneKit.Prefab(male ? "Male Body" : "Female Body");
        Body body = go.AddComponent<Body>();
        Transform rig = SceneKit.Child<Animator>(go.transform, "Rig").transform;
        // Hips sit 1 unit above the rig. Legs and the aim pivot hang from the hips; the head and
        // arms hang from the spine.
        Transform hips = Bone("Hips", rig, 0f, 1f);
        Transform spine = Bone("Spine", hips, 0f, 0.2f);
        Transform head = Bone("Head", spine, 0f, 0.5f);
        Transform rightArm = Bone("RightArm", spine, 0.25f, 0.4f);
        Transform leftArm = Bone("LeftArm", spine, -0.25f, 0.4f);
        Model(rightArm, "Skin", skinMaterial).AddComponent<SkinPart>();
        Model(leftArm, "Skin", skinMaterial).AddComponent<SkinPart>();
        SceneKit.Set(body, "male", male);
        SceneKit.Set(body, "headParent", head);
        // Two slots above the head at heights 0.1 and 0.25 give the A and B head parents their own
        // positions.
        SceneKit.Set(body, "headParent_A", Bone("HeadSlotA", head, 0f, 0.1f));
        SceneKit.Set(body, "headParent_B", Bone("HeadSlotB", head, 0f, 0.25f));
        SceneKit.Set(body, "bodyParent", spine);
        SceneKit.Set(body, "rightArm", rightArm);
        SceneKit.Set(body, "leftArm", leftArm);
        SceneKit.Set(body, "rightLeg", Bone("RightLeg", hips, 0.1f, -0.1f));
        SceneKit.Set(body, "leftLeg", Bone("LeftLeg", hips, -0.1f, -0.1f));
        // The gun parent hangs 0.3 below the right arm, so it moves with that arm.
        SceneKit.Set(body, "gunParent", Bone("RightHand", rightArm, 0f, -0.3f));
        SceneKit.Set(body, "aimUpPivot", Bone("AimUpPivot", hips, 0f, 0.6f));
        return body;
    }

    /// <summary>
    /// Outfit items (starter clothing, unlocked per id) and armor items of every type and tier;
    /// armor numbers ending in 0 are base items.
    /// </summary>
    private static void BuildClothing()
    {
        // Each grid holds id lists per clothing type and tier. ClothingLists later turns each grid
        // into OrganizedEntries arrays.
        int count = (int)Clothing.Type.COUNT;
        var starter = new List<string>[count, Tiers];
        var armor = new List<string>[count, Tiers];
        var baseArmor = new List<string>[count, Tiers];
        var starterIds = new List<string>();
        for (int t = 0; t < count; t++)
        {
            for (int r = 0; r < Tiers; r++)
            {
                starter[t, r] = new List<string>();
                armor[t, r] = new List<string>();
                baseArmor[t, r] = new List<string>();
            }
            // The lists are created before this skip, so ClothingLists never meets a null cell,
            // even for types without outfit items.
            if (outfitPrefix[t] == null)
            {
                continue;
            }
            foreach (int n in numbers)
            {
                // For example, "clothing_shirt" with 1 gives "clothing_shirt_01".
                starterIds.Add(string.Format("{0}_{1:D2}", outfitPrefix[t], n));
            }
            foreach (string id in namedIds)
            {
                // The trailing underscore keeps a prefix from matching ids of a longer prefix that
                // starts the same way. The Contains check keeps an id from being built twice.
                if (id.StartsWith(outfitPrefix[t] + "_") && !starterIds.Contains(id))
                {
                    starterIds.Add(id);
                }
            }
        }
        foreach (string id in starterIds)
        {
            // Recovers the type from everything before the last underscore. For example,
            // "clothing_hat_33" gives "clothing_hat", whose index in outfitPrefix is the type.
            int t = System.Array.IndexOf(outfitPrefix, id.Substring(0, id.LastIndexOf('_')));
            // For example, "clothing_hat_33" gives 33 / 10 = 3, capped to tier 2.
            // "clothing_shirt_02" and "clothing_shirt_000" both give tier 0.
            int tier = Mathf.Min(2, int.Parse(id.Substring(id.LastIndexOf('_') + 1)) / 10);
            starter[t, tier].Add(id);
            // A variant of -1 marks an outfit item: it is a starter item, not a base item, and
            // gets no stats.
            BuildClothingItem(id, (Clothing.Type)t, tier, false, -1);
        }
        for (int t = 0; t < count; t++)
        {
            foreach (int n in numbers)
            {
                // A null prefix skips every number for this type, since break leaves the inner
                // foreach.
                if (armorPrefix[t] == null)
                {
                    break;
                }
                string id = string.Format("{0}_{1:D2}", armorPrefix[t], n);
                // The numbers stop at 21, so n / 10 stays within 0 to 2. For example,
                // "armor_body_21" is tier 2, variant 1 and not a base item, while "armor_body_20"
                // is its tier 2 base item.
                armor[t, n / 10].Add(id);
                if (n % 10 == 0)
                {
                    baseArmor[t, n / 10].Add(id);
                }
                BuildClothingItem(id, (Clothing.Type)t, n / 10, n % 10 == 0, n % 10);
            }
        }

        organized.starterClothingIds = starterIds.ToArray();
        organized.starterClothingList = ClothingLists(starter);
        organized.armorList = ClothingLists(armor);
        organized.baseArmorList = ClothingLists(baseArmor);
        // Christmas ids come first, then the social ids.
        List<string> blacklist = new List<string>(christmasIds);
        blacklist.AddRange(socialIds);
        organized.lootBoxBlacklist = blacklist.ToArray();
    }

    /// <summary>
    /// Turns a [type, tier] grid into one ClothingList per type, each holding Tiers RarityLists.
    /// The ids are copied to arrays, and _ids starts as a new empty list.
    /// </summary>
    private static PrefabFactory.OrganizedEntries.ClothingList[] ClothingLists(List<string>[,] ids)
    {
        var lists = new PrefabFactory.OrganizedEntries.ClothingList[ids.GetLength(0)];
        for (int t = 0; t < lists.Length; t++)
        {
            lists[t] = new PrefabFactory.OrganizedEntries.ClothingList();
            lists[t].rarityList = new PrefabFactory.OrganizedEntries.RarityList[Tiers];
            for (int r = 0; r < Tiers; r++)
            {
                lists[t].rarityList[r] = new PrefabFactory.OrganizedEntries.RarityList();
                lists[t].rarityList[r].ids = ids[t, r].ToArray();
                lists[t].rarityList[r]._ids = new List<string>();
            }
        }
        return lists;
    }

    /// <summary>
    /// A male and a female part per limb of the type; shirt sleeves carry a bare-skin piece.
    /// armorVariant is -1 for outfit items (no stats), else the item's variant within its tier.
    /// </summary>
    private static void BuildClothingItem(string id, Clothing.Type type, int tier, bool isBase, int armorVariant)
    {
        GameObject go = SceneKit.Prefab(id);
        Clothing clothing = go.AddComponent<Clothing>();
        SceneKit.Set(clothing, "id", id);
        clothing.type = type;
        clothing.rarity = (Rarity)tier;
        // Armor items pass a variant of 0 or 1, so only outfit items count as starter items.
        clothing.isStarterItem = armorVariant < 0;
        clothing.isBaseItem = isBase;
        int social = System.Array.IndexOf(socialIds, id);
        // A social id takes its paired unlock, and a Christmas id gets NONE. Every other item,
        // armor included, gets LOOTBOX.
        clothing.unlockType = social >= 0 ? socialUnlocks[social] : System.Array.IndexOf(christmasIds, id) >= 0 ? Clothing.UnlockType.NONE : Clothing.UnlockType.LOOTBOX;
        // The world model is a prefab of its own, named after the item id. It is only referenced
        // by the item, not added to any entry list.
        GameObject worldModel = SceneKit.Prefab(id + " WorldModel");
        Model(worldModel.transform, "Model", clothMaterial);
        clothing.worldModel = worldModel;

        // Every part field is written, including fields the type does not use, which get an empty
        // array rather than keeping their old value.
        for (int f = 0; f < partFields.Length; f++)
        {
            List<ClothingPart> parts = new List<ClothingPart>();
            // The limb bit is tested in the loop condition, so a cleared bit runs the body zero
            // times. When the bit is set, g = 0 builds the male part and g = 1 the female part.
            for (int g = 0; (limbs[(int)type] & (1 << f)) != 0 && g < 2; g++)
            {
                ClothingPart part = Model(go.transform, partFields[f] + (g == 0 ? " Male" : " Female"), clothMaterial).AddComponent<ClothingPart>();
                part.male = g == 0;
                // Fields 1 and 2 are the right and left arm parts, the shirt's sleeves.
                if (type == Clothing.Type.SHIRT && (f == 1 || f == 2))
                {
                    Model(part.transform, "Skin", skinMaterial).AddComponent<SkinPart>();
                }
                parts.Add(part);
            }
            SceneKit.Set(clothing, partFields[f], parts.ToArray());
        }
        clothingEntries.Add(Entry(id, go));

        // Outfit items stop here, so their stat fields are never set.
        if (armorVariant < 0)
        {
            return;
        }
        float armor = 0f, speed = 0f, visibility = 0f, capacity = 0f;
        int health = 0, grenades = 0;
        switch (type)
        {
            case Clothing.Type.BODY_ARMOR:
            case Clothing.Type.LEG_ARMOR:
            case Clothing.Type.HEAD_ARMOR:
                // For example, tier 2 variant 1 gives armor 2 + 4 + 1 = 7, speed 0 and health 2.
                // Tier 0 variant 0 gives armor 2, speed -2 and health 0, so higher tiers slow
                // less.
                armor = 2f + 2f * tier + armorVariant;
                speed = tier - 2f;
                health = tier;
                break;
            case Clothing.Type.BACKPACK:
                // For example, tier 1 variant 0 gives capacity 2 + 3 = 5.
                capacity = 2f + 3f * tier + armorVariant;
                break;
            case Clothing.Type.BELT:
                grenades = 1 + tier;
                capacity = armorVariant;
                break;
            case Clothing.Type.MASK:
                armor = tier;
                // For example, tier 1 variant 1 gives armor 1 and visibility -1 - 1 - 1 = -3.
                visibility = -1f - tier - armorVariant;
                break;
            case Clothing.Type.SHOES:
                armor = tier;
                speed = 1f + tier + armorVariant;
                break;
            default:
                // Any other armor type lands here. For example, tier 2 variant 1 gives armor 4 and
                // visibility -2.
                armor = 1f + tier + armorVariant;
                visibility = -tier;
                break;
        }
        SceneKit.Set(clothing, "baseArmorStat", armor);
        SceneKit.Set(clothing, "baseSpeedStat", speed);
        SceneKit.Set(clothing, "baseVisiblityStat", visibility);
        SceneKit.Set(clothing, "baseCapacityStat", capacity);
        SceneKit.Set(clothing, "baseHealthStat", health);
        SceneKit.Set(clothing, "baseGrenadeStat", grenades);
    }

    /// <summary>
    /// Attachments first (ids per attachment type and per gun type they fit), then guns with a
    /// mount per allowed type, a default magazine (and stock where mounted) and a muzzle flash.
    /// </summary>
    private static void BuildGuns()
    {
        // The sizes 5 and 4 are the numbers of attachment types and gun types, and they must match
        // those enums.
        var byType = new List<string>[5];
        var byGun = new List<string>[4];
        for (int i = 0; i < 5; i++)
        {
            byType[i] = new List<string>();
        }
        for (int i = 0; i < 4; i++)
        {
            byGun[i] = new List<string>();
        }
        foreach (var spec in attachments)
        {
            // The running count of the type's list numbers the ids. For example, the second MUZZLE
            // row finds one muzzle already listed and becomes "attachment_muzzle_01".
            string id = string.Format("attachment_{0}_{1:D2}", spec.type.ToString().ToLower(), byType[(int)spec.type].Count);
            GameObject go = SceneKit.Prefab(id);
            Model(go.transform, "Model", metalMaterial);
            GunAttachment attachment = go.AddComponent<GunAttachment>();
            attachment.type = spec.type;
            attachment.doesSilence = spec.silences;
            attachment.damageModifier = spec.damage;
            attachment.rateOfFireModifier = spec.rate;
            attachment.accuracyModifier = spec.accuracy;
            attachment.capacityModifier = spec.capacity;
            attachmentEntries.Add(Entry(id, go));
            byType[(int)spec.type].Add(id);
            // An attachment is listed under each gun type whose bit is set in fits.
            for (int g = 0; g < 4; g++)
            {
                if ((spec.fits & (1 << g)) != 0)
                {
                    byGun[g].Add(id);
                }
            }
        }
        organized.attachmentIds_GRIP = byType[(int)GunAttachment.Type.GRIP].ToArray();
        organized.attachmentIds_MAGAZINE = byType[(int)GunAttachment.Type.MAGAZINE].ToArray();
        organized.attachmentIds_MUZZLE = byType[(int)GunAttachment.Type.MUZZLE].ToArray();
        organized.attachmentIds_OPTIC = byType[(int)GunAttachment.Type.OPTIC].ToArray();
        organized.attachmentIds_STOCK = byType[(int)GunAttachment.Type.STOCK].ToArray();
        organized.attachmentIds_PISTOL = byGun[(int)Gun.Type.PISTOL].ToArray();
        organized.attachmentIds_SMG = byGun[(int)Gun.Type.SMG].ToArray();
        organized.attachmentIds_RIFLE = byGun[(int)Gun.Type.RIFLE].ToArray();
        organized.attachmentIds_SHOTGUN = byGun[(int)Gun.Type.SHOTGUN].ToArray();

        var gunIds = new List<string>[4];
        for (int i = 0; i < 4; i++)
        {
            gunIds[i] = new List<string>();
        }
        foreach (var spec in guns)
        {
            GameObject go = SceneKit.Prefab(spec.id);
            Model(go.transform, "Model", metalMaterial);
            Gun gun = go.AddComponent<Gun>();
            SceneKit.Set(gun, "id", spec.id);
            gun.type = spec.type;
            gun.bursts = spec.bursts;
            gun.baseDamageStat = spec.damage;
            gun.baseRateOfFireStat = spec.rate;
            gun.baseAccuracyStat = spec.accuracy;
            gun.baseCapacity = spec.capacity;
            SceneKit.Set(gun, "attachmentBlackList", new string[0]);
            SceneKit.Set(gun, "attachmentWhiteList", new string[0]);
            SceneKit.Set(gun, "fireSound", GameSound.Gameplay_Impact_Standard);
            SceneKit.Set(gun, "fireSound_Silenced", GameSound.Gameplay_Impact_Standard);
            // Each set mount bit places its point 0.05 × m up the gun, so a stock point (m = 4)
            // sits at 0.2.
            for (int m = 0; m < mountFields.Length; m++)
            {
                if ((spec.mounts & (1 << m)) == 0)
                {
                    continue;
                }
                Transform mount = Bone(mountFields[m], go.transform, 0f, 0.05f * m);
                SceneKit.Set(gun, mountFields[m], mount);
                GunAttachment.Type type = (GunAttachment.Type)m;
                // Guns with a magazine or stock point start with a default attachment of that type
                // on it.
                if (type == GunAttachment.Type.MAGAZINE || type == GunAttachment.Type.STOCK)
                {
                    SceneKit.Child<GunAttachment>(mount, "Default" + type).type = type;
                }
                if (type == GunAttachment.Type.MUZZLE)
                {
                    // The muzzle point also carries the particle system used as the menu muzzle
                    // flash.
                    SceneKit.Set(gun, "menuMuzzle", SceneKit.Child<ParticleSystem>(mount, "MuzzleFlash"));
                }
            }
            weaponEntries.Add(Entry(spec.id, go));
            gunIds[(int)spec.type].Add(spec.id);
        }
        organized.pistolIds = gunIds[(int)Gun.Type.PISTOL].ToArray();
        organized.smgIds = gunIds[(int)Gun.Type.SMG].ToArray();
        organized.rifleIds = gunIds[(int)Gun.Type.RIFLE].ToArray();
        organized.shotgunIds = gunIds[(int)Gun.Type.SHOTGUN].ToArray();
    }

    private static GameObject BuildRagdoll()
    {
        GameObject splash = SceneKit.Prefab("Water Splash");
        splash.AddComponent<ParticleSystem>();
        GameObject go = SceneKit.Prefab("Ragdoll");
        // The splash effect is a separate prefab that the ragdoll's RagdollSplash only references.
        SceneKit.Set(go.AddComponent<RagdollSplash>(), "splashEffect", splash);
        go.AddComponent<Rigidbody>();
        // The torso carries the box collider next to RagdollSplashTrigger. The Rigidbody sits on
        // the root.
        GameObject torso = Model(go.transform, "Torso", clothMaterial);
        torso.AddComponent<BoxCollider>();
        torso.AddComponent<RagdollSplashTrigger>();
        return go;
    }

    /// <summary>
    /// The hologram enemy's effects: a beam that rises and removes itself, and a burst.
    /// </summary>
    private static void BuildHologramEffects()
    {
        hologramSpawn = SceneKit.Prefab("HologramSpawnEffect");
        hologramSpawn.AddComponent<ParticleSystem>();
        SpawnEffect rise = hologramSpawn.AddComponent<SpawnEffect>();
        // Sets a one-unit lifetime and an upward velocity of 2 on the spawn effect.
        SceneKit.Set(rise, "ttl", 1f);
        SceneKit.Set(rise, "velocity", new Vector3(0f, 2f, 0f));
        hologramDie = SceneKit.Prefab("HologramDieEffect");
        hologramDie.AddComponent<ParticleSystem>();
        hologramDie.AddComponent<DestroyAfter>();
    }

    /// <summary>
    /// Sets a HologramEnemy's effect prefabs, as its inspector would.
    /// </summary>
    public static void WireHologram(HologramEnemy enemy)
    {
        // Both values are null until Build has run.
        SceneKit.Set(enemy, "spawnEffect", hologramSpawn);
        SceneKit.Set(enemy, "dieEffect", hologramDie);
    }

    private static AmmoPickupUI BuildPickupUI()
    {
        GameObject go = SceneKit.Prefab("AmmoPickupUI");
        go.AddComponent<Canvas>();
        AmmoPickupUI ui = go.AddComponent<AmmoPickupUI>();
        SceneKit.Set(ui, "amountText", SceneKit.Label(go.transform, "amountText"));
        // Element 0 is the health icon and element 1 the grenade icon.
        SceneKit.Set(ui, "icons", new GameObject[] {
            SceneKit.Child<Image>(go.transform, "HealthIcon").gameObject,
            SceneKit.Child<Image>(go.transform, "GrenadeIcon").gameObject
        });
        return ui;
    }

    /// <summary>
    /// A soldier: view, player script, body collider and the name tag with its health bar.
    /// </summary>
    private static void BuildPlayer(string name, bool ai)
    {
        GameObject go = SceneKit.Prefab(name);
        go.AddComponent<PhotonView>();
        // An AIPlayer is held as a NetworkedPlayer, so the health bar below links to either kind
        // through one field.
        NetworkedPlayer player = ai ? go.AddComponent<AIPlayer>() : go.AddComponent<NetworkedPlayer>();
        if (ai)
        {
            go.AddComponent<AIController>();
        }
        BoxCollider collider = go.AddComponent<BoxCollider>();
        // A center of 1 with height 2 makes the box span from the feet at 0 up to 2.
        collider.center = new Vector3(0f, 1f, 0f);
        collider.size = new Vector3(0.6f, 2f, 0.6f);

        HealthBar bar = SceneKit.Child<HealthBar>(go.transform, "HealthBar");
        Transform tag = bar.transform;
        // The name tag sits at 3.55, above the collider's top at 2.
        tag.localPosition = new Vector3(0f, 3.55f, 0f);
        tag.gameObject.AddComponent<Canvas>();
        SceneKit.Set(bar, "canvasGroup", tag.gameObject.AddComponent<CanvasGroup>());
        SceneKit.Set(bar, "animator", tag.gameObject.AddComponent<Animator>());
        CanvasGroup health = SceneKit.Child<CanvasGroup>(tag, "Health");
        SceneKit.Set(bar, "healthCanvasGroup", health);
        SceneKit.Set(bar, "healthBarBackground", SceneKit.Child<Image>(health.transform, "healthBarBackground"));
        SceneKit.Set(bar, "healthBarTarget", SceneKit.Child<Image>(health.transform, "healthBarTarget"));
        SceneKit.Set(bar, "healthBar", SceneKit.Child<Image>(health.transform, "healthBar"));
        SceneKit.Set(bar, "playerName", SceneKit.Label(tag, "playerName"));
        Image icon = SceneKit.Child<Image>(tag, "teammateIcon", false);
        SceneKit.Set(bar, "teammateIcon", icon);
        SceneKit.Set(bar, "teammateNumber", SceneKit.Label(icon.transform, "teammateNumber"));
        SceneKit.Set(bar, "networkedPlayer", player);
        // The curve falls in a straight line from 1 at time 0 to 0 at time 1.
        SceneKit.Set(bar, "proximityCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
        EngineHost.RegisterResource("Prefabs/" + name, go);
    }

    private static void BuildPickup<T>(string name) where T : WorldPickup
    {
        GameObject go = SceneKit.Prefab(name);
        go.AddComponent<PhotonView>();
        go.AddComponent<T>();
        // The collider is a trigger, 1.5 units on each side.
        BoxCollider trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(1.5f, 1.5f, 1.5f);
        Model(go.transform, "Model", plainMaterial);
        EngineHost.RegisterResource("Prefabs/" + name, go);
    }
}
