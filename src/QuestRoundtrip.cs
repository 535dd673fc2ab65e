/*
 * Runs a two-leg trip: reaching target flips stage to 1 and makes source the new target. Reaching
 * it again while stage is 1 completes the quest.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestRoundtrip : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (stage == 1) Complete(true);
				else
				{
					stage = 1;
					target = source;

					if (item != null)
					{
						item.name = Localization.Get("QuestDelivery Item Name");
						item.info = Quest.FormatDescription("QuestDelivery", source, target, "QuestDelivery Item Info");
						item.icon = "Item - Crates";
					}
					Track();
				}
			}
		}
	}
}
