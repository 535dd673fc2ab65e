/*
 * Builds a lighthouse for 20 wood and 20 stone, which GameSkill.requiredResources then scales. A
 * spot must pass the structure checks and be at least 30 units from any other lighthouse.
 * Placement may also complete a lighthouse quest on the player's ship.
 */
using UnityEngine;

/// <summary>
/// Lighthouse building skill.
/// </summary>

public class SkillBuildLighthouse : SkillBuildStructure
{
	private NamedInt[] reqRes;

	public override string skillIcon { get { return "Skill - Lighthouse"; } }
	public override string prefabPath { get { return "Prefabs/Lighthouse"; } }
	public override float targetRadius { get { return 2f; } }
	public override float placeRadius { get { return 1f; } }
	public override float minHeight { get { return -0.5f; } }

	public override NamedInt[] baseResources
	{
		get
		{
			// Built once and then cached; the scaled copy lives separately in GameSkill, so this
			// array keeps its base values.
			if (reqRes == null)
				reqRes = new NamedInt[2] { new NamedInt("wood", 20), new NamedInt("stone", 20) };
			return reqRes;
		}
	}

	protected override string OnUpdateTarget (GameTarget target)
	{
		string error = base.OnUpdateTarget(target);
		if (!string.IsNullOrEmpty(error)) return error;

		Vector3 pos = target.position;
		// Compared against squared distances, so this means a 30-unit spacing between lighthouses.
		float minDist = 30f * 30f;

		// Buildings shouldn't be too close to each other
		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding bd = GameBuilding.list[i];

			if (bd is Lighthouse && (bd.position - pos).sqrMagnitude < minDist)
			{
				target.color = Color.red;
				return "Too close 2";
			}
		}

		// Show a pro tip when building close to a town
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			// A squared distance of 100 means within 10 units of a town.
			if ((t.position - pos).sqrMagnitude < 100f) { UIProTip.Show(34); break; }
		}
		return null;
	}

	protected override void OnUse(Vector3 pos)
	{
		base.OnUse(pos);
		if (MyPlayer.myShip == null)
			return;

		QuestLighthouse[] list = MyPlayer.myShip.GetComponents<QuestLighthouse>();

		// The first quest whose area holds the lighthouse completes successfully. If none does,
		// the first quest listed is completed with false.
		if (list != null && list.Length > 0)
		{
			for (int i = 0; i < list.Length; ++i)
			{
				if (list[i].IsClose(pos))
				{
					list[i].Complete(true);
					return;
				}
			}
			list[0].Complete(false);
		}
	}
}
