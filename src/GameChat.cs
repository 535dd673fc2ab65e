/*
 * Sends and receives chat, notifications, admin messages, private messages and "who" queries over
 * the network. Each static Send method checks for the single registered instance, sends an RFC
 * through its network object, and the matching RFC handler on each receiver filters by faction,
 * channel or admin rights before calling the static callbacks that the UI subscribes to. Unity log
 * errors and failed private-message lookups are routed to onError. Most player chat goes through a
 * rate check that disconnects and quits the game on a non-admin sender.
 */
using UnityEngine;
using TNet;
using System.IO;
using System.Net;

/// <summary>
/// In-game chat listener.
/// </summary>

public class GameChat : TNBehaviour
{
	static public Callback onNotification;
	static public Callback onGlobal;
	static public Callback onLocal;
	static public Callback onTeam;
	static public Callback onGlobalTeam;
	static public Callback onAdminPublic;
	static public Callback onAdminPrivate;
	static public Callback onPM;
	static public ErrorCallback onError;
	static public WhoCallback onWho;
	static public string lastPlayerPM;
	static public bool hideLogMessages = false;

	static float mNextMessage = 0f;
	/// <summary>
	/// The first instance to wake becomes the sender for all static Send methods; while it is null,
	/// sends are skipped.
	/// </summary>
	static GameChat mInst = null;

	/// <summary>
	/// Listen for chat events.
	/// </summary>

	void Awake () { if (mInst == null) mInst = this; }

	/// <summary>
	/// Listen for chat events.
	/// </summary>

	void Start ()
	{
		// A private message to a name the server can't find comes back as this packet, which
		// carries the missing name.
		TNManager.SetPacketHandler(Packet.ForwardTargetNotFound, OnPMFailed);
		Application.RegisterLogCallback(OnUnityError);
	}

	/// <summary>
	/// No longer listening for events.
	/// </summary>

	void OnDestroy ()
	{
		// Only the registered instance clears the static callbacks, so an extra instance being
		// destroyed leaves the UI's subscriptions in place. lastPlayerPM is kept.
		if (mInst == this)
		{
			mInst = null;
			onNotification = null;
			onGlobal = null;
			onLocal = null;
			onTeam = null;
			onGlobalTeam = null;
			onPM = null;
			onError = null;
			onWho = null;
			onAdminPublic = null;
			onAdminPrivate = null;
		}
	}

	/// <summary>
	/// Make sure the time limit hasn't been exceeded.
	/// </summary>

	static bool CheckTimer ()
	{
		// Non-admins must wait 0.5 seconds between messages. Sending sooner disconnects and quits
		// the game. Each allowed send pushes the next allowed time forward by 0.5 seconds.
		if (!TNManager.isAdmin && mNextMessage > Time.time)
		{
			TNManager.Disconnect();
			Application.Quit();
			return false;
		}
		mNextMessage = Time.time + 0.5f;
		return true;
	}

	/// <summary>
	/// Player with the specified name was not found.
	/// </summary>

	static void OnPMFailed(Packet response, BinaryReader reader, IPEndPoint source)
	{
		ShowError(Localization.Format("Player not found", reader.ReadString()));
	}

	/// <summary>
	/// Unity error catcher.
	/// </summary>

	static void OnUnityError (string condition, string stacktrace, LogType type)
	{
		// Plain log messages are ignored; warnings, errors and exceptions pass the noise filters
		// below, then go to onError unless hideLogMessages is set, and are always appended with
		// their stack trace to the debug log file.
		if (type != LogType.Log)
		{
			if (condition == "Invalid parameter because it was infinity or nan.") return; // Not very useful, saturates the log for no reason
			if (condition.Contains("PhysicsSDK")) return; // Not harmful
			if (condition.Contains("invalid object handle")) return; // Not harmful
			if (condition.Contains("DSP")) return; // Not harmful
			if (condition.Contains("this message is harmless")) return; // Shields don't support emission for some reason
			if (condition.Contains("view frustum")) return;
			if (condition.Contains("collision failed")) return;

			if (!hideLogMessages) ShowError(type + ": " + condition);
			GameTools.Log(condition + "\n" + stacktrace, "Debug/wwlog.txt");
		}
	}

	/// <summary>
	/// Send a request to list all players.
	/// </summary>

	static public void SendWho (int channelID = -1, string username = null)
	{
		// Broadcast to everyone; -1 as channelID means all channels, and a username asks a single
		// matching player to answer in detail.
		if (mInst != null)
		{
			mInst.tno.Send("OnWho", Target.Broadcast, channelID, TNManager.playerID, username);
		}
	}

	/// <summary>
	/// One of the players has received the Who message.
	/// </summary>

