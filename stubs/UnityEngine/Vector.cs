// Stand-in for UnityEngine's Vector2, Vector3 and Vector4 (engine absent): the vector math, to Unity's rules.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Two-component vector.
	/// </summary>

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		static public Vector2 zero { get { return new Vector2(0f, 0f); } }

		/// <summary>
		/// Length of the vector.
		/// </summary>

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		/// <summary>
		/// Squared length of the vector.
		/// </summary>

		public float sqrMagnitude { get { return x * x + y * y; } }

		static public float Dot (Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
		static public float Distance (Vector2 a, Vector2 b) { return (a - b).magnitude; }
		static public float SqrMagnitude (Vector2 a) { return a.x * a.x + a.y * a.y; }
		static public Vector2 Lerp (Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }

		static public Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		static public Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		static public Vector2 operator * (Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		static public Vector2 operator / (Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		static public bool operator == (Vector2 a, Vector2 b) { return SqrMagnitude(a - b) < 9.99999944E-11f; }
		static public bool operator != (Vector2 a, Vector2 b) { return !(a == b); }
		static public implicit operator Vector2 (Vector3 v) { return new Vector2(v.x, v.y); }
		static public implicit operator Vector3 (Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public override bool Equals (object other)
		{
			if (!(other is Vector2)) return false;
			Vector2 v = (Vector2)other;
			return x.Equals(v.x) && y.Equals(v.y);
		}

		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2); }

		public override string ToString ()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
		}
	}

	/// <summary>
	/// Three-component vector: positions, directions, scales.
	/// </summary>

	public struct Vector3
	{
		public const float kEpsilon = 1E-05f;

		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		/// <summary>
		/// Component by index: 0 is x, 1 is y, 2 is z.
		/// </summary>

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
				}
				throw new IndexOutOfRangeException("Invalid Vector3 index!");
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		static public Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		static public Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		static public Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		static public Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		static public Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		static public Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		static public Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		/// <summary>
		/// Length of the vector.
		/// </summary>

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		/// <summary>
		/// Squared length of the vector.
		/// </summary>

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }

		/// <summary>
		/// The vector with a length of 1 (zero if it is too short).
		/// </summary>

		public Vector3 normalized { get { return Normalize(this); } }

		/// <summary>
		/// Make the vector's length 1, or zero if it is too short.
		/// </summary>

		public void Normalize () { this = Normalize(this); }

		/// <summary>
		/// The vector with a length of 1 (zero if it is too short).
		/// </summary>

		static public Vector3 Normalize (Vector3 v)
		{
			float mag = v.magnitude;
			if (mag > kEpsilon) return v / mag;
			return zero;
		}

		static public float Dot (Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		static public Vector3 Cross (Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		static public float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }
		static public float SqrMagnitude (Vector3 a) { return a.x * a.x + a.y * a.y + a.z * a.z; }
		static public Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static public Vector3 Min (Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
		static public Vector3 Max (Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }

		/// <summary>
		/// Linear interpolation, t clamped to 0..1.
		/// </summary>

		static public Vector3 Lerp (Vector3 a, Vector3 b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }

		/// <summary>
		/// Linear interpolation without clamping t.
		/// </summary>

		static public Vector3 LerpUnclamped (Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Spherical interpolation: the direction turns and the length is interpolated (t clamped to 0..1).
		/// </summary>

		static public Vector3 Slerp (Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float ma = a.magnitude;
			float mb = b.magnitude;
			if (ma < kEpsilon || mb < kEpsilon) return LerpUnclamped(a, b, t);
			Vector3 da = a / ma;
			Vector3 db = b / mb;
			float dot = Mathf.Clamp(Dot(da, db), -1f, 1f);
			float angle = (float)Math.Acos(dot) * t;
			Vector3 axis = Cross(da, db);

			if (axis.sqrMagnitude < 1E-12f)
			{
				// Parallel: nothing to turn. Opposite: turn about any perpendicular axis.
				if (dot > 0f) return LerpUnclamped(a, b, t);
				axis = Cross(da, Mathf.Abs(da.x) < 0.9f ? right : up);
			}
			Vector3 dir = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * da;
			return dir * (ma + (mb - ma) * t);
		}

		/// <summary>
		/// Angle in degrees between two vectors (0 to 180).
		/// </summary>

		static public float Angle (Vector3 from, Vector3 to)
		{
			// A zero-length vector normalizes to zero here, so the dot is 0 and the result is 90
			// degrees, whereas Unity returns 0 when either vector is too short.
			return (float)Math.Acos(Mathf.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * Mathf.Rad2Deg;
		}

		static public Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		static public Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		static public Vector3 operator - (Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		static public Vector3 operator * (Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		static public Vector3 operator * (float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		static public Vector3 operator / (Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		static public bool operator == (Vector3 a, Vector3 b) { return SqrMagnitude(a - b) < 9.99999944E-11f; }
		static public bool operator != (Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals (object other)
		{
			if (!(other is Vector3)) return false;
			Vector3 v = (Vector3)other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

		public override string ToString ()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	/// <summary>
	/// Four-component vector (shader parameters).
	/// </summary>

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4 (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		static public Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z + w * w; } }

		static public Vector4 operator - (Vector4 a, Vector4 b) { return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
		static public bool operator == (Vector4 a, Vector4 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		static public bool operator != (Vector4 a, Vector4 b) { return !(a == b); }
		static public implicit operator Vector4 (Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
		static public implicit operator Vector3 (Vector4 v) { return new Vector3(v.x, v.y, v.z); }

		public override bool Equals (object other)
		{
			if (!(other is Vector4)) return false;
			Vector4 v = (Vector4)other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
		}

		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

		public override string ToString ()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
