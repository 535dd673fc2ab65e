// Stand-in for NGUI's helper classes (library absent): NGUITools, NGUIText colour codes, NGUIMath, RealTime; plus NGUIScreen, the console's view of the UI.

using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Object, widget and sound helpers.
/// </summary>

static public class NGUITools
{
	static AudioSource mSource;
	static float mVolume = 1f;
	static bool mVolumeLoaded = false;

	/// <summary>
	/// Volume of UI sounds, kept in PlayerPrefs ("Sound").
	/// </summary>

	static public float soundVolume
	{
		get
		{
			if (!mVolumeLoaded)
			{
				mVolumeLoaded = true;
				mVolume = PlayerPrefs.GetFloat("Sound", 1f);
			}
			return mVolume;
		}
		set
		{
			mVolumeLoaded = true;
			if (mVolume == value) return;
			mVolume = value;
			PlayerPrefs.SetFloat("Sound", value);
		}
	}

	/// <summary>
	/// Play a UI sound (scaled by soundVolume) on a lasting "NGUI Sound" object's audio source.
	/// </summary>

	static public AudioSource PlaySound (AudioClip clip) { return PlaySound(clip, 1f); }

	static public AudioSource PlaySound (AudioClip clip, float volume)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;

		if (mSource == null)
		{
			GameObject go = new GameObject("NGUI Sound");
			Object.DontDestroyOnLoad(go);
			mSource = go.AddComponent<AudioSource>();
		}
		mSource.PlayOneShot(clip, volume);
		return mSource;
	}

	/// <summary>
	/// A new empty child of the parent, on its layer.
	/// </summary>

	static public GameObject AddChild (GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(go, parent);
		return go;
	}

	/// <summary>
	/// A copy of the prefab as a child of the parent, on its layer, at its origin.
	/// </summary>

	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Attach(go, parent);
		return go;
	}

	static void Attach (GameObject go, GameObject parent)
	{
		if (go == null || parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>
	/// A new child of the parent holding a widget of this type at this depth.
	/// </summary>

	static public T AddWidget<T> (GameObject go, int depth) where T : UIWidget
	{
		GameObject child = AddChild(go);
		child.name = typeof(T).Name;
		T w = child.AddComponent<T>();
		w.depth = depth;
		return w;
	}

	/// <summary>
	/// A trigger box the size of the object's widget, so it receives events.
	/// </summary>

	static public BoxCollider AddWidgetCollider (GameObject go)
	{
		BoxCollider box = go.AddMissingComponent<BoxCollider>();
		box.isTrigger = true;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) box.size = new Vector3(w.width, w.height, 0f);
		return box;
	}

	/// <summary>
	/// The object's component of this type, added if missing.
	/// </summary>

	static public T AddMissingComponent<T> (this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>
	/// The first component of this type on the object or its parents.
	/// </summary>

	static public T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;

		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>
	/// Destroy the object, taking a GameObject out of its parent at once.
	/// </summary>

	static public void Destroy (Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>
	/// Destroy every child of the transform.
	/// </summary>

	static public void DestroyChildren (this Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; --i) Destroy(t.GetChild(i).gameObject);
	}

	/// <summary>
	/// Activate or deactivate the object.
	/// </summary>

	static public void SetActive (GameObject go, bool state) { if (go != null) go.SetActive(state); }

	/// <summary>
	/// Whether the behaviour is enabled and its object active in the hierarchy.
	/// </summary>

	static public bool GetActive (Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// <summary>
	/// Send the message to every object of the scene.
	/// </summary>

	static internal void Broadcast (string funcName)
	{
		List<GameObject> roots = Engine.GetRootGameObjects();
		for (int i = 0; i < roots.Count; ++i) if (roots[i] != null) roots[i].BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// NGUI's text markup: [rrggbb] colours, [-] to end one, [b] [i] [u] [s] [c] [sub] [sup] [url=...] and their closings.
/// </summary>

static public class NGUIText
{
	/// <summary>
	/// The colour as "rrggbb".
	/// </summary>

	static public string EncodeColor (Color c)
	{
		int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
		int g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
		int b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
		return (r << 16 | g << 8 | b).ToString("X6");
	}

	/// <summary>
	/// The text wrapped in the colour: "[rrggbb]text[-]".
	/// </summary>

	static public string EncodeColor (string text, Color c) { return "[" + EncodeColor(c) + "]" + text + "[-]"; }

	/// <summary>
	/// The colour written as six hex digits at the offset (alpha 1).
	/// </summary>

	static public Color ParseColor (string text, int offset = 0)
	{
		if (text == null || text.Length < offset + 6) return Color.black;
		return new Color(Hex(text, offset) / 255f, Hex(text, offset + 2) / 255f, Hex(text, offset + 4) / 255f, 1f);
	}

	static int Hex (string text, int offset)
	{
		int val;
		return int.TryParse(text.Substring(offset, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val) ? val : 0;
	}

	/// <summary>
	/// The text without its markup.
	/// </summary>

	static public string StripSymbols (string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = new StringBuilder(text.Length);

		for (int i = 0; i < text.Length; )
		{
			int len = (text[i] == '[') ? SymbolLength(text, i) : 0;
			if (len > 0) i += len;
			else sb.Append(text[i++]);
		}
		return sb.ToString();
	}

	static string[] mTags = { "[-]", "[b]", "[i]", "[u]", "[s]", "[c]", "[/b]", "[/i]", "[/u]", "[/s]", "[/c]", "[sub]", "[sup]", "[/sub]", "[/sup]", "[/url]" };

	/// <summary>
	/// Length of the markup symbol starting at the index, 0 if there is none.
	/// </summary>

	static internal int SymbolLength (string text, int index)
	{
		for (int i = 0; i < mTags.Length; ++i)
			if (string.CompareOrdinal(text, index, mTags[i], 0, mTags[i].Length) == 0) return mTags[i].Length;

		int close = text.IndexOf(']', index);
		if (close < 0) return 0;
		int len = close - index + 1;
		if (len > 6 && string.CompareOrdinal(text, index, "[url=", 0, 5) == 0) return len;
		if (len != 8 && len != 10) return 0;

		for (int i = index + 1; i < close; ++i)
			if (!System.Uri.IsHexDigit(text[i])) return 0;
		return len;
	}
}

/// <summary>
/// Math helpers.
/// </summary>

static public class NGUIMath
{
	/// <summary>
	/// Move towards the target like a spring of this strength over the time step.
	/// </summary>

	static public float SpringLerp (float from, float to, float strength, float deltaTime) { return Mathf.Lerp(from, to, SpringFactor(strength, deltaTime)); }
	static public Vector3 SpringLerp (Vector3 from, Vector3 to, float strength, float deltaTime) { return Vector3.Lerp(from, to, SpringFactor(strength, deltaTime)); }
	static public Quaternion SpringLerp (Quaternion from, Quaternion to, float strength, float deltaTime) { return Quaternion.Slerp(from, to, SpringFactor(strength, deltaTime)); }

	static float SpringFactor (float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		return 1f - Mathf.Exp(-strength * deltaTime);
	}

	/// <summary>
	/// The index wrapped into 0..max-1 (negative values wrap from the end).
	/// </summary>

	static public int RepeatIndex (int val, int max)
	{
		if (max < 1) return 0;
		val %= max;
		return (val < 0) ? val + max : val;
	}

	/// <summary>
	/// The angle in degrees wrapped into -180..180.
	/// </summary>

	static public float WrapAngle (float angle)
	{
		while (angle > 180f) angle -= 360f;
		while (angle < -180f) angle += 360f;
		return angle;
	}
}

/// <summary>
/// Time that Time.timeScale does not slow: the engine's realtimeSinceStartup and its change since the last frame.
/// </summary>

static public class RealTime
{
	static int mFrame = -1;
	static float mLast = 0f;
	static float mDelta = 0f;

	/// <summary>
	/// Seconds since the start.
	/// </summary>

	static public float time { get { return Time.realtimeSinceStartup; } }

	/// <summary>
	/// Seconds since the previous frame (at most one).
	/// </summary>

	static public float deltaTime
	{
		get
		{
			if (mFrame != Time.frameCount)
			{
				float now = Time.realtimeSinceStartup;
				mDelta = (mFrame < 0) ? 0f : Mathf.Clamp(now - mLast, 0f, 1f);
				mFrame = Time.frameCount;
				mLast = now;
			}
			return mDelta;
		}
	}
}

/// <summary>
/// The console's view of the UI (stand-in only): what the labels on screen say.
/// </summary>

static public class NGUIScreen
{
	/// <summary>
	/// Text of every active, enabled, visible label with text (markup removed), scene roots first to last, depth first, one a line.
	/// </summary>

	static public string Read ()
	{
		StringBuilder sb = new StringBuilder();
		List<GameObject> roots = Engine.GetRootGameObjects();
		for (int i = 0; i < roots.Count; ++i) if (roots[i] != null) Append(roots[i].transform, sb);
		return sb.ToString();
	}

	static void Append (Transform t, StringBuilder sb)
	{
		if (!t.gameObject.activeInHierarchy) return;
		UILabel[] labels = t.GetComponents<UILabel>();

		for (int i = 0; i < labels.Length; ++i)
		{
			UILabel lbl = labels[i];
			if (lbl.enabled && lbl.alpha > 0f && !string.IsNullOrEmpty(lbl.text)) sb.Append(NGUIText.StripSymbols(lbl.text)).Append('\n');
		}
		for (int i = 0; i < t.childCount; ++i) Append(t.GetChild(i), sb);
	}
}
