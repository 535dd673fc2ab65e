/*
 * Polls every 0.5 s, starting after a random 0–0.5 s offset. The quest completes once the player's
 * ship comes within 5 units of the closest shipwreck, measured in the XZ plane.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestWreck : Quest
{
	void PeriodicQW ()
	{
		// Polling stops when the quest becomes invalid.
		if (!isValid)
		{
			CancelInvoke("PeriodicQW");
			return;
		}

		Shipwreck w = Shipwreck.GetClosest(1000f);

		if (w != null && MyPlayer.myShip != null && MyPlayer.myShip.isActive )
		{
			Vector3 pos = MyPlayer.myShip.position;
			Vector2 playerPos2d = new Vector2(pos.x, pos.z);

			if (Vector2.Distance(w.pos2d, playerPos2d) < 5f)
			{
				Complete(true);
				CancelInvoke("PeriodicQW");
			}
		}
	}
	protected override void OnInit ()
	{
		InvokeRepeating("PeriodicQW", Random.Range(0f, 0.5f), 0.5f);
	}
}
