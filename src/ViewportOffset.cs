using UnityEngine;

/// <summary>
/// This script was used for resizing the viewport to create black bars at the top and bottom of the screen.
/// </summary>

[RequireComponent(typeof(Camera))]
public class ViewportOffset : MonoBehaviour
{
	public int left = 0;
	public int right = 0;
	public int top = 0;
	public int bottom = 0;

	[System.NonSerialized] Camera mCam;

	void Awake () { mCam = GetComponent<Camera>(); }

	void Update ()
	{
		// Pixel margins are reapplied every frame so screen resizes are picked up. Note top is
		// used as the rect's y, which counts up from the bottom of the screen.
		mCam.pixelRect = new Rect(left, top, Screen.width - (left + right), Screen.height - (top + bottom));
	}
}
