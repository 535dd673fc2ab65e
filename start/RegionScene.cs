using UnityEngine;

/// <summary>
/// The scene of a region's level, "3. Procedural": the zone (ZoneCreator, its terrain creator and
/// towns, GameZone, TeamManager), the pathfinding grid, the local player, the water, the camera rig
/// that follows the player's ship, the shared prefab set and the in-game UI the region uses.
/// </summary>

static public class RegionScene
{
	/// <summary>
	/// Creates the scene's objects and links their fields.
	/// </summary>

	static public void Build ()
	{
		// The zone: makes the terrain, then places the towns and buildings
		GameObject zone = new GameObject("Zone");
		zone.AddComponent<TNObject>();
		ZoneCreator creator = zone.AddComponent<ZoneCreator>();
		zone.AddComponent<GameZone>();
		zone.AddComponent<TeamManager>();

		GameObject terrain = Ui.Child(zone, "Terrain Creator");
		terrain.layer = 0;
		creator.createTerrain = terrain.AddComponent<CreateMaskedTerrain>();
		creator.createTerrain.paintTerrain = terrain.AddComponent<PaintTerrain>();
		creator.createTerrain.placeTrees = terrain.AddComponent<PlaceTrees>();
		creator.createTerrain.placeTrees.trees = new GameObject[] { Resources.Load<GameObject>("Prefabs/Tree") };
		terrain.AddComponent<ProceduralTowns>();

		new GameObject("Pathfinding").AddComponent<Pathfinding>();

		// The local player: the ship is created for it once the region is ready
		GameObject player = new GameObject("Player");
		player.AddComponent<TNObject>();
		player.AddComponent<GamePlayer>();

		GameObject prefabs = new GameObject("Game Prefabs");
		Drararix.GamePrefabs gp = prefabs.AddComponent<Drararix.GamePrefabs>();
		GameObject ball = Resources.Load<GameObject>("Prefabs/Cannonball");
		gp.regularCannonball = gp.critCannonball = gp.corrosiveCannonball = ball;
		gp.shreddingCannonball = gp.explosiveCannonball = ball;
		gp.regularCannonballB = gp.critCannonballB = gp.corrosiveCannonballB = ball;
		gp.shreddingCannonballB = gp.explosiveCannonballB = ball;
		gp.cannonballSplash = Resources.Load<GameObject>("Prefabs/Cannonball Splash");
		gp.hullMat = new PhysicMaterial();
		gp.noFrictionMat = new PhysicMaterial();

		// Water: seen by the camera, hit by aiming rays, passed through by ships
		GameObject water = new GameObject("Water");
		water.layer = 4;
		water.AddComponent<MeshRenderer>();
		water.AddComponent<DrararixWater>();
		BoxCollider wc = water.AddComponent<BoxCollider>();
		wc.size = new Vector3(1024f, 0.01f, 1024f);
		wc.isTrigger = true;

		// The camera rig following the player's ship
		GameObject follow = new GameObject("Follow Player Ship");
		Drararix.FollowCameraTarget ft = follow.AddComponent<Drararix.FollowCameraTarget>();
		GameObject rig = Ui.Child(follow, "Ship Camera");
		rig.layer = 0;
		ShipCamera sc = rig.AddComponent<ShipCamera>();
		sc.slideTransform = Ui.Child(rig, "Slide").transform;
		sc.offsetTransform = Ui.Child(sc.slideTransform.gameObject, "Offset").transform;
		sc.tiltTransform = Ui.Child(sc.offsetTransform.gameObject, "Tilt").transform;
		GameObject cam = Ui.Child(sc.tiltTransform.gameObject, "Main Camera");

		// Posed once the chain stands (a new child keeps its world pose): high above the ship,
		// 10 units behind it, looking down on it
		rig.transform.localPosition = new Vector3(0f, 12f, 0f);
		sc.offsetTransform.localPosition = new Vector3(0f, 0f, -10f);
		sc.tiltTransform.localRotation = Quaternion.Euler(50f, 0f, 0f);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		GameCamera gc = follow.AddComponent<GameCamera>();
		gc.followTarget = ft;
		gc.shipCamera = sc;
		RegionOptions.Environment();

		RegionCombat.Build();
		BuildUI(sc);
	}

	/// <summary>
	/// The in-game UI: status bar, loading screen, speed label and gauge, chat and the camera option.
	/// </summary>

	static void BuildUI (ShipCamera sc)
	{
		GameObject root = Ui.Root();
		Ui.StatusBar(root);
		Ui.Dialog(root);

		// Loading screen, shown from the start until the region is generated
		UIWidget loading = Ui.Add<UIWidget>(root, "Loading Screen");
		UILoadingScreen ls = loading.gameObject.AddComponent<UILoadingScreen>();
		ls.background = Ui.Add<UIWidget>(loading.gameObject, "Background");
		ls.label = Ui.Label(ls.background.gameObject, "Tip");
		ls.progress = Ui.Add<UIProgressBar>(ls.background.gameObject, "Progress");

		// Ship speed
		UIPanel hud = Ui.Add<UIPanel>(root, "HUD");
		Ui.Label(hud.gameObject, "Speed").gameObject.AddComponent<UIPlayerSpeed>();
		UISprite gauge = Ui.Add<UISprite>(hud.gameObject, "Speed Indicator");
		gauge.gameObject.AddComponent<UISpeedIndicator>().sprite = gauge;

		// Chat and its commands
		UIGameChat chat = Ui.Add<UIGameChat>(root, "Chat");
		chat.window = Ui.Add<UIWidget>(chat.gameObject, "Window");
		chat.input = Ui.Input(chat.gameObject, "Input");
		chat.input.onSubmit.Add(new EventDelegate(chat, "OnSubmit"));
		RegionChat.Build(root);

		// Camera option
		UIPanel options = Ui.Add<UIPanel>(root, "Options");
		UIToggle pan = Ui.Toggle(options.gameObject, "Pan Camera", "Pan Camera");
		pan.startsActive = PlayerPrefs.GetInt("Pan Camera", 1) == 1;
		pan.onChange.Add(new EventDelegate(sc, "SetPanCamera"));
		RegionHud.Build(root);
		RegionOptions.Build(root);

		RegionPlayers.Build(root);

		RegionTown.Build(root);
		RegionCapture.Build(root);
		RegionQuests.Build(root);
		RegionTalents.Build(root);
		RegionInstances.Build(root);
		RegionBuild.Build(root);

		// The widgets' colliders stay out of the ships' way
		root.transform.position = new Vector3(0f, 1000f, 0f);
	}

	/// <summary>
	/// Registers the prefabs this scene instantiates.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Prefabs.Register();
	}
}
