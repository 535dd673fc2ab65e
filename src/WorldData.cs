/*
 * Builds a square world grid of zones, decides which faction holds each zone, and sets each zone's
 * challenge level and pirate presence. Generate fills temporary GenZone cells and randomly blocks
 * some cells far from the center. It picks faction starts in separate board regions that a
 * pathfinder confirms can reach the center. ExploreTheWorld then spreads each faction, first along
 * its path and then outward, before the cells are turned into ZoneData and GrowFactions
 * flood-fills per-faction distances. Zones are stored row-major at index x + y * size, and
 * Serialize and Deserialize keep seed, size and zones in that order.
 */
using UnityEngine;
using TNet;
using System.IO;

//-------------------------------------
// This class generates colonies, controlling what factions controls what part of the world.
//-------------------------------------

[System.Serializable]
public class WorldData : IBinarySerializable
{
	// Temporary class used during zone generation
	class GenFaction
	{
		/// <summary>
		/// 1-based faction id, assigned as loop index + 1 in Generate, so ids of factions that
		/// found no start are skipped.
		/// </summary>
		public int id;
		public int influence;
		public PFQuery pathToCenter;
		/// <summary>
		/// Next node of pathToCenter to claim; -1 stops path-following and hands the faction over
		/// to AdvanceFaction.
		/// </summary>
		public int explorationIndex = -1;
		/// <summary>
		/// Indices of claimed cells; element 0 is always the starting cell, which Generate and
		/// GrowFactions read as the origin.
		/// </summary>
		public List<int> zones = new List<int>();
		public bool canExpand = true;
	}

	// Temporary class used during zone generation
	class GenZone
	{
		public int x, y;
		public bool isBlocked;
		public int factionCount;
		public bool isUsable;
		/// <summary>
		/// Town count per faction, indexed by id - 1; zero means the faction is not present.
		/// </summary>
		public byte[] factions = new byte[8];
		/// <summary>
		/// Per-faction distance, where 255 means unset.
		/// </summary>
		public byte[] distance = new byte[] { 255, 255, 255, 255, 255, 255, 255, 255 };

		public bool isNeutral { get { return factionCount == 0; } }
		public bool isContested { get { return factionCount > 1; } }

		public bool HasFaction (int id)
		{
			// Faction ids are 1-based, so they are shifted to the 0-based slot; blocked cells
			// never report a faction.
			--id;
			if (isBlocked) return false;
			return factions[id] != 0;
		}

		// Set the faction count in this zone
		public bool SetFaction (int id, int towns, int dist)
		{
			// Rejects blocked cells and factions already present, so each faction's entry in a
			// cell is written at most once; the return value tells callers whether the claim took.
			--id;
			if (isBlocked) return false;
			if (factions[id] != 0) return false;

			// A towns value of 0 leaves the slot at zero, so the faction is not counted and can
			// claim again later, although isUsable still becomes true.
			factions[id] = (byte)towns;
			distance[id] = (byte)dist;
			factionCount = 0;

			// Marks the cell as reached by some faction; Generate turns every cell never marked
			// into a blocked ZoneData.
			isUsable = true;

			// Recounts from scratch so isNeutral and isContested stay in step with the array.
			for (int i = 0; i < factions.Length; ++i)
			{
				if (factions[i] != 0) ++factionCount;
			}
			return true;
		}
	}

	/// <summary>
	/// Row-major grid: zone (x, y) lives at x + y * mSize.
	/// </summary>
	[SerializeField] private ZoneData[] mZones;
	[SerializeField] private int mSeed = 1371987201;
	/// <summary>
	/// Side length of the square grid.
	/// </summary>
	[SerializeField] private int mSize = 9;

	public int seed { get { return mSeed; } }
	public int size { get { return mSize; } }
	public ZoneData[] zones { get { return mZones; } }

	// Access a specific world zone
	public ZoneData GetZone (int x, int y)
	{
		// Returns null outside the grid or before zones exist; e.g. with size 9, (3, 2) maps to 3
		// + 2 * 9 = 21.
		if (x < 0 || y < 0) return null;
		if (x >= size || y >= mSize) return null;
		int index = x + y * mSize;
		return mZones != null && index < mZones.Length ? mZones[index] : null;
	}

