// Stand-in for TNet's lobby client and server list (library absent): there is no lobby to ask, so the list stays empty.
using System.Net;
using TNet;

namespace TNet
{
	/// <summary>
	/// Servers known to the lobby.
	/// </summary>

	public class ServerList
	{
		/// <summary>
		/// One known server.
		/// </summary>

		public class Entry
		{
			public string name;
			public int playerCount;
			public IPEndPoint internalAddress;
			public IPEndPoint externalAddress;
		}

		/// <summary>
		/// Known servers (always empty here).
		/// </summary>

		public List<Entry> list = new List<Entry>();
	}
}

/// <summary>
/// Lobby client: with no lobby to ask, the known server list stays empty.
/// </summary>

static public class TNLobbyClient
{
	static public ServerList knownServers = new ServerList();
}
