using UnityEngine;

/// <summary>
/// Billboarded cloud type.
///- cloud moves around at a constant speed.
/// </summary>

public class GameCloud : MonoBehaviour
{
	const float maxSpeed = 4f;
	const float maxX = 60f;
	const float maxZ = 60f;

	public Transform upper;
	public Transform lower;

	Transform mTrans;
	Camera mCam;
	Plane mPlane;
	Material mMat;

	void Awake ()
	{
		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0f);
		mCam = Camera.main;
		// The material instance on the upper part is what the alpha fade changes.
		mMat = upper.GetComponent<Renderer>().material;
	}

	void Start () { mTrans.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f); }

	void Update ()
	{
		// No movement while paused
		if (Time.timeScale == 0f) return;

		// Move in the appropriate direction
		Vector3 dir;
		float sqrSpeed;
		// The step scales with the squared wind speed times 4 per second. Vertical wind is
		// ignored.
		GameWind.GetAt(mTrans.position, out dir, out sqrSpeed, true);
		dir.y = 0f;
		Vector3 pos = mTrans.position;
		pos += dir * (sqrSpeed * Time.deltaTime * maxSpeed);
		mTrans.position = pos;

		// Warp the cloud back to the camera's range
		Ray r = mCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
		float dist = 0f;

		// The wrap is skipped when the camera's center ray misses the ground plane.
		if (mPlane.Raycast(r, out dist))
		{
			Vector3 mid = r.origin + r.direction * dist;
			mid.y = 0f;

			float lx = mid.x - maxX;
			float ux = mid.x + maxX;
			float lz = mid.z - maxZ;
			float uz = mid.z + maxZ;

			bool changed = false;

			// 120 is twice maxX and maxZ, so a wrapped cloud always lands within 60 units of the
			// camera's ground focus. A random new heading hides repeats.
			while (pos.x < lx) { pos.x += 120f; changed = true; }
			while (pos.x > ux) { pos.x -= 120f; changed = true; }
			while (pos.z < lz) { pos.z += 120f; changed = true; }
			while (pos.z > uz) { pos.z -= 120f; changed = true; }

			if (changed)
			{
				mTrans.position = pos;
				mTrans.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
			}
		}

		// Shadow should be offset in the opposite direction of the sun
		Vector3 below = GameSun.direction;
		below.y = 0f;
		// The shadow offset grows with the upper part's height.
		below *= upper.localPosition.y;
		lower.position = mTrans.position + below;

		// Update the alpha depending on height
		Color c = mMat.color;
		// Fully transparent at camera height 12 and opaque at 19, e.g. 15.5 gives 0.5.
		c.a = Mathf.Lerp(0f, 1f, (mCam.transform.position.y - 12f) / 7f);
		mMat.color = c;
	}
}
