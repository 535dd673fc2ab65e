using UnityEngine;

/// <summary>
/// The region's town creation window, which the game window opens when the town building skill
/// (a Battle instance's) is used on a free town spot: the new town's name and the button that
/// founds it.
/// </summary>

static public class RegionBuild
{
	/// <summary>
	/// Adds the town creation window under the region's UI root and links it to the game window.
	/// </summary>

	static public void Build (GameObject root)
	{
		UIPanel panel = Ui.Panel(root, "Create Town");
		UIGameWindow gw = root.GetComponentInChildren<UIGameWindow>(true);
		gw.createTown = panel;
		gw.townName = Ui.Input(panel.gameObject, "Name");
		gw.createButton = Ui.Button(panel.gameObject, "Create", Localization.Get("Create"));
	}
}
