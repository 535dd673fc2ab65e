// Stand-in for the HUD Text add-on (absent): each floating text is a child label that lives for its stay plus the time it takes to rise and fade; UIFollowTarget keeps its target.

using UnityEngine;

/// <summary>
/// Floating texts over a unit, each a label while it lives.
/// </summary>

public class HUDText : MonoBehaviour
{
	/// <summary>
	/// Seconds a text takes to rise and fade once its stay is over.
	/// </summary>

	public float fadeDuration = 2f;

	/// <summary>
	/// Add a floating text: a number is shown rounded, anything else as its text.
	/// </summary>

	public void Add (object obj, Color c, float stayDuration)
	{
		if (obj == null) return;
		string text = (obj is float) ? Mathf.RoundToInt((float)obj).ToString() : obj.ToString();
		UILabel lbl = NGUITools.AddWidget<UILabel>(gameObject, 0);
		lbl.text = text;
		lbl.color = c;
		Destroy(lbl.gameObject, stayDuration + fadeDuration);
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
