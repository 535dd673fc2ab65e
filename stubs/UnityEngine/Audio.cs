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
		int mFrequency = 44100;

		AudioClip () { }

		public float length { get { return (mFrequency > 0) ? (float)mSamples / mFrequency : 0f; } }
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
		public bool playOnAwake = true;
		public bool bypassEffects = false;
		public int priority = 128;
		public float maxDistance = 500f;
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

		public void PlayOneShot (AudioClip clip, float volumeScale) { }
	}
}
