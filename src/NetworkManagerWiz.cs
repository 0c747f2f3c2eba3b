using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;

/// <summary>
/// Photon connection, matchmaking and friends. The game starts offline (matches against bots in a
/// local room); going online connects to Photon. Joining creates or joins a room with the "map"
/// and "gameType" properties the match reads, and the arena scene loads once in the room. Friends
/// learn each other's status through Photon Chat.
/// </summary>
public class NetworkManagerWiz : MonoBehaviour, IChatClientListener {
	public const string GameVersion = "1.0";

	private static NetworkManagerWiz instance;

	[SerializeField]
	private byte maxPlayers = 16;
	[SerializeField]
	private string chatAppId = string.Empty;

	private readonly List<FriendStatus> friends = new List<FriendStatus>();

	private ChatClient chat;

	/// <summary>
	/// A join asked for while the online connection was still being made.
	/// </summary>
	private System.Action pendingJoin;
	/// <summary>
	/// The scene the next joined room loads.
	/// </summary>
	private string matchScene = "Arena";

	/// <summary>
	/// What a friend's client publishes: whether it is online, in a game lobby or in a match, and
	/// its version.
	/// </summary>
	[System.Serializable]
	public class FriendStatus {
		public string displayName;
		public string friendId;
		public bool isOnline;
		public string lobbyId;
		public string roomName;
		public int playersLeft;
		public string version;

		public bool InGameLobby() {
			return !string.IsNullOrEmpty(lobbyId);
		}

		public bool Ingame() {
			return !string.IsNullOrEmpty(roomName);
		}

		public bool VersionMatch() {
			return version == GameVersion;
		}
	}

	public static NetworkManagerWiz Instance() {
		return instance;
	}

	/// <summary>
	/// The friends kept in the prefs are read back.
	/// </summary>
	private void Awake() {
		DontDestroyOnLoad(gameObject);
		instance = this;
		EnterOfflineMode(false);
		foreach (string friend in JsonUtility.FromJson<GameController.DBRestoreResponse.ProfileItem.StringSet>("{\"SS\":" + PlayerPrefs.GetString("friendsList", "[]") + "}").SS) {
			AddFriend(friend, null);
		}
	}

	/// <summary>
	/// The profile has its friend id by now: it is the chat user friends follow.
	/// </summary>
	private void Start() {
		chat = new ChatClient(this);
		chat.Connect(chatAppId, GameVersion, new AuthenticationValues(PlayerPrefs.GetString("friendId")));
	}

	public static bool IsInOfflineMode() {
		return PhotonNetwork.offlineMode;
	}

	/// <summary>
	/// With leaveRoom, a room still joined is left first.
	/// </summary>
	public void EnterOfflineMode(bool leaveRoom) {
		if (leaveRoom && PhotonNetwork.inRoom) {
			PhotonNetwork.LeaveRoom();
		}
		pendingJoin = null;
		PhotonNetwork.offlineMode = true;
	}

	public void ExitOfflineMode() {
		PhotonNetwork.offlineMode = false;
		PhotonNetwork.ConnectUsingSettings(GameVersion);
	}

	/// <summary>
	/// Joins a random open room of the selected game type, or makes one when none is found. A
	/// private game skips the search and makes a room that is not listed.
	/// </summary>
	public void JoinRandomGame(bool privateGame, MatchmakingMode mode) {
		SetParty(string.Empty, 1);
		if (privateGame || IsInOfflineMode()) {
			CreateRoom(RandomRoomName(), privateGame);
		} else {
			WhenConnected(() => PhotonNetwork.JoinRandomRoom(RoomProperties(), maxPlayers, mode, TypedLobby.Default, null));
		}
	}

	/// <summary>
	/// The tutorial is played alone in a private offline room, in its own scene.
	/// </summary>
	public void JoinTutorial() {
		EnterOfflineMode(false);
		matchScene = "Tutorial";
		JoinRandomGame(true, MatchmakingMode.FillRoom);
	}

	/// <summary>
	/// An empty name joins a random game. A friend game is played as a party of two (the inviter
	/// and the invited), kept in one team.
	/// </summary>
	public void JoinGame(string roomName, bool privateGame, bool friendGame) {
		if (string.IsNullOrEmpty(roomName)) {
			JoinRandomGame(privateGame, MatchmakingMode.FillRoom);
			return;
		}
		SetParty(friendGame ? roomName : string.Empty, friendGame ? 2 : 1);
		if (IsInOfflineMode()) {
			CreateRoom(roomName, privateGame);
		} else {
			WhenConnected(() => PhotonNetwork.JoinRoom(roomName));
		}
	}

	/// <summary>
	/// Republishes the local status; null means the current state.
	/// </summary>
	public void UpdateStatus(FriendStatus status) {
		if (status == null) {
			status = new FriendStatus();
			status.displayName = PlayerPrefs.GetString("playerName");
			status.friendId = PlayerPrefs.GetString("friendId");
			status.isOnline = !IsInOfflineMode();
			status.lobbyId = LobbyManager.Instance().LobbyId();
			status.roomName = PhotonNetwork.room != null ? PhotonNetwork.room.Name : string.Empty;
			status.playersLeft = MatchManager.PlayersLeft();
			status.version = GameVersion;
		}
		// Friends receive it as JSON of a FriendStatus.
		chat.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
	}

