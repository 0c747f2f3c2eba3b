using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match scene as its scene file holds it: the match manager, the map with its loot areas,
/// water and hologram enemy, the camera rig, the HUD and the touch input. Players, bots and loot
/// arrive through Photon. The tutorial scene is the same map with TutorialManager in place of
/// MatchManager and three hologram enemies wired into it.
/// </summary>
public static class ArenaScene
{
    public static void Build(bool tutorial)
    {
        GameObject wall = SceneKit.Obj("PlayAreaWall", null, false);
        wall.AddComponent<PlayAreaWall>();

        HologramEnemy[] holograms = new HologramEnemy[tutorial ? 3 : 1];
        Arena arena = BuildArena(holograms);
        Camera camera = BuildCameraRig();

        GameObject canvas = SceneKit.Obj("GameplayCanvas", null, false);
        canvas.AddComponent<Canvas>().worldCamera = camera;
        GameObject input = BuildInput(canvas);
        GameObject hud = BuildHud(canvas, input);

        GameObject root = SceneKit.Obj(tutorial ? "TutorialManager" : "MatchManager", null, false);
        root.AddComponent<PhotonView>();
        MatchManager match = tutorial ? root.AddComponent<TutorialManager>() : root.AddComponent<MatchManager>();
        if (tutorial)
        {
            SceneKit.Set(match, "holograms", holograms);
        }
        match.arena = arena;
        SceneKit.Set(match, "inputManager", input);
        SceneKit.Set(match, "gameplayCanvas", canvas);
        Transform info = SceneKit.Obj("MatchInfo", hud.transform).transform;
        foreach (string field in new string[] { "playersText", "numPlayersText", "botsText", "numBotsText", "gameText" })
        {
            SceneKit.Set(match, field, SceneKit.Label(info, char.ToUpper(field[0]) + field.Substring(1)));
        }
        Transform joinLeave = SceneKit.Obj("JoinLeavePanel", info).transform;
        SceneKit.Set(match, "joinLeavePanel", joinLeave);
        SceneKit.Set(match, "joinLeaveEntry", SceneKit.Label(joinLeave, "JoinLeaveEntry", false));
        SceneKit.Set(match, "joinColor", new Color(0.8f, 1f, 1f, 1f));
        SceneKit.Set(match, "leaveColor", new Color(1f, 0.6f, 0.6f, 1f));

        wall.SetActive(true);
        arena.gameObject.SetActive(true);
        camera.transform.parent.gameObject.SetActive(true);
        canvas.SetActive(true);
        root.SetActive(true);
    }

    /// <summary>
    /// The map: its corners, the loot areas and a building whose roof hides while the followed
    /// player is inside, walls the editor groups, the safe-area ring, a pond ragdolls splash in
    /// and the hologram enemies that appear with their effect and sound, in a row.
    /// </summary>
    private static Arena BuildArena(HologramEnemy[] holograms)
    {
        GameObject root = SceneKit.Obj("Arena", null, false);
        Arena arena = root.AddComponent<Arena>();
        SceneKit.Set(arena, "minCorner", new Vector3(-50f, 0f, -50f));
        SceneKit.Set(arena, "maxCorner", new Vector3(50f, 0f, 50f));
        Vector3[] spots = { new Vector3(-30f, 0f, -30f), new Vector3(30f, 0f, -30f), new Vector3(-30f, 0f, 30f), new Vector3(30f, 0f, 30f), Vector3.zero };
        arena.lootAreas = new LootArea[spots.Length];
        for (int i = 0; i < spots.Length; i++)
        {
            LootArea area = SceneKit.Child<LootArea>(root.transform, "LootArea" + i);
            area.transform.localPosition = spots[i];
            SceneKit.Set(area, "radius", 5f);
            arena.lootAreas[i] = area;
        }

        Transform building = SceneKit.Obj("Building", root.transform).transform;
        Collider[] walls = { Box(building, "Wall0", new Vector3(-5f, 2f, 0f), new Vector3(0.5f, 4f, 10f), "Obstacles"), Box(building, "Wall1", new Vector3(5f, 2f, 0f), new Vector3(0.5f, 4f, 10f), "Obstacles") };
        foreach (Collider c in walls)
        {
            SceneKit.Set(c.gameObject.AddComponent<GroupableObstacle>(), "groupedColliders", new Collider[] { c });
        }
        GameObject roof = SceneKit.Obj("Roof", building);
        roof.AddComponent<RoofSelect>();
        GameObject[] panels = { Box(roof.transform, "RoofPanel0", new Vector3(0f, 4f, -2.5f), new Vector3(10f, 0.2f, 5f), "Roof").gameObject, Box(roof.transform, "RoofPanel1", new Vector3(0f, 4f, 2.5f), new Vector3(10f, 0.2f, 5f), "Roof").gameObject };
        RoofTrigger trigger = SceneKit.Child<RoofTrigger>(building, "RoofTrigger");
        BoxCollider inside = trigger.gameObject.AddComponent<BoxCollider>();
        inside.isTrigger = true;
        inside.center = new Vector3(0f, 2f, 0f);
        inside.size = new Vector3(10f, 4f, 10f);
        SceneKit.Set(trigger, "roofPanels", panels);

        SafeAreaLine ring = SceneKit.Child<SafeAreaLine>(root.transform, "SafeAreaLine");
        SceneKit.Child<LineRenderer>(ring.transform, "Line").sharedMaterial = new Material(Shader.Find("Standard"));

        Box(root.transform, "Water", new Vector3(0f, -0.5f, -42f), new Vector3(30f, 1f, 12f), "Water").isTrigger = true;
        for (int i = 0; i < holograms.Length; i++)
        {
            HologramEnemy hologram = holograms[i] = SceneKit.Child<HologramEnemy>(root.transform, "HologramEnemy");
            hologram.transform.localPosition = new Vector3(i * 10f, 0f, 10f);
            Prefabs.WireHologram(hologram);
            SceneKit.Set(hologram, "spawnSound", AudioClip.Create("HologramSpawn", 22050, 1, 44100, false));
            SceneKit.Set(hologram, "dieSound", AudioClip.Create("HologramDie", 22050, 1, 44100, false));
        }
        return arena;
    }

