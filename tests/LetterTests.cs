using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 26: letters and diagrams, the quest items a wreck's loot gives (GameConfig.GenerateRandomQuest),
/// opened ("Examine") and moved on ("Advance") through the item's menu, and the Zeppelin chain.
/// A short run finds no letter (4% of a wreck's loot every 2 to 4 minutes), so the tests begin from
/// saved players holding them: tests/Players/Letty.player (three letters) and Zed.player (the
/// diagram). Each test enters zone 0 0 of seed 4242 and docks at the home town.
/// </summary>

public class LetterTests : System.IDisposable
{
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";
	const string Menu = "UI Root/Game Window/Popup/Drop-down List/";
	const string Cargo0 = "UI Root/Inventory/Equipment/Cargo0/Item Icon(Clone)";
	const string Close = "click UI Root/Dialog/Panel/No";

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
	/// Boots with the saved player, enters zone 0 0 and docks at the home town.
	/// </summary>

	static GameTown EnterDocked (string name)
	{
		CombatTests.Enter(name, "0 0");
		TestGame.Input(Dock, "wait 0.1");
		Assert.NotNull(MyPlayer.dockedTown);
		return MyPlayer.dockedTown;
	}

	/// <summary>
	/// Right-clicks the item's icon and picks the entry of its menu: the screen after, or null when
	/// the menu does not offer it.
	/// </summary>

	static string Choose (string icon, string entry)
	{
		TestGame.Input("rclick " + icon);
		if (GameObject.Find(Menu + entry) == null) return null;
		return TestGame.Input("click " + Menu + entry, "wait 0.5", "screen");
	}

	/// <summary>
	/// The icon of the inventory's slot.
	/// </summary>

	static string Inventory (int slot) { return "UI Root/Inventory/Items/" + slot + "/Item Icon(Clone)"; }

	/// <summary>
	/// Docks at the town; the screen after the item's "Advance".
	/// </summary>

	static string AdvanceAt (GameTown town)
	{
		QuestTests.SailTo(town, "wait 0.5", Dock, "wait 0.1");
		Assert.Equal(town, MyPlayer.dockedTown);
		return Choose(Cargo0, "Advance");
	}

	/// <summary>
	/// A town of the region other than this one.
	/// </summary>

	static GameTown Other (GameTown town)
	{
		foreach (GameTown t in GameTown.list) if (t != town) return t;
		return null;
	}

