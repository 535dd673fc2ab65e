/*
 * Chooses background music from game state and crossfades between two looping AudioSources. Each
 * Update, UpdateQueue picks a playlist (special clip, combat, or normal), a target clip and a fade
 * speed; UpdateFading then raises a shared mix value toward 1 and swaps the sources once the
 * current one is fully up and the target clip differs. The music volume is read from PlayerPrefs
 * on first use and saved whenever it changes.
 */
using UnityEngine;

/// <summary>
/// Controller for in-level music.
/// </summary>

public class GameMusic : MonoBehaviour
{
	enum Playlist
	{
		None,
		Normal,
		Combat,
		Special,
	}

	static bool mLoaded = false;
	static float mGlobalVolume = 1f;

	static public float globalVolume
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				// Read only on first access, defaulting to 0.35 when nothing has been saved.
				mGlobalVolume = PlayerPrefs.GetFloat("Music", 0.35f);
			}
			return mGlobalVolume;
		}
		set
		{
			if (mGlobalVolume != value)
			{
				mLoaded = true;
				mGlobalVolume = value;
				PlayerPrefs.SetFloat("Music", value);
			}
		}
	}

	static public AudioClip special;

	public float volume = 1f;

	public AudioClip[] normal;
	public AudioClip[] combat;

	/// <summary>
	/// Crossfade position: the current source plays at mVolume and the previous one at 1 - mVolume,
	/// both scaled by volume and globalVolume.
	/// </summary>
	float mVolume = 1f;
	float mSpeed = 0.5f;

	Playlist mPlaylist = Playlist.None;
	AudioSource mPrev;
	AudioSource mCurrent;
	AudioClip mClip;

	float mMaxDuration = 0f;
	float mCombatEnd = 0f;

	/// <summary>
	/// Initialize stuff.
	/// </summary>

	void Start ()
	{
		mCurrent = gameObject.AddComponent<AudioSource>();
		mPrev = gameObject.AddComponent<AudioSource>();
		mCurrent.bypassEffects = true;
		mPrev.bypassEffects = true;
		mCurrent.loop = true;
		mPrev.loop = true;
		mCurrent.rolloffMode = AudioRolloffMode.Linear;
		mPrev.rolloffMode = AudioRolloffMode.Linear;

		mCurrent.priority = 0;
		mPrev.priority = 0;
	}

	/// <summary>
	/// Update the expiration timer.
	/// </summary>

	void Update ()
	{
		UpdateQueue();
		UpdateFading();
	}

	/// <summary>
	/// Update the audio playlist.
	/// </summary>

	void UpdateQueue ()
	{
		Playlist type = Playlist.None;

		if (special != null)
		{
			type = Playlist.Special;
		}
		else
		{
			GameShip ship = MyPlayer.ship;

			if (ship != null && ship.isActive && ship.enemiesNearby)
			{
				// Combat lasts two seconds past the last frame with enemies nearby, so short gaps
				// do not flip the playlist.
				mCombatEnd = Time.time + 2f;
			}
			
			type = (mCombatEnd > Time.time) ? Playlist.Combat : Playlist.Normal;
		}

		// A re-pick also happens when a normal track's random 60 to 120 second limit runs out, so
		// a list with several clips rotates.
		if (mPlaylist != type || (mMaxDuration != 0f && mMaxDuration < Time.time))
		{
			mClip = null;
			mPlaylist = type;
			mMaxDuration = 0f;
			mSpeed = 1f;

			if (mPlaylist == Playlist.Special)
			{
				mClip = special;
			}
			else if (mPlaylist == Playlist.Normal)
			{
				if (MyPlayer.ship != null && MyPlayer.ship.health < 0.8f)
				{
					UIProTip.Show(2, "Skill - Repair");
				}

				if (normal.Length == 0)
				{
					mSpeed = 0.25f;
				}
				else
				{
					int index = Random.Range(0, normal.Length);
					mClip = normal[index];

					// Steps to the next index, wrapping around, to avoid picking the clip already
					// playing; with 3 clips, index 2 becomes 0.
					if (mClip == mCurrent.clip)
					{
						index = NGUIMath.RepeatIndex(index + 1, normal.Length);
						mClip = normal[index];
					}

					if (normal.Length > 1)
					{
						mMaxDuration = Time.time + Random.Range(60f, 120f);
					}
					mSpeed = 0.5f;
				}
			}
			else if (mPlaylist == Playlist.Combat)
			{
				if (MyPlayer.ship.enemiesNearby)
				{
					UIProTip.Show(8);
					UIProTip.Show(9);
				}

				if (combat.Length == 0)
				{
					mSpeed = 0.25f;
				}
				else
				{
					mClip = combat[Random.Range(0, combat.Length)];
				}
			}
			else
			{
				mClip = null;
				mSpeed = 0.25f;
			}
		}
	}

	/// <summary>
	/// Update the fading.
	/// </summary>

	void UpdateFading ()
	{
		mVolume += Time.deltaTime * mSpeed;
		mVolume = Mathf.Clamp01(mVolume);

		if (mCurrent.clip != null)
		{
			mCurrent.volume = mVolume * volume * globalVolume;
		}

		if (mPrev.clip != null)
		{
			mPrev.volume = (1f - mVolume) * volume * globalVolume;

			if (mPrev.volume == 0f)
			{
				mPrev.Stop();
				mPrev.clip = null;
			}
		}

		// The swap waits for the fade-in to finish; the old current source becomes mPrev and fades
		// out as mVolume climbs from 0 again. At speed 0.5 a crossfade takes two seconds.
		if (mVolume == 1f && mCurrent.clip != mClip)
		{
			AudioSource src = mCurrent;
			mCurrent = mPrev;
			mPrev = src;
			mVolume = 0f;

			mCurrent.clip = mClip;
			mCurrent.volume = 0f;
			mCurrent.time = (mClip != null) ? Random.Range(0f, mClip.length) : 0f;

			if (mClip != null)
			{
				mCurrent.enabled = true;
				mCurrent.Play();
			}
		}
	}
}
