using UnityEngine;

/// <summary>
/// Game side of the fog of war.
/// </summary>

static public class GameFOW
{
	/// <summary>
	/// Bring the fog up to date with the player's state: observers see the whole region, so the fog
	/// drawn by the main camera is turned off for them (and on again, graphics allowing, for players).
	/// </summary>

	static public void Refresh ()
	{
		Camera cam = Camera.main;
		if (cam == null) return;

		FOWImageEffect fx = cam.GetComponent<FOWImageEffect>();
		if (fx != null) fx.enabled = !MyPlayer.isObserver && GraphicsQuality.level > 0.15f;
	}
}
