// Stands in for PUN classic's PhotonStream, PhotonMessageInfo, PhotonTargets and the PunRPC attribute.
using System;
using System.Collections.Generic;

/// <summary>Values of OnPhotonSerializeView, read back in the order they were written.</summary>
public class PhotonStream
{
    private readonly List<object> values;
    private int next;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        values = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; private set; }

    public void SendNext(object obj) { values.Add(obj); }
    public object ReceiveNext() { return values[next++]; }
    public object[] ToArray() { return values.ToArray(); }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public enum PhotonTargets
{
    All,
    MasterClient
}

/// <summary>Marks a method PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
