using UnityEngine;

/// <summary>
/// Sample buff implementation. Modifies stats based on strength.
/// </summary>

public class BuffDamage : Buff
{
	protected override string notificationText { get { return Localization.Get(GameTools.statDamage); } }

	/// <summary>
	/// Both calls round the same strength, so the two adjustments cancel only if strength doesn't
	/// change while the buff is active.
	/// </summary>
	public override void OnActivate () { mUnit.AdjustStat(GameTools.statDamage, Mathf.RoundToInt(strength)); }
	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statDamage, -Mathf.RoundToInt(strength)); }
}
