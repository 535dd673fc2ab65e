using UnityEngine;

/// <summary>
/// Raises the unit's hull by its strength, in hull points. The Def1 specialisation aura keeps it
/// refreshed on the ships around the one that has the talent.
/// </summary>

public class BuffHull : Buff
{
	protected override string notificationText { get { return Localization.Get(GameTools.statHull); } }

	/// <summary>
	/// The same rounded strength is added and later removed; Refresh re-applies it when the
	/// strength changes.
	/// </summary>
	public override void OnActivate () { mUnit.AdjustStat(GameTools.statHull, Mathf.RoundToInt(strength)); }
	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statHull, -Mathf.RoundToInt(strength)); }
}
