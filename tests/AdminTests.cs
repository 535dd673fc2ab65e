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
		TNServerInstance.Start(TestGame.Documents("Worlds/Scratch.dat"));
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
	/// 4242.
	/// </summary>

	static internal void Enter (string name, int xp = 0)
	{
		TestGame.Boot();
		if (xp > 0) SavePlayer(name, xp);
		TestGame.Fresh();
		TestGame.Input("type UI Root/Main Menu/Username " + name, "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5");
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
		string screen = TestGame.Chat("/rep");
		Assert.Contains("Pirates: 0", screen);
		Assert.Contains("The Clans: 0", screen);

		GameShip[] before = GameShip.list.ToArray();
		TestGame.Chat("/summon1 2");
		GameShip summoned = NewShip(before);
		Assert.NotNull(summoned);
		Assert.Null(summoned.player);
		Assert.Equal(2, summoned.factionID);
		Assert.Matches("Please wait (59[0-9]|600) seconds", TestGame.Chat("/summon1 2"));
		Assert.Equal(before.Length + 1, GameShip.list.size);
		Assert.Contains("Player Ann not found", TestGame.Chat("/award3 Ann"));

		// The observer's list holds the summoned ship
		TestGame.Chat("/obs");
		TestGame.Input("wait 1.1", "click UI Root/Observer/Root/Ships");
		Assert.NotNull(GameObject.Find("UI Root/Observer/Root/Ships/Drop-down List/" + summoned.name));
	}

	[Fact]
	public void Job37WhoAnonymousStatsInfoAfkAndObserver ()
	{
		Enter("Bob");
		TestGame.Chat("/who");
		UILabel list = GameObject.Find("UI Root/Who/List").GetComponent<UILabel>();
		Assert.StartsWith("Bob ", NGUIText.StripSymbols(list.text));
		Assert.Contains("World " + TNManager.channelID, list.text);
		Assert.Contains("Bob (" + Steam.username + "): " + Steam.steamID + " in World region " +
			TNManager.channelID, TestGame.Chat("/who Bob"));

		Assert.Contains("Anonymous: ON", TestGame.Chat("/anon"));
		Assert.True(MyPlayer.isAnonymous);
		Assert.Contains("Anonymous: OFF", TestGame.Chat("/anon"));
		Assert.Contains("Hull: ", TestGame.Chat("/stats Bob"));
		Assert.Matches("Contribution: [0-9,]+, kills: [0-9,]+, deaths: [0-9,]+, quests: [0-9,]+, trades: [0-9,]+", TestGame.Chat("/info"));

		// Idle for five minutes: away; a key brings the player back
		Assert.Contains(Localization.Format("AFK On", "Bob"), TestGame.Input("wait 301", "screen"));
		Assert.True(GamePlayer.me.isAFK);
		Assert.Contains(Localization.Format("AFK Off", "Bob"), TestGame.Input("key W", "screen"));
		Assert.False(GamePlayer.me.isAFK);

		// Observing: the ship goes, the list offers the others; choosing one makes the observer follow it
		Assert.Contains(Localization.Get("Observer on"), TestGame.Chat("/obs"));
		Assert.Null(MyPlayer.myShip);
		TestGame.Input("wait 1.1", "click UI Root/Observer/Root/Ships");
		GameShip ship = GameShip.list[0];
		TestGame.Input("click UI Root/Observer/Root/Ships/Drop-down List/" + ship.name, "wait 0.1");
		Assert.Equal(ship, GameObserver.ship);
		Assert.Equal(ship.name, GameObject.Find("UI Root/Observer/Root/Label").GetComponent<UILabel>().text);
		Assert.Contains(Localization.Get("Observer off"), TestGame.Chat("/obs"));
		Assert.False(GameObject.Find("UI Root/Observer").transform.FindChild("Root").gameObject.activeSelf);
	}

	[Fact]
	public void Job38AdministerTheServer ()
	{
		Enter("Bob");
		int region = TNManager.channelID;
		Assert.True(TNManager.isAdmin);

		// Server options: set, read, remove; the admin sees each change
		string screen = TestGame.Chat("/set pirateSpeak=true");
		Assert.Contains("Updated pirateSpeak", screen);
		Assert.True(TNManager.GetServerOption<bool>("pirateSpeak"));
		Assert.Contains("pirateSpeak = true", TestGame.Chat("/get pirateSpeak"));
		TestGame.Chat("/remove pirateSpeak");
		Assert.Null(TNManager.GetServerOption("pirateSpeak"));
		Assert.Contains("Welcome aboard", TestGame.Chat("/motd Welcome aboard"));
		Assert.Equal("Welcome aboard", GlobalManager.messageOfTheDay);

		// Reports and bugs go to the admins and the logs
		Assert.Contains("Report by [Bob]: [Region " + region + "]: Ann cheats", TestGame.Chat("/report Ann cheats"));
		TestGame.Chat("/bug Sails vanish");
		string log = File.ReadAllText(TestGame.Documents("Log.txt"));
		Assert.Contains("REPORT: [Region " + region + "]: Ann cheats", log);
		Assert.Contains("BUG: [Region " + region + "]: Sails vanish", log);
		Assert.Contains("BUG by [Bob]: [Region " + region + "]: Sails vanish", File.ReadAllText(TestGame.Documents("log.txt")));

		// A new admin's key; a ban kept and lifted
		TestGame.Chat("/admin 76561190000000002");
		Assert.Contains("76561190000000002", File.ReadAllLines(TestGame.Documents("ServerConfig/admin.txt")));
		Assert.Contains("Banning 76561190000000003", TestGame.Chat("/ban 76561190000000003"));
		Assert.Contains("76561190000000003", File.ReadAllLines(TestGame.Documents("ServerConfig/ban.txt")));
		TestGame.Chat("/unban 76561190000000003");
		Assert.DoesNotContain("76561190000000003", File.ReadAllLines(TestGame.Documents("ServerConfig/ban.txt")));

		// Going to another region, deleting the one left
		int other = GameWorld.GetZone(1, 0).id;
		TestGame.Input("type UI Root/Chat/Input /goto " + other, "submit UI Root/Chat/Input", "wait 5");
		Assert.Equal(other, TNManager.channelID);
		Assert.Contains("Deleting region [ " + region + " ]", TestGame.Chat("/deleteRegion " + region));
		log = File.ReadAllText(TestGame.Documents("Log.txt"));
		Assert.Contains("[DEV] Goto " + other, log);
		Assert.Contains("[DEV] Delete " + region, log);

		// Kicking oneself: disconnected, back at the menu; hosting again, Play enters the region left
		TestGame.Chat("/kick Bob");
		Assert.False(TNManager.isConnected);
		TestGame.Input("wait 1");
		Assert.Equal("Menu", Application.loadedLevelName);
		TestGame.Input("click UI Root/Main Menu/Create", "wait 2", "click UI Root/World Options/Accept", "wait 1",
			"click UI Root/World Map/Map/1 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5");
		Assert.Equal(other, TNManager.channelID);
		Assert.Equal("3. Procedural", Application.loadedLevelName);
	}

	[Fact]
	public void TheMessageOfTheDaySavedWithTheWorldGreetsAPlayerWhoJoinsLater ()
	{
		Enter("Bob");
		TestGame.Chat("/motd Welcome aboard");
		TestGame.Input("type UI Root/Chat/Input /goto 1", "submit UI Root/Chat/Input", "wait 5");
		byte[] world = File.ReadAllBytes(TestGame.Documents("Worlds/World.dat"));
		TestGame.Boot();
		Tools.WriteFile(TestGame.Documents("Worlds/Open.dat"), world);
		EnterServer();
		Assert.Contains("Welcome aboard", TestGame.Tab());
	}

	/// <summary>
	/// Boots, brings up a server as another process would and enters zone "0 0" of its world as Ann.
	/// </summary>

	static void EnterServer ()
	{
		const string menu = "UI Root/Main Menu/";
		TestGame.Input("server 5127 Worlds/Open.dat", "type " + menu + "Username Ann", "type " + menu + "Address 127.0.0.1:5127",
			"click " + menu + "Connect", "wait 1", "click UI Root/World Options/Accept", "wait 1",
			"type UI Root/World Map/Seed 4242", "wait 0.5", "click UI Root/World Map/Map/0 0", "wait 0.5",
			"click UI Root/World Map/Play", "wait 5");
	}

	[Fact]
	public void OnAnotherProcesssServerOnlyItsAdminFileGivesAdminRights ()
	{
		TestGame.Boot();
		EnterServer();
		Assert.Equal("3. Procedural", Application.loadedLevelName);
		// Play saved the player, not the server: it is the other process's to save
		Assert.False(File.Exists(TestGame.Documents("Worlds/World.dat")));

		// The game claims admin with its own key (written for hosting), but the server's admin file did not hold it
		TestGame.Chat("/admin");
		Assert.False(TNManager.isAdmin);
		Assert.Contains("Invalid command", TestGame.Chat("/grow"));
		Assert.Contains(Localization.Format("Requires TP Action", 150), TestGame.Chat("/summon0 1"));

		// A non-admin who chats twice within half a second is thrown out
		TestGame.Input("type UI Root/Chat/Input hi", "submit UI Root/Chat/Input", "type UI Root/Chat/Input hi",
			"submit UI Root/Chat/Input", "wait 0.1");
		Assert.False(TNManager.isConnected);
		Assert.True(Engine.quitRequested);

		// Started again with the key in its admin file: the key gives the rights, and /grow and /takeover (not for a
		// hosted world) change the nearest town
		TestGame.Boot();
		Directory.CreateDirectory(TestGame.Documents("ServerConfig"));
		File.WriteAllText(TestGame.Documents("ServerConfig/admin.txt"), Steam.steamID + "\n");
		EnterServer();
		TestGame.Chat("/admin");
		Assert.True(TNManager.isAdmin);
		GameTown town = GameTown.FindClosest(MyPlayer.myShip.position);
		int size = town.townSize;
		TestGame.Chat("/grow");
		Assert.Equal(size + 1, town.townSize);
		TestGame.Chat("/takeover");
		Assert.Equal(MyPlayer.myShip.factionID, town.factionID);
	}

	[Fact]
	public void AwardsAndSummonsNeedTheirTalentPointsAndEachKeepsItsOwnCooldown ()
	{
		Enter("Bob", 19247251);
		Assert.Equal(225, MyPlayer.talentPoints);

		// 225 TP: the size-1 summon and the quality-13 award, not the next ones
		Assert.Contains(Localization.Format("Requires TP Action", 300), TestGame.Chat("/summon2 2"));
		Assert.Contains(Localization.Format("Requires TP Action", 300), TestGame.Chat("/award4 Ann"));

		// A faction that does not exist summons nothing and starts no cooldown
		GameShip[] before = GameShip.list.ToArray();
		TestGame.Chat("/summon1 9");
		Assert.Null(NewShip(before));
		TestGame.Chat("/summon1 2");
		Assert.NotNull(NewShip(before));

		// Each size waits 300 s per size step, apart from the others
		Assert.Matches("Please wait (59[0-9]|600) seconds", TestGame.Chat("/summon1 2"));
		before = GameShip.list.ToArray();
		TestGame.Chat("/summon0 2");
		Assert.NotNull(NewShip(before));
		Assert.Matches("Please wait (29[0-9]|300) seconds", TestGame.Chat("/summon0 2"));

		// An award that reaches no one, named or all, starts no cooldown
		TestGame.Chat("/award3 Ann");
		TestGame.Chat("/award3");
		TestGame.Chat("/award3 Ann");
		Assert.EndsWith("Player Ann not found", TestGame.Tab());
		Assert.Equal(0L, MyPlayer.Get<long>("award13", 0L));
	}

	[Fact]
	public void BannedPlayersAreRefusedAndSetMergesFilesIntoTheOptionsWhereMuteSparesOneself ()
	{
		Enter("Bob");

		// Muted by the server: others are hidden, oneself never
		TestGame.Chat("/set Mute/Ann=true");
		TestGame.Chat("/set Mute/Bob=true");
		Assert.True(UIGameChat.IsIgnoring("Ann"));
		Assert.False(UIGameChat.IsIgnoring("Bob"));
		Assert.Contains("[Global][Bob]: Still heard", TestGame.Chat("/g Still heard"));

		// A file merges into the options: its values replace, its new keys join, the rest stays
		File.WriteAllText(TestGame.Documents("Extra.txt"), "Options\n\tMute\n\t\tCid = true\n\tchallenge = 0.75\n");
		float damage = TNManager.GetServerOption<float>("damage");
		Assert.Contains("Merged Extra.txt", TestGame.Chat("/set Extra.txt"));
		DataNode mute = TNManager.GetServerOption("Mute");
		Assert.True(mute.GetChild<bool>("Ann") && mute.GetChild<bool>("Bob") && mute.GetChild<bool>("Cid"));
		Assert.Equal(0.75f, TNManager.GetServerOption<float>("challenge"));
		Assert.Equal(damage, TNManager.GetServerOption<float>("damage"));
		Assert.Contains("Unable to load Missing.txt", TestGame.Chat("/set Missing.txt"));
		Assert.Contains("No such option", TestGame.Chat("/get Nope"));

		// Banning oneself: disconnected, and the server refuses the next connect, under another name too
		TestGame.Chat("/ban Bob");
		Assert.False(TNManager.isConnected);
		Assert.Equal(new string[] { Steam.steamID }, File.ReadAllLines(TestGame.Documents("ServerConfig/ban.txt")));
		TestGame.Input("wait 1", "click UI Root/Main Menu/Create", "wait 1");
		Assert.False(TNManager.isConnected);
		TestGame.Input("type UI Root/Main Menu/Username Ann", "click UI Root/Main Menu/Create", "wait 1");
		Assert.False(TNManager.isConnected);
	}
}
