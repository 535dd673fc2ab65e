/*
 * Turns the down and up edges of the bound key into OnPress and OnClick notifications sent to this
 * object, skipping frames where text input has focus or no key is set.
 */
using UnityEngine;

/// <summary>
/// Binds Controller buttons (which get mapped to KeyCodes) to UI events.
/// </summary>

public class UIControllerBinding : MonoBehaviour
{
	public KeyCode keyCode;
	bool mPress = false;

	void Update ()
	{
		if (UICamera.inputHasFocus) return;
		if (keyCode == KeyCode.None) return;

		bool isDown = UICamera.GetKeyDown(keyCode);
		bool isUp = UICamera.GetKeyUp(keyCode);

		if (isDown) mPress = true;

		if (isDown)
		{
			UICamera.currentTouch = UICamera.controller;
			UICamera.currentKey = keyCode;
			UICamera.currentTouch.current = gameObject;
			OnBindingPress(true);
			UICamera.currentTouch.current = null;
		}

		// The release sends OnPress(false) and then OnClick only if this component also saw the
		// press, so a key already held while input had focus produces no click when released.
		if (mPress && isUp)
		{
			UICamera.currentTouch = UICamera.controller;
			UICamera.currentKey = keyCode;
			UICamera.currentTouch.current = gameObject;
			OnBindingPress(false);
			OnBindingClick();
			UICamera.currentTouch.current = null;
		}

		if (isUp) mPress = false;
	}

	void OnBindingPress (bool pressed)
	{
		UICamera.Notify(gameObject, "OnPress", pressed);
	}

	void OnBindingClick ()
	{
		UICamera.Notify(gameObject, "OnClick", null);
	}
}
