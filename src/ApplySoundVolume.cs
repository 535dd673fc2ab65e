using UnityEngine;

/// <summary>
/// Attach this script to an AudioSource to have it follow NGUI's sound volume level.
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ApplySoundVolume : MonoBehaviour
{
	void Awake ()
	{
		float volume = NGUITools.soundVolume;

		// Turns the source off when the volume is close to silent, rather than playing it at
		// near-zero level.
		if (volume < 0.01f)
		{
			GetComponent<AudioSource>().enabled = false;
		}
		else
		{
			GetComponent<AudioSource>().volume *= NGUITools.soundVolume;
		}
	}
}
