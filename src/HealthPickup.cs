/*
 * Health pack held as a Photon scene object. Create runs only on the master client: it spawns the
 * pack 10 units below the origin and broadcasts SetUp so every client registers it with the
 * current Arena. Late joiners receive SetUp individually, or the owner re-broadcasts it if setup
 * never finished. Pickups go by RPC to the master, which checks the request, sends
 * GiveHealthPickup through the picker's view, hides the pack and calls Uncrate.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class HealthPickup : WorldPickup
{
	public static HealthPickup Create()
	{
		// Clients other than the master get null.
		if(!PhotonNetwork.isMasterClient) return null;
		
		HealthPickup pickup = PhotonNetwork.InstantiateSceneObject("Prefabs/HealthPickup", Vector3.down * 10, Quaternion.identity, 0, new object[0]).GetComponent<HealthPickup>();

		if(pickup != null)
		{
			pickup.photonView.RPC("SetUp", PhotonTargets.All);
			pickup.isHidden = false;
		}

		return pickup;
	}
	
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if(photonView.isMine)
		{
			if(isSetUp)
			{
				// If the pack is already set up, SetUp is sent only to the newcomer; otherwise the
				// server setting decides whether it is broadcast again.
				photonView.RPC("SetUp", newPlayer);
			}
			else if(ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin)
			{
				photonView.RPC("SetUp", PhotonTargets.All);
			}
		}
	}

	[PunRPC]
	public void SetUp()
	{
		Arena.Current().RegisterHealthPickup(this);

		isSetUp = true;
	}

	[PunRPC]
	private void PickUp(int pickerId)
	{
		if(!PhotonNetwork.isMasterClient) return;

		// A hidden pack with crateId -1 can't be taken; a hidden pack with any other crate id
		// still can.
		if(isHidden && crateId == -1) return;
		
		PhotonView pickerView = PhotonView.Find(pickerId);

		if(pickerView != null)
		{
			NetworkedPlayer picker;

			if(NetworkedPlayer.TryGetFromPhotonView(pickerView, out picker))
			{
				if(picker != null)
				{
					// Every client receives GiveHealthPickup on the picker's view, carrying this
					// pack's viewID.
					picker.photonView.RPC("GiveHealthPickup", PhotonTargets.All, new object[] { this.photonView.viewID });

					isHidden = true;

					Uncrate();
				}
			}
		}
	}

	public override void RegisterWithPlayer(NetworkedPlayer player)
	{
		// Only the local client's own player tracks packs for the comparison UI.
		if(player != null && player == NetworkedPlayer.myPlayer)
		{
			player.RegisterHealthPickupForComparison(this);
		}
	}

	public override void DeregisterWithPlayer(NetworkedPlayer player)
	{
		if(player != null && player == NetworkedPlayer.myPlayer)
		{
			player.DeregisterHealthPickupForComparison(this);
		}
	}

	public override void RecoverSetup()
	{
		if(photonView.isMine && !isSetUp)
		{
			photonView.RPC("SetUp", PhotonTargets.All);
		}
	}
}
