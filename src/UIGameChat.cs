/*
 * Runs the game's chat box: it publishes itself as a static instance while enabled and binds its
 * handlers to GameChat's static callbacks in OnEnable, clearing them in OnDisable. Incoming
 * messages are dropped by IsIgnoring when their sender is ignored or server-muted. The rest are
 * wrapped with a clickable "p:" player link and added to every UIChatFilterTab whose flags accept
 * that kind of message. Outgoing text from OnSubmit is sent as local chat, or, when it starts with
 * '/', parsed and dispatched as a command, with unknown ones passed to onCommand. Clicked links in
 * the tabs reach OnClickLabel, and mLastPrefix and mSkipPrefix decide what text appears when the
 * input gains focus.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Interface for the game's chat box.
/// </summary>

public class UIGameChat : MonoBehaviour
{
	/// <summary>
	/// Set in OnEnable and cleared in OnDisable; the static helpers check it and skip their work
	/// when no chat box is enabled.
	/// </summary>
	static public UIGameChat instance;

	public UIInput input;
	public UIWidget window;
	public AudioClip messageSound;
	/// <summary>
	/// Colour for global and team chat lines and for join/leave notices.
	/// </summary>
	public Color globalColor = new Color(0.7f, 0.7f, 0.7f, 1f);
	/// <summary>
	/// Colour for local chat lines and for the /rep faction lines.
	/// </summary>
	public Color localColor = new Color(0.7f, 0.7f, 0.7f, 1f);
	/// <summary>
	/// Colour for private messages, both received and echoed back after sending.
	/// </summary>
	public Color pmColor = new Color(0f, 1f, 1f);

	/// <summary>
	/// Channel prefix such as "/global " from the last channel command; OnSelectInput puts it back
	/// into an empty field, and plain local chat resets it to empty.
	/// </summary>
	string mLastPrefix = string.Empty;
	/// <summary>
	/// One-shot flag raised by code that writes its own text into the input; the next OnSelectInput
	/// call lowers it and leaves the field alone.
	/// </summary>
	bool mSkipPrefix = false;
	/// <summary>
	/// Player names whose chat is hidden; the entry "join" also hides join and leave notices.
	/// </summary>
	TNet.List<string> mIgnore = new TNet.List<string>();

	void Awake ()
	{
		// Focus changes on the input field are routed to OnSelectInput, which may fill in
		// mLastPrefix.
		UIEventListener.Get(input.gameObject).onSelect = OnSelectInput;
		// Keeps any prefilled prefix from being selected on focus, where the first keystroke would
		// replace it.
		input.selectAllTextOnFocus = false;

		// Same file that Ignore and Unignore rewrite after each change, so the ignore list
		// persists between sessions.
		TNet.Tools.LoadList("ClientConfig/ignore.txt", mIgnore);
	}

	// when we are told we join the channel, show the chat window
	void OnNetworkJoinChannel(bool success, string msg)
	{
		// With no window assigned there is nothing to show.
		if (window != null)
		{
			// When a local TNServerInstance is active with one player or fewer, the window stays
			// hidden on join; it is shown otherwise.
			if (!TNServerInstance.isActive || TNServerInstance.playerCount > 1)
			{
				Show();
			}
		}
	}

	// Subscribe to the various events
	void OnEnable ()
	{
		// Each callback is assigned with '=', so enabling this component replaces whatever handler
		// was registered before.
		instance = this;
		GameChat.onNotification = OnNotification;
		GameChat.onGlobal = OnGlobal;
		GameChat.onLocal = OnLocal;
		GameChat.onTeam = OnTeam;
		GameChat.onGlobalTeam = OnGTeam;
		GameChat.onPM = OnPM;
		GameChat.onError = OnError;
		GameChat.onAdminPublic = OnAnnounce;
		GameChat.onAdminPrivate = OnAdminTalk;
	}

	// if we have a chat window, resize it to our saved size from PlayerPrefs
	void Start ()
	{
		if (window != null)
		{
			// Size is stored as absolute offsets of the right and top anchors. The current width
			// and height are the defaults when nothing is saved, and UpdateAnchors applies the new
			// values.
			window.rightAnchor.absolute = PlayerPrefs.GetInt("ChatWidth", window.width);
			window.topAnchor.absolute = PlayerPrefs.GetInt("ChatHeight", window.height);
			window.UpdateAnchors();
		}
	}

	// If we are closed, unsubscribe from the events
	void OnDisable()
	{
		// Clearing instance turns the static helpers into no-ops until the component is enabled
		// again.
		instance = null;
		GameChat.onGlobal = null;
		GameChat.onLocal = null;
		GameChat.onTeam = null;
		GameChat.onGlobalTeam = null;
		GameChat.onPM = null;
		GameChat.onError = null;
		GameChat.onAdminPublic = null;
		GameChat.onAdminPrivate = null;

		// Saved here and read back in Start, so the size the player dragged survives a restart.
		if (window != null)
		{
			// save my window size
			PlayerPrefs.SetInt("ChatWidth", window.width);
			PlayerPrefs.SetInt("ChatHeight", window.height);
		}
	}

	// when we select the input, put any message we have in there
	void OnSelectInput(GameObject go, bool isSelected)
	{
		// Code that just wrote its own text into the field raised this flag, so this focus event
		// must not overwrite that text.
		if(mSkipPrefix)
		{
			mSkipPrefix = false;
			return;
		}
		// The prefix is restored only on gaining focus, only into an empty field, and only when a
		// channel command has set one.
		if(isSelected && string.IsNullOrEmpty(input.value) && !string.IsNullOrEmpty(mLastPrefix))
		{
			input.value = mLastPrefix;
		}
	}

	// when we send what we have in our input
	public void OnSubmit()
	{
		// Reads the text through UIInput.current, the input that raised the submit, and then
		// removes NGUI markup symbols from it.
		string msg = UIInput.current.value;
		msg = NGUIText.StripSymbols(msg);
		// Empty text, for example after stripping, sends nothing, but the input is still
		// deselected at the end.
		if (!string.IsNullOrEmpty(msg))
		{
			// when we want a command
			if (msg[0] == '/')
			{
				// remove the /
				msg = msg.Substring(1);

				// split the command
				string[] split = msg.Split(new char[]{' '}, 2, System.StringSplitOptions.RemoveEmptyEntries);
				
				// Splitting "pm Bob: hi" on the first space gives ["pm", "Bob: hi"], which takes
				// this branch. Bare words like "who" give one part and fall through to the
				// no-argument chain below, which compares the whole msg. "who " (trailing space)
				// also gives one part, but the whole msg is "who " and matches none of those
				// names.
				if (split.Length == 2)
				{
					// the command, and the first argument
					string cmd = split[0].Trim();
					// Most commands use this trimmed arg, while the channel sends below pass
					// split[1] as typed.
					string arg = split[1].Trim();
					
					// if we are talking in global chat
					if (cmd == "g" || cmd == "global")
					{
						// Remembered so the next focus on an empty input starts with "/global ".
						mLastPrefix = "/global ";
						GameChat.SendGlobal(split[1]);
					}
					
					// if we are talking in team global chat
					else if (cmd == "gt" || cmd == "globalTeam")
					{
						mLastPrefix = "/gt ";
						GameChat.SendGlobal(split[1], true);
					}
					
					// if we are talking in team chat
					else if (cmd == "t" || cmd == "team")
					{
						mLastPrefix = "/team ";
						GameChat.SendLocal(split[1], true);
					}
					
					// if we are talking in admin chat
					else if (TNManager.isAdmin && cmd == "ad")
					{
						mLastPrefix = "/ad ";
						// The admin key is registered again before each admin message.
						TNManager.SetAdmin(GameTools.adminKey);
						GameChat.SendAdminMsg(split[1]);
					}

					// if we are talking in admin public
					else if (TNManager.isAdmin && cmd == "pac")
					{
						mLastPrefix = "/pac ";
						TNManager.SetAdmin(GameTools.adminKey);
						GameChat.SendAdminMsg(split[1], true);
					}
					
					// who command
					else if (cmd == "who")
					{
						// "all" maps to -1, a number is treated as a channel id, and anything else
						// is passed on as a name.
						int id = -1;
						if (arg == "all")
						{
							UIGameWindow.ShowWho(-1);
						}
						else if(int.TryParse(arg, out id))
						{
							UIGameWindow.ShowWho(id);
						}
						else
						{
							UIGameWindow.ShowWho(arg);
						}
					}
					else if (TNManager.isAdmin && cmd == "admin")
					{
						// A known player's steamID is sent. Otherwise an argument exactly as long
						// as the 17-character pattern string is sent as the raw id, and any other
						// argument gets a hint.
						GamePlayer p = GamePlayer.Find(arg);

						if (p != null)
						{
							TNManager.BeginSend(TNet.Packet.RequestCreateAdmin).Write(p.steamID);
							TNManager.EndSend();
						}
						else if (arg.Length == "00000000000000000".Length)
						{
							// try steamID directly
							TNManager.BeginSend(TNet.Packet.RequestCreateAdmin).Write(arg);
							TNManager.EndSend();
						}
						else
						{
							AddCurrent(arg + " was not found. Did you mean /ad?", Color.yellow);
						}
					}
					
					// stats command
					else if (cmd == "stats")
					{
						GamePlayer p = GamePlayer.Find(arg);

						if (p != null)
						{
							// The stats check runs on the named player and passes our own player
							// id.
							p.CheckStats(TNManager.playerID);
						}
					}
					
					// info command -- admins only
					else if (TNManager.isAdmin && cmd == "info")
					{
						// see if this is a player
						GamePlayer p = GamePlayer.Find(arg);

						if (p != null)
						{
							// Both lines are written to the log file and echoed to the active
							// tabs.
							string player = p.name + " (" + p.ipAddress + "), Steam: " + p.steamUser + " (" + GameTools.GetLinkToSteamProfile(p.steamID) + ")";
							string stats = "(G) " + p.gold.ToString("N0") + ", (W) " + p.wood.ToString("N0") + ", (S) " + p.stone.ToString("N0") + ", (P) " + p.powder.ToString("N0");
							TNet.Tools.LogFile(player + " -- " + stats);
							AddCurrent(player, Color.yellow);
							AddCurrent(stats, Color.yellow);
						}
					}

					// kick an individual -- admins only
					else if (TNManager.isAdmin && cmd == "kick")
					{
						// see if this is a player
						GamePlayer p = GamePlayer.Find(arg);

						// create kick packet
						BinaryWriter writer = TNManager.BeginSend(TNet.Packet.RequestKick);
						
						// if player found, kick using the player ID
						if (p != null)
						{
							// Packet body is either the found player's net id, or 0 followed by
							// the typed name, letting the receiver search by name.
							writer.Write(p.netPlayer.id);
							TNManager.EndSend();
							AddCurrent("Kicking " + p.name + " (" + p.ipAddress + ")", Color.yellow);
						}
						else
						{
							writer.Write(0);
							writer.Write(arg);
							TNManager.EndSend();
							AddCurrent("Kicking " + arg, Color.yellow);
						}
					}
					
					// report command
					else if (cmd == "report")
					{
						GamePlayer p = GamePlayer.Find(arg);
						// The region prefix is added, but when the player is found the whole text
						// is replaced by "name (steamID)". For example, "/report Bob" with Bob
						// present sends "Bob (id)" and no region.
						arg = "[Region " + TNManager.channelID + "]: " + arg;
						arg = (p != null) ? p.name + " (" + p.steamID + ")" : arg;
						GameConfig.instance.tno.Send("Report", TNet.Target.Admin, TNManager.playerName, arg);
						TNManager.Log("REPORT: " + arg);
						AddCurrent(arg, Color.yellow);
					}

					else if (cmd == "bug")
					{
						// Sent to admins, written to the log and echoed locally, with the region
						// prefix added.
						arg = "[Region " + TNManager.channelID + "]: " + arg;
						GameConfig.instance.tno.Send("Bug", TNet.Target.Admin, TNManager.playerName, arg);
						TNManager.Log("BUG: " + arg);
						AddCurrent(arg, Color.yellow);
					}

					else if (cmd == "log")
					{
						// Written to the local log.txt only; nothing is sent.
						arg = "[Region " + TNManager.channelID + "]: " + arg;
						GameTools.Log(arg, "log.txt");
						AddCurrent(arg, Color.yellow);
					}

					// ban command -- admins ban directly, everyone else starts a ban vote
					else if (cmd == "ban")
					{
						// see if this is a player
						GamePlayer p = GamePlayer.Find(arg);

						// Admins ban directly; everyone else can only start a vote, and only
						// against a player other than themselves.
						if (TNManager.isAdmin)
						{
							BinaryWriter writer = TNManager.BeginSend(TNet.Packet.RequestBan);
							
							if (p != null)
							{
								// A found player gets two RequestBan packets: 0 plus steamID, then
								// the net id. An unknown name gets 0 plus the typed text.
								writer.Write(0);
								writer.Write(p.steamID);
								TNManager.EndSend();

								writer = TNManager.BeginSend(TNet.Packet.RequestBan);
								writer.Write(p.netPlayer.id);
								TNManager.EndSend();

								AddCurrent("Banning " + p.name + " (" + p.steamUser + ", " + p.steamID + ")", Color.yellow);
							}
							else
							{
								writer.Write(0);
								writer.Write(arg);
								TNManager.EndSend();
								AddCurrent("Banning " + arg, Color.yellow);
							}
						}
						else
						{
							p = GamePlayer.Find(arg);
							if (p != null && p != GamePlayer.me)
							{
								GameZone.BeginBanVote(p.netPlayer.id);
							}
						}
					}

					// un-ban command -- global admins only
					else if (TNManager.isAdmin && cmd == "unban")
					{
						// The argument is sent as-is; it is not resolved to a player first.
						BinaryWriter writer = TNManager.BeginSend(TNet.Packet.RequestUnban);
						writer.Write(arg);
						TNManager.EndSend();
						AddCurrent("Unbanning " + arg, Color.yellow);
					}

					// Rename a ship
					else if (TNManager.isAdmin && cmd == "rename")
					{
						// Targets are tried in order: our own controlled ship, then the observed
						// player's ship, then a player named by arg, who is given a random name
						// with the "WSS " prefix.
						if (MyPlayer.controlledShip != null)
						{
							MyPlayer.controlledShip.Rename(arg);
						}
						else if (GameObserver.target != null && GameObserver.target.ship != null && GameObserver.target.ship.player != null)
						{
							// request the observed player to change their own name
							GameObserver.target.ship.player.tno.Send("RenameSelf", GameObserver.target.ship.player.netPlayer.id, arg.Trim());
						}
						else
						{
							// try to find the player and request a name change
							GamePlayer p = GamePlayer.Find(arg);

							if (p != null)
							{
								// request they change their own name
								p.tno.Send("RenameSelf", p.netPlayer.id, "WSS " + GameConfig.GenerateRandomName());
							}
						}
					}

					// reply to last pm command
					else if (cmd == "r" || cmd == "reply")
					{
						// Replies go to the last player who sent us a PM; with none recorded, only
						// the error sound plays.
						if (!string.IsNullOrEmpty(GameChat.lastPlayerPM))
						{
							GameTools.ReplaceLinks(ref arg);
							msg = Localization.Format("Chat To", GameChat.lastPlayerPM, arg);

							// The outgoing line is echoed to tabs that show private chat or are
							// active before it is sent.
							for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
							{
								UIChatFilterTab tab = UIChatFilterTab.list[i];
								if (tab.privateChat || tab.isActive) tab.Add(msg, pmColor);
							}

							GameChat.SendPM(GameChat.lastPlayerPM, arg);
						}
						else
						{
							NGUITools.PlaySound(GameAudio.instance.error);
						}
					}
					
					// pm command
					else if (cmd == "pm" || cmd == "w" || cmd == "whisper")
					{
						// "Bob: hi" splits on the first colon into ["Bob", " hi"]. Text with no
						// colon, or with an empty side, gives fewer than two parts and reports an
						// invalid command.
						split = arg.Split(new char[]{':'}, 2, System.StringSplitOptions.RemoveEmptyEntries);
						
						if (split.Length == 2)
						{
							GameTools.ReplaceLinks(ref split[1]);
							
							// Pirate translation applies when our faction is 0, the player option
							// is on, or the server option is on.
							if (MyPlayer.factionID == 0 || MyPlayer.GetOption("pirateSpeak", false) || TNManager.GetServerOption<bool>("pirateSpeak"))
							{
								split[1] = PirateTranslator.Translate(split[1]);
							}
							
							arg = Localization.Format("Chat To", split[0], split[1]);
							
							for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
							{
								UIChatFilterTab tab = UIChatFilterTab.list[i];
								if (tab.privateChat || tab.isActive) tab.Add(arg, pmColor);
							}
							
							GameChat.SendPM(split[0], split[1]);
						}
						else Error("Invalid command");
					}
					
					// duel command
					else if (cmd == "duel")
					{
						MyPlayer.Duel(arg);
					}

					// invite command
					else if (cmd == "invite")
					{
						Invite(arg);
					}
					
					// observe/obs command
					else if (cmd == "observe" || cmd == "obs")
					{
						int id = -1;

						if (int.TryParse(arg, out id))
						{
							MyPlayer.Observe(id);
						}
						else
						{
							Error("Invalid command");
						}
					}
					
					else if (cmd == "award2") { MyPlayer.GiveAward(arg, 12); }
					else if (cmd == "award3") { MyPlayer.GiveAward(arg, 13); }
					else if (cmd == "award4") { MyPlayer.GiveAward(arg, 14); }
					else if (cmd == "award5") { MyPlayer.GiveAward(arg, 15); }

					else if (cmd == "summon0")
					{
						// A failed parse leaves val at 0, so "/summon0 x" summons with 0.
						int val = 0;
						int.TryParse(arg, out val);
						MyPlayer.SummonShip(0, val);
					}
					
					else if (cmd == "summon1")
					{
						int val = 0;
						int.TryParse(arg, out val);
						MyPlayer.SummonShip(1, val);
					}
					
					else if (cmd == "summon2")
					{
						int val = 0;
						int.TryParse(arg, out val);
						MyPlayer.SummonShip(2, val);
					}
		
					else if (cmd == "summon3")
					{
						int val = 0;
						int.TryParse(arg, out val);
						MyPlayer.SummonShip(3, val);
					}

					// upload command from screenshots
					else if (cmd == "uploadSymbol")
					{
						// Only prints the path that /upload expects; nothing is uploaded.
						string arg3 = "Symbols/" + arg + ".png";
						AddCurrent("Use /upload " + arg3 + " instead", Color.yellow);
					}
					else if (TNManager.isAdmin && cmd == "upload")
					{
						// Null means the path could not be found; otherwise the byte count is
						// shown.
						byte[] bytes = ResourceLoader.Upload(arg);

						if (bytes != null)
						{
							AddCurrent("Uploaded " + arg + " (" + bytes.Length.ToString("N0") + " bytes)", Color.yellow);
						}
						else
						{
							AddCurrent("Unable to find " + arg, Color.yellow);
						}
					}

					// steam upload
					else if (cmd == "uploadSteam")
					{
						AddCurrent("Uploading " + arg + "...");

						// The callback reports success and the error text to the active tabs once
						// the upload finishes.
						Steam.UploadToWorkshop(arg, delegate(bool success, string err)
						{
							AddCurrent("Result: " + success + " (" + err + ")");
						});
					}

					else if (TNManager.isAdmin && cmd == "createSymbol")
					{
						// The generated symbol gets the argument as its info and a gold value of
						// 0.
						PlayerItem player = GameConfig.GenerateRandomSymbol();
						player.info = arg;
						player.gold = 0;
						MyPlayer.AddItem(player);
					}
					
					else if (TNManager.isAdmin && cmd == "createPennant")
					{
						MyPlayer.AddItem(new PlayerItem{
							name = Localization.Get("Pennant"),
							info = arg,
							type = "Flag",
							gold = 0,
							icon = "Item - White Flag"
						});
					}
					
					// ignore command
					else if (cmd == "ignore")
					{
						// The same command toggles: a listed name is removed, any other name is
						// added.
						if (mIgnore.Contains(arg)) Unignore(arg);
						else Ignore(arg);
					}

					// summon command -- global admins only
					else if (TNManager.isAdmin && cmd == "summon")
					{
						TNManager.Log("[DEV] Summoning " + arg + " to " + TNManager.channelID);
						TNManager.SetAdmin(GameTools.adminKey);
						GameConfig.instance.tno.Send("Summon", arg, TNManager.channelID);
					}
					
					// goto command
					else if (TNManager.isAdmin && cmd == "goto")
					{
						int val = -1;
						
						if (int.TryParse(arg, out val))
						{
							TNManager.Log("[DEV] Goto " + arg);
							TNManager.SetAdmin(GameTools.adminKey);
							MyPlayer.TravelTo(val, GameZone.RegionType.World);
						}
						else Error("Invalid command");
					}

					// motd command
					else if (TNManager.isAdmin && cmd == "motd")
					{
						// The two-character sequence backslash-n typed in chat becomes a real
						// newline.
						arg = arg.Replace("\\n", "\n");
						GameTools.ReplaceLinks(ref arg);
						GlobalManager.messageOfTheDay = arg;
					}
					
					// set command -- global admins only
					else if (TNManager.isAdmin && cmd == "set")
					{
						// Splitting on the first '=' decides the mode: "path" merges a data file,
						// "key = value" sets a single option.
						split = arg.Split(new char[] { '=' }, 2);
						
						// without a value, treat the argument as a data file to merge into the server options
						if (split.Length == 1)
						{
							// The file's nodes are merged into a clone of the current options, and
							// every top-level child of the result is sent to the server.
							TNet.DataNode node = TNet.DataNode.Read(arg);

							if (node != null)
							{
								TNet.DataNode clone = TNManager.serverOptions.Clone();
								clone.Merge(node);
								
								// go through all the nodes and apply them to the server
								for (int i = 0; i < clone.children.size; ++i)
								{
									TNManager.SetServerOption(clone.children[i]);
								}

								AddCurrent("Merged " + arg, Color.yellow);
							}
							else
							{
								AddCurrent("Unable to load " + arg, Color.yellow);
							}
						}
						else
						{
							// For "a\b = 5" the key becomes "a/b" and the value "5". ResolveValue
							// turns the text into a typed value, which is stored locally under
							// that path. Then only the top-level node "a" is sent.
							split[0] = split[0].Replace("\\", "/").Trim();
							TNet.DataNode node = new TNet.DataNode(split[0], split[1].Trim());
							node.ResolveValue();
							TNManager.serverOptions.SetHierarchy(split[0].Trim(), node.value);
							AddCurrent("Set " + node.ToString().Trim(), Color.yellow);
							
							// store the resulting data node
							node = TNManager.serverOptions.GetChild(split[0].Split('/')[0]);
							TNManager.SetServerOption(node);
						}
					}

					// get command
					else if (TNManager.isAdmin && cmd == "get")
					{
						arg = arg.Replace("\\", "/");
						// Backslashes are accepted as path separators, as in /set.
						TNet.DataNode node = TNManager.client.serverOptions.GetHierarchy(arg);
						
						if (node == null)
						{
							AddCurrent("No such option", Color.yellow);
						}
						else
						{
							// Lines starting with two tabs are skipped, so only the node and its
							// direct children are shown, with tabs widened to four spaces.
							string[] lines = node.ToString().Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
							
							foreach (string obj in lines)
							{
								if (!obj.StartsWith("\t\t"))
								{
									AddCurrent(obj.Replace("\t", "    "), Color.yellow);
								}
							}
						}
					}

					// remove command -- global admins only
					else if (TNManager.isAdmin && cmd == "remove")
					{
						TNManager.RemoveServerOption(arg);
					}

					// delete region command
					else if (TNManager.isAdmin && cmd == "deleteRegion")
					{
						// The command is logged and the admin key registered before the argument
						// is parsed.
						TNManager.Log("[DEV] Delete " + arg);
						TNManager.SetAdmin(GameTools.adminKey);
						int val = 0;
						
						if (int.TryParse(arg, out val))
						{ 
							AddCurrent("Deleting region [ " + val + " ]", Color.yellow);
							TNManager.DeleteChannel(val, true);
						}
						else Debug.Log("Not recognized");
					}
					
					// invalid command syntax
					else if (cmd != "global" && cmd != "g" &&
					         cmd != "gt" && cmd != "team" && cmd != "at")
					{
						// Reached by unknown commands with an argument. onCommand gets msg without
						// the slash, and when no handler sets handled the player sees "Invalid
						// command".
						bool handled = false;
						if (onCommand != null) onCommand(msg, ref handled);
						if (!handled) Error("Invalid command");
					}
				}
				else if (msg == "help")
				{
					// Prints a link to the help page and also opens it straight away.
					AddCurrent("Windward Help is [u][url=https://docs.example/windward-help/edit]available here[/url][/u].", Color.yellow);
					Steam.OpenURL("https://docs.example/windward-help/edit?usp=sharing");
				}
				// commands without parameters, simple commands
				else if (msg == "observe" || msg == "obs")
				{
					// Toggles observer mode.
					MyPlayer.Observe(!MyPlayer.isObserver);
				}
				else if (msg == "who")
				{
					// Lists players in the current channel.
					UIGameWindow.ShowWho(TNManager.channelID);
				}
				else if (TNManager.isAdmin && msg == "log")
				{
					TNManager.BeginSend(TNet.Packet.RequestLogPlayers);
					TNManager.EndSend();
				}
				else if (msg == "info")
				{
					// Our own account line appears only when GamePlayer.me exists; the recorded
					// stats are always printed.
					GamePlayer p = GamePlayer.me;

					if (p != null)
					{
						AddCurrent(p.steamUser + ", " + GameTools.GetLinkToSteamProfile(p.steamID), Color.yellow);
					}
					AddCurrent(
						"Contribution: " + MyPlayer.recordedContribution.ToString("N0") +
						", kills: " + MyPlayer.recordedKills.ToString("N0") +
						", deaths: " + MyPlayer.recordedDeaths.ToString("N0") +
						", quests: " + MyPlayer.recordedQuests.ToString("N0") +
						", trades: " + MyPlayer.recordedTrades.ToString("N0"), Color.yellow);
				}
				else if (msg == "admin") TNManager.SetAdmin(GameTools.adminKey);
				
				else if (msg == "award2") { MyPlayer.GiveAward(12); }
				else if (msg == "award3") { MyPlayer.GiveAward(13); }
				else if (msg == "award4") { MyPlayer.GiveAward(14); }
				else if (msg == "award5") { MyPlayer.GiveAward(15); }

				else if (msg == "pirateSpeak") MyPlayer.SetOption("pirateSpeak", !MyPlayer.GetOption("pirateSpeak", false));
				
				// reset chat command
				else if (msg == "resetChat")
				{
					// Writes the default size to PlayerPrefs and applies it at once.
					Resize(500, 212);
				}
				
				// fps command: /fps
				else if (msg == "fps")
				{
					// Toggles the FPS display by adding or destroying the ShowFPS component on the
					// global manager.
					GlobalManager gm = GlobalManager.instance;
					if (gm != null)
					{
						ShowFPS fps = gm.GetComponent<ShowFPS>();
						
						if (fps == null) gm.gameObject.AddComponent<ShowFPS>();
						else Destroy(fps);
					}
				}
				
				// toggle ui: /noui
				else if (msg == "noui")
				{
					// The input is deselected before the UI is hidden.
					UIInput.current.isSelected = false;
					UIScreenshotTools.ToggleUI();
				}
				
				// toggle is safe: /safe
				else if (TNManager.isAdmin && msg == "safe")
				{
					GameZone.isSafe = !GameZone.isSafe;
					AddCurrent("Safe: " + GameZone.isSafe, Color.yellow);
				}

				// get command: /get
				else if (msg == "get")
				{
					// Prints only the top-level options as name and value pairs.
					TNet.DataNode node = TNManager.client.serverOptions;
					
					if (node != null)
					{
						for (int i = 0; i < node.children.size; ++i)
						{
							TNet.DataNode child = node.children[i];
							AddCurrent("[" + child.name + "] = [ " + child.value + " ]", Color.yellow);
						}
					}
				}

				// reload: /reloadServerData
				else if (TNManager.isAdmin && msg == "reloadServerData")
				{
					TNManager.BeginSend(TNet.Packet.RequestReloadServerConfig);
					TNManager.EndSend();
				}
				
				// reputation: /rep, /reputation
				else if (msg == "rep" || msg == "reputation")
				{
					// Faction index i is used both for the text colour and for the reputation
					// lookup.
					TNet.DataNode nodeFactions = GameConfig.factions;

					for (int i = 0; i < nodeFactions.children.size; ++i)
					{
						TNet.DataNode f = nodeFactions.children[i];
						AddCurrent(NGUIText.EncodeColor(Localization.Get(f.name), GameConfig.GetFactionTextColor(i)) + ": " + MyPlayer.GetReputation(i).ToString("N0"), localColor);
					}
				}

				// generate a juggernaut
				else if (TNManager.isAdmin && msg == "juggernaut")
				{
					// The object is created only when the flag is off and none exists. The flag is
					// then flipped, so a second call turns it off without creating anything.
					if (!Juggernaut.isActive && UnityEngine.Object.FindObjectOfType<Juggernaut>() == null)
					{
						GameObject go = new GameObject("Juggernaut");
						NGUITools.AddMissingComponent<Juggernaut>(go);
					}
					Juggernaut.isActive = !Juggernaut.isActive;
				}

				// Capture the Flag! Generate a CTF play complex.
				else if (TNManager.isAdmin && msg == "ctf")
				{
					// Same create-then-toggle pattern as /juggernaut.
					if (!CTF.isActive && UnityEngine.Object.FindObjectOfType<CTF>() == null)
					{
						GameObject go = new GameObject("CTF");
						NGUITools.AddMissingComponent<CTF>(go);
					}
					CTF.isActive = !CTF.isActive;
				}
				
				// grow a town: /grow
				else if (TNManager.isAdmin && !TNServerInstance.isActive && msg == "grow")
				{
					// Changes the town closest to the camera target; not available while a local
					// TNServerInstance is active.
					if (ShipCameraTarget.target != null)
					{
						GameTown ca = GameTown.FindClosest(ShipCameraTarget.target.position);
						if (ca != null)
						{
							ca.Grow();
						}
					}
				}
				
				// toggle forced stat scaling: /scaleStats
				else if (TNManager.isAdmin && msg == "scaleStats")
				{
					GameConfig.forceScaleStats = !GameConfig.forceScaleStats;
				}
				
				// change ownership of local area to your faction: /takeover
				else if (TNManager.isAdmin && !TNServerInstance.isActive && msg == "takeover")
				{
					if (ShipCameraTarget.target != null)
					{
						GameTown ca = GameTown.FindClosest(ShipCameraTarget.target.position);

						if (ca != null)
						{
							// The town takes the camera target's faction, and the channel info is
							// refreshed afterwards.
							ca.ChangeFaction(ShipCameraTarget.target.factionID);
							GameZone.UpdateChannelInfo();
						}
					}
				}
				
				// change ownership of every town to your faction: /globalTakeover
				else if (TNManager.isAdmin && !TNServerInstance.isActive && msg == "globalTakeover")
				{
					// Towns and buildings always change; ships change only when no player controls
					// them. The channel info is refreshed once at the end.
					int myFaction = MyPlayer.activeFaction;
					
					// towns
					for (int i = 0; i < GameTown.list.size; ++i) GameTown.list[i].ChangeFaction(myFaction);
					
					// general buildings
					for (int i = 0; i < GameBuilding.list.size; ++i) GameBuilding.list[i].ChangeFaction(myFaction);

					// NPC ships
					for (int i = 0; i < GameShip.list.size; ++i) {
						if (GameShip.list[i].player == null) GameShip.list[i].ChangeFaction(myFaction);
					}

					GameZone.UpdateChannelInfo();
				}
				
				// Make camera third person: /3rdPerson
				else if (msg == "3rdPerson")
				{
					if (GameCamera.instance)
					{
						// Switches to third person from the default camera, or restores the
						// default otherwise.
						if (GameCamera.isDefault) GameCamera.instance.Make3rdPerson();
						else GameCamera.instance.Restore();
					}
				}
				
				// die
				else if (msg == "die")
				{
					if (MyPlayer.myShip != null)
					{
						// Applies -1 HP to our own ship, with the ship itself as the source.
						MyPlayer.myShip.AdjustHP(-1f, 0f, MyPlayer.myShip);
					}
				}
				
				// /anon or /anonymous toggles whether you are anonymous or not
				else if (msg == "anon" || msg == "anonymous")
				{
					// Flips anonymity and reports the new state.
					bool anon = !MyPlayer.isAnonymous;
					MyPlayer.isAnonymous = anon;
					AddCurrent("Anonymous: " + (anon ? "ON" : "OFF"), globalColor);
				}
				
				// invalid command
				else if (msg != "global ")
				{
					// Unknown bare commands go to onCommand as well. "global " (slash command with
					// a trailing space) is the one name excluded here, so it does nothing.
					bool handled = false;
					if (onCommand != null) onCommand(msg, ref handled);
					if (!handled) Error("Invalid command");
				}
			}
			else
			{
				// no command
				mLastPrefix = string.Empty;
				// Plain text goes to local chat and clears the prefix, so the next focus starts
				// empty.
				GameChat.SendLocal(msg);
			}

			// Cleared only after a non-empty submit.
			UIInput.current.value = string.Empty;
		}

		// The input loses focus after every submit, empty or not.
		UIInput.current.isSelected = false;
	}

	// Global message received
	protected void OnGlobal (string playerName, int playerID, int factionID, string text)
	{
		// if we are ignoring them, don't display the message
		if (IsIgnoring(playerName)) return;

		// The window opens only for messages that pass the ignore check.
		Show();

		// display links
		Color color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		// Produces "[Global][Name]: text", with the name coloured by faction (gray for faction 0)
		// and wrapped in a "p:" link that OnClickLabel parses.
		text = "[" + Localization.Get("Global") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.globalChat) tab.Add(text, globalColor);
		}
	}

	// show the chat window
	static public void Show()
	{
		// Does nothing if the window is already active, so click handlers are bound again only
		// when it goes from hidden to shown.
		if (instance != null && instance.window != null && !instance.window.gameObject.activeSelf)
		{
			instance.window.gameObject.SetActive(true);
			
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				// Each tab's text list sends clicks to OnClickLabel.
				UIEventListener.Get(tab.textList.gameObject).onClick = instance.OnClickLabel;
			}
		}
	}

	protected void OnNotification(string playerName, int playerID, int factionID, string text)
	{
		// Notifications skip the ignore check and go to active tabs in yellow.
		Show();
		AddCurrent(text, Color.yellow);
	}

	// Local message received
	protected void OnLocal (string playerName, int playerID, int factionID, string text)
	{
		// A server-muted or ignored sender's message is dropped before anything is shown.
		if (IsIgnoring(playerName)) return;
		
		// show the window
		if (TNManager.players.size > 0) Show();

		// display links
		if (string.IsNullOrEmpty(playerName))
		{
			// A message without a sender is shown as plain text with no link.
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.localChat) tab.Add(text, localColor);
			}
		} else  {
			Color color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
			text = "[[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.localChat) tab.Add(text, localColor);
			}
		}
	}

	// team message received
	protected void OnTeam(string playerName, int playerID, int factionID, string text)
	{
		if (IsIgnoring(playerName)) return;

		// show the window
		Show();
		// Team and later message kinds also play messageSound; global and local chat do not.
		NGUITools.PlaySound(messageSound);

		// display links
		Color color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		text = "[" + Localization.Get("Team") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			// Shown in globalColor to tabs with team chat enabled.
			if (tab.teamChat) tab.Add(text, globalColor);
		}
	}

	// global team message received
	protected void OnGTeam(string playerName, int playerID, int factionID, string text)
	{
		if (IsIgnoring(playerName)) return;

		// show the window
		Show();
		NGUITools.PlaySound(messageSound);

		// display links
		Color color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		// Global team chat goes to the same team tabs as team chat, but with the "GTeam" label.
		text = "[" + Localization.Get("GTeam") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.teamChat) tab.Add(text, globalColor);
		}
	}

	// Admin public message received
	protected void OnAnnounce(string playerName, int playerID, int factionID, string text)
	{
		// show the window
		Show();
		// Admin messages skip the ignore check and go to every tab regardless of its filters.
		NGUITools.PlaySound(messageSound);

		// display links
		Color c = Color.Lerp(Color.white, Color.white, 0.35f);

		string adminLabel = Localization.Get("Admin");
		text = "[" + adminLabel + "][[c][" +
		NGUIText.EncodeColor(Color.white) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;
		
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			tab.Add(text, c);
		}
	}

	// Admin private message received
	protected void OnAdminTalk (string playerName, int playerID, int factionID, string text)
	{
		// show the window
		Show();
		NGUITools.PlaySound(messageSound);

		// display links
		Color c = Color.Lerp(Color.white, Color.white, 0.25f);

		// Private admin text has no channel label, only the linked name.
		text = "[[c][" + NGUIText.EncodeColor(Color.white) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;
		
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			tab.Add(text, c);
		}
	}

	// private message received
	protected void OnPM(string playerName, int playerID, int factionID, string text)
	{
		if (IsIgnoring(playerName)) return;

		// show the window
		Show();
		NGUITools.PlaySound(messageSound);

		// display links
		Color color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		// Shown only in tabs that accept private chat.
		text = "[" + Localization.Get("Private") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.privateChat) tab.Add(text, pmColor);
		}
	}

	// inform of error
	void Error (string msg)
	{
		// msg is a localization key, not display text.
		OnError(Localization.Get(msg));
	}

	// Error message
	protected void OnError (string msg)
	{
		// Orange text in the active tabs; for admins it is also added to tabs that show misc info.
		Color c = new Color(1.0f, 0.65f, 0.0f);
		AddCurrent(msg, c);

		if (TNManager.isAdmin)
		{
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.miscInfo) tab.Add(msg, c);
			}
		}
	}

	// react to clicking on links
	protected void OnClickLabel (GameObject go)
	{
		UILabel lbl = go.GetComponent<UILabel>();

		if (lbl != null)
		{
			// Link text under the last click position; null when the click missed every link.
			string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);

			// Texts shorter than 3 characters cannot hold "x:" plus a value.
			if (url == null || url.Length < 3)
			{
				return;
			}
			else if (url.StartsWith("http"))
			{
				// Web links are opened directly.
				Steam.OpenURL(url);
				return;
			}
			else if (url[1] != ':')
			{
				// Other links must have the form "x:value", where x names the action.
				return;
			}

			// character denoting the action
			char ch = url[0];
			url = url.Substring(2);

			// NGUI uses touch id -2 for the right mouse button. Any other click acts at once,
			// while a right click opens a menu.
			if (UICamera.currentTouchID != -2)
			{
				// private message
				if (ch == 'p')
				{
					// Raising mSkipPrefix before selecting keeps OnSelectInput from replacing the
					// "/pm" text.
					mSkipPrefix = true;
					input.isSelected = true;
					input.value = "/pm " + url + ": ";
				}
				// join instance
				else if (ch == 'j')
				{
					// "j:12,3,1" gives channel 12, level 3 and region type 1; any missing or
					// non-numeric part ignores the click.
					string[] parts = url.Split(new char[] { ',' });

					if (parts.Length < 3)
					{
						return;
					}

					int id;
					int lvl;
					int type;

					if (int.TryParse(parts[0], out id) && int.TryParse(parts[1], out lvl) && int.TryParse(parts[2], out type))
					{
						// The level is stored before travelling, and observer mode is turned off.
						GameZone.initialLevel = lvl;
						MyPlayer.isObserver = false;
						MyPlayer.TravelTo(id, (GameZone.RegionType)type);
					}
					else
					{
						return;
					}
				}
			}
			else
			{
				// private message
				if (ch == 'p')
				{
					UIPopupList mList = UIGameWindow.popupList;

					if (mList != null)
					{
						// Right-clicking your own name opens no menu.
						if(TNManager.playerName == url) return;

						// Options are rebuilt on every click: "Invite" appears only outside the
						// World region and when not observing, and "Ignore" or "Un-ignore" depends
						// on the current state.
						mList.Clear();
						mList.AddItem(Localization.Get("PM"), "PM");
						if(IsIgnoring(url))
						{
							mList.AddItem(Localization.Get("Un-ignore"), "Un-ignore");
						}
						else
						{
							mList.AddItem(Localization.Get("Ignore"), "Ignore");
						}
						if (GameZone.regionType != GameZone.RegionType.World && !MyPlayer.isObserver)
						{
							mList.AddItem(Localization.Get("Invite"), "Invite");
						}

						// The delegate captures the clicked name and switches on the item's data
						// string, not its localized label.
						EventDelegate.Set(mList.onChange, delegate() {
							string option = UIPopupList.current.data as string;
							
							if (option == "PM")
							{
								PM(url);
							}
							else if (option == "Invite")
							{
								Invite(url);
							}
							else if(option == "Ignore")
							{
								Ignore(url);
							}
							else if(option == "Un-ignore")
							{
								Unignore(url);
							}
							
							// The click notification will arrive after this delegate, and will activate the tooltip. We don't want that.
							UICamera.selectedObject = null;
						});
						
						mList.Show();
					}
				}
			}
		}
	}
	
	// Send a PM to someone
	static public void PM (string name, string extra = "")
	{
		if (instance != null)
		{
			instance.mSkipPrefix = true;
			instance.input.isSelected = true;
			// "[i]" tags are removed from the name before building the "/pm name: " prefix.
			instance.input.value = "/pm " + name.Replace("[i]", string.Empty) + ": " + extra;
		}
	}

	// Invite a player to your current instance.
	static public void Invite(string targetPlayerName)
	{
		// Invites are only possible from non-World regions, using the current channel and
		// challenge level.
		if (GameZone.regionType != GameZone.RegionType.World)
		{
			Invite(targetPlayerName, TNManager.channelID, GameZone.challengeLevel, GameZone.regionType);
		}
		else
		{
			AddCurrent(Localization.Get("Invite Error"), Color.yellow);
		}
	}
	
	// Invite to a specific instance.
	static public void Invite(string targetPlayerName, int channelID, int level, GameZone.RegionType type)
	{
		// Observers cannot invite.
		if (MyPlayer.isObserver)
		{
			AddCurrent(Localization.Get("Not as observer"), Color.yellow);
		}
		else if (GamePlayer.CountNonObservers() < Mathf.Max(15, ZoneCreator.terrainSize * 15 / 256))
		{
			AddCurrent(Localization.Format("Invited X", targetPlayerName), Color.yellow);

			// The Questing type uses its own localization key; other types use their enum name.
			string regionType = Localization.Get(type == GameZone.RegionType.Questing ? "Questing / Trading" : type.ToString());
			string msg = Localization.Format("Invite Msg", TNManager.playerName, "(TP) " + level * 3 + " " + regionType);
			// Appends a "j:channel,level,type" link in the format OnClickLabel parses, sent as a
			// PM.
			msg += " [url=j:" + channelID + "," + level + "," + (int)type + "][u]" + Localization.Format("Invite Msg2") + "[/u][/url]";
			GameChat.SendPM(targetPlayerName, msg);
		}
		else
		{
			AddCurrent(Localization.Get("Instance full"), Color.yellow);
		}
	}
	
	// Ignore a player
	static public void Ignore(string s)
	{
		// Duplicates are rejected. Each change is announced in every tab and the whole list is
		// saved again.
		if(instance != null && !instance.mIgnore.Contains(s))
		{
			instance.mIgnore.Add(s);
			s = Localization.Format("Ignore X", s);
			
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				tab.Add(s, Color.yellow);
			}

			TNet.Tools.SaveList("ClientConfig/ignore.txt", instance.mIgnore);
		}
	}
	
	// Un-ignore a player
	static public void Unignore(string s)
	{
		if(instance != null && instance.mIgnore.Contains(s))
		{
			// Only names already in the list are removed and announced.
			instance.mIgnore.Remove(s);
			s = Localization.Format("Unignore X", s);
			
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				tab.Add(s, Color.yellow);
			}

			TNet.Tools.SaveList("ClientConfig/ignore.txt", instance.mIgnore);
		}
	}
	
	// Is the user ignoring someone?
	static public bool IsIgnoring(string s)
	{
		// if this is a server muted player, and it's not me, ignore
		if (TNManager.playerName != s)
		{
			// A server Mute option with a true child named after the player hides them. Our own
			// name is never hidden this way, and this check works even with no enabled instance.
			TNet.DataNode mute = TNManager.GetServerOption("Mute");

			if (mute != null && mute.GetChild<bool>(s))
			{
				return true;
			}
		}

		// if there's no instance to ignore, don't ignore
		if (instance == null) return false;

		// ignore this as specified by the player?
		if (instance.mIgnore.Contains(s)) return true;

		// otherwise dont ignore
		return false;
	}

	// Add text to the standard category
	static public void AddCurrent(string text)
	{
		// Shown only in active tabs, in the default gray.
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.isActive) tab.Add(text, new Color(0.7f, 0.7f, 0.7f));
		}
	}

	static public void AddCurrent(string text, Color c)
	{
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			// Same as above, but with the given colour.
			if (tab.isActive) tab.Add(text, c);
		}
	}

	// Add text to the miscellaneous category
	static public void AddMisc(string text, Color c)
	{
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			// Goes to tabs with misc info enabled, whether or not they are active.
			if (tab.miscInfo) tab.Add(text, c);
		}
	}
	
	// Update the input -- slash starts a command, R replies, Enter shows the window
	protected void Update()
	{
		// Hotkeys work only while no input field has focus, and slash and R only when the player
		// has not bound those keys.
		if (!UICamera.inputHasFocus)
		{
			// / key = chatting
			if (UICamera.GetKeyDown(KeyCode.Slash) && !MyPlayer.HasBoundKey(KeyCode.Slash))
			{
				if (input != null && !input.gameObject.activeInHierarchy) Show();
				// The field is filled by a deferred call a moment later rather than in this frame.
				Invoke("AddSlashToChat", 0.001f);
			}
			// R key = replying
			else if (UICamera.GetKeyUp(KeyCode.R) && !MyPlayer.HasBoundKey(KeyCode.R))
			{
				if (input != null && !input.gameObject.activeInHierarchy) Show();
				// Released R opens a "/pm" to the last player who sent us a PM; with none recorded
				// the field reads "/pm : ".
				mSkipPrefix = true;
				input.isSelected = true;
				input.value = "/pm " + GameChat.lastPlayerPM + ": ";
			}
			// Enter
			else if (UICamera.GetKeyDown(KeyCode.Return))
			{
				// Return only opens the window; selecting the field is left to the input itself.
				if (input != null && !input.gameObject.activeInHierarchy) Show();
			}
		}
	}
	
	// Helper function -- This thing nicely places the '/' key and focuses on the input field so you can type
	void AddSlashToChat()
	{
		// Raised before selecting so OnSelectInput does not replace the '/' with the stored
		// prefix.
		mSkipPrefix = true;
		input.isSelected = true;
		input.value = "/";
	}

	void OnNetworkPlayerJoin(TNet.Player p)
	{
		// The window opens on every join, even when the notice itself is suppressed.
		Show();
		
		// Anonymous players produce no notice, and an ignore entry "join" silences all join and
		// leave notices.
		if (!p.dataNode.GetChild<bool>("anon"))
		{
			if (mIgnore.Contains("join")) return;
			
			string label = (p.dataNode.GetChild<bool>("observer")) ? "Observer join" : "Player join";
			AddMisc(Localization.Format(label, p.name), globalColor);
		}
	}

	void OnNetworkPlayerLeave(TNet.Player p)
	{
		if (!p.dataNode.GetChild<bool>("anon"))
		{
			if (mIgnore.Contains("join")) return;
			
			// The text key depends on whether the player left as an observer.
			string label = (p.dataNode.GetChild<bool>("observer")) ? "Observer leave" : "Player leave";
			AddMisc(Localization.Format(label, p.name), globalColor);
		}
	}

	/// <summary>
	/// Handlers get the command without its slash and set handled to true to suppress the "Invalid
	/// command" error.
	/// </summary>
	public delegate void OnCommandDelegate(string msg, ref bool handled);
	public static OnCommandDelegate onCommand;

	/// <summary>
	/// Show or hide the chat window.
	/// </summary>

	public void ToggleVisibility()
	{
		// A hidden window is shown. A visible one flips its alpha: exactly 1 becomes 0, and any
		// other value becomes 1.
		if (instance != null && instance.window != null && !instance.window.gameObject.activeSelf)
		{
			Show();
		}
		else
		{
			window.alpha = (window.alpha == 1) ? 0f : 1f;
		}
	}

	/// <summary>
	/// Externally force the chat window to have the specified dimensions.
	/// </summary>

	static public void Resize(int width, int height)
	{
		// The size is saved first and then read back from PlayerPrefs, so it persists even with no
		// enabled instance and applies at once when one exists.
		PlayerPrefs.SetInt("ChatWidth", width);
		PlayerPrefs.SetInt("ChatHeight", height);

		if (instance != null && instance.window != null)
		{
			instance.window.rightAnchor.absolute = PlayerPrefs.GetInt("ChatWidth", width);
			instance.window.topAnchor.absolute = PlayerPrefs.GetInt("ChatHeight", height);
			instance.window.ResetAndUpdateAnchors();
		}
	}
}
