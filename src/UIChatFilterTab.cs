using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Chat tab whose five channel filters are saved under the object's name and whose selected state
/// is saved under name + " Selected".
/// </summary>
[RequireComponent(typeof(UIToggle))]
public class UIChatFilterTab : MonoBehaviour
{
	public UIWidget highlight;
	public UITextList textList;

	UIToggle mToggle;
	public bool localChat = true;
	public bool globalChat = true;
	public bool teamChat = true;
	public bool privateChat = true;
	public bool miscInfo = true;

	static public List<UIChatFilterTab> list = new List<UIChatFilterTab>();

	/// <summary>
	/// Whether the tab is currently active.
	/// </summary>

	public bool isActive { get { return (mToggle != null && mToggle.value); } }

	/// <summary>
	/// Cache the toggle and initialize visibility.
	/// </summary>

	void Awake ()
	{
		mToggle = GetComponent<UIToggle>();

		string tag = name + " Selected";

		// Only "Tab 1" starts selected on first run; other tabs read a missing key as 0 and start
		// unselected.
		if (name == "Tab 1" && !PlayerPrefs.HasKey(tag))
		{
			PlayerPrefs.SetInt(tag, 1);
		}

		mToggle.startsActive = (PlayerPrefs.GetInt(tag) == 1);
		textList.gameObject.SetActive(mToggle.startsActive);
	}

	/// <summary>
	/// Helps keep track of the tabs.
	/// </summary>

	void OnEnable () { list.Add(this); }

	/// <summary>
	/// Helps keep track of the tabs.
	/// </summary>

	void OnDisable () { list.Remove(this); }

	/// <summary>
	/// Load the filter params and set the callback.
	/// </summary>

	void Start ()
	{
		Load();

		EventDelegate.Add(mToggle.onChange, delegate()
		{
			PlayerPrefs.SetInt(name + " Selected", mToggle.value ? 1 : 0);
			textList.gameObject.SetActive(mToggle.value);
			if (mToggle.value) highlight.alpha = 0f;
		});
	}

	/// <summary>
	/// Allow to open a pop-up list of the filter options.
	/// </summary>

	void OnClick ()
	{
		// Only the right mouse button (touch ID -2) opens the filter list; other clicks fall
		// through to the toggle.
		if (UICamera.currentTouchID == -2)
		{
			UIPopupList popup = UIGameWindow.popupList;
			popup.Clear();
			popup.AddItem((localChat	? "(+) " : "     ") + Localization.Get("Local"),	"Local");
			popup.AddItem((globalChat	? "(+) " : "     ") + Localization.Get("Global"),	"Global");
			popup.AddItem((teamChat		? "(+) " : "     ") + Localization.Get("Team"),		"Team");
			popup.AddItem((privateChat	? "(+) " : "     ") + Localization.Get("Private"),	"Private");
			popup.AddItem((miscInfo		? "(+) " : "     ") + Localization.Get("Other"),	"Other");

			// Set replaces any handler a different tab left on the shared popup, so a choice only
			// flips this tab's filter.
			EventDelegate.Set(popup.onChange, delegate()
			{
				string val = popup.data as string;

				if (val == "Local") localChat = !localChat;
				else if (val == "Global") globalChat = !globalChat;
				else if (val == "Team") teamChat = !teamChat;
				else if (val == "Private") privateChat = !privateChat;
				else if (val == "Other") miscInfo = !miscInfo;
				Save();
			});
			
			popup.Show();
		}
	}

	/// <summary>
	/// Save the chat filtering parameters to the cache.
	/// </summary>

	void Save ()
	{
		// Bits mark disabled channels, so an absent or zero value means everything is shown. With
		// team and other off, 4 | 16 = 20.
		int val = 0;
		if (!localChat)		val |= 1;
		if (!globalChat)	val |= 2;
		if (!teamChat)		val |= 4;
		if (!privateChat)	val |= 8;
		if (!miscInfo)		val |= 16;
		PlayerPrefs.SetInt(name, val);
	}

	/// <summary>
	/// Load the chat filtering parameters from the cache.
	/// </summary>

	void Load ()
	{
		// Without a saved key the inspector defaults stay as they are.
		if (PlayerPrefs.HasKey(name))
		{
			int val = PlayerPrefs.GetInt(name, 0);
			localChat	= ((val & 1) == 0);
			globalChat	= ((val & 2) == 0);
			teamChat	= ((val & 4) == 0);
			privateChat	= ((val & 8) == 0);
			miscInfo	= ((val & 16) == 0);
		}
	}

	/// <summary>
	/// Clear the chat text list.
	/// </summary>

	public void Clear () { textList.Clear(); }

	/// <summary>
	/// Append a new line.
	/// </summary>

	public void Add (string text)
	{
		textList.Add(text);
		// Lines arriving on an unselected tab light the highlight; selecting the tab clears it
		// again.
		if (!isActive) highlight.alpha = 1f;
	}

	/// <summary>
	/// Append a new colored line.
	/// </summary>

	public void Add (string text, Color c)
	{
		textList.Add(NGUIText.EncodeColor(text, c));
		if (!isActive) highlight.alpha = 1f;
	}
}
