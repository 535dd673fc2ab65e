// Stand-in for TNet's TNManager (library absent): the client side of the in-process server. Connection, channels, object
// creation, server options, player data and files; the server's answers come on the next frame, as from a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using TNet;
using UnityEngine;

/// <summary>
/// Static network API, kept alive by a hidden object (TNManager.Create) whose Update delivers the server's answers.
/// While connected and 'isActive' is false the answers wait (the game pauses them while it generates a level).
/// </summary>

public class TNManager : MonoBehaviour
{
	public delegate void OnPlayerSync (Player p);
	public delegate void OnObjectCreated (GameObject go);
	public delegate void OnLoadFile (string filename, byte[] data);
	public delegate void OnPacket (Packet response, BinaryReader reader, IPEndPoint source);

	/// <summary>
	/// A creation function: a static [RCC] method, or one on a registered object.
	/// </summary>

	class Creator
	{
		public MethodInfo method;
		public object target;
	}

	/// <summary>
	/// A server answer waiting for the next frame; 'gated' ones wait while isActive is false.
	/// </summary>

	struct Pending
	{
		public Action action;
		public bool gated;
	}

	const int builtInCreate = 1;
	const int builtInCreatePhysics = 2;

	static TNManager mInstance;
	static GameClient mClient = new GameClient();
	static Player mPlayer = new Player("Guest");
	static TNet.List<Player> mPlayers = new TNet.List<Player>();
	static DataNode mLocalOptions = new DataNode("Options");
	static TNServerInstance.Channel mChannel;
	static bool mConnected = false;
	static bool mTrying = false;
	static bool mAdmin = false;
	static int mHostID = 0;
	static int mJoinState = 0;
	static int mLoadFrame = 0;
	static bool mSyncPending = false;
	static int mObjectOwner = -1;
	static int mGeneration = 0;
	static uint mLocalUID = TNObject.dynamicIDStart;
	static System.Collections.Generic.List<Pending> mQueue = new System.Collections.Generic.List<Pending>();
	static Dictionary<int, Creator> mCreators = new Dictionary<int, Creator>();
	static Dictionary<Packet, OnPacket> mHandlers = new Dictionary<Packet, OnPacket>();
	static MemoryStream mSendStream;
	static BinaryWriter mSendWriter;
	static Packet mSendPacket;

	static internal uint mPendingUID = 0;
	static internal int mPendingOwner = 0;

	/// <summary>
	/// While false, the server's answers (joining a channel, files, options) wait.
	/// </summary>

	static public bool isActive = true;

	/// <summary>
	/// Raised (next frame) when a player's data was set or synchronized.
	/// </summary>

	static public OnPlayerSync onPlayerSync;

	/// <summary>
	/// Raised after TNManager created an object.
	/// </summary>

	static public OnObjectCreated onObjectCreated;

	#region State

	static public bool isConnected { get { return mConnected; } }
	static public bool isTryingToConnect { get { return mTrying; } }
	static public bool isInChannel { get { return mChannel != null; } }
	static public bool isJoiningChannel { get { return mJoinState != 0; } }

	/// <summary>
	/// Whether this player hosts its channel (always when not connected).
	/// </summary>

	static public bool isHosting { get { return !mConnected || (mChannel != null && mHostID == mPlayer.id); } }

	static internal int hostID { get { return mConnected ? mHostID : mPlayer.id; } }

	static public int channelID { get { return (mChannel != null) ? mChannel.id : 0; } }

	/// <summary>
	/// Data string of the channel (RequestSetChannelData), kept with it.
	/// </summary>

	static public string channelData { get { return (mChannel != null) ? mChannel.data : null; } }

	static public Player player { get { return mPlayer; } }
	static public int playerID { get { return mPlayer.id; } }

	static public string playerName
	{
		get { return mPlayer.name; }
		set { mPlayer.name = value; }
	}

	/// <summary>
	/// The other players in the channel: nobody else is ever connected.
	/// </summary>

