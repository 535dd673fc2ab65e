using UnityEngine;

/// <summary>
/// Juggernaut event is where the players are given a random ship to pilot against the computer.
/// </summary>

public class Juggernaut : MonoBehaviour
{
	/// <summary>
	/// Set from outside; the event starts and stops following this flag.
	/// </summary>
	static public bool isActive = false;

	bool mActive = false;
	GameShip mShip = null;
	int mCounter = 0;
	int mMax = 0;
	string mWinner;

	/// <summary>
	/// Update the event.
	/// </summary>

	void Update ()
	{
		if (!isActive)
		{
			if (mActive)
			{
				mActive = false;
				// Team play is paused for the whole event and resumed only after it ends.
				TeamManager.instance.isPaused = false;

				if (mShip != null)
				{
					// The ship still holding the role is blown up and the best streak is
					// announced.
					GameChat.SendNotification(Localization.Format("Jug3", mWinner, mMax), false);
					mShip.Explode();
					mShip = null;
				}
			}
			return;
		}

		if (!mActive)
		{
			// At least 4 players are always needed, even if the server option is set lower.
			if (GamePlayer.list.size < Mathf.Max(4, TNManager.GetServerOption<int>("eventPlayerRequirement", 10)))
				return;

			mActive = true;
			TeamManager.instance.isPaused = true;
		}

		if (mShip == null)
		{
			// Pick the first eligible player ship from the list of ships
			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];

				if (ship.player != null && ship.isActive && !(ship is GameAirShip))
				{
					Activate(ship);
					return;
				}
			}
		}
		else if (!mShip.isActive)
		{
			// Give the player some items
			GamePlayer pl = mShip.player;

			if (pl != null)
			{
				int q = GameConfig.GetRandomQuality(2f, mCounter / 5);
				// Fewer players cap the reward quality: under 4 players at 12, under 8 at 14.
				if (GamePlayer.list.size < 4) q = Mathf.Min(12, q);
				else if (GamePlayer.list.size < 8) q = Mathf.Min(14, q);
				pl.GiveItem(GameConfig.GenerateRandomItem(pl.level, false, q));
			}

			// The role goes to a nearby player ship, usually the one that sank it; if none is in
			// sight, a new pick is made next frame.
			TNet.List<GameUnit> list = mShip.sightRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				GameShip ship = list[i] as GameShip;

				if (ship != null && ship.player != null && !(ship is GameAirShip))
				{
					Activate(ship);
					return;
				}
			}
			mShip = null;
		}
	}

	/// <summary>
	/// Activate the specified ship.
	/// </summary>

	void Activate (GameShip sh)
	{
		mShip = sh;
		GameChat.SendNotification(Localization.Format("Jug0", sh.name), false);

		mShip.AdjustHP(1f);
		// Very large damage buff with -1 duration; invulnerability only lasts the first 3 seconds.
		mShip.AddBuff("BuffDamage", 200000f, -1f);
		mShip.AddBuff("BuffInvulnerable", 3f);
		mShip.isGhost = true;
		mShip.ChangeFaction(0);
		mShip.onKillMsg = OnKill;
		mCounter = 0;
	}

	/// <summary>
	/// Notification of a kill.
	/// </summary>

	void OnKill (string victor, string victim)
	{
		if (mShip != null)
		{
			++mCounter;

			if (mMax < mCounter)
			{
				mMax = mCounter;

				// A new record is only announced after the second kill, and only when the record
				// changes hands.
				if (mMax > 1 && mWinner != mShip.name)
				{
					mWinner = mShip.name;
					GameChat.SendNotification(Localization.Format("Jug2", mShip.name, mMax), false);
					return;
				}
				else mWinner = mShip.name;
			}

			GameChat.SendNotification(Localization.Format("Jug1", mShip.name, mCounter, victim), false);
		}
	}
}
