using UnityEngine;

/// <summary>
/// Automatically activates the children of this GameObject (or the specified target) when the graphics quality is high enough.
/// That way you can specify multiple GameObjects to have to use with the graphics quality slider,
/// automatically enabling them or disabling them as needed. Example usage: enabling a glow effect.
/// </summary>

public class RequireGraphicsLevel : MonoBehaviour
{
	/// <summary>
	/// Target to disable or enable. If none is specified, children are assumed to be the targets instead.
	/// </summary>

	public GameObject target;

	// Whether the target is enabled
	[System.NonSerialized] bool mActive = false;

	/// <summary>
	/// We need this level to be reached in order for the target to be activated.
	/// </summary>

	[Range(0f, 1f)]
	public float graphicsLevel = 0.5f;

	/// <summary>
	/// Find the target object and cache it.
	/// </summary>

	void Start ()
	{
		if (target != null)
		{
			mActive = target.activeSelf;
		}
		else
		{
			mActive = false;
			Transform t = transform;
			
			// A childless object cannot toggle itself without stopping its own callback, so it is
			// wrapped in a new parent that carries the component instead.
			if (t.childCount == 0 && t.parent != null)
			{
				GameObject go = new GameObject();
				go.name = go.GetInstanceID().ToString();

				Transform trans = go.transform;
				trans.parent = t.parent;
				trans.localPosition = t.localPosition;
				trans.localRotation = t.localRotation;
				trans.localScale = t.localScale;
				// The new parent copies the local transform so the object's world placement is
				// unchanged.
				t.parent = trans;

				RequireGraphicsLevel rgl = go.AddComponent<RequireGraphicsLevel>();
				rgl.graphicsLevel = graphicsLevel;
				Destroy(this);
				return;
			}

			for (int i = 0, imax = t.childCount; i < imax; ++i)
			{
				Transform child = t.GetChild(i);

				if (child.gameObject.activeSelf)
				{
					mActive = true;
					break;
				}
			}
		}

		// If this object has a merge meshes component attached.
		MergeMeshes mm = GetComponent<MergeMeshes>();

		if (mm != null && mm.enabled)
		{
			mm.Merge(true);
		}

		// Update the state whenever the graphics quality changes.
		GraphicsQuality.onChange += UpdateActiveState;
		UpdateActiveState();
	}

	/// <summary>
	/// When destroyed, stop listening to callbacks.
	/// </summary>

	void OnDestroy ()
	{
		GraphicsQuality.onChange -= UpdateActiveState;
	}

	/// <summary>
	/// Update the graphic quality state.
	/// </summary>

	void UpdateActiveState ()
	{
		// The level is inclusive: targets activate when quality equals graphicsLevel.
		bool isActive = (GraphicsQuality.level >= graphicsLevel);

		// Acts only on change, so Start sets state from the current activeSelf and toggles only
		// when it differs.
		if (mActive != isActive)
		{
			mActive = isActive;

			if (target != null)
			{
				target.SetActive(mActive);
			}
			else
			{
				Transform t = transform;

				for (int i = 0, imax = t.childCount; i < imax; ++i)
				{
					Transform child = t.GetChild(i);
					child.gameObject.SetActive(mActive);
				}
			}
		}
	}
}
