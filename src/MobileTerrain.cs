/*
 * Replaces the Unity terrain with a regular grid mesh sampled from terrain heights to cut
 * rendering cost. Terrain-modified and graphics-change events only set a flag; the rebuild then
 * runs in Update (skipped while the loading screen shows) or just before the object renders. Each
 * render also pushes PaintTerrain's splat textures into a private material copy.
 */
using UnityEngine;
using System;

/// <summary>
/// Unfortunately terrain rendering is kinda demanding, so this script replaces it with a mesh.
/// </summary>

public class MobileTerrain : MonoBehaviour
{
	public Material material;

	[NonSerialized] Vector3[] mVertices;
	[NonSerialized] int[] mTriangles;
	[NonSerialized] Mesh mMesh;
	[NonSerialized] MeshFilter mFilter;
	[NonSerialized] Renderer mRen;
	[NonSerialized] Material mMat;
	[NonSerialized] bool mRebuild = false;

	void OnEnable ()
	{
		ZoneCreator.onTerrainModified += Rebuild;
		GraphicsQuality.onChange += Rebuild;
	}

	void OnDisable ()
	{
		ZoneCreator.onTerrainModified -= Rebuild;
		GraphicsQuality.onChange -= Rebuild;
	}

	/// <summary>
	/// Deferring through a flag merges several events in one frame into a single rebuild.
	/// </summary>
	void Rebuild () { mRebuild = true; }

	void OnDestroy ()
	{
		if (mRen) Destroy(mRen);
		if (mFilter) Destroy(mFilter);
		if (mMesh) Destroy(mMesh);
		if (mMat) Destroy(mMat);
	}

	void Update ()
	{
		if (UILoadingScreen.isVisible) return;

		if (mRebuild) RebuildNow();
	}

	void OnWillRenderObject ()
	{
		if (mRebuild) RebuildNow();

		if (mMat != null && PaintTerrain.instance != null)
		{
			PaintTerrain.instance.UpdateShaderUniforms();
			mMat.SetTexture("_Splat0", PaintTerrain.instance.slopeTexture);
			mMat.SetTexture("_Splat1", PaintTerrain.instance.shoreTexture);
			mMat.SetTexture("_Splat2", PaintTerrain.instance.grassTexture);
			mMat.SetTexture("_Splat3", PaintTerrain.instance.hillTexture);
		}
	}

	[ContextMenu("Rebuild")]
	void RebuildNow ()
	{
		mRebuild = false;
		Terrain terrain = ZoneCreator.terrain ?? Terrain.activeTerrain;
		// The Unity terrain is disabled so only the generated mesh draws.
		terrain.enabled = false;

		// Terrain size
		int size = ZoneCreator.terrainSize + ZoneCreator.terrainPadding * 2;

		// Number of vertices per side, based on the graphics level
		int count = size / (GraphicsQuality.level < 0.2f ? 4 : 3);
		// Caps each side at 255, keeping 255 * 255 = 65025 vertices under the 65536 limit of
		// 16-bit mesh indices; a padded size of 600 at level 0.2 or above gives 200 per side.
		if (count > 255) count = 255;

		int vlen = count * count;

		// Create the vertices
		if (mVertices == null || mVertices.Length != vlen)
		{
			mVertices = new Vector3[vlen];
			// Clearing before the vertex count changes stops the old triangles from referencing
			// vertices past the end of the new array.
			if (mMesh != null) mMesh.Clear();
		}

		// Spacing puts the first and last vertices on the edges of a grid centred on the origin;
		// for size 600 and count 200, f is about 3.015 and x runs from -300 to 300.
		float f = size / (count - 1f);
		Vector3 v = Vector3.zero;
		float off = -size * 0.5f;

		for (int z = 0; z < count; ++z)
		{
			v.z = off + z * f;

			for (int x = 0; x < count; ++x)
			{
				v.x = off + x * f;
				v.y = GameTools.SampleHeight(v);
				mVertices[x + z * count] = v;
			}
		}

		// Create the triangle indices
		int index = 0;
		int max = (count - 1);
		int ilen = max * max * 6;

		if (mTriangles == null || mTriangles.Length != ilen)
		{
			mTriangles = new int[ilen];
		}

		for (int z = 0; z < max; ++z)
		{
			for (int x = 0; x < max; ++x)
			{
				// Two triangles per grid cell, six indices, using the cell's four corners in a
				// consistent winding order.
				mTriangles[index++] = x + 1 + (z + 1) * count;
				mTriangles[index++] = x + z * count;
				mTriangles[index++] = x + (z + 1) * count;

				mTriangles[index++] = x + 1 + (z + 1) * count;
				mTriangles[index++] = x + 1 + z * count;
				mTriangles[index++] = x + z * count;
			}
		}

		// Fill the mesh
		if (mMesh == null)
		{
			mMesh = new Mesh();
			mMesh.vertices = mVertices;
			mMesh.triangles = mTriangles;
			mMesh.RecalculateNormals();

			GameObject go = gameObject;
			mFilter = NGUITools.AddMissingComponent<MeshFilter>(go);
			mFilter.mesh = mMesh;
			// The material is copied so the per-render SetTexture calls do not change the shared
			// asset.
			mMat = new Material(material);
			mRen = NGUITools.AddMissingComponent<MeshRenderer>(go);
			mRen.sharedMaterial = mMat;
			mRen.castShadows = false;
		}
		else
		{
			mMesh.vertices = mVertices;
			mMesh.triangles = mTriangles;
			mMesh.RecalculateNormals();
		}
	}
}
