using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start does, in a fresh documents folder, and drives it with the
/// start's input lines.
/// </summary>

static public class TestGame
{
	/// <summary>
	/// Resets the engine, the pointer's last world position and the factions' names (a fresh
	/// process's), points the documents folder at a new empty folder and loads the menu.
	/// </summary>

	static public void Boot ()
	{
		Engine.Reset();

		// A new machine: no stats or achievements kept by Steam
		foreach (string stats in new string[] { "mInts", "mFloats", "mAchievements" })
		{
			object kept = typeof(Steam).GetField(stats, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			kept.GetType().GetMethod("Clear").Invoke(kept, null);
		}
		Fresh();
		string docs = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(docs);
		Environment.SetEnvironmentVariable("GAME_DOCUMENTS", docs);
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Run(1f);
	}

	/// <summary>
	/// The game's static state as a new process has it (after the engine's reset, which winds the
	/// clock back): the game's own generator seeded (from the clock in the game; fixed here so that
	/// a run repeats, as the engine's reset does for Random), the world not at war, no faction edits
	/// or replaced texts, no mods found or loaded, no region yet, MyPlayer's throttles, the last
	/// input and the frame of the last skill click unset (a ship's click in that frame is ignored),
	/// the graphics level not read yet, the mouse in use and the pointer's last world position.
	/// </summary>

	static public void Fresh ()
	{
		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
		typeof(GameConfig).GetField("mRand", flags).SetValue(null, new RandomGenerator(1u));
		typeof(GameConfig).GetField("mWar", flags).SetValue(null, false);
		GameConfig.ResetFactionData();
		Localization.ClearReplacements();
		foreach (string list in new string[] { "availableMods", "enabledMods", "assemblyMods" })
			((System.Collections.IList)typeof(GlobalManager).GetField(list, flags).GetValue(null)).Clear();
		typeof(UIModList).GetField("mInitDone", flags).SetValue(null, false);
		GameZone.id = -1;
		foreach (string name in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(name, flags).SetValue(null, 0f);
		typeof(Drararix.InputManager).GetField("mLastActive", flags).SetValue(null, 0f);
		typeof(GameSkill).GetField("clickFrame", flags).SetValue(null, 0);
		typeof(GraphicsQuality).GetField("mLoaded", flags).SetValue(null, false);
		UICamera.currentScheme = UICamera.ControlScheme.Mouse;
		UICamera.lastWorldPosition = Vector3.zero;
	}

	/// <summary>
	/// Runs the input lines and returns what the last one printed.
	/// </summary>

	static public string Input (params string[] lines)
	{
		string output = null;
		foreach (string line in lines) output = Commands.Run(line);
		return output;
	}

	/// <summary>
	/// Runs the input lines and returns what the game wrote to the console meanwhile (Debug.Log,
	/// the addresses the Steam stand-in opens).
	/// </summary>

	static public string Console (params string[] lines)
	{
		TextWriter output = System.Console.Out;
		StringWriter console = new StringWriter();
		System.Console.SetOut(console);
		try { Input(lines); }
		finally { System.Console.SetOut(output); }
		return console.ToString();
	}

	/// <summary>
	/// The file's full path in the game's documents folder.
	/// </summary>

	static public string Documents (string path) { return TNet.Tools.GetDocumentsPath(path); }

	/// <summary>
	/// The chat tab's text, without its colours and links.
	/// </summary>

	static public string Tab () { return NGUIText.StripSymbols(GameObject.Find("UI Root/Chat/Tab 1/Text").GetComponent<UILabel>().text); }

	/// <summary>
	/// The text of the label at the path.
	/// </summary>

	static public string Text (string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

	/// <summary>
	/// Says the text in the chat and returns the chat tab's text once it has been answered.
	/// </summary>

	static public string Say (string text)
	{
		Input("type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input", "wait 0.6");
		return Tab();
	}

	/// <summary>
	/// Says the text in the chat and returns the screen a moment later.
	/// </summary>

	static public string Chat (string text)
	{
		return Input("type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input", "wait 0.2", "screen");
	}

	/// <summary>
	/// The input line that puts the pointer over the world point.
	/// </summary>

	static public string Mouse (Vector3 p) { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1} {2}", p.x, p.y, p.z); }
}
