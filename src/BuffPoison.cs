using UnityEngine;

/// <summary>
/// Poison: damage over time. The unit loses its strength in hit points every second, ignoring
/// armour, credited to the source. A poisoned unit can't use Haste, and a poisoned AI ship
/// keeps its full speed near enemies instead of easing off.
/// </summary>

public class BuffPoison : Buff
{
	const float interval = 0.5f;

	[System.NonSerialized] float mNextTick = 0f;

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;
			PeriodicPoison();
		}
	}

	void PeriodicPoison ()
	{
		// Only the client that applies damage from this source deals the tick
		if (!mUnit.isActive || !mUnit.CanApplyDamageFrom(source)) return;

		float dmg = GameConfig.AdjustDamage(strength * interval, source, mUnit);
		float hp = mUnit.maxHealth;

		// AdjustHP takes a fraction of the maximum health
		if (dmg > 0f && hp > 0f) mUnit.AdjustHP(-dmg / hp, 0f, source, 1f);
	}
}
