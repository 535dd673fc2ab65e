// Stand-in for TNet's TNServerInstance (library absent): the game's server inside this process, with no sockets. It keeps
// the channels (persistent objects, saved calls, channel data), the server options and the players' data, and loads and
// saves them through its file (a binary DataNode); its admin and ban lists are files of their own (ServerConfig/).
using System;
using System.Collections.Generic;
using TNet;
using UnityEngine;

/// <summary>
/// The in-process server. TNManager.Connect reaches it when the address is this machine and the port is the one it
/// listens on (or with no address at all). Started as another process's server, this process does not host it.
/// </summary>

public class TNServerInstance : MonoBehaviour
{
	/// <summary>
	/// A persistent object of a channel: how to create it again.
	/// </summary>

	internal class SavedObject
	{
		public uint uid;
		public int owner;
		public string path;
		public int rcc;
		public byte[] args;
	}

	/// <summary>
	/// A saved remote function call (the latest call of each function on each object).
	/// </summary>

	internal class SavedRFC
	{
		public uint uid;
		public int id;
		public string name;
		public byte[] args;
	}

	/// <summary>
	/// A channel: its level, its data string, its persistent objects and saved calls.
	/// </summary>

	internal class Channel
	{
		public int id;
		public string level;
		public string password;
		public string data;
		public bool persistent;
		public System.Collections.Generic.List<SavedObject> objects = new System.Collections.Generic.List<SavedObject>();
		public System.Collections.Generic.List<SavedRFC> rfcs = new System.Collections.Generic.List<SavedRFC>();
	}

	static TNServerInstance mInstance;
	static bool mActive = false;
	static bool mOther = false;
	static int mPort = 0;
	static int mPlayerCount = 0;
	static int mNextPlayerID = 1;
	static uint mNextUID = TNObject.dynamicIDStart;
	static long mTimeBase = 0;
	static float mStartTime = 0f;
	static Dictionary<int, Channel> mChannels = new Dictionary<int, Channel>();
	static DataNode mOptions = new DataNode("Options");
	static DataNode mPlayers = new DataNode("Players");
	static Player mPlayer;
	static TNet.List<string> mAdmins = new TNet.List<string>();
	static TNet.List<string> mBans = new TNet.List<string>();

	/// <summary>
	/// Whether this process hosts a running server (not so for another process's server).
	/// </summary>

	static public bool isActive { get { return mActive && !mOther; } }

	/// <summary>
	/// Whether a server is running, this process's or another's.
	/// </summary>

	static internal bool isRunning { get { return mActive; } }

	/// <summary>
	/// Whether the server runs without a listening port (Start(file)).
	/// </summary>

	static public bool isLocal { get { return mActive && mPort == 0; } }

	/// <summary>
	/// Number of connected players (this process's player or nobody).
	/// </summary>

	static public int playerCount { get { return mPlayerCount; } }

	static internal int listeningPort { get { return mPort; } }
	static internal DataNode options { get { return mOptions; } }

	/// <summary>
	/// Server time in milliseconds: the time saved with the world plus the simulated time since the server started.
	/// </summary>

	static internal long time { get { return mTimeBase + (long)((Time.realtimeSinceStartup - mStartTime) * 1000.0); } }

	/// <summary>
	/// Start a server that only this process can reach (Connect() with no address), loading the file if it exists.
	/// </summary>

	static public bool Start (string fileName) { return Start(0, 0, fileName, false); }

	/// <summary>
	/// Start the server listening on the port (there is no lobby; 'openPort' changes nothing), loading the file.
	/// </summary>

	static public bool Start (int tcpPort, int lobbyPort, string fileName, bool openPort = false)
	{
		if (mActive) Shutdown();
		mOther = false;

		mChannels.Clear();
		mOptions = new DataNode("Options");
		mPlayers = new DataNode("Players");
		mNextUID = TNObject.dynamicIDStart;
		mTimeBase = 0;
		mPlayerCount = 0;
		mNextPlayerID = 1;
		if (!string.IsNullOrEmpty(fileName) && !Load(fileName)) return false;
		LoadConfig();

		mPort = tcpPort;
		mStartTime = Time.realtimeSinceStartup;
		mActive = true;

		GameObject go = new GameObject("_Server");
		DontDestroyOnLoad(go);
		mInstance = go.AddComponent<TNServerInstance>();
		return true;
	}

	/// <summary>
	/// Start the server as another process on this machine runs it: listening on the port, loading the file, not hosted by
	/// this process (isActive stays false) and not stopped by it.
	/// </summary>

