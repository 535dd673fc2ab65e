using UnityEngine;

/// <summary>
/// Used by the button to step through the world map's edit mode.
/// Clicking on the button advances to the next editing stage.
/// </summary>

public class UIEditWorldMap : MonoBehaviour
{
	/// <summary>
	/// The button's label.
	/// </summary>

	public UILabel label;

	/// <summary>
	/// Current editing stage: 0 = not editing, 1 and 2 = editing steps.
	/// </summary>

	static public int stage = 0;

	/// <summary>
	/// Whether at least one faction has a home (which is a requirement for finishing edit mode).
	/// </summary>

	bool canFinishEditing
	{
		get
		{
			// Faction 0 is skipped; finishing needs a home for at least one faction from 1 upward.
			if (GameConfig.factions == null) return false;
			int factions = GameConfig.factions.children.size;

			if (GameWorld.worldMap != null)
				for (int i = 1; i < factions; ++i)
					if (GameWorld.worldMap.GetFactionHome(i) != -1) return true;

			return false;
		}
	}

	/// <summary>
	/// Ensure that the stage is always 0 on Awake.
	/// </summary>

	void Awake () { stage = 0; }

	/// <summary>
	/// Set the initial text.
	/// </summary>

	void Start () { label.text = Localization.Get("Edit"); }

	/// <summary>
	/// Register listeners and update the visuals.
	/// </summary>

	void OnEnable ()
	{
		GameWorld.onMapChanged += Refresh;
		Refresh();
	}

	/// <summary>
	/// Stop editing when disabled.
	/// </summary>

	void OnDisable ()
	{
		GameWorld.onMapChanged -= Refresh;
		stage = 0;
	}

	/// <summary>
	/// Advance the editing stage when clicked.
	/// </summary>

	void OnClick ()
	{
		// Only the host can edit, and not while the world is locked.
		if (!TNManager.isHosting || GameWorld.isLocked)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			return;
		}

		if (stage == 0)
		{
			label.text = Localization.Get("Done");

			// Clear all the faction assignments
			for (int i = 0; i < GameWorld.zones.Length; ++i)
			{
				// Entering edit mode wipes every zone's faction ownership and distances before
				// anything else is shown.
				ZoneData fp = GameWorld.zones[i];
				for (int b = 0; b < fp.factions.Length; ++b)
				{
					fp.factions[b] = 0;
					fp.distance[b] = 0;
				}
			}

			stage = 1;

			// Clear the current selection
			MyPlayer.factionID = -1;
			MyPlayer.regionID = -1;
			UIZoneInfo.chosenFaction = -1;
			UIZoneInfo.chosenZoneID = -1;

			// Sync the change so that others would see it
			GameWorld.Sync();
		}
		else if (stage == 1)
		{
			stage = 2;
			GameWorld.Sync();
		}
		else if (stage == 2)
		{
			// Without any faction home the button goes back to stage 1 rather than finishing, and
			// nothing is synced.
			if (canFinishEditing)
			{
				stage = 0;
				GameWorld.Sync();
			}
			else
			{
				stage = 1;
				Refresh();
			}
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// Update the on-screen text.
	/// </summary>

	public void Refresh ()
	{
		bool state = true;

		if (!TNManager.isHosting)
		{
			state = false;
		}
		else if (stage == 0)
		{
			label.text = Localization.Get("Edit");
			// Outside editing, the button is usable only while the world is unlocked; during
			// stages 1 and 2 it stays enabled for the host.
			state = !GameWorld.isLocked;
		}
		else if (stage == 1)
		{
			label.text = Localization.Get("Next");
		}
		else if (canFinishEditing)
		{
			label.text = Localization.Get("Done");
		}
		else
		{
			label.text = Localization.Get("Back");
		}

		GetComponent<UIButton>().isEnabled = state;
	}
}
