/*
 * Guard tower skill whose tier follows the zone challenge level. The tier picks the prefab ("Guard
 * Tower S" plus the tier) and the resource cost. A spot must pass the structure checks and be at
 * least 20 units from any other guard tower. Building near a quest spot can complete a tower quest
 * and unlock an achievement.
 */
using UnityEngine;

/// <summary>
/// Guard tower building skill.
/// </summary>

public class SkillBuildTower : SkillBuildStructure
{
	[System.NonSerialized]
	NamedInt[] mRequired;

	/// <summary>
	/// Challenge level 0 to 1 gives tier 1, 2 to 4 gives tier 2, and 5 and up gives tier 3.
	/// SkillBuildSiege overrides this and can return 4.
	/// </summary>
	protected virtual int idealStrength
	{
		get
		{
			int lvl = GameZone.challengeLevel;
			if (lvl < 2) return 1;
			if (lvl < 5) return 2;
			return 3;
		}
	}

	public override string skillIcon { get { return "Skill - Tower"; } }
	public override string prefabPath { get { return "Prefabs/Guard Tower S" + idealStrength; } }

	public override NamedInt[] baseResources
	{
		get
		{
			// The cost is chosen once, from idealStrength at first read, and is not recomputed if
			// the tier changes later.
			if (mRequired == null)
			{
				switch (idealStrength)
				{
					case 1: mRequired = new NamedInt[3] { new NamedInt("wood", 40), new NamedInt("stone", 10), new NamedInt("powder", 10) }; break;
					case 2: mRequired = new NamedInt[3] { new NamedInt("wood", 10), new NamedInt("stone", 35), new NamedInt("powder", 12) }; break;
					case 3: mRequired = new NamedInt[3] { new NamedInt("wood", 15), new NamedInt("stone", 50), new NamedInt("powder", 15) }; break;
					// Tier 4 comes only from subclasses such as SkillBuildSiege.
					default: mRequired = new NamedInt[3] { new NamedInt("wood", 50), new NamedInt("stone", 100), new NamedInt("powder", 50) }; break;
				}
			}
			return mRequired;
		}
	}

	protected override string OnUpdateTarget (GameTarget target)
	{
		string error = base.OnUpdateTarget(target);
		if (!string.IsNullOrEmpty(error)) return error;

		Vector3 pos = target.position;
		// A squared value, so this means a 20-unit spacing between guard towers.
		float minDist = 20f * 20f;

		// Buildings shouldn't be too close to each other
		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding bd = GameBuilding.list[i];

			if (bd is GuardTower && (bd.position - pos).sqrMagnitude < minDist)
			{
				target.color = Color.red;
				return "Too close 2";
			}
		}

		// Show a pro tip when building close to a town
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if ((t.position - pos).sqrMagnitude < 100f) { UIProTip.Show(34); break; }
		}
		return null;
	}

	protected override void OnUse(Vector3 pos)
	{
		base.OnUse(pos);
		if (MyPlayer.myShip == null)
			return;

		QuestTower[] list = MyPlayer.myShip.GetComponents<QuestTower>();

		if (list != null && list.Length > 0)
		{
			for (int i = 0; i < list.Length; ++i)
			{
				// The first quest whose area holds the tower completes and unlocks the
				// achievement. If none does, the first quest is completed with false.
				if (list[i].IsClose(pos))
				{
					list[i].Complete(true);
					Steam.UnlockAchievement("Guard Tower");
					return;
				}
			}
			list[0].Complete(false);
		}
	}
}
