// Stand-in for UnityEngine's audio (engine absent): sources keep their settings and know when their clip would still be playing; nothing is heard.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	/// <summary>
	/// A sound. Placeholder clips last one second.
	/// </summary>

	public sealed class AudioClip : Object
	{
		int mSamples = 44100;
		int mChannels = 1;
		int mFrequency = 44100;

		AudioClip () { }

		public float length { get { return (mFrequency > 0) ? (float)mSamples / mFrequency : 0f; } }
		public int samples { get { return mSamples; } }
		public int channels { get { return mChannels; } }
		public int frequency { get { return mFrequency; } }
		public bool isReadyToPlay { get { return true; } }

		/// <summary>
		/// New clip of the given number of samples per channel.
		/// </summary>

		static public AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.mSamples = Math.Max(0, lengthSamples);
			c.mChannels = Math.Max(1, channels);
			c.mFrequency = Math.Max(1, frequency);
			return c;
		}
	}

	/// <summary>
	/// Plays a clip. Playing is worked out from unscaled time: a clip that does not loop stops at its end.
	/// </summary>

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop = false;
		public bool mute = false;
		public bool playOnAwake = true;
		public bool bypassEffects = false;
		public bool bypassListenerEffects = false;
		public bool bypassReverbZones = false;
		public bool ignoreListenerVolume = false;
		public bool ignoreListenerPause = false;
		public int priority = 128;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float panLevel = 1f;
		public float pan = 0f;
		public float spread = 0f;
		public float dopplerLevel = 1f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		[NonSerialized] bool mPlaying = false;
		[NonSerialized] bool mPaused = false;
		[NonSerialized] float mStartTime = 0f;
		[NonSerialized] float mStartOffset = 0f;

		float clipLength { get { return (clip != null) ? clip.length : 0f; } }

		/// <summary>
		/// Starts playing on its own when enabled, if asked to.
		/// </summary>

		void OnEnable () { if (playOnAwake && clip != null && !isPlaying) Play(); }

		/// <summary>
		/// Seconds into the clip.
		/// </summary>

		public float time
		{
			get
			{
				if (!mPlaying) return mStartOffset;
				float t = mStartOffset + (Time.unscaledTime - mStartTime) * Mathf.Abs(pitch);
				float len = clipLength;
				if (loop && len > 0f) t = Mathf.Repeat(t, len);
				return Mathf.Min(t, len);
			}
			set
			{
				mStartOffset = Mathf.Max(0f, value);
				mStartTime = Time.unscaledTime;
			}
		}

		/// <summary>
		/// Whether the clip is playing: started, not paused, and looping or not yet at its end.
		/// </summary>

		public bool isPlaying
		{
			get
			{
				if (!mPlaying || mPaused || clip == null) return false;
				if (loop) return true;
				if (pitch == 0f) return true;
				return mStartOffset + (Time.unscaledTime - mStartTime) * Mathf.Abs(pitch) < clipLength;
			}
		}

		public void Play ()
		{
			mPlaying = true;
			mPaused = false;
			mStartTime = Time.unscaledTime;
		}

		public void Play (ulong delay) { Play(); }

		public void Stop ()
		{
			mPlaying = false;
			mPaused = false;
			mStartOffset = 0f;
		}

		public void Pause ()
		{
			if (!mPlaying) return;
			mStartOffset = time;
			mPaused = true;
		}

		public void PlayOneShot (AudioClip clip) { }
		public void PlayOneShot (AudioClip clip, float volumeScale) { }

		/// <summary>
		/// Play a clip at a point with a temporary source that goes away when the clip ends.
		/// </summary>

		static public void PlayClipAtPoint (AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

		static public void PlayClipAtPoint (AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource src = go.AddComponent<AudioSource>();
			src.clip = clip;
			src.volume = volume;
			src.Play();
			Object.Destroy(go, clip.length);
		}
	}

	/// <summary>
	/// Hears the sounds; volume is the master volume.
	/// </summary>

	public sealed class AudioListener : Behaviour
	{
		static public float volume = 1f;
		static public bool pause = false;
	}
}