	[RFC]
	protected void OnWho (int channelID, int playerID, string username)
	{
		// Players in channel 10000 never answer.
		if (GamePlayer.me != null && channelID != 10000)
		{
			if (channelID == -1 || TNManager.channelID == channelID)
			{
				bool detail = false;

				// The match is an exact name or a case-insensitive substring, so "bob" matches
				// "Bobby"; any other player stays silent.
				if (!string.IsNullOrEmpty(username))
				{
					if (TNManager.playerName != username &&
						TNManager.playerName.IndexOf(username, System.StringComparison.CurrentCultureIgnoreCase) == -1)
						return;

					detail = true;
				}

				// The reply goes only to the requesting player's ID. The last value is 0 for
				// channels below 10000, otherwise the current region type.
				tno.Send("OnWhoRP2", playerID,
					TNManager.playerName, MyPlayer.activeFaction, TNManager.channelID, TNManager.ping,
					MyPlayer.talentPoints, GamePlayer.me.specialization,
					GameConfig.version, MyPlayer.isAnonymous, MyPlayer.isObserver, GamePlayer.me.isAFK,
					Steam.steamID, Steam.username, detail,
					TNManager.channelID < 10000 ? (byte)0 : (byte)GameZone.regionType);
			}
		}
	}

	[RFC]
	protected void OnWhoRP (string name, int faction, int channelID, int ping, int level, int spec,
		int version, bool anon, bool obs, bool afk, string steamID, string steamName, bool detail)
	{
		// Anonymous players are hidden from everyone except admins.
		if (anon && !TNManager.isAdmin) return;

		if (detail)
		{
			string msg = name + " (" + steamName + "): " + GameTools.GetLinkToSteamProfile(steamID) + " in region " + channelID;
			UIGameChat.AddCurrent(msg, Color.yellow);
		}

		// This older reply carries no region type, so it is inferred: channels above 10000 count
		// as Combat and the rest as type 0.
		if (onWho != null) onWho(name, faction, level, spec, channelID, ping, version, obs, afk,
			(channelID > 10000) ? GameZone.RegionType.Combat : (GameZone.RegionType)0);
	}

	[RFC]
	protected void OnWhoRP2 (string name, int faction, int channelID, int ping, int level, int spec,
		int version, bool anon, bool obs, bool afk, string steamID, string steamName, bool detail, byte type)
	{
		if (anon && !TNManager.isAdmin) return;

		if (detail)
		{
			string msg = name + " (" + steamName + "): " + GameTools.GetLinkToSteamProfile(steamID) + " in " +
				(GameZone.RegionType)type + " region " + channelID;
			UIGameChat.AddCurrent(msg, Color.yellow);
		}

		if (onWho != null) onWho(name, faction, level, spec, channelID, ping, version, obs, afk, (GameZone.RegionType)type);
	}

	/// <summary>
	/// Send a notification that other players may be interested in.
	/// </summary>

	static public void SendNotification (string text, bool teamOnly = false)
	{
		if (mInst != null)
		{
			GameTools.ReplaceLinks(ref text);
			// Unlike chat, notifications skip the rate check. A faction of -1 reaches everyone;
			// otherwise only players whose active faction matches see it.
			mInst.tno.Send("OnNoti", Target.All, TNManager.playerName, TNManager.playerID, teamOnly ? MyPlayer.activeFaction : -1, text);
		}
	}

	[RFC]
	protected void OnNoti (string playerName, int playerID, int factionID, string text)
	{
		if (factionID == -1 || MyPlayer.activeFaction == factionID)
		{
			if (onNotification != null)
				onNotification(playerName, playerID, factionID, text);
		}
	}

	/// <summary>
	/// Send a chat message that would go to all players.
	/// </summary>

	static public void SendGlobal (string text, bool teamOnly = false)
	{
		if (mInst != null && CheckTimer())
		{
			GameTools.ReplaceLinks(ref text);
			// Faction 0, the player's own option or the server option turns the text into pirate
			// speech before it is sent.
			if (MyPlayer.factionID == 0 || MyPlayer.GetOption("pirateSpeak", false) || TNManager.GetServerOption<bool>("pirateSpeak"))
				text = PirateTranslator.Translate(text);

			if (teamOnly)
			{
				// Team-only global chat is tagged with the saved faction, while receivers compare
				// it with their active faction.
				mInst.tno.Send("OnGbl2", Target.Broadcast, TNManager.playerName, TNManager.playerID, MyPlayer.savedFaction, text);
			}
			else
			{
				mInst.tno.Send("OnGbl", Target.Broadcast, TNManager.playerName, TNManager.playerID, MyPlayer.savedFaction, text);
			}
		}
	}

