using UnityEngine;
using TNet;

/// <summary>
/// Attach this script to any object that you don't want placed trees to be placed under.
/// </summary>

[AddComponentMenu("Game/Tree Invalidator")]
public class TreeInvalidator : MonoBehaviour
{
	static public TNet.List<TreeInvalidator> list = new TNet.List<TreeInvalidator>();

	public float radius = 3f;

	PlaceTrees.Invalidator mInv;
	bool mStarted = false;

	/// <summary>
	/// Registration waits for Start so the transform position is final; OnEnable re-registers after
	/// a disable.
	/// </summary>
	void Start () { mStarted = true; Clear(); }
	void OnEnable () { list.Add(this); Clear(); }

	void Clear ()
	{
		// The mInv null check prevents registering the same object twice.
		if (mStarted && mInv == null)
		{
			mInv = new PlaceTrees.Invalidator();
			mInv.center = transform.position;
			mInv.radiusSqr = radius * radius;
			PlaceTrees.invalidators.Add(mInv);
			PlaceTrees.Invalidate(mInv.center, radius);
		}
	}

	void OnDisable ()
	{
		list.Remove(this);

		if (mInv != null)
		{
			// Removing the invalidator lets trees be placed there again.
			PlaceTrees.invalidators.Remove(mInv);
			mInv = null;
		}
	}
}
