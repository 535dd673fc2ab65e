using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 18, 19, 20 and 23: trading at a town, items and the vault, ship looks, town life. Each
/// test hosts as Bob (from a saved player file where it needs more gold), enters zone 0 0 of seed
/// 4242 and docks at the home town through its overlay, as the start does.
/// </summary>

public class TownTests : System.IDisposable
{
	const string Town = "UI Root/Town/";
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";
	const string Cargo0 = "UI Root/Inventory/Equipment/Cargo0/Item Icon(Clone)";
	const string Menu = "UI Root/Game Window/Popup/Drop-down List/";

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
	/// Boots; with gold given, saves Bob's player file holding it (as the game saves it); hosts,
	/// enters the region and docks at the town the ship starts at.
	/// </summary>

	static GameTown EnterDocked (int gold = 0)
	{
		TestGame.Boot();
		GameZone.id = -1;
		foreach (string name in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);

		if (gold > 0)
		{
			TNServerInstance.Start("Worlds/Bob.dat");
			TNManager.playerName = "Bob";
			TNManager.Connect();
			Engine.Step();
			GamePlayer.Load(null);
			MyPlayer.SetResource("gold", gold);
			GamePlayer.Save(true);
			TNManager.Disconnect();
			TNServerInstance.Stop();
		}

		TestGame.Input("type UI Root/Main Menu/Username Bob", "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5", Dock, "wait 0.1");
		Assert.NotNull(MyPlayer.dockedTown);
		return MyPlayer.dockedTown;
	}

	/// <summary>
	/// The entry of the open context menu that begins with the text.
	/// </summary>

	static string MenuEntry (string start)
	{
		foreach (Transform t in GameObject.Find(Menu.TrimEnd('/')).transform) if (t.name.StartsWith(start)) return Menu + t.name;
		return null;
	}

	/// <summary>
	/// The cheapest good the town produces (and does not demand) that another town wants.
	/// </summary>

	static string Exported (GameTown town, out GameTown buyer)
	{
		string name = null;
		buyer = null;

		foreach (TownResource res in town.production)
		{
			GameTown t = GameTown.FindClosestDemand(res.name, town.dockPos);
			if (t == null || town.GetDemand(res.name) != 0) continue;
			if (name != null && town.GetFinalProductionOffer(name, 1f) < town.GetFinalProductionOffer(res.name, 1f)) continue;
			name = res.name;
			buyer = t;
		}
		return name;
	}

	[Fact]
	public void DockingListsTheGoodsThatAreBoughtAndSoldAtALossOrAProfit ()
	{
		GameTown home = EnterDocked();
		string screen = TestGame.Input("screen");
		Assert.Contains(home.name, screen);
		foreach (TownResource res in home.demand) Assert.Contains(Localization.Get(res.name), screen);

		// Buy the dearest good there is gold for: the cargo is filled, the gold paid
		float mult = GameZone.rewardMultiplier;
		string good = null, dearest = null;
		foreach (TownResource res in home.production)
		{
			int offer = home.GetFinalProductionOffer(res.name, mult);
			if (offer <= 250 && (good == null || offer > home.GetFinalProductionOffer(good, mult))) good = res.name;
			if (dearest == null || offer > home.GetFinalProductionOffer(dearest, mult)) dearest = res.name;
		}
		int price = home.GetFinalProductionOffer(good, mult);
		string shipment = Localization.Format("Shipment of", Localization.Get(good));
		screen = TestGame.Input("click " + Town + "Cargo/Page/List/" + good + "/Buy", "screen");
		Assert.Contains("Bought " + shipment, screen);
		Assert.Equal(250 - price, MyPlayer.GetResource("gold"));
		Assert.Equal(shipment, MyPlayer.equipment.GetChild<PlayerItem>("Cargo0").name);

		// Not enough gold left for the dearest
		Assert.True(home.GetFinalProductionOffer(dearest, mult) > 250 - price);
		Assert.Contains("Can't afford", TestGame.Input("click " + Town + "Cargo/Page/List/" + dearest + "/Buy", "screen"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo1"));

		// Sold back here through the cargo's menu: three quarters of the price, a loss
		TestGame.Input("rclick " + Cargo0);
		screen = TestGame.Input("click " + MenuEntry("Sell back"), "screen");
		Assert.Contains("Sold " + shipment + " at a loss", screen);
		Assert.Equal(250 - price + Mathf.RoundToInt(price * 0.75f), MyPlayer.GetResource("gold"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));

		// A good another town wants, sold there at a profit
		GameTown buyer;
		string name = Exported(home, out buyer);
		int gold = MyPlayer.GetResource("gold");
		price = home.GetFinalProductionOffer(name, mult);
		TestGame.Input("click " + Town + "Cargo/Page/List/" + name + "/Buy");
		MyPlayer.myShip.transform.position = buyer.dock.respawnPos;
		MyPlayer.myShip.transform.rotation = Quaternion.Euler(0f, buyer.dock.respawnAngle, 0f);
		TestGame.Input("wait 0.5", Dock, "wait 0.1");
		Assert.Equal(buyer, MyPlayer.dockedTown);
		int paid = buyer.GetFinalDemandOffer(name, mult);
		screen = TestGame.Input("click " + Town + "Cargo/Page/List/" + name + "/Sell", "screen");
		Assert.Contains(" for a profit of ", screen);
		Assert.Equal(gold - price + paid, MyPlayer.GetResource("gold"));
	}
}
