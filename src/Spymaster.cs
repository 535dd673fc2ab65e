using UnityEngine;
using TNet;

/// <summary>
/// Spymaster, attached by the specialist of that name: the ships within its holder's sight are
/// shown on the local player's map even when hidden (stealth, a white flag in a contested region,
/// an undiscovered quest ship), by keeping their GameUnit.forceVisibleOnMap in the future.
/// </summary>

public class Spymaster : Buff
{
	const float interval = 1f;

	[System.NonSerialized] float mNextCheck = 0f;

	protected override string notificationText { get { return null; } }

	protected override void OnUpdate ()
	{
		// The map is the local player's: only their own ship's spymaster reveals on it
		if (mNextCheck > Time.time || MyPlayer.myShip != mUnit) return;
		mNextCheck = Time.time + interval;

		List<GameUnit> sight = mUnit.sightRangeList;

		for (int i = 0; i < sight.size; ++i)
		{
			// Kept past the next check so the ship doesn't flicker, and hidden again once out of sight
			GameShip ship = sight.buffer[i] as GameShip;
			if (ship != null) ship.forceVisibleOnMap = Time.time + interval * 2f;
		}
	}
}
