using UnityEngine;

/// <summary>
/// Camera position determined by UI rectangle transforms.
/// </summary>

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			// Only topLeft's active state decides whether this camera renders.
			if (topLeft.gameObject.activeInHierarchy)
			{
				// Calculate the viewport rectangle and the size based on the world rect
				Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
				// Screen y grows upward, so br.y is the bottom edge and tl.y - br.y the height.
				// Example: tl (100,500), br (300,200) on a 1000x800 screen gives rect (0.1, 0.25,
				// 0.2, 0.375).
				Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
					(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
				// fullSize is the orthographic size at full screen height, scaled down with the
				// rect.
				float size = fullSize * rect.height;

				// Assign the properties (set values only if different for execute in edit mode)
				if (rect != mCam.rect) mCam.rect = rect;
				if (mCam.orthographicSize != size) mCam.orthographicSize = size;
				mCam.enabled = true;
			}
			else
			{
				mCam.enabled = false;
			}
		}
	}
}
