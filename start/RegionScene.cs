using UnityEngine;

/// <summary>
/// The scene of a region's level, "3. Procedural".
/// </summary>

static public class RegionScene
{
	/// <summary>
	/// Creates the scene's objects and links their fields.
	/// </summary>

	static public void Build ()
	{
	}

	/// <summary>
	/// Registers the prefabs this scene instantiates.
	/// </summary>

	static public void RegisterPrefabs ()
	{
	}
}
