using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 9 to 12: entering a region, sailing, leaving it over the edge and the camera. Each test
/// reaches the region as the start does: the host's menu, the world options, the world map's
/// seed, zone and Play button.
/// </summary>

public class RegionTests : System.IDisposable
{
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
	/// Boots, hosts as Bob, accepts the world options and types the seed into the world map.
	/// </summary>

	static void OpenMap (string seed)
	{
		TestGame.Boot();


		TestGame.Input("type UI Root/Main Menu/Username Bob", "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed " + seed, "wait 0.5");
	}

	/// <summary>
	/// Picks the zone "x y" on the world map (its faction home goes with it) and presses Play.
	/// </summary>

	static public void Enter (string seed, string zone)
	{
		OpenMap(seed);
		TestGame.Input("click UI Root/World Map/Map/" + zone, "wait 0.5", "click UI Root/World Map/Play", "wait 5");
	}

	[Fact]
	public void PlayEntersTheRegionAndCreatesTheShip ()
	{
		// The loading bar goes through the trees' painting (0.9) and merging (0.95)
		OpenMap("4242");
		TestGame.Input("click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play");
		UIProgressBar bar = GameObject.Find("UI Root/Loading Screen/Background/Progress").GetComponent<UIProgressBar>();
		string steps = "";
		for (int i = 0; i < 250; ++i) { TestGame.Input("wait 0.02"); if (!steps.EndsWith(bar.value + " ")) steps += bar.value + " "; }
		Assert.Contains("0.9 0.95 ", steps);
		Assert.Equal("3. Procedural", Application.loadedLevelName);
		Assert.Equal(GameWorld.GetZone(0, 0).id, TNManager.channelID);
		Assert.True(GameZone.isReady);
		Assert.NotNull(ZoneCreator.terrain);
		Assert.True(GameTown.list.size > 0);
		Assert.True(GameTown.list[0].transform.FindChild("Buildings").childCount > 0);
		Assert.False(UILoadingScreen.isVisible);

		// Trees on the land, none on the sea or on the towns' flattened spots
		int trees = 0;
		foreach (Transform t in PlaceTrees.instance.GetComponentsInChildren<Transform>())
		{
			if (!t.name.StartsWith("Tree")) continue;
			++trees;
			Assert.True(GameTools.SampleHeight(t.position) >= 1f, t.position.ToString());
			for (int i = 0; i < GameTown.list.size; ++i)
				foreach (Transform b in GameTown.list[i].transform.FindChild("Buildings"))
					Assert.True(GameTools.GetFlatDistance(t.position, b.position) > 1f, t.position.ToString());
		}
		Assert.True(trees > 100, trees.ToString());

		// The starting ship of the zone's faction (the map gives 0 0 to faction 2), at its town's berth
		GameShip ship = MyPlayer.myShip;
		Assert.NotNull(ship);
		Assert.Equal("Sloop", ship.prefabName);
		Assert.Equal(2, ship.factionID);
		Assert.True(Vector3.Distance(new Vector3(-26f, 0f, 25f), ship.position) < 2f, ship.position.ToString());
	}

	[Fact]
	public void PlayIsRefusedForTheCurrentChannelOrWithoutAFaction ()
	{
		// A zone of the pirates only: no faction to play
		OpenMap("4242");
		TestGame.Input("click UI Root/World Map/Map/4 0", "click UI Root/World Map/Play", "wait 1");
		Assert.True(UIZoneInfo.chosenFaction < 1);
		Assert.Equal("2. WorldGen", Application.loadedLevelName);

		// A faction home, but the channel the player is in
		TestGame.Input("click UI Root/World Map/Map/0 0");
		Assert.True(UIPlayButton.canPlay);
		UIZoneInfo.chosenZoneID = TNManager.channelID;
		Assert.False(UIPlayButton.canPlay);
	}

	[Fact]
	public void KeysTurnAndSailTheShipAndTheSpeedShows ()
	{
		Enter("4242", "0 0");
		GameShip ship = MyPlayer.myShip;
		UILabel speed = GameObject.Find("UI Root/HUD/Speed").GetComponent<UILabel>();
		Vector3 start = ship.position;
		Assert.Equal("0", speed.text);

		TestGame.Input("hold D 2");
		Assert.True(Mathf.DeltaAngle(0f, ship.transform.eulerAngles.y) > 60f);
		TestGame.Input("hold W 10");
		Assert.True(ship.position.x - start.x > 10f, ship.position.ToString());
		Assert.True(int.Parse(speed.text) > 10, speed.text);
	}

	[Fact]
	public void BrakingStopsTheShip ()
	{
		Enter("4242", "0 0");
		GameShip ship = MyPlayer.myShip;
		TestGame.Input("hold D 2", "hold W 5", "hold Space 3", "wait 2");
		Assert.Equal(0f, ship.moveAxis.y);
		Vector3 pos = ship.position;
		TestGame.Input("wait 1");
		Assert.True(Vector3.Distance(pos, ship.position) < 0.3f);
		Assert.Equal("0", GameObject.Find("UI Root/HUD/Speed").GetComponent<UILabel>().text);
	}

	/// <summary>
	/// Enters zone "5 8" of seed 4242, whose southern neighbour has towns, and puts the ship in
	/// the open water 2 m short of the southern edge, facing it (the sail there from the berth
	/// takes a minute: the start's script in the README sails it).
	/// </summary>

