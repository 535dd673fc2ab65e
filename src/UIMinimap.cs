using UnityEngine;

/// <summary>
/// Minimap: a texture of the region's terrain (sea, shore, land, hills), rebuilt whenever the
/// terrain or the graphics level changes.
/// </summary>

public class UIMinimap : MonoBehaviour
{
	static UIMinimap mInst;

	public UITexture texture;

	Texture2D mTex;

	/// <summary>
	/// Rebuild the minimap's texture.
	/// </summary>

	static public void RebuildTextures () { if (mInst != null) mInst.Rebuild(); }

	void Awake ()
	{
		mInst = this;
		ZoneCreator.onTerrainModified += Rebuild;
	}

	void OnDestroy ()
	{
		ZoneCreator.onTerrainModified -= Rebuild;
		if (mInst == this) mInst = null;
	}

	void Start () { Rebuild(); }

	void Rebuild ()
	{
		if (ZoneCreator.terrain == null) return;

		// Higher graphics levels get a finer map
		int res = (GraphicsQuality.level > 0.2f) ? 256 : 128;

		if (mTex == null || mTex.width != res)
		{
			mTex = new Texture2D(res, res);
			mTex.wrapMode = TextureWrapMode.Clamp;
		}

		// The region is centred on the origin
		float size = ZoneCreator.terrainSize;
		Color[] cols = new Color[res * res];

		for (int y = 0; y < res; ++y)
		{
			for (int x = 0; x < res; ++x)
			{
				Vector3 pos = new Vector3(((x + 0.5f) / res - 0.5f) * size, 0f, ((y + 0.5f) / res - 0.5f) * size);
				float h = GameTools.SampleHeight(pos);

				Color c;
				if (h < 0f) c = new Color(0.2f, 0.35f, 0.5f);
				else if (h < 0.5f) c = new Color(0.76f, 0.7f, 0.5f);
				else if (h < 3f) c = new Color(0.3f, 0.5f, 0.25f);
				else c = new Color(0.5f, 0.5f, 0.5f);
				cols[y * res + x] = c;
			}
		}

		mTex.SetPixels(cols);
		mTex.Apply();
		texture.mainTexture = mTex;
	}
}
