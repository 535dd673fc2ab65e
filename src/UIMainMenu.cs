/*
 * Drives the main menu that lets the player pick a name, a world and a server address, then either
 * join a server or host a world. UpdateState is the shared refresh step: it locks inputs while
 * connected or connecting, sets the Create/Continue and new/existing player labels, and rebuilds
 * the world, server and player popup lists from files and saved preferences. Connect and Host save
 * the inputs, insist on a non-empty name, fade in the background and continue 0.2 seconds later
 * through Invoke. The OnNetwork handlers report results, call UpdateState again and, after a
 * successful join, record the address in the saved address list.
 */
using UnityEngine;
using System.IO;
using TNet;

/// <summary>
/// Main game menu responsible for game creation.
/// </summary>

public class UIMainMenu : MonoBehaviour
{
	public UIInput username;
	public UIInput address;
	public UIInput worldName;
	public UIButton create;
	public UIButton connect;
	public UIButton servers;
	public UIPanel serverSelection;
	public UILabel createLabel;
	public UILabel playerLabel;
	public UIPopupList worldList;
	public UIPopupList serverList;
	public UIPopupList playerList;
	public UIToggle openWorld;
	public GameObject background;

	/// <summary>
	/// Address passed to ConnectTo; it is kept until OnNetworkConnect succeeds so only working
	/// addresses get saved, and Host sets it to null so hosting records nothing.
	/// </summary>
	string mAddress;

