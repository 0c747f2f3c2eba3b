using UnityEngine;

/// <summary>
/// Small helpers shared by items, menus and the cloud backup.
/// </summary>
public static class Util {

	/// <summary>
	/// Picks choices[i] with probability weights[i] / sum of weights; the weights need not sum to 1
	/// and a weight of 0 is never picked. Weights and choices are positional pairs.
	/// </summary>
	public static T WeightedChoice<T>(float[] weights, T[] choices) {
		float total = 0f;
		foreach (float w in weights) {
			if (w > 0f) total += w;
		}

		float roll = Random.value * total;
		int last = 0;
		for (int i = 0; i < weights.Length; i++) {
			if (weights[i] <= 0f) continue;
			last = i;
			if (roll < weights[i]) return choices[i];
			roll -= weights[i];
		}
		// Random.value can be exactly 1, which lands past the end: that is the last weighted choice.
		return choices[last];
	}

	/// <summary>
	/// Sets the layer on the object and on every descendant, active or not.
	/// </summary>
	public static void SetLayerRecursively(GameObject go, int layer) {
		go.layer = layer;
		foreach (Transform child in go.transform) {
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	/// <summary>
	/// 1 gives "1st", 2 "2nd", 3 "3rd", 4 "4th"; 11 to 13 of each hundred take "th" (11th, 112th),
	/// so 21 is "21st" and 111 is "111th".
	/// </summary>
	public static string OrdinalSuffix(int n) {
		int lastTwo = n % 100;
		if (lastTwo >= 11 && lastTwo <= 13) return n + "th";
		switch (n % 10) {
			case 1: return n + "st";
			case 2: return n + "nd";
			case 3: return n + "rd";
			default: return n + "th";
		}
	}

	/// <summary>
	/// Status code of a finished request, read from its status line ("HTTP/1.1 200 OK" gives 200).
	/// 0 when there is no status line.
	/// </summary>
	public static int GetResponseCode(WWW request) {
		string status;
		if (request.responseHeaders == null || !request.responseHeaders.TryGetValue("STATUS", out status)) {
			return 0;
		}

		string[] parts = status.Split(' ');
		int code;
		if (parts.Length > 1 && int.TryParse(parts[1], out code)) {
			return code;
		}
		return 0;
	}

	/// <summary>
	/// Angle in degrees, -180..180, that turns v1 onto v2 about normal, signed as rotations about
	/// an axis are: forward to right about up gives +90.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 normal) {
		return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}
}
