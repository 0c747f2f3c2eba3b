using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A soldier in the match, human or bot (AIPlayer). It keeps its team, spawn position, health
/// (0..maxHealth) and its health-pack and grenade inventories; for the local human it drives the
/// HUD slots through UIManager. The owner (the master for bots) decides; RPCs tell every client.
/// </summary>
public class NetworkedPlayer : Photon.PunBehaviour {
	/// <summary>
	/// How a player died; sent to MatchManager.ReportKill as an int.
	/// </summary>
	public enum DeathReport {
		GUN,
		ZIP,
		SLIP,
		RUBBER,
		BOUNDS
	}

	/// <summary>
	/// The local human, or null.
	/// </summary>
	public static NetworkedPlayer myPlayer;
	/// <summary>
	/// The player the local view follows: the local human while alive, then a living teammate.
	/// </summary>
	public static NetworkedPlayer observerPlayer;

	/// <summary>
	/// Copies of the local human's gear, kept after the player object is gone.
	/// </summary>
	public static Clothing.ClothingComboDescriptor[] myClothingDescriptors;
	public static Gun.GunDescriptor[] myGunDescriptors;

	private static readonly Color[] teammateColors = new Color[] { Color.cyan, Color.yellow, Color.green };

	public bool hasSpawned;
	public int teamId = -1;
	public Vector3 nextSpawnPosition;

	public float health = 1.0f;
	public float healthTarget = 1.0f;
	public float maxHealth = 1.0f;

	[SerializeField]
	private int healthPackCapacity = 3;
	[SerializeField]
	private int grenadeCapacity = 3;
	/// <summary>
	/// Health one pack restores, reached at healRate per second.
	/// </summary>
	[SerializeField]
	private float healAmount = 0.5f;
	[SerializeField]
	private float healRate = 0.25f;
	/// <summary>
	/// One slot per armor kind that can be worn (backpack, shoes, leg armor, mask, head armor,
	/// body armor).
	/// </summary>
	[SerializeField]
	private int armorSlots = 6;

	private int healthPacks;
	private int grenades;

	private Clothing.ClothingComboDescriptor[] clothingDescriptors;
	private Gun.GunDescriptor[] gunDescriptors;

	private Body body;

	private readonly List<HealthPickup> healthPickupsInRange = new List<HealthPickup>();
	private readonly List<GrenadePickup> grenadePickupsInRange = new List<GrenadePickup>();

	/// <summary>
	/// The last enemy reported attacking a teammate, and the last one a teammate went for.
	/// </summary>
	protected NetworkedPlayer teammateAttacker;
	protected NetworkedPlayer teammateTarget;

	protected virtual void Awake() {
		nextSpawnPosition = transform.position;
		clothingDescriptors = new Clothing.ClothingComboDescriptor[armorSlots];
		gunDescriptors = new Gun.GunDescriptor[] { Gun.DefaultDescriptor() };
	}

	protected virtual void Start() {
		MatchManager.Instance().AddNetworkedPlayer(this);
		foreach (Collider c in GetComponentsInChildren<Collider>()) {
			ColliderDictionaryManager.Instance.Register(c, this);
		}

		if (photonView.isMine && !(this is AIPlayer)) {
			myPlayer = this;
			observerPlayer = this;
			myClothingDescriptors = (Clothing.ClothingComboDescriptor[])clothingDescriptors.Clone();
			myGunDescriptors = (Gun.GunDescriptor[])gunDescriptors.Clone();
			// Everyone learns where the human starts, so the master can place bot teammates near it.
			SetSpawnPosition(transform.position);
		}
	}

	protected virtual void Update() {
		if (health > 0.0f && health < healthTarget) {
			health += healRate * Time.deltaTime;
			if (health > healthTarget) {
				health = healthTarget;
			}
		}

		if (photonView.isMine && hasSpawned && IsAlive() && Arena.Current() != null) {
			Vector2 onMap = Arena.Current().WorldPositionToNormalizedPosition(transform.position);
			if (onMap.x < 0.0f || onMap.x > 1.0f || onMap.y < 0.0f || onMap.y > 1.0f) {
				Die(null, DeathReport.BOUNDS);
			}
		}
	}

