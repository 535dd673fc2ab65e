using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 8 in the region (the flag) and jobs 21, 22 and 24: capture, contest and build. Each test
/// reaches the region as the start does, from a saved player of tests/Players where it needs one.
/// </summary>

public class CaptureTests : IDisposable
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

	internal const string Popup = "UI Root/Game Window/Popup/Drop-down List/";

	/// <summary>
	/// Boots with the saved player of that name (if tests/Players has one), hosts as that player,
	/// picks the zone "x y" of seed 4242 and presses Play.
	/// </summary>

	static internal GameShip Enter (string name, string zone, params string[] options)
	{
		TestGame.Boot();
		UnityEngine.Random.seed = 1;
		string saved = Path.Combine(AppContext.BaseDirectory, "../../../Players", name + ".player");

		if (File.Exists(saved))
		{
			Directory.CreateDirectory(TestGame.Documents("Players"));
			File.Copy(saved, TestGame.Documents("Players/" + name + ".player"));
		}

		TestGame.Input("type UI Root/Main Menu/Username " + name, "click UI Root/Main Menu/Create", "wait 2");
		TestGame.Input(options);

		// A world at peace, as the host's PvP toggle gives it (the flag is kept for the run)
		if (GameConfig.alwaysAtWar) TestGame.Input("click UI Root/World Options/PvP");
		TestGame.Input("click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/" + zone, "wait 0.5", "click UI Root/World Map/Play", "wait 5");
		return MyPlayer.myShip;
	}

	/// <summary>
	/// The world options of an easy world: the lowest challenge and damage (the host's sliders).
	/// </summary>

	static internal readonly string[] Resources = { "gold", "wood", "stone", "powder" };

	static internal readonly string[] Easy = { "slide UI Root/World Options/Challenge 0", "slide UI Root/World Options/Damage 0" };

	/// <summary>
	/// The town whose berth is nearest the point.
	/// </summary>

	static internal GameTown TownAt (float x, float z)
	{
		GameTown best = null;

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (best == null || Vector3.Distance(t.respawnPos, new Vector3(x, 0f, z)) < Vector3.Distance(best.respawnPos, new Vector3(x, 0f, z))) best = t;
		}
		return best;
	}

	/// <summary>
	/// Steers the ship with the mouse (left button held, the pointer put back over the point each
	/// second) until it is within 4 units of the point, at most the given seconds.
	/// </summary>

	static void SailTo (float x, float z, int seconds)
	{
		string point = "mouse " + x + " 0 " + z;
		TestGame.Input(point, "down Mouse0");

		for (int i = 0; i < seconds && MyPlayer.myShip != null; ++i)
		{
			if (GameTools.GetFlatSqrDistance(MyPlayer.myShip.position, new Vector3(x, 0f, z)) < 16f) break;
			TestGame.Input("wait 1", point);
		}
		TestGame.Input("up Mouse0");
	}

	/// <summary>
	/// Makes the sea certain: the team manager paused (no NPC ship respawns at towns, no pirate
	/// raids) and every NPC ship taken out of the region, as their courses and fights vary from run
	/// to run (ship names, stats and courses are seeded from per-process string hashes).
	/// </summary>

	static internal void ClearTheSea ()
	{
		TeamManager.instance.isPaused = true;
		List<GameShip> npcs = new List<GameShip>();
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].player == null) npcs.Add(GameShip.list[i]);
		foreach (GameShip npc in npcs) npc.DestroySelf();
		TestGame.Input("wait 0.1");
	}

	/// <summary>
	/// The chat lines that type and submit the text.
	/// </summary>

	static internal string[] Say (string text) { return new string[] { "type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input" }; }

	/// <summary>
	/// Whether the Steam stand-in keeps the achievement for the run.
	/// </summary>

	static bool HasAchievement (string name)
	{
		FieldInfo fi = typeof(Steam).GetField("mAchievements", BindingFlags.NonPublic | BindingFlags.Static);
		return ((HashSet<string>)fi.GetValue(null)).Contains(name);
	}

	[Fact]
	public void Job8TheFlagButtonFliesTheBlackFlag ()
	{
		// A player who has the black flag and The Republic's, in The Republic's home region
		GameShip ship = Enter("Flagger", "0 0");
		Assert.Equal(2, ship.factionID);
		UISprite icon = GameObject.Find("UI Root/HUD/Flag/Icon").GetComponent<UISprite>();

		// Made safe by the admin: the black flag is refused
		TestGame.Input(Say("/safe"));
		TestGame.Input("click UI Root/HUD/Flag", "click " + Popup + "Pirates");
		Assert.Contains("Not possible in a safe region", TestGame.Input("screen"));
		Assert.Equal(2, ship.factionID);

		// Not safe: the ship flies the black flag, its reaction to The Republic turns hostile
		Assert.Equal(GameConfig.Reaction.Friendly, GameConfig.GetReaction(ship.factionID, 2));
		TestGame.Input(Say("/safe"));
		TestGame.Input("click UI Root/HUD/Flag", "click " + Popup + "Pirates");
		Assert.Equal(0, ship.factionID);
		Assert.Equal(0, MyPlayer.savedFaction);
		Assert.Equal(GameConfig.GetFactionColor(0), icon.color);
		Assert.Equal(GameConfig.Reaction.Hostile, GameConfig.GetReaction(ship.factionID, 2));
		Assert.True(HasAchievement("Black Flag"));

		// Again at once: the cooldown refuses it
		TestGame.Input("click UI Root/HUD/Flag", "click " + Popup + "The Republic");
		Assert.Matches("Please wait [0-9]+ seconds", TestGame.Input("screen"));
		Assert.Equal(0, ship.factionID);
	}

	[Fact]
	public void Job21StayingAtAPirateBerthCapturesAndPlundersTheTown ()
	{
		// The Crown's region with three pirate towns, in an easy world
		GameShip ship = Enter("Bob", "5 0", Easy);
		Assert.Equal(1, ship.factionID);
		Assert.Equal(new byte[] { 3, 2, 0, 0, 0, 0, 0, 0 }, GameWorld.region.factions);
		GameTown town = TownAt(44.5f, 98.5f);
		Assert.Equal(0, town.factionID);
		int[] before = new int[4];
		for (int i = 0; i < 4; ++i) before[i] = MyPlayer.GetResource(Resources[i]);

		// No NPC ships on the way or at the berth: only the player's ship and the towns
		ClearTheSea();
		Assert.Equal(1, GameShip.list.size);

		// The ship starts at a Crown town and sails to another pirate town's berth, whose guard
		// tower is in range: no progress
		GameTown guarded = TownAt(-16f, 41f);
		SailTo(-16f, 41f, 25);
		TestGame.Input("hold Space 2", "wait 2");
		Assert.True(guarded.dock.HasShip(ship));
		Assert.True(ship.enemiesNearby);
		Assert.Equal(1f, guarded.GetComponent<CapturableTown>().control);

		// Sail (the mouse steering) north, east, then to the pirate town's berth, and stay
		SailTo(-16f, 70f, 15);
		SailTo(30f, 85f, 20);
		SailTo(44.5f, 98.5f, 15);
		Assert.True(ship != null && town.dock.HasShip(ship), "challenge " + GameZone.challengeLevel + " damage " + GameConfig.damageMultiplier + " war " + GameConfig.alwaysAtWar + " pirates " + GameConfig.piratePresence);
		TestGame.Input("wait 10");
		Assert.True(town.GetComponent<CapturableTown>().control < 1f);
		for (int i = 0; i < 40 && town.factionID == 0; ++i) TestGame.Input("wait 1");
		string screen = TestGame.Input("screen");
		Assert.Equal(1, town.factionID);
		Assert.Contains(town.name + " was captured by The Crown", screen);
		Assert.Equal(new byte[] { 2, 3, 0, 0, 0, 0, 0, 0 }, GameWorld.region.factions);
		for (int i = 0; i < 4; ++i) Assert.True(MyPlayer.GetResource(Resources[i]) > before[i], Resources[i]);

		// Half the time the townsfolk ask to join another faction at peace with the captor: Yes
		// gives it the town
		if (screen.Contains("The townsfolk wish to join"))
		{
			screen = TestGame.Input("click UI Root/Dialog/Panel/Yes", "wait 1", "screen");
			Assert.NotEqual(1, town.factionID);
			Assert.Equal(1, GameWorld.region.factions[town.factionID]);

			// (The embassy's line is followed at once by the flag the standing with it unlocks)
			Assert.Contains("Flag: " + GameConfig.GetFactionName(town.factionID), screen);
			Assert.Contains(town.factionID, MyPlayer.unlockedFactions);
		}
	}

	[Fact]
	public void Job22AnEmbassyThenAContestedArea ()
	{
		// A region of the Crown's four towns, no pirate town; the player has The Republic's flag too
		GameShip ship = Enter("Flagger", "6 0", Easy);
		Assert.Equal(1, ship.factionID);
		GameObject button = GameObject.Find("UI Root/Zone Control").GetComponent<UIZoneControl>().contestButton.gameObject;

		// No NPC ships (a pirate in range would put the ship in combat, which hides the button)
		ClearTheSea();
		Assert.Equal(1, GameShip.list.size);

		// Every town is the Crown's: no button, even with the mouse at the top of the screen
		TestGame.Input("mouse 640 700", "wait 1");
		Assert.False(button.activeInHierarchy);

		// Docked at the Crown's town under the Republic's flag: the embassy is offered
		TestGame.Input("click UI Root/HUD Root/Clickable UI Target(Clone)/Collider", "wait 0.5");
		GameTown town = MyPlayer.dockedTown;
		Assert.NotNull(town);
		TestGame.Input("click UI Root/HUD/Flag", "click " + Popup + "The Republic", "mouse 640 360", "wait 1");
		Assert.True(button.activeInHierarchy);
		Assert.Contains("Establish an Embassy", TestGame.Input("screen"));
		string screen = TestGame.Input("click UI Root/Zone Control/Contest", "click UI Root/Dialog/Panel/Yes", "wait 0.5", "screen");
		Assert.Equal(2, town.factionID);
		Assert.Contains(town.name + " is now part of The Republic", screen);

		// Now the Republic holds a town here: with the mouse at the top, the area can be contested
		TestGame.Input("wait 4", "mouse 640 700", "wait 1");
		Assert.True(button.activeInHierarchy);
		screen = TestGame.Input("screen");
		Assert.Contains("Contest the Area", screen);
		screen = TestGame.Input("click UI Root/Zone Control/Contest", "click UI Root/Dialog/Panel/Yes", "wait 1.5", "screen");
		Assert.True(GameZone.isContested);
		Assert.Matches("Contested area: 4:5[0-9]", screen);
		Assert.Equal(GameConfig.Reaction.Hostile, GameConfig.GetReaction(1, 2));
	}

	[Fact]
	public void CaptureRulesTownSizeOwnFactionAndTheWarTimerAndLock ()
	{
		// The Crown's region with three pirate towns; The Republic holds none here nor next door
		Enter("Bob", "5 0", Easy);

		// Capture speed: 20 seconds plus 4 per town size, so bigger towns take longer
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			Assert.Equal(20 + 4 * t.townSize, t.GetComponent<CapturableTown>().secondsToCapture);
		}

		// Who may capture to their own faction: pirates always, the Crown here, not the Republic
		Assert.True(GameZone.CanCaptureToOwn(0));
		Assert.True(GameZone.CanCaptureToOwn(1));
		Assert.False(GameZone.CanCaptureToOwn(2));
		Assert.Equal(1, GameZone.GetCaptureFaction(1, 0, 1f));
		Assert.Equal(-1, GameZone.GetCaptureFaction(2, 0, 1f));
		Assert.Equal(0, GameZone.GetCaptureFaction(0, 1, 1f));

		// The owner only restores lost control; a faction at peace leaves the town to its owner
		Assert.Equal(1, GameZone.GetCaptureFaction(1, 1, 0.5f));
		Assert.Equal(-1, GameZone.GetCaptureFaction(1, 1, 1f));
		Assert.Equal(1, GameZone.GetCaptureFaction(2, 1, 1f));

		// The war: 5 minutes, each capture adds its capture time, the factions are hostile
		GameZone.BeginContest();
		TestGame.Input("wait 0.1");
		Assert.InRange(GameZone.contestedTime, 299f, 300f);
		GameZone.IncreaseWarTimer(44);
		Assert.InRange(GameZone.contestedTime, 343f, 344f);
		Assert.Equal(GameConfig.Reaction.Hostile, GameConfig.GetReaction(1, 2));
		Assert.True(GameZone.isInCombat);

		// With only one faction besides the pirates holding towns, the war ends at once and the
		// area is locked for 10 minutes: peace again, and the label names the dominant faction (the
		// pirates, who hold three of the five towns)
		GameZone.EndWarIfPossible();
		TestGame.Input("wait 0.1");
		Assert.False(GameZone.isContested);
		Assert.InRange(GameZone.contestedTime, -600f, -599f);
		Assert.Equal(GameConfig.Reaction.Neutral, GameConfig.GetReaction(1, 2));
		string screen = TestGame.Input("mouse 640 700", "wait 1.5", "screen");
		Assert.Contains("Pirates holds this area for 9:5", screen);
	}
}
