// Stand-in for UnityEngine's Time (engine absent): simulated time, one frame = 0.02 s, scaled by timeScale.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Simulated time. Inside FixedUpdate, time and deltaTime are the fixed-step values, as in the engine.
	/// </summary>

	static public class Time
	{
		static internal float mTimeScale = 1f;
		static internal float mFixedDelta = 0.02f;

		/// <summary>Game time of this frame (scaled), in seconds.</summary>
		static public float time { get { return (float)(Engine.mInFixed ? Engine.mFixedTime : Engine.mTime); } }

		/// <summary>Game time of the last frame step (scaled); the fixed step inside FixedUpdate.</summary>
		static public float deltaTime { get { return Engine.mInFixed ? mFixedDelta : Engine.mDelta; } }

		static public float fixedDeltaTime { get { return mFixedDelta; } set { mFixedDelta = value; } }
		static public float unscaledTime { get { return (float)Engine.mUnscaled; } }
		static public float unscaledDeltaTime { get { return Engine.mFrame > 0 ? Engine.frameStep : 0f; } }

		/// <summary>Simulated time since the start (or the last Engine.Reset), unscaled.</summary>
		static public float realtimeSinceStartup { get { return (float)Engine.mUnscaled; } }

		/// <summary>Speed of game time; 0 pauses it (and FixedUpdate, Invoke, WaitForSeconds).</summary>
		static public float timeScale { get { return mTimeScale; } set { mTimeScale = Math.Max(0f, value); } }

		/// <summary>Number of frames run.</summary>
		static public int frameCount { get { return Engine.mFrame; } }
	}
}
