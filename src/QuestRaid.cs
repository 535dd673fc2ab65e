/*
 * Builds a combat-instance quest with scaled random rewards. It completes when a faction-0 kill
 * leaves no faction-0 ships and no pirate raid is running. The quest survives the player's death.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestRaid : Quest
{
	public override string description { get { return Localization.Get("QuestCombatInstance Detail"); } }

	public override bool lostOnDeath { get { return false; } }

	protected override void OnEnable()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		if (!TeamManager.pirateRaidInProgress && unit.factionID == 0 && GameShip.CountFaction(0) == 0)
			Complete(true);
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			RandomGenerator rnd = GameConfig.random;
			// Quality is 2 plus a random roll, but Heroic regions force it to 14. Rewards scale
			// with the zone's loot level. Example: with mult 2, xp falls between 255 and 345.
			int quality = 2 + GameConfig.GetRandomQuality(4f, rnd);
			float mult = GameConfig.GetRewardMultiplier(GameZone.lootLevel, true);

			NamedInt[] rews = GameTools.GenerateRandomReward(20f * mult, rnd);
			for (int i = 0; i < rews.Length; ++i)
			{
				rewards.AddChild(rews[i].name, rews[i].value);
			}

			rewards.AddChild("xp", 150f * mult * rnd.Range(0.85f, 1.15f));

			if (GameZone.regionType == GameZone.RegionType.Heroic) quality = 14;
			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, quality, rnd);
		}
	}
}
