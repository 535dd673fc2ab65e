/*
 * Sets up a hunt for one pirate ship and completes the quest when that ship is killed. On the
 * owning ship, OnInit first looks for a living faction-0 ship named after target. If there is
 * none, FindSuitableSpawn picks a deep-water point near the map edge and starts an asynchronous
 * path query. The query's callback, CreatePirate, places the ship on that path. Because spawning
 * is deferred, FindPirateQ polls every 0.1 s until the ship exists, and OnComplete cancels that
 * polling.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestPirate : Quest
{
	protected override void OnEnable()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	/// <summary>
	/// Only the instance for which tno.isMine is true completes the quest, so the kill does not
	/// complete it on every peer.
	/// </summary>
	void OnKill (GameUnit unit)
	{
		if (mTargetUnit == unit && tno.isMine) Complete(true);
	}

	/// <summary>
	/// Find the suitable location and create a pirate, resuming normal logic upon success.
	/// </summary>

	protected override void OnInit ()
	{
		// The spawn search is skipped when a pirate is already bound, on peers that do not own
		// mUnit, and when the quest is no longer valid.
		if (MyPlayer.myShip == mUnit && mTargetUnit == null && isValid)
		{
			if (GameTown.Find(source) == null)
			{
				Complete(false);
				return;
			}

			mTargetUnit = FindPirate(target);

			if (mTargetUnit == null && !FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}

			// Polling runs even when an existing pirate was found, because it is also what points
			// MyPlayer.target at the pirate.
			InvokeRepeating("FindPirateQ", 0.5f, 0.1f);
		}
	}

	void FindPirateQ ()
	{
		mTargetUnit = FindPirate(target);

		if (mTargetUnit != null)
		{
			// An existing target selection is not overridden.
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("FindPirateQ");
		}
	}

	protected override void OnComplete (bool success)
	{
		CancelInvoke("FindPirateQ");
		base.OnComplete(success);
	}

	/// <summary>
	/// Create a pirate at the specified location.
	/// </summary>

	void CreatePirate (PFQuery query)
	{
		// Takes the node 21 steps before the last node of the computed path as the spawn point.
		PFNode n = query.GetNode(query.nodeCount - 21);

		Vector3 pos = n.pos;
		pos.y = 0f;

		// Position and end are read before RecycleQuery, because the query object is handed back
		// for reuse on the next line. Zeroing y keeps the facing a pure rotation about the
		// vertical axis.
		Vector3 dir = query.end - pos;
		dir.y = 0f;

		Pathfinding.instance.RecycleQuery(query);
		CreatePirate(target, pos, Quaternion.LookRotation(dir).eulerAngles.y, 0, 1f, 1f, 0);
	}

	/// <summary>
	/// Find one of the existing pirates with the matching prefix.
	/// </summary>

	static public GameShip FindPirate (string name)
	{
		// Matches the name exactly, and only among faction-0 ships, which is the faction
		// CreatePirate spawns into. The first match wins.
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			if (ship.factionID != 0) continue;
			if (ship.name == name) return ship;
		}
		return null;
	}

	static public bool FindSuitableSpawn (Vector3 myPos, PFQuery.OnPathCallback callback)
	{
		// Samples the four edge midpoints at half the terrain size from the origin. A point is a
		// candidate only if the terrain there is below -3 and its nearest path node is reachable.
		// Its other coordinate is then randomized within 35% of the terrain size. Example:
		// terrainSize 200 gives p0 = (-100, 0, z) with z in [-70, 70].
		float off = ZoneCreator.terrainSize * 0.5f;

		Vector3 p0 = new Vector3(-off, 0f, 0f);
		p0.y = GameTools.SampleHeight(p0);
		Vector3 p1 = new Vector3(off, 0f, 0f);
		p1.y = GameTools.SampleHeight(p1);
		Vector3 p2 = new Vector3(0f, 0f, off);
		p2.y = GameTools.SampleHeight(p2);
		Vector3 p3 = new Vector3(0f, 0f, -off);
		p3.y = GameTools.SampleHeight(p3);

		List<Vector3> list = new List<Vector3>();
		float rnd = ZoneCreator.terrainSize * 0.35f;

		if (p0.y < -3f && Pathfinding.instance.GetClosestNode(p0.x, p0.z).isReachable)
		{
			p0.y = 0f;
			p0.z = Random.Range(-rnd, rnd);
			list.Add(p0);
		}

		if (p1.y < -3f && Pathfinding.instance.GetClosestNode(p1.x, p1.z).isReachable)
		{
			p1.y = 0f;
			p1.z = Random.Range(-rnd, rnd);
			list.Add(p1);
		}

		if (p2.y < -3f && Pathfinding.instance.GetClosestNode(p2.x, p2.z).isReachable)
		{
			p2.x = Random.Range(-rnd, rnd);
			p2.y = 0f;
			list.Add(p2);
		}

		if (p3.y < -3f && Pathfinding.instance.GetClosestNode(p3.x, p3.z).isReachable)
		{
			p3.x = Random.Range(-rnd, rnd);
			p3.y = 0f;
			list.Add(p3);
		}

		// If no edge point qualifies, the code falls back to the valid node closest to the origin.
		// This is the only path that returns false.
		if (list.size == 0)
		{
			PFNode node = Pathfinding.instance.FindClosestValidNode(Vector3.zero, float.MinValue, -3f, true, true, false);

			if (node == null)
			{
				Debug.LogWarning("Unable to find a suitable location to spawn a pirate");
				return false;
			}

			Vector3 pos = node.pos;
			pos.y = 0f;
			list.Add(pos);
		}

		Vector3 end = list[GameConfig.random.Range(list.size)];
		// Returns true as soon as the query is queued. The callback runs later, so the pirate does
		// not exist yet when this returns.
		Pathfinding.instance.CreateQuery(end, myPos, float.MinValue, -0.3f, null, callback, true);
		return true;
	}

	/// <summary>
	/// Create a pirate ship at the specified location and angle.
	/// </summary>

	static public void CreatePirate (string shipName, Vector3 pos, float angle, int extraChallenge = 0, float hp = 1f, float damage = 1f, int boss = 0)
	{
		int challenge;
		// ChooseRandomShip picks the prefab id and returns its challenge level through the out
		// parameter. Create then places it in faction 0.
		string id = GameShip.ChooseRandomShip(shipName, extraChallenge, boss, out challenge);
		GameShip.Create(shipName, id, 0, pos, angle, challenge, hp, damage, boss);
	}
}
