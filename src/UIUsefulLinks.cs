/*
 * Fills a popup list with link entries, each tagged with a key, and opens the matching web page
 * when one is chosen. The list is rebuilt on Start and again on every localization change, so the
 * translated labels follow the current language.
 */
using UnityEngine;

/// <summary>
/// Popup list of useful links.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
public class UIUsefulLinks : MonoBehaviour
{
	UIPopupList mPopup;

	void Start () { ReAdd(); }
	void OnLocalize () { ReAdd(); }

	void ReAdd ()
	{
		mPopup = GetComponent<UIPopupList>();
		// Clearing the handlers and the items lets repeated rebuilds avoid duplicate entries, and
		// the Set call at the end leaves exactly one handler.
		mPopup.onChange.Clear();
		mPopup.Clear();

		mPopup.AddItem(Localization.Get("Patch Notes"), "Patch");
		mPopup.AddItem("Wiki", "Wiki");
		mPopup.AddItem("/r/windward", "Reddit");
		// Four extra entries appear only when the Steam client is active.
		if (Steam.isActive)
		{
			mPopup.AddItem(Localization.Get("New Player Guide"), "Guide");
			mPopup.AddItem(Localization.Get("Discussion Forum"), "Forum");
			mPopup.AddItem(Localization.Get("Modding Forum"), "Modding");
			mPopup.AddItem(Localization.Get("Server Hosting"), "Server");
		}
		mPopup.AddItem(Localization.Get("Music"), "Music");

		EventDelegate.Set(mPopup.onChange, OnSelectionChange);
	}

	void OnSelectionChange ()
	{
		// data holds the key given as the second AddItem argument, not the label, so matching
		// works in any language. An unmatched key does nothing.
		string button = (string)UIPopupList.current.data;

		if (button == "Wiki")
		{
			Steam.OpenURL("http://windward.gamepedia.com/Windward_Wiki");
		}
		else if (button == "Patch")
		{
			Steam.OpenURL("https://patchnotes.example/notes");
		}
		else if (button == "Reddit")
		{
			Steam.OpenURL("http://www.reddit.com/r/windward");
		}
		else if (button == "Guide")
		{
			Steam.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=349369177");
		}
		else if (button == "Forum")
		{
			Steam.OpenURL("http://steamcommunity.com/app/APP_ID/discussions/0/");
		}
		else if (button == "Modding")
		{
			Steam.OpenURL("http://steamcommunity.com/app/APP_ID/discussions/2/");
		}
		else if (button == "Server")
		{
			Steam.OpenURL("http://steamcommunity.com/app/APP_ID/discussions/0/618453594738962108/");
		}
		else if (button == "Music")
		{
			Steam.OpenURL("https://music.example/album");
		}
	}
}
