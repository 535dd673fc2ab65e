using UnityEngine;

public class UIPlayButton : MonoBehaviour
{
	/// <summary>
	/// Static instance.
	/// </summary>

	static UIPlayButton mInst;
	public UIPanel transitionPanel;

	void Awake ()
	{
		mInst = this;
		// Starts disabled until Refresh decides whether play is allowed.
		collider.enabled = false;
	}

	void OnDestroy () { mInst = null; }

	void OnEnable ()
	{
		// The button state is checked again whenever the map changes, and once when the button is
		// enabled.
		GameWorld.onMapChanged += Refresh;
		Refresh();
	}

	void OnDisable () { GameWorld.onMapChanged -= Refresh; }

	/// <summary>
	/// Pressing the play button should send the player into the game.
	/// </summary>

	void OnClick ()
	{
		if (canPlay)
		{
			FastTravel();
		}
	}

	/// <summary>
	/// Fast-traveling.
	/// </summary>

	void FastTravel ()
	{
		bool isPoma = Application.loadedLevelName == "3. Procedural";

		// Faction 0 may not travel on the procedural level to a zone that exists in the world.
		if (MyPlayer.activeFaction == 0 && isPoma && GameWorld.GetZone(UIZoneInfo.chosenZoneID) != null)
		{
			UIStatusBar.ShowLocalized("FT pirate");
			UIWindow.Close();
		}
		else if (MyPlayer.myShip != null && MyPlayer.myShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("FT combat");
			UIWindow.Close();
		}
		else if (GlobalManager.instance.isDownloadingFiles)
		{
			UIStatusBar.ShowLocalized("Downloading");
			// Unlike the cases above, the window stays open while files download.
			return;
		}
		else
		{
			if (MyPlayer.factionID == -1)
			{
				// A player without a faction takes the faction chosen in the zone info.
				MyPlayer.factionID = UIZoneInfo.chosenFaction;
			}

			// Choosing the zone the player is already in does nothing.
			if (UIZoneInfo.chosenZoneID != GameZone.id)
			{
				// Locks the world before any changes are made, so travel starts from the current
				// state.
				GameWorld.isLocked = true;

				if (MyPlayer.regionID != UIZoneInfo.chosenZoneID)
				{
					MyPlayer.regionID = UIZoneInfo.chosenZoneID;
					// Respawn info is cleared only when the region really changes.
					MyPlayer.ClearRespawnInfo();
					MyPlayer.Sync();
					MyPlayer.Save(true);
				}

				if (isPoma) UIProTip.Hide(19, true);
				collider.enabled = false;
				GetComponentInParent<UIPanel>().gameObject.SetActive(false);
				MyPlayer.isObserver = false;
				MyPlayer.TravelTo(MyPlayer.regionID, GameZone.RegionType.World);
				UILoadingScreen.ShowLocalized("Loading", 0f);
			}
		}
	}

	/// <summary>
	/// Used to ensure that this button can't be pressed if the player is not allowed into the chosen zone.
	/// </summary>

	static public bool canPlay
	{
		get
		{
			int choice = UIZoneInfo.chosenZoneID;

			// We cannot travel to our current server
			if (TNManager.channelID == choice) return false;

			// Observer UI can't be used to travel to another region
			if (choice > 10000) return false;

			// Our current world or the chosen one
			ZoneData zone = GameWorld.GetZone(choice);

			// This can happen when a dummy zone is chosen
			if (zone == null) return false;

			int curRegion = MyPlayer.regionID;

			// Cannot travel if our current region is PO and we don't have a selection
			if (curRegion == -1 && choice == -1) return false;

			// We can travel to the same region without any special handling
			if (curRegion == choice) return true;

			// Cannot fast-travel to a different faction's world
			int saved = MyPlayer.savedFaction;
			// Falls back to the chosen faction; any value below 1 blocks travel.
			if (saved == -1) saved = UIZoneInfo.chosenFaction;
			if (saved < 1) return false;

			// If our current position is currentless, restrictions don't apply
			if (curRegion == -1) return WorldData.IsPlayable(GameConfig.GetFaction(saved), saved);

			// Restrictions do apply if we're currently in a valid world
			return MyPlayer.CanFastTravelTo(choice);
		}
	}

	/// <summary>
	/// Update the play button based on what is being selected.
	/// </summary>

	static public void Refresh ()
	{
		// Does nothing until a button exists.
		if (mInst != null) mInst.GetComponent<UIButton>().isEnabled = canPlay;
	}
}
