using UnityEngine;

/// <summary>
/// Burning effect on a player: its particles run while the component is enabled, so disabling it
/// (MatchManager.Freeze) puts the fire out.
/// </summary>
public class FireEffect : MonoBehaviour {
	private void OnEnable() {
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>()) {
			particles.Play();
		}
	}

	private void OnDisable() {
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>()) {
			particles.Stop();
		}
	}
}
