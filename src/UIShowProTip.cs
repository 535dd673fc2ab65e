/*
 * Drives UIProTip keys from this widget's lifecycle. Enabling hides one list and shows another,
 * and disabling hides whatever it showed, passing false as the second argument. A click hides its
 * own list and then shows its click keys, or, when there are none, replays the enable step of
 * main, or of itself if main is unset.
 */
using UnityEngine;

public class UIShowProTip : MonoBehaviour
{
	public string[] hideOnEnable;
	public string[] showOnEnable;

	public string[] hideOnClick;
	public string[] showOnClick;
	public UIShowProTip main;

	void OnEnable ()
	{
		if (hideOnEnable != null)
		{
			for (int i = 0; i < hideOnEnable.Length; ++i) UIProTip.HideKey(hideOnEnable[i]);
		}
		if (showOnEnable != null)
		{
			for (int i = 0; i < showOnEnable.Length; ++i) UIProTip.ShowKey(showOnEnable[i]);
		}
	}

	void OnDisable ()
	{
		if (showOnEnable != null)
		{
			for (int i = 0; i < showOnEnable.Length; ++i) UIProTip.HideKey(showOnEnable[i], false);
		}
		if (showOnClick != null)
		{
			for (int i = 0; i < showOnClick.Length; ++i) UIProTip.HideKey(showOnClick[i], false);
		}
	}

	void OnClick ()
	{
		if (hideOnClick != null)
		{
			for (int i = 0; i < hideOnClick.Length; ++i) UIProTip.HideKey(hideOnClick[i]);
		}

		// An empty showOnClick array counts as none, so the click falls through to the enable
		// lists.
		if (showOnClick != null && showOnClick.Length > 0)
		{
			for (int i = 0; i < showOnClick.Length; ++i) UIProTip.ShowKey(showOnClick[i]);
		}
		else if (main != null)
		{
			main.OnEnable();
		}
		else OnEnable();
	}
}
