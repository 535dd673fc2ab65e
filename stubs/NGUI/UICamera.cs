// Stand-in for NGUI's event system (library absent): UICamera sends UI events as messages and global delegates; UIEventListener turns messages into delegates.

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delivers UI events. Notify(go, "OnClick", null) calls the matching global delegate, then sends the message to the object's
/// components. An enabled UICamera component also turns key presses (OnKey to the selected object), mouse presses and clicks
/// (OnPress, OnClick to the hovered object), drags (OnDragStart, OnDrag, OnDragOver, OnDragOut, OnDragEnd, OnDrop) and mouse
/// moves into events each frame. The hovered object is set by the start, which knows what the pointer is over.
/// </summary>

public class UICamera : MonoBehaviour
{
	public enum ControlScheme { Mouse, Touch, Controller }

	/// <summary>
	/// One pointer: position, last move and the object under it.
	/// </summary>

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public GameObject current;
	}

	public delegate void VoidDelegate (GameObject go);
	public delegate void BoolDelegate (GameObject go, bool state);
	public delegate void FloatDelegate (GameObject go, float delta);
	public delegate void VectorDelegate (GameObject go, Vector2 delta);
	public delegate void KeyCodeDelegate (GameObject go, KeyCode key);
	public delegate void MoveDelegate (Vector2 delta);
	public delegate bool GetKeyStateFunc (KeyCode key);
	public delegate float GetAxisFunc (string name);
	public delegate MouseOrTouch GetTouchCallback (int id, bool createIfMissing);

	static MouseOrTouch[] mMouse = new MouseOrTouch[] { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static GameObject[] mPressed = new GameObject[3];
	static GameObject[] mDragged = new GameObject[3];
	static GameObject[] mDragOver = new GameObject[3];
	static GameObject mHover;
	static KeyCode[] mKeys = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));
	static UICamera mActive;
	static GameObject mSelected;
	static GameObject mTooltip;
	static Vector2 mLastPos;
	static bool mHasLastPos = false;

	/// <summary>
	/// Key and axis readers (the engine's input by default).
	/// </summary>

	static public GetKeyStateFunc GetKeyDown = delegate(KeyCode key) { return Input.GetKeyDown(key); };
	static public GetKeyStateFunc GetKeyUp = delegate(KeyCode key) { return Input.GetKeyUp(key); };
	static public GetKeyStateFunc GetKey = delegate(KeyCode key) { return Input.GetKey(key); };
	static public GetAxisFunc GetAxis = delegate(string name) { return Input.GetAxis(name); };

	/// <summary>
	/// The pointer with this id: -1, -2, -3 are the mouse buttons; there are no touches.
	/// </summary>

	static public GetTouchCallback GetTouch = delegate(int id, bool createIfMissing) { return (id < 0 && id >= -3) ? mMouse[-id - 1] : null; };

	/// <summary>
	/// Global event delegates, called for every event of their kind.
	/// </summary>

	static public VoidDelegate onClick;
	static public VoidDelegate onDragStart;
	static public BoolDelegate onPress;
	static public FloatDelegate onScroll;
	static public VectorDelegate onDrag;
	static public KeyCodeDelegate onKey;
	static public MoveDelegate onMouseMove;

	/// <summary>
	/// Input scheme in use.
	/// </summary>

	static public ControlScheme currentScheme { get; set; }

	/// <summary>
	/// Key of the current event.
	/// </summary>

	static public KeyCode currentKey = KeyCode.None;

	/// <summary>
	/// Pointer id of the current event: -1 left, -2 right, -3 middle mouse button.
	/// </summary>

	static public int currentTouchID = -1;

	/// <summary>
	/// Pointer of the current event, and the controller's pointer.
	/// </summary>

	static public MouseOrTouch currentTouch = null;
	static public MouseOrTouch controller = new MouseOrTouch();

	/// <summary>
	/// Whether controller input is ignored.
	/// </summary>

	static public bool disableController = false;

	/// <summary>
	/// Last event's world and screen positions.
	/// </summary>

	static public Vector3 lastWorldPosition = Vector3.zero;
	static public Vector2 lastEventPosition = Vector2.zero;

	/// <summary>
	/// Object under the mouse. Changing it sends OnHover(false) to the old one and OnHover(true) to the new one.
	/// </summary>

	static public GameObject hoveredObject
	{
		get { return mHover; }
		set { Change(ref mHover, value, "OnHover"); }
	}

	/// <summary>
	/// Object the controller has highlighted.
	/// </summary>

	static public GameObject controllerNavigationObject { get; set; }

	/// <summary>
	/// Object with the keyboard focus. Changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.
	/// </summary>

	static public GameObject selectedObject
	{
		get { return mSelected; }
		set { Change(ref mSelected, value, "OnSelect"); }
	}

	/// <summary>
	/// Sets the field to the object, sending the message with false to the old one and with true to the new one.
	/// </summary>

	static void Change (ref GameObject field, GameObject value, string funcName)
	{
		if (field == value) return;
		GameObject old = field;
		field = value;
		if (old != null) Notify(old, funcName, false);
		if (value != null) Notify(value, funcName, true);
	}

	/// <summary>
	/// Whether the current pointer (or the mouse) is over an object under a UIRoot.
	/// </summary>

	static public bool isOverUI
	{
		get
		{
			GameObject go = (currentTouch != null) ? currentTouch.current : hoveredObject;
			return go != null && NGUITools.FindInParents<UIRoot>(go) != null;
		}
	}

	/// <summary>
	/// Whether a text field has the keyboard focus.
	/// </summary>

	static public bool inputHasFocus
	{
		get { return mSelected != null && mSelected.activeInHierarchy && mSelected.GetComponent<UIInput>() != null; }
	}

	/// <summary>
	/// Show the object's tooltip (OnTooltip(true)), hiding the previous one. Returns whether an object was given.
	/// </summary>

	static public bool ShowTooltip (GameObject go)
	{
		if (mTooltip != go)
		{
			if (mTooltip != null) Notify(mTooltip, "OnTooltip", false);
			mTooltip = go;
			if (go != null) Notify(go, "OnTooltip", true);
		}
		return go != null;
	}

	/// <summary>
	/// Hide the tooltip shown. Returns whether there was one.
	/// </summary>

	static public bool HideTooltip ()
	{
		bool shown = (mTooltip != null);
		ShowTooltip(null);
		return shown;
	}

	/// <summary>
	/// Deliver an event: the global delegate of its kind, then the message to the object's components (if it is active).
	/// </summary>

	static public void Notify (GameObject go, string funcName, object obj)
	{
		switch (funcName)
		{
			case "OnClick": if (onClick != null) onClick(go); break;
			case "OnPress": if (onPress != null) onPress(go, (bool)obj); break;
			case "OnKey": if (onKey != null) onKey(go, (KeyCode)obj); break;
			case "OnDragStart": if (onDragStart != null) onDragStart(go); break;
			case "OnDrag": if (onDrag != null) onDrag(go, (Vector2)obj); break;
			case "OnScroll": if (onScroll != null) onScroll(go, (float)obj); break;
		}
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Mouse button b's event begins: its pointer id, pointer and key.
	/// </summary>

	static void Begin (int b)
	{
		currentTouchID = -1 - b;
		currentTouch = mMouse[b];
		currentTouch.current = hoveredObject;
		currentKey = KeyCode.Mouse0 + b;
	}

	/// <summary>
	/// The mouse button's event is over.
	/// </summary>

	static void End ()
	{
		currentTouch = null;
		currentTouchID = -1;
	}

	void OnEnable () { if (mActive == null) mActive = this; }
	void OnDisable () { if (mActive == this) mActive = null; }

	void Update ()
	{
		if (mActive == null) mActive = this;
		if (mActive != this) return;

		// Mouse moves
		Vector2 pos = Input.mousePosition;
		bool moved = false;

		if (!mHasLastPos || pos != mLastPos)
		{
			Vector2 delta = mHasLastPos ? pos - mLastPos : Vector2.zero;
			mHasLastPos = true;
			mLastPos = pos;
			lastEventPosition = pos;
			for (int i = 0; i < 3; ++i) { mMouse[i].delta = delta; mMouse[i].pos = pos; }
			moved = (delta != Vector2.zero);
			if (moved && onMouseMove != null) onMouseMove(delta);
		}

		// Drags: a held button's pressed object is dragged by the moves, over the hovered object
		for (int b = 0; b < 3; ++b)
		{
			if (!moved || mPressed[b] == null || !Input.GetMouseButton(b)) continue;
			Begin(b);

			if (mDragged[b] == null)
			{
				mDragged[b] = mPressed[b];
				Notify(mDragged[b], "OnDragStart", null);
			}
			Notify(mDragged[b], "OnDrag", mMouse[b].delta);

			if (mDragOver[b] != hoveredObject)
			{
				if (mDragOver[b] != null) Notify(mDragOver[b], "OnDragOut", mDragged[b]);
				mDragOver[b] = hoveredObject;
				if (hoveredObject != null) Notify(hoveredObject, "OnDragOver", mDragged[b]);
			}
			End();
		}

		// Mouse buttons: press and release on the hovered object, a click when released where pressed, a drop after a drag
		for (int b = 0; b < 3; ++b)
		{
			bool down = Input.GetMouseButtonDown(b);
			bool up = Input.GetMouseButtonUp(b);
			if (!down && !up) continue;
			Begin(b);

			if (down)
			{
				mPressed[b] = hoveredObject;
				if (b == 0) selectedObject = hoveredObject;
				Notify(hoveredObject, "OnPress", true);
			}

			if (up)
			{
				GameObject pressed = mPressed[b];
				GameObject dragged = mDragged[b];
				mPressed[b] = mDragged[b] = mDragOver[b] = null;
				if (dragged != null) Notify(dragged, "OnDragEnd", null);
				Notify(pressed, "OnPress", false);
				if (dragged == null && pressed == hoveredObject) Notify(pressed, "OnClick", null);
				else if (dragged != null) Notify(hoveredObject, "OnDrop", dragged);
			}
			End();
		}

		// Keys go to the selected object
		for (int i = 0; i < mKeys.Length; ++i)
		{
			KeyCode key = mKeys[i];
			if (key == KeyCode.None || !Input.GetKeyDown(key)) continue;
			currentKey = key;
			Notify(mSelected, "OnKey", key);
		}
	}
}

/// <summary>
/// Turns the UI messages an object receives into delegates.
/// </summary>

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate (GameObject go);
	public delegate void BoolDelegate (GameObject go, bool state);

	/// <summary>
	/// Called on click, hover, press, selection and tooltip.
	/// </summary>

	public VoidDelegate onClick;
	public BoolDelegate onHover;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public BoolDelegate onTooltip;

	void OnClick () { if (onClick != null) onClick(gameObject); }
	void OnHover (bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress (bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect (bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnTooltip (bool show) { if (onTooltip != null) onTooltip(gameObject, show); }

	/// <summary>
	/// The object's listener, added if missing.
	/// </summary>

	static public UIEventListener Get (GameObject go) { return go.AddMissingComponent<UIEventListener>(); }
}
