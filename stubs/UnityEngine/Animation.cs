// Stand-in for UnityEngine's legacy Animation (engine absent): clips and states with their timing worked out from game time; nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	/// <summary>
	/// Animation data. Placeholder clips last one second; "Ship Death" (the sinking, after which the
	/// game destroys the ship, and whose art outlasts the cargo and loot the sinking ship drops up to
	/// 10.6 seconds after its death) lasts 12 seconds.
	/// </summary>

	public sealed class AnimationClip : Object
	{
		float mLength = 1f;

		public AnimationClip () { }

		public float length { get { return (mName == "Ship Death") ? 12f : mLength; } }
		public WrapMode wrapMode = WrapMode.Default;
		public bool legacy = true;
	}

	/// <summary>
	/// One clip on an Animation: its time runs with game time while it is enabled.
	/// </summary>

	public sealed class AnimationState
	{
		internal Animation mOwner;
		float mTime = 0f;
		float mSince = 0f;
		bool mEnabled = false;

		public AnimationClip clip;
		public string name;
		public float speed = 1f;
		public float weight = 0f;
		public int layer = 0;
		public WrapMode wrapMode = WrapMode.Default;

		public float length { get { return (clip != null) ? clip.length : 0f; } }

		WrapMode wrap
		{
			get
			{
				if (wrapMode != WrapMode.Default) return wrapMode;
				if (clip != null && clip.wrapMode != WrapMode.Default) return clip.wrapMode;
				return (mOwner != null) ? mOwner.wrapMode : WrapMode.Default;
			}
		}

		/// <summary>
		/// Playing: a clip that plays once turns itself off at its end.
		/// </summary>

		public bool enabled
		{
			get
			{
				if (!mEnabled) return false;
				WrapMode w = wrap;

				if ((w == WrapMode.Default || w == WrapMode.Once) && speed != 0f && length >= 0f)
				{
					float t = rawTime;
					if (t >= length || t < 0f) return false;
				}
				return true;
			}
			set
			{
				if (value == mEnabled) return;
				mTime = rawTime;
				mSince = Time.time;
				mEnabled = value;
			}
		}

		float rawTime { get { return mEnabled ? mTime + (Time.time - mSince) * speed : mTime; } }

		/// <summary>
		/// Seconds into the clip.
		/// </summary>

		public float time
		{
			get { return rawTime; }
			set { mTime = value; mSince = Time.time; }
		}

		/// <summary>
		/// Time as a fraction of the clip's length.
		/// </summary>

		public float normalizedTime
		{
			get { return (length > 0f) ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	/// <summary>
	/// Legacy animation player: a set of named states, enumerable.
	/// </summary>

	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode = WrapMode.Default;
		[SerializeField] List<AnimationClip> mClips = new List<AnimationClip>();
		[SerializeField] List<string> mNames = new List<string>();
		[NonSerialized] List<AnimationState> mStates;

		List<AnimationState> states
		{
			get
			{
				if (mStates == null)
				{
					mStates = new List<AnimationState>();
					for (int i = 0; i < mClips.Count; ++i) MakeState(mClips[i], mNames[i]);
				}
				return mStates;
			}
		}

		AnimationState MakeState (AnimationClip c, string name)
		{
			AnimationState s = new AnimationState();
			s.mOwner = this;
			s.clip = c;
			s.name = name;
			states.Add(s);
			return s;
		}

		/// <summary>
		/// Plays the default clip when enabled, if asked to.
		/// </summary>

		void OnEnable () { if (playAutomatically && clip != null && !isPlaying) Play(); }

		/// <summary>
		/// State of the named clip, or null.
		/// </summary>

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}

		public IEnumerator GetEnumerator () { return states.ToArray().GetEnumerator(); }

		/// <summary>
		/// Add a clip under a name (replacing a clip of that name).
		/// </summary>

		public void AddClip (AnimationClip clip, string newName)
		{
			if (clip == null) return;
			RemoveClip(newName);
			mClips.Add(clip);
			mNames.Add(newName);
			MakeState(clip, newName);
		}

		public void RemoveClip (string clipName)
		{
			int i = mNames.IndexOf(clipName);
			if (i < 0) return;
			mClips.RemoveAt(i);
			mNames.RemoveAt(i);
			states.RemoveAll(s => s.name == clipName);
		}

		/// <summary>
		/// Whether any clip is playing.
		/// </summary>

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states) if (s.enabled) return true;
				return false;
			}
		}

		/// <summary>
		/// Play the default clip from its start.
		/// </summary>

		public bool Play ()
		{
			if (clip == null) return false;
			foreach (AnimationState s in states) if (s.clip == clip) return Play(s.name);
			AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play (PlayMode mode) { return Play(); }
		public bool Play (string animation, PlayMode mode) { return Play(animation); }

		/// <summary>
		/// Play the named clip from its start, stopping the others.
		/// </summary>

		public bool Play (string animation)
		{
			AnimationState st = this[animation];
			if (st == null) return false;

			foreach (AnimationState s in states)
			{
				if (s == st) continue;
				s.enabled = false;
				s.weight = 0f;
			}
			st.time = 0f;
			st.weight = 1f;
			st.enabled = true;
			return true;
		}

		public void Stop () { foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }

		public void Stop (string name)
		{
			AnimationState s = this[name];
			if (s != null) { s.enabled = false; s.time = 0f; }
		}

		/// <summary>
		/// Pose the object at the states' current times (nothing to pose here).
		/// </summary>

		public void Sample () { }
	}
}
