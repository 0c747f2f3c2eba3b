using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The menu scene as its scene file holds it: the persistent managers, the menu arena with its
/// camera, the soldier stand, the snapshot rigs, the cross promo and the menus with the panels,
/// buttons and texts their scripts read. Roots are built inactive and woken in the order they are
/// made, so every Awake and OnEnable finds what it uses already awake.
/// </summary>
public static class MenuScene
{
    private static List<GameObject> roots;

    public static void Build()
    {
        roots = new List<GameObject>();
        Prefabs.WireFactory(Single<PrefabFactory>());
        GameController game = BuildGameController();
        BuildSoundManager();
        Single<ArSupportWrapper>();
        Single<AdController>();
        Single<WizTimer>();
        Single<MissionsManager>();
        Single<TrophiesManager>();
        NetworkManagerWiz network = Single<NetworkManagerWiz>();
        LobbyManager lobby = Single<LobbyManager>();
        ServerSideSettings server = Single<ServerSideSettings>();
        Purchaser store = BuildStore();
        ConnectionOverlay overlay = Single<ConnectionOverlay>();
        GameObject matchmaking = Obj(overlay.transform, "MatchmakingPanel", false);
        SceneKit.Set(overlay, "overlays", new GameObject[] { matchmaking });

        MenuArena arena = Single<MenuArena>();
        Transform scenery = Part(arena, "arenaObj", arena.transform, true, "MenuArenaScenery").transform;
        Camera camera = SceneKit.Child<Camera>(scenery, "MenuCamera");
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0f, 1.5f, -4f);
        camera.gameObject.AddComponent<AudioListener>();
        GameObject menuLight = Obj(arena.transform, "MenuLight");

        SoldierStand stand = Single<SoldierStand>();
        Wire(stand, "bodyParent", Obj(stand.transform, "BodyParent").transform);
        HighScoreSnapshot highScore = Snapshot<HighScoreSnapshot, SnapshotCamera>("highScoreSnapshot", 512, 512, new Vector3(100f, 0f, 0f));
        MeshRenderer display = SceneKit.Child<MeshRenderer>(highScore.transform, "SnapshotDisplay", false);
        display.sharedMaterial = Mat();
        Wire(highScore, "snapshotRenderers", new MeshRenderer[] { display });
        Snapshot<ShareSnapshot, SnapshotShareCamera>("shareSnapshot", 1024, 512, new Vector3(200f, 0f, 0f));
        PromoButton promo = BuildPromo();

        MenusManager menus = Single<MenusManager>();
        menus.menuLight = menuLight;
        Wire(menus, "matchmakingPanelObj", matchmaking);
        Transform canvas = Obj(menus.transform, "MenuCanvas").transform;
        canvas.gameObject.AddComponent<Canvas>();
        BuildCurrency(canvas);
        BuildWindows(canvas, server);
        LootBoxMenuController lootBox = BuildLootBox(canvas);
        PrizePanel prize = SceneKit.Child<PrizePanel>(canvas, "PrizePanel");
        Wire(prize, "anim", Anim(prize.gameObject, "spinEpic", "spinRare", "spinCommon"));
        Wire(prize, "rayBlockers", new GameObject[] { Obj(prize.transform, "RayBlocker", false) });
        Wire(prize, "lootBox", lootBox);

        MenuStart start = BuildStart(canvas, game, server, lobby, promo, matchmaking);
        BuildTutorialPrompt((GameObject)SceneKit.Get(start, "tutorialPrompt"), network);
        SettingsMenu settings = BuildSettings(canvas, game, start);
        Transform friendsPanel;
        Menu friends = BuildMenu<Menu>(canvas, "MenuFriends", MenuType.FRIENDS, "FriendsPanel", out friendsPanel);
        friendsPanel.gameObject.AddComponent<ShowMenuArena>();
        SwitchBack(friendsPanel, "FriendsBackButton");
        MenuCharacter character = BuildCharacter(canvas);
        MenuMatchOverMP matchOver = BuildMatchOver(canvas, prize, lootBox);
        menus.menus = new Menu[] { start, character, friends, settings, matchOver };

