using UnityEngine;

/// <summary>
/// Disables controller input unless a window is open or one of the menu buttons is hovered.
/// </summary>

public class UIEnableCtrl : MonoBehaviour
{
	public GameObject[] menuButtons;

	void Update ()
	{
		// Any open window keeps controller input on; otherwise it is on only while one of the menu
		// buttons is hovered.
		if (UIWindow.current != null)
		{
			UICamera.disableController = false;
			return;
		}

		GameObject go = UICamera.hoveredObject;

		if (go != null)
		{
			for (int i = 0, imax = menuButtons.Length; i < imax; ++i)
			{
				if (go == menuButtons[i])
				{
					UICamera.disableController = false;
					return;
				}
			}
		}
		UICamera.disableController = true;
	}

	/// <summary>
	/// Restores controller input so disabling this never leaves the controller switched off.
	/// </summary>
	void OnDisable () { UICamera.disableController = false; }
}
