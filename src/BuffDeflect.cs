using UnityEngine;

/// <summary>
/// Deflect: raises the unit's armour by its strength, in percent of its armour stat, so more of
/// each hit glances off. Added by the Deflect skill.
/// </summary>

public class BuffDeflect : Buff
{
	[System.NonSerialized] int mVal = 0;

	/// <summary>
	/// The amount added is kept so that deactivation takes back exactly it.
	/// </summary>
	public override void OnActivate ()
	{
		mVal = Mathf.RoundToInt(mUnit.GetStat(GameTools.statArmor, false) * strength * 0.01f);
		mUnit.AdjustStat(GameTools.statArmor, mVal);
	}

	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statArmor, -mVal); mVal = 0; }
}
