using UnityEngine;

/// <summary>
/// Notes whether the player is an observer and displays the list of available players.
/// </summary>

public class UIObserver : MonoBehaviour
{
	/// <summary>
	/// Static instance of the UI observer.
	/// </summary>

	static public UIObserver instance;

	public GameObject root;
	public UIPopupList popup;
	public UILabel label;
	public EnvelopContent envelop;

	void Awake ()
	{
		instance = this;
		// Rebuilds the list every second as well, because ships can become active or inactive
		// without a join or leave event.
		InvokeRepeating("UpdateList", 0.001f, 1.0f);
	}

	void OnDestroy () { instance = null; }

	void OnNetworkPlayerJoin (TNet.Player p) { Refresh(); }
	void OnNetworkPlayerLeave (TNet.Player p) { Refresh(); }

	void OnNetworkJoinChannel (bool success, string err)
	{
		Refresh();
		// Set only after joining a channel, so filling the popup earlier cannot pick a target.
		EventDelegate.Set(popup.onChange, OnChooseTarget);
	}

	/// <summary>
	/// Called when a target camera selection has changed.
	/// </summary>

	void OnChooseTarget ()
	{
		// Player entries carry the GamePlayer; ships without a player carry the GameShip; "Random"
		// carries null, which clears both targets.
		GamePlayer p = UIPopupList.current.data as GamePlayer;

		if (p != null)
		{
			GameObserver.ship = null;
			GameObserver.player = p;
		}
		else
		{
			GameObserver.ship = UIPopupList.current.data as GameShip;
			GameObserver.player = null;
		}
		Refresh();
	}

	public void Refresh ()
	{
		UpdateList();

		if (MyPlayer.isObserver)
		{
			root.SetActive(true);
			label.text = popup.value;
			envelop.Execute();
		}
		else root.SetActive(false);
	}

	/// <summary>
	/// Update the list of players in the UI.
	/// </summary>

	void UpdateList ()
	{
		popup.Clear();
		popup.AddItem(Localization.Get("Random"), null);

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			// Inactive ships and destroyed ships, which Unity treats as false, are left out.
			if (ship && ship.isActive) popup.AddItem(ship.name, (ship.player != null) ? ship.player : (object)ship);
		}
	}
}
