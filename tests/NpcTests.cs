using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 28 to 30: NPC ships hired, bribed, dismissed and controlled; the AI's raids, adversaries
/// and speech; death, respawn, loot and blueprints. Each test enters zone "2 0" of seed 4242
/// (the faction 2 home, with allied and pirate ships about) as the start does.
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
}
