// Stand-in for UnityEngine's colliders (engine absent): spheres, boxes, terrain heights and wheels, with the shape math the physics uses.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Shape kinds the physics knows.
	/// </summary>

	internal enum ShapeKind { None, Sphere, Box, Terrain }

	/// <summary>
	/// A collider's shape in world space: a core (point or box) grown by a radius.
	/// </summary>

	internal partial struct Shape
	{
		public ShapeKind kind;
		public Vector3 a;		// sphere centre, box centre
		public float radius;
		public Quaternion rot;	// box rotation
		public Vector3 half;	// box half size
		public TerrainCollider ground;
	}

	/// <summary>
	/// Base of all colliders.
	/// </summary>

	public class Collider : Component
	{
		[SerializeField] bool mEnabled = true;
		[SerializeField] bool mIsTrigger = false;
		[SerializeField] PhysicMaterial mMaterial;

		/// <summary>
		/// Disabled colliders take no part in the physics.
		/// </summary>

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		/// <summary>
		/// Triggers report overlaps and do not push back.
		/// </summary>

		public bool isTrigger { get { return mIsTrigger; } set { mIsTrigger = value; } }

		public PhysicMaterial material { get { return mMaterial; } set { mMaterial = value; } }
		public PhysicMaterial sharedMaterial { get { return mMaterial; } set { mMaterial = value; } }

		/// <summary>
		/// The rigidbody on this object or the nearest parent.
		/// </summary>

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>
		/// World-space box around the collider.
		/// </summary>

		public Bounds bounds { get { return GetShape().GetBounds(); } }

		/// <summary>
		/// Cast a ray against this collider only.
		/// </summary>

		public bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!mEnabled) return false;
			return GetShape().Raycast(ray, maxDistance, out hitInfo) && SetCollider(ref hitInfo);
		}

		bool SetCollider (ref RaycastHit hit) { hit.mCollider = this; return true; }

		/// <summary>
		/// The collider's shape in world space.
		/// </summary>

		internal virtual Shape GetShape () { return new Shape(); }

		/// <summary>
		/// Largest absolute component of the scale.
		/// </summary>

		internal float maxScale
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}

	/// <summary>
	/// Sphere collider.
	/// </summary>

	public class SphereCollider : Collider
	{
		[SerializeField] Vector3 mCenter = Vector3.zero;
		[SerializeField] float mRadius = 0.5f;

		public float radius { get { return mRadius; } set { mRadius = value; } }

		internal override Shape GetShape ()
		{
			Shape s = new Shape();
			s.kind = ShapeKind.Sphere;
			s.a = transform.TransformPoint(mCenter);
			s.radius = Mathf.Abs(mRadius) * maxScale;
			return s;
		}
	}

	/// <summary>
	/// Box collider.
	/// </summary>

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 mCenter = Vector3.zero;
		[SerializeField] Vector3 mSize = Vector3.one;

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 size { get { return mSize; } set { mSize = value; } }

		internal override Shape GetShape () { return BoxShape(this, mCenter, mSize); }

		static internal Shape BoxShape (Collider col, Vector3 center, Vector3 size)
		{
			Shape s = new Shape();
			s.kind = ShapeKind.Box;
			Transform t = col.transform;
			s.a = t.TransformPoint(center);
			s.rot = t.rotation;
			Vector3 h = Vector3.Scale(size, t.lossyScale) * 0.5f;
			s.half = new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z));
			return s;
		}
	}

	/// <summary>
	/// Collider made of a terrain's heights.
	/// </summary>

	public class TerrainCollider : Collider
	{
		[SerializeField] TerrainData mData;

		public TerrainData terrainData { get { return mData; } set { mData = value; } }

		internal override Shape GetShape ()
		{
			if (mData == null) return new Shape();
			Shape s = new Shape();
			s.kind = ShapeKind.Terrain;
			s.a = transform.position;
			s.half = mData.size;
			s.ground = this;
			return s;
		}

		/// <summary>
		/// World height of the ground at the given x, z (false when outside the terrain).
		/// </summary>

		internal bool GetGround (Vector3 pos, out float height, out Vector3 normal)
		{
			Vector3 origin = transform.position;
			Vector3 size = mData.size;
			float u = (pos.x - origin.x) / size.x;
			float v = (pos.z - origin.z) / size.z;
			height = 0f;
			normal = Vector3.up;
			if (u < 0f || v < 0f || u > 1f || v > 1f) return false;
			height = origin.y + mData.GetInterpolatedHeight(u, v);
			normal = mData.GetInterpolatedNormal(u, v);
			return true;
		}
	}

	/// <summary>
	/// Friction curve of a wheel: force as a function of slip (m/s), rising to the extremum, then settling at the asymptote.
	/// </summary>

	public struct WheelFrictionCurve
	{
		public float extremumSlip { get; set; }
		public float extremumValue { get; set; }
		public float asymptoteSlip { get; set; }
		public float asymptoteValue { get; set; }
		public float stiffness { get; set; }

		internal float Evaluate (float slip)
		{
			slip = Mathf.Abs(slip);
			float f;
			if (slip <= extremumSlip) f = (extremumSlip > 0f) ? extremumValue * slip / extremumSlip : extremumValue;
			else if (slip < asymptoteSlip) f = Mathf.Lerp(extremumValue, asymptoteValue, (slip - extremumSlip) / (asymptoteSlip - extremumSlip));
			else f = asymptoteValue;
			return f * stiffness;
		}
	}

	/// <summary>
	/// Spring of a suspension.
	/// </summary>

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	/// <summary>
	/// Where a wheel touches the ground.
	/// </summary>

	public struct WheelHit
	{
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public Vector3 forwardDir;
		public Vector3 sidewaysDir;
		public float force;
		public float sidewaysSlip;
	}

	/// <summary>
	/// Wheel: a ray down from its centre finds the ground; a spring holds the body up, the motor and brake
	/// push along the wheel, and the sideways friction resists sliding.
	/// </summary>

	public class WheelCollider : Collider
	{
		[SerializeField] Vector3 mCenter = Vector3.zero;
		[SerializeField] float mRadius = 0.5f;
		[SerializeField] float mSuspension = 0.1f;
		[SerializeField] JointSpring mSpring = new JointSpring() { spring = 5500f, damper = 1000f, targetPosition = 0f };
		[SerializeField] WheelFrictionCurve mSideways = NewCurve(1f, 20000f, 2f, 10000f);

		[NonSerialized] WheelHit mHit;
		[NonSerialized] bool mGrounded = false;
		[NonSerialized] float mRpm = 0f;

		public WheelFrictionCurve sidewaysFriction { get { return mSideways; } set { mSideways = value; } }
		public float motorTorque { get; set; }
		public float brakeTorque { get; set; }
		public float steerAngle { get; set; }
		public bool isGrounded { get { return mGrounded; } }

		static WheelFrictionCurve NewCurve (float es, float ev, float aslip, float av)
		{
			WheelFrictionCurve c = new WheelFrictionCurve();
			c.extremumSlip = es; c.extremumValue = ev; c.asymptoteSlip = aslip; c.asymptoteValue = av; c.stiffness = 1f;
			return c;
		}

		internal override Shape GetShape ()
		{
			// Wheels touch the ground through their ray only, so their sphere is used for queries, not contacts.
			Shape s = new Shape();
			s.kind = ShapeKind.Sphere;
			s.a = transform.TransformPoint(mCenter);
			s.radius = mRadius * maxScale;
			return s;
		}

		/// <summary>
		/// Find the ground and push the body (one physics step).
		/// </summary>

		internal void Simulate (Rigidbody rb, int wheelCount, float dt)
		{
			Transform t = transform;
			Vector3 up = t.up;
			Vector3 origin = t.TransformPoint(mCenter);
			float scale = maxScale;
			float rad = mRadius * scale;
			float reach = mSuspension * scale + rad;
			RaycastHit hit;
			mGrounded = Physics.RaycastIgnoring(new Ray(origin, -up), reach, Physics.DefaultRaycastLayers, rb, out hit);

			if (!mGrounded)
			{
				mHit = new WheelHit();
				return;
			}

			Quaternion steer = Quaternion.AngleAxis(steerAngle, up);
			Vector3 fwd = steer * t.forward;
			Vector3 side = steer * t.right;
			Vector3 vel = rb.GetPointVelocity(hit.point);
			float share = rb.mass / Mathf.Max(1, wheelCount);

			// Suspension
			float compression = reach - hit.distance;
			float compressionSpeed = -Vector3.Dot(vel, up);
			float load = Mathf.Max(0f, mSpring.spring * compression + mSpring.damper * compressionSpeed);
			Vector3 force = up * load;

			// Motor and brake along the wheel
			float fwdSpeed = Vector3.Dot(vel, fwd);
			float drive = (rad > 0f) ? motorTorque / rad : 0f;

			if (brakeTorque > 0f && rad > 0f)
			{
				float brake = Mathf.Min(brakeTorque / rad, Mathf.Abs(fwdSpeed) * share / dt);
				drive -= Mathf.Sign(fwdSpeed) * brake;
			}
			force += fwd * drive;

			// Sideways friction, never more than it takes to stop the sliding this step
			float sideSpeed = Vector3.Dot(vel, side);
			float lateral = Mathf.Min(mSideways.Evaluate(sideSpeed), Mathf.Abs(sideSpeed) * share / dt);
			force -= side * (Mathf.Sign(sideSpeed) * lateral);

			rb.AddForceAtPosition(force, hit.point, ForceMode.Force);
			mRpm = (rad > 0f) ? fwdSpeed / (2f * Mathf.PI * rad) * 60f : 0f;

			mHit.collider = hit.collider;
			mHit.point = hit.point;
			mHit.normal = hit.normal;
			mHit.forwardDir = fwd;
			mHit.sidewaysDir = side;
			mHit.force = load;
			mHit.sidewaysSlip = sideSpeed;
		}
	}
}
