using System.IO;
using System.Reflection;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 34, 37 and 38: reputation, awards and summons; the player lists; administering the server.
/// </summary>

public class AdminTests : System.IDisposable
{
	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// Saves the player's file with enough experience for the talent points, through the game's own save.
	/// </summary>

	static void SavePlayer (string name, int xp)
	{
		GameConfig.Load();
		TNManager.playerName = name;
		TNServerInstance.Start("Worlds/Scratch.dat");
		TNManager.Connect();
		Engine.Step();
		GamePlayer.Load(null);
		MyPlayer.xp = xp;
		GamePlayer.Save(true);
		TNManager.Disconnect();
		TNServerInstance.Stop();
		Engine.Step();
	}

	/// <summary>
	/// Boots, hosts as the player (from a saved file with this much experience, if any) and enters zone "0 0" of seed
	/// 4242, with what a fresh process has: no region yet, MyPlayer's throttles unset and no input seen yet.
	/// </summary>

	static void Enter (string name, int xp = 0)
	{
		TestGame.Boot();
		if (xp > 0) SavePlayer(name, xp);
		GameZone.id = -1;
		foreach (string field in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		typeof(Drararix.InputManager).GetField("mLastActive", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		TestGame.Input("type UI Root/Main Menu/Username " + name, "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5");
	}

	static string Chat (string text)
	{
		return TestGame.Input("type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input", "wait 0.2", "screen");
	}

	/// <summary>
	/// The ship of the list that was not there before.
	/// </summary>

	static GameShip NewShip (GameShip[] before)
	{
		for (int i = 0; i < GameShip.list.size; ++i)
			if (System.Array.IndexOf(before, GameShip.list[i]) == -1) return GameShip.list[i];
		return null;
	}

	[Fact]
	public void Job34ReputationSummonAndAward ()
	{
		Enter("Bob", 88610001);
		Assert.Equal(375, MyPlayer.talentPoints);
		string screen = Chat("/rep");
		Assert.Contains("Pirates: 0", screen);
		Assert.Contains("The Clans: 0", screen);

		GameShip[] before = GameShip.list.ToArray();
		Chat("/summon1 2");
		GameShip summoned = NewShip(before);
		Assert.NotNull(summoned);
		Assert.Null(summoned.player);
		Assert.Equal(2, summoned.factionID);
		Assert.Matches("Please wait (59[0-9]|600) seconds", Chat("/summon1 2"));
		Assert.Equal(before.Length + 1, GameShip.list.size);
		Assert.Contains("Player Ann not found", Chat("/award3 Ann"));

		// The observer's list holds the summoned ship
		Chat("/obs");
		TestGame.Input("wait 1.1", "click UI Root/Observer/Root/Ships");
		Assert.NotNull(GameObject.Find("UI Root/Observer/Root/Ships/Drop-down List/" + summoned.name));
	}

	[Fact]
	public void Job37WhoAnonymousStatsInfoAfkAndObserver ()
	{
		Enter("Bob");
		Chat("/who");
		UILabel list = GameObject.Find("UI Root/Who/List").GetComponent<UILabel>();
		Assert.StartsWith("Bob ", NGUIText.StripSymbols(list.text));
		Assert.Contains("World " + TNManager.channelID, list.text);
		Assert.Contains("Bob (" + Steam.username + "): " + Steam.steamID + " in World region " +
			TNManager.channelID, Chat("/who Bob"));

		Assert.Contains("Anonymous: ON", Chat("/anon"));
		Assert.True(MyPlayer.isAnonymous);
		Assert.Contains("Anonymous: OFF", Chat("/anon"));
		Assert.Contains("Hull: ", Chat("/stats Bob"));
		Assert.Matches("Contribution: [0-9,]+, kills: [0-9,]+, deaths: [0-9,]+, quests: [0-9,]+, trades: [0-9,]+", Chat("/info"));

		// Idle for five minutes: away; a key brings the player back
		Assert.Contains(Localization.Format("AFK On", "Bob"), TestGame.Input("wait 301", "screen"));
		Assert.True(GamePlayer.me.isAFK);
		Assert.Contains(Localization.Format("AFK Off", "Bob"), TestGame.Input("key W", "screen"));
		Assert.False(GamePlayer.me.isAFK);

		// Observing: the ship goes, the list offers the others; choosing one makes the observer follow it
		Assert.Contains(Localization.Get("Observer on"), Chat("/obs"));
		Assert.Null(MyPlayer.myShip);
		TestGame.Input("wait 1.1", "click UI Root/Observer/Root/Ships");
		GameShip ship = GameShip.list[0];
		TestGame.Input("click UI Root/Observer/Root/Ships/Drop-down List/" + ship.name, "wait 0.1");
		Assert.Equal(ship, GameObserver.ship);
		Assert.Equal(ship.name, GameObject.Find("UI Root/Observer/Root/Label").GetComponent<UILabel>().text);
		Assert.Contains(Localization.Get("Observer off"), Chat("/obs"));
		Assert.False(GameObject.Find("UI Root/Observer").transform.FindChild("Root").gameObject.activeSelf);
	}
}
