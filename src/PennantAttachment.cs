using UnityEngine;

/// <summary>
/// Obsolete pennant attachment script. It only warns that a ship still uses it.
/// </summary>

public class PennantAttachment : MonoBehaviour
{
	void Start ()
	{
		// Only logs a warning so remaining uses can be found; it does nothing else.
		Debug.LogWarning("Ship still using the pennant attachment script", this);
	}
}