	static public bool StartAsAnotherProcess (int tcpPort, string fileName)
	{
		if (!Start(tcpPort, 0, fileName, true)) return false;
		mOther = true;
		return true;
	}

	/// <summary>
	/// Stop the server this process hosts; a connected client is disconnected. Nothing is saved (see SaveTo).
	/// </summary>

	static public void Stop () { if (!mOther) Shutdown(); }

	static void Shutdown ()
	{
		if (!mActive) return;
		mActive = false;
		mPlayerCount = 0;
		TNManager.OnServerStopped();

		if (mInstance != null)
		{
			GameObject go = mInstance.gameObject;
			mInstance = null;
			Destroy(go);
		}
	}

	void OnDestroy ()
	{
		if (mInstance != this) return;
		mInstance = null;
		Shutdown();
	}

	/// <summary>
	/// Save the server's state (options, players' data, persistent channels) to the file, if this process hosts it.
	/// </summary>

	static public void SaveTo (string fileName)
	{
		if (!isActive || string.IsNullOrEmpty(fileName)) return;
		DataNode root = new DataNode("Server", 1);
		root.AddChild("time", time);
		root.AddChild("nextUID", (long)mNextUID);
		root.children.Add(mOptions.Clone());
		root.children.Add(mPlayers.Clone());
		DataNode chs = root.AddChild("Channels");

		foreach (Channel ch in mChannels.Values)
		{
			if (!ch.persistent) continue;
			DataNode cn = chs.AddChild("Channel", ch.id);
			cn.AddChild("level", ch.level);
			cn.AddChild("password", ch.password);
			cn.AddChild("data", ch.data);
			DataNode objs = cn.AddChild("Objects");

			foreach (SavedObject o in ch.objects)
			{
				DataNode on = objs.AddChild("Object", (long)o.uid);
				on.AddChild("owner", o.owner);
				on.AddChild("path", o.path);
				on.AddChild("rcc", o.rcc);
				on.AddChild("args", o.args);
			}

			DataNode rfcs = cn.AddChild("RFCs");

			foreach (SavedRFC r in ch.rfcs)
			{
				DataNode rn = rfcs.AddChild("RFC", (long)r.uid);
				rn.AddChild("id", r.id);
				rn.AddChild("name", r.name);
				rn.AddChild("args", r.args);
			}
		}
		root.Write(fileName, true);
	}

	static bool Load (string fileName)
	{
		if (!System.IO.File.Exists(fileName)) return true;
		DataNode root = DataNode.Read(System.IO.File.ReadAllBytes(fileName));

		if (root == null || root.name != "Server")
		{
			Debug.LogError("Unable to read the server file " + fileName);
			return false;
		}

		mTimeBase = root.GetChild<long>("time");
		mNextUID = (uint)root.GetChild<long>("nextUID", TNObject.dynamicIDStart);
		mOptions = root.GetChild("Options") ?? new DataNode("Options");
		mPlayers = root.GetChild("Players") ?? new DataNode("Players");
		DataNode chs = root.GetChild("Channels");

		for (int i = 0; chs != null && i < chs.children.size; ++i)
		{
			DataNode cn = chs.children[i];
			Channel ch = new Channel();
			ch.id = cn.Get<int>();
			ch.persistent = true;
			ch.level = cn.GetChild<string>("level");
			ch.password = cn.GetChild<string>("password");
			ch.data = cn.GetChild<string>("data");
			DataNode objs = cn.GetChild("Objects");
			DataNode rfcs = cn.GetChild("RFCs");

			for (int b = 0; objs != null && b < objs.children.size; ++b)
			{
				DataNode on = objs.children[b];
				ch.objects.Add(new SavedObject { uid = (uint)on.Get<long>(), owner = on.GetChild<int>("owner"),
					path = on.GetChild<string>("path"), rcc = on.GetChild<int>("rcc"), args = on.GetChild<byte[]>("args") });
			}

			for (int b = 0; rfcs != null && b < rfcs.children.size; ++b)
			{
				DataNode rn = rfcs.children[b];
				ch.rfcs.Add(new SavedRFC { uid = (uint)rn.Get<long>(), id = rn.GetChild<int>("id"),
					name = rn.GetChild<string>("name"), args = rn.GetChild<byte[]>("args") });
			}
			mChannels[ch.id] = ch;
		}
		return true;
	}

	#region What TNManager asks of the server

	/// <summary>
	/// A player connected: give it an id, and the data saved under its name if it brings none.
	/// </summary>

