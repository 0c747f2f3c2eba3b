// Stands in for PUN classic's PhotonNetwork: an in-process room (no server), with hooks for simulated remote players.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class PhotonNetwork
{
    /// <summary>An RPC as a simulated remote player would have received it.</summary>
    public class SentRpc
    {
        public int viewID;
        public string methodName;
        public object[] args;
    }

    private static bool offline;
    private static PhotonPlayer master;
    private static List<PhotonPlayer> players;
    private static int nextActor;
    private static int roomCount;
    private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    private static readonly Dictionary<int, object[]> viewData = new Dictionary<int, object[]>();
    private static readonly Dictionary<int, int> lastViewId = new Dictionary<int, int>();
    private static readonly List<GameObject> instantiated = new List<GameObject>();

    static PhotonNetwork()
    {
        EngineHost.onReset += Clear;
        Clear();
    }

    private static void Clear()
    {
        offline = false;
        connected = false;
        room = null;
        master = null;
        player = new PhotonPlayer(1, true, "");
        players = new List<PhotonPlayer> { player };
        views.Clear();
        viewData.Clear();
        lastViewId.Clear();
        instantiated.Clear();
        roomCount = 0;
        nextActor = 2;
    }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            offline = value;
            CloseRoom();
            connected = value;
            if (value) EngineHost.SendToAll("OnConnectedToMaster");
        }
    }

    public static bool connected { get; private set; }
    public static Room room { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer player { get; private set; }
    public static PhotonPlayer[] playerList { get { return players.ToArray(); } }
    public static PhotonPlayer masterClient { get { return master; } }
    public static bool isMasterClient { get { return master != null && master == player; } }
    public static string playerName { get { return player.NickName; } set { player.NickName = value; } }

    /// <summary>Always 0: nothing travels over a network.</summary>
    public static int GetPing() { return 0; }

    /// <summary>Every RPC is delivered when sent, so nothing is ever left queued (false).</summary>
    public static bool SendOutgoingCommands() { return false; }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        // Unlike PUN, where OnConnectedToMaster arrives later once the server answers, this
        // connects at once and sends the callback before returning; gameVersion is ignored.
        EngineHost.SendToAll("OnConnectedToMaster");
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        RoomOptions o = roomOptions ?? new RoomOptions();
        EnterRoom(new Room(roomName ?? NewRoomName(), o.MaxPlayers, o.CustomRoomProperties) { IsOpen = o.IsOpen, IsVisible = o.IsVisible });
        return true;
    }

    /// <summary>No server holds other rooms: when connected, a new room with the expected properties is created and we are its master.</summary>
    public static bool JoinRandomRoom(ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!connected)
        {
            EngineHost.SendToAll("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found: not connected" });
            return false;
        }
        Room r = new Room(NewRoomName(), expectedMaxPlayers, expectedCustomRoomProperties);
        r.SetExpectedUsers(expectedUsers);
        EnterRoom(r);
        return true;
    }

    /// <summary>Joins the named room, created here since no server holds it (properties are set afterwards through room).</summary>
    public static bool JoinRoom(string roomName)
    {
        EnterRoom(new Room(roomName, 0, null));
        return true;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        // becomeInactive is ignored, and OnLeftRoom is sent before returning rather than later
        // from the server as in PUN.
        if (room == null) return false;
        CloseRoom();
        EngineHost.SendToAll("OnLeftRoom");
        return true;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        // Unlike PUN, where the change goes through the server, the new master takes effect at
        // once, whoever calls it.
        master = masterClientPlayer;
        EngineHost.SendToAll("OnMasterClientSwitched", master);
        return true;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn(player.ID, prefabName, position, rotation, data);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn(0, prefabName, position, rotation, data);
    }

    public static void Destroy(GameObject targetGo)
    {
        foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true)) Unregister(v);
        instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    // ---- host / test hooks ----

    /// <summary>A remote player joins the room (OnPhotonPlayerConnected is sent); RPCs sent to it are recorded.</summary>
    public static PhotonPlayer AddSimulatedPlayer(string nickName)
    {
        PhotonPlayer p = new PhotonPlayer(nextActor++, false, nickName) { UserId = nickName, received = new List<SentRpc>() };
        players.Add(p);
        EngineHost.SendToAll("OnPhotonPlayerConnected", p);
        return p;
    }

    /// <summary>A remote player leaves: its objects go, the master passes on if it was master, OnPhotonPlayerDisconnected is sent.</summary>
    public static void RemoveSimulatedPlayer(PhotonPlayer leaving)
    {
        players.Remove(leaving);
        foreach (GameObject go in Live())
        {
            PhotonView v = go.GetComponent<PhotonView>();
            if (v != null && v.ownerId == leaving.ID) Destroy(go);
        }
        if (master == leaving)
        {
            PhotonPlayer next = players[0];
            foreach (PhotonPlayer p in players) if (p.ID < next.ID) next = p;
            SetMasterClient(next);
        }
        EngineHost.SendToAll("OnPhotonPlayerDisconnected", leaving);
    }

    /// <summary>An object a remote player created (its views are not ours).</summary>
    public static GameObject InstantiateAs(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        return Spawn(owner.ID, prefabName, position, rotation, data);
    }

    /// <summary>The RPCs a simulated player received, in order.</summary>
    public static List<SentRpc> SentRpcs(PhotonPlayer remote)
    {
        return remote.received;
    }

    // ---- internals ----

    private static string NewRoomName()
    {
        // The stub makes unnamed rooms' names itself by counting up, so the first is Room00001; in
        // PUN a null name lets the server choose one.
        return string.Format("Room{0:D5}", ++roomCount);
    }

    private static void EnterRoom(Room r)
    {
        CloseRoom();
        room = r;
        master = player;
        nextActor = 2;
        // OnCreatedRoom is sent on every join here, because each join makes a new room; in PUN
        // only the player who created the room gets it.
        EngineHost.SendToAll("OnCreatedRoom");
        EngineHost.SendToAll("OnJoinedRoom");
    }

    // Leaving a room removes everything instantiated in it, as PUN's clean-up does.
    private static void CloseRoom()
    {
        foreach (GameObject go in Live()) Destroy(go);
        lastViewId.Clear();
        room = null;
        master = null;
        players = new List<PhotonPlayer> { player };
    }

    private static GameObject[] Live()
    {
        instantiated.RemoveAll(go => go == null);
        return instantiated.ToArray();
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        foreach (PhotonPlayer p in players) if (p.ID == id) return p;
        return null;
    }

    // View ids: owner's actor number * 1000 + n; scene views (owner 0) take 1..999.
    internal static int AllocateViewId(int ownerId)
    {
        lastViewId.TryGetValue(ownerId, out int n);
        int id;
        do id = ownerId * 1000 + ++n; while (views.ContainsKey(id));
        lastViewId[ownerId] = n;
        return id;
    }

    internal static void Register(PhotonView v) { views[v.viewID] = v; }

    internal static void Unregister(PhotonView v)
    {
        if (views.TryGetValue(v.viewID, out PhotonView known) && ReferenceEquals(known, v))
        {
            views.Remove(v.viewID);
            viewData.Remove(v.viewID);
        }
    }

    internal static PhotonView FindView(int id)
    {
        return views.TryGetValue(id, out PhotonView v) && v != null ? v : null;
    }

    internal static object[] DataOf(int viewId)
    {
        viewData.TryGetValue(viewId, out object[] d);
        return d;
    }

    // The prefab's views carry the new ids while it is copied, so the copy's scripts see them in Awake.
    private static GameObject Spawn(int ownerId, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        int[] saved = new int[prefabViews.Length * 2];
        for (int i = 0; i < prefabViews.Length; i++)
        {
            PhotonView v = prefabViews[i];
            saved[2 * i] = v.viewID;
            saved[2 * i + 1] = v.ownerId;
            v.SetIds(AllocateViewId(ownerId), ownerId);
            viewData[v.viewID] = data;
        }
        GameObject go;
        try
        {
            go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < prefabViews.Length; i++) prefabViews[i].SetIds(saved[2 * i], saved[2 * i + 1]);
        }
        foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true)) Register(v);
        instantiated.Add(go);
        return go;
    }

    internal static void SendRpc(PhotonView view, string methodName, PhotonTargets? targets, PhotonPlayer target, object[] args)
    {
        bool local;
        if (targets == PhotonTargets.All)
        {
            foreach (PhotonPlayer p in players) if (!p.IsLocal) Record(p, view, methodName, args);
            local = true;
        }
        else
        {
            PhotonPlayer to = targets == PhotonTargets.MasterClient ? master : target;
            local = to == player;
            if (!local && to != null) Record(to, view, methodName, args);
        }
        if (local) Invoke(view, methodName, args);
    }

    private static void Record(PhotonPlayer p, PhotonView view, string methodName, object[] args)
    {
        p.received.Add(new SentRpc { viewID = view.viewID, methodName = methodName, args = args });
    }

    private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Runs the [PunRPC] method of that name whose parameters fit the arguments on each script of the view's object.
    private static void Invoke(PhotonView view, string methodName, object[] args)
    {
        PhotonMessageInfo info = new PhotonMessageInfo(player, Time.time, view);
        bool found = false;
        foreach (UnityEngine.MonoBehaviour script in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = null;
            object[] call = null;
            for (Type t = script.GetType(); method == null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && (call = Fit(m, args, info)) != null)
                    {
                        method = m;
                        break;
                    }
            if (method == null) continue;
            found = true;
            method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, call, null);
        }
        if (!found) Debug.LogError(string.Format("PhotonView {0}: no [PunRPC] method \"{1}\" takes {2} argument(s) of these types.", view.viewID, methodName, args.Length));
    }

    private static object[] Fit(MethodInfo m, object[] args, PhotonMessageInfo info)
    {
        ParameterInfo[] ps = m.GetParameters();
        bool withInfo = ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != args.Length && !withInfo) return null;
        for (int i = 0; i < args.Length; i++)
        {
            Type pt = ps[i].ParameterType;
            if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) return null;
        }
        if (!withInfo) return args;
        object[] call = new object[ps.Length];
        args.CopyTo(call, 0);
        call[args.Length] = info;
        return call;
    }
}
