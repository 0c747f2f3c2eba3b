using System.Collections.Generic;

/// <summary>
/// Match-scoped record of the crates whose loot has been taken out. Cleared when a match starts.
/// </summary>
public static class CaptureManager {
	private static readonly HashSet<int> capturedCrates = new HashSet<int>();

	public static void Capture(int crateId) {
		capturedCrates.Add(crateId);
	}

	public static void Reset() {
		capturedCrates.Clear();
	}
}
