using UnityEngine;

/// <summary>
/// Simple script that saves or reverts the resolution selection when clicked.
/// </summary>

public class UICloseOptions : MonoBehaviour
{
	public bool cancel = false;

	/// <summary>
	/// Cancel reloads the stored resolution settings, discarding changes; otherwise they are
	/// stored. Without a selection instance nothing happens.
	/// </summary>
	void OnClick ()
	{
		if (UIResolutionSelection.instance)
		{
			if (cancel)
			{
				UIResolutionSelection.instance.Load();
			}
			else
			{
				UIResolutionSelection.instance.Save();
			}
		}
	}
}
