/*
 * Keeps a single active instance that reads controller buttons every frame and routes them to the
 * game UI. The cancel button closes the topmost open thing, while other buttons drag items, toggle
 * tooltips, open windows or activate and rebind skills, and the horizontal axis steps through the
 * skill bar. Handlers set UICamera.currentKey before acting, so code they call can tell which
 * button triggered it.
 */
using UnityEngine;

/// <summary>
/// Add this script to a panel, have it manage all child buttons in controller mode.
/// </summary>

public class UIControllerNavigation : MonoBehaviour
{
	[System.NonSerialized] GameObject mSelection;
	/// <summary>
	/// Static, so the axis repeat delay is shared by every instance.
	/// </summary>
	static float mNextEvent = 0f;

	static UIControllerNavigation mInstance = null;

	void OnEnable ()
	{
		// The first enabled instance claims the slot, and any later one removes its own component.
		if (mInstance == null)
		{
			mInstance = this;
		}
		else
		{
			Destroy(this);
		}
	}

	void OnDisable ()
	{
		if (mInstance == this) mInstance = null;
	}

	/// <summary>
	/// Returns +1 if the axis is pressed positive, -1 if negative. 0 if nothing.
	/// </summary>

	static int GetAxis (string axis)
	{
		float axisTime = RealTime.time;

		// Gives a dead zone of 0.75 and a repeat delay of 0.25 seconds of real time. For example,
		// a stick held right at time 10.0 returns 1, then returns 0 until the time passes 10.25.
		if (mNextEvent < axisTime)
		{
			float val = UICamera.GetAxis(axis);

			if (val > 0.75f)
			{
				UICamera.currentKey = KeyCode.JoystickButton0;
				mNextEvent = axisTime + 0.25f;
				return 1;
			}
			else if (val < -0.75f)
			{
				UICamera.currentKey = KeyCode.JoystickButton0;
				mNextEvent = axisTime + 0.25f;
				return -1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Special function that closes windows, tooltips, etc.
	/// </summary>

	bool CancelSomething ()
	{
		// Checks in priority order and handles only the first match, returning true if something
		// was cancelled.
		if (UICamera.HideTooltip())
			return true;

		if (GameSkill.activeSkill != null)
		{
			// An active skill is cancelled while the skill bar is being edited, or when the
			// current key is not one of the skill icon bindings.
			if (UISkillBar.isEditing || !UISkillIcon.HasKeyBinding(UICamera.currentKey))
			{
				GameSkill.activeSkill.Deactivate();
				return true;
			}
		}

		if (UIPopupList.isOpen)
		{
			UIPopupList.Close();
			return true;
		}
		else if (UISkillBar.isEditing)
		{
			UISkillBar.isEditing = false;
			return true;
		}
		else if (UIItemIcon.dragged != null)
		{
			UIItemIcon.dragged.StopDragging(null);
			return true;
		}
		else if (UIProTip.Hide())
		{
			return true;
		}
		else if (UIWindow.current != null)
		{
			// On level 1 the cancel disconnects from the server, while on other levels it steps
			// back through the windows.
			if (Application.loadedLevel == 1)
			{
				TNManager.Disconnect();
			}
			else
			{
				UIWindow.GoBack((Application.loadedLevel > 1));
			}
			return true;
		}
		else if (!UICamera.disableController && UICamera.controllerNavigationObject != null)
		{
			UICamera.controllerNavigationObject = null;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Process the controller buttons and the directional axis.
	/// </summary>

	void Update ()
	{
		if (UIGameKeyBinding.rebind != null) return;

		// Cancel is read before the popup and connection checks, so it still closes popups and
		// windows while offline.
		if (UICamera.GetKeyUp(KeyCode.JoystickButton1))
		{
			UICamera.currentKey = KeyCode.JoystickButton1;
			CancelSomething();
		}

		if (UIPopupList.isOpen) return;

		// Disable navigation when in offline mode
		bool connected = TNManager.isConnected && TNManager.channelID != 10000;
		if (!connected) return;

        if (UICamera.GetKeyUp(KeyCode.JoystickButton0))
		{
			UICamera.currentKey = KeyCode.JoystickButton0;
			UICamera.HideTooltip();

			if (UISkillBar.isEditing)
			{
				UISkillIcon iconSel = UISkillBar.selectedSkill;

				// Pressing confirm on the selected skill toggles it: a skill that is already
				// active is deactivated, otherwise it is activated.
				if (UICamera.disableController && iconSel != null && iconSel.skill != null)
				{
					if (GameSkill.activeSkill == iconSel.skill)
					{
						GameSkill.activeSkill.Deactivate();
					}
					else
					{
						iconSel.skill.Activate();
					}
				}
			}
		}

		GameObject nav = UICamera.controllerNavigationObject;

		if (UICamera.GetKeyUp(KeyCode.JoystickButton2))
		{
			UICamera.currentKey = KeyCode.JoystickButton2;
			UICamera.HideTooltip();

			// Only the first matching case runs: a drop onto the current selection, then a rebind,
			// then starting a drag of the selected inventory slot.
			if (UIItemIcon.dragged != null)
			{
				UIItemIcon.dragged.StopDragging(UICamera.controllerNavigationObject);
			}
			else if (UISkillBar.isEditing)
			{
				UISkillIcon iconSel = UISkillBar.selectedSkill;
				if (iconSel != null) iconSel.Rebind();
			}
			else if (nav != null)
			{
				// MMO mode -- drag this item from the inventory
				UICamera.currentTouch = UICamera.controller;
				UICamera.currentTouch.current = nav;
				UIItemSlot item = nav.GetComponent<UIItemSlot>();
				if (item != null) item.StartDragging();
			}
		}

		// If a tooltip was showing, this press only hides it; otherwise it shows one for the
		// selected skill or the hovered object.
		if (UICamera.GetKeyUp(KeyCode.JoystickButton3) && !UICamera.HideTooltip())
		{
			if (UIItemIcon.dragged != null) UIItemIcon.dragged.StopDragging(null);

			if (UISkillBar.isEditing)
			{
				UISkillIcon sk = UISkillBar.selectedSkill;

				if (sk != null)
				{
					UICamera.ShowTooltip(sk.gameObject);
				}
			}
			else
			{
				UICamera.ShowTooltip(UICamera.hoveredObject);
			}
		}

		if (UICamera.GetKeyUp(KeyCode.JoystickButton12))
		{
			UICamera.currentKey = KeyCode.JoystickButton12;
			UICamera.HideTooltip();
			if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
			if (UISkillBar.isEditing) UISkillBar.isEditing = false;
			if (UIItemIcon.dragged != null) UIItemIcon.dragged.StopDragging(null);

			// Closes any window and clears the selection, or, when there is no window and
			// controller navigation is disabled, selects the inventory instead.
			if (UIWindow.current != null || !UICamera.disableController)
			{
				UIWindow.Close();
				UICamera.controllerNavigationObject = null;
			}
			else
			{
				UICamera.controllerNavigationObject = UIGameWindow.instance.inventory;
			}
		}

		if (UICamera.GetKeyUp(KeyCode.JoystickButton13))
		{
			UICamera.currentKey = KeyCode.JoystickButton13;
			UICamera.HideTooltip();
			if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
			if (UISkillBar.isEditing) UISkillBar.isEditing = false;
			if (UIItemIcon.dragged != null) UIItemIcon.dragged.StopDragging(null);
			UICamera.controllerNavigationObject = null;

			if (UIWindow.current != null)
			{
				UIWindow.Close();
			}
			// Clickable UI target
			else if (UIClickableTarget.instance != null && UIClickableTarget.instance.isClickable)
			{
				if (UIClickableTarget.instance.onClick != null)
				{
					UICamera.controllerNavigationObject = null;
					UIClickableTarget.instance.onClick();
				}
			}
			// Menu window
			else if (UIGameWindow.instance.menu)
			{
				if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
				UIWindow.Show(UIGameWindow.instance.menu);
			}
		}

		// Detect button 9 presses
        if (UICamera.GetKeyUp(KeyCode.JoystickButton8) && !UIKeyBinding.IsBound(KeyCode.JoystickButton8))
		{
			UICamera.currentKey = KeyCode.JoystickButton8;

			if (UIWindow.current != null)
			{
				UIWindow.Close();
			}
			else if (UIGameWindow.instance != null && UIGameWindow.instance.talentWindow)
			{
				if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
				UIWindow.Show(UIGameWindow.instance.talentWindow);
			}
		}

		// Detect button 10 presses
        if (UICamera.GetKeyUp(KeyCode.JoystickButton9) && !UIKeyBinding.IsBound(KeyCode.JoystickButton9))
		{
			UICamera.currentKey = KeyCode.JoystickButton9;

			if (UIWindow.current != null)
			{
				UIWindow.Close();
			}
			else if (UIGameWindow.instance != null && UIGameWindow.instance.mapWindow)
			{
				if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
				UIWindow.Show(UIGameWindow.instance.mapWindow);
			}
		}

		// Axis input is handled here only while UICamera.disableController is set. The first nudge
		// enters skill bar editing, and later nudges move the selection left or right.
		if (UICamera.disableController)
		{
			int axisX = GetAxis("DX");

			if (axisX != 0)
			{
				UICamera.currentScheme = UICamera.ControlScheme.Controller;
				UICamera.ShowTooltip(null);

				if (UIWindow.current == null)
				{
					if (!UISkillBar.isEditing)
					{
						UISkillBar.isEditing = true;
					}
					else if (axisX < 0)
					{
						UISkillBar.SelectLeft();
					}
					else if (axisX > 0)
					{
						UISkillBar.SelectRight();
					}
				}
			}
		}
	}
}
