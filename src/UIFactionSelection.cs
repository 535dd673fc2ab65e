using UnityEngine;

/// <summary>
/// Button used to select a faction.
/// </summary>

public class UIFactionSelection : MonoBehaviour
{
	/// <summary>
	/// Current icon.
	/// </summary>

	public UISprite icon;

	/// <summary>
	/// Update the icon's color when enabled.
	/// </summary>

	void OnEnable ()
	{
		GameShip ship = MyPlayer.ship;
		if (ship != null) icon.color = GameConfig.GetFactionColor(ship.factionID);
	}

	/// <summary>
	/// Show a faction selection popup list when clicked.
	/// </summary>

	void OnClick ()
	{
		GameShip ship = MyPlayer.myShip;
		if (ship == null) return;

		// List of available factions
		int[] factions = MyPlayer.unlockedFactions;

		// Reset the popup list
		UIPopupList popup = UIGameWindow.popupList;
		popup.Clear();

		// Add each faction to the list
		for (int i = 0; i < factions.Length; ++i)
		{
			int fp = factions[i];
			popup.AddItem(GameConfig.GetFactionName(fp), fp);
		}

		// Register a selection event
		EventDelegate.Set(popup.onChange, delegate()
		{
			// Changing flag is refused while the cooldown is running; the message stays three
			// seconds.
			int cool = MyPlayer.flagCooldown;

			if (cool > 0)
			{
				UIStatusBar.Show(Localization.Format("Please wait", cool), 3f);
				return;
			}

			int value = (int)popup.data;

			// Faction 0 may be chosen only in a sea region that is not safe.
			if (value == 0)
			{
				if (GameZone.regionType != GameZone.RegionType.World)
				{
					UIStatusBar.ShowLocalized("Not in instance");
					return;
				}

				if (GameZone.isSafe)
				{
					UIStatusBar.ShowLocalized("Safe region");
					return;
				}
			}

			MyPlayer.factionID = value;
			icon.color = GameConfig.GetFactionColor(value);

			if (value == 0) Steam.UnlockAchievement("Black Flag", true);

			// Each accepted change restarts the flag cooldown.
			MyPlayer.ResetFlagCooldown(0);
		});

		// Show the popup
		popup.Show();
	}
}
