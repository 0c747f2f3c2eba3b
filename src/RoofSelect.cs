using UnityEngine;

/// <summary>
/// Turns off every collider under this object when it starts.
/// </summary>
public class RoofSelect : MonoBehaviour
{
	private void Start()
	{
		Collider[] componentsInChildren = GetComponentsInChildren<Collider>();
		foreach (Collider collider in componentsInChildren)
		{
			collider.enabled = false;
		}
	}
}
