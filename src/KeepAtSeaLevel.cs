using UnityEngine;

/// <summary>
/// Sometimes ships aren't positioned too well, specifically with regards to their height.
/// This script simply sets the height of the object to zero.
/// </summary>

public class KeepAtSeaLevel : MonoBehaviour
{
	Transform mTrans;

	void Awake() { mTrans = transform; }

	void Update ()
	{
		Vector3 p = mTrans.position;
		// Runs every frame, so any height change made elsewhere is undone.
		p.y = 0f;
		mTrans.position = p;
	}
}
