using UnityEngine;

/// <summary>
/// Script attached to fancy preview entries of the mod in the UI.
/// </summary>

public class UIModItem : MonoBehaviour
{
	public UILabel label;
	public UILabel info;
	public UIToggle toggle;
	public UIWidget steam;

	[System.NonSerialized] GlobalManager.Mod mMod;

	/// <summary>
	/// Set the mod for this entry.
	/// </summary>

	internal void SetMod (GlobalManager.Mod mod)
	{
		mMod = mod;
		// The saved setting overrides the mod's current state; a mod never toggled before reads as
		// disabled.
		mod.isEnabled = PlayerPrefs.GetInt("Mod: " + mod.name, 0) == 1;
		label.text = mod.name;
		toggle.value = mod.isEnabled;
		info.text = Localization.Get("Version") + ": " + mod.version;
		// The Steam marker shows for mods whose path is outside the user's documents folder.
		steam.enabled = !mod.path.Contains(TNet.Tools.GetDocumentsPath());
	}

	void Start ()
	{
		// Added once in Start; SetMod can change the mod later and the handler uses whichever mod
		// was set last.
		EventDelegate.Add(toggle.onChange, delegate () { if (mMod != null)
		{
			mMod.isEnabled = toggle.value;
			PlayerPrefs.SetInt("Mod: " + mMod.name, toggle.value ? 1 : 0);
		}} );
	}
}
