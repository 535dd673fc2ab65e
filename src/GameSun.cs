/*
 * Sets the time of day from the networked server clock and poses the sun by sampling its animation
 * at that time. The owning client picks the start time and sends it saved to others through
 * SetStartTime; until a start is known, non-owners do nothing. Each change of time samples the
 * first animation clip and copies the resulting direction, light color and intensity into static
 * fields for other code to read.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Updates the sun's rotation based on the current time of day.
/// </summary>

[RequireComponent(typeof(Animation))]
public class GameSun : TNBehaviour
{
	public float dayTime = 0.25f;
	public float dayLength = 120f; // 120 = 2 minutes for one full day

	static public Vector3 direction = Vector3.down;
	static public float time = 0.25f;
	static public Color color = Color.white;
	static public float intensity = 0.65f;

	static public bool isNightTime
	{
		get
		{
			// Night spans the wrap of the day, from 0.93 through 0 to 0.23.
			return (time < 0.23f || time > 0.93f);
		}
	}

	Animation mAnim;
	Transform mTrans;
	AnimationState mState;
	Light mLight;
	float mLastTime = -1f;
	float mLastQuality = -1f;

	void Awake ()
	{
		mTrans = transform;
		mLight = light;
	}

	long mStart = 0;

	void Update ()
	{
		if (TNManager.isJoiningChannel) return;

		// Zero means no start time yet; the owner sets it, others wait for the call.
		if (mStart == 0)
		{
			if (!tno.isMine) return;
			mStart = TNManager.serverTime;
			tno.Send("SetStartTime", Target.OthersSaved, mStart);
		}

		if (dayLength > 0f)
		{
			// Time runs from a quarter-day offset; with a dayLength of 120 and 60000 ms elapsed,
			// val is 0.25 + 0.5 = 0.75, and keeping only the fractional part wraps each full day
			// back to 0.
			double val = 0.25 + (TNManager.serverTime - mStart) * 0.001 / dayLength;
			dayTime = (float)(val - (long)val);
			time = dayTime;
		}

		if (mLastTime != dayTime)
		{
			mLastTime = dayTime;

			if (mAnim == null)
			{
				mAnim = GetComponent<Animation>();

				// Playing once creates the states; the component is then disabled so the clip only
				// moves when sampled by hand below.
				mAnim.Play();

				foreach (AnimationState s in mAnim)
				{
					mState = s;
					break;
				}

				mAnim.enabled = false;
			}

			mState.normalizedTime = dayTime;
			mAnim.enabled = true;
			mAnim.Sample();
			mAnim.enabled = false;

			direction = mTrans.rotation * Vector3.forward;
			color = mLight.color;
			intensity = mLight.intensity;
		}

		if (mLastQuality != GraphicsQuality.level)
		{
			mLastQuality = GraphicsQuality.level;
			UpdateShadows();
		}
	}

	public void UpdateShadows ()
	{
		// A toggle that raised the current UI event decides; otherwise the saved "Shadows"
		// preference equal to 1 turns hard shadows on.
		mLight.shadows = ((UIToggle.current != null) ? UIToggle.current.value : PlayerPrefs.GetInt("Shadows") == 1) ?
			LightShadows.Hard : LightShadows.None;
	}

	[RFC]
	protected void SetStartTime (long val) { mStart = val; }
}