    /// <summary>
    /// A placeholder block: a box collider the size of the object and a renderer.
    /// </summary>
    private static Collider Box(Transform parent, string name, Vector3 position, Vector3 size, string layer)
    {
        GameObject go = SceneKit.Obj(name, parent);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.localPosition = position;
        go.transform.localScale = size;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        return go.AddComponent<BoxCollider>();
    }

    /// <summary>
    /// The rig that follows the observed player, with the sound listener and the gameplay camera
    /// looking down on the player.
    /// </summary>
    private static Camera BuildCameraRig()
    {
        GameObject rig = SceneKit.Obj("FollowPlayer", null, false);
        rig.AddComponent<FollowPlayer>();
        rig.AddComponent<AudioListener>();
        GameObject view = SceneKit.Obj("GameCamera", rig.transform);
        view.tag = "MainCamera";
        view.transform.localPosition = new Vector3(0f, 20f, -12f);
        view.transform.localRotation = Quaternion.Euler(60f, 0f, 0f);
        Camera camera = view.AddComponent<Camera>();
        view.AddComponent<GameCamera>();
        return camera;
    }

    /// <summary>
    /// The thumb sticks: InputManager's markers span the canvas (origin bottom left, right and top
    /// edges); InputManager2 draws its own thumbs through the canvas camera.
    /// </summary>
    private static GameObject BuildInput(GameObject canvas)
    {
        GameObject input = SceneKit.Obj("InputManager", canvas.transform);
        Transform t = input.transform;
        InputManager first = input.AddComponent<InputManager>();
        foreach (string field in new string[] { "leftThumb", "leftOrigin", "rightThumb", "rightOrigin" })
        {
            SceneKit.Set(first, field, SceneKit.Child<Image>(t, char.ToUpper(field[0]) + field.Substring(1), false).gameObject);
        }
        string[] markers = { "canvasOrigin", "canvasRight", "canvasTop" };
        Vector3[] corners = { new Vector3(-960f, -540f, 0f), new Vector3(960f, -540f, 0f), new Vector3(-960f, 540f, 0f) };
        for (int i = 0; i < markers.Length; i++)
        {
            Transform marker = SceneKit.Obj(char.ToUpper(markers[i][0]) + markers[i].Substring(1), t).transform;
            marker.localPosition = corners[i];
            SceneKit.Set(first, markers[i], marker);
        }

        InputManager2 second = input.AddComponent<InputManager2>();
        foreach (string field in new string[] { "leftThumbImage", "leftOrigin", "rightThumbImage", "rightOrigin" })
        {
            SceneKit.Set(second, field, SceneKit.Child<Image>(t, char.ToUpper(field[0]) + field.Substring(1) + "2"));
        }
        SceneKit.Set(second, "uiCanvas", canvas.GetComponent<Canvas>());
        return input;
    }

