using UnityEngine;

/// <summary>
/// The region's chat as UIGameChat expects it: the window starts hidden, so the first Show (a
/// global, team or private line, a player joining) wires the link clicks of the tabs' text lists.
/// "Tab 1" (its toggle, highlight and text list) sits beside the window, as the input does, so its
/// lines show from the first one on, before any Show.
/// </summary>

static public class RegionChat
{
	/// <summary>
	/// Completes the chat built under the UI root: the hidden window, anchored to the root's
	/// bottom-left corner at the size /resetChat restores, and the tab with its text list.
	/// </summary>

	static public void Build (GameObject root)
	{
		UIGameChat chat = root.GetComponentInChildren<UIGameChat>(true);
		UIWidget window = chat.window;
		window.gameObject.SetActive(false);
		window.width = 500;
		window.height = 212;
		window.leftAnchor.target = window.rightAnchor.target = root.transform;
		window.bottomAnchor.target = window.topAnchor.target = root.transform;
		window.rightAnchor.relative = window.topAnchor.relative = 0f;

		UIToggle toggle = Ui.Toggle(chat.gameObject, "Tab 1");
		UIChatFilterTab tab = toggle.gameObject.AddComponent<UIChatFilterTab>();
		tab.highlight = Ui.Add<UISprite>(toggle.gameObject, "Highlight");
		tab.highlight.alpha = 0f;

		// The text list and its label on one object: a click on it reaches the label's links. The
		// lines sit on the screen's bottom-left corner, the last one lowest.
		GameObject lines = Ui.Child(toggle.gameObject, "Text");
		lines.transform.localPosition = new Vector3(Screen.width * -0.5f, Screen.height * -0.5f, 0f);
		tab.textList = lines.AddComponent<UITextList>();
		tab.textList.textLabel = lines.AddComponent<UILabel>();
		tab.textList.textLabel.pivot = UIWidget.Pivot.BottomLeft;
		lines.AddComponent<BoxCollider>();
	}
}
