using System;
using System.IO;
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
		UICamera.lastWorldPosition = Vector3.zero;
		GameConfig.ResetFactionData();
		Localization.ClearReplacements();
		string docs = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(docs);
		Environment.SetEnvironmentVariable("GAME_DOCUMENTS", docs);
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Run(1f);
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
	/// The file's full path in the game's documents folder.
	/// </summary>

	static public string Documents (string path) { return TNet.Tools.GetDocumentsPath(path); }
}