	// Access a specific zone
	public ZoneData GetZone (int id, bool createIfMissing = false)
	{
		// Returns null for an out-of-range id, but mZones itself must already be generated or
		// deserialized.
		ZoneData zone = (id > -1 && id < mZones.Length) ? mZones[id] : null;
		return zone;
	}

	// Owner of the specified zone
	public int GetZoneOwner (int x, int y)
	{
		// Coordinates off the grid report owner 0.
		if (x < 0 || y < 0) return 0;
		if (x >= size || y >= mSize) return 0;
		return mZones[x + y * mSize].zoneOwner;
	}

	// Owner of the specified zone
	public int GetZoneOwner (int id)
	{
		ZoneData zone = GetZone(id);
		return zone != null ? zone.zoneOwner : 0;
	}

	// Returns whether the specified zone is blocked
	public bool IsBlocked (int x, int y)
	{
		// Off-grid coordinates count as blocked, which lets CountNeighbours probe edge cells
		// without its own bounds checks.
		if (x < 0 || x >= mSize) return true;
		if (y < 0 || y >= mSize) return true;

		ZoneData zone = mZones[x + y * mSize];
		return zone.isBlocked;
	}

	// Returns how many neighbours the specified cell has
	public int CountNeighbours (int x, int y)
	{
		// A blocked cell reports 0; otherwise the result is 0 to 4 open orthogonal neighbours.
		if (IsBlocked(x, y)) return 0;

		int count = 0;
		if (!IsBlocked(x - 1, y)) ++count;
		if (!IsBlocked(x + 1, y)) ++count;
		if (!IsBlocked(x, y - 1)) ++count;
		if (!IsBlocked(x, y + 1)) ++count;
		return count;
	}

	// Whether the break in terrain at the given location is a valid starting point
	public bool IsValidStartingPoint (int x, int y)
	{
		// A start must be a dead end with exactly one open neighbour, and no orthogonal neighbour
		// may have more than two open neighbours; blocked neighbours count as 0, so they always
		// pass.
		if (CountNeighbours(x, y) != 1 ||
			CountNeighbours(x - 1, y) > 2 ||
			CountNeighbours(x + 1, y) > 2 ||
			CountNeighbours(x, y - 1) > 2 ||
			CountNeighbours(x, y + 1) > 2)
			return false;
		return true;
	}

