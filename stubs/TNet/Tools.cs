// Stand-in for TNet's Tools (library absent): files under the game's documents folder and this machine's addresses.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// File helpers: relative paths are taken under the documents folder (Engine.documentsPath/applicationDirectory).
	/// </summary>

	static public class Tools
	{
		static IPAddress mLocal;

		/// <summary>
		/// Folder inside the documents folder that the game's files live in ("" = the documents folder itself).
		/// </summary>

		static public string applicationDirectory = "";

		/// <summary>
		/// The documents folder of the game.
		/// </summary>

		static public string GetDocumentsPath () { return GetDocumentsPath(""); }

		/// <summary>
		/// Full path of the relative path inside the documents folder.
		/// </summary>

		static public string GetDocumentsPath (string path)
		{
			return Path.Combine(Engine.documentsPath, applicationDirectory ?? "", path ?? "");
		}

		/// <summary>
		/// This machine's address (no outside service is asked, so it is also the external address).
		/// </summary>

		static public IPAddress localAddress
		{
			get
			{
				if (mLocal == null)
				{
					mLocal = IPAddress.Loopback;

					try
					{
						foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
						{
							if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip)) { mLocal = ip; break; }
						}
					}
					catch (Exception) { }
				}
				return mLocal;
			}
		}

		/// <summary>
		/// No lobby or outside service to ask: the local address.
		/// </summary>

		static public IPAddress externalAddress { get { return localAddress; } }

		/// <summary>
		/// Whether the host name or address names this machine.
		/// </summary>

		static public bool IsLocalAddress (string address)
		{
			if (string.IsNullOrEmpty(address)) return false;
			if (address == "localhost" || string.Equals(address, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)) return true;
			if (string.Equals(address, Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true;
			IPAddress ip;
			if (!IPAddress.TryParse(address, out ip)) return false;
			return IPAddress.IsLoopback(ip) || ip.Equals(localAddress) || ip.Equals(IPAddress.Any);
		}

		/// <summary>
		/// Full path of an existing file: a rooted path itself; a relative one under the documents folder, else under
		/// the current folder; null if none.
		/// </summary>

		static public string FindFile (string path, bool allowConfigAccess = false)
		{
			if (string.IsNullOrEmpty(path)) return null;
			if (Path.IsPathRooted(path)) return File.Exists(path) ? path : null;
			string full = GetDocumentsPath(path);
			if (File.Exists(full)) return full;
			return File.Exists(path) ? Path.GetFullPath(path) : null;
		}

		/// <summary>
		/// First file named 'fileName' in the folder or its sub-folders (case-insensitive), or null.
		/// </summary>

		static public string FindFile (string directory, string fileName)
		{
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return null;
			string direct = Path.Combine(directory, fileName);
			if (File.Exists(direct)) return direct;
			string[] files = FindFiles(directory, fileName);
			return (files != null) ? files[0] : null;
		}

		/// <summary>
		/// Files matching the pattern ("*.dll") in the folder and its sub-folders; null if none.
		/// </summary>

		static public string[] FindFiles (string directory, string pattern)
		{
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return null;
			EnumerationOptions opt = new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive };
			string[] files = Directory.GetFiles(directory, pattern, opt);
			Array.Sort(files, StringComparer.Ordinal);
			return files.Length == 0 ? null : files;
		}

		/// <summary>
		/// Files directly in the folder (under the documents folder if 'inMyDocuments' is set); null if the folder is missing.
		/// </summary>

		static public string[] GetFiles (string directory, bool inMyDocuments = false)
		{
			if (inMyDocuments || (!Path.IsPathRooted(directory) && !Directory.Exists(directory))) directory = GetDocumentsPath(directory);
			if (!Directory.Exists(directory)) return null;
			string[] files = Directory.GetFiles(directory);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		/// <summary>
		/// Contents of the file (see FindFile), or null.
		/// </summary>

		static public byte[] ReadFile (string path, bool allowConfigAccess = false)
		{
			string found = FindFile(path, allowConfigAccess);
			if (found == null) return null;
			try { return File.ReadAllBytes(found); }
			catch (Exception) { return null; }
		}

		/// <summary>
		/// Write the file (relative paths under the documents folder), creating its folder. Null data deletes it.
		/// </summary>

		static public bool WriteFile (string path, byte[] data, bool inMyDocuments = false, bool allowConfigAccess = false)
		{
			if (string.IsNullOrEmpty(path)) return false;
			if (inMyDocuments || !Path.IsPathRooted(path)) path = GetDocumentsPath(path);

			if (data == null)
			{
				if (File.Exists(path)) File.Delete(path);
				return true;
			}

			try
			{
				string dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllBytes(path, data);
				return true;
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to write " + path + ": " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Delete the file (see FindFile). Returns whether one was deleted.
		/// </summary>

		static public bool DeleteFile (string path)
		{
			string found = FindFile(path, false);
			if (found == null) return false;
			try { File.Delete(found); return true; }
			catch (Exception) { return false; }
		}

		/// <summary>
		/// Fill the list with the non-empty lines of the file (see FindFile).
		/// </summary>

		static public void LoadList (string path, List<string> list)
		{
			byte[] bytes = ReadFile(path);
			if (bytes == null) return;
			string[] lines = System.Text.Encoding.UTF8.GetString(bytes).Split('\n');

			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i].Trim();
				if (line.Length > 0) list.Add(line);
			}
		}

		/// <summary>
		/// Save the list as one line per entry.
		/// </summary>

		static public void SaveList (string path, List<string> list)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < list.size; ++i) sb.Append(list[i]).Append('\n');
			WriteFile(path, System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
		}

		/// <summary>
		/// Append a time-stamped line to Log.txt in the documents folder.
		/// </summary>

		static public void LogFile (string text)
		{
			try
			{
				string path = GetDocumentsPath("Log.txt");
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + "\n");
			}
			catch (Exception) { }
		}
	}
}
