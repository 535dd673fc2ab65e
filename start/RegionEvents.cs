using UnityEngine;

/// <summary>
/// The events' pieces: the two flags of capture the flag (CTF creates them by these paths and
/// knows them by the names of the created objects).
/// </summary>

static public class RegionEvents
{
	/// <summary>
	/// Registers the flags' prefabs.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Red HL", delegate() { return Flag("Red HL"); });
		Engine.RegisterPrefab("Prefabs/Green HL", delegate() { return Flag("Green HL"); });
	}

	/// <summary>
	/// A flag: a networked object whose trigger notices the ships that sail into it (on the layer
	/// raycasts ignore, so aiming passes through), moved by its kinematic body, and a renderer to
	/// colour.
	/// </summary>

	static GameObject Flag (string name)
	{
		GameObject go = new GameObject(name);
		go.layer = 2;
		go.AddComponent<TNObject>();
		go.AddComponent<MeshRenderer>();
		go.AddComponent<Rigidbody>().isKinematic = true;
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.radius = 2f;
		col.isTrigger = true;
		return go;
	}
}
