/*
 * Eases this object toward a target's position and, if enabled, its rotation, using spring
 * interpolation timed by RealTime rather than Time.
 */
using UnityEngine;

/// <summary>
/// Follow the specified target.
/// </summary>

public class FollowTarget : MonoBehaviour
{
	public Transform target;
	public bool position = true;
	public bool rotation = false;

	void Start ()
	{
		mLastTime = RealTime.time;
	}

	Transform mTrans;
	Vector3 mPos;
	Quaternion mRot;
	/// <summary>
	/// Seeded in Start, so the first Update's delta covers one frame rather than the whole time
	/// since startup.
	/// </summary>
	float mLastTime;

	void Update ()
	{
		if (mTrans == null) mTrans = transform;

		// mPos and mRot keep their last sampled values, so losing the target leaves the object
		// easing to where it was last seen.
		if (target != null)
		{
			if (position) mPos = target.position;
			if (rotation) mRot = target.rotation;
		}

		// Smoothly move the position
		float delta = RealTime.time - mLastTime;
		mLastTime = RealTime.time;

		if (position) mTrans.position = NGUIMath.SpringLerp(mTrans.position, mPos, 10f, delta);
		if (rotation) mTrans.rotation = NGUIMath.SpringLerp(mTrans.rotation, mRot, 10f, delta);
	}
}
