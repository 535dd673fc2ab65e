using UnityEngine;

/// <summary>
/// Opens a specified URL when clicked on.
/// </summary>

public class UIOpenURL : MonoBehaviour
{
	public string url;

	void OnClick ()
	{
		// The link opens through Steam.OpenURL.
		Steam.OpenURL(url);
	}
}
