// Stand-in for UnityEngine's AnimationCurve and Keyframe (engine absent): Hermite curves evaluated as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// One key of an animation curve.
	/// </summary>

	public struct Keyframe
	{
		float mTime;
		float mValue;
		float mIn;
		float mOut;

		public Keyframe (float time, float value) { mTime = time; mValue = value; mIn = 0f; mOut = 0f; tangentMode = 0; }

		public float time { get { return mTime; } set { mTime = value; } }
		public float value { get { return mValue; } set { mValue = value; } }
		public float inTangent { get { return mIn; } set { mIn = value; } }
		public float outTangent { get { return mOut; } set { mOut = value; } }
		public int tangentMode { get; set; }
	}

	/// <summary>
	/// Curve through keys, with cubic Hermite segments shaped by the keys' tangents. Outside the keys
	/// the end values hold.
	/// </summary>

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] List<Keyframe> mKeys = new List<Keyframe>();

		public AnimationCurve () { }
		public AnimationCurve (params Keyframe[] keys) { this.keys = keys; }

		/// <summary>
		/// Copy of the keys, sorted by time. Setting replaces them.
		/// </summary>

		public Keyframe[] keys
		{
			get { return mKeys.ToArray(); }
			set
			{
				mKeys.Clear();
				if (value != null) mKeys.AddRange(value);
				mKeys.Sort(delegate (Keyframe a, Keyframe b) { return a.time.CompareTo(b.time); });
			}
		}

		/// <summary>
		/// Add a key; returns its index, or -1 if a key already sits at that time.
		/// </summary>

		public int AddKey (Keyframe key)
		{
			int i = 0;

			for (; i < mKeys.Count; ++i)
			{
				if (mKeys[i].time == key.time) return -1;
				if (mKeys[i].time > key.time) break;
			}
			mKeys.Insert(i, key);
			return i;
		}

		/// <summary>
		/// Add a key with smooth tangents (the slope through its neighbours); the neighbours' tangents are smoothed too.
		/// </summary>

		public int AddKey (float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));

			if (index != -1)
			{
				for (int i = index - 1; i <= index + 1; ++i) SmoothTangents(i);
			}
			return index;
		}

		void SmoothTangents (int i)
		{
			if (i < 0 || i >= mKeys.Count) return;
			Keyframe k = mKeys[i];
			float slope = 0f;

			if (mKeys.Count > 1)
			{
				Keyframe a = mKeys[(i > 0) ? i - 1 : i];
				Keyframe b = mKeys[(i + 1 < mKeys.Count) ? i + 1 : i];
				float dt = b.time - a.time;
				if (dt != 0f) slope = (b.value - a.value) / dt;
			}
			k.inTangent = slope;
			k.outTangent = slope;
			mKeys[i] = k;
		}

		/// <summary>
		/// Value of the curve at the given time.
		/// </summary>

		public float Evaluate (float time)
		{
			int n = mKeys.Count;
			if (n == 0) return 0f;
			if (time <= mKeys[0].time) return mKeys[0].value;
			if (time >= mKeys[n - 1].time) return mKeys[n - 1].value;

			int i = 1;
			while (i < n - 1 && mKeys[i].time < time) ++i;

			Keyframe k0 = mKeys[i - 1];
			Keyframe k1 = mKeys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;

			// An infinite tangent makes a step.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
		}
	}
}