	public void UpdateState ()
	{
		// Inputs and buttons are clickable only while there is no connection and no attempt in
		// progress.
		bool buttonsEnabled = !TNManager.isConnected && !TNManager.isTryingToConnect;

		if (username != null) username.collider.enabled = buttonsEnabled;
		if (address != null) address.collider.enabled = buttonsEnabled;
		if (connect != null) connect.collider.enabled = buttonsEnabled;
		if (create != null) create.collider.enabled = buttonsEnabled;

		if (connect != null)
		{
			UIButton[] buttons = connect.GetComponents<UIButton>();

			foreach (UIButton btn in buttons)
			{
				// Disabled when locked, otherwise Hover if the pointer is over this button and
				// Normal if not.
				UIButtonColor.State state = buttonsEnabled
					? (UICamera.hoveredObject == btn.gameObject ? UIButtonColor.State.Hover : UIButtonColor.State.Normal)
					: UIButtonColor.State.Disabled;

				btn.SetState(state, false);
			}
		}

		if (create != null)
		{
			UIButton[] buttons = create.GetComponents<UIButton>();

			foreach (UIButton btn in buttons)
			{
				UIButtonColor.State state = buttonsEnabled
					? (UICamera.hoveredObject == btn.gameObject ? UIButtonColor.State.Hover : UIButtonColor.State.Normal)
					: UIButtonColor.State.Disabled;

				btn.SetState(state, false);
			}
		}

		if (worldName != null)
		{
			// An empty world name falls back to "World", but the search below uses the raw value;
			// if nothing is found, the relative path fn + ".dat" is checked directly to choose
			// "Continue" or "Create".
			string fn = string.IsNullOrEmpty(worldName.value) ? "World" : worldName.value;
			string path = TNet.Tools.FindFile("Worlds/" + worldName.value + ".dat", false);
			if (string.IsNullOrEmpty(path)) path = fn + ".dat";
			if (createLabel != null) createLabel.text = System.IO.File.Exists(path) ? Localization.Get("Continue") : Localization.Get("Create");
		}

		if (username != null)
		{
			string un = username.value;

			if (string.IsNullOrEmpty(un))
			{
				playerLabel.enabled = false;
			}
			else
			{
				string path = "Players/" + un + ".player";
				// A player counts as existing if the file is in Steam storage or on disk.
				bool exists = Steam.HasFile(path) || !string.IsNullOrEmpty(TNet.Tools.FindFile(path, false));
				playerLabel.text = exists ? Localization.Get("existing player") : Localization.Get("new player");
				playerLabel.enabled = true;
			}
		}

		string delete = Localization.Get("Delete");
		char[] slashes = new char[] { '/', '\\' };

		if (worldList != null)
		{
			worldList.Clear();

			// The Delete entry is offered only when a world name is filled in; its data is the
			// fixed key "Delete" that SetWorld checks, while its text is localized.
			if (!string.IsNullOrEmpty(worldName.value))
				worldList.AddItem(delete, "Delete");

			string[] worlds = TNet.Tools.GetFiles("Worlds", true);

			if (worlds != null)
			{
				for (int i = 0; i < worlds.Length; ++i)
				{
					string str = worlds[i];
					if (!str.EndsWith(".dat")) continue;

					// Trim off the path
					int index = str.LastIndexOfAny(slashes);
					// For example "Worlds/Alpha.dat" becomes "Alpha.dat" here and "Alpha" after
					// the next line.
					if (index != -1) str = str.Substring(index + 1);
					str = str.Replace(".dat", string.Empty);

					worldList.AddItem(str, str);
				}
			}
		}

		if (serverList != null)
		{
			serverList.Clear();
			// The local address always comes first; saved entries equal to it are skipped so it is
			// not listed twice.
			serverList.AddItem("127.0.0.1");

			// Pipe-separated list written by OnNetworkConnect, newest address first.
			string addresses = PlayerPrefs.GetString("AddressList");

			if (!string.IsNullOrEmpty(addresses))
			{
				string[] split = addresses.Split('|');

				for (int i = 0; i < split.Length; ++i)
				{
					if (split[i] != "127.0.0.1") serverList.AddItem(split[i]);
				}
			}
		}

		if (playerList != null)
		{
			playerList.Clear();

			string[] steamFiles = Steam.GetFiles();

			if (steamFiles != null)
			{
				for (int i = 0; i < steamFiles.Length; ++i)
				{
					string str = steamFiles[i];

					if (str.EndsWith(".player"))
					{
						int index = str.LastIndexOfAny(slashes);
						if (index != -1) str = str.Substring(index + 1);
						str = str.Replace(".player", string.Empty);
						playerList.AddItem(str, str);
					}
				}
			}

			// Add a delete entry if there is a username present
			if (!string.IsNullOrEmpty(username.value))
				playerList.AddItem(delete, "Delete");

			// Add file-based entries
			string[] players = TNet.Tools.GetFiles("Players", true);

			if (players != null)
			{
				for (int i = 0; i < players.Length; ++i)
				{
					string str = players[i];

					// Trim off the path
					int index = str.LastIndexOfAny(slashes);
					if (index != -1) str = str.Substring(index + 1);
					str = str.Replace(".player", string.Empty);

					// Names already added from the Steam files are skipped, so a player stored in
					// both places appears once.
					if (!playerList.items.Contains(str))
						playerList.AddItem(str, str);
				}
			}
		}
	}

	void OnLocalize ()
	{
		if (worldName != null)
		{
			string path = TNet.Tools.FindFile("Worlds/" + worldName.value + ".dat", false);
			if (string.IsNullOrEmpty(path))
			{
				string fn = string.IsNullOrEmpty(worldName.value) ? "World" : worldName.value;
				path = fn + ".dat";
			}
			if (createLabel != null) createLabel.text = System.IO.File.Exists(path) ? Localization.Get("Continue") : Localization.Get("Create");
		}
	}

	void OnEnable ()
	{
		// Returning to the menu stops any locally hosted server instance.
		TNServerInstance.Stop();
	}

	/// <summary>
	/// Register a listener for the connect button.
	/// </summary>

	void Start ()
	{
		UpdateState();

		if (playerList != null) playerList.value = name;
		if (worldList != null) worldList.value = worldName.value;

		// Set replaces any delegates already on the event, so starting again does not stack
		// duplicate handlers.
		if (connect != null) EventDelegate.Set(connect.onClick, Connect);
		if (create != null) EventDelegate.Set(create.onClick, Host);
		if (servers != null) EventDelegate.Set(servers.onClick, Servers);
		if (worldList != null) EventDelegate.Set(worldList.onChange, SetWorld);
		if (serverList != null) EventDelegate.Set(serverList.onChange, SetAddress);
		if (playerList != null) EventDelegate.Set(playerList.onChange, SetPlayer);

		Steam.SetPublicStatus("Preparing to play", null);
	}

