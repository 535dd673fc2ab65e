using UnityEngine;

/// <summary>
/// Registers the scenes the game loads, in build order ("Menu" is level 0), and the prefabs it
/// instantiates.
/// </summary>

static public class Scenes
{
	static bool mRegistered = false;

	/// <summary>
	/// Registers every scene and prefab builder (once).
	/// </summary>

	static public void Register ()
	{
		if (mRegistered) return;
		mRegistered = true;

		// The project's layer collision matrix: cannonballs and barrels pass through each other
		Physics.IgnoreLayerCollision(10, 10);
		Engine.RegisterScene("Menu", MenuScene.Build);
		Engine.RegisterScene("2. WorldGen", WorldGenScene.Build);
		Engine.RegisterScene("3. Procedural", RegionScene.Build);
		MenuScene.RegisterPrefabs();
		WorldGenScene.RegisterPrefabs();
		RegionScene.RegisterPrefabs();
	}
}
