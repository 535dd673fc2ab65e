/*
 * Costs 4 wood and 4 stone, but only when the activating unit is the local player's ship. The
 * skill then applies BuffDeflect using the strength and duration from the Deflect talent. It
 * deactivates itself at the end whether or not the cost was paid.
 */
using UnityEngine;

/// <summary>
/// Deflect buff ability. Applies the deflect buff for a limited time.
/// </summary>

public class SkillDeflect : GameSkill
{
	NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[] { new NamedInt("wood", 4), new NamedInt("stone", 4) };
			}
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			// Spec 0 players cut the cooldown by their Def2 strength as a percentage; strength 25
			// gives Lerp(cd, 0, 0.25), three quarters of it.
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == 0)
			{
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Def2"));
			}
			return base.cooldown;
		}
	}

	public override string skillIcon { get { return "Skill - Deflect"; } }
	public override bool isUsable { get { return true; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override float baseCooldown { get { return 18f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	protected override void OnActivate ()
	{
		if (MyPlayer.myShip != mUnit || MyPlayer.SubtractResources(requiredResources))
		{
			float str, dur;
			bool hasTalent = mUnit.GetTalentData("Deflect", out str, out dur);

			// A crit doubles duration; the buff is added only if the unit has the Deflect talent.
			if (mUnit.doCrit) dur *= 2f;

			if (hasTalent)
			{
				mUnit.AddBuff("BuffDeflect", str, dur);
			}
		}
		Deactivate();
	}
}
