using UnityEngine;

/// <summary>
/// Holds references to the menu's scene and background objects.
/// </summary>

public class UIEnableMenuComponents : MonoBehaviour
{
	/// <summary>
	/// Holds references only; this class has no behaviour.
	/// </summary>
	public GameObject scene;
	public GameObject background;
}
