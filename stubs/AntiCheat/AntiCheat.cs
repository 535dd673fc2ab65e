// Stand-in for the anti-cheat add-on (absent): the obscured int keeps its value; the detectors never fire on their own.

using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// An int stored in memory in a hidden form; here simply the int.
	/// </summary>

	public struct ObscuredInt
	{
		int mValue;

		ObscuredInt (int value) { mValue = value; }

		static public implicit operator ObscuredInt (int value) { return new ObscuredInt(value); }
		static public implicit operator int (ObscuredInt value) { return value.mValue; }

		public override string ToString () { return mValue.ToString(); }
	}
}

namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// Watches for tampering with obscured values: nothing tampers here, so it never calls back.
	/// </summary>

	static public class ObscuredCheatingDetector
	{
		/// <summary>
		/// Start watching; the callback would run on detection.
		/// </summary>

		static public void StartDetection (Action callback) { }
	}

	/// <summary>
	/// Watches for a sped-up clock: time is simulated here, so it never calls back.
	/// </summary>

	static public class SpeedHackDetector
	{
		/// <summary>
		/// Start watching; the callback would run on detection.
		/// </summary>

		static public void StartDetection (Action callback) { }
	}
}
