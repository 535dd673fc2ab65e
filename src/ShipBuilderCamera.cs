using UnityEngine;

/// <summary>
/// Camera control for the ship builder: drag to move or rotate the view, scroll to zoom.
/// </summary>

public class ShipBuilderCamera : MonoBehaviour
{
	public Transform move;
	public Transform tilt;
	public Transform zoom;
	public Vector2 zoomRange = new Vector2(3f, 100f);

	[System.NonSerialized] bool mDrag = false;

	void Start ()
	{
		UICamera.onDragStart = OnDragStart;
		UICamera.onDrag = OnDrag;
		UICamera.onScroll = OnScroll;
	}

	void OnDestroy ()
	{
		if (UICamera.onDragStart == OnDragStart) UICamera.onDragStart = null;
		if (UICamera.onDrag == OnDrag) UICamera.onDrag = null;
		if (UICamera.onScroll == OnScroll) UICamera.onScroll = null;
	}

	/// <summary>
	/// Drags that start over the UI do not move the camera, even if the pointer later leaves it.
	/// </summary>
	void OnDragStart (GameObject go) { mDrag = !UICamera.isOverUI; }

	void OnScroll (GameObject go, float delta)
	{
		Vector3 pos = zoom.localPosition;
		// Zoom step is proportional to the current distance; z is negative, so a positive delta
		// moves closer.
		pos.z -= delta * pos.z;
		// z stays between -100 and -3 with the default range.
		pos.z = Mathf.Clamp(pos.z, -zoomRange.y, -zoomRange.x);
		zoom.localPosition = pos;
	}

	void OnDrag (GameObject go, Vector2 delta)
	{
		if (!mDrag) return;

		if (UICamera.currentKey == KeyCode.Mouse0 || UICamera.currentKey == KeyCode.Mouse1)
		{
			// Left or right click to move the camera around
			Plane plane;

			Camera cam = Camera.main;
			Transform ct = cam.transform;

			if (UICamera.currentKey == KeyCode.Mouse0)
			{
				Vector3 fwd = ct.forward;

				// Below 0.3 the view is near-horizontal and a ground plane would be hit at grazing
				// angles, so a camera-facing plane is used.
				if (Mathf.Abs(fwd.y) < 0.3f)
				{
					// Camera's forward is horizontal -- move on the horizontal plane
					plane = new Plane(ct.TransformDirection(Vector3.back), tilt.position);
				}
				else
				{
					// Camera's forward is not horizontal -- consider it a top-down game, i.e. move on the ground
					plane = new Plane((fwd.y < 0f) ? Vector3.up : Vector3.down, tilt.position);
				}
			}
			else
			{
				plane = new Plane(ct.TransformDirection(Vector3.back), tilt.position);
			}

			Vector2 pos = UICamera.lastEventPosition;
			Vector2 prev = pos - delta;
			Ray lastRay = cam.ScreenPointToRay(prev);
			Ray currRay = cam.ScreenPointToRay(pos);
			float dist0, dist1;

			if (plane.Raycast(lastRay, out dist0) && plane.Raycast(currRay, out dist1))
			{
				Vector3 p0 = lastRay.GetPoint(dist0);
				Vector3 p1 = currRay.GetPoint(dist1);

				// Move by the difference between the old and new hit points so the grabbed point
				// stays under the cursor.
				move.position += p0 - p1;
			}
		}
		else
		{
			Vector3 rot = move.localEulerAngles;
			rot.y += delta.x * 0.25f;
			move.localEulerAngles = rot;

			rot = tilt.localEulerAngles;
			rot.x -= delta.y * 0.25f;
			// Wrap to -180..180 before clamping; raw Euler angles come back as 0..360, so values
			// like 350 would clamp wrongly.
			rot.x = Mathf.Clamp(NGUIMath.WrapAngle(rot.x), -80f, 80f);
			tilt.localEulerAngles = rot;
		}
	}
}