        Wire(highScore, "mmo", matchOver);
        Wire(store, "settingsMenu", settings);
        Wire(store, "upgradeBar", SceneKit.Get(start, "upgrader"));
        Wire(store, "christmasOfferButton", SceneKit.Get(start, "christmasOfferButton"));

        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    /// <summary>
    /// The profile keeper with the cloud backup prompt and message (each a panel whose text sits on
    /// the panel itself) and the AR stencil material.
    /// </summary>
    private static GameController BuildGameController()
    {
        GameController game = Single<GameController>();
        GameObject prompt = Part(game, "cloudPrompt", game.transform);
        Wire(game, "cloudPromptText", prompt.AddComponent<Text>());
        Back(prompt.transform, "CloudCancelButton", 5, game.OnCloudPromptCancel);
        GameObject message = Part(game, "cloudMessage", game.transform);
        Wire(game, "cloudMessageText", message.AddComponent<Text>());
        Back(message.transform, "CloudOkButton", 5, game.OnCloudPromptCancel);
        Wire(game, "_arStencilMaterial", Mat());
        return game;
    }

    /// <summary>
    /// A blank clip for every GameSound, the 2D source, and the menu music source (volume 0.3, the
    /// level its fade-out restores) with the music and wind loops.
    /// </summary>
    private static void BuildSoundManager()
    {
        SoundManager sound = Single<SoundManager>();
        List<SoundManager.GameSoundEntry> entries = new List<SoundManager.GameSoundEntry>();
        foreach (GameSound id in Enum.GetValues(typeof(GameSound)))
        {
            entries.Add(new SoundManager.GameSoundEntry { gameSound = id, soundClip = Clip(id.ToString(), 0.5f) });
        }
        Wire(sound, "soundDict", entries);
        Add<AudioSource>(sound, "audioSource2D", sound.transform);
        AudioSource music = Add<AudioSource>(sound, "menuMusic", sound.transform);
        music.loop = true;
        music.volume = 0.3f;
        Wire(sound, "music", Clip("MenuMusic", 60f));
        Wire(sound, "wind", Clip("Wind", 30f));
        Wire(sound, "attenuationFalloffStart", 10f);
        Wire(sound, "attenuationFalloffEnd", 40f);
        Wire(sound, "attenuationFalloffCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
    }

    /// <summary>
    /// The store canvas: coin and gem tabs with their price texts, the regular frame, the one-time
    /// offers with their characters and dismiss button, the confirm frame, and the close button
    /// the back key presses while the store shows.
    /// </summary>
    private static Purchaser BuildStore()
    {
        Purchaser store = Single<Purchaser>();
        Transform canvas = Part(store, "canvas", store.transform, false, "StoreCanvas").transform;
        Labels(store, Part(store, "coinGroup", canvas).transform, "coins1Text", "coins2Text", "coins3Text");
        Transform gems = Part(store, "gemGroup", canvas).transform;
        Labels(store, gems, "gems1Text", "gems2Text", "gems3Text");
        Parts(store, gems, false, "freeGemsButton");
        Parts(store, canvas, true, "coinTab", "gemTab", "confirmFrame");
        Parts(store, canvas, true, "regularFrame");
        Back(canvas, "StoreCloseButton", 2, store.Dismiss);
        Transform oneTime = Part(store, "oneTimeFrame", canvas, false).transform;
        string[] offers = { "offer1", "offer2", "offer3", "santaOffer" };
        string[] packs = { "pack1Text", "pack2Text", "pack3Text", "christmasPackText" };
        for (int i = 0; i < offers.Length; i++)
        {
            Labels(store, Part(store, offers[i], oneTime, false).transform, packs[i]);
        }
        Parts(store, oneTime, false, "character1", "character2", "character3", "santaCharacter");
        Labels(store, oneTime, "specialOffer1Coins", "specialOffer2Coins");
        Wire(store, "offerDismiss", Btn(oneTime, "OfferDismiss").gameObject);
        return store;
    }

    /// <summary>
    /// A snapshot rig away from the menu arena: its camera renders into a texture of the given size
    /// and forwards post-render; the body stands under bodyParent with the rank plaques and text.
    /// </summary>
    private static T Snapshot<T, TCamera>(string cameraField, int width, int height, Vector3 position) where T : MonoBehaviour where TCamera : MonoBehaviour
    {
        T snapshot = Single<T>();
        Transform t = snapshot.transform;
        t.position = position;
        Camera camera = Add<Camera>(snapshot, "camera", t, typeof(TCamera).Name);
        camera.transform.localPosition = new Vector3(0f, 1f, -3f);
        camera.targetTexture = Wire(snapshot, "snapshotRenderTexture", new RenderTexture(width, height, 24));
        Wire(camera.gameObject.AddComponent<TCamera>(), cameraField, snapshot);
        Wire(snapshot, "bodyParent", Obj(t, "BodyParent").transform);
        Add<Image>(snapshot, "snapshotImage", t);
        Add<Image>(snapshot, "frame", t);
        Add<Text>(snapshot, "rankText", t);
        Wire(snapshot, "rankPlaqueImages", Row(t, "RankPlaque", 3));
        return snapshot;
    }

    /// <summary>
    /// The cross promo: the icon the fetched texture goes on, the widget and the appear animation.
    /// Its URLs stay the code's unless the run sets PROMO_TEXTURE_URL / PROMO_LINK_URL.
    /// </summary>
    private static PromoButton BuildPromo()
    {
        PromoButton promo = Single<PromoButton>();
        MeshRenderer icon = SceneKit.Child<MeshRenderer>(promo.transform, "PromoIcon");
        icon.sharedMaterial = Mat();
        promo.objectToTexture = icon.gameObject;
        promo.widget = Obj(promo.transform, "PromoWidget", false);
        promo.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = "PromoAppear", length = 1f };
        string texture = Environment.GetEnvironmentVariable("PROMO_TEXTURE_URL");
        string link = Environment.GetEnvironmentVariable("PROMO_LINK_URL");
        if (!string.IsNullOrEmpty(texture))
        {
            promo.textureQueryUrl = texture;
        }
        if (!string.IsNullOrEmpty(link))
        {
            promo.destinationQueryUrl_and = link;
        }
        return promo;
    }

