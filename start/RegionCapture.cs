using UnityEngine;

/// <summary>
/// The region's capture pieces: the flag button on the HUD (its faction choice uses the game
/// window's popup) and the zone control at the top of the screen (the factions' share of the
/// towns, the control or contest label and the contest or embassy button).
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

		// The zone control: one bar per faction on the indicator, shown and hidden by its tween
		UIZoneControl zc = Ui.Add<UIZoneControl>(root, "Zone Control");
		zc.indicator = Ui.Add<UIWidget>(zc.gameObject, "Indicator");
		zc.indicator.width = 300;
		zc.indicatorTween = zc.indicator.gameObject.AddComponent<TweenAlpha>();
		zc.indicator.gameObject.SetActive(false);
		zc.sprites = new UISprite[GameConfig.factions.children.size];
		for (int i = 0; i < zc.sprites.Length; ++i) zc.sprites[i] = Ui.Add<UISprite>(zc.indicator.gameObject, "Faction " + i);
		zc.label = Ui.Label(zc.gameObject, "Label");

		// The contest (or embassy) button, faded in and out by its tween
		zc.contestButton = Ui.Button(zc.gameObject, "Contest");
		zc.contestLabel = Ui.Label(zc.contestButton.gameObject, "Label");
		zc.contestTween = zc.contestButton.gameObject.AddComponent<TweenAlpha>();
	}
}
