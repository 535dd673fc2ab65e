/*
 * Lobs a fog barrel onto water near a chosen point. OnUse adds random scatter to the aim and
 * computes the mortar launch velocity. If the unit has the Fog talent, it works out duration,
 * strength and clinging, then broadcasts OnFogBarrel. Each client then plays the sound and spawns
 * its own barrel from the same arguments. GetAimTarget leads moving ship targets.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Skill allows the ship to throw a fog barrel at a location.
/// </summary>

public class SkillFog : TargetableSkill
{
	NamedInt[] reqRes;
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

	public override float cooldown
	{
		get
		{
			// Only spec 2 players with more than 25 talent points get a reduction: Sup2 as a
			// percentage, then a further 30% off. A base.cooldown of 15 with Sup2 20 gives 0.7 ×
			// 12 = 8.4.
			if (mUnit.player != null && mUnit.player.talentPoints > 25 && mUnit.player.Get<int>("spec") == 2)
			{
				return 0.7f * Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Sup2"));
			}
			return base.cooldown;
		}
	}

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

	public override string skillIcon { get { return "Skill - Fog"; } }
	public override SkillType type { get { return SkillType.Generic; } }
	public override bool groundTargetOnly { get { return true; } }
	public override float baseCooldown { get { return 15f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 6f; } }
	public override float maxRange { get { return 12f; } }
	public override float minHeight { get { return -0.5f; } }
	public override float maxHeight { get { return 0.5f; } }
	/// <summary>
	/// Together with the height limits of -0.5 to 0.5, targeting is restricted to the water
	/// surface.
	/// </summary>
	public override string[] raycastLayers { get { return new string[1] { "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	/// <summary>
	/// Launch the barrel at the target area.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// Randomization to make the mortar feel more inaccurate
		float dev = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy, true));
		// Scatter is up to 30% of the accuracy-based deviation angle, rolled separately on x and
		// z, so the landing point falls inside a square around the aim.
		pos.x += Random.Range(-dev, dev);
		pos.z += Random.Range(-dev, dev);

		Vector3 pt = mUnit.position + Vector3.up;

		Vector3 angVel = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(pt, pos, 2f);

		float dur, str;

		// Without the Fog talent no RFC is sent and no barrel appears, although base.OnUse has
		// already run.
		if (mUnit.GetTalentData("Fog", out str, out dur))
		{
			GameShip ship = mUnit as GameShip;

			// For player ships, duration moves 10% of the way toward duration times scaleSupport;
			// dur 10 with scaleSupport 2 gives 11.
			if (ship != null && ship.player != null)
			{
				// Duration is affected by "support strength" talent points
				dur = Mathf.Lerp(dur, dur * ship.scaleSupport, 0.1f);
			}

			// Clinging starts from the sticky stat; the crit and spec checks below can only switch
			// it on, never off.
			bool sticky = mUnit.GetStat(GameTools.statSticky, true) > 0;

			if (mUnit.doCrit)
			{
				dur *= 2f;
				sticky = true;
			}

			if (mUnit.player != null)
			{
				// Spec 2 with any Sup3 strength extends duration by that percentage and forces
				// clinging.
				if (mUnit.player.Get<int>("spec") == 2)
				{
					float extra = mUnit.GetTalentStrength("Sup3");

					if (extra > 0f)
					{
						dur *= 1f + 0.01f * extra;
						sticky = true;
					}
				}
			}

			// Strength is sent as a fraction (talent strength × 0.01) and becomes the projectile's
			// damage; the pitch is rolled once here so all clients hear the same pitch.
			tno.Send("OnFogBarrel", Target.All, pt, vel, angVel, Random.Range(0.8f, 1.2f), 0.01f * str, dur, sticky);
		}
	}

	/// <summary>
	/// Get the position at which to aim.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;

		GameShip ship = target as GameShip;

		if (ship)
		{
			float dist = GameTools.GetFlatDistance(target.position, mUnit.position);
			// Leads a moving ship by its velocity times half the horizontal distance; 10 units
			// away moving at 3 per second gives a 15-unit lead.
			pos += ship.movementVelocity * (dist / 2f);
		}
		return pos;
	}

	[RFC]
	void OnFogBarrel (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength, float duration, bool cling)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);

		// Each client creates its own local barrel from the same RFC arguments and sets its
		// faction, source and effect values below.
		GameObject go = DynamicRoot.Create("Prefabs/Fog Barrel", pos, Quaternion.identity);
		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;
		ExplosiveProjectile ex = go.GetComponent<ExplosiveProjectile>();
		ex.factionID = mUnit.factionID;
		ex.source = mUnit;
		ex.effectDuration = duration;
		ex.effectClings = cling;
		ex.damage = strength;
		ex.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