	/// <summary>
	/// Selecting a world name.
	/// </summary>

	void SetWorld ()
	{
		string world = UIPopupList.current.data as string;

		if (world == "Delete")
		{
			string selected = worldName.value;
			if (string.IsNullOrEmpty(selected)) return;
			selected = Localization.Format("Delete confirm", selected);
			// The underlined part of the message becomes a link tagged "World" so OnClickStatus
			// can tell which deletion was confirmed.
			selected = selected.Replace("[u]", "[u][url=World]");
			selected = selected.Replace("[/u]", "[/url][/u]");
			// The confirmation is shown for 4 seconds; nothing is deleted unless its link is
			// clicked.
			UIEventListener.Get(UIStatusBar.Show(selected, 4f).gameObject).onClick = OnClickStatus;
		}
		else
		{
			worldName.value = world;
		}
	}

	void SetAddress ()
	{
		address.value = UIPopupList.current.value;
		address.SaveValue();
	}

	/// <summary>
	/// Setting the player's name.
	/// </summary>

	void SetPlayer ()
	{
		string player = UIPopupList.current.data as string;

		if (player == "Delete")
		{
			string selected = username.value;
			if (string.IsNullOrEmpty(selected)) return;
			selected = Localization.Format("Delete confirm", selected);
			selected = selected.Replace("[u]", "[u][url=Player]");
			selected = selected.Replace("[/u]", "[/url][/u]");
			UIEventListener.Get(UIStatusBar.Show(selected, 4f).gameObject).onClick = OnClickStatus;
		}
		else
		{
			username.value = player;
		}
	}

	void OnClickStatus (GameObject go)
	{
		UILabel lbl = go.GetComponent<UILabel>();
		// The link under the last touch position tells whether a player or a world deletion was
		// confirmed.
		string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);

		if (url == "Player")
		{
			string selected = username.value;
			if (string.IsNullOrEmpty(selected)) return;
			selected = "Players/" + selected + ".player";
			// A player file is removed both from local storage and from Steam storage.
			TNet.Tools.DeleteFile(selected);
			Steam.DeleteFile(selected);
			UpdateState();
		}
		else if (url == "World")
		{
			string selected = worldName.value;
			if (string.IsNullOrEmpty(selected)) return;
			TNet.Tools.DeleteFile("Worlds/" + selected + ".dat");
			// A world has a companion .config file that is removed with it.
			TNet.Tools.DeleteFile("Worlds/" + selected + ".dat.config");
			UpdateState();
		}

