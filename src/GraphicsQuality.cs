/*
 * Holds the global graphics level in the 0 to 1 range, saved in PlayerPrefs, and on each change
 * rebuilds minimap textures and raises onChange so listeners re-apply their settings. The first
 * instance to wake also sets frame rate, vsync, sleep and resolution options.
 */
using UnityEngine;

/// <summary>
/// Configure graphics settings based on the graphics level.
/// </summary>

public class GraphicsQuality : MonoBehaviour
{
	public delegate void OnGraphicsChanged ();
	static public OnGraphicsChanged onChange = null;

	static bool mLoaded = false;
	static float mLevel = 0f;

	static public float level
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				mLevel = PlayerPrefs.GetFloat("Graphics", 0f);
			}
			return mLevel;
		}
		set
		{
			value = Mathf.Clamp01(value);

			// Compares with level rather than mLevel so the saved value is loaded before the
			// comparison.
			if (value != level)
			{
				mLevel = value;
				PlayerPrefs.SetFloat("Graphics", value);
				UpdateAll();
			}
		}
	}

	static GraphicsQuality mInst;

	void Awake ()
	{
		if (mInst == null)
		{
			mInst = this;
			Application.runInBackground = true;
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			if (Screen.height > 720)
			{
				// Caps height at 720 while keeping the aspect ratio; 1920x1080 becomes 1280x720
				// full screen.
				Screen.SetResolution(Mathf.RoundToInt(Screen.width * (720f / Screen.height)), 720, true);
			}
		}
	}

	void Start () { UpdateAll(); }

	void OnDestroy ()
	{
		if (mInst == this)
		{
			onChange = null;
			mInst = null;
		}
	}

	void OnNetworkJoinChannel (bool success, string msg) { UpdateAll(); }

	static void UpdateAll ()
	{
		QualitySettings.antiAliasing = 0;

		// With an instance the rebuild waits one frame through the coroutine; without one it runs
		// immediately.
		if (mInst != null) mInst.StartCoroutine("RebuildTextures");
		else UIMinimap.RebuildTextures();

		if (onChange != null) onChange();
	}

	System.Collections.IEnumerator RebuildTextures ()
	{
		// Automatically wait one frame, hopefully applying the graphical changes to the textures
		yield return null;
		UIMinimap.RebuildTextures();
	}
}
