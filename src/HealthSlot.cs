/*
 * HUD slot for health packs. Populate gives feedback on the pack count, and SetComparison sets the
 * Active bool on the cached child animators as a nearby pack is offered or withdrawn.
 * SelectComparedHealthPickup sends PickUp to the master client only when the requested pack is
 * still the offered one and the player has room. UseHealth tries to use a pack and plays press or
 * error feedback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class HealthSlot : MonoBehaviour {

	[SerializeField]
	private Animator radialAnimator;
	[SerializeField]
	private Animator cooldownAnimator;

	[HideInInspector]
	public HealthPickup currentComparisonPickup;

	private Animator[] animator;
	private int lastCount = 0;

	private void Awake ()
	{
		// Cached once, so animators added later are not toggled by SetComparison.
		animator = GetComponentsInChildren<Animator>();
	}

	public void Populate(int count)
	{
		if(radialAnimator != null)
		{
			if(radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
			{
				radialAnimator.SetTrigger("Clear");
			}
		}

		// The equip sound plays only when the count rises. For example, 1 to 2 plays it, and 2 to
		// 1 does not. The first positive count plays it because lastCount starts at 0.
		if(count > 0 && count > lastCount)
		{
			SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon, 1f);
		}

		lastCount = count;
	}
	
	#region Health_Packs
	
	public void SetComparison(HealthPickup forPickup)
	{
		// Clearing deactivates the animators only if a pack was being offered.
		if(forPickup == null)
		{
			if(currentComparisonPickup != null)
			{
				foreach (Animator a in animator)
				{
					a.SetBool("Active", false);
				}
			}
		}
		else
		{
			foreach(Animator a in animator)
			{
				if(!a.GetBool("Active"))
				{
					a.SetBool("Active", true);
				}
			}
		}
		
		currentComparisonPickup = forPickup;
	}

	public void SelectComparedHealthPickup(HealthPickup referencePickup)
	{
		if(currentComparisonPickup != null)
		{
			// The pressed pack must still be the offered one.
			if(currentComparisonPickup == referencePickup)
			{
				if(NetworkedPlayer.myPlayer != null)
				{
					if(NetworkedPlayer.myPlayer.HasHealthPackSpace())
					{
						currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
					}
				}
			}
		}
	}

	#endregion Health_Packs
	
	#region Use_Health_Pack

	public void UseHealth()
	{
		Debug.Log("[*&^%$#@!`] Ooooooops  you try to use healthpack?!");
		using (AndroidJavaObject KiwiCall = new AndroidJavaClass("org.roid.sharp.ILBridge"))
		{
			KiwiCall.CallStatic("mediaLoadInter");
		}
		bool usedHealth = false;
		
		if(NetworkedPlayer.myPlayer != null)
		{
			usedHealth = NetworkedPlayer.myPlayer.UseHealth();
		}

		if(usedHealth)
		{
			cooldownAnimator.SetTrigger("Press");
		}
		else
		{
			// The error trigger fires only from the idle state, so failures during cooldown only
			// beep.
			if(cooldownAnimator.GetCurrentAnimatorStateInfo(0).IsName("CooldownIdle"))
			{
				cooldownAnimator.SetTrigger("Error");
			}

			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
		}
	}

	#endregion Use_Health_Pack
}
