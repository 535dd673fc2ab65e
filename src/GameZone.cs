using UnityEngine;
using TNet;

/// <summary>
/// Rules and state of the region the player is currently in: its type, challenge level and the
/// multipliers derived from it, the war (contest) between factions, ban votes, and the goods its
/// towns trade. Everything is reached statically; the component placed in the region scene keeps
/// the network side (war state and votes) and resets the state whenever a new region is loaded.
/// </summary>

public class GameZone : TNBehaviour
{
	/// <summary>
	/// Kind of region. World regions are the persistent map cells (channels below 10000); every
	/// other type is a private instance (channels above 10000).
	/// </summary>

	public enum RegionType
	{
		World,
		Combat,
		Heroic,
		Questing,
		Duel,
		Battle,
		CTF,
		Juggernaut,
	}

	// How long a contest lasts unless captures extend it, and how long the area stays locked after
	// a war ends (seconds).
	const int mContestSeconds = 300;
	const int mBattleSeconds = 1800;
	const int mLockSeconds = 600;

	static GameZone mInst;

	// War state: 0 = peace, 1 = contested, 2 = locked after a war; mWarEnd is the server time (ms)
	// when the current state ends.
	static int mWarState = 0;
	static long mWarEnd = 0;
	static bool mPirateXPAwarded = false;
	static bool mWasInCombat = false;
	static System.Collections.Generic.Dictionary<int, List<int>> mBanVotes = new System.Collections.Generic.Dictionary<int, List<int>>();

	/// <summary>
	/// Channel ID of the current region (set when the region starts generating, -1 once it is left).
	/// </summary>

	static public int id = -1;

	/// <summary>
	/// Challenge level the region was created with: the world cell's level, the traveller's desired
	/// level for new instances, or the level stored in the channel's data.
	/// </summary>

	static public int initialLevel = 0;

	/// <summary>
	/// Region type asked for when travelling; the channel's data overrides it on arrival.
	/// </summary>

	static public RegionType desiredRegionType = RegionType.World;

	/// <summary>
	/// Set once all the region's towns have been placed or brought back.
	/// </summary>

	static public bool isReady = false;

	/// <summary>
	/// Safe regions forbid the black flag, contests and the capture of owned buildings (admin toggle).
	/// </summary>

	static public bool isSafe = false;

	/// <summary>
	/// Whether a liberated pirate town may still offer to join a random faction (once per region).
	/// </summary>

	static public bool eligibleForRandomFaction = true;

	/// <summary>
	/// Set by the host to have the channel information sent at the end of the frame, after a batch
	/// of changes.
	/// </summary>

	static public bool updateChannelInfo = false;

	/// <summary>
	/// Current region type. World channels are always of the World type.
	/// </summary>

	static public RegionType regionType { get { return (TNManager.channelID > 10000) ? desiredRegionType : RegionType.World; } }

	/// <summary>
	/// Whether this region follows the regular rules (faction multipliers, white flag); PvP event
	/// regions do not.
	/// </summary>

	static public bool isRegularType
	{
		get
		{
			RegionType type = regionType;
			return type == RegionType.World || type == RegionType.Combat || type == RegionType.Heroic || type == RegionType.Questing;
		}
	}

	/// <summary>
	/// Challenge level of the region.
	/// </summary>

	static public int challengeLevel { get { return Mathf.Max(0, initialLevel); } }

	/// <summary>
	/// Level of the loot dropped here: heroic regions drop one level higher while their pirates hold out.
	/// </summary>

	static public int lootLevel { get { return (regionType == RegionType.Heroic && !piratesDefeated) ? challengeLevel + 1 : challengeLevel; } }

	/// <summary>
	/// Multiplier applied to gold, XP and resource rewards in this region.
	/// </summary>

	static public float rewardMultiplier { get { return GameConfig.GetRewardMultiplier(challengeLevel, true); } }

	/// <summary>
	/// Multiplier applied to the price of items bought and repairs made in this region.
	/// </summary>

	static public float itemCostMultiplier { get { return GameConfig.GetItemCostMultiplier(challengeLevel); } }

	/// <summary>
	/// Multiplier applied to the resources skills cost in this region.
	/// </summary>

	static public float skillCostMultiplier { get { return GameConfig.GetSkillCostMultiplier(challengeLevel); } }

	/// <summary>
	/// Whether no pirate town remains in the region.
	/// </summary>

	static public bool piratesDefeated { get { return GameTown.Count(0) == 0; } }

	/// <summary>
	/// Seconds left: positive while the area is contested, negative while it is locked after a war,
	/// 0 at peace.
	/// </summary>

	static public float contestedTime
	{
		get
		{
			if (mWarState == 0) return 0f;
			float time = (mWarEnd - TNManager.serverTime) * 0.001f;
			if (time <= 0f) return 0f;
			return (mWarState == 1) ? time : -time;
		}
	}

	/// <summary>
	/// Whether the factions are at war in this region.
	/// </summary>

	static public bool isContested { get { return contestedTime > 0f; } }

