/*
 * A peace skill that lobs an exploding barrel from just above the ship toward a terrain or water
 * point. OnUpdateTarget refuses hostile or contested buildings, over-cleared peaceful zones and
 * blocked spots by tinting the target and returning a reason string; null means the target is
 * allowed. OnUse rolls a random pitch, broadcasts the launch sound to every client through
 * PlayMortarSound, and spawns the barrel through the network manager. Both the resource cost and
 * the cooldown depend on the current region type.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Skill that removes trees.
/// </summary>

public class SkillClearSand : TargetableSkill
{
	/// <summary>
	/// Filled on the first read of baseResources and never reset here, so the region type seen at
	/// that first read fixes the cost.
	/// </summary>
	[System.NonSerialized] NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				// World regions charge 5 wood and 45 powder; every other region type charges 1 of
				// each.
				if (GameZone.regionType == GameZone.RegionType.World)
				{
					// Peace
					reqRes = new NamedInt[] { new NamedInt("wood", 5), new NamedInt("powder", 45) };
				}
				else
				{
					// Combat and Contested
					reqRes = new NamedInt[] { new NamedInt("wood", 1), new NamedInt("powder", 1) };
				}
			}
			return reqRes;
		}
	}

	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - Explosive Barrel"; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.Building; } }
	
	public override float baseCooldown
	{
		// Combat regions use a 5 second cooldown; World and any other region type use 20 seconds.
		get { return GameZone.regionType == GameZone.RegionType.Combat ? 5f : 20f; }
	}

	public override float targetRadius { get { return 6f; } }
	public override float maxRange { get { return 12f; } }
	public override float minHeight { get { return -0.5f; } }
	public override string[] raycastLayers { get { return new string[2] { "Terrain", "Water" }; } }

	/// <summary>
	/// Launch the barrel at the target area.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		Vector3 pt = mUnit.position + Vector3.up;

		// The launch point and a pitch between 0.8 and 1.2 are rolled once here and passed as
		// arguments, so every client plays the sound with the same pitch at the same place.
		tno.Send("PlayMortarSound", Target.All, pt, Random.Range(0.8f, 1.2f));

		Quaternion rot = Quaternion.Euler(Random.value * 360f, 0f, Random.value * 360f);
		Vector3 angVel = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(pt, pos, 2f);
		// TNManager.Create makes a networked object, so the barrel is not also spawned inside the
		// sound RFC.
		TNManager.Create("Prefabs/Explode Sand Barrel", pt, rot, vel, angVel);
	}

	/// <summary>
	/// Update the target's destroy state.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		// Building targets are judged only by faction and combat state; the tree limit and
		// blockage checks below apply only to non-building targets.
		if (target.unit != null && target.unit is GameBuilding)
		{
			GameBuilding bd = (GameBuilding)target.unit;

			if (bd.isActive)
			{
				// An active building of a faction other than the local player's is refused; the
				// player's own active building is refused only while the zone is in combat.
				if (bd.factionID != MyPlayer.activeFaction)
				{
					target.color = Color.red;
					return "Must be destroyed";
				}
				else if (GameZone.isInCombat)
				{
					target.color = Color.yellow;
					return "Pirates about";
				}
			}
			else if (bd.factionID != 0 && GameZone.isInCombat)
			{
				// An inactive building that still has a non-zero faction is refused during combat.
				target.color = Color.yellow;
				return "Pirates about";
			}
			return null;
		}

		// Limit how much can be removed in peaceful zones
		if (GameZone.regionType == GameZone.RegionType.World && !TNServerInstance.isActive && !TNManager.isAdmin
			&& TreeInvalidator.list.size > Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 30f))
		{
			// Refused in a World region without a local server instance for a non-admin once
			// TreeInvalidator.list holds more than 30 scaled by the zone size multiplier; a
			// multiplier of 1.5 gives a limit of 45.
			target.color = Color.red;
			return "Removed much";
		}

		// The mask is built on the first check and then reused; zero marks it as not yet built.
		if (mMask == 0) mMask = (1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Hull"));

		// Any collider on the Default or Hull layers within 5 units of the target point blocks the
		// throw.
		if (Physics.CheckSphere(target.position, 5f, mMask))
		{
			target.color = Color.red;
			return "Target blocked";
		}
		return null;
	}

	[System.NonSerialized] int mMask = 0;

	/// <summary>
	/// Play the firing sound effect.
	/// </summary>

	[RFC]
	protected void PlayMortarSound(Vector3 pos, float pitch)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);
	}
}
