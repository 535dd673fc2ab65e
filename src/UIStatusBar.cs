/*
 * Singleton status line that the static Show overloads write into. The enabled instance registers
 * itself, and Show sets the title and text. It then fades the background, or the info label when
 * no background is set, to full alpha in 0.15 seconds. When that fade ends, the bar fades out over
 * 4 seconds after the requested duration. Calls made while no instance is enabled change nothing
 * and return null. startingText holds a message for the next instance that is enabled.
 */
using UnityEngine;

public class UIStatusBar : MonoBehaviour
{
	static public string startingText = string.Empty;

	public UILabel title;
	public UILabel info;
	public UIRect background;
	public GameObject tweenRoot;
	public int tweenGroup;

	static UIStatusBar mInst;

	float mTargetAlpha = 0f;
	float mFadeOutDelay = 0f;

	void OnEnable ()
	{
		mInst = this;
		mTargetAlpha = 0f;

		UIRect rect = background ?? info;

		if (rect != null)
		{
			rect.alpha = 0f;
		}

		if (info != null && !string.IsNullOrEmpty(startingText))
		{
			info.text = startingText;
			// Cleared so the queued message appears only once.
			startingText = null;
		}
	}

	void OnDisable ()
	{
		if (mInst == this)
			mInst = null;
	}

	public void OnFadedIn ()
	{
		// Reset so the next Show starts a new fade-in instead of only updating the text and delay.
		mTargetAlpha = 0f;

		UIRect rect = background ?? info;

		if (rect != null)
		{
			TweenAlpha tw = TweenAlpha.Begin(rect.gameObject, 4f, 0f);
			// mFadeOutDelay holds the duration from the latest Show, so the text stays visible
			// that many seconds before the 4-second fade.
			tw.delay = mFadeOutDelay;
		}
		else if (info != null) info.alpha = 0f;
	}

	static public void Hide (bool instant = false)
	{
		if (mInst != null)
		{
			UIRect rect = mInst.background ?? mInst.info;

			// A bar that is already invisible, or an instant request, is cleared at once and its
			// tween destroyed. Otherwise only the stored delay is zeroed, so a fade-out that has
			// not yet begun starts without waiting.
			if (rect != null && (instant || rect.alpha == 0f))
			{
				rect.alpha = 0f;
				TweenAlpha tw = rect.GetComponent<TweenAlpha>();
				if (tw != null) Destroy(tw);
			}
			else mInst.mFadeOutDelay = 0f;
		}
	}

	static public UIStatusBar Show (string text) { return Show(null, text, 3f); }
	static public void ShowLocalized (string text) { Show(null, Localization.Get(text), 3f); }
	static public UIStatusBar Show (string text, float duration) { return Show(null, text, duration); }
	static public UIStatusBar ShowLocalized (string text, float duration) { return Show(null, Localization.Get(text), duration); }

	static public UIStatusBar Show (string title, string text, float duration)
	{
		if (mInst != null)
		{
			if (mInst.title != null) mInst.title.text = title;
			if (mInst.info != null) mInst.info.text = (text != null) ? text.Trim() : string.Empty;
			mInst.BroadcastMessage("UpdateAnchors");

			UIRect rect = mInst.background ?? mInst.info;

			if (rect != null)
			{
				// While the bar is already fading in or shown, repeated calls only replace the
				// text and the delay. A new fade-in starts only when mTargetAlpha is not yet 1.
				mInst.mFadeOutDelay = duration;

				if (mInst.mTargetAlpha != 1f)
				{
					mInst.mTargetAlpha = 1f;
					TweenAlpha tw = TweenAlpha.Begin(rect.gameObject, 0.15f, 1f);
					tw.delay = 0f;
					EventDelegate.Set(tw.onFinished, mInst.OnFadedIn);
				}
			}

			if (mInst.tweenRoot != null)
			{
				UITweener[] tweens = mInst.tweenRoot.GetComponentsInChildren<UITweener>();

				for (int i = 0; i < tweens.Length; ++i)
				{
					UITweener tw = tweens[i];

					// Only tweens under tweenRoot in the configured group restart from the
					// beginning.
					if (mInst.tweenGroup == tw.tweenGroup)
					{
						tw.ResetToBeginning();
						tw.PlayForward();
					}
				}
			}
		}
		return mInst;
	}

	static public UIStatusBar ShowLocalized (string title, string text, float duration)
	{
		return Show(Localization.Get(title), Localization.Get(text), duration);
	}
}
