// Stand-in for UnityEngine's Input and KeyCode (engine absent): key, axis and mouse state set by the start.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keys (the engine's numbering).
	/// </summary>

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		RightApple = 309, RightCommand = 309, LeftApple = 310, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
		JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
		JoystickButton18, JoystickButton19,
	}

	/// <summary>
	/// Input state. Nothing is read from a device: the start sets keys, mouse buttons, axes and the mouse position with
	/// SetKey, SetMouseButton, SetAxis and SetMousePosition. A key or button pressed or released is "down" or "up" for the
	/// next frame only.
	/// </summary>

	static public class Input
	{
		static HashSet<KeyCode> mHeld = new HashSet<KeyCode>();
		static HashSet<KeyCode> mDown = new HashSet<KeyCode>();
		static HashSet<KeyCode> mUp = new HashSet<KeyCode>();
		static Dictionary<string, float> mAxes = new Dictionary<string, float>();
		static Vector3 mMouse = Vector3.zero;

		/// <summary>Presses (true) or releases (false) a key; GetKeyDown / GetKeyUp answer true for one frame.</summary>
		static public void SetKey (KeyCode key, bool pressed)
		{
			if (pressed && mHeld.Add(key)) mDown.Add(key);
			else if (!pressed && mHeld.Remove(key)) mUp.Add(key);
		}

		/// <summary>Sets the value GetAxis(name) returns until changed.</summary>
		static public void SetAxis (string name, float value) { mAxes[name] = value; }

		/// <summary>Presses or releases mouse button 0, 1, 2...</summary>
		static public void SetMouseButton (int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

		static public void SetMousePosition (Vector3 pos) { mMouse = pos; }

		/// <summary>End of a frame: down and up last one frame.</summary>
		static internal void EndFrame () { mDown.Clear(); mUp.Clear(); }

		static internal void Clear () { mHeld.Clear(); mDown.Clear(); mUp.Clear(); mAxes.Clear(); mMouse = Vector3.zero; }

		static public bool GetKey (KeyCode key) { return mHeld.Contains(key); }
		static public bool GetKeyDown (KeyCode key) { return mDown.Contains(key); }
		static public bool GetKeyUp (KeyCode key) { return mUp.Contains(key); }

		static public bool GetMouseButton (int button) { return GetKey(KeyCode.Mouse0 + button); }
		static public bool GetMouseButtonDown (int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		static public bool GetMouseButtonUp (int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		static public float GetAxis (string name) { float v; return mAxes.TryGetValue(name, out v) ? v : 0f; }

		static public Vector3 mousePosition { get { return mMouse; } }
		static public bool anyKey { get { return mHeld.Count > 0; } }
	}
}
