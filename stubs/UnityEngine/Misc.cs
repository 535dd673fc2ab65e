// Stand-in for UnityEngine's yield instructions, Screen and SystemInfo (engine absent).
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>Base of what a coroutine can yield.</summary>
	public class YieldInstruction { }

	/// <summary>Resumes the coroutine after that many seconds of game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds (float seconds) { mSeconds = seconds; }
	}

	/// <summary>Resumes the coroutine at the end of the frame.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// A running coroutine; yielding it waits until it ends.
	/// </summary>

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal string mMethod;
		internal bool mDone = false;
		internal bool mEndOfFrame = false;
		internal int mFrame;
		internal double mResumeAt = -1.0;
		internal Coroutine mWaitFor;
		internal AsyncOperation mAsync;

		internal Coroutine (MonoBehaviour owner, IEnumerator routine, string method) { mOwner = owner; mRoutine = routine; mMethod = method; }
	}

	/// <summary>
	/// Progress of a background operation; yielding it waits until isDone. Done at once unless made otherwise.
	/// </summary>

	public class AsyncOperation : YieldInstruction
	{
		internal bool mDone = true;
		internal float mProgress = 1f;

		public bool isDone { get { return mDone; } }
		public float progress { get { return mProgress; } }
	}

	/// <summary>
	/// The screen: 1280x720 until SetResolution; cursor flags kept.
	/// </summary>

	static public class Screen
	{
		static int mWidth = 1280;
		static int mHeight = 720;

		static public int width { get { return mWidth; } }
		static public int height { get { return mHeight; } }
		static public bool fullScreen { get; set; }
		static public bool showCursor { get; set; } = true;
		static public bool lockCursor { get; set; }
		static public int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		/// <summary>Changes the screen size.</summary>
		static public void SetResolution (int width, int height, bool fullscreen, int preferredRefreshRate = 0)
		{
			mWidth = width;
			mHeight = height;
			fullScreen = fullscreen;
		}

		static internal void Clear () { mWidth = 1280; mHeight = 720; fullScreen = false; showCursor = true; lockCursor = false; }
	}

	/// <summary>Values of Screen.sleepTimeout.</summary>
	static public class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>
	/// The machine.
	/// </summary>

	static public class SystemInfo
	{
		/// <summary>Stable per machine: a hash of the machine's name.</summary>
		static public string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