	protected virtual void OnDestroy() {
		MatchManager matchManager = MatchManager.Instance();
		if (matchManager != null) {
			matchManager.RemoveNetworkedPlayer(this);
		}
		foreach (Collider c in GetComponentsInChildren<Collider>()) {
			ColliderDictionaryManager.Instance.Deregister(c);
		}
		if (myPlayer == this) {
			myPlayer = null;
		}
		if (observerPlayer == this) {
			observerPlayer = null;
		}
	}

	public static bool TryGetFromPhotonView(PhotonView pv, out NetworkedPlayer np) {
		np = pv != null ? pv.GetComponent<NetworkedPlayer>() : null;
		return np != null;
	}

	/// <summary>
	/// Scoreboard key: -1 for humans, the view id for bots.
	/// </summary>
	public int AiPhotonViewId() {
		return this is AIPlayer ? photonView.viewID : -1;
	}

	public bool IsTeammate(NetworkedPlayer other) {
		return other != null && (other == this || (teamId >= 0 && other.teamId == teamId));
	}

	public bool IsAlive() {
		return health > 0.0f;
	}

	public bool HasTeam() {
		return teamId >= 0;
	}

	public Body GetBody() {
		return body;
	}

	public void SetSpawnPosition(Vector3 position) {
		photonView.RPC("UpdateSpawnPosition", PhotonTargets.All, position);
	}

	public virtual void InformOfAttackedTeammate(NetworkedPlayer attacker) {
		teammateAttacker = attacker;
	}

	public virtual void InformOfAttackingTeammate(NetworkedPlayer target) {
		teammateTarget = target;
	}

	public Clothing.ClothingComboDescriptor[] ClothingDescriptors() {
		return clothingDescriptors;
	}

	public Gun.GunDescriptor[] GunDescriptors() {
		return gunDescriptors;
	}

	public bool HasHealthPackSpace() {
		return healthPacks < healthPackCapacity;
	}

	public bool HasGrenadeSpace() {
		return grenades < grenadeCapacity;
	}

	/// <summary>
	/// Spends a pack to heal toward full; not while dead, at full health or without packs.
	/// </summary>
	public bool UseHealth() {
		if (!IsAlive() || healthPacks <= 0 || healthTarget >= maxHealth) {
			return false;
		}
		photonView.RPC("Heal", PhotonTargets.All, healAmount);
		return true;
	}

	/// <summary>
	/// Spends a grenade (the throw itself belongs to the combat code).
	/// </summary>
	public bool UseGrenade() {
		if (!IsAlive() || grenades <= 0) {
			return false;
		}
		grenades--;
		if (this == myPlayer) {
			UIManager.Instance().grenadeSlot.Populate(grenades);
		}
		return true;
	}

	public void RegisterHealthPickupForComparison(HealthPickup pickup) {
		if (!healthPickupsInRange.Contains(pickup)) {
			healthPickupsInRange.Add(pickup);
		}
		CompareHealthPickup();
	}

	public void DeregisterHealthPickupForComparison(HealthPickup pickup) {
		healthPickupsInRange.Remove(pickup);
		CompareHealthPickup();
	}

	public void RegisterGrenadePickupForComparison(GrenadePickup pickup) {
		if (!grenadePickupsInRange.Contains(pickup)) {
			grenadePickupsInRange.Add(pickup);
		}
		CompareGrenadePickup();
	}

	public void DeregisterGrenadePickupForComparison(GrenadePickup pickup) {
		grenadePickupsInRange.Remove(pickup);
		CompareGrenadePickup();
	}

	/// <summary>
	/// The owner (the master for a bot) reports its death: everyone marks it dead, the master
	/// counts the death, takes the player off the scoreboard and credits the killer (none for a
	/// death out of bounds, which gets its own line). The local human then waits for its team.
	/// </summary>
	public void Die(NetworkedPlayer killer, DeathReport how) {
		if (!IsAlive()) {
			return;
		}
		photonView.RPC("Died", PhotonTargets.All);

		PhotonView matchView = MatchManager.Instance().photonView;
		PhotonPlayer me = ScoreboardPlayer();
		matchView.RPC("ReportDeath", PhotonTargets.MasterClient, me, AiPhotonViewId());
		if (how == DeathReport.BOUNDS) {
			matchView.RPC("ReportBoundsDeath", PhotonTargets.All, me, AiPhotonViewId());
			killer = null;
		}
		matchView.RPC("ReportKill", PhotonTargets.All,
			killer != null ? killer.ScoreboardPlayer() : null,
			killer != null ? killer.AiPhotonViewId() : -1,
			me,
			AiPhotonViewId(),
			(int)how);
	}

