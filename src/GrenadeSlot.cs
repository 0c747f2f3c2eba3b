/*
 * HUD slot for grenades that tracks the pickup currently offered for comparison and sends the
 * pickup request to the master client. It toggles its child animators' Active flag to show or hide
 * the comparison. Populate plays a sound when the count rises, and UseGrenade asks the local
 * player to use a grenade, then plays either the cooldown cue or an error cue.
 */
using UnityEngine;

public class GrenadeSlot : MonoBehaviour {
	[HideInInspector]
	public GrenadePickup currentComparisonPickup;
	[SerializeField]
	private Animator radialAnimator;
	[SerializeField]
	private Animator cooldownAnimator;

	/// <summary>
	/// Every Animator under the slot at Awake; SetComparison sets Active on all of them together.
	/// </summary>
	private Animator[] animator;
	/// <summary>
	/// Count from the previous Populate call, used to play the equip sound only on an increase.
	/// </summary>
	private int lastCount = 0;

	private void Awake () {
		animator = this.GetComponentsInChildren<Animator> ();
	}

	public void Populate (int count) {
		if (this.radialAnimator != null){
			if (this.radialAnimator.GetCurrentAnimatorStateInfo (0).IsName ("RadialFull")) {
				this.radialAnimator.SetTrigger ("Clear");
			}
		}
		// Example: going from 1 to 2 plays the sound, while going from 2 to 1 or from 0 to 0 does
		// not.
		if (count > 0 && count > lastCount) {
			SoundManager.PlaySound2D (GameSound.Gameplay_Equip_Weapon, 1);
		}
		lastCount = count;

	}
		 
	public void SetComparison (GrenadePickup forPickup) {
		// Clearing touches the animators only when a pickup was being compared, so repeated null
		// calls leave them alone.
		if (forPickup == null) {
			if (this.currentComparisonPickup != null) {
				foreach (Animator a in animator) {
					a.SetBool ("Active", false);
				}
			}
		} else {
			foreach (Animator a in animator) {
				if (!a.GetBool ("Active")) {
					a.SetBool ("Active", true);
				}
			}
		}

		this.currentComparisonPickup = forPickup;
	}

	public void SelectComparedGrenadePickup (GrenadePickup referencePickup) {
		// The button's snapshot must still equal the current comparison, and the local player must
		// have grenade space. The request goes to the master with the player's view id as PickUp's
		// pickerId.
		if (this.currentComparisonPickup != null && this.currentComparisonPickup == referencePickup && NetworkedPlayer.myPlayer != null) {
			if (NetworkedPlayer.myPlayer.HasGrenadeSpace ()) {
				this.currentComparisonPickup.photonView.RPC ("PickUp", PhotonTargets.MasterClient, new object[]{ NetworkedPlayer.myPlayer.photonView.viewID });
			}
		}
	}

	public void UseGrenade () {
		bool success = false;
		if (NetworkedPlayer.myPlayer != null) {
			success = NetworkedPlayer.myPlayer.UseGrenade ();
		}

		if (success)
			this.cooldownAnimator.SetTrigger ("Press");
		else {
			// The error animation triggers only from CooldownIdle, so a failed use during cooldown
			// plays just the sound.
			if (this.cooldownAnimator.GetCurrentAnimatorStateInfo (0).IsName ("CooldownIdle")) {
				this.cooldownAnimator.SetTrigger ("Error");
			}
			SoundManager.PlaySound2D (GameSound.Menu_Error, 1.0f);
		}
	}
}
