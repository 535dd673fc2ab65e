using UnityEngine;

/// <summary>
/// Paints the terrain with four textures by height and steepness: shore near the water, grass above it,
/// hill texture high up and the slope texture on steep ground. Also hands the textures' heights and the
/// fog colour to the terrain shaders.
/// </summary>

public class PaintTerrain : MonoBehaviour
{
	/// <summary>
	/// The terrain painter of the region.
	/// </summary>

	static public PaintTerrain instance;

	/// <summary>
	/// Textures for steep ground, the shore, grass and high ground.
	/// </summary>

	public Texture2D slopeTexture;
	public Texture2D shoreTexture;
	public Texture2D grassTexture;
	public Texture2D hillTexture;

	/// <summary>
	/// Colour of the distance fog.
	/// </summary>

	public Color fogColor = new Color(0.5f, 0.6f, 0.7f, 1f);

	/// <summary>
	/// World heights where the shore ends and the hills begin, and the slope (degrees) where the slope texture takes over.
	/// </summary>

	public float shoreHeight = 0.8f;
	public float hillHeight = 4f;
	public float slopeAngle = 35f;

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Set the terrain's textures and their weights over the whole terrain.
	/// </summary>

	public void Paint (Terrain terrain)
	{
		TerrainData td = terrain.terrainData;
		Texture2D[] textures = new Texture2D[] { slopeTexture, shoreTexture, grassTexture, hillTexture };
		SplatPrototype[] splats = new SplatPrototype[textures.Length];

		for (int i = 0; i < textures.Length; ++i)
		{
			splats[i] = new SplatPrototype();
			splats[i].texture = textures[i];
		}
		td.splatPrototypes = splats;

		int res = td.alphamapResolution;
		float baseY = terrain.GetPosition().y;
		float[,,] map = new float[res, res, textures.Length];

		for (int y = 0; y < res; ++y)
		{
			for (int x = 0; x < res; ++x)
			{
				float u = (x + 0.5f) / res;
				float v = (y + 0.5f) / res;
				float height = td.GetInterpolatedHeight(u, v) + baseY;
				float slope = Mathf.Clamp01((td.GetSteepness(u, v) - slopeAngle + 10f) / 10f);
				float hill = Mathf.Clamp01((height - hillHeight) / 2f);
				float shore = 1f - Mathf.Clamp01((height - shoreHeight) / 1f);

				map[y, x, 0] = slope;
				map[y, x, 1] = (1f - slope) * shore;
				map[y, x, 3] = (1f - slope) * (1f - shore) * hill;
				map[y, x, 2] = (1f - slope) * (1f - shore) * (1f - hill);
			}
		}
		td.SetAlphamaps(0, 0, map);
		UpdateShaderUniforms();
	}

	/// <summary>
	/// Hand the fog colour and the texture heights to the shaders.
	/// </summary>

	public void UpdateShaderUniforms ()
	{
		Shader.SetGlobalColor("_FogColor", fogColor);
		Shader.SetGlobalFloat("_ShoreHeight", shoreHeight);
		Shader.SetGlobalFloat("_HillHeight", hillHeight);
		Shader.SetGlobalFloat("_SlopeAngle", slopeAngle);
	}
}
