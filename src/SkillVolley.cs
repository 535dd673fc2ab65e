using UnityEngine;
using TNet;

/// <summary>
/// Broadside volley: every gun that bears on the target fires at once, on top of the crew's
/// regular fire. Used by the player on the nearest enemy and by the AI on its current target.
/// The variants change the scatter, damage, shot speed and critical chance.
/// </summary>

public abstract class SkillVolley : GameSkill
{
	/// <summary>
	/// Gunnery crew whose cannons fire the volley.
	/// </summary>

	[System.NonSerialized] protected GunnerCrew mGuns;

	public override string skillIcon { get { return "Skill - Volley"; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override float baseCooldown { get { return 6f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	public override bool isUsable { get { return base.isUsable && mGuns != null && mGuns.cannons.size != 0; } }

	/// <summary>
	/// Scatter of the shots in degrees.
	/// </summary>

	protected virtual float deviation { get { return mGuns.baseDeviation; } }

	/// <summary>
	/// Damage of each shot.
	/// </summary>

	protected virtual float damage { get { return mGuns.baseDamage * 1.5f; } }

	/// <summary>
	/// Muzzle speed of the shots.
	/// </summary>

	protected virtual float velocity { get { return mGuns.baseVelocity; } }

	/// <summary>
	/// Chance of a critical hit.
	/// </summary>

	protected virtual float crit { get { return mGuns.baseCrit; } }

	protected override void Awake ()
	{
		base.Awake();
		mGuns = GetComponent<GunnerCrew>();
	}

	/// <summary>
	/// The target must be within the guns' reach.
	/// </summary>

	public override bool IsCloseEnoughSqr (float distance)
	{
		float range = (mGuns != null) ? mGuns.maxRange : 0f;
		return distance <= range * range;
	}

	/// <summary>
	/// At least one gun must bear on the spot, and the spot must be within reach.
	/// </summary>

	public override bool CanUse (Vector3 pos)
	{
		if (mGuns == null || !IsCloseEnough(pos)) return false;

		for (int i = 0; i < mGuns.cannons.size; ++i)
			if (mGuns.cannons[i].CanFireAt(pos)) return true;
		return false;
	}

	/// <summary>
	/// Fire right away at the nearest enemy the guns bear on.
	/// </summary>

	protected override void OnActivate ()
	{
		GameUnit target = FindTarget();

		if (target == null || !Use(target))
		{
			Deactivate();
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null) mUnit.hudText.AddLocalized("Invalid target", Color.yellow, 2f);
		}
	}

	/// <summary>
	/// The cooldown starts only when the volley is fired.
	/// </summary>

	protected override void OnDeactivate () { }

	/// <summary>
	/// Nearest hostile unit in reach that can be attacked and that a gun bears on.
	/// </summary>

	GameUnit FindTarget ()
	{
		if (mGuns == null) return null;
		TNet.List<GameUnit> list = mUnit.weaponsRangeList;
		GameUnit best = null;
		float closest = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit unit = list[i];
			if (!unit || unit == mUnit || unit is GameTown || !unit.isActive || !unit.canBeAttacked) continue;
			if (GameConfig.GetReaction(mUnit, unit) != GameConfig.Reaction.Hostile) continue;

			float dist = GameTools.GetFlatSqrDistance(mUnit.position, unit.position);
			if (dist < closest && CanUse(GetAimTarget(unit)))
			{
				closest = dist;
				best = unit;
			}
		}
		return best;
	}

	/// <summary>
	/// Lead a moving ship by the flight time of the shots.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;
		GameShip ship = target as GameShip;

		if (ship != null)
		{
			float v = velocity;
			if (v > 0f) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / v);
		}
		return pos;
	}

	/// <summary>
	/// Every gun that bears on the spot fires once, without disturbing its regular reload.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		float dmg = damage * (1f + 0.01f * mUnit.GetTalentStrength("Volley"));
		float dev = deviation;
		float vel = velocity;
		float cr = crit;

		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			Cannon c = mGuns.cannons[i];
			if (c.CanFireAt(pos)) mGuns.Fire(c, pos, dmg, dev, vel, cr, false, false);
		}
		tno.Send("PlayVolleySound", Target.All);
	}

	/// <summary>
	/// Play the volley sound.
	/// </summary>

	[RFC]
	protected void PlayVolleySound ()
	{
		GameTools.PlaySound(GameAudio.instance.volleyFire, 1f, Random.Range(0.8f, 1.2f), mUnit.position);
	}
}
