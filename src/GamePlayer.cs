using UnityEngine;
using TNet;
using System.IO;
using System.Collections;

/// <summary>
/// A multiplayer-aware pirate player.
/// </summary>

public class GamePlayer : TNBehaviour
{
	/// <summary>
	/// Set in Awake for the local player and cleared in OnDestroy.
	/// </summary>
	static public GamePlayer me;
	/// <summary>
	/// Membership follows enabled state: OnEnable adds the player and OnDisable removes it.
	/// </summary>
	static public TNet.List<GamePlayer> list = new TNet.List<GamePlayer>();

					public TNet.Player netPlayer;
	[System.NonSerialized] public GameShip ship;

	// Every player gets a unique ID by which Steam knows them
	[System.NonSerialized] public string steamID;
	[System.NonSerialized] public string steamUser;
	[System.NonSerialized] public string ipAddress;
	[System.NonSerialized] public bool isVACBanned;

	// Detected ping time
	[System.NonSerialized] public int ping = -1;

	[System.NonSerialized] DataNode mShipItem;
	[System.NonSerialized] int mCargoSlots;
	[System.NonSerialized] string mPrefab;
	[System.NonSerialized] int mStartingFaction = 1; // Used by explicit PvP zones
	[System.NonSerialized] string mCountryCode;
	[System.NonSerialized] bool mAFK = false;
	[System.NonSerialized] int mCombatSeconds = 0; // Seconds of continuous combat

	[System.NonSerialized] bool hasPing = false;
	[System.NonSerialized] bool mHasShip = false;
	[System.NonSerialized] bool mRespawnStarted;
	[System.NonSerialized] bool mReadyToRespawn;
	[System.NonSerialized] bool mRespawning;

	static bool mServerSide = false;
	static OnLoadCallback mOnLoad;
	static string mPlayerFile;
	static string mVaultFile;

	public delegate void OnLoadCallback (TNet.DataNode node);

	/// <summary>
	/// Current equipped ship node.
	/// </summary>

	public DataNode shipItem
	{
		get
		{
			// This lazily resolves the ship. A legacy "Ship" item child is converted to the "ship"
			// string key, which SetShip writes back. If neither key exists, the result stays null
			// and is rechecked on each get.
			if (mShipItem == null)
			{
				string shipName = netPlayer.dataNode.GetChild<string>("ship");

				if (string.IsNullOrEmpty(shipName))
				{
					PlayerItem ship = netPlayer.dataNode.GetChild<PlayerItem>("Ship");

					if (ship != null)
					{
						shipName = ship.name;
						netPlayer.dataNode.RemoveChild("Ship");
					}
				}

				if (!string.IsNullOrEmpty(shipName)) SetShip(shipName);
			}
			return mShipItem;
		}
		set { mShipItem = value; }
	}

	/// <summary>
	/// Number of cargo spaces afforded by the ship.
	/// </summary>

	public int cargoSlots { get { return mCargoSlots; } }

	/// <summary>
	/// Prefab on which the ship item was based.
	/// </summary>

	public string shipPrefab { get { return mPrefab; } }

	/// <summary>
	/// Country code of the Steam user.
	/// </summary>

	public string countryCode { get { return mCountryCode; } }

	/// <summary>
	/// Whether this player is just an observer.
	/// </summary>

	public bool isObserver { get { return Get<bool>("observer"); } }

	/// <summary>
	/// Amount of XP held by this player. Stored under resources for backwards compatibility.
	/// </summary>

	public int xp { get { return GetResource("xp"); } }

	/// <summary>
	/// Amount of Gold held by the player.
	/// </summary>

	public int gold { get { return GetResource("gold"); } }

	/// <summary>
	/// Amount of Wood held by the player.
	/// </summary>

	public int wood { get { return GetResource("wood"); } }

	/// <summary>
	/// Amount of Stone held by the player.
	/// </summary>

	public int stone { get { return GetResource("stone"); } }

	/// <summary>
	/// Amount of Powder held by the player.
	/// </summary>

	public int powder { get { return GetResource("powder"); } }

	/// <summary>
	/// Retrieve the specified resource.
	/// </summary>

	public int GetResource (string name)
	{
		DataNode data = this.data;
		DataNode res = data.GetChild("Resources");

		// With no Resources node every resource reads 0, including a legacy root-level xp.
		if (res == null) return 0;

		DataNode dn = res.GetChild(name);

		if (dn == null)
		{
			// XP used to be stored in the root node
			if (name == "xp")
			{
				DataNode old = data.GetChild("xp");

				if (old == null) return 0;

				int xp = old.Get<int>();

				// This moves legacy root XP into Resources once, so later reads take the normal
				// path.
				res.SetChild("xp", new ObsInt(xp));
				data.RemoveChild("xp");
				return xp;
			}
			return 0;
		}
		return dn.Get<int>();
	}

	/// <summary>
	/// Sync steam data such as SteamID, user name and IP address.
	/// </summary>

	void SyncSteamData ()
	{
		steamID = Steam.steamID;
		steamUser = Steam.username;
		ipAddress = Tools.externalAddress.ToString();
		tno.Send("SetUserData", Target.OthersSaved, steamID, steamUser, ipAddress);
	}

	/// <summary>
	/// Steam user data.
	/// </summary>

	[RFC] void SetUserData (string a, string b, string c)
	{
		steamID = a;
		steamUser = b;
		ipAddress = c;
	}

	/// <summary>
	/// Whether the player is banned by VAC.
	/// </summary>

	[RFC] void SetVAC (bool val) { isVACBanned = val; }

	/// <summary>
	/// Choose a ship.
	/// </summary>

	public void SetShip (string shipType)
	{
		DataNode node = GameConfig.GetShipData(shipType);

		if (node == null)
		{
			Debug.LogError("Unable to choose ship " + shipType);
			return;
		}

		mShipItem = node.Clone();
		// Ships without a "cargo" entry get 2 cargo slots.
		mCargoSlots = node.GetChild<int>("cargo", 2);
		mPrefab = node.name;
		netPlayer.dataNode.SetChild("ship", shipType);
	}

	/// <summary>
	/// Helper function to determine whether the player is me.
	/// </summary>

	public bool isMe { get { return netPlayer == TNManager.player; } }

	/// <summary>
	/// Player-specific data node.
	/// </summary>

	public DataNode data { get { return (netPlayer != null) ? netPlayer.dataNode : null; } }

	/// <summary>
	/// World-specific data node.
	/// </summary>

	public DataNode worldData
	{
		get
		{
			DataNode temp = data;
			DataNode worlds = temp.GetChild("Worlds", false);

			if (worlds != null)
				return worlds.GetChild(GameWorld.seed.ToString(), true);

			// Only the local player migrates the legacy layout into "Worlds". Other players' data
			// is read in whatever layout it arrived in.
			if (me == this)
			{
				worlds = temp.AddChild("Worlds");

				int i = 0;

				// \/ Necessary for backwards compatibility with pre-1.120
				while (i < temp.children.size)
				{
					DataNode child = temp.children[i];

					if (child.name.StartsWith("World "))
					{
						temp.children.RemoveAt(i);
						worlds.children.Add(child);
						// This strips the 6-character "World " prefix, so "World 1234" becomes
						// "1234" and matches the seed lookup below.
						child.name = child.name.Substring(6);
					}
					else ++i;
				}

				return worlds.GetChild(GameWorld.seed.ToString(), true);
			}
			// Legacy fallback for remote players whose data has no "Worlds" node.
			return temp.GetChild("World " + GameWorld.seed, true);
		}
	}

	/// <summary>
	/// If set, indicates where the player's ship will respawn.
	/// </summary>

	public GameTown respawnTown
	{
		get
		{
			string playerTown = worldData.GetChild<string>("town", null);
			return string.IsNullOrEmpty(playerTown) ? null : GameTown.Find(playerTown);
		}
	}

	/// <summary>
	/// Position at which the player's ship will respawn.
	/// </summary>

	public Vector3 respawnPos
	{
		get
		{
			GameTown town = respawnTown;
			if (town != null) return town.respawnPos;
			return worldData.GetChild<Vector3>("pos", Vector3.zero);
		}
	}

	/// <summary>
	/// Angle at which the player's ship will respawn.
	/// </summary>

	public float respawnAngle
	{
		get
		{
			GameTown town = respawnTown;
			if (town != null) return town.respawnAngle;
			return worldData.GetChild<float>("angle", 0f);
		}
	}

	/// <summary>
	/// If the player spawns near sand, what side will the player's ship spawn on.
	/// </summary>

	public int respawnSide { get { return worldData.GetChild<int>("side", -1); } }

	/// <summary>
	/// Current effective faction. May be temporarily different from the player's "true" faction.
	/// </summary>

	public int activeFaction
	{
		get { return (ship != null) ? ship.factionID : factionID; }
	}

