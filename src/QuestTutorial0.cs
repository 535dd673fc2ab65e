/*
 * Runs the first tutorial capture quest. On the owner, it fails when the target town is missing,
 * otherwise grants a seeded item plus 250 gold and shows a dialog. On success it sets the
 * tutorial0 player flag and requests a save.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestTutorial0 : QuestCapture
{
	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			string name = target;

			if (string.IsNullOrEmpty(name))
			{
				Complete(false);
				return;
			}

			GameUnit town = GameTown.Find(name);

			if (town == null)
			{
				Complete(false);
				return;
			}

			RandomGenerator rnd = new RandomGenerator();
			// Seeding from the player name makes the same player receive the same item each time.
			rnd.SetSeed((uint)(TNManager.playerName.GetHashCode() + 52787));
			rewardItem = GameConfig.GenerateRandomItem(0, false, 11, rnd);
			rewards.SetChild("gold", 250f);

			string desc = Localization.Get("QuestTutorial0 Info");
			UIDialogWindow.Show(objectiveText, desc, rewards, rewardItem, null, null);
		}
	}

	protected override void OnComplete (bool success)
	{
		base.OnComplete(success);
		
		if (success && MyPlayer.myShip == mUnit)
		{
			MyPlayer.Set("tutorial0", true);
			MyPlayer.saveNeeded = true;
		}
	}
}