	// Local-only function
	public void Generate (int seed, int size, int desiredZones, int blockedChance)
	{
		// When config is missing, it only triggers a load and returns without generating, so the
		// caller has to call Generate again.
		if (GameConfig.data == null)
		{
			Debug.LogWarning("Game data not present -- forcing it to load");
			GameConfig.Load();
			return;
		}

		DataNode fns = GameConfig.data.GetChild("Factions");

		if (fns == null)
		{
			Debug.LogError("Unable to find the 'Factions' section in the config file");
			return;
		}

		mSeed = seed;
		mSize = size;
		List<GenFaction> factions = new List<GenFaction>();
		int totalCells = size * size;
		GenZone[] list = new GenZone[totalCells];
		// Center coordinate on both axes; size 9 gives 4.
		int rad = size >> 1;

		// Pathfinding instance used to determine whether planets are reachable
		GameObject pfobj = new GameObject("PF");
		// Temporary pathfinder on its own GameObject, destroyed once exploration is done.
		Pathfinding pf = pfobj.AddComponent<Pathfinding>();
		pf.globalPathfinding = false;
		pf.diagonalMovement = false;

		// Create all the cells and store them in an array
		RandomGenerator rnd = new RandomGenerator((uint)mSeed);

		for (int y = 0; y < size; ++y)
		{
			for (int x = 0; x < size; ++x)
			{
				GenZone zone = new GenZone();
				zone.x = x;
				zone.y = y;

				// Only cells whose estimated distance to the center exceeds 10 can be blocked;
				// with blockedChance 1 every such cell is blocked, because any roll % 1 is 0.
				if (blockedChance > 0 && pf.GetOverestimate(x, y, rad, rad) > 10 && rnd.Range(20) % blockedChance == 0)
				{
					zone.isBlocked = true;
				}

				list[x + y * size] = zone;
			}
		}

		// Clear out relevant tiles at the center, making sure there is always a way out.
		int center = rad + rad * size;
		list[center].isBlocked = false;
		list[center - 1].isBlocked = false;
		list[center - 2].isBlocked = false;
		list[center + 1].isBlocked = false;
		list[center + 2].isBlocked = false;
		list[center - size].isBlocked = false;
		list[center + size].isBlocked = false;
		list[center - size - size].isBlocked = false;
		list[center + size + size].isBlocked = false;

		// Walkability grid for the pathfinder, indexed [x, y], where true means open.
		bool[,] grid = new bool[mSize, mSize];

		for (int y = 0; y < mSize; ++y)
		{
			for (int x = 0; x < mSize; ++x)
			{
				grid[x, y] = !list[x + y * size].isBlocked;
			}
		}

		pf.SetGrid(grid);

		// Region numbers 0 to 7 are drawn without repetition, so each faction start lands in a
		// different region.
		List<int> borders = new List<int>();

		for (int i = 0; i < 8; ++i) borders.Add(i);

		// Split points at about one third and two thirds of size (3 and 6 for size 9); regions 0–2
		// use the low y range, 3–4 the middle range and 5–7 the high range, with x low, middle or
		// high in that order, leaving the middle region unused.
		int maxBlock = Mathf.RoundToInt(size * 0.33333f);
		int minBlock = Mathf.RoundToInt(size * 0.66667f);
		int maxCoordinate = size;

		bool xBorder = false;
		bool yBorder = false;

		// Change the starting points to be right along blocked segments
		for (int i = 0; i < 8; ++i)
		{
			// Random pick from the regions still unused; the list shrinks by one each pass.
			int index = (int)((rnd.GenerateUint()) % borders.size);
			int num = borders[index];
			borders.RemoveAt(index);

			// Up to 100 tries per faction; if every try fails, that faction gets no start and ids
			// keep a gap.
			for (int b = 0; b < 100; ++b)
			{
				int xCoord, yCoord;

				if (num == 0) { xCoord = rnd.Range(0, maxBlock - 1); yCoord = rnd.Range(0, maxBlock - 1); } else
					if (num == 1) { xCoord = rnd.Range(maxBlock, minBlock); yCoord = rnd.Range(0, maxBlock - 1); } else
						if (num == 2) { xCoord = rnd.Range(minBlock + 1, maxCoordinate); yCoord = rnd.Range(0, maxBlock - 1); } else
							if (num == 3) { xCoord = rnd.Range(0, maxBlock - 1); yCoord = rnd.Range(maxBlock, minBlock); } else
								if (num == 4) { xCoord = rnd.Range(minBlock + 1, maxCoordinate); yCoord = rnd.Range(maxBlock, minBlock); } else
									if (num == 5) { xCoord = rnd.Range(0, maxBlock - 1); yCoord = rnd.Range(minBlock + 1, maxCoordinate); } else
										if (num == 6) { xCoord = rnd.Range(maxBlock, minBlock); yCoord = rnd.Range(minBlock + 1, maxCoordinate); } else
										{ xCoord = rnd.Range(minBlock + 1, maxCoordinate); yCoord = rnd.Range(minBlock + 1, maxCoordinate); }

				bool force = false;
				bool forceAll = false;

				// The first faction placed from region 1 is pinned to the top row and from region
				// 6 to the bottom row; the flags are set only after a placement succeeds.
				if (!yBorder && num == 1)
				{
					force = true;
					yCoord = 0;
				}
				else if (!xBorder && num == 6)
				{
					forceAll = true;
					yCoord = size - 1;
				}

				int coord = xCoord + yCoord * size;

				// Blocked cells are off-limits
				if (list[coord].isBlocked) continue;

				// We only start at neutral cells
				if (!list[coord].isNeutral) continue;

				// Neither we start in places that wouldn't be reachable from the home base
				PFQuery query = pf.ExecuteQuery(xCoord, yCoord, rad, rad, null, null, false);
				// The query path is kept so ExploreTheWorld can walk it toward the center.
				if (!query.canReachTarget) continue;

				GenZone startZone = list[coord];
				int fac = (i + 1);
				GenFaction f = new GenFaction();
				f.id = fac;
				f.zones.Add(coord);
				// Path-following begins at node 1.
				f.explorationIndex = 1;
				f.pathToCenter = query;
				// Start cell gets 8 towns at distance 0.
				startZone.SetFaction(fac, 8, 0);
				factions.Add(f);

				if (force) yBorder = true;
				if (forceAll) xBorder = true;
				break;
			}
		}

		// Explore the world
		ExploreTheWorld(list, factions, rnd, desiredZones);

		// Destroy the pathfinding instance
		NGUITools.Destroy(pfobj);

		// Create the data zones
		mZones = new ZoneData[list.Length];

		for (int y = 0; y < size; ++y)
		{
			for (int x = 0; x < size; ++x)
			{
				GenZone gz = list[x + y * size];
				ZoneData zone = new ZoneData();
				zone.id = x + y * size;
				zone.x = x;
				zone.y = y;
				// Cells that no faction ever reached become blocked, so only explored territory
				// stays open.
				zone.isBlocked = (!gz.isUsable || gz.isBlocked);
				mZones[zone.id] = zone;
			}
		}

		// Now go through all factions and see which ones can actually be eventually established.
		{
			int num = 0;

			// Drops factions whose start is no longer a valid starting point under the final
			// blocking, or whose index reaches the number of configured factions; i advances only
			// when a faction is kept.
			for (int i = 0; i < factions.size;)
			{
				ZoneData zone = GetZone(factions[i].zones[0]);

				if (i < fns.children.size && IsValidStartingPoint(zone.x, zone.y))
				{
					++num;
					++i;
				}
				else
				{
					factions.RemoveAt(i);
				}
			}

			if (num > fns.children.size - 1) num = fns.children.size - 1;
		}

		// Now we have enough to grow the world -- all that's left is putting the starting cities into place
		GrowFactions(factions);
	}

