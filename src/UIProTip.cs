using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Displayed tips, helping the player discover the features of the game.
/// </summary>

public class UIProTip : MonoBehaviour
{
	/// <summary>
	/// Static instance.
	/// </summary>

	static UIProTip mInst;

	public UILabel label;
	public UISprite sprite;
	public UIButton closeButton;

	bool mVisible = false;

	/// <summary>
	/// Keep track of which protips were shown already or closed by the player.
	/// </summary>

	static Dictionary<int, int> mDict = new Dictionary<int, int>();
	int mKey = 0;

	/// <summary>
	/// Initialization
	/// </summary>

	void Awake ()
	{
		mInst = this;
		// The tip starts hidden; it is shown later by fading the alpha in.
		label.alpha = 0f;
		mVisible = false;
		EventDelegate.Set(closeButton.onClick, Close);
	}

	/// <summary>
	/// Close the window.
	/// </summary>

	void Close ()
	{
		Increment(mKey);
		TweenAlpha.Begin(label.gameObject, 0.2f, 0f);
		mVisible = false;
	}

	void OnDestroy () { mInst = null; }

	/// <summary>
	/// Retrieve the number of times the specified protip has been viewed.
	/// </summary>

	static int Get (int key)
	{
		int val;
		if (!mDict.TryGetValue(key, out val))
		{
			val = PlayerPrefs.GetInt("ProTip" + key, 0);
			mDict[key] = val;
		}
		return val;
	}

	/// <summary>
	/// Set the values making sure they're updated in the dictionary and PlayerPrefs.
	/// </summary>

	static void Set (int key, int val)
	{
		mDict[key] = val;
		PlayerPrefs.SetInt("ProTip" + key, val);
	}

	/// <summary>
	/// Increment the specified pro tip entry to make it no longer appear.
	/// </summary>

	static void Increment (int key)
	{
		int value = Get(key);
		// The count is only raised from 0 to 1, which marks the tip as seen without counting
		// further.
		if (value == 0) Set(key, ++value);
	}

	/// <summary>
	/// Show the specified tip.
	/// </summary>

	static public void Show (int key, string icon = null, int expected = 0)
	{
		// Tips are suppressed when the challenge level is above 2.
		if (GameZone.challengeLevel > 2) return;

		if (mInst != null)
		{
			if (mInst.mVisible && mInst.mKey == key) return;

			int val = Get(key);
			// A tip shows only while its stored count is at most expected; with the default of 0,
			// it stops after being closed once.
			if (val > expected) return;

			TypewriterEffect tw = mInst.label.GetComponent<TypewriterEffect>();
			// Finishing the old typewriter effect first lets the new text restart from the
			// beginning.
			if (tw != null) tw.Finish();

			mInst.mVisible = true;
			mInst.mKey = key;
			mInst.sprite.spriteName = (icon != null) ? icon : "Skill - Help";
			mInst.label.text = Localization.Get("ProTip" + key);
			mInst.label.ProcessText();
			mInst.label.BroadcastMessage("ResetAndUpdateAnchors");
			if (tw != null) tw.ResetToBeginning();
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 1f);
		}
	}

	/// <summary>
	/// Show the specified tip.
	/// </summary>

	static public void Show (string text, string icon = null, int expected = 0)
	{
		if (mInst != null)
		{
			if (mInst.mVisible && mInst.label.text == text) return;

			TypewriterEffect tw = mInst.label.GetComponent<TypewriterEffect>();
			if (tw != null) tw.Finish();

			mInst.mVisible = true;
			// Key -1 marks free text, so Close stores the tip as seen under -1.
			mInst.mKey = -1;
			mInst.sprite.spriteName = (icon != null) ? icon : "Skill - Help";
			mInst.label.text = text;
			mInst.label.ProcessText();
			mInst.label.BroadcastMessage("ResetAndUpdateAnchors");
			if (tw != null) tw.ResetToBeginning();
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 1f);
		}
	}

	/// <summary>
	/// Convenience function that shows the specified protip based on its key.
	/// </summary>

	static public void ShowKey (string key)
	{
		int val;
		// Skips the first six characters, the "ProTip" prefix, e.g. "ProTip19" gives 19. Keys
		// shorter than six characters throw an exception.
		if (int.TryParse(key.Substring(6), out val)) Show(val);
	}

	/// <summary>
	/// Hide the protip if it's currently visible.
	/// </summary>

	static public bool Hide ()
	{
		if (mInst != null && mInst.mVisible)
		{
			mInst.Close();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Named tip keys: Combat is the tip to repair after a fight (2).
	/// </summary>

	static public class Hint { public const int Combat = 2; }

	/// <summary>
	/// Hide the specified pro tip.
	/// </summary>

	static public void Hide (int key, bool permanently = true)
	{
		// Only hides the tip if it is the one currently visible.
		if (mInst != null && mInst.mVisible && mInst.mKey == key)
		{
			if (permanently) Increment(key);
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 0f);
			mInst.mVisible = false;
		}
	}

	/// <summary>
	/// Convenience function that hides the specified protip based on its key.
	/// </summary>

	static public void HideKey (string key, bool permanently = true)
	{
		int val;
		if (int.TryParse(key.Substring(6), out val)) Hide(val, permanently);
	}
}
