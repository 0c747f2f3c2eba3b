/*
 * Keeps inspector-set tables of prefab ids, spawns objects from them by id, and draws random ids
 * for prizes, starter outfits, guns, armor and attachments. One instance registers itself in
 * Awake, survives scene loads, and is reached through Instance(). Spawn methods scan an entry
 * array for a matching id and fall back to its first entry; in play mode they take objects from
 * ObjectPoolManager, otherwise they instantiate. Random pickers read OrganizedEntries, whose
 * rarityList indices 0, 1 and 2 the code treats as common, uncommon and rare, and most return an
 * empty string when the drawn id is on the server-side item blacklist. Tinted skin materials are
 * cached so shader properties can be pushed to all of them at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PrefabFactory : MonoBehaviour {

	/// <summary>
	/// Template that CreatePickupUI takes from the pool.
	/// </summary>
	[SerializeField] private AmmoPickupUI            pickupUI;

	/// <summary>
	/// Male and female templates are cloned with plain Instantiate by CreateBodyPrefab, never
	/// pooled.
	/// </summary>
	[SerializeField] private Body                    maleBody;
	[SerializeField] private Body                    femaleBody;

    /// <summary>
    /// Element 0 is the fallback for unknown ids in CreateHeadPrefab. RandomHeadPrefabId and
    /// RandomHeadOrClothingId also draw from this array, so it must not be empty.
    /// </summary>
    [SerializeField] public  PrefabEntry[]           headEntries;
    /// <summary>
    /// Searched linearly by id; element 0 is the fallback spawn. StarterClothingEntries maps
    /// starter ids back to entries here.
    /// </summary>
    [SerializeField] public PrefabEntry[] clothingEntries;
    
    /// <summary>
    /// Same lookup and element-0 fallback as the clothing entries, used by CreateGunPrefab.
    /// </summary>
    [SerializeField] public PrefabEntry[] weaponEntries;
	/// <summary>
	/// Same lookup and element-0 fallback, used by CreateAttachmentPrefab.
	/// </summary>
	[SerializeField] public PrefabEntry[] attachmentEntries;

    [SerializeField] private GameObject ragdollPrefab;

    [SerializeField] private OrganizedEntries organizedEntries;

    [Serializable]
    public class PrefabEntry {
        /// <summary>
        /// Matched with string.Equals, an ordinal, case-sensitive comparison.
        /// </summary>
        public string     id;
        public GameObject gameObject;
    }

    [Serializable]
    public class OrganizedEntries {
        [Serializable]
        public class ClothingList {
            /// <summary>
            /// Indices 0, 1 and 2 are read directly, so each list needs at least three tiers.
            /// </summary>
            public RarityList[] rarityList;
        }

        [Serializable]
        public class RarityList {
            public string[] ids;
            [HideInInspector]
            public List<string> _ids;
        }

        /// <summary>
        /// Handed out as-is by ClothingIds.
        /// </summary>
        public string[]       starterClothingIds;
        /// <summary>
        /// StarterClothingEntries indexes this with Clothing.Type cast to int. The starter pickers
        /// read fixed indices 0, 1, 3 and 8, for shirts, pants, shoes and hats.
        /// </summary>
        public ClothingList[] starterClothingList;
        
        /// <summary>
        /// RandomArmorPrefabId indexes both armor arrays with Clothing.Type cast to int, and
        /// baseItemsOnly picks between them.
        /// </summary>
        public ClothingList[] armorList;
        public ClothingList[] baseArmorList;

        /// <summary>
        /// RandomAttachmentId takes one of these per-gun lists and one per-attachment-type list and
        /// keeps ids found in both.
        /// </summary>
        public string[]       attachmentIds_PISTOL;
        public string[]       attachmentIds_SMG;
        public string[]       attachmentIds_SHOTGUN;
        public string[]       attachmentIds_RIFLE;
        public string[]       attachmentIds_OPTIC;
        public string[]       attachmentIds_MUZZLE;
        public string[]       attachmentIds_MAGAZINE;
        public string[]       attachmentIds_STOCK;
        public string[]       attachmentIds_GRIP;

        /// <summary>
        /// Gun pools for the random gun pickers. A pool that gets chosen must be non-empty, because
        /// Random.Range(0, 0) returns 0 and indexing an empty array throws.
        /// </summary>
        public string[]       pistolIds;
        public string[]       smgIds;
        public string[]       shotgunIds;
        public string[]       rifleIds;

        /// <summary>
        /// Ids listed here are left out of prize draws and out of the blue and purple locked
        /// checks. This list is separate from the server item blacklist.
        /// </summary>
        public string[]       lootBoxBlacklist;
    }

    [Serializable]
    public class ClothingRarityTable {
        /// <summary>
        /// Normalized stats above 0.7 count at rare level and above 0.4 at uncommon level.
        /// </summary>
        private const float rareCutoff     = 0.7f;
        private const float uncommonCutoff = 0.4f;

        [Serializable]
        public class Entry {
            public Clothing.Type type;
            public float         minArmorStat;
            public float         maxArmorStat;
            public float         minSpeedStat;
            public float         maxSpeedStat;
            public float         minVisibilityStat;
            public float         maxVisibilityStat;
            public float         minCapacityStat;
            public float         maxCapacityStat;
            public float         minHealthStat;
            public float         maxHealthStat;
            public float         minGrenadeStat;
            public float         maxGrenadeStat;
        }

        public Entry[] entries;

        /// <summary>
        /// The first entry matching the descriptor's type decides. InverseLerp maps each stat into
        /// 0..1, clamped. Example: armor range 0..10 with armorStat 8 gives 0.8, and with speed at
        /// 0.5 that is rare. If both were 0.5 the result would be uncommon, and both at 0.3 gives
        /// common.
        /// </summary>
        public Rarity GetRarity(Clothing.ClothingComboDescriptor forDescriptor) {
            foreach( Entry entry in entries ) {
                if( entry.type == forDescriptor.type ) {
                    float armor      = Mathf.InverseLerp( entry.minArmorStat, entry.maxArmorStat, forDescriptor.armorStat );
                    float speed      = Mathf.InverseLerp( entry.minSpeedStat, entry.maxSpeedStat, forDescriptor.speedStat );
                    float visibility = Mathf.InverseLerp( entry.minVisibilityStat, entry.maxVisibilityStat, forDescriptor.visibilityStat );

                    // Only body and leg armor are rated here. For other types no case returns, so
                    // the loop moves on to later entries and may end at the descriptor's own
                    // rarity.
                    switch( entry.type ) {
                        case Clothing.Type.BODY_ARMOR:
                        case Clothing.Type.LEG_ARMOR:
                            if( ( armor > rareCutoff && speed > uncommonCutoff ) || ( armor > uncommonCutoff && speed > rareCutoff ) ) {
                                return Rarity.RARE;
                            }
                            if( armor > uncommonCutoff && speed > uncommonCutoff ) {
                                return Rarity.UNCOMMON;
                            }
                            return Rarity.COMMON;
                    }
                }
            }

            // Reached when no entry decided, for example when no entry matches the type.
            return forDescriptor.rarity;
        }
    }

    /// <summary>
    /// Set by Awake, so it is null until then, and the last instance to run Awake wins.
    /// </summary>
    private static PrefabFactory  _instance;

    /// <summary>
    /// Keyed by color text plus base material name. Nothing in this class removes entries, so the
    /// cache grows with each new color and material pair.
    /// </summary>
    private Dictionary<string, Material> skinMaterials = new Dictionary<string, Material>();
    
    #region Unity
    private void Awake() {
        // Keeps the factory and its cached materials alive across scene loads.
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }
    #endregion

    #region Utility
    public static PrefabFactory Instance() {
        return _instance;
    }
    #endregion

    #region City
    /// <summary>
    /// Logs one error for each head entry whose id differs from its Head component's Id().
    /// </summary>
    private void SanityCheck() {
        foreach (PrefabEntry entry in headEntries) {
            if (entry.id != entry.gameObject.GetComponent<Head>().Id()) {
                Debug.LogErrorFormat("PrefabFactory head entry for {0} is incorrect!", entry.id);
            }
        }
    }

    /// <summary>
    /// Two base materials with the same name and color share one cached copy. The returned material
    /// is shared by every caller, so the bulk setters below change all of them.
    /// </summary>
    public Material SkinMaterial(Color forColor, Material andMaterial) {
        string matId = string.Format("{0}:{1}", forColor, andMaterial.name);

        if (!skinMaterials.ContainsKey(matId)) {
            // Copies the base material so that tinting never touches the shared asset.
            Material mat = new Material(andMaterial);
            mat.color    = forColor;
            mat.name     = string.Format("SkinMaterial {0}", andMaterial.name);
            skinMaterials.Add(matId, mat);

            return mat;
        }

        return skinMaterials[matId];
    }

    public void PrintSkinMaterials() {
        foreach (KeyValuePair<string, Material> kp in skinMaterials) {
            Debug.LogFormat("\tSkinMaterial {0}/{1}", kp.Key, kp.Value.name);
        }
    }

    /// <summary>
    /// Applies only to materials already cached. Materials created later copy from the base
    /// material and miss these values until this is called again.
    /// </summary>
    public void SetSkinMaterialProperties(Vector4 center, float radius) {
        foreach (KeyValuePair<string, Material> kp in skinMaterials) {
            kp.Value.SetVector("_Center", center);
            kp.Value.SetFloat("_Radius", radius);
        }
    }

    public void SetSkinMaterialArViewCulling(bool enable) {
        foreach (KeyValuePair<string, Material> kp in skinMaterials) {
            // The shader flag is set as an int, 1 for on and 0 for off.
            kp.Value.SetInt("_ArViewCulling", enable ? 1 : 0);
        }
    }

    public void SetSkinMaterialArViewCenter(Vector4 center) {
        foreach (KeyValuePair<string, Material> kp in skinMaterials) {
            kp.Value.SetVector("_ArViewCenter", center);
        }
    }

    public void SetSkinMaterialArViewSize(float size) {
        foreach (KeyValuePair<string, Material> kp in skinMaterials) {
            kp.Value.SetFloat("_ArViewSize", size);
        }
    }

    public GameObject CreateBodyPrefab(bool male) {
		if( male ) {
			return Instantiate( maleBody.gameObject );
		}

		return Instantiate( femaleBody.gameObject );
    }

    /// <summary>
    /// An unknown id spawns headEntries[0] instead, and an empty array throws.
    /// </summary>
    public GameObject CreateHeadPrefab(string id) {
        for( int i = 0; i < headEntries.Length; i++ ) {
            if( string.Equals( headEntries[i].id, id ) ) {
                return Instantiate( headEntries[i].gameObject );
            }
        }

        return Instantiate( headEntries[0].gameObject );
    }

	/// <summary>
	/// Spawns 10 units below the origin. In play mode the object comes from the pool; in the editor
	/// outside play mode it is instantiated. An unknown id is logged and falls back to entry 0.
	/// </summary>
	public GameObject CreateClothingPrefab(string id) {
		for( int i = 0; i < clothingEntries.Length; i++ ) {
			if( string.Equals( clothingEntries[i].id, id ) ) {
                if (Application.isPlaying) {
                    return ObjectPoolManager.CreatePooled(clothingEntries[i].gameObject, Vector3.down * 10f, Quaternion.identity);
                } else {
                    return Instantiate(clothingEntries[i].gameObject, Vector3.down * 10f, Quaternion.identity);
                }
            }
        }

        Debug.LogFormat("FOUND NO ID {0}", id);

        if (Application.isPlaying) {
            return ObjectPoolManager.CreatePooled(clothingEntries[0].gameObject, Vector3.down * 10f, Quaternion.identity);
        } else {
            return Instantiate(clothingEntries[0].gameObject, Vector3.down * 10f, Quaternion.identity);
        }
    }

    /// <summary>
    /// Linear scan of lootBoxBlacklist; an id absent from it is allowed.
    /// </summary>
    private bool ClothingCanAppearInLootBox(string id) {
        foreach( string s in organizedEntries.lootBoxBlacklist ) {
            if( string.Equals( id, s ) ) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true at the first uncommon (index 1) starter id that may appear in loot boxes and is
    /// still locked. The server blacklist is not consulted.
    /// </summary>
    public bool AnyBluesLocked() {
        foreach( var cl in organizedEntries.starterClothingList) {
            foreach( string id in cl.rarityList[1].ids ) {
                if( !ClothingCanAppearInLootBox( id ) ) { continue; }

	            if( ! Clothing.IsIdUnlocked( id ) ) { return true; }
            }
        }
        return false;
    }

    /// <summary>
    /// Same scan as AnyBluesLocked, but over the rare tier at index 2.
    /// </summary>
    public bool AnyPurplesLocked() {
        foreach (OrganizedEntries.ClothingList cl in organizedEntries.starterClothingList) {
            foreach (string id in cl.rarityList[2].ids) {
                if (!ClothingCanAppearInLootBox(id)) { continue; }

                if (!Clothing.IsIdUnlocked(id)) { return true; }
            }
        }
        return false;
    }

    /// <summary>
    /// Set true only when a duplicate is handed out. The next call then yields an unowned id or
    /// null, and every other path resets it to false.
    /// </summary>
    private bool lastRandomPrizeWasDuplicate = false;
    /// <summary>
    /// shirtsOnly returns a fixed shirt for each of the three rarities. Otherwise one tier pool of
    /// unowned ids is built, and the method either picks from it, hands back an owned duplicate, or
    /// returns null.
    /// </summary>
    public Clothing CreateRandomPrizeClothing(Rarity targetRarity, bool shirtsOnly, bool noDuplicates) {
        if( shirtsOnly ) {
            switch( targetRarity ) {
                case Rarity.COMMON:  return CreateClothingPrefab("clothing_shirt_02").GetComponent<Clothing>();
                case Rarity.UNCOMMON:return CreateClothingPrefab("clothing_shirt_12").GetComponent<Clothing>();
                case Rarity.RARE:    return CreateClothingPrefab("clothing_shirt_12").GetComponent<Clothing>();
            }
        }

        // Duplicates are considered only once the scanned tiers hold at least 8 owned ids for a
        // common target, or 4 for higher targets.
        int minOwnedForDuplicate = ( targetRarity == Rarity.COMMON ) ? 8 : 4;

        List<string> unownedIds = new List<string>();
        List<string> ownedIds = new List<string>();
        // Tiers are tried from the top down and only while no unowned id has been found, so the
        // pool is the highest tier at or below the target that still has something unowned. Owned
        // ids of every tier scanned go into ownedIds.
        if( targetRarity >= Rarity.RARE ) {
           foreach (OrganizedEntries.ClothingList cl in organizedEntries.starterClothingList) {
                foreach (string id in cl.rarityList[2].ids) {
                    if( !ClothingCanAppearInLootBox( id ) ) { continue; }

                    if( ! Clothing.IsIdUnlocked(id) ) {
                       // unownedIds holds unowned ids and ownedIds holds
                       // owned ones, whatever the tier.
                       unownedIds.Add(id);
                    } else {
                       ownedIds.Add(id);
                    }
                }
            }
        }

        // These >= tests depend on Rarity's values rising from COMMON to RARE.
        if( targetRarity >= Rarity.UNCOMMON && unownedIds.Count == 0 ) {
            foreach (OrganizedEntries.ClothingList cl in organizedEntries.starterClothingList) {
                foreach (string id in cl.rarityList[1].ids) {
                    if( !ClothingCanAppearInLootBox( id ) ) { continue; }

                    if( !Clothing.IsIdUnlocked( id ) ) {
                        unownedIds.Add( id );
                    } else {
                        ownedIds.Add( id );
                    }
                }
            }
        }

		if( targetRarity >= Rarity.COMMON && unownedIds.Count == 0 ) {
			foreach (OrganizedEntries.ClothingList cl in organizedEntries.starterClothingList) {
                foreach (string id in cl.rarityList[0].ids) {
                    if( !ClothingCanAppearInLootBox( id ) ) { continue; }

                    if( !Clothing.IsIdUnlocked( id ) ) {
                        unownedIds.Add( id );
                    } else {
                        ownedIds.Add( id );
                    }
                }
            }
        }

        // A duplicate is never given twice in a row: the call after one returns an unowned id or
        // null.
        if( lastRandomPrizeWasDuplicate ) {
            if( unownedIds.Count == 0 ) {
                lastRandomPrizeWasDuplicate = false;
                return null;
            } else {
                lastRandomPrizeWasDuplicate = false;
                return CreateClothingPrefab( unownedIds[UnityEngine.Random.Range( 0, unownedIds.Count )] ).GetComponent<Clothing>();
            }
        }

        if( unownedIds.Count > 0 && ownedIds.Count > 0 ) {
            if( ownedIds.Count >= minOwnedForDuplicate ) {
                // InverseLerp(0, 1, x) is just x clamped, so the chance is 0.25 plus half the
                // owned share. Example: 6 owned and 2 unowned gives a share of 0.75 and a chance
                // of 0.625. noDuplicates forces the chance to 0.
                float duplicateChance = Mathf.Lerp( 0.25f, 0.75f, Mathf.InverseLerp( 0f, 1f, ( ownedIds.Count / ( (float)unownedIds.Count + ownedIds.Count ) ) ) );
                if( noDuplicates ) {
                    duplicateChance = 0f;
                }
                if( UnityEngine.Random.Range( 0f, 1f ) < duplicateChance ) {
                    lastRandomPrizeWasDuplicate = true;
                    return CreateClothingPrefab( ownedIds[UnityEngine.Random.Range( 0, ownedIds.Count )] ).GetComponent<Clothing>();
                } else { // give the 'normal blue gear treatment'
                    lastRandomPrizeWasDuplicate = false;

                    if( unownedIds.Count == 0 ) {
                        return null;
                    } else {
                        return CreateClothingPrefab( unownedIds[UnityEngine.Random.Range( 0, unownedIds.Count )] ).GetComponent<Clothing>();
                    }
                }
            } else if( ownedIds.Count < minOwnedForDuplicate ) {
                lastRandomPrizeWasDuplicate = false;
                if( unownedIds.Count == 0 ) {
                    return null;
                } else {
                    return CreateClothingPrefab( unownedIds[UnityEngine.Random.Range( 0, unownedIds.Count )] ).GetComponent<Clothing>();
                }
            }
        } else if( unownedIds.Count > 0 && ownedIds.Count == 0 ) {
            lastRandomPrizeWasDuplicate = false;
            return CreateClothingPrefab( unownedIds[UnityEngine.Random.Range( 0, unownedIds.Count )] ).GetComponent<Clothing>();
        } else if( unownedIds.Count == 0 && ownedIds.Count > 0 ) {
            lastRandomPrizeWasDuplicate = false;
            return null;
        }

        // Reached when both lists are empty, for example when every id is on lootBoxBlacklist.
        lastRandomPrizeWasDuplicate = false;
        return null;
    }

	/// <summary>
	/// Same pooled-or-instantiated spawn as CreateClothingPrefab, with an element-0 fallback but no
	/// log.
	/// </summary>
	public GameObject CreateAttachmentPrefab(string id) {
		for( int i = 0; i < attachmentEntries.Length; i++ ) {
			if( string.Equals( attachmentEntries[i].id, id ) ) {
                if (Application.isPlaying) {
                    return ObjectPoolManager.CreatePooled(attachmentEntries[i].gameObject, Vector3.down * 10f, Quaternion.identity);
                } else {
                    return Instantiate(attachmentEntries[i].gameObject, Vector3.down * 10f, Quaternion.identity);
                }
            }
        }

        if (Application.isPlaying) {
            return ObjectPoolManager.CreatePooled(attachmentEntries[0].gameObject, Vector3.down * 10f, Quaternion.identity);
        } else {
            return Instantiate(attachmentEntries[0].gameObject, Vector3.down * 10f, Quaternion.identity);
        }
    }

	/// <summary>
	/// Same spawn pattern for guns, with weaponEntries[0] as the fallback.
	/// </summary>
	public GameObject CreateGunPrefab(string id) {
		for( int i = 0; i < weaponEntries.Length; i++ ) {
			if( string.Equals( weaponEntries[i].id, id ) ) {
                if (Application.isPlaying) {
                    return ObjectPoolManager.CreatePooled(weaponEntries[i].gameObject, Vector3.down * 10f, Quaternion.identity);
                } else {
                    return Instantiate(weaponEntries[i].gameObject, Vector3.down * 10f, Quaternion.identity);
                }
            }
        }

        if (Application.isPlaying) {
            return ObjectPoolManager.CreatePooled(weaponEntries[0].gameObject, Vector3.down * 10f, Quaternion.identity);
        } else {
            return Instantiate(weaponEntries[0].gameObject, Vector3.down * 10f, Quaternion.identity);
        }
    }

    /// <summary>
    /// The four server drop rates go to Util.WeightedChoice, paired by position with the four gun
    /// types. The default branch covers PISTOL and any other result.
    /// </summary>
    public string RandomGunPrefabId() {
        string id = string.Empty;

        switch( Util.WeightedChoice<Gun.Type>(
            new[] {
                ServerSideSettings.CurrentSettings().pistolDropRate,
                ServerSideSettings.CurrentSettings().smgDropRate,
                ServerSideSettings.CurrentSettings().shotgunDropRate,
                ServerSideSettings.CurrentSettings().rifleDropRate
            },
            new[] {
                Gun.Type.PISTOL,
                Gun.Type.SMG,
                Gun.Type.SHOTGUN,
                Gun.Type.RIFLE
            }
        )) {

        case Gun.Type.SMG:
            id = organizedEntries.smgIds[UnityEngine.Random.Range( 0, organizedEntries.smgIds.Length )];
            break;
        case Gun.Type.SHOTGUN:
            id = organizedEntries.shotgunIds[UnityEngine.Random.Range( 0, organizedEntries.shotgunIds.Length )];
            break;
        case Gun.Type.RIFLE:
            id = organizedEntries.rifleIds[UnityEngine.Random.Range( 0, organizedEntries.rifleIds.Length )];
            break;
        default:
            id = organizedEntries.pistolIds[UnityEngine.Random.Range( 0, organizedEntries.pistolIds.Length )];
            break;
        }

        // A blacklisted draw gives an empty string instead of a redraw, so callers must handle
        // empty.
        if( IsBlackListed(id) ) { return string.Empty; }
        return id;
    }

    /// <summary>
    /// Unlike the other pickers, this one does not check the blacklist.
    /// </summary>
    public string RandomSmgPrefabId() {
        return organizedEntries.smgIds[UnityEngine.Random.Range( 0, organizedEntries.smgIds.Length )];
    }

    /// <summary>
    /// Same flow as RandomGunPrefabId, but with fixed weights instead of the server drop rates.
    /// </summary>
    public string RandomBonusGunId() {
        string id = string.Empty;

        switch( Util.WeightedChoice<Gun.Type>(
            new[] {
                0.8f,
                3f,
                2.8f,
                2.5f
            },
            new[] {
                Gun.Type.PISTOL,
                Gun.Type.SMG,
                Gun.Type.SHOTGUN,
                Gun.Type.RIFLE
            }
        ) ) {

        case Gun.Type.SMG:
            id = organizedEntries.smgIds[UnityEngine.Random.Range( 0, organizedEntries.smgIds.Length )];
            break;
        case Gun.Type.SHOTGUN:
            id = organizedEntries.shotgunIds[UnityEngine.Random.Range( 0, organizedEntries.shotgunIds.Length )];
            break;
        case Gun.Type.RIFLE:
            id = organizedEntries.rifleIds[UnityEngine.Random.Range( 0, organizedEntries.rifleIds.Length )];
            break;
        default:
            id = organizedEntries.pistolIds[UnityEngine.Random.Range( 0, organizedEntries.pistolIds.Length )];
            break;
        }

        if( IsBlackListed( id ) ) { return string.Empty; }
        return id;
    }

    /// <summary>
    /// Uniform over all head entries. A blacklisted draw yields an empty string.
    /// </summary>
    public string RandomHeadPrefabId() {
        string id = headEntries[UnityEngine.Random.Range(0, headEntries.Length)].id;
	    if( IsBlackListed(id) ) { return string.Empty; }
	    return id;
    }

	/// <summary>
	/// Pools tiers 0 through (int)rarity, so a higher rarity also admits lower-tier ids, and every
	/// id weighs the same. Example: if (int)rarity is 1 and the tiers hold 6 and 2 ids, each of the
	/// 8 has a 1/8 chance.
	/// </summary>
	public string RandomArmorPrefabId(Rarity rarity, Clothing.Type type, bool baseItemsOnly) {
        List<string> ids = new List<string>();

        for( int i = 0; i <= (int)rarity; i++) {
            if( baseItemsOnly ) {
                ids.AddRange( organizedEntries.baseArmorList[(int)type].rarityList[i].ids );
            } else {
                ids.AddRange( organizedEntries.armorList[(int)type].rarityList[i].ids );
            }
            
        }

        if( ids.Count > 0 ) {
            string id = ids[UnityEngine.Random.Range(0, ids.Count )];
            if( IsBlackListed(id) ) { return string.Empty; }

            return id;
        }

        return string.Empty;
    }

	/// <summary>
	/// Plain Instantiate, not pooled.
	/// </summary>
	public GameObject CreateRagdoll() {
		return Instantiate( ragdollPrefab );
	}

    /// <summary>
    /// A gun type or attachment type matching no case leaves its array empty, which yields an empty
    /// string. When both a whitelist and a blacklist are given, only the whitelist applies.
    /// </summary>
    public string RandomAttachmentId(Gun.Type gunType, GunAttachment.Type attachmentType, string[] whitelist, string[] blacklist) {
        List<string> gunAndAttachment = new List<string>();
        
        string[] gunIds = new string[0];
        string[] attachmentIds = new string[0];

        switch( gunType ) {
            case Gun.Type.PISTOL:   gunIds = organizedEntries.attachmentIds_PISTOL;   break;
            case Gun.Type.SMG:      gunIds = organizedEntries.attachmentIds_SMG;      break;
            case Gun.Type.SHOTGUN:  gunIds = organizedEntries.attachmentIds_SHOTGUN;  break;
            case Gun.Type.RIFLE:    gunIds = organizedEntries.attachmentIds_RIFLE;    break;
        }

        switch( attachmentType ) {
            case GunAttachment.Type.GRIP:       attachmentIds = organizedEntries.attachmentIds_GRIP;     break;
            case GunAttachment.Type.MAGAZINE:   attachmentIds = organizedEntries.attachmentIds_MAGAZINE; break;
            case GunAttachment.Type.MUZZLE:     attachmentIds = organizedEntries.attachmentIds_MUZZLE;   break;
            case GunAttachment.Type.OPTIC:      attachmentIds = organizedEntries.attachmentIds_OPTIC;    break;
            case GunAttachment.Type.STOCK:      attachmentIds = organizedEntries.attachmentIds_STOCK;    break;
        }

        for( int i = 0; i < gunIds.Length; i++ ) {
            for( int j = 0; j < attachmentIds.Length; j++ ) {
                if( String.Equals( gunIds[i], attachmentIds[j] ) ) {

                    // With no filter lists at all, every id in both lists is a candidate.
                    if( ( whitelist == null || whitelist.Length == 0 ) && ( blacklist == null || blacklist.Length == 0 ) ) {
                        gunAndAttachment.Add( gunIds[i] );
                    } else {
                        bool blacklisted = false;

                        if( whitelist != null && whitelist.Length > 0 ) {
                            // The id is rejected unless the whitelist names it.
                            blacklisted = true;
                            for( int w = 0; w < whitelist.Length; w++ ) {
                                if( String.Equals( gunIds[i], whitelist[w] ) ) {
                                    blacklisted = false;
                                    break;
                                }
                            }
                        } else if( blacklist != null && blacklist.Length > 0 ) {
                            blacklisted = false;
                            for( int b = 0; b < blacklist.Length; b++ ) {
                                if( String.Equals( gunIds[i], blacklist[b] ) ) {
                                    blacklisted = true;
                                    break;
                                }
                            }
                        }

                        if( !blacklisted ) { gunAndAttachment.Add( gunIds[i] ); }
                    }

                    // Stops at the first match so an id is added once per occurrence in gunIds.
                    break;
                }
            }
        }

        if( gunAndAttachment.Count > 0 ) {
            string id = gunAndAttachment[UnityEngine.Random.Range(0, gunAndAttachment.Count)];
            // The server blacklist still applies after the draw, so a filtered candidate can still
            // come back empty.
            if( IsBlackListed(id) ) { return string.Empty; }

            return id;
        }

        return string.Empty;
    }

    /// <summary>
    /// Weight is relative to the other choices in the same draw.
    /// </summary>
    public class HeadOrClothingChoice {
        public bool isHead;
        public string id;
        public float weight;
    }

    /// <summary>
    /// Choices come only from head entries that carry a BodyPart component, each marked isHead. So
    /// the method returns true with a head id whenever one qualifies, and false with an empty id
    /// when none does.
    /// </summary>
    public bool RandomHeadOrClothingId(out string id) {

        List<HeadOrClothingChoice> hocs = new List<HeadOrClothingChoice>();

        foreach( var entry in headEntries ) {
            BodyPart bp = entry.gameObject.GetComponent<BodyPart>();
            if( bp != null ) {
                HeadOrClothingChoice c = new HeadOrClothingChoice();
                c.isHead = true;
                c.id = entry.id;
                // A head whose PlayerPrefs key holds 1 gets weight 1 against 100, making it 100
                // times less likely. Example: weights 100, 100 and 1 total 201.
                if( PlayerPrefs.HasKey( c.id ) && PlayerPrefs.GetInt( c.id ) == 1 ) {
                    c.weight = 1;
                } else {
                    c.weight = 100;
                }

                hocs.Add( c );
            }
        }

        float totalWeight = 0f;
        foreach( var c in hocs ) {
            totalWeight += c.weight;
        }

        // Cumulative walk: the first choice whose running sum reaches the roll wins. Example: with
        // weights 100, 100 and 1, a roll of 150 passes the first sum of 100 and stops at 200,
        // giving the second head.
        float weightedChoice = UnityEngine.Random.Range( 0f, totalWeight );
        totalWeight = 0f;
        foreach( var c in hocs ) {
            totalWeight += c.weight;
            if( weightedChoice <= totalWeight ) {
                id = c.id;
                return c.isHead;
            }
        }

        id = string.Empty;
        return false;
    }

	/// <summary>
	/// Shoes, at index 3, come back empty 20% of the time.
	/// </summary>
	public string RandomStarterShoeId() {
        return RandomStarterClothingId( organizedEntries.starterClothingList[3].rarityList[0].ids, organizedEntries.starterClothingList[3].rarityList[1].ids, organizedEntries.starterClothingList[3].rarityList[2].ids, 0.2f );
    }

    public string RandomStarterPantsId() {
        return RandomStarterClothingId( organizedEntries.starterClothingList[1].rarityList[0].ids, organizedEntries.starterClothingList[1].rarityList[1].ids, organizedEntries.starterClothingList[1].rarityList[2].ids, 0.2f );
    }

    public string RandomStarterShirtId() {
        return RandomStarterClothingId( organizedEntries.starterClothingList[0].rarityList[0].ids, organizedEntries.starterClothingList[0].rarityList[1].ids, organizedEntries.starterClothingList[0].rarityList[2].ids, 0.2f );
    }

    /// <summary>
    /// Hats, at index 8, come back empty 90% of the time.
    /// </summary>
    public string RandomStarterHatId() {
        return RandomStarterClothingId( organizedEntries.starterClothingList[8].rarityList[0].ids, organizedEntries.starterClothingList[8].rarityList[1].ids, organizedEntries.starterClothingList[8].rarityList[2].ids, 0.9f );
    }

    /// <summary>
    /// Finds which tiers still hold a locked id across all starter lists, ignoring both blacklists.
    /// Fallback orders are common then uncommon then rare; uncommon then common then rare; and rare
    /// then uncommon then common. If nothing is locked the target is returned unchanged.
    /// </summary>
    public Rarity CorrectedRarity( Rarity targetRarity ) {
        bool commonsAvailable = false;
        bool uncommonsAvailable = false;
        bool raresAvailable = false;

        foreach( OrganizedEntries.ClothingList cl in organizedEntries.starterClothingList ) {
            // Each tier is scanned only until one locked id has been found in any list.
            if( ! commonsAvailable ) {
                foreach( string id in cl.rarityList[0].ids ) {
                    if( ! Clothing.IsIdUnlocked( id ) ) {
                        commonsAvailable = true;
                        break;
                    }
                }
            }
            if( ! uncommonsAvailable ) {
                foreach( string id in cl.rarityList[1].ids ) {
                    if( ! Clothing.IsIdUnlocked( id ) ) {
                        uncommonsAvailable = true;
                        break;
                    }
                }
            }
            if( ! raresAvailable ) {
                foreach( string id in cl.rarityList[2].ids ) {
                    if( ! Clothing.IsIdUnlocked( id ) ) {
                        raresAvailable = true;
                        break;
                    }
                }
            }
        }

        if( targetRarity == Rarity.COMMON ) {
            if( commonsAvailable ) {
                return Rarity.COMMON;
            } else {
                if( uncommonsAvailable ) {
                    return Rarity.UNCOMMON;
                } else {
                    if( raresAvailable ) {
                        return Rarity.RARE;
                    }
                }
            }
        } else if( targetRarity == Rarity.UNCOMMON ) {
            if( uncommonsAvailable ) {
                return Rarity.UNCOMMON;
            } else {
                if( commonsAvailable ) {
                    return Rarity.COMMON;
                } else {
                    if( raresAvailable ) {
                        return Rarity.RARE;
                    }
                }
            }
        } else if( targetRarity == Rarity.RARE ) {
            if( raresAvailable ) {
                return Rarity.RARE;
            } else {
                if( uncommonsAvailable ) {
                    return Rarity.UNCOMMON;
                } else {
                    if( commonsAvailable ) {
                        return Rarity.COMMON;
                    }
                }
            }
        }

        return targetRarity;
    }

    /// <summary>
    /// The absentProb roll comes first; then ids that pass the server blacklist are weighted 100,
    /// 25 and 8 by tier. Example: 4 common, 2 uncommon and 1 rare total 458, so each common id has
    /// about a 21.8% chance and the rare one about 1.7%. If every id is blacklisted, the result is
    /// empty.
    /// </summary>
    private string RandomStarterClothingId( string[] commonIds, string[] uncommonIds, string[] rareIds, float absentProb ) {
        if( UnityEngine.Random.Range( 0f, 1f ) < absentProb ) { return string.Empty; }

        List<HeadOrClothingChoice> hocs = new List<HeadOrClothingChoice>();

        foreach( var id in commonIds ) {
            if( !IsBlackListed( id ) ) {
                HeadOrClothingChoice c = new HeadOrClothingChoice();
                c.id = id;
                c.weight = 100;

                hocs.Add( c );
            }
        }

        foreach( var id in uncommonIds ) {
            if( !IsBlackListed( id ) ) {
                HeadOrClothingChoice c = new HeadOrClothingChoice();
                c.id = id;
                c.weight = 25;

                hocs.Add( c );
            }
        }

        foreach( var id in rareIds ) {
            if( !IsBlackListed( id ) ) {
                HeadOrClothingChoice c = new HeadOrClothingChoice();
                c.id = id;
                c.weight = 8;

                hocs.Add( c );
            }
        }

        float totalWeight = 0f;
        foreach( var c in hocs ) {
            totalWeight += c.weight;
        }

        float weightedChoice = UnityEngine.Random.Range( 0f, totalWeight );
        totalWeight = 0f;
        foreach( var c in hocs ) {
            totalWeight += c.weight;
            if( weightedChoice <= totalWeight ) {
                return c.id;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Pooled at position with a yaw of 135 degrees minus Util.AngleSigned. That is taken between
    /// the camera's forward, flattened to the horizontal plane, and world forward, around world up.
    /// This needs GameCamera.Instance() to exist.
    /// </summary>
    public AmmoPickupUI CreatePickupUI(AmmoPickupUI.IndicatorType ofType, int amount, Vector3 position) {
        AmmoPickupUI ammoPickupUI = 
            ObjectPoolManager.CreatePooled( pickupUI.gameObject, position, UnityEngine.Quaternion.Euler( UnityEngine.Vector3.up * ( 135 - Util.AngleSigned( new UnityEngine.Vector3( GameCamera.Instance().transform.forward.x, 0f, GameCamera.Instance().transform.forward.z ), UnityEngine.Vector3.forward, UnityEngine.Vector3.up ) ) ) ).GetComponent<AmmoPickupUI>();
        ammoPickupUI.Indicate( ofType, amount );
        return ammoPickupUI;
    }

    /// <summary>
    /// Gathers all three tiers for the type, tier by tier. An out-of-range type gives an empty
    /// array, and ids missing from clothingEntries or on the server blacklist are skipped.
    /// </summary>
    public PrefabEntry[] StarterClothingEntries(Clothing.Type type) {
        List<string> starterIds = new List<string>();
        if( (int)type < organizedEntries.starterClothingList.Length ) {
            for( int i = 0; i < 3; i++ ) {
                starterIds.AddRange( organizedEntries.starterClothingList[(int)type].rarityList[i].ids );
            }
        }

        List<PrefabEntry> starterEntries = new List<PrefabEntry>();

        foreach( string id in starterIds ) {
            if( !IsBlackListed(id) ) {
                foreach( PrefabEntry entry in clothingEntries ) {
                    if( string.Equals( id, entry.id ) ) {
                        starterEntries.Add( entry );
                        break;
                    }
                }
            }
        }

        return starterEntries.ToArray();
    }

	/// <summary>
	/// Reads the server settings on every call and scans the list linearly.
	/// </summary>
	public bool IsBlackListed( string id ) {
		foreach( string blId in ServerSideSettings.CurrentSettings().itemBlacklist ) {
			if( blId.Equals(id) ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the array itself, so changes made by callers alter the factory's data.
	/// </summary>
	public string[] ClothingIds() {
		return organizedEntries.starterClothingIds;
	}
    #endregion
}
