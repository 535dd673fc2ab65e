using UnityEngine;

/// <summary>
/// Calls 'onRender' with the object's renderer each time the renderer is about to be drawn.
/// </summary>

public class OnRenderListener : MonoBehaviour
{
	public delegate void OnRender (Renderer ren);

	/// <summary>
	/// Called before each render.
	/// </summary>

	public OnRender onRender;

	Renderer mRen;

	/// <summary>
	/// The listener of the object, added if missing.
	/// </summary>

	static public OnRenderListener Get (GameObject go) { return NGUITools.AddMissingComponent<OnRenderListener>(go); }

	void OnWillRenderObject ()
	{
		if (onRender == null) return;
		if (mRen == null) mRen = GetComponent<Renderer>();
		if (mRen != null) onRender(mRen);
	}
}
