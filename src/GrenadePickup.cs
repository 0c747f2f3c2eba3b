/*
 * Networked grenade pickup whose lifecycle runs through Photon. The master client spawns it as a
 * scene object, and a SetUp RPC registers it with the current Arena on every client. A PickUp RPC
 * sent to the master hands the grenade to a player and hides the pickup. The owner replays SetUp
 * for players who join late, and only the local player keeps the pickup in its comparison list.
 */
using UnityEngine;

public class GrenadePickup : WorldPickup {
	public static GrenadePickup Create() {
		if (!PhotonNetwork.isMasterClient) {
			return null;
		}

		// Spawned at (0, -10, 0); null is returned on non-master clients and also when the spawned
		// object has no GrenadePickup component.
		GrenadePickup pickup = PhotonNetwork.InstantiateSceneObject ("Prefabs/GrenadePickup", Vector3.down * 10.0f, Quaternion.identity, 0, new object[]{ }).GetComponent<GrenadePickup> ();

		if (pickup != null) {
			pickup.photonView.RPC ("SetUp", PhotonTargets.All, new object[]{});
			pickup.isHidden = false;
		}

		return pickup;
	}

	/// <summary>
	/// Only the owner replays setup. A pickup that is already set up sends SetUp to the newcomer
	/// alone, while one that never finished setup is re-broadcast to everyone if the server setting
	/// lootSetupRecovery_onJoin allows it.
	/// </summary>
	public override void OnPhotonPlayerConnected (PhotonPlayer newPlayer) {
		if (photonView.isMine) {
			if (isSetUp) {
				photonView.RPC ("SetUp", newPlayer, new object[]{ });
			} else if (ServerSideSettings.CurrentSettings ().lootSetupRecovery_onJoin) {
				photonView.RPC ("SetUp", PhotonTargets.All, new object[]{ });
			}
		}
	}

	[PunRPC]
	public void SetUp () {
		Arena.Current ().RegisterGrenadePickup (this);
		isSetUp = true;
	}

	/// <summary>
	/// Runs only on the master, and a hidden pickup is ignored unless crateId is not -1. The picker
	/// is found by its view id, and GiveGrenadePickup carries this pickup's view id to all clients.
	/// The pickup is then hidden and uncrated, so a second request for the same pickup is dropped.
	/// </summary>
	[PunRPC]
	void PickUp (int pickerId) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}
		if (isHidden && crateId == -1) {
			return;
		}

		PhotonView pv = PhotonView.Find (pickerId);
		NetworkedPlayer netPlayer;

		if (pv != null && NetworkedPlayer.TryGetFromPhotonView (pv, out netPlayer)) {
			if (netPlayer != null) {
				netPlayer.photonView.RPC ("GiveGrenadePickup", PhotonTargets.All, new object[]{ photonView.viewID });
				isHidden = true;
				Uncrate ();
			}
		}
	}

	/// <summary>
	/// Only the local player registers the pickup; other players' NetworkedPlayer objects are
	/// ignored.
	/// </summary>
	public override void RegisterWithPlayer (NetworkedPlayer player) {
		if (player != null && player == NetworkedPlayer.myPlayer) {
			player.RegisterGrenadePickupForComparison (this);
		}
	}

	public override void DeregisterWithPlayer (NetworkedPlayer player) {
		if (player != null && player == NetworkedPlayer.myPlayer) {
			player.DeregisterGrenadePickupForComparison (this);
		}
	}

	/// <summary>
	/// Lets the owner re-broadcast SetUp if it never ran; a pickup that is already set up sends
	/// nothing.
	/// </summary>
	public override void RecoverSetup () {
		if (photonView.isMine && !isSetUp) {
			photonView.RPC ("SetUp", PhotonTargets.All, new object[]{ });
		}
	}
}
