using UnityEngine;

/// <summary>
/// Simple script added to the root UI object to enlarge the UI by telling it to use a smaller screen size.
/// </summary>

[RequireComponent(typeof(UIRoot))]
public class UIEnlargeUI : MonoBehaviour
{
	void Awake ()
	{
		// Enlarged UI is the default the first time the game runs.
		if (!PlayerPrefs.HasKey("Enlarge UI")) PlayerPrefs.SetInt("Enlarge UI", 1);
		UpdateRoot();
	}

	UIRoot UpdateRoot ()
	{
		// When called from a toggle's event the toggle's value wins; otherwise the saved
		// preference is used.
		bool val = (UIToggle.current != null) ? UIToggle.current.value : (PlayerPrefs.GetInt("Enlarge UI") == 1);
		UIRoot root = GetComponent<UIRoot>();
		// A lower maximum height scales the UI up: 720 instead of 1080 makes it 1.5 times larger
		// on a 1080-pixel screen.
		root.maximumHeight = val ? 720 : 1080;
		return root;
	}

	public void UpdateMaxSize ()
	{
		UpdateRoot().UpdateScale(true);
	}
}
