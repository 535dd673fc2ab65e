using UnityEngine;

/// <summary>
/// A guard tower building skill that that can be used to create the highest level tower (or lighthouse).
/// </summary>

public class SkillBuildSiege : SkillBuildTower
{
	protected override int idealStrength
	{
		get
		{
			int lvl = GameZone.challengeLevel;
			if (lvl < 2) return 1;
			if (lvl < 5) return 2;
			if (lvl < 12) return 3;
			// Challenge 12 and above gives strength 4, the only level that uses the siege icon and
			// the lighthouse quest check.
			return 4;
		}
	}

	public override string skillIcon { get { return (idealStrength == 4) ? "Skill - Siege" : "Skill - Tower"; } }

	protected override void OnUse(Vector3 pos)
	{
		base.OnUse(pos);
		if (MyPlayer.myShip == null)
			return;

		if (idealStrength == 4)
		{
			// Quest completion logic
			QuestLighthouse[] list = MyPlayer.myShip.GetComponents<QuestLighthouse>();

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
}
