/*
 * Shows one named resource as its symbol and amount with thousands separators. While enabled, it
 * updates through MyPlayer.onResourceChanged.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIPlayerResource : MonoBehaviour
{
	public string resourceName;

	UILabel mLabel;
	string mPrefix;
	bool mStarted = false;

	void Awake () { mLabel = GetComponent<UILabel>(); }

	void OnEnable ()
	{
		mPrefix = GameTools.GetResourceSymbol(resourceName);
		// Unity runs Start only once, so later enables call it directly to reread the value.
		if (mStarted) Start();
		MyPlayer.onResourceChanged += OnChange;
	}

	void Start ()
	{
		mStarted = true;
		mLabel.text = mPrefix + " " + MyPlayer.GetResource(resourceName).ToString("N0");
	}

	void OnDisable () { MyPlayer.onResourceChanged -= OnChange; }

	/// <summary>
	/// Called when the resource count gets changed.
	/// </summary>

	void OnChange (string name, int val)
	{
		// Changes to other resources are ignored.
		if (name == resourceName) mLabel.text = mPrefix + " " + val.ToString("N0");
	}

	void OnTooltip (bool show)
	{
		if (show)
		{
			UIGameTooltip.Show("Item - Crates", Color.white, Localization.Get(resourceName), Localization.Get("Resource"), 
				Localization.Get(resourceName + " Info"), null);
		}
		else UIGameTooltip.Hide();
	}
}
