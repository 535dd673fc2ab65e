using UnityEngine;
using TNet;
using CodeStage.AntiCheat.Detectors;
using System;
using System.Reflection;
using System.IO;

/// <summary>
/// Main script placed on persistent game objects. Should be also on the GUI object.
/// </summary>

[AddComponentMenu("Game/Manager")]
public class GlobalManager : MonoBehaviour
{
	/// <summary>
	/// Global instance should be accessed like a global variable.
	/// </summary>

	static public GlobalManager instance;

	/// <summary>
	/// Every mod found under the Mods folder, in discovery order; cleared if mods are not allowed.
	/// </summary>
	static internal TNet.List<GlobalManager.Mod> availableMods = new TNet.List<GlobalManager.Mod>();
	/// <summary>
	/// Filled once by LoadMods in reverse discovery order, so later-found mods come first.
	/// </summary>
	static internal TNet.List<GlobalManager.Mod> enabledMods = new TNet.List<GlobalManager.Mod>();
	/// <summary>
	/// Holds one entry per mod with at least one loaded assembly.
	/// </summary>
	static internal TNet.List<GlobalManager.Mod> assemblyMods = new TNet.List<GlobalManager.Mod>();

	public Texture2D cursorTexture;

	[System.NonSerialized] bool mModsLocked = false;
	[System.NonSerialized] public bool isDownloadingFiles = false;

	/// <summary>
	/// The name of the file used for single-player and for the dedicated server.
	/// </summary>

	static public string serverFileName { get { return PlayerPrefs.GetString("World", "World"); } }

	/// <summary>
	/// Full path to the file where the single-player game is saved.
	/// </summary>

	static public string serverFilePath { get { return Tools.GetDocumentsPath("Worlds/" + serverFileName + ".dat"); } }

	/// <summary>
	/// Mod assemblies are searched before the game, so a mod type with the same name shadows the
	/// built-in one.
	/// </summary>
	static public System.Type GetType (string typeName)
	{
		// Try to resolve the type from the dynamically loaded mods first
		for (int i = 0; i < assemblyMods.size; ++i)
		{
			Mod mod = assemblyMods[i];
			System.Type type = mod.GetType(typeName);
			if (type != null && type != System.Type.Missing) return type;
		}
		return UnityTools.GetTypeEx(typeName);
	}

	/// <summary>
	/// Whether the list of loaded assembly mods matches the specified list.
	/// </summary>

