/*
 * Switches bloom, the fog-of-war image effect and camera HDR by the graphics level, once at Start
 * and again whenever GraphicsQuality raises onChange.
 */
using UnityEngine;

/// <summary>
/// This tiny script adds support for enabling or disabling bloom as needed.
/// </summary>

[RequireComponent(typeof(Bloom))]
[RequireComponent(typeof(Camera))]
public class GameBloom : MonoBehaviour
{
	Camera mCam;
	Bloom mBloom;
	FOWImageEffect mEffect;

	void OnEnable ()
	{
		mCam = GetComponent<Camera>();
		mBloom = GetComponent<Bloom>();
		mEffect = GetComponent<FOWImageEffect>();
		// Added in OnEnable and removed in OnDisable, so a disabled camera receives no change
		// callbacks.
		GraphicsQuality.onChange += OnChange;
	}

	void OnDisable () { GraphicsQuality.onChange -= OnChange; }

	void Start () { OnChange(); }

	void OnChange ()
	{
		float lv = GraphicsQuality.level;

		if (mBloom != null)
		{
			mBloom.enabled = (lv > 0.8f);
			mBloom.bloomThreshhold = (lv > 0.9f) ? 0.65f : 0.65f;
		}

		if (mEffect != null)
		{
			mEffect.enabled = (lv > 0.15f);
		}
		
		if (mCam != null)
		{
			mCam.hdr = (lv > 0.9f);
		}
	}
}
