using UnityEngine;

/// <summary>
/// Adjusts the volume of a water splash sound so that it roughly matches the movement speed.
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ShipMovementSound : MonoBehaviour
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

		// Only the player's ship near water level, below 0.2 in height, makes splashing sounds.
		if ((bool)player && player.position.y < 0.2f)
		{
			float speed = Mathf.Abs(player.relativeMovementSpeed);
			// Speed is used directly as the lerp factor, so values above 1 are clamped to
			// maxVolume.
			vol = Mathf.Lerp(minVolume, maxVolume, speed);
		}

		mVolume = Mathf.Lerp(mVolume, vol, Time.deltaTime * 5f);
		mAudio.volume = mVolume * NGUITools.soundVolume;
	}
}
