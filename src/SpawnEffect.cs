using UnityEngine;

/// <summary>
/// Moves at a fixed velocity and removes itself after ttl seconds.
/// </summary>
public class SpawnEffect : MonoBehaviour {

    [SerializeField]
    private float ttl;

    [SerializeField]
    private Vector3 velocity;

	// Use this for initialization
	void Start () {
        // ttl of zero or less destroys the object at the end of the frame.
        Destroy(gameObject, ttl);
	}
	
	// Update is called once per frame
	void Update () {
        transform.position += velocity * Time.deltaTime;
	}
}
