using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map being played. Normalized positions run from 0 to 1 across the ground between minCorner
/// and maxCorner (x and z). The master drops the loot; each pickup is placed where its drop was
/// chosen when it registers.
/// </summary>
public class Arena : MonoBehaviour {
	private static Arena current;

	public LootArea[] lootAreas = new LootArea[0];

	[SerializeField]
	private Vector3 minCorner = new Vector3(-50.0f, 0.0f, -50.0f);
	[SerializeField]
	private Vector3 maxCorner = new Vector3(50.0f, 0.0f, 50.0f);

	private readonly List<WorldPickup> pickups = new List<WorldPickup>();

	/// <summary>
	/// Where the pickup being created goes. Creating a pickup runs its SetUp, and so the
	/// registration, at once on the master.
	/// </summary>
	private Vector3? nextLootPosition;

	public static Arena Current() {
		return current;
	}

	private void Awake() {
		current = this;
	}

	/// <summary>
	/// Starts the wind once the menu music has faded and brings the local player into the match at
	/// a random spot.
	/// </summary>
	public void Initialize() {
		StartCoroutine(StartWindAfterFade());
		Vector2 normalized;
		Vector3 start = NormalizedPositionToWalkablePosition(new Vector2(Random.value, Random.value), out normalized, true);
		PhotonNetwork.Instantiate("Prefabs/Player", start, Quaternion.identity, 0, null);
	}

	/// <summary>
	/// The menus closed with the match start fade the menu music out (0.3 at 1 a second), and
	/// starting the wind cancels that fade.
	/// </summary>
	private IEnumerator StartWindAfterFade() {
		yield return new WaitForSeconds(0.3f);
		SoundManager.PlayWindLoop();
	}

	/// <summary>
	/// Not clamped: a position off the map gives values outside 0..1.
	/// </summary>
	public Vector2 WorldPositionToNormalizedPosition(Vector3 worldPos) {
		return new Vector2((worldPos.x - minCorner.x) / (maxCorner.x - minCorner.x), (worldPos.z - minCorner.z) / (maxCorner.z - minCorner.z));
	}

	/// <summary>
	/// The ground point at the normalized position; with keepInside the position is first brought
	/// onto the map, and adjustedNormalized is the position used.
	/// </summary>
	public Vector3 NormalizedPositionToWalkablePosition(Vector2 normalized, out Vector2 adjustedNormalized, bool keepInside) {
		adjustedNormalized = keepInside ? new Vector2(Mathf.Clamp01(normalized.x), Mathf.Clamp01(normalized.y)) : normalized;
		return new Vector3(Mathf.LerpUnclamped(minCorner.x, maxCorner.x, adjustedNormalized.x), minCorner.y, Mathf.LerpUnclamped(minCorner.z, maxCorner.z, adjustedNormalized.y));
	}

	public void SpawnAreaLoot(int lootAreaIndex) {
		DropLoot(lootAreas[lootAreaIndex].RandomPosition());
	}

	public void SpawnExtraLoot() {
		Vector2 normalized;
		DropLoot(NormalizedPositionToWalkablePosition(new Vector2(Random.value, Random.value), out normalized, true));
	}

	public void RegisterHealthPickup(HealthPickup pickup) {
		Register(pickup);
	}

	public void RegisterGrenadePickup(GrenadePickup pickup) {
		Register(pickup);
	}

	/// <summary>
	/// One pickup per drop, health or grenade at even odds.
	/// </summary>
	private void DropLoot(Vector3 position) {
		nextLootPosition = position;
		if (Random.value < 0.5f) {
			HealthPickup.Create();
		} else {
			GrenadePickup.Create();
		}
		nextLootPosition = null;
	}

	/// <summary>
	/// SetUp can be replayed (late joiners, recovery); a pickup already registered keeps its place.
	/// </summary>
	private void Register(WorldPickup pickup) {
		if (pickups.Contains(pickup)) {
			return;
		}
		pickups.Add(pickup);
		if (nextLootPosition.HasValue) {
			pickup.transform.position = nextLootPosition.Value;
		}
	}
}
