using UnityEngine;
using System.IO;
using TNet;

/// <summary>
/// Loads game files so that mods and downloaded files can replace the built-in ones: the enabled
/// mods are searched first (highest priority first), then loose files in the game's documents
/// folder (where files uploaded to the server are kept), then the built-in resources.
/// </summary>

static public class ResourceLoader
{
	static string[] mExtensions = { "", ".txt", ".bytes", ".csv" };

	/// <summary>
	/// Load the bytes of the specified file, looking in the enabled mods, in loose files and in the
	/// built-in resources as requested. Returns null when it is nowhere to be found.
	/// </summary>

	static public byte[] LoadBytes (string path, bool checkMods, bool checkResources, bool checkFiles)
	{
		if (string.IsNullOrEmpty(path)) return null;

		if (checkMods)
		{
			for (int i = 0; i < GlobalManager.enabledMods.size; ++i)
			{
				byte[] bytes = ReadFile(Path.Combine(GlobalManager.enabledMods[i].path, path));
				if (bytes != null) return bytes;
			}
		}

		if (checkFiles)
		{
			byte[] bytes = ReadFile(Tools.GetDocumentsPath(path));
			if (bytes != null) return bytes;
		}

		if (checkResources)
		{
			TextAsset ta = Resources.Load<TextAsset>(path);
			if (ta != null) return ta.bytes;
		}
		return null;
	}

	/// <summary>
	/// Read the file at the specified path, trying the usual extensions when it has none.
	/// </summary>

	static byte[] ReadFile (string path)
	{
		for (int i = 0; i < mExtensions.Length; ++i)
		{
			string file = path + mExtensions[i];
			if (File.Exists(file)) return File.ReadAllBytes(file);
		}
		return null;
	}

	/// <summary>
	/// Load a PNG texture (path without the extension) from the mods, if requested, or from loose
	/// files; the built-in texture otherwise. A texture passed in is reloaded in place, so the
	/// materials already using it show the new image.
	/// </summary>

	static public Texture2D LoadTexture (string path, bool checkMods, TextureWrapMode wrapMode, Texture2D tex = null)
	{
		byte[] bytes = LoadBytes(path + ".png", checkMods, false, true);

		if (bytes != null)
		{
			if (tex == null) tex = new Texture2D(2, 2);
			tex.LoadImage(bytes);
		}
		else if (tex == null)
		{
			tex = Resources.Load<Texture2D>(path);
			if (tex == null) return null;
		}
		tex.wrapMode = wrapMode;
		return tex;
	}

	/// <summary>
	/// Upload the specified file (relative to the documents folder) to the server. Its MD5 goes into
	/// the server's "Uploads" option, which makes every client download the new version. Admin only.
	/// Returns the uploaded bytes, or null if the file was not found.
	/// </summary>

	static public byte[] Upload (string path)
	{
		byte[] bytes = LoadBytes(path, false, false, true);
		if (bytes == null) return null;

		TNManager.SaveFile(path, bytes);

		DataNode uploads = TNManager.GetServerOption("Uploads");
		uploads = (uploads != null) ? uploads.Clone() : new DataNode("Uploads");
		string md5 = UnityTools.GetMD5Hash(bytes);

		// The file's path is the entry's name as it is (its slashes are not a hierarchy)
		DataNode entry = null;
		for (int i = 0; i < uploads.children.size && entry == null; ++i)
			if (uploads.children[i].name == path) entry = uploads.children[i];

		if (entry != null) entry.value = md5;
		else uploads.AddChild(path, md5);
		TNManager.SetServerOption(uploads);

		// Other clients drop their outdated copy; the option change then brings them the new one
		if (GameConfig.instance != null) GameConfig.instance.tno.Send("OnUpdatedFile", Target.Others, path);
		return bytes;
	}
}