	static public TNet.List<Player> players { get { return mPlayers; } }

	static public bool isAdmin { get { return mAdmin; } }

	/// <summary>
	/// Server time in milliseconds (simulated time; kept with the world when a server runs).
	/// </summary>

	static public long serverTime
	{
		get { return TNServerInstance.isRunning ? TNServerInstance.time : (long)(Time.realtimeSinceStartup * 1000.0); }
	}

	static public int ping { get { return 0; } }

	static public GameClient client { get { return mClient; } }

	/// <summary>
	/// Owner of the object being created (while its creation function runs), else this player.
	/// </summary>

	static public int objectOwnerID { get { return (mObjectOwner != -1) ? mObjectOwner : mPlayer.id; } }

	/// <summary>
	/// Levels load at once here: there is no load operation to watch.
	/// </summary>

	static public AsyncOperation loadLevelOperation { get { return null; } }

	/// <summary>
	/// Server options: the server's while connected, else a local set.
	/// </summary>

	static public DataNode serverOptions { get { return (mConnected && TNServerInstance.isRunning) ? TNServerInstance.options : mLocalOptions; } }

	/// <summary>
	/// This player's data; setting it shares it with the server.
	/// </summary>

	static public object playerData
	{
		get { return mPlayer.data; }
		set { mPlayer.data = value; SyncPlayerData(); }
	}

	/// <summary>
	/// This player's data as a DataNode (created if there is none).
	/// </summary>

	static public DataNode playerDataNode { get { return mPlayer.dataNode; } }

	/// <summary>
	/// This player, or the other player of the channel with this id (null if none).
	/// </summary>

	static public Player GetPlayer (int id)
	{
		if (id == mPlayer.id) return mPlayer;
		for (int i = 0; i < mPlayers.size; ++i) if (mPlayers[i].id == id) return mPlayers[i];
		return null;
	}

	#endregion
	#region The manager object

	/// <summary>
	/// Make sure the manager object exists.
	/// </summary>

	static public void Create ()
	{
		if (mInstance != null) return;
		GameObject go = new GameObject("Network Manager");
		DontDestroyOnLoad(go);
		mInstance = go.AddComponent<TNManager>();
	}

	void Awake ()
	{
		if (mInstance == null) mInstance = this;
		else if (mInstance != this) Destroy(this);
	}

	/// <summary>
	/// Destroyed (Engine.Reset): the connection is forgotten without any notice.
	/// </summary>

	void OnDestroy ()
	{
		if (mInstance != this) return;
		mInstance = null;
		mConnected = false;
		mTrying = false;
		mAdmin = false;
		mChannel = null;
		mJoinState = 0;
		mSyncPending = false;
		mQueue.Clear();
		++mGeneration;
		mLocalOptions = new DataNode("Options");
		mPlayer = new Player("Guest");
		onObjectCreated = null;
		isActive = true;
	}

	/// <summary>
	/// Queue a server answer for the next frame.
	/// </summary>

	static internal void Queue (Action action, bool gated = true)
	{
		mQueue.Add(new Pending { action = action, gated = gated });
	}

	void Update ()
	{
		if (mQueue.Count > 0)
		{
			Pending[] list = mQueue.ToArray();
			mQueue.Clear();
			int generation = mGeneration;

			// A disconnect drops the answers that were still on their way
			for (int i = 0; i < list.Length && generation == mGeneration; ++i)
			{
				if (list[i].gated && !isActive && mConnected) mQueue.Add(list[i]);
				else list[i].action();
			}
		}

		if (!isActive || mJoinState == 0) return;

		if (mJoinState == 1)
		{
			mJoinState = 2;
			mLoadFrame = Time.frameCount;
			if (!string.IsNullOrEmpty(mChannel.level)) Application.LoadLevel(mChannel.level);
		}
		else if (Time.frameCount > mLoadFrame && !Application.isLoadingLevel) CompleteJoin();
	}

	#endregion
	#region Connection