    /// <summary>
    /// The coin and gem bar shared by the menus, with reward bursts per source (menu, trophy,
    /// results).
    /// </summary>
    private static void BuildCurrency(Transform canvas)
    {
        CurrencyUI currency = SceneKit.Child<CurrencyUI>(canvas, "CurrencyUI");
        Labels(currency, Part(currency, "bar", currency.transform, false, "CurrencyBar").transform, "coinsText", "gemsText");
        foreach (string kind in new string[] { "coin", "gem" })
        {
            ParticleSystem[] bursts = new ParticleSystem[3];
            for (int i = 0; i < bursts.Length; i++)
            {
                bursts[i] = SceneKit.Child<ParticleSystem>(currency.transform, Cap(kind) + "Burst" + i);
            }
            Wire(currency, kind + "Bursts", bursts);
        }
    }

    /// <summary>
    /// Popups over every menu: confirmation, join-game prompts, social prize, rating prompt, the
    /// update prompt and the debug log.
    /// </summary>
    private static void BuildWindows(Transform canvas, ServerSideSettings server)
    {
        ConfirmationWindow confirm = SceneKit.Child<ConfirmationWindow>(canvas, "ConfirmationWindow");
        Transform panel = Part(confirm, "panel", confirm.transform, false, "ConfirmationPanel").transform;
        Add<Text>(confirm, "messageText", panel);
        Back(panel, "ConfirmationOkButton", 4, confirm.Close);

        JoinGamePromptController join = SceneKit.Child<JoinGamePromptController>(canvas, "JoinGamePromptController");
        Parts(join, join.transform, false, "startPrompt", "deathPrompt");

        SocialPrize social = SceneKit.Child<SocialPrize>(canvas, "SocialPrize");
        Wire(social, "idFacebook", "example");
        Wire(social, "urlTwitter", "https://twitter.com/example");
        Wire(social, "urlYoutube", "https://www.youtube.com/example");
        Wire(social, "urlDiscord", "https://discord.gg/example");
        Wire(social, "urlReddit", "https://www.reddit.com/r/example");
        Wire(social, "urlInstagram", "https://www.instagram.com/example");

        RateUsPrompt rate = SceneKit.Child<RateUsPrompt>(canvas, "RateUsPrompt");
        Wire(rate, "appStoreLinkAnd", "https://play.google.com/store/apps/details?id=com.example.game");
        Wire(rate, "appStoreLinkIos", "https://apps.apple.com/app/id000000000");
        Wire(rate, "appStoreLinkAmazon", "amzn://apps/android?p=com.example.game");
        Part(rate, "prompt", rate.transform, false, "RateUsPanel");

        Wire(server, "updatePrompt", Obj(canvas, "UpdatePrompt", false));
        DebugWindow debug = SceneKit.Child<DebugWindow>(canvas, "DebugWindow");
        Add<Text>(debug, "logText", debug.transform);
    }

