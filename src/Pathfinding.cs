using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Grid pathfinder. Generate lays one PFNode every 'spacing' world units over 'size' (centred on this object)
/// and gives each the terrain heights under it, and marks the nodes that open sea links to 'startingPos'.
/// SetGrid makes a plain grid from a map of open cells instead. Queries run A* over the nodes, avoiding nodes
/// outside their height limits and nodes that PFObstacles stand on, and hand the path to their callback.
/// </summary>

public class Pathfinding : MonoBehaviour
{
	struct Request
	{
		public PFQuery query;
		public bool thorough;
	}

	/// <summary>
	/// The pathfinding grid of the region, used by the whole game.
	/// </summary>

	static public Pathfinding instance;

	/// <summary>
	/// Size of the area covered by the grid, in world units.
	/// </summary>

	public Vector2 size = new Vector2(256f, 256f);

	/// <summary>
	/// Distance between two neighbouring nodes, in world units.
	/// </summary>

	public int spacing = 2;

	/// <summary>
	/// Where the open sea starts: nodes linked to it by water are the reachable ones.
	/// </summary>

	public Vector3 startingPos = Vector3.zero;

	/// <summary>
	/// Nodes whose ground rises above this height are not part of the reachable sea.
	/// </summary>

	public float reachableMaxHeight = -0.7f;

	/// <summary>
	/// Whether paths may move diagonally (eight neighbours instead of four).
	/// </summary>

	public bool diagonalMovement = true;

	// Cost of a straight and a diagonal step
	const int straightCost = 10;
	const int diagonalCost = 14;

	// Node expansions a query that isn't thorough may use
	const int maxIterations = 4000;

	[System.NonSerialized] bool mGlobal = true;
	[System.NonSerialized] bool mValid = false;
	[System.NonSerialized] bool mFromTerrain = false;
	[System.NonSerialized] PFNode[] mNodes;
	[System.NonSerialized] int mWidth = 0;
	[System.NonSerialized] int mHeight = 0;
	[System.NonSerialized] int mSpacing = 1;
	[System.NonSerialized] Vector2 mOffset = Vector2.zero;
	[System.NonSerialized] Vector3 mPosOffset = Vector3.zero;
	[System.NonSerialized] List<PFQuery> mPool = new List<PFQuery>();
	[System.NonSerialized] List<Request> mPending = new List<Request>();
	[System.NonSerialized] List<PFNode> mTouched = new List<PFNode>();
	[System.NonSerialized] PriorityQueue<PFNode, long> mOpen = new PriorityQueue<PFNode, long>();

	/// <summary>
	/// Whether this grid is the one 'instance' points to. A temporary grid (such as the world map's) turns it off.
	/// </summary>

	public bool globalPathfinding
	{
		get
		{
			return mGlobal;
		}
		set
		{
			mGlobal = value;
			if (!value && instance == this) instance = null;
			else if (value && instance == null) instance = this;
		}
	}

	/// <summary>
	/// Whether the grid is built and up to date with the terrain.
	/// </summary>

	public bool isValid { get { return mValid; } }

