using UnityEngine;

/// <summary>
/// Character body rig. The head, clothing and gun are attached to its bones; the head's skin
/// colour is shared by the skin pieces of the body and of the clothes rigged with colorize.
/// </summary>
public class Body : MonoBehaviour {
	[SerializeField]
	private bool male;

	[SerializeField]
	private Transform headParent;
	[SerializeField]
	private Transform headParent_A;
	[SerializeField]
	private Transform headParent_B;
	[SerializeField]
	private Transform bodyParent;
	[SerializeField]
	private Transform rightArm;
	[SerializeField]
	private Transform leftArm;
	[SerializeField]
	private Transform rightLeg;
	[SerializeField]
	private Transform leftLeg;

	/// <summary>
	/// The hand bone the gun is held by.
	/// </summary>
	[SerializeField]
	private Transform gunParent;

	/// <summary>
	/// Turning this pivot aims the upper body: RigAimUpPivot hangs the head and both arms under it.
	/// </summary>
	[SerializeField]
	private Transform aimUpPivot;

	private Head head;
	private Material skinMaterial;

	public static Body Create(bool male) {
		return PrefabFactory.Instance().CreateBodyPrefab(male).GetComponent<Body>();
	}

	/// <summary>
	/// The head goes under the head bone at zero local pose. Its first skin piece is tinted with
	/// the head's skin colour and every other skin piece of head and body shares that material.
	/// </summary>
	public void RigHead(Head h) {
		head = h;
		h.transform.SetParent(headParent);
		h.transform.localScale = Vector3.one;
		h.transform.localRotation = Quaternion.identity;
		h.transform.localPosition = Vector3.zero;

		SkinPart[] headSkin = h.GetComponentsInChildren<SkinPart>(true);
		if (headSkin.Length == 0) return;

		skinMaterial = headSkin[0].Colorize(h.skinColor);
		foreach (SkinPart part in GetComponentsInChildren<SkinPart>(true)) {
			if (part != headSkin[0]) {
				part.ShareMaterial(skinMaterial);
			}
		}
	}

	/// <summary>
	/// Moves the head and arm bones under the aim pivot, keeping their poses, so the head, the arms
	/// and the gun in the hand turn with it.
	/// </summary>
	public void RigAimUpPivot() {
		headParent.SetParent(aimUpPivot, true);
		rightArm.SetParent(aimUpPivot, true);
		leftArm.SetParent(aimUpPivot, true);
	}

	/// <summary>
	/// Spreads the clothing's parts over the bones for this body's gender. colorize marks the first
	/// part of an outfit piece or armor combo: it replaces what is worn with the same Clothing.type
	/// (so callers set the combo's type on each part first) and its skin pieces take the body's
	/// skin. Later parts of a combo join the first without either. verticalOffset lowers the head
	/// parts a little.
	/// </summary>
	public void RigClothing(Clothing clothing, bool colorize = true, bool verticalOffset = false) {
		// Gathered first: Rig moves the parts out from under the clothing.
		SkinPart[] skinParts = clothing.GetComponentsInChildren<SkinPart>(true);

		clothing.Rig(headParent, headParent_A, headParent_B, bodyParent, rightArm, leftArm, rightLeg, leftLeg, male, colorize, verticalOffset);

		if (colorize && skinMaterial != null) {
			foreach (SkinPart part in skinParts) {
				part.ShareMaterial(skinMaterial);
			}
		}
	}

	/// <summary>
	/// The gun goes into the hand at zero local pose.
	/// </summary>
	public void RigGun(Gun gun) {
		gun.transform.SetParent(gunParent);
		gun.transform.localScale = Vector3.one;
		gun.transform.localRotation = Quaternion.identity;
		gun.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// The head shows its shooting face. Its Start puts the normal face back unless
	/// skipNormalStart was set.
	/// </summary>
	public void ShowShootingHead() {
		head.ShowShootingFace(true);
	}
}
