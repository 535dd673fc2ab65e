// Stand-in for UnityEngine's Physics (engine absent): queries over the collider shapes and the fixed step that moves bodies, resolves contacts and sends the trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// How a force is applied.
	/// </summary>

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5,
	}

	/// <summary>
	/// Axes a rigidbody may not move or turn along.
	/// </summary>

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126,
	}

	public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

	/// <summary>
	/// Surface friction and bounce.
	/// </summary>

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float bounciness = 0f;
		public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
		public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

		public PhysicMaterial () { }

		static internal float Combine (float a, float b, PhysicMaterialCombine ca, PhysicMaterialCombine cb)
		{
			PhysicMaterialCombine c = (PhysicMaterialCombine)Math.Max((int)ca, (int)cb);
			switch (c)
			{
				case PhysicMaterialCombine.Multiply: return a * b;
				case PhysicMaterialCombine.Minimum: return Mathf.Min(a, b);
				case PhysicMaterialCombine.Maximum: return Mathf.Max(a, b);
			}
			return (a + b) * 0.5f;
		}
	}

	/// <summary>
	/// One point where two colliders touch.
	/// </summary>

	public struct ContactPoint
	{
		internal Vector3 mPoint, mNormal;
		internal Collider mThis, mOther;

		public Vector3 point { get { return mPoint; } }
	}

	/// <summary>
	/// What OnCollisionEnter / OnCollisionExit receive: the other collider and how the two met.
	/// </summary>

	public class Collision
	{
		internal Collider mCollider;
		internal Vector3 mRelVel;
		internal ContactPoint[] mContacts;

		public GameObject gameObject { get { return (mCollider != null) ? mCollider.gameObject : null; } }
		public Rigidbody rigidbody { get { return (mCollider != null) ? mCollider.attachedRigidbody : null; } }
		public Vector3 relativeVelocity { get { return mRelVel; } }
		public ContactPoint[] contacts { get { return mContacts; } }
	}

	/// <summary>
	/// Physics queries and settings. The frame loop calls Step after FixedUpdate on every fixed step.
	/// </summary>

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		/// <summary>
		/// Acceleration of gravity on bodies that use it.
		/// </summary>

		static public Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>
		/// A pair of colliders, compared by reference.
		/// </summary>

		struct Pair : IEquatable<Pair>
		{
			public Collider a, b;

			public Pair (Collider x, Collider y)
			{
				if (x.mID <= y.mID) { a = x; b = y; }
				else { a = y; b = x; }
			}

			public bool Equals (Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
			public override bool Equals (object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode () { return RuntimeHelpers.GetHashCode(a) * 31 + RuntimeHelpers.GetHashCode(b); }
		}

		/// <summary>
		/// Contact of a colliding pair during a step (normal from b to a).
		/// </summary>

		class Touch
		{
			public Vector3 point, normal, relVel;
		}

		/// <summary>
		/// Number of steps run, so per-step results can be cached.
		/// </summary>

		static internal int mSteps = 0;

		static HashSet<Pair> mIgnored = new HashSet<Pair>();
		static HashSet<int> mIgnoredLayers = new HashSet<int>();
		static HashSet<Pair> mTriggers = new HashSet<Pair>();
		static Dictionary<Pair, Touch> mCollisions = new Dictionary<Pair, Touch>();

		static List<Collider> mCache = new List<Collider>();
		static int mCacheFrame = -1;
		static int mCacheCount = -1;
		static Component mCacheLast;

		/// <summary>
		/// Every collider of the scene (enabled or not), gathered again when components were added.
		/// </summary>

		static List<Collider> allColliders
		{
			get
			{
				List<Component> live = Engine.mLive;
				Component last = (live.Count > 0) ? live[live.Count - 1] : null;

				if (mCacheFrame != Engine.mFrame || mCacheCount != live.Count || !ReferenceEquals(mCacheLast, last))
				{
					mCache.Clear();
					foreach (Component c in live) if (c is Collider) mCache.Add((Collider)c);
					mCacheFrame = Engine.mFrame;
					mCacheCount = live.Count;
					mCacheLast = last;
				}
				return mCache;
			}
		}

		static bool IsActive (Collider c) { return !c.mDestroyed && c.enabled && c.mGameObject.activeInHierarchy; }

		static bool InMask (Collider c, int mask) { return (mask & (1 << c.mGameObject.mLayer)) != 0; }

		// ---------------------------------------------------------------- Queries

		/// <summary>
		/// Closest collider the ray hits within the distance, on the layers of the mask.
		/// </summary>

		static public bool Raycast (Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastIgnoring(ray, distance, layerMask, null, out hitInfo);
		}

		/// <summary>
		/// Raycast that skips the colliders of one rigidbody (wheels use it) and, when given a body, triggers.
		/// </summary>

		static internal bool RaycastIgnoring (Ray ray, float distance, int layerMask, Rigidbody skip, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			float best = distance;

			foreach (Collider c in allColliders)
			{
				if (!IsActive(c) || !InMask(c, layerMask) || c is WheelCollider) continue;
				if (skip != null && (c.isTrigger || ReferenceEquals(c.attachedRigidbody, skip))) continue;
				RaycastHit h;

				if (c.GetShape().Raycast(ray, best, out h) && h.distance <= best)
				{
					h.mCollider = c;
					hitInfo = h;
					best = h.distance;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Every collider touching the sphere.
		/// </summary>

		static public Collider[] OverlapSphere (Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> list = new List<Collider>();

			foreach (Collider c in allColliders)
			{
				if (!IsActive(c) || !InMask(c, layerMask)) continue;
				if (c.GetShape().OverlapsSphere(position, radius)) list.Add(c);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Whether any collider touches the sphere.
		/// </summary>

		static public bool CheckSphere (Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in allColliders)
			{
				if (!IsActive(c) || !InMask(c, layerMask)) continue;
				if (c.GetShape().OverlapsSphere(position, radius)) return true;
			}
			return false;
		}

		/// <summary>
		/// Make two colliders pass through each other (or collide again).
		/// </summary>

		static public void IgnoreCollision (Collider collider1, Collider collider2, bool ignore = true)
		{
			if ((object)collider1 == null || (object)collider2 == null) return;
			Pair p = new Pair(collider1, collider2);
			if (ignore) mIgnored.Add(p);
			else mIgnored.Remove(p);
		}

		/// <summary>
		/// Make the colliders of two layers pass through each other (the project's layer collision matrix).
		/// </summary>

		static public void IgnoreLayerCollision (int layer1, int layer2, bool ignore = true)
		{
			if (ignore) mIgnoredLayers.Add(LayerPair(layer1, layer2));
			else mIgnoredLayers.Remove(LayerPair(layer1, layer2));
		}

		static int LayerPair (int a, int b) { return Mathf.Min(a, b) * 32 + Mathf.Max(a, b); }

		// ---------------------------------------------------------------- Simulation

		/// <summary>
		/// One fixed step: wheels push their bodies, bodies move, overlapping solid colliders are pushed apart,
		/// then OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit go out.
		/// </summary>

		static internal void Step (float dt)
		{
			if (dt <= 0f) return;
			++mSteps;

			// Drop pairs of destroyed colliders so nothing is kept alive by them
			if (mIgnored.Count > 0) mIgnored.RemoveWhere(p => p.a.mDestroyed || p.b.mDestroyed);

			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Component c in Engine.mLive)
			{
				Rigidbody rb = c as Rigidbody;
				if (rb != null && !rb.mDestroyed && rb.mGameObject.activeInHierarchy) bodies.Add(rb);
			}

			// Colliders taking part, with their bodies and shapes
			List<Collider> cols = new List<Collider>();
			List<Rigidbody> owners = new List<Rigidbody>();
			Dictionary<Rigidbody, int> wheelCount = new Dictionary<Rigidbody, int>();

			foreach (Collider c in allColliders)
			{
				if (!IsActive(c)) continue;
				Rigidbody rb = c.attachedRigidbody;

				if (c is WheelCollider)
				{
					if (rb != null && !rb.isKinematic)
					{
						int n;
						wheelCount.TryGetValue(rb, out n);
						wheelCount[rb] = n + 1;
					}
					continue;
				}
				if (rb != null && !rb.detectCollisions) continue;
				cols.Add(c);
				owners.Add(rb);
			}

			// Wheels
			foreach (Collider c in allColliders)
			{
				WheelCollider w = c as WheelCollider;
				if (w == null || !IsActive(w)) continue;
				Rigidbody rb = w.attachedRigidbody;
				if (rb != null && !rb.isKinematic) w.Simulate(rb, wheelCount[rb], dt);
			}

			// Bodies move
			foreach (Rigidbody rb in bodies) rb.Integrate(dt);

			// Contacts
			int count = cols.Count;
			Shape[] shapes = new Shape[count];
			Bounds[] boxes = new Bounds[count];
			int[] order = new int[count];

			for (int i = 0; i < count; ++i)
			{
				shapes[i] = cols[i].GetShape();
				boxes[i] = shapes[i].GetBounds();
				order[i] = i;
			}

			// Sweep along x: only boxes that overlap on x are tested further
			Array.Sort(order, (x, y) => boxes[x].min.x.CompareTo(boxes[y].min.x));
			HashSet<Pair> triggers = new HashSet<Pair>();
			Dictionary<Pair, Touch> touches = new Dictionary<Pair, Touch>();

			for (int oi = 0; oi < count; ++oi)
			{
				int i = order[oi];
				float maxX = boxes[i].max.x;

				for (int oj = oi + 1; oj < count; ++oj)
				{
					int j = order[oj];
					if (boxes[j].min.x > maxX) break;
					if (!boxes[i].Intersects(boxes[j])) continue;

					Rigidbody ri = owners[i], rj = owners[j];
					if (ri == null && rj == null) continue;
					if (ri != null && ReferenceEquals(ri, rj)) continue;

					Collider ci = cols[i], cj = cols[j];
					Pair pair = new Pair(ci, cj);
					if (mIgnored.Contains(pair)) continue;
					if (mIgnoredLayers.Contains(LayerPair(ci.gameObject.layer, cj.gameObject.layer))) continue;

					bool trigger = ci.isTrigger || cj.isTrigger;
					bool dynamic = (ri != null && !ri.isKinematic) || (rj != null && !rj.isKinematic);
					if (!trigger && !dynamic) continue;

					// Shapes of the pair in the pair's order (a, b)
					bool swap = !ReferenceEquals(pair.a, ci);
					int ia = swap ? j : i, ib = swap ? i : j;
					Vector3 normal, point;
					float depth;
					if (!Shape.Contact(shapes[ia], shapes[ib], out normal, out depth, out point)) continue;

					if (trigger)
					{
						triggers.Add(pair);
						continue;
					}

					Touch t = new Touch();
					t.point = point;
					t.normal = normal;
					t.relVel = Resolve(pair.a, owners[ia], pair.b, owners[ib], normal, depth);
					touches[pair] = t;
				}
			}

			// Messages
			foreach (Pair p in triggers)
			{
				string msg = mTriggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
				Notify(p.a, msg, p.b);
				Notify(p.b, msg, p.a);
			}

			foreach (Pair p in mTriggers)
			{
				if (triggers.Contains(p) || !IsActive(p.a) || !IsActive(p.b)) continue;
				Notify(p.a, "OnTriggerExit", p.b);
				Notify(p.b, "OnTriggerExit", p.a);
			}

			foreach (KeyValuePair<Pair, Touch> kv in touches)
			{
				string msg = mCollisions.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter";
				Notify(kv.Key.a, msg, MakeCollision(kv.Key.a, kv.Key.b, kv.Value, false));
				Notify(kv.Key.b, msg, MakeCollision(kv.Key.b, kv.Key.a, kv.Value, true));
			}

			foreach (KeyValuePair<Pair, Touch> kv in mCollisions)
			{
				Pair p = kv.Key;
				if (touches.ContainsKey(p) || !IsActive(p.a) || !IsActive(p.b)) continue;
				Notify(p.a, "OnCollisionExit", MakeCollision(p.a, p.b, kv.Value, false));
				Notify(p.b, "OnCollisionExit", MakeCollision(p.b, p.a, kv.Value, true));
			}

			mTriggers = triggers;
			mCollisions = touches;
		}

		/// <summary>
		/// Push two overlapping solid colliders apart and stop them moving into each other (with the materials'
		/// bounce and friction). Returns the velocity of a relative to b before the contact.
		/// </summary>

		static Vector3 Resolve (Collider a, Rigidbody ra, Collider b, Rigidbody rb, Vector3 n, float depth)
		{
			float ia = (ra != null && !ra.isKinematic && ra.mass > 0f) ? 1f / ra.mass : 0f;
			float ib = (rb != null && !rb.isKinematic && rb.mass > 0f) ? 1f / rb.mass : 0f;
			Vector3 va = (ra != null) ? ra.currentVelocity : Vector3.zero;
			Vector3 vb = (rb != null) ? rb.currentVelocity : Vector3.zero;
			Vector3 rel = va - vb;
			float sum = ia + ib;
			if (sum <= 0f) return rel;

			float corr = Mathf.Max(depth - 0.005f, 0f) * 0.8f;
			if (ia > 0f) ra.Nudge(n * (corr * ia / sum));
			if (ib > 0f) rb.Nudge(-n * (corr * ib / sum));

			float vn = Vector3.Dot(rel, n);

			if (vn < 0f)
			{
				PhysicMaterial ma = a.sharedMaterial, mb = b.sharedMaterial;
				float bounceA = (ma != null) ? ma.bounciness : 0f, bounceB = (mb != null) ? mb.bounciness : 0f;
				float fricA = (ma != null) ? ma.dynamicFriction : 0.6f, fricB = (mb != null) ? mb.dynamicFriction : 0.6f;
				PhysicMaterialCombine bca = (ma != null) ? ma.bounceCombine : PhysicMaterialCombine.Average;
				PhysicMaterialCombine bcb = (mb != null) ? mb.bounceCombine : PhysicMaterialCombine.Average;
				PhysicMaterialCombine fca = (ma != null) ? ma.frictionCombine : PhysicMaterialCombine.Average;
				PhysicMaterialCombine fcb = (mb != null) ? mb.frictionCombine : PhysicMaterialCombine.Average;
				float e = PhysicMaterial.Combine(bounceA, bounceB, bca, bcb);
				float mu = PhysicMaterial.Combine(fricA, fricB, fca, fcb);

				float j = -(1f + e) * vn / sum;
				Vector3 impulse = n * j;
				Vector3 vt = rel - n * vn;
				float vtLen = vt.magnitude;
				if (vtLen > 1E-05f) impulse -= vt / vtLen * Mathf.Min(vtLen / sum, mu * j);

				if (ia > 0f) ra.velocity = va + impulse * ia;
				if (ib > 0f) rb.velocity = vb - impulse * ib;
			}
			return rel;
		}

		static Collision MakeCollision (Collider self, Collider other, Touch t, bool flip)
		{
			Collision c = new Collision();
			c.mCollider = other;
			c.mRelVel = flip ? -t.relVel : t.relVel;
			ContactPoint cp = new ContactPoint();
			cp.mPoint = t.point;
			cp.mNormal = flip ? -t.normal : t.normal;
			cp.mThis = self;
			cp.mOther = other;
			c.mContacts = new ContactPoint[] { cp };
			return c;
		}

		/// <summary>
		/// Trigger messages go to the collider's object and to its rigidbody's object; collision messages go to the
		/// rigidbody's object, or to the collider's object when it has no rigidbody.
		/// </summary>

		static void Notify (Collider c, string message, object arg)
		{
			if (c.mDestroyed) return;
			GameObject go = c.mGameObject;
			Rigidbody rb = c.attachedRigidbody;
			bool collision = arg is Collision;
			if (!collision || rb == null) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rb != null && (collision || !ReferenceEquals(rb.mGameObject, go))) rb.mGameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Forget the contacts and ignored pairs (Engine.Reset).
		/// </summary>

		static internal void Clear ()
		{
			mIgnored.Clear();
			mTriggers.Clear();
			mCollisions.Clear();
			mCache.Clear();
			mCacheFrame = -1;
			gravity = new Vector3(0f, -9.81f, 0f);
		}
	}
}