	// Faction's home is the colony with the lowest challenge level
	public int GetFactionHome (int factionID)
	{
		// Lowest challenge level wins, with earlier indices winning ties; 1000 starts above any
		// level, and -1 means the faction holds no zone.
		int lowestLevel = 1000;
		int homeID = -1;

		if (mZones != null)
		{
			for (int i = 0, imax = mZones.Length; i < imax; ++i)
			{
				ZoneData z = mZones[i];

				// factionID indexes the factions array directly, where GrowFactions uses slot 0
				// for pirates.
				if (z == null || z.factions[factionID] == 0) continue;

				int lvl = z.challengeLevel;

				if (lvl < lowestLevel)
				{
					lowestLevel = lvl;
					homeID = i;
				}
			}
		}
		return homeID;
	}

	// Clear the zone data and re-grow the factions
	public void GrowFactions() { GrowFactions(null); }

	// Whether the specified faction can take part in the world
	internal static bool IsPlayable (DataNode faction, int id)
	{
		// Factions with a positive "tp" are excluded, and a "rep" requirement only excludes when
		// it is above 100 and above the player's reputation for that id.
		if (faction == null) return false;
		if (faction.GetChild<int>("tp") > 0) return false;

		float req = faction.GetChild<float>("rep");

		if (req > 100f && req > MyPlayer.GetReputation(id))
		{
			return false;
		}
		return true;
	}

