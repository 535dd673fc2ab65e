/*
 * Drives the world setup screens through TestGame.Input commands (type, click, submit, wait) on UI
 * object paths, then checks the static state those screens change: GameConfig, GameWorld,
 * MyPlayer, UIWindow and the TNManager server options. Host boots the game and creates a world as
 * Bob, stopping at the world options window. HostAndAccept goes one step further, to the world map
 * window. Every test starts from one of the two. Find and Text look widgets up by their hierarchy
 * path. The flag tests attach a bare GameShip as the player's ship before pressing the flag
 * button.
 */
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 5 to 8, on the world channel's level "2. WorldGen": the world options, the world map,
/// the faction editor and the faction choice.
/// </summary>

public class WorldGenTests
{
	/// <summary>
	/// Hosts a single-player world from the menu; the world options window is shown.
	/// </summary>

	static void Host ()
	{
		TestGame.Boot();
		TestGame.Input("type UI Root/Main Menu/Username Bob", "click UI Root/Main Menu/Create", "wait 2");
	}

	/// <summary>
	/// Hosts and accepts the options: the player is loaded and the map window is shown.
	/// </summary>

	static void HostAndAccept ()
	{
		Host();
		TestGame.Input("click UI Root/World Options/Accept", "wait 1");
	}

	/// <summary>
	/// GameObject.Find returns null for a path it cannot find, so a missing widget fails the test
	/// with a NullReferenceException rather than a failed assertion.
	/// </summary>
	static T Find<T> (string path) where T : Component { return GameObject.Find(path).GetComponent<T>(); }

	static string Text (string path) { return Find<UILabel>(path).text; }

	/// <summary>
	/// The map's zone widget of the home region of the specified faction.
	/// </summary>

	static string HomePath (int faction)
	{
		// GetFactionHome gives a zone id, or -1 when the faction has no home yet. The widget is
		// named by the zone's coordinates, so a zone at x 3, y 5 becomes ".../Map/3 5".
		ZoneData z = GameWorld.GetZone(GameWorld.worldMap.GetFactionHome(faction));
		return "UI Root/World Map/Map/" + z.x + " " + z.y;
	}

	[Fact]
	public void WorldOptionsChangeTheConfigAndTheServerOptions ()
	{
		Host();
		Assert.Equal("2. WorldGen", Application.loadedLevelName);
		// Both values are the opposite of the current ones, so a change always shows. A damage
		// scale of 0.8 becomes 0, and 0.3 becomes 1.
		bool war = !GameConfig.alwaysAtWar;
		float damage = (GameConfig.damageScale > 0.5f) ? 0f : 1f;

		TestGame.Input("click UI Root/World Options/PvP");
		Find<UISlider>("UI Root/World Options/Damage").value = damage;
		TestGame.Input("wait 0.1");

		Assert.Equal(war, GameConfig.alwaysAtWar);
		Assert.Equal(damage, GameConfig.damageScale);
		// Only the slider's two ends are checked: 1 shows "200%" and 0 shows "50%".
		Assert.Equal((damage == 1f) ? "200%" : "50%", Text("UI Root/World Options/Damage Value"));
		Assert.Equal(war, TNManager.GetServerOption<bool>("war"));
		Assert.Equal(damage, TNManager.GetServerOption<float>("damage"));
	}

	[Fact]
	public void WorldOptionsAreRefusedWithoutTheAdminRight ()
	{
		Host();
		bool war = GameConfig.alwaysAtWar;
		float challenge = GameConfig.challengeScale;
		string label = Text("UI Root/World Options/Challenge Value");

		// With a wrong admin key, the PvP toggle and the challenge slider must leave both the
		// config and the label as they were.
		TNManager.SetAdmin("not the key");
		TestGame.Input("click UI Root/World Options/PvP");
		Find<UISlider>("UI Root/World Options/Challenge").value = (challenge > 0.5f) ? 0f : 1f;

		Assert.Equal(war, GameConfig.alwaysAtWar);
		Assert.Equal(challenge, GameConfig.challengeScale);
		Assert.Equal(label, Text("UI Root/World Options/Challenge Value"));
	}

	[Fact]
	public void AcceptingLoadsThePlayerAndShowsTheGeneratedMap ()
	{
		HostAndAccept();
		Assert.Same(Find<UIPanel>("UI Root/World Map"), UIWindow.current);
		// Accepting removes the options window, so looking it up by path finds nothing.
		Assert.Null(GameObject.Find("UI Root/World Options"));
		Assert.NotNull(GameWorld.zones);

		// A typed seed and a picked size generate the map again
		TestGame.Input("type UI Root/World Map/Seed 4242", "wait 0.1");
		Assert.Equal(4242, GameWorld.seed);
		TestGame.Input("click UI Root/World Map/Size", "click UI Root/World Map/Size/Drop-down List/12x12", "wait 0.1");
		Assert.Equal(12, GameWorld.mapSize);
		// A 12x12 size gives 12 × 12 = 144 zones.
		Assert.Equal(144, GameWorld.zones.Length);
		Assert.Contains("* ", Text("UI Root/World Map/World Info"));
	}

