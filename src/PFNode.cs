using UnityEngine;

/// <summary>
/// This class is used by the Pathfinding class to store nodes in an easily retrievable manner.
/// </summary>

public class PFNode
{
	public Vector3 pos;
	public int x, y;
	public int blockers;
	/// <summary>
	/// With these inverted defaults, a node whose heights were never set passes both limit checks
	/// below.
	/// </summary>
	public float minHeight = float.MaxValue;
	public float maxHeight = float.MinValue;

	public int cost;
	public int estimate;
	public int total;

	public bool isValid = false;
	public bool isActive = false;
	public bool isOpen = false;
	public bool isReachable = true;

	public PFNode previous;

	public PFNode (int xx, int yy) { x = xx; y = yy; }

	/// <summary>
	/// Returns whether this node is within the specified height range. Can ignore the maximum.
	/// </summary>

	public bool IsWithinHeightRange (float min, float max, bool simple)
	{
		// Simple check
		if (simple) return (pos.y > min && pos.y < max);

		// float.MinValue and float.MaxValue mean "no limit", so either bound can be skipped on its
		// own.
		if (min != float.MinValue)
		{
			if (minHeight < min) return false;
		}

		if (max != float.MaxValue)
		{
			if (maxHeight > max) return false;
		}
		return true;
	}

	/// <summary>
	/// Reset all of the values here.
	/// </summary>

	public void Reset ()
	{
		// Only search state is cleared; position, blockers, heights and validity are kept.
		cost = estimate = total = 0;
		isActive = false;
		isOpen = false;
		previous = null;
	}

	/// <summary>
	/// Squared grid distance is used instead of the real distance,
	/// avoiding the need for a slow sqrt for every node.
	/// </summary>

	public int SqrDistance (PFNode n) { int dx = n.x - x; int dy = n.y - y; return dx * dx + dy * dy; }
	/// <summary>
	/// Example: from (2,3) to (5,7) gives 3*3 + 4*4 = 25.
	/// </summary>
	public int SqrDistance (int nx, int ny) { int dx = nx - x; int dy = ny - y; return dx * dx + dy * dy; }
}