	/// <summary>
	/// Whether there is fighting to be done here: a war, or pirate towns left to take.
	/// </summary>

	static public bool isInCombat { get { return isContested || !piratesDefeated; } }

	/// <summary>
	/// A new region scene starts with a fresh state.
	/// </summary>

	void Awake ()
	{
		mInst = this;
		isReady = false;
		isSafe = false;
		eligibleForRandomFaction = true;
		updateChannelInfo = false;
		mWarState = 0;
		mWarEnd = 0;
		mPirateXPAwarded = false;
		mWasInCombat = false;
		mBanVotes.Clear();
	}

	void OnDestroy () { if (mInst == this) { mInst = null; id = -1; } }

	/// <summary>
	/// The summary of the fight shows once the region's records end (its pirate towns taken and
	/// no war or battle going); the host sends batched channel updates and ends wars whose time
	/// ran out.
	/// </summary>

	void Update ()
	{
		bool combat = isReady && isInCombat;
		if (mWasInCombat && !combat) UISummaryScreen.Show();
		mWasInCombat = combat;

		if (!TNManager.isHosting) return;
		if (updateChannelInfo) UpdateChannelInfo();
		if (mWarState == 1 && mWarEnd <= TNManager.serverTime) EndWarIfPossible();
	}

	/// <summary>
	/// Send the region's town distribution and war state as the channel's data, and refresh the
	/// world map with it.
	/// </summary>

