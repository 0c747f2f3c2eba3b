using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match HUD: countdown, player list, ping warning, kill feed, and the health-pack and grenade
/// slots the local player fills. It has its own PhotonView, apart from MatchManager's, since both
/// have RPCs named ReportKill and ReportBoundsDeath.
/// </summary>
public class UIManager : Photon.MonoBehaviour {
	private static UIManager instance;

	public HealthSlot healthSlot;
	public GrenadeSlot grenadeSlot;

	[SerializeField]
	private GameObject gameplayUI;
	[SerializeField]
	private Text countdownText;
	[SerializeField]
	private Image countdownFill;
	[SerializeField]
	private Text playerListText;
	[SerializeField]
	private Text playersLeftText;
	[SerializeField]
	private GameObject pingWarning;
	[SerializeField]
	private int pingWarningThreshold = 250;
	[SerializeField]
	private MessageQueue killFeed;
	[SerializeField]
	private float killFeedDuration = 3.0f;

	public static UIManager Instance() {
		return instance;
	}

	private void Awake() {
		instance = this;
	}

	public void HideGameplayUI() {
		gameplayUI.SetActive(false);
	}

	/// <summary>
	/// One line per entry, in the order given: place, name, kills.
	/// </summary>
	public void RefreshPlayerList(List<ScoreboardEntry> entries) {
		List<string> lines = new List<string>();
		for (int i = 0; i < entries.Count; i++) {
			lines.Add(string.Format("{0}. {1}  {2}", i + 1, entries[i].name, entries[i].kills));
		}
		playerListText.text = string.Join("\n", lines.ToArray());
		playersLeftText.text = entries.Count.ToString();
	}

	/// <summary>
	/// Whole seconds left, rounded up, and the share of the wait left; hidden once it is over.
	/// </summary>
	public void UpdateCountdownTimer(float timeLeft, float totalTime) {
		countdownText.gameObject.SetActive(timeLeft > 0.0f);
		countdownText.text = Mathf.CeilToInt(timeLeft).ToString();
		countdownFill.fillAmount = totalTime > 0.0f ? Mathf.Clamp01(timeLeft / totalTime) : 0.0f;
	}

	public void ShowHidePingWarning(int ping) {
		pingWarning.SetActive(ping > pingWarningThreshold);
	}

	[PunRPC]
	private void ReportKill(string killerName, string killeeName) {
		killFeed.Enqueue(string.Format("{0} > {1}", killerName, killeeName), killFeedDuration);
	}

	[PunRPC]
	private void ReportBoundsDeath(string playerName) {
		killFeed.Enqueue(string.Format("> {0}", playerName), killFeedDuration);
	}
}
