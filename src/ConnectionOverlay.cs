using UnityEngine;

/// <summary>
/// The overlays shown while connecting and matchmaking. It lives on from the menus into the match,
/// which hides them all when it starts.
/// </summary>
public class ConnectionOverlay : MonoBehaviour {
	private static ConnectionOverlay instance;

	[SerializeField]
	private GameObject[] overlays = new GameObject[0];

	public static ConnectionOverlay Instance() {
		return instance;
	}

	private void Awake() {
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	public void HideAll() {
		foreach (GameObject overlay in overlays) {
			overlay.SetActive(false);
		}
	}
}
