using UnityEngine;

/// <summary>
/// Footstep surface zone; the map being played is kept here so footsteps can follow it.
/// </summary>
public class FootstepZone : MonoBehaviour {
	public static Level level;
}
