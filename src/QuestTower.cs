/*
 * Finds the source town at init and tells whether a position lies within 22 units of it on the
 * flat plane.
 */
using UnityEngine;
using QP;
using TNet;

public class QuestTower : Quest
{
	public const float maxDistance = 22f;

	GameTown mTown;

	protected override void OnInit ()
	{
		mTown = GameTown.Find(source);
	}

	public bool IsClose (Vector3 pos)
	{
		// Compares squared distances, 22² = 484, to avoid a square root. It returns false when the
		// town was not found.
		return (mTown != null && GameTools.GetFlatSqrDistance(mTown.position, pos) < maxDistance * maxDistance);
	}
}
