/*
 * Tests of HUD, menu and world components. They run either in a match started by MatchRun.Play or
 * on the menu after TestHost.Start, and advance simulated time with TestHost.Wait. Private
 * serialized fields are read through SceneKit.Get, wrapped in the Field helper. Tests that change
 * static settings (AR mode, team-mode permission, selected game type) restore them in finally
 * blocks, so a failed assertion does not leak them into later tests.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    private static T Field<T>(Component c, string field)
    {
        // The cast throws InvalidCastException if the field holds another type.
        return (T)SceneKit.Get(c, field);
    }

    private static HealthBar Bar(NetworkedPlayer np)
    {
        // GetComponentInChildren skips inactive objects, so this finds the first active HealthBar
        // on the player or under it.
        return np.GetComponentInChildren<HealthBar>();
    }

    [Fact]
    public void NameTagsHealthFillBlinkTeammateIconAndProximityFade()
    {
        MatchRun.Play(GameType.DUO);
        NetworkedPlayer me = MatchRun.Me;
        // Single throws unless a duo match has exactly one bot on the local player's team.
        AIPlayer mate = MatchRun.Bots().Single(b => b.IsTeammate(me));
        AIPlayer foe = MatchRun.Bots().First(b => !b.IsTeammate(me));
        // The local tag shows the Photon nickname and bots show their fakeName. Only the
        // teammate's tag has the icon, numbered "1".
        Assert.Equal(PhotonNetwork.player.NickName, Field<Text>(Bar(me), "playerName").text);
        Assert.Equal(foe.fakeName, Field<Text>(Bar(foe), "playerName").text);
        Assert.True(Field<Image>(Bar(mate), "teammateIcon").gameObject.activeSelf);
        Assert.Equal("1", Field<Text>(Bar(mate), "teammateNumber").text);
        Assert.False(Field<Image>(Bar(foe), "teammateIcon").gameObject.activeSelf);

        // Setting health and its target together stops the bar from easing between values. The bar
        // fills to 0.2 and blinks, and at 0.5 the blink is off.
        me.health = me.healthTarget = 0.2f;
        TestHost.Wait(0.1f);
        Assert.Equal(0.2f, Field<Image>(Bar(me), "healthBar").fillAmount, 3);
        Assert.True(Field<Animator>(Bar(me), "animator").GetBool("blink"));
        me.health = me.healthTarget = 0.5f;
        TestHost.Wait(0.1f);
        Assert.False(Field<Animator>(Bar(me), "animator").GetBool("blink"));

        me.transform.position = Vector3.zero;
        foe.transform.position = new Vector3(20f, 0f, 0f);
        TestHost.Wait(1f);
        // A foe 20 units away fades its health group to nearly 0. Moved onto the local player, it
        // reaches 0.878 within 2 seconds.
        Assert.True(Field<CanvasGroup>(Bar(foe), "healthCanvasGroup").alpha < 0.01f);
        foe.transform.position = me.transform.position;
        TestHost.Wait(2f);
        Assert.Equal(0.878f, Field<CanvasGroup>(Bar(foe), "healthCanvasGroup").alpha, 2);
        foe.Die(null, NetworkedPlayer.DeathReport.GUN);
        TestHost.Wait(0.1f);
        // Dying clears the tag's outer canvasGroup, not just its health group.
        Assert.Equal(0f, Field<CanvasGroup>(Bar(foe), "canvasGroup").alpha);
    }

    [Fact]
    public void InArModeTagsOutsideThePlayAreaAreCulled()
    {
        MatchRun.Play();
        AIPlayer[] bots = MatchRun.Bots().Take(2).ToArray();
        bots[0].transform.position = new Vector3(3f, 0f, 3f);
        bots[1].transform.position = new Vector3(30f, 0f, 3f);
        // AR mode is on only for the wait, and finally turns it back off even if the wait throws.
        GameController.arMode = true;
        try
        {
            TestHost.Wait(0.5f);
        }
        finally
        {
            GameController.arMode = false;
        }
        // The bot at (3, 0, 3) keeps its tag and the one at (30, 0, 3) has its tag culled to 0.
        Assert.Equal(1f, Field<CanvasGroup>(Bar(bots[0]), "canvasGroup").alpha);
        Assert.Equal(0f, Field<CanvasGroup>(Bar(bots[1]), "canvasGroup").alpha);
    }

    [Fact]
    public void MessageQueueShowsOneMessageAtATimeFromIdle()
    {
        MatchRun.Play(GameType.SOLO, 1f);
        MessageQueue feed = TestHost.Find<MessageQueue>("KillFeed");
        Animator animator = feed.GetComponent<Animator>();
        // Of the four messages queued, the empty one and the one given 0 seconds are never shown:
        // "first" shows first and "second" follows it.
        feed.Enqueue("", 1f);
        feed.Enqueue("late", 0f);
        feed.Enqueue("first", 1f);
        feed.Enqueue("second", 1f);
        TestHost.Wait(0.01f);
        Assert.Equal("first", TestHost.Text("KillFeedText"));
        // The animator still reports idle while it moves to the shown state: the shown message stays.
        TestHost.Wait(0.5f);
        Assert.Equal("first", TestHost.Text("KillFeedText"));
        Assert.True(animator.GetBool("On"));
        // The host lets a test set the state the animator reports. In MessageShow, after the
        // 1-second message time, Off is set but the text is kept until the state is back to
        // MessageIdle.
        animator.SetStateName("MessageShow");
        TestHost.Wait(1.1f);
        Assert.True(animator.GetBool("Off"));
        Assert.Equal("first", TestHost.Text("KillFeedText"));
        animator.SetStateName("MessageIdle");
        TestHost.Wait(0.1f);
        Assert.Equal("second", TestHost.Text("KillFeedText"));
    }

    [Fact]
    public void RoofHidesForTheObservedPlayerOnly_ObstaclesGroupWithTouchingWalls()
    {
        MatchRun.Play();
        RoofTrigger roof = TestHost.Find<RoofTrigger>("RoofTrigger");
        GameObject panel = SceneKit.Find("RoofPanel0");
        // Panel colliders start disabled. A bot entering leaves the roof shown, while the local
        // player entering hides it and leaving shows it again.
        Assert.False(panel.GetComponent<Collider>().enabled);
        roof.OnTriggerEnter(MatchRun.Bots()[0].GetComponent<Collider>());
        Assert.True(panel.activeSelf);
        roof.OnTriggerEnter(MatchRun.Me.GetComponent<Collider>());
        Assert.False(panel.activeSelf);
        roof.OnTriggerExit(MatchRun.Me.GetComponent<Collider>());
        Assert.True(panel.activeSelf);
        // Registered again (panel colliders on, as in the editor) from a child box placed and scaled as the room.
        panel.GetComponent<Collider>().enabled = SceneKit.Find("RoofPanel1").GetComponent<Collider>().enabled = true;
        roof.GetComponent<BoxCollider>().size = Vector3.zero;
        Transform room = SceneKit.Child<BoxCollider>(roof.transform, "Room").transform;
        room.localPosition = new Vector3(0f, 2f, 0f);
        room.localScale = new Vector3(10f, 4f, 10f);
        roof.RegisterRoofPanels();
        Assert.Equal(2, ((GameObject[])SceneKit.Get(roof, "roofPanels")).Length);

        GroupableObstacle wall0 = TestHost.Find<GroupableObstacle>("Wall0");
        Transform wall1 = SceneKit.Find("Wall1").transform;
        wall0.Group();
        // Alone, Wall0 groups one collider. With Wall1 moved to (-4.5, 2, 0) it groups two.
        // Turning Wall1 by 90 degrees breaks the group, and marking Wall0 a corner piece takes
        // Wall1 back in.
        Assert.Single(wall0.groupedColliders);
        wall1.localPosition = new Vector3(-4.5f, 2f, 0f);
        wall0.Group();
        Assert.Equal(2, wall0.groupedColliders.Length);
        wall1.localRotation = Quaternion.Euler(0f, 90f, 0f);
        wall0.Group();
        Assert.Single(wall0.groupedColliders);
        wall0.isCornerPiece = true;
        wall0.Group();
        Assert.Equal(2, wall0.groupedColliders.Length);
    }

    [Fact]
    public void ArenaHudQuitPromptScoresButtonAndSafeAreaRing()
    {
        MatchRun.Play(GameType.SOLO, 1f);
        // Escape brings up the quit prompt, whose label holds the key "gr_314".
        Program.Run(new string[] { "key", "escape" });
        Assert.Equal("gr_314", TestHost.Text("QuitGamePrompt"));
        TestHost.Press("ScoresButton", "ScoresButton.OnPressed");
        Assert.True(SceneKit.Find("ScoresList").activeSelf);
        // The scores list and InputManager swap: showing the scores hides input, and a second
        // press reverses it.
        Assert.False(SceneKit.Find("InputManager").activeSelf);
        TestHost.Press("ScoresButton", "ScoresButton.OnPressed");
        Assert.False(SceneKit.Find("ScoresList").activeSelf);
        Assert.True(SceneKit.Find("InputManager").activeSelf);

        SafeAreaLine ring = TestHost.Find<SafeAreaLine>("SafeAreaLine");
        LineRenderer line = ring.GetComponentInChildren<LineRenderer>();
        // At radius 4 the scale is 4, the line width 0.2 and the texture tiling (0.5, 1). At
        // radius 0 the ring collapses to zero scale.
        ring.SetRadius(4f);
        Assert.Equal(Vector3.one * 4f, ring.transform.localScale);
        Assert.Equal(0.2f, line.startWidth, 4);
        Assert.Equal(new Vector2(0.5f, 1f), line.sharedMaterial.GetTextureScale("_MainTex"));
        ring.SetRadius(0f);
        Assert.Equal(Vector3.zero, ring.transform.localScale);
    }

    [Fact]
    public void MenuPiecesActWhenEnabledOrPressed()
    {
        // The callback stores noAds 1, which HideAdUI later reads.
        TestHost.Start(() => PlayerPrefs.SetInt("noAds", 1));
        ServerSideSettings.CurrentSettings().allowTeamBasedModes = false;
        GameController.SelectedGameType = GameType.DUO;
        try
        {
            GameObject solos = SceneKit.Find("SolosButton");
            solos.SetActive(false);
            // Deactivating and reactivating the button triggers its enable. With team modes
            // disallowed, the selected DUO falls back to SOLO.
            solos.SetActive(true);
            Assert.Equal(GameType.SOLO, GameController.SelectedGameType);
        }
        finally
        {
            ServerSideSettings.CurrentSettings().allowTeamBasedModes = true;
            GameController.SelectedGameType = GameType.SOLO;
        }
        // The object is created inactive so that HideAdUI's enable runs on SetActive(true), where
        // it deactivates itself because noAds is 1.
        GameObject noAds = SceneKit.Obj("NoAdsButton", null, false);
        noAds.AddComponent<HideAdUI>();
        noAds.SetActive(true);
        Assert.False(noAds.activeSelf);

        GameObject scenery = SceneKit.Find("MenuArenaScenery");
        // Closing every menu hides the arena scenery, and opening START shows it again.
        TestHost.Press("MenusManager", "MenusManager.CloseAllMenus");
        Assert.False(scenery.activeSelf);
        TestHost.Press("MenusManager", "MenusManager.OpenMenu", "START");
        Assert.True(scenery.activeSelf);
        TestHost.Press("SignInBG", "SignInBG.Dismiss");
        Assert.False(SceneKit.Find("SignInBG").activeSelf);

        // The friend string has the form id:name. Once the remote pal1 is online, the lobby lists
        // an invite entry with its button, and inviting shows the name "Pal".
        NetworkManagerWiz.Instance().AddFriend("pal1:Pal", null);
        Program.RemoteFriend("pal1", null);
        Program.Run(new string[] { "click", "LobbyButton" });
        Assert.True(SceneKit.Find("GameInviteEntry(Clone)").transform.Find("InviteButton").gameObject.activeSelf);
        TestHost.Press("GameInviteEntry(Clone)", "GameInviteEntry.Invite");
        Assert.Equal("Pal", TestHost.Text("InviteSentNameText"));
    }

    private class Follower : ExitGames.Client.Photon.Chat.IChatClientListener
    {
        public string status;

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
            // Keeps only the last status. The cast throws if the message is not a string.
            this.status = (string)message;
        }
    }

    [Fact]
    public void AFriendFollowingThePlayerLearnsTheLobbyAndTheMatchJoined()
    {
        TestHost.Start();
        Follower pal = new Follower();
        var client = new ExitGames.Client.Photon.Chat.ChatClient(pal);
        // A second chat client logs in as pal1 and follows the local player's friendId. Each
        // Service call delivers the updates sent since the last call.
        client.Connect(string.Empty, NetworkManagerWiz.GameVersion, new ExitGames.Client.Photon.Chat.AuthenticationValues("pal1"));
        client.AddFriends(new string[] { PlayerPrefs.GetString("friendId") });
        TestHost.Press("LobbyManager", "LobbyManager.InviteFriend", "pal1");
        client.Service();
        // After the lobby invite the status text holds the lobby id. After Play it is JSON for
        // FriendStatus, carrying the joined room's name and the game version.
        Assert.Contains(PlayerPrefs.GetString("lobbyId"), pal.status);
        TestHost.Press("PlayButton", "MenuSwitchButton.OnClick");
        client.Service();

        NetworkManagerWiz.FriendStatus status = JsonUtility.FromJson<NetworkManagerWiz.FriendStatus>(pal.status);
        Assert.Equal(PhotonNetwork.room.Name, status.roomName);
        Assert.Equal(NetworkManagerWiz.GameVersion, status.version);
    }

    [Fact]
    public void WorldPiecesActWhenEnabledUpdatedOrTriggered()
    {
        MatchRun.Play(GameType.SOLO, 0.25f);
        TestHost.Find<SpawnMarker>("SpawnMarker").Colorize(Color.red, "Bob");
        // Colorizing with red gives the dark image (0.6, 0, 0, 0.5). The countdown's blue channel
        // follows 1 − 0.8 × (sin 4t + 1) / 2, swinging between 0.2 and 1.
        Assert.Equal(new Color(0.6f, 0f, 0f, 0.5f), TestHost.Find<Image>("DarkImage").color);
        Assert.Equal("Bob", TestHost.Text("NameText"));
        Assert.Equal(1f - 0.8f * (Mathf.Sin(4f * Time.time) + 1f) * 0.5f, TestHost.Find<Text>("CountdownText").color.b, 3);

        GameObject spawn = SceneKit.Find("HologramSpawnEffect(Clone)");
        // The spawn effect sits about 0.5 up. A hit hides the hologram, leaves two one-shot audio
        // objects and spawns the die effect.
        Assert.Equal(0.5f, spawn.transform.position.y, 1);
        TestHost.Press("HologramEnemy", "HologramEnemy.Hit");
        Assert.False(SceneKit.Find("HologramEnemy").activeSelf);
        Assert.Equal(2, EngineHost.AllObjects().Count(o => o.name == "One shot audio"));
        Assert.NotNull(SceneKit.Find("HologramDieEffect(Clone)"));

        GameObject flash = SceneKit.Find("HighlightFlash");
        Assert.False(flash.activeSelf);
        flash.SetActive(true);
        // The flash switches itself off within 0.6 seconds. By 0.9 seconds the spawn effect is
        // destroyed, which Unity's == null reports.
        TestHost.Wait(0.6f);
        Assert.False(flash.activeSelf);
        TestHost.Wait(0.3f);
        Assert.True(spawn == null);
        // The controls hint is visible at first and hidden after 2 more seconds.
        Assert.True(SceneKit.Find("ControlsHint").activeSelf);
        TestHost.Wait(2f);
        Assert.False(SceneKit.Find("ControlsHint").activeSelf);

        PrefabFactory.Instance().CreateRagdoll();
        TestHost.Wait(0.02f);
        // Both the torso trigger and the ragdoll trigger touch water, yet exactly one splash is
        // created.
        TestHost.Press("Torso", "RagdollSplashTrigger.OnTriggerEnter", "Water");
        TestHost.Press("Ragdoll(Clone)", "RagdollSplash.OnTriggerEnter", "Water");
        Assert.Single(EngineHost.AllObjects(), o => o.name == "Water Splash(Clone)");
    }

    [Fact]
    public void NetworkedPiecesImpactsAndSkin()
    {
        MatchRun.Play();
        PhotonPlayer remote = PhotonNetwork.AddSimulatedPlayer("Remote");
        // A box spawned as the remote player is kinematic locally, and the local player's own box
        // is not.
        Assert.True(PhotonNetwork.InstantiateAs(remote, "Physics Box", Vector3.zero, Quaternion.identity, null).GetComponent<Rigidbody2D>().isKinematic);
        Assert.False(PhotonNetwork.Instantiate("Physics Box", Vector3.zero, Quaternion.identity, 0, null).GetComponent<Rigidbody2D>().isKinematic);

        SceneKit.Obj("Demo").AddComponent<Demo2DJumpAndRun>().SendMessage("OnJoinedRoom");
        // OnJoinedRoom in the demo spawns six boxes, all above a height of 3.
        Assert.Equal(6, EngineHost.AllObjects().Count(o => o.name == "Physics Box(Clone)" && o.transform.position.y > 3f));

        // The impact object is created inactive so that basicEffect can be set before it first
        // enables.
        GameObject impact = SceneKit.Obj("Impact", null, false);
        ImpactEffect effect = impact.AddComponent<ImpactEffect>();
        GameObject visual = SceneKit.Obj("Visual", impact.transform);
        ParticleSystem particles = visual.AddComponent<ParticleSystem>();
        particles.Play();
        SceneKit.Set(effect, "basicEffect", visual);
        impact.SetActive(true);
        effect.Impact(false);
        // Impact(false) hides the visual at once. By 1.1 seconds the particles have stopped and
        // the impact object is destroyed.
        Assert.False(visual.activeSelf);
        TestHost.Wait(1.1f);
        Assert.False(particles.isPlaying);
        Assert.True(impact == null);

        SkinPart skin = MatchRun.Me.GetComponentInChildren<SkinPart>(true);
        // Colorize returns one shared material, and every mesh renderer on the skin part uses it,
        // including inactive ones.
        Material shared = skin.Colorize(Color.green);
        Assert.Equal(Color.green, shared.color);
        Assert.All(skin.GetComponentsInChildren<MeshRenderer>(true), r => Assert.Same(shared, r.sharedMaterial));
    }
}