	/// <summary>
	/// Bots are listed under the master client.
	/// </summary>
	private PhotonPlayer ScoreboardPlayer() {
		return this is AIPlayer ? PhotonNetwork.masterClient : photonView.owner;
	}

	/// <summary>
	/// What the player wears when it spawns: the profile's choices for the human.
	/// </summary>
	protected virtual string SpawnHeadId() {
		return Head.SelectedHeadId();
	}

	protected virtual string[] SpawnClothingIds() {
		return new string[] {
			Clothing.SelectedClothingId(Clothing.Type.HAT),
			Clothing.SelectedClothingId(Clothing.Type.MASK),
			Clothing.SelectedClothingId(Clothing.Type.SHIRT),
			Clothing.SelectedClothingId(Clothing.Type.PANTS),
			Clothing.SelectedClothingId(Clothing.Type.SHOES)
		};
	}

	private void CompareHealthPickup() {
		if (this == myPlayer) {
			UIManager.Instance().healthSlot.SetComparison(healthPickupsInRange.Count > 0 ? healthPickupsInRange[healthPickupsInRange.Count - 1] : null);
		}
	}

	private void CompareGrenadePickup() {
		if (this == myPlayer) {
			UIManager.Instance().grenadeSlot.SetComparison(grenadePickupsInRange.Count > 0 ? grenadePickupsInRange[grenadePickupsInRange.Count - 1] : null);
		}
	}

	/// <summary>
	/// A pickup that was given is hidden on every client.
	/// </summary>
	private static void HidePickup(int pickupViewId) {
		PhotonView pickupView = PhotonView.Find(pickupViewId);
		if (pickupView != null) {
			pickupView.GetComponent<WorldPickup>().isHidden = true;
		}
	}

	private void ShowPickupIndicator(AmmoPickupUI.IndicatorType type) {
		if (GameCamera.Instance() != null) {
			PrefabFactory.Instance().CreatePickupUI(type, 1, transform.position + Vector3.up);
		}
	}

	/// <summary>
	/// Numbers and colours the name tags of the local human's teammates.
	/// </summary>
	private void MarkTeammates() {
		if (myPlayer == null || !myPlayer.HasTeam()) {
			return;
		}
		int number = 1;
		foreach (NetworkedPlayer np in MatchManager.Instance().NetworkedPlayers()) {
			if (np == null || np == myPlayer || !np.IsTeammate(myPlayer)) {
				continue;
			}
			HealthBar bar = np.GetComponentInChildren<HealthBar>();
			if (bar != null) {
				bar.MarkAsTeamMember(number, teammateColors[(number - 1) % teammateColors.Length]);
			}
			number++;
		}
	}

	private void BuildBody(string headId, string[] clothingIds) {
		Head head = Head.Create(headId);
		body = Body.Create(head.male);
		body.transform.SetParent(transform);
		body.transform.localScale = Vector3.one;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.identity;
		body.RigHead(head);
		body.RigAimUpPivot();
		foreach (string id in clothingIds) {
			if (!string.IsNullOrEmpty(id)) {
				body.RigClothing(PrefabFactory.Instance().CreateClothingPrefab(id).GetComponent<Clothing>(), true, false);
			}
		}
		body.RigGun(Gun.CreateFromDescriptor(gunDescriptors[0]));
	}

	private void TriggerBodyAnimation(string trigger) {
		if (body == null) {
			return;
		}
		Animator animator = body.GetComponentInChildren<Animator>();
		if (animator != null) {
			animator.SetTrigger(trigger);
		}
	}

	#region RPCs
	[PunRPC]
	protected void AssignTeam(int teamId) {
		this.teamId = teamId;
		MarkTeammates();
	}

	[PunRPC]
	protected void UpdateSpawnPosition(Vector3 position) {
		nextSpawnPosition = position;
		if (!(this is AIPlayer)) {
			MatchManager.Instance().InformAIsOfSpawnChange(this);
		}
	}

