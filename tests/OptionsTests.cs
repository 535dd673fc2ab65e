using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The component a mod's DLL brings: the mod "Options Test Mod" names it, and this assembly,
/// copied into the mod's folder, is the mod's built DLL.
/// </summary>

public class OptionsTestMod : MonoBehaviour { }

/// <summary>
/// Jobs 39 to 44: mods, saves, options, bindings, tips and housekeeping, from the start.
/// </summary>

public class OptionsTests : System.IDisposable
{
	const string M = "UI Root/Main Menu/";
	const string W = "UI Root/World Options/";
	const string P = "UI Root/World Map/";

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
	/// Starts the game again on the same documents folder, as a new process would: the game's
	/// static mod lists and the mod list's "done once" flag start empty.
	/// </summary>

	static void Restart ()
	{
		Engine.Reset();
		foreach (string name in new string[] { "availableMods", "enabledMods", "assemblyMods" })
			((IList)typeof(GlobalManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		typeof(UIModList).GetField("mInitDone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		GameZone.id = -1;
		foreach (string name in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Run(1f);
	}

	/// <summary>
	/// Writes a mod folder: info.txt (title, version), Config.txt, Localization.csv and this
	/// assembly as its DLL, plus the build folders FindDLLs skips.
	/// </summary>

	static void WriteMod ()
	{
		string dir = TestGame.Documents("Mods/Options Test Mod");
		Directory.CreateDirectory(Path.Combine(dir, "obj"));
		Directory.CreateDirectory(Path.Combine(dir, "bin", "Debug"));
		File.WriteAllText(Path.Combine(dir, "info.txt"), "Version = 3\n\ttitle = Options Test Mod\n");
		File.WriteAllText(Path.Combine(dir, "Config.txt"), "Config\n\ttipCount = 7\n");
		File.WriteAllText(Path.Combine(dir, "Localization.csv"), "KEY,English\nCreate,Set Sail\n");
		string dll = typeof(OptionsTestMod).Assembly.Location;
		File.Copy(dll, Path.Combine(dir, "OptionsTestMod.dll"));
		File.Copy(dll, Path.Combine(dir, "obj", "Skipped.dll"));
		File.Copy(dll, Path.Combine(dir, "bin", "Debug", "Skipped.dll"));
	}

	[Fact]
	public void Job39_ModIsListedEnabledAndLoadedOnHost ()
	{
		TestGame.Boot();
		WriteMod();
		Restart();

		// The list shows the mod's title and version, disabled ("Enabled" hidden)
		string screen = TestGame.Input("screen");
		Assert.Contains("Options Test Mod", screen);
		Assert.Contains("Version: 3", screen);
		Assert.DoesNotContain("Enabled", screen);

		screen = TestGame.Input("click UI Root/Mod List/Mod Row(Clone)/Enabled", "click UI Root/Mods/Close", "screen");
		Assert.Contains("Enabled", screen);
		Assert.Contains("Set Sail", screen);
		TestGame.Input("type " + M + "Username Bob", "click " + M + "Create", "wait 2");
		Assert.Equal(1, PlayerPrefs.GetInt("Mod: Options Test Mod"));
		Assert.Equal("2. WorldGen", Application.loadedLevelName);
		Assert.Single(GlobalManager.instance.GetComponents<OptionsTestMod>());
		Assert.Equal(7, GameConfig.data.GetChild<int>("tipCount"));

		// Disabled again on the next start: not loaded
		Restart();
		Assert.Contains("Enabled", TestGame.Input("screen"));
		screen = TestGame.Input("click UI Root/Mod List/Mod Row(Clone)/Enabled", "click UI Root/Mods/Close", "screen");
		Assert.Contains("Create", screen);
		Assert.Null(GlobalManager.instance.GetComponent<OptionsTestMod>());
		Assert.Equal(4, GameConfig.data.GetChild<int>("tipCount"));
	}

	/// <summary>
	/// Hosts the world "Sea" as Bob and opens its map; a new world gets the seed 4242 and the
	/// region "0 0" (a saved world brings them back).
	/// </summary>

	static void Host (bool newWorld)
	{
		TestGame.Input("type " + M + "Username Bob", "type " + M + "World Sea", "click " + M + "Create", "wait 2",
			"click " + W + "Accept", "wait 1");
		if (newWorld) TestGame.Input("type " + P + "Seed 4242", "wait 0.5", "click " + P + "Map/0 0", "wait 0.5");
	}

	[Fact]
	public void Job40_PlayQuitAndStartAgain ()
	{
		TestGame.Boot();
		Restart();
		Host(true);
		TestGame.Input("click " + P + "Play", "wait 5");
		Vector3 berth = MyPlayer.myShip.position;
		Assert.True(File.Exists(TestGame.Documents("Players/Bob.player")));
		Assert.True(File.Exists(TestGame.Documents("Worlds/Sea.dat")));
		string bak = System.DateTime.Now.ToString("M_d_yyyy_HH");
		Assert.True(File.Exists(TestGame.Documents("Backup/" + bak + "/Players/Bob.player")));

		Restart();
		string screen = TestGame.Input("screen");
		Assert.Contains("Continue", screen);
		Assert.Contains("existing player", screen);
		Host(false);
		Assert.Equal("4242", GameObject.Find(P + "Seed").GetComponent<UIInput>().value);
		TestGame.Input("click " + P + "Play", "wait 5");
		Assert.Equal("3. Procedural", Application.loadedLevelName);
		Assert.Equal(2, MyPlayer.activeFaction);
		Assert.True(Vector3.Distance(berth, MyPlayer.myShip.position) < 2f, MyPlayer.myShip.position.ToString());

		// The admin's /rename of a player without a ship of its own asks that player to rename
		// itself: Bob's file goes, a "WSS <name>" file comes
		TestGame.Input("type UI Root/Chat/Input /rename Bob", "submit UI Root/Chat/Input", "wait 1");
		Assert.False(File.Exists(TestGame.Documents("Players/Bob.player")));
		Assert.StartsWith("WSS ", PlayerPrefs.GetString("Username"));
		Assert.True(File.Exists(TestGame.Documents("Players/" + PlayerPrefs.GetString("Username") + ".player")));
	}

	/// <summary>
	/// Boots and enters the region "0 0" of seed 4242 as the host Bob.
	/// </summary>

	static void Enter ()
	{
		TestGame.Boot();
		Restart();
		Host(true);
		TestGame.Input("click " + P + "Play", "wait 5");
	}

	[Fact]
	public void Job44_TheDayRunsWithTheServersTime ()
	{
		Enter();
		GameSun sun = Object.FindObjectOfType<GameSun>();
		float start = GameSun.time;
		TestGame.Input("wait 30");
		Assert.Equal(0.25f, GameSun.time - start, 2);
		Assert.Equal(sun.dayTime, GameSun.time);
	}

	[Fact]
	public void Job41_OptionsAreKeptAndReadByTheirComponents ()
	{
		Enter();
		const string O = "UI Root/Options/";
		Light sun = Object.FindObjectOfType<GameSun>().GetComponent<Light>();
		UIRoot root = GameObject.Find("UI Root").GetComponent<UIRoot>();
		Assert.Equal(720, root.maximumHeight);
		Assert.Equal(LightShadows.None, sun.shadows);

		TestGame.Input("click " + O + "Graphics", "click " + O + "Graphics/Drop-down List/Graphics100",
			"click " + O + "Enlarge UI", "click " + O + "Shadows", "click " + O + "Mouse Control");
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("Graphics", 0f));
		Assert.Equal(0.5f, GraphicsQuality.level);
		Assert.Equal(0, PlayerPrefs.GetInt("Enlarge UI"));
		Assert.Equal(1080, root.maximumHeight);
		Assert.Equal(1, PlayerPrefs.GetInt("Shadows"));
		Assert.Equal(LightShadows.Hard, sun.shadows);
		Assert.Equal(0, PlayerPrefs.GetInt("MouseControl", 1));
		Assert.False(MouseControl.allowed);

		// The chat's /fps adds the counter to the game manager; /noui hides the HUD and options
		TestGame.Input("type UI Root/Chat/Input /fps", "submit UI Root/Chat/Input", "wait 1");
		Assert.Matches("^FPS: [0-9]+$", GlobalManager.instance.GetComponentInChildren<UILabel>().text);
		string screen = TestGame.Input("type UI Root/Chat/Input /noui", "submit UI Root/Chat/Input", "screen");
		Assert.DoesNotContain("Pan Camera", screen);
		Assert.Null(GameObject.Find("UI Root/HUD"));
		Assert.Contains("Pan Camera", TestGame.Input("type UI Root/Chat/Input /noui", "submit UI Root/Chat/Input", "screen"));

		// The saved toggles come back on the next start
		Restart();
		Host(false);
		TestGame.Input("click " + P + "Play", "wait 5");
		Assert.Equal(1080, GameObject.Find("UI Root").GetComponent<UIRoot>().maximumHeight);
		Assert.Equal(LightShadows.Hard, Object.FindObjectOfType<GameSun>().GetComponent<Light>().shadows);
	}
}
