using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The mouse, slider, key and axis lines reaching the game's code as a player's hardware would.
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
		GameZone.id = -1;
		foreach (string name in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		TestGame.Input("type UI Root/Main Menu/Username Bob", "click UI Root/Main Menu/Create", "wait 2");
	}

	[Fact]
	public void SliderHoverAndRightClickReachTheWorldChannelsWindows ()
	{
		Host();
		string screen = TestGame.Input("slide UI Root/World Options/Challenge 1", "screen");
		Assert.Equal(1f, GameConfig.challengeScale);
		Assert.Contains("200%", screen);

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
	public void AKeyHeldThroughLinesAndAPadsAxisSailTheShip ()
	{
		Host();
		TestGame.Input("click UI Root/World Options/Accept", "wait 1", "type " + map + "Seed 4242", "wait 0.5",
			"click " + map + "Map/0 0", "wait 0.5", "click " + map + "Play", "wait 5");
		GameShip ship = MyPlayer.myShip;
		Vector3 start = ship.position;

		// The pad's stick turns the ship away from the shore until it is let go
		TestGame.Input("axis Horizontal 1", "wait 2", "axis Horizontal 0");
		float heading = ship.transform.eulerAngles.y;
		Assert.True(Mathf.DeltaAngle(0f, heading) > 60f, heading.ToString());
		TestGame.Input("wait 1");
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, ship.transform.eulerAngles.y)) < 15f);

		// W stays down through the lines that follow
		TestGame.Input("down W", "wait 3", "screen", "wait 3");
		Assert.True(ship.moveAxis.y > 0f);
		TestGame.Input("up W");
		Assert.True(ship.position.x - start.x > 5f, ship.position.ToString());

		// The pointer over the ship, and over its place in the world: where the camera sees it
		TestGame.Input("mouse " + ship.name);
		Assert.Equal(ship.gameObject, UICamera.hoveredObject);
		Vector3 screen = Camera.main.WorldToScreenPoint(ship.position);
		Assert.True(Vector2.Distance(screen, Input.mousePosition) < 5f, Input.mousePosition.ToString());
		Vector3 pos = ship.position;
		TestGame.Input("mouse 1 1", string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1} {2}", pos.x, pos.y, pos.z));
		Assert.True(Vector2.Distance(screen, Input.mousePosition) < 5f, Input.mousePosition.ToString());
	}
}
