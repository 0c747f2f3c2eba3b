using System.Collections;
using UnityEngine;

/// <summary>
/// A bot. The master creates and owns it; its name travels with the instantiation data. Once it
/// has its team (at once in SOLO, where there are no teams) the master places it near a human
/// teammate, or near its team's spawn basis.
/// </summary>
public class AIPlayer : NetworkedPlayer {
	public string fakeName = string.Empty;

	private AIController controller;

	/// <summary>
	/// Set for a bot added after the match started: it spawns as soon as it is placed.
	/// </summary>
	private bool spawnWhenPlaced;

	public static AIPlayer Create(bool start) {
		if (!PhotonNetwork.isMasterClient) {
			return null;
		}
		string botName = GameController.RandomName(true);
		Vector2 normalized;
		Vector3 position = Arena.Current().NormalizedPositionToWalkablePosition(new Vector2(Random.value, Random.value), out normalized, true);
		AIPlayer aiPlayer = PhotonNetwork.InstantiateSceneObject("Prefabs/AIPlayer", position, Quaternion.identity, 0, new object[] { botName }).GetComponent<AIPlayer>();
		aiPlayer.fakeName = botName;
		// Counted at once, so the next bot made before this one starts gets the next name.
		MatchManager.Instance().AddNetworkedPlayer(aiPlayer);
		aiPlayer.spawnWhenPlaced = start;
		return aiPlayer;
	}

	protected override void Awake() {
		base.Awake();
		controller = GetComponent<AIController>();
	}

	protected override void Start() {
		if (string.IsNullOrEmpty(fakeName)) {
			fakeName = (string)photonView.instantiationData[0];
		}
		base.Start();

		if (PhotonNetwork.isMasterClient) {
			// Team modes list a bot when it gets its team; SOLO has no teams, so it lists itself.
			if (MatchManager.Instance().gameType == GameType.SOLO) {
				MatchManager.Instance().photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, 0, PhotonNetwork.masterClient, AiPhotonViewId(), 0, 0, 0);
			}
			controller.Run(PlaceWhenTeamed());
		}
	}

	private IEnumerator PlaceWhenTeamed() {
		while (!HasTeam() && MatchManager.Instance().gameType != GameType.SOLO) {
			yield return null;
		}
		MatchManager.Instance().PlaceAINearHumanTeammate(this);
		if (spawnWhenPlaced) {
			photonView.RPC("DoSpawn", PhotonNetwork.masterClient);
		}
	}

	/// <summary>
	/// A random head and starter clothes.
	/// </summary>
	protected override string SpawnHeadId() {
		return PrefabFactory.Instance().RandomHeadPrefabId();
	}

	protected override string[] SpawnClothingIds() {
		PrefabFactory factory = PrefabFactory.Instance();
		return new string[] { factory.RandomStarterHatId(), factory.RandomStarterShirtId(), factory.RandomStarterPantsId(), factory.RandomStarterShoeId() };
	}

	/// <summary>
	/// Sent when there are more players than the room holds. The bot leaves the match at once
	/// (inactive, so it is not found again) and the master drops it from the scoreboard.
	/// </summary>
	[PunRPC]
	protected void Remove() {
		gameObject.SetActive(false);
		MatchManager.Instance().RemoveNetworkedPlayer(this);
		if (PhotonNetwork.isMasterClient) {
			MatchManager.Instance().OnAILeft(this);
			PhotonNetwork.Destroy(gameObject);
		}
	}
}
