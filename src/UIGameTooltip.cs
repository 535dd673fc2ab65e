using UnityEngine;

/// <summary>
/// Tooltip describing an item, resource, stat or talent: icon, title, caption, text and an
/// optional comparison with what is equipped.
/// </summary>

public class UIGameTooltip : MonoBehaviour
{
	static UIGameTooltip mInst;

	public UISprite icon;
	public UILabel title;
	public UILabel caption;
	public UILabel text;
	public UILabel comparison;

	/// <summary>
	/// The tooltip hides itself once registered; Show brings it back.
	/// </summary>

	void Awake ()
	{
		mInst = this;
		NGUITools.SetActive(gameObject, false);
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Show the tooltip. The colour tints the title, or the icon when 'tintIcon' is set (dyes).
	/// </summary>

	static public void Show (string iconName, Color color, string titleText, string captionText, string info,
		string compare = null, bool tintIcon = false)
	{
		if (mInst == null) return;
		mInst.icon.spriteName = iconName;
		mInst.icon.color = tintIcon ? color : Color.white;
		mInst.title.text = titleText;
		mInst.title.color = tintIcon ? Color.white : color;
		mInst.caption.text = captionText;
		mInst.text.text = info;
		mInst.comparison.text = compare;
		NGUITools.SetActive(mInst.comparison.gameObject, !string.IsNullOrEmpty(compare));
		NGUITools.SetActive(mInst.gameObject, true);
	}

	/// <summary>
	/// Hide the tooltip.
	/// </summary>

	static public void Hide () { if (mInst != null) NGUITools.SetActive(mInst.gameObject, false); }
}
