/*
 * Fails on init if the target unit is missing. Otherwise it checks every 0.8 to 1 seconds and
 * succeeds once the target is near this unit.
 */
using System.Collections;
using UnityEngine;

public class QuestDiscover : Quest
{
	GameUnit mTarget;

	protected override void OnInit ()
	{
		mTarget = GameUnit.Find(target);

		if (mTarget == null)
		{
			Complete(false);
		}
		else
		{
			StartCoroutine(PeriodicDiscoverCheck());
		}
	}

	IEnumerator PeriodicDiscoverCheck ()
	{
		for (;;)
		{
			yield return new WaitForSeconds(Random.Range(0.8f, 1f));

			if (mTarget == null)
				break;

			if (mTarget.InProximityTo(mUnit))
			{
				Complete(true);
			}
		}
	}
}
