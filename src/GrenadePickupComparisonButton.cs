/*
 * UI button for taking the grenade pickup that the local player is comparing in its slot. OnPress
 * either flags a full inventory or starts the radial fill and snapshots the slot's current
 * comparison pickup. SelectComparedGrenadePickup later hands that snapshot back to the parent
 * GrenadeSlot, which picks it up only if it is still the pickup being compared.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GrenadePickupComparisonButton : MonoBehaviour {
	#region Private Instance Variables

	/// <summary>
	/// Snapshot taken at press time; if the comparison changes before selection, the slot ignores
	/// the request.
	/// </summary>
	private GrenadePickup comparedPickup;

	[SerializeField]
	private GameObject selectionFill;
	[SerializeField]
	private Image fullAmmo;

	private Animator radialFill;

	#endregion

	#region Private Methods
	private void Awake () {
		// Takes the first Animator under selectionFill, and keeps the full-ammo image hidden until
		// a press meets a full inventory.
		radialFill = selectionFill.GetComponentInChildren<Animator> ();
		fullAmmo.enabled = false;
	}

	public void OnPress () {
		if (NetworkedPlayer.myPlayer != null && !NetworkedPlayer.myPlayer.HasGrenadeSpace ()) {
			SoundManager.PlaySound2D (GameSound.Menu_Error, 1.0f);
			StartCoroutine (Flicker (this.fullAmmo));
		} else {
			this.radialFill.SetTrigger ("Fill");
			GrenadeSlot grenadeSlot = this.GetComponentInParent<GrenadeSlot> ();
			if (grenadeSlot != null) {
				this.comparedPickup = grenadeSlot.currentComparisonPickup;
			}
			this.GetComponent<Animator> ().SetTrigger ("Press");

			if (NetworkedPlayer.myPlayer != null) {
				NetworkedPlayer.myPlayer.photonView.RPC ("PickupGunAnim", PhotonTargets.All, new object[]{ });
			}
		}
	}

	/// <summary>
	/// Clears the Active flags on this button and on the radial fill before asking the slot to pick
	/// up; nothing is sent when no GrenadeSlot is a parent.
	/// </summary>
	public void SelectComparedGrenadePickup () {
		this.GetComponent<Animator> ().SetBool ("Active", false);
		this.radialFill.SetBool ("Active", false);

		GrenadeSlot grenadeSlot = this.GetComponentInParent<GrenadeSlot> ();

		if (grenadeSlot != null) {
			grenadeSlot.SelectComparedGrenadePickup (this.comparedPickup);
		}

	}

	/// <summary>
	/// Shows the image for 0.2 seconds and then hides it. Rapid presses start overlapping
	/// coroutines, and the first one to finish hides the image.
	/// </summary>
	IEnumerator Flicker (Image flickerImg) {
		flickerImg.enabled = true;
		yield return new WaitForSeconds (0.2f);
		flickerImg.enabled = false;
	}
	#endregion

	public void Deactivate () {
	}
}