	static public void UpdateChannelInfo (bool isLeavingZone = false)
	{
		if (!isReady || TNManager.channelID == 10000) return;
		updateChannelInfo = false;

		byte[] factions = new byte[8];

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			int fid = GameTown.list[i].factionID;
			if (fid >= 0 && fid < factions.Length) ++factions[fid];
		}
		ZoneData.UpdateChannelInfo(factions, isContested, mWarEnd, isLeavingZone);
	}

	/// <summary>
	/// Start a war between the factions present in this region.
	/// </summary>

	static public void BeginContest ()
	{
		if (isContested) return;
		bool battle = (regionType == RegionType.Battle || regionType == RegionType.CTF);
		SetWar(1, TNManager.serverTime + (battle ? mBattleSeconds : mContestSeconds) * 1000L);
	}

	/// <summary>
	/// Each capture keeps the war going a little longer.
	/// </summary>

	static public void IncreaseWarTimer (int seconds)
	{
		if (isContested) SetWar(1, mWarEnd + seconds * 1000L);
	}

	/// <summary>
	/// The war ends when its time is up or when fewer than two factions still hold towns here; the
	/// area is then locked for a while. Host only.
	/// </summary>

	static public void EndWarIfPossible ()
	{
		if (mWarState != 1 || !TNManager.isHosting) return;
		long now = TNManager.serverTime;
		if (mWarEnd > now && GameTown.GetFactions(true).size > 1) return;

		// A war whose time ran out while nobody was here has been locked since it ended
		SetWar(2, ((mWarEnd < now) ? mWarEnd : now) + mLockSeconds * 1000L);
	}

	/// <summary>
	/// Change the war state everywhere; saved with the channel so late joiners get it too.
	/// </summary>

	static void SetWar (int state, long end)
	{
		if (mInst != null) mInst.tno.Send("OnSetWar", Target.AllSaved, state, end);
		else OnSetWarNow(state, end);
	}

	[RFC] void OnSetWar (int state, long end) { OnSetWarNow(state, end); }

	static void OnSetWarNow (int state, long end)
	{
		mWarState = state;
		mWarEnd = end;
		if (TNManager.isHosting) UpdateChannelInfo();
	}

	/// <summary>
	/// Whether the specified faction may take buildings here for itself: pirates and instances
	/// always, factions only where they or a neighbouring region hold towns, unless the faction
	/// may capture anywhere.
	/// </summary>

	static public bool CanCaptureToOwn (int factionID)
	{
		ZoneData region = GameWorld.region;
		if (region == null || factionID == 0) return true;
		if (factionID < 0 || factionID >= region.factions.Length) return false;
		if (region.factions[factionID] != 0) return true;

		DataNode faction = GameConfig.GetFaction(factionID);
		if (faction != null && faction.GetChild<bool>("capAnywhere")) return true;

		return HasTowns(GameWorld.GetZone(region.x - 1, region.y), factionID) ||
			HasTowns(GameWorld.GetZone(region.x + 1, region.y), factionID) ||
			HasTowns(GameWorld.GetZone(region.x, region.y - 1), factionID) ||
			HasTowns(GameWorld.GetZone(region.x, region.y + 1), factionID);
	}

	static bool HasTowns (ZoneData zone, int factionID) { return zone != null && zone.factions[factionID] != 0; }

	/// <summary>
	/// Faction a building owned by 'owner' goes to when 'attacker' takes it: the attacker if they
	/// are hostile and may capture here, the owner when a friendly or neutral presence only restores
	/// its control, or -1 when no capture is possible.
	/// </summary>

	static public int GetCaptureFaction (int attacker, int owner, float control)
	{
		if (attacker == owner) return (control < 1f) ? owner : -1;
		if (GameConfig.GetReaction(attacker, owner) != GameConfig.Reaction.Hostile) return owner;
		return CanCaptureToOwn(attacker) ? attacker : -1;
	}

	/// <summary>
	/// Once the last pirate town falls, everyone in the region is rewarded and a Combat instance's
	/// quest completes. Host only.
	/// </summary>

	static public void AwardPirateXP ()
	{
		if (mPirateXPAwarded || !piratesDefeated) return;
		mPirateXPAwarded = true;
		if (mInst != null) mInst.tno.Send("OnPirateXP", Target.All);
	}

	[RFC] void OnPirateXP ()
	{
		mPirateXPAwarded = true;
		if (MyPlayer.myShip == null) return;
		UIStatusBar.ShowLocalized("Pirates defeated");
		MyPlayer.AwardXP(GameConfig.xpFromCombat * 5f * rewardMultiplier, "Combat");
		MyPlayer.CompleteQuest<QuestCombatInstance>();
	}

	/// <summary>
	/// Vote to remove the specified player from the region. When more than half of the other
	/// players agree, the host kicks them.
	/// </summary>

	static public void BeginBanVote (int playerID)
	{
		if (mInst != null) mInst.tno.Send("OnBanVote", Target.All, playerID, TNManager.playerID);
	}

	[RFC] void OnBanVote (int playerID, int voterID)
	{
		List<int> votes;

		if (!mBanVotes.TryGetValue(playerID, out votes))
		{
			votes = new List<int>();
			mBanVotes[playerID] = votes;
		}
		if (votes.Contains(voterID)) return;
		votes.Add(voterID);

		GamePlayer target = GamePlayer.Find(playerID);
		GamePlayer voter = GamePlayer.Find(voterID);
		if (target == null) return;

		int others = GamePlayer.list.size - 1;
		UIGameChat.AddCurrent(Localization.Format("Ban vote", voter != null ? voter.netPlayer.name : "?",
			target.netPlayer.name, votes.size, others), Color.yellow);

		if (TNManager.isHosting && votes.size * 2 > others && GameConfig.instance != null)
		{
			mBanVotes.Remove(playerID);
			GameConfig.instance.tno.Send("Kick", playerID);
		}
	}

	/// <summary>
	/// Whether the list holds the specified resource.
	/// </summary>

	static public bool HasResource (List<TownResource> list, string resName)
	{
		for (int i = 0; i < list.size; ++i) if (list[i].name == resName) return true;
		return false;
	}

	/// <summary>
	/// Add one unit of the specified resource to the list.
	/// </summary>

	static public void AddResource (List<TownResource> list, string resName, int price)
	{
		for (int i = 0; i < list.size; ++i)
		{
			if (list[i].name == resName)
			{
				++list[i].count;
				return;
			}
		}
		list.Add(new TownResource(resName, 1, price));
	}

	/// <summary>
	/// Goods available around here for a town of the specified size to ask for: whatever the
	/// region's towns yield, and the goods of the neighbouring climates (larger towns trade further).
	/// </summary>

	static public List<TownResource> GetNearbyResources (int size)
	{
		List<TownResource> list = new List<TownResource>();

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			string[] res = GameTown.list[i].baseResources;
			if (res == null) continue;

			for (int b = 0; b < res.Length; ++b)
				if (!HasResource(list, res[b])) list.Add(new TownResource(res[b], 0, 0));
		}

		int climate = (int)GameWorld.regionalClimate;
		int reach = 1 + size / 4;

		for (int c = climate - reach; c <= climate + reach; ++c)
		{
			if (c == climate || c < -4 || c > 4) continue;
			string goods = GameConfig.GetTownResources((ZoneData.Climate)c);
			if (goods == null) continue;

			for (int i = 0; i < goods.Length; ++i)
			{
				if (goods[i] != 'x') continue;
				string resName = "Res" + i;
				if (!HasResource(list, resName)) list.Add(new TownResource(resName, 0, 0));
			}
		}
		return list;
	}

	/// <summary>
	/// Goods a town founded at the specified position produces: two or three of those its climate
	/// yields, the same ones every time for the same world, region and spot.
	/// </summary>

	static public string[] SurveyResources (float x, float z)
	{
		string goods = GameConfig.GetTownResources(GameWorld.regionalClimate);
		List<string> available = new List<string>();

		if (goods != null)
			for (int i = 0; i < goods.Length; ++i)
				if (goods[i] == 'x') available.Add("Res" + i);

		RandomGenerator rand = new RandomGenerator((uint)(GameWorld.seed + id * 7919 +
			Mathf.RoundToInt(x) * 73856093 + Mathf.RoundToInt(z) * 19349663));

		List<string> chosen = new List<string>();

		for (int i = 0, imax = 2 + rand.Range(2); i < imax && available.size > 0; ++i)
		{
			int index = rand.Range(available.size);
			chosen.Add(available[index]);
			available.RemoveAt(index);
		}
		return chosen.ToArray();
	}
}