	/// <summary>
	/// Connect to the server running in this process.
	/// </summary>

	static public void Connect () { Connect(null, 0, true); }

	/// <summary>
	/// Connect to "address" or "address:port" (port 5127 when not given).
	/// </summary>

	static public void Connect (string address)
	{
		int port;
		int colon = (address != null) ? address.LastIndexOf(':') : -1;

		if (colon != -1 && address.IndexOf(':') == colon && int.TryParse(address.Substring(colon + 1), out port))
			Connect(address.Substring(0, colon), port);
		else Connect(address, 5127);
	}

	static public void Connect (string address, int port) { Connect(address, port, false); }

	/// <summary>
	/// Connect to a server list entry: whichever of its addresses is this machine.
	/// </summary>

	static public void Connect (IPEndPoint externalIP, IPEndPoint internalIP)
	{
		IPEndPoint ip = (internalIP != null && Tools.IsLocalAddress(internalIP.Address.ToString())) ? internalIP : externalIP;
		if (ip == null) Connect("", 0, false);
		else Connect(ip.Address.ToString(), ip.Port, false);
	}

	static void Connect (string address, int port, bool inProcess)
	{
		Create();
		if (mConnected || mTrying) Disconnect();
		mTrying = true;

		Queue(delegate ()
		{
			if (!mTrying) return;
			mTrying = false;
			bool ok = TNServerInstance.isRunning && (inProcess ||
				(TNServerInstance.listeningPort != 0 && port == TNServerInstance.listeningPort && Tools.IsLocalAddress(address)));

			if (!ok)
			{
				UnityTools.Broadcast("OnNetworkConnect", false, "Unable to connect");
				return;
			}

			if (TNServerInstance.IsBanned(mPlayer))
			{
				UnityTools.Broadcast("OnNetworkConnect", false, "You have been banned from this server");
				return;
			}

			mConnected = true;
			mAdmin = false;
			TNServerInstance.AddPlayer(mPlayer);
			mHostID = mPlayer.id;
			UnityTools.Broadcast("OnNetworkConnect", true, null);

			// The server hands a connecting player the options it holds
			for (int i = 0; i < TNServerInstance.options.children.size; ++i) RaiseOption(TNServerInstance.options.children[i]);
		}, false);
	}

	/// <summary>
	/// Disconnect; OnNetworkDisconnect comes on the next frame.
	/// </summary>

	static public void Disconnect ()
	{
		if (!mConnected && !mTrying) return;
		bool wasConnected = mConnected;
		if (mChannel != null) TNServerInstance.LeftChannel(mChannel);
		if (mConnected && TNServerInstance.isRunning) TNServerInstance.RemovePlayer(mPlayer);
		mChannel = null;
		mJoinState = 0;
		mConnected = false;
		mTrying = false;
		mAdmin = false;
		mSyncPending = false;
		isActive = true;
		mQueue.Clear();
		++mGeneration;
		if (wasConnected) Queue(delegate () { UnityTools.Broadcast("OnNetworkDisconnect"); }, false);
	}

	/// <summary>
	/// The server stopped: a connected client is disconnected.
	/// </summary>

	static internal void OnServerStopped () { if (mConnected) Disconnect(); }

	/// <summary>
	/// Kept for the game's calls: there is no connection to time out.
	/// </summary>

	static public void SetTimeout (int seconds) { }

	/// <summary>
	/// Become an admin if the key is in the server's admin list.
	/// </summary>

	static public void SetAdmin (string key) { if (mConnected) mAdmin = TNServerInstance.IsAdmin(key); }

	/// <summary>
	/// Add an alias (a Steam ID, a device ID) to this player; the server drops a player whose alias it has banned.
	/// </summary>

	static public void SetAlias (string alias)
	{
		if (!string.IsNullOrEmpty(alias) && !mPlayer.aliases.Contains(alias)) mPlayer.aliases.Add(alias);
		if (mConnected && TNServerInstance.IsBanned(mPlayer)) Disconnect();
	}

