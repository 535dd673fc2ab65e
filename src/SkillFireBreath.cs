/*
 * Activates every ShipFireBreath component under the unit with strength and duration from the
 * Inferno talent data. It charges 3 powder only when the unit is the local player's ship. The
 * components are looked up on the first activation and cached for later ones.
 */
using UnityEngine;

/// <summary>
/// Ability to fire off a directional fire breath.
/// </summary>

public class SkillFireBreath : GameSkill
{
	[System.NonSerialized] NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[1] { new NamedInt("powder", 3) };
			}
			return reqRes;
		}
	}

	[System.NonSerialized]
	ShipFireBreath[] mBreaths;

	public override string skillIcon { get { return "Skill - Fire Breath"; } }

	public override SkillType type
	{
		get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Generic; }
	}

	public override float baseCooldown { get { return 12f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	public override bool isUsable
	{
		get
		{
			// Player units in a contested regular-type zone cannot use it while under the
			// white-flag buff.
			if (!base.isUsable || (mUnit.player != null && GameZone.isRegularType && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)) return false;
			return true;
		}
	}

	protected override void OnActivate ()
	{
		if (MyPlayer.myShip != mUnit || MyPlayer.SubtractResources(requiredResources))
		{
			float duration, str;
			mUnit.GetTalentData("Inferno", out str, out duration);

			if (mUnit.doCrit) duration *= 2f;

			// Strength is scaled by 2% of the midpoint between max damage and twice max support;
			// str 10 with maxDamage 40 and maxSupport 30 gives midpoint 50, factor 1.0, so
			// strength stays 10.
			str *= 0.02f * Mathf.Lerp(mUnit.maxDamage, mUnit.maxSupport * 2f, 0.5f);

			if (mUnit.player != null)
			{
				int spec = mUnit.player.specialization;

				if (spec == 2)
				{
					// Spec 2 players add their Sup3 strength as a percentage.
					str *= 1f + 0.01f * mUnit.GetTalentStrength("Sup3");
				}
			}

			// Activate every fire breath on the ship
			if (mBreaths == null) mBreaths = mUnit.GetComponentsInChildren<ShipFireBreath>();

			// With no fire breath components found, only a warning is logged and nothing fires.
			if (mBreaths.Length != 0)
			{
				for (int i = 0, imax = mBreaths.Length; i < imax; ++i)
				{
					ShipFireBreath fb = mBreaths[i];
					fb.Activate(str, duration);
				}
			}
			else Debug.LogWarning("No Fire Breath script found");
		}
		Deactivate();
	}
}
