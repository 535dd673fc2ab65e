/*
 * Lobs a burning barrel onto terrain or water. OnUse scatters the aim point and computes a launch
 * velocity. If the unit has the Inferno talent, it works out strength, duration and clinging, then
 * broadcasts OnInferno so every client spawns its own barrel with those values. The barrel carries
 * the strength as its damage but is typed to deal no contact damage. Moving ships are led in
 * GetAimTarget.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Skill allows the ship to throw a burning barrel at a location.
/// </summary>

public class SkillInferno : TargetableSkill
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

	public override string skillIcon { get { return "Skill - Inferno"; } }

	public override SkillType type
	{
		// Player-owned units treat it as a combat skill; others as generic.
		get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Generic; }
	}

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null) 
			{
				// Spec 1 players cut the cooldown by Off2 strength as a percentage.
				if (mUnit.player.Get<int>("spec") == 1)
				{
					return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));
				}
			}
			return base.cooldown;
		}
	}

	public override bool groundTargetOnly { get { return true; } }
	public override float baseCooldown { get { return 20f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[2] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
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

	/// <summary>
	/// Launch the barrel at the target area.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// Randomization to make the mortar feel more inaccurate
		float dev = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy, true));
		// Scatter is up to 30% of the accuracy-based deviation angle on each horizontal axis; an
		// angle of 10 allows up to ±3 on x and on z.
		pos.x += Random.Range(-dev, dev);
		pos.z += Random.Range(-dev, dev);

		Vector3 pt = mUnit.position + Vector3.up;

		Vector3 angVel = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(pt, pos, 2f);

		float dur, str;

		// Without the Inferno talent no RFC is sent and no barrel appears, although base.OnUse has
		// already run.
		if (mUnit.GetTalentData("Inferno", out str, out dur))
		{
			// Clinging starts from the sticky stat, and a crit doubles duration and forces it on.
			bool sticky = mUnit.GetStat(GameTools.statSticky, true) > 0;

			if (mUnit.doCrit)
			{
				dur *= 2f;
				sticky = true;
			}

			// Strength is scaled by 1% of the midpoint of max damage and twice max support; str
			// 20, maxDamage 60, maxSupport 20 gives midpoint 50, factor 0.5, strength 10.
			str *= 0.01f * Mathf.Lerp(mUnit.maxDamage, mUnit.maxSupport * 2f, 0.5f);

			if (mUnit.player != null)
			{
				int spec = mUnit.player.specialization;

				if (spec == 1)
				{
					// For spec 1, the Off3 talent alone decides clinging, replacing what the
					// sticky stat and a crit set above.
					sticky = mUnit.GetTalentStrength("Off3") > 0f;
				}
				else if (spec == 2)
				{
					// Spec 2 players add their Sup3 strength as a percentage.
					str *= 1f + 0.01f * mUnit.GetTalentStrength("Sup3");
				}
			}
			// Strength is sent unscaled here, unlike the fog barrel's ×0.01, and the pitch is
			// rolled once for all clients.
			tno.Send("OnInferno", Target.All, pt, vel, angVel, Random.Range(0.8f, 1.2f), str, dur, sticky);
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
			// Leads a moving ship by its velocity times half the horizontal distance; 8 units away
			// moving at 2 per second gives an 8-unit lead.
			pos += ship.movementVelocity * (dist / 2f);
		}
		return pos;
	}

	[RFC]
	void OnInferno (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength, float duration, bool cling)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);

		// Each client spawns its own local barrel from the broadcast arguments, so the launch
		// values must come from the sender rather than be rolled here.
		GameObject go = DynamicRoot.Create("Prefabs/Inferno Barrel", pos, Quaternion.identity);
		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;
		ExplosiveProjectile ex = go.GetComponent<ExplosiveProjectile>();
		ex.factionID = mUnit.factionID;
		ex.source = mUnit;
		ex.effectDuration = duration;
		ex.effectClings = cling;
		ex.damage = strength;
		ex.type = Projectile.Type.NoDirectDamage; // The barrel does no direct damage on contact
		ex.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
