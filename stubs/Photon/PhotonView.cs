// Stands in for PUN classic's PhotonView: a networked object's id, owner and RPC entry point.
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    [SerializeField] private int id;
    [SerializeField] internal int ownerId;

    public int viewID
    {
        get { return id; }
        set
        {
            PhotonNetwork.Unregister(this);
            id = value;
            PhotonNetwork.Register(this);
        }
    }

    /// <summary>The creating player; null for scene objects.</summary>
    public new PhotonPlayer owner { get { return ownerId == 0 ? null : PhotonNetwork.FindPlayer(ownerId); } }

    /// <summary>Ours when we created it; scene objects belong to the master client.</summary>
    public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    /// <summary>The data passed to Instantiate/InstantiateSceneObject.</summary>
    public object[] instantiationData { get { return PhotonNetwork.DataOf(id); } }

    internal void SetIds(int viewId, int owner)
    {
        id = viewId;
        ownerId = owner;
    }

    // A view placed in a scene gets a scene view id when it wakes.
    private void Awake()
    {
        if (id == 0) id = PhotonNetwork.AllocateViewId(0);
        PhotonNetwork.Register(this);
    }

    private void OnDestroy()
    {
        PhotonNetwork.Unregister(this);
    }

    /// <summary>The live view with that id, or null.</summary>
    public static PhotonView Find(int viewID)
    {
        return PhotonNetwork.FindView(viewID);
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, null, targetPlayer, parameters);
    }
}