	[Fact]
	public void TheSeedFieldTakesOnlyNumbersAndALockedWorldKeepsItsMap ()
	{
		HostAndAccept();
		TestGame.Input("type UI Root/World Map/Seed abc", "wait 0.1");
		// Letters are not taken, and the seed stays 0.
		Assert.Equal(0, GameWorld.seed);

		GameWorld.isLocked = true;
		TestGame.Input("type UI Root/World Map/Seed 777", "wait 0.1");
		// While the world is locked, a valid number typed into the field also leaves the seed
		// unchanged.
		Assert.Equal(0, GameWorld.seed);
	}

	[Fact]
	public void EditingStepsThroughDrawingAndPlacingFactions ()
	{
		HostAndAccept();
		string label = "UI Root/World Map/Edit/Label";
		Assert.Equal("Edit", Text(label));

		TestGame.Input("click UI Root/World Map/Edit", "wait 0.1");
		Assert.Equal(1, UIEditWorldMap.stage);
		Assert.Equal("Next", Text(label));
		// Stage 1 is the drawing stage, and faction 1 has no home yet.
		Assert.Equal(-1, GameWorld.worldMap.GetFactionHome(1));

		ZoneData zone = System.Array.Find(GameWorld.zones, z => !z.isBlocked);
		string path = "UI Root/World Map/Map/" + zone.x + " " + zone.y;
		TestGame.Input("click " + path, "wait 0.1");
		// In stage 1, one click on a free zone blocks it; the zone is clicked once more before
		// Edit moves on to stage 2.
		Assert.True(zone.isBlocked);
		TestGame.Input("click " + path, "click UI Root/World Map/Edit", "wait 0.1");
		Assert.Equal(2, UIEditWorldMap.stage);
		Assert.Equal("Back", Text(label));

		// Placing: one click gives the region to faction 1, and the edit can be finished
		TestGame.Input("click " + path, "wait 0.1");
		// In stage 2, clicking the zone makes it faction 1's home, and only then does the label
		// offer "Done".
		Assert.Equal(zone.id, GameWorld.worldMap.GetFactionHome(1));
		Assert.Equal("Done", Text(label));
		TestGame.Input("click UI Root/World Map/Edit", "wait 0.1");
		Assert.Equal(0, UIEditWorldMap.stage);
		Assert.Equal("Edit", Text(label));
	}

	[Fact]
	public void EditingCannotFinishWithoutAFactionHome ()
	{
		HostAndAccept();
		TestGame.Input("click UI Root/World Map/Edit", "click UI Root/World Map/Edit", "click UI Root/World Map/Edit", "wait 0.1");
		// Three Edit presses with no home placed leave the editor in stage 1 instead of finishing.
		Assert.Equal(1, UIEditWorldMap.stage);
		Assert.Equal("Next", Text("UI Root/World Map/Edit/Label"));
	}

	[Fact]
	public void FactionEditsGoIntoTheFactionDataAndTheServerOption ()
	{
		Host();
		TestGame.Input("click UI Root/World Options/Factions");
		// The editor counts four factions and starts at faction 1, the first after the pirates.
		Assert.Equal("Faction: 1/4", Text("UI Root/Edit Factions/Title"));

		TestGame.Input("type UI Root/Edit Factions/Name Sea Dogs", "submit UI Root/Edit Factions/Name", "click UI Root/Edit Factions/Color");
		Find<UIColorPicker>("UI Root/Edit Factions/Color Picker").value = Color.red;
		Find<UISlider>("UI Root/Edit Factions/Hull").value = 1f;
		DataNode faction = GameConfig.GetFaction(1);
		Assert.Equal("Sea Dogs", faction.GetChild<string>("name"));
		Assert.Equal(Color.red, faction.GetChild<Color>("color"));
		// A hull slider at 1 gives a multiplier of 1.2, checked to three decimals, and the label
		// shows 120%.
		Assert.Equal(1.2f, faction.GetChild("Multipliers").GetChild<float>(GameTools.statHull), 3);
		Assert.Equal("120%", Text("UI Root/Edit Factions/Hull/Value"));

		TestGame.Input("click UI Root/Edit Factions/Done", "wait 0.1");
		// Done copies the edited factions into the "Factions" server option and returns to the
		// world options window.
		Assert.Equal("Sea Dogs", TNManager.GetServerOption("Factions").children[1].GetChild<string>("name"));
		Assert.NotNull(GameObject.Find("UI Root/World Options"));
		// The faction data is static and was edited above; this call restores it for the tests
		// that follow.
		GameConfig.ResetFactionData();
	}

