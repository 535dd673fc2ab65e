using UnityEngine;

/// <summary>
/// The scene of the world channel's level, "2. WorldGen": the world (GameWorld with its TNObject),
/// and the UI root with the world options (shown first), the world map with its edit and play
/// buttons and the faction flag, the faction editor, the shared popup list and the status bar.
/// The map's zone buttons ("x y") are made by UIWorldMap itself.
/// </summary>

static public class WorldGenScene
{
	/// <summary>
	/// Creates the scene's objects and links their fields.
	/// </summary>

	static public void Build ()
	{
		GameObject world = new GameObject("Game World");
		world.AddComponent<TNObject>();
		world.AddComponent<GameWorld>();

		GameObject root = Ui.Root();
		Ui.StatusBar(root);
		Ui.Dialog(root);
		RegionOptions.Navigation(root);

		UIGameWindow hub = Ui.Add<UIGameWindow>(root, "Game Window");
		hub.popup = Ui.Popup(hub.gameObject, "Popup");

		UIPanel options = WorldOptions(root);
		UIPanel map = WorldMap(root);
		UIPanel factions = EditFactions(root);
		options.GetComponent<UIWorldOptions>().nextWindow = map;

		// The factions button opens the editor; its done button returns to the options
		UIButton factionsButton = options.GetComponent<UIWorldOptions>().factionsButton;
		UIEventListener.Get(factionsButton.gameObject).onClick = delegate(GameObject go) { if (factionsButton.isEnabled) UIWindow.Show(factions); };
		GameObject doneButton = factions.GetComponent<UIEditFactions>().doneButton.gameObject;
		UIEventListener.Get(doneButton).onClick = delegate(GameObject go) { UIWindow.GoBack(false); };

		// The world options are the first window of the world channel
		UIWindow.Close();
		UIWindow.Show(options);
	}

	/// <summary>
	/// The host's world options: toggles, sliders with their value labels, accept and factions.
	/// </summary>

	static UIPanel WorldOptions (GameObject root)
	{
		UIPanel panel = Ui.Panel(root, "World Options");
		GameObject go = panel.gameObject;
		UIWorldOptions opt = go.AddComponent<UIWorldOptions>();
		opt.allowPlayerShips = OptionToggle(go, "Player Ships");
		opt.capPlayerStats = OptionToggle(go, "Cap Stats");
		opt.pvp = OptionToggle(go, "PvP");
		opt.challengeSlider = Ui.Slider(go, "Challenge");
		opt.challengeLabel = Ui.Label(go, "Challenge Value");
		opt.damageSlider = Ui.Slider(go, "Damage");
		opt.damageLabel = Ui.Label(go, "Damage Value");
		opt.piratesSlider = Ui.Slider(go, "Pirates");
		opt.pirateLabel = Ui.Label(go, "Pirates Value");
		opt.waitingLabel = Ui.Label(go, "Waiting", Localization.Get("Waiting"));
		opt.acceptButton = Ui.Button(go, "Accept", Localization.Get("Accept"));
		opt.factionsButton = Ui.Button(go, "Factions", Localization.Get("Factions"));
		return panel;
	}

	/// <summary>
	/// A world option's check box: its button is what gets disabled when it may not be changed.
	/// </summary>

	static UIToggle OptionToggle (GameObject parent, string name)
	{
		UIToggle tog = Ui.Toggle(parent, name, name);
		tog.gameObject.AddComponent<UIButton>();
		return tog;
	}

	/// <summary>
	/// The world map: seed, size, randomize, the map widget, the region and faction texts, the
	/// edit button, the faction flag and the play button.
	/// </summary>

	static UIPanel WorldMap (GameObject root)
	{
		UIPanel panel = Ui.Panel(root, "World Map");
		GameObject go = panel.gameObject;

		UIWidget area = Ui.Add<UIWidget>(go, "Map");
		area.width = 512;
		area.height = 512;
		UIWorldMap map = area.gameObject.AddComponent<UIWorldMap>();
		map.worldInfo = Ui.Label(go, "World Info");
		map.regionTitle = Ui.Label(go, "Region Title");
		map.regionInfo = Ui.Label(go, "Region Info");
		map.factionTitle = Ui.Label(go, "Faction Title");
		map.factionInfo = Ui.Label(go, "Faction Info");
		map.selectionPrefab = Resources.Load<GameObject>("Prefabs/Map Selection");

		// A new seed or size generates the map
		map.randomInput = Ui.Input(go, "Seed");
		map.randomInput.value = "0";
		EventDelegate.Add(map.randomInput.onChange, map.SetSeedToInput);
		map.worldSize = Ui.Popup(go, "Size");
		for (int i = 6; i <= 15; i += 3) map.worldSize.AddItem(i + "x" + i);
		map.worldSize.value = "9x9";
		EventDelegate.Add(map.worldSize.onChange, map.SetSeedToInput);
		map.randomButton = Ui.Button(go, "Randomize", Localization.Get("Randomize")).gameObject;

		UIButton edit = Ui.Button(go, "Edit", "Edit");
		edit.gameObject.AddComponent<UIEditWorldMap>().label = edit.transform.FindChild("Label").GetComponent<UILabel>();

		UIButton flag = Ui.Button(go, "Flag", Localization.Get("Faction"));
		flag.gameObject.AddComponent<UIFactionSelection>().icon = Ui.Add<UISprite>(flag.gameObject, "Icon");

		UIButton play = Ui.Button(go, "Play", Localization.Get("Play"));
		play.gameObject.AddComponent<UIPlayButton>();
		map.acceptButton = play.gameObject;
		return panel;
	}

