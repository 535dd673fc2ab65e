using UnityEngine;
using Xunit;

/// <summary>
/// The region's shared pieces: the summary screen and the records it shows, the ships'
/// HUD with its floating texts, and the clickable overlays under the HUD root. Zone "5 6" of seed
/// 4242 holds pirate towns beside the towns of faction 3, the player's.
/// </summary>

public class RegionHudTests : System.IDisposable
{
	/// <summary>
	/// Leaves no world map behind for the tests that follow.
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	[Fact]
	public void HitsAreRecordedWhileTheRegionKeepsRecordsAndTheSummaryShowsWhenTheyEnd ()
	{
		RegionTests.Enter("4242", "5 6");
		TestGame.Input("hold D 2", "hold W 5", "hold Space 2");
		GameShip me = MyPlayer.myShip;
		GameShip.Create("Blackbeard", "Sloop", 0, me.position + me.transform.right * 8f, 0f, 1);
		GameShip pirate = GameObject.Find("Blackbeard").GetComponent<GameShip>();

		// The broadsides land and are recorded; the pirate's HUD shows the damage while it floats
		for (int i = 0; i < 30 && pirate.health == 1f; ++i) TestGame.Input("wait 0.2");
		string screen = TestGame.Input("screen");
		Assert.True(pirate.health < 1f);
		Assert.True(GamePlayer.me.summaryDamage > 0);
		Assert.Matches(@"(?m)^(\* )?-\d+( \*)?$", screen);
		GameObject panel = GameObject.Find("UI Root/Summary Screen").GetComponent<UISummaryScreen>().panel.gameObject;
		Assert.False(panel.activeSelf);

		// A war that ends while pirate towns remain: the records go on
		GameZone.BeginContest();
		pirate.AdjustHP(-2f, 0f, me);
		TestGame.Input("wait 1");
		Assert.False(GameZone.isContested);
		Assert.False(panel.activeSelf);

		// The pirate towns fall during another war: the records go on until the war ends
		GameZone.BeginContest();
		for (int i = 0; i < GameTown.list.size; ++i)
			if (GameTown.list[i].factionID == 0) GameTown.list[i].ChangeFaction(3);
		TestGame.Input("wait 0.5");
		Assert.True(GameZone.piratesDefeated);
		Assert.False(panel.activeSelf);

		GameZone.EndWarIfPossible();
		screen = TestGame.Input("wait 0.5", "screen");
		Assert.True(panel.activeSelf);
		Assert.Contains(GamePlayer.me.summaryDamage.ToString("N0"), screen);
	}

	[Fact]
	public void ATownsOverlayAnswersItsClickOnTheShipsHud ()
	{
		RegionTests.Enter("4242", "5 6");
		Assert.Equal("Bob", MyPlayer.myShip.hud.nameLabel.text);

		// The towns' capture part, which makes their overlays (the ship sailed, here put, to a pirate
		// town's berth)
		for (int i = 0; i < GameTown.list.size; ++i)
			if (GameTown.list[i].factionID == 0) MyPlayer.myShip.transform.position = GameTown.list[i].respawnPos;
		TestGame.Input("wait 0.5");
		GameTown berth = null;
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			NGUITools.AddMissingComponent<CapturableTown>(town.gameObject);
			if (town.dock.HasShip(MyPlayer.myShip)) berth = town;
		}
		TestGame.Input("wait 0.5");
		UIClickableTarget trg = UIHudRoot.root.GetComponentInChildren<UIClickableTarget>();
		Assert.Equal(berth.transform, trg.target);
		Assert.Equal(0, berth.factionID);

		string screen = TestGame.Input("click UI Root/HUD Root/Clickable UI Target(Clone)/Collider", "screen");
		Assert.Contains(Localization.Get("Not welcome"), screen);
	}

	[Fact]
	public void ARightClickedShipOffersItsHireInTheGameWindowsPopup ()
	{
		RegionTests.Enter("4242", "0 0");
		GameShip me = MyPlayer.myShip, npc = null;
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i] != me && GameShip.list[i].factionID == me.factionID) npc = GameShip.list[i];

		string screen = TestGame.Input("rclick " + npc.name, "screen");
		string item = NGUIText.StripSymbols(UIGameWindow.popupList.items[0]);
		Assert.StartsWith("Hire for", item);
		Assert.Contains(item, screen);

		TestGame.Input("click UI Root/Game Window/Popup/Drop-down List/" + item);
		Assert.Equal(me, npc.GetComponent<AIShip>().followTarget);
		Assert.Null(GameObject.Find("UI Root/Game Window/Popup/Drop-down List"));
	}
}
