/// <summary>
/// One scoreboard row: a human (aiPhotonViewId -1) or a bot (aiPhotonViewId is its view id, player
/// the master client). A value type: rows are copied, changed and written back.
/// </summary>
public struct ScoreboardEntry {
	public PhotonPlayer player;
	public int aiPhotonViewId;
	public int team;
	public int kills;
	public int deaths;
	public int ping;
	public int performanceRating;
	public string name;
}
