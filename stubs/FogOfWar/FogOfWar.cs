// Stand-in for the fog-of-war add-on (absent): there is no fog, so everything is visible and explored.

using UnityEngine;

/// <summary>
/// The fog-of-war grid: everything visible and explored.
/// </summary>

public class FOWSystem : MonoBehaviour
{
	/// <summary>
	/// Whether the fog may be built for the zone (set by the game, read by nothing here).
	/// </summary>

	static public bool readyToCreate = false;

	/// <summary>
	/// Whether the position is in sight: always.
	/// </summary>

	static public bool IsVisible (Vector3 pos) { return true; }

	/// <summary>
	/// Whether the position was ever seen: always.
	/// </summary>

	static public bool IsExplored (Vector3 pos) { return true; }
}

/// <summary>
/// The camera effect drawing the fog (nothing to draw).
/// </summary>

public class FOWImageEffect : MonoBehaviour { }

/// <summary>
/// Hides the object's renderers inside the fog: never hidden.
/// </summary>

public class FOWRenderers : MonoBehaviour
{
	/// <summary>
	/// Whether the object is out of the fog: always.
	/// </summary>

	public bool isVisible { get { return true; } }
}
