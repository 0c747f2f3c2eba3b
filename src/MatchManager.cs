/*
 * Runs one networked match on every client in a Photon room. Awake registers the static instance.
 * Start builds the team tables and starts the background loops, and the master then broadcasts the
 * start countdown. RegisterStartMatch runs StartMatch. There the master client adds AIs and drops
 * loot during the countdown, closes the room, trims extra AIs and tells every player to spawn. The
 * scoreboard list is kept the same on all clients through UpdateMatchScoreboard RPCs (op 0 adds or
 * updates, op 1 removes). A client that becomes master rebuilds team occupancy and re-broadcasts
 * the scoreboard, so master-only state can move between clients mid-match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatchManager : Photon.PunBehaviour {
	public GameType gameType;
	/// <summary>
	/// Local copy of this client's own human entry. UpdateMatchScoreboard writes it whenever an
	/// entry for PhotonNetwork.player with a negative AI view id is added or updated, and MyScore
	/// hands it out.
	/// </summary>
	private ScoreboardEntry _myScore;
	public Arena arena;

	[SerializeField]
	protected GameObject inputManager;

	[SerializeField]
	protected GameObject gameplayCanvas;

	/// <summary>
	/// Only UpdatePlayerCounts writes the player and bot texts, and only Start writes gameText; a
	/// null pair is skipped.
	/// </summary>
	[SerializeField]
	protected Text playersText, numPlayersText, botsText, numBotsText, gameText;

	/// <summary>
	/// Parent for short-lived join messages, each cloned from the joinLeaveEntry template and
	/// destroyed a few seconds later.
	/// </summary>
	[SerializeField]
	Transform joinLeavePanel;
	[SerializeField]
	Text joinLeaveEntry;
	[SerializeField]Color joinColor;
	[SerializeField]Color leaveColor;

	/// <summary>
	/// One entry per participant: humans carry an AI view id below 0, AIs carry their own view id
	/// of 0 or more. SortScores swaps in a new sorted list, so a list obtained earlier from
	/// ScoresList stops receiving later changes.
	/// </summary>
	private List<ScoreboardEntry> scoreboardEntries = new List<ScoreboardEntry> ();
	/// <summary>
	/// Identity-only entries (player and AI view id) for every participant seen dying, filled on
	/// every client by ReportKill and ReportBoundsDeath and checked before crediting a killer who
	/// is no longer on the scoreboard.
	/// </summary>
	private List<ScoreboardEntry> deadPlayers = new List<ScoreboardEntry> ();
	/// <summary>
	/// Registry kept by AddNetworkedPlayer and RemoveNetworkedPlayer; entries can become destroyed
	/// objects, so most loops over it skip nulls.
	/// </summary>
	private List<NetworkedPlayer> networkedPlayers = new List<NetworkedPlayer> ();
	/// <summary>
	/// Recounted by SortScores: entries with a negative AI view id count as real, the rest as fake.
	/// </summary>
	int numRealPlayers;
	int numFakePlayers;
	/// <summary>
	/// Starts at -1 so the first in-game Update always differs from the entry count and pushes a
	/// status update.
	/// </summary>
	int lastPlayerCount = -1;

	/// <summary>
	/// Stands in for room openness when offline or outside a room; CloseRoom clears it and IsOpen
	/// reads it in those cases.
	/// </summary>
	bool isOpen_offline = true;

	/// <summary>
	/// Set in Awake from the concrete type; Start and TeamAssignmentLoop read it, so it must be set
	/// before they run.
	/// </summary>
	public static bool isInTutorial = false;

	private int mapId;

	/// <summary>
	/// Regular teams sized from the room's max players and the game type; their ids run from 0 up.
	/// </summary>
	private TeamDefinition[] teams;
	/// <summary>
	/// Overflow teams, one per max-player slot, whose ids continue after the last regular team id;
	/// filled only when no regular team has room.
	/// </summary>
	private TeamDefinition[] extraTeams;
	/// <summary>
	/// One fixed random normalized point per team id, covering both regular and extra teams.
	/// </summary>
	private Vector2[] teamSpawns;

	/// <summary>
	/// Returns whichever MatchManager ran Awake last, or null before any has.
	/// </summary>
	public static MatchManager Instance() {
		return matchManager;
	}

	/// <summary>
	/// Needs Start to have built teamSpawns. A valid team id always gets the same point chosen in
	/// Start. Any other id, such as -1 for an unassigned player, gets a fresh random point in the
	/// unit square on every call.
	/// </summary>
	public Vector2 GetNormalizedSpawnBasis(int teamId) {
		if (teamId < 0 || teamId >= teamSpawns.Length) {
			return new Vector2(Random.value, Random.value);
		}
		return teamSpawns[teamId];
	}

	public static bool InGame() {
		if (matchManager == null) {
			return false;
		}
		return matchManager.matchStarted;
	}

	#region Object References
	private static MatchManager matchManager;
	#endregion

	/// <summary>
	/// Time.time when Start ran. DeclareArrival uses it to tell late joiners how much countdown is
	/// left.
	/// </summary>
	private float startTime;
	/// <summary>
	/// Set by the first RegisterStartMatch received. Resurrect and OnMasterClientSwitched resend
	/// the start only while it is still false.
	/// </summary>
	private bool registeredStartMatch = false;

	/// <summary>
	/// Update runs one UpdateExpectedUsers pass per pending count, at least 0.5 s apart. Start and
	/// each player connection add one to the count.
	/// </summary>
	private float nextExpectedUsersUpdate;
	private int expectedUsersUpdateCounter = 0;

	/// <summary>
	/// Next Time.time at which Update refreshes the player list. Any scoreboard change refreshes
	/// early and pushes this 5 s out.
	/// </summary>
	float nextPlayerListRefresh;

	/// <summary>
	/// Held so that a repeated RegisterStartMatch can kill the running countdown before starting a
	/// new one.
	/// </summary>
	Job startMatchJob;

	double photonStartTime;

	#region MatchInfo
	/// <summary>
	/// These four values are written by the view owner and read by everyone else in
	/// OnPhotonSerializeView, so remote clients see the master's values.
	/// </summary>
	protected bool matchStarted;
	protected int totalPlayers;
	protected int totalTeams;
	protected int lootDropped;
	#endregion

	/// <summary>
	/// MasterSwitchLoop compares this with the current master to notice a change and restart its
	/// candidate count.
	/// </summary>
	private PhotonPlayer lastMaster;
	private bool android_applicationPaused;
	/// <summary>
	/// Set by EndMatch and LeaveEarly. It lets EndMatch run its teardown once and stops
	/// MasterSwitchLoop.
	/// </summary>
	protected bool hasLeftMatch;
	private bool android_applicationInFocus = true;

	/// <summary>
	/// Mission setup and the tutorial flag come before the instance is published, and all of this
	/// runs before any Start reads isInTutorial.
	/// </summary>
	protected virtual void Awake() {
		// kick off the mission setup
		MissionsManager.Instance().SetupRun();

		if (this is TutorialManager) {
			isInTutorial = true;
		} else {
			isInTutorial = false;
		}
			
		MatchManager.matchManager = this;

		// make sure the input is not frozen
		InputManager.Unfreeze();
	}

	/// <summary>
	/// Linear scan over the registry using squared distances, which order the same as real
	/// distances without a square root. It skips the player itself, nulls, teammates and dead
	/// players, and returns null when none is left. For example, enemies at squared distances 25
	/// and 9 return the one at 9.
	/// </summary>
	public NetworkedPlayer GetNearestEnemy(NetworkedPlayer toPlayer) {
		if (toPlayer == null) {
			return null;
		}

		NetworkedPlayer nearestEnemy = null;
		float minDist = float.PositiveInfinity;
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np == toPlayer) {
				continue;
			}
			if (np == null) {
				continue;
			}
			if (np.IsTeammate(toPlayer)) {
				continue;
			}
			if (!np.IsAlive()) {
				continue;
			}
			float thisDist = (np.transform.position - toPlayer.transform.position).sqrMagnitude;
			if (nearestEnemy == null || thisDist < minDist) {
				nearestEnemy = np;
				minDist = thisDist;
			}
		}
		return nearestEnemy;
	}

	public void WaitForTeamToDie(List<NetworkedPlayer> teammates) {
		StartCoroutine(teamDieLoop(teammates));
	}

	/// <summary>
	/// Polls once a second, so it ends at least one second after being started. It stops when the
	/// list is empty or no member is non-null and alive. It then ends the match with rank
	/// RemainingTeams()+1. For example, if players from 3 teams are still registered, the local
	/// team is shown 4th out of TotalTeams().
	/// </summary>
	IEnumerator teamDieLoop(List<NetworkedPlayer> teammates) {
		bool anyAlive;
		do {
			yield return new WaitForSeconds(1.0f);		
			if (teammates.Count == 0) {
				break;
			}
			anyAlive = false;
			for (int i = 0; i < teammates.Count; i++) {
				if (teammates[i] != null && teammates[i].IsAlive()) {
					anyAlive = true;
					break;
				}
			}
		} while (anyAlive);
		yield return EndWithResults(Instance().RemainingTeams() + 1, Instance().TotalTeams());
	}

	/// <summary>
	/// The match is over for the local team: the gameplay HUD hides, the results fill with its rank,
	/// and the match ends a little later.
	/// </summary>
	public IEnumerator EndWithResults(int rank, int outOf) {
		UIManager.Instance().HideGameplayUI();
		MenuMatchOverMP.Instance().Populate(rank, outOf);
		// Delay between filling the results and EndMatch leaving the room and opening the
		// match-over menu.
		yield return new WaitForSeconds(3.0f);
		EndMatch();
	}

	/// <summary>
	/// Master only. The spawn is placed near the next spawn of the first non-AI teammate found in
	/// the registry, at a random direction and a normalized distance of 0.075 to 0.1. If there is
	/// no such teammate, it goes near its team's spawn basis at the smaller distance of 0.02 to
	/// 0.05.
	/// </summary>
	public void PlaceAINearHumanTeammate(NetworkedPlayer player) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		if (player == null) {
			return;
		}

		Vector2 spawnBasis;
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np == null) {
				continue;
			}
			if (np is AIPlayer) {
				continue;
			}
			if (np.IsTeammate(player)) {
				spawnBasis = Arena.Current().WorldPositionToNormalizedPosition(np.nextSpawnPosition);
				Debug.LogFormat("Setting AI {0} initial position near player {1}", player.name, np.name);
				// A random point in the square [-1,1]² is normalized to give a direction. A vector
				// too short to normalize gives zero in Unity, which puts the spawn exactly on the
				// basis.
				Vector2 offset = (new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f))).normalized * Random.Range(0.075f, 0.1f);
				Vector2 outPos;
				// The offset point is turned into a walkable world position before it is used as
				// the spawn.
				player.SetSpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(spawnBasis + offset, out outPos, true));
				return;
			}
		}

		spawnBasis = GetNormalizedSpawnBasis(player.teamId);
		Vector2 direction = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
		Vector2 offset2 = direction.normalized * Random.Range(0.02f, 0.05f);
		Vector2 outPos2;
		player.SetSpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(spawnBasis + offset2, out outPos2, true));
	}

	/// <summary>
	/// Master only. AI teammates whose next spawn lies more than 0.2 normalized units from this
	/// player's next spawn get a new spawn near it. If the player is itself an AI, its own distance
	/// is 0, so it is never moved.
	/// </summary>
	public void InformAIsOfSpawnChange(NetworkedPlayer player) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		if (player == null) {
			return;
		}

		Vector2 spawnBasis = Arena.Current().WorldPositionToNormalizedPosition(player.nextSpawnPosition);
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np == null) {
				continue;
			}
			if (np is AIPlayer && np.IsTeammate(player)) {
				if (Vector3.Distance(Arena.Current().WorldPositionToNormalizedPosition(np.nextSpawnPosition), Arena.Current().WorldPositionToNormalizedPosition(player.nextSpawnPosition)) <= 0.2f) {
					continue;
				}
				Vector2 direction = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
				Vector2 offset = direction.normalized * Random.Range(0.075f, 0.1f);
				Vector2 outPos;
				// The target is computed now but applied after a random 0.1 to 0.8 s delay, so
				// teammates do not all move in the same frame.
				StartCoroutine(WaitThenSetSpawnPosition(np, Arena.Current().NormalizedPositionToWalkablePosition(spawnBasis + offset, out outPos, true)));
			}
		}
	}

	/// <summary>
	/// The null check covers a player destroyed during the wait; Unity's overloaded equality treats
	/// destroyed objects as null.
	/// </summary>
	IEnumerator WaitThenSetSpawnPosition(NetworkedPlayer np, Vector3 position) {
		yield return new WaitForSeconds(Random.Range(0.1f, 0.8f));
		if (np != null) {
			np.SetSpawnPosition(position);
		}
	}

	/// <summary>
	/// Counts registry entries of type AIPlayer; null entries fail the type test and are not
	/// counted.
	/// </summary>
	public int NumAiPlayers() {
		int aiPlayers = 0;
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np is AIPlayer) {
				aiPlayers++;
			}
		}
		return aiPlayers;
	}

	/// <summary>
	/// Returns -1 when there is no manager, the match has been left, or there is no list; otherwise
	/// the scoreboard count, which includes AIs.
	/// </summary>
	public static int PlayersLeft() {
		if (matchManager == null) {
			return -1;
		}
		if (matchManager.GameHasEnded()) {
			return -1;
		}
		if (matchManager.ScoresList() != null) {
			return matchManager.ScoresList().Count;
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Contains check keeps each player registered once.
	/// </summary>
	public void AddNetworkedPlayer(NetworkedPlayer np) {
		if (!networkedPlayers.Contains(np)) {
			networkedPlayers.Add(np);
		}
	}

	public void RemoveNetworkedPlayer(NetworkedPlayer np) {
		if (networkedPlayers.Contains(np)) {
			networkedPlayers.Remove(np);
		}
	}

	/// <summary>
	/// Returns the live registry, not a copy, so changes made by callers change what every loop
	/// here sees.
	/// </summary>
	public List<NetworkedPlayer> NetworkedPlayers() {
		return networkedPlayers;
	}

	/// <summary>
	/// Returns null, not an empty list, when the AI is null or has no team yet.
	/// </summary>
	public List<AIPlayer> AITeammates(AIPlayer aiPlayer) {
		if (aiPlayer == null || !aiPlayer.HasTeam()) {
			return null;
		}
		List<AIPlayer> teammates = new List<AIPlayer>();
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np == null) {
				continue;
			}
			if (!(np is AIPlayer)) {
				continue;
			}
			if (np.IsTeammate(aiPlayer)) {
				teammates.Add((AIPlayer)np);
			}
		}
		return teammates;
	}

	IEnumerator WaitThenDeclareArrival() {
		// Waits for the end of the frame before the RPC. Only non-masters announce themselves,
		// because the master sends its own RegisterStartMatch from Start.
		yield return new WaitForEndOfFrame();
		if (!PhotonNetwork.isMasterClient) { //different from master. master will go up last, hopefully.
			photonView.RPC("DeclareArrival", PhotonTargets.All, PhotonNetwork.player);
			// Flushes the RPC at once instead of waiting for the next send tick.
			PhotonNetwork.SendOutgoingCommands();
		}
	}

	/// <summary>
	/// Runs every frame in DUO and SQUAD matches. The master seats players into teams; every client
	/// stops once the room is closed, all AIs exist and every registered player has a team. A
	/// client that was not master on the previous frame rebuilds occupancy with RecoverTeams before
	/// seating anyone.
	/// </summary>
	IEnumerator TeamAssignmentLoop() {
		if (isInTutorial) {
			yield break;
		}

		bool foundATeam;

		bool wasMasterClient = false;
		bool endedAsMaster = false;
		while (true) {
			if (PhotonNetwork.isMasterClient) {
				if (!wasMasterClient) {
					RecoverTeams();
				}

				int numAssignedPlayers = 0;
				foreach (NetworkedPlayer np in networkedPlayers) {
					if (np == null) {
						continue;
					}
					if (np.photonView == null) {
						continue;
					}
					// While the room is open AIs are neither counted nor seated, so they only get
					// teams after the room closes.
					if (np is AIPlayer && IsOpen()) {
						continue;
					}
					if (np.HasTeam()) {
						numAssignedPlayers++;
					} else {
						if (np is AIPlayer) {
							int bestTeamId = 0;
							bool hasBestTeamId = false;
							// The modulo walk visits each team once, starting at a random index.
							// With 4 teams and a start of 2, the order is 2, 3, 0, 1.
							int startIndex = Random.Range(0, teams.Length);
							for (int j = startIndex; j < teams.Length + startIndex; j++) { // kinda inefficient but it's not awful
								int teamToCheck = j % teams.Length;
								if (teams[teamToCheck].occupancy < teams[teamToCheck].capacity) {
									if (!hasBestTeamId) {
										bestTeamId = teamToCheck;
										hasBestTeamId = true;
									} else {
										// A strictly greater occupancy is needed to replace the
										// choice, so partly filled teams win. With capacity 2 and
										// occupancies [1,2,2,0], teams 0 and 3 are open and team 0
										// is picked. Ties go to the first open team on the walk.
										if (teams[teamToCheck].occupancy > teams[bestTeamId].occupancy) {
											bestTeamId = teamToCheck;
										}
									}
								}
							}
							// Only reached when every regular team is full; extra teams are
							// scanned from index 0 with the same fullest-open rule.
							if (!hasBestTeamId) { // does an extraTeam
								bestTeamId = 0;
								for (int extraTeamIndex = 0; extraTeamIndex < extraTeams.Length; extraTeamIndex++) {
									if (extraTeams[extraTeamIndex].occupancy < extraTeams[extraTeamIndex].capacity) {
										if (!hasBestTeamId) {
											bestTeamId = extraTeamIndex;
											hasBestTeamId = true;
										} else {
											if (extraTeams[extraTeamIndex].occupancy > extraTeams[bestTeamId].occupancy) {
												bestTeamId = extraTeamIndex;
											}
										}
									}
								}

								AssignTeam(np, extraTeams[bestTeamId].id);
								extraTeams[bestTeamId].occupancy++;
							} else {
								AssignTeam(np, teams[bestTeamId].id);
								teams[bestTeamId].occupancy++;
							}
							// one AI per pass
							break;
						} else { // a human
							string foundPartyId;
							int foundPartySize;
							// A party member joins the team that already lists the party id,
							// without changing occupancy, because the whole party's seats were
							// reserved by its first member.
							if (ParseCustomProperties(np.photonView.owner, out foundPartyId, out foundPartySize)) { // in a party
								bool foundPartyTeam = false;
								TeamDefinition teamToUse = default(TeamDefinition);
								for (int j = 0; j < teams.Length; j++) {
									if (teams[j].parties.Contains(foundPartyId)) {
										teamToUse = teams[j];
										foundPartyTeam = true;
										break;
									}
								}
								if (!foundPartyTeam) { // look in extra teams for this party too
									for (int j = 0; j < extraTeams.Length; j++) {
										if (extraTeams[j].parties.Contains(foundPartyId)) {
											teamToUse = extraTeams[j];
											foundPartyTeam = true;
											break;
										}
									}
								}
								if (foundPartyTeam) { // found party team
									AssignTeam(np, teamToUse.id);
								} else { // does not have party team. assign
									int startIndex = Random.Range(0, teams.Length);
									foundATeam = false;
									for (int j = startIndex; j < teams.Length + startIndex; j++) {
										int teamToCheck = j % teams.Length;
										// The first member of a new party needs a team with room
										// for the whole party size, and reserves all of it. In DUO
										// with capacity 2, a party of 2 takes an empty team; its
										// second member later joins by party id.
										if (teams[teamToCheck].capacity - teams[teamToCheck].occupancy >= foundPartySize) {
											teamToUse = teams[teamToCheck];
											AssignTeam(np, teamToUse.id);
											teams[teamToCheck].occupancy += foundPartySize;
											if (!teams[teamToCheck].parties.Contains(foundPartyId)) {
												teams[teamToCheck].parties.Add(foundPartyId);
											}
											foundATeam = true;
											break;
										}
									}
									if (!foundATeam) {
										for (int k = 0; k < extraTeams.Length; k++) {
											if (extraTeams[k].capacity - extraTeams[k].occupancy >= foundPartySize) {
												teamToUse = extraTeams[k];
												AssignTeam(np, teamToUse.id);
												extraTeams[k].occupancy += foundPartySize;
												if (!extraTeams[k].parties.Contains(foundPartyId)) {
													extraTeams[k].parties.Add(foundPartyId);
												}
												foundATeam = true;
												break;
											}
										}
									}
								}
							} else { // just assign to a team
								// A human not in a party takes one free seat, first on a regular
								// team from a random start, then on the first extra team with
								// room. A player who fits nowhere stays unseated and is retried
								// next frame.
								int startIndex = Random.Range(0, teams.Length);
								foundATeam = false;
								for (int j = startIndex; j < teams.Length + startIndex; j++) {
									int teamToCheck = j % teams.Length;
									if (teams[teamToCheck].capacity - teams[teamToCheck].occupancy >= 1) {
										TeamDefinition teamToUse = teams[teamToCheck];
										AssignTeam(np, teamToUse.id);
										teams[teamToCheck].occupancy += 1;
										foundATeam = true;
										break;
									}
								}

								if (!foundATeam) {
									for (int k = 0; k < extraTeams.Length; k++) {
										if (extraTeams[k].capacity - extraTeams[k].occupancy >= 1) {
											TeamDefinition teamToUse = extraTeams[k];
											AssignTeam(np, teamToUse.id);
											extraTeams[k].occupancy += 1;
											foundATeam = true;
											break;
										}
									}
								}
							}
						}
					}
				}
				if (!IsOpen()) {	
					// The AI target is the smaller of the server's limit for this map and the free
					// human slots. With 20 max players, 15 humans and a limit of 10, it is 5.
					int maxAiPlayers = Mathf.RoundToInt(Mathf.Min(ServerSideSettings.CurrentSettings().MaxAiPlayers(mapId), PhotonNetwork.room.MaxPlayers - PhotonNetwork.room.PlayerCount));
					if (NumAiPlayers() >= maxAiPlayers && numAssignedPlayers >= networkedPlayers.Count) {
						endedAsMaster = true;
						break;
					}
				}
				wasMasterClient = true;
			} else {
				// Non-masters never change the tables; they only wait for the same finish
				// condition using the teams broadcast by the master.
				if (!IsOpen()) {
					int maxAiPlayers = Mathf.RoundToInt(Mathf.Min(ServerSideSettings.CurrentSettings().MaxAiPlayers(mapId), PhotonNetwork.room.MaxPlayers - PhotonNetwork.room.PlayerCount));
					int totalNumAssignedPlayers = 0;
					foreach (NetworkedPlayer thisPlayer in networkedPlayers) {
						if (thisPlayer != null) {
							if (thisPlayer.HasTeam()) {
								totalNumAssignedPlayers++;
							}
						}
					}
					if (NumAiPlayers() >= maxAiPlayers && totalNumAssignedPlayers >= networkedPlayers.Count) {
						break;
					}
				} 
				wasMasterClient = false;
			}
			yield return null;
		}
		// Teams with at least one occupied seat are counted across both arrays.
		int numTeams = 0;
		foreach (TeamDefinition teamDef in teams) {
			if (teamDef.occupancy > 0) {
				numTeams++;
			}
		}
		foreach (TeamDefinition teamDef in extraTeams) {
			if (teamDef.occupancy > 0) {
				numTeams++;
			}
		}
		// other clients receive the team count from the master
		if (endedAsMaster) {
			totalTeams = numTeams;
		}
		PrintTeams();
	}

	void PrintTeams() {
	}

	/// <summary>
	/// Broadcasts the team on the player's own view. It then adds or updates the scoreboard entry
	/// with kills and deaths of 0. AIs are keyed on the scoreboard by the master client plus their
	/// view id, humans by their owner.
	/// </summary>
	void AssignTeam(NetworkedPlayer toPlayer, int teamId) {
		if (toPlayer == null) {
			return;
		}
		if (toPlayer.photonView == null) {
			return;
		}
		toPlayer.photonView.RPC("AssignTeam", PhotonTargets.All, teamId);
		photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
			0, // op
			toPlayer is AIPlayer ? PhotonNetwork.masterClient : toPlayer.photonView.owner, // player
			toPlayer.AiPhotonViewId(),
			teamId,
			0, // kills
			0 // deaths
			);
	}

	/// <summary>
	/// Rebuilds both tables' occupancy and party lists from the teams players already hold. Each
	/// party adds its full size once, on the first member seen; AIs and humans outside parties add
	/// 1. This matches how TeamAssignmentLoop reserves seats.
	/// </summary>
	void RecoverTeams() {
		// reset all teams
		for (int i = 0; i < teams.Length; i++) {
			teams[i].occupancy = 0;
			teams[i].parties.Clear();
		}
		for (int i = 0; i < extraTeams.Length; i++) {
			extraTeams[i].occupancy = 0;
			extraTeams[i].parties.Clear();
		}
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np == null) {
				continue;
			}
			if (np.photonView == null) {
				continue;
			}
			if (!np.HasTeam()) {
				continue;
			}
			// an ai can't belong to a party: it counts one toward its team
			bool isAi = np is AIPlayer;
			for (int i = 0; i < teams.Length; i++) {
				if (teams[i].id == np.teamId) { // np belongs to this team
					string partyId;
					int partySize;
					if (!isAi && ParseCustomProperties(np.photonView.owner, out partyId, out partySize)) { // np belongs to a party
						if (teams[i].parties.Contains(partyId)) {
							break;
						} else {
							teams[i].parties.Add(partyId);
							teams[i].occupancy += partySize;
							break;
						}
					} else {
						teams[i].occupancy += 1;
						break;
					}
				}
			}
			for (int i = 0; i < extraTeams.Length; i++) {
				if (extraTeams[i].id == np.teamId) {
					string partyId;
					int partySize;
					if (!isAi && ParseCustomProperties(np.photonView.owner, out partyId, out partySize)) {
						if (extraTeams[i].parties.Contains(partyId)) {
							break;
						} else {
							extraTeams[i].parties.Add(partyId);
							extraTeams[i].occupancy += partySize;
							break;
						}
					} else {
						extraTeams[i].occupancy += 1;
						break;
					}
				}
			}
		}
	}


	protected virtual void Start () {
		// Keeps the device screen from sleeping during the match.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF);
		// Assumes the room's custom properties hold an int under "map"; the cast fails otherwise.
		this.mapId = (int)PhotonNetwork.room.CustomProperties["map"];
		FootstepZone.level = (Level)mapId;

		ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.room.CustomProperties;
		// The room's game type wins; the locally selected one is used only when the room carries
		// none.
		if (customProperties != null && customProperties.ContainsKey("gameType")) {
			gameType = (GameType)customProperties["gameType"];
		} else {
			gameType = GameController.SelectedGameType;
		}

		// The check runs before the flag is set below, so difficulty is forced to MEDIUM only
		// online, outside the tutorial, from the second game on.
		if (!NetworkManagerWiz.IsInOfflineMode() && !isInTutorial) {
			if (PlayerPrefs.HasKey("hasPlayedFirstGame")) {
				GameController.difficulty = Difficulty.MEDIUM;
			}
		}
		if (!isInTutorial) {
			PlayerPrefs.SetInt("hasPlayedFirstGame", 1);
		}

		foreach (PhotonPlayer player in PhotonNetwork.playerList) {
			// check for any party
			string foundPartyId;
			int foundPartySize;
			ParseCustomProperties(player, out foundPartyId, out foundPartySize);
		}

		// Team count is max players divided by team size, using integer division. With 20 max
		// players: SOLO gives 20 teams of 1, DUO 10 of 2, SQUAD 5 of 4. With 18, SQUAD gives 4.
		int teamSize = 1;
		switch (gameType) {
			case GameType.SOLO:
				teams = new TeamDefinition[PhotonNetwork.room.MaxPlayers];
				teamSize = 1;
				break;
			case GameType.DUO:
				teams = new TeamDefinition[PhotonNetwork.room.MaxPlayers / 2];
				teamSize = 2;
				break;
			case GameType.SQUAD:
				teams = new TeamDefinition[PhotonNetwork.room.MaxPlayers / 4];
				teamSize = 4;
				break;
			default:
				Debug.LogErrorFormat("NO GAMETYPE?");
				break;
		}

		// Extra team ids start at teams.Length. For DUO with 20 max players, regular ids are 0–9
		// and extra ids 10–29.
		extraTeams = new TeamDefinition[PhotonNetwork.room.MaxPlayers];

		for (int i = 0; i < teams.Length; i++) {
			TeamDefinition teamDef = new TeamDefinition();
			teamDef.id = i;
			teamDef.capacity = teamSize;
			teamDef.occupancy = 0;
			teamDef.parties = new List<string>();
			teams[i] = teamDef;
		}

		for (int i = 0; i < extraTeams.Length; i++) {
			TeamDefinition extraTeamDef = new TeamDefinition();
			extraTeamDef.id = teams.Length + i;
			extraTeamDef.capacity = teamSize;
			extraTeamDef.occupancy = 0;
			extraTeamDef.parties = new List<string>();
			extraTeams[i] = extraTeamDef;
		}

		// Random.value is inclusive of 0 and 1, so each spawn basis lies in the closed unit
		// square.
		teamSpawns = new Vector2[teams.Length + extraTeams.Length];

		for (int i = 0; i < teamSpawns.Length; i++) {
			teamSpawns[i] = new Vector2(Random.value, Random.value);
		}

		// SOLO matches never run team assignment.
		if (gameType != GameType.SOLO) {
			StartCoroutine(TeamAssignmentLoop());
		}

		// Shows a join message per player already in the room. The lifetime is 4 minus
		// InverseLerp(0, count, j), so earlier entries stay longer. With 4 players the lifetimes
		// are 4, 3.75, 3.5 and 3.25 s.
		if (joinLeavePanel != null && joinLeaveEntry) {
			for (int j=0; j<PhotonNetwork.playerList.Length;j++){
				var player = PhotonNetwork.playerList[j];
				if (player==null) {continue;}
				var obj= Instantiate<Text> (joinLeaveEntry, joinLeavePanel); 
					if (player == PhotonNetwork.player) {
						// The local player's own name is wrapped in a rich-text color tag.
						obj.text = Localizer.String("gr_76",false, string.Format ("<color=#CCFFFF>{0}</color>", player.NickName)); 
					} else {
						obj.text = Localizer.String("gr_76",false, player.NickName);
					}
					obj.color = joinColor;
					obj.gameObject.SetActive(true);
					Destroy (obj.gameObject,4-Mathf.InverseLerp(0f,PhotonNetwork.playerList.Length,j));
			} 
		}
			
		StartCoroutine (WaitThenDeclareArrival ());

		// Recorded after the arrival coroutine is started but before it runs, so DeclareArrival
		// answers measure from here.
		startTime = Time.time;

		MenuMatchOverMP.Instance().ClearDonePopulate();
		ConnectionOverlay.Instance().HideAll();

		MenuMatchOverMP.coinsCollected = 0;

		// Sets the Photon player name from the stored name; UpdateMatchScoreboard later copies
		// player.name into entries.
		PhotonNetwork.player.name = PlayerPrefs.GetString("playerName");

		StartCoroutine(ReportPingLoop(5.0f));

		StartCoroutine(MasterSwitchLoop());

		// just to be safe
		MenusManager.Instance().CloseAllMenus();

		// ready the scoreboard
		photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
			0, // op
			PhotonNetwork.player, // player
			-1, // playerAiPhotonViewId
			0, // team
			0, // kills
			0 // deaths
		);

		// A repeated add for the same player and view id only updates the existing entry.
		if (PhotonNetwork.isMasterClient) {
			photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
				0, // op
				PhotonNetwork.player, // player
				-1, // playerAiPhotonViewId
				0, // team
				0, // kills
				0 // deaths
			);
			// The countdown sent is the full length minus the master's own ping in seconds.
			// Receivers subtract their own ping again. With 30 s, 100 ms here and 80 ms there, the
			// countdown becomes 29.82 s.
			photonView.RPC("RegisterStartMatch", PhotonTargets.All, StartTimerLength() - PhotonNetwork.GetPing() / 1000.0f, StartTimerLength());
		}

		arena.Initialize();

		CaptureManager.Reset();

		PhotonNetwork.SendOutgoingCommands();

		UpdatePlayerCounts();

		if (gameText != null) {
			if (PhotonNetwork.room != null && !string.IsNullOrEmpty(PhotonNetwork.room.Name)) {
				// Shows the last five characters of the room name upper-cased, so the name must be
				// at least five characters long.
				gameText.text = Localizer.String("gr_81", true, PhotonNetwork.room.Name.Substring(PhotonNetwork.room.Name.Length - 5).ToUpper());
			} else {
				gameText.text = string.Empty;
			}
		}

		StartCoroutine(Resurrect());

		// Queues one UpdateExpectedUsers pass for Update to run.
		IncrementExpectedUsersUpdate();
	}

	/// <summary>
	/// If enabled, waits 5 s. If no start countdown has arrived by then, one client makes itself
	/// master and broadcasts a start at half the normal length. For example, 30 s becomes 15 s.
	/// </summary>
	IEnumerator Resurrect() { // technical term, i just made it up
		if (!ServerSideSettings.CurrentSettings().resurrect) {
			yield break;
		}

		yield return new WaitForSeconds(5.0f);

		if (!registeredStartMatch && PhotonNetwork.player != null) { // last ditch effort to save this waaaaaaaa
			if (ServerSideSettings.CurrentSettings().safeResurrect) {
				// With safeResurrect, a client gives up if any non-master player has a higher ID.
				// Only the highest-ID candidate goes on.
				foreach (PhotonPlayer player in PhotonNetwork.playerList) {
					if (player.ID > PhotonNetwork.player.ID && !player.IsMasterClient) {
						yield break;
					}
				}
			}
			// go for it
			if (PhotonNetwork.isMasterClient) { // already...
				yield return new WaitForSeconds(2.0f);
				if (!PhotonNetwork.isMasterClient) {
					yield break;
				}
			}
			PhotonNetwork.SetMasterClient(PhotonNetwork.player);
			if (ServerSideSettings.CurrentSettings().closeOnResurrect) {
				CloseRoom();
			}
			photonView.RPC("RegisterStartMatch", PhotonTargets.All, StartTimerLength() / 2.0f - PhotonNetwork.GetPing() / 1000.0f, StartTimerLength() / 2.0f);
		}
	}

	protected virtual void Update () {
		// Refreshes the player list at most every 5 s here. Scoreboard changes also refresh it and
		// push this time further out.
		if (Time.time >= nextPlayerListRefresh) {
			UIManager.Instance().RefreshPlayerList(scoreboardEntries);
			nextPlayerListRefresh = Time.time + 5.0f;
		}

		if (InGame()) {
			// Sends a status update once for each change in the number of scoreboard entries
			// during the match.
			if (scoreboardEntries.Count != lastPlayerCount) {
				NetworkManagerWiz.Instance().UpdateStatus (null);
				lastPlayerCount = scoreboardEntries.Count;
			}
		}

		// trick used in BOTH master clients to update expected-users
		if (expectedUsersUpdateCounter > 0) {
			// Spaces the queued passes 0.5 s apart and runs one per interval until the counter
			// reaches 0.
			if (Time.time > nextExpectedUsersUpdate) {
				UpdateExpectedUsers();
				expectedUsersUpdateCounter--;
				nextExpectedUsersUpdate = Time.time + 0.5f;
			}
		}
	}

	protected void IncrementExpectedUsersUpdate() {
		expectedUsersUpdateCounter++;
	}

	/// <summary>
	/// Does nothing outside a room. Each label pair is written only when both labels exist.
	/// </summary>
	protected void UpdatePlayerCounts() {
		if (PhotonNetwork.room == null) {
			return;
		}
		if (numPlayersText != null && playersText != null) {
			numPlayersText.text = PhotonNetwork.room.PlayerCount.ToString();
			// Key gr_138 is used when the count is exactly 1, gr_71 otherwise; the bot label uses
			// gr_169 and gr_72 the same way.
			if (PhotonNetwork.room.PlayerCount == 1) {
				playersText.text = Localizer.String("gr_138");
			} else {
				playersText.text = Localizer.String("gr_71");
			}
		}
		if (numBotsText != null && botsText != null) {
			// Bots shown are the smaller of free human slots and the server's map limit. With 20
			// max and 19 humans, it shows 1.
			int maxAiPlayers = Mathf.Min(PhotonNetwork.room.MaxPlayers - PhotonNetwork.room.PlayerCount, ServerSideSettings.CurrentSettings().MaxAiPlayers(mapId));
			numBotsText.text = maxAiPlayers.ToString();
			if (maxAiPlayers == 1) {
				botsText.text = Localizer.String("gr_169");
			} else {
				botsText.text = Localizer.String("gr_72");
			}
		}
	}

	#region Match Start RPC's
	[PunRPC]
	protected void RegisterStartMatch(float timeToStart, float totalTime) {
		// A later call replaces the running countdown instead of adding a second one.
		registeredStartMatch = true;
		if (startMatchJob != null) {
			startMatchJob.Kill();
		}
		// The receiver subtracts its own ping as well. A result below zero starts at once with a
		// zero wait, while keeping the full total for the countdown display.
		timeToStart -= PhotonNetwork.GetPing() / 1000.0f;
		if (timeToStart >= 0) {
			startMatchJob = new Job (StartMatch (timeToStart, totalTime));
		} else {
			startMatchJob = new Job (StartMatch (0.0f, totalTime));
		}
	}


	/// <summary>
	/// Two phases. Until 4 s before the end the room may stay open. After that it is closed and the
	/// master fills AI slots and finishes loot. Then the master trims extra AIs and sends DoSpawn.
	/// Recovery stages follow on any client.
	/// </summary>
	protected virtual IEnumerator StartMatch(float waitTime, float totalTime) {
		int extraNumDrops = ServerSideSettings.CurrentSettings().extra_numDrops;
		// Extra drops are capped at 300 for totalDrops.
		if (extraNumDrops > 300) {
			extraNumDrops = 300;
		}
		LootArea[] lootAreas = Arena.Current().lootAreas; // only the master client's initial loot counts
		int totalDrops = lootAreas.Length + extraNumDrops;
		// Whether this client was master on the previous frame. A client that has just become
		// master resets lootDropped to the larger of its synced count and the number of
		// WorldPickup objects in the scene, which stops it from dropping loot that already exists.
		bool wasMasterClient = PhotonNetwork.isMasterClient;
		// A client that already sees the match as started skips the countdown and goes straight to
		// the recovery stages.
		if (!matchStarted) {
			// With waitTime 25, totalTime 30 and Time.time 100: endTime is 125, startTime 95 and
			// closeTime 121. The countdown first shows 30 - (100 - 95) = 25.
			float endTime = Time.time + waitTime;
			float startTime = endTime - totalTime;
			float closeTime = endTime - 4.0f;
			float nextAiAddTime = Time.time + UnityEngine.Random.Range(1.0f, 5.0f);
			// The wait is spread across all drops. With 25 s, 10 loot areas and 15 extra drops,
			// one item falls each second.
			float lootAddInterval = waitTime / (lootAreas.Length + ServerSideSettings.CurrentSettings().extra_numDrops);
			float nextLootAddTime = Time.time + lootAddInterval;

			DebugWindow.PrintMessage(string.Format("startTime={0}, closeTime={1}, endTime={2}", startTime, closeTime, endTime), Color.Lerp(Color.yellow, Color.red, 0.5f));

			int maxPlayersForAI = ServerSideSettings.CurrentSettings().MaxAiPlayers(this.mapId);
			totalPlayers = 1;
			int numAIs = 0;

			wasMasterClient = PhotonNetwork.isMasterClient;
			// On each frame until closeTime, the countdown is updated. Full rooms may close early.
			// The master adds at most one AI every 0.1 to 5 s while humans plus AIs are below max
			// and AIs are below the map limit.
			while (Time.time <= closeTime) {
				UIManager.Instance().UpdateCountdownTimer(totalTime - (Time.time - startTime), totalTime);
				yield return new WaitForEndOfFrame();
				if (PhotonNetwork.room == null) {
					yield break;
				}
				if (ServerSideSettings.CurrentSettings().closeFullRooms) {
					if (IsOpen()) {
						if (PhotonNetwork.room.PlayerCount == PhotonNetwork.room.MaxPlayers) {
							CloseRoom();
							// Pauses the loop for half a second after closing a full room.
							yield return new WaitForSeconds(0.5f);
						}
					}
				}
				if (PhotonNetwork.isMasterClient) {
					if (PhotonNetwork.room == null) {
						yield break;
					}
					if (Time.time >= nextAiAddTime) {
						numAIs = NumAiPlayers();
						totalPlayers = numAIs + PhotonNetwork.room.PlayerCount;
						if (totalPlayers < PhotonNetwork.room.MaxPlayers && numAIs < maxPlayersForAI) {
							CreateAIs(1, false);
						}
						nextAiAddTime = Time.time + UnityEngine.Random.Range(0.1f, 5.0f);
					}

					if (!wasMasterClient) {
						lootDropped = Mathf.Max(lootDropped, FindObjectsOfType<WorldPickup>().Length);
					}
					if (Time.time >= nextLootAddTime) {
						// Area loot is spawned by index first, one area per drop, then extra loot
						// until totalDrops is reached.
						if (lootDropped < lootAreas.Length) {
							Arena.Current().SpawnAreaLoot(lootDropped);
							lootDropped += 1;
						} else if (lootDropped < totalDrops) {
							Arena.Current().SpawnExtraLoot();
							lootDropped += 1;
						}
						nextLootAddTime = Time.time + lootAddInterval;
					}

					wasMasterClient = true;
				} else {
					wasMasterClient = false;
				}
 			}
			DebugWindow.PrintMessage("Time to close the room...", Color.cyan);

			// Closes the room 4 s before the end, so no one else can join through an open room
			// from here on.
			CloseRoom();

			while (Time.time <= endTime) {
				if (PhotonNetwork.room == null) {
					yield break;
				}
				UIManager.Instance().UpdateCountdownTimer(totalTime - (Time.time - startTime), totalTime);
				yield return new WaitForEndOfFrame();
				if (PhotonNetwork.isMasterClient) {
					if (Time.time >= nextAiAddTime) {
						numAIs = NumAiPlayers();
						if (PhotonNetwork.room == null) {
							yield break;
						}
						totalPlayers = numAIs + PhotonNetwork.room.PlayerCount;
						if (totalPlayers < PhotonNetwork.room.MaxPlayers && numAIs < maxPlayersForAI) {
							CreateAIs(1, false);
						}
						// In the last seconds the AI interval drops to 0.1 to 0.5 s.
						nextAiAddTime = Time.time + UnityEngine.Random.Range(0.1f, 0.5f);
					}

					if (!wasMasterClient) {
						lootDropped = Mathf.Max(lootDropped, FindObjectsOfType<WorldPickup>().Length);
					}
					if (Time.time >= nextLootAddTime) {
						if (lootDropped < lootAreas.Length) {
							Arena.Current().SpawnAreaLoot(lootDropped);
							lootDropped += 1;
						} else if (lootDropped < totalDrops) {
							Arena.Current().SpawnExtraLoot();
							lootDropped += 1;
						}
						nextLootAddTime = Time.time + lootAddInterval;
					}

					wasMasterClient = true;
				} else {
					wasMasterClient = false;
				}
			}

			if (PhotonNetwork.room == null) {
				yield break;
			}

			// When the countdown ends, the master adds one AI per frame until the room or the
			// map's AI limit is reached.
			if (PhotonNetwork.isMasterClient) {
				numAIs = NumAiPlayers();
				if (PhotonNetwork.room == null) {
					yield break;
				}
				totalPlayers = numAIs + PhotonNetwork.room.PlayerCount;
				while (totalPlayers < PhotonNetwork.room.MaxPlayers && numAIs < maxPlayersForAI) {
					if (PhotonNetwork.room == null) {
						yield break;
					}
					CreateAIs(1, false);
					yield return new WaitForEndOfFrame();
					numAIs = NumAiPlayers();
					if (PhotonNetwork.room == null) {
						yield break;
					}
					totalPlayers = numAIs + PhotonNetwork.room.PlayerCount;
				}
			}

			if (PhotonNetwork.isMasterClient) {
				if (!wasMasterClient) {
					lootDropped = Mathf.Max(lootDropped, FindObjectsOfType<WorldPickup>().Length);
				}
				// Then drops any remaining loot, one item per frame.
				while (lootDropped < totalDrops) {
					yield return new WaitForEndOfFrame();
					if (PhotonNetwork.room == null) {
						yield break;
					}
					if (lootDropped < lootAreas.Length) {
						Arena.Current().SpawnAreaLoot(lootDropped);
						lootDropped += 1;
					} else if (lootDropped < totalDrops) {
						Arena.Current().SpawnExtraLoot();
						lootDropped += 1;
					}
				}
			}

			if (PhotonNetwork.room == null) {
				yield break;
			}

			totalPlayers = PhotonNetwork.room.PlayerCount + FindObjectsOfType<AIPlayer>().Length;
			UIManager.Instance().UpdateCountdownTimer(0.0f, waitTime);

			yield return new WaitForEndOfFrame();
			CloseRoom();

			if (!matchStarted && PhotonNetwork.room != null && PhotonNetwork.isMasterClient) {
				// start match
				totalPlayers = PhotonNetwork.room.PlayerCount + NumAiPlayers();
				// Removes AIs beyond max players, one per frame. With 20 max, 18 humans and 3 AIs,
				// one is removed.
				if (totalPlayers > PhotonNetwork.room.MaxPlayers) {
					int aiPlayersToRemove = totalPlayers - PhotonNetwork.room.MaxPlayers;
					AIPlayer aiToRemove = FindObjectOfType<AIPlayer>();
					while (aiToRemove != null && aiPlayersToRemove > 0) {
						if (PhotonNetwork.room == null) {
							yield break;
						}
						aiToRemove.photonView.RPC("Remove", PhotonTargets.All);
						aiPlayersToRemove--;
						yield return new WaitForEndOfFrame();

						aiToRemove = FindObjectOfType<AIPlayer>();
					}
				}

				DebugWindow.PrintMessage("Time to spawn the players...", Color.cyan);
				if (PhotonNetwork.room == null) {
					yield break;
				}
				// DoSpawn goes to each player's owner, and to the master for AIs. Setting
				// matchStarted afterwards reaches other clients through OnPhotonSerializeView.
				foreach (NetworkedPlayer np in FindObjectsOfType<NetworkedPlayer>()) {
					if (np != null && np.photonView != null) {
						np.photonView.RPC("DoSpawn", np is AIPlayer ? PhotonNetwork.masterClient : np.photonView.owner);
					}
				}
				if (PhotonNetwork.room == null) {
					yield break;
				}
				totalPlayers = PhotonNetwork.room.PlayerCount + FindObjectsOfType<AIPlayer>().Length;
				matchStarted = true;
			}
		}

		// Runs on every path, including clients that skipped the countdown.
		CloseRoom();

		yield return new WaitForSeconds(3.0f);

		// Three seconds after the start, a client whose own player has not spawned may take over
		// as master and send DoSpawn to everyone.
		if (ServerSideSettings.CurrentSettings().forceSpawns && NetworkedPlayer.myPlayer != null && !NetworkedPlayer.myPlayer.hasSpawned) { // IM FORCING IT!!!!!!
			DebugWindow.PrintMessage("CONSIDER RECOVERY...", Color.red);
			if (PhotonNetwork.player != null) {
				bool doIt = true;
				if (ServerSideSettings.CurrentSettings().safeForceSpawns) {
					foreach (PhotonPlayer player in PhotonNetwork.playerList) {
						// With safeForceSpawns, the client gives up if any non-master player has a
						// lower ID. Only the lowest-ID candidate goes on.
						if (player.ID < PhotonNetwork.player.ID && !player.IsMasterClient) {
							doIt = false;
							break;
						}
					}
				}
				if (doIt) {
					DebugWindow.PrintMessage("TRY RECOVERY...", Color.red);
					bool skip = false;
					if (PhotonNetwork.isMasterClient) { // already...
						yield return new WaitForSeconds(2.0f);
						if (!PhotonNetwork.isMasterClient) {
							skip = true;
						}
					}
					if (!skip) {
						PhotonNetwork.SetMasterClient(PhotonNetwork.player);
						yield return new WaitForSeconds(2.0f);
						foreach (NetworkedPlayer np in FindObjectsOfType<NetworkedPlayer>()) {
							if (np != null && np.photonView != null) {
								np.photonView.RPC("DoSpawn", np is AIPlayer ? PhotonNetwork.masterClient : np.photonView.owner);
							}
						}
						matchStarted = true;
					}
				}
			}
		}

		// Snapshot for the later no-progress check. On non-masters lootDropped is overwritten by
		// the master's synced value, so a change shows that the master is still dropping loot.
		int oldLootCount = lootDropped;
		// A master with masterLootRecovery enabled first asks every pickup to redo its setup, then
		// drops whatever is still missing.
		if (ServerSideSettings.CurrentSettings().masterLootRecovery && PhotonNetwork.isMasterClient) {
			if (ServerSideSettings.CurrentSettings().lootSetupRecovery) {
				foreach (WorldPickup pickup in FindObjectsOfType<WorldPickup>()) {
					pickup.RecoverSetup();
				}
			}
			// keep going
			while (lootDropped < totalDrops) {
				yield return new WaitForEndOfFrame();
				if (PhotonNetwork.room == null) {
					yield break;
				}
				if (lootDropped < lootAreas.Length) {
					Arena.Current().SpawnAreaLoot(lootDropped);
					lootDropped += 1;
				} else if (lootDropped < totalDrops) {
					Arena.Current().SpawnExtraLoot();
					lootDropped += 1;
				}
			}
		}
		yield return new WaitForSeconds(3.0f);
		DebugWindow.PrintMessage(string.Format("loot={0}, totalDrops={1}...", lootDropped, totalDrops), Color.yellow);
		if (ServerSideSettings.CurrentSettings().otherLootRecovery) {
			bool haventSetupYet = false;
			if (ServerSideSettings.CurrentSettings().lootSetupRecovery) {
				foreach (WorldPickup pickup in FindObjectsOfType<WorldPickup>()) {
					if (!pickup.IsSetUp()) {
						haventSetupYet = true;
						break;
					}
				}
			}
			// && binds tighter than ||. Recovery runs when any pickup is not set up, or when the
			// count has not moved since the snapshot and is still below totalDrops.
			if (haventSetupYet || lootDropped == oldLootCount && lootDropped < totalDrops) {
				if (PhotonNetwork.player != null) {
					bool doIt = true;
					// With safeLootRecovery, the client gives up if a non-master player has a
					// higher ID.
					if (ServerSideSettings.CurrentSettings().safeLootRecovery) {
						foreach (PhotonPlayer player in PhotonNetwork.playerList) {
							if (player.ID > PhotonNetwork.player.ID && !player.IsMasterClient) {
								doIt = false;
								break;
							}
						}
					}
					if (doIt) {
						DebugWindow.PrintMessage("TRY LOOT RECOVERY...", Color.red);
						bool skip = false;
						if (PhotonNetwork.isMasterClient) { // already...
							yield return new WaitForSeconds(2.0f);
							if (!PhotonNetwork.isMasterClient) {
								skip = true;
							}
						}
						if (!skip) {
							PhotonNetwork.SetMasterClient(PhotonNetwork.player);
							yield return new WaitForSeconds(2.0f);
							// keep going
							if (haventSetupYet) {
								foreach (WorldPickup pickup in FindObjectsOfType<WorldPickup>()) {
									pickup.RecoverSetup();
								}
							}
							while (lootDropped < totalDrops) {
								yield return new WaitForEndOfFrame();
								if (PhotonNetwork.room == null) {
									yield break;
								}
								if (lootDropped < lootAreas.Length) {
									Arena.Current().SpawnAreaLoot(lootDropped);
									lootDropped += 1;
								} else if (lootDropped < totalDrops) {
									Arena.Current().SpawnExtraLoot();
									lootDropped += 1;
								}
							}
						}
					}
				}
			}
		}
	}

	public void ForceMatchStarted() {
		matchStarted = true;
	}
	#endregion

	/// <summary>
	/// Online it closes the Photon room. The offline flag is cleared in every case.
	/// </summary>
	public void CloseRoom() {
		if (!PhotonNetwork.offlineMode && PhotonNetwork.room != null) {
			PhotonNetwork.room.IsOpen = false;
		}
		isOpen_offline = false;
	}

	/// <summary>
	/// Online this reads the room's own flag; offline or outside a room it reads the local flag.
	/// </summary>
	public bool IsOpen() {
		if (!PhotonNetwork.offlineMode && PhotonNetwork.room != null) {
			return PhotonNetwork.room.IsOpen;
		}
		return isOpen_offline;
	}

	public bool MatchStarted() {
		return matchStarted;
	}

	public int TotalPlayers() {
		return totalPlayers;
	}

	public int TotalTeams() {
		return totalTeams;
	}

	/// <summary>
	/// Counts scoreboard entries, so AIs are included.
	/// </summary>
	public int RemainingPlayers() {
		return scoreboardEntries.Count;
	}

	/// <summary>
	/// Counts distinct team ids among registered players that have a team. IsAlive is not checked.
	/// Registered teams 2, 2 and 5 plus one unseated player give 2.
	/// </summary>
	public int RemainingTeams() {
		List<int> remainingTeamIds = new List<int>();
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np == null) {
				continue;
			}
			if (np.HasTeam() && !remainingTeamIds.Contains(np.teamId)) {
				remainingTeamIds.Add(np.teamId);
			}
		}
		return remainingTeamIds.Count;
	}
	#region Multiplayer Sync
	public static float StartTimerLength() {
		if (NetworkManagerWiz.IsInOfflineMode()) {
			return ServerSideSettings.CurrentSettings().offlineMatchmakingLength;
		} else {
			return ServerSideSettings.CurrentSettings().onlineMatchmakingLength;
		}
	}

	/// <summary>
	/// Starts after one countdown length and checks every 3 s. A non-master compares its own ping
	/// and performance with the lowest positive ping among all other entries. After three checks in
	/// a row as the better candidate, it makes itself master.
	/// </summary>
	IEnumerator MasterSwitchLoop() {
		int loopsAsBestCandidate = 0;

		yield return new WaitForSeconds(StartTimerLength());
		while (true) {
			yield return new WaitForSeconds(3.0f);
			if (hasLeftMatch) {
				yield break;
			}

			if (PhotonNetwork.masterClient != lastMaster) {
				// any time the master changes, reset loop count
				loopsAsBestCandidate = 0; 
			}

			lastMaster = PhotonNetwork.masterClient;

			if (!PhotonNetwork.isMasterClient) {
				int selfPing = 0;
				int selfPerformance = 0;
				int masterPing = 1000;
				int masterPerformance = 0;
				foreach (ScoreboardEntry entry in scoreboardEntries) {
					if (entry.player == PhotonNetwork.player && entry.aiPhotonViewId < 0) {
						// The local human entry supplies the values. A self ping of 0 means none
						// has been reported yet, and the check is skipped.
						selfPing = entry.ping;
						selfPerformance = entry.performanceRating;
					} else {
						// AI entries keep ping 0 and are excluded by the positive-ping test.
						if (entry.ping > 0 && entry.ping < masterPing) {
							masterPing = entry.ping;
							masterPerformance = entry.performanceRating;
						}
					}
				}
				if (selfPing != 0 && selfPerformance != 0 && masterPing != 1000) {
					// Two thresholds apply: 50 ms better with at least 40% of the other's rating,
					// or 20 ms better with 60%. Self 60 ms / 50 against 120 ms / 100 passes, since
					// 60 ≤ 70 and 50 ≥ 40.
					if ((selfPing <= masterPing - 50 && selfPerformance >= masterPerformance * 0.4f) ||
						(selfPing <= masterPing - 20 && selfPerformance >= masterPerformance * 0.6f)) {
						loopsAsBestCandidate++;
					} else {
						loopsAsBestCandidate = 0;
					}
					if (loopsAsBestCandidate >= 3) {
						if (!PhotonNetwork.isMasterClient) {
							PhotonNetwork.SetMasterClient(PhotonNetwork.player);
						}
						loopsAsBestCandidate = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Broadcasts this client's ping and performance rating every period. It stops once outside a
	/// room or offline.
	/// </summary>
	IEnumerator ReportPingLoop(float period) {
		while (true) {
			yield return new WaitForSeconds(period);
			if (!PhotonNetwork.inRoom) {
				yield break;
			}
			if (NetworkManagerWiz.IsInOfflineMode()) {
				yield break;
			}
			int ping = PhotonNetwork.GetPing();
			photonView.RPC("ReportPing", PhotonTargets.All, PhotonNetwork.player, -1, ping, (int)GameController.performanceRating);
			UIManager.Instance().ShowHidePingWarning(ping);
		}
	}

	/// <summary>
	/// Returns the current list object; SortScores replaces it with a new one.
	/// </summary>
	public List<ScoreboardEntry> ScoresList() {
		return scoreboardEntries;
	}

	/// <summary>
	/// Master only. Rebroadcasts the matching entry with deaths + 1 and the other values unchanged;
	/// an unknown player is ignored.
	/// </summary>
	[PunRPC]
	protected void ReportDeath(PhotonPlayer player, int aiPhotonViewId) {
		if (PhotonNetwork.isMasterClient) {
			bool foundPlayer = false;
			ScoreboardEntry entry = new ScoreboardEntry ();
			foreach (ScoreboardEntry thisEntry in scoreboardEntries) {
				if (thisEntry.player == player && thisEntry.aiPhotonViewId == aiPhotonViewId) {
					entry = thisEntry;
					foundPlayer = true;
					break;
				}
			}
			if (foundPlayer) {
				photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
					0, // op
					player, // player
					aiPhotonViewId,
					entry.team,
					entry.kills,
					entry.deaths + 1
				);
				PhotonNetwork.SendOutgoingCommands();
			}
		}
	}

	// called with PhotonTarget.All
	[PunRPC]
	protected void ReportKill(PhotonPlayer killer, int killerAiPhotonViewId, PhotonPlayer killee, int killeeAiPhotonViewId, int killType) {
		// Only the local human killer reports to the missions manager.
		if (killer == PhotonNetwork.player && killerAiPhotonViewId < 0) {
			// reset attackers
			MissionsManager.Instance().KilledPlayer(killee, killeeAiPhotonViewId);
		}

		bool isSuicide = (killer == killee && killerAiPhotonViewId == killeeAiPhotonViewId);
		string killerName = string.Empty;
		string killeeName = string.Empty;

		bool causedByGravityShot =
			killType == (int)NetworkedPlayer.DeathReport.ZIP || 
			killType == (int)NetworkedPlayer.DeathReport.SLIP ||
			killType == (int)NetworkedPlayer.DeathReport.RUBBER;

		// put the killee down for the count
		// even if you're killing ai's, you have to note who's dead for your kill stats!

		bool foundKilleeInDead = false;
		foreach (ScoreboardEntry entry in deadPlayers) {
			if (killeeAiPhotonViewId >= 0 && entry.aiPhotonViewId == killeeAiPhotonViewId) {
				foundKilleeInDead = true;
				break;
			} else if (killeeAiPhotonViewId < 0 && entry.aiPhotonViewId < 0 && killee == entry.player) {
				foundKilleeInDead = true;
				break;
			}
		}

		if (!foundKilleeInDead) {
			ScoreboardEntry entry = new ScoreboardEntry();
			entry.player = killee;
			entry.aiPhotonViewId = killeeAiPhotonViewId;
			deadPlayers.Add(entry);
		}

		// Non-masters leave here, after the dead list is updated.
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		ScoreboardEntry myKiller = new ScoreboardEntry ();
		bool foundKiller = false;
		// Both names are looked up before the removal RPC below, so the kill feed can still name
		// the killed participant.
		foreach (ScoreboardEntry entry in scoreboardEntries) {
			if (entry.player == killer && entry.aiPhotonViewId == killerAiPhotonViewId) {
				myKiller = entry;
				foundKiller = true;
				killerName = myKiller.name;
				break;
			}
		}
		bool foundKillee = false;
		foreach (ScoreboardEntry entry in scoreboardEntries) {
			if (entry.player == killee && entry.aiPhotonViewId == killeeAiPhotonViewId) {
				foundKillee = true;
				killeeName = entry.name;
				break;
			}
		}
		if (foundKillee) {
			// Op 1 removes the entry; the team, kills and deaths values are not used for a
			// removal.
			photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
				1, // op
				killee, // player
				killeeAiPhotonViewId,
				0, // team
				0, // kills
				1 // deaths
			);
		}
		if (foundKiller) {
			// A suicide, where killer and view id both match the killed participant, adds no kill.
			if (!isSuicide) {
				photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, // not front! keeping track of kills, please!
					0, // op
					killer, // player
					killerAiPhotonViewId,
					myKiller.team,
					myKiller.kills + 1, // kills
					myKiller.deaths // deaths
				);
			}
		} else {
			// A killer missing from the scoreboard and not recorded as dead is re-added through op
			// 0 with one kill and team 0.
			if (killer != null) {

				bool foundKillerInDead = false;

				foreach (ScoreboardEntry entry in deadPlayers) {
					if (killerAiPhotonViewId >= 0 && entry.aiPhotonViewId == killerAiPhotonViewId) {
						foundKillerInDead = true;
						break;
					} else if (killerAiPhotonViewId < 0 && entry.aiPhotonViewId < 0 && killer == entry.player) {
						foundKillerInDead = true;
						break;
					}
				}
				if (!foundKillerInDead) {
					if (!isSuicide) {
						photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, // not front! keeping track of kills, please!
							0, // op
							killer, // player
							killerAiPhotonViewId,
							0, // team
							1, // kills
							0 // deaths
						);
					}
				}
			}
		}
		// The kill feed is sent only when both names were found on the scoreboard.
		if (killer != null && !string.IsNullOrEmpty(killerName) && !string.IsNullOrEmpty(killeeName)) {
			UIManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, killerName, killeeName);
		}

		PhotonNetwork.SendOutgoingCommands();
	}

	[PunRPC]
	protected void ReportBoundsDeath(PhotonPlayer player, int aiPhotonViewId) {
		string playerName = string.Empty;

		bool foundPlayerInDead = false;
		foreach (ScoreboardEntry entry in deadPlayers) {
			if (aiPhotonViewId >= 0 && entry.aiPhotonViewId == aiPhotonViewId) {
				foundPlayerInDead = true;
				break;
			} else if (aiPhotonViewId < 0 && entry.aiPhotonViewId < 0 && player == entry.player) {
				foundPlayerInDead = true;
				break;
			}
		}

		if (!foundPlayerInDead) {
			ScoreboardEntry entry = new ScoreboardEntry();
			entry.player = player;
			entry.aiPhotonViewId = aiPhotonViewId;
			deadPlayers.Add(entry);
		}

		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		foreach (ScoreboardEntry entry in scoreboardEntries) {
			if (entry.player == player && entry.aiPhotonViewId == aiPhotonViewId) {
				playerName = entry.name;
				break;
			}
		}
		if (player != null && !string.IsNullOrEmpty(playerName)) {
			UIManager.Instance().photonView.RPC("ReportBoundsDeath", PhotonTargets.All, playerName);
		}

		PhotonNetwork.SendOutgoingCommands();
	}

	/// <summary>
	/// Called when the master client changes. The new master takes over the AI scoreboard entries,
	/// re-broadcasts the scoreboard and, if needed, the match start.
	/// </summary>
	/// <param name="newMaster"></param>
	private void OnMasterClientSwitched(PhotonPlayer newMaster) {
		if (PhotonNetwork.player == newMaster) {
			//(re-)set the scoreboard
			for (int i = 0; i < scoreboardEntries.Count; i++) {
				// AI entries are keyed by the master client, so the new master takes them over
				// before rebroadcasting.
				if (scoreboardEntries[i].aiPhotonViewId >= 0) {
					ScoreboardEntry temp = scoreboardEntries[i];
					temp.player = PhotonNetwork.player;
					scoreboardEntries[i] = temp;
				}
				ScoreboardEntry entry = scoreboardEntries[i];
				// Each entry is sent as op 0, which updates existing entries in place on every
				// client.
				photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
					0, // op
					entry.player, // player
					entry.aiPhotonViewId,
					entry.team,
					entry.kills,
					entry.deaths
				);
			}
			// re-call RegisterStartMatch
			if (!registeredStartMatch) {
				// If no start countdown was ever registered, the new master sends a full-length
				// one.
				photonView.RPC("RegisterStartMatch", PhotonTargets.All, StartTimerLength() - PhotonNetwork.GetPing() / 1000.0f, StartTimerLength());
			}
		}
		SortScores();
		UIManager.Instance().RefreshPlayerList(scoreboardEntries);
		nextPlayerListRefresh = Time.time + 5.0f;
	}

	/// <summary>
	/// Sent by a newly arrived client. The master answers with the remaining start countdown.
	/// </summary>
	[PunRPC]
	protected void DeclareArrival(PhotonPlayer newPlayer){
		// Sent only to the newcomer. With a 30 s timer, 12 s since Start and 100 ms ping, it
		// receives 17.9 s.
		if (PhotonNetwork.isMasterClient) { 
			photonView.RPC("RegisterStartMatch", newPlayer, StartTimerLength() - (Time.time - startTime) - PhotonNetwork.GetPing() / 1000.0f, StartTimerLength()); 
			PhotonNetwork.SendOutgoingCommands();
		}
	}

	/// <summary>
	/// Master only. Removes the ids of players already in the room from the room's expected-users
	/// list, so only users who have not arrived stay on it. List.Remove drops one occurrence per
	/// present player.
	/// </summary>
	private void UpdateExpectedUsers() {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}
		if (PhotonNetwork.room.ExpectedUsers == null) {
			return;
		}
		List<string> updatedUsers = new List<string>(PhotonNetwork.room.ExpectedUsers);
		foreach (PhotonPlayer pp in PhotonNetwork.playerList) {
			if (updatedUsers.Contains(pp.UserId)) {
				updatedUsers.Remove(pp.UserId);
			}
		}
		PhotonNetwork.room.SetExpectedUsers(updatedUsers.ToArray());
	}
		
	/// <summary>
	/// Returns true only when a non-empty party id and a party size are both present. It assumes
	/// they are stored as string and int.
	/// </summary>
	private bool ParseCustomProperties(PhotonPlayer player, out string partyId, out int partySize) {
		partyId = string.Empty;
		partySize = 0;
		ExitGames.Client.Photon.Hashtable props = player.CustomProperties;
		if (props == null) {
			return false;
		}
		object foundPartyId;
		if (!props.TryGetValue("partyId", out foundPartyId)) {
			return false;
		}
		partyId = (string)foundPartyId;
		if (string.IsNullOrEmpty(partyId)) {
			return false;
		}
		object foundPartySize;
		if (props.TryGetValue("partySize", out foundPartySize)) {
			partySize = (int)foundPartySize;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The local ParseCustomProperties result is not kept. Each client sends the newcomer the
	/// entries keyed to its own player, which on the master also covers every AI entry.
	/// </summary>
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		string party;
		int partySize;
		ParseCustomProperties(newPlayer, out party, out partySize);

		IncrementExpectedUsersUpdate();

		if (joinLeavePanel != null && joinLeaveEntry) {
			var obj= Instantiate<Text> (joinLeaveEntry, joinLeavePanel); 
			if (newPlayer == PhotonNetwork.player) {
				obj.text = Localizer.String("gr_76",false, string.Format ("<color=#CCFFFF>{0}</color>", newPlayer.NickName)); 
			} else {
				obj.text = Localizer.String("gr_76",false, newPlayer.NickName);
			}
			obj.color = joinColor;
			obj.gameObject.SetActive(true);
			Destroy (obj.gameObject,4f);
		}
		foreach (ScoreboardEntry entry in scoreboardEntries) {
			if (entry.player == PhotonNetwork.player) {
				// show the new guy the existing players
				photonView.RPC("UpdateMatchScoreboard", newPlayer,
					0, // op
					entry.player,
					entry.aiPhotonViewId,
					entry.team,
					entry.kills,
					entry.deaths
				);
			}
		}

		// The master then adds the newcomer to every client's scoreboard with view id -1 and team
		// 0.
		if (PhotonNetwork.isMasterClient) {
			// and register the new player with everyone
			photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
				0, // op
				newPlayer,
				-1,
				0,
				0,
				0
			);
		}
		PhotonNetwork.SendOutgoingCommands();
		UpdatePlayerCounts();
	}

	public override void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		// The entry is removed locally at once. When the master's broadcast arrives later, it
		// finds nothing left to remove.
		UpdateMatchScoreboard(1, player, -1, 0, 0, 0);

		if (!PhotonNetwork.isMasterClient) {
			UpdatePlayerCounts();
			return;
		}
		photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
			1, // op
			player,
			-1,
			0,
			0,
			0
		);
		PhotonNetwork.SendOutgoingCommands();
		UpdatePlayerCounts();
	}

	#endregion

	#region AI
	/// <summary>
	/// Master only. The removal matches by AI view id alone, so it works whichever player the entry
	/// currently holds.
	/// </summary>
	public virtual void OnAILeft(AIPlayer aiPlayer) {
		if (PhotonNetwork.isMasterClient) {
			photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All,
				1, // op
				PhotonNetwork.player,
				aiPlayer.AiPhotonViewId(),
				0,
				0,
				0
			);
		}
	}

	/// <summary>
	/// Calls AIPlayer.Create once per requested AI.
	/// </summary>
	protected virtual void CreateAIs(int numAIs, bool start = false) {
		for (int i = 0; i < numAIs; i++) {
			AIPlayer.Create(start);
		}
	}

	public void PrintScoreboard() {
	}
	#endregion

	#region Pause and Focus

	protected virtual void OnApplicationPause(bool pause) {
	}

	protected virtual void OnApplicationFocus(bool focus) {
	}

	#endregion

	#region Scoreboard
	[PunRPC]
	protected void ResetMatchScoreboard() {
		for (int i = 0; i < scoreboardEntries.Count; i++) {
			ScoreboardEntry temp = scoreboardEntries[i];
			temp.team = -1;
			temp.kills = 0;
			temp.deaths = 0;
			scoreboardEntries[i] = temp;
		}
	}

	[PunRPC]
	protected void ReportPing(PhotonPlayer player, int playerAiPhotonViewId, int ping, int performanceRating) {
		if (player == null) {
			return;
		}
		for (int i = 0; i < scoreboardEntries.Count; i++) {
			if (scoreboardEntries[i].player == player && scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId) {
				ScoreboardEntry temp = scoreboardEntries[i];
				temp.ping = ping;
				temp.performanceRating = performanceRating;
				scoreboardEntries[i] = temp;
				return;
			}
		}
	}

	[PunRPC]
	protected void UpdatePerformanceRating(PhotonPlayer player, int performanceRating) {
		for (int i = 0; i < scoreboardEntries.Count; i++) {
			if (scoreboardEntries[i].player == player && scoreboardEntries[i].aiPhotonViewId < 0) {
				ScoreboardEntry temp = scoreboardEntries[i];
				temp.performanceRating = performanceRating;
				scoreboardEntries[i] = temp;
				return;
			}
		}
	}

	// op's: 0 = ADD, 1 = REMOVE
	[PunRPC]
	protected void UpdateMatchScoreboard(int scoreboardOp, PhotonPlayer player, int playerAiPhotonViewId, int team, int kills, int deaths) {
		// A null player can only remove entries whose player is also null and whose view id
		// matches, for example an AI entry left without an owner; an add with a null player does
		// nothing.
		if (player == null) {
			// 1 -> delete a dud
			if (scoreboardOp == 1) {
				List<ScoreboardEntry> removalEntries = new List<ScoreboardEntry>();
				foreach (ScoreboardEntry entry in scoreboardEntries) {
					{
						if (entry.player == null && entry.aiPhotonViewId == playerAiPhotonViewId) {
							removalEntries.Add(entry);
						}
					}
				}
				foreach (ScoreboardEntry entry in removalEntries) {
					scoreboardEntries.Remove(entry);
				}
			}
			return;
		}
		// PhotonTargets.All because most players will be kept updated by 'ping'
		if (scoreboardOp == 0) {
			for (int i = 0; i < scoreboardEntries.Count; i++) {
				// AI entries also match on view id alone. This rebinds an AI entry to whichever
				// player the latest update names, such as a new master.
				if ((scoreboardEntries[i].player == player && scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId) || (scoreboardEntries[i].aiPhotonViewId >= 0 && scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId)) { // sometimes entry.player = null switching at-will
					ScoreboardEntry temp = scoreboardEntries[i];
					temp.player = player;
					temp.team = team;
					temp.kills = kills;
					temp.deaths = deaths;
					scoreboardEntries[i] = temp;

					SortScores();

					if (player == PhotonNetwork.player && playerAiPhotonViewId < 0) {
						_myScore.player = player;
						_myScore.aiPhotonViewId = playerAiPhotonViewId;
						_myScore.team = team;
						_myScore.kills = kills;
						_myScore.deaths = deaths;
						_myScore.name = player.name;
						_myScore.ping = temp.ping;
						_myScore.performanceRating = temp.performanceRating;
					}
					UIManager.Instance().RefreshPlayerList(scoreboardEntries);
					nextPlayerListRefresh = Time.time + 5.0f;
					return;
				}
			}
			// No match, so a new entry is created. Humans take the Photon player name. AIs take
			// the fakeName of the AIPlayer on their view if the view can be found.
			ScoreboardEntry scoreboardEntry = new ScoreboardEntry ();
			scoreboardEntry.player = player;
			scoreboardEntry.aiPhotonViewId = playerAiPhotonViewId;
			scoreboardEntry.team = team;
			scoreboardEntry.kills = kills;
			scoreboardEntry.deaths = deaths;
			scoreboardEntry.ping = 0;
			if (playerAiPhotonViewId < 0) {
				scoreboardEntry.name = player.name;
			} else {
				PhotonView pv = PhotonView.Find(playerAiPhotonViewId);
				if (pv != null) {
					AIPlayer aiPlayer = pv.GetComponent<AIPlayer>();
					if (aiPlayer != null) {
						scoreboardEntry.name = aiPlayer.fakeName;
					}
				}
			}

			// Entries without a name, such as an AI whose view is not found yet, are not added.
			// _myScore below is still written.
			if (!string.IsNullOrEmpty(scoreboardEntry.name)) {
				scoreboardEntries.Add(scoreboardEntry);
				SortScores();
				UIManager.Instance().RefreshPlayerList(scoreboardEntries);
				nextPlayerListRefresh = Time.time + 5.0f;
			}

			if (player == PhotonNetwork.player && playerAiPhotonViewId < 0) {
				_myScore.player = player;
				_myScore.aiPhotonViewId = playerAiPhotonViewId;
				_myScore.team = team;
				_myScore.kills = kills;
				_myScore.deaths = deaths;
				_myScore.name = player.name;
			}
		} else if (scoreboardOp == 1) {
			for (int i = 0; i < scoreboardEntries.Count; i++) {
				// Removes only the first match, then sorts and refreshes.
				if ((scoreboardEntries[i].player == player && scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId) || (scoreboardEntries[i].aiPhotonViewId >= 0 && scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId)) {
					scoreboardEntries.RemoveAt(i);
					SortScores();
					UIManager.Instance().RefreshPlayerList(scoreboardEntries);
					nextPlayerListRefresh = Time.time + 5.0f;
					return;
				}
			}
		}
	}
		

	/// <summary>
	/// Works on a copy and then swaps it in. Order is most kills first, then fewest deaths, then
	/// higher AI view id, so AIs come before tied humans. Then entries without a player, then
	/// player name. A 3-1 record ranks below 3-0.
	/// </summary>
	private void SortScores() {
		numRealPlayers = 0;
		numFakePlayers = 0;

		if (scoreboardEntries.Count > 0) {
			List<PhotonPlayer> joinOrders = new List<PhotonPlayer>(PhotonNetwork.playerList);

			List<ScoreboardEntry> checkEntries = new List<ScoreboardEntry> ();

			foreach (ScoreboardEntry entry in scoreboardEntries) {
				if (entry.aiPhotonViewId < 0) {
					numRealPlayers++;
				} else {
					numFakePlayers++;
				}
				checkEntries.Add (entry);
			}

			// List.Sort is not stable, so entries equal on every key may end up in any order.
			checkEntries.Sort ((e1, e2) => {
				if (e1.kills > e2.kills) {
					return -1;
				} else if (e1.kills < e2.kills) {
					return 1;
				} else {
					// same kills
					if (e1.deaths < e2.deaths) {
						return -1;
					} else if (e1.deaths > e2.deaths) {
						return 1;
					} else {
						if (e1.aiPhotonViewId > e2.aiPhotonViewId) {
							return -1;
						} else if (e1.aiPhotonViewId < e2.aiPhotonViewId) {
							return 1;
						} else {
							if (e1.player == null && e2.player != null) {
								return -1;
							} else if (e1.player != null && e2.player == null) {
								return 1;
							} else if (e1.player != null && e2.player != null) {
								return e1.player.name.CompareTo(e2.player.name);
							} else {
								return 0;
							}
						}
					}
				}
			});

			scoreboardEntries = checkEntries;
		}
	}
	#endregion

	#region Photon Messages

	public override void OnLeftRoom(){
	}
	#endregion

	public bool GameHasEnded() {
		return hasLeftMatch;
	}

	/// <summary>
	/// Runs once. It freezes bodies, leaves the room, and hides input and HUD. It then stops AI
	/// jobs and disables every script under each registered player, opens the match-over menu and
	/// purges the object pool.
	/// </summary>
	public virtual void EndMatch() {
		if (hasLeftMatch) {
			return;
		}
		Freeze();
		PhotonNetwork.LeaveRoom();
		hasLeftMatch = true;

		inputManager.SetActive(false);
		gameplayCanvas.SetActive(false);

		foreach (NetworkedPlayer np in networkedPlayers) {
			AIController[] aiControllers = np.GetComponentsInChildren<AIController>();
			foreach (AIController aiController in aiControllers) {
				aiController.KillAllJobs();
			}
			MonoBehaviour[] scripts = np.GetComponentsInChildren<MonoBehaviour>();
			foreach (MonoBehaviour script in scripts) {
				script.enabled = false;
			}
		}
			
		MenusManager.Instance().OpenMenu(MenuType.MP_MATCH_OVER);
		ObjectPoolManager.Instance.Purge();
	}

	/// <summary>
	/// Stops animation, fire effects and every script on each player's body. It then moves the body
	/// under this manager's transform, so its lifetime follows this object from then on.
	/// </summary>
	public void Freeze() {
		foreach (NetworkedPlayer np in networkedPlayers) {
			if (np != null) {
				foreach (Animator anim in np.GetComponentsInChildren<Animator>()) {
					anim.enabled = false;
				}
				foreach (FireEffect fe in np.GetComponentsInChildren<FireEffect>()) {
					fe.enabled = false;
				}
				Body b = np.GetBody();
				if (b != null) {
					foreach (MonoBehaviour script in b.GetComponentsInChildren<MonoBehaviour>()) {
						if (script != null) {
							script.enabled = false;
						}
					}
					b.transform.SetParent(transform);
				}
			}
		}
	}

	/// <summary>
	/// Destroys every NetworkedPlayer in the scene, registered or not.
	/// </summary>
	public void CleanUp() {
		foreach (NetworkedPlayer np in FindObjectsOfType<NetworkedPlayer>()) {
			Destroy(np.gameObject);
		}
	}



	/// <summary>
	/// Always returns true. The value is a default entry until the local human entry has arrived.
	/// </summary>
	public bool MyScore(out ScoreboardEntry myScore) {
		myScore = _myScore;
		return true;
	}

    #region Photon Serialize View
    /// <summary>
    /// The owner writes and everyone else reads. The read order has to match the write order:
    /// matchStarted, totalPlayers, totalTeams, lootDropped.
    /// </summary>
    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(matchStarted);
            stream.SendNext(totalPlayers);
            stream.SendNext(totalTeams);
            stream.SendNext(lootDropped);
        }
        else
        {
            bool previouslyStarted = matchStarted;
            matchStarted = (bool)stream.ReceiveNext();
            totalPlayers = (int)stream.ReceiveNext();
            totalTeams = (int)stream.ReceiveNext();
            lootDropped = (int)stream.ReceiveNext();
        }
    }
    #endregion

    /// <summary>
    /// Stops this object's coroutines before anything else. It then leaves the room, destroys all
    /// players and loads the "Empty" scene. The menu coroutine is started after the stop, so it
    /// survives it.
    /// </summary>
    public void LeaveEarly() {
		StopAllCoroutines();
		Freeze();
		PhotonNetwork.LeaveRoom();
		hasLeftMatch = true;
		MatchManager matchManager = MatchManager.Instance();
		if (matchManager != null) {
			matchManager.CleanUp();
		} else {
			foreach (NetworkedPlayer np in FindObjectsOfType<NetworkedPlayer>()) {
				if (np != null) {
					Destroy(np.gameObject);
				}
			}
		}
		Application.LoadLevel("Empty");
		StartCoroutine(WaitThenOpenMenu(MenuType.START));
	}

	/// <summary>
	/// Opens the requested menu one frame later, at the end of that frame.
	/// </summary>
	IEnumerator WaitThenOpenMenu(MenuType menuType) {
		yield return new WaitForEndOfFrame();
		MenusManager.Instance().OpenMenu(menuType);
	}

	[PunRPC]
	protected void ReportHit(int hitPlayerId, int hittingPlayerId) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}
		if (gameType == GameType.SOLO) {
			return;
		}
		PhotonView hitPlayer = PhotonView.Find(hitPlayerId);
		if (hitPlayer == null) {
			return;
		}
		PhotonView hittingPlayer = PhotonView.Find(hittingPlayerId);
		if (hittingPlayer == null) {
			return;
		}
		NetworkedPlayer hitNp;
		NetworkedPlayer hittingNp;
		if (NetworkedPlayer.TryGetFromPhotonView(hitPlayer, out hitNp) && NetworkedPlayer.TryGetFromPhotonView(hittingPlayer, out hittingNp)) {
			foreach (NetworkedPlayer np in networkedPlayers) {
				if (np != hitNp && np.IsAlive() && np.IsTeammate(hitNp) && np is AIPlayer) {
					np.InformOfAttackedTeammate(hittingNp);
				}
				if (np != hittingNp && np.IsAlive() && np.IsTeammate(hittingNp) && np is AIPlayer ) {
					np.InformOfAttackingTeammate(hitNp);
				}
			}
		}
	}

	[PunRPC]
	protected void ReportTarget(int targetingPlayerId, int targetedPlayerId) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}
		if (gameType == GameType.SOLO) {
			return;
		}
		PhotonView targetingPlayer = PhotonView.Find(targetingPlayerId);
		if (targetingPlayer == null) {
			return;
		}
		PhotonView targetedPlayer = PhotonView.Find(targetedPlayerId);
		if (targetedPlayer == null) {
			return;
		}
		NetworkedPlayer targetingNp;
		NetworkedPlayer targetedNp;
		if (NetworkedPlayer.TryGetFromPhotonView(targetingPlayer, out targetingNp) && NetworkedPlayer.TryGetFromPhotonView(targetedPlayer, out targetedNp)) {
			Debug.LogFormat("{0} reporting target {1}!!!", targetingPlayerId, targetedPlayerId);
			foreach (NetworkedPlayer np in networkedPlayers) {
				if (np != targetingNp && np.IsAlive() && np.IsTeammate(targetingNp) && np is AIPlayer) {
					np.InformOfAttackingTeammate(targetedNp);
				}
			}
		}
	}
}