	/// <summary>
	/// One friend as stored in the friends list: "friendId:displayName".
	/// </summary>
	public static string MarshalFriend(string friendId, string displayName) {
		return friendId + ":" + displayName;
	}

	/// <summary>
	/// The friends with the statuses they have published.
	/// </summary>
	public List<FriendStatus> Friends() {
		chat.AddFriends(friends.ConvertAll(f => f.friendId).ToArray());
		chat.Service();
		return friends;
	}

	/// <summary>
	/// The friends as a JSON array of marshalled friends; "[]" when there are none.
	/// </summary>
	public string FriendsListMarshalled() {
		List<string> items = new List<string>();
		foreach (FriendStatus friend in friends) {
			items.Add("\"" + MarshalFriend(friend.friendId, friend.displayName).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
		}
		return "[" + string.Join(",", items.ToArray()) + "]";
	}

	/// <summary>
	/// Adds a marshalled friend (a known id gets the new name) and keeps the friends in the prefs;
	/// onAdded, when given, receives the entry. A plain id is a friend shown under that id.
	/// </summary>
	public void AddFriend(string marshalledFriendInfo, System.Action<FriendStatus> onAdded) {
		int split = marshalledFriendInfo.IndexOf(':');
		string friendId = split >= 0 ? marshalledFriendInfo.Substring(0, split) : marshalledFriendInfo;
		string displayName = split >= 0 ? marshalledFriendInfo.Substring(split + 1) : marshalledFriendInfo;
		if (string.IsNullOrEmpty(friendId)) {
			return;
		}
		FriendStatus friend = friends.Find(f => f.friendId == friendId);
		if (friend == null) {
			friend = new FriendStatus();
			friend.friendId = friendId;
			friends.Add(friend);
		}
		friend.displayName = displayName;
		PlayerPrefs.SetString("friendsList", FriendsListMarshalled());
		if (onAdded != null) {
			onAdded(friend);
		}
	}

	private void SetParty(string partyId, int partySize) {
		PhotonNetwork.playerName = PlayerPrefs.GetString("playerName");
		Hashtable properties = new Hashtable();
		properties["partyId"] = partyId;
		properties["partySize"] = partySize;
		PhotonNetwork.player.SetCustomProperties(properties);
	}

	private Hashtable RoomProperties() {
		Hashtable properties = new Hashtable();
		properties["map"] = (int)Level.ARENA;
		properties["gameType"] = GameController.SelectedGameType;
		return properties;
	}

	private void CreateRoom(string roomName, bool privateGame) {
		RoomOptions options = new RoomOptions();
		options.MaxPlayers = maxPlayers;
		options.IsOpen = true;
		options.IsVisible = !privateGame;
		options.CustomRoomProperties = RoomProperties();
		options.CustomRoomPropertiesForLobby = new string[] { "map", "gameType" };
		PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
	}

	/// <summary>
	/// Room names are 8 letters and digits; their last 5 are shown as the game code.
	/// </summary>
	private static string RandomRoomName() {
		const string symbols = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		char[] roomName = new char[8];
		for (int i = 0; i < roomName.Length; i++) {
			roomName[i] = symbols[Random.Range(0, symbols.Length)];
		}
		return new string(roomName);
	}

	private void WhenConnected(System.Action join) {
		if (PhotonNetwork.connected) {
			join();
		} else {
			pendingJoin = join;
		}
	}

	#region Photon callbacks
	/// <summary>
	/// A friend's published status replaces what was known of it; the name stays the one stored.
	/// </summary>
	public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {
		int index = friends.FindIndex(f => f.friendId == user);
		if (index >= 0 && gotMessage) {
			FriendStatus published = JsonUtility.FromJson<FriendStatus>((string)message);
			published.friendId = user;
			published.displayName = friends[index].displayName;
			friends[index] = published;
		}
	}

	private void OnConnectedToMaster() {
		if (pendingJoin != null) {
			System.Action join = pendingJoin;
			pendingJoin = null;
			join();
		}
	}

	private void OnPhotonRandomJoinFailed(object[] codeAndMessage) {
		CreateRoom(RandomRoomName(), false);
	}

	/// <summary>
	/// A room joined by name that nobody has set up yet gets this game's settings from its master.
	/// </summary>
	private void OnJoinedRoom() {
		if (PhotonNetwork.isMasterClient && !PhotonNetwork.room.CustomProperties.ContainsKey("map")) {
			PhotonNetwork.room.MaxPlayers = maxPlayers;
			PhotonNetwork.room.SetCustomProperties(RoomProperties());
		}
		UpdateStatus(null);
		Application.LoadLevel(matchScene);
		matchScene = "Arena";
	}
	#endregion
}
