using UnityEngine;

/// <summary>
/// Screenshot mode: the /noui chat command hides the listed interface objects, and shows them
/// again the next time.
/// </summary>

public class UIScreenshotTools : MonoBehaviour
{
	static UIScreenshotTools mInst;
	static bool mHidden = false;

	public GameObject[] hide;

	void Awake () { mInst = this; mHidden = false; }
	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Hide the interface, or show it again.
	/// </summary>

	static public void ToggleUI ()
	{
		if (mInst == null) return;
		mHidden = !mHidden;
		for (int i = 0; i < mInst.hide.Length; ++i) NGUITools.SetActive(mInst.hide[i], !mHidden);
	}
}
