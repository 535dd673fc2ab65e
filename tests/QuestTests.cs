using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 25 to 27: quests taken from a town's board, tracked in the quest log and completed or
/// failed. Each test hosts as Bob, enters zone 0 0 of seed 4242 and docks at the home town through
/// its overlay, as the start does; another town's berth is reached by placing the ship there.
/// </summary>

public class QuestTests : System.IDisposable
{
	const string Town = "UI Root/Town/";
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";
	const string Board = Town + "Quests/Page/List/";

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
	/// Boots, hosts, enters the region and docks at the town the ship starts at.
	/// </summary>

	static void EnterDocked ()
	{
		RegionTests.Enter("4242", "0 0");
		TestGame.Input(Dock, "wait 0.1");
		Assert.NotNull(MyPlayer.dockedTown);
	}

	/// <summary>
	/// Places the ship at the town's berth, then runs the lines.
	/// </summary>

	static internal string SailTo (GameTown town, params string[] lines)
	{
		MyPlayer.myShip.transform.position = town.dock.respawnPos;
		MyPlayer.myShip.transform.rotation = Quaternion.Euler(0f, town.dock.respawnAngle, 0f);
		return TestGame.Input(lines);
	}

	/// <summary>
	/// The first town offering a quest of the type.
	/// </summary>

	static GameTown Offering (string type)
	{
		foreach (GameTown t in GameTown.list)
			foreach (GameTown.QuestEntry e in t.quests) if (e.data.name == type) return t;
		return null;
	}

	[Fact]
	public void ADeliveryIsAcceptedTrackedAndCompletedAtItsTargetsBerth ()
	{
		EnterDocked();
		GameTown source = Offering("QuestDelivery");
		string screen = SailTo(source, "wait 0.5", Dock, "wait 0.1", "click " + Town + "Quests", "wait 0.1",
			"click " + Board + "QuestDelivery/Accept", "wait 0.5", "screen");

		// The scroll in the hold, the quest on the ship, its objective in the log and tracked
		QuestDelivery q = MyPlayer.myShip.GetComponent<QuestDelivery>();
		Assert.NotNull(q);
		Assert.Contains("Objective updated: " + q.objectiveText, screen);
		Assert.Equal("Item - Scroll", MyPlayer.equipment.GetChild<PlayerItem>("Cargo0").icon);
		Assert.Contains(Localization.Format("Reach X", q.target), UIQuestLog.instance.label.text);
		GameTown target = GameTown.Find(q.target);
		Assert.Equal(target, MyPlayer.target);

		// At the target's berth: the rewards paid, the source's task count down, reputation +1
		int gold = MyPlayer.GetResource("gold"), tasks = source.tasksNeeded;
		int goldReward = q.rewards.GetChild<int>("gold");

		// A reward outside 0 to 200000 (as a mod's Config could give) is granted as nothing
		int wood = MyPlayer.GetResource("wood");
		q.rewards.SetChild("wood", 300000);
		int rep = MyPlayer.GetReputation(source.factionID);
		// (The status bar's "Quest complete" gives way in the same frame to the gold's line, and that
		// to "Discovered" where the town is new)
		SailTo(target, "wait 0.2");
		Assert.Null(MyPlayer.myShip.GetComponent<QuestDelivery>());
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		Assert.Equal(gold + goldReward, MyPlayer.GetResource("gold"));
		Assert.Equal(wood, MyPlayer.GetResource("wood"));
		Assert.Equal(tasks - 1, source.tasksNeeded);
		Assert.Equal(rep + 1, MyPlayer.GetReputation(source.factionID));
		Assert.Equal(Localization.Get("No quests"), UIQuestLog.instance.label.text);
	}

	/// <summary>
	/// A quest entry of the type as the town's board holds it before it is offered.
	/// </summary>

	static GameTown.QuestEntry Template (string type)
	{
		GameTown.QuestEntry e = new GameTown.QuestEntry();
		e.data = GameConfig.data.GetChild("Quests").GetChild(type).Clone();
		return e;
	}

