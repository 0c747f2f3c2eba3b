using UnityEngine;

/// <summary>
/// The tutorial match: it starts at once, and once every hologram enemy has been hit the tutorial
/// is marked done and the player goes back to the menus.
/// </summary>
public class TutorialManager : MatchManager {
	[SerializeField]
	private HologramEnemy[] holograms = new HologramEnemy[0];

	private bool finished;

	protected override void Start() {
		base.Start();
		ForceMatchStarted();
	}

	protected override void Update() {
		base.Update();
		if (finished) {
			return;
		}
		foreach (HologramEnemy hologram in holograms) {
			if (hologram.gameObject.activeSelf) {
				return;
			}
		}
		finished = true;
		GameController.SetDoneTutorial();
		LeaveEarly();
	}
}