	/// <summary>
	/// Player's faction.
	/// </summary>

	public int factionID
	{
		get
		{
			// PvP zones ignore the saved faction and use the one assigned by GetUnderdogFaction in
			// Start.
			if (GameZone.regionType == GameZone.RegionType.Duel ||
				GameZone.regionType == GameZone.RegionType.Battle ||
				GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive) return mStartingFaction;
			// A missing faction reads -1 when connected and 2 when offline.
			return worldData.GetChild<int>("faction", (TNManager.isConnected) ? -1 : 2);
		}
	}

	/// <summary>
	/// Starting faction is used by PvP zones that force players to be on a faction that's not their own.
	/// </summary>

	public int startingFaction { get { return mStartingFaction; } set { mStartingFaction = value; } }

	/// <summary>
	/// Player's name.
	/// </summary>

	public string name { get { return netPlayer.name; } }

	/// <summary>
	/// Talent points are derived from XP and capped at 750.
	/// </summary>

	public int talentPoints
	{
		get
		{
			int points;
			int remainder;
			int nextLevel;
			GameConfig.GetPointsFromXP(xp, out points, out remainder, out nextLevel);
			return Mathf.Min(750, points);
		}
	}

	/// <summary>
	/// Uncapped talent points count what your actual talent points would be if there wasn't an artificial cap of 750.
	/// Used for display on the player's ship.
	/// </summary>

	internal int uncappedTalentPoints
	{
		get
		{
			int points;
			int remainder;
			int nextLevel;
			GameConfig.GetPointsFromXP(xp, out points, out remainder, out nextLevel);
			return points;
		}
	}

	/// <summary>
	/// Player level is derived from talent points. Talent points are derived from XP.
	/// </summary>

	public int level { get { return GameTools.TalentPointsToLevel(talentPoints); } }

	/// <summary>
	/// Whether this player is anonymous.
	/// </summary>

	public bool isAnonymous { get { return Get<bool>("anon"); } }

	/// <summary>
	/// Whether this player is considered AFK.
	/// </summary>

	public bool isAFK
	{
		get { return mAFK; }
		set
		{
			// While joining a channel the change is not stored. Update reassigns every frame, so
			// it is applied once joining ends.
			if (mAFK != value && !TNManager.isJoiningChannel)
			{
				mAFK = value;
				tno.Send("SetAFK", Target.AllSaved, value);
			}
		}
	}

	/// <summary>
	/// Informs everyone that this player is AFK.
	/// </summary>
	
	[RFC] protected void SetAFK (bool val)
	{
		mAFK = val;
		if (!isObserver && !isAnonymous)
		UIGameChat.AddMisc(Localization.Format(val ? "AFK On" : "AFK Off", netPlayer.name), Color.gray);
	}

	/// <summary>
	/// Player's specialization.
	/// </summary>

	public int specialization { get { return (talentPoints > 25) ? Get<int>("spec") : -1; } }

	/// <summary>
	/// Get the value of the specified key in the player node.
	/// </summary>

	public T Get<T> (string key) { return netPlayer.dataNode.GetChild<T>(key); }

	/// <summary>
	/// Get the value of the specified key in the player node, using the specified default in its absence.
	/// </summary>

	public T Get<T> (string key, T def) { return netPlayer.dataNode.GetChild<T>(key, def); }

	/// <summary>
	/// Get an option by its name.
	/// </summary>

	public bool GetOption (string name, bool defaultValue = false)
	{
		DataNode optionNode = netPlayer.dataNode.GetChild("Options");
		return (optionNode != null) ? optionNode.GetChild<bool>(name, defaultValue) : false;
	}

	/// <summary>
	/// Player's inventory as seen in the database.
	/// </summary>

	public DataNode inventory { get { return netPlayer.dataNode.GetChild("Inventory", true); } }

	/// <summary>
	/// Player's equipped items.
	/// </summary>

	public DataNode equipment { get { return netPlayer.dataNode.GetChild("Equipment", true); } }

	/// <summary>
	/// Whether this player has an open inventory slot.
	/// </summary>

	public bool hasInventorySpace
	{
		get
		{
			DataNode inv = inventory;

			// The inventory has 25 slots keyed "0" to "24". A slot is free if it is missing or has
			// a null value.
			for (int i = 0; i < 25; ++i)
			{
				string key = i.ToString();
				DataNode child = inv.GetChild(key);
				if (child == null || child.value == null) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Name as far as the others see it.
	/// </summary>

	public string adversaryName
	{
		get
		{
			RandomGenerator rg = new RandomGenerator();
			// Seeding from the name's hash gives the same adversary name on every call.
			// GameUnit.Find in AdversaryCheck relies on this.
			rg.SetSeed((uint)name.GetHashCode());
			string n = GameConfig.GenerateRandomName(rg);

			// Challenge level below 13 uses the "Captain X" title, and 13 or higher uses "Pirate
			// Lord".
			if (GameZone.challengeLevel < 13)
				n = Localization.Format("Captain X", n);
			else n = Localization.Format("Pirate Lord", n);
			return n;
		}
	}

	/// <summary>
	/// Count non-observer players.
	/// </summary>

	static public int CountNonObservers ()
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p && !p.isObserver) ++count;
		}
		return count;
	}

	/// <summary>
	/// Check whether the player has a specific resource.
	/// </summary>

	public bool HasResource (string name, int amount)
	{
		DataNode node = data.GetChild("Resources");
		if (node == null) return false;
		return node.GetChild<int>(name) >= amount;
	}

	/// <summary>
	/// Award XP to the specified player.
	/// </summary>

	public void AwardXP (float xp)
	{
		// XP is credited only on the owner's side. Elsewhere it is forwarded to the owning player.
		if (tno.isMine) { OnXP(xp); }
		else tno.Send("OnXP", netPlayer, xp);
	}

	/// <summary>
	/// Award XP to the specified player.
	/// </summary>

	public void AwardXP (float xp, string type)
	{
		DataNode fd = GameConfig.GetFaction(factionID);
		// A matching faction affinity scales XP by 1.15 for "Combat" and by 1.20 for any other
		// type. For example, 100 combat XP becomes 115.
		if (fd != null && fd.GetChild<string>("affinity") == type) xp *= (type == "Combat") ? 1.15f : 1.20f;

		if (tno.isMine) { OnXP(xp); }
		else tno.Send("OnXP", netPlayer, xp);
	}

	/// <summary>
	/// Another player shared XP with us.
	/// </summary>

	[RFC] protected void OnXP (float xp)
	{
		// MyPlayer always holds the local player's data, so this must only run on the owner.
		if (isMe) MyPlayer.AwardXP(xp);
		else Debug.LogError("OnXP called on the wrong player!");
	}

	void Awake ()
	{
		netPlayer = TNManager.GetPlayer(TNManager.objectOwnerID);

		if (netPlayer == null)
		{
			Debug.LogError("Null player? My ID: " + TNManager.playerID, this);
			return;
		}

		if (TNManager.player == netPlayer)
		{
			me = this;

			RandomGenerator rg = GameConfig.random;
			// Random offsets stagger the timers between players. The first sync fires at 5–10 s
			// and the first save at 10–15 s, so the first sync never comes later than the first
			// save.
			InvokeRepeating("PeriodicSync", rg.Range(5f, 10f), 5f);
			InvokeRepeating("PeriodicSave", 5f + rg.Range(5f, 10f), 5f);
			InvokeRepeating("PeriodicStatUpdate", rg.Range(1f, 5f), 5f);
			InvokeRepeating("RecordCombatTime", rg.Range(0f, 1f), 1f);
		}

		// base.name renames the GameObject. The name property of this class returns the network
		// player's name.
		base.name = "Player: " + netPlayer.name;
		// This subscription is paired with the unsubscribe in OnDestroy.
		TNManager.onPlayerSync += SyncPlayer;
	}

	/// <summary>
	/// Whether this player is of such level that he should have an IWIN skill.
	/// </summary>

	public bool shouldHaveIWIN
	{
		get { return mCombatSeconds > 600; }
		// Only false has an effect: it restarts the combat streak at zero. Assigning true is
		// ignored.
		set { if (value == false) mCombatSeconds = 0; }
	}