	static ZoneData NearSouthEdge ()
	{
		Enter("4242", "5 8");
		MyPlayer.myShip.transform.position = new Vector3(20f, 0f, -ZoneCreator.terrainSize * 0.5f + 2f);
		MyPlayer.myShip.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		TestGame.Input("wait 0.5");
		return GameWorld.GetZone(5, 8);
	}

	[Fact]
	public void SailingPastTheEdgeEntersTheNeighbourAtTheMirroredEdge ()
	{
		ZoneData zone = NearSouthEdge();
		ZoneData south = GameWorld.GetZone(zone.x, zone.y - 1);
		// Under sail, the line shows while the ship is past the edge (after about two seconds, by a
		// fraction of a metre: waited for rather than timed)
		TestGame.Input("hold W 2");
		for (int i = 0; i < 30 && MyPlayer.myShip.position.z > -ZoneCreator.terrainSize * 0.5f - 0.6f; ++i) TestGame.Input("wait 0.1");
		Assert.Contains(Localization.Get("Leaving area"), TestGame.Input("screen"));
		TestGame.Input("hold W 4", "wait 1");
		Assert.Equal(south.id, TNManager.channelID);
		Assert.NotNull(MyPlayer.myShip);
		Assert.True(MyPlayer.myShip.position.z > ZoneCreator.terrainSize * 0.4f, MyPlayer.myShip.position.ToString());
	}

	[Fact]
	public void ANeighbourWithoutTownsRefuses ()
	{
		ZoneData zone = NearSouthEdge();
		// The host blocked the neighbour on the world map while the ship was at sea
		ZoneData south = GameWorld.GetZone(zone.x, zone.y - 1);
		byte[] towns = (byte[])south.factions.Clone();
		south.isBlocked = true;
		for (int i = 0; i < south.factions.Length; ++i) south.factions[i] = 0;
		string screen = TestGame.Input("hold W 6", "screen");
		Assert.Equal(zone.id, TNManager.channelID);
		Assert.NotNull(MyPlayer.myShip);
		Assert.True(MyPlayer.myShip.position.z < -ZoneCreator.terrainSize * 0.5f - 7f);
		Assert.Contains(Localization.Get("Leaving area"), screen);

		// The neighbour opened again: the ship still past the edge goes on into it
		south.isBlocked = false;
		south.factions = towns;
		TestGame.Input("wait 1");
		Assert.Equal(south.id, TNManager.channelID);
	}

	/// <summary>
	/// Whether the point is on the screen, in front of the main camera.
	/// </summary>

	static bool OnScreen (Vector3 p)
	{
		Vector3 s = Camera.main.WorldToScreenPoint(p);
		return s.z > 0f && s.x > 0f && s.x < Screen.width && s.y > 0f && s.y < Screen.height;
	}

	[Fact]
	public void TheCameraLooksDownOnTheShipAndItsSettingsChangeIt ()
	{
		Enter("4242", "0 0");
		GameShip ship = MyPlayer.myShip;
		Transform cam = Camera.main.transform;

		// From above and behind, the ship in view while it sails and turns
		foreach (string line in new string[] { "wait 0.1", "hold D 2", "hold W 5", "hold A 3" })
		{
			TestGame.Input(line);
			Assert.True(cam.forward.y < -0.3f, cam.forward.ToString());
			Assert.True(cam.position.y - ship.position.y > 8f, cam.position.ToString());
			Assert.True(OnScreen(ship.position), Camera.main.WorldToScreenPoint(ship.position).ToString());
		}

		// Pan Camera: the pointer at the screen's corner pans the view; turned off, the view comes back
		TestGame.Input("mouse 1270 710", "wait 2");
		Vector3 panned = cam.position;
		TestGame.Input("click UI Root/Options/Pan Camera", "wait 3");
		Assert.Equal(0, PlayerPrefs.GetInt("Pan Camera", 1));
		Assert.True(Vector3.Distance(panned, cam.position) > 1f, panned + " " + cam.position);

		// Third person: low behind the ship, the ship still in view; again: the rig as it was
		TestGame.Input("type UI Root/Chat/Input /3rdPerson", "submit UI Root/Chat/Input", "wait 1");
		Assert.False(GameCamera.isDefault);
		Assert.True(cam.position.y - ship.position.y < 6f, cam.position.ToString());
		Assert.True(OnScreen(ship.position));
		TestGame.Input("type UI Root/Chat/Input /3rdPerson", "submit UI Root/Chat/Input", "wait 1");
		Assert.True(GameCamera.isDefault);
		Assert.True(cam.position.y - ship.position.y > 8f, cam.position.ToString());
		Assert.True(OnScreen(ship.position));
	}

	[Fact]
	public void TheMouseSteersTheShipToAPointBehindOrBesideIt ()
	{
		Enter("4242", "0 0");
		GameShip ship = MyPlayer.myShip;

		// Behind (south of) the ship at its berth, then to its east side
		foreach (Vector3 offset in new Vector3[] { new Vector3(0f, 0f, -8f), new Vector3(10f, 0f, 0f) })
		{
			Vector3 start = ship.position;
			Vector3 point = start + offset;
			TestGame.Input(TestGame.Mouse(point), "hold Mouse0 3");
			Vector3 dir = ship.transform.rotation * Vector3.forward;
			Assert.True(Vector3.Angle(new Vector3(dir.x, 0f, dir.z), offset) < 45f, ship.transform.eulerAngles.ToString());
			Assert.True(Vector3.Distance(ship.position, point) < offset.magnitude - 0.5f, ship.position.ToString());
		}
	}
}
