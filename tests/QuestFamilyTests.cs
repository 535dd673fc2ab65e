using UnityEngine;
using Xunit;

/// <summary>
/// Job 25's quest families that complete otherwise than a delivery: the trips that end at a
/// later town (round trip, sightseeing) or only out of combat (smuggling), a capture, a purchase
/// and a place (a hidden town, a wreck). Each test hosts as Trader (a saved player with gold
/// enough to buy any good), takes the quest from a town's board through the town window as the
/// start does and places the ship where sailing would bring it.
/// </summary>

public class QuestFamilyTests : System.IDisposable
{
	const string Town = "UI Root/Town/";
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";

	/// <summary>
	/// Leaves no world map behind for the tests that follow (a GameWorld clears it as it wakes).
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// A town of the player's faction offering a quest of the type that fits.
	/// </summary>

	static GameTown Offering (string type, System.Predicate<GameTown.QuestEntry> fits)
	{
		foreach (GameTown t in GameTown.list)
		{
			if (t.factionID != MyPlayer.myShip.factionID) continue;
			foreach (GameTown.QuestEntry e in t.quests) if (e.data.name == type && fits(e)) return t;
		}
		return null;
	}

	/// <summary>
	/// Docks at a town of the player's faction offering the quest and accepts it from the board.
	/// Where none offers it (the offers are drawn at random), the towns draw their boards again
	/// through the game's own reset until one does, at most 20 times. The overlay of the town left
	/// behind goes some 0.6 s after the ship (its sight check, then its fade): the ship waits 1 s
	/// at the berth before it docks.
	/// </summary>

	static T Take<T> (System.Predicate<GameTown.QuestEntry> fits = null) where T : Quest
	{
		string type = typeof(T).ToString();
		if (fits == null) fits = delegate(GameTown.QuestEntry e) { return true; };
		GameTown town = Offering(type, fits);

		for (int i = 0; town == null && i < 20; ++i)
		{
			foreach (GameTown t in GameTown.list) t.ResetEverything();
			town = Offering(type, fits);
		}
		Assert.NotNull(town);
		QuestTests.SailTo(town, "wait 1", Dock, "wait 0.1", "click " + Town + "Quests", "wait 0.1",
			"click " + Town + "Quests/Page/List/" + type + "/Accept", "wait 0.5");
		T q = MyPlayer.myShip.GetComponent<T>();
		Assert.NotNull(q);
		return q;
	}

	/// <summary>
	/// The quest's gold reward.
	/// </summary>

	static int Gold (Quest q) { return q.rewards.GetChild<int>("gold"); }

