using UnityEngine;

/// <summary>
/// Regeneration, attached by specialists: slowly repairs the ship's hull, half a percent of the
/// full hull every second (empty to full in 200 seconds), while it's afloat.
/// </summary>

public class Regeneration : Buff
{
	const float interval = 1f;
	const float rate = 0.005f;

	[System.NonSerialized] float mNextTick = 0f;

	protected override string notificationText { get { return null; } }

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;

			// Only the owner mends the ship, so the repair is made once for everyone
			if (mUnit.isMine && mUnit.isActive && mUnit.health < 1f)
				mUnit.AdjustHP(rate * interval, 0f, null, 1f);
		}
	}
}
