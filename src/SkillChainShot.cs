using UnityEngine;
using TNet;

/// <summary>
/// Ability to fire all cannons at the specified location.
/// </summary>

public class SkillChainShot : TargetableSkill
{
	/// <summary>
	/// Stays null when the object has no GunnerCrew; Awake then disables the component and skips
	/// the base setup.
	/// </summary>
	protected GunnerCrew mGuns;

	public override string skillIcon { get { return "Skill - Chain Shot"; } }
	public override bool isUsable { get { return base.isUsable && mGuns.cannons.size != 0; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.HostileUnit; } }

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec")	== 1)
			{
				// Talent strength is a percentage of the cooldown removed: at 40, Lerp(5, 0, 0.4)
				// gives 3 seconds, and at 100 or more it reaches 0.
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));
			}
			return base.cooldown;
		}
	}

	public override float baseCooldown { get { return 5f; } }
	public override float minRange { get { return 3f; } }

	/// <summary>
	/// The volley reaches only 65% of the crew's normal range, so guns with a maxRange of 20 give a
	/// target range of 13.
	/// </summary>
	public override float maxRange { get { return mGuns != null ? mGuns.maxRange * 0.65f : 0f; } }
	public override float minHeight { get { return 0f; } }
	public override float maxHeight { get { return 5f; } }
	public override string[] raycastLayers { get { return new string[2] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	/// <summary>
	/// How much a cannonball is expected to deviate from the path due to randomization.
	/// </summary>

	public virtual float deviation
	{
		get
		{
			// Adds a flat 4 on top of the crew's normal deviation, so the volley spreads wider
			// than a regular shot.
			float f = mGuns.baseDeviation + 4f;
			return f;
		}
	}

	/// <summary>
	/// Cannonball damage.
	/// </summary>

	public virtual float damage { get { return mGuns.baseDamage * 2f; } }

	/// <summary>
	/// Cannonball velocity.
	/// </summary>

	public virtual float velocity { get { return mGuns.baseVelocity * 0.75f; } }

	/// <summary>
	/// Critical chance.
	/// </summary>

	public virtual float crit { get { return mGuns.baseCrit; } }

	/// <summary>
	/// Cache the relevant preferences.
	/// </summary>

	protected override void Awake ()
	{
		mGuns = GetComponent<GunnerCrew>();
		
		if (mGuns == null)
		{
			enabled = false;
		}
		else base.Awake();
	}

	/// <summary>
	/// Update the target and the color of the chain.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		if (!CanUse(target.position))
		{
			target.color = Color.yellow;
			return "Target not in view";
		}
		return null;
	}

	/// <summary>
	/// Check if this ability can be used on the specified area.
	/// </summary>

	public override bool CanUse (Vector3 pos)
	{
		int num = 0;
		
		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			if (mGuns.cannons[i].CanFireAt(pos)) ++num;
		}
		// More than one cannon must be able to hit the point; a ship where only one gun bears on
		// it cannot use the volley.
		return num > 1;
	}

	/// <summary>
	/// Actual trigger procedure.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// If this is the local player, hide the pro-tip that talks about it
		if (mUnit == MyPlayer.myShip) UIProTip.Hide(9, true);

		// Raises the aim point 1.5 above the picked spot; GetAimTarget applies the same lift.
		pos += Vector3.up * 1.5f;

		float damage = this.damage;
		// The two talent bonuses multiply together: 20 Volley and 10 Sup2 give damage × 1.2 × 1.1
		// = 1.32.
		damage *= 1f + 0.01f * mUnit.GetTalentStrength("Volley");
		damage *= 1f + 0.01f * mUnit.GetTalentStrength("Sup2", 2);
		float deviation = this.deviation;
		float vel = velocity;
		float crit = this.crit;
		
		// Every cannon is fired, including any that CanUse found unable to reach the point.
		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			Cannon c = mGuns.cannons[i];
			mGuns.Fire(c, pos, damage, deviation, vel, crit, false, false, (byte)Projectile.Type.Regular, true);
		}

		// Sent once per volley rather than once per cannon, so all clients hear a single firing
		// sound.
		tno.Send("PlayCSSound", Target.All);
	}

	/// <summary>
	/// Play the firing sound effect.
	/// </summary>

	[RFC]
	void PlayCSSound()
	{
		GameTools.PlaySound(GameAudio.instance.volleyFire, 1f, Random.Range(0.8f, 1.2f), mUnit.position);
	}

	/// <summary>
	/// Get the position at which to aim.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition + Vector3.up * 1.5f;
		
		GameShip ship = target as GameShip;
		
		if (ship)
		{
			float dist = GameTools.GetFlatDistance(target.position, mUnit.position);
			// Leads a moving ship by its velocity times the flight time, which is distance over
			// the volley's velocity, 75% of the crew's base velocity.
			pos += ship.movementVelocity * (dist / velocity);
		}
		return pos;
	}
}
