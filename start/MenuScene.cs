using UnityEngine;

/// <summary>
/// The "Menu" scene, the first one the game loads: the persistent game manager (GlobalManager,
/// GameConfig, GameChat) and the UI root with the mod list, the main menu, the status bar and the version.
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
		manager.AddComponent<GameChat>();

		GameObject root = Ui.Root();
		root.AddComponent<UIEnlargeUI>();
		root.AddComponent<GraphicsQuality>();

		// The info label sits on the bar itself: a click on the bar reaches the label's links.
		UIStatusBar status = Ui.Add<UIStatusBar>(root, "Status Bar");
		status.gameObject.AddComponent<BoxCollider>();
		status.title = Ui.Label(status.gameObject, "Title");
		status.info = status.gameObject.AddComponent<UILabel>();
		Ui.Add<UIVersion>(root, "Version");
		Ui.Dialog(root);

		// The main menu
		UIPanel mainPanel = Ui.Panel(root, "Main Menu");
		GameObject main = mainPanel.gameObject;
		UIMainMenu menu = main.AddComponent<UIMainMenu>();
		menu.username = Ui.Input(main, "Username", "Username");
		menu.worldName = Ui.Input(main, "World", "World");
		menu.address = Ui.Input(main, "Address", "Address");
		// The inputs refresh the menu as they change: "Create"/"Continue", the player status and
		// the lists' "Delete" entries follow what is typed.
		EventDelegate.Add(menu.username.onChange, menu.UpdateState);
		EventDelegate.Add(menu.worldName.onChange, menu.UpdateState);
		menu.create = Ui.Button(main, "Create");
		menu.createLabel = menu.create.GetComponentInChildren<UILabel>();
		if (menu.createLabel == null) menu.createLabel = Ui.Label(menu.create.gameObject, "Label");
		menu.connect = Ui.Button(main, "Connect", "Connect");
		menu.servers = Ui.Button(main, "Servers", "Servers");
		menu.playerLabel = Ui.Label(main, "Player Status");
		menu.worldList = Popup(main, "World List", "Worlds");
		menu.playerList = Popup(main, "Player List", "Players");
		menu.serverList = Popup(main, "Server List", "Servers");
		menu.openWorld = Ui.Toggle(main, "Open World", "Open World");
		menu.background = Ui.Add<UIWidget>(main, "Background").gameObject;
		Ui.Add<UIPlayerCount>(main, "Player Count");

		UIPanel servers = Ui.Panel(root, "Server Selection");
		Ui.Label(servers.gameObject, "Title", "Servers");
		menu.serverSelection = servers;

		// The mod list: its rows (one a mod, found or downloaded) stay listed in the menu; its
		// panel with the Done button is shown first while the workshop downloads are checked
		UIModList mods = Ui.Add<UIModList>(root, "Mod List");
		UIPanel modPanel = Ui.Panel(root, "Mods");
		mods.modMenu = modPanel;
		mods.mainMenu = mainPanel;
		mods.grid = mods.GetComponent<UIGrid>();
		mods.closeButton = Ui.Button(modPanel.gameObject, "Close", "Done");
		mods.rowPrefab = mods.prefab = Resources.Load<GameObject>("Prefabs/Mod Row");
		mods.enableWhenDone = new GameObject[0];
	}

	/// <summary>
	/// A drop-down list with a label that shows its items while it is closed.
	/// </summary>

	static UIPopupList Popup (GameObject parent, string name, string caption)
	{
		UIPopupList list = Ui.Popup(parent, name);
		PopupItems items = Ui.Add<PopupItems>(list.gameObject, "Items");
		items.list = list;
		items.caption = caption;
		return list;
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
		item.toggle.activeSprite = Ui.Label(item.toggle.gameObject, "Label", "Enabled");
		item.steam = Ui.Add<UIWidget>(go, "Steam");
		return go;
	}
}

/// <summary>
/// Shows a drop-down list's items on a label ("Worlds: Delete, Sea"), as the console has no
/// closed-list art; the game fills the items in UIMainMenu.UpdateState.
/// </summary>

public class PopupItems : MonoBehaviour
{
	public UIPopupList list;
	public string caption;

	UILabel mLabel;

	void Awake () { mLabel = gameObject.AddComponent<UILabel>(); }

	void LateUpdate () { mLabel.text = caption + ": " + string.Join(", ", list.items); }
}
