/*
 * Gives a unit bonuses based on the current GameWorld.region. Hull gains a tenth of the hull stat
 * while that region is dominated by the unit's faction, and damage gains a twentieth of hull for
 * each dominated neighbouring zone. Both are rechecked on activation and then every five seconds.
 * The applied amounts are kept in fields, so each change takes off the old bonus before adding the
 * new one, and deactivation removes both.
 */
using UnityEngine;

/// <summary>
/// Hull and Damage bonus for units in and next to regions controlled by their faction.
/// </summary>

public class BuffControlBonus : Buff
{
	[System.NonSerialized] int mDamage = 0;
	[System.NonSerialized] int mHull = 0;

	protected override string notificationText { get { return null; } }

	/// <summary>
	/// Checks only the four orthogonal neighbours, so the count runs from 0 to 4; a missing region
	/// or a unit with faction ID 0 gives 0.
	/// </summary>
	public static int CountNearbyControl (GameUnit unit)
	{
		ZoneData zd = GameWorld.region;
		if (zd == null) return 0;
		int faction = unit.factionID;
		if (faction == 0) return 0;
		int count = 0;

		ZoneData z = GameWorld.GetZone(zd.x - 1, zd.y);
		if (z != null && z.dominantPlayerFaction == faction) ++count;

		z = GameWorld.GetZone(zd.x + 1, zd.y);
		if (z != null && z.dominantPlayerFaction == faction) ++count;

		z = GameWorld.GetZone(zd.x, zd.y - 1);
		if (z != null && z.dominantPlayerFaction == faction) ++count;

		z = GameWorld.GetZone(zd.x, zd.y + 1);
		if (z != null && z.dominantPlayerFaction == faction) ++count;
		return count;
	}

	public static bool IsInControlledRegion (GameUnit unit)
	{
		ZoneData zd = GameWorld.region;
		if (zd == null) return false;
		int faction = unit.factionID;
		if (faction == 0) return false;
		return zd.dominantPlayerFaction == faction;
	}

	public override void OnActivate ()
	{
		PeriodicBuff();
		InvokeRepeating("PeriodicBuff", 5.0f, 5.0f);
	}

	void PeriodicBuff ()
	{
		int newHull = IsInControlledRegion(mUnit) ? mUnit.GetStat(GameTools.statHull, false) / 10 : 0;
		// With a hull stat of 400, a dominated region and two dominated neighbours, hull rises by
		// 40 and damage by 20 * 2 = 40.
		int newDmg = (mUnit.GetStat(GameTools.statHull, false) / 20) * CountNearbyControl(mUnit);

		if (mHull != newHull)
		{
			if (mHull != 0) mUnit.AdjustStat(GameTools.statHull, -mHull);
			mHull = newHull;
			mUnit.AdjustStat(GameTools.statHull, mHull);
		}

		if (mDamage != newDmg)
		{
			if (mDamage != 0) mUnit.AdjustStat(GameTools.statDamage, -mDamage);
			mDamage = newDmg;
			mUnit.AdjustStat(GameTools.statDamage, mDamage);
		}
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("PeriodicBuff");
		mUnit.AdjustStat(GameTools.statDamage, -mDamage);
		mUnit.AdjustStat(GameTools.statHull, -mHull);
		mDamage = 0;
		mHull = 0;
	}
}
