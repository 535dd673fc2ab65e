using UnityEngine;

public class QuestCombatInstance : Quest
{
	public override string description { get { return Localization.Get(GetType() + " Detail"); } }
	/// <summary>
	/// Survives the player's death, unlike most quests.
	/// </summary>
	public override bool lostOnDeath { get { return false; } }

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			RandomGenerator gen;
			int quality;
			// Tutorial values 1 and 2 use a fixed quality and a generator seeded by player name,
			// so rewards repeat for that player.
			int tut = MyPlayer.Get<int>("tutorial1");

			// First phase of the tutorial -- 13 quality
			if (tut != 0 && tut < 3)
			{
				gen = new RandomGenerator();
				gen.SetSeed((uint)(TNManager.playerName.GetHashCode() + 582727));
				quality = 13;
			}
			else
			{
				gen = GameConfig.random;
				quality = 2 + GameConfig.GetRandomQuality(4f, gen);
			}

			float mult = GameConfig.GetRewardMultiplier(MyPlayer.desiredChallengeLevel, true);
			// Automatic scaling based on ZoneCreator's expected size
			float space = ZoneCreator.expectedSize / 256f;
			// Rewards scale with map area, e.g. expectedSize 512 gives space 2 and a 4x
			// multiplier.
			mult *= space * space;

			NamedInt[] rlist = GameTools.GenerateRandomReward(20f * mult, gen);
			for (int i = 0; i < rlist.Length; ++i) rewards.AddChild(rlist[i].name, rlist[i].value);

			// Award XP
			rewards.AddChild("xp", 250f * mult * gen.Range (0.85f, 1.15f));

			// The top quality applies only on full-size heroic maps.
			if (space >= 0.999f && GameZone.regionType == GameZone.RegionType.Heroic) quality = 15;
			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, quality, gen);

			// First phase of the tutorial is to kill the monster.
			// Second phase (tutorial1 = 2) happens when the player heads back to dock.
			if (MyPlayer.Get<int>("tutorial1") == 1)
			{
				MyPlayer.Set("tutorial1", 2);
				string msg = Localization.Get(GetType() + " Info");
				UIDialogWindow.Show(objectiveText, msg, rewards, rewardItem);
			}
		}
	}

	protected override void OnComplete (bool success)
	{
		base.OnComplete(success);

		if (success && MyPlayer.myShip == mUnit)
		{
			// Stage 3 ends the tutorial, and later instances use random rewards.
			MyPlayer.Set("tutorial1", 3);
			MyPlayer.saveNeeded = true;
		}
	}
}
