/*
 * Switches the player's ship camera between its normal setup and a close third-person view, and
 * switches it back. Save captures the follow target, ship camera, camera transform, fog-of-war
 * effect and water material values once. Make3rdPerson calls Save if nothing is captured yet and
 * then overrides those values. Restore writes the captured values back, but only after a save and
 * only while the server's "3rdPerson" option is off. The static isDefault flag records which mode
 * is active for other code to read.
 */
using UnityEngine;

/// <summary>
/// Simple camera script that changes the breaking and offset values.
/// </summary>

public class GameCamera : MonoBehaviour
{
	static public GameCamera instance;
	static public bool isDefault = true;

	public Drararix.FollowCameraTarget followTarget;
	public ShipCamera shipCamera;

	float mRotStr;
	float mOffset;
	float mSlide;
	float mTilt;
	float mReflection;
    Vector3 mPos;
    Quaternion mRot;
    Transform mCamTrans;
	FOWImageEffect mFOW;
	Vector3 mWater;
	Renderer mWaterRen;
	Material mWaterMat;
	bool mSaved = false;

	void OnEnable () { instance = this; }
	void OnDisable ()
	{
		instance = null;
		isDefault = true;
	}

	void Start ()
	{
		if (TNManager.GetServerOption<bool>("3rdPerson")) Make3rdPerson();
	}

	/// <summary>
	/// Returns false without setting mSaved when the "Follow Player Ship" object or its ShipCamera
	/// child can't be found, so a later Make3rdPerson call tries to capture again.
	/// </summary>
	bool Save ()
	{
		if (followTarget == null)
		{
			GameObject go = GameObject.Find("Follow Player Ship");
			if (go == null) return false;
			followTarget = go.GetComponent<Drararix.FollowCameraTarget>();
		}

		if (shipCamera == null)
		{
			shipCamera = followTarget.GetComponentInChildren<ShipCamera>();
			if (shipCamera == null) return false;
		}

		mRotStr     = followTarget.rotationStrength;
		mOffset		= shipCamera.offsetAmount;
		mSlide		= shipCamera.slideRange;
		mTilt		= shipCamera.tiltAmount;
		mCamTrans   = shipCamera.transform;
		mPos		= mCamTrans.localPosition;
		mRot		= mCamTrans.localRotation;
		mFOW		= Camera.main != null ? Camera.main.GetComponent<FOWImageEffect>() : null;

		if (DrararixWater.instance != null)
		{
			mWaterRen = DrararixWater.instance.GetComponent<Renderer>();

			if (mWaterRen != null)
			{
				mWaterMat = mWaterRen.material;

				if (mWaterMat != null)
				{
					mReflection = mWaterMat.GetFloat("_ReflectionTint");
					mWater = mWaterRen.material.GetVector("_InvRanges");
				}
			}
		}

		mSaved = true;
		return true;
	}

	public void Make3rdPerson ()
	{
		// Capturing only once keeps the first, default values; saving again after the overrides
		// would make Restore put back the third-person values.
		if (!mSaved && !Save()) return;

		isDefault = false;
        followTarget.rotationStrength = 3f;
		shipCamera.offsetAmount	= 0f;
		shipCamera.slideRange	= 0f;
		shipCamera.tiltAmount	= 20f;
		mCamTrans.localPosition = new Vector3(0f, 4.4f, 0f);
		mCamTrans.localRotation = Quaternion.identity;

		if (mFOW != null) mFOW.enabled = false;

		if (mWaterMat != null)
		{
			Vector4 mult = mWater;
			mult.y = 0.03f;
			mWaterMat.SetFloat("_ReflectionTint", 0.2f);
			mWaterMat.SetVector("_InvRanges", mult);
		}
	}

	public void Restore ()
	{
		// A server that forces third person keeps this view for good, since Restore is ignored.
		if (mSaved && !TNManager.GetServerOption<bool>("3rdPerson"))
		{
			isDefault = true;
			followTarget.rotationStrength = mRotStr;
            shipCamera.offsetAmount = mOffset;
			shipCamera.slideRange	= mSlide;
			shipCamera.tiltAmount	= mTilt;
			mCamTrans.localPosition = mPos;
            mCamTrans.localRotation = mRot;

			if (mFOW != null) mFOW.enabled = true;

			if (mWaterMat != null)
			{
				mWaterMat.SetFloat("_ReflectionTint", mReflection);
				mWaterMat.SetVector("_InvRanges", mWater);
			}
		}
	}
}
