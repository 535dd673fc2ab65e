using UnityEngine;
using System.Collections;

/// <summary>
/// Procedural terrain of a region: islands from seeded noise, open water towards the open sides of the region
/// and cliffs along the sides (and corners) where the neighbouring regions are blocked, as the cliff mask says.
/// The mask's name ends with its pattern: eight '0' or '1' for the neighbours, clockwise from the (-1, -1)
/// corner, turned by 'cliffRotation' quarter turns. Writes the heights into the terrain's data, then has it
/// painted and, if asked, covered with trees.
/// </summary>

public class CreateMaskedTerrain : MonoBehaviour
{
	/// <summary>
	/// Terrain to fill in.
	/// </summary>

	public Terrain terrain;

	/// <summary>
	/// Seed of the noise: the same seed gives the same terrain.
	/// </summary>

	public int seed = 0;

	/// <summary>
	/// Mask of the blocked neighbouring regions, and how many quarter turns it was turned by.
	/// </summary>

	public Texture2D cliffMask;
	public int cliffRotation = 0;

	/// <summary>
	/// Playable size of the region and the padding around it, in world units.
	/// </summary>

	public int terrainSize = 256;
	public int terrainPadding = 80;

	/// <summary>
	/// Scripts that paint the terrain and place its trees.
	/// </summary>

	public PaintTerrain paintTerrain;
	public PlaceTrees placeTrees;

	// Noise value at which land starts, and the noise's scale in world units
	const float shoreLevel = 0.55f;
	const float noiseScale = 1f / 48f;

	/// <summary>
	/// Generate the terrain over several frames, moving the loading bar from 'progressFrom' to 'progressTo'.
	/// 'maskLimit' is the number of passes that run (worlds made before the smoothing pass existed used three):
	/// 0 islands, 1 open sides, 2 cliffs, 3 smoothing.
	/// </summary>