    /// <summary>
    /// LootBoxMenu (the menu root the controller wakes) / LootBoxMenuController / LootBox with its
    /// crates, prize spot, radial light and outcome buttons.
    /// </summary>
    private static LootBoxMenuController BuildLootBox(Transform canvas)
    {
        GameObject menu = Obj(canvas, "LootBoxMenu", false);
        LootBoxMenuController controller = SceneKit.Child<LootBoxMenuController>(menu.transform, "LootBoxMenuController");
        LootBox box = Wire(controller, "lootBox", SceneKit.Child<LootBox>(controller.transform, "LootBox"));
        Transform b = box.transform;
        box.lootBoxAnim = Anim(box.gameObject, "CrateIn", "CrateOpen");
        box.radialLight = Obj(b, "RadialLight", false);
        box.radialLightAnim = Anim(box.radialLight, "RadialLightIn", "RadialLightOut");
        Parts(box, b, false, "playButtons", "playButtons1stTime", "acceptGemsButton", "gems", "tryAgain", "rePlay");
        box.prizeTrans = Obj(b, "PrizeTrans").transform;
        box.prizeAnim = Anim(box.prizeTrans.gameObject, "CrateItem", "CrateItemOut");
        box.crateTops = Row(b, "CrateTop", 3);
        box.crateBottoms = Row(b, "CrateBottom", 3);
        return controller;
    }

    /// <summary>
    /// The start menu: title and menu animators, news, reward box, ranks and trophies, spend badge,
    /// upgrades, offers, the menu switch buttons (play also shows matchmaking), the game types,
    /// stats, sign-in, the quit handler of the back key and the game lobby beside the panel with
    /// the button that shows it.
    /// </summary>
    private static MenuStart BuildStart(Transform canvas, GameController game, ServerSideSettings server, LobbyManager lobby, PromoButton promo, GameObject matchmaking)
    {
        Transform p;
        MenuStart start = BuildMenu<MenuStart>(canvas, "MenuStart", MenuType.START, "StartPanel", out p);
        p.gameObject.AddComponent<ShowMenuArena>();
        Wire(start, "menuAnim", start.gameObject.AddComponent<Animator>());
        Add<Animator>(start, "titleAnim", p, "TitleAnimation");
        Add<Text>(server, "newsText", Wire(server, "newsButton", Btn(p, "ButtonNews").gameObject).transform);
        Wire(start, "crossPromo", promo);
        Parts(start, p, true, "freeGemsButton");
        Parts(start, p, false, "tutorialCharButton", "tutorialPrompt", "specialOfferButton", "christmasOfferButton");
        Labels(start, p, "highestRankText", "rank");
        Labels(start, Part(start, "spendNotification", p, false).transform, "notificationCount");
        Wire(start, "trophyIcons", Row(p, "TrophyIcon", 8));
        Wire(start, "lobbyManager", lobby);
        Wire(start, "matchmakingMenuObj", matchmaking);
        Wire(start, "rewardBox", BuildRewardBox(p));

        UpgradeBar upgrades = Wire(start, "upgrader", SceneKit.Child<UpgradeBar>(p, "UpgradeBar"));
        string[] upgradeNames = { "Speed", "Armor", "Ammo", "CoinMult" };
        Text[] levels = new Text[4];
        Text[] prices = new Text[4];
        for (int i = 0; i < 4; i++)
        {
            levels[i] = SceneKit.Label(upgrades.transform, upgradeNames[i] + "LevelText");
            prices[i] = SceneKit.Label(upgrades.transform, upgradeNames[i] + "PriceText");
        }
        Wire(upgrades, "levelTexts", levels);
        Wire(upgrades, "priceTexts", prices);

        Switch(p, "CharacterButton", MenuType.CHARACTER);
        Parts(start, Switch(p, "FriendsButton", MenuType.FRIENDS).transform, false, "friendsButtonGreyOut");
        Switch(p, "SettingsButton", MenuType.SETTINGS);
        Switch(p, "PlayButton", MenuType.MP_JOIN).GetComponent<Button>().onClick.AddListener(() => MenusManager.Instance().OpenMatchmakingMenu());
        Obj(p, "QuitBack").AddComponent<QuitBack>();
        Btn(p, "SolosButton", () => game.SelectGameType((int)GameType.SOLO)).gameObject.AddComponent<SolosButton>();
        Btn(p, "DuosButton", () => game.SelectGameType((int)GameType.DUO));
        Btn(p, "SquadsButton", () => game.SelectGameType((int)GameType.SQUAD));
        GameObject signIn = Obj(p, "SignInBG");
        signIn.AddComponent<SignInBG>();
        Btn(signIn.transform, "SignInButton").gameObject.AddComponent<SignInButton>();

        BestScoresUI scores = Wire(game, "bestScoresUI", SceneKit.Child<BestScoresUI>(p, "BestScoresUI"));
        Labels(scores, scores.transform, "onlineFirstPlacesText", "onlineSecondPlacesText", "onlineThirdPlacesText", "onlineKillsText", "onlineMatchesText",
            "offlineEasyWinsText", "offlineMediumWinsText", "offlineHardWinsText", "offlineProWinsText", "offlineKillsText", "offlineMatchesText", "levelText");
        Add<Image>(scores, "levelProgressFill", scores.transform);

        GameObject lobbyMenu = Part(start, "gameLobbyMenuObj", start.transform, false, "GameLobbyMenu");
        Btn(p, "LobbyButton", () => lobbyMenu.SetActive(true));
        GameInvitePanel invites = SceneKit.Child<GameInvitePanel>(lobbyMenu.transform, "GameInvitePanel");
        Transform entries = Wire(invites, "entryParent", Obj(invites.transform, "InviteEntries").transform);
        GameInviteEntry entry = Wire(invites, "entryPrefab", SceneKit.Child<GameInviteEntry>(entries, "GameInviteEntry", false));
        Labels(entry, entry.transform, "nameText");
        Parts(entry, entry.transform, true, "inviteButton");
        Labels(invites, Part(invites, "inviteSentNotice", invites.transform, false).transform, "inviteSentNameText");
        return start;
    }