	void Awake () { if (mGlobal && instance == null) instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Rebuild the grid after the terrain changed, then run the waiting queries.
	/// </summary>

	void Update ()
	{
		if (!mValid && mFromTerrain) Generate(false);
		if (mPending.Count == 0) return;

		Request[] list;

		lock (mPending)
		{
			list = mPending.ToArray();
			mPending.Clear();
		}

		for (int i = 0; i < list.Length; ++i)
		{
			Request r = list[i];
			Run(r.query, GetClosestNode(r.query.start), GetClosestNode(r.query.end), r.thorough);
		}
	}

	/// <summary>
	/// Build the grid over the terrain. 'rebuild' makes new nodes; otherwise nodes of a grid of the same
	/// dimensions are kept (with the obstacles standing on them) and only their heights are read again.
	/// </summary>

	public void Generate (bool rebuild)
	{
		int sp = Mathf.Max(1, spacing);
		int w = Mathf.RoundToInt(size.x / sp) + 1;
		int h = Mathf.RoundToInt(size.y / sp) + 1;
		Vector2 offset = size * 0.5f;
		Vector3 posOffset = transform.position;

		if (rebuild || mNodes == null || !mFromTerrain || w != mWidth || h != mHeight || sp != mSpacing ||
			offset != mOffset || posOffset != mPosOffset)
		{
			CreateNodes(w, h, sp, offset, posOffset);
		}

		mFromTerrain = true;
		float half = sp * 0.5f;

		for (int i = 0; i < mNodes.Length; ++i)
		{
			PFNode node = mNodes[i];
			node.Reset();
			Vector3 pos = new Vector3(node.x * sp - offset.x + posOffset.x, 0f, node.y * sp - offset.y + posOffset.z);
			pos.y = GameTools.SampleHeight(pos);
			node.pos = pos;
			node.minHeight = pos.y;
			node.maxHeight = pos.y;

			// The highest and lowest ground of the node's cell
			for (int dy = -1; dy <= 1; ++dy)
			{
				for (int dx = -1; dx <= 1; ++dx)
				{
					if (dx == 0 && dy == 0) continue;
					float y = GameTools.SampleHeight(new Vector3(pos.x + dx * half, 0f, pos.z + dy * half));
					if (y < node.minHeight) node.minHeight = y;
					if (y > node.maxHeight) node.maxHeight = y;
				}
			}
			node.isValid = true;
			node.isReachable = false;
		}

		// Flood the sea from the starting position
		PFNode start = FindClosest(startingPos, float.MinValue, reachableMaxHeight, false, false, true, true);

		if (start != null)
		{
			Queue<PFNode> open = new Queue<PFNode>();
			start.isReachable = true;
			open.Enqueue(start);

			while (open.Count > 0)
			{
				PFNode node = open.Dequeue();

				for (int dy = -1; dy <= 1; ++dy)
				{
					for (int dx = -1; dx <= 1; ++dx)
					{
						if (dx == 0 && dy == 0) continue;
						if (!diagonalMovement && dx != 0 && dy != 0) continue;
						PFNode n = GetNode(node.x + dx, node.y + dy);
						if (n == null || n.isReachable) continue;
						if (!n.IsWithinHeightRange(float.MinValue, reachableMaxHeight, false)) continue;
						n.isReachable = true;
						open.Enqueue(n);
					}
				}
			}
		}
		mValid = true;
	}

	/// <summary>
	/// Make a plain grid (one world unit per node, heights at zero) where grid[x, y] tells whether the cell is open.
	/// </summary>

	public void SetGrid (bool[,] grid)
	{
		int w = grid.GetLength(0);
		int h = grid.GetLength(1);
		CreateNodes(w, h, 1, Vector2.zero, Vector3.zero);
		mFromTerrain = false;

		for (int i = 0; i < mNodes.Length; ++i)
		{
			PFNode node = mNodes[i];
			node.pos = new Vector3(node.x, 0f, node.y);
			node.minHeight = 0f;
			node.maxHeight = 0f;
			node.isValid = grid[node.x, node.y];
			node.isReachable = true;
		}
		mValid = true;
	}

	/// <summary>
	/// Mark the grid as out of date: it is built again before the next queries run.
	/// </summary>

	public void Invalidate () { mValid = false; }

	/// <summary>
	/// Make a new set of nodes. Queries kept for reuse carry the old grid's layout, so they are dropped.
	/// </summary>

	void CreateNodes (int w, int h, int sp, Vector2 offset, Vector3 posOffset)
	{
		mWidth = w;
		mHeight = h;
		mSpacing = sp;
		mOffset = offset;
		mPosOffset = posOffset;
		mNodes = new PFNode[w * h];

		for (int y = 0; y < h; ++y)
			for (int x = 0; x < w; ++x)
				mNodes[x + y * w] = new PFNode(x, y);

		lock (mPool) mPool.Clear();
	}

	/// <summary>
	/// Node at the specified grid coordinates, or null outside the grid.
	/// </summary>

	public PFNode GetNode (int x, int y)
	{
		if (mNodes == null || x < 0 || y < 0 || x >= mWidth || y >= mHeight) return null;
		return mNodes[x + y * mWidth];
	}

	/// <summary>
	/// Node closest to the specified world position (x, z); positions past the edge get the edge's node.
	/// </summary>

	public PFNode GetClosestNode (float x, float z)
	{
		if (mNodes == null) return null;
		int ix = Mathf.Clamp(Mathf.RoundToInt((x - mPosOffset.x + mOffset.x) / mSpacing), 0, mWidth - 1);
		int iy = Mathf.Clamp(Mathf.RoundToInt((z - mPosOffset.z + mOffset.y) / mSpacing), 0, mHeight - 1);
		return mNodes[ix + iy * mWidth];
	}

	/// <summary>
	/// Node closest to the specified world position.
	/// </summary>

	public PFNode GetClosestNode (Vector3 pos) { return GetClosestNode(pos.x, pos.z); }

	/// <summary>
	/// Closest valid node to the position within the height limits (see PFNode.IsWithinHeightRange),
	/// optionally only among the reachable ones and ignoring obstacles. Null if there is none.
	/// </summary>

	public PFNode FindClosestValidNode (Vector3 pos, float minHeight, float maxHeight, bool simpleHeightCheck,
		bool mustBeReachable = false, bool ignoreObstacles = false)
	{
		return FindClosest(pos, minHeight, maxHeight, simpleHeightCheck, mustBeReachable, ignoreObstacles, true);
	}

	/// <summary>
	/// Same as FindClosestValidNode, but the nodes marked invalid (closed cells of a SetGrid map) count as well.
	/// </summary>

	public PFNode FindClosestPassableNode (Vector3 pos, float minHeight, float maxHeight, bool simpleHeightCheck,
		bool mustBeReachable, bool ignoreObstacles)
	{
		return FindClosest(pos, minHeight, maxHeight, simpleHeightCheck, mustBeReachable, ignoreObstacles, false);
	}

	/// <summary>
	/// Search rings of nodes around the closest node, widening until no node further out can be closer
	/// than the best match found.
	/// </summary>

	PFNode FindClosest (Vector3 pos, float minHeight, float maxHeight, bool simple, bool mustBeReachable,
		bool ignoreObstacles, bool validOnly)
	{
		PFNode center = GetClosestNode(pos.x, pos.z);
		if (center == null) return null;

		PFNode best = null;
		int bestDist = int.MaxValue;
		int rings = Mathf.Max(mWidth, mHeight);

		for (int r = 0; r < rings; ++r)
		{
			// Nodes of ring r are at least r steps away
			if (bestDist <= r * r) break;

			for (int y = center.y - r; y <= center.y + r; ++y)
			{
				// Whole rows at the top and bottom of the ring, only the two ends in between
				int step = (r == 0 || y == center.y - r || y == center.y + r) ? 1 : r + r;

				for (int x = center.x - r; x <= center.x + r; x += step)
				{
					PFNode n = GetNode(x, y);
					if (n == null) continue;
					if (validOnly && !n.isValid) continue;
					if (mustBeReachable && !n.isReachable) continue;
					if (!ignoreObstacles && n.blockers > 0) continue;
					if (!n.IsWithinHeightRange(minHeight, maxHeight, simple)) continue;

					int d = center.SqrDistance(n);

					if (d < bestDist)
					{
						bestDist = d;
						best = n;
					}
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Estimated cost between two grid points with diagonal moves (10 a straight step, 14 a diagonal one).
	/// Never above the real cost, so paths stay the shortest.
	/// </summary>

	static public int GetEstimate (int x0, int y0, int x1, int y1)
	{
		int dx = Mathf.Abs(x1 - x0);
		int dy = Mathf.Abs(y1 - y0);
		return (dx < dy) ? diagonalCost * dx + straightCost * (dy - dx) : diagonalCost * dy + straightCost * (dx - dy);
	}

	/// <summary>
	/// Estimate counting straight steps only (10 each): exact on an open grid without diagonal moves,
	/// above the real cost when diagonal moves are allowed.
	/// </summary>

	public int GetOverestimate (int x0, int y0, int x1, int y1)
	{
		return straightCost * (Mathf.Abs(x1 - x0) + Mathf.Abs(y1 - y0));
	}

	/// <summary>
	/// Get a query ready for this grid: reused when one was recycled.
	/// </summary>

	PFQuery GetQuery ()
	{
		PFQuery q = null;

		lock (mPool)
		{
			if (mPool.Count > 0)
			{
				q = mPool[mPool.Count - 1];
				mPool.RemoveAt(mPool.Count - 1);
			}
		}

		if (q == null) q = new PFQuery(mOffset, mSpacing, mPosOffset);
		q.Clear();
		q.simpleHeightCheck = false;
		q.reachableCheck = false;
		q.ignoreObstacles = false;
		return q;
	}

	/// <summary>
	/// Ask for a path between two world positions, walking only on nodes whose ground lies within the
	/// height limits. The search runs on the next update: onStart(true) before it, onStart(false) after it,
	/// then the callback gets the query. A query that isn't thorough stops after a limited number of steps.
	/// When the end cannot be reached, the path leads to the closest node found and 'end' is moved there.
	/// </summary>

	public PFQuery CreateQuery (Vector3 start, Vector3 end, float minHeight, float maxHeight,
		PFQuery.OnStartCallback onStart, PFQuery.OnPathCallback callback, bool thorough)
	{
		PFQuery q = GetQuery();
		q.start = start;
		q.end = end;
		q.minHeight = minHeight;
		q.maxHeight = maxHeight;
		q.onStart = onStart;
		q.callback = callback;

		Request r = new Request();
		r.query = q;
		r.thorough = thorough;
		lock (mPending) mPending.Add(r);
		return q;
	}

	/// <summary>
	/// Find a path between two grid points right away, with no height limits. The callback, if any, is called too.
	/// </summary>

	public PFQuery ExecuteQuery (int x0, int y0, int x1, int y1,
		PFQuery.OnStartCallback onStart, PFQuery.OnPathCallback callback, bool thorough)
	{
		PFQuery q = GetQuery();
		PFNode start = GetNode(x0, y0);
		PFNode end = GetNode(x1, y1);
		q.start = (start != null) ? start.pos : Vector3.zero;
		q.end = (end != null) ? end.pos : Vector3.zero;
		q.minHeight = float.MinValue;
		q.maxHeight = float.MaxValue;
		q.onStart = onStart;
		q.callback = callback;
		Run(q, start, end, thorough);
		return q;
	}

	/// <summary>
	/// Give a query back for reuse once its path is no longer needed.
	/// </summary>

	public void RecycleQuery (PFQuery query)
	{
		if (query == null) return;
		query.Clear();
		query.onStart = null;
		query.callback = null;

		lock (mPool)
		{
			if (!mPool.Contains(query)) mPool.Add(query);
		}
	}

	/// <summary>
	/// Recycle a query that may still be waiting for its search: the search is dropped first.
	/// </summary>

	public void RecycleQueryThreadSafe (PFQuery query)
	{
		if (query == null) return;

		lock (mPending)
		{
			for (int i = mPending.Count; i > 0; )
				if (mPending[--i].query == query) mPending.RemoveAt(i);
		}
		RecycleQuery(query);
	}

	/// <summary>
	/// Whether the query may walk over this node.
	/// </summary>

	static bool CanPass (PFQuery q, PFNode n)
	{
		if (!n.isValid) return false;
		if (!q.ignoreObstacles && n.blockers > 0) return false;
		if (q.reachableCheck && !n.isReachable) return false;
		return n.IsWithinHeightRange(q.minHeight, q.maxHeight, q.simpleHeightCheck);
	}

	/// <summary>
	/// Run the A* search for the query and fill its path (stored from the end back to the start).
	/// </summary>

	void Run (PFQuery q, PFNode start, PFNode end, bool thorough)
	{
		if (q.onStart != null) q.onStart(true);
		q.Clear();

		if (start != null && end != null)
		{
			PFNode closest = start;
			bool reached = false;
			int iterations = 0;

			start.cost = 0;
			start.estimate = Estimate(start, end);
			start.total = start.estimate;
			start.isActive = true;
			start.isOpen = true;
			mTouched.Add(start);
			mOpen.Enqueue(start, Priority(start));

			PFNode node;
			long priority;

			while (mOpen.TryDequeue(out node, out priority))
			{
				// Skip entries left behind by a cheaper way to the same node
				if (!node.isOpen || priority != Priority(node)) continue;
				node.isOpen = false;

				if (node == end)
				{
					closest = node;
					reached = true;
					break;
				}

				if (node.estimate < closest.estimate || (node.estimate == closest.estimate && node.cost < closest.cost))
					closest = node;

				if (!thorough && ++iterations > maxIterations) break;

				for (int dy = -1; dy <= 1; ++dy)
				{
					for (int dx = -1; dx <= 1; ++dx)
					{
						if (dx == 0 && dy == 0) continue;
						bool diagonal = (dx != 0 && dy != 0);
						if (diagonal && !diagonalMovement) continue;

						PFNode n = GetNode(node.x + dx, node.y + dy);
						if (n == null || (n.isActive && !n.isOpen)) continue;
						if (!CanPass(q, n)) continue;

						// No cutting corners past blocked nodes
						if (diagonal)
						{
							PFNode a = GetNode(node.x + dx, node.y);
							PFNode b = GetNode(node.x, node.y + dy);
							if (a == null || b == null || !CanPass(q, a) || !CanPass(q, b)) continue;
						}

						int cost = node.cost + (diagonal ? diagonalCost : straightCost);

						if (n.isActive)
						{
							if (cost >= n.cost) continue;
						}
						else
						{
							n.isActive = true;
							n.estimate = Estimate(n, end);
							mTouched.Add(n);
						}

						n.cost = cost;
						n.total = cost + n.estimate;
						n.previous = node;
						n.isOpen = true;
						mOpen.Enqueue(n, Priority(n));
					}
				}
			}

			for (PFNode n = closest; n != null; n = n.previous) q.AddNode(n);
			q.canReachTarget = reached;

			if (!reached)
			{
				Vector3 pos = closest.pos;
				pos.y = q.end.y;
				q.end = pos;
			}

			mOpen.Clear();
			for (int i = 0; i < mTouched.Count; ++i) mTouched[i].Reset();
			mTouched.Clear();
		}

		if (q.onStart != null) q.onStart(false);
		if (q.callback != null) q.callback(q);
	}

	/// <summary>
	/// Heuristic of the search: the diagonal estimate, or the straight one when diagonal moves are off.
	/// </summary>

	int Estimate (PFNode a, PFNode b)
	{
		return diagonalMovement ? GetEstimate(a.x, a.y, b.x, b.y) : GetOverestimate(a.x, a.y, b.x, b.y);
	}

	/// <summary>
	/// Lowest total first; among equal totals, the node closest to the end.
	/// </summary>

	static long Priority (PFNode n) { return ((long)n.total << 32) | (uint)n.estimate; }
}