	void RecordCombatTime ()
	{
		if (ship != null && ship.isInCombat)
		{
			// This fires exactly once per combat streak, at the 600th second. The counter keeps
			// counting afterwards, and shouldHaveIWIN becomes true from second 601.
			if (++mCombatSeconds == 600)
			{
				if (ship.hudText != null)
					ship.hudText.AddLocalized("IWIN ready", Color.yellow, 3f);

				ship.gameObject.AddComponent<SkillIWIN>();
				if (MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
			}
		}
	}

	/// <summary>
	/// Periodic save event, only executed on the player's own account. Other players should get their save packet.
	/// </summary>

	void PeriodicSave ()
	{
		if (MyPlayer.saveNeeded)
		{
			// Players in combat can't save
			if (MyPlayer.myShip == null  || !MyPlayer.myShip.isInCombat) MyPlayer.Save(false);
		}
	}

	/// <summary>
	/// Server needs to know stats of the player. So does everyone else.
	/// </summary>

	void PeriodicSync ()
	{
		// If the player's save data has changed, send an update packet
		if (MyPlayer.syncNeeded) MyPlayer.Sync();
	}

	void SyncPlayer (TNet.Player p)
	{
		bool updateSkills = false;

		if (p == netPlayer && ship != null)
		{
			ship.UpdateCustomColors();
			updateSkills = AttachScripts();
			ship.UpdateStatsAndTalents();
		}

		if (p == TNManager.player)
		{
			MyPlayer.CacheRep();
			if (MyPlayer.onSync != null) MyPlayer.onSync();
			if (MyPlayer.onStatsChanged != null) MyPlayer.onStatsChanged();
			// Skill listeners are notified only for changes to the local player's own ship.
			if (ship != null && ship == MyPlayer.myShip && updateSkills && MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	void OnDisable () { list.Remove(this); }

	void OnDestroy ()
	{
		TNManager.onPlayerSync -= SyncPlayer;
		if (me == this) me = null;
	}

	/// <summary>
	/// Inform the whole server this player's in violation.
	/// </summary>

	internal void IncreaseInfraction (string reason, bool isSerious = false, bool canBan = false)
	{
		Steam.IncrementStat("in2", true);
		int strike = Steam.GetInt("in2", 0);
		if (!reason.Contains("HP")) UIGameChat.AddCurrent("Don't use cheats or cheated characters in multiplayer or you will be banned. Strike " + strike + ".", Color.red);

		int g = gold;
		int tp = talentPoints;
		int kills = MyPlayer.recordedKills;
		int quests = MyPlayer.recordedQuests;
		int trades = MyPlayer.recordedTrades;

		GameConfig.instance.tno.Send("CW", Target.Admin, TNManager.playerName, reason, gold, talentPoints,
			MyPlayer.recordedKills, MyPlayer.recordedQuests, MyPlayer.recordedTrades, strike, Steam.steamID,
			SystemInfo.deviceUniqueIdentifier);
		TNManager.Log("Infraction #" + strike + " (" + reason + ") by " + TNManager.playerName + " : " + g.ToString("N0") + ", TP: " + tp + ", Kills: " + kills + ", Quests: " + quests + ", Trades: " + trades);

		// A ban is requested only when canBan is set, from the third strike on.
		if (canBan && strike > 2)
		{
			MyPlayer.Set("in2", strike);
			BinaryWriter writer = TNManager.BeginSend(Packet.RequestBan);
			writer.Write(Steam.steamID);
			TNManager.EndSend();
		}
	}

	/// <summary>
	/// Count the number of players on each team.
	/// </summary>

	static public TNet.List<int> CountFactions (bool ignorePirates = false)
	{
		TNet.List<int> list = new TNet.List<int>();

		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer p = GamePlayer.list[i];
			int factionID = p.factionID;

			// Negative factions are skipped. The list grows up to the highest faction seen, so
			// factions 0 and 3 give [1, 0, 0, 1].
			if (factionID < 0 || (ignorePirates && factionID == 0)) continue;

			while (list.size <= factionID) list.Add(0);
			++list[factionID];
		}
		return list;
	}

	/// <summary>
	/// Count the number of players with the specified factions.
	/// </summary>

	static public TNet.List<int> Count (TNet.List<int> filter)
	{
		TNet.List<int> list = new TNet.List<int>();
		while (list.size <= filter.size) list.Add(0);

		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer p = GamePlayer.list[i];
			if (p.isObserver) continue;
			int factionID = p.factionID;

			int index = filter.IndexOf(factionID);
			if (index != -1) ++list[index];
		}
		return list;
	}

	/// <summary>
	/// Find the faction with the lowest player count.
	/// </summary>

	static public int GetUnderdogFaction (TNet.List<int> factions = null)
	{
		if (factions == null) factions = GameTown.GetFactions(true);
		TNet.List<int> counts = Count(factions);

		// Ties go to the earliest faction in the list. An empty list yields faction 0.
		int min = int.MaxValue;
		int faction = 0;

		for (int i = 0; i < factions.size; ++i)
		{
			if (counts[i] < min)
			{
				faction = factions[i];
				min = counts[i];
			}
		}
		return faction;
	}

	IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel || UILoadingScreen.isVisible) yield return null;

		if (tno.isMine)
		{
			// Remember current faction
			int fid = factionID;
			DataNode unlocks = TNManager.playerDataNode.GetChild("Unlocks", true);

			// The achievement needs more than 21 unlock entries.
			if (unlocks.children.size > 21)
				Steam.UnlockAchievement("All Ships", false);

			// Make sure ship names are current
			for (int i = 0; i < unlocks.children.size; ++i)
			{
				DataNode child = unlocks.children[i];
				// Legacy "ShipN" unlock keys are renamed to ship names.
				if (child.name == "Ship0") child.name = "Sloop";
				else if (child.name == "Ship1") child.name = "Sloop of War";
				else if (child.name == "Ship2") child.name = "Schooner";
				else if (child.name == "Ship3") child.name = "Brigantine";
				else if (child.name == "Ship4") child.name = "Royal Brigantine";
				else if (child.name == "Ship5") child.name = "Brig of War";
				else if (child.name == "Ship6") child.name = "Galleon";
				else if (child.name == "Ship7") child.name = "Frigate";
				else if (child.name == "Ship8") child.name = "Ship of the Line";
				else if (child.name == "Ship9") child.name = "Corvette";
				else if (child.name == "Ship10") child.name = "Zeppelin";
				else if (child.name == "Ship11") child.name = "Turtle Ship";
				else if (child.name == "Ship12") child.name = "Viking Ship";
			}

			// Backwards compatibility
			unlocks.AddMissingChild("Sloop Blueprints", true);
			unlocks.AddMissingChild("Sloop of War Blueprints", true);
			unlocks.AddMissingChild("Schooner Blueprints", true);
			unlocks.AddMissingChild("Brigantine Blueprints", true);
			unlocks.AddMissingChild("Sloop", true);

			// Prior to this though sloops may have ended up without pirate affiliation.
			// Ensure that all factions are fully up to date.
			if (fid != 0)
			{
				DataNode factions = MyPlayer.worldData.GetChild("Factions", true);
				// The Factions array always includes 0 alongside the player's own faction. Pirates
				// (0) with no list, or only [0], get [0, 1].
				int[] list = factions.Get<int[]>();

				if (list == null)
				{
					MyPlayer.worldData.SetChild("Factions", new int[] { 0, fid });
					MyPlayer.saveNeeded = true;
				}
			}
			else
			{
				DataNode factions = MyPlayer.worldData.GetChild("Factions", true);
				int[] list = factions.Get<int[]>();

				if (list == null || (list.Length == 1 && list[0] == 0))
				{
					MyPlayer.worldData.SetChild("Factions", new int[] { 0, 1 });
					MyPlayer.saveNeeded = true;
				}
			}

			// Server doesn't check these things
			if (!TNServerInstance.isActive)
			{
				// Check for cheated players
				bool infracted = false;
				// The uncapped value is used here, so XP beyond the 750 display cap is still
				// detected.
				int tp = uncappedTalentPoints;

				if (gold > 1000000000)
				{
					IncreaseInfraction("excess gold");
					MyPlayer.gp = 0;
					MyPlayer.SetResource("wood", 0);
					MyPlayer.SetResource("stone", 0);
					MyPlayer.SetResource("powder", 0);
					infracted = true;
				}

				if (tp > 750)
				{
					IncreaseInfraction("excess XP");
					MyPlayer.xp = 0;
					infracted = true;
				}

				// Sync up the player so that all is uploaded properly in case of a terminating infraction
				if (infracted)
				{
					MyPlayer.Sync();
					MyPlayer.Save(true);
				}
			}

			// Share our Steam ID with the others
			SyncSteamData();

			if (GameZone.regionType == GameZone.RegionType.Duel)
			{
				TNet.List<int> eligible = new TNet.List<int>();

				// Everyone except pirates
				for (int i = 1; i < GameConfig.factions.children.size; ++i)
					eligible.Add(i);

				// Find the faction with fewest number of players
				mStartingFaction = GetUnderdogFaction(eligible);
				tno.Send("SetStartingFaction", Target.OthersSaved, mStartingFaction);
			}
			else if (GameZone.regionType == GameZone.RegionType.Battle ||
				GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive)
			{
				// Find the faction with fewest number of players
				mStartingFaction = GetUnderdogFaction();
				tno.Send("SetStartingFaction", Target.OthersSaved, mStartingFaction);

				if (TNManager.isHosting && !GameZone.isContested)
					GameZone.BeginContest();
			}

			if (GameZone.regionType != GameZone.RegionType.World && !MyPlayer.isObserver)
				if (!TNServerInstance.isActive || TNServerInstance.playerCount > 1)
					UIGameChat.AddCurrent(Localization.Get("Instance Help"), Color.yellow);

			// Cache reputation for quick lookup
			MyPlayer.CacheRep();

			// Just in case we have an old player who never had this set, set it now
			if (shipItem == null) MyPlayer.ResetShip();

			// There rarely is a need to update the ping often
			RandomGenerator rg = GameConfig.random;
			InvokeRepeating("PeriodicPingUpdate", rg.Range(0f, 10f), 10f);

			// Wait until we leave the level before allowing the player to start spawning
			while (UILoadingScreen.isVisible) yield return null;

			InvokeRepeating("RespawnCheck", rg.Range(0f, 0.25f), 0.25f);

			int lvl = GameZone.challengeLevel;

			if (GameZone.regionType == GameZone.RegionType.World)
			{
				if (lvl == 0 && !MyPlayer.Get<bool>("tutorial0"))
					StartCoroutine("FlipTown");

				int tut = MyPlayer.Get<int>("tutorial1");
				if (tut == 0) StartCoroutine("InstanceOffer");

				// The adversary timer runs only in the World region above challenge level 2, every
				// 30 s.
				if (lvl > 2) InvokeRepeating("AdversaryCheck", 30f, 30f);
			}
		}
	}

