/*
 * Runs a capture-the-flag event while the static isActive flag is set. Once enough players are
 * present, setup picks a random town and the town farthest from it, pauses TeamManager, destroys
 * ships that have no player, spawns two networked flags and hooks up their triggers. After that,
 * every frame pins both towns' factions and moves players from mJoined through mUnknown onto a
 * team. It also forces team ships into their faction, returns uncarried flags to spawn, and scores
 * when a carried flag is brought to the other flag resting at its spawn. Clearing isActive ends
 * the event, resets all state and restores ship factions.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Simple CTF script -- two teams capture each other's flag; the first team to score 5 points wins.
/// </summary>

public class CTF : MonoBehaviour
{
	/// <summary>
	/// When set, a ship's death sends its player back to mUnknown, so the player is placed on a
	/// team again.
	/// </summary>
	public bool shuffleTeams = false;
	/// <summary>
	/// Setting this starts the event. Update clears it on a setup error or a fifth point, and the
	/// next frame then tears the event down.
	/// </summary>
	static public bool isActive = false;

	const int faction0 = 0;
	const int faction1 = 2;

	bool mActive = false;
	GameTown mTown0, mTown1;
	AttachableTarget mAtt0, mAtt1;
	int mScore0, mScore1;
	string mName0, mName1;
	Color mColor0, mColor1;

	/// <summary>
	/// Network players that do not yet have a GamePlayer. They move to mUnknown once
	/// GamePlayer.Find resolves them.
	/// </summary>
	TNet.List<TNet.Player> mJoined = new TNet.List<TNet.Player>();
	/// <summary>
	/// Players not yet on a team. ChooseTeam places them once they have an active ship and are not
	/// observers.
	/// </summary>
	TNet.List<GamePlayer> mUnknown = new TNet.List<GamePlayer>();
	TNet.List<GamePlayer> mPlayers0 = new TNet.List<GamePlayer>();
	TNet.List<GamePlayer> mPlayers1 = new TNet.List<GamePlayer>();

	void Start ()
	{
		mName0 = GameConfig.GetFactionName(faction0);
		mName1 = GameConfig.GetFactionName(faction1);
		mColor0 = GameConfig.GetFactionColor(faction0);
		mColor1 = GameConfig.GetFactionColor(faction1);
		mName0 = NGUIText.EncodeColor(mName0, mColor0);
		mName1 = NGUIText.EncodeColor(mName1, mColor1);
	}

	void Update ()
	{
		if (isActive)
		{
			if (!mActive)
			{
				// The requirement is the server option but never fewer than 4 players; for
				// example, an option of 2 still needs 4.
				if (GamePlayer.list.size < Mathf.Max(4, TNManager.GetServerOption<int>("eventPlayerRequirement", 10))) return;

				if (GameTown.list.size < 2)
				{
					UIGameChat.AddCurrent(Localization.Get("CTF Err"));
					isActive = false;
					return;
				}

				// Town 1 is the town with the greatest flat squared distance from town 0, so the
				// two bases are as far apart as possible.
				mTown0 = GameTown.list[Random.Range(0, GameTown.list.size)];
				float maxDist = 0f;

				for (int i = 0; i < GameTown.list.size; ++i)
				{
					GameTown town = GameTown.list[i];
					if (town == mTown0) continue;
					float dist = GameTools.GetFlatSqrDistance(town.position, mTown0.position);

					if (dist > maxDist)
					{
						maxDist = dist;
						mTown1 = town;
					}
				}

				mActive = true;
				TeamManager.instance.isPaused = true;
				GameChat.SendNotification(Localization.Get("CTF Begin"), false);

				for (int i = 0; i < GameShip.list.size; ++i)
				{
					if (GameShip.list[i].player == null)
						GameShip.list[i].Explode();
				}

				for (int i = 0; i < GamePlayer.list.size; ++i)
				{
					GamePlayer gp = GamePlayer.list[i];
					mJoined.Add(gp.netPlayer);
				}

				// Attaches AttachableTarget to each created flag by object name, then unregisters
				// itself once both flags exist.
				TNManager.onObjectCreated = delegate(GameObject go)
				{
					if (go.name == "Red HL")
					{
						mAtt0 = NGUITools.AddMissingComponent<AttachableTarget>(go);
						mAtt0.onTrigger = OnTrigger0;
					}
					else if (go.name == "Green HL")
					{
						mAtt1 = NGUITools.AddMissingComponent<AttachableTarget>(go);
						mAtt1.onTrigger = OnTrigger1;
					}

					if (mAtt0 != null && mAtt1 != null)
						TNManager.onObjectCreated = null;
				};

				TNManager.Create("Prefabs/Red HL", true);
				TNManager.Create("Prefabs/Green HL", true);
			}

			mTown0.ChangeFaction(faction0);
			mTown1.ChangeFaction(faction1);

			if (mJoined.size != 0)
			{
				// The index only advances when the entry stays, because RemoveAt shifts the next
				// item into slot i.
				for (int i = 0; i < mJoined.size; )
				{
					TNet.Player tp = mJoined[i];

					if (tp == null)
					{
						mJoined.RemoveAt(i);
						continue;
					}

					GamePlayer gp = GamePlayer.Find(tp.id);

					if (gp != null)
					{
						// Removing the player from both team lists first means a rejoining player
						// is placed on a team again instead of keeping an old one.
						mPlayers0.Remove(gp);
						mPlayers1.Remove(gp);
						mUnknown.Add(gp);
						mJoined.RemoveAt(i);
					}
					else ++i;
				}
			}

			if (mUnknown.size != 0)
			{
				for (int i = 0; i < mUnknown.size; )
				{
					GamePlayer gp = mUnknown[i];
					if (!gp.isObserver && ChooseTeam(gp)) mUnknown.RemoveAt(i);
					else ++i;
				}
			}

			for (int i = 0; i < mPlayers0.size; )
			{
				GamePlayer gp = mPlayers0[i];

				if (gp == null) mPlayers0.RemoveAt(i);
				else
				{
					// Only ships that are off-faction get switched, and each switch installs the
					// OnDeath handler.
					if (gp.ship != null && gp.ship.isActive && gp.ship.factionID != faction0)
					{
						gp.ship.ChangeFaction(faction0);
						gp.ship.onDeath = OnDeath;
					}
					++i;
				}
			}

			for (int i = 0; i < mPlayers1.size; )
			{
				GamePlayer gp = mPlayers1[i];

				if (gp == null) mPlayers1.RemoveAt(i);
				else
				{
					if (gp.ship != null && gp.ship.isActive && gp.ship.factionID != faction1)
					{
						gp.ship.ChangeFaction(faction1);
						gp.ship.onDeath = OnDeath;
					}
					++i;
				}
			}

			// An uncarried flag is pushed back to its spawn every frame. SetPos only sends a
			// network message when the position actually changes.
			if (mAtt0 != null && mAtt0.target == null) mAtt0.SetPos(mTown0.respawnPos);
			if (mAtt1 != null && mAtt1.target == null) mAtt1.SetPos(mTown1.respawnPos);

			// A score needs the flags within 4 units flat (16 is 4 squared), one flag carried, and
			// the other flag resting at its own spawn.
			if (mAtt0 != null && mAtt1 != null && GameTools.GetFlatSqrDistance(mAtt0.position, mAtt1.position) < 16f)
			{
				if (mAtt0.target != null && isFlag1Safe)
				{
					// Team 1 scores by bringing flag 0 to its own flag. The fifth point clears
					// isActive, which ends the event on the next frame.
					if (++mScore1 == 5) isActive = false;
					GameChat.SendNotification(Localization.Format("CTF Score", mName1, mName0) + "   (" + NGUIText.EncodeColor(mScore0.ToString(), mColor0) + ":" + NGUIText.EncodeColor(mScore1.ToString(), mColor1) + ")", false);
					ResetFlags();

					for (int i = 0; i < GamePlayer.list.size; ++i)
					{
						GamePlayer gp = GamePlayer.list[i];
						if (gp == null || gp.isObserver || gp.ship == null) continue;
						// The scoring team rolls GetRandomQuality(2f, 3) and the other team rolls
						// (4f, 4). Quality drops by 1 below 8 team players and by 2 below 4.
						int quality = (gp.activeFaction == faction0) ? GameConfig.GetRandomQuality(2f, 3) : GameConfig.GetRandomQuality(4f, 4);
						if (mPlayers0.size + mPlayers1.size < 8) --quality;
						if (mPlayers0.size + mPlayers1.size < 4) --quality;
						gp.GiveItem(GameConfig.GenerateRandomItem(gp.level, false, quality));
					}
				}
				else if (mAtt1.target != null && isFlag0Safe)
				{
					if (++mScore0 == 5) isActive = false;
					GameChat.SendNotification(Localization.Format("CTF Score", mName0, mName1) + "   (" + NGUIText.EncodeColor(mScore0.ToString(), mColor0) + ":" + NGUIText.EncodeColor(mScore1.ToString(), mColor1) + ")", false);
					ResetFlags();

					for (int i = 0; i < GamePlayer.list.size; ++i)
					{
						GamePlayer gp = GamePlayer.list[i];
						if (gp == null || gp.isObserver || gp.ship == null) continue;
						// This mirrors the reward above with the teams swapped: players outside
						// faction 0 get the scoring team's roll.
						int quality = (gp.activeFaction != faction0) ? GameConfig.GetRandomQuality(2f, 3) : GameConfig.GetRandomQuality(4f, 4);
						if (mPlayers0.size + mPlayers1.size < 8) --quality;
						if (mPlayers0.size + mPlayers1.size < 4) --quality;
						gp.GiveItem(GameConfig.GenerateRandomItem(gp.level, false, quality));
					}
				}
			}
		}
		else if (mActive)
		{
			mActive = false;
			TeamManager.instance.isPaused = false;
			if (mScore0 == mScore1) GameChat.SendNotification(Localization.Get("CTF Tie"), false);
			else if (mScore0 > mScore1) GameChat.SendNotification(Localization.Format("CTF End", mName0), false);
			else GameChat.SendNotification(Localization.Format("CTF End", mName1), false);
			mScore0 = mScore1 = 0;
			mPlayers0.Clear();
			mPlayers1.Clear();
			mUnknown.Clear();

			if (mAtt0 != null)
			{
				mAtt0.DestroySelf();
				mAtt0 = null;
			}

			if (mAtt1 != null)
			{
				mAtt1.DestroySelf();
				mAtt1 = null;
			}

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer gp = GamePlayer.list[i];
				if (gp != null && gp.ship != null) gp.ship.ChangeFaction(gp.factionID);
			}
		}
	}

	/// <summary>
	/// Returns true when the player should leave mUnknown. Null entries are dropped, and players
	/// without an active ship wait. Ties go to team 0: sizes 3 and 3 add the player to team 0,
	/// while 4 and 3 add them to team 1.
	/// </summary>
	bool ChooseTeam (GamePlayer gp)
	{
		if (gp == null) return true;
		if (gp.ship == null || gp.isObserver || !gp.ship.isActive) return false;
		if (mPlayers0.size > mPlayers1.size) mPlayers1.Add(gp);
		else mPlayers0.Add(gp);
		return true;
	}

	/// <summary>
	/// When a carrier dies, its flag loses its target, and the next Update sends that flag back to
	/// its spawn.
	/// </summary>
	void OnDeath (GameShip ship)
	{
		if (mAtt0 != null && mAtt0.target == ship)
		{
			if (mAtt0 != null) mAtt0.SetTarget(null);
			GameChat.SendNotification(Localization.Format("CTF Drop", mName0), false);
		}

		if (mAtt1 != null && mAtt1.target == ship)
		{
			if (mAtt1 != null) mAtt1.SetTarget(null);
			GameChat.SendNotification(Localization.Format("CTF Drop", mName1), false);
		}

		if (shuffleTeams && ship != null && ship.player != null)
		{
			mPlayers0.Remove(ship.player);
			mPlayers1.Remove(ship.player);
			mUnknown.Add(ship.player);
		}
	}

	bool isFlag0Safe
	{
		get
		{
			// A flag is safe when it is not carried and lies within 1 unit flat of its town's
			// respawn point.
			if (mAtt0 == null || mAtt0.target != null) return false;
			return GameTools.GetFlatSqrDistance(mAtt0.position, mTown0.respawnPos) < 1f;
		}
	}

	bool isFlag1Safe
	{
		get
		{
			if (mAtt1 == null || mAtt1.target != null) return false;
			return GameTools.GetFlatSqrDistance(mAtt1.position, mTown1.respawnPos) < 1f;
		}
	}

	/// <summary>
	/// Flag 0 is picked up only by an entering, active, player-controlled ship of faction 1 that is
	/// not an airship, and only while the flag is uncarried.
	/// </summary>
	void OnTrigger0 (Collider col, bool enter)
	{
		if (!enter) return;

		if (mAtt0 != null && mAtt0.target == null)
		{
			GameShip gs = col.GetComponentInParent<GameShip>();

			if (gs != null && gs.isActive && gs.player != null && gs.factionID == faction1 && !(gs is GameAirShip))
			{
				mAtt0.SetTarget(gs);
				GameChat.SendNotification(Localization.Format("CTF Pickup", mName0, mName1), false);
			}
		}
	}

	void OnTrigger1 (Collider col, bool enter)
	{
		if (!enter) return;

		if (mAtt1 != null && mAtt1.target == null)
		{
			GameShip gs = col.GetComponentInParent<GameShip>();

			if (gs != null && gs.isActive && gs.player != null && gs.factionID == faction0 && !(gs is GameAirShip))
			{
				mAtt1.SetTarget(gs);
				GameChat.SendNotification(Localization.Format("CTF Pickup", mName1, mName0), false);
			}
		}
	}

	void ResetFlags ()
	{
		mAtt0.SetPos(mTown0.respawnPos);
		mAtt1.SetPos(mTown1.respawnPos);
	}

	/// <summary>
	/// New network players are queued until their GamePlayer appears.
	/// </summary>
	void OnNetworkPlayerJoin (Player p) { mJoined.Add(p); }
}
