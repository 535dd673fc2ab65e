/*
 * Wraps the local player's saved data tree (TNManager.playerDataNode) and ship in static accessors
 * and actions: inventory, equipment, resources, reputation, factions, respawn data and travel.
 * Values that belong to one world are kept under Worlds/<seed>, and worldData creates and migrates
 * that node on first use. Most mutators only raise saveNeeded or syncNeeded. Sync then pushes the
 * data over the network and turns a pending sync into a pending save, and Save writes through
 * GlobalManager and clears saveNeeded. Larger actions such as AwardXP, AdjustReputation, EquipItem
 * and TravelTo combine these primitives and report to the UI through the static delegates, HUD
 * text and the status bar.
 */
using System;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using TNet;
using UnityEngine;

public static class MyPlayer
{
	/// <summary>
	/// Raised after items are added, equipped or bundled, so item windows can redraw. AddItem skips
	/// it when its sync argument is false.
	/// </summary>
	public static MyPlayer.VoidDelegate onSync;

	/// <summary>
	/// Raised by CreateBundle after it strips bundled items from the equipment, because the ship's
	/// stats have changed.
	/// </summary>
	public static MyPlayer.VoidDelegate onStatsChanged;

	/// <summary>
	/// Raised by Observe(int) when observer mode starts on the current channel.
	/// </summary>
	public static MyPlayer.VoidDelegate onSkillsChanged;

	/// <summary>
	/// The player's own ship. The ship property prefers it over controlledShip while it is active.
	/// </summary>
	public static GameShip myShip;

	/// <summary>
	/// Fallback for the ship property when myShip is missing or inactive.
	/// </summary>
	public static GameShip controlledShip;

	/// <summary>
	/// Current target. Travel clears it, and so does completing a quest whose targetUnit it is.
	/// </summary>
	public static GameUnit target;

	/// <summary>
	/// Receives the resource name and its new total after ModifyResource, AddResources or
	/// SubtractResources writes a value.
	/// </summary>
	public static MyPlayer.OnResourceChanged onResourceChanged;

	/// <summary>
	/// Set by many mutators. Sync also sets it when a sync was pending, and only Save clears it.
	/// </summary>
	public static bool saveNeeded = false;

	/// <summary>
	/// Marks the player data as changed since the last network push. Sync clears it and turns it
	/// into saveNeeded.
	/// </summary>
	public static bool syncNeeded = false;

	/// <summary>
	/// Vault storage kept outside playerDataNode. Its item children are named by slot index, and a
	/// "time" child is skipped by the item searches, which is why the vault counts shown subtract
	/// one.
	/// </summary>
	public static DataNode vault = new DataNode("Version", GameConfig.version);

	/// <summary>
	/// Reputation per faction index, filled by CacheRep. GetReputation reads only this cache, so
	/// reputation written to worldData is not seen until CacheRep runs again.
	/// </summary>
	private static System.Collections.Generic.Dictionary<int, float> mRep = new System.Collections.Generic.Dictionary<int, float>();

	/// <summary>
	/// Cached answer of hasNearbyRegionUnderControl between its checks.
	/// </summary>
	private static bool mCanRespawn = false;

	/// <summary>
	/// Time.time after which hasNearbyRegionUnderControl recomputes. Each recompute pushes it 4
	/// seconds ahead.
	/// </summary>
	private static float mNextRespawnCheck = 0f;

	/// <summary>
	/// Copy of the last value assigned through xp. The value that counts stays in the Resources
	/// node.
	/// </summary>
	internal static ObscuredInt mDummyXP = 0;

	/// <summary>
	/// Copy of the last value assigned through gp, written in the same way as mDummyXP.
	/// </summary>
	internal static ObscuredInt mDummyGold = 0;

	/// <summary>
	/// Number of followers carried into the next region. Only the position-based TravelTo sets it
	/// above zero, and the other travel paths reset it.
	/// </summary>
	public static int carryOverFollowers = 0;

	/// <summary>
	/// The ship's kill count carried into the next region, set by the position-based TravelTo.
	/// </summary>
	public static int carryOverKillPoints = 0;

	/// <summary>
	/// Time.time before which ChooseShip refuses a new choice, giving a 5-second throttle.
	/// </summary>
	private static float mNextChoice = 0f;

	/// <summary>
	/// GetComponents&lt;Quest&gt; result shared by both CompleteBonus overloads during one frame.
	/// </summary>
	private static Quest[] mCachedQuests = null;

	/// <summary>
	/// Time.frameCount at which mCachedQuests was filled. When it differs from the current frame,
	/// the cache is rebuilt.
	/// </summary>
	private static int mQuestFrame = -1;


	/// <summary>
	/// Returns myShip when it is active, otherwise controlledShip when that is active, otherwise
	/// null. Unity's bool conversion makes destroyed objects count as missing.
	/// </summary>
	public static GameShip ship
	{
		get
		{
			if (MyPlayer.myShip && MyPlayer.myShip.isActive)
			{
				return MyPlayer.myShip;
			}
			if (MyPlayer.controlledShip && MyPlayer.controlledShip.isActive)
			{
				return MyPlayer.controlledShip;
			}
			return null;
		}
	}

	public static int id
	{
		get
		{
			return TNManager.playerID;
		}
	}

	public static int cargoSlots
	{
		get
		{
			// Falls back to 0 when there is no local GamePlayer, so every cargo loop below then
			// does nothing.
			return (!(GamePlayer.me != null)) ? 0 : GamePlayer.me.cargoSlots;
		}
	}

	public static DataNode data
	{
		get
		{
			return TNManager.playerDataNode;
		}
	}

	public static DataNode inventory
	{
		get
		{
			// Passing true to GetChild creates the node when it is missing, so callers can walk
			// its children without a null check.
			return TNManager.playerDataNode.GetChild("Inventory", true);
		}
	}

	public static DataNode equipment
	{
		get
		{
			return TNManager.playerDataNode.GetChild("Equipment", true);
		}
	}

	/// <summary>
	/// Returns the node for the current GameWorld.seed under "Worlds", creating both nodes when
	/// needed. The first time "Worlds" is missing, top-level children named "World &lt;seed&gt;"
	/// are moved into it and renamed. For example, "World 123" becomes "123", since Substring(6)
	/// drops the "World " prefix.
	/// </summary>
	public static DataNode worldData
	{
		get
		{
			DataNode root = MyPlayer.data;
			DataNode worlds = root.GetChild("Worlds");
			if (worlds != null)
			{
				return worlds.GetChild(GameWorld.seed.ToString(), true);
			}
			worlds = root.AddChild("Worlds");
			int i = 0;
			// The index advances only when nothing is removed, because RemoveAt shifts the next
			// child into the current index.
			while (i < root.children.size)
			{
				DataNode child = root.children[i];
				if (child.name.StartsWith("World "))
				{
					root.children.RemoveAt(i);
					worlds.children.Add(child);
					child.name = child.name.Substring(6);
				}
				else
				{
					i++;
				}
			}
			return worlds.GetChild(GameWorld.seed.ToString(), true);
		}
	}

	public static int level
	{
		get
		{
			// Derived from the capped talentPoints, so the level stops rising once points reach
			// 750.
			return GameTools.TalentPointsToLevel(MyPlayer.talentPoints);
		}
	}

	public static bool isAnonymous
	{
		get
		{
			return MyPlayer.Get<bool>("anon");
		}
		set
		{
			MyPlayer.Set("anon", value);
		}
	}

	/// <summary>
	/// Integer mean of the equipped item levels, ignoring items whose level is -1. Levels 10, 11
	/// and -1 give 21 / 2 = 10. With no levelled items it returns 0.
	/// </summary>
	public static int averageItemLevel
	{
		get
		{
			int total = 0;
			int count = 0;
			DataNode eq = MyPlayer.equipment;
			if (eq != null)
			{
				for (int i = 0; i < eq.children.size; i++)
				{
					PlayerItem playerItem = eq.children[i].Get<PlayerItem>();
					if (playerItem != null)
					{
						int itemLevel = playerItem.level;
						if (itemLevel != -1)
						{
							total += itemLevel;
							count++;
						}
					}
				}
			}
			return (count != 0) ? (total / count) : 0;
		}
	}

	/// <summary>
	/// The lowest of average item level + 1, player level and GameConfig.maximumChallengeLevel. For
	/// example, level 12 with average gear 9 asks for challenge 10.
	/// </summary>
	public static int desiredChallengeLevel
	{
		get
		{
			int challenge = MyPlayer.level;
			challenge = Mathf.Min(MyPlayer.averageItemLevel + 1, MyPlayer.level);
			return Mathf.Min(challenge, GameConfig.maximumChallengeLevel);
		}
	}

	/// <summary>
	/// Reads the live faction. Assigning changes the ship's faction (if there is a ship) and also
	/// stores it for the current world.
	/// </summary>
	public static int factionID
	{
		get
		{
			return MyPlayer.activeFaction;
		}
		set
		{
			MyPlayer.activeFaction = value;
			MyPlayer.savedFaction = value;
		}
	}

	/// <summary>
	/// Faction stored for the current world, or -1 when none is stored. Assigning -1 removes the
	/// entry, and any other new value is stored and marks a save.
	/// </summary>
	public static int savedFaction
	{
		get
		{
			return MyPlayer.worldData.GetChild<int>("faction", -1);
		}
		set
		{
			if (MyPlayer.savedFaction != value)
			{
				DataNode world = MyPlayer.worldData;
				if (value == -1)
				{
					world.RemoveChild("faction");
				}
				else
				{
					world.SetChild("faction", value);
					MyPlayer.saveNeeded = true;
				}
			}
		}
	}

	/// <summary>
	/// Prefers the ship's faction, then the local GamePlayer's, then the saved one. Assigning has
	/// an effect only while a ship exists.
	/// </summary>
	public static int activeFaction
	{
		get
		{
			GameShip ship = MyPlayer.ship;
			if (ship != null)
			{
				return ship.factionID;
			}
			if (GamePlayer.me != null)
			{
				return GamePlayer.me.factionID;
			}
			return MyPlayer.savedFaction;
		}
		set
		{
			GameShip ship = MyPlayer.ship;
			if (ship != null)
			{
				ship.ChangeFaction(value);
			}
		}
	}

	/// <summary>
	/// A change posts a chat line, stores the flag, syncs at once and refreshes the fog of war.
	/// Assigning the current value does nothing.
	/// </summary>
	public static bool isObserver
	{
		get
		{
			return MyPlayer.Get<bool>("observer");
		}
		set
		{
			if (MyPlayer.isObserver != value)
			{
				UIGameChat.AddMisc(Localization.Get((!value) ? "Observer off" : "Observer on"), Color.white);
				MyPlayer.Set("observer", value);
				MyPlayer.Sync();
				GameFOW.Refresh();
			}
		}
	}

	/// <summary>
	/// Read from Steam stats, defaulting to 0. These recorded totals are never written here.
	/// </summary>
	public static int recordedKills
	{
		get
		{
			return Steam.GetInt("kills", 0);
		}
	}

	public static int recordedQuests
	{
		get
		{
			return Steam.GetInt("quests", 0);
		}
	}

	public static int recordedTrades
	{
		get
		{
			return Steam.GetInt("trades", 0);
		}
	}

	public static int recordedDeaths
	{
		get
		{
			return Steam.GetInt("deaths", 0);
		}
	}

	public static int recordedContribution
	{
		get
		{
			return Steam.GetInt("part", 0);
		}
	}

