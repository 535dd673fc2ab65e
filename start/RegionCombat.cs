using UnityEngine;

/// <summary>
/// The region's combat pieces: the skill bar with its icon prefab, the aiming markers, the effects
/// of the innate skills, the guard towers' guns, the lighthouse's light and the shipwrecks that
/// PlaceShipWrecks puts under water once the region's terrain exists. Components and field links
/// only, no art.
/// </summary>

static public class RegionCombat
{
	/// <summary>
	/// Registers the prefabs of the skill bar, the repair highlight, the airship's effects and the wreck.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Skill Icon", SkillIcon);
		Engine.RegisterPrefab("Prefabs/Ground Highlight", delegate() { return Marker("Ground Highlight"); });
		Engine.RegisterPrefab("Prefabs/Takeoff Effect", delegate() { return Follower("Takeoff Effect"); });
		Engine.RegisterPrefab("Prefabs/Landing Effect", delegate() { return Follower("Landing Effect"); });
		Engine.RegisterPrefab("Prefabs/Shipwreck", Wreck);
	}

	/// <summary>
	/// The skill bar in the region's UI and the wrecks in the region.
	/// </summary>

	static public void Build (GameObject root)
	{
		SkillBar(root);
		Wrecks();
	}

	/// <summary>
	/// The skill bar: a grid that the bar fills with one icon per skill of the player's ship.
	/// </summary>

	static void SkillBar (GameObject root)
	{
		UIWidget bar = Ui.Add<UIWidget>(root, "Skill Bar");
		UISkillBar sb = bar.gameObject.AddComponent<UISkillBar>();
		sb.grid = Ui.Add<UIGrid>(bar.gameObject, "Grid");
		sb.iconPrefab = Resources.Load<GameObject>("Prefabs/Skill Icon");
	}

	/// <summary>
	/// The wrecks of the region, placed by PlaceShipWrecks over the whole terrain once it exists.
	/// </summary>

	static void Wrecks ()
	{
		GameObject go = new GameObject("Ship Wrecks");
		PlaceShipWrecks place = go.AddComponent<PlaceShipWrecks>();
		place.shipWrecks = new GameObject[] { Resources.Load<GameObject>("Prefabs/Shipwreck") };
		place.layerMask = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Hull"));
		go.AddComponent<WreckPlacement>().place = place;
	}

	/// <summary>
	/// One icon of the skill bar: the skill's picture, cooldown, name, selection and key.
	/// </summary>

	static GameObject SkillIcon ()
	{
		GameObject go = new GameObject("Skill Icon");
		go.layer = 5;
		go.AddComponent<BoxCollider>();
		UISkillIcon icon = go.AddComponent<UISkillIcon>();
		icon.icon = Ui.Add<UISprite>(go, "Icon");
		icon.cooldown = Ui.Add<UISprite>(go, "Cooldown");
		icon.label = Ui.Label(go, "Name");
		icon.selection = Ui.Add<UISprite>(go, "Selection");
		icon.binding = go.AddComponent<UIGameKeyBinding>();
		icon.binding.label = Ui.Label(go, "Key");
		return go;
	}

	/// <summary>
	/// An aiming marker: a renderer whose material GameTarget colours, and no collider, so that it
	/// blocks neither the aiming ray nor the spot it marks.
	/// </summary>

	static public GameObject Marker (string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/" + name);
		return go;
	}

	/// <summary>
	/// An effect that follows the object it is given.
	/// </summary>

	static GameObject Follower (string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<FollowTarget>();
		return go;
	}

	/// <summary>
	/// A sunken ship that surfaces loot and can be salvaged.
	/// </summary>

	static GameObject Wreck ()
	{
		GameObject go = new GameObject("Shipwreck");
		go.AddComponent<MeshRenderer>();
		go.AddComponent<Shipwreck>();
		return go;
	}

	/// <summary>
	/// A guard tower's guns: four cannons on its top, facing every side.
	/// </summary>

	static public GameObject Guns (GameObject tower)
	{
		GunnerCrew crew = tower.AddComponent<GunnerCrew>();
		crew.maxYaw = 45f;
		GameObject cannons = Ui.Child(tower, "Cannons");
		crew.cannonRoot = cannons.transform;

		for (int i = 0; i < 4; ++i)
		{
			Transform t = Ui.Child(cannons, "Cannon " + i).transform;
			t.localRotation = Quaternion.Euler(0f, i * 90f, 0f);
			t.localPosition = t.localRotation * new Vector3(0f, 2f, 1.1f);
		}
		return tower;
	}

	/// <summary>
	/// A lighthouse's light on its top, which it dims while damaged.
	/// </summary>

	static public GameObject Lit (GameObject lighthouse)
	{
		GameObject go = Ui.Child(lighthouse, "Light");
		go.transform.localPosition = new Vector3(0f, 3f, 0f);
		go.AddComponent<Light>();
		go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/Light");
		go.AddComponent<GameLightSource>();
		return lighthouse;
	}
}

/// <summary>
/// Runs PlaceShipWrecks' placement once the region's terrain and towns exist, as the editor ran it
/// on a finished terrain.
/// </summary>

public class WreckPlacement : MonoBehaviour
{
	/// <summary>
	/// The placement tool.
	/// </summary>

	public PlaceShipWrecks place;

	void Update ()
	{
		if (!GameZone.isReady || ZoneCreator.terrain == null) return;
		place.size = new Vector2(ZoneCreator.terrainSize, ZoneCreator.terrainSize);
		place.Repaint();
		Destroy(this);
	}
}
