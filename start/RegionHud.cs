using UnityEngine;

/// <summary>
/// The region's shared UI pieces: the summary screen shown when the region's records end, the
/// game window hub with the popup list every context menu uses, the root the clickable overlays
/// are placed under, and the prefabs these instantiate (the summary's row, the clickable overlay).
/// </summary>

static public class RegionHud
{
	/// <summary>
	/// Creates the pieces under the region's UI root.
	/// </summary>

	static public void Build (GameObject root)
	{
		// The summary screen: its object stays active so that its Awake sets the instance
		UISummaryScreen summary = Ui.Add<UISummaryScreen>(root, "Summary Screen");
		summary.panel = Ui.Panel(summary.gameObject, "Panel");
		summary.container = Ui.Add<UIWidget>(summary.panel.gameObject, "Container");
		summary.container.height = 60;
		summary.grid = Ui.Add<UIGrid>(summary.container.gameObject, "Grid");
		summary.grid.arrangement = UIGrid.Arrangement.Vertical;
		summary.grid.cellHeight = 30f;
		summary.row = Resources.Load<GameObject>("Prefabs/Summary Row");

		// The hub of the in-game windows and its popup list; the scene's objects wake once it is
		// built, so the hub is made the instance now for the builders that link windows to it
		UIGameWindow gw = Ui.Add<UIGameWindow>(root, "Game Window");
		gw.popup = Ui.Popup(gw.gameObject, "Popup");
		UIGameWindow.instance = gw;

		// Overlays over the world's objects go here
		Ui.Add<UIHudRoot>(root, "HUD Root");
	}

	/// <summary>
	/// Registers the prefabs of these pieces.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Summary Row", SummaryRow);
		Engine.RegisterPrefab("Prefabs/Clickable UI Target", ClickableTarget);
		Engine.RegisterPrefab("UI/Game Atlas", delegate() { return Ui.Add<UIAtlas>(null, "Game Atlas").gameObject; });
	}

	/// <summary>
	/// One player's row of the summary: name, damage, repair, captures, defences, kills, deaths
	/// and reputation.
	/// </summary>

	static GameObject SummaryRow ()
	{
		GameObject go = new GameObject("Summary Row");
		go.layer = 5;
		UISummaryRow row = go.AddComponent<UISummaryRow>();
		row.lblName = Ui.Label(go, "Name");
		row.lblDamage = Ui.Label(go, "Damage");
		row.lblRepair = Ui.Label(go, "Repair");
		row.lblCapture = Ui.Label(go, "Capture");
		row.lblDefend = Ui.Label(go, "Defend");
		row.lblKills = Ui.Label(go, "Kills");
		row.lblDeaths = Ui.Label(go, "Deaths");
		row.lblRep = Ui.Label(go, "Reputation");
		return go;
	}

	/// <summary>
	/// The clickable overlay: its icon from the game's atlas, the two halves of the progress ring
	/// and the collider that receives the clicks.
	/// </summary>

	static GameObject ClickableTarget ()
	{
		GameObject go = new GameObject("Clickable UI Target");
		go.layer = 5;
		UIClickableTarget trg = go.AddComponent<UIClickableTarget>();
		trg.icon = Ui.Add<UISprite>(go, "Icon");
		trg.icon.atlas = Resources.Load<UIAtlas>("UI/Game Atlas");
		trg.filled0 = Ui.Add<UISprite>(go, "Filled 0");
		trg.filled1 = Ui.Add<UISprite>(go, "Filled 1");
		Ui.Child(go, "Collider").AddComponent<BoxCollider>();
		return go;
	}
}
