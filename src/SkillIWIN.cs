/*
 * A one-shot skill, offered only while the player's shouldHaveIWIN flag is set. It deals 1 HP to
 * nearby hostile non-player units, then removes itself. The local ship pays 20 wood, 50 stone and
 * 150 powder first, and on failure the skill only deactivates.
 */
using UnityEngine;

/// <summary>
/// Skill that causes 1 damage to all units around.
/// </summary>

public class SkillIWIN : GameSkill
{
	[System.NonSerialized] NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[3]
				{
					new NamedInt("wood", 20),
					new NamedInt("stone", 50),
					new NamedInt("powder", 150)
				};
			}
			return reqRes;
		}
	}

	public override float baseCooldown { get { return 10f; } }

	public override string skillIcon { get { return "Skill - Die"; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override bool isUsable { get { return base.isUsable && mUnit.player != null && mUnit.player.shouldHaveIWIN; } }

	protected override void OnActivate ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			if (!MyPlayer.SubtractResources(requiredResources))
			{
				Deactivate();
				return;
			}
		}

		GameChat.SendLocal(Localization.Get("Die"), false);

		TNet.List<GameUnit> list = mUnit.sightRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit gu = list[i];

			// Only active, attackable, non-quest, non-player units hostile to this unit are
			// considered.
			if (gu && gu.isActive && gu.canBeAttacked && !gu.isQuestUnit && gu.player == null &&
				GameConfig.GetReaction(gu, mUnit) == GameConfig.Reaction.Hostile)
			{
				int boss = gu.GetStat("Boss");

				// Small attackers die
				if (boss < 2 && gu.GetStat("Adversary") == 0)
				{
					// Units with Boss below 2 and an Adversary stat of 0 take the hit, credited to
					// this unit; Boss 2 or 3, or any unit with an Adversary stat, is left alone.
					gu.AdjustHP(-1f, 0f, mUnit);
				}
				else if (boss > 3)
				{
					// Bosses above 3 instead deal 1 HP, credited to themselves, to each unit in
					// their sight that is hostile to them and has Boss of at most 1.
					TNet.List<GameUnit> list2 = gu.sightRangeList;

					// Large bosses hit the small units that are hostile to them
					for (int j = 0; j < list2.size; ++j)
					{
						GameUnit gu2 = list2[j];
						if (!gu2 || !gu2.isActive || !gu2.canBeAttacked) continue;
						if (GameConfig.GetReaction(gu2, gu) != GameConfig.Reaction.Hostile) continue;
						if (gu2.GetStat("Boss") > 1) continue;

						gu2.AdjustHP(-1f, 0f, gu);
					}
				}
			}
		}

		Deactivate();
		// Unity's Destroy takes effect at end of frame, so the lines below still run; clearing the
		// flag keeps the skill from being offered again, and the local ship's skill list is
		// refreshed.
		Destroy(this);

		if (mUnit.player != null) mUnit.player.shouldHaveIWIN = false;
		if (MyPlayer.ship == mUnit && MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
	}
}
