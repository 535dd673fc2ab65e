// Stand-in for TNet's small network types (library absent): Player, Target, Packet, the RFC/RCC attributes, GameClient,
// GameServer and RuntimeCode.
using System;
using System.IO;
using System.Net;

namespace TNet
{
	/// <summary>
	/// Who a remote function call goes to. Only this process is connected, so Others reach nobody now.
	/// </summary>

	public enum Target
	{
		All,
		AllSaved,
		Others,
		OthersSaved,
		Host,
		Broadcast,
		Admin,
	}

	/// <summary>
	/// Packets the game sends or handles itself.
	/// </summary>

	public enum Packet
	{
		ForwardTargetNotFound,
		RequestBan,
		RequestUnban,
		RequestKick,
		RequestCreateAdmin,
		RequestLogPlayers,
		RequestReloadServerConfig,
		RequestSetChannelData,
	}

	/// <summary>
	/// Marks a method that tno.Send can call, by name or by its id.
	/// </summary>

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RFC : Attribute
	{
		public int id = 0;
		public RFC () { }
		public RFC (int rid) { id = rid; }
	}

	/// <summary>
	/// Marks a static function that creates an object for TNManager.CreateEx(id, ...): (GameObject prefab, args...).
	/// </summary>

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RCC : Attribute
	{
		public int id = 0;
		public RCC (int rid) { id = rid; }
	}

	/// <summary>
	/// A connected player.
	/// </summary>

	public class Player
	{
		/// <summary>
		/// Player id given by the server.
		/// </summary>

		public int id = 1;

		/// <summary>
		/// Player name.
		/// </summary>

		public string name = "Guest";

		/// <summary>
		/// Data the player shares with the server (the game keeps a DataNode here).
		/// </summary>

		public object data;

		/// <summary>
		/// Other names the player is known by (SetAlias).
		/// </summary>

		public List<string> aliases = new List<string>();

		public Player () { }
		public Player (string playerName) { name = playerName; }

		/// <summary>
		/// The data as a DataNode, created when there is none.
		/// </summary>

		public DataNode dataNode
		{
			get
			{
				DataNode node = data as DataNode;

				if (node == null)
				{
					node = new DataNode("Version");
					data = node;
				}
				return node;
			}
		}
	}

	/// <summary>
	/// The client side of the connection: server options and their change notice, and the server's file list.
	/// </summary>

	public class GameClient
	{
		public delegate void OnServerOption (DataNode node);
		public delegate void OnGetFiles (string path, string[] files);

		/// <summary>
		/// Raised with the option's node whenever a server option is set or removed.
		/// </summary>

		public OnServerOption onServerOption;

		/// <summary>
		/// Server options (the server's own tree while connected).
		/// </summary>

		public DataNode serverOptions { get { return TNManager.serverOptions; } }

		/// <summary>
		/// Names of the files in the server's folder (the documents folder); the callback comes next frame.
		/// </summary>

		public void GetFiles (string path, OnGetFiles callback)
		{
			TNManager.Queue(delegate ()
			{
				string[] files = Tools.GetFiles(path, true);
				if (files != null) for (int i = 0; i < files.Length; ++i) files[i] = Path.GetFileName(files[i]);
				if (callback != null) callback(path, files);
			});
		}
	}

	/// <summary>
	/// The game server's settings.
	/// </summary>

	static public class GameServer
	{
		/// <summary>
		/// Game id used by the lobby (there is none here).
		/// </summary>

		static public ushort gameID = 1;
	}

	/// <summary>
	/// Run-time code support: the game raises this flag while it loads mod assemblies.
	/// </summary>

	static public class RuntimeCode
	{
		static public bool isExecuting = false;
	}
}
