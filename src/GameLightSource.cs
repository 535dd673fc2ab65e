using UnityEngine;

/// <summary>
/// Light that can be faded in and out (a lighthouse's lamp, for example): 'alpha' scales the light's
/// intensity and the glow renderers' color, easing toward the new value.
/// </summary>

public class GameLightSource : MonoBehaviour
{
	/// <summary>
	/// Target brightness, 0 (off) to 1 (full).
	/// </summary>

	[System.NonSerialized] public float alpha = 1f;

	/// <summary>
	/// How quickly the light follows alpha, per second.
	/// </summary>

	public float fadeSpeed = 2f;

	[System.NonSerialized] Light mLight;
	[System.NonSerialized] Renderer[] mRens;
	[System.NonSerialized] float mIntensity = 1f;
	[System.NonSerialized] float mCurrent = 1f;

	void Awake ()
	{
		mLight = GetComponent<Light>();
		if (mLight != null) mIntensity = mLight.intensity;
		mRens = GetComponentsInChildren<Renderer>();
	}

	void Update ()
	{
		if (mCurrent == alpha) return;
		mCurrent = Mathf.MoveTowards(mCurrent, alpha, Time.deltaTime * fadeSpeed);

		if (mLight != null)
		{
			mLight.intensity = mIntensity * mCurrent;
			mLight.enabled = mCurrent > 0.001f;
		}

		for (int i = 0; i < mRens.Length; ++i)
		{
			Material mat = mRens[i].material;
			if (mat == null) continue;
			Color c = mat.color;
			c.a = mCurrent;
			mat.color = c;
		}
	}
}
