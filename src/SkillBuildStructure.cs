/*
 * Shared placement skill for buildings, used only out of combat. OnUpdateTarget first finds a
 * nearby pathfinding node, then checks terrain bounds, height and slope around the target. OnUse
 * builds the prefab with a random rotation and plays a build sound on every client. Subclasses
 * supply the prefab path, the costs and extra spacing rules.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Base skill class for structure placement. Can be adjusted to build towers, walls, etc.
/// </summary>

public abstract class SkillBuildStructure : TargetableSkill
{
	public override SkillType type { get { return SkillType.Peace; } }
	public override float baseCooldown { get { return 20f; } }
	public override string[] eliminationLayers { get { return new string[] { "Default", "Hull" }; } }
	public override float minHeight { get { return 0f; } }
	public virtual float maxSlopeAngle { get { return 30f; } }
	public virtual string prefabPath { get { return null; } }
	public virtual float placeRadius { get { return 1.5f; } }
	public override float maxRange { get { return 7f; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			// Caps the building count by zone size: with a multiplier of 1, building stops once
			// the list holds 40 or more.
			if (GameBuilding.list.size > Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 39)) return false;
			var air = mUnit as GameAirShip;
			return (air == null || !air.isFlying);
		}
	}

	protected override string OnUpdateTarget(GameTarget target)
	{
		// Ships that can go on land search the 0 to 5 range, and all others search -5 to 0.
		PFNode node = (mUnit is GameShip) && (mUnit as GameShip).canGoOnLand ?
			GameTools.FindClosestValidNode(target.position, 0f, 5f, 9f, true, true, true) :
			GameTools.FindClosestValidNode(target.position, -5f, 0f, 9f, true, true, true);

		if (node == null)
		{
			target.color = Color.red;
			return "Invalid location";
		}
		else
		{
			Terrain ter = ZoneCreator.terrain;

			// Setting maxSlopeAngle to 90 or more skips the bounds, height and slope checks
			// entirely.
			if (ter != null && maxSlopeAngle < 90f)
			{
				// Keeps the target a unit inside the terrain edge; a terrain size of 200 rejects
				// any |x| or |z| above 99.
				float maxSize = ZoneCreator.terrainSize * 0.5f - 1f;

				if (Mathf.Abs(target.position.x) > maxSize || Mathf.Abs(target.position.z) > maxSize)
				{
					target.color = Color.red;
					return "Invalid location";
				}

				// Largest height difference allowed at placeRadius: with 30 degrees and a radius
				// of 1.5, tan 30 * 1.5 gives about 0.87.
				float tanAngle = Mathf.Tan(Mathf.Deg2Rad * maxSlopeAngle) * placeRadius;
				int degreesStep = 45;
				Vector3 relPoint = Vector3.forward * placeRadius;
				Quaternion rot = Quaternion.Euler(0f, degreesStep, 0f);
				float ty = ter.transform.position.y;

				// Samples eight points at 45-degree steps on a circle of placeRadius around the
				// target.
				for (int i = 0; i < 360; i += degreesStep)
				{
					float h = ter.SampleHeight(target.position + relPoint);
					// SampleHeight is relative to the terrain, so the terrain's world y is added
					// back.
					float ph = ty + h;

					if (ph > maxHeight)
					{
						target.color = Color.red;
						return "Invalid location";
					}

					// Spots below minHeight are allowed only for players with at least 200 talent
					// points.
					if (ph < minHeight && MyPlayer.talentPoints < 200)
					{
						target.color = Color.red;
						return "Invalid location";
					}

					// The slope is tested only at sampled points above height 0.
					if (ph > 0f && Mathf.Abs(ph - target.position.y) > tanAngle)
					{
						target.color = Color.red;
						return "Too steep";
					}

					relPoint = rot * relPoint;
				}
			}
		}
		return null;
	}

	protected override void OnUse(Vector3 pos)
	{
		base.OnUse(pos);

		string prefab = prefabPath;

		if (!string.IsNullOrEmpty(prefab))
		{
			// One random pitch is used both locally and in the RFC, so every client hears the same
			// sound.
			float pitch = Random.Range(0.8f, 1.2f);
			PlayBuildSound(pos, pitch);
			tno.Send("PlayBuildSound", Target.Others, pos, pitch);
			GameBuilding.Create(prefabPath, pos, Random.Range(0f, 360f), placeRadius, 1f, mUnit.factionID, 0f);
		}
	}

	[RFC]
	protected void PlayBuildSound(Vector3 pos, float pitch)
	{
		GameTools.PlaySound(GameAudio.instance.build, 1f, pitch, pos, false, 128);
	}
}
