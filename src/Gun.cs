/*
 * Weapon prefab component plus the stat model behind it. Static helpers turn designer stats from 0
 * to 10 into per-shot damage, shot period, spread angle, range and capacity bonuses that differ by
 * Type, and the results are cached in a serializable GunDescriptor. Generate rolls random
 * attachments for a rarity and fills the descriptor. CreateFromDescriptor rebuilds a gun instance
 * from a descriptor, and Recycle returns it to the object pool. Both rely on the default
 * attachments and layer captured in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class Gun : MonoBehaviour {
	#region prefab variables
	[SerializeField]
	private string id;

	[SerializeField]
	public Gun.Type type;

	/// <summary>
	/// Shots per burst. It must be at least 1, because BurstPeriod takes shotNum modulo it and Dps
	/// cycles through it.
	/// </summary>
	[SerializeField]
	public int bursts = 1;

	[SerializeField]
	private string[] attachmentBlackList;

	[SerializeField]
	private string[] attachmentWhiteList;

	[SerializeField]
	private ParticleSystem menuMuzzle;

	[SerializeField]
	private Transform stockAttachmentPoint;
	[SerializeField]
	private Transform opticAttachmentPoint;
	[SerializeField]
	private Transform magazineAttachmentPoint;
	[SerializeField]
	private Transform gripAttachmentPoint;
	[SerializeField]
	private Transform muzzleAttachmentPoint;

	/// <summary>
	/// The 0 to 10 range limits only the inspector. Attachment modifiers can push descriptor stats
	/// past it, and the damage, period and angle helpers clamp them back to 0 to 10.
	/// </summary>
	[SerializeField]
	[Range(0,10)]
	public float baseDamageStat;
	[SerializeField]
	[Range(0,10)]
	public float baseRateOfFireStat;
	[SerializeField]
	[Range(0,10)]
	public float baseAccuracyStat;
	[SerializeField]
	[Range(0,200)]
	public int baseCapacity;

	[SerializeField]
	private GameSound fireSound;

	[SerializeField]
	private GameSound fireSound_Silenced;

	[HideInInspector]
	public Gun.GunDescriptor descriptor;
	#endregion

	#region tuning variables
	private float damage;
	private float rateOfFire;
	private float accuracy;
	private float capacity;

	/// <summary>
	/// Per-type ranges where a stat of 0 maps to one end and 10 to the other. Damage rises with the
	/// stat, while period and angle fall, so higher stats mean faster fire and tighter spread.
	/// </summary>
	const float minPistolDamage = 0.12f;
	const float maxPistolDamage = 0.28f;
	const float minShotgunDamage = 0.04f;
	const float maxShotgunDamage = 0.13f;
	const float minSmgDamage = 0.02f;
	const float maxSmgDamage = 0.07f;
	const float minRifleDamage = 0.02f;
	const float maxRifleDamage = 0.2f;

	const float minPistolPeriod = 0.3f;
	const float maxPistolPeriod = 0.6f;
	const float minShotgunPeriod = 0.3f;
	const float maxShotgunPeriod = 0.7f;
	const float minSmgPeriod = 0.05f;
	const float maxSmgPeriod = 0.15f;
	const float minRiflePeriod = 0.075f;
	const float maxRiflePeriod = 0.2f;

	const float minPistolAngle = 2.0f;
	const float maxPistolAngle = 6.0f;
	const float minShotgunAngle = 5.0f;
	const float maxShotgunAngle = 18.0f;
	const float minSmgAngle = 3.0f;
	const float maxSmgAngle = 10.0f;
	const float minRifleAngle = 2.0f;
	const float maxRifleAngle = 8.0f;
	#endregion

	private int defaultLayer;
	private GunAttachment [] defaultAttachments;

	#region public functions
	public ParticleSystem MoveMuzzle (Transform newPosition) {
		if (newPosition != null && menuMuzzle != null) {
			menuMuzzle.transform.position = newPosition.position;
		}
		return menuMuzzle;
	}

	public float Dps () {
		// find data for 10 seconds of consecutive fire
		float actualPeriod = ActualPeriod (this.baseRateOfFireStat,this.type);
		float actualDamage = ActualDamage (this.baseDamageStat, this.type, this.bursts);
		int actualShots = 0;
		if (this.type == Gun.Type.SHOTGUN) {
			// A shotgun shot counts five times its per-shot damage.
			actualDamage *= 5;
		}

		float currentTime = 0.0f;
		float dps = 0.0f;
		// maxSmgAngle is 10.0, so this simulates 10 seconds of fire. Example: a pistol with damage
		// and rate stats of 5 and one burst deals 0.20 every 0.45 s. Shots land at 0, 0.45 … 9.9,
		// which is 23 in all, so the result is 4.6 / 10 = 0.46.
		while (currentTime < maxSmgAngle) {
			dps += actualDamage;
			currentTime += BurstPeriod (actualPeriod, this.type, this.bursts, actualShots);
			actualShots++;
			actualShots %= bursts;
		}

		dps = dps / 10.0f;

		return dps;
	}

	public static float ActualDamage (float damageStat, Gun.Type forType, int bursts) {
		float damage = 0;
		switch (forType) {
			case Gun.Type.RIFLE:
				// InverseLerp against maxSmgAngle (10) first clamps the stat into 0..1; for
				// example, a rifle damage stat of 5 gives 0.02 + 0.5 × 0.18 = 0.11.
				damage = Mathf.Lerp (minRifleDamage, maxRifleDamage, Mathf.InverseLerp (0.0f, maxSmgAngle, damageStat));
				break;
			case Gun.Type.SHOTGUN:
				damage = Mathf.Lerp (minShotgunDamage, maxShotgunDamage, Mathf.InverseLerp (0.0f, maxSmgAngle, damageStat));
				break;
			case Gun.Type.SMG:
				damage = Mathf.Lerp (minSmgDamage, maxSmgDamage, Mathf.InverseLerp (0.0f, maxSmgAngle, damageStat));
				break;
			default:
				damage = Mathf.Lerp (minPistolDamage, maxPistolDamage, Mathf.InverseLerp (0.0f, maxSmgAngle, damageStat));
				break;
		}

		// Burst guns rescale per-shot damage. Pistols and shotguns are scaled down (×0.665 for 2
		// shots, ×0.43 for 3), and other types are scaled up (×2.75, ×2.33). Other burst counts
		// are left unscaled.
		if (bursts > 1) {
			switch(forType)	{
			case Gun.Type.PISTOL:
			case Gun.Type.SHOTGUN:
				switch(bursts)	{
				case 2:
					damage *= 0.665f;
					break;
				case 3:
					damage *= 0.43f;
					break;
				}
				break;
			default:
				switch(bursts)	{
				case 2:
					damage *= 2.75f;
					break;
				case 3:
					damage *= 2.33f;
					break;
				}
				break;
			}
		}
			
		return damage;
	}

	public static float BurstPeriod (float basePeriod, Gun.Type forType, int bursts, int shotNum) {
		// Wraps shotNum into the burst, so callers may pass a running shot counter.
		shotNum %= bursts;

		float period = basePeriod;
		// For pistols and shotguns, shot 0 of a burst gets the full period and the other shots get
		// 0.5 × period / bursts. For SMGs and rifles, shot 0 gets five periods and the others get
		// the base period. Example with period 0.45 and 3 bursts: pistol 0.45, 0.075, 0.075; rifle
		// 2.25, 0.45, 0.45.
		if (bursts > 1) {
			switch(forType)	{
			case Gun.Type.PISTOL:
			case Gun.Type.SHOTGUN:
				if (shotNum == 0) {
					period = period;
				} else {
					period = 0.5f * period / bursts;
				}
				break;
			case Gun.Type.SMG:
				if (shotNum == 0) {
					period *= 5.0f;
				} else {
					period = period;
				}
				break;
			default:
				if (shotNum == 0) {
					period *= 5.0f;
				} else {
					period = period;
				}
				break;
			}
		} else {
			period = period;
		}
		return period;
	}

	public static float ActualPeriod (float rateOfFireStat, Gun.Type forType) {
		switch (forType) {
		case Gun.Type.RIFLE:
			// Lerps from the max period down to the min, so a higher rate-of-fire stat gives a
			// shorter period; for example, an SMG stat of 10 gives 0.05 s.
			return Mathf.Lerp (maxRiflePeriod, minRiflePeriod, Mathf.InverseLerp (0.0f, maxSmgAngle, rateOfFireStat));
		case Gun.Type.SHOTGUN:
			return Mathf.Lerp (maxShotgunPeriod, minShotgunPeriod, Mathf.InverseLerp (0.0f, maxSmgAngle, rateOfFireStat));
		case Gun.Type.SMG:
			return Mathf.Lerp (maxSmgPeriod, minSmgPeriod, Mathf.InverseLerp (0.0f, maxSmgAngle, rateOfFireStat));
		default:
			return Mathf.Lerp (maxPistolPeriod, minPistolPeriod, Mathf.InverseLerp (0.0f, maxSmgAngle, rateOfFireStat));
		}
	}

	/// <summary>
	/// Same shape as ActualPeriod: higher accuracy narrows the angle, so a shotgun stat of 0 gives
	/// 18 and a stat of 10 gives 5.
	/// </summary>
	public static float ActualAngle (float accuracyStat, Gun.Type forType) {
		switch (forType) {
		case Gun.Type.RIFLE:
			return Mathf.Lerp (maxRifleAngle, minRifleAngle, Mathf.InverseLerp (0.0f, maxSmgAngle, accuracyStat));
		case Gun.Type.SHOTGUN:
			return Mathf.Lerp (maxShotgunAngle, minShotgunAngle, Mathf.InverseLerp (0.0f, maxSmgAngle, accuracyStat));
		case Gun.Type.SMG:
			return Mathf.Lerp (maxSmgAngle, minSmgAngle, Mathf.InverseLerp (0.0f, maxSmgAngle, accuracyStat));
		default:
			return Mathf.Lerp (maxPistolAngle, minPistolAngle, Mathf.InverseLerp (0.0f, maxSmgAngle, accuracyStat));
		}
	}

	public static void ActualCapacityBonuses (float capacityStat, out int smgBonus, out int shotgunBonus, out int rifleBonus) {
		// Unlike the other helpers this is unclamped, so stats above 10 keep raising the bonus and
		// negative stats give negative bonuses. Example with stat 1: SMG 5, shotgun 0.4 rounds to
		// 0, and rifle 2.5 rounds to the even 2.
		smgBonus = Mathf.RoundToInt(Mathf.LerpUnclamped(0, 50, capacityStat / maxSmgAngle));
		shotgunBonus = Mathf.RoundToInt(Mathf.LerpUnclamped(0, 4, capacityStat / maxSmgAngle));
		rifleBonus = Mathf.RoundToInt(Mathf.LerpUnclamped(0, 25, capacityStat / maxSmgAngle));

		// Any positive stat gives each bonus at least 1, so the shotgun bonus in that example
		// becomes 1.
		if (capacityStat > 0) {
			if (smgBonus == 0) smgBonus = 1;
			if (shotgunBonus == 0) shotgunBonus = 1;
			if (rifleBonus == 0) rifleBonus = 1;
		}
	}

	public static float ActualRange (Gun.Type gunType) {
		switch (gunType) {
		case Gun.Type.PISTOL:
			return 10;
		case Gun.Type.SHOTGUN:
			return 11;
		case Gun.Type.SMG:
			return 17;
		case Gun.Type.RIFLE:
			return 21;
		default:
			return 10;
		}
	}
		
	public static Gun.GunDescriptor DefaultDescriptor () {
		Gun.GunDescriptor defaultDescriptor = new Gun.GunDescriptor ();

		defaultDescriptor.bursts = 1;
        
		// Derived values for these stats: damage 0.136, period 0.54 s, angle 5.2 and range 10.
		defaultDescriptor.damageStat = 1;
		defaultDescriptor.rateOfFireStat = 2;
		defaultDescriptor.accuracyStat = 2;

		defaultDescriptor.rarity = Rarity.COMMON;
		defaultDescriptor.baseId = "pistol_1911";

		defaultDescriptor.capacity = 0;
		defaultDescriptor.type = Gun.Type.PISTOL;

		defaultDescriptor.attachmentIds = new string[]{ };

		defaultDescriptor._actualPeriod = Gun.ActualPeriod (defaultDescriptor.rateOfFireStat, defaultDescriptor.type);
		defaultDescriptor._actualDamage = Gun.ActualDamage (defaultDescriptor.damageStat, defaultDescriptor.type , defaultDescriptor.bursts);
		defaultDescriptor._actualAngle = Gun.ActualAngle (defaultDescriptor.accuracyStat, defaultDescriptor.type);
		defaultDescriptor._actualRange = Gun.ActualRange (defaultDescriptor.type);
		defaultDescriptor.worldCounterpartId = -1;

		return defaultDescriptor;
	}

	public static Gun CreateFromDescriptor (GunDescriptor descriptor) {
		
		Gun gun = PrefabFactory.Instance ().CreateGunPrefab(descriptor.baseId).GetComponent<Gun> ();

		// Reactivates every attachment, inactive ones included, so default parts left hidden are
		// shown before the descriptor's attachments are fitted.
		foreach (GunAttachment attachment in gun.GetComponentsInChildren<GunAttachment>(true)) {
			attachment.gameObject.SetActive (true);
		}

		// The descriptor is a class, so the sound and the silenced flag written here also change
		// the caller's object.
		descriptor.shotSound = gun.fireSound;

		if (descriptor.attachmentIds != null) {
			foreach (string attachmentId in descriptor.attachmentIds) {
				GunAttachment attachment = PrefabFactory.Instance ().CreateAttachmentPrefab (attachmentId).GetComponent<GunAttachment> ();

				Transform attachmentPoint = null;
				switch (attachment.type) {
					case GunAttachment.Type.GRIP:
						attachmentPoint = gun.gripAttachmentPoint;
						break;
					case GunAttachment.Type.MAGAZINE:
						attachmentPoint = gun.magazineAttachmentPoint;
						break;
					case GunAttachment.Type.MUZZLE:
						attachmentPoint = gun.muzzleAttachmentPoint;
						break;
					case GunAttachment.Type.OPTIC:
						attachmentPoint = gun.opticAttachmentPoint;
						break;
					case GunAttachment.Type.STOCK:
						attachmentPoint = gun.stockAttachmentPoint;
						break;
				}

				// An attachment whose type has no mount point on this gun goes straight back to
				// the pool and is skipped.
				if (attachmentPoint == null) {
					ObjectPoolManager.DestroyPooled(attachment.gameObject);
					continue;
				}

				bool skip;
				// The new attachment is not yet parented, so only the gun's existing parts are
				// scanned. Default parts of the same type are hidden for later reuse, and
				// non-default ones, such as one added by an earlier id of the same type, go back
				// to the pool.
				foreach (GunAttachment prefabAttachment in gun.GetComponentsInChildren<GunAttachment>()) {
					skip = false;

					if (prefabAttachment.type == attachment.type) {
						foreach (GunAttachment defaultAttachment in gun.defaultAttachments) {
							if (prefabAttachment == defaultAttachment) {
								skip = true;
								break;
							}
						}

						if (!skip) {
							ObjectPoolManager.DestroyPooled (prefabAttachment.gameObject);
						} else {
							prefabAttachment.gameObject.SetActive (false);
						}
					}
				}

				attachment.transform.SetParent (attachmentPoint);
				attachment.transform.localScale = Vector3.one;
				attachment.transform.localRotation = Quaternion.identity;
				attachment.transform.localPosition = Vector3.zero;

				// Any silencing attachment switches to the silenced sound, and later attachments
				// cannot switch it back.
				if (attachment.doesSilence) {
					descriptor.shotSound = gun.fireSound_Silenced;
					descriptor.silenced = true;
				}
			}
		}

		gun.descriptor = descriptor;
        
		// Attachments come from their own prefabs, so the whole hierarchy is set to the layer the
		// gun had at Awake.
		Util.SetLayerRecursively(gun.gameObject, gun.defaultLayer);

		return gun;
	}
	#endregion
	#region Private Methods
        
    /// <summary>
    /// Attachments active at Awake count as defaults: Recycle keeps them, and CreateFromDescriptor
    /// hides them instead of pooling them.
    /// </summary>
    private void Awake () {
        this.defaultLayer = this.gameObject.layer;
		this.defaultAttachments = this.GetComponentsInChildren<GunAttachment> ();
	}

    public void PlayMenuMuzzle () {
        if (this.menuMuzzle != null) {
            this.menuMuzzle.Play ();
        }
    }

    public string Id () {
        return this.id;
    }

	public static Gun.GunDescriptor GenerateBonusDescriptor () {
		string gunId = PrefabFactory.Instance ().RandomBonusGunId ();
		Gun gun = PrefabFactory.Instance().CreateGunPrefab(gunId).GetComponent<Gun>();

		// Weights 7 and 3 give a 70% common and 30% uncommon roll; the temporary gun only supplies
		// the descriptor and is then destroyed.
		gun.Generate (Util.WeightedChoice<Rarity>(new float[] { 7, 3 }, new Rarity[] 
			{ Rarity.COMMON, Rarity.UNCOMMON }));

		Gun.GunDescriptor result = gun.descriptor;
		GameObject.Destroy (gun.gameObject);

		return result;
	}

	public void Generate (Rarity rarity) {
		int attachmentCount = 0;

		// pistol_1911 is never generated as common.
		if (string.Equals(id, "pistol_1911") && rarity == Rarity.COMMON) {
			rarity = Rarity.UNCOMMON;
		}

		switch(rarity) {
			case Rarity.COMMON:
				attachmentCount = 0;
				break;
			case Rarity.UNCOMMON:
				attachmentCount = 1;
				break;
			case Rarity.RARE:
				// RARE picks 2 attachments 80% of the time and 3 otherwise; any other rarity keeps
				// 0.
				attachmentCount = Util.WeightedChoice<int> (new float[]{ 0.8f, 0.2f }, new int[]{ 2, 3 });
				break;
		}
		List<string> attachments = new List<string> ();

		List<GunAttachment.Type> availableTypes = new List<GunAttachment.Type>();

		if (stockAttachmentPoint != null) {
			availableTypes.Add (GunAttachment.Type.STOCK);
		}
		if (opticAttachmentPoint != null) {
			availableTypes.Add (GunAttachment.Type.OPTIC);
		}
		if (magazineAttachmentPoint != null) {
			availableTypes.Add (GunAttachment.Type.MAGAZINE);
		}
		if (gripAttachmentPoint != null) {
			availableTypes.Add (GunAttachment.Type.GRIP);
		}
		if (muzzleAttachmentPoint != null) {
			availableTypes.Add (GunAttachment.Type.MUZZLE);
		}
			
		// Each mount type is tried at most once, whether or not an id was found, so a gun can end
		// up with fewer attachments than rolled. For example, a RARE roll of 3 on a gun with two
		// mount points gets at most 2.
		while (attachmentCount > 0 && availableTypes.Count > 0) {

			GunAttachment.Type attachmentType = availableTypes[UnityEngine.Random.Range(0, availableTypes.Count)];
			string attachment = PrefabFactory.Instance ().RandomAttachmentId (this.type, attachmentType, this.attachmentWhiteList, this.attachmentBlackList);

			if (!string.IsNullOrEmpty (attachment)) {
				attachments.Add (attachment);
				attachmentCount--;
			}
			availableTypes.Remove (attachmentType);
		}


		this.descriptor = new Gun.GunDescriptor ();

		this.descriptor.baseId = this.id;
		this.descriptor.rarity = rarity;
		this.descriptor.type = this.type;
		this.descriptor.bursts = bursts;
		this.descriptor.damageStat = this.baseDamageStat;
		this.descriptor.rateOfFireStat = this.baseRateOfFireStat;
		this.descriptor.accuracyStat = this.baseAccuracyStat;
		this.descriptor.capacity = this.baseCapacity;
		this.descriptor.attachmentIds = attachments.ToArray ();

		// Each attachment's modifiers are added to the base stats, and the derived values below
		// are then computed from the totals.
		foreach (string attachmentId in attachments) {
			GunAttachment attachment = PrefabFactory.Instance ().CreateAttachmentPrefab (attachmentId).GetComponent<GunAttachment> ();
			this.descriptor.damageStat += attachment.damageModifier;
			this.descriptor.rateOfFireStat += attachment.rateOfFireModifier;
			this.descriptor.accuracyStat += attachment.accuracyModifier;
			this.descriptor.capacity += attachment.capacityModifier;

			this.RigAttachment (attachment);
		}

		this.descriptor._actualPeriod = Gun.ActualPeriod (this.descriptor.rateOfFireStat, this.descriptor.type);
		this.descriptor._actualDamage = Gun.ActualDamage (this.descriptor.damageStat, this.descriptor.type , this.descriptor.bursts);
		this.descriptor._actualAngle = Gun.ActualAngle (this.descriptor.accuracyStat, this.descriptor.type);
		this.descriptor._actualRange = Gun.ActualRange (this.descriptor.type);

		string res = JsonUtility.ToJson (descriptor, true);
		if (!string.IsNullOrEmpty (res)) {
		}
	}
        
    private void RigAttachment(GunAttachment attachment) {
        Transform attachmentPoint = null;
        switch (attachment.type) {
            case GunAttachment.Type.GRIP:
                attachmentPoint = this.gripAttachmentPoint;
                break;
            case GunAttachment.Type.MAGAZINE:
                attachmentPoint = this.magazineAttachmentPoint;
                break;
            case GunAttachment.Type.MUZZLE:
                attachmentPoint = this.muzzleAttachmentPoint;
                break;
            case GunAttachment.Type.OPTIC:
                attachmentPoint = this.opticAttachmentPoint;
                break;
            case GunAttachment.Type.STOCK:
                attachmentPoint = this.stockAttachmentPoint;
                break;
        }

        if (attachmentPoint == null) {
            ObjectPoolManager.DestroyPooled(attachment.gameObject);
            return;
        }

        // Unlike in CreateFromDescriptor, every part of the same type is hidden, whether default
        // or not, and none is returned to the pool.
        foreach (GunAttachment prefabAttachment in this.GetComponentsInChildren<GunAttachment>()) {
            if (prefabAttachment.type == attachment.type) {
                prefabAttachment.gameObject.SetActive(false);
            }
        }

        attachment.transform.SetParent(attachmentPoint);
        attachment.transform.localScale = Vector3.one;
        attachment.transform.localRotation = Quaternion.identity;
        attachment.transform.localPosition = Vector3.zero;
    }

    public void Recycle () {
		bool skip;
        // Only non-default attachments go back to the pool on their own; defaults stay as children
        // and return with the gun.
        foreach(GunAttachment attachment in this.GetComponentsInChildren<GunAttachment>()) {
			skip = false;
			foreach (GunAttachment defaultAttachment in this.defaultAttachments) {
				if (attachment == defaultAttachment) {
					skip = true;
					break;
				}
			}

			if (!skip) {
            	ObjectPoolManager.DestroyPooled(attachment.gameObject);
			}
        }
        ObjectPoolManager.DestroyPooled(this.gameObject);
    }
	#endregion

	public bool IsDefaultAttachment (GunAttachment attachment) {
		foreach (GunAttachment defaultAttachment in this.defaultAttachments) {
			if (defaultAttachment == attachment) {
				return true;
			}
		}
		return false;
	}

	#region subtypes
	public enum Type
	{
		PISTOL,
		SMG,
		RIFLE,
		SHOTGUN
	}
	
	/// <summary>
	/// Serializable snapshot of a gun. The underscore fields cache the helpers' results and are
	/// plain fields, so they must be recomputed after any stat is edited.
	/// </summary>
	[System.Serializable]
	public class GunDescriptor {
		public string baseId;
		public Rarity rarity;
		public Gun.Type type;
		public int bursts;
		public float shotVolume = 0.5f;
		public float damageStat;
		public float rateOfFireStat;
		public float accuracyStat;
		public int capacity;
		public string[] attachmentIds;

		public GameSound shotSound;

		public float _actualDamage;
		public float _actualPeriod;
		public float _actualAngle;
		public float _actualRange;

		public int worldCounterpartId;
		public bool silenced;
		public bool isReward;
	}
	#endregion
}
