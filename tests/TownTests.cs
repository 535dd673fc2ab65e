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
			Engine.Run(0.5f);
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

		// Buy the cheapest good another town wants: the cargo is filled, the gold paid
		float mult = GameZone.rewardMultiplier;
		GameTown buyer;
		string good = Exported(home, out buyer);
		int price = home.GetFinalProductionOffer(good, mult);
		string shipment = Localization.Format("Shipment of", Localization.Get(good));
		screen = TestGame.Input("click " + Town + "Cargo/Page/List/" + good + "/Buy", "screen");
		Assert.Contains("Bought " + shipment, screen);
		Assert.Equal(250 - price, MyPlayer.GetResource("gold"));
		Assert.Equal(shipment, MyPlayer.equipment.GetChild<PlayerItem>("Cargo0").name);

		// Not enough gold left for the dearest
		string dearest = good;
		foreach (TownResource res in home.production)
			if (home.GetFinalProductionOffer(res.name, mult) > home.GetFinalProductionOffer(dearest, mult)) dearest = res.name;
		Assert.True(home.GetFinalProductionOffer(dearest, mult) > 250 - price);
		Assert.Contains("Can't afford", TestGame.Input("click " + Town + "Cargo/Page/List/" + dearest + "/Buy", "screen"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo1"));

		// Sold at the town that wants it, at a profit; the sale is one of its tasks
		MyPlayer.myShip.transform.position = buyer.dock.respawnPos;
		MyPlayer.myShip.transform.rotation = Quaternion.Euler(0f, buyer.dock.respawnAngle, 0f);
		TestGame.Input("wait 0.5", Dock, "wait 0.1");
		Assert.Equal(buyer, MyPlayer.dockedTown);
		int paid = buyer.GetFinalDemandOffer(good, mult);
		int tasks = buyer.tasksNeeded;
		screen = TestGame.Input("click " + Town + "Cargo/Page/List/" + good + "/Sell", "screen");
		Assert.Contains("Sold " + shipment + " for a profit of ", screen);
		Assert.Equal(250 - price + paid, MyPlayer.GetResource("gold"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		Assert.Equal(tasks - 1, buyer.tasksNeeded);

		// A good of this town, sold back to it through the cargo's menu: three quarters of the
		// price, a loss
		good = buyer.production[0].name;
		foreach (TownResource res in buyer.production)
			if (buyer.GetFinalProductionOffer(res.name, mult) < buyer.GetFinalProductionOffer(good, mult)) good = res.name;
		int gold = MyPlayer.GetResource("gold");
		price = buyer.GetFinalProductionOffer(good, mult);
		TestGame.Input("click " + Town + "Cargo/Page/List/" + good + "/Buy", "rclick " + Cargo0);
		screen = TestGame.Input("click " + MenuEntry("Sell back"), "screen");
		Assert.Contains(" at a loss of ", screen);
		Assert.Equal(gold - price + Mathf.RoundToInt(price * 0.75f), MyPlayer.GetResource("gold"));
	}

	/// <summary>
	/// The inventory slot holding the item of that name (or type), or null.
	/// </summary>

	static string InventorySlot (string itemName)
	{
		foreach (TNet.DataNode node in MyPlayer.inventory.children)
		{
			PlayerItem it = node.Get<PlayerItem>();
			if (it != null && (it.name == itemName || it.type == itemName)) return node.name;
		}
		return null;
	}

	/// <summary>
	/// Equips the item of that type through its menu.
	/// </summary>

	static void Equip (string type)
	{
		TestGame.Input("rclick UI Root/Inventory/Items/" + InventorySlot(type) + "/Item Icon(Clone)");
		TestGame.Input("click " + MenuEntry("Equip"));
	}

	[Fact]
	public void ItemsAreEquippedThroughTheirMenuKeptInTheVaultAndAShipIsBought ()
	{
		EnterDocked(20000);
		int gold = MyPlayer.GetResource("gold");
		string hull = MyPlayer.equipment.GetChild<PlayerItem>("Hull").name;

		// Unequipped into the inventory, and equipped again, through the item's menu
		TestGame.Input("rclick UI Root/Inventory/Equipment/Hull/Item Icon(Clone)");
		TestGame.Input("click " + MenuEntry("Unequip"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Hull"));
		string slot = InventorySlot(hull);
		Assert.NotNull(slot);
		string icon = "UI Root/Inventory/Items/" + slot + "/Item Icon(Clone)";
		TestGame.Input("rclick " + icon);
		TestGame.Input("click " + MenuEntry("Equip"));
		Assert.Equal(hull, MyPlayer.equipment.GetChild<PlayerItem>("Hull").name);
		Assert.Null(InventorySlot(hull));

		// Into the vault with a Ctrl-click while it is open, and back with a drag
		TestGame.Input("rclick UI Root/Inventory/Equipment/Hull/Item Icon(Clone)");
		TestGame.Input("click " + MenuEntry("Unequip"));
		TestGame.Input("click " + Town + "Vault", "down LeftControl", "click " + icon, "up LeftControl");
		Assert.Null(InventorySlot(hull));
		Assert.Equal(hull, MyPlayer.vault.GetChild<PlayerItem>("0").name);
		TestGame.Input("drag " + Town + "Vault/Page/List/0/Item Icon(Clone) UI Root/Inventory/Items/" + slot);
		Assert.Null(MyPlayer.vault.GetChild<PlayerItem>("0"));
		Assert.Equal(slot, InventorySlot(hull));

		// A ship from the town's shipyard: paid, unlocked and sailed
		TestGame.Input("click " + Town + "Ships", "click " + Town + "Ships/Page/List/Schooner/Choose", "wait 16");
		Assert.Equal(gold - 2500, MyPlayer.GetResource("gold"));
		Assert.True(MyPlayer.IsUnlocked("Schooner"));
		Assert.Equal("Schooner", MyPlayer.myShip.prefabName);

		// The periodic save wrote all of it to the player file
		TNet.DataNode saved = TNet.DataNode.Read(System.IO.File.ReadAllBytes(TestGame.Documents("Players/Bob.player")));
		Assert.Equal("Schooner", saved.GetChild<string>("ship"));
		Assert.Equal(hull, saved.GetChild("Inventory").GetChild<PlayerItem>(slot).name);
	}

	[Fact]
	public void AnUploadedSymbolAndAPennantEquippedChangeTheShipsLooks ()
	{
		EnterDocked();
		Material cloth = MyPlayer.myShip.GetComponentInChildren<ShipCloth>().GetComponent<Renderer>().sharedMaterials[0];
		Material pennant = MyPlayer.myShip.GetComponentInChildren<ShipPennant>().GetComponent<Renderer>().sharedMaterials[0];
		Assert.Equal("Triangle", pennant.mainTexture.name);

		// The admin uploads a symbol: the server's Uploads option holds its MD5, and the file
		// comes down into the cache
		byte[] png = System.Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
		System.IO.Directory.CreateDirectory(TestGame.Documents("Symbols"));
		System.IO.File.WriteAllBytes(TestGame.Documents("Symbols/Gull.png"), png);
		string screen = TestGame.Input("type UI Root/Chat/Input /upload Symbols/Gull.png", "submit UI Root/Chat/Input", "wait 0.5", "screen");
		Assert.Contains("Uploaded Symbols/Gull.png (" + png.Length + " bytes)", screen);
		Assert.Contains("Received Symbols/Gull.png: (" + png.Length + " bytes)", screen);
		Assert.Equal(TNet.UnityTools.GetMD5Hash(png), TNManager.GetServerOption("Uploads").GetChild<string>("Symbols/Gull.png"));
		Assert.Equal(png, System.IO.File.ReadAllBytes(TestGame.Documents("Cache/Symbols/Gull.png")));

		// A symbol of it and a pennant, made by the admin's commands and equipped: the sail's and
		// the pennant's materials take them as they render
		TestGame.Input("type UI Root/Chat/Input /createSymbol Gull", "submit UI Root/Chat/Input",
			"type UI Root/Chat/Input /createPennant Skull", "submit UI Root/Chat/Input");
		Equip("Symbol");
		Equip("Flag");
		TestGame.Input("wait 0.5");
		Assert.Equal("Gull", MyPlayer.equipment.GetChild<PlayerItem>("Symbol").info);
		Assert.Equal(1, cloth.GetTexture("_SymbolMap").width);
		Assert.Equal(1f, cloth.GetFloat("_MaskEffect"));
		Assert.Equal("Skull", pennant.mainTexture.name);
	}

	[Fact]
	public void SoldOutGoodsComeBackTasksGrowATownAndRenamingCostsGold ()
	{
		GameTown home = EnterDocked(20000);

		// The scarcest good bought out: the row shows it balanced until it comes back
		string good = home.production[0].name;
		foreach (TownResource res in home.production) if (res.count < home.GetProduction(good)) good = res.name;
		Assert.True(home.GetProduction(good) <= MyPlayer.cargoSlots);
		while (home.GetProduction(good) > 0) TestGame.Input("click " + Town + "Cargo/Page/List/" + good + "/Buy");
		Assert.Contains(Localization.Get("Balanced"), TestGame.Input("screen"));
		TestGame.Input("wait 290");
		Assert.Equal(0, home.GetProduction(good));
		TestGame.Input("wait 15");
		Assert.Equal(1, home.GetProduction(good));
		Assert.DoesNotContain(Localization.Get("Balanced"), TestGame.Input("screen"));

		// Each task done for another town (a quest completed or a good it wants delivered)
		// brings it closer to growing; the last one grows it by a building
		GameTown other = GameTown.list[(GameTown.list.IndexOf(home) + 1) % GameTown.list.size];
		int size = other.townSize;
		int buildings = other.transform.FindChild("Buildings").childCount;
		for (int i = other.tasksNeeded; i > 1; --i) other.CompletedTask();
		Assert.Equal(size, other.townSize);
		other.CompletedTask();
		string screen = TestGame.Input("wait 0.1", "screen");
		Assert.Contains(Localization.Format("Town grown", other.name), screen);
		Assert.Equal(size + 1, other.townSize);
		Assert.Equal(buildings + 1, other.transform.FindChild("Buildings").childCount);
		// Growing past size 2 takes (size - 1) x 3 + 1 to 3 tasks
		Assert.InRange(other.tasksNeeded, (other.townSize - 1) * 3 + 1, (other.townSize - 1) * 3 + 3);

		// Renamed for challenge x 200 + size x 100 gold
		int gold = MyPlayer.GetResource("gold");
		int cost = GameZone.challengeLevel * 200 + home.townSize * 100;
		screen = TestGame.Input("click " + Town + "Rename", "screen");
		Assert.Contains(NGUIText.StripSymbols(Localization.Format("Cost to rename", GameTools.FormatGold(cost, false, true))), screen);
		TestGame.Input("type " + Town + "Name Input Gullhaven", "submit " + Town + "Name Input", "wait 0.1");
		Assert.Equal("Gullhaven", home.name);
		Assert.Equal(gold - cost, MyPlayer.GetResource("gold"));
	}

	[Fact]
	public void PricesFollowTheSupplyAndTheHoldGoldAndNamesLimitWhatIsDone ()
	{
		GameTown home = EnterDocked();
		int gold = MyPlayer.GetResource("gold");
		string name = home.name;
		Assert.InRange(home.tasksNeeded, (home.townSize - 1) * 3 + 1, (home.townSize - 1) * 3 + 3);

		// Renaming costs challenge x 200 + size x 100 gold: refused without it; another town's
		// name is refused before any cost
		int cost = GameZone.challengeLevel * 200 + home.townSize * 100;
		Assert.True(cost > gold);
		TestGame.Input("click " + Town + "Rename", "type " + Town + "Name Input Gullhaven");
		Assert.Contains("Can't afford " + cost + " (you have " + gold + ")", TestGame.Input("submit " + Town + "Name Input", "screen"));
		TestGame.Input("click " + Town + "Rename", "type " + Town + "Name Input " + GameTown.list[(GameTown.list.IndexOf(home) + 1) % GameTown.list.size].name,
			"submit " + Town + "Name Input", "wait 0.1");
		Assert.Equal(name, home.name);
		Assert.Equal(gold, MyPlayer.GetResource("gold"));

		// A ship needs its price in gold
		Assert.Contains("Can't afford", TestGame.Input("click " + Town + "Ships", "click " + Town + "Ships/Page/List/Schooner/Choose", "screen"));
		Assert.Equal("Sloop", MyPlayer.myShip.prefabName);

		// The less a town has of a good, the dearer it sells it
		string good = home.production[0].name;
		foreach (TownResource res in home.production) if (res.count > home.GetProduction(good)) good = res.name;
		float mult = GameZone.rewardMultiplier;
		int price = home.GetFinalProductionOffer(good, mult);
		TestGame.Input("click " + Town + "Cargo", "click " + Town + "Cargo/Page/List/" + good + "/Buy");
		Assert.True(home.GetFinalProductionOffer(good, mult) > price);

		// A quest taken fills the last cargo slot; then the hold has no room for goods or quests
		TestGame.Input("click " + Town + "Quests");
		Transform quests = GameObject.Find(Town + "Quests/Page/List").transform;
		TestGame.Input("click " + Town + "Quests/Page/List/" + quests.GetChild(0).name + "/Accept");
		Assert.Equal("Quest", MyPlayer.equipment.GetChild<PlayerItem>("Cargo1").quest.name);
		Assert.Contains(Localization.Get("No cargo space"), TestGame.Input("click " + Town + "Quests/Page/List/" + quests.GetChild(0).name + "/Accept", "screen"));
		gold = MyPlayer.GetResource("gold");
		Assert.Contains(Localization.Get("No cargo space"), TestGame.Input("click " + Town + "Cargo", "click " + Town + "Cargo/Page/List/" + good + "/Buy", "screen"));
		Assert.Equal(gold, MyPlayer.GetResource("gold"));
	}
}