	[RFC]
	protected void OnGbl (string playerName, int playerID, int factionID, string text)
	{
		if (onGlobal != null) onGlobal(playerName, playerID, factionID, text);
	}

	[RFC]
	protected void OnGbl2 (string playerName, int playerID, int factionID, string text)
	{
		if (MyPlayer.activeFaction == factionID && onGlobalTeam != null)
			onGlobalTeam(playerName, playerID, factionID, text);
	}

	/// <summary>
	/// Send a chat message just to the local players.
	/// </summary>

	static public void SendLocal (string text, bool teamOnly = false)
	{
		if (mInst != null && CheckTimer())
		{
			GameTools.ReplaceLinks(ref text);
			if (MyPlayer.factionID == 0 || MyPlayer.GetOption("pirateSpeak", false) || TNManager.GetServerOption<bool>("pirateSpeak"))
				text = PirateTranslator.Translate(text);

			// With no other players present, nothing is sent and the local callback is shown a "No
			// one here" line instead.
			if (TNManager.players.size == 0)
			{
				if (onLocal != null) onLocal(null, 0, 0, Localization.Get("No one here"));
			}
			else if (teamOnly)
			{
				mInst.tno.Send("OnMsg2", Target.All, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
			}
			else
			{
				mInst.tno.Send("OnMsg", Target.All, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
			}
		}
	}

	[RFC]
	protected void OnMsg (string playerName, int playerID, int factionID, string text)
	{
		GamePlayer gp = GamePlayer.Find(playerID);

		if (gp != null)
		{
			// Anonymous senders are kept out of the chat log, but their words still appear above
			// their ship.
			if (onLocal != null && !gp.isAnonymous)
				onLocal(playerName, playerID, factionID, text);

			GameShip ship = GameShip.Find(gp);

			if (ship != null && ship.hudText != null)
			{
				// Speech bubble time grows with length: 2 seconds plus one for every 15
				// characters, so a 30-character line stays for 4 seconds.
				ship.hudText.Add("\"" + text + "\"", Color.white, 2f + text.Length / 15f);
			}
		}
	}

	[RFC]
	protected void OnMsg2 (string playerName, int playerID, int factionID, string text)
	{
		GamePlayer gp = GamePlayer.Find(playerID);

		if (gp != null && MyPlayer.activeFaction == factionID)
		{
			if (onTeam != null) onTeam(playerName, playerID, factionID, text);

			GameShip ship = GameShip.Find(gp);

			if (ship != null && ship.hudText != null)
			{
				ship.hudText.Add("\"" + text + "\"", Color.white, 2f + text.Length / 15f);
			}
		}
	}

	/// <summary>
	/// Send an administrative message.
	/// </summary>

	static public void SendAdminMsg (string text, bool teamOnly = false)
	{
		if (mInst != null && CheckTimer())
		{
			GameTools.ReplaceLinks(ref text);

			if (teamOnly)
			{
				mInst.tno.Send("OnAdminPrivate", Target.Admin, TNManager.playerName, TNManager.playerID, text);
			}
			else
			{
				mInst.tno.Send("OnAdminPublic", Target.Broadcast, TNManager.playerName, TNManager.playerID, text);
			}
		}
	}

	[RFC]
	protected void OnAdminPublic (string playerName, int playerID, string text)
	{
		if (onAdminPublic != null) onAdminPublic(playerName, playerID, 0, text);
	}

	[RFC]
	protected void OnAdminPrivate (string playerName, int playerID, string text)
	{
		if (TNManager.isAdmin && onAdminPrivate != null) onAdminPrivate(playerName, playerID, 0, text);
	}

	/// <summary>
	/// Send a private message to the specified player.
	/// </summary>

	static public void SendPM (string playerName, string text)
	{
		if (mInst != null && CheckTimer())
		{
			// Addressed by player name rather than ID; an unknown name produces the failure packet
			// handled by OnPMFailed.
			mInst.tno.Send("OnPM", playerName, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
		}
	}

	[RFC]
	protected void OnPM (string playerName, int playerID, int factionID, string text)
	{
		// Remembering the sender lets the UI answer the last private message.
		lastPlayerPM = playerName;
		if (onPM != null) onPM(playerName, playerID, factionID, text);
	}

	/// <summary>
	/// Send an error message on this system.
	/// </summary>

	static public void ShowError (string msg)
	{
		if (onError != null) onError(msg);
	}

	/// <summary>
	/// Chat function signature.
	/// </summary>

	public delegate void Callback (string playerName, int playerID, int factionID, string text);
	public delegate void ErrorCallback (string playerName);
	public delegate void WhoCallback (string name, int faction, int level, int spec, int region, int ping, int version,
		bool obs, bool afk, GameZone.RegionType type);
}
