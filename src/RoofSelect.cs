/*
 * At Start, disables every collider on this object and its children.
 */
using UnityEngine;

public class RoofSelect : MonoBehaviour
{
	private void Start()
	{
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			collider.enabled = false;
		}
	}
}
