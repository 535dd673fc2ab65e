using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 9 to 12: entering a region, sailing, leaving it over the edge and the camera.
/// </summary>

public class RegionTests : System.IDisposable
{
	const string menu = "UI Root/Main Menu/";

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
	/// Hosts a new world from the menu, generates its map in channel 10000, loads the player and
	/// presses the play button on a zone of faction 1 whose eastern neighbour is open. Returns
	/// that zone once the player's ship is out.
	/// </summary>

	static ZoneData EnterRegion ()
	{
		TestGame.Boot();
		TestGame.Input("type " + menu + "Username Bob", "type " + menu + "World Sea", "click " + menu + "Create", "wait 1");
		GamePlayer.Load(null);
		// As in a fresh process: no region yet, and the starting ship chosen (MyPlayer throttles
		// the choice by Time.time, which the engine reset winds back between tests)
		GameZone.id = -1;
		TNManager.playerDataNode.SetChild("ship", "Sloop");
		ZoneData zone = null;

		for (int seed = 1; zone == null; ++seed)
		{
			GameWorld.Generate(seed, 5);

			foreach (ZoneData z in GameWorld.zones)
			{
				ZoneData east = GameWorld.GetZone(z.x + 1, z.y);
				if (!z.isBlocked && z.factions[1] > 0 && east != null && east.townCount > 0) { zone = z; break; }
			}
		}

		UIZoneInfo.chosenFaction = 1;
		UIZoneInfo.chosenZoneID = zone.id;
		Assert.True(UIPlayButton.canPlay);
		UICamera.Notify(PlayButton(), "OnClick", null);
		Engine.Run(4f);
		return zone;
	}

	/// <summary>
	/// A play button as the world map holds it: a button with a collider inside a panel.
	/// </summary>

	static GameObject PlayButton ()
	{
		UIPanel panel = Ui.Panel(null, "Map", true);
		UIButton btn = Ui.Button(panel.gameObject, "Play", "Play");
		btn.gameObject.AddComponent<UIPlayButton>();
		return btn.gameObject;
	}

	[Fact]
	public void PlayEntersTheRegionAndCreatesTheShip ()
	{
		System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
		ZoneData zone = EnterRegion();
		Assert.Equal("3. Procedural", Application.loadedLevelName);
		Assert.Equal(zone.id, TNManager.channelID);
		Assert.True(GameZone.isReady);
		Assert.NotNull(ZoneCreator.terrain);
		Assert.True(GameTown.list.size > 0);
		Assert.True(GameTown.list[0].transform.FindChild("Buildings").childCount > 0);
		Assert.False(UILoadingScreen.isVisible);
		Assert.NotNull(MyPlayer.myShip);
		Assert.Equal("Sloop", MyPlayer.myShip.prefabName);
		Assert.Equal(1, MyPlayer.myShip.factionID);
		Assert.True(sw.Elapsed.TotalSeconds < 20, sw.Elapsed.ToString());
	}

	[Fact]
	public void PlayIsRefusedForTheCurrentChannelOrWithoutAFaction ()
	{
		TestGame.Boot();
		TestGame.Input("type " + menu + "Username Bob", "type " + menu + "World Sea", "click " + menu + "Create", "wait 1");
		GameWorld.Generate(1234, 5);
		GamePlayer.Load(null);
		UIZoneInfo.chosenZoneID = 10000;
		UIZoneInfo.chosenFaction = 1;
		Assert.False(UIPlayButton.canPlay);
		UIZoneInfo.chosenZoneID = GameWorld.zones[0].id;
		UIZoneInfo.chosenFaction = 0;
		Assert.False(UIPlayButton.canPlay);
	}

