/*
 * Writes the configured version number into the attached label, splitting seven-digit numbers into
 * dash- and dot-separated groups.
 */
using UnityEngine;

/// <summary>
/// Shows the game's version on the label.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIVersion : MonoBehaviour
{
	static public string Format (int version)
	{
		string ver = version.ToString();
		int len = ver.Length;

		// For example, 1234567 becomes "2012-34-56.7", and any other length is shown unchanged.
		if (len == 7)
		{
				string text = "20" + ver.Substring(0, 2);
				text += "-" + ver.Substring(2, 2);
				text += "-" + ver.Substring(4, 2);
				text += "." + ver[6];
				return text;
		}

		return version.ToString();
	}

	void Start ()
	{
		UILabel lbl = GetComponent<UILabel>();
		lbl.text = "v." + Format(GameConfig.version);
	}
}
