using UnityEngine;

/// <summary>
/// Sample buff implementation. Modifies stats based on strength.
/// </summary>

public class BuffDefense : Buff
{
	/// <summary>
	/// The same rounded strength is added and later removed, so strength must stay fixed while
	/// active.
	/// </summary>
	public override void OnActivate () { mUnit.AdjustStat(GameTools.statArmor, Mathf.RoundToInt(strength)); }
	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statArmor, -Mathf.RoundToInt(strength)); }
}
