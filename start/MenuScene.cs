using UnityEngine;

/// <summary>
/// The "Menu" scene, the first one the game loads: the persistent game manager (GlobalManager,
/// GameConfig) and the UI root with the mod list, the main menu, the status bar and the version.
/// </summary>

static public class MenuScene
{
	/// <summary>
	/// Creates the scene's objects and links their fields.
	/// </summary>

	static public void Build ()
	{
		GameObject manager = new GameObject("Game Manager");
		manager.AddComponent<TNObject>();
		manager.AddComponent<GlobalManager>();
		manager.AddComponent<GameConfig>();

		GameObject root = new GameObject("UI Root");
		root.layer = 5;
		root.AddComponent<UIRoot>();
		root.AddComponent<UIEnlargeUI>();
		root.AddComponent<UICamera>();
		root.AddComponent<GraphicsQuality>();

		UIStatusBar status = Ui.Add<UIStatusBar>(root, "Status Bar");
		status.title = Ui.Label(status.gameObject, "Title");
		status.info = Ui.Label(status.gameObject, "Info");
		Ui.Add<UIVersion>(root, "Version");

		// The main menu
		UIPanel mainPanel = Ui.Panel(root, "Main Menu");
		GameObject main = mainPanel.gameObject;
		UIMainMenu menu = main.AddComponent<UIMainMenu>();
		menu.username = Ui.Input(main, "Username", "Username");
		menu.worldName = Ui.Input(main, "World", "World");
		menu.address = Ui.Input(main, "Address", "Address");
		menu.create = Ui.Button(main, "Create");
		menu.createLabel = menu.create.GetComponentInChildren<UILabel>();
		if (menu.createLabel == null) menu.createLabel = Ui.Label(menu.create.gameObject, "Label");
		menu.connect = Ui.Button(main, "Connect", "Connect");
		menu.servers = Ui.Button(main, "Servers", "Servers");
		menu.playerLabel = Ui.Label(main, "Player Status");
		menu.worldList = Ui.Popup(main, "World List");
		menu.playerList = Ui.Popup(main, "Player List");
		menu.serverList = Ui.Popup(main, "Server List");
		menu.openWorld = Ui.Toggle(main, "Open World", "Open World");
		menu.background = Ui.Add<UIWidget>(main, "Background").gameObject;
		Ui.Add<UIPlayerCount>(main, "Player Count");

		UIPanel servers = Ui.Panel(root, "Server Selection");
		Ui.Label(servers.gameObject, "Title", "Servers");
		menu.serverSelection = servers;

		// The mod list, shown first while the workshop downloads are checked
		UIModList mods = Ui.Add<UIModList>(root, "Mod List");
		UIPanel modPanel = Ui.Panel(mods.gameObject, "Mods");
		mods.modMenu = modPanel;
		mods.mainMenu = mainPanel;
		mods.grid = Ui.Add<UIGrid>(modPanel.gameObject, "Grid");
		mods.closeButton = Ui.Button(modPanel.gameObject, "Close", "Done");
		mods.rowPrefab = Resources.Load<GameObject>("Prefabs/Mod Row");
		mods.enableWhenDone = new GameObject[0];
	}

	/// <summary>
	/// Registers the prefabs the menu instantiates.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Mod Row", ModRow);
	}

	/// <summary>
	/// One row of the mod list: the mod's name, version and the toggle that enables it.
	/// </summary>

	static public GameObject ModRow ()
	{
		GameObject go = new GameObject("Mod Row");
		UIModItem item = go.AddComponent<UIModItem>();
		item.label = Ui.Label(go, "Name");
		item.info = Ui.Label(go, "Info");
		item.toggle = Ui.Toggle(go, "Enabled");
		item.steam = Ui.Add<UIWidget>(go, "Steam");
		return go;
	}
}
