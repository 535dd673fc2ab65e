/*
 * Completes with success only if a given position lies within 30 units of the source town,
 * measured flat; otherwise it fails.
 */
using UnityEngine;

public class QuestLighthouse : Quest
{
	public const float maxDistance = 30f;
	GameTown mTown;

	protected override void OnInit ()
	{
		mTown = GameTown.Find(source);
	}

	public bool IsClose (Vector3 pos)
	{
		return mTown != null && GameTools.GetFlatSqrDistance(mTown.position, pos) < maxDistance * maxDistance;
	}

	public void Complete (Vector3 pos) { Complete(IsClose(pos)); }
}
