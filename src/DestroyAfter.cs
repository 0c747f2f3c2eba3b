using System.Collections;
using UnityEngine;

/// <summary>
/// Destroys its object a fixed time after it is enabled. Just before, the object's scripts get a
/// "PreDestroy" message, so a subclass such as ImpactEffect can stop its particles. The hook is a
/// message, not a virtual here: ImpactEffect declares its own PreDestroy, which a base virtual would
/// only hide and never reach.
/// </summary>
public class DestroyAfter : MonoBehaviour {
	[SerializeField]
	private float delay = 1f;

	protected void OnEnable() {
		StartCoroutine(WaitThenDestroy());
	}

	private IEnumerator WaitThenDestroy() {
		yield return new WaitForSeconds(delay);
		SendMessage("PreDestroy", SendMessageOptions.DontRequireReceiver);
		Destroy(gameObject);
	}
}
