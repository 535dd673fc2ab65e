/*
 * Works like the pirate hunt but spawns a boss pirate through QuestPirate's helpers. The boss
 * appears 26 path nodes before the path's end and has boosted health and damage. A repeating poll
 * binds the spawned ship as the target, and OnComplete cancels it.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestSmallBoss : Quest
{
	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		if (mTargetUnit == unit && tno.isMine) Complete(true);
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && mTargetUnit == null)
		{
			if (GameTown.Find(source) == null)
			{
				Complete(false);
				return;
			}

			mTargetUnit = QuestPirate.FindPirate(target);

			if (mTargetUnit == null && !QuestPirate.FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}

			// A random first delay of up to 0.1 s staggers the polling.
			InvokeRepeating("MainLogicPB", Random.Range(0f, 0.1f), 0.1f);
		}
	}

	void MainLogicPB ()
	{
		mTargetUnit = QuestPirate.FindPirate(target);

		if (mTargetUnit != null)
		{
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("MainLogicPB");
		}
	}

	void CreatePirate (PFQuery query)
	{
		PFNode n = query.GetNode(query.nodeCount - 26);

		Vector3 pos = n.pos;
		pos.y = 0f;

		Vector3 dir = query.end - pos;
		dir.y = 0f;

		Pathfinding.instance.RecycleQuery(query);
		// Stats are 1.5× the configured captain HP and 1.2× the captain DPS. With the defaults 4
		// and 1.25, that gives 6 and 1.5. The final argument 1 marks the ship as a boss.
		float hp = GameConfig.Get<float>("captainHP", 4f);
		float dps = GameConfig.Get<float>("captainDPS", 1.25f);
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(dir).eulerAngles.y, 0, hp * 1.5f, dps * 1.2f, 1);
	}

	protected override void OnComplete (bool success)
	{
		CancelInvoke("MainLogicPB");
		base.OnComplete(success);
	}
}
