using UnityEngine;

/// <summary>
/// Reduces the unit's mobility by three quarters.
/// </summary>

public class BuffChainShot : Buff
{
	[System.NonSerialized] int mVal = 0;

	public override void OnActivate ()
	{
		// Integer math rounds down; e.g. mobility 10 gives 7 removed. The same amount is stored so
		// deactivation restores exactly it.
		mVal = mUnit.GetStat(GameTools.statMobility, false) * 3 / 4;
		mUnit.AdjustStat(GameTools.statMobility, -mVal);
	}

	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statMobility, mVal); }
}
