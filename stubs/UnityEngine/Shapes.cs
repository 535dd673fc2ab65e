// Stand-in for UnityEngine's collision geometry (engine absent): bounds, ray hits, closest points and contacts of the collider shapes.
using System;

namespace UnityEngine
{
	internal partial struct Shape
	{
		/// <summary>
		/// World-space box around the shape.
		/// </summary>

		public Bounds GetBounds ()
		{
			switch (kind)
			{
				case ShapeKind.Sphere: return new Bounds(a, Vector3.one * (radius * 2f));
				case ShapeKind.Box:
				{
					Vector3 ex = Vector3.zero;
					Vector3 ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward;
					for (int i = 0; i < 3; ++i) ex[i] = Mathf.Abs(ax[i]) * half.x + Mathf.Abs(ay[i]) * half.y + Mathf.Abs(az[i]) * half.z;
					return new Bounds(a, ex * 2f);
				}
				case ShapeKind.Terrain: return new Bounds(a + half * 0.5f, half);
			}
			return new Bounds(a, Vector3.zero);
		}

		/// <summary>
		/// The point of the shape (surface or inside) closest to p.
		/// </summary>

		public Vector3 ClosestPoint (Vector3 p)
		{
			switch (kind)
			{
				case ShapeKind.Sphere: return Grow(a, p, radius);
				case ShapeKind.Box: return BoxClosest(p);
				case ShapeKind.Terrain:
				{
					TerrainCollider tc = ground;
					float h;
					Vector3 n;
					if (tc == null || !tc.GetGround(p, out h, out n)) return GetBounds().ClosestPoint(p);
					return (p.y < h) ? p : new Vector3(p.x, h, p.z);
				}
			}
			return p;
		}

		static Vector3 Grow (Vector3 core, Vector3 p, float r)
		{
			Vector3 d = p - core;
			float m = d.magnitude;
			return (m <= r) ? p : core + d * (r / m);
		}

		Vector3 BoxClosest (Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rot) * (p - a);
			l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
			return a + rot * l;
		}

		/// <summary>
		/// For a point inside the box: the outward direction of the nearest face and how deep the point is.
		/// </summary>

		void BoxInside (Vector3 p, out Vector3 normal, out float depth)
		{
			Vector3 l = Quaternion.Inverse(rot) * (p - a);
			int axis = 0;
			depth = float.MaxValue;

			for (int i = 0; i < 3; ++i)
			{
				float d = half[i] - Mathf.Abs(l[i]);
				if (d < depth) { depth = d; axis = i; }
			}
			Vector3 n = Vector3.zero;
			n[axis] = (l[axis] >= 0f) ? 1f : -1f;
			normal = rot * n;
		}

		/// <summary>
		/// Cast a ray against the shape. Rays that start inside hit nothing.
		/// </summary>

		public bool Raycast (Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float dist;
			Vector3 normal;

			switch (kind)
			{
				case ShapeKind.Sphere:
					if (!RaySphere(ray, a, radius, out dist)) return false;
					normal = (ray.GetPoint(dist) - a).normalized;
					break;
				case ShapeKind.Box:
					if (!RayBox(ray, out dist, out normal)) return false;
					break;
				case ShapeKind.Terrain:
					if (!RayTerrain(ray, maxDistance, out dist, out normal)) return false;
					break;
				default: return false;
			}

			if (dist > maxDistance) return false;
			hit.distance = dist;
			hit.point = ray.GetPoint(dist);
			hit.normal = normal;
			return true;
		}

