using UnityEngine;

/// <summary>
/// Pathfinding queries are used to define what kind of a path you want to get.
/// Handy for picking a set of targets for a group of selected units for example.
/// </summary>

public class PFQuery
{
	public delegate void OnStartCallback (bool isActive);
	public delegate void OnPathCallback (PFQuery query);

	/// <summary>
	/// Start of the path.
	/// </summary>

	public Vector3 start;

	/// <summary>
	/// End of the path.
	/// </summary>

	public Vector3 end;

	/// <summary>
	/// Called by the Pathfinding query when the pathfinding system begins looking for the path.
	/// </summary>

	public OnStartCallback onStart = null;

	/// <summary>
	/// Called by the Pathfinding query when it's path calculation has ended.
	/// It will return null if no path can reach the target, or de-activated.
	/// It may return a path if the end point can be reached.
	/// </summary>

	public OnPathCallback callback = null;

	/// <summary>
	/// Whether the query's target can be reached. Only works when the 'ignoreObstacles' property is 'false'.
	/// </summary>

	public bool canReachTarget = false;

	/// <summary>
	/// Whether the height checks will be done in simple (undifferentiated ground level) mode, or using axis-aligned bounding boxes.
	/// In simple mode, the ground is always at 0 and any height limits are then measured from there rather than ground-height.
	/// </summary>

	public bool simpleHeightCheck = false;

	/// <summary>
	/// Whether the search should consider walkable areas to be reachable if something came close to blocking them.
	/// </summary>

	public bool reachableCheck = false;

	/// <summary>
	/// Lower height limit, for detecting ground level changes.
	/// </summary>

	public float minHeight = float.MinValue;

	/// <summary>
	/// Upper height limit, for detecting ground level changes.
	/// </summary>

	public float maxHeight = float.MaxValue;

	/// <summary>
	/// Whether the pathfinding routine will not be bothered by obstacles.
	/// </summary>

	public bool ignoreObstacles = false;

	Vector2 mOffset = Vector2.zero;
	int mSpacing = 1;
	Vector3 mPosOffset = Vector3.zero;
	/// <summary>
	/// Nodes are stored from end to start; GetNode and GetClosestIndex reverse indices to match.
	/// </summary>
	BetterList<PFNode> mPath = new BetterList<PFNode>();

	/// <summary>
	/// Default constructor.
	/// </summary>

	public PFQuery ()
	{
	}

	/// <summary>
	/// Specify the grid parameters.
	/// </summary>

	public PFQuery (Vector2 offset, int spacing, Vector3 posOffset)
	{
		mOffset = offset;
		mSpacing = spacing;
		mPosOffset = posOffset;
	}

	/// <summary>
	/// Number of nodes that make up the path.
	/// </summary>

	public int nodeCount { get { return mPath.size; } }

	/// <summary>
	/// Remove all nodes.
	/// </summary>

	public void Clear ()
	{
		mPath.Clear();
		canReachTarget = false;
	}

	/// <summary>
	/// Manually add a new node to the path.
	/// </summary>

	public bool AddNode (PFNode node)
	{
		// Duplicates are rejected and return false. Contains is a linear scan.
		if (mPath.Contains(node)) return false;
		mPath.Add(node);
		return true;
	}

	/// <summary>
	/// Get a specific node.
	/// </summary>

	public PFNode GetNode (int index)
	{
		if (mPath.size == 0) return null;
		// An out-of-range index returns the first or last node instead of failing.
		index = Mathf.Clamp(index, 0, mPath.size - 1);

		// Nodes are added in reverse order, but must be returned in correct order
		return mPath.buffer[mPath.size - index - 1];
	}

	/// <summary>
	/// Get the index of the closest node.
	/// </summary>

	public int GetClosestIndex (Vector3 pos)
	{
		// World to grid coordinates. Example: x 10, posOffset 2, offset 4, spacing 2 gives (10 - 2
		// + 4) / 2 = 6.
		int xs = Mathf.RoundToInt((pos.x - mPosOffset.x + mOffset.x) / mSpacing);
		int ys = Mathf.RoundToInt((pos.z - mPosOffset.z + mOffset.y) / mSpacing);

		// On an empty path index stays -1 and the result is 0, for which GetNode returns null.
		int index = -1;
		int dist = int.MaxValue;

		for (int i = 0; i < mPath.size; ++i)
		{
			PFNode node = mPath.buffer[i];
			int val = node.SqrDistance(xs, ys);

			// Strict comparison keeps the first minimum in buffer order, the later node along the
			// path.
			if (val < dist)
			{
				dist = val;
				index = i;
			}
		}

		// In reverse order
		return mPath.size - index - 1;
	}
}