	/// <summary>
	/// Hand the channel's hosting to the player (only this player can be in it).
	/// </summary>

	static public void SetHost (Player p) { if (p != null && p == mPlayer) mHostID = p.id; }

	/// <summary>
	/// Append the text to the server's log (Log.txt in the documents folder).
	/// </summary>

	static public void Log (string text) { Tools.LogFile(text); }

	#endregion
	#region Channels

	/// <summary>
	/// Join the channel (created if needed): its level is loaded, then its saved objects are created again and its
	/// saved calls replayed, then OnNetworkJoinChannel(true, null) is broadcast.
	/// </summary>

	static public void JoinChannel (int channelID, string levelName, bool persistent = false, int playerLimit = 65535, string password = null)
	{
		Create();

		if (!mConnected || !TNServerInstance.isRunning)
		{
			Queue(delegate () { UnityTools.Broadcast("OnNetworkJoinChannel", false, "Not connected"); });
			return;
		}

		if (mChannel != null) LeaveCurrent();
		TNServerInstance.Channel ch = TNServerInstance.GetChannel(channelID, levelName, persistent, password);

		if (!string.IsNullOrEmpty(ch.password) && ch.password != password)
		{
			Queue(delegate () { UnityTools.Broadcast("OnNetworkJoinChannel", false, "Wrong password"); });
			return;
		}

		if (!string.IsNullOrEmpty(levelName)) ch.level = levelName;
		mChannel = ch;
		mHostID = mPlayer.id;
		mJoinState = 1;
	}

	static void LeaveCurrent ()
	{
		TNServerInstance.LeftChannel(mChannel);
		mChannel = null;
		mJoinState = 0;
		Queue(delegate () { UnityTools.Broadcast("OnNetworkLeaveChannel"); }, false);
	}

	/// <summary>
	/// Delete the channel and everything saved with it (leaving it first when in it and 'disconnect' is set).
	/// </summary>

	static public void DeleteChannel (int id, bool disconnect)
	{
		if (!mConnected) return;
		if (mChannel != null && mChannel.id == id && disconnect) LeaveCurrent();
		TNServerInstance.DeleteChannel(id);
	}

	static void CompleteJoin ()
	{
		mJoinState = 0;
		TNServerInstance.Channel ch = mChannel;

		foreach (TNServerInstance.SavedObject so in ch.objects.ToArray())
		{
			if (TNObject.Find(so.uid) != null) continue;
			so.owner = mPlayer.id;
			object[] args = (so.args != null) ? (object[])Serialization.FromBytes(so.args) : new object[0];
			CreateObject(so.rcc, so.path, args, so.uid, so.owner);
		}

		foreach (TNServerInstance.SavedRFC r in ch.rfcs.ToArray())
		{
			TNObject obj = TNObject.Find(r.uid);
			if (obj == null) continue;
			object[] args = (r.args != null) ? (object[])Serialization.FromBytes(r.args) : new object[0];
			obj.Execute(r.id, r.name, args);
		}
		UnityTools.Broadcast("OnNetworkJoinChannel", true, null);
	}

	/// <summary>
	/// Store the call with the channel (replacing the previous call of the same function on the same object).
	/// </summary>

	static internal void SaveRFC (uint uid, int rfcID, string rfcName, object[] args)
	{
		if (mChannel == null || uid == 0) return;
		byte[] bytes;

		try { bytes = Serialization.ToBytes(args ?? new object[0]); }
		catch (Exception ex)
		{
			Debug.LogError("[TNet] Unable to save the call " + (rfcName ?? "#" + rfcID) + ": " + ex.Message);
			return;
		}
		mChannel.rfcs.RemoveAll(r => r.uid == uid && r.id == rfcID && r.name == rfcName);
		mChannel.rfcs.Add(new TNServerInstance.SavedRFC { uid = uid, id = rfcID, name = rfcName, args = bytes });
	}

