using UnityEngine;
using TNet;

/// <summary>
/// Script that spawns towns semi-randomly based on pathfinding information.
/// </summary>

public class ProceduralTowns : MonoBehaviour
{
	/// <summary>
	/// Script's instance.
	/// </summary>

	static public ProceduralTowns instance;

	/// <summary>
	/// Potential town location: its position, facing angle, closest sea node and building spots.
	/// </summary>

	public class TownSpot
	{
		public Vector3 pos;
		public float angle;
		public PFNode seaNode;
		public List<Vector3> spots = new List<Vector3>();
	}

	/// <summary>
	/// Whether the town spot's list needs to be rebuilt.
	/// </summary>

	bool mRebuild = false;

	// List of town spots.
	public List<TownSpot> spots = new List<TownSpot>();

	// List of nodes to open
	List<int> mOpen = new List<int>();

	// List of checked nodes, in order they were checked.
	List<int> mClosed = new List<int>();

	/// <summary>
	/// Layers that make a spot invalid if they overlap it.
	/// </summary>

	public LayerMask sphereCheckLayers = (LayerMask)1;

	/// <summary>
	/// The path to the designated climate's prefab.
	/// </summary>

	public string prefabName
	{
		get
		{
			switch (GameWorld.regionalClimate)
			{
				case ZoneData.Climate.Arctic:
					return "Towns/Nordic";
				case ZoneData.Climate.Boreal:
					return "Towns/Nordic";
				case ZoneData.Climate.Subarctic:
					return "Towns/European";
				case ZoneData.Climate.Maritime:
					// Maritime and Subtropical also depend on the region's x coordinate, and fall
					// back to the second style when there is no region.
					return (GameWorld.region != null && GameWorld.region.x > 5) ? "Towns/Asian" : "Towns/European";
				case ZoneData.Climate.Mediterranean:
					return "Towns/Asian";
				case ZoneData.Climate.Subtropical:
					return (GameWorld.region != null && GameWorld.region.x < 3) ? "Towns/Asian" : "Towns/Tropical";
				case ZoneData.Climate.Monsoon:
					return "Towns/Tropical";
				case ZoneData.Climate.Savanna:
					return "Towns/Middle Eastern";
				case ZoneData.Climate.Arid:
					return "Towns/Middle Eastern";
			}
			// Any unlisted climate falls back to the European style.
			return "Towns/European";
		}
	}

	/// <summary>
	/// Script's initialization.
	/// </summary>

	void Awake ()
	{
		instance = this;
		ZoneCreator.onTerrainModified += InvalidateSpots;
	}

	/// <summary>
	/// Stop listening to terrain changes.
	/// </summary>

	void OnDestroy ()
	{
		ZoneCreator.onTerrainModified -= InvalidateSpots;
		instance = null;
	}

	/// <summary>
	/// Mark the town spots for rebuilding and invalidate the spots of existing towns.
	/// </summary>

	static public void InvalidateSpots ()
	{
		// Rebuilding is lazy; the next PlaceRandomTowns or FindClosest call redoes DetermineSpots.
		if (instance != null) instance.mRebuild = true;
		
		if (GameTown.list.size > 0)
		{
			for (int i = 0; i < GameTown.list.size; ++i)
				GameTown.list[i].InvalidateSpots();
		}
	}

	/// <summary>
	/// Determine all towns spots based on the pathfinding grid.
	/// </summary>

	[ContextMenu("Determine Spots")]
	public void DetermineSpots ()
	{
		mRebuild = false;
		spots.Clear();
		if (!Pathfinding.instance.isValid)
		{
			Pathfinding.instance.Generate(false);
		}

		Vector3 trans = Pathfinding.instance.transform.position;
		// Aligns the gizmo area with the pathfinding grid origin.
		transform.position = trans;

		int terrainSize = ZoneCreator.terrainSize;
		int terrainSize2 = ZoneCreator.terrainSize;

		PFNode min = Pathfinding.instance.GetClosestNode(trans.x - terrainSize * 0.5f, trans.z - terrainSize2 * 0.5f);
		PFNode max = Pathfinding.instance.GetClosestNode(trans.x + terrainSize * 0.5f, trans.z + terrainSize2 * 0.5f);

		int xMax = max.x;

		// Max bounds are exclusive, so the last row and column are never scanned.
		for (int y = min.y; y < max.y; ++y)
		{
			for (int x = min.x; x < xMax; ++x)
			{
				PFNode temp = Pathfinding.instance.GetNode(x, y);
				if (!GameTown.IsCloseToTown(temp.pos)) AddSpot(temp);
			}
		}
	}

	/// <summary>
	/// Add the specified node to open and closed lists.
	/// </summary>

