/*
 * A static registry tracks every enabled smuggling quest, so IsActiveOn can tell whether a unit
 * carries one. A ship's faction colors refresh whenever its quest enables or disables. The quest
 * completes on entering the target town's trigger, but only out of combat.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestSmuggle : Quest
{
	static List<QuestSmuggle> mList = new List<QuestSmuggle>();

	public static bool IsActiveOn (GameUnit unit)
	{
		for (int i = 0; i < mList.size; ++i) if (mList[i].unit == unit) return true;
		return false;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();

		// The list is changed before the colors refresh, so the refresh runs with this quest
		// already added or removed.
		mList.Add(this);
		GameShip ship = unit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}

	protected override void OnDisable ()
	{
		base.OnDisable();

		mList.Remove(this);
		GameShip ship = unit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}

	/// <summary>
	/// Complete the quest if the player is close to the target town.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				// While in combat, only a status message appears. The player must re-enter the
				// trigger after combat to finish.
				if (unit.isInCombat)
				{
					UIStatusBar.ShowLocalized("Out of combat");
				}
				else Complete(true);
			}
		}
	}
}