	[Fact]
	public void TheRoundTripAndTheTourEndAtALaterTownAndTheSmugglerOnlyOutOfCombat ()
	{
		CaptureTests.Enter("Trader", "0 0");
		GameShip me = MyPlayer.myShip;

		// Round trip: the target's berth turns it back to its source, which completes it
		QuestRoundtrip trip = Take<QuestRoundtrip>();
		GameTown source = GameTown.Find(trip.source), far = GameTown.Find(trip.target);
		QuestTests.SailTo(far, "wait 0.2");
		Assert.Equal(1, trip.stage);
		Assert.Equal(source.name, trip.target);
		Assert.Equal(source, MyPlayer.target);
		Assert.Equal("Item - Crates", MyPlayer.equipment.GetChild<PlayerItem>("Cargo0").icon);
		int gold = MyPlayer.GetResource("gold"), reward = Gold(trip);
		QuestTests.SailTo(source, "wait 0.2");
		Assert.Null(me.GetComponent<QuestRoundtrip>());
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));

		// Sightseeing: each town reached names another (never the source) until the third
		QuestSightseeing tour = Take<QuestSightseeing>();
		source = GameTown.Find(tour.source);
		reward = Gold(tour);

		for (int stage = 1; stage < 3; ++stage)
		{
			// (The next town may be the one reached: the ship leaves for the source and comes back)
			QuestTests.SailTo(source, "wait 0.2");
			QuestTests.SailTo(GameTown.Find(tour.target), "wait 0.2");
			Assert.Equal(stage, tour.stage);
			Assert.NotEqual(source.name, tour.target);
		}
		gold = MyPlayer.GetResource("gold");
		QuestTests.SailTo(source, "wait 0.2");
		QuestTests.SailTo(GameTown.Find(tour.target), "wait 0.2");
		Assert.Null(me.GetComponent<QuestSightseeing>());
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));

		// Smuggling: the NPC ships, of the player's own faction too, turn hostile to the ship
		QuestSmuggle smuggle = Take<QuestSmuggle>();
		GameShip npc = null;
		foreach (GameShip s in GameShip.list) if (s.player == null && s.factionID == me.factionID) npc = s;
		Assert.NotNull(npc);
		Assert.Equal(GameConfig.Reaction.Hostile, GameConfig.GetReaction(npc, me));
		CaptureTests.ClearTheSea();

		// In combat the target refuses the goods ("Out of combat"); out of it, it takes them
		source = GameTown.Find(smuggle.source);
		GameTown target = GameTown.Find(smuggle.target);
		me.isInCombat = true;
		Assert.Contains(Localization.Get("Out of combat"), QuestTests.SailTo(target, "wait 0.1", "screen"));
		Assert.NotNull(me.GetComponent<QuestSmuggle>());
		gold = MyPlayer.GetResource("gold");
		reward = Gold(smuggle);
		QuestTests.SailTo(source, "wait 3");
		Assert.False(me.isInCombat);
		QuestTests.SailTo(target, "wait 0.2");
		Assert.Null(me.GetComponent<QuestSmuggle>());
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));
	}

	[Fact]
	public void BuyingTheGoodCompletesTheTradeAtADiscountEvenWithTheHoldFull ()
	{
		CaptureTests.Enter("Trader", "0 0");
		QuestTrade trade = Take<QuestTrade>();
		GameTown town = MyPlayer.dockedTown;
		Assert.Equal(trade.source, town.name);
		string good = trade.target;
		int price = Mathf.RoundToInt(town.GetFinalProductionOffer(good, GameZone.rewardMultiplier) * 0.85f);

		// Another good fills the hold (the scroll and a shipment)
		string other = null;
		foreach (TownResource res in town.production) if (res.count > 0 && res.name != good) other = res.name;
		Assert.NotNull(other);
		TestGame.Input("click " + Town + "Cargo", "click " + Town + "Cargo/Page/List/" + other + "/Buy");
		Assert.Null(MyPlayer.FindEmptyCargoSlot());

		// The quest's good: bought at 15% off, the quest complete, the shipment where the scroll was
		int gold = MyPlayer.GetResource("gold"), reward = Gold(trade);
		TestGame.Input("click " + Town + "Cargo/Page/List/" + good + "/Buy", "wait 0.2");
		Assert.Null(MyPlayer.myShip.GetComponent<QuestTrade>());
		Assert.Equal(gold - price + reward, MyPlayer.GetResource("gold"));
		Assert.Equal(1, MyPlayer.equipment.GetChild<PlayerItem>("Cargo0").GetStat(good));
	}

	[Fact]
	public void ReachingTheHiddenTownOrTheWreckCompletesTheDiscovery ()
	{
		CaptureTests.Enter("Trader", "0 0");
		GameShip me = MyPlayer.myShip;

		// A town not yet seen: within its sight
		QuestDiscover discover = Take<QuestDiscover>();
		GameTown hidden = GameTown.Find(discover.target);
		int gold = MyPlayer.GetResource("gold"), reward = Gold(discover);
		QuestTests.SailTo(hidden, "wait 1.5");
		Assert.Null(me.GetComponent<QuestDiscover>());
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));

		// The nearest wreck: 7 units off it is not enough, within 5 completes it
		QuestWreck wreck = Take<QuestWreck>();
		Shipwreck w = Shipwreck.GetClosest(1000f);
		gold = MyPlayer.GetResource("gold");
		reward = Gold(wreck);
		me.transform.position = new Vector3(w.pos2d.x + 7f, 0f, w.pos2d.y);
		TestGame.Input("wait 1");
		Assert.NotNull(me.GetComponent<QuestWreck>());
		me.transform.position = new Vector3(w.pos2d.x + 3f, 0f, w.pos2d.y);
		TestGame.Input("wait 1");
		Assert.Null(me.GetComponent<QuestWreck>());
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));
	}

	[Fact]
	public void CapturingTheHostileTownCompletesTheCapture ()
	{
		// The Crown's region with three pirate towns (challenge 3: Trader's level 2 may take its
		// quests); the sea cleared of NPC ships
		CaptureTests.Enter("Trader", "5 0");
		GameShip me = MyPlayer.myShip;
		CaptureTests.ClearTheSea();

		// A pirate town no guard tower defends (a tower in range keeps the ship from capturing)
		QuestCapture capture = Take<QuestCapture>(delegate(GameTown.QuestEntry e)
			{ return GameTown.Find(e.target).CountNearby<GuardTower>(40f) == 0; });
		GameTown source = GameTown.Find(capture.source), town = GameTown.Find(capture.target);
		Assert.Equal(0, town.factionID);
		int tasks = source.tasksNeeded;

		// Staying at its berth until it is the Crown's completes the quest
		QuestTests.SailTo(town, "wait 1");
		for (int i = 0; i < 60 && town.factionID == 0; ++i) TestGame.Input("wait 1");
		TestGame.Input("wait 0.2");
		Assert.Equal(me.factionID, town.factionID);
		Assert.Null(me.GetComponent<QuestCapture>());
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		Assert.Equal(tasks - 1, source.tasksNeeded);
	}
}
