using UnityEngine;

/// <summary>
/// The prefabs a region instantiates: the ships named in the configuration ("Ships/..."), the town
/// styles ("Towns/..."), the buildings, the cannonballs of the GamePrefabs set, the barrels and
/// their effects, and the aiming markers. Components and field links only, no art.
/// </summary>

static public class Prefabs
{
	/// <summary>
	/// Registers every prefab builder.
	/// </summary>

	static public void Register ()
	{
		Engine.RegisterPrefab("Ships/Sloop", delegate() { return Ship("Sloop", 0.8f); });
		Engine.RegisterPrefab("Ships/Schooner", delegate() { return Ship("Schooner", 1f); });
		Engine.RegisterPrefab("Ships/Brigantine", delegate() { return Ship("Brigantine", 1.2f); });
		Engine.RegisterPrefab("Ships/Frigate", delegate() { return Ship("Frigate", 1.4f); });
		Engine.RegisterPrefab("Ships/Zeppelin", AirShip);

		foreach (string style in new string[] { "Nordic", "European", "Asian", "Tropical", "Middle Eastern" })
		{
			string name = style;
			Engine.RegisterPrefab("Towns/" + name, delegate() { return Town(name); });
		}
		Engine.RegisterPrefab("Prefabs/Dock", Dock);
		Engine.RegisterPrefab("Prefabs/House", delegate() { return Solid("House", 1f); });
		Engine.RegisterPrefab("Prefabs/Tree", delegate() { return new GameObject("Tree"); });
		Engine.RegisterPrefab("Prefabs/Lighthouse", delegate() { return RegionCombat.Lit(Building<Lighthouse>("Lighthouse")); });
		for (int i = 1; i < 5; ++i) RegisterTower("Prefabs/Guard Tower S" + i);

		Engine.RegisterPrefab("Prefabs/Cannonball", delegate() { return Cannonball("Cannonball"); });
		Engine.RegisterPrefab("Prefabs/Cannonball Splash", delegate() { return new GameObject("Cannonball Splash"); });
		Engine.RegisterPrefab("Prefabs/Fog Barrel", delegate() { return Barrel("Fog Barrel", "Prefabs/Fog", 0f); });
		Engine.RegisterPrefab("Prefabs/Inferno Barrel", delegate() { return Barrel("Inferno Barrel", "Prefabs/Inferno", 0f); });
		Engine.RegisterPrefab("Prefabs/Poison Barrel", delegate() { return Barrel("Poison Barrel", "Prefabs/Poison", 0f); });
		Engine.RegisterPrefab("Prefabs/Explosive Barrel", delegate() { return Barrel("Explosive Barrel", null, 5f); });
		Engine.RegisterPrefab("Prefabs/Water Barrel", WaterBarrel);
		Engine.RegisterPrefab("Prefabs/Explode Sand Barrel", SandBarrel);
		Engine.RegisterPrefab("Prefabs/Fog", delegate() { return Effect<FogEffect>("Fog", 6f); });
		Engine.RegisterPrefab("Prefabs/Inferno", delegate() { return Effect<InfernoEffect>("Inferno", 5f); });
		Engine.RegisterPrefab("Prefabs/Poison", delegate() { return Effect<PoisonEffect>("Poison", 5f); });
		Engine.RegisterPrefab("Prefabs/Ground Target", delegate() { return RegionCombat.Marker("Ground Target"); });
		Engine.RegisterPrefab("Prefabs/Water Target", delegate() { return RegionCombat.Marker("Water Target"); });
		RegionCombat.RegisterPrefabs();
		RegionHud.RegisterPrefabs();
		Engine.RegisterPrefab("Prefabs/Skill Icon", RegionOptions.SkillIcon);
		RegionTown.RegisterPrefabs();
		RegionEvents.RegisterPrefabs();
	}

	static void RegisterTower (string path)
	{
		Engine.RegisterPrefab(path, delegate() { return RegionCombat.Guns(Building<GuardTower>(path.Substring(8))); });
	}

	/// <summary>
	/// A ship: the network object, its body, the hull collider, the gun ports facing both sides,
	/// the sail that follows the wind with its cloth and pennant, the painted hull and the point
	/// the camera follows. The origin is at the
	/// waterline.
	/// </summary>

