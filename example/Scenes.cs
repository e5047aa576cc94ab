// The engine's part of starting the game: what the editor's scene, prefab and asset files hold,
// built in code. MainMenu and Game are registered under the names the game loads; art and sounds are
// named placeholders.
using System;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scenes
{
    /// <summary>
    /// These layers are named in Register, and the weapons use them as masks: 1 &lt;&lt; 6 = 64 for
    /// players, 1 &lt;&lt; 7 = 128 for the environment.
    /// </summary>
    public const int PlayerLayer = 6;
    public const int EnvironmentLayer = 7;
    public const int ViewmodelLayer = 8;

    private static GameObject playerPrefab;

    public static void Register()
    {
        LayerMask.SetLayerName(PlayerLayer, "Player");
        LayerMask.SetLayerName(EnvironmentLayer, "Environment");
        LayerMask.SetLayerName(ViewmodelLayer, "Viewmodel");
        // The player prefab is built only once, so a second Register keeps the same prefab.
        playerPrefab ??= BuildPlayer();
        // Registering only stores the builders; each one runs when its scene is loaded.
        Engine.RegisterScene("MainMenu", BuildMainMenu);
        Engine.RegisterScene("Game", BuildGame);
    }

    /// <summary>Sets a serialized field, as loading a scene or prefab does.</summary>
    private static T Set<T>(this T target, string field, object value) where T : Object
    {
        // Walks from the runtime type up through its base types, since DeclaredOnly finds a
        // private field only on the type that declares it.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) continue;
            // A value of the wrong type makes SetValue throw ArgumentException.
            f.SetValue(target, value);
            // Returning the target lets the calls chain, as the builders below do.
            return target;
        }
        // A misspelled field name fails here, while the scene is being built.
        throw new MissingFieldException(target.GetType().Name, field);
    }

    private static GameObject Node(string name, GameObject parent = null, int layer = 0)
    {
        GameObject go = new GameObject(name) { layer = layer };
        // A null parent leaves the object at the root; with worldPositionStays false its local
        // position stays zero.
        go.transform.SetParent(parent?.transform, false);
        return go;
    }

    private static GameObject Part(string name, GameObject parent, Vector3 position)
    {
        // Engine.Prefab makes a template outside the scene, so parts under the player or a view
        // model are copied along with it when it is instantiated.
        GameObject go = Engine.Prefab(name, parent?.transform);
        go.transform.localPosition = position;
        return go;
    }

    private static TextMeshProUGUI Text(string name, GameObject parent, string content = "") =>
        Node(name, parent).AddComponent<TextMeshProUGUI>().Set("text", content);

    private static Button Button(string name, GameObject parent, UnityAction onClick = null)
    {
        Button button = Node(name, parent).AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The clip is a named placeholder, which is enough for IsValid, and the volume is full.
    /// </summary>
    private static AudioCue Cue(string name) => new AudioCue { clip = new AudioClip { name = name }, volume = 1f };

    /// <summary>
    /// Components added while a scene loads get no Awake until the builder returns, so every Set
    /// below lands before any Awake runs.
    /// </summary>
    private static void BuildMainMenu()
    {
        GameObject network = Node("NetworkManager");
        UnityTransport transport = network.AddComponent<UnityTransport>();
        NetworkManager manager = network.AddComponent<NetworkManager>();
        // NetworkManager spawns a copy of this prefab as each client's player object.
        manager.NetworkConfig.PlayerPrefab = playerPrefab;
        manager.NetworkConfig.NetworkTransport = transport;
        Node("GameManager").AddComponent<GameManager>();
        Node("LobbyManager").AddComponent<LobbyManager>();
        Node("SessionManager").AddComponent<SessionManager>();
        Node("PingTracker").AddComponent<PingTracker>();
        GameObject audio = Node("AudioManager");
        audio.AddComponent<AudioManager>().Set("localSource", audio.AddComponent<AudioSource>());
        Node("MuzzleFlashManager").AddComponent<MuzzleFlashManager>();

        GameObject menu = Node("MainMenu");
        GameObject mainView = Node("MainView", menu);
        GameObject lobbyView = Node("LobbyView", menu);
        Button quit = Button("Quit", mainView);
        mainView.AddComponent<QuitGame>().Set("quitButton", quit);
        // The buttons, field and texts are created under the view they belong to and handed to
        // MainMenuUI by field name.
        menu.AddComponent<MainMenuUI>()
            .Set("mainView", mainView)
            .Set("createGameButton", Button("Create", mainView))
            .Set("joinGameButton", Button("Join", mainView))
            .Set("joinCodeInput", Node("JoinCode", mainView).AddComponent<TMP_InputField>())
            .Set("lobbyView", lobbyView)
            .Set("lobbyCodeText", Text("LobbyCode", lobbyView))
            .Set("copyCodeButton", Button("Copy", lobbyView))
            .Set("playerListText", Text("PlayerList", lobbyView))
            .Set("startGameButton", Button("Start", lobbyView))
            .Set("leaveLobbyButton", Button("Leave", lobbyView))
            .Set("statusText", Text("Status", menu));
    }

    private static void BuildGame()
    {
        // Tracer and decal are templates; BulletDecalManager builds its pool of decal copies in
        // Awake, after its field is set here.
        GameObject tracer = Engine.Prefab("Tracer");
        tracer.AddComponent<TracerEffect>();
        Node("TracerManager").AddComponent<TracerManager>().Set("tracerPrefab", tracer);
        Node("BulletDecalManager").AddComponent<BulletDecalManager>().Set("decalPrefab", Engine.Prefab("BulletDecal"));

        // A 100 by 1 by 100 box centred at y = -0.5, so its top face is the ground at y = 0,
        // spanning -50 to 50 on x and z.
        BoxCollider floor = Node("Floor", null, EnvironmentLayer).AddComponent<BoxCollider>();
        floor.center = new Vector3(0f, -0.5f, 0f);
        floor.size = new Vector3(100f, 1f, 100f);
        BoxCollider wall = Node("Wall", null, EnvironmentLayer).AddComponent<BoxCollider>();
        // Spans x 9.5 to 10.5, y 0 to 4 and z -10 to 10, so the wall stands on the floor.
        wall.center = new Vector3(10f, 2f, 0f);
        wall.size = new Vector3(1f, 4f, 20f);

        GameObject hud = Node("HUD");
        GameObject crosshair = Text("Crosshair", hud, "+").gameObject;
        GameObject hitmarker = Text("Hitmarker", hud, "x").gameObject;
        GameObject scope = Text("ScopeOverlay", hud, "(scope)").gameObject;
        // Template for kill feed rows, each with a CanvasGroup and a text.
        GameObject entry = Engine.Prefab("KillFeedEntry");
        entry.AddComponent<CanvasGroup>();
        entry.AddComponent<TextMeshProUGUI>();
        // Each HUD element is a named object under HUD, handed to HudUI by field name; the scope
        // overlay is an Image on the ScopeOverlay text object.
        hud.AddComponent<HudUI>()
            .Set("crosshair", crosshair)
            .Set("hitmarker", hitmarker)
            .Set("ammoText", Text("Ammo", hud))
            .Set("weaponNameText", Text("Weapon", hud))
            .Set("healthText", Text("Health", hud))
            .Set("scopeOverlayImage", scope.AddComponent<Image>())
            .Set("killFeedRoot", Node("KillFeed", hud).transform)
            .Set("killFeedEntryPrefab", entry)
            .Set("eliminationPopupText", Text("Elimination", hud))
            .Set("damageVolume", Node("DamageVolume", hud).AddComponent<Volume>())
            .Set("pingText", Text("Ping", hud));

        GameObject pause = Node("PauseMenu");
        GameObject root = Node("PauseRoot", pause);
        GameObject mainPanel = Node("MainPanel", root);
        GameObject settingsPanel = Node("SettingsPanel", root);
        PauseMenuManager pauseMenu = pause.AddComponent<PauseMenuManager>()
            .Set("pauseMenuRoot", root)
            .Set("mainPanel", mainPanel)
            .Set("settingsPanel", settingsPanel);
        // The buttons are added after PauseMenuManager so that their clicks can be bound to its
        // methods.
        Button("Resume", mainPanel, pauseMenu.OnResumePressed);
        Button("Settings", mainPanel, pauseMenu.OnSettingsPressed);
        Button("Leave", mainPanel, pauseMenu.OnLeaveMatchPressed);
        // Settings sits on the PauseMenu object, while its slider and input field live under the
        // settings panel.
        pause.AddComponent<Settings>()
            .Set("sensitivitySlider", Node("SensitivitySlider", settingsPanel).AddComponent<Slider>())
            .Set("sensitivityInput", Node("SensitivityInput", settingsPanel).AddComponent<TMP_InputField>());
        Button("Back", settingsPanel, pauseMenu.OnBackFromSettingsPressed);
    }

    /// <summary>
    /// The player is a template outside the scene: its components get no messages until it is
    /// instantiated, and fields pointing inside it, such as the shared InputReader, then point at
    /// the copy's own parts.
    /// </summary>
    private static GameObject BuildPlayer()
    {
        GameObject player = Engine.Prefab("Player");
        // Layer 6 puts the body inside the 1 << 6 target mask set below.
        player.layer = PlayerLayer;
        player.AddComponent<NetworkObject>();
        InputReader input = player.AddComponent<InputReader>();
        player.AddComponent<Health>();
        // One InputReader feeds all five components that read input.
        player.AddComponent<PlayerController>().Set("inputReader", input);
        PlayerLook look = player.AddComponent<PlayerLook>().Set("inputReader", input);
        WeaponController weapons = player.AddComponent<WeaponController>().Set("inputReader", input);
        WeaponManager loadout = player.AddComponent<WeaponManager>().Set("inputReader", input);
        player.AddComponent<WeaponMotion>().Set("inputReader", input);

        BoxCollider body = player.AddComponent<BoxCollider>();
        // A centre of 0.85 and a height of 1.7 make the box run from the feet at 0 up to 1.7.
        body.center = new Vector3(0f, 0.85f, 0f);
        body.size = new Vector3(0.8f, 1.7f, 0.8f);
        // Part takes no layer, so the head is put on the player layer here; its 0.2 sphere at 1.85
        // spans 1.65 to 2.05, just overlapping the top of the body.
        GameObject head = Part("Head", player, new Vector3(0f, 1.85f, 0f));
        head.layer = PlayerLayer;
        head.tag = "Head";
        head.AddComponent<SphereCollider>().radius = 0.2f;

        // The pivot sits at eye height 1.6; both cameras turn with it, and the view model hangs
        // under the view model camera.
        GameObject pivot = Part("CameraPivot", player, new Vector3(0f, 1.6f, 0f));
        GameObject eye = Part("Camera", pivot, Vector3.zero);
        GameObject viewmodelCamera = Part("ViewmodelCamera", pivot, Vector3.zero);
        GameObject viewModelParent = Part("ViewModelParent", viewmodelCamera, Vector3.zero);
        look.Set("cameraPivot", pivot.transform)
            .Set("worldCamera", eye.AddComponent<Camera>())
            .Set("viewmodelCamera", viewmodelCamera.AddComponent<Camera>());
        // The fire point is 0.2 right, 0.15 down and 0.8 ahead of the pivot, the same offset as
        // each view model's Muzzle; the world camera is set as aimSource.
        weapons.Set("firePoint", Part("FirePoint", pivot, new Vector3(0.2f, -0.15f, 0.8f)).transform)
            .Set("aimSource", eye.transform)
            .Set("targetLayer", (LayerMask)(1 << PlayerLayer))
            .Set("environmentLayer", (LayerMask)(1 << EnvironmentLayer))
            .Set("hitSound", Cue("hit"))
            .Set("headshotSound", Cue("headshot"));
        loadout.Set("viewModelParent", viewModelParent.transform)
            .Set("weaponLoadout", new[] { Rifle(), Sniper(), RocketLauncher() });
        return player;
    }

    /// <summary>
    /// Holds the fields every weapon shares; the name labels the asset, view model, sounds and
    /// muzzle flash, and each view model gets a Muzzle child with a MuzzlePoint.
    /// </summary>
    private static WeaponData Weapon(string name, int id, WeaponType type, FireMode mode, int damage)
    {
        WeaponData weapon = ScriptableObject.CreateInstance<WeaponData>();
        weapon.name = weapon.weaponName = name;
        weapon.weaponId = id;
        weapon.weaponType = type;
        weapon.fireMode = mode;
        weapon.damage = damage;
        GameObject model = Engine.Prefab(name + " View Model");
        Part("Muzzle", model, new Vector3(0.2f, -0.15f, 0.8f)).AddComponent<MuzzlePoint>();
        weapon.viewModelPrefab = model;
        weapon.fireSound = Cue(name + " fire");
        weapon.reloadSound = Cue(name + " reload");
        weapon.muzzleFlashPrefab = Engine.Prefab(name + " Muzzle Flash");
        weapon.adsLocalPosition = new Vector3(-0.2f, 0.1f, 0f);
        return weapon;
    }

    /// <summary>
    /// Fields not set here, such as magSize and reloadTime, keep whatever defaults WeaponData gives
    /// them.
    /// </summary>
    private static WeaponData Rifle()
    {
        WeaponData rifle = Weapon("Rifle", 0, WeaponType.Hitscan, FireMode.FullAuto, 20);
        rifle.fireRate = 10f;
        rifle.baseSpread = 0.3f;
        rifle.adsSpread = 0.05f;
        rifle.adsZoomFOV = 45f;
        rifle.viewmodelAdsFOV = 50f;
        return rifle;
    }

    private static WeaponData Sniper()
    {
        WeaponData sniper = Weapon("Sniper", 1, WeaponType.Hitscan, FireMode.SemiAuto, 60);
        sniper.fireRate = 1.5f;
        sniper.baseSpread = 0f;
        sniper.adsSpread = 0f;
        sniper.magSize = 5;
        sniper.reloadTime = 2.5f;
        sniper.adsZoomFOV = 20f;
        sniper.viewmodelAdsFOV = 40f;
        // Only the sniper sets an ADS sensitivity multiplier and a scope overlay sprite.
        sniper.adsSensitivityMultiplier = 0.3f;
        sniper.scopeOverlay = new Sprite { name = "Scope" };
        return sniper;
    }

    private static WeaponData RocketLauncher()
    {
        WeaponData launcher = Weapon("Rocket Launcher", 2, WeaponType.Projectile, FireMode.SemiAuto, 100);
        // ADS is turned off, so the launcher sets no zoom or spread.
        launcher.disableADS = true;
        launcher.fireRate = 1f;
        launcher.magSize = 4;
        launcher.reloadTime = 2f;
        launcher.projectileSpeed = 30f;
        launcher.projectileGravityScale = 0.2f;
        launcher.selfKnockbackMultiplier = 0.5f;
        // The rocket template carries a Rigidbody, a 0.1 sphere collider and RocketProjectile.
        GameObject rocket = Engine.Prefab("Rocket");
        rocket.AddComponent<Rigidbody>();
        rocket.AddComponent<SphereCollider>().radius = 0.1f;
        rocket.AddComponent<RocketProjectile>();
        launcher.projectilePrefab = rocket;
        launcher.explosionVfxPrefab = Engine.Prefab("Explosion");
        launcher.explosionSound = Cue("explosion");
        return launcher;
    }
}
