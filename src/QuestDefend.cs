/*
 * Protects the source town from a pirate named by the target. Init fails the quest if the town is
 * missing or hostile. Otherwise it finds or spawns that pirate and polls FindTownDF every 0.1 s
 * until the pirate exists, then sends it to the town's respawn point and targets it. While
 * enabled, the pirate's death completes the quest, and any faction change of the town fails it.
 */
using UnityEngine;

public class QuestDefend : Quest
{
	GameTown mDefend;

	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
		GameUnit.onFactionChanged += OnCapture;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onFactionChanged -= OnCapture;
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		if (mTargetUnit == unit && tno.isMine) Complete(true);
	}

	void OnCapture (GameUnit unit)
	{
		// The `this` test skips a handler call on a component that Unity has already destroyed.
		if (this && mDefend == unit && tno.isMine) Complete(false);
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && mTargetUnit == null)
		{
			mDefend = GameTown.Find(source);

			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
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
			InvokeRepeating("FindTownDF", 0.5f, 0.1f);
		}
	}

	void FindTownDF ()
	{
		mTargetUnit = QuestPirate.FindPirate(target);

		if (mTargetUnit != null)
		{
			AIShip ai = mTargetUnit.GetComponent<AIShip>();
			if (mDefend != null) ai.NavigateTo(mDefend.respawnPos);
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("FindTownDF");
		}
	}

	protected override void OnComplete (bool success)
	{
		// Stops the polling if the quest ends before the pirate appears.
		CancelInvoke("FindTownDF");
		base.OnComplete(success);
	}

	void CreatePirate (PFQuery query)
	{
		// We want to spawn the pirate roughly 15 nodes away from the destination
		PFNode node = query.GetNode(query.nodeCount - 15);
		Vector3 pos = node.pos;
		pos.y = 0f;

		// Direction that the unit should be facing is towards the end of the query
		Vector3 dir = query.end - pos;
		dir.y = 0f;

		// Free the pathfinding query
		Pathfinding.instance.RecycleQuery(query);

		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(dir).eulerAngles.y);
	}
}
