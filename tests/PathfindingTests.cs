using UnityEngine;
using Xunit;

/// <summary>
/// Pathfinding over a region's terrain: paths around obstacles, enclosed points and a grid rebuilt
/// after the terrain changes. The terrain is 64 x 64 units with a height sample every 2 units, so
/// sample (i, j) lies under grid node (i, j); sea is 5 units deep, land 5 units high.
/// </summary>

public class PathfindingTests
{
	const float clearance = -1f;	// deepest ground a ship may sail over, as AIShip asks

	static TerrainData mData;

	/// <summary>
	/// Reset the engine and make a sea terrain with a Pathfinding grid over it.
	/// </summary>

	static Pathfinding Region ()
	{
		Engine.Reset();
		mData = new TerrainData();
		mData.heightmapResolution = 33;
		mData.size = new Vector3(64f, 10f, 64f);

		GameObject go = new GameObject("Terrain");
		go.transform.position = new Vector3(-32f, -5f, -32f);
		Terrain ter = go.AddComponent<Terrain>();
		ter.terrainData = mData;
		ZoneCreator.terrain = ter;

		Pathfinding pf = new GameObject("Pathfinding").AddComponent<Pathfinding>();
		pf.size = new Vector2(64f, 64f);
		pf.Generate(true);
		return pf;
	}

	/// <summary>
	/// Raise (1) or lower (0) the square ring of samples from 'min' to 'max' on both axes.
	/// </summary>

	static void Ring (int min, int max, float height)
	{
		int n = max - min + 1;
		float[,] h = mData.GetHeights(min, min, n, n);

		for (int y = 0; y < n; ++y)
			for (int x = 0; x < n; ++x)
				if (x == 0 || y == 0 || x == n - 1 || y == n - 1) h[y, x] = height;
		mData.SetHeights(min, min, h);
	}

	/// <summary>
	/// Ask for a path on the next frame, as the AI does, and run that frame.
	/// </summary>

	static PFQuery Find (Pathfinding pf, Vector3 from, Vector3 to)
	{
		PFQuery result = null;
		pf.CreateQuery(from, to, float.MinValue, clearance, null, delegate (PFQuery q) { result = q; }, true);
		Assert.Null(result);
		Engine.Step();
		Assert.NotNull(result);
		return result;
	}

	[Fact]
	public void PathGoesAroundAnObstacle ()
	{
		Pathfinding pf = Region();
		PFObstacle wall = new GameObject("Wreck").AddComponent<PFObstacle>();
		wall.size = new Vector2(40f, 4f);
		Engine.Step();

		PFQuery q = Find(pf, new Vector3(0f, 0f, -16f), new Vector3(0f, 0f, 16f));

		Assert.True(q.canReachTarget);
		Assert.Equal(-16f, q.GetNode(0).pos.z);
		Assert.Equal(16f, q.GetNode(q.nodeCount - 1).pos.z);

		bool detour = false;

		for (int i = 0; i < q.nodeCount; ++i)
		{
			Vector3 p = q.GetNode(i).pos;
			Assert.False(Mathf.Abs(p.x) <= 20f && Mathf.Abs(p.z) <= 2f, "path crosses the obstacle at " + p);
			if (Mathf.Abs(p.x) > 20f) detour = true;
		}
		Assert.True(detour);

		// Once the obstacle is gone the way is straight again
		Object.DestroyImmediate(wall.gameObject);
		q = Find(pf, new Vector3(0f, 0f, -16f), new Vector3(0f, 0f, 16f));
		Assert.Equal(17, q.nodeCount);
	}

	[Fact]
	public void EnclosedPointHasNoPath ()
	{
		Pathfinding pf = Region();
		Ring(20, 28, 1f);
		pf.Generate(false);

		PFQuery q = Find(pf, new Vector3(-20f, 0f, -20f), new Vector3(16f, 0f, 16f));

		Assert.False(q.canReachTarget);
		// The path leads to the closest node outside the island, and the end moves there
		Vector3 end = q.GetNode(q.nodeCount - 1).pos;
		Assert.Equal(end.x, q.end.x);
		Assert.Equal(end.z, q.end.z);
		Assert.True(end.x < 7f || end.z < 7f);
	}

	[Fact]
	public void InvalidatedGridIsRebuiltFromTheChangedTerrainBeforeTheNextQuery ()
	{
		Pathfinding pf = Region();
		Ring(20, 28, 1f);
		pf.Generate(false);
		Ring(20, 28, 0f);
		pf.Invalidate();

		PFQuery q = Find(pf, new Vector3(-20f, 0f, -20f), new Vector3(16f, 0f, 16f));
		Assert.True(q.canReachTarget);
	}
}
