// Stand-in for NGUI's interactive controls (library absent): buttons, toggles (and their saved option), sliders, inputs, pop-up lists, colour picker, key bindings; they keep their value and run their EventDelegate lists.

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colours a button by state (state kept only).
/// </summary>

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	/// <summary>
	/// Object whose widget is tinted, and the tints for hover and press.
	/// </summary>

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);

	[System.NonSerialized] protected State mState = State.Normal;

	/// <summary>
	/// Change the visual state.
	/// </summary>

	public virtual void SetState (State state, bool instant) { mState = state; }
}

/// <summary>
/// A clickable button: runs its onClick list with UIButton.current set.
/// </summary>

public class UIButton : UIButtonColor
{
	/// <summary>
	/// The button whose onClick list is running.
	/// </summary>

	static public UIButton current;

	/// <summary>
	/// Whether to highlight the button when something is dragged over it.
	/// </summary>

	public bool dragHighlight = false;

	/// <summary>
	/// Delegates run on click.
	/// </summary>

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>
	/// Whether the button reacts: enabled and its collider (if any) enabled.
	/// </summary>

	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();

			if (col != null)
			{
				col.enabled = value;
				SetState(value ? State.Normal : State.Disabled, false);
			}
			else enabled = value;
		}
	}

	void OnClick ()
	{
		if (current != null || !isEnabled || UICamera.currentTouchID == -2) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

/// <summary>
/// A check box or tab. Toggles sharing a non-zero group keep exactly one on (unless optionCanBeNone).
/// </summary>

public class UIToggle : MonoBehaviour
{
	static List<UIToggle> mList = new List<UIToggle>();

	/// <summary>
	/// The toggle whose onChange list is running.
	/// </summary>

	static public UIToggle current;

	/// <summary>
	/// Group of toggles of which only one is on; 0 for none.
	/// </summary>

	public int group = 0;

	/// <summary>
	/// State the toggle starts in.
	/// </summary>

	public bool startsActive = false;

	/// <summary>
	/// Whether a group may have every toggle off.
	/// </summary>

	public bool optionCanBeNone = false;

	/// <summary>
	/// Delegates run when the state changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public delegate bool Validate (bool choice);

	/// <summary>
	/// If set, a state change happens only when it approves it.
	/// </summary>

	public Validate validator;

	/// <summary>
	/// Widget shown while the toggle is on (the check mark): its alpha follows the state.
	/// </summary>

	public UIWidget activeSprite;

	[System.NonSerialized] bool mIsActive = false;
	[System.NonSerialized] bool mStarted = false;

	/// <summary>
	/// Current state. Before Start it is the starting state. In a group, the one toggle on cannot be turned off.
	/// </summary>

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	void Start ()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive);
	}

	void OnClick ()
	{
		if (enabled && UICamera.currentTouchID != -2) value = !value;
	}

	void Set (bool state)
	{
		if (validator != null && !validator(state)) return;
		if (mIsActive == state) return;

		if (state && group != 0)
		{
			for (int i = mList.Count - 1; i >= 0; --i)
			{
				if (i >= mList.Count) continue;
				UIToggle t = mList[i];
				if (t != null && t != this && t.group == group && t.mStarted) t.Set(false);
			}
		}

		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		UIToggle prev = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = prev;
	}
}

/// <summary>
/// Keeps the state of the toggle on its object in PlayerPrefs under keyName (1 on, 0 off): loaded
/// when enabled, saved as it changes.
/// </summary>

public class UISavedOption : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key of the state.
	/// </summary>

	public string keyName;

	UIToggle mToggle;

	void OnEnable ()
	{
		mToggle = GetComponent<UIToggle>();
		mToggle.value = PlayerPrefs.GetInt(keyName, mToggle.value ? 1 : 0) == 1;
		EventDelegate.Add(mToggle.onChange, SaveState);
	}

	void OnDisable () { EventDelegate.Remove(mToggle.onChange, SaveState); }

	void SaveState () { PlayerPrefs.SetInt(keyName, mToggle.value ? 1 : 0); }
}

