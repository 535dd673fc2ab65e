using UnityEngine;

/// <summary>
/// Simple script that makes a trail direction follow the direction of the wind.
/// </summary>

[AddComponentMenu("Game/Wind Trail")]
public class WindTrail : MonoBehaviour
{
	public bool atmospheric = false;

	Transform mTrans;
	Quaternion mRot;

	protected virtual void Awake ()
	{
		mTrans = transform;
		mRot = mTrans.localRotation;
	}

	void Update ()
	{
		Vector3 dir;
		float ws;
		GameWind.GetAt(mTrans.position, out dir, out ws, atmospheric);

		Vector3 pd = mTrans.parent.InverseTransformDirection(dir);
		// Only the horizontal wind direction is kept, so the trail never tilts up or down.
		pd.y = 0f;
		pd.Normalize();
		Quaternion q = Quaternion.LookRotation(pd);
		// Wind rotation is applied on top of the initial local rotation captured in Awake.
		mTrans.localRotation = mRot * q;
	}
}
