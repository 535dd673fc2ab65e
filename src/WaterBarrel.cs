/*
 * Water barrels are healing projectiles. A direct hit heals the unit struck, and any collision
 * then calls Destroy. Destroy spawns a splash that pushes nearby ships, heals friendly ones with
 * distance falloff and clears nearby inferno, poison or fog effects owned here. Healing happens
 * only on the instance whose source is owned locally.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Water Barrels are a healing projectile that heals friendly ships caught in their splash.
/// </summary>

public class WaterBarrel : Projectile
{
	/// <summary>
	/// The unit healed by a direct hit, kept so the splash in Destroy skips it and does not heal it
	/// twice.
	/// </summary>
	[System.NonSerialized] GameUnit mIgnore = null;

	public GameObject[] detach;

	bool CanHeal (GameUnit unit)
	{
		// Refuses inactive units, units the source is hostile toward, and any instance where the
		// source's network object is not owned here.
		return unit && unit.isActive && source != null && source.tno.isMine && GameConfig.GetReaction(unit, source) != GameConfig.Reaction.Hostile;
	}

	/// <summary>
	/// When this projectile collides with something, apply the effect.
	/// </summary>

	protected override void OnCollisionEnter (Collision col)
	{
		if (mArmed && source)
		{
			mArmed = false;

			Rigidbody rb = col.rigidbody;

			if (rb != null)
			{
				GameUnit go = rb.GetComponent<GameUnit>();

				if (go != null && CanHeal(go))
				{
					mArmed = false;
					mIgnore = go;
					Heal(go, GameConfig.AdjustDamage(damage, source, go));
				}
			}
		}
		// Called even when unarmed or sourceless, so any collision ends the projectile.
		Destroy();
	}

	/// <summary>
	/// When the projectile is destroyed, explode and heal nearby friendly ships.
	/// </summary>

	override public void Destroy ()
	{
		if (mHasParticles)
		{
			mHasParticles = false;
			for (int i = 0; i < particles.Length; ++i)
				particles[i].enableEmission = false;
		}

		if (detach != null)
		{
			foreach (GameObject go in detach)
			{
				if (go == null) continue;
				go.transform.parent = DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}

		// Explode!
		Vector3 pos = mTrans.position;
		// Keeps the explosion from spawning below height zero.
		if (pos.y < 0f) pos.y = 0f;

		GameObject exp = DynamicRoot.Create("Prefabs/Explosion - Water Barrel", pos, Quaternion.identity);
		Destroy(exp, 4f);

		// Raise the center of the explosion slightly
		pos.y += 1;
		float range = 5f;
		float force = 25000f;

		// Find all nearby colliders
		Collider[] cols = Physics.OverlapSphere(pos, range);
		TNet.List<Rigidbody> rbs = new TNet.List<Rigidbody>();

		foreach (Collider c in cols)
		{
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(c.gameObject);

			// Several colliders can share one rigidbody, so the list makes each body count once;
			// the projectile's own body is recorded and then skipped.
			if (rb != null && rbs.Contains(rb) == false)
			{
				rbs.Add(rb);
				if (mRb == rb) continue;

				GameUnit u = rb.GetComponent<GameUnit>();
				GameShip s = u as GameShip;
				if(s == null) continue;
				
				s.AddExplosionForce(force, pos, range);

				if (mIgnore != u && CanHeal(u))
				{
					float dist = Vector3.Distance(s.position, pos);
					float center = range - s.radius;
					// Linear falloff from the ship's edge: range 5, radius 1, distance 3 gives 1 -
					// 2/4 = 0.5, and blending halfway toward its square gives 0.375.
					float factor = (center > 0f) ? (1f - Mathf.Clamp01((dist - s.radius) / center)) : 1f;
					factor = Mathf.Lerp(factor, factor * factor, 0.5f);
					factor *= GameConfig.AdjustDamage(damage, source, u);
					Heal(s, factor);
				}
			}
		}

		for (int i = 0; i < Effect.list.size; )
		{
			Effect ie = Effect.list[i];
			AreaEffect e = ie as AreaEffect;

			if (e && e.tno.isMine)
			{
				if (ie is InfernoEffect || ie is PoisonEffect || ie is FogEffect)
				{
					bool battleActive = source != null && source.player != null && source.player.talentPoints > 25 && source.player.specialization == 2;

					// The squared limits are 4 or 5 units. With battleActive, every matching
					// effect in range is removed, and the continue skips ++i because RemoveAt
					// shifted the list; otherwise only the first one is removed.
					if (GameTools.GetFlatSqrDistance(e.position, pos) < (battleActive ? 25f : 16f))
					{
						Effect.list.RemoveAt(i);
						e.DestroySelf();
						if (battleActive) continue;
						break;
					}
				}
			}
			++i;
		}

		// Prevent the projectile from executing Destroy() twice
		damage = 0f;

		if (detach == null || detach.Length == 0)
		{
			DynamicRoot.Destroy(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void Heal (GameUnit unit, float heal)
	{
		if (unit is GameShip && source != null && source.player == null)
		{
			GameShip gs = unit as GameShip;
			int bossTier = gs.bossTier;

			if (bossTier > 1)
			{
				// AI heals on bosses scale by (1 + tier) squared: tier 2 gives 9 times the heal.
				float mult = 1f + bossTier;
				mult *= mult;
				heal *= mult;
			}
		}

		// The heal is expressed as a fraction of maximum health, and heals under 1% are dropped.
		float amount = heal / unit.maxHealth;

		if (amount > 0.01f)
		{
			if (amount > 0.2f && unit.health < 0.6f && unit.player == null && source != unit && source is GameShip)
			{
				// Sometimes the heal causes the unit being helped to say something
				AIShip ai = unit.GetComponent<AIShip>();

				if (ai != null && (source.player != null || ai.PrepareToSpeak()))
				{
					ai.SayRandomHealThanks(source as GameShip, 3f);
				}
			}

			int hpTemp = Mathf.RoundToInt(heal);

			if (amount > 0.5f)
			{
				unit.AddHudText("* +" + hpTemp + " *", Color.green, 1f, false);
			}
			else
			{
				unit.AddHudText("+" + hpTemp, Color.green, 0f, false);
			}

			float bonusThreat = 0.6f;

			if (source != null)
			{
				if (source.player != null)
				{
					if (source.player != null && source.player.Get<int>("spec") == 2/*supp*/)
					{
						bonusThreat += 0.01f * source.GetTalentStrength("Sup3");
					}
				}
				else
				{
					// Integer math, so challenge level 7 gives (6 * 5) / 2 = 15, adding 0.15 to
					// the threat.
					float mult = 0.01f * Mathf.Min(30, (6 * (GameZone.challengeLevel - 2)) / 2);
					bonusThreat += mult;
				}
			}

			unit.AdjustHP(heal / unit.maxHealth, 0f, source, bonusThreat);
		}
	}
}
