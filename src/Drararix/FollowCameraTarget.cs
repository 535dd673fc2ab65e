using UnityEngine;

namespace Drararix
{
/// <summary>
/// Camera rig that follows the player's ship: it moves smoothly to the target's position and, if
/// 'rotationStrength' is above zero, turns to face where the target is heading.
/// </summary>

public class FollowCameraTarget : MonoBehaviour
{
	/// <summary>
	/// Rig currently in use.
	/// </summary>

	static public FollowCameraTarget instance;

	/// <summary>
	/// Transform being followed.
	/// </summary>

	public Transform target;

	/// <summary>
	/// How quickly the rig catches up with the target's position.
	/// </summary>

	public float positionStrength = 8f;

	/// <summary>
	/// How quickly the rig turns to the target's heading. Zero keeps the rig's own rotation.
	/// </summary>

	public float rotationStrength = 0f;

	[System.NonSerialized] Transform mTrans;

	/// <summary>
	/// Follow the specified transform.
	/// </summary>

	static public void Set (Transform t)
	{
		if (instance != null && instance.target != t)
		{
			instance.target = t;
			if (t != null) instance.transform.position = t.position;
		}
	}

	void Awake () { mTrans = transform; }
	void OnEnable () { instance = this; }
	void OnDisable () { if (instance == this) instance = null; }

	void LateUpdate ()
	{
		if (target == null) return;
		float delta = Time.deltaTime;
		mTrans.position = Vector3.Lerp(mTrans.position, target.position, Mathf.Clamp01(delta * positionStrength));

		if (rotationStrength > 0f)
		{
			Vector3 fwd = target.rotation * Vector3.forward;
			fwd.y = 0f;

			if (fwd.sqrMagnitude > 0.0001f)
			{
				Quaternion rot = Quaternion.LookRotation(fwd);
				mTrans.rotation = Quaternion.Slerp(mTrans.rotation, rot, Mathf.Clamp01(delta * rotationStrength));
			}
		}
	}
}
}
