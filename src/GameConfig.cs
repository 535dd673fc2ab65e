/*
 * Keeps game-wide settings, content data and random content generation in static members that one
 * persistent networked instance drives. Load builds the config tree by cloning a parsed resource
 * and merging enabled mods into it, then fills name lists, prices and chat-line counts from it.
 * Server options arrive through RFCs and server-option callbacks, and they override the values
 * LoadPlayerPrefs read, with an admin in the main channel broadcasting changes back out. The item
 * generators roll a kind, a quality and a stat split, then scale the stats by level and quality
 * through GetItemStatMultiplier. Faction lookups, unit reactions and random names and chat lines
 * read the same shared data, so Load must have run, from Awake or lazily, before most of them.
 */
using UnityEngine;
using System;
using System.IO;
using TNet;

/// <summary>
/// Implements support for picking out random combinations of balanced item statistics.
/// </summary>

public class GameConfig : TNBehaviour
{
	/// <summary>
	/// Set by the first Awake and cleared by OnDestroy. Static code that sends RFCs, such as
	/// ForceSendOptions and the forceScaleStats setter, reaches the network through this object's
	/// tno, so it needs this to be set.
	/// </summary>
	static public GameConfig instance;

	/// <summary>
	/// Optional hooks, one per generator kind. Each is called with the finished item just before
	/// that generator returns, so it can change the item. A null hook is skipped.
	/// </summary>
	static public GenerateDelegate onGeneratePaint;
	static public GenerateDelegate onGenerateDye;
	static public GenerateDelegate onGenerateSymbol;
	static public GenerateDelegate onGenerateQuest;
	static public GenerateDelegate onGenerateSpecial;
	static public GenerateDelegate onGenerateTool;
	static public GenerateDelegate onGenerateHull;
	static public GenerateDelegate onGenerateSails;
	static public GenerateDelegate onGenerateCannons;
	static public GenerateDelegate onGenerateAmmo;
	static public GenerateDelegate onGenerateCrew;
	static public GenerateDelegate onGenerateCaptain;
	static public GenerateDelegate onGenerateSpecialist;

	/// <summary>
	/// Faction tint colors by faction ID, filled on first request by GetFactionColor and cleared on
	/// disconnect so the next server's faction data is read again.
	/// </summary>
	static System.Collections.Generic.Dictionary<int, Color> mFactionColors = new System.Collections.Generic.Dictionary<int, Color>();
	static DataNode mTownProduction;
	/// <summary>
	/// Town-name fragments from the first three CSV columns. Load seeds the second and third lists
	/// with an empty entry, so a random pick can leave that part of the name blank.
	/// </summary>
	static List<string> mTown0 = null;
	static List<string> mTown1 = null;
	static List<string> mTown2 = null;
	/// <summary>
	/// Ship-name fragments, built the same way as the town lists and used by GenerateRandomName.
	/// </summary>
	static List<string> mShip0 = null;
	static List<string> mShip1 = null;
	static List<string> mShip2 = null;
	/// <summary>
	/// Rebuilt by Load from the "Prices" node. GetResourcePrice falls back to 250 for any name
	/// missing here.
	/// </summary>
	static System.Collections.Generic.Dictionary<string, int> mResourcePrices = new System.Collections.Generic.Dictionary<string, int>();

	static RandomGenerator mRand;
	/// <summary>
	/// The config resource is parsed into this once. Each Load starts data from a Clone of it and
	/// merges mods into that clone.
	/// </summary>
	static DataNode mLocalData;
	/// <summary>
	/// The working config tree. It is null after a disconnect until Load refills it, and after
	/// OnDestroy. Several accessors call Load when it is null.
	/// </summary>
	static public DataNode data;

	/// <summary>
	/// Option fields. Setters and the options RFCs write these, and server options can override
	/// them. The starting values match the fallbacks LoadPlayerPrefs uses.
	/// </summary>
	static bool mAllowPlayerShips = true;
	static bool mCap = true;
	static bool mWar = false;
	static int mMaskLimit = 0x7FFFFFFF;
	static float mChallenge = 0.5f;
	static float mDamage = 0.5f;
	static float mPirates = 0.5f;
	/// <summary>
	/// A value of -1 means no server override, and minSpeed and maxSpeed then compute a default.
	/// OnServerOption replaces it with a value clamped to 0..1.
	/// </summary>
	static float mMinSpeed = -1f;
	static float mMaxSpeed = -1f;
	static DamageApplication mDmgApp = DamageApplication.Source;
	static bool mOnlineNotification = true;

	/// <summary>
	/// Number of localized variants for each chat-line category, read by Load. The GetRandom* line
	/// methods draw indexes below these counts and return null when a count is zero.
	/// </summary>
	static int mHailSayCount = 0;
	static int mAttackSayCount = 0;
	static int mLowHealthSayCount = 0;
	static int mHealSayCount = 0;
	static int mWaterSayCount = 0;
	static int mDeathSayCount = 0;
	static int mProdSayCount = 0;
	static int mDemandSayCount = 0;
	static int mDrunkSayCount = 0;
	static int mTipCount = 0;
	/// <summary>
	/// Set from the "skillCostMultiplier" server option, clamped to 0.05..10.
	/// </summary>
	static internal float skillCostMultiplier = 1f;
	static public bool isHalloween = false;
	static internal float rewardScale = 1f;

	static public Color defaultHull0 = new Color32(90, 64, 44, 255);
	static public Color defaultHull1 = new Color32(255, 178, 107, 255);

	/// <summary>
	/// Game version.
	/// </summary>

	static public int version { get { return 1602090; } }

	/// <summary>
	/// Minimum supported game version.
	/// </summary>

	static public int minVersion { get { return 1602070; } }

	/// <summary>
	/// Called once from Awake, before Load. It restores the local admin's last chosen options:
	/// pirate presence comes from Unity PlayerPrefs and the rest from Steam storage. The terrain
	/// mask limit is reset to int.MaxValue regardless of anything saved.
	/// </summary>
	static void LoadPlayerPrefs ()
	{
		mDmgApp = (DamageApplication)Steam.GetInt("DmgApp", 1);
		mAllowPlayerShips = Steam.GetInt("Player Ships", 1) == 1;
		mChallenge = Steam.GetFloat("Challenge", 0.5f);
		mDamage = Steam.GetFloat("Damage", 0.5f);
		mPirates = PlayerPrefs.GetFloat("Pirate Presence", 0.5f);
		mMaskLimit = int.MaxValue;
	}

	/// <summary>
	/// Whether player files should be saved in binary instead of text.
	/// </summary>

	static internal bool saveInBinary { get { return true; } }

	/// <summary>
	/// Whether player save files should be compressed or not.
	/// </summary>

	static internal bool saveCompressed { get { return false; } }

	/// <summary>
	/// Maximum supported challenge level.
	/// </summary>

	static public int maximumChallengeLevel { get { return 250; } }

	/// <summary>
	/// How much experience a player can gain from trading.
	/// </summary>

	static public float xpFromTrading { get { return 25f; } }

	/// <summary>
	/// How much experience a player can gain from chests and scrolls.
	/// </summary>

	static public float xpFromQuesting { get { return 25f; } }

	/// <summary>
	/// How much experience a player can gain from combat.
	/// </summary>

	static public float xpFromCombat { get { return 15f; } }

	/// <summary>
	/// Whether the game is allowed to use Steam mods support
	/// </summary>

	static internal bool canUseMods
	{
		get
		{
			// Stored inverted: "DM" equal to 0, including when the key was never written, means
			// mods are allowed.
			return Steam.GetInt("DM", 0) == 0;
		}
		set
		{
			// Writes only on a real change. Turning mods off quits the application straight after
			// saving, and the DisM RFC can trigger this remotely.
			if (canUseMods != value)
			{
				Steam.SetInt("DM", value ? 0 : 1, true);
				if (!value) Application.Quit();
			}
		}
	}

	/// <summary>
	/// Whether playing Windward online is allowed.
	/// </summary>

	static internal bool canPlayOnline { get { return true; } }

	/// <summary>
	/// Standard random number generation.
	/// </summary>

	static public RandomGenerator random
	{
		get
		{
			// Created on first use and seeded from the low 32 bits of the current UTC tick count.
			// Rnd3 reads mRand directly, so it needs this getter to have run first.
			if (mRand == null) mRand = new RandomGenerator((uint)DateTime.UtcNow.Ticks);
			return mRand;
		}
	}

	/// <summary>
	/// Whether player ships are allowed in this game.
	/// </summary>

	static public bool allowPlayerShips
	{
		get
		{
			// A client hosting the server instance always reports player ships as allowed,
			// whatever was stored.
			if (TNServerInstance.isActive) return true;
			return mAllowPlayerShips;
		}
		set
		{
			// Each option setter follows the same order: act only on a change and only when
			// canChangeOptions holds, persist the value, update the field, then SyncOptions pushes
			// the full option set to the channel.
			if (mAllowPlayerShips != value && canChangeOptions)
			{
				Steam.SetInt("Player Ships", value ? 1 : 0, true);
				mAllowPlayerShips = value;
				SyncOptions();
			}
		}
	}

	/// <summary>
	/// Whether this player can set the server's mods.
	/// </summary>

	static bool canSetMods { get { return canChangeOptions && mServerMods == null; } }

	/// <summary>
	/// Whether the server options are currently changable by the player.
	/// </summary>

	static public bool canChangeOptions
	{
		get
		{
			// True only for an admin inside channel 10000, and only while the world is unlocked
			// unless this client hosts the server.
			return TNManager.isInChannel && TNManager.isAdmin && TNManager.channelID == 10000 && (!GameWorld.isLocked || TNServerInstance.isActive);
		}
	}

	static internal bool useFogOfWar { get { return true; } }

	/// <summary>
	/// Towns can be liberated only above challenge level 0, and only while the "canLiberate" server
	/// option allows it (true when unset).
	/// </summary>
	static internal bool canLiberateTowns { get { return GameZone.challengeLevel > 0 && TNManager.GetServerOption<bool>("canLiberate", true); } }

	/// <summary>
	/// Whether player stats are capped in this game.
	/// </summary>

	static public bool capPlayerStats
	{
		get
		{
			return mCap;
		}
		set
		{
			if (mCap != value && canChangeOptions)
			{
				Steam.SetInt("Cap", value ? 1 : 0, true);
				mCap = value;
				SyncOptions();
			}
		}
	}

	static bool mForceScaling = false;

	/// <summary>
	/// Whether player stats should be forcibly scaled.
	/// </summary>

	static public bool forceScaleStats
	{
		get
		{
			// Scaling is forced in contested zones, when always at war, or in channels above
			// 10000. Otherwise the SetStatScaling flag decides.
			return mForceScaling || GameZone.isContested || alwaysAtWar || (TNManager.channelID > 10000);
		}
		set
		{
			// The setter does nothing when scaling is already forced. Otherwise it sends
			// SetStatScaling to all clients, saved for late joiners, and mForceScaling changes
			// only when that RFC is handled.
			if (GameZone.isContested || alwaysAtWar || (TNManager.channelID > 10000)) return;

			if (mForceScaling != value && instance != null)
			{
				instance.tno.Send("SetStatScaling", Target.AllSaved, value);
			}
		}
	}

	/// <summary>
	/// Whether the game world is always at war, whether towns have changed hands or not.
	/// </summary>

	static public bool alwaysAtWar
	{
		get
		{
			return mWar;
		}
		set
		{
			if (mWar != value && canChangeOptions)
			{
				Steam.SetInt("War", value ? 1 : 0, true);
				mWar = value;
				SyncOptions();
			}
		}
	}

	/// <summary>
	/// Terrain collision mask limit.
	/// </summary>

	static internal int terrainMaskLimit { get { return mMaskLimit; } }

	/// <summary>
	/// Where damage gets applied: on the host, the source or the target.
	/// </summary>

	static internal DamageApplication damageApplication
	{
		get
		{
			// Stored as its integer value in the options node and in LoadPlayerPrefs, where the
			// default 1 is Source.
			return mDmgApp;
		}
		set
		{
			if (mDmgApp != value && canChangeOptions)
			{
				Steam.SetFloat("DmgApp", (int)value, true);
				mDmgApp = value;
				SyncOptions();
			}
		}
	}

	/// <summary>
	/// How difficult the game will become as the player progresses.
	/// </summary>

	static public float challengeScale
	{
		get
		{
			return mChallenge;
		}
		set
		{
			if (mChallenge != value && canChangeOptions)
			{
				Steam.SetFloat("Challenge", value, true);
				mChallenge = value;
				SyncOptions();
			}
		}
	}

	static public float challengeMultiplier
	{
		get
		{
			// A heroic region whose pirates are not yet defeated fixes the multiplier at 3.
			// Otherwise a piecewise linear map sends scale 0..0.5 to 0.5..1 and scale 0.5..1 to
			// 1..2, so 0.25 gives 0.75 and 0.75 gives 1.5.
			if (GameZone.regionType == GameZone.RegionType.Heroic && !GameZone.piratesDefeated) return 3f;
			float val = challengeScale;
			return (val < 0.5f) ? Mathf.Lerp(0.5f, 1f, val * 2f) : Mathf.Lerp(1f, 2f, (val - 0.5f) * 2f);
		}
	}

