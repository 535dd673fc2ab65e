using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws a path as a textured ribbon just above the water, following a smooth curve through the added points.
/// The ribbon fades towards 'targetAlpha', and every path is also multiplied by 'globalAlpha'.
/// </summary>

public class SplinePath : MonoBehaviour
{
	/// <summary>
	/// Alpha shared by every path.
	/// </summary>

	static public float globalAlpha = 1f;

	/// <summary>
	/// Alpha this path fades towards.
	/// </summary>

	public float targetAlpha = 1f;

	/// <summary>
	/// Texture and shader of the ribbon.
	/// </summary>

	public Texture2D texture;
	public Shader shader;

	// Width of the ribbon, its height above the water and the curve's subdivisions between two points
	const float ribbonWidth = 1.5f;
	const float ribbonHeight = 0.1f;
	const int subdivisions = 4;

	[System.NonSerialized] List<Vector3> mPoints = new List<Vector3>();
	[System.NonSerialized] Mesh mMesh;
	[System.NonSerialized] Material mMat;
	[System.NonSerialized] float mAlpha = 0f;
	[System.NonSerialized] bool mRebuild = false;

	/// <summary>
	/// Remove all points.
	/// </summary>

	public void Clear ()
	{
		mPoints.Clear();
		mRebuild = true;
	}

	/// <summary>
	/// Add a point at the end of the path.
	/// </summary>

	public void Add (Vector3 pos)
	{
		mPoints.Add(pos);
		mRebuild = true;
	}

	void OnDestroy ()
	{
		if (mMesh != null) Destroy(mMesh);
		if (mMat != null) Destroy(mMat);
	}

	void Update ()
	{
		mAlpha = NGUIMath.SpringLerp(mAlpha, targetAlpha, 8f, Time.deltaTime);
		if (mRebuild) Rebuild();
		if (mMat != null) mMat.color = new Color(1f, 1f, 1f, mAlpha * globalAlpha);
	}

	/// <summary>
	/// Point on the Catmull-Rom curve between p1 and p2.
	/// </summary>

	static Vector3 Interpolate (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	/// <summary>
	/// Build the ribbon's mesh along the curve.
	/// </summary>

	void Rebuild ()
	{
		mRebuild = false;

		if (mMesh == null)
		{
			mMesh = new Mesh();
			mMesh.name = "Spline Path";
			mMat = new Material(shader);
			mMat.mainTexture = texture;
			gameObject.AddComponent<MeshFilter>().sharedMesh = mMesh;
			gameObject.AddComponent<MeshRenderer>().sharedMaterial = mMat;
		}

		mMesh.Clear();
		if (mPoints.Count < 2) return;

		// Points along the curve
		List<Vector3> curve = new List<Vector3>();
		int last = mPoints.Count - 1;

		for (int i = 0; i < last; ++i)
		{
			Vector3 p0 = mPoints[Mathf.Max(i - 1, 0)];
			Vector3 p1 = mPoints[i];
			Vector3 p2 = mPoints[i + 1];
			Vector3 p3 = mPoints[Mathf.Min(i + 2, last)];
			for (int s = 0; s < subdivisions; ++s) curve.Add(Interpolate(p0, p1, p2, p3, (float)s / subdivisions));
		}
		curve.Add(mPoints[last]);

		// Two vertices across the ribbon for each point, the texture running along it
		int count = curve.Count;
		Vector3[] verts = new Vector3[count * 2];
		Vector2[] uvs = new Vector2[count * 2];
		int[] tris = new int[(count - 1) * 6];
		float distance = 0f;

		for (int i = 0; i < count; ++i)
		{
			Vector3 dir = curve[Mathf.Min(i + 1, count - 1)] - curve[Mathf.Max(i - 1, 0)];
			dir.y = 0f;
			Vector3 side = Vector3.Cross(Vector3.up, dir.normalized) * (ribbonWidth * 0.5f);
			Vector3 p = curve[i];
			p.y = ribbonHeight;
			if (i > 0) distance += Vector3.Distance(curve[i - 1], curve[i]);

			verts[i * 2] = p - side;
			verts[i * 2 + 1] = p + side;
			uvs[i * 2] = new Vector2(0f, distance / ribbonWidth);
			uvs[i * 2 + 1] = new Vector2(1f, distance / ribbonWidth);
		}

		for (int i = 0, t = 0; i + 1 < count; ++i)
		{
			int v = i * 2;
			tris[t++] = v;
			tris[t++] = v + 2;
			tris[t++] = v + 1;
			tris[t++] = v + 1;
			tris[t++] = v + 2;
			tris[t++] = v + 3;
		}

		mMesh.vertices = verts;
		mMesh.uv = uvs;
		mMesh.triangles = tris;
		mMesh.RecalculateBounds();
	}
}
