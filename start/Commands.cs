using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's input, one line a command: click, rclick, type, submit, key, hold, down, up, mouse,
/// hover, slide, drag, axis, server, wait, screen. An object path is the path GameObject.Find takes
/// ("UI Root/Main Menu/Create"). The mouse lines move the pointer and press its buttons, and the
/// UI camera delivers the events, as a player's mouse would.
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
				UICamera.currentKey = KeyCode.Mouse0;
				UICamera.Notify(go, "OnClick", null);
				Engine.Step();
				return null;
			}
			case "rclick":
			case "hover":
			case "mouse":
			{
				if (!PointAt(rest))
				{
					GameObject go = Find(rest, out text);
					if (go == null || !string.IsNullOrEmpty(text)) return "Nothing at " + rest;
					PointAt(go);
				}
				if (verb == "hover") { UICamera.ShowTooltip(UICamera.hoveredObject); Engine.Step(); }
				if (verb == "rclick") { Press(KeyCode.Mouse1, true); Press(KeyCode.Mouse1, false); }
				return null;
			}
			case "drag":
			{
				GameObject from = Find(rest, out text);
				GameObject to = !string.IsNullOrEmpty(text) ? GameObject.Find(text) : null;
				if (to == null) return "Nothing at " + rest;
				PointAt(from);
				Press(KeyCode.Mouse0, true);
				PointAt(to);
				Press(KeyCode.Mouse0, false);
				return null;
			}
			case "slide":
			{
				GameObject go = Find(rest, out text);
				UISlider slider = (go != null) ? go.GetComponent<UISlider>() : null;
				if (slider == null) return "No slider at " + rest;
				slider.value = float.Parse(text, CultureInfo.InvariantCulture);
				Engine.Step();
				return null;
			}
			case "down":
			case "up":
				Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true), verb == "down");
				return null;
			case "axis":
			{
				string[] parts = rest.Split(' ');
				Input.SetAxis(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture));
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
			case "server":
			{
				string[] parts = rest.Split(new char[] { ' ' }, 2);
				string file = (parts.Length > 1) ? TNet.Tools.GetDocumentsPath(parts[1]) : null;
				if (!TNServerInstance.StartAsAnotherProcess(int.Parse(parts[0]), file)) return "Unable to start the server on " + rest;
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
	/// Presses or releases a key or mouse button, for one frame.
	/// </summary>

	static void Press (KeyCode key, bool pressed)
	{
		Input.SetKey(key, pressed);
		Engine.Step();
	}

	/// <summary>
	/// The pointer over the object: a widget at its place on the UI root's screen (one unit a
	/// pixel from the middle), a world object where the main camera sees it.
	/// </summary>

	static void PointAt (GameObject go)
	{
		Vector3 pos = go.transform.position;
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		Vector3 screen;

		if (root != null) screen = root.transform.InverseTransformPoint(pos) + new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		else screen = (Camera.main != null) ? Camera.main.WorldToScreenPoint(pos) : Vector3.zero;
		Move(screen, go, pos);
	}

	/// <summary>
	/// The pointer at a screen position ("x y") or over a world point ("x y z"), over what the
	/// main camera sees there. Returns false if the text is not two or three numbers.
	/// </summary>

	static bool PointAt (string numbers)
	{
		string[] parts = numbers.Split(' ');
		float[] v = new float[parts.Length];
		if (parts.Length < 2 || parts.Length > 3) return false;

		for (int i = 0; i < parts.Length; ++i)
			if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;

		if (parts.Length == 2 && OverText(new Vector3(v[0], v[1], 0f))) return true;
		Camera cam = Camera.main;
		Vector3 world = (parts.Length == 3) ? new Vector3(v[0], v[1], v[2]) : Vector3.zero;
		Vector3 screen = (parts.Length == 2) ? new Vector3(v[0], v[1], 0f) : (cam != null) ? cam.WorldToScreenPoint(world) : Vector3.zero;
		RaycastHit hit;

		// A collider of a rigid body stands for the body's object, as the UI camera has it
		if (cam == null || !Physics.Raycast(cam.ScreenPointToRay(screen), out hit)) Move(screen, null, world);
		else if (hit.collider.attachedRigidbody != null) Move(screen, hit.collider.attachedRigidbody.gameObject, hit.point);
		else Move(screen, hit.collider.gameObject, hit.point);
		return true;
	}

	/// <summary>
	/// The UI camera sees first: the pointer over the text of a label that takes clicks (has a
	/// collider), at its point on the UI root. Returns false if no such text is there.
	/// </summary>

	static bool OverText (Vector3 screen)
	{
		foreach (UILabel lbl in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
		{
			UIRoot root = NGUITools.FindInParents<UIRoot>(lbl.gameObject);
			if (root == null || lbl.GetComponent<Collider>() == null) continue;
			Vector3 world = root.transform.TransformPoint(screen - new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
			if (lbl.GetCharacterIndexAtPosition(world, true) == -1) continue;
			Move(screen, lbl.gameObject, world);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves the mouse to the screen position over the object and lets a frame pass.
	/// </summary>

	static void Move (Vector3 screen, GameObject over, Vector3 world)
	{
		Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
		UICamera.lastWorldPosition = world;
		UICamera.hoveredObject = over;
		Engine.Step();
	}

	/// <summary>
	/// The object at the path; where a name holds "/" (a popup entry such as "Questing / Trading"),
	/// the path's last segments match a child's whole name: "Drop-down List/Questing / Trading".
	/// </summary>

	static GameObject Resolve (string path)
	{
		GameObject go = GameObject.Find(path);
		string[] parts = path.Split('/');

		for (int i = parts.Length - 1; go == null && i > 0; --i)
		{
			GameObject parent = GameObject.Find(string.Join("/", parts, 0, i));
			string name = string.Join("/", parts, i, parts.Length - i);

			for (int c = 0; parent != null && go == null && c < parent.transform.childCount; ++c)
			{
				GameObject child = parent.transform.GetChild(c).gameObject;
				if (child.name == name && child.activeInHierarchy) go = child;
			}
		}
		return go;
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
			GameObject go = Resolve(path);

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
