using UnityEngine;

/// <summary>
/// Haste: raises the unit's speed by its strength, in percent of its speed stat. Added by the
/// Haste skill.
/// </summary>

public class BuffHaste : Buff
{
	[System.NonSerialized] int mVal = 0;

	/// <summary>
	/// The amount added is kept so that deactivation takes back exactly it.
	/// </summary>
	public override void OnActivate ()
	{
		mVal = Mathf.RoundToInt(mUnit.GetStat(GameTools.statSpeed, false) * strength * 0.01f);
		mUnit.AdjustStat(GameTools.statSpeed, mVal);
	}

	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statSpeed, -mVal); mVal = 0; }
}
