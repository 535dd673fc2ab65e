using UnityEngine;

/// <summary>
/// The region's options, bindings, tips and housekeeping pieces: the options panel, the game
/// menu, the pad's navigation and bindings, the skill bar, the tip and the links; the sun with its
/// day cycle, the clouds and the music (no art: blank placeholders where the game names a clip or
/// a material).
/// </summary>

static public class RegionOptions
{
	/// <summary>
	/// The pad's navigation of a level's UI: one UIControllerNavigation on its root, and the
	/// script that leaves the pad's skill-bar axis on while no window is open.
	/// </summary>

	static public void Navigation (GameObject root)
	{
		root.AddComponent<UIControllerNavigation>();
		root.AddComponent<UIEnableCtrl>().menuButtons = new GameObject[0];
	}

	/// <summary>
	/// Adds the region's pieces under its UI root: the options beside the camera option, the game
	/// menu (it pauses a solo game while shown), the skill bar, the tip and the links.
	/// </summary>

	static public void Build (GameObject root)
	{
		Navigation(root);
		UIEnlargeUI enlarge = root.AddComponent<UIEnlargeUI>();
		GameObject options = root.transform.Find("Options").gameObject;

		Ui.Popup(options, "Graphics").gameObject.AddComponent<UIGraphicsSelection>();
		Ui.Slider(options, "Music").gameObject.AddComponent<UIMusicVolume>();
		SavedToggle(options, "Enlarge UI").onChange.Add(new EventDelegate(enlarge, "UpdateMaxSize"));
		UIToggle shadows = SavedToggle(options, "Shadows");
		shadows.onChange.Add(new EventDelegate(Object.FindObjectOfType<GameSun>(), "UpdateShadows"));
		shadows.gameObject.AddComponent<UIControllerBinding>().keyCode = KeyCode.JoystickButton6;

		// MouseControl links its toggle as it wakes
		UIToggle mouse = Ui.Toggle(options, "Mouse Control", "Mouse Control");
		mouse.gameObject.SetActive(false);
		mouse.gameObject.AddComponent<MouseControl>().toggle = mouse;
		mouse.gameObject.SetActive(true);

		Ui.Label(options, "Framerate").gameObject.AddComponent<UIFramerate>();
		Ui.Popup(options, "Resolution").gameObject.AddComponent<UIResolutionSelection>();
		Ui.Button(options, "Apply", "Apply").gameObject.AddComponent<UICloseOptions>();
		Ui.Button(options, "Revert", "Revert").gameObject.AddComponent<UICloseOptions>().cancel = true;

		UIScreenshotTools shots = root.AddComponent<UIScreenshotTools>();
		shots.hide = new GameObject[] { root.transform.Find("HUD").gameObject, options };

		// The game menu, a window the pad's menu button shows
		UIPanel menu = Ui.Panel(root, "Menu");
		menu.gameObject.AddComponent<PauseWhenEnabled>();
		Ui.Label(menu.gameObject, "Title", "Menu");
		UIGameWindow gw = root.GetComponentInChildren<UIGameWindow>(true);
		gw.menu = menu;
		gw.inventory = Ui.Add<UIWidget>(root, "Inventory").gameObject;

		// The skill bar, its icons made from the player's ship's skills
		UISkillBar bar = Ui.Child(root, "Skill Bar", false).AddComponent<UISkillBar>();
		bar.grid = Ui.Add<UIGrid>(bar.gameObject, "Grid");
		bar.iconPrefab = Resources.Load<GameObject>("Prefabs/Skill Icon");
		bar.gameObject.SetActive(true);

		// The tip (hidden until shown) and the links
		UIProTip tip = Ui.Child(root, "Pro Tip", false).AddComponent<UIProTip>();
		tip.label = Ui.Label(tip.gameObject, "Text");
		tip.sprite = Ui.Add<UISprite>(tip.gameObject, "Icon");
		tip.closeButton = Ui.Button(tip.label.gameObject, "Close", "Close");
		tip.gameObject.SetActive(true);
		Ui.Popup(root, "Useful Links").gameObject.AddComponent<UIUsefulLinks>();
		Ui.Button(root, "Patch Notes", "Patch Notes").gameObject.AddComponent<UIOpenURL>().url = "https://patchnotes.example/notes";
	}

	/// <summary>
	/// A toggle whose state the UI library keeps in PlayerPrefs under its name.
	/// </summary>

	static UIToggle SavedToggle (GameObject parent, string name)
	{
		UIToggle tog = Ui.Toggle(parent, name, name);
		tog.gameObject.AddComponent<UISavedOption>().keyName = name;
		return tog;
	}

	/// <summary>
	/// One icon of the skill bar: the skill's picture, cooldown, name, selection and key.
	/// </summary>

	static public GameObject SkillIcon ()
	{
		GameObject go = new GameObject("Skill Icon");
		go.layer = 5;
		go.AddComponent<BoxCollider>();
		UISkillIcon icon = go.AddComponent<UISkillIcon>();
		icon.icon = Ui.Add<UISprite>(go, "Icon");
		icon.cooldown = Ui.Add<UISprite>(go, "Cooldown");
		icon.label = Ui.Label(go, "Name");
		icon.selection = Ui.Add<UISprite>(go, "Selection");
		icon.binding = go.AddComponent<UIGameKeyBinding>();
		icon.binding.label = Ui.Label(go, "Key");
		return go;
	}
	/// <summary>
	/// The sun (its light and the day's clip, sampled by GameSun), a cloud and the level's music.
	/// Built after the main camera, which the cloud follows.
	/// </summary>

	static public void Environment ()
	{
		GameObject sun = new GameObject("Sun");
		sun.AddComponent<TNObject>();
		sun.AddComponent<Light>().type = LightType.Directional;
		sun.AddComponent<Animation>().AddClip(Resources.Load<AnimationClip>("Sun/Day"), "Day");
		sun.AddComponent<GameSun>();

		// The cloud wakes with its layers linked
		GameObject cloud = new GameObject("Cloud");
		cloud.SetActive(false);
		GameCloud gc = cloud.AddComponent<GameCloud>();
		gc.upper = Layer(cloud, "Upper", 10f);
		gc.lower = Layer(cloud, "Lower", 0f);
		cloud.SetActive(true);

		GameMusic music = new GameObject("Music").AddComponent<GameMusic>();
		music.normal = new AudioClip[] { Resources.Load<AudioClip>("Music/Normal 1"), Resources.Load<AudioClip>("Music/Normal 2") };
		music.combat = new AudioClip[] { Resources.Load<AudioClip>("Music/Combat 1") };
	}

	/// <summary>
	/// One layer of a cloud (the cloud or its shadow) with its renderer and material.
	/// </summary>

	static Transform Layer (GameObject cloud, string name, float height)
	{
		GameObject go = Ui.Child(cloud, name);
		go.layer = 0;
		go.transform.localPosition = new Vector3(0f, height, 0f);
		go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Clouds/" + name);
		return go.transform;
	}
}
