/*
 * Each frame shows the camera target vehicle's speed times 10, rounded, or the raw rigidbody
 * velocity vector without a vehicle.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIPlayerSpeed : MonoBehaviour
{
	UILabel mLbl;

	void Awake () { mLbl = GetComponent<UILabel>(); }

	void Update ()
	{
		if (ShipCameraTarget.target != null)
		{
			Drararix.Vehicle v = ShipCameraTarget.target.GetComponentInParent<Drararix.Vehicle>();
			
			if (v != null)
			{
				mLbl.text = Mathf.RoundToInt(v.currentSpeed * 10f).ToString();
			}
			else
			{
				Rigidbody rb = ShipCameraTarget.target.rigidbody;
				// With neither, the label keeps its last text.
				if (rb != null) mLbl.text = rb.velocity.ToString();
			}
		}
	}
}
