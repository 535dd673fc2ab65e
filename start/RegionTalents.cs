using UnityEngine;
using TNet;

/// <summary>
/// The region's talents: the talent window the game window links (one talent per talent of the
/// configuration, named after it, and the three specialisation toggles), and the HUD's XP,
/// resource, name and stat labels.
/// </summary>

static public class RegionTalents
{
	/// <summary>
	/// Adds the talent window and the HUD's player labels under the region's UI root.
	/// </summary>

	static public void Build (GameObject root)
	{
		// The talent window, shown by the pad's button 9 through the game window's link
		UIPanel panel = Ui.Panel(root, "Talents");
		UITalentWindow win = panel.gameObject.AddComponent<UITalentWindow>();
		win.label = Ui.Label(panel.gameObject, "Points");
		win.respecButton = Ui.Button(panel.gameObject, "Respec");
		win.respecLabel = Ui.Label(win.respecButton.gameObject, "Label");
		root.GetComponentInChildren<UIGameWindow>(true).talentWindow = panel;

		DataNode talents = GameConfig.data.GetChild("Talents", true);

		for (int i = 0; i < talents.children.size; ++i)
		{
			UITalent t = Ui.Add<UITalent>(panel.gameObject, talents.children[i].name);
			t.gameObject.AddComponent<BoxCollider>();
			t.icon = Ui.Add<UISprite>(t.gameObject, "Icon");
			t.number = Ui.Label(t.gameObject, "Number");
			t.border = Ui.Add<UIWidget>(t.gameObject, "Border");
			t.background = Ui.Add<UIWidget>(t.gameObject, "Background");
			t.activeIndicator = Ui.Add<UIWidget>(t.gameObject, "Active");
		}

		string[] specs = { GameTools.specDefense, GameTools.specOffense, GameTools.specSupport };

		for (int i = 0; i < specs.Length; ++i)
		{
			UIToggle tog = Ui.Toggle(panel.gameObject, specs[i], specs[i], 3);
			UISpecializationToggle spec = tog.gameObject.AddComponent<UISpecializationToggle>();
			spec.specID = i;
			spec.toggle = tog;
		}

		// The HUD's XP, resources, name and stats (each linked before it wakes)
		GameObject hud = root.transform.Find("HUD").gameObject;
		UILabel xp = Ui.Label(hud, "XP");
		xp.gameObject.SetActive(false);
		xp.gameObject.AddComponent<UIPlayerXP>().slider = Ui.Slider(xp.gameObject, "Slider");
		xp.gameObject.SetActive(true);

		foreach (string res in new string[] { "gold", "wood", "stone", "powder" })
		{
			UILabel lbl = Ui.Label(hud, res);
			lbl.gameObject.SetActive(false);
			lbl.gameObject.AddComponent<UIPlayerResource>().resourceName = res;
			lbl.gameObject.SetActive(true);
		}
		Ui.Label(hud, "Name").gameObject.AddComponent<UIPlayerName>();

		UIPanel stats = Ui.Add<UIPanel>(hud, "Stats", false);
		UIPlayerStats ps = stats.gameObject.AddComponent<UIPlayerStats>();
		ps.statName = Ui.Label(stats.gameObject, "Names");
		ps.fullStat = Ui.Label(stats.gameObject, "Values");
		ps.baseStat = Ui.Label(stats.gameObject, "Base");
		ps.bonusStat = Ui.Label(stats.gameObject, "Bonus");
		stats.gameObject.SetActive(true);
	}
}
