// Stand-in for UnityEngine's Application (engine absent): level loading through the start's builders, quit, log callback.
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	/// <summary>Kind of a log line.</summary>
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	/// <summary>Platform the game runs on.</summary>
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	/// <summary>Receives every log line.</summary>
	public delegate void LogCallback (string condition, string stackTrace, LogType type);

	/// <summary>
	/// The running game: levels, quitting, paths, platform.
	/// </summary>

	static public class Application
	{
		static internal int mLevel = -1;
		static internal string mLevelName = "";
		static internal LogCallback mLogCallback;

		/// <summary>Always true: the game is running.</summary>
		static public bool isPlaying { get { return true; } }

		/// <summary>Index of the last loaded level (registration order of Engine.RegisterScene), -1 before the first.</summary>
		static public int loadedLevel { get { return mLevel; } }

		static public string loadedLevelName { get { return mLevelName; } }

		/// <summary>True while a level load is pending or running.</summary>
		static public bool isLoadingLevel { get { return Engine.isLoadingLevel; } }

		/// <summary>
		/// Loads the level at the end of the current frame (at once between frames): every scene object not kept by
		/// DontDestroyOnLoad is destroyed, then the level's builder runs.
		/// </summary>

		static public void LoadLevel (int index) { Engine.RequestLevel(index, null); }

		static public void LoadLevel (string name) { Engine.RequestLevel(-1, name); }

		/// <summary>Asks the frame loop to stop (Engine.quitRequested).</summary>
		static public void Quit () { Engine.mQuit = true; }

		/// <summary>Sets the one callback that receives every log line.</summary>
		static public void RegisterLogCallback (LogCallback handler) { mLogCallback = handler; }

		static public RuntimePlatform platform
		{
			get
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		static public bool runInBackground { get; set; }
		static public int targetFrameRate { get; set; }
	}
}
