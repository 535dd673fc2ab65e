// Stand-in for UnityEngine's Random (engine absent): one seedable, repeatable generator.

namespace UnityEngine
{
	/// <summary>
	/// Engine-wide random numbers. The same seed gives the same sequence.
	/// </summary>

	public sealed class Random
	{
		static int mSeed = 0;
		static System.Random mRand = new System.Random(0);

		/// <summary>
		/// Seed of the generator; setting it restarts the sequence.
		/// </summary>

		static public int seed
		{
			get { return mSeed; }
			set { mSeed = value; mRand = new System.Random(value); }
		}

		/// <summary>
		/// Random number between 0 and 1, both included.
		/// </summary>

		static public float value { get { return (float)(mRand.Next(0, 16777217) / 16777216.0); } }

		/// <summary>
		/// Random float between min and max, both included.
		/// </summary>

		static public float Range (float min, float max) { return min + (max - min) * value; }

		/// <summary>
		/// Random int from min included to max excluded (min when they are equal).
		/// </summary>

		static public int Range (int min, int max)
		{
			if (max > min) return min + mRand.Next(max - min);
			if (max < min) return min - mRand.Next(min - max);
			return min;
		}
	}
}