	[Fact]
	public void FactionEditorKeepsTypedTextAndStaysWithinTheFactions ()
	{
		Host();
		TestGame.Input("click UI Root/World Options/Factions", "click UI Root/Edit Factions/Prev");
		// Prev on the first faction keeps the title at 1/4.
		Assert.Equal("Faction: 1/4", Text("UI Root/Edit Factions/Title"));

		// Text typed but not submitted is kept when moving to the next faction
		TestGame.Input("type UI Root/Edit Factions/Name Corsairs", "click UI Root/Edit Factions/Next");
		// Pressing Next saves a name that was typed but not submitted.
		Assert.Equal("Corsairs", GameConfig.GetFaction(1).GetChild<string>("name"));
		TestGame.Input("click UI Root/Edit Factions/Next", "click UI Root/Edit Factions/Next", "click UI Root/Edit Factions/Next");
		// Three more Next presses reach the fourth and last faction.
		Assert.Equal("Faction: 4/4", Text("UI Root/Edit Factions/Title"));
	}

	[Fact]
	public void ChoosingAFactionsRegionPicksTheFactionAndAllowsPlay ()
	{
		HostAndAccept();
		TestGame.Input("type UI Root/World Map/Seed 4242", "wait 0.1");
		// Play stays off until a faction's home region has been clicked on the seeded map.
		Assert.False(UIPlayButton.canPlay);
		TestGame.Input("click " + HomePath(2), "wait 0.1");

		Assert.Equal(2, UIZoneInfo.chosenFaction);
		Assert.Equal(GameConfig.GetFactionName(2), Text("UI Root/World Map/Faction Title"));
		Assert.True(UIPlayButton.canPlay);
		Assert.True(Find<UIButton>("UI Root/World Map/Play").isEnabled);
	}

	/// <summary>
	/// The flag button needs the player's ship, which the world channel does not create: a bare one stands in.
	/// </summary>

	[Fact]
	public void FlyingAnotherFlagStartsACooldownAndIsRefusedDuringIt ()
	{
		HostAndAccept();
		GameObject go = new GameObject("My Ship");
		go.AddComponent<TNObject>();
		// A bare object carrying a TNObject and a GameShip is set as the player's ship for the
		// flag button to use.
		MyPlayer.myShip = go.AddComponent<GameShip>();
		MyPlayer.UnlockFaction(2, false);
		MyPlayer.UnlockFaction(3, false);
		TestGame.Input("wait 0.1", "click UI Root/World Map/Flag");
		string list = "click UI Root/Game Window/Popup/Drop-down List/";
		TestGame.Input(list + GameConfig.GetFactionName(2), "wait 0.1");
		Assert.Equal(2, MyPlayer.factionID);
		Assert.Equal(2, MyPlayer.savedFaction);
		// A successful change sets both the current and the saved faction and starts the cooldown.
		Assert.True(MyPlayer.flagCooldown > 0);

		TestGame.Input("click UI Root/World Map/Flag", list + GameConfig.GetFactionName(3), "wait 0.1");
		// A second change made during the cooldown is refused, and the status bar asks the player
		// to wait.
		Assert.Equal(2, MyPlayer.factionID);
		Assert.StartsWith("Please wait", Text("UI Root/Status Bar/Info"));
	}

	[Fact]
	public void ThePirateFlagIsRefusedInASafeRegion ()
	{
		HostAndAccept();
		GameObject go = new GameObject("My Ship");
		go.AddComponent<TNObject>();
		MyPlayer.myShip = go.AddComponent<GameShip>();
		MyPlayer.myShip.factionID = 1;
		MyPlayer.UnlockFaction(0, false);
		string pirates = "click UI Root/Game Window/Popup/Drop-down List/" + GameConfig.GetFactionName(0);

		// Faction 0 is the pirates; in a safe region that flag is refused with the "Safe region"
		// message. Once the region is no longer safe, the same choice goes through.
		GameZone.isSafe = true;
		TestGame.Input("wait 0.1", "click UI Root/World Map/Flag", pirates, "wait 0.1");
		Assert.Equal(1, MyPlayer.factionID);
		Assert.Equal(Localization.Get("Safe region"), Text("UI Root/Status Bar/Info"));

		GameZone.isSafe = false;
		TestGame.Input("click UI Root/World Map/Flag", pirates, "wait 0.1");
		Assert.Equal(0, MyPlayer.factionID);
	}
}
