using UnityEngine;
using Drararix;

/// <summary>
/// Camera effects.
/// </summary>

public class ShipCamera : MonoBehaviour
{
	/// <summary>
	/// Transform offset.
	/// </summary>

	public Transform offsetTransform;
	public Transform slideTransform;
	public Transform tiltTransform;

	public float offsetAmount = 10f;
	public float tiltAmount = 10f;
	public float slideRange = 3f;

	float mOffsetAmount = 10f;
	float mStrength  = 0f;
	Vector3 mStartingOffset;
	Vector3 mStartingSlide;
	Vector3 mStartingRot;
	Vector3 mForward = Vector3.forward;
	bool mPanCamera = false;
	Vector2 mOffset = Vector3.zero;
	float mHalfTerrainSize;

	void Start ()
	{
		mHalfTerrainSize = ZoneCreator.terrainSize * 0.5f - 1f;

		// Remember the starting rotation and position
		if (offsetTransform != null) mStartingOffset = offsetTransform.localPosition;
		if (slideTransform != null) mStartingSlide = slideTransform.localPosition;
		if (tiltTransform != null) mStartingRot = tiltTransform.localRotation.eulerAngles;
		mPanCamera = PlayerPrefs.GetInt("Pan Camera", 1) == 1;
	}

	/// <summary>
	/// Sets the pan camera flag and saves it.
	/// </summary>

	public void SetPanCamera ()
	{
		mPanCamera = UIToggle.current.value;
		PlayerPrefs.SetInt("Pan Camera", mPanCamera ? 1 : 0);
	}

	/// <summary>
	/// Update the transform's local offset on LateUpdate().
	/// </summary>

	void LateUpdate ()
	{
		float target = 0f;
		bool advanced = false;

		if (ShipCameraTarget.target != null)
		{
			float movement = Mathf.Abs(ShipCameraTarget.target.moveAxis.y);

			if (ShipCameraTarget.target.dockedTown == null || ShipCameraTarget.target.isInCombat || movement > 0.05f)
			{
				// Advanced mode when using a spyglass or when the ship is a boss
				advanced = ShipCameraTarget.target.HasBuff<Spyglass>() || ShipCameraTarget.target.GetStat("Boss", true) > 1;

#if !REALISTIC
				// Rotate the sliding vector to match the ship's forward vector
				mForward = ShipCameraTarget.target.forward;
				mForward.y = 0f;
#endif
				if (UITown.isVisible)
				{
					target = Mathf.Clamp01(ShipCameraTarget.target.moveAxis.y);
				}
				else if (ShipCameraTarget.target.dockedTown != null && ShipCameraTarget.target.dockedTown.factionID == ShipCameraTarget.target.factionID)
				{
					target = movement * 0.5f + 0.5f;
				}
				else
				{
					target = movement * 0.25f + 0.75f;
				}
			}
		}

		float limitPan = offsetAmount;

		// Zoom farther in advanced mode
		if (advanced)
		{
			target = 1f;

			// But leave a bit of wiggle room around the borders
			Vector3 pos = ShipCameraTarget.target.position;

			if (Mathf.Abs(pos.x) < mHalfTerrainSize && Mathf.Abs(pos.z) < mHalfTerrainSize)
			{
				GameAirShip air = ShipCameraTarget.target as GameAirShip;
				if (air == null || air.isFlying)
					limitPan += ShipCameraTarget.target.zoomBonus;
			}
		}

		float delta = (target < mStrength) ? Time.deltaTime * 0.5f : Time.deltaTime;
		mStrength = Mathf.Lerp(mStrength, target, delta);
		mOffsetAmount = Mathf.Lerp(mOffsetAmount, limitPan, delta);

		if (offsetTransform != null && mOffsetAmount != 0f)
		{
			Vector3 pos = mStartingOffset;
			pos.z -= mOffsetAmount * mStrength;
			pos.y = Mathf.Lerp(1f, -1f, mStrength);
			offsetTransform.localPosition = pos;
		}

		if (slideTransform != null && slideRange != 0f)
		{
			Vector3 relative = mForward;
			relative.x = 0f;
			relative.z *= mStrength * slideRange;

			if (mPanCamera && ShipCameraTarget.target != null && ShipCameraTarget.target.dockedTown == null)
			{
				float strength = 2f;
				float mod = delta;

				if (advanced)
				{
					strength = 4f;
					mod = delta * 0.5f;
				}

				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					if (UIWindow.current == null)
					{
						Vector2 dir = InputManager.rightThumb;
						mOffset = Vector2.Lerp(mOffset, dir * strength, mod);
					}
				}
				else
				{
					Vector2 mouse = InputManager.secondaryTouch;
					mouse.x = (mouse.x - Screen.width * 0.5f) / Screen.height;
					mouse.y = (mouse.y - Screen.height * 0.5f) / Screen.height;

					mouse.x = Mathf.Clamp(mouse.x * 2f, -1f, 1f) * strength;
					mouse.y = Mathf.Clamp(mouse.y * 2f, -1f, 1f) * strength;
					mOffset = Vector2.Lerp(mOffset, mouse, mod);
				}
			}
			else
			{
				mOffset = Vector2.Lerp(mOffset, Vector2.zero, delta);
			}

			relative.x += mOffset.x;
			relative.z += mOffset.y;

			slideTransform.localPosition = Vector3.Lerp(slideTransform.localPosition, mStartingSlide + relative, delta * 4f);
		}

		if (tiltTransform != null && tiltAmount != 0f)
		{
			Vector3 pos = mStartingRot;
			pos.x -= tiltAmount * mStrength;
			tiltTransform.localRotation = Quaternion.Euler(pos);
		}
	}
}