	void AddSpot (PFNode node)
	{
		// The centre node must lie between 0.1 and 1.5 height with nothing overlapping; any
		// non-zero result rejects it.
		if (CheckSpot(node.x, node.y, 0.1f, 1.5f) != 0) return;
		int left = CheckSpot(node.x - 1, node.y, 0.1f, 2.5f);
		int right = CheckSpot(node.x + 1, node.y, 0.1f, 2.5f);
		int down = CheckSpot(node.x, node.y - 1, 0.1f, 2.5f);
		int up = CheckSpot(node.x, node.y + 1, 0.1f, 2.5f);
		// A neighbour above 2.5 or off the grid (result 1) rejects the spot, while one too low or
		// blocked (-1) is only left out of the search.
		if (left > 0 || down > 0 || up > 0 || right > 0) return;

		// The spot must have reachable sea within an estimate of 24, or a town there could not be
		// reached by ship.
		PFNode sea = Pathfinding.instance.FindClosestPassableNode(node.pos, float.MinValue, -1.0f, true, false, true);
		if (sea == null || sea == node || !sea.isReachable) return;
		if (Pathfinding.GetEstimate(node.x, node.y, sea.x, sea.y) > 24) return;

		// Node coordinates are packed as (y << 16) | x, so both must fit in 16 bits; the seed node
		// is stored first and is later skipped when building spots.
		mClosed.Add((node.y << 16) | node.x);

		if (left == 0) mOpen.Add((node.x - 1) | (node.y << 16));
		if (right == 0) mOpen.Add((node.x + 1) | (node.y << 16));
		if (down == 0) mOpen.Add(node.x | ((node.y - 1) << 16));
		if (up == 0) mOpen.Add(node.x | ((node.y + 1) << 16));

		// Breadth-first growth over the open list, capped at 1000 steps and stopped once 11 nodes
		// are closed, the seed plus up to 10 building spots.
		for (int i = 0; i < 1000; ++i)
		{
			if (mOpen.size <= 0) break;
			int index = mOpen[0];
			mOpen.RemoveAt(0);
			mClosed.Add(index);
			AddNeighbors(index, 0.1f, 2.5f);
			if (mClosed.size >= 11) break;
		}

		// At least 4 spots should be found
		if (mClosed.size > 3)
		{
			TownSpot sp = new TownSpot();
			sp.seaNode = sea;
			sp.pos = node.pos;
			sp.pos.y = 0;

			Vector3 dir = sea.pos - node.pos;
			dir.y = 0;
			dir.Normalize();
			// The town faces its sea node; y is flattened so the angle is a pure yaw.
			sp.angle = Quaternion.LookRotation(dir).eulerAngles.y;

			for (int i = 1; i < mClosed.size; ++i)
			{
				int val = mClosed[i];
				int x = val & 0xFFFF;
				int y = (val >> 16) & 0xFFFF;
				PFNode n = Pathfinding.instance.GetNode(x, y);
				Vector3 pos = n.pos;
				sp.spots.Add(pos);
			}
			spots.Add(sp);
		}

		// Both lists are shared between calls and must be emptied before the next node is tried.
		mClosed.Clear();
		mOpen.Clear();
	}

	/// <summary>
	/// Add valid neighbors to the open list.
	/// </summary>

	void AddNeighbors (int index, float minHeight, float maxHeight)
	{
		int x = index & 0xFFFF;
		int y = (index >> 16) & 0xFFFF;

		AddNode(x - 1, y, minHeight, maxHeight);
		AddNode(x + 1, y, minHeight, maxHeight);
		AddNode(x, y - 1, minHeight, maxHeight);
		AddNode(x, y + 1, minHeight, maxHeight);
	}

	/// <summary>
	/// Add the specified spot to open or closed lists, marking it as checked.
	/// </summary>

	void AddNode (int x, int y, float minHeight, float maxHeight)
	{
		int index = x | (y << 16);
		// The open and closed checks keep a node from being queued twice; Contains is linear,
		// which stays cheap because the search is capped at 11 closed nodes.
		if (mOpen.Contains(index)) return;
		if (mClosed.Contains(index)) return;

		// If the spot is valid, add it to the open list
		if (CheckSpot(x, y, minHeight, maxHeight) == 0) mOpen.Add(index);
	}

	/// <summary>
	/// Check the specified pathfinding spot.
	/// </summary>

