using UnityEngine;
using TNet;

/// <summary>
/// Team Manager sends out occasional pirate raids.
/// This class is also responsible for keeping the number of ships in check, and spawning new ones in.
/// </summary>

[AddComponentMenu("Drararix/Team Manager")]
public class TeamManager : TNBehaviour
{
	public static TeamManager instance;

	bool mPaused = false;
	int mFactionCount;

	int[] mTowns;
	int[] mShips;
	int[] mPlayers;

	long mNextPirateTime;
	long mRaidStart;
	long mRaidEnd;

	List<GameTown> mRespawnList = new List<GameTown>();
	int mMaxPirates = 5;
	int mMaxAllies = 5;

	System.Collections.Generic.Dictionary<GameTown, float> mCooldowns = new System.Collections.Generic.Dictionary<GameTown, float>();

	[System.NonSerialized] bool mKing = true;

	/// <summary>
	/// Current state of the pirate raid.
	/// </summary>

	static public bool pirateRaidInProgress
	{
		get
		{
			if (instance != null)
			{
				// Server time is in milliseconds; raid timestamps are kept in whole seconds, so
				// both sides of the comparison use seconds.
				long time = TNManager.serverTime / 1000;
				// Both bounds are strict, so a raid is in progress only strictly between start and
				// end; before the first schedule both are zero and this is false.
				return (instance.mRaidStart < time && instance.mRaidEnd > time);
			}
			return false;
		}
	}

	[ContextMenu("Pause")] void Pause() { isPaused = true; }
	[ContextMenu("Unpause")] void Unpause() { isPaused = false; }

	/// <summary>
	/// Whether the game will no longer attempt to respawn any ships.
	/// </summary>

	public bool isPaused
	{
		get
		{
			return mPaused;
		}
		set
		{
			if (mPaused != value)
			{
				SetPause(value);
				// OthersSaved stores the call on the server, so players who join later also
				// receive the current pause state.
				tno.Send("SetPause", Target.OthersSaved, value);
			}
		}
	}

	[RFC] void SetPause (bool val) { mPaused = val; }

	/// <summary>
	/// Start the pirate raid if there is no other pirate raid currently in progress.
	/// </summary>

	static public void StartRaid()
	{
		if (!pirateRaidInProgress)
		{
			if (MyPlayer.myShip != null && MyPlayer.myShip.isActive)
			{
				NGUITools.AddMissingComponent<QuestRaid>(MyPlayer.myShip.gameObject);
				if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
			}
			ResetPirateRaidTimer(0);
		}
	}

	/// <summary>
	/// Reset the pirate raid timer, scheduling the start of the next pirate raid.
	/// </summary>

	static public void ResetPirateRaidTimer (int delay = -1)
	{
		if (instance != null)
		{
			if (delay < 0)
			{
				// Base delay is 1500 to 2100 seconds, divided among non-observer players. Example:
				// 1800 with 4 players gives 450; with 8 players 225 is raised to the 300 second
				// floor.
				delay = Random.Range(1500, 2100);
				int count = GamePlayer.CountNonObservers();
				if (count > 1) delay /= count;
				if (delay < 300) delay = 300;
			}
			instance.mRaidStart = TNManager.serverTime / 1000 + delay;
			// Every raid window lasts 30 seconds from its start.
			instance.mRaidEnd = instance.mRaidStart + 30;
			instance.tno.Send("SetRaidTime", Target.OthersSaved, instance.mRaidStart, instance.mRaidEnd);
			// Pirate spawning is held back until the raid starts.
			instance.mNextPirateTime = instance.mRaidStart;
		}
	}

	[RFC] protected void SetRaidTime (long start, long end)
	{
		mRaidStart = start;
		mRaidEnd = end;
	}

	void Awake () { instance = this; }

	/// <summary>
	/// When the manager comes online, wait for the game to fully load before creating user ships.
	/// It's a longer wait, but this is such a global operation that it's better to be safe than sorry.
	/// </summary>

