/*
 * A targetable support skill that puts BuffImprove on a unit picked by the targeting system. It
 * uses strength and duration from the Improve talent. Spec 2 players shorten its cooldown with
 * Sup2.
 */
using UnityEngine;

/// <summary>
/// Improve target skill ability.
/// </summary>

public class SkillImprove : TargetableSkill
{
	NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[2]
				{
					new NamedInt("powder", 10),
					new NamedInt("stone", 10)
				};
			}
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == 2)
			{
				// Sup2 acts as a percentage cut: a base.cooldown of 12 with Sup2 50 gives 6.
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Sup2"));
			}
			return base.cooldown;
		}
	}

	public override string skillIcon { get { return "Skill - Build"; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.Unit; } }
	public override float baseCooldown { get { return 12f; } }
	public override float minRange { get { return 1f; } }
	public override float maxRange { get { return 8f; } }
	public override string[] raycastLayers { get { return new string[2] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Ground Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	/// <summary>
	/// Update the target's color.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		// Reads the inherited mTarget rather than the target parameter; any snapped unit is
		// accepted, with no faction check here.
		if (mTarget.unit != null) return null;
		target.color = Color.red;
		return "Invalid target";
	}

	/// <summary>
	/// Actual trigger procedure.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		// base.OnUse is not called here; the buff is applied only when a unit is targeted and the
		// Improve talent exists, otherwise nothing happens.
		float dur, str;

		if (mTarget.unit != null && mUnit.GetTalentData("Improve", out str, out dur))
		{
			mTarget.unit.AddBuff("BuffImprove", str, dur);
		}
	}
}