    /// <summary>
    /// The first-run prompt: the tutorial button (it also hides the prompt) and the close button.
    /// </summary>
    private static void BuildTutorialPrompt(GameObject prompt, NetworkManagerWiz network)
    {
        Button tutorial = Btn(prompt.transform, "TutorialButton", network.JoinTutorial);
        tutorial.onClick.AddListener(() => prompt.SetActive(false));
        Btn(prompt.transform, "CloseButton", () => prompt.SetActive(false));
    }

    /// <summary>
    /// The reward box of the start menu: its animators, timer text and fill, the coin prize text
    /// and the time and prize buttons.
    /// </summary>
    private static RewardBox BuildRewardBox(Transform parent)
    {
        RewardBox box = SceneKit.Child<RewardBox>(parent, "RewardBox");
        Transform t = box.transform;
        Wire(box, "anim", box.gameObject.AddComponent<Animator>());
        Add<Animator>(box, "timeAnim", t);
        Add<Animator>(box, "availableAnim", t);
        Parts(box, t, true, "availableText");
        Labels(box, Add<Animator>(box, "coinAmount", t).transform, "coinPrizeText");
        Add<Button>(box, "timeButton", t);
        Add<Button>(box, "prizeButton", t);
        Labels(box, t, "timerText");
        Add<Image>(box, "fillTimer", t);
        return box;
    }

    /// <summary>
    /// The settings menu: the toggles MenuStart animates, remove-ads, the AR mode button and back.
    /// </summary>
    private static SettingsMenu BuildSettings(Transform canvas, GameController game, MenuStart start)
    {
        Transform p;
        SettingsMenu settings = BuildMenu<SettingsMenu>(canvas, "SettingsMenu", MenuType.SETTINGS, "SettingsPanel", out p);
        p.gameObject.AddComponent<ShowMenuArena>();
        foreach (string toggle in new string[] { "soundToggleAnim", "aimAssistToggleAnim", "inviteToggleAnim", "onlineToggleAnim" })
        {
            Wire(start, toggle, Anim(Btn(p, Cap(toggle).Replace("Anim", string.Empty)).gameObject, "toggleSlideOn", "toggleSlideOff"));
        }
        Parts(settings, p, true, "removeAdsButton");
        Wire(game, "arModeButton", Btn(p, "ArModeButton").gameObject);
        SwitchBack(p, "SettingsBackButton");
        return settings;
    }

