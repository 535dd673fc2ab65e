// Stand-in for UnityEngine's Rect, Bounds, Plane, Ray, RaycastHit and LayerMask (engine absent): geometry values and the layer name table.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// 2D rectangle: position of the lower-left corner and size.
	/// </summary>

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect (float left, float top, float width, float height) { x = left; y = top; this.width = width; this.height = height; }

		static public bool operator == (Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		static public bool operator != (Rect a, Rect b) { return !(a == b); }
		public override bool Equals (object other) { return other is Rect && this == (Rect)other; }
		public override int GetHashCode () { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }

		public override string ToString ()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}

	/// <summary>
	/// Axis-aligned bounding box.
	/// </summary>

	public struct Bounds
	{
		Vector3 mCenter;
		Vector3 mExtents;

		public Bounds (Vector3 center, Vector3 size) { mCenter = center; mExtents = size * 0.5f; }

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 size { get { return mExtents * 2f; } set { mExtents = value * 0.5f; } }
		public Vector3 extents { get { return mExtents; } set { mExtents = value; } }
		public Vector3 min { get { return mCenter - mExtents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return mCenter + mExtents; } set { SetMinMax(min, value); } }

		public void SetMinMax (Vector3 min, Vector3 max)
		{
			mExtents = (max - min) * 0.5f;
			mCenter = min + mExtents;
		}

		/// <summary>
		/// Grow the box to include the point.
		/// </summary>

		public void Encapsulate (Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }

		/// <summary>
		/// Grow the box to include another box.
		/// </summary>

		public void Encapsulate (Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public bool Intersects (Bounds bounds)
		{
			Vector3 a = min, b = max, c = bounds.min, d = bounds.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}

		/// <summary>
		/// The point of the box closest to the given point.
		/// </summary>

		public Vector3 ClosestPoint (Vector3 point) { return Vector3.Max(min, Vector3.Min(max, point)); }

		/// <summary>
		/// Whether the ray hits the box; distance is how far along the ray.
		/// </summary>

		public bool IntersectRay (Ray ray, out float distance)
		{
			Vector3 a = min, b = max, o = ray.origin, d = ray.direction;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			distance = 0f;

			for (int i = 0; i < 3; ++i)
			{
				if (Mathf.Abs(d[i]) < 1E-08f)
				{
					if (o[i] < a[i] || o[i] > b[i]) return false;
					continue;
				}
				float t1 = (a[i] - o[i]) / d[i];
				float t2 = (b[i] - o[i]) / d[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmax < 0f) return false;
			distance = (tmin > 0f) ? tmin : 0f;
			return true;
		}

		static public bool operator == (Bounds a, Bounds b) { return a.center == b.center && a.extents == b.extents; }
		static public bool operator != (Bounds a, Bounds b) { return !(a == b); }
		public override bool Equals (object other) { return other is Bounds && this == (Bounds)other; }
		public override int GetHashCode () { return mCenter.GetHashCode() ^ (mExtents.GetHashCode() << 2); }

		public override string ToString ()
		{
			return string.Format("Center: {0}, Extents: {1}", mCenter, mExtents);
		}
	}

	/// <summary>
	/// A ray: origin and normalized direction.
	/// </summary>

	public struct Ray
	{
		Vector3 mOrigin;
		Vector3 mDirection;

		public Ray (Vector3 origin, Vector3 direction) { mOrigin = origin; mDirection = direction.normalized; }

		public Vector3 origin { get { return mOrigin; } set { mOrigin = value; } }
		public Vector3 direction { get { return mDirection; } set { mDirection = value.normalized; } }

		/// <summary>
		/// The point at the given distance along the ray.
		/// </summary>

		public Vector3 GetPoint (float distance) { return mOrigin + mDirection * distance; }

		public override string ToString () { return string.Format("Origin: {0}, Dir: {1}", mOrigin, mDirection); }
	}

	/// <summary>
	/// Infinite plane: normal and distance from the origin.
	/// </summary>

	public struct Plane
	{
		Vector3 mNormal;
		float mDistance;

		public Plane (Vector3 inNormal, Vector3 inPoint)
		{
			mNormal = inNormal.normalized;
			mDistance = -Vector3.Dot(mNormal, inPoint);
		}

		public Plane (Vector3 inNormal, float d)
		{
			mNormal = inNormal.normalized;
			mDistance = d;
		}

		/// <summary>
		/// Intersect a ray with the plane. Returns false when parallel or when the plane is behind the ray
		/// (then enter is negative, or 0 when parallel).
		/// </summary>

		public bool Raycast (Ray ray, out float enter)
		{
			float a = Vector3.Dot(ray.direction, mNormal);
			float num = -Vector3.Dot(ray.origin, mNormal) - mDistance;

			if (Mathf.Approximately(a, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = num / a;
			return enter > 0f;
		}
	}

	/// <summary>
	/// What a physics ray hit.
	/// </summary>

	public struct RaycastHit
	{
		internal Collider mCollider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return mCollider; } }
	}

	/// <summary>
	/// Bit mask of layers, with the layer name table.
	/// </summary>

	public struct LayerMask
	{
		int mMask;

		/// <summary>
		/// Layer names: Unity's built-in ones and the game's own on free numbers 8 and above.
		/// </summary>

		static readonly string[] mNames = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Terrain", "Hull", "Projectile", "Sail Cloth", "", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
		};

		static public implicit operator int (LayerMask mask) { return mask.mMask; }
		static public implicit operator LayerMask (int intVal) { LayerMask m; m.mMask = intVal; return m; }

		/// <summary>
		/// Layer number of the named layer, or -1.
		/// </summary>

		static public int NameToLayer (string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < mNames.Length; ++i) if (mNames[i] == layerName) return i;
			return -1;
		}
	}
}
