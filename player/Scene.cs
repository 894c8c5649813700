// The scene a Unity build would load, built in code: the Game object and what the game's code finds or dereferences.
using System;
using System.Linq;
using System.Reflection;
using JaldaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Options from the command line: "--ar", "--name N" and "--prefs DIR" are recognised, and any
/// other word is taken as the script path, with a later one replacing an earlier one.
/// </summary>
public class PlayerOptions
{
    public bool AR;
    public string Name;
    public string Prefs;
    public string Script;

    public static PlayerOptions Parse(string[] args)
    {
        var o = new PlayerOptions();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--ar": o.AR = true; break;
                // ++i consumes the next argument as the option's value.
                case "--name": o.Name = args[++i]; break;
                case "--prefs": o.Prefs = args[++i]; break;
                default: o.Script = args[i]; break;
            }
        }
        return o;
    }
}

/// <summary>
/// Builds the scene in code. Build creates objects under an inactive root, wires the fields the
/// game code reads, then activates the root. Go, Rect, Add, Fill, Make and Set do the creating and
/// the reflective wiring.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The canvas and the TankUI are both given this size.
    /// </summary>
    public static readonly Vector2 CanvasSize = new Vector2(1920, 1080);
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Holds the templates that other objects are copied from. The holder stays inactive, so the
    /// templates never wake, while copies placed under an active parent do.
    /// </summary>
    private static Transform _prefabs;

    /// <summary>The scene's root object (prefabs are kept apart, under an inactive holder).</summary>
    public static Transform Root { get; private set; }

    /// <summary>Resets the engine and builds a fresh scene; its objects wake on return and Start on the first frame.</summary>
    public static Game Build(PlayerOptions options)
    {
        // The engine and the static caches are cleared first, so a second Build in the same
        // process starts as a fresh process would.
        EngineLoop.Reset();
        ResetStatics();
        // A single name becomes both the device name and the Facebook user name.
        if (options.Name != null) SystemInfo.deviceName = Facebook.Unity.FB.UserName = options.Name;
        if (options.Prefs != null) PlayerPrefs.Folder = options.Prefs;

        // Both holders start inactive, so the components added while the scene is built do not
        // wake while their fields are still being wired. Awake runs only when the root is
        // activated at the end.
        _prefabs = Go("Prefabs", null).transform;
        _prefabs.gameObject.SetActive(false);
        var root = Go("Scene", null);
        root.SetActive(false);
        Transform scene = Root = root.transform;

        var game = Add<Game>(scene, "Game");
        game.AR_MODE = options.AR;
        // No test level is set. The first level and the firing range are loaded from Resources.
        game.testLevel = null;
        game.firstLevel = Resources.Load<TextAsset>("LevelAssets/Level01_Meadow");
        game.firingRangeLevel = Resources.Load<TextAsset>("FiringRange");
        // Private Game fields are written through Set, which finds them by reflection.
        Set(game, "_rootTransform", Go("Root", scene).transform);
        Set(game, "_Light", Add<Light>(scene, "Light"));
        Set(game, "_Ground", Go("Ground", scene));
        Set(game, "_ARTarget", Add<ARTarget>(scene, "ARTarget"));
        // Creates arManager as a child component, and a three-element sprite array named
        // aiArmySprites0 to aiArmySprites2.
        Fill(game, "arManager aiArmySprites*3");
        // All three cameras share one pose, and only the normal one gets a GameCamera. In AR mode
        // the AR manager uses the Android camera; otherwise its camera is null.
        game.NormalWorldCam = WorldCamera(scene, "NormalWorldCam", true);
        game.ARWorldCam = WorldCamera(scene, "ARWorldCam", false);
        game.ARAndroidWorldCam = WorldCamera(scene, "ARAndroidWorldCam", false);
        game.arManager.arCamera = options.AR ? game.ARAndroidWorldCam : null;

        // The order matters. Managers look up MultiplayerUI and TankSelectUI under the canvas.
        // Powers look up TankUI, MedalManager, ItemDropManager and PowerUpSpawner. Missions need
        // the enemy tanks, settings need the rules panel and the range tanks, and AR needs the
        // welcome screen and UI_AR.
        Transform canvas = BuildCanvas(game, scene);
        BuildTanks(game, scene);
        BuildManagers(game, scene, canvas);
        BuildPowers(game, scene, canvas);
        BuildProfile(game, canvas);
        BuildMissions(game);
        BuildSettings(game);
        game.AR2D.SetActive(options.AR);
        BuildAR(game, scene, options.AR);
        // Placeholder art is filled last, so it reaches every field set up before it, in the scene
        // and in the templates alike.
        FillArt(scene);
        FillArt(_prefabs);

        // Activating the root is what wakes the whole scene; nothing under it has woken before
        // this line.
        root.SetActive(true);
        return game;
    }

    // Static state the game keeps between scenes (singleton caches and rule flags), as a fresh process would have it.
    private static void ResetStatics()
    {
        // Every static, writable field in the game's assembly whose type derives from
        // UnityEngine.Object is set to null. Constants, readonly fields and fields of other types,
        // such as ints and bools, keep their values.
        foreach (Type t in typeof(Game).Assembly.GetTypes())
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (!f.IsLiteral && !f.IsInitOnly && typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
    }

    /// <summary>
    /// Each camera gets an AudioListener and sits 28 up and 24 back, pitched down 50° with a 40°
    /// field of view. BuildAR later moves the two AR cameras to the origin.
    /// </summary>
    private static Camera WorldCamera(Transform scene, string name, bool normal)
    {
        var cam = Add<Camera>(scene, name);
        cam.gameObject.AddComponent<AudioListener>();
        cam.transform.localPosition = new Vector3(0f, 28f, -24f);
        cam.transform.localRotation = Quaternion.Euler(50f, 0f, 0f);
        cam.fieldOfView = 40f;
        if (normal) cam.gameObject.AddComponent<GameCamera>();
        return cam;
    }

    private static Transform BuildCanvas(Game game, Transform scene)
    {
        game.UICanvas = Add<Canvas>(scene, "Canvas");
        Transform canvas = game.UICanvas.transform;
        ((RectTransform)canvas).sizeDelta = CanvasSize;
        game.UICam = Add<Camera>(scene, "UICam");
        game.UI2D = Go("UI2D", canvas);
        game.AR2D = Go("AR2D", canvas);
        game.ModeSelectScreen = Rect(canvas, "ModeSelectScreen");
        game.ModeList = Rect(game.ModeSelectScreen, "ModeList");
        game.WeeklyRules = Rect(game.ModeSelectScreen, "WeeklyRules");
        // Anchored 20 right of and 20 below its anchor, 100 by 100.
        game.SettingsButton = Rect(canvas, "SettingsButton", new Vector2(20f, -20f), new Vector2(100f, 100f));

        var settings = Add<SettingsScreen>(canvas, "SettingsScreen");
        // The settingsScreen object is a child of the component and is hidden right after. The
        // panels are filled under it, so hiding it hides them all.
        Fill(settings, "settingsBackButton backButton settingsScreen");
        settings.settingsButton = game.SettingsButton;
        settings.settingsScreen.gameObject.SetActive(false);
        Fill(settings, "categoryPanel rulesPanel optionsPanel debugPanel arButtonContainer debugButtonContainer rulesButtonContainer quitButtonContainer", settings.settingsScreen);
        game.settingsScreen = settings;
        // "*n" makes arrays: WeeklyToggles*4 gives four toggles named WeeklyToggles0 to
        // WeeklyToggles3. Any name that RulesPanel lacks throws MissingFieldException.
        game.rulesPanel = Fill(settings.rulesPanel.gameObject.AddComponent<RulesPanel>(),
            "WeeklyRulesRect WeeklyToggles*4 WeeklyRulesDesc*2 WeeklyRulesTime MapToggle TanksToggle FirstToToggle CPUToggle ItemVisibilityToggle ItemChanceToggle MissilesToggle WreckingBombToggle MinesToggle BlastToggle RepairToggle LaserToggle GrenadesToggle PowUpToggle ShieldToggle NukeToggle DamageToggle FriendlyFireToggle DemolitionToggle " +
            "MapSub*2 TankSub*2 FirstToSub*2 CPUSub*2 ItemVisibilitySub*2 ItemChanceSub*2 DamageSub*2 FriendlyFireLabel*2 DemolitionLabel*2");
        game.rulesPanel.WeeklyRules = Resources.Load<TextAsset>("WeeklyRules");
        Fill(settings.optionsPanel.gameObject.AddComponent<OptionsPanel>(),
            "MusicToggle SFXToggle VOToggle NamesToggle LanguageToggle RumbleToggle LanguageSub MusicLabel SFXLabel VOLabel NamesLabel RumbleLabel LanguageLabel");
        Fill(settings.debugPanel.gameObject.AddComponent<DebugPanel>(), "MapToggle SeasonToggle MapRegenToggle TurnOrderToggle WeaponsToggle TapWeaponsToggle BumpWeaponsToggle IAPToggle MapSub SeasonSub WeaponsSub");

        game._worldScreen = Fill(Add<WorldUI>(canvas, "WorldUI"), "findingOpponentScreen");
        game.medalScreen = Add<MedalScreen>(canvas, "MedalScreen");
        game.missionScreen = Add<MissionScreen>(canvas, "MissionScreen");
        // The medal and mission screens start hidden, so show reports the mission list only once
        // it has been opened.
        game.medalScreen.gameObject.SetActive(false);
        game.missionScreen.gameObject.SetActive(false);
        // Made under the AR overlay for now; BuildAR moves it onto the board.
        game.welcomeScreen = Add<WelcomeScreen_AR>(game.AR2D.transform, "WelcomeScreen");

        var match = Fill(Add<MatchUI>(canvas, "MatchUI"),
            "coPortraitImage readyText tanksText1 tanksText2 missionDescription missionSuccessDescription turnBanner turnCentroid turnText turnIcon turnBluePortrait turnRedPortrait " +
            "winnerBanner winnerText winnerBluePortrait winnerRedPortrait koPanel koKText koOText scorePanel blueBanner redBanner winScoreDivider blueScoreIcon redScoreIcon blueScoreName redScoreName " +
            "blueScores*5 redScores*5 blueStuds*5 redStuds*5");
        // Each of the ten score slots gets a child image named Scored.
        foreach (Image slot in match.blueScores.Concat(match.redScores)) Add<Image>(slot.transform, "Scored");

        var tankUI = Add<TankUI>(canvas, "TankUI");
        ((RectTransform)tankUI.transform).sizeDelta = CanvasSize;
        Fill(tankUI, "turnOrderText healthBarPrefab weakSpotPrefab critialHitPrefab blueComboCounterPrefab redComboCounterPrefab blueHitCounterPrefab redHitCounterPrefab activeTankIndicatorArrow activeTankIndicatorIcon missionMoveCounter");
        tankUI.UICamera = game.UICam;
        // These template objects are hidden so that the templates themselves never appear on
        // screen.
        foreach (Component template in new Component[] { tankUI.turnOrderText, tankUI.healthBarPrefab, tankUI.blueComboCounterPrefab, tankUI.redComboCounterPrefab, tankUI.activeTankIndicatorArrow, tankUI.activeTankIndicatorIcon })
            template.gameObject.SetActive(false);
        Add<Image>(tankUI.healthBarPrefab.transform, "FillBar");
        Add<Text>(tankUI.healthBarPrefab.transform, "TankName");
        // Each combo counter gets a ComboText, with a ComboSubText nested inside it.
        foreach (Image counter in new[] { tankUI.blueComboCounterPrefab, tankUI.redComboCounterPrefab })
            Add<TextMeshProUGUI>(Add<TextMeshProUGUI>(counter.transform, "ComboText").transform, "ComboSubText");
        tankUI.supportIconPrefab = SupportIcon(tankUI.transform, "SupportIcon");
        tankUI.supportIconPrefab.gameObject.SetActive(false);

        VSUI vs = Fill(Add<VSUI>(canvas, "VSUI"), "bluePanel redPanel blueArmyIcon blueArmyString rulesIcon redArmyIcon redArmyString versusText rulesPanel rulesText youLabels*2");
        // Each "you" label sits inside its own rect child of the VSUI.
        vs.blueYou = Add<TextMeshProUGUI>(Rect(vs.transform, "BlueYouLabel"), "blueYou");
        vs.redYou = Add<TextMeshProUGUI>(Rect(vs.transform, "RedYouLabel"), "redYou");
        Fill(Add<RematchUI>(canvas, "RematchUI"), "panel");
        Fill(Add<COUI>(canvas, "COUI"), "BlueCO RedCO");
        Fill(Add<DangerBanners>(canvas, "DangerBanners"), "TopBanner BottomBanner");
        Fill(Add<TutorialUI>(canvas, "TutorialUI"), "tutorialWorldText");
        Fill(Add<MultiplayerUI>(canvas, "MultiplayerUI"), "findingOpponentScreen findingOpponentText foundOpponentButton foundOpponentButtonText backButton");
        Fill(Add<InternalAlert>(canvas, "InternalAlert"),
            "alertBox alertCloseButton alertTitle alertDescription alertBlur purchaseAlertBox trialButton purchaseAlertTitle trialButtonText purchaseTrialRemaining purchaseButtonText restoreButtonText quitAlertBox quitAlertTitle quitYesButtonText quitNoButtonText");
        // The medal arrays are sized by the MedalType COUNT member, one sprite and one voice clip
        // per type. BuildPowers hands the same Medal template to the medal screen.
        Fill(Add<MedalManager>(canvas, "MedalManager"), "DisplayArea").MedalPrefab =
            Fill(Add<Medal>(_prefabs, "Medal"), $"medalSprites*{(int)Medal.MedalType.COUNT} medalVO*{(int)Medal.MedalType.COUNT} MedalTransform MedalImage MedalTitle");
        Add<UIFeedback>(canvas, "UIFeedback");
        var tankSelect = Fill(Add<TankSelectUI>(canvas, "TankSelectUI"), "panel tankGrid readyButton readyButtonText tankPreview1 tankPreview2 tankPreview3");
        foreach (TankPreview preview in new[] { tankSelect.tankPreview1, tankSelect.tankPreview2, tankSelect.tankPreview3 }) Fill(preview, "tankImage");
        Add<Text>(tankSelect.readyButton.transform, "Text");
        // The TankButton template is kept under the prefab holder, and tank select is given its
        // game object.
        var button = Fill(Add<TankButton>(_prefabs, "TankButton"), "button subButton panel tankImage graveImage supportWeaponText");
        button.supportIconUI = SupportIcon(button.transform, "SupportIcon");
        tankSelect.tankButtonPrefab = button.gameObject;
        return canvas;
    }

    /// <summary>
    /// The icon's three fields are created as its children.
    /// </summary>
    private static SupportIconUI SupportIcon(Transform parent, string name)
    {
        var icon = Add<SupportIconUI>(parent, name);
        icon.gameObject.AddComponent<RectTransform>();
        return Fill(icon, "supportIcon supportFill supportBack");
    }

    private static void BuildTanks(Game game, Transform scene)
    {
        Tank prefab = TankPrefab();
        game.PlayerTanksParent = Go("PlayerTanks", scene);
        game.EnemyTanksParent = Go("EnemyTanks", scene);
        game.RangeTanksParent = Go("RangeTanks", scene);
        game.RangeTanksParent.SetActive(false);
        // Copies the template tank into a side's holder, setting its name, id, owner, place and
        // facing.
        Tank Clone(GameObject parent, int id, bool blue)
        {
            Tank t = Object.Instantiate(prefab, parent.transform);
            t.name = (blue ? "BlueTank" : "RedTank") + id;
            t.id = id;
            t.playerOwned = blue;
            int slot = (id - 1) % 5;
            // slot = (id - 1) % 5 picks one of five places per side. Blue x is (slot - 2) * 3 and
            // red x is (2 - slot) * 3, so red mirrors blue. Odd slots stand 9 from the centre line
            // and even slots 10. Blue id 3 takes slot 2 at (0, -10); red id 7 takes slot 1 at (3,
            // 9).
            t.transform.localPosition = new Vector3((blue ? slot - 2 : 2 - slot) * 3f, 0f, (blue ? -1f : 1f) * (slot % 2 == 1 ? 9f : 10f));
            t.transform.localRotation = blue ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f);
            return t;
        }
        // The tanks a three-tank match plays (2-4, 7-9) come first: tank select hands its picks out in this order.
        game.playerTanks = new[] { 2, 3, 4, 1, 5 }.Select(id => Clone(game.PlayerTanksParent, id, true)).ToArray();
        // Enemy ids are 7, 8, 9, 6 and 10, then 11 to 21 (Range(11, 11) gives eleven ids), sixteen
        // in all. Ids above 10 reuse the five slots, so id 12 stands where id 7 does.
        game.enemyTanks = new[] { 7, 8, 9, 6, 10 }.Concat(Enumerable.Range(11, 11)).Select(id => Clone(game.EnemyTanksParent, id, false)).ToArray();
        // Seven range tanks, ids 1 to 7, all blue, sit inside the inactive RangeTanks holder.
        // BuildSettings moves them into place.
        game.rangeTanks = Enumerable.Range(1, 7).Select(id => Clone(game.RangeTanksParent, id, true)).ToArray();
    }

    private static Tank TankPrefab()
    {
        // The template tank lives under the prefab holder; every tank in the scene is a copy of
        // it.
        var tank = Add<Tank>(_prefabs, "Tank");
        tank.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
        tank.gameObject.AddComponent<Animator>();
        // "*0" creates empty arrays rather than leaving them null. There is one weak spot, and
        // there are two track renderers and two reference materials.
        Fill(tank, "ModelRoot turretObj driverRenderer selectionCircle barrelLocTransform targetModel trackRenderers*2 referenceMaterials*2 tankShield tankPowerUp weakSpots*1 " +
            "idleParticles*0 trails*0 badges*0 Parts*0 leftWheels*0 rightWheels*0");
        // Tracks is an array of two null entries.
        tank.Tracks = new Transform[2];
        tank.NameList = Resources.Load<TextAsset>("TankNames");
        tank.GraveSpritePrefab = Go("Grave", _prefabs);
        tank.explosionParticles = Add<ParticleSystem>(_prefabs, "Explosion").gameObject;
        tank.supportPower = Resources.Load<SupportPower>("SupportPowers/00_Empty");
        Set(tank, "supportPowers", Resources.LoadAll<SupportPower>("SupportPowers"));
        // The driver renderer uses the first reference material.
        tank.driverRenderer.sharedMaterial = tank.referenceMaterials[0];
        Fill(tank.tankShield, "shieldCollider shieldRenderer shieldLight");
        Fill(tank.tankPowerUp, "powerUpParticles*0");
        // The single weak spot gets both indicators and faces Fixed2.up.
        foreach (WeakSpot spot in tank.weakSpots) Fill(spot, "weakSpotIndicator criticalHitIndicator").direction = Fixed2.up;
        return tank;
    }

    private static void BuildManagers(Game game, Transform scene, Transform canvas)
    {
        // Looked up with inactive objects included, because the root is still inactive. Index 0 is
        // the MultiplayerUI made in BuildCanvas.
        Add<Multiplayer>(scene, "Multiplayer")._multiplayerUI = canvas.GetComponentsInChildren<MultiplayerUI>(true)[0];
        Add<jFiz>(scene, "jFiz");
        Add<CPUPlayer>(scene, "CPUPlayer");
        Add<CollisionResolver>(scene, "CollisionResolver");
        Add<CollisionDebugDraw>(scene, "CollisionDebugDraw");
        var walls = Add<WallBoundary>(scene, "WallBoundary");
        walls.gameObject.AddComponent<BoxCollider>();
        // The mesh holds the eight corner points of a unit block, with x and z from -0.5 to 0.5
        // and y from 0 to 1. One mesh is shared by every piece.
        var block = new Mesh { vertices = new[] { -0.5f, 0.5f }.SelectMany(x => new[] { new Vector3(x, 0f, -0.5f), new Vector3(x, 0f, 0.5f), new Vector3(x, 1f, -0.5f), new Vector3(x, 1f, 0.5f) }).ToArray() };
        // 2 × 19 + 2 × 25 = 88 pieces.
        for (int i = 0; i < 2 * 19 + 2 * 25; i++) // the wall pieces WallBoundary places around the scene's 9 x 12 map
            Add<MeshRenderer>(walls.transform, "Wall" + i).gameObject.AddComponent<MeshFilter>().sharedMesh = block;
        // Five of each colour group, except a single Snow.
        Fill(Add<EnviromentColorMapping>(scene, "EnviromentColorMapping"), "ConcreteBase*5 ConcreteTrim*5 ConcreteInterior*5 Glass*5 Roof*5 Leaves*5 LeavesDark*5 Trunk*5 Rock*5 Snow");
        var gestures = Fill(Add<GestureHelper>(canvas, "GestureHelper"), "handImage");
        gestures.handQuad = Add<MeshRenderer>(scene, "HandQuad");
        // Player input and the mission hint share one GestureHelper, which is the one show reads.
        Add<PlayerInput>(scene, "PlayerInput").GestureHelper = gestures;
        Fill(Add<TankArrow>(scene, "TankArrow"), "Part Arrow");

        var supports = Add<SupportPowerManager>(scene, "SupportPowerManager");
        supports.powerChanceCSV = Resources.Load<TextAsset>("PowerChance");
        // Tank select is handed the same power array and the same empty power as the manager.
        supports.supportPowers = Resources.LoadAll<SupportPower>("SupportPowers");
        supports.emptySupportPower = Resources.Load<SupportPower>("SupportPowers/00_Empty");
        TankSelectUI select = canvas.GetComponentsInChildren<TankSelectUI>(true)[0];
        select.supportPowers = supports.supportPowers;
        select.emptySupportPower = supports.emptySupportPower;

        Add<ItemDropManager>(scene, "ItemDropManager");
        Add<PowerUpSpawner>(scene, "PowerUpSpawner");
        // COPowerManager gets its fill bar and the Overdrive power asset.
        Fill(Add<COPowerManager>(scene, "COPowerManager"), "fillBar").coPower = Resources.Load<COPower>("COPowers/Overdrive");
        // UI_AR starts under the AR overlay; BuildAR moves it onto the board.
        var ar = Fill(Add<UI_AR>(game.AR2D.transform, "UI_AR"), "scoreScreen victoryScreen thanksScreen versusScreen turnScreen roundScreen waitingScreen");
        ar.welcomeScreen = game.welcomeScreen;

        var obstacles = Add<ObstacleManager>(scene, "ObstacleManager");
        obstacles.ObstacleParticleParent = Go("ObstacleParticles", scene).transform;
        obstacles.ObstaclePoolParent = Go("ObstaclePool", scene).transform;
        obstacles.ObstaclePrefabs = ObstaclePrefabs();
    }

    // Spawner groups by the level grid's first field: 0 trees, 1 rocks, 2 buildings, 3 towers. Index 0 of a group picks
    // one of the pooled spawners after it at random.
    private static ObstacleManager.SpawnerList[] ObstaclePrefabs()
    {
        Obstacle Tree() => NewObstacle<Obstacle_Tree>("Tree", global::Obstacle.ObstacleType.Trees, 0.4f, 2f);
        Obstacle Rock() => NewObstacle<Obstacle>("Rock", global::Obstacle.ObstacleType.Rocks, 0.6f, 0.8f);
        Obstacle Building() => NewObstacle<Obstacle>("Building", global::Obstacle.ObstacleType.Building, 0.9f, 1.5f);
        return new[]
        {
            Group(Spawner("Trees", 20, Tree())),
            Group(Spawner("Rocks", 20, Rock())),
            Group(Spawner("Buildings", 20, Building())),
            Group(Spawner("Towers", 0, TowerPrefab())), // towers are never pooled: Obstacle.Reset needs what only Obstacle.Init sets up
        };
    }

    private static ObstacleManager.SpawnerList Group(params ObstacleSpawner[] spawners)
    {
        var random = Add<RandomSpawner>(_prefabs, "RandomSpawner");
        random.spawners = spawners;
        // Held as an object so that the field Set writes lands on the instance that is returned,
        // even if SpawnerList is a value type. A struct local would be copied into Set, and the
        // write would be lost.
        object list = new ObstacleManager.SpawnerList();
        // The list is the RandomSpawner followed by the group's spawners, so index 0 is the random
        // pick and index 1 onward are the spawners themselves.
        Set(list, "list", new EnvSpawner[] { random }.Concat(spawners).ToArray());
        return (ObstacleManager.SpawnerList)list;
    }

    private static ObstacleSpawner Spawner(string name, int pool, params Obstacle[] obstacles)
    {
        var spawner = Add<ObstacleSpawner>(_prefabs, name + "Spawner");
        // The pool count is given per group: 20 for trees, rocks and buildings, and 0 for towers.
        // No performant variants are set.
        spawner.poolCount = pool;
        spawner.obstacles = obstacles;
        spawner.performantObstacles = new Obstacle[0];
        return spawner;
    }

    private static T NewObstacle<T>(string name, Obstacle.ObstacleType type, float radius, float height) where T : global::Obstacle
    {
        var obstacle = Add<T>(_prefabs, name);
        obstacle.obstacleType = type;
        // Starts with the default hit count and no building states.
        obstacle.hits = global::Obstacle.DEFAULT_REQUIRED_HITS;
        obstacle.buildingStates = new ObstacleState[0];
        var box = obstacle.gameObject.AddComponent<BoxCollider>();
        // The collider is 2r wide and deep and h tall, centred at half height so its base rests on
        // y = 0. A tree (r 0.4, h 2) gets 0.8 × 2 × 0.8 with its centre at y 1.
        box.size = new Vector3(radius * 2f, height, radius * 2f);
        box.center = new Vector3(0f, height / 2f, 0f);
        Add<MeshRenderer>(obstacle.transform, "Model");
        // Only trees get an Animator.
        if (obstacle is Obstacle_Tree) obstacle.gameObject.AddComponent<Animator>();
        return obstacle;
    }

    private static Tower TowerPrefab()
    {
        // A fracture template whose single-mesh piece has a 1.8 × 1 × 1.8 box, followed by four
        // chunks.
        var fracture = Add<FracturedObject>(_prefabs, "TowerFracture");
        fracture.SingleMeshObject = Add<BoxCollider>(fracture.transform, "SingleMesh").gameObject;
        fracture.SingleMeshObject.GetComponent<BoxCollider>().size = new Vector3(1.8f, 1f, 1.8f);
        Add<MeshRenderer>(fracture.SingleMeshObject.transform, "Mesh");
        for (int i = 0; i < 4; i++) Add<MeshRenderer>(fracture.transform, "Chunk" + i).gameObject.AddComponent<FracturedChunk>();
        // Every tower piece is a building obstacle of radius 0.9 and height 1, carrying the
        // fracture template and empty fall, rest and break particle arrays.
        T Block<T>(string name) where T : TowerBlock
        {
            T block = NewObstacle<T>(name, global::Obstacle.ObstacleType.Building, 0.9f, 1f);
            Set(block, "_FracturedObjectPrefabs", new[] { fracture });
            foreach (string particles in new[] { "_FallParticles", "_RestParticles", "_BreakParticles" }) Set(block, particles, new ParticleSystem[0]);
            return block;
        }
        var tower = Block<Tower>("Tower");
        // The tower is itself a TowerBlock, with separate templates for its blocks and its roof
        // and a Shadow child.
        Set(tower, "_BlockPrefab", Block<TowerBlock>("TowerBlock"));
        Set(tower, "_RoofPrefab", Block<TowerBlock>("TowerRoof"));
        Set(tower, "_Shadow", Go("Shadow", tower.transform));
        return tower;
    }

    // The Facebook sign-in and the player's profile card, shown on the settings screen.
    private static void BuildProfile(Game game, Transform canvas)
    {
        // The profile card is created inside the settings screen, so it hides along with it.
        Fill(Add<PlayerProfile>(canvas, "PlayerProfile"), "profileCardObj signInObj");
        game.playerProfileCard = Fill(Add<ProfileCard>(game.settingsScreen.settingsScreen, "ProfileCard"), "profileImage profileText");
    }

    // Missions: the mission list (MissionScreen.Start makes one button, a prefab holding a child "Button", per mission
    // asset) and the parts a destroyed mission target breaks into.
    private static void BuildMissions(Game game)
    {
        GameObject parts = Go("TargetParts", _prefabs);
        // Every enemy tank shares one TargetParts template.
        foreach (Tank t in game.enemyTanks) t.targetPartsPrefab = parts;
        MissionScreen missions = game.missionScreen;
        missions.SettingsButton = game.SettingsButton.gameObject;
        missions.MissionGrid = Rect(missions.transform, "MissionGrid");
        // The template button is a rect under the prefab holder, with a child named Button.
        missions.MissionButtonPrefab = Rect(_prefabs, "MissionButton").gameObject;
        Add<Button>(missions.MissionButtonPrefab.transform, "Button");
    }

    // The settings panels' toggles wired to their handlers, the army screen, the links and the version label.
    private static void BuildSettings(Game game)
    {
        SettingsScreen settings = game.settingsScreen;
        // For the rules, options and debug panels, every public field of type Toggle or Toggle[]
        // is wired.
        foreach (Component panel in new Component[] { game.rulesPanel, settings.optionsPanel.GetComponent<OptionsPanel>(), settings.debugPanel.GetComponent<DebugPanel>() })
            foreach (FieldInfo f in panel.GetType().GetFields().Where(f => f.FieldType == typeof(Toggle) || f.FieldType == typeof(Toggle[])))
                foreach (Toggle toggle in f.GetValue(panel) as Toggle[] ?? new[] { (Toggle)f.GetValue(panel) })
                {
                    // isOn is set before the listener is added, so these starting values call no
                    // handler.
                    toggle.isOn = f.FieldType == typeof(Toggle); // on, a toggle's default; the weekly-rules ones start off
                    // The handler is chosen by field name: WeeklyToggles go to WeeklyRulesToggle,
                    // and MapToggle goes to ChangeMapToggle.
                    string handler = f.Name == "WeeklyToggles" ? "WeeklyRulesToggle" : "Change" + f.Name;
                    // CreateDelegate throws when the panel has no such method that takes a bool.
                    toggle.onValueChanged.AddListener((UnityEngine.Events.UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<bool>), panel, handler));
                }
        // ArmyUI is created under the canvas and stored in Game's private _armyScreen.
        Set(game, "_armyScreen", Fill(Add<ArmyUI>(game.UICanvas.transform, "ArmyUI"), "bluePanel redPanel midLine versusText"));
        // The links and the version label sit in the category panel.
        Transform links = settings.categoryPanel;
        Add<RateUsLink>(links, "RateUs");
        Add<FacebookLink>(links, "FacebookPage");
        Add<SendSupportEmail>(links, "SupportMail");
        Fill(Add<VersionNumber>(links, "Version"), "versionText");
        // Each dialog's texts and buttons sit in its box, so closing the box hides them.
        InternalAlert alert = game.UICanvas.GetComponentsInChildren<InternalAlert>(true)[0];
        foreach (Component c in new Component[] { alert.alertCloseButton, alert.alertTitle, alert.alertDescription })
            c.transform.SetParent(alert.alertBox, false);
        foreach (Component c in new Component[] { alert.trialButton, alert.purchaseAlertTitle, alert.trialButtonText, alert.purchaseTrialRemaining, alert.purchaseButtonText, alert.restoreButtonText })
            c.transform.SetParent(alert.purchaseAlertBox, false);
        foreach (Component c in new Component[] { alert.quitAlertTitle, alert.quitYesButtonText, alert.quitNoButtonText })
            c.transform.SetParent(alert.quitAlertBox, false);
        // The firing range keeps the range tanks where the scene puts them: three at the near edge, four further up.
        for (int i = 0; i < game.rangeTanks.Length; i++)
            game.rangeTanks[i].transform.localPosition = i < 3 ? new Vector3((i - 1) * 4f, 0f, -9f) : new Vector3((i - 3) * 4f - 6f, 0f, 8f);
    }

    // Every sound, sprite and material reference the scene leaves empty gets a blank placeholder, as the art would be.
    private static void FillArt(Transform under)
    {
        // Walks every component under the holder, inactive ones included, and each of its classes
        // from the game's assembly upward, stopping at the first base class outside it, such as
        // MonoBehaviour. DeclaredOnly visits each field once, at the class that declares it,
        // private fields included. The cast to UnityEngine.Object uses Unity's truth test, which
        // is false for null or destroyed objects, so references already set are kept. Make gives
        // SFXGroup the shared blank sound, and a new sprite, clip or material named after the
        // field.
        foreach (Component c in under.GetComponentsInChildren<Component>(true))
            for (Type t = c.GetType(); t != null && t.Assembly == typeof(Game).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if ((f.FieldType == typeof(SFXGroup) || f.FieldType == typeof(AudioClip) || f.FieldType == typeof(Sprite) || f.FieldType == typeof(Material))
                        && !(Object)f.GetValue(c))
                        f.SetValue(c, Make(f.FieldType, null, f.Name));
    }

    // AR: the tracked device's camera, the gesture recogniser, ARTarget's placement parts, and the AR screens, which
    // stand on the board (world objects, outside the AR2D overlay that hides once the table is chosen).
    private static void BuildAR(Game game, Transform scene, bool ar)
    {
        // The device state is reset before the AR parts are made.
        UnityEngine.XR.iOS.ARDevice.Reset();
        Add<HedgehogTeam.EasyTouch.EasyTouch>(scene, "EasyTouch");
        // The AR manager runs only in AR mode.
        game.arManager.enabled = ar;
        foreach (Camera tracked in new[] { game.ARWorldCam, game.ARAndroidWorldCam }) // at the tracking origin until tracked
        {
            tracked.transform.localPosition = Vector3.zero;
            tracked.transform.localRotation = Quaternion.identity;
        }
        // The board is the Root transform that Build stored in Game's private _rootTransform.
        Transform overlay = game.AR2D.transform, board = (Transform)FindField(typeof(Game), "_rootTransform").GetValue(game);
        // These Game fields are created inside the AR overlay.
        Fill(game, "arOriginButton lookAroundText hintText resetButton", overlay);

        ARTarget target = scene.GetComponentsInChildren<ARTarget>(true)[0];
        // The scan feedback sits in the overlay and is stored in ARTarget's private _ScanObject.
        Set(target, "_ScanObject", Fill(Add<ARScanUpDownLeftRight>(overlay, "ScanFeedback"), "_DeviceSpritePortrait _DeviceSpriteLandscape"));
        Fill(target, "_EditObject _Blueprint");
        Fill(target, "_ScanObjLabels*2", target.GetComponentsInChildren<BoxCollider>(true)[0].transform); // labels on the placed board
        // Taken from ARTarget's children, inactive ones included; the Fill above creates its
        // objects under ARTarget.
        ARBlueprint blueprint = target.GetComponentsInChildren<ARBlueprint>(true)[0];
        Set(blueprint, "_Width", 20f); // the board's footprint, as ARTarget sizes its edit collider
        Set(blueprint, "_Height", 26f);

        // The welcome screen leaves AR2D for the board and starts hidden.
        game.welcomeScreen.transform.SetParent(board, false);
        game.welcomeScreen.gameObject.SetActive(false);
        // The logo inside the welcome screen gets its own parts. Fill returns its target, so the
        // calls chain.
        Fill(Fill(game.welcomeScreen, "logoClash").logoClash, "SmashObj TanksObj ExclamationObj swayRotate");
        UI_AR screens = scene.GetComponentsInChildren<UI_AR>(true)[0];
        screens.transform.SetParent(board, false);
        // Both screens' Text fields are children named "Text". Renaming them TurnText and
        // VictoryText tells them apart in show's text lines.
        Fill(screens.turnScreen, "Text Background").Text.name = "TurnText";
        Fill(screens.roundScreen, "RoundText TankText");
        Fill(screens.scoreScreen, "blueWins*5 redWins*5");
        Fill(screens.victoryScreen, "Text Background").Text.name = "VictoryText";
        // The turn, round, score and versus screens start hidden. The victory, thanks and waiting
        // screens keep their active state.
        foreach (AR_Screen shown in new AR_Screen[] { screens.turnScreen, screens.roundScreen, screens.scoreScreen, screens.versusScreen })
            shown.gameObject.SetActive(false);
    }

    // Support powers, item drops, the air drop and the medal screen: the prefabs their code instantiates, wired into the
    // power assets (Resources.Load caches, so every later load and copy sees them).
    private static void BuildPowers(Game game, Transform scene, Transform canvas)
    {
        // The tags let these objects be found by tag; Camera.main looks up the MainCamera tag.
        game.NormalWorldCam.gameObject.tag = "MainCamera";
        canvas.GetComponentsInChildren<TankUI>(true)[0].gameObject.tag = "TankUI";
        // Makes a particle-collision template with a sphere of the given radius and its private
        // Speed and MultipleHits set. Speed is 0 and hits are single unless given.
        ParticleCollisionTest Pct(string name, float radius, float speed = 0f, bool multiple = false)
        {
            var pct = Add<ParticleCollisionTest>(_prefabs, name + "PCT");
            pct.gameObject.AddComponent<SphereCollider>().radius = radius;
            Set(pct, "Speed", speed);
            Set(pct, "MultipleHits", multiple);
            return pct;
        }
        // Makes a support-item template with a sphere of the given radius and a renderer.
        T Item<T>(string name, float radius) where T : SupportPowerItem
        {
            var item = Add<T>(_prefabs, name);
            item.gameObject.AddComponent<SphereCollider>().radius = radius;
            item.gameObject.AddComponent<MeshRenderer>();
            return item;
        }
        // Loads the power asset and sets its collision template, changing the cached asset in
        // place.
        SupportPower Power(string file, ParticleCollisionTest pct)
        {
            var power = Resources.Load<SupportPower>("SupportPowers/" + file);
            power.particleCollisionTest = pct;
            return power;
        }

        // The laser's test has radius 0.5 and speed 25, with one blue and one red particle
        // template.
        var laser = Power("01_Laser", Pct("Laser", 0.5f, 25f));
        laser.blueParticles = new[] { Add<ParticleSystem>(_prefabs, "BlueLaser").gameObject };
        laser.redParticles = new[] { Add<ParticleSystem>(_prefabs, "RedLaser").gameObject };
        var ball = Item<Cannonball>("Cannonball", 0.6f);
        // Fixed values of 12 for speed and 2 for deceleration.
        ball.speed = new Fixed(12);
        ball.decel = new Fixed(2);
        ball.navalMine = Go("Model", ball.transform);
        Power("02_Cannonball", Pct("Cannonball", 0.6f)).items = new[] { ball.gameObject };
        var missile = Item<HailfireMissile>("HailfireMissile", 0.3f);
        missile.speed = new Fixed(20);
        Fill(missile, "smokeTrail rocketFire");
        // The rocket fire gets a single default burst.
        missile.rocketFire.emission.SetBursts(new ParticleSystem.Burst[1]);
        // The missile template goes into the power asset's private _MissilePrefab.
        Set(Power("03_Missiles", Pct("Missile", 0.6f)), "_MissilePrefab", missile);
        var mine = Item<DumbMine>("DumbMine", 0.4f);
        // A mine's explosion test has radius 2.
        mine.explosionParticleCollisionTest = Pct("MineExplosion", 2f);
        Power("04_Mines", Pct("Mine", 0.6f)).items = new[] { mine.gameObject };
        Power("05_Blast", Pct("Blast", 4f));
        Power("06_Repair", Pct("Repair", 4f));
        var nuke = Item<Nuke>("Nuke", 0.5f);
        // The nuke's floor hit has radius 8 and the grenade's below has radius 1.5.
        Set(nuke, "_FloorHitPCT", Pct("NukeExplosion", 8f));
        var indicator = Add<NukeIndicator>(_prefabs, "NukeIndicator");
        indicator.nukeRenderer = indicator.gameObject.AddComponent<MeshRenderer>();
        Set(nuke, "_BlastAreaIndicator", indicator);
        Set(Power("08_Nuke", Pct("Nuke", 0.5f)), "_NukePrefab", nuke);
        var grenade = Item<Grenade>("Grenade", 0.3f);
        Set(grenade, "_FloorHitPCT", Pct("GrenadeExplosion", 1.5f));
        Set(Power("10_Grenades", Pct("Grenade", 0.4f)), "_GrenadePrefab", grenade);

        var tankSelect = canvas.GetComponentsInChildren<TankSelectUI>(true)[0];
        tankSelect.readyButton.gameObject.AddComponent<Image>();
        foreach (TankPreview preview in new[] { tankSelect.tankPreview1, tankSelect.tankPreview2, tankSelect.tankPreview3 })
            preview.supportIconUI = SupportIcon(preview.transform, "SupportIcon");

        var drops = scene.GetComponentsInChildren<ItemDropManager>(true)[0];
        var drop = Fill(Add<ItemDrop>(_prefabs, "ItemDrop"), "ItemBoxParts ItemBoxParticles CrateChuteRoot CrateRoot TransparentChute SupportIcons*2");
        // Four parts under ItemBoxParts, each carrying an ItemDropPart.
        for (int i = 0; i < 4; i++) Add<MeshRenderer>(drop.ItemBoxParts.transform, "Part" + i).gameObject.AddComponent<ItemDropPart>();
        Add<MeshRenderer>(drop.TransparentChute.transform, "Chute");
        drops.ItemDropPrefab = drop;
        drops.DropMarkerPrefab = Go("DropMarker", _prefabs);
        drops.ItemDropPlanePrefab = Add<ItemDropPlane>(_prefabs, "ItemDropPlane");

        var spawner = scene.GetComponentsInChildren<PowerUpSpawner>(true)[0];
        spawner.airDropPrefab = Add<AirDrop>(_prefabs, "AirDrop");
        Go("Crate", spawner.airDropPrefab.transform);
        var repair = Fill(Add<PowerUp>(_prefabs, "RepairPowerUp"), "particlePrefab imagePrefab");
        // A chance of 1, and the only power-up template.
        repair.chance = 1f;
        spawner.powerUpPrefabs = new[] { repair };

        var medals = Fill(game.medalScreen, "comingSoonText comingSoonText2 comingSoonText3 titleText totalText collectedText MedalGrid");
        medals.SettingsButton = game.SettingsButton.gameObject;
        // Shares the Medal template made in BuildCanvas, so BuildCanvas must run first.
        medals.MedalPrefab = canvas.GetComponentsInChildren<MedalManager>(true)[0].MedalPrefab;
        medals.MedalUIPrefab = Fill(Add<MedalUI>(_prefabs, "MedalUI"), "medalImage medalCountText");
    }

    // ---- small builders ----

    public static GameObject Go(string name, Transform parent)
    {
        // SetParent without keeping the world position, so a new object sits at its parent's
        // origin.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// An omitted position or size is zero.
    /// </summary>
    public static RectTransform Rect(Transform parent, string name, Vector2 position = default, Vector2 size = default)
    {
        var rect = Go(name, parent).AddComponent<RectTransform>();
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    public static T Add<T>(Transform parent, string name) where T : Component => (T)Add(typeof(T), parent, name);

    private static Component Add(Type type, Transform parent, string name)
    {
        GameObject go = Go(name, parent);
        // UI components, canvases and any child of a rect get a RectTransform, added before the
        // component itself.
        if (typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas) || parent is RectTransform)
            go.AddComponent<RectTransform>();
        Component c = go.AddComponent(type);
        // Every renderer gets a blank material named after its object.
        if (c is Renderer r) r.sharedMaterial = (Material)Make(typeof(Material), null, name);
        return c;
    }

    /// <summary>Creates the named fields of a component ("name" or "name*count" for arrays): components and objects as
    /// children named after the field, assets (Sprite, Material, SFXGroup...) as blank placeholders.</summary>
    public static T Fill<T>(T target, string fields, Transform parent = null) where T : Component
    {
        // Children go under the target itself unless another parent is given.
        parent = parent ?? target.transform;
        // The token "blueScores*5" gives the field blueScores an array of five elements, named
        // blueScores0 to blueScores4. A plain name makes one object named after the field. For a
        // field that is not an array, any count after "*" is ignored.
        foreach (string token in fields.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = token.Split('*');
            // An unknown field name throws MissingFieldException naming the type and the field.
            FieldInfo field = FindField(target.GetType(), parts[0]) ?? throw new MissingFieldException(target.GetType().Name, parts[0]);
            if (field.FieldType.IsArray)
            {
                Type element = field.FieldType.GetElementType();
                // The count after "*" sizes the array, and "*0" leaves it empty.
                var array = Array.CreateInstance(element, int.Parse(parts[1]));
                for (int i = 0; i < array.Length; i++) array.SetValue(Make(element, parent, parts[0] + i), i);
                field.SetValue(target, array);
            }
            else field.SetValue(target, Make(field.FieldType, parent, parts[0]));
        }
        return target;
    }

    private static object Make(Type type, Transform parent, string name)
    {
        // GameObjects and components become children of the parent, or top-level objects when the
        // parent is null.
        if (type == typeof(GameObject)) return Go(name, parent);
        if (typeof(Component).IsAssignableFrom(type)) return Add(type, parent, name);
        // Every SFXGroup gets the same loaded Blank asset.
        if (type == typeof(SFXGroup)) return Resources.Load<SFXGroup>("SFX/Blank");
        // Any other type is built with its parameterless constructor, non-public ones allowed, and
        // Unity objects among them are given the name.
        object value = Activator.CreateInstance(type, true);
        if (value is Object asset) asset.name = name;
        return value;
    }

    /// <summary>
    /// Writes any instance field that FindField finds, private or inherited, and throws
    /// MissingFieldException when there is none.
    /// </summary>
    public static void Set(object target, string field, object value) =>
        (FindField(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field)).SetValue(target, value);

    /// <summary>
    /// Climbs the class chain because a DeclaredOnly lookup sees only one class's fields. The most
    /// derived declaration wins, and null is returned when no class has the name.
    /// </summary>
    private static FieldInfo FindField(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        return null;
    }
}
