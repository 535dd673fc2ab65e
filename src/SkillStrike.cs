/*
 * Fires a turret-aimed artillery shot that hits everything within targetRadius of the turret's aim
 * point. The owner's OnUse takes the turret's aiming position, computes damage and broadcasts
 * OnStrike to all clients. Each client plays the muzzle effect, pushes every rigidbody in the
 * sphere once, applies direct damage to any GameUnit found, then spawns an explosion effect. The
 * turret found in Start also gates use while a skill is active, and shows a laser sight from
 * activation until deactivation.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Ideal for long-range engagements, this ability calls a focused artillery strike at a selected location.
/// </summary>

public class SkillStrike : TargetableSkill
{
	private Drararix.Turret mTurret;
	private NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[] { new NamedInt("powder", 10) };
			}
			return reqRes;
		}
	}

	public override float cooldown { get { if (mUnit.player != null && mUnit.player.Get<int>("spec") == 1) return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2")); return base.cooldown; } }
	public override string skillIcon { get { return "Skill - Strike"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Offense : SkillType.Peace; } }
	public override float baseCooldown { get { return 8f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 3f; } }
	public override float maxRange { get { return 18f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;

			if (mUnit.player != null && GameZone.isRegularType && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)
				return false;

			// Without a turret the skill is never usable. While a skill is active, the barrel must
			// point within about 18 degrees of the target (dot above 0.95), and the aim must be
			// under 2 units from it (squared under 4).
			return (mTurret != null && (activeSkill == null ||
				(Vector3.Dot(mTurret.gunBarrel.forward, (mTurret.targetPos - mTurret.gunBarrel.position).normalized) > 0.95f &&
				Vector3.SqrMagnitude(mTurret.targetPos - mTurret.aimingPos) < 4f)));
		}
	}

	protected override void Start()
	{
		base.Start();
		mTurret = mUnit.GetComponentInChildren<Drararix.Turret>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (mTurret != null) mTurret.showLaserSight = true;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if (mTurret != null) mTurret.showLaserSight = false;
	}

	protected override void OnUse(Vector3 pos)
	{
		if (mTurret != null)
		{
			// The turret's own aim replaces the clicked point, so the strike lands where the
			// barrel points.
			pos = mTurret.aimingPos;
		}

		base.OnUse(pos);

		// maxDamage 10 gives 100, a Sup2 strength of 20 makes 120, and a crit doubles it to 240.
		float strength = mUnit.maxDamage * 10f;
		strength *= 1f + 0.01f * mUnit.GetTalentStrength("Sup2", 2);
		if (mUnit.doCrit) strength *= 2f;
		tno.Send("OnStrike", Target.All, pos, targetRadius, 50000f, strength);
	}

	[RFC]
	protected void OnStrike(Vector3 pos, float radius, float force, float damage)
	{
		if (mTurret != null && mTurret.firingPoint != null)
		{
			var firingPos = mTurret.firingPoint.position;
			var firingRot = Quaternion.LookRotation(mTurret.firingPoint.forward);

			var crew = mUnit.GetComponent<GunnerCrew>();

			if (crew != null && crew.fireEffect != null)
			{
				var tx = crew.fireEffect.transform;
				tx.position = firingPos;
				tx.rotation = firingRot;
				crew.fireEffect.Emit(10);
			}
			else
			{
				var echoGo = Drararix.DynamicRoot.Create("Prefabs/Fire Effect", firingPos, firingRot);

				if (echoGo != null)
				{
					var ps = echoGo.GetComponentInChildren<ParticleSystem>();

					if (ps != null)
					{
						ps.Emit(10);
					}
					Drararix.DynamicRoot.Destroy(echoGo, 2f);
				}
			}
		}

		Collider[] cols = Physics.OverlapSphere(pos, radius);

		// One unit can own several colliders, so each rigidbody is tracked to push and damage it
		// only once.
		List<Rigidbody> list = new List<Rigidbody>();
		int projLayer = LayerMask.NameToLayer("Projectile");

		foreach (Collider c in cols)
		{
			Rigidbody rb = c.GetComponentInParent<Rigidbody>();

			if (rb != null && !list.Contains(rb))
			{
				list.Add(rb);

				Drararix.Vehicle v = rb.GetComponent<Drararix.Vehicle>();

				if (v != null)
				{
					v.AddExplosionForce(force, pos, radius);
				}
				else if (rb.gameObject.layer != projLayer)
				{
					rb.AddExplosionForce(force, pos, radius);
				}

				GameUnit gs = rb.GetComponent<GameUnit>();
				// A quarter of the damage is passed as the second amount.
				if (gs != null) gs.ApplyDirectDamage(mUnit, damage, damage * 0.25f, Projectile.Type.IgnoreDefense);
			}
		}
		Object.Destroy(Drararix.DynamicRoot.Create("Prefabs/Explosion - Medium Ship", pos, Quaternion.identity), 4f);
	}
}
