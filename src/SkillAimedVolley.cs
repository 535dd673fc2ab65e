/*
 * Aimed variant of the volley skill, with a 7-second base cooldown, a tighter spread, shots one
 * unit faster, and damage scaled by a cooldown ratio.
 */
using UnityEngine;

/// <summary>
/// Aimed volley skill.
/// </summary>

public class SkillAimedVolley : SkillVolley
{
	public override string skillIcon { get { return "Skill - Aimed Volley"; } }
	public override float baseCooldown { get { return 7f; } }

	/// <summary>
	/// Shrinks the gun's base spread but never below 1: base deviation 5 gives (5 - 1) * 0.9 = 3.6,
	/// while anything up to about 2.1 clamps to 1.
	/// </summary>
	protected override float deviation { get { return Mathf.Max(1f, (mGuns.baseDeviation - 1f) * 0.9f); } }
	protected override float damage { get { return base.damage * (cooldown / base.cooldown); } }
	protected override float velocity { get { return mGuns.baseVelocity + 1f; } }
}