	static public float experienceMultiplier
	{
		get
		{
			// Uses the same scale mapping as challengeMultiplier, but an undefeated heroic region
			// gives 1 instead of 3.
			if (GameZone.regionType == GameZone.RegionType.Heroic && !GameZone.piratesDefeated) return 1f;
			float val = challengeScale;
			return (val < 0.5f) ? Mathf.Lerp(0.5f, 1f, val * 2f) : Mathf.Lerp(1f, 2f, (val - 0.5f) * 2f);
		}
	}

	static public bool elevatedPrivileges { get { return TNManager.isAdmin || TNServerInstance.isActive; } }

	static public bool sharedInstanceExperience { get { return true; } }

	static public int maxPirates
	{
		get
		{
			// Challenge level 0 allows a single pirate. Levels 1 and 2 lower the effective scale
			// by 0.25 and 0.10 before the thresholds. For example, scale 0.5 at level 1 becomes
			// 0.25 and gives 4 pirates, while the same scale at level 3 gives 5.
			int level = GameZone.challengeLevel;
			if (level == 0) return 1;

			float cs = challengeScale;
			if (level == 1) cs -= 0.25f;
			else if (level == 2) cs -= 0.10f;
			if (cs > 0.99f) return 8;
			if (cs > 0.79f) return 7;
			// Heroic regions that did not already reach 8 or 7 above are lifted to 7, whatever
			// their scale.
			if (GameZone.regionType == GameZone.RegionType.Heroic) return 7;
			if (cs > 0.59f) return 6;
			if (cs > 0.49f) return 5;
			if (cs > 0.24f) return 4;
			return 3;
		}
	}

	static public float GetItemCostMultiplier (int level)
	{
		// The formula is 1 + level/4, floored at 0.5, then scaled by 0.1; level 4 gives 2, so the
		// result is 0.2. The floor only matters for levels -2 and below.
		float val = 1f + level * 0.25f;
		if (val < 0.5f) val = 0.5f;
		return val * 0.1f;
	}

	static public float GetSkillCostMultiplier (int level)
	{
		// Same curve as GetItemCostMultiplier without the final 0.1 factor; level 8 gives 3.
		float val = 1f + level * 0.25f;
		if (val < 0.5f) val = 0.5f;
		return val;
	}

	static public float GetRewardMultiplier (int level, bool applyRewardScale = true)
	{
		float val = 1f + level * 0.25f;
		// rewardScale is applied before the 0.5 floor. At level 0 with a rewardScale of 0.25, the
		// value is 0.25 and is raised to 0.5.
		if (applyRewardScale) val *= rewardScale;
		if (val < 0.5f) val = 0.5f;
		return val;
	}

	/// <summary>
	/// How much damage everything deals, and how much damage they can take.
	/// </summary>

	static public float damageScale
	{
		get
		{
			return mDamage;
		}
		set
		{
			if (mDamage != value && canChangeOptions)
			{
				Steam.SetFloat("Damage", value, true);
				mDamage = value;
				SyncOptions();
			}
		}
	}

	static public float piratePresence
	{
		get
		{
			return mPirates;
		}
		set
		{
			if (mPirates != value && canChangeOptions)
			{
				PlayerPrefs.SetFloat("Pirate Presence", value);
				mPirates = value;
				SyncOptions();
			}
		}
	}

	/// <summary>
	/// Without a server override, minimum speed falls as the challenge rises: scale 0.5 gives 1 -
	/// 0.35 = 0.65.
	/// </summary>
	static public float minSpeed { get { return (mMinSpeed == -1f) ? (1f - challengeScale * 0.7f) : mMinSpeed; } }
	static public float maxSpeed { get { return (mMaxSpeed == -1f) ? (1f) : mMaxSpeed; } }

	/// <summary>
	/// List of mods the server is currently running.
	/// </summary>

	static List<GlobalManager.Mod> mServerMods = null;

	/// <summary>
	/// How much damage is modified due to the current top-level game settings.
	/// </summary>
	static public float damageMultiplier
	{
		get
		{
			// Uses the same 0.5..1..2 mapping as challengeMultiplier, with no region override.
			float val = damageScale;
			return (val < 0.5f) ? Mathf.Lerp(0.5f, 1f, val * 2f) : Mathf.Lerp(1f, 2f, (val - 0.5f) * 2f);
		}
	}

	static public float AdjustDamage (float damage, GameUnit source, GameUnit target)
	{
		// Scales by the global damageMultiplier only; the source and target units do not enter the
		// result.
		return damage * damageMultiplier;
	}

	static public int GetResourcePrice (string resName)
	{
		int val = 250;
		// TryGetValue sets val to zero on a miss, so the 250 default has to be assigned again.
		if (!mResourcePrices.TryGetValue(resName, out val)) val = 250;
		return val;
	}

	static public float GetSkillCooldown (string skillName, float fallback = 1f)
	{
		// data must be loaded, because GetChild is called on it directly. A missing "Skills" node,
		// skill node or cooldown child each yields the fallback.
		DataNode node = data.GetChild("Skills");
		if (node == null) return fallback;
		DataNode sn = node.GetChild(skillName);
		if (sn == null) return fallback;
		return sn.GetChild<float>("cooldown", fallback);
	}

	/// <summary>
	/// Convert the specified XP value into something the windows can use.
	/// </summary>

	static public void GetPointsFromXP (int xp, out int points, out int baseXP, out int neededXP)
	{
		// The first point needs more than 50 XP, and each later step grows by 20 + 10 × points
		// already earned. Tracing xp = 100: 50 < 100, so baseXP becomes 50, the step becomes 70
		// and neededXP 120, giving 1 point. Exactly 50 XP still gives 0 points because the test is
		// strict.
		int nextXP = 50;
		points = 0;
		baseXP = 0;
		neededXP = nextXP;

		while (neededXP < xp)
		{
			baseXP = neededXP;
			nextXP += 20 + 10 * points;
			neededXP += nextXP;
			++points;
		}
	}

	/// <summary>
	/// Drops everything a server supplied: faction key replacements, cached colors, option flags,
	/// server mods, faction and symbol overrides and speed overrides. It then reloads data from the
	/// local config and local mods. The option fields themselves keep whatever value they last
	/// held.
	/// </summary>
	void OnNetworkDisconnect()
	{
		Localization.ClearReplacements();
		mFactionColors.Clear();

		mOptionsSet = false;
		mUpdateOptions = false;
		mServerMods = null;

		mFactions = null;
		mSymbols = null;
		mMinSpeed = -1f;
		mMaxSpeed = -1f;

		data = null;
		Load();
	}

	void OnNetworkConnect(bool val, string msg)
	{
		// A failed connect attempt runs the same reset as a disconnect.
		if (!val) OnNetworkDisconnect();
	}

	/// <summary>
	/// Sync the options with everyone else if we're the one in charge of server options.
	/// </summary>

	static void SyncOptions()
	{
		// canChangeOptions is checked here and again inside SendOptions, so a failed check is
		// logged here and nothing is sent.
		if (canChangeOptions) SendOptions();
		else Debug.LogWarning("Shouldn't change options");
	}

	/// <summary>
	/// mOptionsSet records that options were sent or received in this session, so joining the main
	/// channel does not resend them. mUpdateOptions marks options received with a version below
	/// minVersion, so an admin rebroadcasts them on join.
	/// </summary>
	static bool mOptionsSet = false;
	static bool mUpdateOptions = false;

	static void SendOptions ()
	{
		if (canChangeOptions)
		{
			mOptionsSet = true;
			mUpdateOptions = false;
			ForceSendOptions();
		}
	}

	static void ForceSendOptions ()
	{
		// The node's own value carries minVersion, which OnOptions compares on receipt. The send
		// targets others and is saved, so late joiners receive it. The same values are also
		// written as server options, which OnOptions and OnServerOption treat as overrides.
		// Callers must have checked canChangeOptions, and instance must exist.
		DataNode node = new DataNode("Options", minVersion);
		node.SetChild("ships", mAllowPlayerShips);
		node.SetChild("cap", mCap);
		node.SetChild("war", mWar);
		node.SetChild("challenge", mChallenge);
		node.SetChild("damage", mDamage);
		node.SetChild("dmgApp", (int)mDmgApp);
		node.SetChild("mask", mMaskLimit);
		node.SetChild("pirates", mPirates);
		instance.tno.Send("OnOptions", Target.OthersSaved, node);
		TNManager.SetServerOption(factions);
		TNManager.Log("*** GameConfig: " + TNManager.playerName + " (" + Steam.steamID + ") has changed options (" + minVersion + ")");
		TNManager.SetServerOption("war", mWar);
		TNManager.SetServerOption("playerShips", mAllowPlayerShips);
		TNManager.SetServerOption("challenge", mChallenge);
		TNManager.SetServerOption("damage", mDamage);
		TNManager.SetServerOption("capStats", mCap);
	}

	/// <summary>
	/// Older option RFC signatures. Each applies only when this client could itself change options,
	/// gives fixed values to the fields the signature lacks, and marks options as set.
	/// </summary>
	[RFC] void OnSetOptions (bool playerShips, bool fogOfWar, bool creative)
	{
		if (!canChangeOptions) return;

		mAllowPlayerShips = playerShips;
		mChallenge = 0.50f;
		mDamage = 0.50f;
		mDmgApp = DamageApplication.Source;
		mMaskLimit = 3;
		mOptionsSet = true;
	}

	[RFC] void OnSetOptions2 (bool playerShips, bool fogOfWar, bool creative, float challenge, float damage)
	{
		if (!canChangeOptions) return;

		mAllowPlayerShips = playerShips;
		mChallenge = challenge;
		mDamage = damage;
		mDmgApp = DamageApplication.Source;
		mMaskLimit = 3;
		mOptionsSet = true;
	}

	[RFC] void OnSetOptions3 (bool playerShips, bool creative, float challenge, float damage, byte da)
	{
		if (!canChangeOptions) return;

		mAllowPlayerShips = playerShips;
		mChallenge = challenge;
		mDamage = damage;
		mDmgApp = (DamageApplication)da;
		mMaskLimit = 3;
		mOptionsSet = true;
	}

	[RFC] void OnSetOptions4 (bool playerShips, bool creative, float challenge, float damage, byte da, int mask)
	{
		if (!canChangeOptions) return;

		mAllowPlayerShips = playerShips;
		mChallenge = challenge;
		mCap = false;
		mWar = false;
		mDamage = damage;
		mDmgApp = (DamageApplication)da;
		mMaskLimit = mask;
		mOptionsSet = true;
	}

	[RFC] void OnSetOptions5 (bool playerShips, bool cap, float challenge, float damage, byte da, int mask)
	{
		if (!canChangeOptions) return;

		mAllowPlayerShips = playerShips;
		mCap = cap;
		mWar = false;
		mChallenge = challenge;
		mDamage = damage;
		mDmgApp = (DamageApplication)da;
		mMaskLimit = mask;
		mOptionsSet = true;
	}

	[RFC] void OnOptions (DataNode opt)
	{
		// Options outside channel 10000 are ignored. Missing children fall back to ships on, cap
		// off and war off, and the other values keep their current setting.
		if (TNManager.channelID != 10000) return;

		int ver = opt.Get<int>();
		mOptionsSet = true;
		mUpdateOptions = false;

		mAllowPlayerShips = opt.GetChild<bool>("ships", true);
		mCap = opt.GetChild<bool>("cap", false);
		mWar = opt.GetChild<bool>("war", false);
		mChallenge = opt.GetChild<float>("challenge", mChallenge);
		mDamage = opt.GetChild<float>("damage", mDamage);
		mPirates = opt.GetChild<float>("pirates", mPirates);
		mDmgApp = (DamageApplication)opt.GetChild<int>("dmgApp", (int)mDmgApp);
		mMaskLimit = opt.GetChild<int>("mask", mMaskLimit);

		// Server options may contain an override
		mWar = TNManager.GetServerOption<bool>("war", mWar);
		mAllowPlayerShips = TNManager.GetServerOption<bool>("playerShips", mAllowPlayerShips);
		mChallenge = TNManager.GetServerOption<float>("challenge", mChallenge);
		mDamage = TNManager.GetServerOption<float>("damage", mDamage);
		mCap = TNManager.GetServerOption<bool>("capStats", mCap);

		// A sender newer than this build shows a dialog whose close callback disconnects. A sender
		// older than minVersion only flags the options for an admin to resend on the next join.
		if (ver > version)
		{
			UIDialogWindow.Show(Localization.Get("Version mismatch"), Localization.Get("Version mismatch info"), null, () =>
				{
					TNManager.Disconnect();
				}
			);
		}
		else if (ver < minVersion) mUpdateOptions = true;
	}

	/// <summary>
	/// "Ships" node from the data file.
	/// </summary>

	static public DataNode ships { get { return (data != null) ? data.GetChild("Ships") : null; } }

	/// <summary>
	/// Convenience function that returns the node for the specified ship.
	/// </summary>

	static public DataNode GetShipData (string type)
	{
		DataNode node = ships;
		// Returns null when there is no "Ships" node or it has no children. An unknown type falls
		// back to the first ship entry.
		if (node == null || node.children.size == 0) return null;
		DataNode child = node.GetChild(type);
		return (child != null) ? child : node.children[0];
	}

	static public DataNode GetShipData (GameObject prefab)
	{
		DataNode node = ships;
		// Unlike the string overload, an unknown prefab name returns null instead of the first
		// ship.
		return (node != null) ? ships.GetChild(prefab.name) : null;
	}

