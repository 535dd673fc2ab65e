using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scatters trees over the land of an area: at most one tree per cell of a grid, on ground that is high and
/// flat enough, away from the invalidated spots (buildings, docks, anything with a TreeInvalidator).
/// </summary>

public class PlaceTrees : MonoBehaviour
{
	/// <summary>
	/// Spot where no tree may stand.
	/// </summary>

	public class Invalidator
	{
		public Vector3 center;
		public float radiusSqr;
	}

	/// <summary>
	/// The tree placer of the region.
	/// </summary>

	static public PlaceTrees instance;

	/// <summary>
	/// Spots kept free of trees by Repaint.
	/// </summary>

	static public List<Invalidator> invalidators = new List<Invalidator>();

	public int seed = 12345;
	public Vector2 size = new Vector2(230, 230);
	public int gridSize = 8;
	public float variation = 2f;
	public float minHeight = 1f;
	public float maxHeight = 7f;
	public float maxSlope = 35f;
	public Terrain terrain;
	public Transform root;
	public GameObject[] trees;

	RandomGenerator mRandom;
	Dictionary<int, GameObject> mGroups;
	List<Transform> mTrees = new List<Transform>();

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Remove the trees standing within the radius of the position.
	/// </summary>

	static public void Invalidate (Vector3 pos, float radius)
	{
		if (instance == null) return;
		List<Transform> list = instance.mTrees;
		float sqr = radius * radius;

		for (int i = list.Count; i > 0; )
		{
			Transform t = list[--i];

			if (t == null)
			{
				list.RemoveAt(i);
			}
			else if (GameTools.GetFlatSqrDistance(t.position, pos) < sqr)
			{
				Destroy(t.gameObject);
				list.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Get rid of every placed tree.
	/// </summary>

	public void Clear ()
	{
		Transform t = (root == null) ? transform : root;
		for (int i = t.childCount; i > 0; ) Destroy(t.GetChild(--i).gameObject);
		mTrees.Clear();
	}

	/// <summary>
	/// Randomly place the trees within the area.
	/// </summary>

	public void Repaint ()
	{
		if (trees == null || trees.Length < 1) return;
		Clear();
		if (size.x <= 0f || size.y <= 0f) return;

		mGroups = new Dictionary<int, GameObject>();
		if (mRandom == null) mRandom = new RandomGenerator();
		mRandom.SetSeed((uint)seed);
		if (terrain == null) terrain = ZoneCreator.terrain;

		TerrainData data = terrain.terrainData;
		Vector3 terrainPos = terrain.GetPosition();
		Vector3 terrainSize = data.size;
		Vector3 pos = transform.position;
		pos.x -= size.x * 0.5f;
		pos.z -= size.y * 0.5f;

		for (float y = 0; y < size.y; y += gridSize)
		{
			for (float x = 0; x < size.x; x += gridSize)
			{
				// A few tries for each cell; the first suitable spot gets the tree
				for (int attempt = 0; attempt < 3; ++attempt)
				{
					Vector3 p = pos;
					p.x += x + mRandom.Range(0f, gridSize) + variation * mRandom.GenerateRangeFloat();
					p.z += y + mRandom.Range(0f, gridSize) + variation * mRandom.GenerateRangeFloat();
					p.y = terrain.SampleHeight(p) + terrainPos.y;
					int index = mRandom.Range(0, trees.Length);
					float angle = mRandom.Range(0f, 360f);
					float scale = 0.8f + 0.4f * mRandom.GenerateFloat();

					if (p.y < minHeight || p.y > maxHeight) continue;

					float steepness = data.GetSteepness((p.x - terrainPos.x) / terrainSize.x, (p.z - terrainPos.z) / terrainSize.z);
					if (steepness > maxSlope) continue;
					if (IsInvalidated(p)) continue;

					GameObject prefab = trees[index];
					if (prefab == null) continue;

					int gridX = Mathf.RoundToInt(x / gridSize);
					int gridZ = Mathf.RoundToInt(y / gridSize);
					GameObject go = AddChild(prefab, pos.x + gridX * gridSize, pos.z + gridZ * gridSize, gridX, gridZ);

					Transform t = go.transform;
					t.position = p;
					t.rotation = Quaternion.Euler(0f, angle, 0f);
					t.localScale = Vector3.one * scale;
					mTrees.Add(t);
					break;
				}
			}
		}
		mGroups.Clear();
		mGroups = null;
	}

	/// <summary>
	/// Whether the position lies within one of the invalidated spots.
	/// </summary>

	static bool IsInvalidated (Vector3 pos)
	{
		for (int i = 0; i < invalidators.Count; ++i)
		{
			Invalidator inv = invalidators[i];
			if (GameTools.GetFlatSqrDistance(inv.center, pos) < inv.radiusSqr) return true;
		}
		return false;
	}

	/// <summary>
	/// Add a tree under the group object of its grid cell.
	/// </summary>

	GameObject AddChild (GameObject prefab, float fx, float fy, int cx, int cy)
	{
		int key = (cy << 12) | cx;
		GameObject g = null;

		if (!mGroups.TryGetValue(key, out g))
		{
			g = NGUITools.AddChild((root != null) ? root.gameObject : gameObject);
			g.name = cx + " " + cy;
			g.transform.position = new Vector3(fx, 0f, fy);
			mGroups.Add(key, g);
		}
		return NGUITools.AddChild(g, prefab);
	}
}
