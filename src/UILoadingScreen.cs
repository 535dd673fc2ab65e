using UnityEngine;

/// <summary>
/// Loading screen is used to tell the user of impending world change.
/// Disable the raycast on the loading panel itself and Raycast Target on both the button and the label!
/// </summary>

public class UILoadingScreen : MonoBehaviour
{
	static UILoadingScreen mInst;
	/// <summary>
	/// Kept static so Show and Hide called before the instance exists are remembered and picked up
	/// in Awake and Start.
	/// </summary>
	static bool mIsVisible = false;

	public UIRect background;
	public UILabel label;
	public UIProgressBar progress;

	[System.NonSerialized] Camera mCam;

	/// <summary>
	/// Whether the loading screen is visible.
	/// </summary>

	static public bool isVisible { get { return mIsVisible; } }

	static public void ShowLocalized (string text = null, float progress = 0f)
	{
		Show(Localization.Get(text), progress);
	}

	static public void Show (string text = null, float progress = 0f)
	{
		if (mInst != null)
		{
			if (mInst.progress != null) mInst.progress.value = progress;

			// Progress below 1 shows the screen and 1 or more hides it; calls that don't change
			// visibility only update the bar.
			if (progress < 1f && !mIsVisible) mInst.ShowNow();
			else if (progress >= 1f && mIsVisible) mInst.HideNow();
		}
		else
		{
			mIsVisible = (progress < 1f);
		}
	}

	static public void Hide ()
	{
		if (mInst != null && mIsVisible)
		{
			// Assumes progress is assigned, unlike Show, which checks for null.
			mInst.progress.value = 1f;
			mInst.HideNow();
		}
		else mIsVisible = false;
	}

	/// <summary>
	/// Get our instance.
	/// </summary>

	void Awake ()
	{
		mInst = this;
		// Starts visible only if the background is active and not already faded out, e.g. alpha
		// 0.5 counts, 0.005 does not.
		mIsVisible = (background != null && NGUITools.GetActive(background) && background.alpha > 0.01f);
	}

	/// <summary>
	/// Find the camera.
	/// </summary>

	void Start ()
	{
		mCam = Camera.main;

		if (mCam != null && mIsVisible)
		{
			// Stops the main camera rendering behind the loading screen that was already showing.
			mCam.enabled = false;
			label.text = GameConfig.GetRandomTip();
		}
	}

	/// <summary>
	/// Remove the instance.
	/// </summary>

	void OnDestroy () { mInst = null; }

	/// <summary>
	/// Shown/hidden callback.
	/// </summary>

	static void OnShown ()
	{
		if (mInst != null && mInst.mCam != null) mInst.mCam.enabled = false;
	}

	static void OnHidden ()
	{
		if (mInst != null) mInst.background.gameObject.SetActive(false);
	}

	/// <summary>
	/// Show the loading screen.
	/// </summary>

	[ContextMenu("Show")]
	void ShowNow ()
	{
		mIsVisible = true;
		if (mInst.mCam != null) mInst.mCam.enabled = true;
		background.gameObject.SetActive(true);
		TweenAlpha fade = mInst.GetComponent<TweenAlpha>();
		if (fade != null) fade.enabled = false;
		mInst.GetComponent<UIRect>().alpha = 1f;
		OnShown();

		// Started by name so it can be stopped by name; the loop ends once channel joining
		// finishes.
		StartCoroutine("LoadTimer");
	}

	System.Collections.IEnumerator LoadTimer ()
	{
		while (TNManager.isJoiningChannel)
		{
			if (TNManager.loadLevelOperation != null)
			{
				// Level loading fills only the first tenth of the bar; e.g. 0.5 load progress
				// shows 0.05.
				progress.value = 0.1f * TNManager.loadLevelOperation.progress;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Hide the loading screen with a delayed fade-out.
	/// </summary>

	[ContextMenu("Hide")]
	void HideNow ()
	{
		mIsVisible = false;
		if (mInst.mCam != null) mInst.mCam.enabled = true;
		// Fades out over 1 second after a 1 second delay; the background is deactivated only when
		// the fade finishes.
		TweenAlpha tween = TweenAlpha.Begin(mInst.gameObject, 1f, 0f);
		tween.delay = 1f;
		tween.SetOnFinished(OnHidden);
	}
}
