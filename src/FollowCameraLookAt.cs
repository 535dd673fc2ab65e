using UnityEngine;
using System;

/// <summary>
/// Keeps the object positioned where the main camera's view meets the ground plane.
/// </summary>

public class FollowCameraLookAt : MonoBehaviour
{
	public GameObject root;
	[Range(0f,1f)] public float graphicsLevel = 0.5f;

	[NonSerialized] Plane mPlane;
	[NonSerialized] Transform mTrans;
	[NonSerialized] Transform mCamTrans;
	[NonSerialized] bool mActive = true;

	/// <summary>
	/// Start is called for the first time
	/// </summary>

	void Start()
	{
		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0f);

		if (root != null)
		{
			// Below graphicsLevel the root is hidden at once, so it never shows for a frame.
			if (GraphicsQuality.level < graphicsLevel)
			{
				mActive = false;
				root.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Follow the point the camera is looking at
	/// </summary>

	void Update()
	{
		// Re-evaluated each frame so quality changes at run time show or hide the root.
		bool active = GraphicsQuality.level >= graphicsLevel;

		if (mActive != active)
		{
			mActive = active;
			if (root != null) root.SetActive(active);
		}
		if (!active) return;

		if (mCamTrans == null)
		{
			if (Camera.main == null) return;
			mCamTrans = Camera.main.transform;
		}

		// A camera looking level or upward never hits the y = 0 plane, and the object then stays
		// where it was.
		Ray ray = new Ray(mCamTrans.position, mCamTrans.forward);
		float dist;

		if (mPlane.Raycast(ray, out dist))
		{
			Vector3 pos = ray.GetPoint(dist);
			// Only x and z follow the hit point; the object's own height is kept.
			Vector3 trans = mTrans.position;
			trans.x = pos.x;
			trans.z = pos.z;
			mTrans.position = trans;
		}
	}
}