	[Fact]
	public void Job26ALetterIsExaminedTrackedAndAdvancedOnlyAtItsTargetTown ()
	{
		GameTown home = EnterDocked("Letty");

		// Examine: the letter moves into the hold, its quest shows its dialog and tracks the town
		string screen = Choose(Inventory(0), "Examine");
		QuestUncoverShipment q = MyPlayer.myShip.GetComponent<QuestUncoverShipment>();
		Assert.NotNull(q);
		GameTown target = GameTown.Find(q.target);
		string need = q.Get<string>("need");
		Assert.Contains(Localization.Format("QuestUncoverShipment 0", target.name, Localization.Get(need)), screen);
		Assert.Equal(target, MyPlayer.target);
		Assert.Equal("Shipment", MyPlayer.equipment.GetChild<PlayerItem>("Cargo0").type);
		Assert.Null(MyPlayer.inventory.GetChild<PlayerItem>("0"));

		// Advance docked anywhere else is refused
		TestGame.Input(Close);
		screen = AdvanceAt(Other(target));
		Assert.Contains(Localization.Format("Town needed", target.name), screen);
		Assert.NotNull(MyPlayer.myShip.GetComponent<QuestUncoverShipment>());

		// At the target: its thanks, the gold, the town now produces the good, the letter gone
		int gold = MyPlayer.GetResource("gold") + q.rewards.GetChild<int>("gold");
		screen = AdvanceAt(target);
		Assert.Contains(Localization.Format("QuestUncoverShipment 1", target.name, Localization.Get(need)), screen);
		Assert.Equal(gold, MyPlayer.GetResource("gold"));
		Assert.True(GameZone.HasResource(target.production, need));
		Assert.Null(MyPlayer.myShip.GetComponent<QuestUncoverShipment>());
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));

		// The exchange letter: at its town it wants the shipment of its good, and gives its item for it
		TestGame.Input(Close);
		Choose(Inventory(2), "Examine");
		QuestExchange ex = MyPlayer.myShip.GetComponent<QuestExchange>();
		GameTown town = GameTown.Find(ex.target);
		need = ex.Get<string>("need");
		PlayerItem reward = ex.rewardItem;
		Assert.NotNull(reward);
		TestGame.Input(Close);
		screen = AdvanceAt(town);
		Assert.Contains(Localization.Format("Shipment not found", Localization.Get(need)), screen);
		town.SetProduction(need, 2);
		TestGame.Input("click UI Root/Town/Cargo", "wait 0.1", "click UI Root/Town/Cargo/Page/List/" + need + "/Buy");
		Assert.Equal(1, MyPlayer.equipment.GetChild<PlayerItem>("Cargo1").GetStat(need));

		// With both holds full another letter is not opened
		Assert.Contains(Localization.Get("No cargo space"), Choose(Inventory(1), "Examine"));
		Assert.NotNull(MyPlayer.inventory.GetChild<PlayerItem>("1"));
		Choose("UI Root/Inventory/Equipment/Cargo0/Item Icon(Clone)", "Advance");
		Assert.Null(MyPlayer.myShip.GetComponent<QuestExchange>());
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo1"));
		bool rewarded = false;
		foreach (DataNode n in MyPlayer.inventory.children) rewarded |= n.Get<PlayerItem>() != null && n.Get<PlayerItem>().name == reward.name;
		Assert.True(rewarded);
	}

	[Fact]
	public void TheLegacyLetterMovesOnLegByLegToAWrecksTreasure ()
	{
		GameTown home = EnterDocked("Letty");

		// Examine: a delivery from the docked town, taken on with Yes
		string screen = Choose(Inventory(1), "Examine");
		Assert.Contains(Localization.Get("Opened Letter"), screen);
		TestGame.Input("click UI Root/Dialog/Panel/Yes", "wait 0.5");
		PlayerItem letter = MyPlayer.equipment.GetChild<PlayerItem>("Cargo0");
		DataNode quest = letter.quest;
		Assert.Equal("QuestDelivery", quest.Get<string>());
		Assert.Equal(home.name, quest.GetChild<string>("source"));
		Assert.Equal(1, quest.GetChild<int>("step"));

		// Advance before the leg is done changes nothing
		Choose(Cargo0, "Advance");
		Assert.Equal(1, quest.GetChild<int>("step"));

		// Each leg done (a town reached, the pirate sunk, a wreck found) and advanced gives the next
		int gold = MyPlayer.GetResource("gold");
		int step = 1;

		for (; step < 20 && letter.quest != null; ++step)
		{
			string type = quest.Get<string>();
			Quest leg = MyPlayer.GetQuest(letter);

			if (type == "QuestDelivery")
			{
				QuestTests.SailTo(GameTown.Find(leg.target), "wait 0.5");
			}
			else if (type == "QuestWreck")
			{
				Vector3 wreck = Shipwreck.GetClosest().position;
				MyPlayer.myShip.transform.position = new Vector3(wreck.x + 2f, 0f, wreck.z);
				TestGame.Input("wait 1");
			}
			else
			{
				for (int i = 0; i < 20 && leg.targetUnit == null; ++i) TestGame.Input("wait 0.5");
				QuestTests.Sink(leg.targetUnit);

				// In combat the letter's menu is refused; back at the berth the combat ends
				QuestTests.SailTo(home, "wait 0.1");
				Assert.True(MyPlayer.myShip.isInCombat);
				Assert.Contains(Localization.Get("Not combat skill"), Choose(Cargo0, "Advance"));
				Assert.Equal(step, quest.GetChild<int>("step"));
				for (int i = 0; i < 60 && MyPlayer.myShip.isInCombat; ++i) TestGame.Input("wait 0.5");
			}
			Assert.True(quest.GetChild<bool>("complete"), type);
			TestGame.Input(Close);
			screen = Choose(Cargo0, "Advance");
			if (letter.quest != null) Assert.Equal(step + 1, quest.GetChild<int>("step"));
		}

		// The wreck's leg ends it: gold by the legs done, a treasure, the letter gone
		Assert.Null(letter.quest);
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		Assert.Contains("Recovered ", screen);
		Assert.True(MyPlayer.GetResource("gold") >= gold + Mathf.RoundToInt(step * GameZone.rewardMultiplier * 25f));
	}

	[Fact]
	public void Job26TheDiagramsStagesEndInEdimasAndTheZeppelin ()
	{
		GameTown home = EnterDocked("Zed");
		string screen = Choose(Inventory(0), "Examine");
		Assert.Contains(Localization.Get("QuestZPL Info"), screen);
		QuestZPL q = MyPlayer.myShip.GetComponent<QuestZPL>();
		Assert.Equal(0, q.stage);

		// Stage 0 wants a region of challenge 12 (the map of seed 4242 gives no faction one) and a town
		// of size 10
		TestGame.Input(Close);
		Assert.Contains(Localization.Format("Requires CL", 36), Choose(Cargo0, "Advance"));
		int level = GameZone.initialLevel;
		GameZone.initialLevel = 12;
		Assert.Contains(Localization.Get("ZPL0"), Choose(Cargo0, "Advance"));
		TestGame.Input(Close);
		home.Grow(10 - home.townSize);
		Choose(Cargo0, "Advance");
		GameZone.initialLevel = level;
		Assert.Equal(1, q.stage);
		Assert.Equal(home.name, q.source);

		// Then only this town: the resources, then the goods, one stage each
		TestGame.Input(Close);
		Assert.Contains(Localization.Format("ZPL Town", home.name), AdvanceAt(Other(home)));
		Assert.Equal(1, q.stage);
		AdvanceAt(home);
		Assert.Equal(2, q.stage);
		Assert.Equal(10000, MyPlayer.GetResource("gold"));
		string[] goods = { "Res1", "Res19", "Res23", "Res16" };

		for (int g = 0; g < goods.Length; ++g)
		{
			TestGame.Input(Close);
			Choose(Cargo0, "Advance");
			Assert.Equal(2 + g, q.stage);
			home.SetProduction(goods[g], g + 1);
			TestGame.Input("click UI Root/Town/Cargo", "wait 0.1");
			for (int n = 0; n <= g; ++n) TestGame.Input("click UI Root/Town/Cargo/Page/List/" + goods[g] + "/Buy");
			Choose(Cargo0, "Advance");
			Assert.Equal(3 + g, q.stage);
			for (int n = 1; n < MyPlayer.cargoSlots; ++n) Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo" + n));
		}

		// Ten minutes (the test stands for them by moving the time it is due): Edimas takes the town
		// farthest away for the pirates, and while he lives there is nothing to advance
		TestGame.Input(Close);
		string timed = Localization.Format("ZPL Timed", home.name, 600);
		Assert.Contains(timed.Substring(0, timed.IndexOf("600")), Choose(Cargo0, "Advance"));
		Assert.InRange(q.item.quest.GetChild<long>("done") - TNManager.serverTime / 1000L, 598L, 600L);
		q.item.quest.SetChild("done", TNManager.serverTime / 1000L);
		Choose(Cargo0, "Advance");
		TestGame.Input(Close, "wait 0.5");
		Assert.Equal(7, q.stage);
		GameUnit edimas = q.targetUnit;
		Assert.Equal(Localization.Get("Edimas"), edimas.name);
		Assert.Equal(0, edimas.factionID);
		Assert.Equal(0, GameTown.FindClosest(edimas.position).factionID);
		Assert.Null(Choose(Cargo0, "Advance"));

		// Sunk: the Zeppelin is unlocked, and the saved player keeps it
		screen = QuestTests.Sink(edimas);
		Assert.True(MyPlayer.IsUnlocked("Zeppelin"));
		Assert.Null(MyPlayer.myShip.GetComponent<QuestZPL>());
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		for (int i = 0; i < 60 && !DataNode.Read(TestGame.Documents("Players/Zed.player")).GetChild<bool>("Unlocks/Zeppelin"); ++i)
			TestGame.Input("wait 1");
		Assert.True(DataNode.Read(TestGame.Documents("Players/Zed.player")).GetChild<bool>("Unlocks/Zeppelin"));
	}
}
