using UnityEngine;

/// <summary>
/// The region's capture pieces: the flag button on the HUD (its faction choice uses the game
/// window's popup).
/// </summary>

static public class RegionCapture
{
	/// <summary>
	/// Creates the pieces under the region's UI root.
	/// </summary>

	static public void Build (GameObject root)
	{
		// The flag button on the HUD, its icon coloured by the ship's faction
		GameObject hud = root.transform.FindChild("HUD").gameObject;
		UIButton flag = Ui.Button(hud, "Flag", Localization.Get("Faction"));
		flag.gameObject.AddComponent<UIFactionSelection>().icon = Ui.Add<UISprite>(flag.gameObject, "Icon");
	}
}
