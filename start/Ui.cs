using UnityEngine;

/// <summary>
/// Builds the UI objects the scenes hold: the widgets with the components and colliders the
/// game reads, no art.
/// </summary>

static public class Ui
{
	/// <summary>
	/// A level's UI root, with the camera that delivers the input to its widgets.
	/// </summary>

	static public GameObject Root ()
	{
		GameObject root = new GameObject("UI Root");
		root.layer = 5;
		root.AddComponent<UIRoot>();
		root.AddComponent<UICamera>();
		return root;
	}

	/// <summary>
	/// The status bar of an in-game level: a title and an info label.
	/// </summary>

	static public UIStatusBar StatusBar (GameObject root)
	{
		UIStatusBar status = Add<UIStatusBar>(root, "Status Bar");
		status.title = Label(status.gameObject, "Title");
		status.info = Label(status.gameObject, "Info");
		return status;
	}

	/// <summary>
	/// The dialog window (hidden until a dialog is shown): title, text, rewards, item, yes and no.
	/// </summary>

	static public UIDialogWindow Dialog (GameObject root)
	{
		UIDialogWindow dlg = Add<UIDialogWindow>(root, "Dialog");
		dlg.panel = Panel(dlg.gameObject, "Panel");
		GameObject go = dlg.panel.gameObject;
		dlg.title = Label(go, "Title");
		dlg.text = Label(go, "Text");
		dlg.rewards = Label(go, "Rewards");
		dlg.item = Label(go, "Item");
		dlg.yesButton = Button(go, "Yes", "Yes");
		dlg.noButton = Button(go, "No", "OK");
		return dlg;
	}

	/// <summary>
	/// A plain child object.
	/// </summary>

	static public GameObject Child (GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.layer = (parent != null) ? parent.layer : 5;
		if (!active) go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A child object with the specified component.
	/// </summary>

	static public T Add<T> (GameObject parent, string name, bool active = true) where T : Component
	{
		return Child(parent, name, active).AddComponent<T>();
	}

	/// <summary>
	/// A window: a panel that the window stack shows and hides.
	/// </summary>

	static public UIPanel Panel (GameObject parent, string name, bool active = false)
	{
		return Add<UIPanel>(parent, name, active);
	}

	/// <summary>
	/// A label showing the specified text.
	/// </summary>

	static public UILabel Label (GameObject parent, string name, string text = "")
	{
		UILabel lbl = Add<UILabel>(parent, name);
		lbl.text = text;
		return lbl;
	}

	/// <summary>
	/// A clickable button with a caption label.
	/// </summary>

	static public UIButton Button (GameObject parent, string name, string caption = null)
	{
		UIButton btn = Add<UIButton>(parent, name);
		btn.gameObject.AddComponent<BoxCollider>();
		if (caption != null) Label(btn.gameObject, "Label", caption);
		return btn;
	}

	/// <summary>
	/// A text field, optionally saved in the player's preferences.
	/// </summary>

	static public UIInput Input (GameObject parent, string name, string savedAs = null)
	{
		UIInput input = Add<UIInput>(parent, name);
		input.gameObject.AddComponent<BoxCollider>();
		input.label = Label(input.gameObject, "Label");
		input.savedAs = savedAs;
		return input;
	}

	/// <summary>
	/// A toggle (check box, or a radio button when a group is given).
	/// </summary>

	static public UIToggle Toggle (GameObject parent, string name, string caption = null, int group = 0)
	{
		UIToggle tog = Add<UIToggle>(parent, name);
		tog.gameObject.AddComponent<BoxCollider>();
		tog.group = group;
		if (caption != null) Label(tog.gameObject, "Label", caption);
		return tog;
	}

	/// <summary>
	/// A slider.
	/// </summary>

	static public UISlider Slider (GameObject parent, string name)
	{
		UISlider sl = Add<UISlider>(parent, name);
		sl.gameObject.AddComponent<BoxCollider>();
		return sl;
	}

	/// <summary>
	/// A drop-down list.
	/// </summary>

	static public UIPopupList Popup (GameObject parent, string name)
	{
		UIPopupList list = Add<UIPopupList>(parent, name);
		list.gameObject.AddComponent<BoxCollider>();
		return list;
	}
}
