/*
 * Succeeds when the player's ship enters the target town. With no target set, any town except the
 * source counts.
 */
using UnityEngine;

public class QuestMigrants2 : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			var town = col.GetComponentInParent<GameTown>();

			if (town != null)
			{
				if (town.name == target || (string.IsNullOrEmpty(target) && town.name != source))
				{
					Complete(true);
				}
			}
		}
	}
}
