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

	const string Popup = "UI Root/Game Window/Popup/Drop-down List/";

	/// <summary>
	/// Boots with the saved player of that name (if tests/Players has one), hosts as that player,
	/// picks the zone "x y" of seed 4242 and presses Play.
	/// </summary>

	static GameShip Enter (string name, string zone)
	{
		TestGame.Boot();
		string saved = Path.Combine(AppContext.BaseDirectory, "../../../Players", name + ".player");

		if (File.Exists(saved))
		{
			Directory.CreateDirectory(TestGame.Documents("Players"));
			File.Copy(saved, TestGame.Documents("Players/" + name + ".player"));
		}

		// What a fresh process has: no region yet, and MyPlayer's throttles unset
		GameZone.id = -1;
		foreach (string f in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);

		TestGame.Input("type UI Root/Main Menu/Username " + name, "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/" + zone, "wait 0.5", "click UI Root/World Map/Play", "wait 5");
		return MyPlayer.myShip;
	}

	/// <summary>
	/// The chat lines that type and submit the text.
	/// </summary>

	static string[] Say (string text) { return new string[] { "type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input" }; }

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
}
