/*
 * Puts the object on the Hull layer and swaps in the parent ship's material at start. Before each
 * render it sets both colors: grey for an inactive ship with no death animation, white for a
 * ghost, and the ship's hull colors otherwise.
 */
using UnityEngine;

/// <summary>
/// Add this script to the hull portion of the sail so it will automatically match the HLSL shader.
/// </summary>

public class ShipHull : MonoBehaviour
{
	static int mLayer = -1;
	static Color grey = new Color(0.15f, 0.15f, 0.15f, 1f);

	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] Material mMat;

	void Awake ()
	{
		// The layer index is looked up once and shared, with -1 meaning not yet resolved.
		if (mLayer == -1) mLayer = LayerMask.NameToLayer("Hull");
		gameObject.layer = mLayer;
	}

	void Start ()
	{
		Renderer ren = GetComponent<Renderer>();
		mShip = NGUITools.FindInParents<GameShip>(gameObject);

		if (mShip != null && ren != null)
		{
			mMat = mShip.GetMaterial(ren.sharedMaterial);
			ren.sharedMaterial = mMat;
		}
	}

	void OnWillRenderObject ()
	{
		if (mShip != null && mMat != null)
		{
			if (!mShip.isActive && mShip.deathAnimation == null)
			{
				mMat.SetColor("_Color", grey);
				mMat.SetColor("_Secondary", grey);
			}
			else if (!mShip.isGhost)
			{
				mMat.SetColor("_Color", mShip.hullColor0);
				mMat.SetColor("_Secondary", mShip.hullColor1);
			}
			else
			{
				mMat.SetColor("_Color", Color.white);
				mMat.SetColor("_Secondary", Color.white);
			}
		}
	}
}