	/// <summary>
	/// The object was destroyed for everyone: forget it and its saved calls.
	/// </summary>

	static internal void RemoveObject (uint uid)
	{
		if (mChannel == null || uid == 0) return;
		mChannel.objects.RemoveAll(o => o.uid == uid);
		mChannel.rfcs.RemoveAll(r => r.uid == uid);
	}

	/// <summary>
	/// Send to a player name that is not connected: the ForwardTargetNotFound handler is told the name.
	/// </summary>

	static internal void TargetNotFound (string name)
	{
		OnPacket handler;
		if (!mHandlers.TryGetValue(Packet.ForwardTargetNotFound, out handler)) return;
		MemoryStream ms = new MemoryStream();
		new BinaryWriter(ms).Write(name ?? "");
		byte[] bytes = ms.ToArray();
		Queue(delegate () { handler(Packet.ForwardTargetNotFound, new BinaryReader(new MemoryStream(bytes)), null); });
	}

	#endregion
	#region Objects

	/// <summary>
	/// Register the [RCC] functions of the type.
	/// </summary>

	static public void AddRCCs<T> () { AddRCCs(typeof(T), null); }

	/// <summary>
	/// Register the [RCC] functions of the script (static ones, and its own methods bound to it).
	/// </summary>

	static public void AddRCCs (MonoBehaviour obj) { if (obj != null) AddRCCs(obj.GetType(), obj); }