	/// <summary>
	/// Starting faction must be different from the default faction because it has a special meaning in PvP. Use this function to set it.
	/// </summary>

	[RFC] void SetStartingFaction (int val) { mStartingFaction = val; }

	/// <summary>
	/// Find the pirate town, if any.
	/// </summary>

	static GameTown FindPirateTown ()
	{
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown ti = GameTown.list[i];
			if (ti.factionID == 0) return ti;
		}
		return null;
	}

	/// <summary>
	/// Coroutine that determines the tutorial town by special-casing it to pirate AI for a little while.
	/// </summary>

	IEnumerator FlipTown ()
	{
		GameTown town = FindPirateTown();

		// If no pirate town exists at start, the first retry happens only after 600 s.
		if (town == null) yield return new WaitForSeconds(600f);

		while (town == null || !MyPlayer.myShip)
		{
			// Every so often check to see if we can pick another town that won't be visible by the player
			yield return new WaitForSeconds(10f);

			if (!MyPlayer.myShip) continue;

			town = FindPirateTown();
			if (town != null) break;

			TNet.List<GameTown> towns = new TNet.List<GameTown>();

			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown t = GameTown.list[i];
				// Towns near the player are skipped, so the conversion happens out of the player's
				// sight.
				if (t == null || t.isPlayerClose) continue;
				towns.Add(t);
			}

			if (towns.size == 0) continue;

			float farthestDist = 0f;
			GameTown farthest = null;
			Vector3 pos = MyPlayer.myShip.position;

			for (int i = 0; i < towns.size; ++i)
			{
				// Squared distances are enough to find the farthest town and avoid square roots.
				float dist = (pos - towns[i].dockPos).sqrMagnitude;

				if (dist > farthestDist)
				{
					farthestDist = dist;
					farthest = towns[i];
				}
			}

			if (!farthest) continue;

			farthest.ChangeFaction(0);
			town = farthest;

			TNet.List<GameUnit> sight = farthest.sightRangeList;

			for (int i = 0; i < sight.size; ++i)
			{
				// Buildings in the town's sight range switch to pirates along with the town.
				GameUnit unit = sight[i];
				if (unit is GameBuilding) unit.ChangeFaction(0);
			}

			GameZone.UpdateChannelInfo(false);
			break;
		}

		if (MyPlayer.myShip != null)
		{
			QuestTutorial0 quest = NGUITools.AddMissingComponent<QuestTutorial0>(MyPlayer.myShip.gameObject);

			if (quest != null)
				quest.targetUnit = town;

			if (UIQuestLog.instance != null)
				UIQuestLog.instance.Refresh();
		}
	}

	IEnumerator InstanceOffer ()
	{
		// Wait between 2 and 3 minutes
		yield return new WaitForSeconds(UnityEngine.Random.Range(120f, 180f));

		// If not in combat, wait for the first event to happen
		while (GameZone.isInCombat || !MyPlayer.Get<bool>("tutorial0"))
			yield return new WaitForSeconds(UnityEngine.Random.Range(60f, 120f));

		while (MyPlayer.myShip == null || MyPlayer.myShip.isInCombat)
			yield return new WaitForSeconds(5f);

		NGUITools.AddMissingComponent<QuestTutorial1>(MyPlayer.myShip.gameObject);

		if (UIQuestLog.instance != null)
			UIQuestLog.instance.Refresh();
	}

	/// <summary>
	/// Spawn the adversary, a named enemy captain that appears every so often.
	/// </summary>

	void AdversaryCheck ()
	{
		float time = data.GetChild<float>("adversary");
		if (!tno.isMine) { return; }
		if (factionID == 0) return;
		if (!GameZone.piratesDefeated) return;
		if (!MyPlayer.myShip) return;
		// The stored value is seconds remaining. Each 30 s call subtracts 30.
		time -= 30f;

		if (time < 0f)
		{
			string n = adversaryName;

			// If a unit with this name already exists, the timer stays negative and the spawn is
			// retried on the next call.
			if (GameUnit.Find(n) == null)
			{
				Vector3 pos;
				float angle;

				if (GameShip.GetRandomSpawnPosition(out pos, out angle, true, false))
				{
					float hp = GameConfig.Get<float>("captainHP", 4f);
					float dps = GameConfig.Get<float>("captainDPS", 1.25f);
					int level = GameZone.challengeLevel;

					// Adversary scaling by challenge level: below 4 gives 0.25× hp and 0.7× dps,
					// 4–7 gives 0.5× hp, 8–12 and 19–25 use the base values, 13–18 gives 2× hp and
					// 1.5× dps, and above 25 gives 4× hp and 3× dps. With the default hp of 4,
					// level 30 yields 16.
					if (level < 4)
					{
						hp *= 0.25f;
						dps *= 0.7f;
					}
					else if (level < 8)
					{
						hp *= 0.5f;
					}
					else if (level >= 13)
					{
						if (level < 19)
						{
							hp *= 2f;
							dps *= 1.5f;
						}
						else if (level > 25)
						{
							hp *= 4f;
							dps *= 3f;
						}
					}

					UIGameChat.AddCurrent(Localization.Get("Adversary notice"), new Color(1f, 0.3f, 0f));
					// The owner ID is passed negated.
					GameShip.CreateRandom(n, pos, angle, 0, 0, hp, dps, -TNManager.playerID);
				}

				// Next instance will happen in 1.5 - 2.5 hours
				time = UnityEngine.Random.Range(1.5f, 2.5f) * 3600f;
				data.SetChild("adversary", time);
				MyPlayer.saveNeeded = true;
			}
		}
		else data.SetChild("adversary", time);
	}

	/// <summary>
	/// Rename one's player file.
	/// </summary>

	[RFC] protected void RenameSelf (string newName)
	{
		if (!IsValidFileName(newName)) return;

		// The file under the old name is deleted first. The Save below then writes the data under
		// the new path.
		TNet.Tools.DeleteFile(mPlayerFile);
		Steam.DeleteFile(mPlayerFile);

		// The path is rewritten by replacing the old name inside it, so this must run before
		// TNManager.playerName is changed.
		mPlayerFile = mPlayerFile.Replace(TNManager.playerName, newName);
		TNManager.playerName = newName;

		PlayerPrefs.SetString("Username", newName);

		if (MyPlayer.ship != null)
		{
			MyPlayer.ship.Rename(newName);
		}
		MyPlayer.saveNeeded = true;
		MyPlayer.Save(false);
	}

	/// <summary>
	/// Whether the specified name can be used as a single file name component.
	/// </summary>

	static bool IsValidFileName (string fileName)
	{
		if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..") return false;
		if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) return false;
		return fileName.IndexOf('/') == -1 && fileName.IndexOf('\\') == -1;
	}

	/// <summary>
	/// Whether this player has the specified item.
	/// </summary>

	public bool HasItem (string itemName)
	{
		DataNode node;

		for (int i = 0; i < inventory.children.size; ++i)
		{
			DataNode child = inventory.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null) continue;
			if (item.name == itemName) return true;
		}

		node = equipment;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null) continue;
			if (item.name == itemName) return true;
		}

		if (MyPlayer.vault != null && MyPlayer.vault.children != null)
		{
			for (int i = 0; i < MyPlayer.vault.children.size; ++i)
			{
				DataNode child = MyPlayer.vault.children[i];
				if (child == null) continue;
				PlayerItem item = child.Get<PlayerItem>();
				if (item == null) continue;
				if (item.name == itemName) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether this player is using the specified quest item.
	/// </summary>

	public bool HasItemQuest (string questName)
	{
		DataNode node;

		for (int i = 0; i < inventory.children.size; ++i)
		{
			DataNode child = inventory.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null || item.quest == null) continue;
			if (item.quest.Get<string>() == questName) return true;
		}

		node = equipment;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null || item.quest == null) continue;
			if (item.quest.Get<string>() == questName) return true;
		}
		return false;
	}

	/// <summary>
	/// Update the detected ping every so often.
	/// </summary>

	void PeriodicPingUpdate ()
	{
		ping = TNManager.ping;
		// A zero ping before any real measurement is not broadcast. Once a non-zero value has been
		// seen, later zeros are sent like any other value.
		if (ping == 0 && !hasPing) return;
		hasPing = true;

		tno.Send("OnSetPing", Target.OthersSaved, ping);

		if (TNManager.isHosting)
		{
			// The lowest ping becomes the new host
			int minPing = ping;
			GamePlayer newHost = null;

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer p = GamePlayer.list[i];
				// Players whose ping is unknown (-1) or zero are never host candidates, and
				// neither are observers.
				if (p == this || p == null || p.ping < 1) continue;
				if (p.isObserver) continue;

				if (p.ping < minPing)
				{
					minPing = p.ping;
					newHost = p;
				}
			}

			// Hysteresis: the host is handed over only if the other player's ping is below 80% of
			// ours. With our ping at 100, a player at 79 wins (98.75 < 100) but one at 80 does not
			// (100 is not below 100).
			if (newHost != null && newHost != this && (newHost.ping * 1.25f) < ping)
			{
				TNManager.SetHost(newHost.netPlayer);
			}
		}
	}

	/// <summary>
	/// Update the detected ping value.
	/// </summary>

	[RFC] protected void OnSetPing (int val) { ping = val; }

	void Update ()
	{
		if (me == this)
		{
			isAFK = Drararix.InputManager.isIdle;
		}
	}

	/// <summary>
	/// Check if the player should respawn.
	/// </summary>

	void RespawnCheck ()
	{
		// Timeline after the ship is lost: 14 s until ready to respawn, then 10 s more before
		// mRespawnStarted clears. The very first spawn waits only for GameZone.isReady, with no
		// delay.
		if (tno.isMine && !mRespawnStarted && !isReadyToRespawn)
		{
			if (ship == null)
			{
				if (mHasShip)
				{
					mHasShip = false;
					mRespawnStarted = true;
					Invoke("RespawnStarted", 14f);
				}
				else if (GameZone.isReady)
				{
					mRespawnStarted = true;
					Invoke("RespawnStarted", 0f);
				}
			}
			else
			{
				mHasShip = true;
			}
		}
		else if (ship != null) mHasShip = true;
	}

	void RespawnStarted ()
	{
		isReadyToRespawn = true;
		Invoke("RespawnEnded", 10f);
	}

	void RespawnEnded () { mRespawnStarted = false; }

	/// <summary>
	/// Whether the player is ready to respawn (implying the player is not in an active ship right now).
	/// </summary>

	public bool isReadyToRespawn
	{
		// This reads false while a ship exists or a respawn request is in flight, even if the
		// ready flag was set.
		get { return mReadyToRespawn && !mRespawning && ship == null; }
		set
		{
			mReadyToRespawn = value;
			if (!tno.isMine) return;

			// Anonymous players broadcast "??" instead of their Steam country code.
			mCountryCode = MyPlayer.isAnonymous ? "??" : Steam.countryCode;
			tno.Send("ReadyToRespawn", Target.OthersSaved, mReadyToRespawn, mCountryCode);
		}
	}

	public void SetShip (GameShip ship)
	{
		this.ship = ship;
		mRespawning = false;
	}

	/// <summary>
	/// A respawn towns list was sent over by the player. Find the closest one.
	/// </summary>

	[RFC] protected void ReadyToRespawn (bool val, string country)
	{
		mReadyToRespawn = val;
		if (!string.IsNullOrEmpty(country)) mCountryCode = country;
	}

	static GameTown FindClosest (TNet.List<GameTown> towns, Vector3 pos)
	{
		GameTown town = null;
		float minDist = float.MaxValue;

		for (int i = 0; i < towns.size; ++i)
		{
			GameTown gt = towns[i];
			float dist = (pos - gt.respawnPos).sqrMagnitude;

			if (dist < minDist)
			{
				minDist = dist;
				town = gt;
			}
		}
		return town;
	}

	/// <summary>
	/// Respawn the player at a specific point.
	/// </summary>
	/// 
	public void ChooseRespawn (Vector3 pos, float angle)
	{
		if (tno.isMine)
		{
			Respawn(-1, pos, angle, true);
		}
		else
		{
			// This is set before sending, so repeated ChooseRespawn calls return early until
			// SetShip(GameShip) clears it.
			mRespawning = true;
			Player p = TNManager.GetPlayer(tno.ownerID);
			tno.Send("Respawn", p, -1, pos, angle, true);
		}
	}

	/// <summary>
	/// Respawn the player at the closest town from the array.
	/// </summary>

	public GameTown ChooseRespawn (TNet.List<GameTown> towns)
	{
		// This guards against double spawns while a remote Respawn is pending or a ship already
		// exists.
		if (mRespawning || ship != null) return null;

		GameTown defaultTown = respawnTown;
		Vector3 pos = respawnPos;
		float angle = respawnAngle;
		int side = respawnSide;

		GameTown town = defaultTown;

		// With no saved town but a recorded side, town stays null and the saved position path
		// below is used.
		if (defaultTown == null && side == -1)
		{
			// Player is type A
			town = FindClosest(towns, pos);
		}
		else if (defaultTown != null)
		{
			// Player is type B
			town = FindClosest(towns, defaultTown.respawnPos);
		}

		Player p = TNManager.GetPlayer(tno.ownerID);

		if (town != null)
		{
			pos = town.respawnPos;
			angle = town.respawnAngle;

			// Land ships snap to the nearest valid land node and are lifted one unit above it.
			if (shipItem != null && mShipItem.GetChild<bool>("land"))
			{
				PFNode node = Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f, true, false, false);
				if (node != null) pos = node.pos + Vector3.up;
			}

			if (tno.isMine)
			{
				// Reset is true only when the chosen town differs from the saved one, so the saved
				// respawn town is overwritten only then.
				Respawn(town.id, pos, angle, (defaultTown != town));
			}
			else
			{
				mRespawning = true;
				tno.Send("Respawn", p, town.id, pos, angle, (defaultTown != town));
			}
		}
		else
		{
			// A default position is generated when no side was recorded or the saved position is
			// the origin.
			bool defaultPos = (side == -1 || pos == Vector3.zero);

			if (defaultPos)
			{
				// For terrainSize 512: limit = 255 (the open edge), limit2 = 179.2 (spread along
				// that edge), limit3 = 204.8 (central square used when no side is open).
				float limit = ZoneCreator.terrainSize * 0.5f - 1f;
				float limit2 = ZoneCreator.terrainSize * 0.35f;
				float limit3 = ZoneCreator.terrainSize * 0.4f;
				RandomGenerator rg = GameConfig.random;

				if (ZoneCreator.openSide == 0)
				{
					pos = new Vector3(-limit, 0f, rg.Range(-limit2, limit2));
				}
				else if (ZoneCreator.openSide == 1)
				{
					pos = new Vector3(rg.Range(-limit2, limit2), 0f, limit);
				}
				else if (ZoneCreator.openSide == 2)
				{
					pos = new Vector3(limit, 0f, rg.Range(-limit2, limit2));
				}
				else if (ZoneCreator.openSide == 3)
				{
					pos = new Vector3(rg.Range(-limit2, limit2), 0f, -limit);
				}
				else
				{
					pos = new Vector3(rg.Range(-limit3, limit3), 0f, rg.Range(-limit3, limit3));
				}
			}

			PFNode node2 = (shipItem != null && mShipItem.GetChild<bool>("land")) ?
				Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f, true, false, false) :
				Pathfinding.instance.FindClosestValidNode(pos, -20f, -3f, false, true, false);

			if (node2 != null)
			{
				pos = node2.pos;
				// Whichever search found the node, the spawn height is flattened to 0.
				pos.y = 0f;
			}

			// A generated position faces the ship toward the world origin.
			if (defaultPos) angle = Quaternion.LookRotation(-pos.normalized).eulerAngles.y;

			if (tno.isMine)
			{
				Respawn(-1, pos, angle, true);
			}
			else
			{
				mRespawning = true;
				tno.Send("Respawn", p, -1, pos, angle, true);
			}
		}
		return town;
	}

	/// <summary>
	/// Respawn the player.
	/// </summary>

	[RFC] void Respawn (int townID, Vector3 pos, float angle, bool reset)
	{
		// Duplicate Respawn calls are ignored until SetShip(GameShip) resets mRespawning.
		if (ship == null && !mRespawning)
		{
			mRespawning = true;
			isReadyToRespawn = false;

			if (reset)
			{
				if (townID == -1) MyPlayer.ClearRespawnPosition();
				else MyPlayer.respawnTown = GameTown.Find(townID);
			}

			GameShip.Create(this, pos, angle);
		}
	}

	/// <summary>
	/// Find the player by ID or name.
	/// </summary>

	static public GamePlayer Find (int playerID)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];
			if (gp != null && gp.netPlayer != null && gp.netPlayer.id == playerID)
				return gp;
		}
		return null;
	}

	/// <summary>
	/// Find the player by name.
	/// </summary>

	static public GamePlayer Find (string playerName)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];
			if (gp != null && gp.netPlayer != null && gp.netPlayer.name == playerName) return gp;
		}

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];

			if (gp != null)
			{
				// Second pass: exact match on Steam ID, Steam user or IP address.
				if (gp.steamID == playerName || gp.steamUser == playerName || gp.ipAddress == playerName)
					return gp;
			}
		}

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];
			// Last pass: case-insensitive substring of the player name. The first match in list
			// order wins.
			if (gp != null && gp.netPlayer != null && gp.netPlayer.name.IndexOf(playerName, System.StringComparison.CurrentCultureIgnoreCase) != -1) return gp;
		}
		return null;
	}

	/// <summary>
	/// Save the player's file to disk.
	/// </summary>

	static public void Save (bool encoded)
	{
		if (string.IsNullOrEmpty(mPlayerFile)) return;
		if (!TNManager.isConnected) return;

		DataNode root = TNManager.playerData as DataNode;
		if (root == null) return;

		DataNode res = root.GetChild("Resources");
		if (res == null) return;

		MyPlayer.UpdateBoundItems();

		byte[] player = null;
		byte[] vault = null;

		// DateTime ticks are 100 ns, so this stores milliseconds. ChooseData compares these stamps
		// to pick the newer copy on load.
		long ticks = System.DateTime.UtcNow.Ticks / 10000;
		root.SetChild("time", ticks);

		// The vault is stamped and serialized only when it has children. An empty vault produces
		// no data.
		if (MyPlayer.vault.children.size > 0)
			MyPlayer.vault.SetChild("time", ticks);

		// If it's binary format, save it in binary
		if (GameConfig.saveInBinary)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ms);
			root.Write(writer, encoded && GameConfig.saveCompressed);
			player = ms.ToArray();
			writer.Close();

			if (MyPlayer.vault.children.size > 0)
			{
				ms = new MemoryStream();
				writer = new BinaryWriter(ms);
				MyPlayer.vault.Write(writer, encoded && GameConfig.saveCompressed);
				vault = ms.ToArray();
				writer.Close();
			}
		}
		else
		{
			MemoryStream ms = new MemoryStream();
			StreamWriter writer = new StreamWriter(ms);
			root.Write(writer, 0);
			writer.Flush();
			player = ms.ToArray();
			writer.Close();

			if (MyPlayer.vault.children.size > 0)
			{
				ms = new MemoryStream();
				writer = new StreamWriter(ms);
				MyPlayer.vault.Write(writer, 0);
				writer.Flush();
				vault = ms.ToArray();
				writer.Close();
			}
		}

		if (player != null)
		{
			if (mServerSide)
			{
				TNManager.SaveFile(mPlayerFile, player);

				// On the server, an empty vault removes the stored vault file instead of leaving a
				// stale one.
				if (vault != null) TNManager.SaveFile(mVaultFile, vault);
				else TNManager.DeleteFile(mVaultFile);
			}
			else
			{
				if (Steam.isActive)
				{
					Steam.SaveFile(mVaultFile, vault);
					Steam.SaveFile(mPlayerFile, player);
				}

				Tools.WriteFile(Tools.GetDocumentsPath(mPlayerFile), player, false, false);
				Tools.WriteFile(Tools.GetDocumentsPath(mVaultFile), vault, false, false);

				// The backup folder name has hour granularity in local time. Only the first save
				// in each hour writes a backup, because the file is written only when absent.
				string bak = System.DateTime.Now.ToString("M_d_yyyy_HH");
				string path0 = Tools.GetDocumentsPath("Backup/" + bak + "/" + mPlayerFile);

				if (!File.Exists(Tools.FindFile(path0, false)))
				{
					Tools.WriteFile(path0, player, false, false);
					path0 = Tools.GetDocumentsPath("Backup/" + bak + "/" + mVaultFile);
					Tools.WriteFile(path0, vault, false, false);
				}
			}
		}
	}

	/// <summary>
	/// Of the two byte arrays (one holding the node's data coming from Documents, the other from Steam Cloud),
	/// choose the one that has the later time stamp.
	/// </summary>

	static byte[] ChooseData (byte[] a, byte[] b)
	{
		DataNode n0 = DataNode.Read(a);
		DataNode n1 = DataNode.Read(b);

		// If both inputs fail to parse, b is returned, which may itself be null.
		if (n0 == null) return b;
		if (n1 == null) return a;

		// On equal stamps, or when neither has one, the first argument wins. In Load, that is the
		// Steam copy.
		return (n0.GetChild<long>("time") < n1.GetChild<long>("time")) ? b : a;
	}

	/// <summary>
	/// Load the player's file from disk.
	/// </summary>

	static public void Load (OnLoadCallback callback)
	{
		// Callbacks accumulate until a player file finishes loading. They are then invoked once
		// and cleared.
		if (callback != null) mOnLoad += callback;

		if (TNManager.isConnected && !GameConfig.allowPlayerShips)
		{
			mPlayerFile = "ServerPlayers/" + Steam.steamID + "/" + TNManager.playerName + ".player";
			mVaultFile = "ServerPlayers/" + Steam.steamID + "/Vault.vault";
			// When this process hosts the server instance itself, files are treated as local
			// rather than remote.
			mServerSide = !TNServerInstance.isActive;

			TNManager.LoadFile(mVaultFile, OnLoadServerFile);
			TNManager.LoadFile(mPlayerFile, OnLoadServerFile);
		}
		else
		{
			mServerSide = false;
			mPlayerFile = "Players/" + TNManager.playerName + ".player";

			// Vault file has to be based off of Steam ID in order to be able to survive name changes
			mVaultFile = "Vault/" + Steam.steamID + ".vault";

			string path0 = Tools.GetDocumentsPath(mPlayerFile);
			string path1 = Tools.GetDocumentsPath(mVaultFile);

			byte[] player = ChooseData(Steam.ReadFile(mPlayerFile), Tools.ReadFile(path0, false));
			byte[] vault = ChooseData(Steam.ReadFile(mVaultFile), Tools.ReadFile(path1, false));

			// Load the vault first so it's present when the player node data comes in
			OnLoadFile(mVaultFile, vault);
			OnLoadFile(mPlayerFile, player);
		}
	}

	/// <summary>
	/// Server file has finished loading.
	/// </summary>

	static void OnLoadServerFile (string filename, byte[] data)
	{
		if (data != null && data.Length > 0)
		{
			// If the file exists, just load it from the server
			OnLoadFile(filename, data);
		}
		else if (filename.EndsWith(".player"))
		{
			// Fall back to the player file saved under the player's name
			TNManager.LoadFile("Players/" + TNManager.playerName + ".player", OnLoadFile);
		}
	}

	/// <summary>
	/// Player or Vault file has finished loading.
	/// </summary>

	static void OnLoadFile (string filename, byte[] data)
	{
		if (filename == mVaultFile)
		{
			// Data of 4 bytes or less is treated as missing and replaced by a fresh node holding
			// only the version.
			DataNode node = (data != null && data.Length > 4) ? DataNode.Read(data) : null;
			if (node == null) node = new DataNode("Version", GameConfig.version);
			else node.value = GameConfig.version;
			MyPlayer.vault = node;
		}
		else
		{
			DataNode node = (data != null && data.Length > 4) ? DataNode.Read(data) : null;
			if (node == null) node = new DataNode("Version", GameConfig.version);
			else node.value = GameConfig.version;
			TNManager.playerData = node;

			// Reminder; this function absolutely must appear right after TNManager.playerData is set.
			// It can't be called after any logic that depends on bound items.
			MyPlayer.UpdateBoundItems();

			if (mOnLoad != null)
			{
				mOnLoad.Invoke(node);
				mOnLoad = null;
			}
		}
	}

	/// <summary>
	/// Determines whether the specified equipment contains the item.
	/// </summary>

	static bool Contains (DataNode equipment, PlayerItem item)
	{
		if (equipment != null && item != null)
		{
			for (int i = 0; i < equipment.children.size; ++i)
			{
				DataNode child = equipment.children[i];
				PlayerItem pi = child.Get<PlayerItem>();
				if (pi == item) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Load the player's equipment and attach the laoded scripts.
	/// </summary>

	public bool AttachScripts ()
	{
		if (ship == null) return false;

		bool attached = false;

		TNet.List<System.Type> scripts = new TNet.List<System.Type>();

		// Attach all scripts that were set on the ship by default
		foreach (System.Type t in ship.innateSkillTypes) scripts.Add(t, true);

		string[] allegianceSkills = GameConfig.GetFactionSkills(factionID);
		if (allegianceSkills != null)
		{
			for (int i = 0, imax = allegianceSkills.Length; i < imax; ++i)
			{
				System.Type t = GlobalManager.GetType(allegianceSkills[i]);
				if (t != null) scripts.Add(t, true);
			}
		}

		if (GameZone.regionType == GameZone.RegionType.World)
		{
			scripts.Add(typeof(BuffControlBonus), true);
		}
		else
		{
			scripts.Add(typeof(SkillClearSand), true);
		}

		if (level > 2) scripts.Add(typeof(SkillChainShot), true);
		// Kept from the very second RecordCombatTime grants it (the 600th of combat), though usable
		// only past it: a sync in that second no longer takes the skill just granted away
		if (mCombatSeconds >= 600) scripts.Add(typeof(SkillIWIN), true);
		if (GameZone.regionType == GameZone.RegionType.Battle) scripts.Add(typeof(SkillBuildTown), true);

		DataNode talents = data.GetChild("Talents");

		if (talents != null)
		{
			DataNode talentConfig = GameConfig.data.GetChild("Talents");

			for (int i = 0; i < talents.children.size; ++i)
			{
				DataNode talent = talents.children[i];
				if (talent.Get<int>() < 1) continue;
				talent = talentConfig.GetChild(talent.name);

				if (talent == null)
				{
					// Talents missing from the config are pruned in place. Stepping i back keeps
					// the next child from being skipped after the removal.
					talents.children.RemoveAt(i);
					--i;
					continue;
				}

				string script = talent.GetChild<string>("script");
				if (string.IsNullOrEmpty(script)) script = talent.GetChild<string>("buff");
				if (string.IsNullOrEmpty(script)) continue;

				System.Type type = GlobalManager.GetType(script);
				if (type != null) scripts.Add(type, true);
			}
		}

		Attachable[] attachables = ship.GetComponents<Attachable>();
		DataNode equipment = data.GetChild("Equipment", true);

		// Remove scripts that are no longer needed, but only if they were tied to an item
		for (int i = 0; i < attachables.Length; ++i)
		{
			Attachable script = attachables[i];

			// Item-bound scripts go away once their item is unequipped. Quests are invalidated
			// first, and the player's target is dropped if it pointed at the quest's unit.
			if (script.item != null)
			{
				if (!Contains(equipment, script.item))
				{
					Quest quest = script as Quest;

					if (quest != null)
					{
						quest.isValid = false;
						if (MyPlayer.target == quest.targetUnit) MyPlayer.target = null;
					}
					Destroy(script);
					attachables[i] = null;
					attached = true;
				}
			}
			else
			{
				// Tutorial, combat-instance and raid quests are never removed here, and neither
				// are buffs.
				if (script is QuestTutorial0) continue;
				if (script is QuestTutorial1) continue;
				if (script is QuestCombatInstance) continue;
				if (script is QuestRaid) continue;

				if (!(script is Buff) && !scripts.Contains(script.GetType()))
				{
					Destroy(script);
					attachables[i] = null;
					attached = true;
				}
			}
		}

		// Attach scripts that are needed, but were not attached before
		for (int i = 0; i < scripts.size; ++i)
			ship.Attach(scripts[i], null, ref attached);

		// A quest is auto-tracked only for the local player, and only when nothing is targeted
		// yet.
		bool trackQuest = (this == me && MyPlayer.target == null);

		// Check each possible item to see if it's in use
		for (int i = 0; i < equipment.children.size; ++i)
		{
			DataNode node = equipment.children[i];
			PlayerItem item = node.Get<PlayerItem>();
			if (item == null) continue;

			if (item.attachables != null && item.hasRequiredMods)
			{
				for (int b = 0, bmax = item.attachables.Length; b < bmax; ++b)
				{
					string script = item.attachables[b];
					if (string.IsNullOrEmpty(script)) continue;
					System.Type t = GlobalManager.GetType(script);

					// Town building from a non-quest item is not granted in the World region.
					if (t == typeof(SkillBuildTown) && item.quest == null &&
						GameZone.regionType == GameZone.RegionType.World)
						continue;

					// A script type already added is not attached again, even if several items
					// list it.
					if (t != null && !scripts.Contains(t))
					{
						scripts.Add(t);
						ship.Attach(t, item, ref attached);
					}
				}
			}

			if (item.quest != null)
			{
				string script = item.quest.Get<string>();
				if (string.IsNullOrEmpty(script)) continue;
				System.Type t = GlobalManager.GetType(script);

				if (t != null)
				{
					Attachable s = ship.Attach(t, item, ref attached);

					// Automatically track the first quest that was found
					if (trackQuest && s != null)
					{
						Quest quest = s as Quest;
						if (quest != null)
						{
							quest.Track();
							trackQuest = false;
						}
					}
				}
			}
		}
		return attached;
	}

	/// <summary>
	/// Perform re-spawn-related cleanup.
	/// </summary>

	public void SafeRespawn ()
	{
		if (ship != null && ship.tno.isMine && tno.isMine)
		{
			// Destroy the sails properly to prevent ServeExceptions
			ShipSail[] sails = ship.GetComponentsInChildren<ShipSail>();
			foreach (ShipSail sail in sails) sail.DestroyCloth();
			mHasShip = false;
			isReadyToRespawn = false;
			// MyPlayer.myShip is cleared before the ship is destroyed.
			MyPlayer.myShip = null;
			ship.DestroySelf();
			ship = null;
		}
	}

	/// <summary>
	/// Give the player an item.
	/// </summary>

	public void GiveItem (PlayerItem item) { tno.Send("OnGive", netPlayer, item, TNManager.player.id); }
	public void GiveItem (PlayerItem item, int source) { tno.Send("OnGive", netPlayer, item, source); }

	/// <summary>
	/// Give the player an item from the specified player.
	/// </summary>

	[RFC] protected void OnGive (PlayerItem item, int source)
	{
		if (item == null) return;
		// Bound items are restamped with the receiver's stamp.
		if (item.Get<bool>("bound")) item.Set("stamp", MyPlayer.Get<long>("stamp"));

		GamePlayer fromPlayer = Find(source);
		string from = (fromPlayer != null) ? "[c][ffcc00]" + fromPlayer.name + "[-][/c]" : "Server";

		// With no room, the item drops as floating loot at the receiver's ship, else at the
		// giver's. With neither ship present it is not placed.
		if (MyPlayer.AddItem(item, true, false, true))
		{
			if (fromPlayer != null)
				UIStatusBar.Show(Localization.Format("Item from", from, "[c][ffcc00]" + item.name + "[-][/c]"));
		}
		else
		{
			UIStatusBar.Show(Localization.Format("Item from NS", from, "[c][ffcc00]" + item.name + "[-][/c]"));

			if (MyPlayer.myShip != null)
			{
				FloatingLoot.Create(MyPlayer.myShip.position + Vector3.up, item);
			}
			else if (fromPlayer != null && fromPlayer.ship != null)
			{
				FloatingLoot.Create(fromPlayer.ship.position + Vector3.up, item);
			}
		}
	}

	/// <summary>
	/// Adjust the faction's reputation by the specified amount.
	/// The update is applied directly if possible, otherwise propagated to the other player.
	/// </summary>

	public void AdjustReputation (int withFaction, int amount)
	{
		// Gains always apply. Losses apply only in the World region.
		if (amount > 0f || GameZone.regionType == GameZone.RegionType.World)
		{
			if (tno.isMine)
			{
				AddRep(withFaction, amount);
			}
			else
			{
				tno.Send("AddRep", tno.ownerID, withFaction, amount);
			}
		}
	}

	/// <summary>
	/// Reputation (updated over the network).
	/// </summary>

	[RFC] protected void AddRep (int factionID, int amount)
	{
		summaryRep += amount;
		MyPlayer.AdjustReputation(factionID, amount);
	}

	/// <summary>
	/// Clear the cached summary.
	/// </summary>

	public void ClearSummary ()
	{
		mSumDamage = 0;
		mSumRepair = 0;
		mSumCap = 0;
		mSumDef = 0;
		mSumKill = 0;
		mSumDeath = 0;
		mSumRep = 0;
	}

	/// <summary>
	/// Whether to keep summary records.
	/// </summary>

	static bool keepRecords { get { return GameZone.isContested || !GameZone.piratesDefeated; } }

	/// <summary>
	/// Caching these values so they don't have to be sent across the network every frame, which would waste bandwidth.
	/// </summary>

	[System.NonSerialized] int mSumDamage = 0;
	[System.NonSerialized] int mSumRepair = 0;
	[System.NonSerialized] int mSumCap = 0;
	[System.NonSerialized] int mSumDef = 0;
	[System.NonSerialized] int mSumKill = 0;
	[System.NonSerialized] int mSumDeath = 0;
	[System.NonSerialized] int mSumRep = 0;

	/// <summary>
	/// Writes are dropped when records are not kept, and the summary row updates only on accepted
	/// writes.
	/// </summary>
	public int summaryDamage { get { return mSumDamage; } set { if (keepRecords) { mSumDamage = value; UISummaryScreen.UpdateRow(this); } } }
	public int summaryRepair { get { return mSumRepair; } set { if (keepRecords) { mSumRepair = value; UISummaryScreen.UpdateRow(this); } } }
	public int summaryCapture { get { return mSumCap; } set { if (keepRecords) { mSumCap = value; UISummaryScreen.UpdateRow(this); } } }
	public int summaryDefend { get { return mSumDef; } set { if (keepRecords) { mSumDef = value; UISummaryScreen.UpdateRow(this); } } }
	public int summaryKills { get { return mSumKill; } set { if (keepRecords) { mSumKill = value; UISummaryScreen.UpdateRow(this); } } }
	public int summaryDeaths { get { return mSumDeath; } set { if (keepRecords) { mSumDeath = value; UISummaryScreen.UpdateRow(this); } } }
	public int summaryRep { get { return mSumRep; } set { if (keepRecords) { mSumRep = value; UISummaryScreen.UpdateRow(this); } } }

	/// <summary>
	/// Record damage done to the target (negative value) or the amount of damage repaired on ourselves (positive value).
	/// </summary>

	public void RecordDamage (float val)
	{
		if (keepRecords)
		{
			int intDmg = Mathf.RoundToInt(val);

			if (tno.isMine)
			{
				OnDMG(intDmg);
			}
			else
			{
				tno.Send("OnDMG", netPlayer, intDmg);
			}
		}
	}

	[RFC] protected void OnDMG (int intDmg)
	{
		// Negative values are damage dealt and are stored as a positive total. For example, -30
		// adds 30 to damage, while +30 adds 30 to repair.
		if (intDmg < 0f)
		{
			summaryDamage -= intDmg;
		}
		else
		{
			summaryRepair += intDmg;
		}
	}

	/// <summary>
	/// Record destroyed enemy buildings.
	/// </summary>

	public void RecordCapture ()
	{
		if (keepRecords)
		{
			if (tno.isMine)
			{
				OnCap();
			}
			else
			{
				tno.Send("OnCap", netPlayer);
			}
		}
	}

	/// <summary>
	/// Record defended buildings.
	/// </summary>

	public void RecordDefend ()
	{
		if (keepRecords)
		{
			if (tno.isMine)
			{
				OnDef();
			}
			else
			{
				tno.Send("OnDef", netPlayer);
			}
		}
	}

	[RFC] protected void OnCap () { ++summaryCapture; }
	[RFC] protected void OnDef () { ++summaryDefend; }

	/// <summary>
	/// Player information is sent every so often to ensure that clients get updated even if they joined in the middle.
	/// </summary>

	void PeriodicStatUpdate ()
	{
		// Totals are broadcast every 5 s so late joiners catch up. OnSS applies them without the
		// keepRecords check.
		if (keepRecords) tno.Send("OnSS", Target.Others, mSumDamage, mSumRepair, mSumCap, mSumDef, mSumKill, mSumDeath, mSumRep);
	}

	[RFC] protected void OnSS (int damage, int repair, int capture, int defended, int kills, int deaths, int rep)
	{
		mSumDamage = damage;
		mSumRepair = repair;
		mSumCap = capture;
		mSumDef = defended;
		mSumKill = kills;
		mSumDeath = deaths;
		mSumRep = rep;

		UISummaryScreen.UpdateRow(this);
	}

	/// <summary>
	/// Monitor players leaving.
	/// </summary>

	void OnNetworkPlayerLeave (TNet.Player p)
	{
		if (TNManager.isHosting && netPlayer == p)
		{
			GameZone.EndWarIfPossible();
			GameZone.UpdateChannelInfo(false);
		}
	}

	/// <summary>
	/// Check the stats of the player's ship.
	/// </summary>

	internal void CheckStats (int requestingPlayer)
	{
		GameShip ship = this.ship;

		if (ship != null)
		{
			System.Collections.Generic.List<NamedInt> list = new System.Collections.Generic.List<NamedInt>();
			list.Add(new NamedInt(GameTools.statHull, ship.GetStat(GameTools.statHull, true)));
			list.Add(new NamedInt(GameTools.statSails, ship.GetStat(GameTools.statSails, true)));
			list.Add(new NamedInt(GameTools.statDamage, ship.GetStat(GameTools.statDamage, true)));
			list.Add(new NamedInt(GameTools.statDiplomacy, ship.GetStat(GameTools.statDiplomacy, true)));
			list.Add(new NamedInt(GameTools.statSpeed, ship.GetStat(GameTools.statSpeed, true)));
			list.Add(new NamedInt(GameTools.statMobility, ship.GetStat(GameTools.statMobility, true)));
			list.Add(new NamedInt(GameTools.statAccuracy, ship.GetStat(GameTools.statAccuracy, true)));
			list.Add(new NamedInt(GameTools.statCrit, ship.GetStat(GameTools.statCrit, true)));
			list.Add(new NamedInt(GameTools.statPiercing, ship.GetStat(GameTools.statPiercing, true)));
			list.Add(new NamedInt(GameTools.statArmor, ship.GetStat(GameTools.statArmor, true)));
			list.Add(new NamedInt(GameTools.statRange, ship.GetStat(GameTools.statRange, true)));
			tno.Send("OnStats", requestingPlayer, list);
		}
	}

	[RFC] void OnStats (System.Collections.Generic.List<NamedInt> stats)
	{
		for (int i = 0; i < stats.Count; ++i)
		{
			UIGameChat.AddCurrent(stats[i].name + ": " + stats[i].value.ToString("N0"), Color.yellow);
		}
	}

	/// <summary>
	/// Retrieve the counter value by name.
	/// </summary>

	public int GetCounter (string name)
	{
		if (string.IsNullOrEmpty(name)) return 0;
		DataNode root = data;

		// An empty root returns 0 without creating the Counters node.
		if (root.children.size == 0) return 0;

		DataNode node = root.children[0];

		// Counters is moved to the first child, so later lookups hit index 0 directly.
		if (node.name != "Counters")
		{
			node = root.GetChild("Counters", true);
			root.children.Remove(node);
			root.children.Insert(0, node);
		}
		return node.GetChild<int>(name);
	}

	/// <summary>
	/// Return the player's damage multiplier from diversity.
	/// </summary>

	public float GetDamageMultiplier (string shipPrefab)
	{
		// Diversity counter, offset by 5. For example, 10 uses gives 5, so the multiplier is
		// 1.025. The +25% cap is reached at 55 uses (50 × 0.005).
		int counter = GetCounter(shipPrefab) - 5;

		if (counter > 0)
		{
			return 1f + Mathf.Min(0.25f, counter * 0.005f);
		}
		else if (counter < 0)
		{
			// Outside a region, the player's own level stands in for the challenge level.
			int challengeLevel = (GameWorld.region != null) ? GameWorld.region.challengeLevel : MyPlayer.level;

			// Penalties apply only above challenge level 2. Counters 1 to 4 below the offset that
			// are not listed fall through to 0.95.
			if (challengeLevel > 2)
			{
				if (level > 12)
				{
					if (counter == -5) return 0.35f;
					else if (counter == -4) return 0.6f;
					else if (counter == -3) return 0.8f;
					else if (counter == -2) return 0.9f;
				}
				else if (level > 8)
				{
					if (counter == -5) return 0.5f;
					else if (counter == -4) return 0.7f;
					else if (counter == -3) return 0.85f;
					else if (counter == -2) return 0.9f;
				}
				else
				{
					if (counter == -5) return 0.75f;
					else if (counter == -4) return 0.85f;
					else if (counter == -3) return 0.9f;
				}
				return 0.95f;
			}
		}
		return 1f;
	}
}
