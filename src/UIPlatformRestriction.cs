using UnityEngine;

public class UIPlatformRestriction : MonoBehaviour
{
	public bool editor		= true;
	public bool windows		= true;
	public bool osx			= true;
	public bool linux		= true;
	public bool mobile		= true;

	void Awake ()
	{
		// Only the mobile flag is checked here; the other flags have no effect in this method.
		if (!mobile) gameObject.SetActive(false);
	}
}
