using UnityEngine;

/// <summary>
/// The game lobby friends are invited to. A lobby id is 32 lowercase hex digits; the id is kept in
/// the prefs so the lobby can be rejoined after a restart.
/// </summary>
public class LobbyManager : MonoBehaviour {
	private static LobbyManager instance;

	private string lobbyId = string.Empty;

	public static LobbyManager Instance() {
		return instance;
	}

	private void Awake() {
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	public string LobbyId() {
		return lobbyId;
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
	/// Opens a lobby on the first invite and republishes the player's status with it.
	/// </summary>
	public void InviteFriend(string friendId) {
		if (!IsValidGameLobbyId(lobbyId)) {
			lobbyId = System.Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString("lobbyId", lobbyId);
		}
		NetworkManagerWiz.Instance().UpdateStatus(null);
	}

	/// <summary>
	/// Returns to the lobby stored from an earlier session, if there is one.
	/// </summary>
	public void TryRejoin() {
		string storedId = PlayerPrefs.GetString("lobbyId", string.Empty);
		if (lobbyId != storedId && IsValidGameLobbyId(storedId)) {
			lobbyId = storedId;
		}
	}
}
