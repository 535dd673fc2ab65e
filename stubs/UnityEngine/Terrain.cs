// Stand-in for UnityEngine's Terrain and TerrainData (engine absent): a real height field (heights 0..1 scaled by size.y), splat and detail data kept as state.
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
	}

	/// <summary>
	/// Heights, texture weights and details of a terrain.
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
		List<int[,]> mDetailLayers = new List<int[,]>();

		public PhysicMaterial physicMaterial;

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

		/// <summary>
		/// Size of the detail maps and of their patches. Clears the detail layers.
		/// </summary>

		public void SetDetailResolution (int detailResolution, int resolutionPerPatch)
		{
			mDetailRes = Mathf.Clamp(detailResolution, 0, 4048);
			mDetailPatch = Mathf.Clamp(resolutionPerPatch, 8, 128);
			mDetailLayers.Clear();
		}
	}

	/// <summary>
	/// Terrain component: where its TerrainData sits in the world.
	/// </summary>

	public sealed class Terrain : Behaviour
	{
		[SerializeField] TerrainData mData;

		public bool castShadows = true;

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

		public void Flush () { }
	}
}
