/*
 * Has the player beat a pirate below a quarter of its health, make it surrender, and escort it to
 * the source town. The coroutine MainLogicSD drives this. It first polls until the pirate exists,
 * then every 0.5 s checks failure conditions and advances subdueStage. Stage -1 means waiting, 0
 * means fighting and 1 means escorting. The pirate's death, its removal, or the town going missing
 * or neutral all fail the quest.
 */
using UnityEngine;
using System.Collections;
using QP;
using TNet;

public class QuestSubdue : Quest
{
	public int subdueStage = 0;
	[System.NonSerialized]
	GameTown mDefend;

	/// <summary>
	/// Points at the pirate before stage 1 and at the defended town afterwards.
	/// </summary>
	public override GameUnit destination { get { return stage < 1 ? targetUnit : mDefend; } }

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

	void OnKill (GameUnit mUnit)
	{
		if (mTargetUnit == mUnit && tno.isMine) Complete(false);
	}

	protected override void OnInit ()
	{
		// mDefend is resolved on every instance, since the coroutine below needs it everywhere.
		mDefend = GameTown.Find(source);

		if (MyPlayer.myShip == mUnit && mTargetUnit == null)
		{
			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Neutral)
			{
				Complete(false);
				return;
			}

			mTargetUnit = GameShip.Find(target);

			// A pirate that already exists is looked up by name alone. Only a missing one is
			// spawned with 1.5 health and 0.75 damage factors.
			if (mTargetUnit == null && !QuestPirate.FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}
		}
		// The coroutine starts on every instance, but its second loop acts only on the owner.
		StartCoroutine("MainLogicSD");
	}

	void CreatePirate (PFQuery query)
	{
		PFNode n = query.GetNode(query.nodeCount - 26);

		Vector3 pos = n.pos;
		pos.y = 0f;

		Vector3 dir = query.end - pos;
		dir.y = 0f;

		Pathfinding.instance.RecycleQuery(query);
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(dir).eulerAngles.y, 0, 1.5f, 0.75f, 0);
	}

	IEnumerator MainLogicSD ()
	{
		subdueStage = -1;

		AIShip pirateAI = null;

		// Wait for the pirate to appear
		for (;;)
		{
			yield return new WaitForSeconds(0.1f);
			mTargetUnit = QuestPirate.FindPirate(target);

			if (mTargetUnit != null)
			{
				pirateAI = mTargetUnit.GetComponent<AIShip>();

				// A pirate already in the player's active faction was subdued earlier, so
				// escorting resumes directly.
				if (mTargetUnit.factionID == MyPlayer.activeFaction)
				{
					subdueStage = 1;

					if (MyPlayer.myShip == mUnit)
					{
						pirateAI.FollowTarget(mUnit, true);
						if (MyPlayer.target == null) MyPlayer.target = mDefend;
					}
				}
				else
				{
					subdueStage = 0;
					if (MyPlayer.myShip == mUnit && MyPlayer.target == null) MyPlayer.target = mTargetUnit;
				}
				break;
			}
		}

		for (;;)
		{
			yield return new WaitForSeconds(0.5f);

			if (MyPlayer.myShip != mUnit) continue;

			// The implicit bool test also catches a destroyed Unity object.
			if (!mTargetUnit || !mTargetUnit.isActive)
			{
				Complete(false);
				break;
			}

			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Neutral)
			{
				Complete(false);
				break;
			}

			if (subdueStage == 0)
			{
				if (mTargetUnit.health < 0.25f)
				{
					// XP awarded equals the player's xp times the pirate's remaining health
					// fraction. The faction switch runs only once.
					if (mTargetUnit.factionID != mUnit.factionID)
					{
						float xp = mUnit.xp * mTargetUnit.health;
						mTargetUnit.AwardXPToEnemies(xp, 0);
						mTargetUnit.ChangeFaction(mUnit.factionID);
						mTargetUnit.hudText.AddLocalized("Surrender" + GameConfig.random.Range(3), Color.white, 2f);
					}

					// Without an AI to follow, or without a source unit to aim at, the surrender
					// alone completes the quest.
					if (pirateAI == null)
					{
						Complete(true);
						break;
					}

					MyPlayer.target = GameUnit.Find(source);
					
					if (MyPlayer.target == null)
					{
						Complete(true);
						break;
					}

					pirateAI.FollowTarget(mUnit, true);
					UIStatusBar.Show(Localization.Format("Escort to", mTargetUnit.name, source), 3f);
					subdueStage = 1;
				}
			}
			else if (subdueStage == 1)
			{
				// A squared distance under 100 means within 10 units of the town's respawn point
				// on the flat plane.
				float dist = GameTools.GetFlatSqrDistance(mTargetUnit.position, mDefend.respawnPos);

				if (dist < 100f)
				{
					pirateAI.FollowTarget(null, true);
					Complete(true);
					break;
				}
			}
		}
	}

	protected override void OnComplete (bool success)
	{
		StopCoroutine("MainLogicSD");
		base.OnComplete(success);
	}
}
