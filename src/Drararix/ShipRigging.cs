using UnityEngine;

/// <summary>
/// The purpose of this script is to hide the rigging when the ship sinks.
/// </summary>

namespace Drararix
{
	/// <summary>
	/// Rigging renderer that joins the Ignore Raycast layer and swaps in a shared rigging material
	/// on wake. It is shown only above 0.3 graphics quality.
	/// </summary>
	public class ShipRigging : MonoBehaviour
	{
		public int materialIndex = 0;
		static Material mMat0;

		[System.NonSerialized]
		Renderer mRen;

		static int mLayer = -1;

		void Awake ()
		{
			// Little performance optimization
			if (mLayer == -1) mLayer = LayerMask.NameToLayer("Ignore Raycast");
			gameObject.layer = mLayer;

			// Cache the material
			if (mMat0 == null) mMat0 = Resources.Load<Material>("Models/Cloth/Ship - Rigging");

			mRen = GetComponent<Renderer>();

			if (mRen != null)
			{
				// Index 0, or an index past the renderer's material slots, replaces the whole
				// material list with the single rigging material.
				if (materialIndex == 0 || mRen.sharedMaterials.Length <= materialIndex)
				{
					mRen.sharedMaterial = mMat0;
				}
				else
				{
					Material[] mats = mRen.sharedMaterials;
					mats[materialIndex] = mMat0;
					mRen.sharedMaterials = mats;
				}
			}
			else enabled = false;
		}

		void Start () { OnGraphics(); }

		void OnEnable () { GraphicsQuality.onChange += OnGraphics; }
		void OnDisable () { GraphicsQuality.onChange -= OnGraphics; }

		// The rigging is only shown at higher graphics settings
		void OnGraphics () { mRen.enabled = GraphicsQuality.level > 0.3f; }

		// Hide the rigging on death
		void OnDeath (Vehicle v)
		{
			// Reading .materials instantiates per-renderer copies, so clearing the colour affects
			// only this rigging and not the shared material.
			GetComponent<Renderer>().materials[materialIndex].color = Color.clear;
		}
	}
}
