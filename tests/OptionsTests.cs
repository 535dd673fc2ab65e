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
	/// Leaves no world map, no mods and no raised graphics level behind for the tests that follow
	/// (a GameWorld clears the map as it wakes).
	/// </summary>

	public void Dispose ()
	{
		GraphicsQuality.level = 0f;
		TestGame.Fresh();
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// Starts the game again on the same documents folder, as a new process would.
	/// </summary>

	static void Restart ()
	{
		Engine.Reset();
		TestGame.Fresh();
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Run(1f);
	}

	/// <summary>
	/// Writes a mod folder: info.txt (title, version), Config.txt (tipCount), Localization.csv
	/// (the Create button's caption) and copies of this assembly under the names given.
	/// </summary>

	static void WriteMod (string title, int tipCount, params string[] dlls)
	{
		string dir = TestGame.Documents("Mods/" + title);
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "info.txt"), "Version = 3\n\ttitle = " + title + "\n");
		File.WriteAllText(Path.Combine(dir, "Config.txt"), "Config\n\ttipCount = " + tipCount + "\n");
		File.WriteAllText(Path.Combine(dir, "Localization.csv"), "KEY,English\nCreate,Set Sail with " + title + "\n");

		foreach (string dll in dlls)
		{
			string path = Path.Combine(dir, dll);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Copy(typeof(OptionsTestMod).Assembly.Location, path);
		}
	}

	[Fact]
	public void Job39_ModIsListedEnabledAndLoadedOnHost ()
	{
		TestGame.Boot();
		WriteMod("Options Test Mod", 7, "OptionsTestMod.dll");
		Restart();

		// The list shows the mod's title and version, disabled ("Enabled" hidden)
		string screen = TestGame.Input("screen");
		Assert.Contains("Options Test Mod", screen);
		Assert.Contains("Version: 3", screen);
		Assert.DoesNotContain("Enabled", screen);

		screen = TestGame.Input("click UI Root/Mod List/Mod Row(Clone)/Enabled", "click UI Root/Mods/Close", "screen");
		Assert.Contains("Enabled", screen);
		Assert.Contains("Set Sail with Options Test Mod", screen);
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
	public void Job44_TheDayThePauseAndTheErrorLog ()
	{
		Enter();
		GameSun sun = Object.FindObjectOfType<GameSun>();
		float start = GameSun.time;
		TestGame.Input("wait 30");
		Assert.Equal(0.25f, GameSun.time - start, 2);
		Assert.Equal(sun.dayTime, GameSun.time);

		// The game menu pauses the solo game while it is shown
		TestGame.Input("hold D 2", "hold W 15", "hold Space 3", "key JoystickButton13", "wait 0.1");
		Assert.Equal(0.001f, Time.timeScale);
		TestGame.Input("key JoystickButton13");
		Assert.Equal(1f, Time.timeScale);

		// An error the engine reports goes to the chat and to the error log
		Debug.LogError("The kraken escaped");
		Assert.Contains("Error: The kraken escaped", TestGame.Input("wait 0.5", "screen"));
		Assert.Contains("The kraken escaped", File.ReadAllText(TestGame.Documents("Debug/wwlog.txt")));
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
		Assert.NotNull(MyPlayer.myShip.GetComponentInChildren<ShipPennant>().GetComponent<SkinnedCloth>());
		Assert.Equal(0, PlayerPrefs.GetInt("Enlarge UI"));
		Assert.Equal(1080, root.maximumHeight);
		Assert.Equal(1, PlayerPrefs.GetInt("Shadows"));
		Assert.Equal(LightShadows.Hard, sun.shadows);
		Assert.Equal(0, PlayerPrefs.GetInt("MouseControl", 1));
		Assert.False(MouseControl.allowed);

		// The music's volume: its slider starts at the saved 0.35; the playing track follows it
		UISlider music = GameObject.Find(O + "Music").GetComponent<UISlider>();
		Assert.Equal(0.35f, music.value);
		TestGame.Input("slide " + O + "Music 0.7", "wait 3");
		Assert.Equal(0.7f, PlayerPrefs.GetFloat("Music", 0f));
		AudioSource track = System.Array.Find(GameObject.Find("Music").GetComponents<AudioSource>(), a => a.clip != null);
		Assert.Equal(0.7f, track.volume, 3);

		// The resolution is applied and kept by Apply, the kept one shown again by Revert
		TestGame.Input("click " + O + "Resolution", "click " + O + "Resolution/Drop-down List/1920x1080", "click " + O + "Apply",
			"click " + O + "Resolution", "click " + O + "Resolution/Drop-down List/1366x768", "click " + O + "Revert");
		Assert.Equal("1920x1080", PlayerPrefs.GetString("Resolution"));
		Assert.Equal(1920, Screen.width);
		Assert.Equal("1920x1080", GameObject.Find(O + "Resolution").GetComponent<UIPopupList>().value);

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

	[Fact]
	public void Job42_PadButtonsAndKeyBindings ()
	{
		// Cancel in the world level disconnects, back to the menu
		TestGame.Boot();
		Restart();
		TestGame.Input("type " + M + "Username Bob", "click " + M + "Create", "wait 2", "key JoystickButton1", "wait 1");
		Assert.Equal("Menu", Application.loadedLevelName);

		Enter();
		// Away from the town's berth (where the button docks), the game menu opens and closes
		TestGame.Input("hold D 2", "hold W 15", "hold Space 3");
		Assert.Contains("Menu", TestGame.Input("key JoystickButton13", "screen"));
		Assert.DoesNotContain("Menu", TestGame.Input("key JoystickButton13", "screen"));

		// A bound button clicks its widget: the pad's button 7 flips the shadows
		TestGame.Input("key JoystickButton6");
		Assert.Equal(1, PlayerPrefs.GetInt("Shadows"));

		// The skill bar's edit mode: the pad's DX axis enters it, button 2 rebinds the selected
		// skill, the next key becomes its key
		TestGame.Input("axis DX 1", "wait 0.1", "axis DX 0");
		Assert.True(UISkillBar.isEditing);
		UISkillIcon icon = UISkillBar.selectedSkill;
		TestGame.Input("key JoystickButton2");
		Assert.Equal("...", icon.binding.label.text);
		TestGame.Input("key R");
		Assert.Equal("R", icon.binding.label.text);
		Assert.Equal("R", MyPlayer.data.GetChild("Keybindings").GetChild<string>(icon.skill.GetType().ToString()));

		// Out of the edit mode, R is the skill's key, not the chat's reply; the slash, unbound,
		// still opens the chat
		TestGame.Input("key JoystickButton1");
		Assert.False(UISkillBar.isEditing);
		UIInput chat = GameObject.Find("UI Root/Chat/Input").GetComponent<UIInput>();
		TestGame.Input("key R");
		Assert.Equal("", chat.value);
		TestGame.Input("key Slash", "wait 0.1");
		Assert.Equal("/", chat.value);
	}

	[Fact]
	public void Job43_TheTipLinksAndHelp ()
	{
		Enter();
		// The region is held by the player's faction (its town counts reach the channel): the
		// welcome tip shows, not the tip of a region held by no faction
		Assert.Contains(Localization.Get("ProTip0"), TestGame.Input("screen"));
		Assert.DoesNotContain(Localization.Get("ProTip30"), TestGame.Input("screen"));
		TestGame.Input("click UI Root/Pro Tip/Text/Close", "wait 0.5");
		Assert.Equal(1, PlayerPrefs.GetInt("ProTip0"));
		Assert.DoesNotContain(Localization.Get("ProTip0"), TestGame.Input("screen"));

		Assert.Contains("_Wiki\n",
			TestGame.Console("click UI Root/Useful Links", "click UI Root/Useful Links/Drop-down List/Wiki"));
		Assert.Contains("https://patchnotes.example/notes", TestGame.Console("click UI Root/Patch Notes"));
		Assert.Contains("-help/edit?usp=sharing\n",
			TestGame.Console("type UI Root/Chat/Input /help", "submit UI Root/Chat/Input"));
		Assert.Contains("Help is available here.", TestGame.Input("wait 0.5", "screen"));
	}

	[Fact]
	public void ModsFoundFirstWinAndBuildOrSystemDllsAreNotLoaded ()
	{
		TestGame.Boot();
		WriteMod("Options Test Mod", 5, "UnityEngine.dll", "Assembly-CSharp.dll", "obj/Mod.dll", "bin/Debug/Mod.dll");
		WriteMod("Beta Mod", 6);
		PlayerPrefs.SetInt("Mod: Options Test Mod", 1);
		PlayerPrefs.SetInt("Mod: Beta Mod", 1);
		Restart();
		TestGame.Input("click UI Root/Mods/Close");

		// Discovery follows the folder listing; the first found is merged last, so it wins. The
		// component named after the mod is not added: its only DLLs are build or system ones
		string first = Path.GetFileName(Directory.GetDirectories(TestGame.Documents("Mods"))[0]);
		Assert.Equal("Set Sail with " + first, Localization.Get("Create"));
		Assert.Equal(first == "Beta Mod" ? 6 : 5, GameConfig.data.GetChild<int>("tipCount"));
		Assert.Null(GlobalManager.instance.GetComponent<OptionsTestMod>());
	}

	[Fact]
	public void TheHoursFirstBackupStays ()
	{
		Enter();
		string backup = TestGame.Documents("Backup/" + System.DateTime.Now.ToString("M_d_yyyy_HH") + "/Players/Bob.player");
		byte[] first = File.ReadAllBytes(backup);
		byte[] saved = File.ReadAllBytes(TestGame.Documents("Players/Bob.player"));

		// A later save in the same hour (a town discovered, then the periodic save) keeps the backup
		TestGame.Input("hold D 2", "hold W 5", "wait 12");
		Assert.NotEqual(saved, File.ReadAllBytes(TestGame.Documents("Players/Bob.player")));
		Assert.Equal(first, File.ReadAllBytes(backup));
	}

	[Fact]
	public void TheMenuPausesOnlyAGameThisProcessHosts ()
	{
		// A client of a server another process runs: the game menu leaves the time running
		TestGame.Boot();
		Restart();
		TestGame.Input("server 5131", "type " + M + "Username Ann", "type " + M + "Address 127.0.0.1:5131",
			"click " + M + "Connect", "wait 2", "click " + W + "Accept", "wait 1", "type " + P + "Seed 4242", "wait 0.5",
			"click " + P + "Map/0 0", "wait 0.5", "click " + P + "Play", "wait 5");
		Assert.Equal("3. Procedural", Application.loadedLevelName);
		Assert.False(TNServerInstance.isActive);
		Assert.Contains("Menu", TestGame.Input("hold D 2", "hold W 15", "hold Space 3", "key JoystickButton13", "wait 0.1", "screen"));
		Assert.Equal(1f, Time.timeScale);
	}
}
