using UnityEngine;

/// <summary>
/// Simple script that toggles the specified game object when active.
/// </summary>

public class UIEnable : MonoBehaviour
{
	public GameObject target;
	public bool inverse = false;

	void OnEnable ()
	{
		// The target is active exactly while this component is enabled, or exactly while it is
		// disabled when inverse is set.
		if (target != null) target.SetActive(!inverse);
	}

	void OnDisable ()
	{
		if (target != null) target.SetActive(inverse);
	}
}
