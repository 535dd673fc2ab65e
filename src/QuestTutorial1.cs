/*
 * Grants the second tutorial's rewards once per player, controlled by the tutorial1 flag, and
 * shows the combat help dialog. It survives death.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestTutorial1 : Quest
{
	public override string description { get { return Localization.Get("QuestTutorial1 Detail"); } }

	public override bool lostOnDeath { get { return false; } }

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && MyPlayer.Get<int>("tutorial1") == 0)
		{
			// The flag is set before generating rewards, so later inits skip this block.
			MyPlayer.Set("tutorial1", 1);

			RandomGenerator rnd = new RandomGenerator();
			// The seeded generator keeps the reward rolls fixed for a given player name. Xp is 250
			// × mult × 0.85–1.15.
			rnd.SetSeed((uint)(TNManager.playerName.GetHashCode() + 582727));
			float mult = GameConfig.GetRewardMultiplier(MyPlayer.desiredChallengeLevel, true);

			NamedInt[] rews = GameTools.GenerateRandomReward(20f * mult, rnd);
			for (int i = 0; i < rews.Length; ++i)
			{
				rewards.AddChild(rews[i].name, rews[i].value);
			}

			rewards.AddChild("xp", 250f * mult * rnd.Range(0.85f, 1.15f));

			int quality = 3 + GameConfig.GetRandomQuality(4f, rnd);
			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, quality, rnd);

			string desc = Localization.Get("Instance Combat") + "\n\n" + Localization.Get("QuestTutorial1 Help");
			UIDialogWindow.Show(objectiveText, desc, rewards, rewardItem, null, null);
		}
	}
}
