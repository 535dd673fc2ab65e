/*
 * OnInit puts the pennant on the Sail Cloth layer and gives its renderer front and back materials,
 * each loaded once into statics. Before each render it picks a texture and mask effect, only when
 * the ship's faction or pennant name changes. It then writes the texture, three pennant colors and
 * the mask into every material. Textures are cached by name, and RefreshTexture reloads a cached
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Add this script to the pennant (flag) portion of the sail so it will automatically match the HLSL shader.
/// </summary>

public class ShipPennant : ShipSail
{
	static int mLayer = -1;
	static Material mMat0;
	static Material mMat1;
	static Dictionary<string, Texture2D> mPennants = new Dictionary<string, Texture2D>();

	[System.NonSerialized] string mLastPennant;
	[System.NonSerialized] Texture2D mLastTex;
	[System.NonSerialized] float mMaskEffect;
	/// <summary>
	/// Starting at -1, with mLastPennant null, makes the first render compute the texture unless
	/// both already match.
	/// </summary>
	[System.NonSerialized] int mLastFaction = -1;

	protected override void OnInit ()
	{
		// Cache some values
		if (mLayer == -1) mLayer = LayerMask.NameToLayer("Sail Cloth");
		if (mMat0 == null) mMat0 = Resources.Load<Material>("Models/Cloth/Pennant - Front");
		if (mMat1 == null) mMat1 = Resources.Load<Material>("Models/Cloth/Pennant - Back");

		// Rendering on a separate layer makes lighting easier to control
		gameObject.layer = mLayer;

		// Start by setting the correct materials
		Renderer ren = GetComponent<Renderer>();

		if (ren != null)
		{
			ren.sharedMaterials = new Material[] { mMat0, mMat1 };
		}
	}

	protected override void OnWillRenderObject ()
	{
		if (mShip != null && mMats != null)
		{
			// Update the pennant only when the texture properties change
			string p = mShip.pennantTex;
			
			if (mLastFaction != mShip.factionID || mLastPennant != p)
			{
				mLastFaction = mShip.factionID;
				mLastPennant = p;

				TNet.DataNode node = GameConfig.GetFaction(mShip.factionID);
				string pennant = (node != null) ? node.GetChild<string>("pennant") : null;

				if (!string.IsNullOrEmpty(pennant))
				{
					// A faction pennant replaces an empty, Triangle or Double name. With faction
					// pennant X, Double becomes X and any other name stays. With no faction
					// pennant, an empty name falls back to Triangle.
					if (string.IsNullOrEmpty(p) || p == "Triangle" || p == "Double")
					{
						p = pennant;
					}
				}
				if (string.IsNullOrEmpty(p)) p = "Triangle";

				mLastTex = GetTexture(p);

				// The mask effect is 0 only for names ending in RGB.
				if (p == "Triangle" || p == "Double")
				{
					mMaskEffect = 1f;
				}
				else if (p.EndsWith("RGB"))
				{
					mMaskEffect = 0f;
				}
				else
				{
					mMaskEffect = 1f;
				}
			}

			for (int i = 0; i < mMats.Length; ++i)
			{
				Material mat = mMats[i];
				mat.mainTexture = mLastTex;
				mat.SetColor("_Pennant1", mShip.pennantColor0);
				mat.SetColor("_Pennant2", mShip.pennantColor1);
				mat.SetColor("_Pennant3", mShip.pennantColor2);
				mat.SetFloat("_MaskEffect", mMaskEffect);
			}
		}
	}

	static public Texture2D GetTexture (string name)
	{
		Texture2D tex = null;

		if (!string.IsNullOrEmpty(name))
		{
			if (!mPennants.TryGetValue(name, out tex))
			{
				tex = ResourceLoader.LoadTexture("Pennants/" + name, true, TextureWrapMode.Clamp);
				mPennants[name] = tex;
			}
		}
		return tex;
	}

	static public void RefreshTexture(string name)
	{
		Texture2D tex;

		// Only cached names are reloaded, reusing the cached texture and its wrap mode.
		if (!string.IsNullOrEmpty(name) && mPennants.TryGetValue(name, out tex))
		{
			string path = "Pennants/" + name;
			ResourceLoader.LoadTexture(path, true, tex.wrapMode, tex);
		}
	}
}