	/// <summary>
	/// The admin's faction editor.
	/// </summary>

	static UIPanel EditFactions (GameObject root)
	{
		UIPanel panel = Ui.Panel(root, "Edit Factions");
		GameObject go = panel.gameObject;
		UIEditFactions ed = go.AddComponent<UIEditFactions>();
		ed.title = Ui.Label(go, "Title");
		ed.nameLabel = Ui.Label(go, "Faction Name");
		ed.nameField = Ui.Input(go, "Name");
		ed.infoField = Ui.Input(go, "Info");
		ed.affinity = Ui.Popup(go, "Affinity");
		foreach (string s in new string[] { "None", "Combat", "Trading", "Exploration", "Questing" }) ed.affinity.AddItem(s);
		ed.volley = Ui.Popup(go, "Volley");
		foreach (string s in new string[] { "SkillNormalVolley", "SkillAimedVolley", "SkillRecklessVolley" }) ed.volley.AddItem(s);
		ed.requireTP = Ui.Input(go, "TP");
		ed.requireRep = Ui.Input(go, "Rep");

		ed.mainColor = ColorButton(go, "Color");
		ed.nameColor0 = ColorButton(go, "Name Color 0");
		ed.nameColor1 = ColorButton(go, "Name Color 1");
		ed.nameColor2 = ColorButton(go, "Name Color 2");
		ed.sailColor0 = ColorButton(go, "Sail Color 0");
		ed.sailColor1 = ColorButton(go, "Sail Color 1");
		ed.pennantColor0 = ColorButton(go, "Pennant Color 0");
		ed.pennantColor1 = ColorButton(go, "Pennant Color 1");
		ed.hullColor0 = ColorButton(go, "Hull Color 0");
		ed.hullColor1 = ColorButton(go, "Hull Color 1");
		ed.colorPicker = Ui.Add<UIColorPicker>(go, "Color Picker");

		ed.prevSymbol = Ui.Button(go, "Prev Symbol", "<");
		ed.nextSymbol = Ui.Button(go, "Next Symbol", ">");
		ed.symbolTex = Ui.Add<UITexture>(go, "Symbol");

		ed.hullSlider = StatSlider(go, "Hull");
		ed.sailSlider = StatSlider(go, "Sails");
		ed.speedSlider = StatSlider(go, "Speed");
		ed.mobilitySlider = StatSlider(go, "Mobility");
		ed.damageSlider = StatSlider(go, "Damage");
		ed.accuracySlider = StatSlider(go, "Accuracy");
		ed.diplomacySlider = StatSlider(go, "Diplomacy");
		ed.xpGainRate = Ui.Label(go, "XP Gain");
		ed.restrainToggle = Ui.Toggle(go, "Cap Anywhere", Localization.Get("Cap Anywhere"));

		// The ship preview's renderers
		GameObject preview = Ui.Child(go, "Preview");
		ed.sailRenderer = Ui.Add<MeshRenderer>(preview, "Sail");
		ed.pennantRenderer = Ui.Add<MeshRenderer>(preview, "Pennant");
		ed.hullRenderer = Ui.Add<MeshRenderer>(preview, "Hull");

		ed.prevButton = Ui.Button(go, "Prev", "<<");
		ed.nextButton = Ui.Button(go, "Next", ">>");
		ed.doneButton = Ui.Button(go, "Done", Localization.Get("Done"));
		return panel;
	}

	/// <summary>
	/// A faction multiplier's slider with its "80%".."120%" value label.
	/// </summary>

	static UISlider StatSlider (GameObject parent, string name)
	{
		UISlider sl = Ui.Slider(parent, name);
		UIStatSliderLabel lbl = Ui.Label(sl.gameObject, "Value").gameObject.AddComponent<UIStatSliderLabel>();
		EventDelegate.Add(sl.onChange, lbl.OnChange);
		return sl;
	}

	/// <summary>
	/// A colour swatch button: its "BG" sprite holds the colour.
	/// </summary>

	static UIButton ColorButton (GameObject parent, string name)
	{
		UIButton btn = Ui.Button(parent, name);
		Ui.Add<UISprite>(btn.gameObject, "BG");
		return btn;
	}

	/// <summary>
	/// Registers the prefabs this scene instantiates.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Map Selection", MapSelection);
	}

	/// <summary>
	/// The marker over the chosen region of the world map, tinted with the faction's colour.
	/// </summary>

	static public GameObject MapSelection ()
	{
		GameObject go = new GameObject("Map Selection");
		go.layer = 5;
		go.AddComponent<UISprite>();
		return go;
	}
}
