// Stand-in for the standard Bloom image effect (absent): an enabled flag and its settings, nothing drawn.

using UnityEngine;

/// <summary>
/// Bloom camera effect: settings only.
/// </summary>

public class Bloom : MonoBehaviour
{
	/// <summary>
	/// Brightness above which pixels bloom.
	/// </summary>

	public float bloomThreshhold = 0.5f;
}
