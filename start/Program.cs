using System;
using UnityEngine;

/// <summary>
/// The start: does the engine's part and no more. It registers the scene and prefab builders,
/// loads the first scene, runs the frame loop and reads the player's input as lines.
/// </summary>

static public class Program
{
	/// <summary>
	/// Entry point. Input lines come from standard input until "quit", the end of input or the
	/// game quitting.
	/// </summary>

	static public int Main (string[] args)
	{
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Step();

		string line;

		while (!Engine.quitRequested && (line = Console.In.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			if (line == "quit") break;

			string output = Commands.Run(line);
			if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
		}
		return 0;
	}
}