	/// <summary>
	/// Sent to the owner (the master for bots), which tells everyone where and as what it spawns.
	/// </summary>
	[PunRPC]
	protected void DoSpawn() {
		photonView.RPC("Spawn", PhotonTargets.All, nextSpawnPosition, SpawnHeadId(), SpawnClothingIds());
	}

	[PunRPC]
	protected void Spawn(Vector3 position, string headId, string[] clothingIds) {
		transform.position = position;
		health = maxHealth;
		healthTarget = maxHealth;
		hasSpawned = true;
		if (body == null) {
			BuildBody(headId, clothingIds);
		}
	}

	[PunRPC]
	protected void Died() {
		health = 0.0f;
		healthTarget = 0.0f;
		if (body != null) {
			PrefabFactory.Instance().CreateRagdoll().transform.position = transform.position;
			body.gameObject.SetActive(false);
		}

		List<NetworkedPlayer> team = MatchManager.Instance().NetworkedPlayers().FindAll(np => np != null && np.IsTeammate(this));
		// The dead no longer count among the remaining teams.
		MatchManager.Instance().RemoveNetworkedPlayer(this);
		if (observerPlayer == this) {
			NetworkedPlayer living = team.Find(np => np.IsAlive());
			if (living != null) {
				observerPlayer = living;
			}
		}
		if (this == myPlayer) {
			if (MatchManager.Instance().gameType == GameType.SOLO) {
				StartCoroutine(PopulateSoloResults());
			}
			MatchManager.Instance().WaitForTeamToDie(team);
		}
		List<NetworkedPlayer> alive = MatchManager.Instance().NetworkedPlayers().FindAll(np => np != null && np.IsAlive());
		if (alive.Exists(np => np.IsTeammate(myPlayer)) && alive.TrueForAll(np => np.IsTeammate(myPlayer))) {
			MatchManager.Instance().StartCoroutine(EndWonMatch());
		}
	}

	/// <summary>
	/// The local team is the last one standing: after the team path's wait, its match ends with rank 1.
	/// </summary>
	private static IEnumerator EndWonMatch() {
		yield return new WaitForSeconds(1.0f);
		MatchManager match = MatchManager.Instance();
		yield return match.EndWithResults(1, match.gameType == GameType.SOLO ? match.TotalPlayers() : match.TotalTeams());
	}

	/// <summary>
	/// Solo has no teams to count: the rank is one more than the players left on the scoreboard. The
	/// results fill when the team path fills them, after its first wait, and so before it does.
	/// </summary>
	private IEnumerator PopulateSoloResults() {
		yield return new WaitForSeconds(1.0f);
		MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers() + 1, MatchManager.Instance().TotalPlayers());
	}

	[PunRPC]
	protected void Heal(float amount) {
		healthPacks--;
		healthTarget = Mathf.Min(maxHealth, healthTarget + amount);
		if (this == myPlayer) {
			UIManager.Instance().healthSlot.Populate(healthPacks);
		}
	}

	/// <summary>
	/// Sent by the master to everyone: the pickup is taken (hidden everywhere) and added.
	/// </summary>
	[PunRPC]
	protected void GiveHealthPickup(int pickupViewId) {
		HidePickup(pickupViewId);
		if (healthPacks < healthPackCapacity) {
			healthPacks++;
		}
		if (this == myPlayer) {
			UIManager.Instance().healthSlot.Populate(healthPacks);
			ShowPickupIndicator(AmmoPickupUI.IndicatorType.HEALTH);
		}
	}

	[PunRPC]
	protected void GiveGrenadePickup(int pickupViewId) {
		HidePickup(pickupViewId);
		if (grenades < grenadeCapacity) {
			grenades++;
		}
		if (this == myPlayer) {
			UIManager.Instance().grenadeSlot.Populate(grenades);
			ShowPickupIndicator(AmmoPickupUI.IndicatorType.GRENADE);
		}
	}

	[PunRPC]
	protected void PickupGunAnim() {
		TriggerBodyAnimation("PickupGun");
	}

	[PunRPC]
	protected void PickupOtherAnim() {
		TriggerBodyAnimation("PickupOther");
	}
	#endregion
}