	/// <summary>
	/// Convenience function that returns the stats node for the specified ship.
	/// </summary>

	static public DataNode GetShipStats (string type)
	{
		DataNode node = GetShipData(type);
		if (node == null) return null;
		return node.GetChild("Stats");
	}

	static public DataNode GetShipStats (GameObject prefab)
	{
		DataNode node = ships;
		if (node == null) return null;
		// Returns the "Stats" child of the ship named after the prefab, or null when either level
		// is missing.
		DataNode child = ships.GetChild(prefab.name);
		return (child != null) ? child.GetChild("Stats") : null;
	}

	/// <summary>
	/// Get the raw resources that town of the specified climates should be producing.
	/// </summary>

	static public string GetTownResources (ZoneData.Climate climate)
	{
		// Loads config on demand. The climate's integer value plus 4 selects a child of "Town
		// Production", and that child's name is returned; an index past the end gives null.
		if (mTownProduction == null) Load();
		int index = (int)climate + 4;
		return (mTownProduction != null && index < mTownProduction.children.size) ? mTownProduction.children[index].name : null;
	}

	/// <summary>
	/// Convenience function that returns the random quest node for the specified type of quest.
	/// </summary>

	static public DataNode GetQuest (string questType)
	{
		// Requires loaded data with a "Quests" node; only the quest-type child may be missing,
		// which returns null.
		return data.GetChild("Quests").GetChild(questType);
	}

	static public float GenerateRandomTint (RandomGenerator rand)
	{
		if (rand == null) rand = random;
		// The uniform roll is mapped to -1..1, then 1 - (1-|t|)^3 is applied with the sign kept,
		// which pushes values toward the ends. The result is mapped back to 0..1 and inverted. A
		// roll of 0.75 gives t = 0.5, curved to 0.875, and returns 0.0625; a roll of 0.5 returns
		// 0.5.
		float tint = rand.Range(0f, 1f);
		tint = tint * 2f - 1f;

		if (tint < 0f)
		{
			tint = -tint;
			tint = 1f - tint;
			tint *= tint * tint;
			tint = 1f - tint;
			tint = -tint;
		}
		else
		{
			tint = 1f - tint;
			tint *= tint * tint;
			tint = 1f - tint;
		}

		return 1f - (tint * 0.5f + 0.5f);
	}

	/// <summary>
	/// Generate a random dark or light color.
	/// </summary>

	static public Color GenerateRandomColor (RandomGenerator rand)
	{
		// rand must not be null; there is no default here. Half of the results are dark, with
		// channels 0.2..0.4, and the rest light, with channels 0.65..1.
		float val = rand.value;
		if (val < 0.5f) return new Color(rand.Range(0.2f, 0.4f), rand.Range(0.2f, 0.4f), rand.Range(0.2f, 0.4f));
		return new Color(rand.Range(0.65f, 1f), rand.Range(0.65f, 1f), rand.Range(0.65f, 1f));
	}

	static public void GenerateRandomColors (RandomGenerator rand, out Color c0, out Color c1)
	{
		c0 = GenerateRandomColor(rand);
		c1 = GenerateRandomColor(rand);
	}

	/// <summary>
	/// Generate random paint colors for custom ship hulls.
	/// </summary>

