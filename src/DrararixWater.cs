using UnityEngine;

/// <summary>
/// The sea surface. There is one in a scene; the camera reads its renderer to tune the water's
/// look in third-person view.
/// </summary>

public class DrararixWater : MonoBehaviour
{
	/// <summary>
	/// Water surface of the current scene.
	/// </summary>

	static public DrararixWater instance;

	void OnEnable () { instance = this; }
	void OnDisable () { if (instance == this) instance = null; }
}