    /// <summary>
    /// The character menu: a clothing panel per worn slot (entries and remove button), the crate
    /// button with its grey-out, the premium prize panel and back.
    /// </summary>
    private static MenuCharacter BuildCharacter(Transform canvas)
    {
        Transform p;
        MenuCharacter character = BuildMenu<MenuCharacter>(canvas, "MenuCharacter", MenuType.CHARACTER, "CharacterPanel", out p);
        p.gameObject.AddComponent<ShowMenuArena>();

        GameObject entryPrefab = SceneKit.Prefab("ClothingPanelEntry");
        entryPrefab.AddComponent<Button>();
        ClothingPanelEntry entry = entryPrefab.AddComponent<ClothingPanelEntry>();
        Parts(entry, entryPrefab.transform, false, "lockedObj", "selectedObj");
        string[] unlocks = Enum.GetNames(typeof(Clothing.UnlockType));
        GameObject[] badges = new GameObject[unlocks.Length];
        for (int i = 0; i < badges.Length; i++)
        {
            badges[i] = Obj(entryPrefab.transform, unlocks[i] + "Badge", false);
        }
        Wire(entry, "unlockTypeBadges", badges);

        foreach (Clothing.Type type in new Clothing.Type[] { Clothing.Type.HAT, Clothing.Type.MASK, Clothing.Type.SHIRT, Clothing.Type.PANTS, Clothing.Type.SHOES })
        {
            string name = type.ToString().Substring(0, 1) + type.ToString().Substring(1).ToLower();
            ClothingPanel panel = SceneKit.Child<ClothingPanel>(p, name + "Panel");
            panel.clothingType = type;
            Wire(panel, "entryPrefab", entry);
            Wire(panel, "entryParent", Obj(panel.transform, name + "Entries").transform);
            Btn(panel.transform, name + "RemoveButton").gameObject.AddComponent<RemoveButton>();
        }

        Parts(character, Btn(p, "CrateButton").transform, false, "crateButtonGreyOut");
        PremiumPrizePanel premium = SceneKit.Child<PremiumPrizePanel>(p, "PremiumPrizePanel");
        foreach (string tier in new string[] { "blue", "purple" })
        {
            Add<Button>(premium, tier + "Button", premium.transform);
            Parts(premium, premium.transform, false, tier + "Disabled");
        }
        SwitchBack(p, "CharacterBackButton");
        return character;
    }

    /// <summary>
    /// The results menu shown in the match: result texts, trophy tiers, the offer buttons, play
    /// again and the home buttons that leave the match.
    /// </summary>
    private static MenuMatchOverMP BuildMatchOver(Transform canvas, PrizePanel prize, LootBoxMenuController lootBox)
    {
        Transform p;
        MenuMatchOverMP menu = BuildMenu<MenuMatchOverMP>(canvas, "MenuMatchOverMP", MenuType.MP_MATCH_OVER, "MatchOverPanel", out p);
        Wire(menu, "dmAnimator", menu.gameObject.AddComponent<Animator>());
        Add<Animator>(menu, "pictureButton", p).gameObject.AddComponent<Button>();
        Transform continueButtons = Part(menu, "continueButtons", p).transform;
        Wire(menu, "playAgainButtons", new Button[] { Btn(continueButtons, "PlayAgainButton") });
        BackKey(Switch(continueButtons, "HomeButton", MenuType.START, true), 1);
        Wire(menu, "singleHomeButton", Switch(p, "SingleHomeButton", MenuType.START, true).gameObject).SetActive(false);
        Parts(menu, p, false, "rewardedAdButton", "RateUsButton", "freeCoinsButton", "lootBoxButton");
        GameObject noAds = Part(menu, "noAdsButton", p, false);
        noAds.AddComponent<HideAdUI>();
        Labels(menu, noAds.transform, "noAdsSpecialOffer");
        Labels(menu, p, "killsLabelText", "rankValueText", "killCountValueText", "gearValueText", "scoreValueText", "coinsValueText", "coinsCalcText", "trophyKills", "getCoinsText");
        string[] tiers = { "trophies", "Trophy", "trophyTitles", "TrophyTitle", "topBands", "TopBand", "midBands", "MidBand", "bottomBands", "BottomBand" };
        for (int i = 0; i < tiers.Length; i += 2)
        {
            Wire(menu, tiers[i], Row(p, tiers[i + 1], 8));
        }
        Wire(menu, "prizePanel", prize);
        Wire(menu, "lootBox", lootBox);
        Add<ParticleSystem>(menu, "confettii", p, "Confetti");
        Wire(menu, "trophyBodyParent", Obj(p, "TrophyBodyParent").transform);
        return menu;
    }

