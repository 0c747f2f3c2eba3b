/*
 * Matches are played through the menu scene and their rules are checked from the outside. MatchRun
 * starts a match by clicking a game-type button and Play, then advances the simulated clock; its
 * other helpers join a remote human mid-countdown, list the bots and broadcast RPCs through the
 * MatchManager's view. The tests use a filled 16-player room: joins, leaves, bots over the room
 * size, teams and parties, master switches, scoreboard order, kill feed, ping-based master choice,
 * match end, and leaving back to the start panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A match as a player starts it: the game-type and play buttons on the start menu, then the wait.
/// </summary>
public static class MatchRun
{
    public static MatchManager Play(GameType type = GameType.SOLO, float wait = 20f)
    {
        TestHost.Start();
        // The button is picked by (int)type, so SOLO, DUO and SQUAD must map to 0, 1 and 2 in that
        // order.
        Program.Run(new string[] { "click", new string[] { "SolosButton", "DuosButton", "SquadsButton" }[(int)type] });
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        // After the click and Play have chosen the match type, the static selection is set back to
        // SOLO; the DUO theory shows the match keeps its own choice.
        GameController.SelectedGameType = GameType.SOLO;
        // Twenty seconds is the wait the offline test uses for the countdown to fill the room and
        // start the match.
        TestHost.Wait(wait);
        return MatchManager.Instance();
    }

    /// <summary>
    /// A match a remote human joins before the room closes.
    /// </summary>
    public static MatchManager PlayWithRemote(string nickName, out PhotonPlayer remote)
    {
        // The remote joins 6 s in, and the 14 s that follow bring the total to the usual 20 s.
        MatchManager match = Play(GameType.SOLO, 6f);
        Program.RemoteJoin(nickName, out remote);
        TestHost.Wait(14f);
        return match;
    }

    public static NetworkedPlayer Me { get { return NetworkedPlayer.myPlayer; } }

    public static List<AIPlayer> Bots()
    {
        return MatchManager.Instance().NetworkedPlayers().OfType<AIPlayer>().ToList();
    }

    /// <summary>
    /// RPCs go to PhotonTargets.All, so the local MatchManager handles each one as well.
    /// </summary>
    public static void Rpc(string method, params object[] args)
    {
        MatchManager.Instance().photonView.RPC(method, PhotonTargets.All, args);
    }
}

public class MatchTests
{
    [Fact]
    public void OfflineJoinLoadsTheArenaFillsAndStartsTheMatch()
    {
        TestHost.Start();
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        Assert.Contains(PhotonNetwork.player.NickName, Program.Show("JoinLeavePanel"));
        TestHost.Wait(20);

        MatchManager match = MatchManager.Instance();
        Assert.True(match.MatchStarted());
        // One human plus 15 bots fills the 16 places.
        Assert.Equal("1", TestHost.Text("NumPlayersText"));
        Assert.Equal("15", TestHost.Text("NumBotsText"));
        Assert.Equal("16", TestHost.Text("PlayersLeftText"));
        Assert.Equal(15, match.NumAiPlayers());
        // Every bot has its own fake name.
        Assert.Equal(15, MatchRun.Bots().Select(b => b.fakeName).Distinct().Count());
        Assert.All(match.NetworkedPlayers(), np => Assert.True(np.hasSpawned));
        WorldPickup[] loot = Object.FindObjectsOfType<WorldPickup>();
        // The expected loot is 5 plus 20 pickups, each set up and resting at y = 0.
        Assert.Equal(5 + 20, loot.Length);
        Assert.All(loot, p => Assert.True(p.IsSetUp() && p.transform.position.y == 0f));
        // Every loot area has at least one pickup within 5 units of it.
        Assert.All(match.arena.lootAreas, a => Assert.Contains(loot, p => Vector3.Distance(p.transform.position, a.transform.position) <= 5f));
        // Two bots made in one frame get two names.
        Assert.NotEqual(AIPlayer.Create(false).fakeName, AIPlayer.Create(false).fakeName);
    }

    [Fact]
    public void RemotePlayerJoiningTheCountdownTakesABotPlaceAndLeaves()
    {
        TestHost.Start();
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        PhotonPlayer remote;
        Program.RemoteJoin("Remote", out remote);
        Assert.Contains("Remote", Program.Show("JoinLeavePanel"));
        // The remote human counts as a player and takes one bot place, giving 2 players and 14
        // bots.
        Assert.Equal("2", TestHost.Text("NumPlayersText"));
        Assert.Equal("14", TestHost.Text("NumBotsText"));
        TestHost.Wait(20);

        MatchManager match = MatchManager.Instance();
        Assert.Equal(14, match.NumAiPlayers());
        // A scoreboard row with a negative aiPhotonViewId belongs to a human.
        Assert.Contains(match.ScoresList(), e => e.name == "Remote" && e.aiPhotonViewId < 0);
        // The joining remote is sent a DoSpawn RPC.
        Assert.Contains(PhotonNetwork.SentRpcs(remote), r => r.methodName == "DoSpawn");

        PhotonNetwork.RemoveSimulatedPlayer(remote);
        Assert.DoesNotContain(match.ScoresList(), e => e.name == "Remote");
        Assert.Equal("1", TestHost.Text("NumPlayersText"));
    }

    [Fact]
    public void BotsOverTheRoomSizeLeaveWhenTheMatchStarts()
    {
        // After 0.1 s, three extra bots and 14 remotes arrive. The 15 humans then leave room for
        // only one of the now 18 bots once the match starts.
        MatchManager match = MatchRun.Play(GameType.SOLO, 0.1f);
        for (int i = 0; i < 3; i++)
        {
            AIPlayer.Create(false);
        }
        for (int i = 0; i < 14; i++)
        {
            PhotonNetwork.AddSimulatedPlayer("Remote" + i);
        }
        TestHost.Wait(20f);
        Assert.Single(Object.FindObjectsOfType<AIPlayer>());
        Assert.Equal(1, match.NumAiPlayers());
        Assert.Equal(16, match.TotalPlayers());
        // Only one scoreboard row still refers to a bot.
        Assert.Single(match.ScoresList(), e => e.aiPhotonViewId >= 0);
    }

    [Theory]
    [InlineData(GameType.DUO, 2)]
    [InlineData(GameType.SQUAD, 4)]
    public void TeamsAreFilledAndBotsStartNearTheirHuman(GameType type, int size)
    {
        MatchManager match = MatchRun.Play(type);
        List<NetworkedPlayer> players = match.NetworkedPlayers();
        Assert.All(players, np => Assert.True(np.HasTeam()));
        Assert.All(players.GroupBy(np => np.teamId), team => Assert.Equal(size, team.Count()));
        // 16 players split into 8 teams of two or 4 teams of four.
        Assert.Equal(16 / size, match.TotalTeams());
        NetworkedPlayer me = MatchRun.Me;
        // 10.01 units allows for float rounding on a 10-unit spawn spread around the human.
        Assert.All(players.Where(np => np != me && np.IsTeammate(me)), mate => Assert.True(Vector3.Distance(mate.nextSpawnPosition, me.nextSpawnPosition) <= 10.01f));
    }

    [Fact]
    public void PartyStaysTogether()
    {
        TestHost.Start();
        GameController.SelectedGameType = GameType.DUO;
        // The duo choice is made before joining this party room, and the selection is set back to
        // SOLO as MatchRun does.
        NetworkManagerWiz.Instance().JoinGame("PARTY1", false, true);
        GameController.SelectedGameType = GameType.SOLO;
        TestHost.Wait(0.1f);
        PhotonPlayer remote = PhotonNetwork.AddSimulatedPlayer("Friend");
        ExitGames.Client.Photon.Hashtable party = new ExitGames.Client.Photon.Hashtable();
        party["partyId"] = "PARTY1";
        // The friend's party properties match this client's party id and give a size of 2, so the
        // friend takes the teammate place a bot would fill.
        party["partySize"] = 2;
        remote.SetCustomProperties(party);
        NetworkedPlayer friend = PhotonNetwork.InstantiateAs(remote, "Prefabs/Player", Vector3.zero, Quaternion.identity, null).GetComponent<NetworkedPlayer>();
        TestHost.Wait(20);

        Assert.True(friend.HasTeam());
        Assert.True(friend.IsTeammate(MatchRun.Me));
        Assert.DoesNotContain(MatchRun.Bots(), b => b.IsTeammate(friend));
    }

    [Fact]
    public void TeamsKeepTheirBotsWhenTheMasterSwitchesAwayAndBack()
    {
        MatchManager match = MatchRun.Play(GameType.DUO, 0.1f);
        PhotonPlayer remote = PhotonNetwork.AddSimulatedPlayer("Remote");
        TestHost.Wait(9f);
        // 9 s in, the remote is master for 0.1 s before mastership returns to this client, and no
        // team may grow past two.
        PhotonNetwork.SetMasterClient(remote);
        TestHost.Wait(0.1f);
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        TestHost.Wait(12f);
        Assert.All(match.NetworkedPlayers().GroupBy(np => np.teamId), team => Assert.True(team.Count() <= 2));
    }

    [Fact]
    public void NearestEnemySkipsTeammatesAndTheDead_BotsHearOfHitsAndTargets()
    {
        MatchManager match = MatchRun.Play(GameType.DUO);
        NetworkedPlayer me = MatchRun.Me;
        List<AIPlayer> bots = MatchRun.Bots();
        AIPlayer mate = bots.Single(b => b.IsTeammate(me));
        AIPlayer foe = bots.First(b => !b.IsTeammate(me));
        AIPlayer foeMate = bots.Single(b => b != foe && b.IsTeammate(foe));
        AIPlayer other = bots.First(b => !b.IsTeammate(me) && !b.IsTeammate(foe));
        // The mate and the foe stand at 0.1, nearer than other at 0.2; the teammate is skipped, so
        // the foe is the nearest enemy.
        me.transform.position = Vector3.zero;
        mate.transform.position = foe.transform.position = Vector3.right * 0.1f;
        other.transform.position = Vector3.right * 0.2f;
        Assert.Same(foe, match.GetNearestEnemy(me));
        foe.Die(null, NetworkedPlayer.DeathReport.GUN);
        // Once the foe is dead, the next living non-teammate is chosen.
        Assert.Same(other, match.GetNearestEnemy(me));

        // 99999 names no view, so the hit is ignored and the mate records no attacker.
        MatchRun.Rpc("ReportHit", 99999, other.photonView.viewID);
        Assert.Null(SceneKit.Get(mate, "teammateAttacker"));
        // A hit from this client on other makes other the mate's teammateAttacker.
        MatchRun.Rpc("ReportHit", me.photonView.viewID, other.photonView.viewID);
        Assert.Same(other, SceneKit.Get(mate, "teammateAttacker"));
        // A hit from foeMate on this client makes foeMate the mate's teammateTarget.
        MatchRun.Rpc("ReportHit", foeMate.photonView.viewID, me.photonView.viewID);
        Assert.Same(foeMate, SceneKit.Get(mate, "teammateTarget"));
        // ReportTarget from this client then replaces that target with other.
        MatchRun.Rpc("ReportTarget", me.photonView.viewID, other.photonView.viewID);
        Assert.Same(other, SceneKit.Get(mate, "teammateTarget"));
    }

    [Fact]
    public void ScoreboardFollowsJoinsKillsAndLeaves()
    {
        MatchManager match = MatchRun.Play(GameType.SOLO, 6f);
        int rows = match.ScoresList().Count;
        PhotonPlayer remote = PhotonNetwork.AddSimulatedPlayer("Remote");
        // The new remote is sent one scoreboard row per existing row, each carrying this client as
        // the second argument.
        Assert.Equal(rows, PhotonNetwork.SentRpcs(remote).Count(r => r.methodName == "UpdateMatchScoreboard" && PhotonNetwork.player.Equals(r.args[1])));
        PhotonNetwork.InstantiateAs(remote, "Prefabs/Player", Vector3.zero, Quaternion.identity, null);
        // An aiPhotonViewId of -1 adds the remote as a human row.
        MatchRun.Rpc("UpdateMatchScoreboard", 0, remote, -1, 0, 0, 0);
        TestHost.Wait(14f);
        Assert.Equal(16, match.ScoresList().Count);

        List<AIPlayer> bots = MatchRun.Bots();
        bots[1].Die(bots[0], NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(0.1f);
        Assert.Equal(bots[0].fakeName + " > " + bots[1].fakeName, TestHost.Text("KillFeedText"));
        // bots[2] kills itself and bots[3] dies out of bounds; the bounds line shows only the
        // victim, with no killer name.
        bots[2].Die(bots[2], NetworkedPlayer.DeathReport.GUN);
        bots[3].Die(bots[0], NetworkedPlayer.DeathReport.BOUNDS);
        // The feed shows each line for its 3 s in turn: the kill, the suicide, then this one.
        TestHost.Wait(6.1f);
        Assert.Equal("> " + bots[3].fakeName, TestHost.Text("KillFeedText"));
        // bots[0] heads the list with its one gun kill. The suicide and the bounds death add no
        // kill to it, and the rows of the three dead bots are gone.
        Assert.Equal(bots[0].photonView.viewID, match.ScoresList()[0].aiPhotonViewId);
        Assert.Equal(1, match.ScoresList()[0].kills);
        Assert.DoesNotContain(match.ScoresList(), e => bots.IndexOf(PhotonView.Find(e.aiPhotonViewId)?.GetComponent<AIPlayer>()) is 1 or 2 or 3);

        PhotonNetwork.RemoveSimulatedPlayer(remote);
        // 16 rows minus three dead bots and the departed remote leave 12.
        Assert.Equal(12, match.ScoresList().Count);
        Assert.Equal("12", TestHost.Text("PlayersLeftText"));
    }

    [Fact]
    public void PlayerPutOffTheMapDiesOutOfBounds()
    {
        MatchManager match = MatchRun.Play();
        // Moving the player to 500,0,0 puts it off the map.
        Program.Run("press Player(Clone) Transform.set_position 500,0,0".Split(' '));
        TestHost.Wait(0.1f);
        // The bounds death shows as "> name", and the human's row leaves the scoreboard.
        Assert.Equal("> " + PhotonNetwork.player.NickName, TestHost.Text("KillFeedText"));
        Assert.DoesNotContain(match.ScoresList(), e => e.aiPhotonViewId < 0);
    }

    [Fact]
    public void ScoreboardOrdersByKillsThenDeathsThenBotIdThenName()
    {
        PhotonPlayer remote;
        MatchManager match = MatchRun.PlayWithRemote("Zed", out remote);
        List<AIPlayer> bots = MatchRun.Bots().OrderBy(b => b.photonView.viewID).ToList();
        // The fifth and sixth arguments act as kills and deaths here: bots[1] with 2 and 0 ranks
        // above bots[0] with 2 and 1.
        MatchRun.Rpc("UpdateMatchScoreboard", 0, PhotonNetwork.player, bots[0].photonView.viewID, 0, 2, 1);
        MatchRun.Rpc("UpdateMatchScoreboard", 0, PhotonNetwork.player, bots[1].photonView.viewID, 0, 2, 0);
        // View 99999 is not in the match, so no row is added and the count stays at 16.
        MatchRun.Rpc("UpdateMatchScoreboard", 0, PhotonNetwork.player, 99999, 0, 9, 0);

        List<ScoreboardEntry> rows = match.ScoresList();
        Assert.Equal(16, rows.Count);
        // With kills and deaths tied at zero, bots[13] comes before bots[12], so higher bot ids
        // come first.
        Assert.Equal(new int[] { 1, 0, 13, 12 }, rows.Take(4).Select(e => bots.FindIndex(b => b.photonView.viewID == e.aiPhotonViewId)));
        // Human rows, with negative ids, sort to the end.
        Assert.Equal(new string[] { PhotonNetwork.player.NickName, "Zed" }, rows.Skip(14).Select(e => e.name));
    }

    [Theory]
    [InlineData(120, true)]
    [InlineData(75, false)]
    public void ReportedPingsMakeTheBetterClientMaster(int masterPing, bool takesOver)
    {
        PhotonPlayer remote;
        MatchRun.PlayWithRemote("Remote", out remote);
        PhotonNetwork.SetMasterClient(remote);
        // With this client at 60 against the master's 120, this client becomes master; at 75
        // against 60 it does not.
        MatchRun.Rpc("ReportPing", remote, -1, masterPing, 50);
        MatchRun.Rpc("ReportPing", PhotonNetwork.player, -1, 60, 50);
        TestHost.Wait(12);
        Assert.Equal(takesOver, PhotonNetwork.isMasterClient);
    }

    [Fact]
    public void DeadTeamFillsTheResultsAndEndsTheMatch()
    {
        MatchManager match = MatchRun.Play();
        List<AIPlayer> bots = MatchRun.Bots();
        // The solo human's death ends its team: the rank appears after about 1 s, but the match
        // counts as ended only about 3 s later.
        MatchRun.Me.Die(bots[0], NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(1.1f);
        Assert.False(SceneKit.Find("GameplayUI").activeSelf);
        Assert.Equal("16/16", TestHost.Text("RankValueText"));
        Assert.False(match.GameHasEnded());

        TestHost.Wait(3);
        Assert.True(match.GameHasEnded());
        // Ending the match also leaves the Photon room.
        Assert.False(PhotonNetwork.inRoom);
        Assert.True(SceneKit.Find("MatchOverPanel").activeInHierarchy);
        Assert.False(SceneKit.Find("GameplayCanvas").activeSelf);
        Assert.Equal(15, match.GetComponentsInChildren<Body>(true).Length);
        // Every Animator under the match is disabled at the end.
        Assert.All(match.GetComponentsInChildren<Animator>(true), a => Assert.False(a.enabled));
        TestHost.Wait(0.3f);
        Assert.True(SceneKit.Find("PictureButton").activeSelf);
    }

    [Theory]
    [InlineData(GameType.SOLO, "1/16")]
    [InlineData(GameType.DUO, "1/8")]
    public void LastTeamStandingWinsAndEndsTheMatch(GameType type, string rank)
    {
        MatchManager match = MatchRun.Play(type);
        // Killing every non-teammate leaves this team alone, ranked first out of 16 solo players
        // or 8 duo teams.
        foreach (AIPlayer foe in MatchRun.Bots().Where(b => !b.IsTeammate(MatchRun.Me)))
        {
            foe.Die(MatchRun.Me, NetworkedPlayer.DeathReport.GUN);
        }
        TestHost.Wait(1.1f);
        Assert.False(SceneKit.Find("GameplayUI").activeSelf);
        Assert.Equal(rank, TestHost.Text("RankValueText"));
        TestHost.Wait(3);
        Assert.True(match.GameHasEnded());
        Assert.True(SceneKit.Find("MatchOverPanel").activeInHierarchy);
    }

    [Fact]
    public void TheMatchEndsOnlyWhenTheLastTeammateDies()
    {
        MatchManager match = MatchRun.Play(GameType.DUO);
        NetworkedPlayer me = MatchRun.Me;
        AIPlayer mate = MatchRun.Bots().Single(b => b.IsTeammate(me));
        AIPlayer foe = MatchRun.Bots().First(b => !b.IsTeammate(me));
        foe.Die(null, NetworkedPlayer.DeathReport.GUN);
        me.Die(foe, NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(2);
        Assert.True(SceneKit.Find("GameplayUI").activeSelf);
        // While the teammate lives, the gameplay UI stays up and the camera follows the mate as
        // observer.
        Assert.Same(mate, NetworkedPlayer.observerPlayer);

        mate.Die(null, NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(1.1f);
        Assert.Equal("8/8", TestHost.Text("RankValueText"));
    }

    [Theory]
    [InlineData("MatchManager", "MatchManager.LeaveEarly")]
    [InlineData("LeaveButton", "MenuSwitchButton.OnClick")]
    public void LeavingReturnsToStartThroughTheEmptyScene(string objectName, string method)
    {
        MatchRun.Play();
        // Escape is pressed before the leave call in both cases.
        Program.Run(new string[] { "key", "escape" });
        TestHost.Press(objectName, method);
        TestHost.Wait(0.1f);
        // The Unity == null check is used because a destroyed MatchManager can still be a non-null
        // C# reference.
        Assert.True(MatchManager.Instance() == null);
        Assert.Null(SceneKit.Find("Arena"));
        Assert.True(SceneKit.Find("StartPanel").activeInHierarchy);
    }
}
