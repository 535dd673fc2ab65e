/*
 * Each LateUpdate, after all Update calls, copies the target's local position and rotation. Each
 * one is either spring-smoothed (strength 30 for position, 20 for rotation) or set directly,
 * depending on its flag.
 */
using UnityEngine;

/// <summary>
/// Spring transform is able to mimic the motion of another transform smoothly.
/// </summary>

public class SpringTransform : MonoBehaviour
{
	public Transform target;
	public bool position = true;
	public bool rotation = false;

	[System.NonSerialized] Transform mTrans;

	void Awake () { mTrans = transform; }

	void LateUpdate ()
	{
		if (target != null)
		{
			if (position) mTrans.localPosition = NGUIMath.SpringLerp(mTrans.localPosition, target.localPosition, 30f, Time.deltaTime);
			else mTrans.localPosition = target.localPosition;

			if (rotation)
			{
				mTrans.localRotation = NGUIMath.SpringLerp(mTrans.localRotation, target.localRotation, 20f, Time.deltaTime);
			}
			else
			{
				mTrans.localRotation = target.localRotation;
			}
		}
	}
}