    private static T BuildMenu<T>(Transform canvas, string name, MenuType type, string panelName, out Transform panel) where T : Menu
    {
        T menu = SceneKit.Child<T>(canvas, name);
        menu.menuType = type;
        panel = Part(menu, "menuObj", menu.transform, true, panelName).transform;
        return menu;
    }

    /// <summary>
    /// A root object (built inactive, woken in build order) named after its one script.
    /// </summary>
    private static T Single<T>() where T : Component
    {
        GameObject go = SceneKit.Obj(typeof(T).Name, null, false);
        roots.Add(go);
        return go.AddComponent<T>();
    }

    private static GameObject Obj(Transform parent, string name, bool active = true)
    {
        return SceneKit.Obj(name, parent, active);
    }

    private static T Wire<T>(object target, string field, T value)
    {
        SceneKit.Set(target, field, value);
        return value;
    }

    private static string Cap(string field)
    {
        return char.ToUpper(field[0]) + field.Substring(1);
    }

    /// <summary>
    /// A child holding a T for a field, named after the field unless a name is given.
    /// </summary>
    private static T Add<T>(object target, string field, Transform parent, string name = null) where T : Component
    {
        return Wire(target, field, SceneKit.Child<T>(parent, name ?? Cap(field)));
    }

    private static GameObject Part(object target, string field, Transform parent, bool active = true, string name = null)
    {
        return Wire(target, field, Obj(parent, name ?? Cap(field), active));
    }

    private static void Parts(object target, Transform parent, bool active, params string[] fields)
    {
        foreach (string field in fields)
        {
            Part(target, field, parent, active);
        }
    }

    private static void Labels(object target, Transform parent, params string[] fields)
    {
        foreach (string field in fields)
        {
            Add<Text>(target, field, parent);
        }
    }

    /// <summary>
    /// Hidden objects prefix0..prefix(count-1), for arrays indexed by tier or rank.
    /// </summary>
    private static GameObject[] Row(Transform parent, string prefix, int count)
    {
        GameObject[] row = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            row[i] = Obj(parent, prefix + i, false);
        }
        return row;
    }

    private static Button Btn(Transform parent, string name, UnityAction onClick = null)
    {
        Button button = SceneKit.Child<Button>(parent, name);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// Makes a button the back key's target at that priority; BackButton.Press clicks it.
    /// </summary>
    private static void BackKey(Component button, int priority, UnityAction onClick = null)
    {
        button.gameObject.AddComponent<BackButton>().priority = priority;
        if (onClick != null)
        {
            button.GetComponent<Button>().onClick.AddListener(onClick);
        }
    }

    private static void Back(Transform parent, string name, int priority, UnityAction onClick)
    {
        BackKey(Btn(parent, name), priority, onClick);
    }

    /// <summary>
    /// A button whose click runs its MenuSwitchButton.
    /// </summary>
    private static MenuSwitchButton Switch(Transform parent, string name, MenuType type, bool leaveMatch = false)
    {
        Button clicked = Btn(parent, name);
        MenuSwitchButton button = clicked.gameObject.AddComponent<MenuSwitchButton>();
        clicked.onClick.AddListener(button.OnClick);
        SceneKit.Set(button, "menuType", type);
        SceneKit.Set(button, "leaveMatch", leaveMatch);
        return button;
    }

    /// <summary>
    /// The back button of a menu: to START, also on the back key.
    /// </summary>
    private static void SwitchBack(Transform parent, string name)
    {
        BackKey(Switch(parent, name, MenuType.START), 1);
    }

    /// <summary>
    /// A legacy Animation holding one-second clips under the names the code plays.
    /// </summary>
    private static Animation Anim(GameObject go, params string[] clips)
    {
        Animation animation = go.AddComponent<Animation>();
        foreach (string clip in clips)
        {
            animation.AddClip(new AnimationClip { length = 1f }, clip);
        }
        return animation;
    }

    private static Material Mat()
    {
        return new Material(Shader.Find("Standard"));
    }

    private static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }
}
