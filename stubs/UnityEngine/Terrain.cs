// Stand-in for UnityEngine's Terrain and TerrainData (engine absent): a real height field (heights 0..1 scaled by size.y), splat, detail and tree data kept as state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Texture layer of a terrain.
	/// </summary>

	[Serializable]
	public sealed class SplatPrototype
	{
		public Texture2D texture;
		public Texture2D normalMap;
		public Vector2 tileSize = new Vector2(15f, 15f);
		public Vector2 tileOffset = Vector2.zero;
	}

	/// <summary>
	/// Kind of tree a terrain places.
	/// </summary>

	[Serializable]
	public sealed class TreePrototype
	{
		public GameObject prefab;
		public float bendFactor;
	}

	/// <summary>
	/// One tree of a terrain; position is normalized (0..1) over the terrain.
	/// </summary>

	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public Color color;
		public Color lightmapColor;
		public int prototypeIndex;
	}

	public enum DetailRenderMode { GrassBillboard = 0, VertexLit = 1, Grass = 2 }

	/// <summary>
	/// Kind of grass or detail mesh a terrain scatters.
	/// </summary>

	[Serializable]
	public sealed class DetailPrototype
	{
		public GameObject prototype;
		public Texture2D prototypeTexture;
		public float minWidth = 1f, maxWidth = 2f, minHeight = 1f, maxHeight = 2f;
		public Color healthyColor = Color.white;
		public Color dryColor = Color.white;
		public DetailRenderMode renderMode = DetailRenderMode.Grass;
		public bool usePrototypeMesh;
	}

	/// <summary>
	/// Heights, texture weights, details and trees of a terrain.
	/// </summary>

	public sealed class TerrainData : Object
	{
		int mRes = 33;
		float[,] mHeights = new float[33, 33];
		Vector3 mSize = new Vector3(32f, 1f, 32f);
		int mAlphaRes = 512;
		float[,,] mAlpha;
		SplatPrototype[] mSplats = new SplatPrototype[0];
		int mDetailRes = 1024;
		int mDetailPatch = 8;
		DetailPrototype[] mDetails = new DetailPrototype[0];
		List<int[,]> mDetailLayers = new List<int[,]>();
		TreePrototype[] mTreeProtos = new TreePrototype[0];
		TreeInstance[] mTrees = new TreeInstance[0];

		public PhysicMaterial physicMaterial;
		public int baseMapResolution = 1024;

		/// <summary>
		/// Samples per side of the height map (a power of two plus one, 33..4097). Setting it clears the heights.
		/// </summary>

		public int heightmapResolution
		{
			get { return mRes; }
			set
			{
				int res = Mathf.Clamp(Mathf.ClosestPowerOfTwo(Mathf.Max(1, value - 1)) + 1, 33, 4097);
				mRes = res;
				mHeights = new float[res, res];
			}
		}

		public int heightmapWidth { get { return mRes; } }
		public int heightmapHeight { get { return mRes; } }

		/// <summary>
		/// Size of the terrain in world units; y is the height that a height of 1 reaches.
		/// </summary>

		public Vector3 size { get { return mSize; } set { mSize = value; } }

		/// <summary>
		/// Size of one height map cell (y: the full height).
		/// </summary>

		public Vector3 heightmapScale { get { return new Vector3(mSize.x / (mRes - 1), mSize.y, mSize.z / (mRes - 1)); } }

		/// <summary>
		/// Heights (0..1) of a block: the result is [height, width], rows along z.
		/// </summary>

		public float[,] GetHeights (int xBase, int yBase, int width, int height)
		{
			if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > mRes || yBase + height > mRes)
				throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
			float[,] result = new float[height, width];
			for (int y = 0; y < height; ++y)
				for (int x = 0; x < width; ++x)
					result[y, x] = mHeights[yBase + y, xBase + x];
			return result;
		}

		/// <summary>
		/// Write a block of heights ([rows along z, columns along x], clamped to 0..1); what falls outside is dropped.
		/// </summary>

		public void SetHeights (int xBase, int yBase, float[,] heights)
		{
			if (heights == null) throw new NullReferenceException();
			int h = heights.GetLength(0), w = heights.GetLength(1);

			for (int y = 0; y < h; ++y)
			{
				int yy = yBase + y;
				if (yy < 0 || yy >= mRes) continue;

				for (int x = 0; x < w; ++x)
				{
					int xx = xBase + x;
					if (xx < 0 || xx >= mRes) continue;
					mHeights[yy, xx] = Mathf.Clamp01(heights[y, x]);
				}
			}
		}

		/// <summary>
		/// Height in world units (above the terrain's base) of one sample.
		/// </summary>

		public float GetHeight (int x, int y)
		{
			x = Mathf.Clamp(x, 0, mRes - 1);
			y = Mathf.Clamp(y, 0, mRes - 1);
			return mHeights[y, x] * mSize.y;
		}

		/// <summary>
		/// Height in world units at normalized coordinates (0..1), blended between the four nearest samples.
		/// </summary>

		public float GetInterpolatedHeight (float x, float y)
		{
			float fx = Mathf.Clamp01(x) * (mRes - 1);
			float fy = Mathf.Clamp01(y) * (mRes - 1);
			int x0 = Mathf.Min((int)fx, mRes - 2), y0 = Mathf.Min((int)fy, mRes - 2);
			float tx = fx - x0, ty = fy - y0;
			float h0 = mHeights[y0, x0] + (mHeights[y0, x0 + 1] - mHeights[y0, x0]) * tx;
			float h1 = mHeights[y0 + 1, x0] + (mHeights[y0 + 1, x0 + 1] - mHeights[y0 + 1, x0]) * tx;
			return (h0 + (h1 - h0) * ty) * mSize.y;
		}

		/// <summary>
		/// Surface normal at normalized coordinates.
		/// </summary>

		public Vector3 GetInterpolatedNormal (float x, float y)
		{
			float dx = 1f / (mRes - 1), dy = 1f / (mRes - 1);
			float hl = GetInterpolatedHeight(x - dx, y), hr = GetInterpolatedHeight(x + dx, y);
			float hd = GetInterpolatedHeight(x, y - dy), hu = GetInterpolatedHeight(x, y + dy);
			float sx = (Mathf.Clamp01(x + dx) - Mathf.Clamp01(x - dx)) * mSize.x;
			float sz = (Mathf.Clamp01(y + dy) - Mathf.Clamp01(y - dy)) * mSize.z;
			float gx = (sx > 0f) ? (hr - hl) / sx : 0f;
			float gz = (sz > 0f) ? (hu - hd) / sz : 0f;
			return new Vector3(-gx, 1f, -gz).normalized;
		}

		/// <summary>
		/// Slope in degrees at normalized coordinates.
		/// </summary>

		public float GetSteepness (float x, float y) { return Vector3.Angle(GetInterpolatedNormal(x, y), Vector3.up); }

		// ---------------------------------------------------------------- Texture weights

		public int alphamapResolution
		{
			get { return mAlphaRes; }
			set { mAlphaRes = Mathf.Clamp(Mathf.ClosestPowerOfTwo(value), 16, 2048); mAlpha = null; }
		}

		public int alphamapWidth { get { return mAlphaRes; } }
		public int alphamapHeight { get { return mAlphaRes; } }
		public int alphamapLayers { get { return mSplats.Length; } }

		public SplatPrototype[] splatPrototypes
		{
			get { return (SplatPrototype[])mSplats.Clone(); }
			set { mSplats = (value != null) ? (SplatPrototype[])value.Clone() : new SplatPrototype[0]; mAlpha = null; }
		}

		float[,,] alphamaps
		{
			get
			{
				if (mAlpha == null || mAlpha.GetLength(2) != mSplats.Length)
				{
					mAlpha = new float[mAlphaRes, mAlphaRes, mSplats.Length];

					// The first layer covers everything at first
					if (mSplats.Length > 0)
						for (int y = 0; y < mAlphaRes; ++y)
							for (int x = 0; x < mAlphaRes; ++x)
								mAlpha[y, x, 0] = 1f;
				}
				return mAlpha;
			}
		}

		/// <summary>
		/// Texture weights of a block: [height, width, layer].
		/// </summary>

		public float[,,] GetAlphamaps (int x, int y, int width, int height)
		{
			float[,,] a = alphamaps;
			int layers = mSplats.Length;
			float[,,] result = new float[height, width, layers];
			for (int j = 0; j < height; ++j)
				for (int i = 0; i < width; ++i)
					for (int l = 0; l < layers; ++l)
						result[j, i, l] = a[Mathf.Clamp(y + j, 0, mAlphaRes - 1), Mathf.Clamp(x + i, 0, mAlphaRes - 1), l];
			return result;
		}

		public void SetAlphamaps (int x, int y, float[,,] map)
		{
			float[,,] a = alphamaps;
			int h = map.GetLength(0), w = map.GetLength(1), layers = Math.Min(map.GetLength(2), mSplats.Length);

			for (int j = 0; j < h; ++j)
			{
				if (y + j < 0 || y + j >= mAlphaRes) continue;

				for (int i = 0; i < w; ++i)
				{
					if (x + i < 0 || x + i >= mAlphaRes) continue;
					for (int l = 0; l < layers; ++l) a[y + j, x + i, l] = map[j, i, l];
				}
			}
		}

		// ---------------------------------------------------------------- Details

		public int detailResolution { get { return mDetailRes; } }
		public int detailWidth { get { return mDetailRes; } }
		public int detailHeight { get { return mDetailRes; } }
		public int detailResolutionPerPatch { get { return mDetailPatch; } }

		/// <summary>
		/// Size of the detail maps and of their patches. Clears the detail layers.
		/// </summary>

		public void SetDetailResolution (int detailResolution, int resolutionPerPatch)
		{
			mDetailRes = Mathf.Clamp(detailResolution, 0, 4048);
			mDetailPatch = Mathf.Clamp(resolutionPerPatch, 8, 128);
			mDetailLayers.Clear();
		}

		public DetailPrototype[] detailPrototypes
		{
			get { return (DetailPrototype[])mDetails.Clone(); }
			set { mDetails = (value != null) ? (DetailPrototype[])value.Clone() : new DetailPrototype[0]; mDetailLayers.Clear(); }
		}

		int[,] DetailLayer (int layer)
		{
			while (mDetailLayers.Count <= layer) mDetailLayers.Add(new int[mDetailRes, mDetailRes]);
			return mDetailLayers[layer];
		}

		public int[,] GetDetailLayer (int xBase, int yBase, int width, int height, int layer)
		{
			int[,] d = DetailLayer(layer);
			int[,] result = new int[height, width];
			for (int y = 0; y < height; ++y)
				for (int x = 0; x < width; ++x)
					if (yBase + y < mDetailRes && xBase + x < mDetailRes) result[y, x] = d[yBase + y, xBase + x];
			return result;
		}

		public void SetDetailLayer (int xBase, int yBase, int layer, int[,] details)
		{
			int[,] d = DetailLayer(layer);
			for (int y = 0; y < details.GetLength(0); ++y)
				for (int x = 0; x < details.GetLength(1); ++x)
					if (yBase + y >= 0 && yBase + y < mDetailRes && xBase + x >= 0 && xBase + x < mDetailRes)
						d[yBase + y, xBase + x] = details[y, x];
		}

		// ---------------------------------------------------------------- Trees

		public TreePrototype[] treePrototypes
		{
			get { return (TreePrototype[])mTreeProtos.Clone(); }
			set { mTreeProtos = (value != null) ? (TreePrototype[])value.Clone() : new TreePrototype[0]; }
		}

		public TreeInstance[] treeInstances
		{
			get { return (TreeInstance[])mTrees.Clone(); }
			set { mTrees = (value != null) ? (TreeInstance[])value.Clone() : new TreeInstance[0]; }
		}

		public int treeInstanceCount { get { return mTrees.Length; } }
		public TreeInstance GetTreeInstance (int index) { return mTrees[index]; }
		public void SetTreeInstance (int index, TreeInstance instance) { mTrees[index] = instance; }

		public void RefreshPrototypes () { }
	}

	/// <summary>
	/// Terrain component: where its TerrainData sits in the world.
	/// </summary>

	public sealed class Terrain : Behaviour
	{
		[SerializeField] TerrainData mData;

		public bool castShadows = true;
		public float heightmapPixelError = 5f;
		public int heightmapMaximumLOD = 0;
		public float basemapDistance = 1000f;
		public float treeDistance = 5000f;
		public float treeBillboardDistance = 50f;
		public float treeCrossFadeLength = 5f;
		public int treeMaximumFullLODCount = 50;
		public float detailObjectDistance = 80f;
		public float detailObjectDensity = 1f;
		public bool drawTreesAndFoliage = true;
		public int lightmapIndex = -1;
		public Material materialTemplate;

		public TerrainData terrainData { get { return mData; } set { mData = value; } }

		/// <summary>
		/// The first enabled terrain of the scene.
		/// </summary>

		static public Terrain activeTerrain
		{
			get
			{
				foreach (Component c in Engine.mLive)
				{
					Terrain t = c as Terrain;
					if (t != null && !t.mDestroyed && t.enabled && t.mGameObject.activeInHierarchy) return t;
				}
				return null;
			}
		}

		/// <summary>
		/// Every enabled terrain of the scene.
		/// </summary>

		static public Terrain[] activeTerrains
		{
			get
			{
				List<Terrain> list = new List<Terrain>();
				foreach (Component c in Engine.mLive)
				{
					Terrain t = c as Terrain;
					if (t != null && !t.mDestroyed && t.enabled && t.mGameObject.activeInHierarchy) list.Add(t);
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// World position of the terrain's corner.
		/// </summary>

		public Vector3 GetPosition () { return transform.position; }

		/// <summary>
		/// Height of the ground under the world position, measured from the terrain's base (not the world's zero).
		/// </summary>

		public float SampleHeight (Vector3 worldPosition)
		{
			if (mData == null) return 0f;
			Vector3 p = worldPosition - transform.position;
			Vector3 size = mData.size;
			return mData.GetInterpolatedHeight(size.x != 0f ? p.x / size.x : 0f, size.z != 0f ? p.z / size.z : 0f);
		}

		/// <summary>
		/// Add a tree to the terrain's data.
		/// </summary>

		public void AddTreeInstance (TreeInstance instance)
		{
			if (mData == null) return;
			TreeInstance[] trees = mData.treeInstances;
			Array.Resize(ref trees, trees.Length + 1);
			trees[trees.Length - 1] = instance;
			mData.treeInstances = trees;
		}

		public void Flush () { }
		public void ApplyDelayedHeightmapModification () { }
		public void SetNeighbors (Terrain left, Terrain top, Terrain right, Terrain bottom) { }
	}
}
