using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's input, one line a command: click, type, submit, key, hold, wait, screen.
/// An object path is the path GameObject.Find takes ("UI Root/Main Menu/Create").
/// </summary>

static public class Commands
{
	/// <summary>
	/// Runs one input line and returns what it prints, if anything.
	/// </summary>

	static public string Run (string line)
	{
		int space = line.IndexOf(' ');
		string verb = (space < 0) ? line : line.Substring(0, space);
		string rest = (space < 0) ? string.Empty : line.Substring(space + 1).Trim();
		string text;

		switch (verb)
		{
			case "click":
			{
				GameObject go = Find(rest, out text);
				if (go == null) return "Nothing at " + rest;
				UICamera.selectedObject = go;
				UICamera.Notify(go, "OnClick", null);
				Engine.Step();
				return null;
			}
			case "type":
			case "submit":
			{
				GameObject go = Find(rest, out text);
				UIInput input = (go != null) ? go.GetComponent<UIInput>() : null;
				if (input == null) return "No input at " + rest;
				if (verb == "type") input.value = text;
				else input.Submit();
				Engine.Step();
				return null;
			}
			case "key":
			case "hold":
			{
				string[] parts = rest.Split(' ');
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[0], true);
				Input.SetKey(key, true);
				if (verb == "hold" && parts.Length > 1) Engine.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
				else Engine.Step();
				Input.SetKey(key, false);
				Engine.Step();
				return null;
			}
			case "wait":
				Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
				return null;
			case "screen":
				return NGUIScreen.Read();
		}
		return "Unknown command: " + verb;
	}

	/// <summary>
	/// The longest leading part of the text that names an active object; the rest is returned.
	/// </summary>

	static GameObject Find (string pathAndText, out string text)
	{
		string[] words = pathAndText.Split(' ');

		for (int i = words.Length; i > 0; --i)
		{
			string path = string.Join(" ", words, 0, i);
			GameObject go = GameObject.Find(path);

			if (go != null)
			{
				text = string.Join(" ", words, i, words.Length - i);
				return go;
			}
		}
		text = null;
		return null;
	}
}
