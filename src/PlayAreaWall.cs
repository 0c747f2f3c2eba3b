using UnityEngine;

/// <summary>
/// The edge of the play area in AR mode: a circle of radius around this object on the ground.
/// World UI and effects outside it are culled.
/// </summary>
public class PlayAreaWall : MonoBehaviour {
	private static PlayAreaWall instance;

	[SerializeField]
	private float radius = 10.0f;

	public static PlayAreaWall Instance() {
		return instance;
	}

	private void Awake() {
		instance = this;
	}

	/// <summary>
	/// True when worldPos may be shown: always outside AR mode, else inside the circle.
	/// </summary>
	public bool ArCullTest(Vector3 worldPos) {
		if (!GameController.arMode) {
			return true;
		}
		Vector3 offset = worldPos - transform.position;
		return offset.x * offset.x + offset.z * offset.z <= radius * radius;
	}
}
