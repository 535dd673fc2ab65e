/*
 * Succeeds when the player's ship enters a trigger on the target town, unless the quest is already
 * flagged complete.
 */
using UnityEngine;

public class QuestDelivery : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			var town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (item.quest != null && item.quest.GetChild<bool>("complete", false)) return;
				Complete(true);
			}
		}
	}
}