	public IEnumerator ContinueGeneration (int maskLimit, float progressFrom, float progressTo, bool placeTreesNow)
	{
		TerrainData td = terrain.terrainData;
		int res = td.heightmapResolution;
		Vector3 size = td.size;
		Vector3 corner = terrain.GetPosition();
		float[,] h = new float[res, res];
		float half = terrainSize * 0.5f;
		float stepX = size.x / (res - 1);
		float stepZ = size.z / (res - 1);
		int mask = GetMask();
		const int passes = 4;

		RandomGenerator rnd = new RandomGenerator((uint)seed);
		float ox = rnd.Range(0f, 256f);
		float oz = rnd.Range(0f, 256f);

		for (int pass = 0; pass < passes && pass < maskLimit; ++pass)
		{
			if (pass < 3)
			{
				for (int z = 0; z < res; ++z)
				{
					// Coordinates from the centre, and distances past each edge of the playable area
					float rz = z * stepZ - size.z * 0.5f;
					float pz = rz - half;
					float nz = -rz - half;

					for (int x = 0; x < res; ++x)
					{
						float rx = x * stepX - size.x * 0.5f;
						float px = rx - half;
						float nx = -rx - half;

						if (pass == 0)
						{
							// Islands: a gentle rise above the shore level, a quick drop below it
							float n = Noise(rx * noiseScale + ox, rz * noiseScale + oz);
							h[z, x] = (n >= shoreLevel) ? 0.3f + (n - shoreLevel) * 60f : -1.5f - (shoreLevel - n) * 80f;
						}
						else if (pass == 1)
						{
							// Open sides lead out to deep water
							float open = 0f;
							if ((mask & 2) == 0) open = Mathf.Max(open, Mathf.InverseLerp(-24f, 0f, nz));
							if ((mask & 8) == 0) open = Mathf.Max(open, Mathf.InverseLerp(-24f, 0f, px));
							if ((mask & 32) == 0) open = Mathf.Max(open, Mathf.InverseLerp(-24f, 0f, pz));
							if ((mask & 128) == 0) open = Mathf.Max(open, Mathf.InverseLerp(-24f, 0f, nx));
							h[z, x] = Mathf.Lerp(h[z, x], Mathf.Min(h[z, x], -5f), open);
						}
						else if (pass == 2)
						{
							// Cliffs rise along the blocked sides and corners
							float wall = 0f;
							if ((mask & 1) != 0) wall = Mathf.Max(wall, Wall(Mathf.Min(nx, nz)));
							if ((mask & 2) != 0) wall = Mathf.Max(wall, Wall(nz));
							if ((mask & 4) != 0) wall = Mathf.Max(wall, Wall(Mathf.Min(px, nz)));
							if ((mask & 8) != 0) wall = Mathf.Max(wall, Wall(px));
							if ((mask & 16) != 0) wall = Mathf.Max(wall, Wall(Mathf.Min(px, pz)));
							if ((mask & 32) != 0) wall = Mathf.Max(wall, Wall(pz));
							if ((mask & 64) != 0) wall = Mathf.Max(wall, Wall(Mathf.Min(nx, pz)));
							if ((mask & 128) != 0) wall = Mathf.Max(wall, Wall(nx));

							if (wall > 0f)
							{
								float top = 5f + 3f * Noise(rx * noiseScale * 3f + oz, rz * noiseScale * 3f + ox);
								h[z, x] = Mathf.Lerp(h[z, x], Mathf.Max(h[z, x], top), wall);
							}
						}
					}
				}
			}
			else
			{
				// Smoothing: each height becomes the average of its 3x3 neighbourhood
				float[,] copy = (float[,])h.Clone();

				for (int z = 0; z < res; ++z)
				{
					for (int x = 0; x < res; ++x)
					{
						float sum = 0f;
						int count = 0;

						for (int dz = -1; dz <= 1; ++dz)
						{
							int zz = z + dz;
							if (zz < 0 || zz >= res) continue;

							for (int dx = -1; dx <= 1; ++dx)
							{
								int xx = x + dx;
								if (xx < 0 || xx >= res) continue;
								sum += copy[zz, xx];
								++count;
							}
						}
						h[z, x] = sum / count;
					}
				}
			}

			UILoadingScreen.Show("Generating terrain...", Mathf.Lerp(progressFrom, progressTo, (pass + 1f) / passes));
			yield return null;
		}

		// World heights to the terrain's 0-1 range
		for (int z = 0; z < res; ++z)
			for (int x = 0; x < res; ++x)
				h[z, x] = Mathf.Clamp01((h[z, x] - corner.y) / size.y);

		td.SetHeights(0, 0, h);
		terrain.Flush();

		if (paintTerrain != null) paintTerrain.Paint(terrain);

		if (placeTrees != null)
		{
			placeTrees.seed = seed;
			placeTrees.terrain = terrain;
			placeTrees.size = new Vector2(size.x, size.z);
			if (placeTreesNow) placeTrees.Repaint();
		}
		UILoadingScreen.Show("Generating terrain...", progressTo);
	}

	/// <summary>
	/// The mask's pattern of blocked neighbours, turned back to the region's own orientation.
	/// Bits 1, 3, 5, 7 are the -z, +x, +z and -x sides; the even bits are the corners between them.
	/// </summary>

	int GetMask ()
	{
		if (cliffMask == null) return 0;
		string name = cliffMask.name;
		string bits = name.Substring(name.LastIndexOf(' ') + 1);
		if (bits.Length != 8) return 0;

		int mask = 0;
		for (int i = 0; i < 8; ++i) if (bits[i] == '1') mask |= (1 << i);

		int shift = (cliffRotation & 3) << 1;
		return ((mask >> shift) | (mask << (8 - shift))) & 255;
	}

	/// <summary>
	/// How much of the cliff stands at this distance past the edge: none 20 units inside, all of it 8 units out.
	/// </summary>

	static float Wall (float distance)
	{
		float t = Mathf.InverseLerp(-20f, 8f, distance);
		return t * t * (3f - 2f * t);
	}

	/// <summary>
	/// Three octaves of gradient noise, 0 to 1.
	/// </summary>

	static float Noise (float x, float y)
	{
		float n = Mathf.PerlinNoise(x, y) + 0.5f * Mathf.PerlinNoise(x * 2f + 17.3f, y * 2f + 5.1f) +
			0.25f * Mathf.PerlinNoise(x * 4f + 3.7f, y * 4f + 11.9f);
		return n / 1.75f;
	}
}
