/*
 * On each enable, waits the serialized number of seconds and then deactivates its GameObject, so
 * the object can be shown again by reactivating it. Disabling it early stops the coroutine, and
 * the wait restarts on the next enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HideAfter : MonoBehaviour {

	[SerializeField]
	private float after;
	
	private void OnEnable ()
	{
		StartCoroutine(WaitThenHide(after));
	}

	private IEnumerator WaitThenHide(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		gameObject.SetActive(false);
	}
}