/// <summary>
/// A progress bar: value 0 to 1 (snapped to numberOfSteps if more than 1); onChange runs when it changes.
/// </summary>

public class UIProgressBar : MonoBehaviour
{
	/// <summary>
	/// The bar whose onChange list is running.
	/// </summary>

	static public UIProgressBar current;

	/// <summary>
	/// Delegates run when the value changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// Number of discrete steps; 0 or 1 for a continuous bar.
	/// </summary>

	public int numberOfSteps = 0;

	[SerializeField] protected float mValue = 1f;

	/// <summary>
	/// Current value, 0 to 1.
	/// </summary>

	public float value
	{
		get { return (numberOfSteps > 1) ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (before == this.value) return;
			UIProgressBar prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}
}

/// <summary>
/// A draggable slider: a progress bar the player sets.
/// </summary>

public class UISlider : UIProgressBar { }

/// <summary>
/// A text field. Its value may be kept in PlayerPrefs under savedAs; Enter submits it.
/// </summary>

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// The input whose onSubmit or onChange list is running.
	/// </summary>

	static public UIInput current;

	/// <summary>
	/// Label showing the value (or the default text while empty).
	/// </summary>

	public UILabel label;

	/// <summary>
	/// PlayerPrefs key the value is loaded from and saved to; empty for none.
	/// </summary>

	public string savedAs;

	/// <summary>
	/// Longest value allowed; 0 for no limit.
	/// </summary>

	public int characterLimit = 0;

	/// <summary>
	/// Whether selecting the field selects its text.
	/// </summary>

	public bool selectAllTextOnFocus = true;

	/// <summary>
	/// Delegates run on submit and on change.
	/// </summary>

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	[SerializeField] protected string mDefaultText = "";
	[System.NonSerialized] bool mLoaded = false;

	/// <summary>
	/// Text shown while the value is empty.
	/// </summary>

	public string defaultText { get { return mDefaultText; } set { mDefaultText = value; UpdateLabel(); } }

	/// <summary>
	/// Current text. Changing it runs onChange.
	/// </summary>

	public string value
	{
		get { Load(); return mValue; }
		set
		{
			Load();
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			UIInput prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}

	/// <summary>
	/// Whether the field has the keyboard focus (is UICamera.selectedObject).
	/// </summary>

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (isSelected) UICamera.selectedObject = null;
		}
	}

	/// <summary>
	/// Store the value in PlayerPrefs under savedAs; an empty value removes the key.
	/// </summary>

	public void SaveValue ()
	{
		if (string.IsNullOrEmpty(savedAs)) return;
		if (string.IsNullOrEmpty(value)) PlayerPrefs.DeleteKey(savedAs);
		else PlayerPrefs.SetString(savedAs, value);
	}

	/// <summary>
	/// Run onSubmit with UIInput.current set.
	/// </summary>

	public void Submit ()
	{
		if (!NGUITools.GetActive(this)) return;
		UIInput prev = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = prev;
	}

	void Start () { Load(); UpdateLabel(); }

	void OnKey (KeyCode key)
	{
		if (key == KeyCode.Return || key == KeyCode.KeypadEnter) Submit();
	}

	void OnSubmit () { Submit(); }

	void Load ()
	{
		if (mLoaded) return;
		mLoaded = true;
		if (!string.IsNullOrEmpty(savedAs) && PlayerPrefs.HasKey(savedAs)) mValue = PlayerPrefs.GetString(savedAs);
	}

	void UpdateLabel ()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}
}

/// <summary>
/// A drop-down list. Show() opens it as child labels named after the items; a click on one picks it.
/// </summary>

public class UIPopupList : MonoBehaviour
{
	static GameObject mChild;

	/// <summary>
	/// The list whose onChange list is running.
	/// </summary>

	static public UIPopupList current;

	/// <summary>
	/// Items and the data that goes with each.
	/// </summary>

	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();

