// Stand-in for the HUD Text add-on (absent): floating texts are kept as text in a list; UIFollowTarget keeps its target.

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Floating texts over a unit, kept as text.
/// </summary>

public class HUDText : MonoBehaviour
{
	/// <summary>
	/// Every text added, oldest first.
	/// </summary>

	[System.NonSerialized] public List<string> texts = new List<string>();

	/// <summary>
	/// Add a floating text: a number is shown rounded, anything else as its text.
	/// </summary>

	public void Add (object obj, Color c, float stayDuration)
	{
		if (obj == null) return;
		if (obj is float) texts.Add(Mathf.RoundToInt((float)obj).ToString());
		else texts.Add(obj.ToString());
	}

	/// <summary>
	/// Add the localized text of the key.
	/// </summary>

	public void AddLocalized (string key, Color c, float stayDuration = 0f) { Add(Localization.Get(key), c, stayDuration); }
}

/// <summary>
/// Keeps a UI element over a world object (its target, kept as state).
/// </summary>

public class UIFollowTarget : MonoBehaviour
{
	/// <summary>
	/// The world object followed.
	/// </summary>

	public Transform target;
}
