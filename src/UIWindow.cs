using UnityEngine;
using TNet;

/// <summary>
/// Window stack shared by every full-screen panel: one window is shown at a time, the ones it
/// replaced are remembered so that going back shows them again.
/// </summary>

public class UIWindow : MonoBehaviour
{
	// Windows that were replaced by the current one, oldest first.
	static List<UIPanel> mHistory = new List<UIPanel>();
	static UIPanel mCurrent;

	/// <summary>
	/// The window currently shown, or null when none is.
	/// </summary>

	static public UIPanel current { get { return mCurrent; } }

	/// <summary>
	/// Show the specified window, hiding (and remembering) the current one.
	/// </summary>

	static public void Show (UIPanel panel)
	{
		if (panel == null || panel == mCurrent) return;
		mHistory.Remove(panel);

		if (mCurrent != null)
		{
			mHistory.Add(mCurrent);
			NGUITools.SetActive(mCurrent.gameObject, false);
		}

		mCurrent = panel;
		NGUITools.SetActive(panel.gameObject, true);
	}

	/// <summary>
	/// Close every window, including the remembered ones.
	/// </summary>

	static public void Close ()
	{
		if (mCurrent != null) NGUITools.SetActive(mCurrent.gameObject, false);
		mCurrent = null;
		mHistory.Clear();
	}

	/// <summary>
	/// Close the specified window. If it is the current one, the window it replaced comes back.
	/// </summary>

	static public void Close (UIPanel panel)
	{
		if (panel == null) return;

		if (panel == mCurrent)
		{
			GoBack(true);
		}
		else
		{
			mHistory.Remove(panel);
			NGUITools.SetActive(panel.gameObject, false);
		}
	}

	/// <summary>
	/// Return to the previous window. With nothing to go back to, the current window is closed
	/// only if 'closeLast' is set (in the menu some window must always remain).
	/// </summary>

	static public void GoBack (bool closeLast)
	{
		// Windows destroyed along with their scene are skipped.
		UIPanel previous = null;
		while (previous == null && mHistory.size > 0) previous = mHistory.Pop();

		if (previous != null)
		{
			if (mCurrent != null) NGUITools.SetActive(mCurrent.gameObject, false);
			mCurrent = previous;
			NGUITools.SetActive(previous.gameObject, true);
		}
		else if (closeLast) Close();
	}
}