	/// <summary>
	/// Delegates run when an item is chosen.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;

	/// <summary>
	/// Whether a drop-down list is open.
	/// </summary>

	static public bool isOpen { get { return mChild != null; } }

	/// <summary>
	/// The chosen item. Changing it runs onChange.
	/// </summary>

	public string value
	{
		get { return mSelectedItem; }
		set { if (mSelectedItem != value) Select(value); }
	}

	/// <summary>
	/// Data of the chosen item.
	/// </summary>

	public object data
	{
		get
		{
			int index = items.IndexOf(mSelectedItem);
			return (index >= 0 && index < itemData.Count) ? itemData[index] : null;
		}
	}

	/// <summary>
	/// Remove every item.
	/// </summary>

	public void Clear () { items.Clear(); itemData.Clear(); }

	/// <summary>
	/// Add an item, with or without data.
	/// </summary>

	public void AddItem (string text) { AddItem(text, null); }
	public void AddItem (string text, object data) { items.Add(text); itemData.Add(data); }

	/// <summary>
	/// Open the drop-down: a child "Drop-down List" holding one labelled child per item.
	/// </summary>

	public void Show ()
	{
		Close();
		if (items.Count == 0) return;
		mChild = NGUITools.AddChild(gameObject);
		mChild.name = "Drop-down List";

		for (int i = 0; i < items.Count; ++i)
		{
			string item = items[i];
			GameObject row = NGUITools.AddChild(mChild);
			row.name = NGUIText.StripSymbols(item);
			row.AddComponent<UILabel>().text = item;
			UIEventListener.Get(row).onClick = delegate(GameObject go) { Close(); Select(item); };
		}
	}

	/// <summary>
	/// Close the open drop-down list, if any.
	/// </summary>

	static public void Close ()
	{
		if (mChild == null) return;
		NGUITools.Destroy(mChild);
		mChild = null;
	}

	void OnClick () { if (enabled && !isOpen) Show(); }

	void Select (string item)
	{
		mSelectedItem = item;
		UIPopupList prev = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = prev;
	}
}

/// <summary>
/// A colour picker: its value is a colour; onChange runs when it changes.
/// </summary>

public class UIColorPicker : MonoBehaviour
{
	/// <summary>
	/// The picker whose onChange list is running.
	/// </summary>

	static public UIColorPicker current;

	/// <summary>
	/// Delegates run when the colour changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] Color mValue = Color.white;

	/// <summary>
	/// Chosen colour.
	/// </summary>

	public Color value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			UIColorPicker prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}

	/// <summary>
	/// Pick this colour.
	/// </summary>

	public void Select (Color c) { value = c; }
}

/// <summary>
/// Binds a key to the object; IsBound tells whether an enabled binding uses a key.
/// </summary>

public class UIKeyBinding : MonoBehaviour
{
	static List<UIKeyBinding> mList = new List<UIKeyBinding>();

	/// <summary>
	/// The bound key.
	/// </summary>

	public KeyCode keyCode = KeyCode.None;

	/// <summary>
	/// Whether an enabled binding uses this key.
	/// </summary>

	static public bool IsBound (KeyCode key)
	{
		for (int i = 0; i < mList.Count; ++i) if (mList[i] != null && mList[i].keyCode == key) return true;
		return false;
	}

	protected virtual void OnEnable () { mList.Add(this); }
	protected virtual void OnDisable () { mList.Remove(this); }
}

/// <summary>
/// Controller navigation links between objects (kept as state).
/// </summary>

public class UIKeyNavigation : MonoBehaviour
{
	public bool startsSelected = false;
	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;
}

/// <summary>
/// Types a label's text letter by letter; here the text is shown whole at once.
/// </summary>

public class TypewriterEffect : MonoBehaviour
{
	/// <summary>
	/// Show the whole text now.
	/// </summary>

	public void Finish () { }

	/// <summary>
	/// Start typing again from the first letter.
	/// </summary>

	public void ResetToBeginning () { }
}
