/*
 * Each frame, eases this part's local rotation toward a tilt proportional to the parent ship's
 * steering input. It can play a creak once each time a hard turn switches to the other side.
 */
using UnityEngine;

public class ShipSteering : MonoBehaviour
{
	public Vector3 steeringRange = new Vector3(0f, 0f, 0f);
	public bool keepStartingRotation = true;
	public bool sound = false;
	public bool worksInWater = false;
	Transform mTrans;
	Quaternion mBaseRot;

	GameShip mUnit;
	GameAirShip mAir;
	/// <summary>
	/// Side of the last creak (-1 or 1); starting at 0 lets the first hard turn either way play it.
	/// </summary>
	float mLast = 0f;

	void Start ()
	{
		mTrans = transform;
		mBaseRot = mTrans.localRotation;
		mUnit = gameObject.GetComponentInParent<GameShip>();
		mAir = mUnit as GameAirShip;
	}

	void Update ()
	{
		if (mUnit && mUnit.isActive)
		{
			// Slerp fraction per frame, so the part eases toward its target; at 60 fps this is
			// about 0.033.
			float coefficient = Time.deltaTime * 2f;
			float steer = 0f;

			if (worksInWater || mAir == null || mAir.isFlying)
			{
				// Mathf.Sign returns 1 for zero, so reversing (negative y) mirrors the turn.
				steer = mUnit.moveAxis.x * Mathf.Sign(mUnit.moveAxis.y);
			}

			Quaternion rot;

			// A negative steer blends toward the mirrored range by -steer; for example, -0.5 gives
			// half of -steeringRange.
			if (steer < 0) 
			{
				rot = Quaternion.Euler(-steeringRange);
				rot = Quaternion.Slerp(Quaternion.identity, rot, -steer);
			}
			else
			{
				rot = Quaternion.Euler(steeringRange);
				rot = Quaternion.Slerp(Quaternion.identity, rot, steer);
			}

			if (keepStartingRotation)
			{
				mTrans.localRotation = Quaternion.Slerp(mTrans.localRotation, mBaseRot * rot, coefficient);
			}
			else
			{
				mTrans.localRotation = Quaternion.Slerp(mTrans.localRotation, rot, coefficient);
			}

			if (sound)
			{
				if (steer < -0.5f && mLast != -1f)
				{
					mLast = -1f;

					if (sound && mUnit.isCameraTarget && GameAudio.instance != null)
						GameAudio.Play(GameAudio.instance.mastCreak, 0.5f);
				}
				else if (steer > 0.5f && mLast != 1f)
				{
					mLast = 1f;

					if (sound && mUnit.isCameraTarget && GameAudio.instance != null)
						GameAudio.Play(GameAudio.instance.mastCreak, 0.5f);
				}
			}
		}
	}
}