		// The status bar is hidden after any click, including one outside a link.
		UIStatusBar.Hide(true);
	}

	/// <summary>
	/// Join an existing game.
	/// </summary>

	void Connect ()
	{
		if (username != null)
		{
			username.SaveValue();
			if (address != null) address.SaveValue();

			if (string.IsNullOrEmpty(username.value))
			{
				UIStatusBar.Show("Give yourself a name", 5f);
				username.isSelected = true;
				return;
			}
			Steam.SetPublicStatus("Playing on a private server", null);

			// Without an address field, the Steam auto-connect string is used.
			mAddress = (address != null) ? address.value : Steam.autoConnectString;
			TNManager.playerName = username.value;

			// Try to join the game
			UIStatusBar.ShowLocalized("Connecting");
			// The background fades in over 0.2 seconds and the real connect runs after the same
			// delay; cancelling first keeps repeated clicks from queuing several connects.
			TweenAlpha.Begin(background, 0.2f, 1f).delay = 0f;
			CancelInvoke("ConnectContinue");
			Invoke("ConnectContinue", 0.2f);
		}
	}

	void OnNetworkAutoConnect (string addr)
	{
		if (UIModList.instance != null)
		{
			// Fills the address into the menu on the mod list's auto-connect window and opens that
			// window.
			UIMainMenu mm = UIModList.instance.autoConnect.GetComponent<UIMainMenu>();
			if (mm != null) mm.address.value = addr;
			UIWindow.Show(UIModList.instance.autoConnect);
		}
	}

	void ConnectContinue () { GlobalManager.instance.ConnectTo(mAddress); }

	void Servers ()
	{
		username.SaveValue();

		if (string.IsNullOrEmpty(username.value))
		{
			UIStatusBar.Show("Give yourself a name", 5f);
			username.isSelected = true;
			return;
		}
		TNManager.playerName = username.value;
		UIWindow.Show(serverSelection);
	}

	/// <summary>
	/// Create a new game and host it.
	/// </summary>

	void Host ()
	{
		// Cleared so the address saving in OnNetworkConnect is skipped for a hosted game.
		mAddress = null;

		username.SaveValue();
		if (address != null) address.SaveValue();
		
		if (worldName != null) worldName.SaveValue();
		
		if (string.IsNullOrEmpty(username.value))
		{
			UIStatusBar.Show("Give yourself a name", 5f);
			username.isSelected = true;
			return;
		}
		TNManager.playerName = username.value;
		UIStatusBar.Show("Starting the server...");
		TweenAlpha.Begin(background, 0.2f, 1f).delay = 0f;
		CancelInvoke("HostContinue");
		Invoke("HostContinue", 0.2f);
	}

	void HostContinue ()
	{
		// The world is public only when the toggle exists and is checked.
		bool visible = (openWorld != null) && openWorld.value;

		if (GlobalManager.instance.StartServer(visible))
		{
			UIStatusBar.Show("Connecting...");
			
			if (visible)
			{
				// A public game advertises the external address on port 5127.
				Steam.SetPublicStatus("Playing on a public server", new System.Net.IPEndPoint(TNet.Tools.externalAddress, 5127));
			}
			else
			{
				Steam.SetPublicStatus("Playing solo", null);
			}
		}
		else UIStatusBar.Show("Failed to start the server!");
	}

	/// <summary>
	/// Network connection result -- let's write down the address.
	/// </summary>

	void OnNetworkConnect (bool success, string msg)
	{
		if (success)
		{
			// Let's make sure the connection worked before committing it to the address list
			if (!string.IsNullOrEmpty(mAddress))
			{
				// Retrieve the saved IP addresses
				string addresses = PlayerPrefs.GetString("AddressList");

				if (!string.IsNullOrEmpty(addresses))
				{
					string[] split = addresses.Split('|');
					// Rebuilds the saved list without empty entries, duplicates or the address
					// just joined. Example: joining "a" with saved "b|a|c|b" gives "a|b|c".
					List<string> list = new List<string>();
					
					for (int i = 0; i < split.Length; ++i)
					{
						string entry = split[i];

						if (string.IsNullOrEmpty(entry)) continue;
						if (entry == mAddress) continue;
						if (list.Contains(entry)) continue;

						list.Add(entry);
					}

					// At most five older addresses are kept after the new one, so the stored list
					// holds six entries at most.
					for (int i = 0, lim = Mathf.Min(list.size, 5); i < lim; ++i)
						mAddress += "|" + list[i];
				}

				// Save the address list
				PlayerPrefs.SetString("AddressList", mAddress);
				// Cleared so a later connect without a new address does not save this one again.
				mAddress = null;
			}

			UIStatusBar.ShowLocalized("Joining");
		}
		else
		{
			UIStatusBar.Show(msg);
			// A failed connect returns the public status to the pre-game text.
			Steam.SetPublicStatus("Preparing to play", null);
		}
		// Re-enables or locks the inputs to match the new connection state.
		UpdateState();
	}

	/// <summary>
	/// Result of the channel connection attempt.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string msg) { UpdateState(); }

	/// <summary>
	/// Network errors should be reported to the user.
	/// </summary>

	void OnNetworkError (string msg) { UIStatusBar.Show(msg); }

	/// <summary>
	/// Notification that comes up when we disconnect.
	/// </summary>

	void OnNetworkDisconnect ()
	{
		Steam.SetPublicStatus("Preparing to play", null);
		UIStatusBar.Show("Disconnected");
		// Refreshing unlocks the inputs again, since there is now no connection.
		UpdateState();
	}
}
