using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script should be attached to any GameObject that you want to act as an obstacle.
/// Keep in mind that you can't just move it to an empty space. There must be 1+ nodes around
/// or the obstacle won't work as expected.
/// </summary>

public class PFObstacle : MonoBehaviour
{
	Transform mTrans;
	bool mLocked = false;
	float mNextUpdate = 0f;
	float mX0, mY0, mX1, mY1;
	float mRadius;
	List<PFNode> mNodes = new List<PFNode>();

	/// <summary>
	/// Size of the obstacle.
	/// </summary>

	public Vector2 size = new Vector2(4f, 4f);

	/// <summary>
	/// Whether the obstacle is active and will create obstructions for the pathfinding system.
	/// </summary>

	public bool isActive = true;

	/// <summary>
	/// Deactivate all nodes affected by this obstacle.
	/// </summary>

	public void Deactivate ()
	{
		lock (mNodes)
		{
			// Set under the same lock Update re-checks, so no rebuild can undo these decrements
			// until Reactivate.
			mLocked = true;
			for (int i = 0; i < mNodes.Count; ++i)
			{
				PFNode node = mNodes[i];
				// mNodes is kept so Reactivate restores exactly these nodes. Repeated calls
				// decrement again.
				if (node != null) --node.blockers;
			}
		}
	}

	/// <summary>
	/// The reverse of Deactivate: allows pathfinding to take this obstacle into consideration again.
	/// </summary>

	public void Reactivate ()
	{
		lock (mNodes)
		{
			for (int i = 0; i < mNodes.Count; ++i)
			{
				PFNode node = mNodes[i];
				if (node != null) ++node.blockers;
			}
			mLocked = false;
		}
	}

	// Bounds
	void Start ()
	{
		mTrans = transform;
		mX0 = -0.5f * size.x;
		mY0 = -0.5f * size.y;
		mX1 = mX0 + size.x;
		mY1 = mY0 + size.y;
		// Half the diagonal, so the square search area covers the footprint at any rotation. A 4x4
		// obstacle gives about 2.83.
		mRadius = 0.5f * Mathf.Sqrt(size.x * size.x + size.y * size.y);
	}

	// Release all affected nodes
	void OnDestroy () { lock (mNodes) { if (mLocked) mNodes.Clear(); else Clear(); } }

	// Deactivate and clear the node buffer
	void Clear ()
	{
		for (int i = 0; i < mNodes.Count; ++i)
		{
			PFNode pn = mNodes[i];
			if (pn != null) --pn.blockers;
		}
		// Each listed node was incremented exactly once when added, so this releases it exactly
		// once.
		mNodes.Clear();
	}

	// Update the list of affected nodes
	void Update ()
	{
		if (mLocked || Pathfinding.instance == null) return;

		float time = Time.time;
		if (mNextUpdate > time) return;

		if (!isActive)
		{
			if (mNodes.Count > 0)
			{
				lock (mNodes) Clear();
			}
			mNextUpdate = time + 0.25f;
			return;
		}

		Vector3 pos = mTrans.position;
		Vector2 p = new Vector2(pos.x, pos.z);

		Pathfinding pf = Pathfinding.instance;
		PFNode c = pf.GetClosestNode(p.x, p.y);

		Vector3 dir = mTrans.forward;
		// Flattened so tilt does not change the ground footprint.
		dir.y = 0f;
		dir.Normalize();
		Quaternion rot = Quaternion.LookRotation(dir);

		Vector3 pos2 = mTrans.position;
		Quaternion rInv = Quaternion.Inverse(rot);

		lock (mNodes)
		{
			// Checked again here because Deactivate may have run before the lock was taken.
			if (mLocked) return;
			Clear();

			// Square-based checks
			PFNode c0 = pf.GetClosestNode(p.x - mRadius, p.y - mRadius);
			PFNode c1 = pf.GetClosestNode(p.x + mRadius, p.y + mRadius);
			// Returns after clearing without setting mNextUpdate, so this is retried every frame
			// while off the grid.
			if (c0 == null || c1 == null) return;

			// Go through all nodes in the range and update them as being occupied or not
			for (int i = c0.x; i <= c1.x; ++i)
			{
				for (int j = c0.y; j <= c1.y; ++j)
				{
					c = pf.GetNode(i, j);
					if (c == null) continue;

					pos = c.pos;
					pos -= pos2;
					// Moves the node into the obstacle's unrotated frame so it can be tested
					// against the size bounds.
					pos = rInv * pos;

					if (pos.x < mX0) continue;
					if (pos.z < mY0) continue;
					if (pos.x > mX1) continue;
					if (pos.z > mY1) continue;
					++c.blockers;
					mNodes.Add(c);
				}
			}
		}
		// A random interval spreads many obstacles' updates over different frames.
		mNextUpdate = time + Random.Range(0.2f, 0.3f);
	}
}
