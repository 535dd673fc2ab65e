using UnityEngine;

/// <summary>
/// Frame rate display toggled by the /fps chat command: adds a label beside itself showing
/// "FPS: n", updated twice a second, and removes it when destroyed.
/// </summary>

public class ShowFPS : MonoBehaviour
{
	UILabel mLabel;
	int mFrames = 0;
	float mElapsed = 0f;

	void Start ()
	{
		mLabel = NGUITools.AddWidget<UILabel>(gameObject, 100);
		mLabel.text = "FPS: -";
	}

	void Update ()
	{
		++mFrames;
		mElapsed += Time.unscaledDeltaTime;

		if (mElapsed >= 0.5f)
		{
			mLabel.text = "FPS: " + Mathf.RoundToInt(mFrames / mElapsed);
			mFrames = 0;
			mElapsed = 0f;
		}
	}

	void OnDestroy () { if (mLabel != null) NGUITools.Destroy(mLabel.gameObject); }
}
