// Stand-in for UnityEngine's Rigidbody (engine absent): a body moved by forces, gravity and drag on each physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Body moved by the physics: forces gathered between steps are applied on the next step.
	/// </summary>

	public class Rigidbody : Component
	{
		[SerializeField] float mMass = 1f;
		[SerializeField] float mDrag = 0f;
		[SerializeField] float mAngularDrag = 0.05f;
		[SerializeField] bool mUseGravity = true;
		[SerializeField] bool mIsKinematic = false;
		[SerializeField] bool mDetect = true;
		[SerializeField] RigidbodyConstraints mConstraints = RigidbodyConstraints.None;
		[SerializeField] float mMaxAngular = 7f;

		[NonSerialized] Vector3 mVelocity = Vector3.zero;
		[NonSerialized] Vector3 mAngular = Vector3.zero;
		[NonSerialized] Vector3 mForce = Vector3.zero;
		[NonSerialized] Vector3 mTorque = Vector3.zero;
		[NonSerialized] Vector3 mCenter = Vector3.zero;
		[NonSerialized] bool mCenterSet = false;
		[NonSerialized] bool mSleeping = false;
		[NonSerialized] bool mHasMove = false, mHasTurn = false;
		[NonSerialized] Vector3 mMoveTo;
		[NonSerialized] Quaternion mTurnTo;
		[NonSerialized] Vector3 mKinematicVelocity = Vector3.zero;
		[NonSerialized] int mBoundsStep = -1;
		[NonSerialized] bool mHasBounds = false;
		[NonSerialized] Bounds mBounds;

		public float mass { get { return mMass; } set { mMass = Mathf.Max(1E-07f, value); } }
		public float drag { get { return mDrag; } set { mDrag = Mathf.Max(0f, value); } }
		public float angularDrag { get { return mAngularDrag; } set { mAngularDrag = Mathf.Max(0f, value); } }
		public bool useGravity { get { return mUseGravity; } set { mUseGravity = value; } }
		public bool isKinematic { get { return mIsKinematic; } set { mIsKinematic = value; } }
		public bool detectCollisions { get { return mDetect; } set { mDetect = value; } }
		public RigidbodyConstraints constraints { get { return mConstraints; } set { mConstraints = value; } }

		/// <summary>
		/// Velocity in world space (m/s).
		/// </summary>

		public Vector3 velocity { get { return mVelocity; } set { mVelocity = value; mSleeping = false; } }

		/// <summary>
		/// Spin in world space (radians per second around each axis).
		/// </summary>

		public Vector3 angularVelocity { get { return mAngular; } set { mAngular = value; mSleeping = false; } }

		/// <summary>
		/// Centre of mass in local space (the middle of the colliders unless set).
		/// </summary>

		public Vector3 centerOfMass
		{
			get { return mCenterSet ? mCenter : AutoCenter(); }
			set { mCenter = value; mCenterSet = true; }
		}

		/// <summary>
		/// Centre of mass in world space.
		/// </summary>

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// Velocity the contacts use: a kinematic body moves as its MovePosition calls take it.
		/// </summary>

		internal Vector3 currentVelocity { get { return mIsKinematic ? mKinematicVelocity : mVelocity; } }

		public void AddForce (Vector3 force) { AddForce(force, ForceMode.Force); }

		/// <summary>
		/// Push the body. Force and Acceleration act over the next step; Impulse and VelocityChange act at once.
		/// </summary>

		public void AddForce (Vector3 force, ForceMode mode)
		{
			if (mIsKinematic) return;
			mSleeping = false;

			switch (mode)
			{
				case ForceMode.Force: mForce += force; break;
				case ForceMode.Acceleration: mForce += force * mMass; break;
				case ForceMode.Impulse: mVelocity += force / mMass; break;
				case ForceMode.VelocityChange: mVelocity += force; break;
			}
		}

		/// <summary>
		/// Turn the body (world-space torque).
		/// </summary>

		public void AddTorque (Vector3 torque, ForceMode mode)
		{
			if (mIsKinematic) return;
			mSleeping = false;

			switch (mode)
			{
				case ForceMode.Force: mTorque += torque; break;
				case ForceMode.Acceleration: mTorque += ApplyInertia(torque, false); break;
				case ForceMode.Impulse: mAngular += ApplyInertia(torque, true); break;
				case ForceMode.VelocityChange: mAngular += torque; break;
			}
		}

		public void AddRelativeTorque (Vector3 torque, ForceMode mode) { AddTorque(transform.rotation * torque, mode); }
		public void AddRelativeTorque (float x, float y, float z) { AddRelativeTorque(new Vector3(x, y, z), ForceMode.Force); }
		public void AddRelativeTorque (float x, float y, float z, ForceMode mode) { AddRelativeTorque(new Vector3(x, y, z), mode); }

		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void AddExplosionForce (float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
		}

		/// <summary>
		/// Push away from a blast: full force at the blast, fading to nothing at the radius (no fade if the radius is 0).
		/// The upwards modifier moves the blast down, which lifts the body.
		/// </summary>

		public void AddExplosionForce (float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 center = worldCenterOfMass;
			Vector3 blast = explosionPosition - Vector3.up * upwardsModifier;
			Vector3 dir = center - blast;
			float dist = dir.magnitude;
			if (explosionRadius > 0f && (center - explosionPosition).magnitude > explosionRadius) return;
			float falloff = (explosionRadius > 0f) ? 1f - (center - explosionPosition).magnitude / explosionRadius : 1f;
			dir = (dist > 1E-05f) ? dir / dist : Vector3.up;
			AddForce(dir * (explosionForce * falloff), mode);
		}

		/// <summary>
		/// Velocity of a world point of the body.
		/// </summary>

		public Vector3 GetPointVelocity (Vector3 worldPoint) { return mVelocity + Vector3.Cross(mAngular, worldPoint - worldCenterOfMass); }

		/// <summary>
		/// Move the body to the position on the next physics step.
		/// </summary>

		public void MovePosition (Vector3 position) { mMoveTo = position; mHasMove = true; }

		/// <summary>
		/// Turn the body to the rotation on the next physics step.
		/// </summary>

		public void MoveRotation (Quaternion rot) { mTurnTo = rot; mHasTurn = true; }

		/// <summary>
		/// Middle of the colliders of this body, in local space.
		/// </summary>

		Vector3 AutoCenter ()
		{
			Bounds b;
			if (!LocalBounds(out b)) return Vector3.zero;
			return b.center;
		}

		/// <summary>
		/// Box around the body's colliders in its local space (worked out once per physics step).
		/// </summary>

		bool LocalBounds (out Bounds result)
		{
			if (mBoundsStep != Physics.mSteps)
			{
				mHasBounds = ComputeBounds(out mBounds);
				mBoundsStep = Physics.mSteps;
			}
			result = mBounds;
			return mHasBounds;
		}

		bool ComputeBounds (out Bounds result)
		{
			result = new Bounds();
			bool found = false;
			Transform t = transform;
			Quaternion inv = Quaternion.Inverse(t.rotation);
			Vector3 pos = t.position;
			Vector3 s = t.lossyScale;

			foreach (Collider c in GetComponentsInChildren<Collider>())
			{
				if (!c.enabled || c is WheelCollider || c.isTrigger || !ReferenceEquals(c.attachedRigidbody, this)) continue;
				Bounds wb = c.bounds;
				Vector3 mn = wb.min, mx = wb.max;

				for (int i = 0; i < 8; ++i)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z);
					Vector3 l = inv * (corner - pos);
					l = new Vector3(s.x != 0f ? l.x / s.x : 0f, s.y != 0f ? l.y / s.y : 0f, s.z != 0f ? l.z / s.z : 0f);

					if (!found) { result = new Bounds(l, Vector3.zero); found = true; }
					else result.Encapsulate(l);
				}
			}
			return found;
		}

		/// <summary>
		/// Turn a torque into a change of spin using the inertia of a box the size of the colliders
		/// (per second for a torque, at once for an impulse; an acceleration ignores the mass).
		/// </summary>

		Vector3 ApplyInertia (Vector3 torque, bool divideByMass)
		{
			Bounds b;
			Vector3 size = LocalBounds(out b) ? Vector3.Scale(b.size, transform.lossyScale) : Vector3.one;
			Vector3 inertia = new Vector3(size.y * size.y + size.z * size.z, size.x * size.x + size.z * size.z, size.x * size.x + size.y * size.y) / 12f;
			if (divideByMass) inertia *= mMass;
			inertia = Vector3.Max(inertia, Vector3.one * 1E-04f);
			Quaternion rot = transform.rotation;
			Vector3 local = Quaternion.Inverse(rot) * torque;
			return rot * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z);
		}

		/// <summary>
		/// One step of motion: forces, gravity, drag, limits, then the transform moves (turning about the centre of mass).
		/// </summary>

		internal void Integrate (float dt)
		{
			Transform t = transform;

			if (mIsKinematic)
			{
				Vector3 before = t.position;
				if (mHasMove) t.position = mMoveTo;
				if (mHasTurn) t.rotation = mTurnTo;
				mKinematicVelocity = (t.position - before) / dt;
				mHasMove = mHasTurn = false;
				mForce = mTorque = Vector3.zero;
				return;
			}

			if (mHasMove) { t.position = mMoveTo; mHasMove = false; }
			if (mHasTurn) { t.rotation = mTurnTo; mHasTurn = false; }

			if (mSleeping)
			{
				mForce = mTorque = Vector3.zero;
				return;
			}

			Vector3 acc = mForce / mMass;
			if (mUseGravity) acc += Physics.gravity;
			mVelocity += acc * dt;
			if (mTorque != Vector3.zero) mAngular += ApplyInertia(mTorque, true) * dt;
			mForce = mTorque = Vector3.zero;

			mVelocity *= Mathf.Max(0f, 1f - mDrag * dt);
			mAngular *= Mathf.Max(0f, 1f - mAngularDrag * dt);
			if (mAngular.sqrMagnitude > mMaxAngular * mMaxAngular) mAngular = mAngular.normalized * mMaxAngular;
			ApplyConstraints();

			// Move the centre of mass by the velocity and turn the body about it
			Vector3 com = centerOfMass;
			Vector3 worldCom = t.TransformPoint(com);
			Quaternion rot = t.rotation;
			float angle = mAngular.magnitude * dt;
			if (angle > 0f) rot = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, mAngular) * rot;
			t.rotation = rot;
			Vector3 newCom = worldCom + mVelocity * dt;
			t.position += newCom - t.TransformPoint(com);
		}

		/// <summary>
		/// Zero the frozen axes of the velocity and spin.
		/// </summary>

		void ApplyConstraints ()
		{
			if (mConstraints == RigidbodyConstraints.None) return;
			if ((mConstraints & RigidbodyConstraints.FreezePositionX) != 0) mVelocity.x = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezePositionY) != 0) mVelocity.y = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezePositionZ) != 0) mVelocity.z = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezeRotationX) != 0) mAngular.x = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezeRotationY) != 0) mAngular.y = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezeRotationZ) != 0) mAngular.z = 0f;
		}

		/// <summary>
		/// Move the body out of a contact (frozen position axes stay).
		/// </summary>

		internal void Nudge (Vector3 offset)
		{
			if ((mConstraints & RigidbodyConstraints.FreezePositionX) != 0) offset.x = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezePositionY) != 0) offset.y = 0f;
			if ((mConstraints & RigidbodyConstraints.FreezePositionZ) != 0) offset.z = 0f;
			transform.position += offset;
		}
	}
}
