/*
 * UI button that claims the health pack offered by its parent HealthSlot. When the local player
 * has no free pack space, OnPress plays an error sound and flashes the full indicator for 0.2
 * seconds. Otherwise it starts the fill and press animations, records the slot's offered pack and
 * plays a pickup animation on all clients. SelectComparedHealthPickup later clears the Active
 * bools and asks the slot to pick up the recorded pack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealthPickupComparisonButton : MonoBehaviour {

	private HealthPickup comparedPickup;
	
	[SerializeField]
	private GameObject selectionFill;
	[SerializeField]
	private UnityEngine.UI.Image fullAmmo;

	private Animator radialFill;

	private void Awake ()
	{
		// The fill Animator is looked up among selectionFill's children, so selectionFill must be
		// assigned.
		radialFill = this.selectionFill.GetComponentInChildren<Animator>();
		fullAmmo.enabled = false;
	}

	public void OnPress ()
	{
		if(NetworkedPlayer.myPlayer != null && !NetworkedPlayer.myPlayer.HasHealthPackSpace())
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			StartCoroutine(Flicker(fullAmmo));
			return;
		}

		radialFill.SetTrigger("Fill");

		HealthSlot slot = GetComponentInParent<HealthSlot>();

		if(slot != null)
		{
			// Recorded at press time, so the slot can refuse if the offered pack changes before
			// selection.
			comparedPickup = slot.currentComparisonPickup;
		}

		GetComponent<Animator>().SetTrigger("Press");

		if(NetworkedPlayer.myPlayer != null)
		{
			NetworkedPlayer.myPlayer.photonView.RPC("PickupOtherAnim", PhotonTargets.All);
		}
	}
	
	public void SelectComparedHealthPickup ()
	{
		GetComponent<Animator>().SetBool("Active", false);
		radialFill.SetBool("Active", false);

		HealthSlot slot = GetComponentInParent<HealthSlot>();

		if(slot != null)
		{
			// If no pack was recorded, or it no longer matches the slot's offer, the slot does
			// nothing.
			slot.SelectComparedHealthPickup(comparedPickup);
		}
	}

	public void Deactivate ()
	{

	}

	private IEnumerator Flicker(UnityEngine.UI.Image flickerImg)
	{
		flickerImg.enabled = true;
		yield return new WaitForSeconds(0.2f);
		flickerImg.enabled = false;
	}

}
