using System.Reflection;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// The mouse, slider and a pad's stick reaching the game's code as a player's hardware would;
/// job 4, joining a server that another process runs.
/// </summary>

public class InputTests : System.IDisposable
{
	const string map = "UI Root/World Map/";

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
	/// Boots and hosts as Bob: the world options show.
	/// </summary>

	static void Host ()
	{
		TestGame.Boot();
		TestGame.Input("type UI Root/Main Menu/Username Bob", "click UI Root/Main Menu/Create", "wait 2");
	}

	[Fact]
	public void ConnectJoinsTheServerAnotherProcessRuns ()
	{
		TestGame.Boot();
		const string menu = "UI Root/Main Menu/";
		string screen = TestGame.Input("server 5127 Worlds/Open.dat", "type " + menu + "Username Ann",
			"type " + menu + "Address 127.0.0.1:5127", "click " + menu + "Connect", "wait 1", "screen");
		Assert.Contains("Accept\nFactions", screen);
		Assert.Equal("2. WorldGen", Application.loadedLevelName);
		Assert.Equal(10000, TNManager.channelID);
		Assert.Equal("127.0.0.1:5127", PlayerPrefs.GetString("AddressList"));

		// This process does not host it: no host's privileges, and the menu leaves it running
		Assert.False(TNServerInstance.isActive);
		Assert.False(GameConfig.elevatedPrivileges);
		TNManager.Disconnect();
		TestGame.Input("wait 1");
		Assert.Equal("Menu", Application.loadedLevelName);
		TestGame.Input("click " + menu + "Connect", "wait 1");
		Assert.Equal(10000, TNManager.channelID);
	}

	[Fact]
	public void SliderHoverAndRightClickReachTheWorldChannelsWindows ()
	{
		Host();
		string screen = TestGame.Input("slide UI Root/World Options/Pirates 0.8", "screen");
		Assert.Equal(0.8f, GameConfig.piratePresence);
		Assert.Contains("80%", screen);

		// The pointer resting on a zone shows its region, leaving it shows the player's again
		TestGame.Input("click UI Root/World Options/Accept", "wait 1", "type " + map + "Seed 4242", "wait 0.5");
		screen = TestGame.Input("hover " + map + "Map/0 0", "screen");
		Assert.Contains("Region 0\nArid\nChallenge: 0\nTowns: 8", screen);
		screen = TestGame.Input("mouse 5 5", "screen");
		Assert.DoesNotContain("Region 0\n", screen);
		Assert.Null(UICamera.hoveredObject);

		// The right button picks the zone too: the UI camera delivers the click on release
		Assert.True(UIZoneInfo.chosenFaction < 1);
		TestGame.Input("rclick " + map + "Map/0 0");
		Assert.Equal(2, UIZoneInfo.chosenFaction);
		Assert.Equal(KeyCode.Mouse1, UICamera.currentKey);
		Assert.Equal("Nothing at 1 2 3 4", TestGame.Input("mouse 1 2 3 4"));
	}

	[Fact]
	public void APadsStickSteersTheShip ()
	{
		RegionTests.Enter("4242", "0 0");
		GameShip ship = MyPlayer.myShip;

		// The pad's stick turns the ship away from the shore until it is let go
		TestGame.Input("axis Horizontal 1", "wait 2", "axis Horizontal 0");
		float heading = ship.transform.eulerAngles.y;
		Assert.True(Mathf.DeltaAngle(0f, heading) > 60f, heading.ToString());
		TestGame.Input("wait 1");
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, ship.transform.eulerAngles.y)) < 15f);
	}
}
