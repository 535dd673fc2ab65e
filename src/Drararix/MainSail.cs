using UnityEngine;

namespace Drararix
{
/// <summary>
/// Attach this script to the main sail object.
/// </summary>

public class MainSail : MonoBehaviour
{
	bool mState = true;
	GameShip mShip;
	Transform mTrans;
	Vector3 mStartPos;
	public float heightAdjustment = 0f;

	void Start ()
	{
		mTrans = transform;
		mShip = NGUITools.FindInParents<GameShip>(gameObject);
		mStartPos = mTrans.localPosition;
	}

	void Update ()
	{
		if (!mShip.isActive) return;
		Vector3 wind;
		float windStrength;
		GameWind.GetAt(mTrans.position, out wind, out windStrength, false);
		// The sail is raised only while moving forward (axis above 0.1) with the wind coming from
		// behind.
		bool state = (mShip.moveAxis.y > 0.1f && Vector3.Dot(mShip.flatForward, wind) > 0f);

		if (mState != state)
		{
			mState = state;

			// If this is our ship, play a sound effect
			if (mShip.isCameraTarget && GameAudio.instance != null)
			{
				GameAudio.Play(GameAudio.instance.sailFlap, 0.2f);
			}

			// Animate the sail out of the way
			Vector3 pos = mStartPos;
			// Lowered sails sit at the start position; raised sails shift up by heightAdjustment.
			if (!state) pos.y += heightAdjustment;
			TweenPosition.Begin(gameObject, 1f, pos);
		}
	}
}
}