	// Find the ID of the zone that has the most towns of the specified faction
	public int GetLargestFactionRegion (int factionID)
	{
		// Most towns wins, with the earliest index winning ties; -1 when the faction holds
		// nothing.
		int towns = 0;
		int bestID = -1;

		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData z = mZones[i];

			if (z.factions[factionID] == 0) continue;
			int zt = z.factions[factionID];

			if (zt > towns)
			{
				towns = zt;
				bestID = i;
			}
		}
		return bestID;
	}

	// Generate the influence map for all the factions
	void GrowFactions (List<GenFaction> genFactions)
	{
		// Without genFactions, origins come from existing zone data through
		// GetLargestFactionRegion, which lets the public overload rebuild the map.
		if (mZones == null) return;
		DataNode fns = GameConfig.factions;
		int factionCount = fns.children.size;

		int playableFactionCount = 0;

		for (int i = 0; i < factionCount; ++i)
		{
			if (IsPlayable(fns.children[i], i))
			{
				++playableFactionCount;
			}
		}

		// Clear the distances to infinity
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			// Every distance slot, including slot 0, is reset to 255 (unreached).
			ZoneData z = mZones[i];

			for (int b = 0, bmax = z.factions.Length; b < bmax; ++b)
			{
				z.distance[b] = 255;
			}
		}

		// Set starting points to have 0 distance
		int user = 0;
		// num counts playable factions, so slot num + 1 belongs to the num-th playable faction
		// rather than to its config index.
		int num = 0;

		for (; user < factionCount; ++user)
		{
			// Stops once every generated faction has been seeded.
			if (genFactions != null && num >= genFactions.Count) break;
			if (!IsPlayable(fns.children[user], user)) continue;

			int origin = (genFactions != null) ? genFactions[num].zones[0] : GetLargestFactionRegion(num + 1);

			if (origin != -1)
			{
				mZones[origin].factions[num + 1] = 8;
				mZones[origin].distance[num + 1] = 0;
			}
			++num;
		}

		// Fill the world using flood's fill algorithm
		for (int user2 = 0; user2 < playableFactionCount;)
		{
			// Slots beyond the generated factions have no origin and are skipped.
			if (genFactions != null && user2 >= genFactions.Count)
			{
				++user2;
				continue;
			}

			int origin = (genFactions != null) ? genFactions[user2].zones[0] : GetLargestFactionRegion(user2 + 1);

			if (origin == -1)
			{
				++user2;
				continue;
			}

			ZoneData zone = mZones[origin];
			// Incremented before filling, so user2 now equals the 1-based slot seeded above.
			++user2;

			// Used as a queue (taking from the front), which makes this a breadth-first fill; each
			// open zone gets its step count from the origin, e.g. 0, then 1 for neighbours, then
			// 2.
			List<ZoneData> list = new List<ZoneData>();
			list.Add(zone);

			while (list.size != 0)
			{
				ZoneData d = list[0];
				list.RemoveAt(0);

				int x = d.x;
				int y = d.y;

				// The same check runs for all four neighbours: blocked zones are skipped,
				// unreached ones get the distance plus one and are queued, and reached ones keep
				// the smaller value.
				if (x > 0)
				{
					ZoneData other = mZones[(x - 1) + y * size];
					if (!other.isBlocked)
					{
						if (other.distance[user2] == 255)
						{
							other.distance[user2] = (byte)(d.distance[user2] + 1);
							list.Add(other);
						}
						else
						{
							other.distance[user2] = (byte)Mathf.Min(other.distance[user2], d.distance[user2] + 1);
						}
					}
				}

				if (x < size - 1)
				{
					ZoneData other = mZones[(x + 1) + y * size];
					if (!other.isBlocked)
					{
						if (other.distance[user2] == 255)
						{
							other.distance[user2] = (byte)(d.distance[user2] + 1);
							list.Add(other);
						}
						else
						{
							other.distance[user2] = (byte)Mathf.Min(other.distance[user2], d.distance[user2] + 1);
						}
					}
				}

				if (y > 0)
				{
					ZoneData other = mZones[x + (y - 1) * size];
					if (!other.isBlocked)
					{
						if (other.distance[user2] == 255)
						{
							other.distance[user2] = (byte)(d.distance[user2] + 1);
							list.Add(other);
						}
						else
						{
							other.distance[user2] = (byte)Mathf.Min(other.distance[user2], d.distance[user2] + 1);
						}
					}
				}

				if (y < size - 1)
				{
					ZoneData other = mZones[x + (y + 1) * size];
					if (!other.isBlocked)
					{
						if (other.distance[user2] == 255)
						{
							other.distance[user2] = (byte)(d.distance[user2] + 1);
							list.Add(other);
						}
						else
						{
							other.distance[user2] = (byte)Mathf.Min(other.distance[user2], d.distance[user2] + 1);
						}
					}
				}
			}
		}

		// Update colony counts and distances
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			// Zones at distance 1 from a faction get 4 of its towns and zones at distance 2 get 2,
			// while origins keep 8; slot 0 then takes the nearest distance to any faction.
			ZoneData z = mZones[i];

			if (z.isBlocked) continue;

			for (int t = 0; t < factionCount; ++t)
			{
				int dist = int.MaxValue;

				for (int e = 0; e < factionCount; ++e)
				{
					int ff = e + 1;
					int zf = z.distance[ff];

					if (zf == 1) z.factions[ff] = 4;
					else if (zf == 2) z.factions[ff] = 2;

					dist = Mathf.Min(dist, zf);
				}

				z.distance[0] = (byte)dist;
			}
		}

		// Challenge curve and adjustment
		float[] curve = GameConfig.data.GetChild<float[]>("challengeCurve");

		if (curve == null)
		{
			curve = new float[] { 0f, 1f };
		}

		int curveMax = curve.Length;

		// Convert the custom curve into an actual Unity curve for evaluation
		AnimationCurve cc = new AnimationCurve();
		// Keys are spaced evenly over 0..1; e.g. three values sit at 0, 0.5 and 1.
		for (int i = 0; i < curveMax; ++i) cc.AddKey((float)i / (float)(curveMax - 1), curve[i]);

		// Get the min and max level that the player has requested
		int minLevel = 0;
		int maxLevel = 39;

		string chMin = PlayerPrefs.GetString("ChMin");
		string chMax = PlayerPrefs.GetString("ChMax");

		// TryParse leaves 0 when parsing fails, so an unparsable ChMax gives a maximum level of 0.
		if (!string.IsNullOrEmpty(chMin)) int.TryParse(chMin, out minLevel);
		if (!string.IsNullOrEmpty(chMax)) int.TryParse(chMax, out maxLevel);

		// Stored levels are divided by 3 before clamping; e.g. 39 becomes 13.
		minLevel = Mathf.Clamp(minLevel / 3, 0, GameConfig.maximumChallengeLevel);
		maxLevel = Mathf.Clamp(maxLevel / 3, 0, GameConfig.maximumChallengeLevel);

		// Find the min and max distances
		int minDist = int.MaxValue;
		int maxDist = int.MinValue;

		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData z = mZones[i];

			if (z.isBlocked) continue;

			int dist = z.distance[0];
			// Unreached zones are left out of the range.
			if (dist == 255) continue;

			if (dist < minDist) minDist = dist;
			if (dist > maxDist) maxDist = dist;
		}

		// Now adjust the challenge levels
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData z = mZones[i];

			if (z.isBlocked) continue;

			int dist = z.distance[0];
			// From here on, slot 0 is overwritten with the challenge level.
			if (dist == 0) continue; // Major city

			float fdist = dist;
			float adjl;

			// Unreached zones are treated as the farthest and take the top of the curve.
			if (dist == 255)
			{
				fdist = maxDist;
				adjl = 1f;
			}
			else
			{
				// With minLevel 0, maxDist 10 and dist 4, this gives 0.4, which a linear curve to
				// level 13 turns into 5.2, rounded to 5; a nonzero minLevel subtracts one, so
				// distance 1 starts at minLevel.
				adjl = (minLevel == 0) ? fdist / maxDist : (fdist - 1f) / maxDist;
			}

			// Adjust the curve
			adjl = cc.Evaluate(adjl);

			// Calculate the challenge level
			float clf = Mathf.Lerp(minLevel, maxLevel, adjl);

			// Set the challenge level to be the distance
			z.distance[0] = (byte)Mathf.RoundToInt(clf);
		}

		// Update pirate presence
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData z = mZones[i];

			if (z.isBlocked) continue;

			int dist = z.distance[0];
			// Slot 0 now holds the challenge level, so any zone whose level rounded to 0 is
			// skipped here too, not only origins.
			if (dist == 0) continue; // Major city

			// Seeded from the world seed and zone id, so the same seed repeats the same piracy.
			RandomGenerator rnd = new RandomGenerator((uint)(seed + z.id * 7));
			// Lerp clamps its factor, so the minimum always falls between 1 and 8.
			int minPiracy = Mathf.RoundToInt(Mathf.Lerp(1f, 8f, GameConfig.piratePresence));

			// Anything near the far border is a pirate zone.
			if (dist > 3)
			{
				// Zones above level 3 become pure pirate zones with all faction towns cleared.
				z.factions[0] = (byte)rnd.Range(minPiracy, 9);

				for (int b = 1, bmax = z.factions.Length; b < bmax; ++b)
				{
					z.factions[b] = 0;
				}
			}
			else
			{
				int total = 0;

				for (int b = 1, bmax = z.factions.Length; b < bmax; ++b)
					total += z.factions[b];

				// Pirates fill whatever the faction towns leave of the roll, never going below 0.
				z.factions[0] = (byte)Mathf.Max(0, rnd.Range(minPiracy, 9) - total);
			}

			// A roll above piratePresence clears the zone's pirates.
			if (rnd.value > GameConfig.piratePresence) z.factions[0] = 0;
		}

		if (GameWorld.onMapChanged != null)
		{
			GameWorld.onMapChanged();
		}
	}

	// Explore the world
	void ExploreTheWorld (GenZone[] zones, List<GenFaction> factions, RandomGenerator random, int zoneCount)
	{
		// Runs in rounds where each faction takes at most one step, ending when a round makes no
		// progress.
		bool work = true;

		while (work)
		{
			work = false;

			for (int u = 0; u < factions.size; ++u)
			{
				GenFaction faction = factions[u];

				if (faction.explorationIndex != -1 && faction.explorationIndex < faction.pathToCenter.nodeCount)
				{
					PFNode node = faction.pathToCenter.GetNode(faction.explorationIndex);
					int index = node.x + node.y * mSize;
					GenZone zone = zones[index];

					// Neutral path cells are claimed with halved influence and count against the
					// zone budget; an occupied cell gets a token claim and ends path-following.
					if (zone.isNeutral)
					{
						faction.influence = faction.influence >> 1;
						zone.SetFaction(faction.id, random.Range(faction.influence / 2, faction.influence + 1), 255);
						faction.zones.Add(index);
						++faction.explorationIndex;
						--zoneCount;
					}
					else
					{
						zone.SetFaction(faction.id, (faction.influence == 0) ? 0 : 1, 255);
						faction.zones.Add(index);
						faction.explorationIndex = -1;
					}
					work = true;
				}
				else if (zoneCount < 1)
				{
					faction.canExpand = false;
				}
				else if (faction.canExpand)
				{
					faction.canExpand = AdvanceFaction(zones, factions, random, faction);

					if (faction.canExpand)
					{
						work = true;
						--zoneCount;
					}
				}
			}
		}
	}

	// Advance the specified faction by one notch
	bool AdvanceFaction (GenZone[] zones, List<GenFaction> points, RandomGenerator random, GenFaction f)
	{
		// Starts from a random owned cell and a random direction, then rotates through all owned
		// cells and all four directions.
		int start = (int)((random.GenerateUint()) % f.zones.size);
		int dir = (int)(random.GenerateUint() % 4);

		for (int i = 0; i < f.zones.size; ++i)
		{
			int index = NGUIMath.RepeatIndex(i + start, f.zones.size);
			index = f.zones[index];
			GenZone zone = zones[index];

			// Contested cells are not used as bases for growth.
			if (zone.isContested) continue;

			for (int v = 0; v < 4; ++v)
			{
				int r = NGUIMath.RepeatIndex(dir + v, 4);

				int x = zone.x;
				int y = zone.y;

				if (r == 0) --x;
				else if (r == 1) ++x;
				else if (r == 2) --y;
				else ++y;

				// Off-grid steps clamp back onto the edge; e.g. x = 0 moving left lands on the
				// same cell, which SetFaction rejects because it is already claimed.
				GenZone next = zones[Mathf.Clamp(x, 0, mSize - 1) + Mathf.Clamp(y, 0, mSize - 1) * mSize];
				// Halved influence is committed only if the claim succeeds.
				int fi = (f.influence >> 1);

				if (next.SetFaction(f.id, fi, 255))
				{
					index = next.x + next.y * mSize;

					f.influence = fi;
					f.zones.Add(index);
					return true;
				}
			}
		}
		// No owned uncontested cell has a claimable neighbour.
		return false;
	}

	public byte[] ToArray ()
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter srw = new BinaryWriter(ms);
		Serialization.WriteObject(srw, this);
		return ms.ToArray();
	}

	static public WorldData FromArray (byte[] bytes)
	{
		// A null array is read as an empty stream.
		MemoryStream ms = (bytes != null) ? new MemoryStream(bytes) : new MemoryStream();
		BinaryReader reader = new BinaryReader(ms);
		return Serialization.ReadObject<WorldData>(reader);
	}

	public void Serialize (System.IO.BinaryWriter writer)
	{
		// Field order must match Deserialize.
		Serialization.WriteInt(writer, mSeed);
		Serialization.WriteInt(writer, mSize);
		Serialization.WriteObject(writer, mZones);
	}

	public void Deserialize (System.IO.BinaryReader reader)
	{
		mSeed = Serialization.ReadInt(reader);
		mSize = Serialization.ReadInt(reader);
		mZones = Serialization.ReadObject<ZoneData[]>(reader);
	}
}