	static internal void AddPlayer (Player p)
	{
		mPlayerCount = 1;
		mPlayer = p;
		p.id = mNextPlayerID++;
		DataNode saved = FindExact(mPlayers, p.name);
		if (saved != null && p.data == null) p.data = DataNode.Read(saved.value as byte[]);
	}

	static internal void RemovePlayer (Player p)
	{
		mPlayerCount = 0;
		mPlayer = null;
	}

	/// <summary>
	/// Keep the player's data (under its name) with the server.
	/// </summary>

	static internal void SavePlayerData (Player p)
	{
		DataNode data = p.data as DataNode;
		if (data == null || string.IsNullOrEmpty(p.name)) return;
		System.IO.MemoryStream ms = new System.IO.MemoryStream();

		try { data.Write(new System.IO.BinaryWriter(ms), false); }
		catch (Exception ex)
		{
			Debug.LogError("[TNet] Unable to keep the data of " + p.name + ": " + ex.Message);
			return;
		}
		DataNode node = FindExact(mPlayers, p.name) ?? mPlayers.AddChild(p.name);
		node.value = ms.ToArray();
	}

	static DataNode FindExact (DataNode parent, string name)
	{
		for (int i = 0; i < parent.children.size; ++i) if (parent.children[i].name == name) return parent.children[i];
		return null;
	}

	/// <summary>
	/// Read the server's config files: the admin list (ServerConfig/admin.txt) and the ban list (ServerConfig/ban.txt).
	/// </summary>

	static internal void LoadConfig ()
	{
		mAdmins.Clear();
		mBans.Clear();
		Tools.LoadList("ServerConfig/admin.txt", mAdmins);
		Tools.LoadList("ServerConfig/ban.txt", mBans);
	}

	/// <summary>
	/// Whether the key is in the server's admin list.
	/// </summary>

	static internal bool IsAdmin (string key) { return !string.IsNullOrEmpty(key) && mAdmins.Contains(key); }

	static internal void AddAdmin (string key) { AddKey("ServerConfig/admin.txt", mAdmins, key); }

	/// <summary>
	/// Whether the player's name or one of its aliases is in the ban list.
	/// </summary>

	static internal bool IsBanned (Player p)
	{
		if (mBans.Contains(p.name)) return true;
		for (int i = 0; i < p.aliases.size; ++i) if (mBans.Contains(p.aliases[i])) return true;
		return false;
	}

	static internal void Ban (string key) { AddKey("ServerConfig/ban.txt", mBans, key); }

	static internal void Unban (string key)
	{
		if (mBans.Remove(key)) Tools.SaveList("ServerConfig/ban.txt", mBans);
	}

	static void AddKey (string file, TNet.List<string> list, string key)
	{
		if (string.IsNullOrEmpty(key) || list.Contains(key)) return;
		list.Add(key);
		Tools.SaveList(file, list);
	}

	/// <summary>
	/// Write the connected players (id, name, aliases) to the server's log.
	/// </summary>

	static internal void LogPlayers ()
	{
		Tools.LogFile("Players: " + mPlayerCount);
		if (mPlayer == null) return;
		string aliases = "";
		for (int i = 0; i < mPlayer.aliases.size; ++i) aliases += (i == 0 ? "" : ", ") + mPlayer.aliases[i];
		Tools.LogFile("[" + mPlayer.id + "] " + mPlayer.name + " (" + aliases + ")");
	}

	/// <summary>
	/// The channel with this id, created (with these settings) when missing.
	/// </summary>

	static internal Channel GetChannel (int id, string level, bool persistent, string password)
	{
		Channel ch;

		if (!mChannels.TryGetValue(id, out ch))
		{
			ch = new Channel { id = id, level = level, persistent = persistent, password = password };
			mChannels[id] = ch;
		}
		else if (persistent) ch.persistent = true;
		return ch;
	}

	static internal void DeleteChannel (int id) { mChannels.Remove(id); }

	/// <summary>
	/// The player left the channel: saved calls of its objects that were not persistent go, and so does a channel
	/// that is not persistent.
	/// </summary>

	static internal void LeftChannel (Channel ch)
	{
		if (!ch.persistent)
		{
			mChannels.Remove(ch.id);
			return;
		}
		ch.rfcs.RemoveAll(r => r.uid >= TNObject.dynamicIDStart && !ch.objects.Exists(o => o.uid == r.uid));
	}

	static internal uint NextUID () { return mNextUID++; }

	#endregion
}
