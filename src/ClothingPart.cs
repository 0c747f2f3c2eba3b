using UnityEngine;

/// <summary>
/// One mesh piece of a Clothing item. Each piece exists in a male and a female variant; Clothing.Rig
/// shows only the pieces whose gender matches the body.
/// </summary>
public class ClothingPart : MonoBehaviour {
	[SerializeField]
	public bool male;
}