	static public GameObject Ship (string name, float size)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<TNObject>();
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 1000f;
		rb.useGravity = true;
		go.AddComponent<GameShip>();
		Rig(go, size);
		return go;
	}

	/// <summary>
	/// The airship: a ship whose body floats on its "offset" child.
	/// </summary>

	static public GameObject AirShip ()
	{
		GameObject go = new GameObject("Zeppelin");
		go.AddComponent<TNObject>();
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 1000f;
		rb.useGravity = true;
		GameAirShip ship = go.AddComponent<GameAirShip>();
		ship.offset = Ui.Child(go, "Offset").transform;
		Rig(go, 1.2f);
		ship.innateSkills = new string[] { "SkillRepair", "SkillAirShip" };
		return go;
	}

	/// <summary>
	/// The parts every ship shares.
	/// </summary>

	static void Rig (GameObject go, float size)
	{
		go.layer = 9;
		GameObject hull = Ui.Child(go, "Hull");
		hull.layer = 9;
		BoxCollider box = hull.AddComponent<BoxCollider>();
		box.size = new Vector3(1.5f * size, 1.5f, 4f * size);
		box.center = new Vector3(0f, 0.25f, 0f);

		Ui.Add<PFObstacle>(go, "Obstacle").size = new Vector2(2f * size, 4f * size);

		GameObject fbx = Ui.Child(go, "FBX");
		fbx.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Models/Ship - Hull");
		fbx.AddComponent<ShipHull>();
		Ui.Child(go, "Center of Mass").transform.localPosition = new Vector3(0f, -0.5f, 0f);
		go.GetComponent<GameShip>().centerOfMass = go.transform.FindChild("Center of Mass");
		go.GetComponent<GameShip>().innateSkills = new string[] { "SkillRepair" };

		GunnerCrew crew = go.AddComponent<GunnerCrew>();
		GameObject cannons = Ui.Child(go, "Cannons");
		crew.cannonRoot = cannons.transform;

		for (int i = 0; i < 2; ++i)
		{
			Transform left = Ui.Child(cannons, "Left " + i).transform;
			left.localPosition = new Vector3(-0.7f * size, 0.5f, i - 0.5f);
			left.localRotation = Quaternion.Euler(0f, -90f, 0f);
			Transform right = Ui.Child(cannons, "Right " + i).transform;
			right.localPosition = new Vector3(0.7f * size, 0.5f, i - 0.5f);
			right.localRotation = Quaternion.Euler(0f, 90f, 0f);
		}

		Drararix.MainSail sail = Ui.Add<Drararix.MainSail>(go, "Main Sail");
		sail.transform.localPosition = new Vector3(0f, 3f, 0f);
		sail.heightAdjustment = 1.5f;
		GameObject cloth = Ui.Child(sail.gameObject, "Cloth");
		cloth.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Models/Cloth/Sails - Front");
		cloth.AddComponent<ShipCloth>();
		GameObject pennant = Ui.Child(sail.gameObject, "Pennant");
		pennant.transform.localPosition = new Vector3(0f, 2f, 0f);
		Mesh flag = new Mesh();
		flag.vertices = new Vector3[] { Vector3.zero, new Vector3(0f, 0.4f, 0f), new Vector3(0.8f, 0.2f, 0f) };
		flag.triangles = new int[] { 0, 1, 2 };
		pennant.AddComponent<SkinnedMeshRenderer>().sharedMesh = flag;
		pennant.AddComponent<ShipPennant>();
		Ui.Add<ShipCameraTarget>(go, "Camera Target").transform.localPosition = new Vector3(0f, 1f, 0f);

		// The overhead display: name tag and floating texts
		UIGameUnitHud hud = Ui.Add<UIGameUnitHud>(go, "HUD");
		hud.nameLabel = Ui.Label(hud.gameObject, "Name");
		hud.hudText = Ui.Add<HUDText>(hud.gameObject, "HUD Text");
	}

	/// <summary>
	/// A town of the specified style: the town (which can be captured, and docked at through its
	/// overlay), its dock and the buildings it grows.
	/// </summary>

	static public GameObject Town (string style)
	{
		GameObject go = new GameObject(style);
		go.AddComponent<TNObject>();
		GameTown town = go.AddComponent<GameTown>();
		go.AddComponent<CapturableTown>();
		town.dockPrefabs = new GameObject[] { Resources.Load<GameObject>("Prefabs/Dock") };
		town.buildingPrefabs = new GameObject[] { Resources.Load<GameObject>("Prefabs/House") };
		return go;
	}

	/// <summary>
	/// A town's dock, with the pieces shown as the town grows.
	/// </summary>

	static public GameObject Dock ()
	{
		GameObject go = new GameObject("Dock");
		GameDock dock = go.AddComponent<GameDock>();
		GameObject pieces = Ui.Child(go, "Pieces");
		dock.pieceRoot = pieces.transform;
		for (int i = 0; i < 4; ++i) Ui.Child(pieces, "Pier " + i).AddComponent<MeshRenderer>();
		RegionQuests.Berth(go, dock.berthDistance);
		return go;
	}

	/// <summary>
	/// A solid object with a renderer and a collider.
	/// </summary>

	static public GameObject Solid (string name, float size)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>().size = new Vector3(size, size, size);
		return go;
	}

	/// <summary>
	/// A building of the specified kind: network object, renderer and collider; it can be captured.
	/// </summary>

	static public GameObject Building<T> (string name) where T : GameBuilding
	{
		GameObject go = Solid(name, 2f);
		go.AddComponent<TNObject>();
		// A body that does not move: a cannonball's hit finds the unit through it (Projectile)
		go.AddComponent<Rigidbody>().isKinematic = true;
		T b = go.AddComponent<T>();
		b.mainRenderer = go.GetComponent<Renderer>();
		go.AddComponent<CapturableBuilding>();
		// Floating texts over the building ("Objective captured!" once it is taken)
		UIGameUnitHud hud = Ui.Add<UIGameUnitHud>(go, "HUD");
		hud.hudText = Ui.Add<HUDText>(hud.gameObject, "HUD Text");
		return go;
	}

	/// <summary>
	/// A cannonball: a small solid sphere with a body.
	/// </summary>

	static public GameObject Cannonball (string name)
	{
		GameObject go = new GameObject(name);
		go.layer = 10;
		go.AddComponent<Rigidbody>();
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.radius = 0.1f;
		go.AddComponent<MeshRenderer>();
		Projectile p = go.AddComponent<Projectile>();
		p.particles = new ParticleSystem[0];
		p.mainRenderer = go.GetComponent<Renderer>();
		p.myCollider = col;
		return go;
	}

	/// <summary>
	/// A thrown barrel that explodes on impact, leaving the effect prefab behind if given.
	/// </summary>

	static public GameObject Barrel (string name, string effect, float radius)
	{
		GameObject go = new GameObject(name);
		go.layer = 10;
		go.AddComponent<Rigidbody>();
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.radius = 0.3f;
		go.AddComponent<MeshRenderer>();
		ExplosiveProjectile p = go.AddComponent<ExplosiveProjectile>();
		p.particles = new ParticleSystem[0];
		p.mainRenderer = go.GetComponent<Renderer>();
		p.myCollider = col;
		p.effectPrefab = effect;
		p.explosionRadius = radius;
		return go;
	}

	/// <summary>
	/// The water launcher's barrel.
	/// </summary>

	static public GameObject WaterBarrel ()
	{
		GameObject go = new GameObject("Water Barrel");
		go.layer = 10;
		go.AddComponent<Rigidbody>();
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.radius = 0.3f;
		go.AddComponent<MeshRenderer>();
		WaterBarrel p = go.AddComponent<WaterBarrel>();
		p.particles = new ParticleSystem[0];
		p.mainRenderer = go.GetComponent<Renderer>();
		p.myCollider = col;
		p.detach = new GameObject[0];
		return go;
	}

	/// <summary>
	/// The barrel that blows up sand banks.
	/// </summary>

	static public GameObject SandBarrel ()
	{
		GameObject go = new GameObject("Explode Sand Barrel");
		go.AddComponent<TNObject>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<SphereCollider>().radius = 0.3f;
		go.AddComponent<ExplodeSandBarrel>();
		return go;
	}

	/// <summary>
	/// An area effect of the specified radius.
	/// </summary>

	static public GameObject Effect<T> (string name, float radius) where T : AreaEffect
	{
		GameObject go = new GameObject(name);
		go.AddComponent<TNObject>();
		go.AddComponent<T>().radius = radius;
		return go;
	}
}
