using UnityEngine;
using TNet;

/// <summary>
/// Modal dialog: a title, a text, optional rewards and reward item, and either a single button
/// (information) or a yes/no pair with callbacks. Dialogs requested while one is visible wait
/// their turn.
/// </summary>

public class UIDialogWindow : MonoBehaviour
{
	public delegate void Callback ();

	class Entry
	{
		public string title;
		public string text;
		public DataNode rewards;
		public PlayerItem item;
		public Callback onYes;
		public Callback onNo;
	}

	static UIDialogWindow mInst;
	static List<Entry> mQueue = new List<Entry>();

	public UIPanel panel;
	public UILabel title;
	public UILabel text;
	public UILabel rewards;
	public UILabel item;
	public UIButton yesButton;
	public UIButton noButton;

	Entry mEntry;
	bool mStarted = false;

	/// <summary>
	/// Whether a dialog is currently on screen.
	/// </summary>

	static public bool isVisible { get { return mInst != null && NGUITools.GetActive(mInst.panel); } }

	/// <summary>
	/// Show a dialog. Without a 'yes' callback only the 'no' button shows, acting as "OK" (and
	/// still running the 'no' callback).
	/// </summary>

	static public void Show (string title, string text, DataNode rewards = null, PlayerItem item = null,
		Callback onYes = null, Callback onNo = null)
	{
		Entry ent = new Entry();
		ent.title = title;
		ent.text = text;
		ent.rewards = rewards;
		ent.item = item;
		ent.onYes = onYes;
		ent.onNo = onNo;
		mQueue.Add(ent);

		if (mInst == null) Debug.LogWarning("No dialog window: " + title + "\n" + text);
		else if (mInst.mStarted && !isVisible) mInst.ShowNext();
	}

	/// <summary>
	/// Show a yes/no dialog.
	/// </summary>

	static public void Show (string title, string text, Callback onYes, Callback onNo) { Show(title, text, null, null, onYes, onNo); }

	/// <summary>
	/// Show a dialog presenting an item.
	/// </summary>

	static public void Show (string title, string text, PlayerItem item) { Show(title, text, null, item, null, null); }

	void Awake () { mInst = this; }

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Dialogs requested before this window existed are shown once it does.
	/// </summary>

	void Start ()
	{
		EventDelegate.Set(yesButton.onClick, OnYes);
		EventDelegate.Set(noButton.onClick, OnNo);
		mStarted = true;
		if (mQueue.size > 0 && !isVisible) ShowNext();
	}

	void ShowNext ()
	{
		if (mQueue.size == 0) return;
		mEntry = mQueue[0];
		mQueue.RemoveAt(0);

		title.text = mEntry.title;
		text.text = mEntry.text;

		string res = (mEntry.rewards != null) ? GameTools.FormatResources(mEntry.rewards) : null;
		rewards.text = res;
		NGUITools.SetActive(rewards.gameObject, !string.IsNullOrEmpty(res));

		item.text = (mEntry.item != null) ? NGUIText.EncodeColor(mEntry.item.name, mEntry.item.color) : null;
		NGUITools.SetActive(item.gameObject, mEntry.item != null);

		NGUITools.SetActive(yesButton.gameObject, mEntry.onYes != null);
		UIWindow.Show(panel);
	}

	void OnYes () { Finish(mEntry != null ? mEntry.onYes : null); }
	void OnNo () { Finish(mEntry != null ? mEntry.onNo : null); }

	/// <summary>
	/// Close the dialog first, so that the callback may open another window or dialog.
	/// </summary>

	void Finish (Callback cb)
	{
		mEntry = null;
		UIWindow.Close(panel);
		if (cb != null) cb();
		if (!isVisible) ShowNext();
	}
}
