// Stand-in for UnityEngine's Mathf (engine absent): float math helpers with Unity's rules (halves round to even, Lerp clamped).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Float math helpers.
	/// </summary>

	public struct Mathf
	{
		public const float PI = 3.14159274f;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;
		static public readonly float Epsilon = float.Epsilon;

		static public float Sin (float f) { return (float)Math.Sin(f); }
		static public float Cos (float f) { return (float)Math.Cos(f); }
		static public float Tan (float f) { return (float)Math.Tan(f); }
		static public float Asin (float f) { return (float)Math.Asin(f); }
		static public float Atan (float f) { return (float)Math.Atan(f); }
		static public float Sqrt (float f) { return (float)Math.Sqrt(f); }
		static public float Abs (float f) { return Math.Abs(f); }
		static public int Abs (int value) { return Math.Abs(value); }
		static public float Pow (float f, float p) { return (float)Math.Pow(f, p); }
		static public float Exp (float power) { return (float)Math.Exp(power); }
		static public float Log (float f) { return (float)Math.Log(f); }
		static public float Floor (float f) { return (float)Math.Floor(f); }

		/// <summary>
		/// Round to the nearest whole number; halves go to the even neighbour.
		/// </summary>

		static public float Round (float f) { return (float)Math.Round(f); }
		static public int CeilToInt (float f) { return (int)Math.Ceiling(f); }
		static public int FloorToInt (float f) { return (int)Math.Floor(f); }

		/// <summary>
		/// Round to the nearest int; halves go to the even neighbour (2.5 gives 2, 3.5 gives 4).
		/// </summary>

		static public int RoundToInt (float f) { return (int)Math.Round(f); }

		/// <summary>
		/// 1 for zero or positive values, -1 for negative ones.
		/// </summary>

		static public float Sign (float f) { return (f >= 0f) ? 1f : -1f; }

		static public float Min (float a, float b) { return (a < b) ? a : b; }
		static public int Min (int a, int b) { return (a < b) ? a : b; }
		static public float Max (float a, float b) { return (a > b) ? a : b; }
		static public int Max (int a, int b) { return (a > b) ? a : b; }

		static public float Clamp (float value, float min, float max)
		{
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}

		static public int Clamp (int value, int min, int max)
		{
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}

		static public float Clamp01 (float value)
		{
			if (value < 0f) return 0f;
			if (value > 1f) return 1f;
			return value;
		}

		/// <summary>
		/// Linear interpolation with t clamped to 0..1.
		/// </summary>

		static public float Lerp (float from, float to, float t) { return from + (to - from) * Clamp01(t); }

		/// <summary>
		/// Where value lies between a and b, as 0..1.
		/// </summary>

		static public float InverseLerp (float from, float to, float value)
		{
			if (from < to)
			{
				if (value < from) return 0f;
				if (value > to) return 1f;
				value -= from;
				value /= (to - from);
				return value;
			}
			if (from <= to) return 0f;
			if (value < to) return 1f;
			if (value > from) return 0f;
			return 1f - (value - to) / (from - to);
		}

		static public float MoveTowards (float current, float target, float maxDelta)
		{
			if (Abs(target - current) <= maxDelta) return target;
			return current + Sign(target - current) * maxDelta;
		}

		static public float MoveTowardsAngle (float current, float target, float maxDelta)
		{
			float delta = DeltaAngle(current, target);
			if (-maxDelta < delta && delta < maxDelta) return target;
			target = current + delta;
			return MoveTowards(current, target, maxDelta);
		}

		/// <summary>
		/// Shortest difference between two angles in degrees (-180..180).
		/// </summary>

		static public float DeltaAngle (float current, float target)
		{
			float num = Repeat(target - current, 360f);
			if (num > 180f) num -= 360f;
			return num;
		}

		/// <summary>
		/// Loop the value so it is never larger than length and never below 0.
		/// </summary>

		static public float Repeat (float t, float length) { return t - Floor(t / length) * length; }

		/// <summary>
		/// Whether two floats are equal within a small relative tolerance.
		/// </summary>

		static public bool Approximately (float a, float b)
		{
			return Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f);
		}

		static public int NextPowerOfTwo (int value)
		{
			int p = 1;
			while (p < value) p <<= 1;
			return p;
		}

		static public int ClosestPowerOfTwo (int value)
		{
			if (value <= 1) return 1;
			int hi = NextPowerOfTwo(value);
			int lo = hi >> 1;
			return (value - lo < hi - value) ? lo : hi;
		}

		static int[] mPerm;

		/// <summary>
		/// 2D gradient noise in 0..1 (0.5 on whole-number coordinates), repeating every 256 units.
		/// </summary>

		static public float PerlinNoise (float x, float y)
		{
			if (mPerm == null)
			{
				// A fixed shuffle, so the noise is the same on every run.
				int[] p = new int[512];
				for (int i = 0; i < 256; ++i) p[i] = i;
				uint s = 2463534242u;

				for (int i = 255; i > 0; --i)
				{
					s ^= s << 13; s ^= s >> 17; s ^= s << 5;
					int j = (int)(s % (uint)(i + 1));
					int t = p[i]; p[i] = p[j]; p[j] = t;
				}
				for (int i = 0; i < 256; ++i) p[256 + i] = p[i];
				mPerm = p;
			}

			double fx = Math.Floor(x), fy = Math.Floor(y);
			int xi = (int)(((long)fx) & 255), yi = (int)(((long)fy) & 255);
			double xf = x - fx, yf = y - fy;
			double u = Fade(xf), v = Fade(yf);
			int[] pm = mPerm;
			int aa = pm[pm[xi] + yi], ab = pm[pm[xi] + yi + 1];
			int ba = pm[pm[xi + 1] + yi], bb = pm[pm[xi + 1] + yi + 1];
			double x1 = Lerpd(Grad(aa, xf, yf), Grad(ba, xf - 1, yf), u);
			double x2 = Lerpd(Grad(ab, xf, yf - 1), Grad(bb, xf - 1, yf - 1), u);
			double n = Lerpd(x1, x2, v);
			return Clamp01((float)(n * 0.5 + 0.5));
		}

		static double Fade (double t) { return t * t * t * (t * (t * 6 - 15) + 10); }
		static double Lerpd (double a, double b, double t) { return a + (b - a) * t; }

		static double Grad (int hash, double x, double y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
	}
}
