/*
 * Fires a physics barrel at a ground or water point. The owner's OnUse adds accuracy-based
 * scatter, computes the launch velocity and damage once, then broadcasts OnMortar to every client.
 * Each client spawns and launches its own barrel with those same values. Damage comes from the
 * spawned Projectile, which is set to ignore defense and not to collide with the firing unit.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Launches an explosive barrel that damages ships near where it lands.
/// </summary>

public class SkillMortar : TargetableSkill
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

	public override string skillIcon { get { return "Skill - Mortar"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Peace; } }
	/// <summary>
	/// Spec 1 players lerp the cooldown toward zero by the Off2 talent percent; if base.cooldown is
	/// 15 and the talent is 20, Lerp(15, 0, 0.2) gives 12.
	/// </summary>
	public override float cooldown { get { if (mUnit.player != null && mUnit.player.Get<int>("spec") == 1) return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2")); return base.cooldown; } }
    public override float baseCooldown { get { return 15f; } }
    public override bool isAffectedByFog { get { return false; } } // Fog only affects targetting ENEMIES, not allies. Friendlies tell you where the enemies are.
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[]{ "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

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

		// Scatter grows with the deviation angle taken from the accuracy stat; x and z each shift
		// independently by up to ±deviation, so the shot lands within a square around the aim.
		float deviation = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy, true));
		pos.x += UnityEngine.Random.Range(-deviation, deviation);
		pos.z += UnityEngine.Random.Range(-deviation, deviation);

		Vector3 start = mUnit.position + Vector3.up;
		Vector3 rot = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos, 2f);
		// With maxDamage 10, GetDamage gives 50, a Sup2 strength of 20 makes it 60, and a crit
		// doubles it to 120.
		float strength = GetDamage(mUnit.maxDamage);
		strength *= 1f + 0.01f * mUnit.GetTalentStrength("Sup2", 2);
		if (mUnit.doCrit) strength *= 2f;
		tno.Send("OnMortar", Target.All, start, vel, rot, UnityEngine.Random.Range(0.8f, 1.2f), strength);
	}

	static public float GetDamage (float damageStat) { return damageStat * 5f; }

	[RFC]
	protected void OnMortar (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);

		var go = Drararix.DynamicRoot.Create("Prefabs/Explosive Barrel", pos, Quaternion.identity);
		var rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		var proj = go.GetComponent<Projectile>();
		proj.factionID = mUnit.factionID;
		proj.source = mUnit;
		proj.damage = strength;
		proj.type = Projectile.Type.IgnoreDefense;
		proj.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
