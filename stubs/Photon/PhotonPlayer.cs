// Stands in for PUN classic's PhotonPlayer: one object per actor in the room, equal by actor ID.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer : IEquatable<PhotonPlayer>
{
    internal List<PhotonNetwork.SentRpc> received;

    internal PhotonPlayer(int id, bool isLocal, string nickName)
    {
        ID = id;
        IsLocal = isLocal;
        NickName = nickName;
    }

    public int ID { get; private set; }
    public bool IsLocal { get; private set; }
    public string NickName { get; set; }
    public string name { get { return NickName; } set { NickName = value; } }
    public string UserId { get; internal set; }
    public bool IsMasterClient { get { return PhotonNetwork.masterClient == this; } }
    public Hashtable CustomProperties { get; } = new Hashtable();

    /// <summary>Merges the given properties; a null value removes the key.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        CustomProperties.Merge(propertiesToSet);
    }

    public bool Equals(PhotonPlayer other) { return other != null && other.ID == ID; }
    public override bool Equals(object obj) { return Equals(obj as PhotonPlayer); }
    public override int GetHashCode() { return ID; }
}
