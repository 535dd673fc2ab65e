using UnityEngine;

namespace Drararix
{
/// <summary>
/// One place to read the player's controls from: keyboard (WASD or the arrows, space to brake),
/// the "Horizontal" and "Vertical" axes, the controller's thumbsticks and the mouse. Keys are
/// ignored while a text field has the focus.
/// </summary>

static public class InputManager
{
	/// <summary>
	/// Seconds without any input after which the player counts as idle.
	/// </summary>

	public const float idleTime = 300f;

	static float mLastActive = 0f;
	static Vector3 mLastMouse = Vector3.zero;

	static bool typing { get { return UICamera.inputHasFocus; } }

	static float Keys (KeyCode neg0, KeyCode neg1, KeyCode pos0, KeyCode pos1)
	{
		if (typing) return 0f;
		float val = 0f;
		if (Input.GetKey(pos0) || Input.GetKey(pos1)) val += 1f;
		if (Input.GetKey(neg0) || Input.GetKey(neg1)) val -= 1f;
		return val;
	}

	/// <summary>
	/// Movement axes: X steers (-1 left, 1 right), Y is the throttle (-1 back, 1 forward).
	/// </summary>

	static public Vector3 moveAxis
	{
		get
		{
			float x = Input.GetAxis("Horizontal") + Keys(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
			float y = Input.GetAxis("Vertical") + Keys(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
			return new Vector3(Mathf.Clamp(x, -1f, 1f), Mathf.Clamp(y, -1f, 1f), 0f);
		}
	}

	/// <summary>
	/// Whether the brake is held (space).
	/// </summary>

	static public bool brake { get { return !typing && Input.GetKey(KeyCode.Space); } }

	/// <summary>
	/// Controller's left thumbstick.
	/// </summary>

	static public Vector2 leftThumb { get { return new Vector2(Input.GetAxis("Left Stick X"), Input.GetAxis("Left Stick Y")); } }

	/// <summary>
	/// Controller's right thumbstick.
	/// </summary>

	static public Vector2 rightThumb { get { return new Vector2(Input.GetAxis("Right Stick X"), Input.GetAxis("Right Stick Y")); } }

	/// <summary>
	/// Screen position of the main touch (the mouse on a desktop).
	/// </summary>

	static public Vector3 primaryTouch { get { return Input.mousePosition; } }

	/// <summary>
	/// Screen position used for aiming (the mouse on a desktop, the second finger on a touch screen).
	/// </summary>

	static public Vector2 secondaryTouch { get { return Input.mousePosition; } }

	/// <summary>
	/// Whether the player hasn't touched the controls for a while.
	/// </summary>

	static public bool isIdle
	{
		get
		{
			float time = Time.realtimeSinceStartup;
			Vector3 mouse = Input.mousePosition;

			if (mouse != mLastMouse || Input.anyKey || moveAxis != Vector3.zero ||
				leftThumb != Vector2.zero || rightThumb != Vector2.zero)
			{
				mLastMouse = mouse;
				mLastActive = time;
			}
			return time - mLastActive > idleTime;
		}
	}

	/// <summary>
	/// Rumble the controller by the given strength. This build has no rumble device, so nothing shakes.
	/// </summary>

	static public void Vibrate (float strength) { }
}
}
