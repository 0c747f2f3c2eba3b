// Stands in for PUN classic's Room, RoomInfo, RoomOptions, TypedLobby and MatchmakingMode.
using ExitGames.Client.Photon;

public class RoomInfo
{
    public string Name { get; protected set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
}

/// <summary>The room we are in (PhotonNetwork.room).</summary>
public class Room : RoomInfo
{
    internal Room(string name, byte maxPlayers, Hashtable properties)
    {
        Name = name;
        MaxPlayers = maxPlayers;
        if (properties != null) CustomProperties.Merge(properties);
    }

    public byte MaxPlayers { get; set; }
    public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public string[] ExpectedUsers { get; private set; }

    public bool SetExpectedUsers(string[] expectedUsers)
    {
        ExpectedUsers = expectedUsers;
        return true;
    }

    /// <summary>Merges the given properties; a null value removes the key.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        CustomProperties.Merge(propertiesToSet);
    }
}

public class RoomOptions
{
    public byte MaxPlayers { get; set; }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public Hashtable CustomRoomProperties { get; set; }
    public string[] CustomRoomPropertiesForLobby { get; set; }
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public enum MatchmakingMode
{
    FillRoom
}