	int CheckSpot (int x, int y, float minHeight, float maxHeight)
	{
		// Returns 0 for a usable node, 1 for missing or too high (which rejects a spot), and -1
		// for too low, blocked by a layer overlap, or within 6 units of a building.
		PFNode node = Pathfinding.instance.GetNode(x, y);
		if (node == null) return 1;

		if (node.pos.y < minHeight) return -1;
		if (node.pos.y > maxHeight) return 1;

		if (Physics.CheckSphere(node.pos, 1.0f, sphereCheckLayers)) return -1;
		
		// The node's flattened world position is compared against world building positions here.
		Vector3 trans = new Vector3(node.pos.x, 0f, node.pos.z);

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			Vector3 pos = GameBuilding.list[i].position;
			pos.y = 0f;
			float dist = (trans - pos).sqrMagnitude;
			if (dist < 36f) return -1;
		}

		return 0;
	}

	/// <summary>
	/// Get random towns in the world.
	/// </summary>

	public void PlaceRandomTowns (int seed, byte[] townsPerFaction, List<Vector3> towns, List<int> factions)
	{
		List<int> list = new List<int>();

		bool added = true;
		int __safety__ = 0;

		// Deals out one town per faction per pass, highest index first, until all counts reach
		// zero or 100 passes run. For counts {2,1} the order is 1,0,0. The passed array is
		// consumed.
		while (added && __safety__ < 100)
		{
			added = false;
			int index = townsPerFaction.Length;

			while (index > 0)
			{
				if (townsPerFaction[--index] > 0)
				{
					--townsPerFaction[index];
					list.Add(index);
					added = true;
				}
			}
			++__safety__;
		}

		if (list.Count == 0) return;

		if (mRebuild) DetermineSpots();

		RandomGenerator gen = new RandomGenerator((uint)seed);
		// A second generator with an offset seed keeps town levels independent of which spots are
		// picked.
		RandomGenerator randomTwo = new RandomGenerator((uint)seed + 46253);

		int townCount = list.size;
		int townsPlaced = 0;
		int failed = 0;

		float dist = GameTown.minimumPlacementDistance;
		// Squared so it can be compared against squared flat distances.
		dist *= dist;

		// Stops after 10 consecutive rejected spots. Picked spots are removed whether or not they
		// fit, so one spot is never retried.
		while (failed < 10 && townsPlaced < townCount && spots.size > 0)
		{
			int spotIndex = gen.Range(spots.size);
			TownSpot spot = spots.buffer[spotIndex];
			spots.RemoveAt(spotIndex);
			bool worksOut = true;

			for (int b = 0; b < towns.size; ++b)
			{
				float d = GameTools.GetFlatSqrDistance(towns[b], spot.pos);
				if (d < dist)
				{
					worksOut = false;
					break;
				}
			}

			if (worksOut)
			{
				// A placed town changes the terrain occupancy, so spots are rebuilt before the
				// next query.
				mRebuild = true;
				int faction = list[townsPlaced];
				// The level ranges over 3 to 8 unless battle or CTF overrides it.
				int level = randomTwo.Range(3, 9);

				if (GameZone.regionType == GameZone.RegionType.Battle)
				{
					level = 10;
				}
				else if (GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive)
				{
					level = 2;
				}

				GameTown.Create(prefabName, spot.pos, spot.angle, spot.spots.ToArray(), faction, null, level, null);
				factions.Add(faction);
				towns.Add(spot.pos);
				failed = 0;
				++townsPlaced;
			}
			else ++failed;
		}
	}

	/// <summary>
	/// Find the town spot closest to the specified world position.
	/// </summary>

	public TownSpot FindClosest (Vector3 pos)
	{
		if (mRebuild) DetermineSpots();

		float dist = float.MaxValue;
		TownSpot p = null;

		for (int i = 0; i < spots.size; ++i)
		{
			TownSpot spot = spots[i];
			float d = (pos - spot.pos).sqrMagnitude;

			if (d < dist)
			{
				dist = d;
				p = spot;
			}
		}
		// Returns null when no spots exist.
		return p;
	}

	/// <summary>
	/// Create a new town at the specified spot.
	/// </summary>

	public void Create (TownSpot spot, int factionID, string name)
	{
		GameTown.Create(prefabName, spot.pos, spot.angle, spot.spots.ToArray(), factionID, name, 1, TNManager.playerName);
		mRebuild = true;
	}

	/// <summary>
	/// Draw the selection gizmo for the script.
	/// </summary>

	void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(ZoneCreator.terrainSize, 0f, ZoneCreator.terrainSize));
	}

	/// <summary>
	/// Draw the selected object's gizmos.
	/// </summary>

	void OnDrawGizmosSelected ()
	{
		Vector3 size = Vector3.one;
		Gizmos.matrix = Matrix4x4.identity;

		for (int i = 0; i < spots.size; ++i)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawCube(spots[i].pos, size);

			Gizmos.color = Color.cyan;
			Gizmos.DrawCube(spots[i].seaNode.pos, size);
		}
	}
}
