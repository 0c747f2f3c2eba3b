using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the networked loot lying in the arena. A player whose collider enters the pickup's
/// trigger is offered it (RegisterWithPlayer) until the collider leaves; a hidden pickup (taken, or
/// not placed yet) shows nothing and is offered to no one.
/// </summary>
public abstract class WorldPickup : Photon.PunBehaviour {
	public bool isHidden = false;
	public int crateId = -1;

	protected bool isSetUp;

	/// <summary>
	/// One entry per collider inside the trigger, so a player with several colliders stays in
	/// range until the last one leaves.
	/// </summary>
	private readonly List<NetworkedPlayer> playersInRange = new List<NetworkedPlayer>();
	private bool? shownHidden;

	public bool IsSetUp() {
		return isSetUp;
	}

	/// <summary>
	/// Takes the pickup out of its crate, if it was in one.
	/// </summary>
	public void Uncrate() {
		if (crateId != -1) {
			CaptureManager.Capture(crateId);
			crateId = -1;
		}
	}

	public abstract void RegisterWithPlayer(NetworkedPlayer player);

	public abstract void DeregisterWithPlayer(NetworkedPlayer player);

	public abstract void RecoverSetup();

	/// <summary>
	/// isHidden is a plain field, so a change is applied here: the renderers follow it and the
	/// players in range are offered or withdrawn the pickup.
	/// </summary>
	private void Update() {
		if (shownHidden == isHidden) {
			return;
		}
		shownHidden = isHidden;
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			r.enabled = !isHidden;
		}
		foreach (NetworkedPlayer player in new HashSet<NetworkedPlayer>(playersInRange)) {
			if (player == null) {
				continue;
			}
			if (isHidden) {
				DeregisterWithPlayer(player);
			} else {
				RegisterWithPlayer(player);
			}
		}
	}

	private void OnTriggerEnter(Collider other) {
		NetworkedPlayer player;
		if (!ColliderDictionaryManager.Instance.TryGet(other, out player)) {
			return;
		}
		bool wasInRange = playersInRange.Contains(player);
		playersInRange.Add(player);
		if (!wasInRange && !isHidden) {
			RegisterWithPlayer(player);
		}
	}

	private void OnTriggerExit(Collider other) {
		NetworkedPlayer player;
		if (!ColliderDictionaryManager.Instance.TryGet(other, out player)) {
			return;
		}
		if (playersInRange.Remove(player) && !playersInRange.Contains(player)) {
			DeregisterWithPlayer(player);
		}
	}
}
