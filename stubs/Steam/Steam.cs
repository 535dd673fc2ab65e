// Stand-in for the game's Steam client wrapper (Steam absent): not running; the licence check completes and always refuses; stats and achievements kept in memory for the run; no cloud files, no workshop items.

using System.Collections.Generic;
using System.Net;
using UnityEngine;

/// <summary>
/// The game's access to the Steam client. Steam is not running here.
/// </summary>

static public class Steam
{
	static Dictionary<string, int> mInts = new Dictionary<string, int>();
	static Dictionary<string, float> mFloats = new Dictionary<string, float>();
	static HashSet<string> mAchievements = new HashSet<string>();

	/// <summary>
	/// Called when a workshop upload ends.
	/// </summary>

	public delegate void OnUpload (bool success, string error);

	/// <summary>
	/// Whether the Steam client is running: no.
	/// </summary>

	static public bool isActive { get { return false; } }

	/// <summary>
	/// The licence check has completed, and found no licence. Nothing changes either.
	/// </summary>

	static public bool licenseCheckDone { get { return true; } }
	static public bool license { get { return false; } }

	/// <summary>
	/// Account flags: not VAC-banned, not a private (offline) account.
	/// </summary>

	static public bool isVACBanned { get { return false; } }
	static public bool isPrivate { get { return false; } }

	/// <summary>
	/// A stable local player id, and the user's name.
	/// </summary>

	static public string steamID { get { return "76561190000000001"; } }
	static public string username { get { return System.Environment.UserName; } }

	/// <summary>
	/// The player's country code.
	/// </summary>

	static public string countryCode { get { return "US"; } }

	/// <summary>
	/// Server address Steam was started to join: none.
	/// </summary>

	static public string autoConnectString { get { return null; } }

	/// <summary>
	/// Workshop downloads: none running, so progress is complete.
	/// </summary>

	static public int currentDownloads { get { return 0; } }
	static public float downloadProgress { get { return 1f; } }

	/// <summary>
	/// An integer stat (the default if never set in this run).
	/// </summary>

	static public int GetInt (string name, int defVal)
	{
		int val;
		return mInts.TryGetValue(name, out val) ? val : defVal;
	}

	/// <summary>
	/// Set an integer stat for this run.
	/// </summary>

	static public void SetInt (string name, int val, bool store) { mInts[name] = val; }

	/// <summary>
	/// A float stat (the default if never set in this run).
	/// </summary>

	static public float GetFloat (string name, float defVal)
	{
		float val;
		return mFloats.TryGetValue(name, out val) ? val : defVal;
	}

	/// <summary>
	/// Set a float stat for this run.
	/// </summary>

	static public void SetFloat (string name, float val, bool store) { mFloats[name] = val; }

	/// <summary>
	/// Add one to an integer stat; returns the new count.
	/// </summary>

	static public int IncrementStat (string name, bool store = false)
	{
		int val = GetInt(name, 0) + 1;
		mInts[name] = val;
		return val;
	}

	/// <summary>
	/// Unlock an achievement (remembered for the run).
	/// </summary>

	static public void UnlockAchievement (string name, bool store = false) { mAchievements.Add(name); }

	/// <summary>
	/// Show progress towards an achievement (the overlay is absent).
	/// </summary>

	static public void ShowAchievementProgress (string name, int current, int max, bool store = false) { }

	/// <summary>
	/// Send stats and achievements to Steam (nowhere to send them).
	/// </summary>

	static public void SyncStatsAndAchievements () { }

	/// <summary>
	/// Cloud files: there are none, and nothing is saved.
	/// </summary>

	static public bool HasFile (string path) { return false; }
	static public byte[] ReadFile (string path) { return null; }
	static public bool SaveFile (string path, byte[] data) { return false; }
	static public void DeleteFile (string path) { }
	static public string[] GetFiles () { return new string[0]; }

	/// <summary>
	/// Workshop items: none subscribed.
	/// </summary>

	static public ulong[] GetSubscribedItems () { return new ulong[0]; }
	static public string GetItemPath (ulong id) { return null; }

	/// <summary>
	/// Upload to the workshop: fails, as Steam is not running.
	/// </summary>

	static public void UploadToWorkshop (string path, OnUpload callback)
	{
		if (callback != null) callback(false, "Steam is not running");
	}

	/// <summary>
	/// Open the address in the overlay: printed to the console instead.
	/// </summary>

	static public void OpenURL (string url) { Debug.Log(url); }

	/// <summary>
	/// Rich presence status shown to friends (no friends list here).
	/// </summary>

	static public void SetPublicStatus (string text, IPEndPoint address) { }

	/// <summary>
	/// A friend's display name by id: the id itself.
	/// </summary>

	static public string GetFriendName (string id) { return id; }
}
