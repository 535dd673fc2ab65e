using UnityEngine;

/// <summary>
/// The scene of the world channel's level, "2. WorldGen".
/// </summary>

static public class WorldGenScene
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
