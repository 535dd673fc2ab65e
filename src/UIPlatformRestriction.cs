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
		// Each platform uses its own flag; any other platform falls back to the mobile flag.
		RuntimePlatform p = Application.platform;
		bool allowed = mobile;
		if (p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.OSXEditor) allowed = editor;
		else if (p == RuntimePlatform.WindowsPlayer) allowed = windows;
		else if (p == RuntimePlatform.OSXPlayer) allowed = osx;
		else if (p == RuntimePlatform.LinuxPlayer) allowed = linux;
		if (!allowed) gameObject.SetActive(false);
	}
}
