using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game lobby friends are invited to. A lobby id is 32 lowercase hex digits; the id is kept in
/// the prefs so the lobby can be rejoined after a restart. Invites are recorded here.
/// </summary>
public class LobbyManager : MonoBehaviour {
	private static LobbyManager instance;

	private string lobbyId = string.Empty;
	private readonly List<string> invitedFriendIds = new List<string>();

	public static LobbyManager Instance() {
		return instance;
	}

	private void Awake() {
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	public bool IsValidGameLobbyId(string id) {
		if (id == null || id.Length != 32) {
			return false;
		}
		foreach (char c in id) {
			if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'))) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Opens a lobby on the first invite and records the friend as invited to it.
	/// </summary>
	public void InviteFriend(string friendId) {
		if (!IsValidGameLobbyId(lobbyId)) {
			lobbyId = System.Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString("lobbyId", lobbyId);
			invitedFriendIds.Clear();
		}
		if (!invitedFriendIds.Contains(friendId)) {
			invitedFriendIds.Add(friendId);
		}
	}

	/// <summary>
	/// Returns to the lobby stored from an earlier session, if there is one.
	/// </summary>
	public void TryRejoin() {
		string storedId = PlayerPrefs.GetString("lobbyId", string.Empty);
		if (lobbyId != storedId && IsValidGameLobbyId(storedId)) {
			lobbyId = storedId;
			invitedFriendIds.Clear();
		}
	}
}
