using UnityEngine;

/// <summary>
/// Character head. It knows its id (the PrefabFactory head entry id), its gender, which picks the
/// body, and its skin colour, which Body.RigHead spreads over the body. It has a normal face and a
/// shooting face.
/// </summary>
public class Head : MonoBehaviour {
	[SerializeField]
	private string id;

	[SerializeField]
	public bool male;

	[SerializeField]
	public Color skinColor = Color.white;

	[SerializeField]
	private GameObject normalFace;

	[SerializeField]
	private GameObject shootingFace;

	/// <summary>
	/// Set before the first frame to keep the face chosen while building (snapshot poses); read in
	/// Start.
	/// </summary>
	[HideInInspector]
	public bool skipNormalStart = false;

	/// <summary>
	/// An unknown id gives the first head entry.
	/// </summary>
	public static Head Create(string headId) {
		return PrefabFactory.Instance().CreateHeadPrefab(headId).GetComponent<Head>();
	}

	/// <summary>
	/// The head stored in the profile, or GameController's default before one is stored.
	/// </summary>
	public static string SelectedHeadId() {
		return PlayerPrefs.GetString("defaultHeadId", GameController.defaultHeadId);
	}

	public string Id() {
		return id;
	}

	private void Start() {
		if (!skipNormalStart) {
			ShowShootingFace(false);
		}
	}

	/// <summary>
	/// Shows the shooting face instead of the normal one, or back. A head without a second face
	/// keeps the one it has.
	/// </summary>
	public void ShowShootingFace(bool shooting) {
		if (normalFace != null && shootingFace != null) {
			normalFace.SetActive(!shooting);
			shootingFace.SetActive(shooting);
		}
	}
}
