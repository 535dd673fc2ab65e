/*
 * Lobs a poison barrel at the ground that harms over time instead of on impact. OnUse runs on the
 * owner: it scatters the aim by accuracy and reads the Poison talent data. It then scales that
 * data's strength and duration by ship support, crit and specialization, and broadcasts OnPoison
 * to all clients. Each client spawns the barrel, launches it with the shared velocity and spin,
 * and hands the effect values to its ExplosiveProjectile.
 */
using UnityEngine;
using TNet;

/// <summary>
/// A mortar that spreads poison on the ground, doing damage over time.
/// </summary>

public class SkillPoison : TargetableSkill
{
	private NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[]{ new NamedInt("powder", 3) };
			}
			return reqRes;
		}
	}

	public override string skillIcon { get { return "Skill - Poison"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Peace; } }
	public override bool groundTargetOnly { get { return true; } }
	public override float cooldown { get { if (mUnit.player != null) return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2", 1)); return base.cooldown; } }
    public override float baseCooldown { get { return 20f; } }
    public override bool isAffectedByFog { get { return false; } } // Fog only affects targetting ENEMIES, not allies. Friendlies tell you where the enemies are.
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[]{ "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;

			if (mUnit.player != null && GameZone.isRegularType && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)
				return false;
			return true;
		}
	}

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		float deviation = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy, true));
		pos.x += UnityEngine.Random.Range(-deviation, deviation);
		pos.z += UnityEngine.Random.Range(-deviation, deviation);

		Vector3 start = mUnit.position + Vector3.up;
		Vector3 rot = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos, 2f);

		float duration, strength;

		// If the unit has no Poison talent data, nothing is launched, though base.OnUse has
		// already run.
		if (mUnit.GetTalentData("Poison", out duration, out strength))
		{
			// Scale support is taken into consideration for ships
			GameShip ship = mUnit as GameShip;

			if (ship != null && ship.player != null)
				strength = Mathf.Lerp(strength, strength * ship.scaleSupport, 0.1f);

			bool cling = mUnit.GetStat(GameTools.statSticky, true) > 0;

			if (mUnit.doCrit)
			{
				strength *= 2f;
				cling = true;
			}

			// The talent duration is taken as hundredths, so 500 becomes 5.
			duration *= 0.01f;

			if (mUnit.player != null)
			{
				int spec = mUnit.player.specialization;

				if (spec == 1)
				{
					// This runs after the crit check, so for spec 1 the Off3 talent alone decides
					// clinging, overriding both the sticky stat and a crit.
					cling = (mUnit.GetTalentStrength("Off3", 1) > 0f);
				}
				else if (spec == 2)
				{
					// Spec 2 stretches the duration by the Sup3 percent; a strength of 50 turns 5
					// into 7.5.
					duration *= 1f + 0.01f * mUnit.GetTalentStrength("Sup3", 2);
				}
			}
			tno.Send("OnPoison", Target.All, start, vel, rot, UnityEngine.Random.Range(0.8f, 1.2f), duration, strength, cling);
		}
	}

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		var aimPos = target.aimPosition;
		var tg = target as GameShip;

		if (tg)
		{
			// Leads a moving ship by its velocity times half the flat distance; at 10 units away
			// the aim shifts by five times the velocity.
			aimPos += tg.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / 2f);
		}
		return aimPos;
	}

	[RFC]
	private void OnPoison (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float duration, float strength, bool cling)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);

		var go = Drararix.DynamicRoot.Create("Prefabs/Poison Barrel", pos, Quaternion.identity);
		var rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		var proj = go.GetComponent<ExplosiveProjectile>();
		proj.factionID = mUnit.factionID;
		proj.source = mUnit;
		proj.effectDuration = duration;
		proj.effectClings = cling;
		proj.damage = strength;
		// NoDirectDamage leaves the harm to the poison effect set above rather than to the impact.
		proj.type = Projectile.Type.NoDirectDamage;

		var col = go.GetComponentInChildren<Collider>();

		if (col && col.enabled)
		{
			// Keeps the barrel from colliding with the firing unit's own enabled colliders as it
			// leaves.
			foreach (var unitCol in mUnit.colliders)
			{
				if (unitCol && unitCol.enabled)
					Physics.IgnoreCollision(unitCol, col, true);
			}
		}
	}
}
