using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of prefab copies (clothing, guns, attachments, pickup indicators). A copy is instantiated
/// once, so its Awake runs once, and afterwards only deactivated and reactivated: Clothing and Gun
/// rely on the caches their Awake filled.
/// </summary>
public class ObjectPoolManager : MonoBehaviour {
	private static ObjectPoolManager instance;

	/// <summary>
	/// Inactive copies ready for reuse, per prefab. They wait under this object.
	/// </summary>
	private Dictionary<GameObject, List<GameObject>> freeCopies = new Dictionary<GameObject, List<GameObject>>();

	/// <summary>
	/// The prefab of every copy the pool made, in use or free.
	/// </summary>
	private Dictionary<GameObject, GameObject> prefabOfCopy = new Dictionary<GameObject, GameObject>();

	/// <summary>
	/// Made on first use on its own object, which survives scene loads.
	/// </summary>
	public static ObjectPoolManager Instance {
		get {
			if (instance == null) {
				instance = new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();
			}
			return instance;
		}
	}

	private void Awake() {
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// A free copy of the prefab is moved to the pose, unparented and activated; without one a new
	/// copy is instantiated.
	/// </summary>
	public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation) {
		return Instance.Take(prefab, position, rotation);
	}

	/// <summary>
	/// A copy made by the pool is deactivated and kept under the pool until reused. Anything else
	/// is destroyed.
	/// </summary>
	public static void DestroyPooled(GameObject obj) {
		Instance.Release(obj);
	}

	/// <summary>
	/// Destroys the free copies. Copies in use stay known and return to the pool when released.
	/// </summary>
	public void Purge() {
		foreach (List<GameObject> copies in freeCopies.Values) {
			foreach (GameObject copy in copies) {
				prefabOfCopy.Remove(copy);
				Destroy(copy);
			}
		}
		freeCopies.Clear();

		// Copies destroyed while in use (with the body they were rigged on) are forgotten too.
		List<GameObject> destroyed = new List<GameObject>();
		foreach (GameObject copy in prefabOfCopy.Keys) {
			if (copy == null) destroyed.Add(copy);
		}
		foreach (GameObject copy in destroyed) {
			prefabOfCopy.Remove(copy);
		}
	}

	private GameObject Take(GameObject prefab, Vector3 position, Quaternion rotation) {
		List<GameObject> copies;
		if (freeCopies.TryGetValue(prefab, out copies) && copies.Count > 0) {
			GameObject copy = copies[copies.Count - 1];
			copies.RemoveAt(copies.Count - 1);
			copy.transform.SetParent(null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.SetActive(true);
			return copy;
		}

		GameObject created = Instantiate(prefab, position, rotation);
		prefabOfCopy[created] = prefab;
		return created;
	}

	private void Release(GameObject obj) {
		GameObject prefab;
		if (!prefabOfCopy.TryGetValue(obj, out prefab)) {
			Destroy(obj);
			return;
		}

		obj.SetActive(false);
		obj.transform.SetParent(transform);

		List<GameObject> copies;
		if (!freeCopies.TryGetValue(prefab, out copies)) {
			copies = new List<GameObject>();
			freeCopies.Add(prefab, copies);
		}
		// Releasing a copy twice must not let two callers take it.
		if (!copies.Contains(obj)) {
			copies.Add(obj);
		}
	}
}