    /// <summary>
    /// UIManager (with its own PhotonView) and the HUD under it: the pulsing countdown, scores, ping
    /// warning, a controls hint that hides itself, a highlight flash, the spawn marker, kill feed,
    /// the health-pack and grenade slots and the scores button; beside it the quit prompt that the
    /// back key opens.
    /// </summary>
    private static GameObject BuildHud(GameObject canvas, GameObject input)
    {
        GameObject root = SceneKit.Obj("UIManager", canvas.transform);
        root.AddComponent<PhotonView>();
        UIManager ui = root.AddComponent<UIManager>();
        GameObject hud = SceneKit.Obj("GameplayUI", root.transform);
        Transform h = hud.transform;
        SceneKit.Set(ui, "gameplayUI", hud);
        Transform countdown = SceneKit.Obj("Countdown", h).transform;
        Text countdownText = SceneKit.Label(countdown, "CountdownText");
        SceneKit.Set(ui, "countdownText", countdownText);
        SinColor pulse = countdownText.gameObject.AddComponent<SinColor>();
        SceneKit.Set(pulse, "colorA", Color.white);
        SceneKit.Set(pulse, "colorB", new Color(1f, 0.8f, 0.2f, 1f));
        SceneKit.Set(pulse, "speed", 4f);
        SceneKit.Set(ui, "countdownFill", SceneKit.Child<Image>(countdown, "CountdownFill"));
        GameObject scores = SceneKit.Obj("ScoresList", h, false);
        SceneKit.Set(ui, "playerListText", SceneKit.Label(scores.transform, "PlayerListText"));
        SceneKit.Set(ui, "playersLeftText", SceneKit.Label(h, "PlayersLeftText"));
        SceneKit.Set(ui, "pingWarning", SceneKit.Obj("PingWarning", h, false));
        SceneKit.Set(SceneKit.Child<Image>(h, "ControlsHint").gameObject.AddComponent<HideAfter>(), "after", 3f);
        SceneKit.Child<Image>(h, "HighlightFlash").gameObject.AddComponent<HighlightFlash>();
        SpawnMarker marker = SceneKit.Child<SpawnMarker>(h, "SpawnMarker");
        SceneKit.Set(marker, "mainImage", SceneKit.Child<Image>(marker.transform, "MainImage"));
        Image dark = SceneKit.Child<Image>(marker.transform, "DarkImage");
        dark.color = new Color(0f, 0f, 0f, 0.5f);
        SceneKit.Set(marker, "darkImage", dark);
        SceneKit.Set(marker, "nameText", SceneKit.Label(marker.transform, "NameText"));

        MessageQueue feed = SceneKit.Child<MessageQueue>(h, "KillFeed");
        Animator feedAnimator = feed.gameObject.AddComponent<Animator>();
        feedAnimator.SetStateName("MessageIdle");
        SceneKit.Set(feed, "animator", feedAnimator);
        SceneKit.Set(feed, "text", SceneKit.Label(feed.transform, "KillFeedText"));
        SceneKit.Set(ui, "killFeed", feed);

        ui.healthSlot = Slot<HealthSlot, HealthPickupComparisonButton>(h, "Health");
        ui.grenadeSlot = Slot<GrenadeSlot, GrenadePickupComparisonButton>(h, "Grenade");

        ScoresButton scoresButton = SceneKit.Child<ScoresButton>(h, "ScoresButton");
        SceneKit.Set(scoresButton, "scoresList", scores);
        SceneKit.Set(scoresButton, "inputManager", input);

        // Outside UIManager: leaving switches UIManager off and then runs the button's coroutine.
        GameObject quit = SceneKit.Obj("QuitPanel", canvas.transform, false);
        SceneKit.Label(quit.transform, "QuitGamePrompt").gameObject.AddComponent<QuitGamePrompt>();
        MenuSwitchButton leave = SceneKit.Child<MenuSwitchButton>(quit.transform, "LeaveButton");
        SceneKit.Set(leave, "menuType", MenuType.START);
        SceneKit.Set(leave, "leaveMatch", true);
        leave.gameObject.AddComponent<Button>().onClick.AddListener(leave.OnClick);
        BackButton stay = SceneKit.Child<BackButton>(quit.transform, "StayButton");
        stay.priority = 1;
        stay.gameObject.AddComponent<Button>().onClick.AddListener(() => quit.SetActive(false));
        SceneKit.Child<BackButton>(canvas.transform, "QuitButton").gameObject.AddComponent<Button>().onClick.AddListener(() => quit.SetActive(true));
        return hud;
    }

    /// <summary>
    /// A HUD slot: its radial, the use button's cooldown animator, and the comparison button (with
    /// its selection fill and full indicator) that picks up the pickup in range.
    /// </summary>
    private static TSlot Slot<TSlot, TButton>(Transform hud, string kind) where TSlot : Component where TButton : Component
    {
        GameObject root = SceneKit.Obj(kind + "Slot", hud);
        Animator radial = SceneKit.Child<Animator>(root.transform, kind + "Radial");
        Animator cooldown = SceneKit.Child<Animator>(root.transform, "Use" + kind + "Button");
        cooldown.SetStateName("CooldownIdle");
        GameObject compare = SceneKit.Obj(kind + "PickupComparisonButton", root.transform);
        compare.AddComponent<Animator>();
        TButton button = compare.AddComponent<TButton>();
        SceneKit.Set(button, "selectionFill", SceneKit.Child<Animator>(compare.transform, kind + "SelectionFill").gameObject);
        SceneKit.Set(button, "fullAmmo", SceneKit.Child<Image>(compare.transform, kind + "FullAmmo"));
        TSlot slot = root.AddComponent<TSlot>();
        SceneKit.Set(slot, "radialAnimator", radial);
        SceneKit.Set(slot, "cooldownAnimator", cooldown);
        return slot;
    }
}
