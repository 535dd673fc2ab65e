/*
 * Guards a UIToggle so the player's "spec" value changes only through it. The validator accepts
 * any state that already matches the stored spec and refuses to switch the current spec off. Any
 * other change needs the player docked and a five-second cooldown before specID is stored and
 * synced.
 */
using UnityEngine;
using TNet;

public class UISpecializationToggle : MonoBehaviour
{
	public int specID;
	public UIToggle toggle;
	/// <summary>
	/// Static, so one cooldown is shared by every toggle.
	/// </summary>
	static float mNextSwitch = 0f;

	void Awake ()
	{
		toggle.validator = delegate(bool state)
		{
			// For example, selecting the spec that is already chosen passes with no sound and no
			// cooldown.
			if (state == (specID == MyPlayer.Get<int>("spec", 0))) return true;

			if (!state)
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				return false;
			}

			if (MyPlayer.dockedTown == null)
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				UIStatusBar.ShowLocalized("Must be docked");
				return false;
			}
			else if (mNextSwitch > Time.time)
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				UIStatusBar.Show(Localization.Format("Please wait", Mathf.RoundToInt(mNextSwitch - Time.time)));
				return false;
			}

			mNextSwitch = Time.time + 5f;
			NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);

			MyPlayer.Set("spec", specID);
			MyPlayer.syncNeeded = true;
			MyPlayer.Sync();
			return true;
		};

		toggle.startsActive = specID == MyPlayer.Get<int>("spec", 0);
	}
}
