/*
 * A speed boost for damaged units. Activation charges 8 wood only from the local player's ship,
 * then applies BuffHaste with the Haste talent's strength and duration, doubling duration on a
 * crit. Spec 0 players shorten its cooldown with Def2.
 */
using UnityEngine;

/// <summary>
/// Speed boost ability.
/// </summary>

public class SkillHaste : GameSkill
{
	NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[1] { new NamedInt("wood", 8) };
			}
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == 0)
			{
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Def2"));
			}
			return base.cooldown;
		}
	}

	public override float baseCooldown { get { return 30f; } }
	public override string skillIcon { get { return "Skill - Haste"; } }
	public override SkillType type { get { return SkillType.Combat; } }

	public override bool isUsable
	{
		get
		{
			// Needs either health value below 0.7 and excludes quest units and poisoned units;
			// base.isUsable is not consulted.
			return (mUnit.health < 0.7f || mUnit.secondaryHealth < 0.7f) &&
				!mUnit.isQuestUnit && !mUnit.HasBuff<BuffPoison>();
		}
	}

	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	protected override void OnActivate ()
	{
		if (MyPlayer.myShip != mUnit || MyPlayer.SubtractResources(requiredResources))
		{
			float str, dur;
			bool hasTalent = mUnit.GetTalentData("Haste", out str, out dur);

			if (mUnit.doCrit) dur *= 2f;

			if (hasTalent)
			{
				mUnit.AddBuff("BuffHaste", str, dur);
			}
		}
		Deactivate();
	}
}
