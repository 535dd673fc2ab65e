using UnityEngine;
using TNet;

/// <summary>
/// Simple script that puts the game into a paused state if all players are gone.
/// </summary>

public class PauseWhenEnabled : MonoBehaviour
{
	bool mPaused = false;

	void OnDisable () { SetPause(false); }

	/// <summary>
	/// Scene 0 is never paused; elsewhere the game pauses only while hosting with no connected
	/// players.
	/// </summary>
	void Update ()
	{ if (Application.loadedLevel != 0) SetPause(TNServerInstance.isActive && TNManager.players.size == 0); }

	void SetPause (bool val)
	{
		if (mPaused != val)
		{
			mPaused = val;

			if (val)
			{
				// A very long timeout keeps the connection from dropping while the game is frozen.
				TNManager.SetTimeout(99999999);
				// A tiny time scale rather than zero keeps time advancing slightly.
				Time.timeScale = 0.001f;
				
			}
			else
			{ 
				Time.timeScale = 1f;
				TNManager.SetTimeout(30);
			}
		}
	}
}
