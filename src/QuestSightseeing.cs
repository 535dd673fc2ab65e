/*
 * Sends the player on a tour of towns other than the source. Each town reached records a visit and
 * picks a random unvisited next town. A coroutine shows a random drunk line above the unit every
 * 10–20 s on the owning instance.
 */
using UnityEngine;
using QP;
using TNet;
using System.Collections;

public class QuestSightseeing : Quest
{
	protected override void OnInit ()
	{
		StartCoroutine("DrunkJabber");
	}

	IEnumerator DrunkJabber ()
	{
		for (;;)
		{
			yield return new WaitForSeconds(Random.Range(10f, 20f));
			if (tno.isMine) unit.AddHudText(GameConfig.GetRandomDrunkSay(), Color.white, 2f, false);
		}
	}

	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				// The visited list is stored through Set, so it persists with the quest's data. It
				// is created lazily on the first hop.
				if (stage < 2)
				{
					TNet.List<string> list = new TNet.List<string>();
					TNet.List<string> vis = Get<TNet.List<string>>("visited");

					for (int i = 0; i < GameTown.list.size; ++i)
					{
						string n = GameTown.list[i].name;
						if (n != source)
						{
							if ((vis == null || !vis.Contains(n)) && n != town.name) list.Add(n);
						}
					}

					// If every non-source town has been visited or is the current one, the quest
					// completes early.
					if (list.size == 0)
					{
						Complete(true);
					}
					else
					{
						if (vis == null)
						{
							vis = new TNet.List<string>();
							Set("visited", vis);
						}

						vis.Add(town.name);

						// Mathf.Max lifts a negative stage to 1. Trace from stage 0: arrive → 1,
						// arrive → 2, and the next arrival takes the else branch and completes.
						stage = Mathf.Max(1, stage + 1);
						target = list[GameConfig.random.Range(list.size)];

						if (item != null)
						{
							// The localization keys come from the runtime type name, e.g.
							// "QuestSightseeing Item Name".
							item.name = Localization.Get(GetType() + " Item Name");
							item.info = Quest.FormatDescription(GetType() + " Item", source, target, null);
						}
						Track();
					}
				}
				else Complete(true);
			}
		}
	}
}