	[Fact]
	public void KeysSailAndTurnTheShipAndTheSailFollowsTheWind ()
	{
		EnterRegion();
		GameShip ship = MyPlayer.myShip;
		Transform sail = ship.transform.FindChild("Main Sail");
		UILabel speed = GameObject.Find("UI Root/HUD/Speed").GetComponent<UILabel>();
		TestGame.Input("wait 1.5");
		Assert.Equal(4.5f, sail.localPosition.y, 2);

		// Sailing with the wind behind raises the sail
		Vector3 wind;
		float strength;
		GameWind.GetAt(ship.position, out wind, out strength, false);
		// Out in deep water, away from the shore that would stop it
		Vector3 open = Pathfinding.instance.FindClosestValidNode(Vector3.zero, -20f, -3f, false, true, false).pos;
		ship.transform.position = new Vector3(open.x, 0f, open.z);
		ship.transform.rotation = Quaternion.LookRotation(new Vector3(wind.x, 0f, wind.z));
		TestGame.Input("wait 1");
		Vector3 start = ship.position;
		TestGame.Input("hold W 4");
		Assert.True(ship.moveAxis.y > 0.2f);
		Assert.NotEqual("0", speed.text);
		Assert.True(Vector3.Distance(start, ship.position) > 1f);
		Assert.Equal(3f, sail.localPosition.y, 2);

		float heading = ship.transform.eulerAngles.y;
		TestGame.Input("hold D 2");
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, ship.transform.eulerAngles.y)) > 5f);
	}

	[Fact]
	public void BrakingStopsTheShip ()
	{
		EnterRegion();
		GameShip ship = MyPlayer.myShip;
		TestGame.Input("hold W 3", "hold Space 3", "wait 3");
		Assert.Equal(0f, ship.moveAxis.y);
		Vector3 pos = ship.position;
		TestGame.Input("wait 1");
		Assert.True(Vector3.Distance(pos, ship.position) < 0.3f);
	}

	[Fact]
	public void SailingPastTheEdgeEntersTheNeighbourAtTheMirroredEdge ()
	{
		ZoneData zone = EnterRegion();
		ZoneData east = GameWorld.GetZone(zone.x + 1, zone.y);
		float edge = ZoneCreator.terrainSize * 0.5f;
		MyPlayer.myShip.transform.position = new Vector3(edge + 8f, 0f, 0f);
		Engine.Run(5f);
		Assert.Equal(east.id, TNManager.channelID);
		Assert.NotNull(MyPlayer.myShip);
		Assert.True(MyPlayer.myShip.position.x < -edge * 0.8f, MyPlayer.myShip.position.ToString());
	}

	[Fact]
	public void ANeighbourWithoutTownsRefuses ()
	{
		ZoneData zone = EnterRegion();
		ZoneData east = GameWorld.GetZone(zone.x + 1, zone.y);
		east.isBlocked = true;
		for (int i = 0; i < east.factions.Length; ++i) east.factions[i] = 0;
		MyPlayer.myShip.transform.position = new Vector3(ZoneCreator.terrainSize * 0.5f + 8f, 0f, 0f);
		string screen = TestGame.Input("wait 1", "screen");
		Assert.Equal(zone.id, TNManager.channelID);
		Assert.NotNull(MyPlayer.myShip);
		Assert.Contains(Localization.Get("Leaving area"), screen);
	}

	[Fact]
	public void TheCameraFollowsTheShipAndItsSettingsChangeIt ()
	{
		EnterRegion();
		Transform follow = GameObject.Find("Follow Player Ship").transform;
		ShipCamera cam = follow.GetComponentInChildren<ShipCamera>();
		Assert.True(Vector3.Distance(follow.position, MyPlayer.myShip.position) < 2f);

		TestGame.Input("click UI Root/Options/Pan Camera");
		Assert.Equal(0, PlayerPrefs.GetInt("Pan Camera", 1));

		TestGame.Input("type UI Root/Chat/Input /3rdPerson", "submit UI Root/Chat/Input");
		Assert.False(GameCamera.isDefault);
		Assert.Equal(0f, cam.offsetAmount);
		TestGame.Input("type UI Root/Chat/Input /3rdPerson", "submit UI Root/Chat/Input");
		Assert.True(GameCamera.isDefault);
		Assert.Equal(10f, cam.offsetAmount);
	}
}
