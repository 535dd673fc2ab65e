using UnityEngine;

/// <summary>
/// The region's combat pieces: the aiming markers, the effects of the innate skills, the guard
/// towers' guns, the lighthouse's light and the shipwrecks that PlaceShipWrecks puts under water
/// once the region's terrain exists. Components and field links only, no art.
/// </summary>

static public class RegionCombat
{
	/// <summary>
	/// Registers the prefabs of the repair highlight, the airship's effects and the wreck.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Ground Highlight", delegate() { return Marker("Ground Highlight"); });
		Engine.RegisterPrefab("Prefabs/Takeoff Effect", delegate() { return Follower("Takeoff Effect"); });
		Engine.RegisterPrefab("Prefabs/Landing Effect", delegate() { return Follower("Landing Effect"); });
		Engine.RegisterPrefab("Prefabs/Shipwreck", Wreck);
	}

	/// <summary>
	/// The wrecks in the region.
	/// </summary>

	static public void Build ()
	{
		GameObject go = new GameObject("Ship Wrecks");
		PlaceShipWrecks place = go.AddComponent<PlaceShipWrecks>();
		place.shipWrecks = new GameObject[] { Resources.Load<GameObject>("Prefabs/Shipwreck") };
		place.layerMask = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Hull"));
		go.AddComponent<WreckPlacement>().place = place;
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
