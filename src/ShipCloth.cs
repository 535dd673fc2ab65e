/*
 * Gives the renderer the parent ship's copies of its materials on enable, then writes the cutoff,
 * colors, mask effect, symbol texture and sail texture into each of them before every render. Sail
 * and symbol textures are cached in static dictionaries by name, and RefreshSymbol reloads a
 * cached symbol.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Add this script to the cloth portion of the sail so it will automatically match the HLSL shader.
/// </summary>

public class ShipCloth : MonoBehaviour
{
	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected GameShip mShip;
	[System.NonSerialized] protected Material[] mMats;

	public bool showDamage = true;

	static Dictionary<string, Texture2D> mSails = new Dictionary<string, Texture2D>();
	static Dictionary<string, Texture2D> mSymbolDictionary = new Dictionary<string, Texture2D>();

	[System.NonSerialized] Texture2D mCachedSail;
	[System.NonSerialized] Texture2D mCachedSymbol;
	[System.NonSerialized] string mLastSymName;
	[System.NonSerialized] float mMaskEffect = 1f;

	void OnEnable ()
	{
		mTrans = transform;
		Renderer ren = GetComponent<Renderer>();
		mShip = NGUITools.FindInParents<GameShip>(gameObject);

		if (mShip != null && ren != null)
		{
			// Later property writes go to these ship-supplied materials, not the originals.
			mMats = mShip.GetMaterials(ren.sharedMaterials);
			ren.sharedMaterials = mMats;
		}
	}

	protected virtual void OnWillRenderObject ()
	{
		if (mShip != null)
		{
			// The cutoff below is Lerp(0.6, 0, t), where t is secondaryHealth, or 0.25 for a
			// ghost. Health 1 gives 0, health 0.5 gives 0.3 and a ghost gives 0.45. A non-ghost
			// with showDamage off gets 0.
			bool ghost = mShip.isGhost;

			// Showing damage on island shops is kind of weird
			float amount = (showDamage || ghost) ? Mathf.Lerp(0.6f, 0f, ghost ? 0.25f : mShip.secondaryHealth) : 0f;

			Color color = mShip.sailColor0;
			Color color1 = mShip.sailColor1;

			// Textures and mask effect are recomputed only when no symbol is cached or the symbol
			// name differs from mLastSymName.
			if (mCachedSymbol == null || mLastSymName != mShip.symbolTex)
			{
				mCachedSail = GetSails(color, mMaskEffect);
				mCachedSymbol = GetSymbol(mShip.symbolTex);

				if (mShip.symbolTex.EndsWith("RGB"))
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
				if (mat == null) continue;

				mat.SetFloat("_Cutoff", amount);

				if (ghost)
				{
					mat.SetColor("_Color", Color.white);
					mat.SetColor("_Symbol", Color.white);
				}
				else
				{
					mat.SetColor("_Color", color);
					mat.SetColor("_Symbol", color1);
				}

				mat.SetFloat("_MaskEffect", mMaskEffect);
				mat.SetTexture("_SymbolMap", mCachedSymbol);
				mat.mainTexture = mCachedSail;
			}
		}
		else
		{
			Shader.SetGlobalColor("_Color", Color.white);
			Shader.SetGlobalColor("_Symbol", Color.black);
		}
	}

	static public Texture2D GetSails (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		Texture2D tex;

		if (mSails.TryGetValue(name, out tex))
		{
			return tex;
		}

		// The result is cached even when null, so each name is looked up in Resources only once.
		tex = Resources.Load<Texture2D>("Sails/" + name);
		mSails[name] = tex;
		return tex;
	}

	static public Texture2D GetSails (Color c, float maskEffect)
	{
		if (maskEffect == 0f)
			return GetSails("Sails - Light");

		// A color counts as dark when its channel average is under 0.5. For example, (0.2, 0.3,
		// 0.4) sums to 0.9, and times 0.334 that is about 0.30, so the dark sail is used.
		bool dark = ((c.r + c.g + c.b) * 0.334f) < 0.5f;
		return GetSails(dark ? "Sails - Dark" : "Sails - Light");
	}

	static public Texture2D GetSymbol (string name)
	{
		Texture2D tex = null;

		if (!string.IsNullOrEmpty(name))
		{
			if (!mSymbolDictionary.TryGetValue(name, out tex))
			{
				tex = ResourceLoader.LoadTexture("Symbols/" + name, true, name.Contains("Repeat") ? TextureWrapMode.Repeat : TextureWrapMode.Clamp);
				mSymbolDictionary[name] = tex;
			}
		}
		return tex;
	}

	static public void RefreshSymbol (string name)
	{
		Texture2D tex;

		// Only names already in the cache are reloaded, passing the cached texture and its wrap
		// mode back to the loader.
		if (!string.IsNullOrEmpty(name) && mSymbolDictionary.TryGetValue(name, out tex))
		{
			string path = "Symbols/" + name;
			ResourceLoader.LoadTexture(path, true, tex.wrapMode, tex);
		}
	}
}