		static bool RaySphere (Ray ray, Vector3 c, float r, out float dist)
		{
			Vector3 m = ray.origin - c;
			float b = Vector3.Dot(m, ray.direction);
			float cc = Vector3.Dot(m, m) - r * r;
			dist = 0f;
			if (cc <= 0f) return false;
			if (b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			dist = -b - Mathf.Sqrt(disc);
			return dist >= 0f;
		}

		bool RayBox (Ray ray, out float dist, out Vector3 normal)
		{
			Quaternion inv = Quaternion.Inverse(rot);
			Vector3 o = inv * (ray.origin - a), d = inv * ray.direction;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = 0;
			float sign = 1f;
			dist = 0f;
			normal = Vector3.up;

			for (int i = 0; i < 3; ++i)
			{
				if (Mathf.Abs(d[i]) < 1E-09f)
				{
					if (o[i] < -half[i] || o[i] > half[i]) return false;
					continue;
				}
				float t1 = (-half[i] - o[i]) / d[i];
				float t2 = (half[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}

			// Starting inside or behind: no hit
			if (tmin < 0f) return false;
			dist = tmin;
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			normal = rot * n;
			return true;
		}

		bool RayTerrain (Ray ray, float maxDistance, out float dist, out Vector3 normal)
		{
			dist = 0f;
			normal = Vector3.up;
			TerrainCollider tc = ground;
			if (tc == null || tc.terrainData == null) return false;

			// Clip the ray to the terrain's box, then walk it in steps of about one height sample.
			float enter;
			Bounds box = GetBounds();
			if (!box.IntersectRay(ray, out enter)) return false;

			TerrainData td = tc.terrainData;
			// The terrain ray is sampled every half height cell (0.05 at the least), then refined
			// with 20 halvings, so a ridge narrower than one step can be passed over; Unity's
			// terrain raycast tests the heightfield's triangles themselves.
			float cell = Mathf.Max(0.05f, Mathf.Min(td.size.x / Mathf.Max(1, td.heightmapWidth - 1), td.size.z / Mathf.Max(1, td.heightmapHeight - 1)) * 0.5f);
			float end = Mathf.Min(maxDistance, enter + box.size.magnitude);
			float h;
			Vector3 n;
			float prevT = enter;
			Vector3 p = ray.GetPoint(enter);
			bool prevInside = tc.GetGround(p, out h, out n) && p.y < h;
			if (prevInside) return false;

			for (float t = enter + cell; ; t += cell)
			{
				if (t > end) t = end;
				p = ray.GetPoint(t);

				if (tc.GetGround(p, out h, out n) && p.y <= h)
				{
					// Refine between the last point above ground and this one
					float lo = prevT, hi = t;

					for (int i = 0; i < 20; ++i)
					{
						float mid = (lo + hi) * 0.5f;
						Vector3 mp = ray.GetPoint(mid);
						if (tc.GetGround(mp, out h, out n) && mp.y <= h) hi = mid;
						else lo = mid;
					}
					dist = hi;
					tc.GetGround(ray.GetPoint(hi), out h, out normal);
					return true;
				}
				prevT = t;
				if (t >= end) return false;
			}
		}

		/// <summary>
		/// Whether a sphere touches the shape.
		/// </summary>

		public bool OverlapsSphere (Vector3 c, float r) { return (ClosestPoint(c) - c).sqrMagnitude <= r * r; }

		/// <summary>
		/// Contact between shapes A and B: normal points from B to A, depth is how far A must move along it.
		/// </summary>

		static public bool Contact (Shape A, Shape B, out Vector3 normal, out float depth, out Vector3 point)
		{
			normal = Vector3.up;
			depth = 0f;
			point = A.a;
			if (A.kind == ShapeKind.None || B.kind == ShapeKind.None) return false;

			if (A.kind == ShapeKind.Terrain)
			{
				if (B.kind == ShapeKind.Terrain) return false;
				bool hit = TerrainContact(B, A, out normal, out depth, out point);
				normal = -normal;
				return hit;
			}
			if (B.kind == ShapeKind.Terrain) return TerrainContact(A, B, out normal, out depth, out point);

			if (A.kind == ShapeKind.Box && B.kind == ShapeKind.Box) return BoxBox(A, B, out normal, out depth, out point);

			if (A.kind == ShapeKind.Box)
			{
				bool hit = RoundBox(B, A, out normal, out depth, out point);
				normal = -normal;
				return hit;
			}
			if (B.kind == ShapeKind.Box) return RoundBox(A, B, out normal, out depth, out point);

			// Two spheres
			Vector3 pa = A.a, pb = B.a;
			Vector3 diff = pa - pb;
			float d = diff.magnitude;
			float rr = A.radius + B.radius;
			if (d >= rr) return false;
			normal = (d > 1E-06f) ? diff / d : Vector3.up;
			depth = rr - d;
			point = pb + normal * B.radius;
			return true;
		}

		/// <summary>
		/// Sphere A against box B.
		/// </summary>

		static bool RoundBox (Shape A, Shape B, out Vector3 normal, out float depth, out Vector3 point)
		{
			Vector3 onA = A.a, onB = B.BoxClosest(onA);

			Vector3 diff = onA - onB;
			float d = diff.magnitude;

			if (d > 1E-05f)
			{
				normal = diff / d;
				depth = A.radius - d;
				point = onB;
				return depth > 0f;
			}

			// The core is inside the box: leave by the nearest face.
			float inside;
			B.BoxInside(onA, out normal, out inside);
			depth = inside + A.radius;
			point = onA + normal * inside;
			return true;
		}

		/// <summary>
		/// Two boxes by separating axes; the axis of least overlap gives the normal.
		/// </summary>

		static bool BoxBox (Shape A, Shape B, out Vector3 normal, out float depth, out Vector3 point)
		{
			Vector3[] ax = { A.rot * Vector3.right, A.rot * Vector3.up, A.rot * Vector3.forward };
			Vector3[] bx = { B.rot * Vector3.right, B.rot * Vector3.up, B.rot * Vector3.forward };
			Vector3 t = A.a - B.a;
			normal = Vector3.up;
			depth = float.MaxValue;
			// The contact point is always the point of box B nearest A's centre, whatever axis
			// gives the normal. Unity's physics instead reports points on the features that
			// actually touch.
			point = B.BoxClosest(A.a);

			for (int i = 0; i < 15; ++i)
			{
				Vector3 axis;
				if (i < 3) axis = ax[i];
				else if (i < 6) axis = bx[i - 3];
				else axis = Vector3.Cross(ax[(i - 6) / 3], bx[(i - 6) % 3]);

				float len = axis.magnitude;
				if (len < 1E-05f) continue;
				axis /= len;

				float ra = A.half.x * Mathf.Abs(Vector3.Dot(ax[0], axis)) + A.half.y * Mathf.Abs(Vector3.Dot(ax[1], axis)) + A.half.z * Mathf.Abs(Vector3.Dot(ax[2], axis));
				float rb = B.half.x * Mathf.Abs(Vector3.Dot(bx[0], axis)) + B.half.y * Mathf.Abs(Vector3.Dot(bx[1], axis)) + B.half.z * Mathf.Abs(Vector3.Dot(bx[2], axis));
				float dist = Vector3.Dot(t, axis);
				float overlap = ra + rb - Mathf.Abs(dist);
				if (overlap <= 0f) return false;

				if (overlap < depth)
				{
					depth = overlap;
					normal = (dist >= 0f) ? axis : -axis;
				}
			}
			return true;
		}

		/// <summary>
		/// Shape A (not terrain) against terrain B: the deepest sample point below the ground.
		/// </summary>

		static bool TerrainContact (Shape A, Shape B, out Vector3 normal, out float depth, out Vector3 point)
		{
			normal = Vector3.up;
			depth = 0f;
			point = A.a;
			TerrainCollider tc = B.ground;
			if (tc == null || tc.terrainData == null) return false;

			Vector3[] pts;
			float r = A.radius;

			if (A.kind == ShapeKind.Box)
			{
				// A box is tested only at its eight corners and its centre, so ground that rises
				// under a face or an edge between the corners gives no contact. Unity tests the
				// whole box against the terrain.
				pts = new Vector3[9];
				int n = 0;
				for (int x = -1; x <= 1; x += 2)
					for (int y = -1; y <= 1; y += 2)
						for (int z = -1; z <= 1; z += 2)
							pts[n++] = A.a + A.rot * new Vector3(A.half.x * x, A.half.y * y, A.half.z * z);
				pts[8] = A.a;
				r = 0f;
			}
			else pts = new Vector3[] { A.a };

			bool found = false;

			foreach (Vector3 p in pts)
			{
				float h;
				Vector3 n;
				if (!tc.GetGround(p, out h, out n)) continue;
				float pen = r - (p.y - h) * n.y;

				if (pen > depth)
				{
					depth = pen;
					normal = n;
					point = new Vector3(p.x, h, p.z);
					found = true;
				}
			}
			return found;
		}
	}
}
