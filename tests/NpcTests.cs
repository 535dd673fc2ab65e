using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 28 to 30: NPC ships hired, bribed, dismissed and controlled; the AI's raids, adversaries
/// and speech; death, respawn, loot and blueprints; then the rules they rest on. Each test enters
/// zone "2 0" of seed 4242 (the faction 2 home, with allied and pirate ships about) or "0 0" (a
/// faction 2 home without pirates) as the start does.
/// </summary>

public class NpcTests : System.IDisposable
{
	const string List = "UI Root/Game Window/Popup/Drop-down List/";

	/// <summary>
	/// Leaves no world map behind for the tests that follow.
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// An NPC ship of the faction that is not in combat (the names are random: the player reads
	/// them off the name tags).
	/// </summary>

	static GameShip Npc (int faction, GameShip except = null)
	{
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			if (s != except && s.player == null && s.isActive && s.factionID == faction && s.ai != null && !s.isInCombat) return s;
		}
		return null;
	}

	/// <summary>
	/// Right-clicks the ship by its name and returns the popup's entries, as the screen shows them.
	/// </summary>

	static string[] RightClick (GameShip ship)
	{
		UIGameWindow.popupList.Clear();
		TestGame.Input("rclick " + ship.name);
		return System.Array.ConvertAll(UIGameWindow.popupList.items.ToArray(), NGUIText.StripSymbols);
	}

	/// <summary>
	/// Types the line into the chat's input and submits it.
	/// </summary>

	static string Say (string text) { return TestGame.Input("type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input", "screen"); }

	[Fact]
	public void HireDismissBribeAndControl ()
	{
		RegionTests.Enter("4242", "2 0");
		GameShip me = MyPlayer.myShip;
		int gold = MyPlayer.gp;

		// An allied ship: hired for its price, it follows and escorts
		GameShip ally = Npc(2);
		string[] items = RightClick(ally);
		Assert.Single(items);
		Assert.StartsWith(Localization.Format("Hire for", ""), items[0]);
		int price = int.Parse(items[0].Substring(items[0].LastIndexOf(' ') + 1));
		int hire = price;
		Assert.Contains(items[0], TestGame.Input("screen"));
		string screen = TestGame.Input("click " + List + items[0], "wait 0.5", "screen");
		Assert.Equal(gold - price, MyPlayer.gp);
		Assert.Same(me, ally.ai.followTarget);
		Assert.Matches(Localization.Get("Following0") + "|" + Localization.Get("Following1") + "|" + Localization.Get("Following2"), screen);
		TestGame.Input("wait 3");
		Assert.Equal(AIShip.State.Escort, ally.ai.state);

		// Again: Dismiss
		Assert.Equal(new string[] { Localization.Get("Dismiss") }, RightClick(ally));
		TestGame.Input("click " + List + Localization.Get("Dismiss"), "wait 0.5");
		Assert.Null(ally.ai.followTarget);
		gold = MyPlayer.gp;

		// A pirate: bribed, it joins the player's faction and follows
		GameShip pirate = Npc(0);
		items = RightClick(pirate);
		Assert.StartsWith(Localization.Format("Bribe for", ""), items[0]);
		price = int.Parse(items[0].Substring(items[0].LastIndexOf(' ') + 1));
		TestGame.Input("click " + List + items[0], "wait 0.5");
		Assert.Equal(gold - price, MyPlayer.gp);
		Assert.Equal(2, pirate.factionID);
		Assert.Same(me, pirate.ai.followTarget);

		// Another pirate with too little gold left
		GameShip other = Npc(0);
		items = RightClick(other);
		price = int.Parse(items[0].Substring(items[0].LastIndexOf(' ') + 1));

		// The prices come from the ships' kinds, which vary per process (they are seeded from name
		// hashes): the gold left is set to fall short of this bribe yet still pay the ally's hire
		// below, as two bribes would leave it with the usual kinds of ship
		if (MyPlayer.gp >= price || MyPlayer.gp < hire) MyPlayer.gp = Mathf.Max(hire, price - 1);
		Assert.True(price > MyPlayer.gp);
		Assert.Contains(NGUIText.StripSymbols(Localization.Format("Can't afford", GameTools.FormatGold(price, false, true), GameTools.FormatGold(MyPlayer.gp, false, true))),
			NGUIText.StripSymbols(TestGame.Input("click " + List + items[0], "wait 0.5", "screen")));
		Assert.Equal(0, other.factionID);
		Assert.Null(other.ai.followTarget);

		// Two followers are the most: the third gets no popup
		items = RightClick(ally);
		TestGame.Input("click " + List + items[0], "wait 0.5");
		Assert.Same(me, ally.ai.followTarget);
		Assert.Empty(RightClick(other));
		Assert.Contains(Localization.Format("Max followers", 2), TestGame.Input("screen"));

		// An observer: Control needs the TP, unless the server option frees it; steered with
		// the keys as the player's own ship, then released
		Assert.Contains(Localization.Get("Observer on"), Say("/obs"));
		Assert.Null(MyPlayer.myShip);
		GameShip npc = Npc(2);
		Assert.Equal(new string[] { Localization.Get("Observe"), Localization.Get("Control") }, RightClick(npc));
		Assert.Contains(Localization.Format("Requires TP", 50), NGUIText.StripSymbols(TestGame.Input("click " + List + Localization.Get("Control"), "wait 0.5", "screen")));
		Assert.Null(npc.ai.control);
		Say("/set freeControl=true");
		RightClick(npc);
		TestGame.Input("click " + List + Localization.Get("Control"), "wait 0.5");
		Assert.Same(GamePlayer.me, npc.ai.control);
		Assert.Same(npc, MyPlayer.ship);
		Vector3 pos = npc.position;
		TestGame.Input("hold W 4");
		Assert.True(Vector3.Distance(pos, npc.position) > 5f, npc.position.ToString());
		Assert.Equal(new string[] { Localization.Get("Observe"), Localization.Get("Release") }, RightClick(npc));
		TestGame.Input("click " + List + Localization.Get("Release"), "wait 0.5");
		Assert.Null(npc.ai.control);
		Assert.Null(MyPlayer.ship);
	}

	/// <summary>
	/// The floating crates, the item each holds (null for resources) by position.
	/// </summary>

	static System.Collections.Generic.List<FloatingLoot> Crates ()
	{
		System.Collections.Generic.List<FloatingLoot> list = new System.Collections.Generic.List<FloatingLoot>();
		foreach (FloatingLoot fl in (System.Collections.IEnumerable)Object.FindObjectsOfType(typeof(FloatingLoot))) list.Add(fl);
		return list;
	}

	[Fact]
	public void DieRespawnLootAndBlueprints ()
	{
		// Hunter's saved player has counted 9 kills of frigates, whose blueprints a new player
		// lacks
		TestGame.Boot();
		System.IO.Directory.CreateDirectory(TestGame.Documents("Players"));
		System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "../../../Players/Hunter.player"), TestGame.Documents("Players/Hunter.player"));
		TestGame.Input("type UI Root/Main Menu/Username Hunter", "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5");
		GameShip me = MyPlayer.myShip;

		// A shipment bought at the home town, then the ship sunk with /die: the cargo is lost
		TestGame.Input("click UI Root/HUD Root/Clickable UI Target(Clone)", "wait 0.1");
		GameTown home = MyPlayer.dockedTown;
		string good = null;
		foreach (TownResource res in home.production) if (good == null || home.GetFinalProductionOffer(res.name, 1f) < home.GetFinalProductionOffer(good, 1f)) good = res.name;
		string shipment = Localization.Format("Shipment of", Localization.Get(good));
		TestGame.Input("click UI Root/Town/Cargo/Page/List/" + good + "/Buy", "hold D 2", "hold W 4", "hold Space 2");
		Assert.Equal(shipment, MyPlayer.GetEquippedItem("Cargo").name);
		Assert.Contains(Localization.Format("Something lost", shipment), Say("/die"));
		float died = Time.time;
		Assert.False(me.isActive);
		Assert.Null(MyPlayer.GetEquippedItem("Cargo"));

		// 8 seconds later the cargo floats where the ship sank
		TestGame.Input("wait 8.5");
		FloatingLoot cargo = Crates().Find(delegate (FloatingLoot fl) { return fl.item != null && fl.item.name == shipment; });
		Assert.NotNull(cargo);
		Assert.True(GameTools.GetFlatDistance(cargo.transform.position, me.position) < 1f);

		// The respawn: 14 seconds after the death the player is ready, the team manager picks the
		// closest town that is not hostile and the new ship is at its berth
		while (MyPlayer.myShip == me || MyPlayer.myShip == null) TestGame.Input("wait 0.25");
		Assert.InRange(Time.time - died, 14f, 16f);
		GameTown at = null;
		for (int i = 0; i < GameTown.list.size; ++i) if (Vector3.Distance(GameTown.list[i].respawnPos, MyPlayer.myShip.position) < 0.5f) at = GameTown.list[i];
		Assert.True(at != null, MyPlayer.myShip.position.ToString());
		Assert.NotEqual(GameConfig.Reaction.Hostile, GameConfig.GetReaction(at.factionID, 2));
		Assert.True(MyPlayer.myShip.isActive);

		// Sailed (here: put) next to the crate, the ship picks its cargo up again
		MyPlayer.myShip.transform.position = cargo.transform.position;
		TestGame.Input("wait 0.5");
		Assert.Equal(shipment, MyPlayer.GetEquippedItem("Cargo").name);
		Assert.DoesNotContain(cargo, Crates());

		// A kill in sight of the player's ship of a kind whose blueprints the player lacks, with 9
		// such kills counted, unlocks them: an allied frigate (of a higher challenge, summoned beside
		// the player as /summon does) sunk as a broadside or IWIN sinks it
		GameShip npc = null;
		for (int i = 0; i < 30 && npc == null; ++i)
		{
			npc = GameShip.Find(GameShip.CreateRandom(MyPlayer.myShip.position + new Vector3(6f, 0f, 0f), 0f, 2, 0, 12));
			if (npc.prefabName != "Frigate") { npc.DestroySelf(); npc = null; }
		}
		TestGame.Input("wait 1");
		Assert.False(MyPlayer.IsUnlocked("Frigate Blueprints"));
		npc.AdjustHP(-1f, 0f, null);
		Assert.Contains(Localization.Format("Unlock Blueprints", Localization.Get("Frigate")), NGUIText.StripSymbols(TestGame.Input("wait 0.1", "screen")));
		Assert.True(MyPlayer.IsUnlocked("Frigate Blueprints"));
		Assert.Equal(10, TNManager.playerDataNode.GetChild("Counters").GetChild<int>("Frigate"));

		// The wrecks bring loot up by themselves (each first 30 to 240 seconds after the region
		// begins, then every 2 to 4 minutes): a crate of resources surfaces over a wreck (after the
		// kill's own loot), and comes aboard there
		TestGame.Input("wait 8");
		System.Collections.Generic.List<FloatingLoot> before = Crates();
		FloatingLoot found = null;
		for (int t = 0; t < 50 && found == null; ++t)
		{
			TestGame.Input("wait 5");
			foreach (FloatingLoot fl in Crates())
				foreach (Shipwreck w in Shipwreck.list)
					if (!before.Contains(fl) && fl.resources != null && GameTools.GetFlatDistance(fl.transform.position, w.position) < 0.1f) found = fl;
		}
		Assert.NotNull(found);
		NamedInt[] brought = found.resources;
		int had = MyPlayer.GetResource(brought[0].name);
		// Its resources are the player's (the crate's object goes back to the pool, where the next
		// loot may take it up at once)
		MyPlayer.myShip.transform.position = found.transform.position;
		TestGame.Input("wait 0.5");
		Assert.Equal(had + brought[0].value, MyPlayer.GetResource(brought[0].name));
	}

	[Fact]
	public void RaidAdversarySpeechAndNpcRespawn ()
	{
		RegionTests.Enter("4242", "2 0");
		GameShip me = MyPlayer.myShip;
		bool raid = false, attacked = false, speech = false;
		string screens = "";
		GameShip adversary = null;

		// Over a minute and a half the zone runs by itself
		for (int t = 0; t < 120 && !(raid && attacked && adversary != null && speech); ++t)
		{
			TestGame.Input("wait 1");
			raid |= TeamManager.pirateRaidInProgress || me.GetComponent<QuestRaid>() != null;
			GameShip pirate = null;
			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip s = GameShip.list[i];
				if (s.factionID == 0 && s.ai != null && s.ai.state == AIShip.State.Combat) attacked = true;
				if (s.factionID == 0 && s.ai != null && s.isActive && pirate == null) pirate = s;
				if (s.adversary != 0) adversary = s;
			}

			// Where the pirates spawn and sail varies per process (their names and courses come
			// from name hashes): once they are out and none has met a foe yet, the player's ship
			// is sailed (here: put) beside one, so that the pirate meets a hostile ship for certain
			if (!attacked && pirate != null && me.isActive) me.transform.position = pirate.position + new Vector3(4f, 0f, 0f);
			string screen = TestGame.Input("screen");
			speech |= System.Text.RegularExpressions.Regex.IsMatch(screen, "\n'[^\n]+'\n");
			screens += screen;
		}

		// A raid: pirates spawn and attack; the adversary notice in the chat and the adversary's
		// ship; speech over the ships
		Assert.True(raid);
		Assert.True(attacked);
		Assert.NotNull(adversary);
		Assert.Equal(MyPlayer.id, adversary.adversary);
		Assert.Contains(Localization.Get("Adversary notice"), screens);
		Assert.True(speech);

		// An allied NPC sunk (as a pirate's broadside sinks it): the team manager sends a new one
		// out of a town of its faction
		GameShip ally = null;
		System.Collections.Generic.List<GameShip> before = new System.Collections.Generic.List<GameShip>();
		for (int i = 0; i < GameShip.list.size; ++i) before.Add(GameShip.list[i]);
		foreach (GameShip s in before) if (s.factionID == 2 && s.player == null && s.isActive) ally = s;
		ally.AdjustHP(-1f, 0f, null);
		GameShip fresh = null;
		for (int t = 0; t < 60 && fresh == null; ++t)
		{
			TestGame.Input("wait 1");
			for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].factionID == 2 && GameShip.list[i].player == null && !before.Contains(GameShip.list[i])) fresh = GameShip.list[i];
		}
		Assert.NotNull(fresh);
	}

	/// <summary>
	/// The popup's line offering the hire for that much gold, as the screen shows it.
	/// </summary>

	static string Hire (int gold) { return NGUIText.StripSymbols(Localization.Format("Hire for", GameTools.FormatGold(gold, false, true))); }

	/// <summary>
	/// The player's standing with the faction set, as a saved player's world data holds it.
	/// </summary>

	static void Reputation (int faction, float rep)
	{
		MyPlayer.worldData.SetChild("rep" + faction, rep);
		MyPlayer.CacheRep();
	}

	[Fact]
	public void HirePriceFollowsTheReputationRankAndTheKills ()
	{
		// The faction 2 home without pirates: the allies lie calm
		RegionTests.Enter("4242", "0 0");
		GameShip ally = Npc(2);
		float diplomacy = MyPlayer.GetDiplomacyEffect();

		// Neutral standing pays the ship's XP, a good one (rank 5, from 2500) 5% less, an admiral
		// (rank 6, from 10000) nothing; below -50 (rank -1) no ship is for hire
		Assert.Equal(new string[] { Hire(Mathf.RoundToInt(diplomacy * ally.xp)) }, RightClick(ally));
		Reputation(2, 2500f);
		Assert.Equal(new string[] { Hire(Mathf.RoundToInt(0.95f * diplomacy * ally.xp)) }, RightClick(ally));
		Reputation(2, 10000f);
		Assert.Equal(new string[] { Hire(0) }, RightClick(ally));
		Reputation(2, -51f);
		Assert.Empty(RightClick(ally));

		// More than five kills in the ship's life hire for nothing too (at neutral standing)
		Reputation(2, 0f);
		MyPlayer.myShip.killCount = 6;
		Assert.Equal(new string[] { Hire(0) }, RightClick(ally));
		MyPlayer.myShip.killCount = 5;
		Assert.NotEqual(new string[] { Hire(0) }, RightClick(ally));
	}

	[Fact]
	public void FollowersAndBribesAreLimited ()
	{
		RegionTests.Enter("4242", "2 0");
		GameShip me = MyPlayer.myShip;
		GameShip ally = Npc(2), pirate = Npc(0);

		// A ship that follows another ship (as one hired by another player) is not for hire
		ally.ai.followTarget = Npc(2, ally) ?? GameShip.Find(GameShip.CreateRandom(me.position + new Vector3(0f, 0f, 6f), 0f, 2, 0, 0));
		Assert.Empty(RightClick(ally));
		ally.ai.followTarget = null;

		// One follower is below the limit of two: a second ship is still offered
		TestGame.Input("click " + List + RightClick(ally)[0], "wait 0.5");
		Assert.Same(me, ally.ai.followTarget);
		GameShip second = Npc(2, ally) ?? GameShip.Find(GameShip.CreateRandom(me.position + new Vector3(6f, 0f, 0f), 0f, 2, 0, 0));
		Assert.StartsWith(Localization.Format("Hire for", ""), RightClick(second)[0]);
		ally.ai.followTarget = null;

		// More than six ships of the factions about (at peace, any faction's, the player's own
		// included): no pirate is bribed, and no gold is spent
		int ships = 0;
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].factionID != 0 && GameShip.list[i].isActive) ++ships;
		for (; ships < 7; ++ships) GameShip.CreateRandom(me.position + new Vector3(-6f * ships, 0f, 6f), 0f, 2, 0, 0);
		string[] items = RightClick(pirate);
		Assert.StartsWith(Localization.Format("Bribe for", ""), items[0]);
		MyPlayer.gp = 100000;
		Assert.Contains(Localization.Format("Max ships", 7), TestGame.Input("click " + List + items[0], "wait 0.5", "screen"));
		Assert.Equal(100000, MyPlayer.gp);
		Assert.Equal(0, pirate.factionID);
	}

	/// <summary>
	/// Waits (bounded) for the player's next ship after the one given sank, keeping the ship given
	/// (if any) at the berth, and returns the town at whose berth the new ship lies.
	/// </summary>

	static GameTown Respawned (GameShip sunk, GameShip keep = null, Vector3 berth = default(Vector3))
	{
		for (int i = 0; i < 120 && (MyPlayer.myShip == sunk || MyPlayer.myShip == null || !MyPlayer.myShip.isActive); ++i)
		{
			if (keep != null) keep.transform.position = berth;
			TestGame.Input("wait 0.25");
		}
		Assert.True(MyPlayer.myShip != sunk && MyPlayer.myShip.isActive);
		for (int i = 0; i < GameTown.list.size; ++i)
			if (GameTools.GetFlatDistance(GameTown.list[i].respawnPos, MyPlayer.myShip.position) < 0.5f) return GameTown.list[i];
		return null;
	}

	[Fact]
	public void RespawnsAtTheClosestTownThatIsNotHostileAndFree ()
	{
		// The faction 2 home: eight towns of its own, the ship at one's berth
		RegionTests.Enter("4242", "0 0");
		GameShip me = MyPlayer.myShip;
		GameTown home = Respawned(null);
		GameTown ash = null, north = null;
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (t != home && (ash == null || Vector3.Distance(t.respawnPos, home.respawnPos) < Vector3.Distance(ash.respawnPos, home.respawnPos))) ash = t;
		}
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (t != home && t != ash && (north == null || Vector3.Distance(t.respawnPos, ash.respawnPos) < Vector3.Distance(north.respawnPos, ash.respawnPos))) north = t;
		}

		// The home town passes to a faction at peace (as a liberation gives it): sunk at its
		// berth, the ship comes back there, a neutral town being open to it (the harbour's
		// protection over first)
		home.ChangeFaction(1);
		Assert.Equal(GameConfig.Reaction.Neutral, GameConfig.GetReaction(1, 2));
		TestGame.Input("wait 6");
		Say("/die");
		Assert.False(me.isActive);
		Assert.Same(home, Respawned(me));

		// The pirates take it and the town beside it: sunk at its berth again, the ship comes back
		// at the closest town of its own, and with that town's berth taken (another ship lies there)
		// at the town closest to that one that is not hostile, never at a pirate berth
		home.ChangeFaction(0);
		north.ChangeFaction(0);
		me = MyPlayer.myShip;
		GameShip keep = Npc(2);
		TestGame.Input("wait 11");
		Say("/die");
		Assert.False(me.isActive);
		GameTown at = Respawned(me, keep, ash.respawnPos);
		Assert.NotNull(at);
		Assert.NotSame(ash, at);
		Assert.Equal(2, at.factionID);
	}

	/// <summary>
	/// Docks at the town whose berth the ship lies at and buys its cheapest good until the cargo
	/// is full.
	/// </summary>

	static void FillTheCargo ()
	{
		TestGame.Input("click UI Root/HUD Root/Clickable UI Target(Clone)", "wait 0.1");
		GameTown town = MyPlayer.dockedTown;

		for (int i = 0; i < MyPlayer.cargoSlots; ++i)
		{
			string good = null;
			foreach (TownResource res in town.production)
				if (town.GetProduction(res.name) > 0 && (good == null || town.GetFinalProductionOffer(res.name, 1f) < town.GetFinalProductionOffer(good, 1f))) good = res.name;
			TestGame.Input("click UI Root/Town/Cargo/Page/List/" + good + "/Buy");
		}
		Assert.NotNull(MyPlayer.GetEquippedItem("Cargo" + (MyPlayer.cargoSlots - 1)));
	}

	[Fact]
	public void LootIsPickedUpWithinReachAndOnlyWithRoomForIt ()
	{
		// Two shipments bought (the sloop's hold is full), the ship sunk out at sea: both float
		RegionTests.Enter("4242", "0 0");
		GameShip me = MyPlayer.myShip;
		FillTheCargo();
		TestGame.Input("hold D 2", "hold W 8", "hold Space 2", "wait 4");
		Say("/die");
		Assert.False(me.isActive);
		TestGame.Input("wait 9.5");
		System.Collections.Generic.List<FloatingLoot> crates = Crates().FindAll(delegate (FloatingLoot fl) { return fl.item != null && fl.item.type == "Shipment"; });
		Assert.Equal(2, crates.Count);

		// The new ship, its hold filled again, lies on a crate: the crate stays, the hold as it was
		Respawned(me);
		MyPlayer.gp = 1000;
		FillTheCargo();
		PlayerItem[] hold = { MyPlayer.GetEquippedItem("Cargo0"), MyPlayer.GetEquippedItem("Cargo1") };
		MyPlayer.myShip.transform.position = crates[0].transform.position;
		TestGame.Input("wait 0.5");
		Assert.Contains(crates[0], Crates());
		Assert.Same(hold[1], MyPlayer.GetEquippedItem("Cargo1"));

		// A slot emptied (the cargo's menu: Destroy): the crate waits its five seconds before it
		// tries again, then comes aboard
		TestGame.Input("rclick UI Root/Inventory/Equipment/Cargo0/Item Icon(Clone)", "click " + List + Localization.Get("Destroy Item"), "wait 1");
		Assert.Contains(crates[0], Crates());
		Assert.Null(MyPlayer.GetEquippedItem("Cargo0"));
		TestGame.Input("wait 4");
		Assert.DoesNotContain(crates[0], Crates());
		Assert.NotNull(MyPlayer.GetEquippedItem("Cargo0"));

		// With room, a crate three units off stays (past its own wait, as the other crate, which lay
		// beside it, was refused too); two units off it comes aboard
		TestGame.Input("rclick UI Root/Inventory/Equipment/Cargo1/Item Icon(Clone)", "click " + List + Localization.Get("Destroy Item"));
		MyPlayer.myShip.transform.position = crates[1].transform.position + new Vector3(3f, 0f, 0f);
		TestGame.Input("wait 5");
		Assert.Contains(crates[1], Crates());
		MyPlayer.myShip.transform.position = crates[1].transform.position + new Vector3(2f, 0f, 0f);
		TestGame.Input("wait 0.5");
		Assert.DoesNotContain(crates[1], Crates());
		Assert.NotNull(MyPlayer.GetEquippedItem("Cargo1"));
	}
}