	[Fact]
	public void TradeIsOfferedForAnExcessAndDiscoverForTownsTheShipHasNotSeen ()
	{
		EnterDocked();
		GameTown home = MyPlayer.dockedTown;

		// Trade: valid where the town produces a good in excess (more than one), whatever the target
		GameTown.QuestEntry trade = Template("QuestTrade");
		int excess = 0;

		foreach (GameTown t in GameTown.list)
		{
			bool any = false;
			foreach (TownResource res in t.production) any |= res.count > 1;
			Assert.Equal(any, trade.Validate(t));
			if (any) ++excess;
		}
		Assert.True(excess > 0);

		// Discover: the fog keeps what the ship has revealed; the target is a town not yet seen
		Assert.True(FOWSystem.IsExplored(home.dockPos));
		GameTown.QuestEntry discover = Template("QuestDiscover");
		Assert.True(discover.MakeAvailable(home));
		GameTown hidden = GameTown.Find(discover.target);
		Assert.NotEqual(home, hidden);
		Assert.False(FOWSystem.IsExplored(hidden.respawnPos));

		// Once the ship has been there it stays explored and is offered no more
		SailTo(hidden, "wait 0.2");
		SailTo(home, "wait 0.2");
		Assert.True(FOWSystem.IsExplored(hidden.respawnPos));
		for (int i = 0; i < 20; ++i)
			if (discover.MakeAvailable(home)) Assert.NotEqual(hidden.name, discover.target);
	}

	/// <summary>
	/// Docks at the town offering the quest, accepts it and waits for the quest's target unit.
	/// </summary>

	static T Accept<T> () where T : Quest
	{
		SailTo(Offering(typeof(T).ToString()), "wait 0.5", Dock, "wait 0.1", "click " + Town + "Quests", "wait 0.1",
			"click " + Board + typeof(T) + "/Accept");
		T q = MyPlayer.myShip.GetComponent<T>();
		for (int i = 0; i < 20 && q.targetUnit == null; ++i) TestGame.Input("wait 0.5");
		Assert.NotNull(q.targetUnit);
		return q;
	}

	/// <summary>
	/// Sails up to the ship from the region's middle (a quest's pirate comes in at the edge; a ship
	/// put past it would leave the region), within the reach of its guns, and sinks it by the
	/// player's hand (a quest's unit is out of harm's way until a player is close); the screen after.
	/// </summary>

	static internal string Sink (GameUnit unit)
	{
		MyPlayer.myShip.transform.position = unit.position - unit.position.normalized * 6f;
		TestGame.Input("wait 0.5");
		for (int i = 0; i < 20 && unit.isActive; ++i) { unit.AdjustHP(-2f, 0f, MyPlayer.myShip); TestGame.Input("wait 0.5"); }
		Assert.False(unit.isActive);
		return TestGame.Input("screen");
	}

	[Fact]
	public void SinkingThePirateCompletesItsHuntAndFailsTheOneToBeSubdued ()
	{
		EnterDocked();
		GameShip me = MyPlayer.myShip;

		// The hunted pirate sunk: complete, the XP paid
		QuestPirate hunt = Accept<QuestPirate>();
		int xp = MyPlayer.xp;
		Sink(hunt.targetUnit);
		Assert.Null(me.GetComponent<QuestPirate>());
		Assert.True(MyPlayer.xp > xp);

		// The pirate to be brought in alive sunk: "Quest failed", no rewards, the scroll gone
		QuestSubdue subdue = Accept<QuestSubdue>();
		int gold = MyPlayer.GetResource("gold");
		string screen = Sink(subdue.targetUnit);
		Assert.Contains("Quest failed: ", screen);
		Assert.Null(me.GetComponent<QuestSubdue>());
		Assert.Equal(gold, MyPlayer.GetResource("gold"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
	}
}
