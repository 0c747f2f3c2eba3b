/*
 * Runs one wearable clothing prefab: it holds the item's inspector-authored parts and stats, rigs
 * those parts onto a character's transforms, and puts them back when the object returns to the
 * pool. Static helpers keep unlock and selection state in PlayerPrefs, map raw stats to gameplay
 * multipliers, and pick random armor types using server-side drop rates. Generate builds a combo
 * descriptor by pairing this item with random companion armor pieces, summing their stats and
 * deriving the combo's rarity. CreateWorldModelFromDescriptor turns such a descriptor back into a
 * standalone world model. Awake must snapshot part transforms before Rig moves them, because
 * Recycle restores from those snapshots before handing the object to ObjectPoolManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Each prefab sets these fields in the inspector. Awake, Rig, Recycle and Generate read the part
/// arrays and base stats.
/// </summary>
public class Clothing : MonoBehaviour
{
    [SerializeField]
    public UnlockType unlockType;

    [SerializeField]
    public bool isBaseItem = false;

    /// <summary>
    /// CreateWorldModelFromDescriptor instantiates this under the root it builds. When it is null,
    /// the item adds nothing to that model.
    /// </summary>
    [SerializeField]
    public GameObject worldModel;

    [SerializeField]
    public bool doNotUse = false;

    /// <summary>
    /// Authored rarity. Generate keeps it as originalRarity, the lowest rarity a combo can end
    /// with.
    /// </summary>
    [SerializeField]
    public Rarity rarity = Rarity.COMMON;

    [SerializeField]
    public bool isStarterItem = false;

    /// <summary>
    /// Serves as the PlayerPrefs key for unlock state, and as the prefab id that descriptors store
    /// and pass to PrefabFactory.CreateClothingPrefab.
    /// </summary>
    [SerializeField]
    protected string id;

    /// <summary>
    /// Decides which companion types Generate may add, and which already-worn items Rig recycles
    /// when purging.
    /// </summary>
    [SerializeField]
    public Type type;

    /// <summary>
    /// Each part array feeds one attachment point. Rig keeps only the parts whose male flag matches
    /// and disables the rest. The arrays must not be null, because Awake and Recycle read their
    /// Length.
    /// </summary>
    [SerializeField]
    private ClothingPart[] bodyParts = null;

    [SerializeField]
    private ClothingPart[] rightArmParts = null;

    [SerializeField]
    private ClothingPart[] leftArmParts = null;

    [SerializeField]
    private ClothingPart[] rightLegParts = null;

    [SerializeField]
    private ClothingPart[] leftLegParts = null;

    /// <summary>
    /// Both head groups take their position from the shared head transform, then are parented under
    /// their own A or B transform.
    /// </summary>
    [SerializeField]
    private ClothingPart[] headParts_A = null;

    [SerializeField]
    private ClothingPart[] headParts_B = null;

    /// <summary>
    /// The inspector range bounds a single item. Generate adds several items' stats together, so
    /// combo stats can fall outside -10..10.
    /// </summary>
    [SerializeField]
    [Range(-10.0f, 10.0f)]
    float baseArmorStat = 0.0f;

    [SerializeField]
    [Range(-10.0f, 10.0f)]
    float baseSpeedStat = 0.0f;

    [SerializeField]
    [Range(-10.0f, 10.0f)]
    float baseVisiblityStat = 0.0f;

    [SerializeField]
    [Range(0.0f, 10.0f)]
    float baseCapacityStat = 0.0f;

    /// <summary>
    /// Generate only adds health and grenade stats together; no curve maps them the way ActualArmor
    /// does for armor.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 10.0f)]
    int baseHealthStat = 0;

    [SerializeField]
    [Range(0.0f, 10.0f)]
    int baseGrenadeStat = 0;

    /// <summary>
    /// Awake fills these snapshots, index-aligned with the matching part arrays, and Recycle writes
    /// them back.
    /// </summary>
    private Vector3[] bodyPartsScale;
    private Vector3[] rightArmPartsScale;
    private Vector3[] leftArmPartsScale;
    private Vector3[] rightLegPartsScale;
    private Vector3[] leftLegPartsScale;
    private Vector3[] headPartsScale_A;
    private Vector3[] headPartsScale_B;

    /// <summary>
    /// Local positions captured in Awake, read back by index in Recycle.
    /// </summary>
    private Vector3[] bodyPartsPosition;
    private Vector3[] rightArmPartsPosition;
    private Vector3[] leftArmPartsPosition;
    private Vector3[] rightLegPartsPosition;
    private Vector3[] leftLegPartsPosition;
    private Vector3[] headPartsPosition_A;
    private Vector3[] headPartsPosition_B;

    /// <summary>
    /// Local rotations captured in Awake, read back by index in Recycle.
    /// </summary>
    private Quaternion[] bodyPartsRotation;
    private Quaternion[] rightArmPartsRotation;
    private Quaternion[] leftArmPartsRotation;
    private Quaternion[] rightLegPartsRotation;
    private Quaternion[] leftLegPartsRotation;
    private Quaternion[] headPartsRotation_A;
    private Quaternion[] headPartsRotation_B;

    private float armor;
    private float speed;
    private float visibility;
    private float capacity;

    /// <summary>
    /// These bounds are the values ActualArmor, ActualSpeed and ActualVisibility lerp between.
    /// </summary>
    private const float minArmor = 0.0f;
    private const float maxArmor = 0.6f;

    private const float minSpeed = 0.75f;
    private const float maxSpeed = 1.25f;

    private const float minVisibility = 0.75f;
    private const float maxVisibility = 1.25f;

    /// <summary>
    /// RigHeadParts adds this along the head's local up when verticalOffset is set, which moves
    /// parts 0.04 units down in head space.
    /// </summary>
    private const float headVerticalOffset = -0.04f;

    /// <summary>
    /// Serializable so Unity and JsonUtility can write it. The stat fields hold sums over every
    /// part, and the underscore fields cache the Actual* results for those sums.
    /// </summary>
    [Serializable]
    public class ClothingComboDescriptor
    {
        public Rarity rarity;
        public Clothing.Type type;
        /// <summary>
        /// The first entry is always the item that ran Generate. CreateWorldModelFromDescriptor
        /// takes the root pose from that first entry's prefab.
        /// </summary>
        public ClothingDescriptor[] clothingParts;
        public float armorStat;
        public float speedStat;
        public float visibilityStat;
        public float capacityStat;
        public int healthStat;
        public int grenadeStat;
        public float _actualArmor;
        public float _actualSpeed;
        public float _actualVisibility;
        public int worldCounterpartId;
    }

    /// <summary>
    /// A copy of one item's id, type and base stats, read from that item's prefab fields.
    /// </summary>
    [Serializable]
    public class ClothingDescriptor
    {
        public string id;
        public Clothing.Type type;
        public float armorStat;
        public float speedStat;
        public float visibilityStat;
        public float capacityStat;
        public int healthStat;
        public int grenadeStat;
    }

    /// <summary>
    /// Stays null until Generate runs on this instance.
    /// </summary>
    [HideInInspector]
    public ClothingComboDescriptor comboDescriptor;

    /// <summary>
    /// Only a stored 1 counts as unlocked. A missing key reads as 0, so ids never unlocked and ids
    /// removed by LockId both return false.
    /// </summary>
    public static bool IsIdUnlocked(string id)
    {
        return (PlayerPrefs.GetInt(id, 0) == 1);
    }

    /// <summary>
    /// Logs the id, then stores 1 under it. Calling it again only rewrites the same 1.
    /// </summary>
    public static void UnlockId(string id)
    {
        Debug.Log("[*&^%$#@!`] Clothing UNLOCK.ID=" + id);
        PlayerPrefs.SetInt(id, 1);
    }

    /// <summary>
    /// Deletes the key rather than writing 0. IsIdUnlocked then falls back to its default of 0.
    /// </summary>
    public static void LockId(string id)
    {
        if (PlayerPrefs.HasKey(id))
        {
            PlayerPrefs.DeleteKey(id);
        }
    }

    public bool IsUnlocked()
    {
        return Clothing.IsIdUnlocked(id);
    }

    /// <summary>
    /// Writes the same value as UnlockId but skips the log line.
    /// </summary>
    public void Unlock()
    {
        PlayerPrefs.SetInt(id, 1);
    }

    /// <summary>
    /// Maps level 0..5 linearly onto 0..3, clamped at both ends. Level 2 gives 0.4 * 3 = 1.2, level
    /// 5 or higher gives 3, and a negative level gives 0. SpeedBonus and CapacityBonus use the same
    /// curve.
    /// </summary>
    public static float ArmorBonus(int level)
    {
        return Mathf.Lerp(0.0f, 3.0f, Mathf.InverseLerp(0.0f, 5.0f, level));
    }

    public static float SpeedBonus(int level)
    {
        return Mathf.Lerp(0.0f, 3.0f, Mathf.InverseLerp(0.0f, 5.0f, level));
    }

    public static float CapacityBonus(int level)
    {
        return Mathf.Lerp(0.0f, 3.0f, Mathf.InverseLerp(0.0f, 5.0f, level));
    }

    /// <summary>
    /// Unclamped: (stat + 10) / 20 goes straight in as the lerp factor. Stat -10 gives 0, stat 0
    /// gives 0.3 and stat 10 gives 0.6. A summed combo stat of 15 gives 1.25 * 0.6 = 0.75, above
    /// maxArmor, and a stat below -10 gives a negative result.
    /// </summary>
    public static float ActualArmor(float armorStat)
    {
        return Mathf.LerpUnclamped(minArmor, maxArmor, (armorStat + 10.0f) / (20.0f));
    }

    /// <summary>
    /// Clamped, unlike ActualArmor: InverseLerp pins any stat outside -10..10. Stat 0 gives 1.0,
    /// and stat 5 gives factor 0.75, so 0.75 + 0.5 * 0.75 = 1.125. Stat 15 stays at 1.25.
    /// </summary>
    public static float ActualSpeed(float speedStat)
    {
        return Mathf.Lerp(minSpeed, maxSpeed, Mathf.InverseLerp(-10.0f, 10.0f, speedStat));
    }

    /// <summary>
    /// The same clamped curve as ActualSpeed, over the visibility bounds.
    /// </summary>
    public static float ActualVisibility(float visibilityStat)
    {
        return Mathf.Lerp(minVisibility, maxVisibility, Mathf.InverseLerp(-10.0f, 10.0f, visibilityStat));
    }

    /// <summary>
    /// Unity serializes enum fields by their integer value, so inserting or reordering members
    /// changes what existing prefabs hold.
    /// </summary>
    public enum UnlockType
    {
        LOOTBOX = 0,
        FACEBOOK_LIKE,
        TWITTER_FOLLOW,
        YOUTUBE_SUBSCRIBE,
        SHARE_SOCIAL,
        RATE_US,
        NONE
    };

    /// <summary>
    /// Like UnlockType, prefabs serialize these as integers, so member order matters.
    /// </summary>
    public enum Type
    {
        SHIRT = 0,
        PANTS,
        GLOVES,
        SHOES,
        LEG_ARMOR,
        BODY_ARMOR,
        BELT,
        MASK,
        HAT,
        BACKPACK,
        JACKET,
        HEAD_ARMOR,
        /// <summary>
        /// Not a wearable type. Its value, 12, equals the number of members before it.
        /// </summary>
        COUNT
    };

    /// <summary>
    /// Reads drop rates from ServerSideSettings.CurrentSettings() on every call. The weights and
    /// types arrays are written in the same order, so each rate sits at the index of its type.
    /// SHIRT, PANTS and HAT are not among the choices.
    /// </summary>
    public static Clothing.Type RandomArmorType(bool baseItemsOnly)
    {
        // Base-item mode leaves GLOVES out of the choices.
        if (baseItemsOnly)
        {
            return Util.WeightedChoice<Clothing.Type>(new float[] { ServerSideSettings.CurrentSettings().backpackDropRate,
                                                                    ServerSideSettings.CurrentSettings().shoesDropRate,
                                                                    ServerSideSettings.CurrentSettings().beltDropRate,
                                                                    ServerSideSettings.CurrentSettings().legArmorDropRate,
                                                                    ServerSideSettings.CurrentSettings().maskDropRate,
                                                                    ServerSideSettings.CurrentSettings().headArmorDropRate,
                                                                    ServerSideSettings.CurrentSettings().jacketDropRate,
                                                                    ServerSideSettings.CurrentSettings().bodyArmorDropRate },

                                                                    new Clothing.Type[]{ Type.BACKPACK, 
                                                                                         Type.SHOES, 
                                                                                         Type.BELT, 
                                                                                         Type.LEG_ARMOR, 
                                                                                         Type.MASK, 
                                                                                         Type.HEAD_ARMOR, 
                                                                                         Type.JACKET,
                                                                                         Type.BODY_ARMOR });
        }
        else
        {
            // Adds GLOVES with its own drop rate as a ninth choice. The other eight weights and
            // types match the base-item branch.
            return Util.WeightedChoice<Clothing.Type>(new float[] { ServerSideSettings.CurrentSettings().backpackDropRate,
                                                                    ServerSideSettings.CurrentSettings().shoesDropRate,
                                                                    ServerSideSettings.CurrentSettings().beltDropRate,
                                                                    ServerSideSettings.CurrentSettings().legArmorDropRate,
                                                                    ServerSideSettings.CurrentSettings().maskDropRate,
                                                                    ServerSideSettings.CurrentSettings().headArmorDropRate,
                                                                    ServerSideSettings.CurrentSettings().jacketDropRate,
                                                                    ServerSideSettings.CurrentSettings().bodyArmorDropRate,
                                                                    ServerSideSettings.CurrentSettings().glovesDropRate },

                                                                    new Clothing.Type[]{ Type.BACKPACK, 
                                                                                         Type.SHOES, 
                                                                                         Type.BELT, 
                                                                                         Type.LEG_ARMOR, 
                                                                                         Type.MASK, 
                                                                                         Type.HEAD_ARMOR, 
                                                                                         Type.JACKET, 
                                                                                         Type.BODY_ARMOR,
                                                                                         Type.GLOVES });
        }
    }

    /// <summary>
    /// Records the prefab's layer and each part's authored local scale, position and rotation so
    /// Recycle can undo Rig. Every part array must be assigned in the inspector; an empty array is
    /// fine, but a null array throws here. Every awakened instance first makes sure the default
    /// items are unlocked (PlayerPrefs can't be used in a constructor); unlockSocial skips ids that
    /// are already unlocked, so repeated calls write nothing new.
    /// </summary>
    private void Awake()
    {
        unlockSocial();
        // Recycle resets the whole hierarchy to this layer before pooling.
        defaultLayer = gameObject.layer;

        // Each snapshot array is sized from its part array, so index i in both refers to the same
        // part; Recycle relies on this.
        bodyPartsScale = new Vector3[bodyParts.Length];
        rightArmPartsScale = new Vector3[rightArmParts.Length];
        leftArmPartsScale = new Vector3[leftArmParts.Length];
        rightLegPartsScale = new Vector3[rightLegParts.Length];
        leftLegPartsScale = new Vector3[leftLegParts.Length];
        headPartsScale_A = new Vector3[headParts_A.Length];
        headPartsScale_B = new Vector3[headParts_B.Length];

        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyPartsScale[i] = bodyParts[i].transform.localScale;
        }

        for (int i = 0; i < rightArmParts.Length; i++)
        {
            rightArmPartsScale[i] = rightArmParts[i].transform.localScale;
        }

        for (int i = 0; i < leftArmParts.Length; i++)
        {
            leftArmPartsScale[i] = leftArmParts[i].transform.localScale;
        }

        for (int i = 0; i < rightLegParts.Length; i++)
        {
            rightLegPartsScale[i] = rightLegParts[i].transform.localScale;
        }

        for (int i = 0; i < leftLegParts.Length; i++)
        {
            leftLegPartsScale[i] = leftLegParts[i].transform.localScale;
        }

        for (int i = 0; i < headParts_A.Length; i++)
        {
            headPartsScale_A[i] = headParts_A[i].transform.localScale;
        }

        for (int i = 0; i < headParts_B.Length; i++)
        {
            headPartsScale_B[i] = headParts_B[i].transform.localScale;
        }

        // Recycle restores these positions after reparenting each part to this object. They
        // reproduce the authored pose only if the parts start as direct children of this object.
        bodyPartsPosition = new Vector3[bodyParts.Length];
        rightArmPartsPosition = new Vector3[rightArmParts.Length];
        leftArmPartsPosition = new Vector3[leftArmParts.Length];
        rightLegPartsPosition = new Vector3[rightLegParts.Length];
        leftLegPartsPosition = new Vector3[leftLegParts.Length];
        headPartsPosition_A = new Vector3[headParts_A.Length];
        headPartsPosition_B = new Vector3[headParts_B.Length];

        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyPartsPosition[i] = bodyParts[i].transform.localPosition;
        }

        for (int i = 0; i < rightArmParts.Length; i++)
        {
            rightArmPartsPosition[i] = rightArmParts[i].transform.localPosition;
        }

        for (int i = 0; i < leftArmParts.Length; i++)
        {
            leftArmPartsPosition[i] = leftArmParts[i].transform.localPosition;
        }

        for (int i = 0; i < rightLegParts.Length; i++)
        {
            rightLegPartsPosition[i] = rightLegParts[i].transform.localPosition;
        }

        for (int i = 0; i < leftLegParts.Length; i++)
        {
            leftLegPartsPosition[i] = leftLegParts[i].transform.localPosition;
        }

        for (int i = 0; i < headParts_A.Length; i++)
        {
            headPartsPosition_A[i] = headParts_A[i].transform.localPosition;
        }

        for (int i = 0; i < headParts_B.Length; i++)
        {
            headPartsPosition_B[i] = headParts_B[i].transform.localPosition;
        }

        bodyPartsRotation = new Quaternion[bodyParts.Length];
        rightArmPartsRotation = new Quaternion[rightArmParts.Length];
        leftArmPartsRotation = new Quaternion[leftArmParts.Length];
        rightLegPartsRotation = new Quaternion[rightLegParts.Length];
        leftLegPartsRotation = new Quaternion[leftLegParts.Length];
        headPartsRotation_A = new Quaternion[headParts_A.Length];
        headPartsRotation_B = new Quaternion[headParts_B.Length];

        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyPartsRotation[i] = bodyParts[i].transform.localRotation;
        }

        for (int i = 0; i < rightArmParts.Length; i++)
        {
            rightArmPartsRotation[i] = rightArmParts[i].transform.localRotation;
        }

        for (int i = 0; i < leftArmParts.Length; i++)
        {
            leftArmPartsRotation[i] = leftArmParts[i].transform.localRotation;
        }

        for (int i = 0; i < rightLegParts.Length; i++)
        {
            rightLegPartsRotation[i] = rightLegParts[i].transform.localRotation;
        }

        for (int i = 0; i < leftLegParts.Length; i++)
        {
            leftLegPartsRotation[i] = leftLegParts[i].transform.localRotation;
        }

        for (int i = 0; i < headParts_A.Length; i++)
        {
            headPartsRotation_A[i] = headParts_A[i].transform.localRotation;
        }

        for (int i = 0; i < headParts_B.Length; i++)
        {
            headPartsRotation_B[i] = headParts_B[i].transform.localRotation;
        }
    }

    public string Id()
    {
        return id;
    }

    /// <summary>
    /// Filled by Awake and read by Recycle.
    /// </summary>
    private int defaultLayer = 0;

    /// <summary>
    /// Delegates to PrefabFactory, passing both flags through unchanged.
    /// </summary>
    public static Clothing CreateRandomPrize(Rarity targetRarity, bool shirtsOnly = false, bool noDuplicates = false)
    {
        return PrefabFactory.Instance().CreateRandomPrizeClothing(targetRarity, shirtsOnly, noDuplicates);
    }

    public static Clothing CreateFromDescriptor(ClothingDescriptor descriptor)
    {
        return null;
    }

    /// <summary>
    /// Returns null for a null descriptor or an empty part list. Otherwise it spawns each listed
    /// prefab, copies its worldModel under a new root, and recycles the prefab, so only the root
    /// and its world-model children remain. A BODY_ARMOR descriptor yields a root named
    /// WorldModel_BODY_ARMOR.
    /// </summary>
    public static GameObject CreateWorldModelFromDescriptor(ClothingComboDescriptor descriptor)
    {
        if (descriptor == null || descriptor.clothingParts == null || descriptor.clothingParts.Length == 0)
        {
            return null;
        }

        GameObject prefab = PrefabFactory.Instance().CreateClothingPrefab(descriptor.clothingParts[0].id);
        Clothing combineClothes = prefab.GetComponent<Clothing>();
        // The root copies the first prefab's world position, rotation and scale.
        GameObject root = new GameObject(string.Format("WorldModel_{0}", descriptor.type.ToString()));
        root.transform.position = combineClothes.transform.position;
        root.transform.rotation = combineClothes.transform.rotation;
        root.transform.localScale = combineClothes.transform.localScale;

        // Each world-model copy is snapped to the root's origin with unit local scale, so every
        // piece shares the root's single pose.
        if(combineClothes.worldModel != null)
        {
            GameObject wm = GameObject.Instantiate(combineClothes.worldModel);
            wm.transform.SetParent(root.transform);
            wm.transform.localScale = Vector3.one;
            wm.transform.localRotation = Quaternion.identity;
            wm.transform.localPosition = Vector3.zero;
        }

        // The temporary prefab goes back to the pool once its world model is copied. The copy is a
        // separate object and stays under the root.
        combineClothes.Recycle();

        // Starts at 1 because entry 0 was handled above together with the root.
        for (int i = 1; i < descriptor.clothingParts.Length; i++)
        {
            GameObject cloth = PrefabFactory.Instance().CreateClothingPrefab(descriptor.clothingParts[i].id);

            Clothing clothScript = cloth.GetComponent<Clothing>();
            if (clothScript.worldModel != null)
            {
                GameObject wm = GameObject.Instantiate(clothScript.worldModel);
                wm.transform.SetParent(root.transform);
                wm.transform.localScale = Vector3.one;
                wm.transform.localRotation = Quaternion.identity;
                wm.transform.localPosition = Vector3.zero;
            }
            clothScript.Recycle();
        }

        return root;

    }

    /// <summary>
    /// Builds comboDescriptor from this item plus randomly chosen companion armor pieces. The
    /// rarity argument decides how many companions to look for and is passed to
    /// RandomArmorPrefabId. The rarity field, kept as originalRarity, is the floor for the combo's
    /// final rarity.
    /// </summary>
    public void Generate(Rarity rarity)
    {
        Type resultType = this.type;
        int numberOfSkins;
        Rarity originalRarity = this.rarity;
        List<Type> pairableTypes = new List<Type>();

        // Types outside the two armor groups get no companions and keep their own type.
        switch (this.type)
        {
            default:
                numberOfSkins = 0;
                break;

            // Upper-body group: an UNCOMMON request looks for one companion, RARE for two, and
            // anything else for none. Companions come from the other two types of the trio, and
            // the combo reports BODY_ARMOR.
            case Clothing.Type.GLOVES:
            case Clothing.Type.BODY_ARMOR:
            case Clothing.Type.JACKET:

                switch (rarity)
                {
                    default:
                        numberOfSkins = 0;
                        break;
                    case Rarity.UNCOMMON:
                        numberOfSkins = 1;
                        break;
                    case Rarity.RARE:
                        numberOfSkins = 2;
                        break;
                }

                pairableTypes.Add(Type.BODY_ARMOR);
                pairableTypes.Add(Type.GLOVES);
                pairableTypes.Add(Type.JACKET);

                // Removing this item's own type leaves two candidate types; JACKET, for example,
                // leaves BODY_ARMOR and GLOVES.
                pairableTypes.Remove(this.type);

                resultType = Type.BODY_ARMOR;

                break;

            // Lower-body group: only a RARE request looks for a companion, taken from the other
            // type of the pair. The combo reports LEG_ARMOR.
            case Clothing.Type.LEG_ARMOR:
            case Clothing.Type.BELT:

                switch (rarity)
                {
                    default:
                        numberOfSkins = 0;
                        break;
                    case Rarity.COMMON:
                        numberOfSkins = 0;
                        break;
                    case Rarity.UNCOMMON:
                        numberOfSkins = 0;
                        break;
                    case Rarity.RARE:
                        numberOfSkins = 1;
                        break;
                }

                pairableTypes.Add(Type.BELT);
                pairableTypes.Add(Type.LEG_ARMOR);

                pairableTypes.Remove(this.type);

                resultType = Type.LEG_ARMOR;

                break;
        }

        List<string> additionalClothesArmorPrefabNames = new List<string>();

        // Each candidate type is removed after one try, whether or not a prefab id came back. The
        // loop therefore ends after at most two tries and can collect fewer companions than
        // requested. For example, a RARE JACKET wants 2; if GLOVES returns no id, only a
        // BODY_ARMOR companion can still be added.
        while (numberOfSkins > 0 && pairableTypes.Count > 0)
        {
            Type t = pairableTypes[UnityEngine.Random.Range(0, pairableTypes.Count)];
            string prefabName = PrefabFactory.Instance().RandomArmorPrefabId(rarity, t, false);

            if (!string.IsNullOrEmpty(prefabName))
            {
                additionalClothesArmorPrefabNames.Add(prefabName);
                numberOfSkins--;
            }
            pairableTypes.Remove(t);
        }

        comboDescriptor = new ClothingComboDescriptor();
        // The switch below assigns rarity in every branch, so this value is replaced.
        comboDescriptor.rarity = rarity;
        comboDescriptor.type = resultType;

        // Combo stats start from this item's base stats, and the loop adds each companion's stats
        // on top.
        comboDescriptor.armorStat = baseArmorStat;
        comboDescriptor.speedStat = baseSpeedStat;
        comboDescriptor.visibilityStat = baseVisiblityStat;
        comboDescriptor.capacityStat = baseCapacityStat;
        comboDescriptor.healthStat = baseHealthStat;
        comboDescriptor.grenadeStat = baseGrenadeStat;

        List<ClothingDescriptor> clothingPartsList = new List<ClothingDescriptor>();
        // This item is always the first part. CreateWorldModelFromDescriptor takes the root pose
        // from it.
        clothingPartsList.Add(new ClothingDescriptor()
        {
            id = id,
            type = type,
            armorStat = baseArmorStat,
            speedStat = baseSpeedStat,
            visibilityStat = baseVisiblityStat,
            capacityStat = baseCapacityStat,
            healthStat = baseHealthStat,
            grenadeStat = baseGrenadeStat
        }); 


        foreach (var additionalPrefabName in additionalClothesArmorPrefabNames)
        {
            // A full prefab is spawned only to read its serialized stats, then recycled at the end
            // of the iteration.
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(additionalPrefabName).GetComponent<Clothing>();

            var descriptor = new ClothingDescriptor();
            descriptor.id = clothing.id;
            descriptor.type = clothing.type;
            descriptor.armorStat = clothing.baseArmorStat;
            descriptor.speedStat = clothing.baseSpeedStat;
            descriptor.visibilityStat = clothing.baseVisiblityStat;
            descriptor.capacityStat = clothing.baseCapacityStat;
            descriptor.healthStat = clothing.baseHealthStat;
            descriptor.grenadeStat = clothing.baseGrenadeStat;

            clothingPartsList.Add(descriptor);

            comboDescriptor.armorStat += descriptor.armorStat;
            comboDescriptor.speedStat += descriptor.speedStat;
            comboDescriptor.visibilityStat += descriptor.visibilityStat;
            comboDescriptor.capacityStat += descriptor.capacityStat;
            comboDescriptor.healthStat += descriptor.healthStat;
            comboDescriptor.grenadeStat += descriptor.grenadeStat;

            clothing.Recycle();
        }

        comboDescriptor.clothingParts = clothingPartsList.ToArray();

        // Rarity follows the number of parts collected, not the requested rarity. A BODY_ARMOR
        // combo with 3 parts is RARE, 2 is UNCOMMON and 1 is COMMON. A LEG_ARMOR combo with 2
        // parts is UNCOMMON.
        switch (comboDescriptor.type)
        {
            default:
                comboDescriptor.rarity = originalRarity;
                break;

            case Type.BODY_ARMOR:
                if (comboDescriptor.clothingParts.Length == 3)
                {
                    comboDescriptor.rarity = Rarity.RARE;
                }
                else if (comboDescriptor.clothingParts.Length == 2)
                {
                    comboDescriptor.rarity = Rarity.UNCOMMON;
                }
                else
                {
                    comboDescriptor.rarity = Rarity.COMMON;
                }
                break;

            case Type.LEG_ARMOR:
                if (comboDescriptor.clothingParts.Length == 2)
                {
                    comboDescriptor.rarity = Rarity.UNCOMMON;
                }
                else
                {
                    comboDescriptor.rarity = originalRarity;
                }
                break;
        }

        // The authored rarity is a floor, compared by Rarity's underlying value. A RARE jacket
        // that found no companions drops to COMMON above and is raised back to RARE here.
        if (comboDescriptor.rarity < originalRarity)
        {
            comboDescriptor.rarity = originalRarity;
        }

        // The multipliers come from the summed stats. A combo's armor can therefore pass maxArmor,
        // while speed and visibility stay within their bounds.
        comboDescriptor._actualArmor = ActualArmor(comboDescriptor.armorStat);
        comboDescriptor._actualSpeed = ActualSpeed(comboDescriptor.speedStat);
        comboDescriptor._actualVisibility = ActualVisibility(comboDescriptor.visibilityStat);

        string json = JsonUtility.ToJson(comboDescriptor, true);

        bool isNull = string.IsNullOrEmpty(json);
    }

    /// <summary>
    /// Moves this item's parts onto the given character transforms. With purgeExistingItems, active
    /// Clothing components of the same type on bodyParent or its children are recycled first. A
    /// null parent leaves that part group where it is. At the end this object is parented to
    /// bodyParent, so a later purge can find it.
    /// </summary>
    public void Rig(Transform headParent, Transform headParent_A, Transform headParent_B, Transform bodyParent, Transform rightArmParent, Transform leftArmParent, Transform rightLegParent, Transform leftLegParent, bool male, bool purgeExistingItems, bool verticalOffset = false)
    {
        if (purgeExistingItems)
        {
            var clothes = bodyParent.GetComponentsInChildren<Clothing>();

            foreach (Clothing clothing in clothes)
            {
                if (clothing.type == type)
                {
                    clothing.Recycle();
                }
            }
        }

        RigParts(bodyParent, bodyParts, male);
        RigParts(rightArmParent, rightArmParts, male);
        RigParts(leftArmParent, leftArmParts, male);
        RigParts(rightLegParent, rightLegParts, male);
        RigParts(leftLegParent, leftLegParts, male);
        // Both head groups take their pose from headParent, then keep that world pose under
        // headParent_A or headParent_B. A null headParent skips both groups.
        RigHeadParts(headParent, headParent_A, headParts_A, male, verticalOffset);
        RigHeadParts(headParent, headParent_B, headParts_B, male, verticalOffset);

        gameObject.transform.SetParent(bodyParent);

    }

    /// <summary>
    /// Snaps each matching part to headTransform's origin, optionally lowers it, then reparents it
    /// to specificTransform with worldPositionStays true. The part keeps the pose taken from the
    /// head but moves with specificTransform afterwards. Parts for the other sex are deactivated
    /// where they are.
    /// </summary>
    private void RigHeadParts(Transform headTransform, Transform specificTransform, ClothingPart[] parts, bool male, bool verticalOffset)
    {
        if (headTransform == null || specificTransform == null) return;

        foreach (ClothingPart part in parts)
        {
            if (part.male == male)
            {
                part.gameObject.SetActive(true);

                part.transform.SetParent(headTransform);
                part.transform.localScale = Vector3.one;
                part.transform.localRotation = Quaternion.identity;
                part.transform.localPosition = Vector3.zero;
                if (verticalOffset)
                {
                    // Added after the local position is zeroed, so the part ends at (0, -0.04, 0)
                    // in the head's local space.
                    part.transform.localPosition += Vector3.up * headVerticalOffset;
                }

                part.transform.SetParent(specificTransform, true);
            }
            else
            {
                part.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matching parts are parented to the given transform with zero position, identity rotation and
    /// unit scale, so they follow it exactly. Parts for the other sex are deactivated.
    /// </summary>
    private void RigParts(Transform parentTransform, ClothingPart[] parts, bool male)
    {
        if (parentTransform == null) return;

        foreach (ClothingPart part in parts)
        {
            if (part.male == male)
            {
                part.gameObject.SetActive(true);

                part.transform.SetParent(parentTransform);
                part.transform.localScale = Vector3.one;
                part.transform.localRotation = Quaternion.identity;
                part.transform.localPosition = Vector3.zero;
            }
            else
            {
                part.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reverses Rig and returns the object to the pool. Every part, including ones Rig hid for the
    /// other sex, is reactivated and reparented here before the Awake snapshots are written. The
    /// snapshots are local values, so they give the authored pose only once this object is the
    /// parent again.
    /// </summary>
    public void Recycle()
    {
        foreach (ClothingPart part in bodyParts)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        foreach (ClothingPart part in rightArmParts)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        foreach (ClothingPart part in leftArmParts)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        foreach (ClothingPart part in rightLegParts)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        foreach (ClothingPart part in leftLegParts)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        foreach (ClothingPart part in headParts_A)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        foreach (ClothingPart part in headParts_B)
        {
            part.gameObject.SetActive(true);
            part.transform.SetParent(transform);
        }

        // Snapshots are applied by index, so each part array must still match the array Awake
        // measured.
        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyParts[i].transform.localScale = bodyPartsScale[i];
        }

        for (int i = 0; i < rightArmParts.Length; i++)
        {
            rightArmParts[i].transform.localScale = rightArmPartsScale[i];
        }

        for (int i = 0; i < leftArmParts.Length; i++)
        {
            leftArmParts[i].transform.localScale = leftArmPartsScale[i];
        }

        for (int i = 0; i < rightLegParts.Length; i++)
        {
            rightLegParts[i].transform.localScale = rightLegPartsScale[i];
        }

        for (int i = 0; i < leftLegParts.Length; i++)
        {
            leftLegParts[i].transform.localScale = leftLegPartsScale[i];
        }

        for (int i = 0; i < headParts_A.Length; i++)
        {
            headParts_A[i].transform.localScale = headPartsScale_A[i];
        }

        for (int i = 0; i < headParts_B.Length; i++)
        {
            headParts_B[i].transform.localScale = headPartsScale_B[i];
        }

        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyParts[i].transform.localPosition = bodyPartsPosition[i];
        }

        for (int i = 0; i < rightArmParts.Length; i++)
        {
            rightArmParts[i].transform.localPosition = rightArmPartsPosition[i];
        }

        for (int i = 0; i < leftArmParts.Length; i++)
        {
            leftArmParts[i].transform.localPosition = leftArmPartsPosition[i];
        }

        for (int i = 0; i < rightLegParts.Length; i++)
        {
            rightLegParts[i].transform.localPosition = rightLegPartsPosition[i];
        }

        for (int i = 0; i < leftLegParts.Length; i++)
        {
            leftLegParts[i].transform.localPosition = leftLegPartsPosition[i];
        }

        for (int i = 0; i < headParts_A.Length; i++)
        {
            headParts_A[i].transform.localPosition = headPartsPosition_A[i];
        }

        for (int i = 0; i < headParts_B.Length; i++)
        {
            headParts_B[i].transform.localPosition = headPartsPosition_B[i];
        }

        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyParts[i].transform.localRotation = bodyPartsRotation[i];
        }

        for (int i = 0; i < rightArmParts.Length; i++)
        {
            rightArmParts[i].transform.localRotation = rightArmPartsRotation[i];
        }

        for (int i = 0; i < leftArmParts.Length; i++)
        {
            leftArmParts[i].transform.localRotation = leftArmPartsRotation[i];
        }

        for (int i = 0; i < rightLegParts.Length; i++)
        {
            rightLegParts[i].transform.localRotation = rightLegPartsRotation[i];
        }

        for (int i = 0; i < leftLegParts.Length; i++)
        {
            leftLegParts[i].transform.localRotation = leftLegPartsRotation[i];
        }

        for (int i = 0; i < headParts_A.Length; i++)
        {
            headParts_A[i].transform.localRotation = headPartsRotation_A[i];
        }

        for (int i = 0; i < headParts_B.Length; i++)
        {
            headParts_B[i].transform.localRotation = headPartsRotation_B[i];
        }

        // Sets every child back to the layer this object had in Awake.
        Util.SetLayerRecursively(gameObject, defaultLayer);

        // The pooled object is reused later, so all the restoring above must come first.
        ObjectPoolManager.DestroyPooled(gameObject);
    }

    /// <summary>
    /// Only SHIRT, PANTS, SHOES, MASK and HAT have selection keys. Any other type, a type never
    /// selected, or a type cleared by DeselectClothing returns an empty string.
    /// </summary>
    public static string SelectedClothingId(Type type)
    {
        switch (type)
        {
            case Clothing.Type.SHIRT:
                if (PlayerPrefs.HasKey("selectedClothing_Torso"))
                {
                    return PlayerPrefs.GetString("selectedClothing_Torso");
                }
                break;
            case Clothing.Type.PANTS:
                if (PlayerPrefs.HasKey("selectedClothing_Legs"))
                {
                    return PlayerPrefs.GetString("selectedClothing_Legs");
                }
                break;
            case Clothing.Type.SHOES:
                if (PlayerPrefs.HasKey("selectedClothing_Feet"))
                {
                    return PlayerPrefs.GetString("selectedClothing_Feet");
                }
                break;
            case Clothing.Type.MASK:
                if (PlayerPrefs.HasKey("selectedClothing_Face"))
                {
                    return PlayerPrefs.GetString("selectedClothing_Face");
                }
                break;
            case Clothing.Type.HAT:
                if (PlayerPrefs.HasKey("selectedClothing_Head"))
                {
                    return PlayerPrefs.GetString("selectedClothing_Head");
                }
                break;
            default:
                {
                    break;
                }
        }

        return string.Empty;
    }

    /// <summary>
    /// Uses the same five keys as SelectedClothingId. For any other type nothing is stored.
    /// </summary>
    public static void SelectClothing(Type type, string id)
    {
        switch (type)
        {
            case Clothing.Type.SHIRT:
                PlayerPrefs.SetString("selectedClothing_Torso", id);
                break;
            case Clothing.Type.PANTS:
                PlayerPrefs.SetString("selectedClothing_Legs", id);
                break;
            case Clothing.Type.SHOES:
                PlayerPrefs.SetString("selectedClothing_Feet", id);
                break;
            case Clothing.Type.MASK:
                PlayerPrefs.SetString("selectedClothing_Face", id);
                break;
            case Clothing.Type.HAT:
                PlayerPrefs.SetString("selectedClothing_Head", id);
                break;
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Clears the selection by writing an empty string. The key remains, so SelectedClothingId
    /// returns that empty string.
    /// </summary>
    public static void DeselectClothing(Type type)
    {
        Clothing.SelectClothing(type, string.Empty);
    }

    /// <summary>
    /// Checks IsIdUnlocked before calling UnlockId, so only ids unlocked for the first time reach
    /// UnlockId's log line.
    /// </summary>
    public static void unlockSocial()
    {
        if (!IsIdUnlocked("clothing_shirt_000"))
        {
            UnlockId("clothing_shirt_000");
        }
        if (!IsIdUnlocked("clothing_glasses_26"))
        {
            UnlockId("clothing_glasses_26");
        }
        if (!IsIdUnlocked("clothing_pants_30"))
        {
            UnlockId("clothing_pants_30");
        }
        if (!IsIdUnlocked("clothing_shoes_35"))
        {
            UnlockId("clothing_shoes_35");
        }
        if (!IsIdUnlocked("clothing_hat_33"))
        {
            UnlockId("clothing_hat_33");
        }
    }
}
