/*
 * Checks the configuration file, the player's save, world generation and the loose-file override
 * by calling the game's classes directly. Each test first calls Reset, which resets the engine and
 * points GAME_DOCUMENTS at a new empty folder, so files one test writes are not seen by another.
 * The save test must start a local server and connect before the player can be loaded or saved. It
 * reloads by replacing the player data with a fresh node, so the values it checks come back from
 * the file.
 */
using System;
using System.IO;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// World and data: the configuration file, the player's save and the world map,
/// through the game's own classes.
/// </summary>

public class WorldDataTests
{
	/// <summary>
	/// Reset the engine with a fresh, empty documents folder.
	/// </summary>

	static void Reset ()
	{
		Engine.Reset();
		// The "N" format gives 32 hex digits without hyphens, and a new GUID makes a distinct
		// folder on each call.
		string docs = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(docs);
		Environment.SetEnvironmentVariable("GAME_DOCUMENTS", docs);
	}

	[Fact]
	public void ConfigLoadReadsFactionsShipsPricesAndNames ()
	{
		Reset();
		GameConfig.Load();

		// Index 0 is the pirate faction, so five entries here means four other factions.
		Assert.Equal(5, GameConfig.factions.children.size);
		Assert.Equal("Pirates", GameConfig.factions.children[0].name);
		Assert.Equal(1.2f, GameConfig.GetShipStats("Sloop").GetChild<float>("Speed"));
		// An unknown ship type falls back to the first one listed
		Assert.Equal("Sloop", GameConfig.GetShipData("Galleon").name);
		Assert.Equal(500, GameConfig.GetResourcePrice("Res7"));
		// A name with no price entry gets 250 back, the same as the price asked for, rather than
		// an error or zero.
		Assert.Equal(250, GameConfig.GetResourcePrice("Unknown"));
		Assert.Equal("x.xx....x.......x.......", GameConfig.GetTownResources(ZoneData.Climate.Arctic));

		// Two generators built with the same seed must yield the same name; the second check only
		// rules out the literal "Town".
		string town = GameConfig.GenerateTownName(new RandomGenerator(7));
		Assert.Equal(town, GameConfig.GenerateTownName(new RandomGenerator(7)));
		Assert.NotEqual("Town", town);
	}

	[Fact]
	public void PlayerSaveKeepsResourcesAndItemsThroughABinaryReload ()
	{
		Reset();
		GameConfig.Load();
		TNServerInstance.Start("Worlds/Test.dat");
		TNManager.Connect();
		// The test expects one engine step to be enough for the connection to complete before it
		// is checked.
		Engine.Step();
		Assert.True(TNManager.isConnected);

		GamePlayer.Load(null);
		MyPlayer.SetResource("gold", 1234);
		PlayerItem item = new PlayerItem();
		item.name = "Cutlass";
		item.type = "Weapon";
		item.SetStat("Damage", 42);
		item.gold = 300;
		item.canBeGiven = false;
		Assert.True(MyPlayer.AddItem(item, false, false, false));
		GamePlayer.Save(true);

		// The file holds the gold obscured, never as the plain number
		byte[] bytes = File.ReadAllBytes(TestGame.Documents("Players/Guest.player"));
		// GetBytes gives the int's four bytes in machine order; on a little-endian machine 1234
		// (0x04D2) is D2 04 00 00, and -1 means that run appears nowhere in the file.
		Assert.Equal(-1, IndexOf(bytes, BitConverter.GetBytes(1234)));

		// The fresh node takes the place of the loaded data, so the following Load has to read the
		// saved file.
		TNManager.playerData = new DataNode("Version");
		GamePlayer.Load(null);

		Assert.Equal(1234, MyPlayer.GetResource("gold"));
		PlayerItem back = MyPlayer.inventory.GetChild("0").Get<PlayerItem>();
		Assert.Equal("Cutlass", back.name);
		Assert.Equal(42, back.GetStat("Damage"));
		Assert.Equal(300, back.gold);
		// Still bound, and to this player
		Assert.False(back.canBeGiven);
		Assert.False(back.boundToAnother);
		TNServerInstance.Stop();
	}

	/// <summary>
	/// Naive search that returns the first offset where part matches in full, or -1. The bound i +
	/// part.Length &lt;= data.Length keeps data[i + j] in range. For example, data {1,2,3,2,3} and
	/// part {2,3} give 1, and an empty part gives 0.
	/// </summary>
	static int IndexOf (byte[] data, byte[] part)
	{
		for (int i = 0; i + part.Length <= data.Length; ++i)
		{
			int j = 0;
			while (j < part.Length && data[i + j] == part[j]) ++j;
			if (j == part.Length) return i;
		}
		return -1;
	}

	[Fact]
	public void WorldFromASeedIsTheSameEveryTimeAndGivesEveryFactionAHome ()
	{
		Reset();
		Assert.True(GameWorld.Generate(1234, 9));
		byte[] first = GameWorld.worldMap.ToArray();

		// Starts at 1 because faction 0, the pirates, is not required to have a home.
		for (int f = 1; f < GameConfig.factions.children.size; ++f)
		{
			int home = GameWorld.worldMap.GetFactionHome(f);
			Assert.NotEqual(-1, home);
			Assert.False(GameWorld.GetZone(home).isBlocked);
		}

		Assert.True(GameWorld.Generate(1234, 9));
		// The same seed and size must produce a byte-for-byte identical map.
		Assert.Equal(first, GameWorld.worldMap.ToArray());

		// What the host sends to the others rebuilds the same map
		Assert.Equal(first, WorldData.FromArray(first).ToArray());

		Assert.True(GameWorld.Generate(4321, 9));
		Assert.NotEqual(first, GameWorld.worldMap.ToArray());
	}

	[Fact]
	public void LooseFileReplacesTheBuiltInOneOnlyWhenFilesAreAsked ()
	{
		Reset();
		byte[] builtIn = ResourceLoader.LoadBytes("Config/Town Names", false, true, false);
		Assert.NotNull(builtIn);

		Tools.WriteFile(TestGame.Documents("Config/Town Names.txt"), new byte[] { 65, 44, 66 });
		// With the last argument true, the loose file written into the documents folder is what
		// comes back.
		Assert.Equal(new byte[] { 65, 44, 66 }, ResourceLoader.LoadBytes("Config/Town Names", true, true, true));
		// With the last argument false, the built-in bytes come back even though the loose file
		// exists.
		Assert.Equal(builtIn, ResourceLoader.LoadBytes("Config/Town Names", true, true, false));
		Assert.Null(ResourceLoader.LoadBytes("Config/Nothing", true, true, true));
	}
}
