// Stand-in for UnityEngine's Random (engine absent): one seedable, repeatable generator.
using System;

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

		/// <summary>
		/// Random point inside a sphere of radius 1.
		/// </summary>

		static public Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v = onUnitSphere;
				return v * (float)Math.Pow(value, 1.0 / 3.0);
			}
		}

		/// <summary>
		/// Random point on the surface of a sphere of radius 1.
		/// </summary>

		static public Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float a = Range(0f, Mathf.PI * 2f);
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}

		/// <summary>
		/// Random point inside a circle of radius 1.
		/// </summary>

		static public Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, Mathf.PI * 2f);
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
			}
		}

		/// <summary>
		/// Random rotation.
		/// </summary>

		static public Quaternion rotation
		{
			get
			{
				float u1 = value, u2 = Range(0f, Mathf.PI * 2f), u3 = Range(0f, Mathf.PI * 2f);
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}
	}
}
