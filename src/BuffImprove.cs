using UnityEngine;

/// <summary>
/// Improve: raises the target unit's hull and damage by its strength, in percent of those stats.
/// Put on a unit (a ship, or a structure such as a tower) by the Improve skill.
/// </summary>

public class BuffImprove : Buff
{
	[System.NonSerialized] int mHull = 0;
	[System.NonSerialized] int mDamage = 0;

	/// <summary>
	/// The amounts added are kept so that deactivation takes back exactly them.
	/// </summary>
	public override void OnActivate ()
	{
		mHull = Mathf.RoundToInt(mUnit.GetStat(GameTools.statHull, false) * strength * 0.01f);
		mDamage = Mathf.RoundToInt(mUnit.GetStat(GameTools.statDamage, false) * strength * 0.01f);
		mUnit.AdjustStat(GameTools.statHull, mHull);
		mUnit.AdjustStat(GameTools.statDamage, mDamage);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statHull, -mHull);
		mUnit.AdjustStat(GameTools.statDamage, -mDamage);
		mHull = 0;
		mDamage = 0;
	}
}
