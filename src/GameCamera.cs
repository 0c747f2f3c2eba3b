using UnityEngine;

/// <summary>
/// The gameplay camera of a match. Instance() is null outside a match.
/// </summary>
public class GameCamera : MonoBehaviour {
	private static GameCamera instance;

	private Camera cam;

	public static Camera Instance() {
		return instance != null ? instance.cam : null;
	}

	private void Awake() {
		instance = this;
		cam = GetComponent<Camera>();
	}

	/// <summary>
	/// Leaving a match: the camera stops being the gameplay camera and is switched off.
	/// </summary>
	public void TearDown() {
		if (instance == this) {
			instance = null;
		}
		gameObject.SetActive(false);
	}
}
