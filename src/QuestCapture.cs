/*
 * On init for the player's own ship, the quest fails unless its target names an existing town that
 * is hostile to the ship and has a Capturable component.
 */
using UnityEngine;

public class QuestCapture : Quest
{
	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			string name = target;

			if (string.IsNullOrEmpty(name))
			{
				Complete(false);
			}
			else
			{
				GameUnit unit = GameTown.Find(name);

				if (unit == null)
				{
					Complete(false);
				}
				else if (GameConfig.GetReaction(unit, mUnit) != GameConfig.Reaction.Hostile)
				{
					Complete(false);
				}
				else if (unit.GetComponent<Capturable>() == null)
				{
					Complete(false);
				}
			}
		}
	}
}
