using UnityEngine;

/// <summary>
/// Volley variant that trades accuracy for a higher critical chance.
/// </summary>

public class SkillRecklessVolley : SkillVolley
{
	public override string skillIcon	{ get { return "Skill - Reckless Volley"; } }
	public override float baseCooldown	{ get { return 5f; } }
	/// <summary>
	/// Spread is the base deviation plus one, then ten percent wider.
	/// </summary>
	protected override float deviation	{ get { return (mGuns.baseDeviation + 1f) * 1.1f; } }
	/// <summary>
	/// Damage scales with cooldown over base cooldown, so cooldown reductions also lower damage per
	/// shot.
	/// </summary>
	protected override float damage		{ get { return base.damage * (cooldown / baseCooldown); } }
	/// <summary>
	/// Adds a flat 0.5 to the base critical chance.
	/// </summary>
	protected override float crit		{ get { return mGuns.baseCrit + 0.5f; } }
}