	/// <summary>
	/// Looks for an exact name match in equipment, then inventory, then the vault, and stops at the
	/// first hit. The vault's "time" child is skipped.
	/// </summary>
	public static bool HasItem(string itemName)
	{
		DataNode node = MyPlayer.equipment;
		for (int i = 0; i < node.children.size; i++)
		{
			PlayerItem playerItem = node.children[i].Get<PlayerItem>();
			if (playerItem != null && playerItem.name == itemName)
			{
				return true;
			}
		}
		node = MyPlayer.inventory;
		for (int j = 0; j < node.children.size; j++)
		{
			PlayerItem playerItem = node.children[j].Get<PlayerItem>();
			if (playerItem != null && playerItem.name == itemName)
			{
				return true;
			}
		}
		node = MyPlayer.vault;
		for (int k = 0; k < node.children.size; k++)
		{
			DataNode child = node.children[k];
			if (!(child.name == "time"))
			{
				PlayerItem playerItem = child.Get<PlayerItem>();
				if (playerItem != null && playerItem.name == itemName)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same three-container search as HasItem, but compares the item's info text instead of its
	/// name.
	/// </summary>
	public static bool HasItemInfo(string itemInfo)
	{
		DataNode node = MyPlayer.equipment;
		for (int i = 0; i < node.children.size; i++)
		{
			PlayerItem playerItem = node.children[i].Get<PlayerItem>();
			if (playerItem != null && playerItem.info == itemInfo)
			{
				return true;
			}
		}
		node = MyPlayer.inventory;
		for (int j = 0; j < node.children.size; j++)
		{
			PlayerItem playerItem = node.children[j].Get<PlayerItem>();
			if (playerItem != null && playerItem.info == itemInfo)
			{
				return true;
			}
		}
		node = MyPlayer.vault;
		for (int k = 0; k < node.children.size; k++)
		{
			DataNode child = node.children[k];
			if (!(child.name == "time"))
			{
				PlayerItem playerItem = child.Get<PlayerItem>();
				if (playerItem != null && playerItem.info == itemInfo)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Zone stored for the current world, or -1 when none is stored. The setter ignores values
	/// outside -1..9999 and unchanged values. -1 removes the entry, and each accepted change marks
	/// a save.
	/// </summary>
	public static int regionID
	{
		get
		{
			return MyPlayer.worldData.GetChild<int>("zone", -1);
		}
		set
		{
			if (MyPlayer.regionID != value && value >= -1 && value < 10000)
			{
				DataNode world = MyPlayer.worldData;
				if (value == -1)
				{
					world.RemoveChild("zone");
				}
				else
				{
					world.SetChild("zone", value);
				}
				MyPlayer.saveNeeded = true;
			}
		}
	}

	/// <summary>
	/// Turns the ship's Diplomacy stat into a factor through GameTools.GetPriceReduction, and
	/// returns 1 without a ship. It multiplies prices here and divides reputation gains in
	/// AdjustReputation.
	/// </summary>
	public static float GetDiplomacyEffect()
	{
		if (MyPlayer.myShip != null)
		{
			return GameTools.GetPriceReduction(MyPlayer.myShip.GetStat(GameTools.statDiplomacy, true));
		}
		return 1f;
	}

	/// <summary>
	/// Combines reputation and diplomacy. With rank 3 (0.97) and a diplomacy factor of 0.9, prices
	/// become 0.873 times the base price. Without a ship the factor is 1.
	/// </summary>
	public static float GetPriceModifier(int faction)
	{
		if (MyPlayer.myShip != null)
		{
			return MyPlayer.GetRepPriceAdjustment(faction) * MyPlayer.GetDiplomacyEffect();
		}
		return 1f;
	}

	/// <summary>
	/// Loads "rep0", "rep1" and so on from worldData into mRep, one per configured faction. Missing
	/// entries become 0.
	/// </summary>
	public static void CacheRep()
	{
		DataNode worldData = MyPlayer.worldData;
		for (int i = 0; i < GameConfig.factions.children.size; i++)
		{
			MyPlayer.mRep[i] = worldData.GetChild<float>("rep" + i, 0f);
		}
	}

	/// <summary>
	/// Rounds the cached value. Factions not in the cache count as 0.
	/// </summary>
	public static int GetReputation(int factionID)
	{
		float rep = 0f;
		MyPlayer.mRep.TryGetValue(factionID, out rep);
		return Mathf.RoundToInt(rep);
	}

	/// <summary>
	/// Bands from -2 to 6. For example, 300 is at least 250 but below 1000, so it is rank 3, and
	/// -60 is rank -1.
	/// </summary>
	public static int GetReputationRank(int factionID)
	{
		int reputation = MyPlayer.GetReputation(factionID);
		if (reputation >= 10000)
		{
			return 6;
		}
		if (reputation >= 2500)
		{
			return 5;
		}
		if (reputation >= 1000)
		{
			return 4;
		}
		if (reputation >= 250)
		{
			return 3;
		}
		if (reputation >= 100)
		{
			return 2;
		}
		if (reputation >= 25)
		{
			return 1;
		}
		if (reputation >= -50)
		{
			return 0;
		}
		if (reputation >= -250)
		{
			return -1;
		}
		return -2;
	}

	/// <summary>
	/// Position inside the current band as a value from 0 to 1. For example, 400 lies in the
	/// 250..1000 band, giving (400 - 250) / 750 = 0.2. At or above 10000 it returns 1, and below
	/// -250 it returns 0.
	/// </summary>
	public static float GetReputationProgress(int factionID)
	{
		int reputation = MyPlayer.GetReputation(factionID);
		if (reputation >= 10000)
		{
			return 1f;
		}
		if (reputation >= 2500)
		{
			return (reputation - 2500) / 7500f;
		}
		if (reputation >= 1000)
		{
			return (reputation - 1000) / 1500f;
		}
		if (reputation >= 250)
		{
			return (reputation - 250) / 750f;
		}
		if (reputation >= 100)
		{
			return (reputation - 100) / 150f;
		}
		if (reputation >= 25)
		{
			return (reputation - 25) / 75f;
		}
		if (reputation >= -50)
		{
			return (reputation + 50) / 75f;
		}
		if (reputation >= -250)
		{
			return (reputation + 250) / 200f;
		}
		return 0f;
	}

	/// <summary>
	/// Price multiplier per rank. It doubles prices at rank -2 and gives 7% off at rank 6, and any
	/// rank outside the table leaves prices unchanged.
	/// </summary>
	public static float GetRepPriceAdjustment(int factionID)
	{
		return MyPlayer.GetReputationRank(factionID) switch
		{
			-2 => 2f, 
			-1 => 1.25f, 
			0 => 1f, 
			1 => 0.99f, 
			2 => 0.98f, 
			3 => 0.97f, 
			4 => 0.96f, 
			5 => 0.95f, 
			6 => 0.93f, 
			_ => 1f, 
		};
	}

	/// <summary>
	/// Adds a scaled amount to the saved float reputation and returns the new rounded total, or 0
	/// on an early exit. Losses apply only in World, Combat and Heroic regions. The amount is
	/// multiplied by the reward multiplier for min(level, zone challenge) and divided by the
	/// diplomacy factor. Afterwards it may unlock the faction, refreshes the cache and handles the
	/// top rank.
	/// </summary>
	public static int AdjustReputation(int factionID, float amount)
	{
		if (MyPlayer.myShip == null || factionID == -1)
		{
			return 0;
		}
		if (amount < 0f && GameZone.regionType != GameZone.RegionType.World && GameZone.regionType != GameZone.RegionType.Combat && GameZone.regionType != GameZone.RegionType.Heroic)
		{
			return 0;
		}
		amount *= GameConfig.GetRewardMultiplier(Mathf.Min(MyPlayer.level, GameZone.challengeLevel), true);
		amount /= MyPlayer.GetDiplomacyEffect();
		DataNode rep = MyPlayer.worldData.GetChild("rep" + factionID, true);
		if (rep == null)
		{
			return 0;
		}
		float before = rep.Get<float>(0f);
		float after = amount + before;
		// Compares rounded values, so small gains build up unseen. For example, 24.6 plus 0.3
		// gives 24.9, which still rounds to 25, so the value is stored but no save flag or HUD
		// text appears.
		int change = Mathf.RoundToInt(after) - Mathf.RoundToInt(before);
		rep.value = after;
		if (change > 0)
		{
			UIProTip.Show(28, null, 0);
		}
		if (change != 0)
		{
			MyPlayer.saveNeeded = true;
			if (MyPlayer.myShip && MyPlayer.myShip.isActive)
			{
				if (change > 0)
				{
					MyPlayer.myShip.hudText.Add("[sup]+" + change + " " + Localization.Get("Fac" + factionID), GameConfig.GetFactionTextColor(factionID), 0f);
				}
				else if (change < 0)
				{
					MyPlayer.myShip.hudText.Add("[sup]" + change + " " + Localization.Get("Fac" + factionID), GameConfig.GetFactionTextColor(factionID), 0f);
				}
			}
		}
		// A positive gain for a faction other than faction 0 and the active one unlocks it once
		// reputation reaches the faction's "rep" value (default 50) and talent points reach its
		// "tp" value.
		if (factionID != 0 && amount > 0f && MyPlayer.activeFaction != factionID)
		{
			DataNode faction = GameConfig.GetFaction(factionID);
			if (faction != null && after >= faction.GetChild<float>("rep", 50f) && MyPlayer.talentPoints >= faction.GetChild<int>("tp", 0))
			{
				MyPlayer.UnlockFaction(factionID, true);
			}
		}
		// Refreshes mRep so the rank check below and later GetReputation calls see the new value.
		MyPlayer.CacheRep();
		int result = Mathf.RoundToInt(after);
		// Reaching rank 6 grants the achievement and upgrades a pennant that is unset or still
		// "Triangle" to "Double", then saves and syncs.
		if (MyPlayer.GetReputationRank(factionID) == 6)
		{
			Steam.UnlockAchievement("Admiral", true);
			DataNode pennant = MyPlayer.data.GetChild("Custom", true).GetChild("pennant", true);
			if (pennant.value == null || pennant.Get<string>("Triangle") == "Triangle")
			{
				pennant.value = "Double";
				if (MyPlayer.myShip != null)
				{
					MyPlayer.myShip.pennantTex = "Double";
				}
				MyPlayer.saveNeeded = true;
				MyPlayer.Sync();
			}
		}
		return result;
	}

	/// <summary>
	/// Checks against the current zone's challenge level with no bonus.
	/// </summary>
	public static bool MeetsLevelRequirement()
	{
		return MyPlayer.MeetsLevelRequirement(GameZone.challengeLevel, 0);
	}

	public static bool MeetsLevelRequirement(int playerLevelBonus)
	{
		return MyPlayer.MeetsLevelRequirement(GameZone.challengeLevel, playerLevelBonus);
	}

	/// <summary>
	/// Zero or negative requirements always pass. A failure posts the requirement to the status bar
	/// before returning false.
	/// </summary>
	public static bool MeetsTalentRequirement(int requiredTalents)
	{
		if (requiredTalents > 0 && MyPlayer.talentPoints < requiredTalents)
		{
			UIStatusBar.Show(Localization.Format("Requires TP Action", new object[] { requiredTalents }));
			return false;
		}
		return true;
	}

	/// <summary>
	/// The bonus lowers the level first, then GameTools converts that level to talent points. For
	/// example, a bonus of 2 checks a level-10 zone as level 8.
	/// </summary>
	public static bool MeetsLevelRequirement(int reqLevel, int playerLevelBonus)
	{
		return MyPlayer.MeetsTalentRequirement(GameTools.LevelToTalentPoints(reqLevel - playerLevelBonus));
	}

	/// <summary>
	/// When nothing is stored yet, it seeds the list with the current faction and writes it back,
	/// so reading this property can change the data.
	/// </summary>
	public static int[] unlockedFactions
	{
		get
		{
			DataNode node = MyPlayer.worldData.GetChild("Factions", true);
			int[] unlocked = node.Get<int[]>();
			if (unlocked == null)
			{
				unlocked = new int[] { MyPlayer.factionID };
				node.value = unlocked;
			}
			return unlocked;
		}
	}

	/// <summary>
	/// Adds the faction to the sorted list stored for this world. A faction that is already present
	/// returns early, without a notification.
	/// </summary>
	public static void UnlockFaction(int factionID, bool notify = true)
	{
		DataNode node = MyPlayer.worldData.GetChild("Factions", true);
		int[] unlocked = node.Get<int[]>();
		if (unlocked == null)
		{
			unlocked = new int[] { factionID };
			node.value = unlocked;
		}
		else
		{
			for (int i = 0; i < unlocked.Length; i++)
			{
				if (unlocked[i] == factionID)
				{
					return;
				}
			}
			Array.Resize<int>(ref unlocked, unlocked.Length + 1);
			unlocked[unlocked.Length - 1] = factionID;
			// Keeps the stored list in ascending order after the append.
			Array.Sort<int>(unlocked);
			node.value = unlocked;
		}
		if (notify)
		{
			UIStatusBar.Show(Localization.Format("Flag Reward", new object[]
			{
				NGUIText.EncodeColor(GameConfig.GetFactionName(factionID), GameConfig.GetFactionTextColor(factionID))
			}));
		}
	}

	public static bool isDocked
	{
		get
		{
			return MyPlayer.myShip != null && MyPlayer.myShip.dockedTown != null;
		}
	}

	public static GameTown dockedTown
	{
		get
		{
			return (!(MyPlayer.myShip != null)) ? null : MyPlayer.myShip.dockedTown;
		}
	}

	public static bool canEvaluateItems
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Recomputed at most every 4 seconds. It is true when the active faction is 0 or has nonzero
	/// presence in the current region or one of its four edge neighbours. Between checks it returns
	/// the cached answer.
	/// </summary>
	public static bool hasNearbyRegionUnderControl
	{
		get
		{
			if (MyPlayer.mNextRespawnCheck < Time.time)
			{
				MyPlayer.mCanRespawn = false;
				MyPlayer.mNextRespawnCheck = Time.time + 4f;
				ZoneData region = GameWorld.region;
				if (region == null || region.factions == null)
				{
					MyPlayer.mCanRespawn = true;
					return false;
				}
				int faction = MyPlayer.activeFaction;
				if (faction == 0 || region.factions[faction] != 0)
				{
					MyPlayer.mCanRespawn = true;
					return true;
				}
				ZoneData zone = GameWorld.GetZone(region.x - 1, region.y);
				if (zone != null && zone.factions[faction] != 0)
				{
					MyPlayer.mCanRespawn = true;
					return true;
				}
				zone = GameWorld.GetZone(region.x + 1, region.y);
				if (zone != null && zone.factions[faction] != 0)
				{
					MyPlayer.mCanRespawn = true;
					return true;
				}
				zone = GameWorld.GetZone(region.x, region.y - 1);
				if (zone != null && zone.factions[faction] != 0)
				{
					MyPlayer.mCanRespawn = true;
					return true;
				}
				zone = GameWorld.GetZone(region.x, region.y + 1);
				if (zone != null && zone.factions[faction] != 0)
				{
					MyPlayer.mCanRespawn = true;
					return true;
				}
			}
			return MyPlayer.mCanRespawn;
		}
	}

	/// <summary>
	/// Returns the current channel when there is no region, and the current region id when faction
	/// 0 or own presence allows it. Otherwise it returns the array index in GameWorld.zones of the
	/// nearest zone with the faction's presence, or -1 if there is none.
	/// </summary>
	public static int FindClosestRespawnRegion()
	{
		ZoneData region = GameWorld.region;
		if (region == null)
		{
			return TNManager.channelID;
		}
		int faction = MyPlayer.activeFaction;
		if (faction == 0 || region.factions[faction] != 0)
		{
			return region.id;
		}
		int best = int.MaxValue;
		int result = -1;
		ZoneData[] zones = GameWorld.zones;
		int i = 0;
		int count = zones.Length;
		while (i < count)
		{
			ZoneData zoneData = zones[i];
			if (zoneData != region && zoneData.factions[faction] != 0)
			{
				int dx = zoneData.x - region.x;
				int dy = zoneData.y - region.y;
				// Squared distance avoids a square root and keeps the same order. An offset of
				// (2,1) gives 5 and beats (0,3), which gives 9.
				int distance = dx * dx + dy * dy;
				if (distance < best)
				{
					best = distance;
					result = i;
				}
			}
			i++;
		}
		return result;
	}

	public static bool hasTrueSight
	{
		get
		{
			return MyPlayer.myShip != null && MyPlayer.myShip.hasTrueSight;
		}
	}

	/// <summary>
	/// Looks up the saved town by name, or returns null when none is stored. Assigning a different
	/// town drops the saved position and angle, stores or removes the town name, and syncs.
	/// </summary>
	public static GameTown respawnTown
	{
		get
		{
			string name = MyPlayer.worldData.GetChild<string>("town", null);
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			return GameTown.Find(name);
		}
		set
		{
			if (MyPlayer.respawnTown != value)
			{
				DataNode world = MyPlayer.worldData;
				world.RemoveChild("pos");
				world.RemoveChild("angle");
				if (value != null)
				{
					world.SetChild("town", value.name);
				}
				else
				{
					world.RemoveChild("town");
				}
				MyPlayer.Sync();
			}
		}
	}

	/// <summary>
	/// Clears every respawn key but only raises the flags. ClearRespawnPosition does the same and
	/// pushes a sync at once.
	/// </summary>
	public static void ClearRespawnInfo()
	{
		DataNode world = MyPlayer.worldData;
		world.RemoveChild("pos");
		world.RemoveChild("angle");
		world.RemoveChild("town");
		world.RemoveChild("side");
		MyPlayer.syncNeeded = true;
		MyPlayer.saveNeeded = true;
	}

	/// <summary>
	/// The stored deadline is in server seconds, while serverTime is in milliseconds, so it is
	/// divided by 1000. A deadline of 1000 at server second 940 leaves 60, and a past deadline
	/// gives 0.
	/// </summary>
	public static int flagCooldown
	{
		get
		{
			long deadline = MyPlayer.worldData.GetChild<long>("flagCD", 0L);
			if (deadline == 0L)
			{
				return 0;
			}
			return Mathf.Max(0, (int)(deadline - TNManager.serverTime / 1000L));
		}
	}

	/// <summary>
	/// Sets the deadline 300 seconds ahead, or 3600 when GameConfig.alwaysAtWar is set, plus the
	/// bonus. It raises no save flag.
	/// </summary>
	public static void ResetFlagCooldown(int bonus = 0)
	{
		long deadline = TNManager.serverTime / 1000L + ((!GameConfig.alwaysAtWar) ? 300 : 3600) + bonus;
		MyPlayer.worldData.SetChild("flagCD", deadline);
	}

	/// <summary>
	/// Points derived from xp, capped at 750. AwardXP stops adding xp above 749 points.
	/// </summary>
	public static int talentPoints
	{
		get
		{
			int points;
			int baseXP;
			int neededXP;
			GameConfig.GetPointsFromXP(MyPlayer.xp, out points, out baseXP, out neededXP);
			return Mathf.Min(750, points);
		}
	}

	/// <summary>
	/// Same derivation without the 750 cap.
	/// </summary>
	internal static int uncappedTalentPoints
	{
		get
		{
			int points;
			int baseXP;
			int neededXP;
			GameConfig.GetPointsFromXP(MyPlayer.xp, out points, out baseXP, out neededXP);
			return points;
		}
	}

	/// <summary>
	/// Reads and writes the "xp" resource. Writing also updates mDummyXP and marks sync and save.
	/// </summary>
	public static int xp
	{
		get
		{
			return MyPlayer.GetResource("xp");
		}
		set
		{
			MyPlayer.mDummyXP = value;
			MyPlayer.SetResource("xp", value);
		}
	}

	/// <summary>
	/// Gold is stored as the "gold" resource, and writes follow the same path as xp.
	/// </summary>
	public static int gp
	{
		get
		{
			return MyPlayer.GetResource("gold");
		}
		set
		{
			MyPlayer.mDummyGold = value;
			MyPlayer.SetResource("gold", value);
		}
	}

	/// <summary>
	/// Works only when the player has more than 100 + count points. Each pass feeds baseXP - 1 back
	/// into GetPointsFromXP, stepping below the threshold the previous call reported. Afterwards xp
	/// becomes the last baseXP + 1, and the status bar shows the old xp minus that baseXP as the
	/// amount removed.
	/// </summary>
	public static bool SpendTalentPoints(int count = 1)
	{
		int xp = MyPlayer.xp;
		int points;
		int baseXP;
		int neededXP;
		GameConfig.GetPointsFromXP(xp, out points, out baseXP, out neededXP);
		if (count > 0 && points > 100 + count)
		{
			for (int i = 0; i < count; i++)
			{
				GameConfig.GetPointsFromXP(baseXP - 1, out points, out baseXP, out neededXP);
			}
			MyPlayer.xp = baseXP + 1;
			UIStatusBar.Show(NGUIText.EncodeColor("-" + (xp - baseXP) + " (XP)", new Color(0.2f, 0.67f, 1f)));
			return true;
		}
		return false;
	}

	/// <summary>
	/// The "affinity" string of the current faction's config, or null when the faction is unknown.
	/// </summary>
	public static string affinity
	{
		get
		{
			DataNode faction = GameConfig.GetFaction(MyPlayer.factionID);
			return (faction == null) ? null : faction.GetChild<string>("affinity");
		}
	}

	/// <summary>
	/// A matching affinity multiplies the reward by 1.15 for "Combat" and by 1.2 for any other
	/// type. For example, 100 Trading XP for a Trading faction becomes 120.
	/// </summary>
	public static void AwardXP(float val, string type)
	{
		if (MyPlayer.affinity == type)
		{
			val *= ((!(type == "Combat")) ? 1.2f : 1.15f);
		}
		MyPlayer.AwardXP(val);
	}

	/// <summary>
	/// Outside World regions, faction 0 earns nothing. The gain is scaled by the faction XP
	/// multiplier and shown on the HUD even when the 750-point cap then blocks it. A gain that adds
	/// talent points triggers a sync, a sound, tips, an item level-up and faction unlocks.
	/// Otherwise there is a 1% chance of an item level-up.
	/// </summary>
	public static void AwardXP(float val)
	{
		if (GameZone.regionType != GameZone.RegionType.World && MyPlayer.factionID == 0)
		{
			return;
		}
		int gain = Mathf.RoundToInt(val * GameConfig.GetFactionXpMultiplier(MyPlayer.factionID));
		if (MyPlayer.myShip != null && MyPlayer.myShip.hudText != null)
		{
			MyPlayer.myShip.hudText.Add("+" + gain + " (XP)", new Color(0.2f, 0.67f, 1f), 0f);
		}
		int before = MyPlayer.talentPoints;
		if (before > 749)
		{
			return;
		}
		MyPlayer.xp = MyPlayer.xp + gain;
		MyPlayer.saveNeeded = true;
		int after = MyPlayer.talentPoints;
		if (before < after)
		{
			MyPlayer.syncNeeded = true;
			NGUITools.PlaySound(GameAudio.instance.talentClick);
			if (MyPlayer.myShip != null && MyPlayer.myShip.hudText != null)
			{
				MyPlayer.myShip.hudText.Add("+" + (after - before) + " (TP)", new Color(0f, 0.75f, 0f), 0f);
			}
			UIProTip.Show(12, null, 0);
			UIProTip.Show(27, null, 0);
			if (after > 500)
			{
				UIProTip.Show(19, null, 0);
			}
			MyPlayer.LevelUpItems();
			DataNode factions = GameConfig.factions;
			// Starts at index 1, so faction 0 is never unlocked here. Each other faction unlocks
			// once its "rep" and "tp" thresholds are met.
			int i = 1;
			int count = factions.children.size;
			while (i < count)
			{
				DataNode faction = factions.children[i];
				if (faction.GetChild<int>("rep") > MyPlayer.GetReputation(i))
				{
					i++;
				}
				else if (faction.GetChild<int>("tp") > MyPlayer.talentPoints)
				{
					i++;
				}
				else
				{
					MyPlayer.UnlockFaction(i, true);
					i++;
				}
			}
		}
		else if (GameConfig.random.value < 0.01f)
		{
			MyPlayer.LevelUpItems();
		}
	}

	/// <summary>
	/// Orders entries by ascending level for LevelUpItems.
	/// </summary>
	private static int CompareItemEntries(MyPlayer.ItemEntry a, MyPlayer.ItemEntry b)
	{
		return a.level.CompareTo(b.level);
	}

	/// <summary>
	/// Collects the Captain, Crew and Specialist items that are levelled and below the player's
	/// level, and raises the lowest by at most 2, capped by both the player level and the zone
	/// challenge. For example, an item at 5 with player 9 and zone 6 goes to min(7, 6) = 6. Returns
	/// true only when a level was raised.
	/// </summary>
	public static bool LevelUpItems()
	{
		List<MyPlayer.ItemEntry> entries = new List<MyPlayer.ItemEntry>();
		PlayerItem item = MyPlayer.equipment.GetChild<PlayerItem>("Captain");
		int playerLevel = MyPlayer.level;
		if (item != null && item.level != -1 && item.level < playerLevel)
		{
			MyPlayer.ItemEntry entry = new MyPlayer.ItemEntry();
			entry.item = item;
			entry.level = item.level;
			entries.Add(entry);
		}
		item = MyPlayer.equipment.GetChild<PlayerItem>("Crew");
		if (item != null && item.level != -1 && item.level < playerLevel)
		{
			MyPlayer.ItemEntry entry = new MyPlayer.ItemEntry();
			entry.item = item;
			entry.level = item.level;
			entries.Add(entry);
		}
		item = MyPlayer.equipment.GetChild<PlayerItem>("Specialist");
		if (item != null && item.level != -1 && item.level < playerLevel)
		{
			MyPlayer.ItemEntry entry = new MyPlayer.ItemEntry();
			entry.item = item;
			entry.level = item.level;
			entries.Add(entry);
		}
		if (entries.size == 0)
		{
			return false;
		}
		// Sorts by ascending level so entries[0] is the item that is furthest behind.
		entries.Sort(new List<MyPlayer.ItemEntry>.CompareFunc(MyPlayer.CompareItemEntries));
		item = entries[0].item;
		int current = item.level;
		int raised = Mathf.Min(current + 2, Mathf.Min(playerLevel, GameZone.challengeLevel));
		// When the zone challenge is at or below the item's level, nothing changes and it returns
		// false.
		if (current < raised)
		{
			item.MakeLevel(raised);
			MyPlayer.syncNeeded = true;
			MyPlayer.Sync();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds 1% per point of the ship's Luck talent strength, so strength 12 gives 1.12. Without a
	/// ship it is 1.
	/// </summary>
	public static float GetLuckMultiplier()
	{
		return (!(MyPlayer.myShip != null)) ? 1f : (1 + 0.01f * MyPlayer.myShip.GetTalentStrength("Luck"));
	}

	/// <summary>
	/// Returns 0 when the Talents node or the entry is missing, and does not create them.
	/// </summary>
	public static int GetTalentPoints(string name)
	{
		DataNode talents = TNManager.playerDataNode.GetChild("Talents");
		return (talents == null) ? 0 : talents.GetChild<int>(name, 0);
	}

	public static void SetTalentPoints(string name, int val)
	{
		TNManager.playerDataNode.GetChild("Talents", true).SetChild(name, val);
	}

	/// <summary>
	/// Scans Cargo0 up to cargoSlots - 1 and creates slot nodes while scanning. Returns the first
	/// slot with a null value, or null when all are full.
	/// </summary>
	public static DataNode FindEmptyCargoSlot()
	{
		DataNode eq = MyPlayer.equipment;
		int slots = MyPlayer.cargoSlots;
		for (int i = 0; i < slots; i++)
		{
			DataNode slot = eq.GetChild("Cargo" + i, true);
			if (slot.value == null)
			{
				return slot;
			}
		}
		return null;
	}

	/// <summary>
	/// First cargo slot holding a "Shipment" item whose stat for resName is positive. Unlike
	/// FindEmptyCargoSlot, it does not create missing slots.
	/// </summary>
	public static DataNode FindShipmentByResource(string resName)
	{
		DataNode eq = MyPlayer.equipment;
		int slots = MyPlayer.cargoSlots;
		for (int i = 0; i < slots; i++)
		{
			DataNode slot = eq.GetChild("Cargo" + i);
			if (slot != null)
			{
				PlayerItem playerItem = slot.Get<PlayerItem>();
				if (playerItem != null)
				{
					if (playerItem.type == "Shipment")
					{
						if (playerItem.GetStat(resName, 0) > 0)
						{
							return slot;
						}
					}
				}
			}
		}
		return null;
	}

	public static PlayerItem FindShipmentItem(string resName)
	{
		DataNode slot = MyPlayer.FindShipmentByResource(resName);
		return (slot == null) ? null : slot.Get<PlayerItem>();
	}

	/// <summary>
	/// Searches equipment only and matches by reference. It removes the whole slot node rather than
	/// clearing its value.
	/// </summary>
	public static bool RemoveItem(PlayerItem item)
	{
		if (item == null)
		{
			return false;
		}
		DataNode eq = MyPlayer.equipment;
		for (int i = 0; i < eq.children.size; i++)
		{
			DataNode slot = eq.children[i];
			if (slot.value == item)
			{
				eq.children.RemoveAt(i);
				UIItemSlot.UpdateSlot(slot.name);
				MyPlayer.syncNeeded = true;
				MyPlayer.saveNeeded = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Bindings are stored as strings, so the key is compared by its enum name (KeyCode.F1 is
	/// compared as "F1").
	/// </summary>
	public static bool HasBoundKey(KeyCode key)
	{
		DataNode keys = TNManager.playerDataNode.GetChild("Keybindings", false);
		if (keys == null || keys.children.size == 0)
		{
			return false;
		}
		string value = key.ToString();
		for (int i = 0; i < keys.children.size; i++)
		{
			DataNode binding = keys.children[i];
			if (binding.Get<string>() == value)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns false while the Options node does not exist; defaultValue applies only once that
	/// node exists.
	/// </summary>
	public static bool GetOption(string name, bool defaultValue = false)
	{
		DataNode options = TNManager.playerDataNode.GetChild("Options");
		return options != null && options.GetChild<bool>(name, defaultValue);
	}

	/// <summary>
	/// Also echoes the new value to chat and marks a sync.
	/// </summary>
	public static void SetOption(string name, bool val)
	{
		TNManager.playerDataNode.GetChild("Options", true).SetChild(name, val);
		UIGameChat.AddCurrent(name + ": " + val, Color.yellow);
		MyPlayer.syncNeeded = true;
	}

	/// <summary>
	/// With assembly mods loaded, reads "Modded Resources" and falls back to "Resources". A legacy
	/// top-level "xp" value is moved into the resources node as an ObsInt and deleted at the top
	/// level the first time it is read.
	/// </summary>
	public static int GetResource(string name)
	{
		DataNode node = TNManager.playerDataNode;
		DataNode resources;
		if (GlobalManager.assemblyMods.size == 0)
		{
			resources = node.GetChild("Resources");
		}
		else
		{
			resources = (node.GetChild("Modded Resources") ?? node.GetChild("Resources"));
		}
		if (resources == null)
		{
			return 0;
		}
		DataNode entry = resources.GetChild(name);
		if (entry == null)
		{
			if (name == "xp")
			{
				DataNode old = node.GetChild("xp");
				if (old == null)
				{
					return 0;
				}
				int amount = old.Get<int>();
				resources.SetChild("xp", new ObsInt(amount));
				node.RemoveChild("xp");
				return amount;
			}
			return 0;
		}
		else
		{
			return entry.Get<int>();
		}
	}

	/// <summary>
	/// Values are stored as ObsInt. With mods loaded, the first write clones "Resources" into a new
	/// "Modded Resources" node, so later writes leave the unmodded totals untouched.
	/// </summary>
	public static void SetResource(string name, int val)
	{
		DataNode node = TNManager.playerDataNode;
		DataNode resources;
		if (GlobalManager.assemblyMods.size == 0)
		{
			resources = node.GetChild("Resources", true);
		}
		else
		{
			resources = node.GetChild("Modded Resources");
			if (resources == null)
			{
				resources = node.GetChild("Resources", true).Clone();
				resources.name = "Modded Resources";
				node.children.Add(resources);
			}
		}
		resources.SetChild(name, new ObsInt(val));
		MyPlayer.syncNeeded = true;
		MyPlayer.saveNeeded = true;
	}

	/// <summary>
	/// Returns the would-be total. A negative total writes nothing, shows nothing and fires no
	/// event, which lets Buy detect that the player cannot afford something. For example, 40 gold
	/// with -50 returns -10 and gold stays 40.
	/// </summary>
	public static int ModifyResource(string name, int value, bool notify = true)
	{
		int total = value + MyPlayer.GetResource(name);
		if (total < 0)
		{
			return total;
		}
		MyPlayer.SetResource(name, total);
		if (notify)
		{
			MyPlayer.ShowMessage((value >= 0) ? ("[66ff00]+" + value + " " + GameTools.GetResourceSymbol(name)) : ("[ff3300]" + value + " " + GameTools.GetResourceSymbol(name)), Color.white, 0f);
			if (value > 0)
			{
				NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
			}
		}
		if (MyPlayer.onResourceChanged != null)
		{
			MyPlayer.onResourceChanged(name, total);
		}
		return total;
	}

	/// <summary>
	/// Skips null entries and values below 1. "xp" goes through AwardXP without affinity, and "hp"
	/// heals the ship in proportion to its maxHealth. Every other name is added, reported in one
	/// combined message and passed to onResourceChanged. The gain sound plays once after the loop,
	/// whatever was added.
	/// </summary>
	public static void AddResources(NamedInt[] resources)
	{
		if (resources == null || resources.Length == 0)
		{
			return;
		}
		string message = string.Empty;
		bool added = false;
		int i = 0;
		int count = resources.Length;
		while (i < count)
		{
			NamedInt namedInt = resources[i];
			if (namedInt != null)
			{
				if (namedInt.value >= 1)
				{
					if (namedInt.name == "xp")
					{
						MyPlayer.AwardXP(namedInt.value);
					}
					else if (namedInt.name == "hp")
					{
						if (MyPlayer.myShip != null)
						{
							MyPlayer.myShip.AdjustHP(namedInt.value / MyPlayer.myShip.maxHealth, 0f, null, 1f);
						}
					}
					else
					{
						int total = MyPlayer.GetResource(namedInt.name) + namedInt.value;
						MyPlayer.SetResource(namedInt.name, total);
						if (added)
						{
							// Two spaces separate the entries in the combined message.
							message += "  ";
						}
						added = true;
						message = message + ((namedInt.value >= 0) ? ("[66ff00]+" + namedInt.value) : ("[ff3300]" + namedInt.value)) + " " + GameTools.GetResourceSymbol(namedInt.name);
						if (MyPlayer.onResourceChanged != null)
						{
							MyPlayer.onResourceChanged(namedInt.name, total);
						}
					}
				}
			}
			i++;
		}
		if (message.Length > 0)
		{
			MyPlayer.ShowMessage(message, Color.white, 0f);
		}
		NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
	}

	/// <summary>
	/// Same routing as the NamedInt overload, but each amount is read through value.revealed, and
	/// the entries themselves are not null-checked.
	/// </summary>
	public static void AddResources(Resource[] resources)
	{
		if (resources == null || resources.Length == 0)
		{
			return;
		}
		string message = string.Empty;
		bool added = false;
		int i = 0;
		int count = resources.Length;
		while (i < count)
		{
			Resource resource = resources[i];
			int value = resource.value.revealed;
			if (value >= 1)
			{
				if (resource.name == "xp")
				{
					MyPlayer.AwardXP(value);
				}
				else if (resource.name == "hp")
				{
					if (MyPlayer.myShip != null)
					{
						MyPlayer.myShip.AdjustHP(value / MyPlayer.myShip.maxHealth, 0f, null, 1f);
					}
				}
				else
				{
					int total = MyPlayer.GetResource(resource.name) + value;
					MyPlayer.SetResource(resource.name, total);
					if (added)
					{
						message += "  ";
					}
					added = true;
					message = message + ((value >= 0) ? ("[66ff00]+" + value) : ("[ff3300]" + value)) + " " + GameTools.GetResourceSymbol(resource.name);
					if (MyPlayer.onResourceChanged != null)
					{
						MyPlayer.onResourceChanged(resource.name, total);
					}
				}
			}
			i++;
		}
		if (message.Length > 0)
		{
			MyPlayer.ShowMessage(message, Color.white, 0f);
		}
		NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
	}

	/// <summary>
	/// All or nothing: if any amount is short, nothing is subtracted. Entries below 1 are skipped
	/// and the rest are shown as negative amounts in one message. A null or empty array returns
	/// true.
	/// </summary>
	public static bool SubtractResources(NamedInt[] resources)
	{
		if (resources != null && resources.Length > 0)
		{
			if (!MyPlayer.HasRequiredResources(resources))
			{
				return false;
			}
			string message = string.Empty;
			bool added = false;
			int i = 0;
			int count = resources.Length;
			while (i < count)
			{
				NamedInt namedInt = resources[i];
				if (namedInt.value >= 1)
				{
					int total = MyPlayer.GetResource(namedInt.name) - namedInt.value;
					MyPlayer.SetResource(namedInt.name, total);
					if (added)
					{
						message += "  ";
					}
					added = true;
					message = message + ((namedInt.value <= 0) ? ("[66ff00]+" + -namedInt.value) : ("[ff3300]" + -namedInt.value)) + " " + GameTools.GetResourceSymbol(namedInt.name);
					if (MyPlayer.onResourceChanged != null)
					{
						MyPlayer.onResourceChanged(namedInt.name, total);
					}
				}
				i++;
			}
			if (message.Length > 0)
			{
				MyPlayer.ShowMessage(message, Color.white, 0f);
			}
		}
		return true;
	}

	public static bool HasResource(string resName, int amount = 1)
	{
		return MyPlayer.GetResource(resName) >= amount;
	}

	/// <summary>
	/// A null array passes. Any single shortfall fails, and the loop stops at the first one.
	/// </summary>
	public static bool HasRequiredResources(NamedInt[] resources)
	{
		if (resources == null)
		{
			return true;
		}
		int i = 0;
		int count = resources.Length;
		while (i < count)
		{
			NamedInt namedInt = resources[i];
			if (MyPlayer.GetResource(namedInt.name) < namedInt.value)
			{
				return false;
			}
			i++;
		}
		return true;
	}

	public static void ShowMessage(string msg, float duration = 3f)
	{
		MyPlayer.ShowMessage(msg, Color.white, duration);
	}

	/// <summary>
	/// Uses the ship's HUD text while the ship has one and no UIWindow is open. Otherwise it falls
	/// back to the status bar.
	/// </summary>
	public static void ShowMessage(string msg, Color c, float duration)
	{
		if (MyPlayer.myShip != null && MyPlayer.myShip.hudText != null && UIWindow.current == null)
		{
			MyPlayer.myShip.hudText.Add(msg, c, duration);
		}
		else
		{
			UIStatusBar.Show(msg, duration);
		}
	}

	public static void ShowLocalized(string msg, float duration = 3f)
	{
		MyPlayer.ShowLocalized(msg, Color.white, duration);
	}

	/// <summary>
	/// Same routing as ShowMessage, but the text is passed as a localization key.
	/// </summary>
	public static void ShowLocalized(string msg, Color c, float duration)
	{
		if (MyPlayer.myShip != null && MyPlayer.myShip.hudText != null && UIWindow.current == null)
		{
			MyPlayer.myShip.hudText.AddLocalized(msg, c, duration);
		}
		else
		{
			UIStatusBar.ShowLocalized(msg, duration);
		}
	}

	/// <summary>
	/// Allowed only from channels below 10000. It picks a random channel above 10000, clears
	/// carry-over, target and respawn keys, then syncs, saves and joins the channel as
	/// non-persistent behind a loading screen. From an instance it only plays the error sound.
	/// </summary>
	public static void CreatePrivateInstance(GameZone.RegionType type)
	{
		if (TNManager.channelID < 10000)
		{
			int channel = 10001 + GameConfig.random.Range(100000000);
			GameZone.UpdateChannelInfo(true);
			MyPlayer.SetRegionProperties(channel, type);
			MyPlayer.carryOverKillPoints = 0;
			MyPlayer.carryOverFollowers = 0;
			MyPlayer.target = null;
			DataNode world = MyPlayer.worldData;
			world.RemoveChild("pos");
			world.RemoveChild("angle");
			world.RemoveChild("town");
			world.RemoveChild("side");
			MyPlayer.Sync();
			MyPlayer.Save(true);
			TNManager.SetTimeout(30);
			TNManager.JoinChannel(channel, "3. Procedural", false, 128, null);
			UILoadingScreen.ShowLocalized("Loading", 0f);
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// Needs a ship that is out of combat, and a channel below 10000. Without an invite, the
	/// channel is derived from the target name's hash, giving 10001..10010000. With an invite, a
	/// random channel is used and a chat invite is sent first.
	/// </summary>
	public static void Duel(string targetPlayerName, bool invite = false)
	{
		if (MyPlayer.myShip == null || MyPlayer.myShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("FT combat");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else if (TNManager.channelID < 10000)
		{
			int channel = ((!invite) ? (10001 + Mathf.Abs(targetPlayerName.GetHashCode() % 10000000)) : UnityEngine.Random.Range(10001, 100000000));
			if (invite)
			{
				UIGameChat.Invite(targetPlayerName, channel, 18, GameZone.RegionType.Duel);
			}
			MyPlayer.TravelTo(channel, GameZone.RegionType.Duel);
		}
		else
		{
			UIStatusBar.ShowLocalized("Not in instance");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// The current channel just switches observer mode on. Another channel sets observer mode and
	/// travels there as a World region, which TravelTo turns into Combat for ids outside 0..9999.
	/// In combat, it shows an error instead.
	/// </summary>
	public static void Observe(int id)
	{
		if (id == TNManager.channelID)
		{
			MyPlayer.Observe(true);
			return;
		}
		if (MyPlayer.myShip == null || !MyPlayer.myShip.isInCombat)
		{
			if (id == TNManager.channelID)
			{
				MyPlayer.isObserver = true;
				if (MyPlayer.myShip != null)
				{
					MyPlayer.myShip.DestroySelf();
				}
				if (MyPlayer.onSkillsChanged != null)
				{
					MyPlayer.onSkillsChanged();
				}
				if (UIObserver.instance != null)
				{
					UIObserver.instance.Refresh();
				}
			}
			else
			{
				MyPlayer.isObserver = true;
				MyPlayer.TravelTo(id, GameZone.RegionType.World);
			}
			return;
		}
		UIStatusBar.ShowLocalized("FT combat");
		NGUITools.PlaySound(GameAudio.instance.error);
	}

	/// <summary>
	/// Turning on destroys the own ship and clears myShip. Turning off returns to the saved
	/// regionID, or only refreshes the observer UI when already there.
	/// </summary>
	public static void Observe(bool val)
	{
		if (MyPlayer.isObserver != val)
		{
			if (val)
			{
				MyPlayer.isObserver = true;
				if (MyPlayer.myShip)
				{
					MyPlayer.myShip.DestroySelf();
					MyPlayer.myShip = null;
				}
				if (UIObserver.instance != null)
				{
					UIObserver.instance.Refresh();
				}
			}
			else
			{
				int regionID = MyPlayer.regionID;
				MyPlayer.isObserver = false;
				if (regionID == TNManager.channelID)
				{
					if (UIObserver.instance != null)
					{
						UIObserver.instance.Refresh();
					}
				}
				else
				{
					MyPlayer.TravelTo(regionID, GameZone.RegionType.World);
				}
			}
		}
	}

	/// <summary>
	/// Sets the starting level of the region about to be joined: desiredChallengeLevel for ids
	/// below 10000, 18 for duels, and at least 1 for other instances.
	/// </summary>
	private static void SetRegionProperties(int regionID, GameZone.RegionType type)
	{
		GameZone.desiredRegionType = type;
		if (regionID < 10000)
		{
			GameZone.initialLevel = MyPlayer.desiredChallengeLevel;
		}
		else if (type == GameZone.RegionType.Duel)
		{
			GameZone.initialLevel = 18;
		}
		else
		{
			GameZone.initialLevel = Mathf.Max(1, MyPlayer.desiredChallengeLevel);
		}
	}

	/// <summary>
	/// Joining the current channel does nothing. Ids in 0..9999 are persistent, and a World request
	/// for any other id becomes Combat. The region is remembered only when not observing, so
	/// observers can return home. Position, angle and side are cleared but the town is kept. Sync
	/// and save are skipped only when the current channel is exactly 10000.
	/// </summary>
	public static void TravelTo(int regionID, GameZone.RegionType type = GameZone.RegionType.World)
	{
		if (TNManager.channelID == regionID)
		{
			return;
		}
		bool persistent = regionID >= 0 && regionID < 10000;
		if (type == GameZone.RegionType.World && !persistent)
		{
			type = GameZone.RegionType.Combat;
		}
		GameZone.UpdateChannelInfo(true);
		MyPlayer.SetRegionProperties(regionID, type);
		MyPlayer.carryOverKillPoints = 0;
		MyPlayer.carryOverFollowers = 0;
		MyPlayer.target = null;
		if (!MyPlayer.isObserver)
		{
			MyPlayer.regionID = regionID;
		}
		DataNode world = MyPlayer.worldData;
		world.RemoveChild("pos");
		world.RemoveChild("angle");
		world.RemoveChild("side");
		if (TNManager.channelID != 10000)
		{
			MyPlayer.Sync();
			MyPlayer.Save(true);
		}
		TNManager.SetTimeout(30);
		TNManager.JoinChannel(regionID, "3. Procedural", persistent, 128, null);
		UILoadingScreen.ShowLocalized("Loading", 0f);
	}

	/// <summary>
	/// Arrival at a given spot in a persistent region. The kill count carries over, and followers
	/// are the larger of kills / 3 and the number of non-player same-faction ships whose AI targets
	/// this ship, capped at 2. For example, 4 kills and 3 chasers give max(1, 3) = 3, capped to 2.
	/// The arrival position replaces the town, then it syncs, saves and joins.
	/// </summary>
	public static void TravelTo(int regionID, Vector3 arrivingPosition, float arrivingAngle, int arrivingSide)
	{
		if (MyPlayer.myShip != null)
		{
			MyPlayer.carryOverKillPoints = MyPlayer.myShip.killCount;
			MyPlayer.carryOverFollowers = MyPlayer.carryOverKillPoints / 3 + 0;
			int chasers = 0;
			for (int i = 0; i < GameShip.list.size; i++)
			{
				GameShip gameShip = GameShip.list[i];
				if (!(gameShip.player != null) && gameShip.factionID == MyPlayer.myShip.factionID)
				{
					AIShip ai = gameShip.GetComponent<AIShip>();
					if (ai != null && ai.currentTarget == MyPlayer.myShip)
					{
						chasers++;
					}
				}
			}
			MyPlayer.carryOverFollowers = Mathf.Max(chasers, MyPlayer.carryOverFollowers);
			if (MyPlayer.carryOverFollowers > 2)
			{
				MyPlayer.carryOverFollowers = 2;
			}
		}
		else
		{
			MyPlayer.carryOverKillPoints = 0;
			MyPlayer.carryOverFollowers = 0;
		}
		MyPlayer.SetRegionProperties(regionID, GameZone.RegionType.World);
		GameZone.UpdateChannelInfo(true);
		MyPlayer.target = null;
		MyPlayer.regionID = regionID;
		DataNode world = MyPlayer.worldData;
		world.RemoveChild("town");
		world.SetChild("pos", arrivingPosition);
		world.SetChild("angle", arrivingAngle);
		world.SetChild("side", arrivingSide);
		MyPlayer.Sync();
		MyPlayer.Save(true);
		TNManager.SetTimeout(30);
		TNManager.JoinChannel(regionID, "3. Procedural", true, 128, null);
		UILoadingScreen.ShowLocalized("Loading", 0f);
	}

	/// <summary>
	/// Same keys as ClearRespawnInfo, but syncs at once instead of only raising flags.
	/// </summary>
	public static void ClearRespawnPosition()
	{
		DataNode world = MyPlayer.worldData;
		world.RemoveChild("pos");
		world.RemoveChild("angle");
		world.RemoveChild("town");
		world.RemoveChild("side");
		MyPlayer.Sync();
	}

	/// <summary>
	/// False below level 4. Otherwise true once the stored "Salvage" time, in server seconds, has
	/// passed. Assigning false sets a new deadline 600 to 899 seconds ahead, and assigning true
	/// resets it to 0.
	/// </summary>
	public static bool canDiveForItems
	{
		get
		{
			if (MyPlayer.level < 4)
			{
				return false;
			}
			return MyPlayer.Get<long>("Salvage") < TNManager.serverTime / 1000L;
		}
		set
		{
			if (!value)
			{
				MyPlayer.Set("Salvage", TNManager.serverTime / 1000L + UnityEngine.Random.Range(600, 900));
			}
			else
			{
				MyPlayer.Set("Salvage", 0);
			}
		}
	}

	public static bool Has(string key)
	{
		return MyPlayer.data.GetChild(key) != null;
	}

	/// <summary>
	/// These helpers act on top-level keys of the player data. Set and Delete mark a sync but not a
	/// save.
	/// </summary>
	public static T Get<T>(string key)
	{
		return MyPlayer.data.GetChild<T>(key);
	}

	public static T Get<T>(string key, T def)
	{
		return MyPlayer.data.GetChild<T>(key, def);
	}

	public static void Set(string key, object val)
	{
		MyPlayer.data.SetChild(key, val);
		MyPlayer.syncNeeded = true;
	}

	public static void Delete(string key)
	{
		MyPlayer.data.RemoveChild(key);
		MyPlayer.syncNeeded = true;
	}

	/// <summary>
	/// Always pushes the player data. A pending sync is turned into a pending save first, so local
	/// changes still get written later.
	/// </summary>
	public static void Sync()
	{
		if (MyPlayer.syncNeeded)
		{
			MyPlayer.saveNeeded = true;
		}
		MyPlayer.syncNeeded = false;
		TNManager.SyncPlayerData();
	}

	/// <summary>
	/// Clears the flag before delegating, so changes made during the save will raise it again.
	/// </summary>
	public static void Save(bool encoded = true)
	{
		MyPlayer.saveNeeded = false;
		GlobalManager.Save(encoded);
	}

	public static GameConfig.Reaction GetReaction(GameUnit unit)
	{
		return GameConfig.GetReaction(MyPlayer.activeFaction, unit.factionID);
	}

	/// <summary>
	/// Quality is clamped to 12..15 and needs 150 TP plus 75 per step above 12, so 15 needs 375.
	/// Self, AFK and unknown targets are refused. The per-quality cooldown is stored as an absolute
	/// server second: 900, 1800, 3600 or 7200 seconds. The item is generated at the recipient's
	/// level, and the sender id is replaced by -1 when anonymous.
	/// </summary>
	public static bool GiveAward(string targetPlayer, int quality)
	{
		quality = Mathf.Clamp(quality, 12, 15);
		if (!MyPlayer.MeetsTalentRequirement(150 + (quality - 12) * 75))
		{
			return false;
		}
		if (targetPlayer == TNManager.playerName)
		{
			return false;
		}
		long next = MyPlayer.Get<long>("award" + quality, 0L);
		long now = TNManager.serverTime / 1000L;
		if (next < now)
		{
			GamePlayer gamePlayer = GamePlayer.Find(targetPlayer);
			if (gamePlayer != null && gamePlayer.isAFK)
			{
				return false;
			}
			if (gamePlayer == GamePlayer.me)
			{
				return false;
			}
			if (gamePlayer != null)
			{
				int cooldown = 900;
				if (quality == 15)
				{
					cooldown = 7200;
				}
				else if (quality == 14)
				{
					cooldown = 3600;
				}
				else if (quality == 13)
				{
					cooldown = 1800;
				}
				MyPlayer.Set("award" + quality, now + cooldown);
				PlayerItem playerItem = GameConfig.GenerateRandomItem(gamePlayer.level, false, quality, null);
				gamePlayer.tno.Send("OnGive", gamePlayer.netPlayer, new object[]
				{
					playerItem,
					(!MyPlayer.isAnonymous) ? GamePlayer.me.netPlayer.id : (-1)
				});
				return true;
			}
			UIGameChat.AddCurrent(Localization.Format("Player not found", new object[] { targetPlayer }), Color.yellow);
		}
		else
		{
			UIGameChat.AddCurrent(Localization.Format("Please wait", new object[] { next - now }), Color.yellow);
		}
		return false;
	}

	/// <summary>
	/// Sends an item of the clamped quality to every other non-AFK player who is not observing, or
	/// who still has a ship. The cooldown (1800, 3600, 7200 or 18000 seconds) starts only if at
	/// least one player received an item.
	/// </summary>
	public static bool GiveAward(int quality)
	{
		quality = Mathf.Clamp(quality, 12, 15);
		if (!MyPlayer.MeetsTalentRequirement(150 + (quality - 12) * 75))
		{
			return false;
		}
		long next = MyPlayer.Get<long>("award" + quality, 0L);
		long now = TNManager.serverTime / 1000L;
		if (next < now)
		{
			bool given = false;
			for (int i = 0; i < GamePlayer.list.size; i++)
			{
				GamePlayer gamePlayer = GamePlayer.list[i];
				if (!(gamePlayer == GamePlayer.me) && !(gamePlayer == null) && !gamePlayer.isAFK)
				{
					if (!gamePlayer.isObserver || GameShip.Find(gamePlayer) != null)
					{
						given = true;
						PlayerItem playerItem = GameConfig.GenerateRandomItem(gamePlayer.level, false, quality, null);
						gamePlayer.tno.Send("OnGive", gamePlayer.netPlayer, new object[]
						{
							playerItem,
							(!MyPlayer.isAnonymous) ? GamePlayer.me.netPlayer.id : (-1)
						});
					}
				}
			}
			if (given)
			{
				int cooldown = 1800;
				if (quality == 15)
				{
					cooldown = 18000;
				}
				else if (quality == 14)
				{
					cooldown = 7200;
				}
				else if (quality == 13)
				{
					cooldown = 3600;
				}
				MyPlayer.Set("award" + quality, now + cooldown);
			}
		}
		else
		{
			UIGameChat.AddCurrent(Localization.Format("Please wait", new object[] { next - now }), Color.yellow);
		}
		return false;
	}

	/// <summary>
	/// Size is clamped to 0..4 and needs 150 + 75 × size TP, and faction must be a valid config
	/// index. The per-size cooldown of 300 × (size + 1) seconds starts only when a spawn position
	/// was found. The last argument to CreateRandom is half the zone challenge level, capped at 5,
	/// so challenge 7 gives 3.
	/// </summary>
	public static bool SummonShip(int size, int faction)
	{
		size = Mathf.Clamp(size, 0, 4);
		if (size == 0 && !MyPlayer.MeetsTalentRequirement(150))
		{
			return false;
		}
		if (size == 1 && !MyPlayer.MeetsTalentRequirement(225))
		{
			return false;
		}
		if (size == 2 && !MyPlayer.MeetsTalentRequirement(300))
		{
			return false;
		}
		if (size == 3 && !MyPlayer.MeetsTalentRequirement(375))
		{
			return false;
		}
		if (size == 4 && !MyPlayer.MeetsTalentRequirement(450))
		{
			return false;
		}
		if (faction < 0 || faction >= GameConfig.factions.children.size)
		{
			return false;
		}
		long next = MyPlayer.Get<long>("summon" + size, 0L);
		long now = TNManager.serverTime / 1000L;
		if (next < now)
		{
			Vector3 position;
			float angle;
			if (GameShip.GetRandomSpawnPosition(out position, out angle, true, false))
			{
				MyPlayer.Set("summon" + size, now + 300 * (size + 1));
				GameShip.CreateRandom(position, angle, faction, size, Mathf.Min(GameZone.challengeLevel / 2, 5));
			}
		}
		else
		{
			UIGameChat.AddCurrent(Localization.Format("Please wait", new object[] { next - now }), Color.yellow);
		}
		return false;
	}

	public static bool hasInventorySpace
	{
		get
		{
			return MyPlayer.countInventorySpace > 0;
		}
	}

	/// <summary>
	/// Inventory holds 25 slots. Every child with a value uses one, and the result never drops
	/// below 0.
	/// </summary>
	public static int countInventorySpace
	{
		get
		{
			int free = 25;
			DataNode inv = MyPlayer.inventory;
			if (inv != null)
			{
				for (int i = 0; i < inv.children.size; i++)
				{
					if (inv.children[i].value != null)
					{
						free--;
					}
				}
			}
			return (free >= 0) ? free : 0;
		}
	}

	/// <summary>
	/// Null counts as pickable. Shipments need an empty cargo slot among the first cargoSlots, and
	/// everything else needs free inventory space.
	/// </summary>
	public static bool CanPickup(PlayerItem item)
	{
		if (item == null)
		{
			return true;
		}
		if (item.type == "Shipment")
		{
			DataNode eq = MyPlayer.equipment;
			int slots = MyPlayer.cargoSlots;
			for (int i = 0; i < slots; i++)
			{
				item = eq.GetChild<PlayerItem>("Cargo" + i);
				if (item == null)
				{
					return true;
				}
			}
		}
		else
		{
			return MyPlayer.hasInventorySpace;
		}
		return false;
	}

	/// <summary>
	/// Places the item in the first empty vault slot among "0".."119", creating slot nodes as
	/// needed, and updates the town's vault count if the town window is visible. Returns false when
	/// all 120 slots are full.
	/// </summary>
	public static bool AddToVault(PlayerItem item)
	{
		if (item == null)
		{
			return false;
		}
		int capacity = 120;
		DataNode node = MyPlayer.vault;
		if (node != null)
		{
			for (int i = 0; i < capacity; i++)
			{
				string name = i.ToString();
				DataNode slot = node.GetChild(name, true);
				if (slot.Get<PlayerItem>() == null)
				{
					slot.value = item;
					UIItemSlot.UpdateSlot(name);
					if (UITown.isVisible)
					{
						UITown.instance.vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 1).ToString();
					}
					MyPlayer.saveNeeded = true;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Shipments go to the first empty cargo slot. Other items go to inventory slots "0".."24", and
	/// missing slot nodes are created. With ignoreDuplicates, an item with zero gold that is
	/// already owned anywhere reports success without being added. notify controls message, sound
	/// and tip, and sync controls onSync.
	/// </summary>
	public static bool AddItem(PlayerItem item, bool notify = true, bool ignoreDuplicates = false, bool sync = true)
	{
		if (item == null)
		{
			return false;
		}
		DataNode eq = MyPlayer.equipment;
		if (item.type == "Shipment")
		{
			int slots = MyPlayer.cargoSlots;
			for (int i = 0; i < slots; i++)
			{
				string name = "Cargo" + i;
				DataNode slot = eq.GetChild(name, true);
				if (!(slot.Get<PlayerItem>() != null))
				{
					slot.value = item;
					UIItemSlot.UpdateSlot(name);
					MyPlayer.saveNeeded = true;
					if (notify)
					{
						MyPlayer.ShowMessage("+" + NGUIText.EncodeColor(item.name, item.color), Color.white, 0f);
						NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
					}
					if (UITown.isVisible)
					{
						UITown.instance.vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 1).ToString();
					}
					if (sync && MyPlayer.onSync != null)
					{
						MyPlayer.onSync();
					}
					return true;
				}
			}
			return false;
		}
		int capacity = 25;
		DataNode inv = MyPlayer.inventory;
		if (inv != null)
		{
			if (ignoreDuplicates && item.gold == 0 && MyPlayer.HasItem(item.name))
			{
				return true;
			}
			for (int j = 0; j < capacity; j++)
			{
				string name = j.ToString();
				DataNode slot = inv.GetChild(name, true);
				if (!(slot.Get<PlayerItem>() != null))
				{
					slot.value = item;
					UIItemSlot.UpdateSlot(name);
					MyPlayer.saveNeeded = true;
					if (notify)
					{
						MyPlayer.ShowMessage("+" + item.name, Color.white, 0f);
						NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
						UIProTip.Show(32, null, 0);
					}
					if (UITown.isVisible)
					{
						UITown.instance.vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 1).ToString();
					}
					if (sync && MyPlayer.onSync != null)
					{
						MyPlayer.onSync();
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// "Cargo" and "Shipment" return the first occupied cargo slot. Any other type reads the slot
	/// of that name, creating it when missing.
	/// </summary>
	public static PlayerItem GetEquippedItem(string type)
	{
		if (!string.IsNullOrEmpty(type))
		{
			DataNode eq = MyPlayer.equipment;
			if (type == "Cargo" || type == "Shipment")
			{
				int slots = MyPlayer.cargoSlots;
				for (int i = 0; i < slots; i++)
				{
					PlayerItem playerItem = eq.GetChild("Cargo" + i, true).Get<PlayerItem>();
					if (playerItem != null)
					{
						return playerItem;
					}
				}
				return null;
			}
			return eq.GetChild(type, true).Get<PlayerItem>();
		}
		return null;
	}

	/// <summary>
	/// Runs EquipItem as a dry run. EquipItem hands back the item itself when it would be rejected
	/// or is already equipped, so any other result means it would fit.
	/// </summary>
	public static bool CanEquip(PlayerItem item)
	{
		return item != MyPlayer.EquipItem(item, null, false, true);
	}

	/// <summary>
	/// Equips each item without rebuilding effects or syncing each time. Displaced items go back to
	/// inventory silently. Effects are rebuilt once at the end, followed by onSync, both flags and
	/// an optional immediate Sync.
	/// </summary>
	public static void EquipItems(List<PlayerItem> items, bool sync = true)
	{
		DataNode node = MyPlayer.equipment;
		int i = 0;
		int size = items.size;
		while (i < size)
		{
			PlayerItem playerItem = MyPlayer.EquipItem(items[i], node, false, false);
			if (playerItem != null)
			{
				MyPlayer.AddItem(playerItem, false, false, false);
			}
			i++;
		}
		Effect.CreatePlayerEffects();
		if (MyPlayer.onSync != null)
		{
			MyPlayer.onSync();
		}
		MyPlayer.saveNeeded = true;
		MyPlayer.syncNeeded = true;
		if (sync)
		{
			MyPlayer.Sync();
		}
	}

	/// <summary>
	/// Takes every bundleable equipped item out of its slot, adds up their stats and wraps them in
	/// a new item. The new item is named after the highest stat, keeps the items in its quest node
	/// and lists their names line by line in info. Returns null when there was nothing to bundle.
	/// </summary>
	public static PlayerItem CreateBundle()
	{
		DataNode eq = MyPlayer.equipment;
		List<PlayerItem> items = new List<PlayerItem>();
		System.Collections.Generic.List<NamedInt> stats = new System.Collections.Generic.List<NamedInt>();
		for (int i = 0; i < eq.children.size; i++)
		{
			DataNode slot = eq.children[i];
			PlayerItem playerItem = slot.Get<PlayerItem>();
			if (playerItem != null)
			{
				if (!playerItem.canBeBundled)
				{
					continue;
				}
				playerItem.AddStats(stats, playerItem.level, -1);
				items.Add(playerItem);
				slot.value = null;
			}
		}
		if (items.size > 0 && stats.Count > 0)
		{
			string highestStat = MyPlayer.GetHighestStat(stats);
			PlayerItem bundle = new PlayerItem();
			bundle.name = Localization.Format("X Bundle", new object[]
			{
				Localization.Get(highestStat)
			});
			bundle.quest = new DataNode("Quest", items);
			StringBuilder stringBuilder = new StringBuilder();
			for (int j = 0; j < items.size; j++)
			{
				if (j != 0)
				{
					stringBuilder.Append("\n- ");
				}
				else
				{
					stringBuilder.Append("- ");
				}
				stringBuilder.Append(items[j].name);
			}
			bundle.info = stringBuilder.ToString();
			MyPlayer.syncNeeded = true;
			MyPlayer.saveNeeded = true;
			if (MyPlayer.onSync != null)
			{
				MyPlayer.onSync();
			}
			if (MyPlayer.onStatsChanged != null)
			{
				MyPlayer.onStatsChanged();
			}
			return bundle;
		}
		return null;
	}

	/// <summary>
	/// Ignores "Level". A tie keeps the first stat seen, and it returns null when only "Level" is
	/// present.
	/// </summary>
	private static string GetHighestStat(System.Collections.Generic.List<NamedInt> stats)
	{
		if (stats != null)
		{
			int best = int.MinValue;
			string result = null;
			int i = 0;
			int count = stats.Count;
			while (i < count)
			{
				NamedInt namedInt = stats[i];
				if (namedInt.name != "Level")
				{
					if (namedInt.value > best)
					{
						best = namedInt.value;
						result = namedInt.name;
					}
				}
				i++;
			}
			return result;
		}
		return null;
	}

	/// <summary>
	/// Return contract: null when the item went into an empty slot or the input was null, the
	/// previous occupant when a slot was replaced, and the item itself when rejected. An item is
	/// rejected when it has no type, fails the level check, is already equipped, or finds no free
	/// cargo, paint or dye slot. testRun performs every check but writes nothing.
	/// </summary>
	public static PlayerItem EquipItem(PlayerItem item, DataNode eq = null, bool refreshEffects = true, bool testRun = false)
	{
		if (item == null)
		{
			return null;
		}
		if (!string.IsNullOrEmpty(item.type))
		{
			if (!item.meetsLevelRequirement)
			{
				return item;
			}
			if (eq == null)
			{
				eq = MyPlayer.equipment;
			}
			if (item.type == "Cargo" || item.type == "Shipment")
			{
				int slots = MyPlayer.cargoSlots;
				for (int i = 0; i < slots; i++)
				{
					string name = "Cargo" + i;
					DataNode slot = eq.GetChild(name, true);
					PlayerItem current = slot.Get<PlayerItem>();
					if (current == null)
					{
						if (!testRun)
						{
							slot.value = item;
							UIItemSlot.UpdateSlot(name);
							MyPlayer.saveNeeded = true;
							MyPlayer.syncNeeded = true;
							if (refreshEffects)
							{
								Effect.CreatePlayerEffects();
							}
						}
						return current;
					}
				}
				return item;
			}
			if (item.type == "Paint")
			{
				Steam.UnlockAchievement("Customize", true);
				// Paint and dye each have two slots and never replace an occupied one. When both
				// are full, control falls through to the final return, which hands back the item.
				for (int j = 0; j < 2; j++)
				{
					string name = "Paint" + j;
					DataNode slot = eq.GetChild(name, true);
					PlayerItem current = slot.Get<PlayerItem>();
					if (current == null)
					{
						if (!testRun)
						{
							slot.value = item;
							UIItemSlot.UpdateSlot(name);
							MyPlayer.saveNeeded = true;
							MyPlayer.syncNeeded = true;
						}
						return current;
					}
				}
			}
			else if (item.type == "Dye")
			{
				Steam.UnlockAchievement("Customize", true);
				for (int k = 0; k < 2; k++)
				{
					string name = "Dye" + k;
					DataNode slot = eq.GetChild(name, true);
					PlayerItem current = slot.Get<PlayerItem>();
					if (current == null)
					{
						if (!testRun)
						{
							slot.value = item;
							UIItemSlot.UpdateSlot(name);
							MyPlayer.saveNeeded = true;
							MyPlayer.syncNeeded = true;
						}
						return current;
					}
				}
			}
			else
			{
				if (item.type == "Symbol")
				{
					Steam.UnlockAchievement("Customize", true);
				}
				// Any other type uses the single slot named after the type and replaces its
				// occupant, which is returned to the caller.
				DataNode slot = eq.GetChild(item.type, true);
				PlayerItem current = slot.Get<PlayerItem>();
				if (current == item)
				{
					return item;
				}
				if (!testRun)
				{
					slot.value = item;
					UIItemSlot.UpdateSlot(item.type);
					MyPlayer.saveNeeded = true;
					MyPlayer.syncNeeded = true;
					if (refreshEffects)
					{
						Effect.CreatePlayerEffects();
					}
					MyPlayer.UnlockEquipmentAchievements(item);
				}
				return current;
			}
		}
		return item;
	}

	/// <summary>
	/// Moves "Counters" to the front of the player data children, so later calls find it at index
	/// 0. With no children at all it returns 0 and creates nothing.
	/// </summary>
	public static int GetCounter(string name)
	{
		DataNode node = TNManager.playerDataNode;
		if (node.children.size == 0)
		{
			return 0;
		}
		DataNode counters = node.children[0];
		if (counters.name != "Counters")
		{
			counters = node.GetChild("Counters", true);
			node.children.Remove(counters);
			node.children.Insert(0, counters);
		}
		return counters.GetChild<int>(name);
	}

	/// <summary>
	/// Creates the counter at 0 when it is missing, so the first call returns 1. It marks a save
	/// but no sync.
	/// </summary>
	public static int IncrementCounter(string name)
	{
		DataNode counter = TNManager.playerDataNode.GetChild("Counters", true).GetChild(name, true);
		int count = counter.Get<int>() + 1;
		counter.value = count;
		MyPlayer.saveNeeded = true;
		return count;
	}

	/// <summary>
	/// Needs the own ship. Quality above 13 grants one achievement, and any hull, damage or
	/// diplomacy stat above 999 grants another.
	/// </summary>
	public static void UnlockEquipmentAchievements(PlayerItem item)
	{
		GameShip gameShip = MyPlayer.myShip;
		if (gameShip != null && item != null)
		{
			if (item.quality > 13)
			{
				Steam.UnlockAchievement("Gearing Up", true);
			}
			if (gameShip.GetStat(GameTools.statHull, true) > 999 || gameShip.GetStat(GameTools.statDamage, true) > 999 || gameShip.GetStat(GameTools.statDiplomacy, true) > 999)
			{
				Steam.UnlockAchievement("Triple Digits", true);
			}
			if (item.type == "Paint" || item.type == "Dye" || item.type == "Symbol")
			{
				Steam.UnlockAchievement("Customize", true);
			}
		}
	}

	public static bool IsUnlocked(string key)
	{
		return TNManager.playerDataNode.GetChild("Unlocks", true).GetChild<bool>(key, false);
	}

	/// <summary>
	/// Does nothing when the key is already unlocked. Otherwise it stores the unlock and counts the
	/// configured ships already unlocked. With more than one, and a key other than "Sloop", it
	/// grants "Ship Upgrade". It also grants "All Ships" when none remain locked or more than 10
	/// are unlocked, and otherwise shows progress out of 11.
	/// </summary>
	public static void Unlock(string key)
	{
		DataNode unlocks = TNManager.playerDataNode.GetChild("Unlocks", true);
		DataNode entry = unlocks.GetChild(key, true);
		if (entry.Get<bool>(false))
		{
			return;
		}
		if (key == "Sloop of War" || key == "Schooner")
		{
			UIProTip.Hide(26, true);
		}
		entry.value = true;
		MyPlayer.saveNeeded = true;
		int unlocked = 0;
		int locked = 0;
		List<DataNode> children = GameConfig.ships.children;
		int i = 0;
		int size = children.size;
		while (i < size)
		{
			DataNode shipEntry = unlocks.GetChild(children[i].name);
			if (shipEntry != null && shipEntry.Get<bool>(false))
			{
				unlocked++;
			}
			else
			{
				locked++;
			}
			i++;
		}
		if (unlocked > 1 && key != "Sloop")
		{
			Steam.UnlockAchievement("Ship Upgrade", false);
			if (locked == 0 || unlocked > 10)
			{
				Steam.UnlockAchievement("All Ships", false);
			}
			else
			{
				Steam.ShowAchievementProgress("All Ships", unlocked, 11, false);
			}
		}
		if (key == "Zeppelin")
		{
			Steam.UnlockAchievement("Ship10", false);
		}
		Steam.SyncStatsAndAchievements();
	}

	/// <summary>
	/// ChooseShip(null) picks the first configured ship. Starter resources from the faction config
	/// are then added to the current totals rather than replacing them. The defaults are gold 100
	/// (250 for Trading), wood 50 (100 for Combat), stone 25 and powder 15.
	/// </summary>
	public static void ResetShip()
	{
		if (!MyPlayer.ChooseShip(null))
		{
			return;
		}
		DataNode faction = GameConfig.GetFaction(MyPlayer.activeFaction);
		if (faction == null)
		{
			return;
		}
		string affinity = MyPlayer.affinity;
		MyPlayer.ModifyResource("gold", faction.GetChild<int>("gold", (!(affinity == "Trading")) ? 100 : 250), false);
		MyPlayer.ModifyResource("wood", faction.GetChild<int>("wood", (!(affinity == "Combat")) ? 50 : 100), false);
		MyPlayer.ModifyResource("stone", faction.GetChild<int>("stone", 25), false);
		MyPlayer.ModifyResource("powder", faction.GetChild<int>("powder", 15), false);
		MyPlayer.Sync();
	}

	/// <summary>
	/// The 5-second throttle starts before validation, so a failed choice also blocks the next
	/// attempt. A null or empty type picks the first configured ship. On success it sets the ship,
	/// respawns safely and marks a save.
	/// </summary>
	public static bool ChooseShip(string shipType)
	{
		if (MyPlayer.mNextChoice > Time.time)
		{
			return false;
		}
		MyPlayer.mNextChoice = Time.time + 5f;
		DataNode ships = GameConfig.ships;
		if (ships == null || ships.children.size == 0)
		{
			Debug.LogError("Unable to load the ships!");
			return false;
		}
		DataNode choice = (!string.IsNullOrEmpty(shipType)) ? ships.GetChild(shipType) : ships.children[0];
		if (choice == null)
		{
			Debug.LogError("Unable to choose a ship '" + shipType + "'");
			return false;
		}
		if (string.IsNullOrEmpty(shipType))
		{
			shipType = ships.children[0].name;
		}
		if (shipType == "Zeppelin")
		{
			Steam.UnlockAchievement("Ship10", true);
		}
		GamePlayer.me.SetShip(shipType);
		GamePlayer.me.SafeRespawn();
		MyPlayer.saveNeeded = true;
		return true;
	}

	/// <summary>
	/// A negative result from ModifyResource means the gold was left untouched. In that case it
	/// shows the price against current gold and plays the error sound.
	/// </summary>
	public static bool Buy(int price)
	{
		if (MyPlayer.ModifyResource("gold", -price, true) < 0)
		{
			string cost = GameTools.FormatGold(price, false, true);
			string gold = GameTools.FormatGold(MyPlayer.gp, false, true);
			UIStatusBar.Show(Localization.Format("Can't afford", new object[] { cost, gold }), 3f);
			NGUITools.PlaySound(GameAudio.instance.error);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Completes only the first component of type T on the own ship, and clears target if it
	/// pointed at that quest's unit.
	/// </summary>
	public static bool CompleteQuest<T>(bool success = true) where T : Quest
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return false;
		}
		Quest quest = myShip.GetComponent<T>();
		if (quest != null)
		{
			if (MyPlayer.target == quest.targetUnit)
			{
				MyPlayer.target = null;
			}
			quest.Complete(success);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Completes every T component whose target string matches. It returns true if at least one
	/// did.
	/// </summary>
	public static bool CompleteQuest<T>(string target, bool success = true) where T : Quest
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return false;
		}
		bool result = false;
		Quest[] components = myShip.GetComponents<T>();
		int i = 0;
		int count = components.Length;
		while (i < count)
		{
			Quest quest = components[i];
			if (quest.target == target)
			{
				if (MyPlayer.target == quest.targetUnit)
				{
					MyPlayer.target = null;
				}
				quest.Complete(success);
				result = true;
			}
			i++;
		}
		return result;
	}

	/// <summary>
	/// Every cached quest except ignore gets a chance to complete the bonus. The loop does not stop
	/// at the first success. Quests added earlier in the same frame are missed until the cache is
	/// refilled in a later frame.
	/// </summary>
	public static bool CompleteBonus(Quest.Bonus bonus, bool success = true, Quest ignore = null)
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return false;
		}
		bool result = false;
		int frameCount = Time.frameCount;
		if (MyPlayer.mCachedQuests == null || MyPlayer.mQuestFrame != frameCount)
		{
			MyPlayer.mCachedQuests = myShip.GetComponents<Quest>();
			MyPlayer.mQuestFrame = frameCount;
		}
		int i = 0;
		int count = MyPlayer.mCachedQuests.Length;
		while (i < count)
		{
			Quest quest = MyPlayer.mCachedQuests[i];
			if (!(quest == ignore) && quest.CompleteBonus(bonus, success))
			{
				result = true;
			}
			i++;
		}
		return result;
	}

	/// <summary>
	/// Same as the other overload, but also requires quest.target to match target.
	/// </summary>
	public static bool CompleteBonus(Quest.Bonus bonus, string target, bool success = true, Quest ignore = null)
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return false;
		}
		bool result = false;
		int frameCount = Time.frameCount;
		if (MyPlayer.mCachedQuests == null || MyPlayer.mQuestFrame != frameCount)
		{
			MyPlayer.mCachedQuests = myShip.GetComponents<Quest>();
			MyPlayer.mQuestFrame = frameCount;
		}
		int i = 0;
		int count = MyPlayer.mCachedQuests.Length;
		while (i < count)
		{
			Quest quest = MyPlayer.mCachedQuests[i];
			if (!(quest == ignore) && quest.target == target && quest.CompleteBonus(bonus, success))
			{
				result = true;
			}
			i++;
		}
		return result;
	}

	/// <summary>
	/// Returns the quest only when it exists and isValid; otherwise null.
	/// </summary>
	public static T GetQuest<T>() where T : Quest
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return null;
		}
		T quest = myShip.GetComponent<T>();
		return (!(quest != null) || !quest.isValid) ? null : quest;
	}

	/// <summary>
	/// First valid T component whose target matches, or null.
	/// </summary>
	public static T GetQuest<T>(string target) where T : Quest
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return null;
		}
		T[] components = myShip.GetComponents<T>();
		int i = 0;
		int count = components.Length;
		while (i < count)
		{
			T result = components[i];
			if (result != null)
			{
				if (result.isValid)
				{
					if (result.target == target)
					{
						return result;
					}
				}
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Finds the quest tied to this exact item instance by reference.
	/// </summary>
	public static Quest GetQuest(PlayerItem item)
	{
		GameUnit myShip = MyPlayer.myShip;
		if (myShip == null)
		{
			return null;
		}
		Quest[] components = myShip.GetComponents<Quest>();
		int i = 0;
		int count = components.Length;
		while (i < count)
		{
			Quest quest = components[i];
			if (quest != null)
			{
				if (quest.item == item)
				{
					return quest;
				}
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Checks in order: not in combat, a known zone id, a saved faction, and the zone's level
	/// requirement. Own presence in the zone then allows travel, and GameConfig.alwaysAtWar forbids
	/// everything else. A zone without a dominant player faction is reachable only while the
	/// current region is not a known zone. Otherwise the faction's "capAnywhere" flag decides.
	/// </summary>
	public static bool CanFastTravelTo(int regionID)
	{
		if (MyPlayer.myShip != null && MyPlayer.myShip.isInCombat)
		{
			return false;
		}
		if (regionID < 0 || regionID > 10000)
		{
			return false;
		}
		ZoneData zone = GameWorld.GetZone(regionID, false);
		if (zone == null)
		{
			return false;
		}
		int factionID = MyPlayer.savedFaction;
		if (factionID == -1)
		{
			return false;
		}
		if (!MyPlayer.MeetsLevelRequirement(zone.challengeLevel, 0))
		{
			return false;
		}
		DataNode faction = GameConfig.GetFaction(factionID);
		if (faction == null)
		{
			return false;
		}
		if (zone.factions[factionID] > 0)
		{
			return true;
		}
		if (GameConfig.alwaysAtWar)
		{
			return false;
		}
		if (zone.dominantPlayerFaction == 0)
		{
			return GameWorld.GetZone(MyPlayer.regionID, false) == null;
		}
		return faction.GetChild<bool>("capAnywhere");
	}

	/// <summary>
	/// Moves the "stamp" of every bound item that still carries the previous global stamp to the
	/// current server time, then stores that time as the new global stamp. Items stamped with any
	/// other value keep theirs.
	/// </summary>
	internal static void UpdateBoundItems()
	{
		long oldStamp = MyPlayer.Get<long>("stamp");
		long newStamp = TNManager.serverTime;
		MyPlayer.UpdateBoundItem(MyPlayer.vault, oldStamp, newStamp);
		MyPlayer.UpdateBoundItem(MyPlayer.inventory, oldStamp, newStamp);
		MyPlayer.UpdateBoundItem(MyPlayer.equipment, oldStamp, newStamp);
		MyPlayer.Set("stamp", newStamp);
	}

	/// <summary>
	/// Walks the children in reverse order. A bound item without its own stamp counts as carrying
	/// oldStamp, so it gets stamped too.
	/// </summary>
	private static void UpdateBoundItem(DataNode node, long oldStamp, long newStamp)
	{
		int i = node.children.size;
		while (i > 0)
		{
			i--;
			DataNode child = node.children[i];
			if (child.value != null)
			{
				if (child.value is PlayerItem)
				{
					PlayerItem playerItem = child.Get<PlayerItem>();
					if (playerItem != null)
					{
						if (playerItem.Get<bool>("bound"))
						{
							if (playerItem.Get<long>("stamp", oldStamp) == oldStamp)
							{
								playerItem.Set("stamp", newStamp);
							}
						}
					}
				}
			}
		}
	}

	public delegate void OnResourceChanged(string name, int val);

	/// <summary>
	/// Pairs an item with a copy of its level, so LevelUpItems can sort the candidates.
	/// </summary>
	private class ItemEntry
	{
		public PlayerItem item;

		public int level;
	}

	public delegate void VoidDelegate();
}
