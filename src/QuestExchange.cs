/*
 * Runs a trade request. On first init it picks a random town and a resource that town asks for,
 * then sets the reward item, item name and text, and shows a dialog. Advance succeeds only while
 * the player is docked at that town with a shipment of the requested resource. The shipment is
 * removed before the quest completes.
 */
using TNet;
using UnityEngine;

public class QuestExchange : Quest
{
	public override bool canAdvance { get { return GameTown.list.size > 0; } }

	protected override void OnInit ()
	{
		if (GameTown.list.size == 0)
		{
			Complete(false);
			return;
		}

		// stage reads 0 when no step is stored, so setup runs only if -1 was saved. Setting it to
		// 0 first stops the setup from running again.
		if (stage == -1)
		{
			stage = 0;
			string resources = GameConfig.GetTownResources(GameWorld.regionalClimate);
			GameTown town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];

			List<string> outList = new List<string>();

			if (GameZone.challengeLevel < 5 || town.townSize < 5)
			{
				// Ask for goods that the target town doesn't produce
				for (int i = 0, imax = resources.Length; i < imax; ++i)
					if (resources[i] == 'x') outList.Add("Res" + i);
			}
			else
			{
				// Any commodity can be asked for
				for (int i = 0, imax = resources.Length; i < imax; ++i)
					outList.Add("Res" + i);
			}

			// What we need is random
			string need = (outList.size > 0) ? outList[GameConfig.random.Range(outList.size)] : "Res0";
			Set("need", need);

			RandomGenerator gen = GameConfig.random;
			rewardItem = GameConfig.GenerateRandomItem(item.GetStat("Level", MyPlayer.level), false, GameConfig.GetRandomQuality(2f, gen) + 2, gen);
			// Assigning target also clears the cached target unit, so Advance looks the town up by
			// name.
			target = town.name;
			string res = Localization.Get(need);

			item.name = Localization.Format("QuestExchange", town.name, res);
			item.info = Localization.Format("QuestExchange Item Info", town.name, res);
			string msg = Localization.Format("QuestExchange Info", target, res);
			UIDialogWindow.Show(item.name, msg, rewardItem);
			NGUITools.PlaySound(GameAudio.instance.questComplete);

			if (MyPlayer.myShip == mUnit) Steam.UnlockAchievement("Chain Quest");
		}
	}

	public override bool Advance ()
	{
		GameTown town = GameTown.Find(target);

		if (MyPlayer.dockedTown == null || MyPlayer.dockedTown != town)
		{
			// Have the player go to the town that's being requested
			UIStatusBar.Show(Localization.Format("Town needed", target));
		}
		else
		{
			string res = Get<string>("need");
			DataNode shipment = MyPlayer.FindShipmentByResource(res);

			if (shipment == null)
			{
				// The player doesn't carry the required shipment
				UIStatusBar.Show(Localization.Format("Shipment not found", Localization.Get(res)));
			}
			else
			{
				// Removes the shipment by its node name and refreshes its slot before Complete,
				// which may remove the quest item itself.
				MyPlayer.equipment.RemoveChild(shipment.name);
				UIItemSlot.UpdateSlot(shipment.name);
				Complete(true);
				return true;
			}
		}
		return false;
	}
}
