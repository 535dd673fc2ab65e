/*
 * Runs a two-step chain quest. The first init assigns a random town a demand for one resource and
 * offers gold. Advance then requires docking at that town, where it reveals the shipment, gives
 * the town production of that resource and completes.
 */
using QP;
using UnityEngine;

public class QuestUncoverShipment : Quest
{
	public override bool canAdvance { get { return GameTown.list.size > 0; } }

	protected override void OnInit ()
	{
		// stage -1 marks an unset quest. Setting it to 0 makes the setup run only once.
		if (stage == -1)
		{
			stage = 0;

			string climate = GameConfig.GetTownResources(GameWorld.regionalClimate);

			GameTown town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];

			if (town == null)
			{
				Complete(false);
				return;
			}

			TNet.List<string> resources = new TNet.List<string>();

			// If it's an early challenge level, prefer to have a town-producible resource be needed
			if (GameZone.challengeLevel < 5 || town.townSize < 5)
			{
				for (int i = 0, imax = climate.Length; i < imax; ++i)
				{
					if (climate[i] == 'x') resources.Add("Res" + i);
				}
			}
			else for (int i = 0, im = climate.Length; i < im; ++i) resources.Add("Res" + i);

			string need = resources[GameConfig.random.Range(resources.size)];

			Set("need", need);
			// Gold is the zone reward multiplier times 40–60.
			rewards.SetChild("gold", GameZone.rewardMultiplier * GameConfig.random.Range(40f, 60f));

			town.SetDemand(need, GameConfig.random.Range(3, 5));
			target = town.name;

			string resource = Localization.Get(need);
			item.name = Localization.Format("QuestUncoverShipment", town.name, resource);
			item.info = Localization.Format("QuestUncoverShipment Item Info", town.name, resource);

			string text = Localization.Format("QuestUncoverShipment 0", target, resource);
			UIDialogWindow.Show(item.name, text, rewards, null, null);
			NGUITools.PlaySound(GameAudio.instance.questComplete);

			// Only the achievement depends on owning mUnit; the dialog and sound above do not.
			if (MyPlayer.myShip == mUnit)
				Steam.UnlockAchievement("Chain Quest", true);
		}
	}

	public override bool Advance ()
	{
		GameTown town = GameTown.Find(target);

		// Advancing off the dock only shows which town is needed and returns false.
		if (MyPlayer.dockedTown == null || MyPlayer.dockedTown != town)
		{
			UIStatusBar.Show(Localization.Format("Town needed", target));
		}
		else
		{
			string need = Get<string>("need");
			string text = Localization.Format("QuestUncoverShipment 1", target, Localization.Get(need));
			UIDialogWindow.Show(Localization.Get("QuestUncoverShipment"), text);
			town.SetProduction(need, GameConfig.random.Range(3, 5));
			
			Complete(true);
			return true;
		}
		return false;
	}
}
