// Stand-in for UnityEngine's Debug (engine absent): log lines to the console and to the log callback.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Logging: Log goes to standard output, warnings, errors and exceptions to standard error; each line also
	/// reaches the callback given to Application.RegisterLogCallback.
	/// </summary>

	static public class Debug
	{
		static bool mInCallback = false;

		static public void Log (object message) { Write(message, LogType.Log); }
		static public void LogWarning (object message) { Write(message, LogType.Warning); }
		static public void LogWarning (object message, Object context) { Write(message, LogType.Warning); }
		static public void LogError (object message) { Write(message, LogType.Error); }
		static public void LogError (object message, Object context) { Write(message, LogType.Error); }
		static public void LogException (Exception exception) { LogException(exception, null); }

		static public void LogException (Exception exception, Object context)
		{
			Console.Error.WriteLine("Exception: " + exception);
			Callback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write (object message, LogType type)
		{
			string text = (message != null) ? message.ToString() : "Null";
			if (type == LogType.Log) Console.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text);
			Callback(text, (type == LogType.Log) ? "" : new StackTrace(2, false).ToString(), type);
		}

		static void Callback (string text, string stack, LogType type)
		{
			LogCallback cb = Application.mLogCallback;
			if (cb == null || mInCallback) return;
			mInCallback = true;
			try { cb(text, stack, type); }
			catch (Exception e) { Console.Error.WriteLine("Exception in the log callback: " + e); }
			finally { mInCallback = false; }
		}
	}
}
