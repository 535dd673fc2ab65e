using UnityEngine;

/// <summary>
/// Lowers the unit's armour by its strength, in armour points, for its duration. Corrosive hits
/// put it on their target.
/// </summary>

public class DebuffArmor : Buff
{
	/// <summary>
	/// The same rounded strength is taken away and later given back; Refresh re-applies it when
	/// the strength changes.
	/// </summary>
	public override void OnActivate () { mUnit.AdjustStat(GameTools.statArmor, -Mathf.RoundToInt(strength)); }
	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statArmor, Mathf.RoundToInt(strength)); }
}