	static public PlayerItem GenerateRandomPaint (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		PlayerItem item = new PlayerItem();
		item.name = Localization.Get("Paint");
		
		Color color;

		// One paint in five uses a default hull color, split evenly between the two. The rest use
		// an independently curved tint per channel.
		if (rand.value < 0.2f)
		{
			if (rand.value < 0.5f) color = defaultHull0;
			else color = defaultHull1;
		}
		else
		{
			color = new Color(GenerateRandomTint(rand), GenerateRandomTint(rand), GenerateRandomTint(rand));
		}
		// The color travels as an encoded string in info, not as a stat.
		item.info = NGUIText.EncodeColor(color);
		item.icon = "Icon - Paint";
		item.type = "Paint";
		// Customization price is 75..125 scaled by the zone's reward multiplier and rounded.
		item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));
		if (onGeneratePaint != null) onGeneratePaint(item);
		return item;
	}

	/// <summary>
	/// Generate random dye colors for custom ship sails.
	/// </summary>

	static public PlayerItem GenerateRandomDye (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		PlayerItem item = new PlayerItem();
		item.name = Localization.Get("Dye");
		// About 15% of dyes are plain white; the rest use random curved tints per channel.
		Color color = (rand.value < 0.15f) ? Color.white : new Color(GenerateRandomTint(rand), GenerateRandomTint(rand), GenerateRandomTint(rand));
		item.info = NGUIText.EncodeColor(color);
		item.icon = "Icon - Dye";
		item.type = "Dye";
		item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));
		if (onGenerateDye != null) onGenerateDye(item);
		return item;
	}

	/// <summary>
	/// Generate a random symbol from the list of pre-loaded symbols.
	/// </summary>

	static public PlayerItem GenerateRandomSymbol (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		// Returns null when neither the server nor config supplies symbols, so callers of
		// GenerateRandomCustomization and GenerateRandomItem can receive null.
		if (symbols == null) return null;
		PlayerItem item = new PlayerItem();
		item.name = Localization.Get("Symbol");
		item.info = symbols[rand.Range(symbols.Length)];
		item.type = "Symbol";
		item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));
		if (onGenerateSymbol != null) onGenerateSymbol(item);
		return item;
	}

	/// <summary>
	/// Generate a random customization item: a symbol, paint or dye.
	/// </summary>

	static public PlayerItem GenerateRandomCustomization (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		// Splits a single roll into roughly equal thirds for symbol, paint and dye.
		float val = rand.value;
		if (val < 0.333f) return GenerateRandomSymbol(rand);
		if (val < 0.667f) return GenerateRandomPaint(rand);
		return GenerateRandomDye(rand);
	}

	/// <summary>
	/// Generate a useless item.
	/// </summary>

	static public PlayerItem GenerateRandomFluffItem(RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		float val = rand.value;

		PlayerItem item = new PlayerItem();
		// Fluff items get a price and quality 10 but no type, and no generate hook runs for them.
		item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * rand.Range(75, 125));
		item.quality = 10;

		if (val < 0.5f)
		{
			item.icon = "Icon - Barrels";
			item.name = Localization.Get("Popcorn");
			item.info = Localization.Get("Popcorn Info");
			return item;
		}

		item.name = Localization.Get("Tissues");
		item.info = Localization.Get("Tissues Info");
		return item;
	}

	/// <summary>
	/// Generate a random quest item.
	/// </summary>

	static public PlayerItem GenerateRandomQuest (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		PlayerItem item = new PlayerItem();
		item.name = Localization.Get("Sealed Letter");
		// The info key appends an index drawn with rand.Range(3) to select the localized text
		// variant.
		item.info = Localization.Get("Starts a Quest" + rand.Range(3));
		// The quest level is capped at the zone's loot level.
		item.SetStat("Level", Mathf.Min(MyPlayer.desiredChallengeLevel, GameZone.lootLevel));
		item.icon = "Item - Scroll";
		item.gold = 1;
		item.quality = 10;

		float val = rand.value;

		// Above challenge level 11, a player who has neither unlocked the Zeppelin nor holds its
		// quest item gets the roll doubled. Only a doubled roll can reach the final diagram
		// branch; for example, 0.6 becomes 1.2.
		if (GameZone.challengeLevel > 11)
		{
			// MyPlayer.data must be available here, since GetChild is called on it directly.
			DataNode child = MyPlayer.data.GetChild("Unlocks");

			if (child == null || (!child.GetChild<bool>("Zeppelin") && !(GamePlayer.me.HasItemQuest("QuestZPL"))))
			{
				val *= 2f;
			}
		}

		// Quest kind comes from the roll: below 0.4 an exchange, below 0.8 an uncover-shipment
		// quest, up to 1.0001 a legacy quest node, and above that the diagram.
		if (val < 0.4f)
		{
			item.quest = new DataNode("Quest", typeof(QuestExchange).ToString());
		}
		else if (val < 0.8f)
		{
			// Search quest
			item.quest = new DataNode("Quest", typeof(QuestUncoverShipment).ToString());
		}
		else if (val < 1.0001f)
		{
			// Legacy quest
			item.quest = new DataNode("Quest");
			item.quest.SetChild("legacy", true);
		}
		else
		{
			// Diagram item that starts a special quest
			string questName = typeof(QuestZPL).ToString();
			item.name = Localization.Get(questName);
			item.info = Localization.Get(questName + " Item Info");
			item.quest = new DataNode("Quest", questName);
			item.icon = "Item - Diagram";
			item.quality = 14;
		}

		if (onGenerateQuest != null) onGenerateQuest(item);
		return item;
	}

	/// <summary>
	/// Generate a standard special random item.
	/// </summary>

	static public PlayerItem GenerateRandomSpecial (int level, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		PlayerItem item = new PlayerItem();

		// Three quarters of specials are ammo-type items; the rest are water launchers.
		if (rand.value < 0.75f)
		{
			float val = rand.value;
			// Above level 10 the roll is stretched by 1.25, so rolls over 0.8 pass 1 and yield a
			// mortar; 0.9 becomes 1.125.
			if (level > 10) val *= 1.25f;

			if (val > 1f)
			{
				item.name = Localization.Get("Mortar");
				item.type = "Special";
				item.info = Localization.Get("Mortar Info");
				item.icon = "Item - Mortar";
				item.AddStat(GameTools.statExplosive, 1);
				item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 1000);
				item.quality = 12;
				item.attachables = new string[] { "SkillMortar" };
			}
			else if (val > 0.65f)
			{
				item.name = Localization.Get("Explosive Ammo");
				item.type = "Special";
				item.info = Localization.Get("Explosive Ammo Info");
				item.icon = "Item - Barrel 3";
				item.quality = 12;
				item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500);
				item.AddStat(GameTools.statExplosive, 1);
			}
			else if (val > 0.35f)
			{
				item.name = Localization.Get("Corrosive Ammo");
				item.type = "Special";
				item.info = Localization.Get("Corrosive Ammo Info");
				item.icon = "Item - Barrel 2";
				item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500);
				item.quality = 12;
				item.AddStat(GameTools.statCorrosive, 1);
			}
			else
			{
				item.name = Localization.Get("Shredding Ammo");
				item.type = "Special";
				item.info = Localization.Get("Shredding Ammo Info");
				item.icon = "Item - Barrel 4";
				item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500);
				item.quality = 12;
				item.AddStat(GameTools.statShredding, 1);
			}
		}
		else
		{
			item.name = Localization.Get("Water Launcher");
			item.type = "Special";
			item.info = Localization.Get("Water Launcher Info");
			item.icon = "Item - Barrel 5";
			item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500);
			item.quality = 12;
			item.attachables = new string[] { "SkillWater" };
		}

		// Above level 20 any special has a 2% chance to become sticky, with a higher price and
		// quality 15. This roll comes from UnityEngine.Random rather than rand, so a seeded rand
		// does not fix its outcome.
		if (level > 20 && UnityEngine.Random.value < 0.02f)
		{
			item.AddStat(GameTools.statSticky, 1);
			item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 2500);
			item.quality = 15;
		}
		
		if (onGenerateSpecial != null) onGenerateSpecial(item);
		return item;
	}

	/// <summary>
	/// Set random stats on the item, determining its final value.
	/// </summary>

	static int SetItemStats (PlayerItem item, string[] statNames, float[] split, float statMultiplier, RandomGenerator rand)
	{
		// Each weight is jittered by 0.7..1.3 and the weights are normalized to sum 1, so only
		// their ratios matter. Each normalized weight times statMultiplier is rounded into a stat,
		// and the rounded stats are summed and returned. Tracing {16,8,6,8,2} with no jitter and a
		// multiplier of 40 gives 16, 8, 6, 8 and 2, a total of 40. The split array passed in is
		// modified, and statNames must line up with it index by index.
		if (rand == null) rand = random;
		int[] stats = new int[split.Length];
		float sum = 0f;

		for (int i = 0, imax = split.Length; i < imax; ++i)
		{
			split[i] *= rand.Range(0.7f, 1.3f);
			sum += split[i];
		}

		sum = 1f / sum;

		for (int i = 0, imax = split.Length; i < imax; ++i)
		{
			split[i] *= sum;
		}
		int total = 0;

		for (int i = 0, imax = split.Length; i < imax; ++i)
		{
			int val = Mathf.RoundToInt(statMultiplier * split[i]);
			stats[i] = val;
			total += val;
		}

		for (int i = 0; i < statNames.Length; ++i)
		{
			// Stats that round to zero are not added, but they still count toward the total, as
			// zero.
			if (stats[i] != 0) item.AddStat(statNames[i], stats[i]);
		}
		return total;
	}

	/// <summary>
	/// Because base items now use 40 stat points instead of 20, the NPC stat multiplier function needs to scale based upon whether the item is a base item or not.
	/// </summary>

	static public float GetItemStatMultiplier (int level, int quality, float multiplier = 20f)
	{
		// Quality 0 means no quality was given, and a bonus is derived from the level thresholds
		// 4, 8, 12 and 15. Otherwise the bonus is quality - 10, floored at 0.
		if (quality == 0)
		{
			if (level > 4) ++quality;
			if (level > 8) ++quality;
			if (level > 12) ++quality;
			if (level > 15) ++quality;
		}
		else
		{
			quality -= 10;
			if (quality < 0) quality = 0;
		}

		// Example: level 4, quality 12 and sum 40 give q = 2, so (1 + 6/4) × 1.2 × 40 = 120.
		return (1f + (level + quality) * 0.25f) * (1f + quality * 0.1f) * multiplier;
	}

	public static int GetItemLevel (float stats, int quality, float baseItemStatSum = 34)
	{
		// Undoes GetItemStatMultiplier. Tracing 120 points, quality 12 and a sum of 40: 3, divided
		// by 1.2 gives 2.5, and (2.5 - 1) × 4 - 2 = 4, so level 4 is recovered. Negative results
		// clamp to 0.
		stats /= baseItemStatSum;

		quality -= 10;
		if (quality < 0) quality = 0;
		if (quality > 5) quality = 5;
		stats /= (1f + quality * 0.1f);

		int l = Mathf.RoundToInt((stats - 1f) * 4f - quality);
		return (l < 0) ? 0 : l;
	}

	public static float GetBaseItemStatSum (string itemType)
	{
		// Main equipment is tuned around 40 points and specialists around 20. Unknown types return
		// 1.
		if (itemType == "Hull") return 40;
		if (itemType == "Sails") return 40;
		if (itemType == "Cannons") return 40;
		if (itemType == "Ammo") return 40;
		if (itemType == "Crew") return 40;
		if (itemType == "Captain") return 40;
		if (itemType == "Specialist") return 20;
		return 1;
	}

	/// <summary>
	/// Convenience function that gets the item stats multiplier for the specified NPC level.
	/// </summary>

	static public float GetNPCStatMultiplier (int level)
	{
		// Level 0 yields no stats. Level 1 uses a 10-point base and quality 10. Higher bands step
		// the assumed quality from 10 up to 15, and level 30 and above raise the base to 25. For
		// example, level 5 maps to quality 11: (1 + 6/4) × 1.1 × 20 = 55.
		if (level == 0)
		{
			return 0f;
		}
		else if (level == 1)
		{
			return GetItemStatMultiplier(level, 10, 10f);
		}
		else if (level < 4)
		{
			return GetItemStatMultiplier(level, 10, 20f);
		}
		else if (level < 6)
		{
			return GetItemStatMultiplier(level, 11, 20f);
		}
		else if (level < 9)
		{
			return GetItemStatMultiplier(level, 12, 20f);
		}
		else if (level < 13)
		{
			return GetItemStatMultiplier(level, 13, 20f);
		}
		else if (level < 18)
		{
			return GetItemStatMultiplier(level, 14, 20f);
		}
		else if (level < 30)
		{
			return GetItemStatMultiplier(level, 15, 20f);
		}
		else
		{
			return GetItemStatMultiplier(level, 15, 25f);
		}
	}

	static public int GetRandomQuality (float multiplier, RandomGenerator rand = null) { return GetRandomQuality(multiplier, 0, rand); }

	static public int GetRandomQuality (float multiplier, int additional, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		int quality = 10;
		// Dividing the roll by the multiplier makes small values likelier when the multiplier is
		// high. Each higher quality needs a roll ten times smaller. With a multiplier of 2, a roll
		// of 0.15 becomes 0.075 and gives quality 11.
		float val = rand.value / multiplier;

		if (val < 0.00001f) quality = 15;
		else if (val < 0.0001f) quality = 14;
		else if (val < 0.001f) quality = 13;
		else if (val < 0.01f) quality = 12;
		else if (val < 0.1f) quality = 11;

		// The additional offset and a +1 above challenge level 12 are applied before the cap at
		// 15.
		quality += additional;
		if (GameZone.challengeLevel > 12) ++quality;
		return (quality < 15) ? quality : 15;
	}

	static string RandomAmmoStat (RandomGenerator rg)
	{
		float value = rg.value;
		// An even quarter chance for each of the four ammo stats.
		if (value < 0.25f) return GameTools.statAccuracy;
		if (value < 0.50f) return GameTools.statRange;
		if (value < 0.75f) return GameTools.statPiercing;
		else return GameTools.statCrit;
	}

	static string RandomCaptainStat (RandomGenerator rg)
	{
		float v = rg.value;
		// An even one-in-five chance for each captain stat.
		if (v < 0.200f) return GameTools.statDamage;
		if (v < 0.400f) return GameTools.statMobility;
		if (v < 0.600f) return GameTools.statArmor;
		if (v < 0.800f) return GameTools.statAccuracy;
		else return GameTools.statDiplomacy;
	}

	/// <summary>
	/// Generate a random tool.
	/// </summary>

	static public PlayerItem GenerateRandomTool (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		var item = new PlayerItem();
		item.type = "Tool";
		var r = rand.value;

		// Tool odds are 1% fog light, 49% grappling hook, 35% spyglass and 15% diving suit, with
		// price and quality rising with rarity.
		if (r < 0.01f)
		{
			item.icon = "Item - Lantern";
			item.name = Localization.Get("Fog Light");
			item.info = Localization.Get("Fog Light Info");
			item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 500);
			item.quality = 15;
			item.attachables = new string[] { "BuffSight" };
		}
		else if (r < 0.50f)
		{
			item.icon = "Item - Hook";
			item.name = Localization.Get("Grappling Hook");
			item.info = Localization.Get("Grappling Hook Info");
			item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 100);
			item.quality = 12;
			item.attachables = new string[] { "PickupItems" };
		}
		else if (r < 0.85f)
		{
			item.icon = "Item - Spyglass";
			item.name = Localization.Get("Spyglass");
			item.info = Localization.Get("Spyglass Info");
			item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 200);
			item.quality = 13;
			item.attachables = new string[] { "Spyglass" };
		}
		else
		{
			item.icon = "Item - Diving Suit";
			item.name = Localization.Get("Diving Suit");
			item.info = Localization.Get("Diving Suit Info");
			item.gold = Mathf.RoundToInt(GameZone.rewardMultiplier * 400);
			item.quality = 14;
			item.attachables = new string[] { "SkillDivingSuit" };
		}

		if (onGenerateTool != null) onGenerateTool(item);
		return item;
	}

	static public PlayerItem GenerateItemStub (int quality, string type, Prefix prefix, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		PlayerItem item = new PlayerItem();
		item.type = type;
		// Naming uses rand, but a quality of 0 is rolled from the shared random using the
		// challengeMultiplier. Values above 15 are capped; nothing raises values below 10.
		item.name = GetRandomItemName(type, prefix, rand);

		if (quality == 0) quality = GetRandomQuality(GameConfig.challengeMultiplier);
		if (quality > 15) quality = 15;
		item.quality = quality;
		return item;
	}


	static public PlayerItem GenerateUnnamedItemStub (int quality, string type, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		PlayerItem item = new PlayerItem();
		item.type = type;

		// Same quality handling as GenerateItemStub, but the name is left for the caller, since
		// captains and specialists are named after their stats are set.
		if (quality == 0) quality = GetRandomQuality(GameConfig.challengeMultiplier);
		if (quality > 15) quality = 15;
		item.quality = quality;
		return item;
	}

	/// <summary>
	/// Generate a random bias, balancing out the bias weights.
	/// </summary>

	static Bias GetRandomBias (RandomGenerator rand)
	{
		// Bias odds are 40% balanced and 20% each for defense, offense and support.
		var v = rand.value;
		if (v < 0.4f) return Bias.Balanced;
		if (v < 0.6f) return Bias.Defense;
		if (v < 0.8f) return Bias.Offense;
		return Bias.Support;
	}

	public enum Bias
	{
		/// <summary>
		/// None tells the equipment generators to roll a bias with GetRandomBias.
		/// </summary>
		None,
		Balanced,
		Defense,
		Offense,
		Support,
	}

	public enum DamageApplication
	{
		Host,
		Source,
		Target,
	}

	public enum Prefix
	{
		/// <summary>
		/// Auto uses the plain localized type name. The other prefixes select a numbered name pool
		/// counted by the config entry "&lt;Prefix&gt; Types".
		/// </summary>
		Auto,
		Wood,
		Cloth,
		Metal,
		Person,
	}

	public delegate void GenerateDelegate (PlayerItem item);
	public delegate void OnConfigLoaded ();

	/// <summary>
	/// Generate a semi-random hull.
	/// </summary>

	static public PlayerItem GenerateRandomHull (int level, int quality, RandomGenerator rand = null, Bias bias = Bias.None)
	{
		// Equipment generators share the same order. They pick a bias, create a stub to settle
		// quality, derive the stat multiplier from level, quality and base sum, choose names and
		// weights by bias, then let SetItemStats turn the weights into stats and use the total for
		// price and salvage.
		if (rand == null) rand = random;
		if (bias == Bias.None) bias = GetRandomBias(rand);
		PlayerItem item = GenerateItemStub(quality, GameTools.statHull, Prefix.Wood, rand);
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Hull"));

		string[] names;
		float[] split;

		if (bias == Bias.Balanced)
		{
			// All stats are balanced
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
			split = new float[] { 16f, 8f, 6f, 8f, 2f };
		}
		else if (bias == Bias.Defense)
		{
			// Defense bias -- more defense, sacrifice a little bit of mobility
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor };
			split = new float[] { 22f, 4f, 4f, 10f };
		}
		else if (bias == Bias.Offense)
		{
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor };
			split = new float[] { 18f, 6f, 6f, 10f };
		}
		else
		{
			// Support bias -- more diplomacy, sacrifice mobility for it
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
			split = new float[] { 14f, 4f, 4f, 12f, 6f };
		}

		int statMax = SetItemStats(item, names, split, statMultiplier, rand);
		item.gold = GetItemValue(level, item.quality, statMax, rand);
		// Hull salvage yields three wood per stat point.
		item.SetSalvage("wood", statMax * 3);
		item.icon = "Item - Armor";
		if (onGenerateHull != null) onGenerateHull(item);
		return item;
	}

	/// <summary>
	/// Generate a semi-random set of sails.
	/// </summary>

	static public PlayerItem GenerateRandomSails (int level, int quality, RandomGenerator rand = null, Bias bias = Bias.None)
	{
		if (rand == null) rand = random;
		if (bias == Bias.None) bias = GetRandomBias(rand);
		PlayerItem item = GenerateItemStub(quality, GameTools.statSails, Prefix.Cloth, rand);
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Sails"));

		string[] names;
		float[] split;

		if (bias == Bias.Balanced)
		{
			names = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
			split = new float[] { 16f, 8f, 8f, 4f, 4f };
		}
		else if (bias == Bias.Defense)
		{
			// Defense bias -- sacrifice diplomacy
			names = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor };
			split = new float[] { 20f, 4f, 8f, 8f };
		}
		else if (bias == Bias.Offense)
		{
			names = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
			split = new float[] { 14f, 6f, 8f, 6f, 6f };
		}
		else
		{
			names = new string[] { GameTools.statSails, GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy };
			split = new float[] { 12f, 6f, 6f, 8f, 8f };
		}

		// Sails get a price and icon but no salvage.
		int statMax = SetItemStats(item, names, split, statMultiplier, rand);
		item.gold = GetItemValue(level, item.quality, statMax, rand);
		item.icon = "Item - Sails";
		if (onGenerateSails != null) onGenerateSails(item);
		return item;
	}

	/// <summary>
	/// Genearte a semi-random set of cannons.
	/// </summary>

	static public PlayerItem GenerateRandomCannons (int level, int quality, RandomGenerator rand = null, Bias bias = Bias.None)
	{
		if (rand == null) rand = random;
		if (bias == Bias.None) bias = GetRandomBias(rand);
		PlayerItem item = GenerateItemStub(quality, "Cannons", Prefix.Metal, rand);
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Cannons"));

		float[] split;
		string[] names;

		if (bias == Bias.Balanced)
		{
			// RandomAmmoStat can name a stat already in this list, which gives that stat a second
			// weighted entry.
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, RandomAmmoStat(rand) };
			split = new float[] { 6f, 8f, 10f, 6f, 4f, 6f };
		}
		else if (bias == Bias.Defense)
		{
			// Defense bias -- increase piercing, reduce damage a little bit
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statHull, RandomAmmoStat(rand) };
			split = new float[] { 4f, 10f, 8f, 4f, 8f, 4f, 2f };
		}
		else if (bias == Bias.Offense)
		{
			// Offensive bias -- more damage
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing };
			split = new float[] { 12f, 8f, 10f, 8f, 2f };
		}
		else
		{
			// Support bias -- more diplomacy, less damage
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statDiplomacy };
			split = new float[] { 2f, 12f, 12f, 4f, 10f };
		}

		int statMax = SetItemStats(item, names, split, statMultiplier, rand);
		item.gold = GetItemValue(level, item.quality, statMax, rand);
		item.icon = "Item - Cannon";
		// Cannon salvage yields three powder per stat point.
		item.SetSalvage("powder", statMax * 3);
		if (onGenerateCannons != null) onGenerateCannons(item);
		return item;
	}

	/// <summary>
	/// Generate a semi-random set of ammo.
	/// </summary>

	static public PlayerItem GenerateRandomAmmo (int level, int quality, RandomGenerator rand = null, Bias bias = Bias.None)
	{
		if (rand == null) rand = random;
		if (bias == Bias.None) bias = GetRandomBias(rand);
		PlayerItem item = GenerateItemStub(quality, "Ammo", Prefix.Metal, rand);
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Ammo"));

		float[] split;
		string[] names;

		if (bias == Bias.Balanced)
		{
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, RandomAmmoStat(rand) };
			split = new float[] { 10f, 8f, 4f, 6f, 8f, 4f };
		}
		else if (bias == Bias.Defense)
		{
			// Defense bias -- more piercing, less accuracy
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statHull };
			split = new float[] { 8f, 10f, 2f, 4f, 12f, 4f };
		}
		else if (bias == Bias.Offense)
		{
			// Offensive bias -- more damage
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing };
			split = new float[] { 16f, 8f, 4f, 6f, 6f };
		}
		else
		{
			// Support bias -- more diplomacy, less damage
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statDiplomacy };
			split = new float[] { 8f, 12f, 6f, 4f, 6f, 4f };
		}

		int statMax = SetItemStats(item, names, split, statMultiplier, rand);
		item.gold = GetItemValue(level, item.quality, statMax, rand);
		item.icon = "Item - Ammo";
		// Ammo salvage yields one stone and two powder per stat point.
		item.SetSalvage("stone", statMax);
		item.SetSalvage("powder", statMax * 2);
		if (onGenerateAmmo != null) onGenerateAmmo(item);
		return item;
	}

	/// <summary>
	/// Generate a semi-random set of crew.
	/// </summary>

	static public PlayerItem GenerateRandomCrew (int level, int quality, RandomGenerator rand = null, Bias bias = Bias.None)
	{
		if (rand == null) rand = random;
		if (bias == Bias.None) bias = GetRandomBias(rand);
		PlayerItem item = GenerateItemStub(quality, "Crew", Prefix.Person, rand);
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Crew"));

		string[] names;
		float[] split;

		if (bias == Bias.Balanced)
		{
			names = new string[] { GameTools.statSails, GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statArmor, GameTools.statPiercing, GameTools.statDiplomacy };
			split = new float[] { 4f, 4f, 4f, 6f, 4f, 4f, 8f, 6f };
		}
		else if (bias == Bias.Defense)
		{
			names = new string[] { GameTools.statSails, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statArmor, GameTools.statPiercing, GameTools.statDiplomacy, GameTools.statHull };
			split = new float[] { 6f, 2f, 4f, 2f, 8f, 10f, 4f, 4f };

			// Above quality 13, half of defense crews raise the defense spec by one and lower
			// offense or support by one; the other half take a random spec swap. These spec stats
			// are added before SetItemStats and do not count in its total.
			if (item.quality > 13)
			{
				if (rand.value < 0.5f)
				{
					item.AddStat(GameTools.specDefense, 1);
					item.AddStat((rand.value < 0.5f) ? GameTools.specOffense : GameTools.specSupport, -1);
				}
				else AddRandomSpec(item, rand);
			}
		}
		else if (bias == Bias.Offense)
		{
			names = new string[] { GameTools.statDamage, GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statPiercing, GameTools.statDiplomacy };
			split = new float[] { 8f, 6f, 10f, 8f, 6f, 2f };

			if (item.quality > 13)
			{
				if (rand.value < 0.5f)
				{
					item.AddStat(GameTools.specOffense, 1);
					item.AddStat((rand.value < 0.5f) ? GameTools.specDefense : GameTools.specSupport, -1);
				}
				else AddRandomSpec(item, rand);
			}
		}
		else
		{
			names = new string[] { GameTools.statCrit, GameTools.statAccuracy, GameTools.statRange, GameTools.statArmor, GameTools.statPiercing, GameTools.statDiplomacy };
			split = new float[] { 8f, 8f, 4f, 2f, 8f, 12f };

			if (item.quality > 13)
			{
				if (rand.value < 0.5f)
				{
					item.AddStat(GameTools.specSupport, 1);
					item.AddStat((rand.value < 0.5f) ? GameTools.specDefense : GameTools.specOffense, -1);
				}
				else AddRandomSpec(item, rand);
			}
		}

		int statMax = SetItemStats(item, names, split, statMultiplier, rand);
		item.gold = GetItemValue(level, item.quality, statMax, rand);
		item.icon = "Item - Crew";
		// Crew and captain salvage yields two experience per stat point.
		item.SetSalvage("xp", statMax * 2);
		if (onGenerateCrew != null) onGenerateCrew(item);
		return item;
	}

	/// <summary>
	/// Generate a random captain. Captains are built around their bias.
	/// </summary>

	static public PlayerItem GenerateRandomCaptain (int level, int quality, RandomGenerator rand = null, Bias bias = Bias.None)
	{
		if (rand == null) rand = random;
		if (bias == Bias.None) bias = GetRandomBias(rand);
		// Captains start unnamed, because the name is built after the stats are set.
		PlayerItem item = GenerateUnnamedItemStub(quality, "Captain", rand);
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Captain"));

		float[] split;
		string[] names;

		if (bias == Bias.Balanced)
		{
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statRange, GameTools.statArmor, GameTools.statDiplomacy, RandomCaptainStat(rand) };
			split = new float[] { 4, 4, 6, 4, 4, 8, 10 };
		}
		else if (bias == Bias.Defense)
		{
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statRange, GameTools.statArmor, GameTools.statDiplomacy, RandomCaptainStat(rand) };
			split = new float[] { 8, 2, 8, 2, 8, 6, 6 };

			if (item.quality > 13)
			{
				if (rand.value < 0.5f)
				{
					item.AddStat(GameTools.specDefense, 1);
					item.AddStat((rand.value < 0.5f) ? GameTools.specOffense : GameTools.specSupport, -1);
				}
				else AddRandomSpec(item, rand);
			}
		}
		else if (bias == Bias.Offense)
		{
			names = new string[] { GameTools.statHull, GameTools.statSpeed, GameTools.statMobility, GameTools.statRange, GameTools.statArmor, GameTools.statDiplomacy, GameTools.statCrit, GameTools.statDamage, RandomCaptainStat(rand) };
			split = new float[] { 4, 4, 2, 6, 6, 4, 4, 8, 2 };

			if (item.quality > 13)
			{
				if (rand.value < 0.5f)
				{
					item.AddStat(GameTools.specOffense, 1);
					item.AddStat((rand.value < 0.5f) ? GameTools.specDefense : GameTools.specSupport, -1);
				}
				else AddRandomSpec(item, rand);
			}
		}
		else
		{
			names = new string[] { GameTools.statSpeed, GameTools.statMobility, GameTools.statArmor, GameTools.statDiplomacy, GameTools.statAccuracy, RandomCaptainStat(rand) };
			split = new float[] { 4, 6, 8, 14, 2, 6 };

			if (item.quality > 13)
			{
				if (rand.value < 0.5f)
				{
					item.AddStat(GameTools.specSupport, 1);
					item.AddStat((rand.value < 0.5f) ? GameTools.specDefense : GameTools.specOffense, -1);
				}
				else AddRandomSpec(item, rand);
			}
		}

		int statMax = SetItemStats(item, names, split, statMultiplier, rand);
		// The captain's name wraps a random ship-style name, which draws from the shared random
		// rather than rand.
		item.name = Localization.Format("Named Captain", GenerateRandomName());
		item.gold = GetItemValue(level, item.quality, statMax, rand);
		item.icon = "Item - Captain";
		item.SetSalvage("xp", statMax * 2);
		if (onGenerateCaptain != null) onGenerateCaptain(item);
		return item;
	}

	static public void AddRandomSpec (PlayerItem item, RandomGenerator rand)
	{
		// Roughly a third each: one spec rises by one and one of the other two, chosen evenly,
		// falls by one.
		var val = rand.value;
		if (val < 0.33f)
		{
			item.AddStat(GameTools.specDefense, 1);
			item.AddStat((rand.value < 0.5f) ? GameTools.specOffense : GameTools.specSupport, -1);
		}
		else if (val < 0.67f)
		{
			item.AddStat(GameTools.specOffense, 1);
			item.AddStat((rand.value < 0.5f) ? GameTools.specDefense : GameTools.specSupport, -1);
		}
		else
		{
			item.AddStat(GameTools.specSupport, 1);
			item.AddStat((rand.value < 0.5f) ? GameTools.specDefense : GameTools.specOffense, -1);
		}
	}

	static public PlayerItem GenerateRandomSpecialist (int level, int quality, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		var item = GenerateUnnamedItemStub(quality, "Specialist", rand);
		// Specialists use the 20-point base sum, half that of other equipment.
		float statMultiplier = GetItemStatMultiplier(level, item.quality, GetBaseItemStatSum("Specialist"));

		// Specialists are completely random at this point.

		List<string> names = new List<string>();
		names.Add(GameTools.statHull);
		names.Add(GameTools.statDamage);
		names.Add(GameTools.statDiplomacy);
		names.Add(GameTools.statSpeed);
		names.Add(GameTools.statMobility);
		names.Add(GameTools.statAccuracy);
		names.Add(GameTools.statRange);
		names.Add(GameTools.statCrit);
		names.Add(GameTools.statArmor);
		names.Add(GameTools.statPiercing);

		float[] split;
		var val = rand.value;

		// Two to five stats, each with a quarter chance, each weighted randomly between 0.2 and 1.
		if (val < 0.25f)
		{
			split = new float[] { rand.Range(0.2f, 1f), rand.Range(0.2f, 1f), rand.Range(0.2f, 1f), rand.Range(0.2f, 1f), rand.Range(0.2f, 1f) };
		}
		else if (val < 0.5f)
		{
			split = new float[] { rand.Range(0.2f, 1f), rand.Range(0.2f, 1f), rand.Range(0.2f, 1f), rand.Range(0.2f, 1f) };
		}
		else if (val < 0.75f)
		{
			split = new float[] { rand.Range(0.2f, 1f), rand.Range(0.2f, 1f), rand.Range(0.2f, 1f) };
		}
		else
		{
			split = new float[] { rand.Range(0.2f, 1f), rand.Range(0.2f, 1f) };
		}

		var sss = new string[split.Length];

		// Pick distinct random stats
		for (int i = 0; i < split.Length; ++i)
		{
			// Removing each picked name from the pool keeps the chosen stats distinct; there are
			// always enough names, since at most five of ten are drawn.
			int index = rand.Range(names.size);
			sss[i] = names[index];
			names.RemoveAt(index);
		}

		var value = SetItemStats(item, sss, split, statMultiplier, rand);
		// The best stat is read before AddRandomSpec runs, so spec stats cannot become the named
		// stat.
		var bestStat = Localization.Get(item.highestStat);

		item.gold = GetItemValue(level, item.quality, value, rand);
		item.SetSalvage("xp", value * 2);

		// A role roll from rand.Range(100). Below 7 gives a spymaster; below 22 gives a
		// regeneration specialist unless quality is 15; otherwise a combat specialist. Quality 15
		// spymasters and combat specialists also get regeneration.
		int id = rand.Range(100);

		if (item.quality > 13)
		{
			 AddRandomSpec(item, rand);
		}

		if (id < 7)
		{
			item.name = Localization.Format("Spymaster Name", GenerateRandomName());
			item.info = Localization.Get("Spymaster Info");
			item.icon = "Item - Spymaster";

			if (item.quality > 14)
			{
				item.info += "\n\n" + Localization.Get("SpecialistRegen");
				item.attachables = new string[] { "Spymaster", "Regeneration" };
			}
			else
			{
				item.attachables = new string[] { "Spymaster" };
			}
		}
		else if (id < 22 && item.quality < 15)
		{
			item.name = Localization.Format("Named Specialist", bestStat, GenerateRandomName());
			item.info = Localization.Get("SpecialistRegen");
			item.icon = "Item - Specialist";
			item.attachables = new string[] { "Regeneration" };
		}
		else
		{
			item.name = Localization.Format("Named Specialist", bestStat, GenerateRandomName());
			item.info = Localization.Format("SpecialistStat", bestStat);
			item.icon = "Item - Specialist";

			if (item.quality > 14)
			{
				item.info += "\n\n" + Localization.Get("SpecialistRegen");
				item.attachables = new string[] { "CombatSpecialist", "Regeneration" };
			}
			else
			{
				item.attachables = new string[] { "CombatSpecialist" };
			}
		}

		if (onGenerateSpecialist != null) onGenerateSpecialist(item);
		return item;
	}

	/// <summary>
	/// Generate a standard item.
	/// </summary>

	static public PlayerItem GenerateRandomItem (int level, bool canBeCustomization, int quality, RandomGenerator rand = null)
	{
		// Returns null before data is loaded. The tool and customization checks each draw their
		// own roll.
		if (data == null) return null;
		if (rand == null) rand = random;

		if (rand.value < 0.01f)
		{
			return GenerateRandomTool(rand);
		}
		else if (canBeCustomization && rand.value < 0.2f)
		{
			return GenerateRandomCustomization(rand);
		}
		else
		{
			// The kind roll is scaled by level. Below level 2 it is multiplied by 0.78, which
			// keeps it under 0.78 and rules out specialists and specials. Above level 8 a factor
			// of 1.02 lets rolls of about 0.98 or more reach specials.
			float val = rand.value;

			if (level < 2)
			{
				val *= 0.78f;
			}
			else if (level > 8)
			{
				val *= 1.02f;
			}
			else if (level > 4)
			{
				val *= 1.01f;
			}

			// Caps the level at maximumChallengeLevel + 1 so stat scaling stays bounded.
			if (level > GameConfig.maximumChallengeLevel + 1) level = GameConfig.maximumChallengeLevel + 1;

			// Each of the six equipment kinds covers a 0.13-wide band of the roll; specialists
			// take the rest below 1.
			if (val < 0.13f)
			{
				return GenerateRandomHull(level, quality, rand);
			}
			else if (val < 0.26f)
			{
				return GenerateRandomSails(level, quality, rand);
			}
			else if (val < 0.39f)
			{
				return GenerateRandomCannons(level, quality, rand);
			}
			else if (val < 0.52f)
			{
				return GenerateRandomAmmo(level, quality, rand);
			}
			else if (val < 0.65f)
			{
				return GenerateRandomCrew(level, quality, rand);
			}
			else if (val < 0.78f)
			{
				return GenerateRandomCaptain(level, quality, rand);
			}
			else if (val < 1f)
			{
				return GenerateRandomSpecialist(level, quality, rand);
			}
			else
			{
				return GenerateRandomSpecial(level, rand);
			}
		}
	}

	/// <summary>
	/// Produce a random item name given the item's type, and the prefix to associate with it.
	/// </summary>

	static public string GetRandomItemName (string type, Prefix prefix, RandomGenerator rand)
	{
		if (rand == null) rand = random;
		if (prefix == Prefix.Auto) return Localization.Get(type);

		string category = prefix.ToString();
		// The number of name variants for the prefix comes from config. Zero falls back to the
		// plain type name; otherwise a random "<Prefix><index>" entry is inserted into "<type>
		// Item".
		int count = data.GetChild<int>(category + " Types");
		return count > 0 ? Localization.Format(type + " Item", Localization.Get(category + rand.Range(count))) : Localization.Get(type);
	}

	/// <summary>
	/// Get the value of an item based upon the specified stat points, however randomized they may be.
	/// </summary>

	public static int GetItemValue (int level, int quality, int points, RandomGenerator rand)
	{
		if (rand == null) rand = random;
		// The base is 5000 × GetItemCostMultiplier(level), jittered by 0.85..1.15, then scaled by
		// a quality factor. At level 4 with no jitter, 1000 becomes 2300 at quality 13 and 20000
		// at quality 15.
		float value = rand.Range(0.85f, 1.15f);
		int val = Mathf.RoundToInt(value * 5000f * GetItemCostMultiplier(level));

		if (quality > 14)
		{
			val = Mathf.RoundToInt(val * 20f);
		}
		else if (quality > 13)
		{
			val = Mathf.RoundToInt(val * 7f);
		}
		else if (quality > 12)
		{
			val = Mathf.RoundToInt(val * 2.3f);
		}
		else if (quality > 11)
		{
			val = Mathf.RoundToInt(val * 0.7f);
		}
		else if (quality > 10)
		{
			val = Mathf.RoundToInt(val * 0.3f);
		}
		else val = Mathf.RoundToInt(val * 0.2f);

		return val;
	}

	/// <summary>
	/// Generate a semi-random stat with the specified adjustment and base value.
	/// </summary>

	static public int RandomStat (int baseVal, int adjustment, ref int total)
	{
		// Adds the adjusted value into the caller's running total and returns it.
		int val = baseVal + adjustment;
		total += val;
		return val;
	}

	static public int Rnd10 ()
	{
		// The adjustment around the roll comes from mRand.Range(-1, 1). Rolls at the extremes push
		// further: 99 adds 3, above 94 adds 2 and above 74 adds 1, mirrored on the low side.
		int val = random.Range(100);
		int adj = mRand.Range(-1, 1);

		if (val == 99) return adj + 3;
		if (val > 94) return adj + 2;
		if (val > 74) return adj + 1;
		if (val == 0) return adj - 3;
		if (val < 5) return adj - 2;
		if (val < 25) return adj - 1;
		return adj;
	}

	static public int Rnd5 ()
	{
		// A milder version of Rnd10: a roll above 80 adds 1 and one below 20 subtracts 1.
		int val = random.Range(100);
		int adj = mRand.Range(-1, 1);

		if (val > 80) return adj + 1;
		if (val < 20) return adj - 1;
		return adj;
	}

	static public int Rnd3 ()
	{
		return mRand.Range(-1, 1);
	}

	public static void Load ()
	{
		// The config is parsed only once per run. Every reload clones that parse so mod merges
		// start from unmodified data.
		if (mLocalData == null)
		{
			byte[] bytes = Resources.Load<TextAsset>("Config/Config").bytes;
			mLocalData = DataNode.Read(bytes);
		}

		data = mLocalData.Clone();
		byte[] townNames = Resources.Load<TextAsset>("Config/Town Names").bytes;
		byte[] shipNames = Resources.Load<TextAsset>("Config/Ship Names").bytes;

		// Merge the data with that of loaded mods
		for (int i = 0; i < GlobalManager.enabledMods.size; ++i)
		{
			var m = GlobalManager.enabledMods[i];
			data.Merge(m.config, true);
		}

		DataNode loc = data.GetChild("Localization");

		if (loc != null)
		{
			// Each child of "Localization" is a language whose children are key and text pairs.
			for (int i = 0; i < loc.children.size; ++i)
			{
				var lang = loc.children[i];
				for (int b = 0; b < lang.children.size; ++b)
				{
					var kvp = lang.children[b];
					Localization.Set(lang.name, kvp.name, kvp.Get<string>());
				}
			}
		}

		// Chat-line counts are read from config; a missing entry gives no lines for that category.
		mHailSayCount = data.GetChild<int>("hailSay");
		mAttackSayCount = data.GetChild<int>("attackSay");
		mLowHealthSayCount = data.GetChild<int>("lowHealthSay");
		mHealSayCount = data.GetChild<int>("healedSay");
		mWaterSayCount = data.GetChild<int>("helpWaterSay");
		mDeathSayCount = data.GetChild<int>("deathSay");
		mProdSayCount = data.GetChild<int>("productionSay");
		mDemandSayCount = data.GetChild<int>("demandSay");
		mDrunkSayCount = data.GetChild<int>("drunkSay");
		mTipCount = data.GetChild<int>("tipCount");

		mTown0 = new List<string>();
		mTown1 = new List<string>();
		mTown2 = new List<string>();
		// The empty first entry lets a name skip its middle or last fragment.
		mTown1.Add(string.Empty);
		mTown2.Add(string.Empty);
		ByteReader reader = new ByteReader(townNames);

		for (; ; )
		{
			BetterList<string> list = reader.ReadCSV();
			// Reading stops at the end of the data or at the first empty row.
			if (list == null) break;
			if (list.size == 0) break;

			mTown0.Add(list[0]);
			// Every row adds a first fragment. The later columns add entries only when present and
			// non-empty, so the three lists can differ in length.
			if (list.size > 1 && !string.IsNullOrEmpty(list[1])) mTown1.Add(list[1]);
			if (list.size > 2 && !string.IsNullOrEmpty(list[2])) mTown2.Add(list[2]);
		}

		mShip0 = new List<string>();
		mShip1 = new List<string>();
		mShip2 = new List<string>();
		mShip1.Add(string.Empty);
		mShip2.Add(string.Empty);
		reader = new ByteReader(shipNames);

		for (; ; )
		{
			BetterList<string> list = reader.ReadCSV();
			if (list == null) break;
			if (list.size == 0) break;

			mShip0.Add(list[0]);
			if (list.size > 1 && !string.IsNullOrEmpty(list[1])) mShip1.Add(list[1]);
			if (list.size > 2 && !string.IsNullOrEmpty(list[2])) mShip2.Add(list[2]);
		}

		mTownProduction = data.GetChild("Town Production");

		DataNode prices = data.GetChild("Prices");
		// Prices are rebuilt on every load, and a duplicate name keeps the last value.
		mResourcePrices.Clear();

		if (prices != null && prices.children.size > 0)
		{
			for (int i = 0; i < prices.children.size; ++i)
			{
				var child = prices.children[i];
				var val = child.Get<int>();

				if (mResourcePrices.ContainsKey(child.name))
				{
					mResourcePrices[child.name] = val;
				}
				else
				{
					mResourcePrices.Add(child.name, val);
				}
			}
		}
	}

	static public string GenerateTownName (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;

		// Returns a placeholder until Load has filled the lists.
		if (mTown0 == null) return "Town";

		int type = 0;

		// The second roll is independent of the first. Odds are 15% for first plus middle, 25.5%
		// (0.85 × 0.3) for first plus last, and 59.5% for all three, where the middle and last can
		// be blank.
		if (rand.value < 0.15f)
		{
			type = 1;
		}
		else if (rand.value < 0.3f)
		{
			type = 2;
		}

		if (type == 1)
		{
			return mTown0[rand.Range(mTown0.size)] + mTown1[rand.Range(mTown1.size)];
		}
		else if (type == 2)
		{
			return mTown0[rand.Range(mTown0.size)] + mTown2[rand.Range(mTown2.size)];
		}
		else
		{
			return mTown0[rand.Range(mTown0.size)] + mTown1[rand.Range(mTown1.size)] + mTown2[rand.Range(mTown2.size)];
		}
	}

	/// <summary>
	/// Generate a uniquely named random ship.
	/// </summary>

	static public string GenerateUniqueShipName (RandomGenerator rg = null)
	{
		// Tries up to 100 random names and returns the first that no existing unit uses, or a
		// fixed name when all collide.
		for (int i = 0; i < 100; ++i)
		{
			var name = GenerateRandomName(rg);
			if (GameUnit.Find(name) == null) return name;
		}
		return "Pirate";
	}

	static public string GenerateRandomName (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;

		if (mShip0 == null) return "Ship";

		int type = 0;

		if (rand.value < 0.15f)
		{
			type = 1;
		}
		else if (rand.value < 0.3f)
		{
			type = 2;
		}

		if (type == 1)
		{
			return mShip0[rand.Range(mShip0.size)] + mShip1[rand.Range(mShip1.size)];
		}
		else if (type == 2)
		{
			return mShip0[rand.Range(mShip0.size)] + mShip2[rand.Range(mShip2.size)];
		}
		else
		{
			return mShip0[rand.Range(mShip0.size)] + mShip1[rand.Range(mShip1.size)] + mShip2[rand.Range(mShip2.size)];
		}
	}

	public delegate Reaction OnGetFactionReaction (int faction0, int faction1);
	public delegate Reaction OnGetUnitFactionReaction (GameUnit unit0, GameUnit unit1);

	static public OnGetFactionReaction onGetReaction;
	static public OnGetUnitFactionReaction onGetUnitReaction;

	public enum Reaction
	{
		Hostile,
		Neutral,
		Friendly,
	}

	static public Reaction GetReaction (int faction0, int faction1)
	{
		// A registered hook replaces the whole rule set.
		if (onGetReaction != null) return onGetReaction(faction0, faction1);

		// Faction 0 is hostile to every other faction. Otherwise war and duels are hostile, and
		// uncontested zones stay neutral.
		if (faction0 == faction1) return Reaction.Friendly;
		if (faction0 == 0 || faction1 == 0) return Reaction.Hostile;
		if (alwaysAtWar) return Reaction.Hostile;
		if (GameZone.regionType == GameZone.RegionType.Duel) return Reaction.Hostile;			// Duels are always hostile
		if (!GameZone.isContested) return GameConfig.Reaction.Neutral;
		return Reaction.Hostile;
	}

	static public Reaction GetReaction (GameUnit a, GameUnit b)
	{
		// A registered unit hook replaces all unit rules, including the self check.
		if (onGetUnitReaction != null) return onGetUnitReaction(a, b);

		if (a == b) return Reaction.Friendly;		// You're always friends with yourself
		if (a == null || b == null) return Reaction.Neutral;

		if (a is GameShip && b is GameShip)
		{
			// A smuggling ship without a player is hostile to ships that aren't smuggling, and vice versa
			if (a.player == null || b.player == null)
			{
				if (QuestSmuggle.IsActiveOn(a) != QuestSmuggle.IsActiveOn(b)) return Reaction.Hostile;
			}
		}

		if (a.factionID == b.factionID)
		{
			// Units of the same faction still consult the faction hook, if one is set.
			if (onGetReaction != null) return onGetReaction(a.factionID, b.factionID);
			return Reaction.Friendly;
		}

		// In contested zones, units of different non-zero factions are hostile. Outside battle and
		// capture-the-flag, a white flag on either unit makes them neutral.
		if (GameZone.isContested && a.factionID != 0 && b.factionID != 0)
		{
			if (GameZone.regionType == GameZone.RegionType.Battle || GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive) return Reaction.Hostile;
			return (a.HasBuff<BuffWhiteFlag>() || b.HasBuff<BuffWhiteFlag>()) ? Reaction.Neutral : Reaction.Hostile;
		}
		return GetReaction(a.factionID, b.factionID);
	}

	/// <summary>
	/// Get a faction with the given ID.
	/// </summary>

	static public DataNode GetFaction (int id)
	{
		// Faction IDs are indexes into the children of the factions node; out-of-range IDs return
		// null.
		if (id < 0) return null;
		var f = factions;

		if (f != null && id < f.children.size)
		{
			return f.children[id];
		}
		return null;
	}

	/// <summary>
	/// Faction's name, in a given language.
	/// </summary>

	static public string GetFactionName (int id)
	{
		if (id < 0) return null;
		var f = factions;

		if (f != null && id < f.children.size)
		{
			var fac = f.children[id];
			// A "name" value in the faction node, as sent by a server, wins over the localized
			// key.
			var name = fac.GetChild<string>("name");
			if (!string.IsNullOrEmpty(name)) return name;
			return Localization.Get(fac.name);
		}
		return null;
	}

	/// <summary>
	/// Faction's info, in a given language.
	/// </summary>

	static public string GetFactionInfo (int id)
	{
		if (id < 0) return null;
		var f = factions;

		if (f != null && id < f.children.size)
		{
			var fac = f.children[id];
			var info = fac.GetChild<string>("info");
			if (!string.IsNullOrEmpty(info)) return info;
			return Localization.Get(fac.name + " Info");
		}
		return null;
	}

	static public T Get <T> (string name, T defaultVal)
	{
		// Returns the default while data is not loaded.
		if (data != null) return data.GetChild<T>(name, defaultVal);
		return defaultVal;
	}

	/// <summary>
	/// Get the starting skills the specified faction possesses.
	/// </summary>

	static public string[] GetFactionSkills (int id)
	{
		var node = GetFaction(id);
		return (node != null) ? node.GetChild<string[]>("Skills") : null;
	}

	/// <summary>
	/// Tint color associated with the specified faction.
	/// </summary>

	static public Color GetFactionColor (int id)
	{
		Color col;

		// Missing factions cache white, so later lookups skip the search.
		if (!mFactionColors.TryGetValue(id, out col))
		{
			var node = GetFaction(id);
			col = (node != null) ? node.GetChild<Color>("color") : Color.white;
			mFactionColors[id] = col;
		}


		return col;
	}

	/// <summary>
	/// Get the color to tint text with for the specified faction.
	/// </summary>

	static public Color GetFactionTextColor (int id)
	{
		Color clr = GetFactionColor(id);
		// The factor 0.5 + 0.5 × the brightest channel pulls each channel toward white; bright
		// colors keep most of their hue. Gray 0.2 gives a factor of 0.6, and each channel becomes
		// 1 + (0.2 - 1) × 0.6 = 0.52.
		float max = 0.5f + 0.5f * Mathf.Max(clr.r, Mathf.Max(clr.g, clr.b));
		clr.r = Mathf.Lerp(1f, clr.r, max);
		clr.g = Mathf.Lerp(1f, clr.g, max);
		clr.b = Mathf.Lerp(1f, clr.b, max);
		return clr;
	}

	/// <summary>
	/// Experience multiplier associated with the specified faction.
	/// </summary>

	static public float GetFactionXpMultiplier (int id)
	{
		var node = GetFaction(id);
		if (node == null) return 1f;
		var mults = node.GetChild("Multipliers");
		if (mults == null) return 1f;

		var hull = mults.GetChild<float>(GameTools.statHull);
		var sails = mults.GetChild<float>(GameTools.statSails);
		var speed = mults.GetChild<float>(GameTools.statSpeed);
		var mob = mults.GetChild<float>(GameTools.statMobility);
		var dmg = mults.GetChild<float>(GameTools.statDamage);
		var acc = mults.GetChild<float>(GameTools.statAccuracy);
		var dip = mults.GetChild<float>(GameTools.statDiplomacy);

		// Each multiplier is clamped to 0.8..1.2, and the seven are averaged before the XP gain
		// rate is looked up.
		hull = Mathf.Clamp(hull, 0.8f, 1.2f);
		sails = Mathf.Clamp(sails, 0.8f, 1.2f);
		speed = Mathf.Clamp(speed, 0.8f, 1.2f);
		mob = Mathf.Clamp(mob, 0.8f, 1.2f);
		dmg = Mathf.Clamp(dmg, 0.8f, 1.2f);
		acc = Mathf.Clamp(acc, 0.8f, 1.2f);
		dip = Mathf.Clamp(dip, 0.8f, 1.2f);

		var mult = (hull + sails + speed + mob + dmg + acc + dip) / 7f;
		return GameTools.GetXpGainRate(mult);
	}

	/// <summary>
	/// "Talents" node from the data file.
	/// </summary>

	static public DataNode GetTalent (string name) { return data.GetChild("Talents", true).GetChild(name); }

	/// <summary>
	/// Convenience function to retrieve a value from the "Talents" section of the configuration file.
	/// </summary>

	static public float GetTalentValue (string talentName, string fieldName, int points, float defaultValue = 0f)
	{
		if (points == 0) return defaultValue;
		DataNode node = GetTalent(talentName);
		if (node == null) return defaultValue;
		// The talent node's own value is its maximum point count. The field holds a Vector2 range
		// that is interpolated by points: max 5 and 3 points gives the midpoint, and a one-point
		// talent returns the range start.
		int max = node.Get<int>();
		if (max < 1) return defaultValue;

		DataNode child = node.GetChild(fieldName);

		if (child != null)
		{
			Vector2 value = child.Get<Vector2>();
			return (max > 1) ? Mathf.Lerp(value.x, value.y, (points - 1f) / (max - 1f)) : value.x;
		}
		return defaultValue;
	}

	public static string GetResourceClimates (string resName)
	{
		// Accepts names of the form "Res<number>" and delegates with the number; anything else
		// gives an empty string.
		if (resName.Length > 3 && resName.StartsWith("Res"))
		{
			int resID = 0;
			if (int.TryParse(resName.Substring(3), out resID)) return GetResourceClimates(resID);
		}
		return string.Empty;
	}
	
	public static string GetResourceClimates (int resID)
	{
		string climates = string.Empty;
		if (mTownProduction == null) return climates;

		// Each production child's name is a string in which an 'x' at position resID marks the
		// resource. The child's index is turned into a climate through ZoneData.GetClimate, and
		// the localized climate names are joined with commas.
		for (int j = 0; j < mTownProduction.children.size; ++j)
		{
			string name = mTownProduction.children[j].name;

			if (resID < name.Length && name[resID] == 'x')
			{
				string c = Localization.Get(ZoneData.GetClimate(j).ToString());
				if (string.IsNullOrEmpty(climates)) climates = c;
				else climates = climates + ", " + c;
			}
		}
		return climates;
	}

	/// <summary>
	/// Get the multiplier based on the talent name and the number of points placed into it.
	/// </summary>

	static public float GetTalentStrength (string talentName, int points)
	{
		// Zero points short-circuit to 0 before any lookup.
		return (points > 0) ? GetTalentValue(talentName, "strength", points) : 0f;
	}

	static public float GetTalentDuration (string talentName, int points)
	{
		return (points > 0) ? GetTalentValue(talentName, "duration", points) : 0f;
	}

	/// <summary>
	/// Ensure that we always have a singleton instance.
	/// </summary>

	void Awake ()
	{
		// The first instance persists across scenes, registers the creation calls for networked
		// types, and loads preferences before config. Later copies destroy themselves.
		if (instance == null)
		{
			Debug.Log("Windward version " + UIVersion.Format(version));
			instance = this;
			mServerMods = null;
			mOnlineNotification = true;
			DontDestroyOnLoad(gameObject);

			TNManager.AddRCCs<GameBuilding>();
			TNManager.AddRCCs<GameTown>();
			TNManager.AddRCCs<GameShip>();
			TNManager.AddRCCs<Effect>();
			TNManager.AddRCCs<ExplodeSandBarrel>();
			TNManager.AddRCCs<ExplosiveProjectile>();

			LoadPlayerPrefs();
			Load();
			// "Easter Eggs"
			DateTime time = DateTime.Today;
			// Sets the holiday flag when today's date falls in a fixed window.
			if ((time.Month == 10 && time.Day > 25) || (time.Month == 11 && time.Day < 3)) isHalloween = true;
		}
		else Destroy(gameObject);
	}

	void OnDestroy ()
	{
		// Only the live instance clears the shared references.
		if (instance == this)
		{
			instance = null;
			data = null;
		}
	}

	static DataNode mFactions;

	/// <summary>
	/// Faction data, either received from the server or taken from the loaded configuration.
	/// </summary> 

	static public DataNode factions
	{
		get
		{
			// Server-sent factions take priority. Otherwise the config's "Factions" node is used,
			// loading config first if needed.
			if (mFactions != null) return mFactions;
			if (data == null) Load();
			return data.GetChild("Factions");
		}
	}

	/// <summary>
	/// Reset the faction data to build off of updated mods.
	/// </summary> 

	static public void ResetFactionData () { mFactions = null; }

	/// <summary>
	/// List of symbols the game has been made aware of.
	/// </summary> 

	static string[] mSymbols;

	static public string[] symbols
	{
		get
		{
			// Server-sent symbols take priority over the config list.
			if (mSymbols != null) return mSymbols;
			if (data == null) Load();
			return data.GetChild<string[]>("symbols");
		}
	}

	/// <summary>
	/// Subscribe to server option notifications.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		// The subscription needs the client to exist at enable time; otherwise no server options
		// arrive through this path.
		if (TNManager.client != null) TNManager.client.onServerOption += OnServerOption;
	}

	void OnDisable ()
	{
		if (TNManager.client != null) TNManager.client.onServerOption -= OnServerOption;
	}

	/// <summary>
	/// Received an option from the server.
	/// </summary>

	void OnServerOption (DataNode node)
	{
		if (node.name == "Factions")
		{
			// Server factions are kept, and their custom names and info replace the localization
			// keys.
			mFactions = node;
			UpdateLocalizationKeys();
		}
		else if (node.name == "symbols")
		{
			mSymbols = node.Get<string[]>();
		}
		else if (node.name == "minSpeed")
		{
			// Speed overrides are clamped to 0..1. A missing minimum defaults to the same formula
			// minSpeed uses.
			mMinSpeed = Mathf.Clamp01(node.Get<float>(1f - challengeScale * 0.7f));
		}
		else if (node.name == "maxSpeed")
		{
			mMaxSpeed = Mathf.Clamp01(node.Get<float>(1f));
		}
		else if (node.name == "Ships")
		{
			// Merges the server's ship entries into the loaded "Ships" node, so data must be
			// loaded.
			ships.Merge(node, true);
		}
		else if (node.name == "skillCostMultiplier")
		{
			skillCostMultiplier = Mathf.Clamp(node.Get<float>(1f), 0.05f, 10f);
		}
		else if (node.name == "war")
		{
			mWar = node.Get<bool>();
		}
		else if (node.name == "playerShips")
		{
			mAllowPlayerShips = node.Get<bool>();
		}
		else if (node.name == "challenge")
		{
			mChallenge = Mathf.Clamp01(node.Get<float>());
		}
		else if (node.name == "damage")
		{
			mDamage = Mathf.Clamp01(node.Get<float>());
		}
		else if (node.name == "capStats")
		{
			mCap = node.Get<bool>();
		}
	}

	private void UpdateLocalizationKeys()
	{
		if (mFactions != null)
		{
			for (int i = 0; i < mFactions.children.size; ++i)
			{
				DataNode child = mFactions.children[i];
				string fname = child.GetChild<string>("name");
				string finfo = child.GetChild<string>("info");

				// Replacing the keys makes plain Localization lookups of a faction key return the
				// server's text. The replacements are cleared on disconnect.
				if (!string.IsNullOrEmpty(fname)) Localization.ReplaceKey(child.name, fname);
				if (!string.IsNullOrEmpty(finfo)) Localization.ReplaceKey(child.name + " Info", finfo);
			}
		}
	}

	static void AddSymbol (List<string> list, string file)
	{
		// Only PNG files count, named by file name without extension and without duplicates.
		if (file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
		{
			file = Path.GetFileNameWithoutExtension(file);
			if (!list.Contains(file)) list.Add(file);
		}
	}

	void OnNetworkJoinChannel (bool success, string msg)
	{
		if (success)
		{
			// Sets the connection timeout to 20 for every successful join, before any
			// channel-specific handling.
			TNManager.SetTimeout(20);

			if (TNManager.channelID == 10000)
			{
				// Apply saved server options
				DataNode node = TNManager.serverOptions;
				// Saved server options are replayed first, so later checks see the server's
				// factions, symbols and overrides.
				for (int i = 0; i < node.children.size; ++i) OnServerOption(node.children[i]);

				// Register the enabled mods as assembly mods if we're not in local mode
				if (!TNServerInstance.isLocal)
				{
					for (int i = 0; i < GlobalManager.enabledMods.size; ++i)
					{
						var mod = GlobalManager.enabledMods[i];
						if (mod.config != null) GlobalManager.assemblyMods.Add(mod, true);
					}
				}

				// Send the list of available symbols to the server
				if (mSymbols == null && TNManager.isAdmin)
				{
					// An admin joining a server without a symbol list builds one from config, adds
					// PNGs from each enabled mod's Symbols folder, and publishes it.
					mSymbols = data.GetChild<string[]>("symbols");
					List<string> symbols = new List<string>();
					for (int i = 0; i < mSymbols.Length; ++i) symbols.Add(mSymbols[i]);

					var list = GlobalManager.enabledMods;

					for (int i = 0; i < list.size; ++i)
					{
						var mod = list[i];

						if (mod != null && mod.isEnabled)
						{
							var files = Tools.GetFiles(Path.Combine(mod.path, "Symbols/"));
							if (files != null) for (int b = 0; b < files.Length; ++b) AddSymbol(symbols, files[b]);
						}
					}

					mSymbols = symbols.ToArray();
					TNManager.SetServerOption("symbols", mSymbols);
					// The server's own Symbols folder is listed asynchronously. When it answers,
					// its files are added and the list is published again.
					TNManager.client.GetFiles("Symbols/", (string path, string[] files) =>
						{
							if (files != null)
							{
								for (int i = 0; i < files.Length; ++i) AddSymbol(symbols, files[i]);
								mSymbols = symbols.ToArray();
								TNManager.SetServerOption("symbols", mSymbols);
							}
						}
					);
				}

				// With no server mods recorded yet, an admin publishes its own mod list.
				if (canSetMods)
				{
					// Save the mods as the server options
					TNManager.Log("*** Setting mods");
					instance.tno.Send("OnSetMods", Target.OthersSaved, GlobalManager.assemblyMods);
				}
				else if (!TNServerInstance.isLocal)
				{
					// When the first match check fails, a dialog lists the server's mods and
					// disconnects on close, and the method returns before any option sync. When it
					// passes, an admin whose mods fail the second check republishes its list.
					if (GlobalManager.MatchAssemblyMods(mServerMods, false))
					{
						if (TNManager.isAdmin && !GlobalManager.MatchAssemblyMods(mServerMods, true))
						{
							TNManager.Log("*** Updating mods");
							instance.tno.Send("OnSetMods", Target.OthersSaved, GlobalManager.assemblyMods);
						}
					}
					else
					{
						string mismatch = Localization.Get("Mod mismatch 2");
						if (mServerMods != null && mServerMods.size > 0)
						{
							string m = mServerMods[0].name + " (v." + mServerMods[0].version + ")";
							for (int i = 1; i < mServerMods.size; ++i) m = m + ", " + mServerMods[i].name + " (v." + mServerMods[i].version + ")";
							mismatch = string.Format(mismatch, m);
						}
						else mismatch = string.Format(mismatch, "none");

						UIDialogWindow.Show(Localization.Get("Mod mismatch 1"), mismatch, null, () =>
						{
							TNManager.Disconnect();
						});
						return;
					}
				}

				// First join in a session pushes this admin's options. Later joins resend only
				// when received options were flagged as older.
				if (!mOptionsSet)
				{
					SyncOptions();
				}
				else if (mUpdateOptions && TNManager.isInChannel && TNManager.isAdmin && TNManager.channelID == 10000)
				{
					mOptionsSet = true;
					mUpdateOptions = false;
					ForceSendOptions();
				}
			}
			else if (!TNServerInstance.isActive && mOnlineNotification)
			{
				// Outside the main channel, and when not hosting, the join is announced to
				// everyone once per instance.
				mOnlineNotification = false;
				tno.Send("PC2", Target.Broadcast, TNManager.playerID, TNManager.playerName, TNManager.channelID, minVersion, MyPlayer.activeFaction, (int)Application.platform, MyPlayer.isAnonymous, TNManager.isAdmin, Tools.externalAddress.ToString(), Steam.username, Steam.steamID);
			}
		}
	}

	[RFC] void PC2 (int playerID, string playerName, int channel, int otherVersion, int factionID, int platform, bool anon, bool admin, string addr, string username, string steamID)
	{
		// A client ignores its own announcement.
		if (playerID == TNManager.playerID) return;

		if (otherVersion > version)
		{
			UIGameChat.AddCurrent(Localization.Get("Old version"), new Color(1f, 0.3f, 0f));
		}

		// Reasons NOT to show the player:
		// 1) Player is anonymous, and we're not an admin. Don't show anonymous chatter for standard users.
		if (anon && !TNManager.isAdmin) return;

		playerName = NGUIText.StripSymbols(playerName);
		username = NGUIText.StripSymbols(username);
		steamID = NGUIText.StripSymbols(steamID);
		
		UIGameChat.Show();

		// Check to see if this user is a Steam friend
		if (Steam.isActive)
		{
			string steamName = Steam.GetFriendName(steamID);

			if (!string.IsNullOrEmpty(steamName))
			{
				steamName = NGUIText.StripSymbols(steamName);
				string formattedName = "[[url=p:" + playerName + "]" + playerName + "[/url]] (" + steamName + ")";
				UIGameChat.AddCurrent(Localization.Format("Friend online", formattedName), Color.yellow);
			}
		}

		if (UIGameChat.IsIgnoring("join") == false)
		{
			// Admins see the full identifiers; other players see only a hash of the ID.
			string username2 = TNManager.isAdmin ? playerName + " (" + steamID + ") [" + username + "]" : playerName + " (" + steamID.GetHashCode() + ")";
			string connectMsg = Localization.Format("X connected", username2);
			UIGameChat.AddMisc(connectMsg, new Color(0.4f, 0.4f, 0.4f));
		}
	}

	[RFC] private void CW(string playerName, string reason, int gold, int tp, int kills, int quests, int trades, int inf, string steamID, string machineID)
	{ 
		// The infraction is shown in chat and appended to a local log with the full details.
		UIGameChat.AddCurrent("Infraction #" + inf + " (" + reason + ") by " + GetClickableName(playerName) + ": " + GameTools.FormatGold(gold) + " and is (TP) " + tp + " with " + kills + " kills (infraction #" + inf + ")", Color.yellow);
		var ww = "Infraction #" + inf + " (" + reason + ") by " + playerName + " (" + steamID + ", " + machineID + "): " + gold.ToString("N0") + " " + tp + " " + kills + " " + quests + " " + trades;
		GameTools.Log(ww, "Debug/wwlog.txt");
	}

	static string GetClickableName (string name) { return "[[url=p:" + name + "]" + name + "[/url]]"; }

	/// <summary>
	/// Player received a report. Report player.
	/// </summary>

	[RFC] void Report (string playerName, string text)
	{
		UIGameChat.AddCurrent("Report by " + GetClickableName(playerName) + ": " + text, Color.yellow);
		GameTools.Log("REPORT by [" + playerName + "]: " + text, "log.txt");
	}

	/// <summary>
	/// Player received a bug report.
	/// </summary>

	[RFC] void Bug (string playerName, string text)
	{
		UIGameChat.AddCurrent("Bug report by " + GetClickableName(playerName) + ": " + text, Color.yellow);
		GameTools.Log("BUG by [" + playerName + "]: " + text, "log.txt");
	}

	[RFC] void OnSetMods (List<GlobalManager.Mod> savedMods)
	{
		// Mod lists from other channels are ignored.
		if (TNManager.channelID != 10000) return;
		mServerMods = savedMods;
	}

	[RFC] void OnSetData (byte[] data)
	{
	}

	[RFC] void Summon (int regionID)
	{
		MyPlayer.isObserver = false;
		// Leaves observer mode and travels to the given region as a normal world region.
		MyPlayer.TravelTo(regionID, GameZone.RegionType.World);
	}

	[RFC] void Kick ()
	{
		TNManager.Disconnect();
	}

	/// <summary>
	/// Goes through canUseMods, which quits the application once mods are turned off.
	/// </summary>
	[RFC] void DisM () { canUseMods = false; }

	[RFC] void SetStatScaling (bool val)
	{
		// On change, every live ship recomputes its stats so the new scaling takes effect at once.
		if (mForceScaling != val)
		{
			mForceScaling = val;

			if (TNManager.isAdmin) UIGameChat.AddCurrent("Stat scaling: " + val, Color.yellow);

			foreach (GameShip ship in GameShip.list)
			{
				if (ship) ship.UpdateStatsAndTalents();
			}
		}
	}

	void OnNetworkLeaveChannel ()
	{
		// Leaving a channel drops the synced scaling flag, so the next channel starts unforced.
		mForceScaling = false;
	}

	/// <summary>
	/// Index of the last line used in each category, so the next call can avoid repeating it.
	/// </summary>
	static int mLastGreet = -1;
	static int mLastInsult = -1;
	static int mLastLow = -1;
	static int mLastHeal = -1;
	static int mLastWater = -1;
	static int mLastDeath = -1;
	static int mLastProd = -1;
	static int mLastDem = -1;
	static int mLastDrunk = -1;

	static public string GetRandomFearExclamation(string target)
	{
		if (mLowHealthSayCount == 0) return null;
		int rand;

		// Rerolls until the index differs from the last one, except when only one variant exists.
		// The result is wrapped in single quotes.
		for (;;)
		{
			rand = random.Range(mLowHealthSayCount);
			if (rand == mLastLow && mLowHealthSayCount > 1) continue;
			else break;
		}

		mLastLow = rand;
		return "'" + Localization.Format("LowHealth" + rand, target) + "'";
	}

	static public string GetRandomHealThanks(string target)
	{
		if (mHealSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mHealSayCount);
			if (rand == mLastHeal && mHealSayCount > 1) continue;
			else break;
		}

		mLastHeal = rand;
		return "'" + Localization.Format("Healed" + rand, target) + "'";
	}

	static public string GetRandomEncouragement(string target)
	{
		if (mWaterSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mWaterSayCount);
			if (rand == mLastWater && mWaterSayCount > 1) continue;
			else break;
		}

		mLastWater = rand;
		return "'" + Localization.Format("HelpWater" + rand, target) + "'";
	}

	static public string GetRandomGreeting(string target)
	{
		if (mHailSayCount == 0) return null;
		int rand;

		for(;;)
		{
			rand = random.Range(mHailSayCount);
			if (rand == mLastGreet && mHailSayCount > 1) continue;
			else break;
		}

		mLastGreet = rand;
		return "'" + Localization.Format("Hail" + rand, target) + "'";
	}

	static public string GetRandomInsult(string target)
	{
		if (mAttackSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mAttackSayCount);
			if (rand == mLastInsult && mAttackSayCount > 1) continue;
			else break;
		}

		mLastInsult = rand;
		return "'" + Localization.Format("Attack" + rand, target) + "'";
	}

	static public string GetRandomDeathCry(string target)
	{
		if (mDeathSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mDeathSayCount);
			if (rand == mLastDeath && mDeathSayCount > 1) continue;
			else break;
		}

		mLastDeath = rand;
		return "'" + Localization.Format("Die" + rand, target) + "'";
	}

	static public string GetRandomDrunkSay()
	{
		if (mDrunkSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mDrunkSayCount);
			if (rand == mLastDrunk && mDrunkSayCount > 1) continue;
			else break;
		}

		mLastDrunk = rand;
		return "'" + Localization.Get("Drunk" + rand) + "'";
	}

	/// <summary>
	/// Random thought about a town's production.
	/// </summary>

	static public string GetRandomProductionInfo()
	{
		if (mProdSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mProdSayCount);
			if (rand == mLastProd && mProdSayCount > 1) continue;
			else break;
		}

		// The previous index is updated only when a line is actually returned. A random town with
		// no production, or a resource with zero count, yields null.
		List<GameTown> towns = GameTown.list;
		if (towns.size == 0) return null;
		GameTown town = GameTown.list[random.Range(GameTown.list.size)];
		if (town.production.size == 0) return null;
		TownResource res = town.production[random.Range(town.production.size)];
		if (res.count == 0) return null;
		mLastProd = rand;
		string resCount = Localization.Get(res.name);
		return "'" + Localization.Format("TradeProd" + rand, town.name, resCount) + "'";
	}

	/// <summary>
	/// Random thought about a town's demands.
	/// </summary>

	static public string GetRandomDemandInfo()
	{
		if (mDemandSayCount == 0) return null;
		int rand;

		for (;;)
		{
			rand = random.Range(mDemandSayCount);
			if (rand == mLastDem && mDemandSayCount > 1) continue;
			else break;
		}

		// Same selection as the production line, drawn from a random town's demand list.
		List<GameTown> towns = GameTown.list;
		if (towns.size == 0) return null;
		GameTown town = GameTown.list[random.Range(GameTown.list.size)];
		if (town.demand.size == 0) return null;
		TownResource res = town.demand[random.Range(town.demand.size)];
		if (res.count == 0) return null;
		mLastDem = rand;
		string resCount = Localization.Get(res.name);
		return "'" + Localization.Format("TradeNeed" + rand, town.name, resCount) + "'";
	}

	/// <summary>
	/// Random use tip.
	/// </summary>

	static public string GetRandomTip ()
	{
		if (mTipCount == 0) return null;

		for (;;)
		{
			// Certain indexes are rerolled and never shown.
			int rand = random.Range(mTipCount);

			if (rand == 0) continue;
			if (rand == 12) continue;
			if (rand == 22) continue;
			if (rand == 32) continue;
			if (rand == 34) continue;

			return Localization.Get("ProTip" + rand);
		}
	}

	/// <summary>
	/// Whether the specified path is a relative path that stays within the folder it's resolved against.
	/// </summary>

	static bool IsContainedRelativePath (string path)
	{
		// Rejects empty, rooted and colon-containing paths, and any path with a ".." segment under
		// either slash style.
		if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || path.IndexOf(':') != -1) return false;
		string[] parts = path.Split('/', '\\');
		for (int i = 0; i < parts.Length; ++i) if (parts[i] == "..") return false;
		return true;
	}

	[RFC] void OnUpdatedFile (string path)
	{
		// For PNG paths that pass the check, the local copy is deleted, then a symbol or pennant
		// is refreshed by file name so it reloads.
		if (path.EndsWith(".png") && IsContainedRelativePath(path))
		{
			Tools.DeleteFile(path);

			if (path.StartsWith("Symbols/"))
			{
				ShipCloth.RefreshSymbol(Path.GetFileNameWithoutExtension(path.Substring("Symbols/".Length)));
			}
			else if (path.StartsWith("Pennants/"))
			{
				ShipPennant.RefreshTexture(Path.GetFileNameWithoutExtension(path.Substring("Pennants/".Length)));
			}
		}
	}
}
