/*
 * Scales a circular line to the given radius, or shrinks it to zero scale when the radius is zero
 * or negative.
 */
using UnityEngine;

public class SafeAreaLine : MonoBehaviour
{
	[SerializeField]
	public int segments = 36;

	public void SetRadius(float radius)
	{
		if (radius <= 0f)
		{
			this.transform.localScale = Vector3.zero;
			return;
		}
		this.transform.localScale = Vector3.one * radius;
		// Tiling follows the rounded radius, so a radius of 16 gives 2; it is set on
		// sharedMaterial, which changes every renderer that uses that material.
		float tiling = 0.125f * Mathf.Round(radius);
		float width = 0.8f / radius;
		LineRenderer line = GetComponentInChildren<LineRenderer>();
		line.sharedMaterial.SetTextureScale("_MainTex", new Vector2(tiling, 1f));
		line.startWidth = width;
		line.endWidth = width;
	}
}
