/*
 * Passes trigger entries on this collider to the RagdollSplash on this object or a parent, which
 * is looked up at Start; if none is found, events are ignored.
 */
using UnityEngine;

public class RagdollSplashTrigger : MonoBehaviour
{
	private RagdollSplash ragdollSplash;

	private void Start()
	{
		this.ragdollSplash = GetComponentInParent<RagdollSplash>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (this.ragdollSplash != null)
		{
			this.ragdollSplash.OnTriggerEnter(other);
		}
	}
}