	static internal bool MatchAssemblyMods (List<Mod> expected, bool exactVersionMatch = false)
	{
		// The same list reference counts as a match without comparing contents.
		if (assemblyMods == expected) return true;

		// A null expected list is treated as empty, so it matches only when no assemblies are
		// loaded.
		int expSize = (expected != null) ? expected.size : 0;
		if (assemblyMods.size != expSize) return false;

		for (int i = 0; i < expSize; ++i)
		{
			Mod mod = expected[i];
			Mod local = GetAssemblyMod(mod.name);

			if (local == null) return false;
			if (!local.hasAssemblies) return false;

			// A newer local version is accepted unless an exact match is required: expected 3 with
			// local 4 passes, local 2 fails.
			if (mod.version != local.version)
			{
				if (exactVersionMatch || local.version < mod.version) return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Subset check: extra local mods are allowed, and a null expected list always passes.
	/// </summary>
	static internal bool HasAssemblyMods (List<Mod> expected, bool exactVersionMatch = false)
	{
		if (assemblyMods == expected || expected == null) return true;

		for (int i = 0; i < expected.size; ++i)
		{
			Mod mod = expected[i];
			Mod local = GetAssemblyMod(mod.name);

			if (local == null) return false;
			if (!local.hasAssemblies) return false;

			if (mod.version != local.version)
			{
				if (exactVersionMatch || local.version < mod.version) return false;
			}
		}
		return true;
	}

	/// <summary>
	/// First mod with that name, or null when none is loaded.
	/// </summary>
	static Mod GetAssemblyMod (string name)
	{
		for (int i = 0; i < assemblyMods.size; ++i)
		{
			Mod mod = assemblyMods[i];
			if (mod.name == name) return mod;
		}
		return null;
	}

	/// <summary>
	/// Returns the first folder after "&lt;applicationDirectory&gt;/Mods/", e.g.
	/// ".../Windward/Mods/Sails/x.dll" gives "Sails"; null when the path has no such segment.
	/// </summary>
	static string GetModName (string path)
	{
		path = path.Replace("\\", "/");
		string filter = Tools.applicationDirectory + "/Mods/";
		int index = path.IndexOf(filter);
		if (index == -1) return null;
		path = path.Substring(index + filter.Length);
		index = path.IndexOf('/');
		if (index == -1) return path;
		return path.Substring(0, index);
	}

	/// <summary>
	/// Initialization.
	/// </summary>

	void Awake ()
	{
		// Only the first manager survives; later copies destroy their own game object.
		if (instance == null)
		{
			instance = this;

			// TNet resolves type names and binary resources through these hooks, which lets it
			// create types from mod assemblies.
			UnityTools.GetType = GetType;
			UnityTools.LoadBinary = delegate(string s) { return ResourceLoader.LoadBytes(s, true, false, true); };

			// Order of lookup: loose .txt, then .csv, then the built-in resource.
			Localization.loadFunction = delegate(string s)
			{
				byte[] bytes = Tools.ReadFile(s + ".txt");
				if (bytes != null) return bytes;
				bytes = Tools.ReadFile(s + ".csv");
				if (bytes != null) return bytes;
				TextAsset ta = Resources.Load<TextAsset>(s);
				return (ta != null) ? ta.bytes : null;
			};

			// This object is persistent
			DontDestroyOnLoad(gameObject);

			// Check to see if we're running in the installation directory first
			bool inAppFolder = false;
			string[] args = System.Environment.GetCommandLineArgs();
			
			if (args != null)
			{
				for (int i = 0; i < args.Length; ++i)
				{
					string s = args[i];
					if (s == "-localPath")
					{
						inAppFolder = true;
						break;
					}
				}
			}

			// This must run before FindMods, because GetModName builds its filter from
			// applicationDirectory.
			if (!inAppFolder) Tools.applicationDirectory = "Windward";

			// Advanced security measures
			ObscuredCheatingDetector.StartDetection(delegate() { Application.Quit(); });
			// Either detector quits the application outright when it fires.
			SpeedHackDetector.StartDetection(delegate() { Application.Quit(); });

			// Localization
			Localization.LoadCSV(ResourceLoader.LoadBytes("Localization", false, true, false), false);

			// Find all enabled mods
			FindMods();
		}
		else if (gameObject) Destroy(gameObject);
	}

	/// <summary>
	/// The manager must exist before its client event can be subscribed.
	/// </summary>
	void OnEnable ()
	{
		TNManager.Create();
		TNManager.client.onServerOption += OnServerOption;
	}

	void OnDisable ()
	{
		if (TNManager.client != null) TNManager.client.onServerOption -= OnServerOption;
	}

	void OnDestroy () { if (instance == this) instance = null; }
	/// <summary>
	/// The cursor starts hidden and locked.
	/// </summary>
	void Start () { GameServer.gameID = 2; Screen.showCursor = false; Screen.lockCursor = true; }

	/// <summary>
	/// Find all assemblies in the specified directory.
	/// </summary>

	static string[] FindDLLs (string path)
	{
		// Returns null rather than an empty array when no mod DLLs remain.
		string[] files = Tools.FindFiles(path, "*.dll");
		if (files == null || files.Length == 0) return null;
		List<string> list = new List<string>();

		for (int i = 0; i < files.Length; ++i)
		{
			string fileName = files[i];

			// Build directories should always be ignored
			if (fileName.Replace('\\', '/').Contains("/obj/")) continue;
			if (fileName.Replace('\\', '/').Contains("/Debug/")) continue;

			// We don't want to reload system assemblies
			if (fileName.EndsWith("Assembly-CSharp.dll")) continue;
			if (fileName.EndsWith("Assembly-CSharp-firstpass.dll")) continue;
			if (fileName.EndsWith("Assembly-UnityScript-firstpass.dll")) continue;
			if (fileName.EndsWith("Boo.Lang.dll")) continue;
			if (fileName.EndsWith("Mono.Security.dll")) continue;
			if (fileName.EndsWith("SteamworksManaged.dll")) continue;
			if (fileName.EndsWith("UnityEngine.dll")) continue;
			if (fileName.EndsWith("UnityScript.Lang.dll")) continue;

			// Everything else should be valid and mod related
			list.Add(fileName);
		}
		return (list.size == 0) ? null : list.ToArray();
	}

	/// <summary>
	/// Load all enabled mods.
	/// </summary>

	static internal void LoadEnabledMods ()
		{ if (instance != null) instance.LoadMods(); }

	/// <summary>
	/// Find all mods that exist in the original directory.
	/// </summary>

	void FindMods ()
	{
		// Each subfolder of Mods is one mod. The title falls back to the folder name, and the
		// version comes from the root value of info.txt, or 0 without that file.
		if (!GameConfig.canUseMods) return;

		string path = Tools.GetDocumentsPath("Mods");

		if (!Directory.Exists(path)) return;
		string[] directories = Directory.GetDirectories(path);

		for (int i = 0; i < directories.Length; ++i)
		{
			DataNode config = DataNode.Read(directories[i] + "/info.txt");

			if (config != null)
			{
				string title = config.GetChild<string>("title", GetModName(directories[i]));
				AddMod(title, directories[i], config.Get<int>());
			}
			else AddMod(GetModName(directories[i]), directories[i], 0);
		}
	}

	/// <summary>
	/// Add the mod with the specified information.
	/// </summary>

	static internal Mod AddMod (string name, string path, int version = 0)
	{
		Mod mod = new Mod();
		mod.name = name;
		mod.path = path;
		// Config.txt is the base; every *.config file is merged on top. Without Config.txt, the
		// first readable .config becomes the base.
		mod.config = DataNode.Read(Tools.FindFile(path, "Config.txt"));
		mod.localization = Tools.FindFile(path, "Localization.csv");

		// Find all filtered config files
		string[] cfgs = Tools.FindFiles(path, "*.config");

		if (cfgs != null)
		{
			for (int i = 0; i < cfgs.Length; ++i)
			{
				DataNode any = DataNode.Read(cfgs[i]);

				if (any != null)
				{
					if (mod.config == null) mod.config = any;
					else mod.config.Merge(any, true);
				}
			}
		}

		// Localization.csv takes precedence over Localization.txt.
		if (string.IsNullOrEmpty(mod.localization))
			mod.localization = Tools.FindFile(path, "Localization.txt");

		mod.assemblyPaths = FindDLLs(path);
		mod.version = version;

		// The first line of Version.txt overrides the version. If that line is not a number,
		// TryParse leaves it at 0.
		string versionFile = Tools.FindFile(path, "Version.txt");

		if (!string.IsNullOrEmpty(versionFile))
		{
			byte[] bytes = Tools.ReadFile(versionFile);
			System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);
			System.IO.StreamReader reader = new System.IO.StreamReader(stream);
			int.TryParse(reader.ReadLine(), out mod.version);
			reader.Close();
		}
		availableMods.Add(mod);
		return mod;
	}

	/// <summary>
	/// Add the mods subscribed to on the Steam Workshop that are not listed yet.
	/// </summary>

	public void ImportMods ()
	{
		// Mods are loaded only once, so later additions would never take effect.
		if (!GameConfig.canUseMods || mModsLocked) return;
		ulong[] items = Steam.GetSubscribedItems();
		if (items == null) return;

		foreach (ulong id in items)
		{
			string folder = Steam.GetItemPath(id);
			if (string.IsNullOrEmpty(folder)) continue;

			bool listed = false;
			for (int i = 0; i < availableMods.size && !listed; ++i) listed = (availableMods[i].path == folder);
			if (listed) continue;

			// As with the Workshop downloads, folders without a readable info.txt are skipped.
			DataNode node = DataNode.Read(folder + "/info.txt");
			if (node != null) AddMod(node.GetChild<string>("title", id.ToString()), folder, node.Get<int>());
		}
	}

	/// <summary>
	/// Load all enabled mods.
	/// </summary>

	void LoadMods ()
	{
		// Runs at most once: every later StartServer or ConnectTo call returns here, even after
		// the early return below.
		if (mModsLocked) return;
		mModsLocked = true;

		if (!GameConfig.canUseMods)
		{
			availableMods.Clear();
			return;
		}

		// Back to front so that higher priority mods remain in the list
		for (int i = availableMods.size; i > 0; )
		{
			Mod mod = availableMods[--i];
			if (mod.isEnabled) enabledMods.Add(mod);
		}

		// The flag is raised only while mod assemblies are being loaded.
		RuntimeCode.isExecuting = true;

		// First load the assemblies
		for (int i = 0; i < enabledMods.size; ++i)
		{
			Mod mod = enabledMods[i];

			if (mod.assemblyPaths == null) continue;

			for (int b = 0; b < mod.assemblyPaths.Length; ++b)
			{
				try
				{
					Assembly asm = Assembly.LoadFrom(mod.assemblyPaths[b]);
					if (asm == null) continue;
					mod.assemblies.Add(asm);
					if (mod.assemblies.size == 1) assemblyMods.Add(mod);
				}
				catch (Exception ex)
				{
					// A failing DLL is logged and skipped, and the rest still load.
					Debug.LogError(ex.Message + "\n" + ex.StackTrace);
				}
			}
			// Paths are cleared once tried, so these files are never loaded again.
			mod.assemblyPaths = null;
		}

		RuntimeCode.isExecuting = false;

		// Next we need to create types and find custom mono behaviour scripts
		for (int i = 0; i < assemblyMods.size; ++i)
		{
			Mod mod = assemblyMods[i];

			for (int b = 0; b < mod.assemblies.size; ++b)
			{
				try
				{
					Assembly asm = mod.assemblies[b];
					// The component type is the mod name with spaces removed, e.g. "Better Sails"
					// becomes "BetterSails"; it is added to this persistent object.
					Type type = asm.GetType(mod.name.Replace(" ", string.Empty));

					if (type != null && type != System.Type.Missing)
						gameObject.AddComponent(type);
				}
				catch (Exception ex)
				{
					Debug.LogError(ex.Message + "\n" + ex.StackTrace);
				}
			}
		}

		// Finally the localization needs to be updated
		MergeModdedLocalization();
		GameConfig.Load();
	}

	/// <summary>
	/// Merge localization from the mods into the game.
	/// </summary>

	static void MergeModdedLocalization ()
	{
		// Mod translations are merged in enabledMods order, after the base CSV loaded in Awake.
		for (int i = 0; i < enabledMods.size; ++i)
		{
			Mod mod = enabledMods[i];

			if (!string.IsNullOrEmpty(mod.localization))
			{
				byte[] bytes = Tools.ReadFile(mod.localization);

				if (bytes != null)
					Localization.LoadCSV(bytes, true);
			}
		}
	}

	/// <summary>
	/// Save the game state. If even 1 player is playing then this acts as the server save file.
	/// </summary>

	static public void Save (bool encoded)
	{
		GamePlayer.Save(encoded);
		TNServerInstance.SaveTo(serverFilePath);
	}

	/// <summary>
	/// Start the server. If openPort is set to 'true' the server will also be accessible online.
	/// </summary>

	public bool StartServer (bool openPort = false)
	{
		// The admin key is prepared first so OnNetworkConnect can claim admin on our own server.
		GameTools.GetAdminKey();
		LoadEnabledMods();

		if (openPort)
		{
			// An open server listens on 5127 and we join it through loopback like any other
			// client.
			if (!TNServerInstance.Start(5127, 0, serverFilePath, openPort)) return false;
			TNManager.Connect("127.0.0.1:5127");
		}
		else
		{
			if (!TNServerInstance.Start(serverFilePath)) return false;
			TNManager.Connect();
		}
		return true;
	}

	/// <summary>
	/// Connect to a multiplayer server with the specified address.
	/// </summary>

	public void ConnectTo (string address)
	{
		if (GameConfig.canPlayOnline)
		{
			LoadEnabledMods();

			// An empty address means the local default server.
			if (string.IsNullOrEmpty(address)) address = "127.0.0.1:5127";

			string[] split = address.Split(':');
			int port = 5127;

			if (split.Length > 1)
			{
				if (int.TryParse(split[1], out port)) address = split[0];
			}
			TNManager.Connect(address, port);
		}
		else UnityTools.Broadcast("OnNetworkConnect", false, Localization.Get("Permissions"));
	}

	/// <summary>
	/// Connect to the specified server list entry.
	/// </summary>

	public void ConnectTo (ServerList.Entry ent)
	{
		if (GameConfig.canPlayOnline)
		{
			LoadEnabledMods();
			TNManager.Connect(ent.externalAddress, ent.internalAddress);
		}
		else UnityTools.Broadcast("OnNetworkConnect", false, Localization.Get("Permissions"));
	}

	/// <summary>
	/// Verify the connection status.
	/// </summary>

	bool ShouldRemainConnected ()
	{
		// Kicks the local player when the server's rules reject them. A missing server option
		// counts as allowed.
		if (!Steam.licenseCheckDone)
		{
			TNManager.Disconnect();
			return false;
		}

		if (Steam.isPrivate && !TNManager.GetServerOption<bool>("allowPrivate", true))
		{
			TNManager.Disconnect();
			return false;
		}

		if (Steam.isVACBanned && !TNManager.GetServerOption<bool>("allowVACBan", true))
		{
			TNManager.Disconnect();
			return false;
		}

		// Players with private profiles are exempt from the license rule.
		if (!Steam.license && !TNManager.GetServerOption<bool>("allowPirates", true) && !Steam.isPrivate)
		{
			TNManager.Disconnect();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Join the world channel as soon as we connect.
	/// </summary>

	void OnNetworkConnect (bool success, string msg)
	{
		if (success)
		{
			if (!ShouldRemainConnected()) return;

			// Admin is claimed only when this process hosts the server.
			if (TNServerInstance.isActive)
				TNManager.SetAdmin(GameTools.adminKey);

			if (Steam.isActive)
				TNManager.SetAlias(Steam.username);

			string steamAlias = Steam.steamID;
			string deviceAlias = SystemInfo.deviceUniqueIdentifier;

			TNManager.SetAlias(steamAlias);

			// The device alias is added only when it differs, so no duplicate alias is sent.
			if (steamAlias != deviceAlias)
				TNManager.SetAlias(deviceAlias);

			GameZone.desiredRegionType = GameZone.RegionType.World;
			// Every connection first joins world channel 10000.
			TNManager.JoinChannel(10000, "2. WorldGen", true, 65535, "1508310");
		}
	}

	/// <summary>
	/// If joining a channel fails, show the error and either disconnect or fall back to the world channel.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string msg)
	{
		if (!success)
		{
			UIStatusBar.Show(msg);
			if (UILoadingScreen.isVisible) UILoadingScreen.Show(msg, 0f);
			// A failure on the world channel itself disconnects; any other failure falls back to
			// it, which avoids a join loop.
			if (TNManager.channelID == 10000)
			{
				TNManager.Disconnect();
			}
			else TNManager.JoinChannel(10000, "2. WorldGen", true, 65535, "1508310");
		}
	}

	/// <summary>
	/// Load the main menu upon disconnect.
	/// </summary>

	void OnNetworkDisconnect ()
	{
		if (mReturnToMenu) Application.LoadLevel(0);
	}

	private bool mReturnToMenu = true;
	[System.NonSerialized] string mLastMOTD = string.Empty;

	static public string messageOfTheDay
	{
		get { return TNManager.GetServerOption<string>("motd"); }
		set { TNManager.SetServerOption("motd", value); }
	}

	/// <summary>
	/// Watch for special channel options.
	/// </summary>

	void OnServerOption (DataNode node)
	{
		if (node.name == "motd")
		{
			string motd = node.Get<string>();

			// The same message is not shown twice.
			if (mLastMOTD != motd)
			{
				mLastMOTD = motd;
				if (!string.IsNullOrEmpty(motd)) StartCoroutine("ShowMotdDelayed", motd);
			}
		}
		else if (node.name == "Uploads")
		{
			// The flag stays set until CheckUploads finishes issuing its requests.
			isDownloadingFiles = true;
			StartCoroutine("CheckUploads", node);
		}
		else if (node.name == "Localization")
		{
			// Entries are grouped by dialog name, and each child is a key-value pair.
			for (int i = 0; i < node.children.size; ++i)
			{
				DataNode dialog = node.children[i];

				for (int b = 0; b < dialog.children.size; ++b)
				{
					DataNode child = dialog.children[b];
					Localization.Set(dialog.name, child.name, child.Get<string>());
				}
			}
		}
		else if (TNManager.isAdmin && TNManager.channelID != 10000)
		{
			UIGameChat.Show();
			UIGameChat.AddCurrent("Updated " + node.name, Color.yellow);
		}
		// Rules are rechecked after every option change, so tightening them removes players who
		// are already connected.
		ShouldRemainConnected();
	}

	/// <summary>
	/// Check all uploads to make sure they are downloaded and are of the right date.
	/// </summary>

	System.Collections.IEnumerator CheckUploads (DataNode node)
	{
		while (TNManager.isJoiningChannel) yield return null;

		if (TNManager.isConnected)
		{
			for (int i = 0; i < node.children.size; ++i)
			{
				DataNode child = node.children[i];
				byte[] bytes = TNManager.ReadCache(child.name);
				string expectedMD5 = child.Get<string>();

				// A file is downloaded when it is missing from the cache or its MD5 differs from
				// the server's.
				if (bytes == null || UnityTools.GetMD5Hash(bytes) != expectedMD5)
				{
					TNManager.LoadFile(child.name, delegate(string filename, byte[] data)
					{
						if (TNManager.isAdmin)
						{
							UIGameChat.Show();
							UIGameChat.AddCurrent("Received " + filename + ": (" +
								(data != null ? data.Length.ToString("N0") : "0") + " bytes)", Color.yellow);
						}

						if (data != null)
						{
							TNManager.WriteCache(filename, data, true);

							if (filename.EndsWith(".png"))
							{
								if (filename.StartsWith("Symbols/"))
								{
									// The folder prefix and the 4-character ".png" are stripped:
									// "Symbols/Anchor.png" becomes "Anchor".
									filename = filename.Substring("Symbols/".Length);
									filename = filename.Substring(0, filename.Length - 4);
									ShipCloth.RefreshSymbol(filename);
								}
								else if (filename.StartsWith("Pennants/"))
								{
									filename = filename.Substring("Pennants/".Length);
									filename = filename.Substring(0, filename.Length - 4);
									ShipPennant.RefreshTexture(filename);
								}
							}
						}
						else Debug.LogWarning("Server file not found: " + filename);
					});
				}
			}
		}
		isDownloadingFiles = false;
		UIStatusBar.Hide(false);
	}

	/// <summary>
	/// Display the message of the day once a channel other than the world channel has been joined.
	/// </summary>

	System.Collections.IEnumerator ShowMotdDelayed (string motd)
	{
		while (TNManager.isJoiningChannel || TNManager.channelID == 10000) yield return null;

		if (!string.IsNullOrEmpty(motd))
		{
			UIGameChat.Show();
			UIGameChat.AddCurrent(motd, Color.yellow);
		}
	}

	/// <summary>
	/// Will describe a single mod: its location, id and whether it's enabled or not.
	/// </summary>

	internal class Mod : IDataNodeSerializable, IBinarySerializable
	{
		public string name;
		public int version = 0;
		[System.NonSerialized] public bool isEnabled = false;
		[System.NonSerialized] public string path;
		[System.NonSerialized] public DataNode config;
		[System.NonSerialized] public string localization;
		[System.NonSerialized] public string[] assemblyPaths;
		[System.NonSerialized] public List<Assembly> assemblies = new List<Assembly>();

		public bool hasAssemblies { get { return assemblies.size > 0; } }

		public System.Type GetType (string typeName)
		{
			// Disabled mods never resolve types.
			if (isEnabled)
			{
				for (int i = 0; i < assemblies.size; ++i)
				{
					System.Type type = assemblies[i].GetType(typeName);
					if (type != null && type != System.Type.Missing) return type;
				}
			}
			return null;
		}

		/// <summary>
		/// The write order must match Deserialize: name, then version.
		/// </summary>
		public void Serialize (System.IO.BinaryWriter writer)
		{
			writer.Write(name);
			writer.Write(version);
		}

		public void Deserialize (System.IO.BinaryReader reader)
		{
			name = reader.ReadString();
			version = reader.ReadInt32();
		}

		public void Serialize (DataNode node)
		{
			node.AddChild("name", name);
			node.AddChild("version", version);
		}

		public void Deserialize (DataNode node)
		{
			name = node.GetChild<string>("name");
			version = node.GetChild<int>("version", 0);
		}
	}
}
