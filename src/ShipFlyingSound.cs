/*
 * Sets this source's volume from the local player's air ship speed above height 0.2, and to zero
 * otherwise. The value is smoothed and scaled by the global sound volume.
 */
using UnityEngine;

/// <summary>
/// Make a sound as the ship flies through the air.
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ShipFlyingSound : MonoBehaviour
{
	AudioSource mAudio;
	float mVolume;

	[Range(0f, 1f)] public float minVolume = 0.1f;
	[Range(0f, 1f)] public float maxVolume = 0.5f;

	void Awake () { mAudio = audio; mAudio.volume = 0f; }

	void Update ()
	{
		float vol = 0f;
		GameShip player = MyPlayer.ship;

		if ((bool)player && player is GameAirShip)
		{
			float height = player.position.y;

			if (height > 0.2f)
			{
				// Wind strength 1 at height 2 gives a speed of at least 0.4. Lerp clamps, so
				// speeds above 1 give maxVolume.
				float speed = Mathf.Max(Mathf.Abs(player.relativeMovementSpeed), GameWind.strength * height * 0.2f);
				vol = Mathf.Lerp(minVolume, maxVolume, speed);
			}
		}

		mVolume = Mathf.Lerp(mVolume, vol, Time.deltaTime * 5f);
		mAudio.volume = mVolume * NGUITools.soundVolume;
	}
}