	System.Collections.IEnumerator Start ()
	{
		ResetPirateSpawnTimer();

		// Ships need the channel joined, the loading screen gone and a valid pathfinding grid
		// before they can be placed.
		while (TNManager.isJoiningChannel || UILoadingScreen.isVisible || Pathfinding.instance == null || !Pathfinding.instance.isValid)
			yield return null;

		// Ally and pirate caps scale with zone size but never drop below 3.
		mMaxAllies = Mathf.Max(3, Mathf.RoundToInt(5f * ZoneCreator.sizeMultiplier));
		mMaxPirates = Mathf.Max(3, Mathf.RoundToInt(GameConfig.maxPirates * ZoneCreator.sizeMultiplier));

		// Waits up to 3 seconds for any non-observer player to be ready, then starts the periodic
		// update anyway.
		float end = Time.time + 3f;

		while (end > Time.time)
		{
			bool isReady = false;

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer p = GamePlayer.list[i];

				if (p.isObserver) continue;

				if (p.isReadyToRespawn)
				{
					isReady = true;
					break;
				}
			}

			if (isReady) break;
			yield return null;
		}

		// The tiny initial delay runs the first update on the next frame, then once per second.
		InvokeRepeating("PeriodicUpdate", 0.001f, 1f);
	}

	/// <summary>
	/// Reset the next pirate spawn timer to be roughly 2 seconds from now.
	/// </summary>

	void ResetPirateSpawnTimer() { mNextPirateTime = (TNManager.serverTime / 1000) + Mathf.RoundToInt(Random.Range(0.8f, 1.2f) * 2f); }

	/// <summary>
	/// Collect a list of towns that are open for the respawn of provided faction.
	/// </summary>

	void CollectRespawnTowns (int factionID)
	{
		mRespawnList.Clear();

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];

			// Towns hostile toward the faction are never offered as respawn points.
			if (GameConfig.GetReaction(town.factionID, factionID) == GameConfig.Reaction.Hostile) continue;

			if (town.canCreateShips)
			{
				float cd = 0f;

				if (!mCooldowns.TryGetValue(town, out cd) || cd < Time.time)
				{
					mRespawnList.Add(town);
				}
			}
			else
			{
				// A town that cannot build ships is pushed onto cooldown, 15 seconds for faction 0
				// and 10 for others, so it stays unavailable for a while after it recovers.
				float cd = Time.time + (town.factionID == 0 ? 15f : 10f);

				if (mCooldowns.ContainsKey(town))
				{
					// Keeps the later expiry, so an existing longer cooldown is never shortened.
					mCooldowns[town] = Mathf.Max(mCooldowns[town], cd);
				}
				else
				{
					mCooldowns.Add(town, cd);
				}
			}
		}
	}

	/// <summary>
	/// Put the specified town on cooldown.
	/// </summary>

	void CooldownTown (GameTown town, bool increasedCooldown)
	{
		// Increased cooldown is 25 seconds with more than 2 towns, otherwise 15, minus 2 per
		// challenge level, never below 10. Example: 3 towns at level 4 gives 25 - 8 = 17.
		float cd = increasedCooldown ? Mathf.Max(10f, (mTowns[town.factionID] > 2 ? 25 : 15) - GameZone.challengeLevel * 2) : 10f;
		// Faction 0 towns always wait at least 15 seconds.
		if (town.factionID == 0 && cd < 15f) cd = 15f;
		cd += Time.time;

		if (mCooldowns.ContainsKey(town))
		{
			mCooldowns[town] = Mathf.Max(mCooldowns[town], cd);
		}
		else
		{
			mCooldowns.Add(town, cd);
		}

		// If a town is on cooldown, don't allow it to spawn another ship
		mRespawnList.Remove(town);
	}

	/// <summary>
	/// Add a random new ship.
	/// </summary>

	static public void CreateRandomShip (Vector3 pos, float rot, int faction, int size = 0)
	{
		// Adjust the size of the ship based on challenge level
		int zoneLevel = GameZone.challengeLevel;

		// Above level 12 every ship grows one size. Between 9 and 12 there is a chance of 5% per
		// level below 12, e.g. 15% at level 9 and none at level 12.
		if (zoneLevel > 12)
		{
			size += 1;

			if (zoneLevel > 15 && Random.value < 0.025f)
			{
				++size;
				if (faction == 0 && zoneLevel > 20 && Random.value < 0.025f) ++size;
			}
		}
		else if (zoneLevel > 8 && Random.value < (12 - zoneLevel) * 0.05f)
		{
			size += 1;
		}

		// Size is clamped to 0..3; only the pirate king path uses a larger size.
		if (size > 3) size = 3;
		else if (size < 0) size = 0;

		GameShip.CreateRandom(pos, rot, faction, size, 0);
	}

	[RFC]
	void CreatedPirateKing ()
	{
		mKing = false;
	}

	void PeriodicUpdate ()
	{
		// Only the host counts ships and spawns, so spawns are not duplicated across clients.
		if (!TNManager.isHosting) return;

		int zoneLevel = GameZone.challengeLevel;

		// Count how many factions there are
		mFactionCount = GameConfig.factions.children.size;

		// Counters are indexed by faction ID and are reallocated whenever the faction count
		// changes.
		if (mShips == null || mShips.Length != mFactionCount)
		{
			mShips = new int[mFactionCount];
			mTowns = new int[mFactionCount];
			mPlayers = new int[mFactionCount];
		}
		else
		{
			for (int i = 0; i < mFactionCount; ++i)
			{
				mTowns[i] = 0;
				mShips[i] = 0;
				mPlayers[i] = 0;
			}
		}

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			mTowns[town.factionID]++;
		}

		// Count how many ships are currently present in the game by faction
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip gs = GameShip.list[i];
			if (gs)
			{
				mShips[gs.factionID]++;
				if (gs.player != null) ++mPlayers[gs.factionID];
			}
		}

		// Count how many players are currently present
		int playerCount = GamePlayer.CountNonObservers();

		// How many pirates should we allow?
		int maxPirates = mMaxPirates;

		if (GameZone.regionType == GameZone.RegionType.Heroic || TNManager.GetServerOption<bool>("morePirates"))
			maxPirates = Mathf.Max(maxPirates, playerCount / 2);

		// Check for pirate respawns
		bool isRaidInProgress = pirateRaidInProgress;
		long time = TNManager.serverTime / 1000;

		// Once a scheduled raid has ended, the next one is scheduled before any pirate spawning
		// happens.
		if (mRaidEnd != 0 && mRaidEnd < time)
		{
			ResetPirateRaidTimer();
		}
		else if (!mPaused && mRaidStart < time && mNextPirateTime < time)
		{
			// Allow pirates to attempt respawn only in vanilla mode
			ZoneData zone = GameWorld.region;

			if (GameZone.piratesDefeated && GameZone.regionType == GameZone.RegionType.World)
			{
				// Raids run only when a raid is already underway, the zone has a challenge level,
				// it is contested, or there are enough players (default 5).
				if (isRaidInProgress || zoneLevel > 0 || GameZone.isContested || playerCount >= TNManager.GetServerOption<int>("playersForRaids", 5))
				{
					StartRaid();

					// Allow the raid to progress only if this zone or a neighbouring one has fewer than 4 player towns
					bool reqMet = (zone != null && zone.playerTownCount < 4) || isRaidInProgress || playerCount > 5 || GameZone.isContested;

					// When this zone has too many player towns, an unblocked neighbour in one of
					// the four directions with fewer than 4 player towns also satisfies the
					// requirement.
					if (!reqMet && zone != null && !zone.isBlocked)
					{
						ZoneData up    = GameWorld.GetZone(zone.x, zone.y + 1);
						ZoneData down  = GameWorld.GetZone(zone.x, zone.y - 1);
						ZoneData right = GameWorld.GetZone(zone.x + 1, zone.y);
						ZoneData left  = GameWorld.GetZone(zone.x - 1, zone.y);

						if (up != null && !up.isBlocked && up.playerTownCount < 4) { reqMet = true; }
						else if (down != null && !down.isBlocked && down.playerTownCount < 4) { reqMet = true; }
						else if (right != null && !right.isBlocked && right.playerTownCount < 4) { reqMet = true; }
						else if (left != null && !left.isBlocked && left.playerTownCount < 4) { reqMet = true; }
					}

					// Special case: If there are too many pirate towns within the zone, don't respawn this pirate.
					if (!reqMet || GameTown.Count(0) > 2)
					{
						ResetPirateRaidTimer();
					}
					else
					{
						ResetPirateSpawnTimer();

						// Raid pirates are capped at the larger of 5 and the player count;
						// reaching the cap ends the raid by rescheduling.
						if (mShips[0] < Mathf.Max(5, playerCount))
						{
							Vector3 p;
							float r;

							if (GameShip.GetRandomSpawnPosition(out p, out r, true, false))
							{
								CreateRandomShip(p, r, 0, 0);
								// Counted at once so that the later limits in this same update see
								// the new ship.
								++mShips[0];
							}
						}
						else
						{
							ResetPirateRaidTimer();
						}
					}
				}
				else
				{
					ResetPirateRaidTimer();
				}
			}
			else
			{
				ResetPirateRaidTimer();
			}
		}

		// Check each existing player
		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer gp = GamePlayer.list[i];

			if (gp.ship == null && gp.isReadyToRespawn && !gp.isObserver)
			{
				int faction = gp.factionID;
				// Players with faction -1 have no faction and are never respawned here.
				if (faction == -1) continue;

				if (!mPaused && GameZone.regionType != GameZone.RegionType.Juggernaut && GameZone.regionType != GameZone.RegionType.CTF && !Juggernaut.isActive && !CTF.isActive)
				{
					CollectRespawnTowns(faction);

					GameTown town = gp.ChooseRespawn(mRespawnList);

					if (town != null)
					{
						// The chosen town is put on the short cooldown so another ship cannot
						// respawn there right away.
						CooldownTown(town, false);
					}

					// Guards against a faction ID outside the counter arrays; the error is logged
					// and the update continues.
					try
					{
						mShips[faction] += 1;
						mPlayers[faction] += 1;
					}
					catch (System.Exception ex)
					{
						Debug.LogError("Player faction " + faction + " " + mShips.Length + " " + mPlayers.Length + "\n" + ex.Message);
					}
				}
				else
				{
					// In Juggernaut or CTF modes, or while paused, players spawn at a random
					// position instead of at towns.
					Vector3 p;
					float r;

					if (GameShip.GetRandomSpawnPosition(out p, out r, true, false))
					{
						gp.ChooseRespawn(p, r);

						try
						{
							mShips[faction] += 1;
							mPlayers[faction] += 1;
						}
						catch (System.Exception ex)
						{
							Debug.LogError("Player faction " + faction + " " + mShips.Length + " " + mPlayers.Length + "\n" + ex.Message);
						}
					}
				}
			}
		}

		int minShips = mMaxAllies;

		// Limit the number of ships that can be created per faction
		int max = Mathf.Max(Mathf.Max(8, Mathf.RoundToInt(8f * ZoneCreator.sizeMultiplier)), playerCount);

		for (int i = 1; i < mFactionCount; ++i)
		{
			// minShips rises to the largest allied faction count, limited by max.
			if (minShips < mShips[i]) minShips = Mathf.Min(max, mShips[i]);
		}

		for (int i = 0; i < mFactionCount; ++i)
		{
			if (mShips[i] > max)
			{
				for (int b = 0; b < GameShip.list.size; ++b)
				{
					GameShip s = GameShip.list[b];

					// Removes at most one surplus AI ship per faction per update, skipping player
					// and quest ships.
					if (s != null && s.factionID == i && s.player == null && s.isActive && !s.isQuestUnit)
					{
						s.AdjustHP(-1f, 0f, null, 1f);
						--mShips[i];
						break;
					}
				}
			}
		}

		// Pausing stops town respawns but still allows counting and trimming.
		if (mPaused) return;

		// Number of ships owned by allies
		int allies = 0;
		for (int i = 1; i < mFactionCount; ++i) allies += mShips[i];

		bool limitAllies = !GameZone.isContested && !GameConfig.alwaysAtWar;

		// Ally count thresholds that raise the chance of a pirate boss
		int cap1 = Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 5);
		int cap2 = Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 10);

		// Respawn ships in towns where it's time to give birth to a new ship
		for (int i = 0; i < mFactionCount; ++i)
		{
			// Number of ships for this faction
			int shipCount = mShips[i];
			int townCount = mTowns[i];

			// Don't even try this faction if it has no towns anymore
			if (townCount == 0) continue;

			// With one or two towns, pirates, or every faction when challengeScale is above 1,
			// stop respawning sooner as the number of players grows.
			if (i == 0 || GameConfig.challengeScale > 1f)
			{
				// Allies and pirates respawn less often with their fewer towns
				if (townCount == 1)
				{
					if (shipCount > Mathf.Max(playerCount - 3, 2)) continue;
				}
				else if (townCount == 2)
				{
					if (shipCount > Mathf.Max(playerCount - 2, 3)) continue;
				}
			}

			// Pirates have their own maximum
			if (i == 0)
			{
				if (shipCount >= maxPirates) continue;
			}
			// Allies are kept within the minimum number of ships
			else
			{
				if (limitAllies && allies >= minShips) continue;
				// Once a faction is above the ally cap it may grow only while it stays at least 2
				// below minShips.
				if (shipCount >  mMaxAllies && (shipCount + 1 >= minShips)) continue;
			}

			// Get a list of towns that can respawn ships
			CollectRespawnTowns(i);

			if (mRespawnList.size == 0) continue;

			// Randomly pick a town
			int townIndex = GameConfig.random.Range(mRespawnList.size);
			GameTown town = mRespawnList[townIndex];

			// Put the town on cooldown
			CooldownTown(town, (i == 0));

			if (i == 0)
			{
				// The pirate king appears at most once: mKing is cleared here and on other clients
				// through the saved RFC.
				if (mKing && GameZone.regionType == GameZone.RegionType.Heroic && GameZone.challengeLevel >= 25 && GamePlayer.CountNonObservers() >= TNManager.GetServerOption<int>("kingRequirement", 11))
				{
					mKing = false;
					tno.Send("CreatedPirateKing", Target.OthersSaved);

					// The pirate king
					int hat = Mathf.Min(GameZone.challengeLevel / 2, 5);
					GameShip.CreateRandom(town.respawnPos, town.respawnAngle, i, 4, hat);
				}
				else
				{
					// Higher chance to make a boss appear when there are more allied ships than usual
					int extraBoss = 0;
					// Each ally above cap1 adds 10% chance of a bigger pirate, capped at 50%;
					// above cap2 a second roll can add one more size.
					if (allies > cap1 && Random.value < Mathf.Min(0.5f, 0.1f * (allies - cap1))) ++extraBoss;
					if (allies > cap2 && Random.value < 0.1f * (allies - cap2)) ++extraBoss;
					CreateRandomShip(town.respawnPos, town.respawnAngle, i, extraBoss);
				}
			}
			else
			{
				CreateRandomShip(town.respawnPos, town.respawnAngle, i, 0);
			}

			if (limitAllies && i != 0)
			{
				++allies;
			}

			// Assume the ship has been created
			mShips[i] = shipCount + 1;
		}
	}
}
