using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps a collider to the player it belongs to. Players register their colliders when they start
/// and remove them when destroyed.
/// </summary>
public class ColliderDictionaryManager {
	private static ColliderDictionaryManager instance;

	private readonly Dictionary<Collider, NetworkedPlayer> players = new Dictionary<Collider, NetworkedPlayer>();

	public static ColliderDictionaryManager Instance {
		get {
			if (instance == null) {
				instance = new ColliderDictionaryManager();
			}
			return instance;
		}
	}

	public void Register(Collider collider, NetworkedPlayer player) {
		players[collider] = player;
	}

	public void Deregister(Collider collider) {
		players.Remove(collider);
	}

	/// <summary>
	/// False, with player null, for a collider that belongs to no live player.
	/// </summary>
	public bool TryGet(Collider collider, out NetworkedPlayer player) {
		if (collider != null && players.TryGetValue(collider, out player) && player != null) {
			return true;
		}
		player = null;
		return false;
	}
}
