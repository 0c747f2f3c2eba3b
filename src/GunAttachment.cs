using UnityEngine;

/// <summary>
/// Optic, grip, magazine, muzzle or stock mounted on a gun's matching attachment point. Its
/// modifiers are added to the gun's raw stats when a gun is generated.
/// </summary>
public class GunAttachment : MonoBehaviour {
	[SerializeField]
	public GunAttachment.Type type;

	/// <summary>
	/// A silencing attachment switches the gun to its silenced shot sound.
	/// </summary>
	[SerializeField]
	public bool doesSilence;

	[SerializeField]
	[Range(-10,10)]
	public float damageModifier;
	[SerializeField]
	[Range(-10,10)]
	public float rateOfFireModifier;
	[SerializeField]
	[Range(-10,10)]
	public float accuracyModifier;
	[SerializeField]
	public int capacityModifier;

	/// <summary>
	/// Mount slot. Serialized by value on attachment prefabs, so new members belong at the end.
	/// </summary>
	public enum Type
	{
		GRIP,
		MAGAZINE,
		MUZZLE,
		OPTIC,
		STOCK
	}
}
