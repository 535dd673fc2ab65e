using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Water launcher: lobs a water barrel that heals friendly ships where it splashes (and puts out
/// fire, poison and fog nearby). The healing grows with the ship's support stat.
/// </summary>

public class SkillWater : TargetableSkill
{
	public override string skillIcon { get { return "Skill - Water"; } }
	public override SkillType type { get { return SkillType.Generic; } }
	public override float baseCooldown { get { return 12f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 12f; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.FriendlyUnit; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	/// <summary>
	/// Hit points a barrel heals at the center of its splash, for the given support stat.
	/// </summary>

	static public float GetHealing (float support) { return support * 5f; }

	/// <summary>
	/// Lead a moving ship by the barrel's flight time.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.position;
		GameShip ship = target as GameShip;
		if (ship != null && ship != mUnit) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / 4f);
		return pos;
	}

	/// <summary>
	/// Launch the barrel.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		Vector3 start = mUnit.position + Vector3.up;
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos, 2f);
		Vector3 angVel = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		float heal = GetHealing(mUnit.maxSupport);
		if (mUnit.doCrit) heal *= 2f;
		tno.Send("OnWaterBarrel", Target.All, start, vel, angVel, Random.Range(0.8f, 1.2f), heal);
	}

	/// <summary>
	/// Every client throws its own barrel from the same launch values.
	/// </summary>

	[RFC]
	protected void OnWaterBarrel (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float heal)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);

		GameObject go = DynamicRoot.Create("Prefabs/Water Barrel", pos, Quaternion.identity);
		if (go == null) return;

		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		WaterBarrel barrel = go.GetComponent<WaterBarrel>();
		barrel.factionID = mUnit.factionID;
		barrel.source = mUnit;
		barrel.damage = heal;
		barrel.type = Projectile.Type.NoDirectDamage;
		barrel.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
