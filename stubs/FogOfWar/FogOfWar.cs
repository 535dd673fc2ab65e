// Stand-in for the fog-of-war add-on (absent): nothing is drawn; the explored area is kept as a set
// of grid cells the player's ships have revealed (the start reveals around the player's ship), so
// places not yet seen answer unexplored; everything is in sight.

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fog-of-war grid: the cells the player has explored in the current zone.
/// </summary>

public class FOWSystem : MonoBehaviour
{
	const float mCell = 8f;
	static HashSet<long> mExplored = new HashSet<long>();
	static bool mReady = false;

	/// <summary>
	/// Whether the fog may be built for the zone (set by the game); a new zone's fog starts unexplored.
	/// </summary>

	static public bool readyToCreate { get { return mReady; } set { if (!value) mExplored.Clear(); mReady = value; } }

	/// <summary>
	/// Whether the position is in sight: always.
	/// </summary>

	static public bool IsVisible (Vector3 pos) { return true; }

	/// <summary>
	/// Whether the position was ever revealed.
	/// </summary>

	static public bool IsExplored (Vector3 pos) { return mExplored.Contains(Key(Mathf.FloorToInt(pos.x / mCell), Mathf.FloorToInt(pos.z / mCell))); }

	/// <summary>
	/// Reveals the cells within the radius of the position (as the add-on's revealers do).
	/// </summary>

	static public void Reveal (Vector3 pos, float radius)
	{
		int r = Mathf.CeilToInt(radius / mCell);
		int cx = Mathf.FloorToInt(pos.x / mCell), cz = Mathf.FloorToInt(pos.z / mCell);

		for (int x = cx - r; x <= cx + r; ++x)
		{
			for (int z = cz - r; z <= cz + r; ++z)
			{
				Vector3 c = new Vector3((x + 0.5f) * mCell, pos.y, (z + 0.5f) * mCell);
				if ((c - pos).sqrMagnitude <= radius * radius) mExplored.Add(Key(x, z));
			}
		}
	}

	static long Key (int x, int z) { return ((long)x << 32) | (uint)z; }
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
