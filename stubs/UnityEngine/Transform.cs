// Stand-in for UnityEngine's Transform (engine absent): hierarchy and the math that joins local and world values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Space of Translate and Rotate.
	/// </summary>

	public enum Space
	{
		World = 0,
		Self = 1,
	}

	/// <summary>
	/// Position, rotation, scale and place in the hierarchy of a game object. World values are worked out from the
	/// local ones through the parent chain.
	/// </summary>

	public class Transform : Component, IEnumerable
	{
		internal Vector3 mPos = Vector3.zero;
		internal Quaternion mRot = Quaternion.identity;
		internal Vector3 mScale = Vector3.one;
		internal Transform mParent;
		internal List<Transform> mChildren = new List<Transform>();

		internal Transform () { }

		public Vector3 localPosition { get { return mPos; } set { mPos = value; } }
		public Quaternion localRotation { get { return mRot; } set { mRot = value; } }
		public Vector3 localScale { get { return mScale; } set { mScale = value; } }
		public Vector3 localEulerAngles { get { return mRot.eulerAngles; } set { mRot = Quaternion.Euler(value); } }

		/// <summary>World position.</summary>
		public Vector3 position
		{
			get { return mParent == null ? mPos : mParent.TransformPoint(mPos); }
			set { mPos = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		/// <summary>World rotation.</summary>
		public Quaternion rotation
		{
			get { return mParent == null ? mRot : mParent.rotation * mRot; }
			set { mRot = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		/// <summary>World scale (exact without skew).</summary>
		public Vector3 lossyScale { get { return mParent == null ? mScale : Vector3.Scale(mParent.lossyScale, mScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(mPos, mRot, mScale);
				return mParent == null ? m : mParent.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		/// <summary>Local point to world point.</summary>
		public Vector3 TransformPoint (Vector3 p)
		{
			Vector3 v = mPos + mRot * Vector3.Scale(mScale, p);
			return mParent == null ? v : mParent.TransformPoint(v);
		}

		/// <summary>World point to local point.</summary>
		public Vector3 InverseTransformPoint (Vector3 p)
		{
			if (mParent != null) p = mParent.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(mRot) * (p - mPos), mScale);
		}

		public Vector3 TransformDirection (Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection (Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		static Vector3 Divide (Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
		}

		/// <summary>Rotates by the angle around the axis, given in local (Self) or world space.</summary>
		public void Rotate (Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self) mRot = mRot * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void LookAt (Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		/// <summary>Turns the forward axis toward the point.</summary>
		public void LookAt (Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		/// <summary>Parent in the hierarchy; setting it keeps the world position, rotation and scale.</summary>
		public Transform parent { get { return mParent; } set { SetParent(value, true); } }

		/// <summary>
		/// Moves this transform under another (or to the root), keeping its world values if asked.
		/// </summary>

		public void SetParent (Transform p, bool worldPositionStays)
		{
			if (p == mParent) return;

			for (Transform t = p; t != null; t = t.mParent)
			{
				if (t == this)
				{
					Debug.LogError("Can't parent " + name + " under its own child.");
					return;
				}
			}

			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = p;
			if (p != null) p.mChildren.Add(this);

			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				mScale = (p == null) ? scale : Divide(scale, p.lossyScale);
			}
			Engine.Activate(mGameObject);
		}

		/// <summary>Topmost transform of the hierarchy.</summary>
		public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }

		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild (int index) { return mChildren[index]; }
		public int GetSiblingIndex () { return mParent != null ? mParent.mChildren.IndexOf(this) : Engine.GetRootGameObjects().IndexOf(mGameObject); }

		/// <summary>
		/// Child by name or by path "a/b" below this transform (inactive children too).
		/// </summary>

		public Transform Find (string name)
		{
			Transform t = this;

			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.mChildren) if (c.mGameObject.mName == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		/// <summary>Old name of Find.</summary>
		public Transform FindChild (string name) { return Find(name); }

		/// <summary>Enumerates the children (a copy of the list, so the loop may change it).</summary>
		public IEnumerator GetEnumerator () { return mChildren.ToArray().GetEnumerator(); }
	}
}