	static void AddRCCs (Type type, object target)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				RCC rcc = (RCC)Attribute.GetCustomAttribute(m, typeof(RCC), false);
				if (rcc == null || (!m.IsStatic && target == null)) continue;
				mCreators[rcc.id] = new Creator { method = m, target = m.IsStatic ? null : target };
			}
		}
	}

	/// <summary>
	/// Create the prefab at the Resources path; a persistent object is saved with the channel.
	/// </summary>

	static public GameObject Create (string path, bool persistent = true) { return CreateEx(builtInCreate, persistent, path); }

	/// <summary>
	/// Create the prefab at this position and rotation, with this velocity and angular velocity.
	/// </summary>

	static public GameObject Create (string path, Vector3 pos, Quaternion rot, Vector3 vel, Vector3 angVel, bool persistent = true)
	{
		return CreateEx(builtInCreatePhysics, persistent, path, pos, rot, vel, angVel);
	}

	/// <summary>
	/// Create an object through the [RCC(rccID)] function, called with the prefab and the arguments; the object gets
	/// an id and this player as owner. A persistent one is saved with the channel.
	/// </summary>

	static public GameObject CreateEx (int rccID, bool persistent, string path, params object[] objs)
	{
		if (objs == null) objs = new object[0];
		uint uid = (mConnected && TNServerInstance.isRunning) ? TNServerInstance.NextUID() : mLocalUID++;
		GameObject go = CreateObject(rccID, path, objs, uid, mPlayer.id);
		if (go == null) return null;

		TNObject tno = go.GetComponent<TNObject>();

		if (persistent && mChannel != null && tno != null && !tno.mDestroying)
		{
			try
			{
				mChannel.objects.Add(new TNServerInstance.SavedObject { uid = uid, owner = mPlayer.id, path = path, rcc = rccID,
					args = Serialization.ToBytes(objs) });
			}
			catch (Exception ex) { Debug.LogError("[TNet] Unable to save the object " + path + ": " + ex.Message); }
		}
		return go;
	}

	static GameObject CreateObject (int rccID, string path, object[] args, uint uid, int owner)
	{
		GameObject prefab = Resources.Load<GameObject>(path);

		if (prefab == null)
		{
			Debug.LogError("[TNet] Unable to load the prefab '" + path + "'");
			return null;
		}

		GameObject go = null;
		int oldOwner = mObjectOwner;
		mObjectOwner = owner;
		mPendingUID = uid;
		mPendingOwner = owner;

		try
		{
			if (rccID == builtInCreate)
			{
				// The created object carries its prefab's name (CTF knows its flags by it)
				go = (GameObject)Instantiate(prefab);
				go.name = prefab.name;
			}
			else if (rccID == builtInCreatePhysics)
			{
				go = (GameObject)Instantiate(prefab, (Vector3)args[0], (Quaternion)args[1]);
				Rigidbody rb = go.rigidbody;

				if (rb != null)
				{
					rb.velocity = (Vector3)args[2];
					rb.angularVelocity = (Vector3)args[3];
				}
			}
			else
			{
				Creator c;

				if (!mCreators.TryGetValue(rccID, out c))
				{
					Debug.LogError("[TNet] No [RCC(" + rccID + ")] function registered (AddRCCs)");
					return null;
				}

				object[] all = new object[args.Length + 1];
				all[0] = prefab;
				Array.Copy(args, 0, all, 1, args.Length);
				ParameterInfo[] pars = c.method.GetParameters();
				if (pars.Length != all.Length) Array.Resize(ref all, pars.Length);
				for (int i = 1; i < all.Length; ++i) all[i] = Serialization.ConvertValue(all[i], pars[i].ParameterType);

				try { go = c.method.Invoke(c.target, all) as GameObject; }
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			}
		}
		finally
		{
			mObjectOwner = oldOwner;
			mPendingUID = 0;
		}

		if (go == null) return null;
		TNObject tno = go.GetComponent<TNObject>();
		if (tno == null) tno = go.AddComponent<TNObject>();
		if (tno.uid != uid) tno.uid = uid;
		tno.ownerID = owner;
		if (onObjectCreated != null) onObjectCreated(go);
		return go;
	}

	#endregion
	#region Server options and player data

	static public DataNode GetServerOption (string key) { return serverOptions.GetChild(key); }
	static public T GetServerOption<T> (string key) { return serverOptions.GetChild<T>(key); }
	static public T GetServerOption<T> (string key, T def) { return serverOptions.GetChild<T>(key, def); }

	/// <summary>
	/// Set a server option; client.onServerOption is raised with its node on the next frame.
	/// </summary>

	static public void SetServerOption (string key, object val) { RaiseOption(serverOptions.SetChild(key, val)); }

	/// <summary>
	/// Set a server option from a node (a copy of it replaces the option of the same name).
	/// </summary>

	static public void SetServerOption (DataNode node)
	{
		if (node == null) return;
		DataNode options = serverOptions;
		DataNode copy = node.Clone();
		int index = -1;
		for (int i = 0; i < options.children.size; ++i) if (options.children[i].name == node.name) { index = i; break; }
		if (index == -1) options.children.Add(copy);
		else options.children[index] = copy;
		RaiseOption(copy);
	}

	/// <summary>
	/// Remove a server option; client.onServerOption is raised with an empty node of that name.
	/// </summary>

	static public void RemoveServerOption (string key)
	{
		if (serverOptions.RemoveChild(key)) RaiseOption(new DataNode(key));
	}

	static void RaiseOption (DataNode node)
	{
		Queue(delegate () { if (mClient.onServerOption != null) mClient.onServerOption(node); });
	}

	/// <summary>
	/// Share this player's data with the server; onPlayerSync is raised on the next frame.
	/// </summary>

	static public void SyncPlayerData ()
	{
		if (mConnected && TNServerInstance.isRunning) TNServerInstance.SavePlayerData(mPlayer);
		if (mSyncPending) return;
		mSyncPending = true;

		Queue(delegate ()
		{
			mSyncPending = false;
			if (onPlayerSync != null) onPlayerSync(mPlayer);
		});
	}

	#endregion
	#region Files (the server's folder is the documents folder)

	/// <summary>
	/// Load a file from the server's folder; the callback gets null if there is none.
	/// </summary>

	static public void LoadFile (string filename, OnLoadFile callback)
	{
		Create();

		Queue(delegate ()
		{
			string path = Tools.GetDocumentsPath(filename);
			byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : null;
			if (callback != null) callback(filename, data);
		});
	}

	static public void SaveFile (string filename, byte[] data) { Tools.WriteFile(Tools.GetDocumentsPath(filename), data); }

	static public void DeleteFile (string filename)
	{
		string path = Tools.GetDocumentsPath(filename);
		if (File.Exists(path)) File.Delete(path);
	}

	/// <summary>
	/// Read a file from the local cache of server files (Cache/ in the documents folder), or null.
	/// </summary>

	static public byte[] ReadCache (string filename)
	{
		string path = Tools.GetDocumentsPath("Cache/" + filename);
		return File.Exists(path) ? File.ReadAllBytes(path) : null;
	}

	static public void WriteCache (string filename, byte[] data, bool inMyDocuments = false)
	{
		Tools.WriteFile(Tools.GetDocumentsPath("Cache/" + filename), data);
	}

	#endregion
	#region Packets

	/// <summary>
	/// Start a request to the server; write its contents, then call EndSend.
	/// </summary>

	static public BinaryWriter BeginSend (Packet packet)
	{
		mSendPacket = packet;
		mSendStream = new MemoryStream();
		mSendWriter = new BinaryWriter(mSendStream);
		return mSendWriter;
	}

	/// <summary>
	/// The server handles the request: channel data and new admins are kept; an admin's kick drops the player it names
	/// (by id, or by name or alias after an id of 0), a ban (the same forms, or a bare key) goes on the ban list and drops
	/// that player, an unban lifts a key; log-players writes the players to the server's log; a reload re-reads the
	/// server's config files. A player may ban itself without being an admin.
	/// </summary>

	static public void EndSend ()
	{
		if (mSendStream == null) return;
		BinaryReader reader = new BinaryReader(new MemoryStream(mSendStream.ToArray()));
		Packet packet = mSendPacket;
		mSendStream = null;
		mSendWriter = null;
		if (!mConnected) return;

		try
		{
			if (packet == Packet.RequestSetChannelData)
			{
				if (mChannel != null) mChannel.data = reader.ReadString();
			}
			else if (packet == Packet.RequestCreateAdmin)
			{
				if (mAdmin) TNServerInstance.AddAdmin(reader.ReadString());
			}
			else if (packet == Packet.RequestKick)
			{
				if (mAdmin && IsNamed(ReadTarget(reader))) Disconnect();
			}
			else if (packet == Packet.RequestBan)
			{
				string key = ReadTarget(reader);
				if (!mAdmin && !IsNamed(key)) return;
				TNServerInstance.Ban(key);
				if (TNServerInstance.IsBanned(mPlayer)) Disconnect();
			}
			else if (mAdmin && packet == Packet.RequestUnban) TNServerInstance.Unban(reader.ReadString());
			else if (mAdmin && packet == Packet.RequestLogPlayers) TNServerInstance.LogPlayers();
			else if (mAdmin && packet == Packet.RequestReloadServerConfig) TNServerInstance.LoadConfig();
		}
		catch (EndOfStreamException) { }
	}

	/// <summary>
	/// The player a kick or ban names: a player id (this player's name stands for it), or after an id of 0 a name or
	/// alias; a request of other length than an id holds the key alone.
	/// </summary>

	static string ReadTarget (BinaryReader reader)
	{
		long length = reader.BaseStream.Length;
		int id = (length >= 4) ? reader.ReadInt32() : -1;
		if (length == 4) return (id == mPlayer.id) ? mPlayer.name : null;
		if (id != 0) reader.BaseStream.Position = 0;
		return reader.ReadString();
	}

	static bool IsNamed (string key) { return key != null && (key == mPlayer.name || mPlayer.aliases.Contains(key)); }

	/// <summary>
	/// Handle server packets of this kind (only ForwardTargetNotFound is ever sent here).
	/// </summary>

	static public void SetPacketHandler (Packet packet, OnPacket callback) { mHandlers[packet] = callback; }

	#endregion
}
