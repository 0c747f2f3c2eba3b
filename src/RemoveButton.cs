/*
 * On press, asks the nearest ClothingPanel on this object or a parent, if there is one, to remove
 * clothing.
 */
using UnityEngine;

public class RemoveButton : MonoBehaviour
{
	public void OnPressed()
	{
		ClothingPanel panel = GetComponentInParent<ClothingPanel>();
		if (panel != null)
		{
			panel.RemoveClothing();
		}
	}
}
