using UnityEngine;

/// <summary>
/// A fixed loot spot of the arena: its drop lands within radius of it.
/// </summary>
public class LootArea : MonoBehaviour {
	[SerializeField]
	private float radius = 1.0f;

	public Vector3 RandomPosition() {
		Vector2 offset = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)).normalized * Random.Range(0.0f, radius);
		return transform.position + new Vector3(offset.x, 0.0f, offset.y);
	}
}
