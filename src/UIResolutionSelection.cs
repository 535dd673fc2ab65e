using UnityEngine;

/// <summary>
/// Screen resolution choice in the options: a popup list of resolutions, applied and stored
/// (PlayerPrefs "Resolution") when the options are accepted, restored when they are cancelled.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
public class UIResolutionSelection : MonoBehaviour
{
	/// <summary>
	/// Resolution selection of the current scene.
	/// </summary>

	static public UIResolutionSelection instance;

	UIPopupList mList;

	void Awake ()
	{
		instance = this;
		mList = GetComponent<UIPopupList>();
		mList.Clear();
		mList.AddItem("1280x720");
		mList.AddItem("1366x768");
		mList.AddItem("1600x900");
		mList.AddItem("1920x1080");
		Load();
	}

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Show the stored resolution, discarding any unsaved choice.
	/// </summary>

	public void Load () { mList.value = PlayerPrefs.GetString("Resolution", Screen.width + "x" + Screen.height); }

	/// <summary>
	/// Apply the chosen resolution and store it.
	/// </summary>

	public void Save ()
	{
		string[] parts = mList.value.Split('x');
		int w, h;

		if (parts.Length == 2 && int.TryParse(parts[0], out w) && int.TryParse(parts[1], out h))
		{
			Screen.SetResolution(w, h, true);
			PlayerPrefs.SetString("Resolution", mList.value);
		}
	}
}
