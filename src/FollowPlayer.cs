using UnityEngine;

/// <summary>
/// Rig that stays on the observed player (the camera and the sound listener hang from it).
/// </summary>
public class FollowPlayer : MonoBehaviour {
	private static FollowPlayer instance;

	public static FollowPlayer Instance() {
		return instance;
	}

	private void Awake() {
		instance = this;
	}

	private void LateUpdate() {
		if (NetworkedPlayer.observerPlayer != null) {
			transform.position = NetworkedPlayer.observerPlayer.transform.position;
		}
	}
}
