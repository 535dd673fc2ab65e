using UnityEngine;
using TNet;

/// <summary>
/// The world map shared by everyone on the server: the generated WorldData, whether it is locked
/// (play has started, so it can no longer be regenerated or edited), and the zone the player is in.
/// Everything is reached statically; the component, placed in the world channel's scene, keeps the
/// network side: the host sends the map as a saved call of the world channel, so players joining
/// later, and the server's save file, get it.
/// </summary>

public class GameWorld : TNBehaviour
{
	public delegate void OnMapChanged ();

	/// <summary>
	/// Notification of a change of the world map.
	/// </summary>

	static public OnMapChanged onMapChanged;

	static GameWorld mInst;
	static WorldData mMap;
	static bool mLocked = false;
	static bool mChanged = false;

	/// <summary>
	/// The current world map, or null if none has been generated or received yet.
	/// </summary>

	static public WorldData worldMap { get { return mMap; } }

	/// <summary>
	/// All the zones of the world map, or null.
	/// </summary>

	static public ZoneData[] zones { get { return (mMap != null) ? mMap.zones : null; } }

	/// <summary>
	/// Seed the world map was generated from.
	/// </summary>

	static public int seed { get { return (mMap != null) ? mMap.seed : 0; } }

	/// <summary>
	/// Width (and height) of the world map in zones.
	/// </summary>

	static public int mapSize { get { return (mMap != null) ? mMap.size : 9; } }

	/// <summary>
	/// Zone of the world map the player is currently in, or null in the lobby and in instances.
	/// </summary>

	static public ZoneData region { get { return (TNManager.channelID < 10000) ? GetZone(TNManager.channelID, false) : null; } }

	/// <summary>
	/// Climate of the current region; instances have the temperate one.
	/// </summary>

	static public ZoneData.Climate regionalClimate
	{
		get
		{
			ZoneData zone = region;
			return (zone != null) ? zone.climate : ZoneData.Climate.Mediterranean;
		}
	}

	/// <summary>
	/// A locked world can no longer be regenerated or edited. Locking it is shared with everyone.
	/// </summary>

	static public bool isLocked
	{
		get
		{
			return mLocked;
		}
		set
		{
			if (mLocked != value)
			{
				mLocked = value;
				UnityTools.Broadcast("OnLockWorld");
				Sync();
			}
		}
	}

	/// <summary>
	/// Zone with the specified ID, or null.
	/// </summary>

	static public ZoneData GetZone (int id, bool createIfMissing = false)
	{
		if (mMap == null || mMap.zones == null) return null;
		return mMap.GetZone(id, createIfMissing);
	}

	/// <summary>
	/// Zone at the specified map coordinates, or null outside the map.
	/// </summary>

	static public ZoneData GetZone (int x, int y)
	{
		if (mMap == null || mMap.zones == null) return null;
		return mMap.GetZone(x, y);
	}

	/// <summary>
	/// Generate a new world map of size x size zones from the specified seed and share it.
	/// </summary>

	static public bool Generate (int seed, int size)
	{
		if (GameConfig.data == null) GameConfig.Load();

		WorldData previous = mMap;
		mMap = new WorldData();
		// About half of the cells get explored by the factions; one far cell in five is blocked
		mMap.Generate(seed, size, size * size / 2, 5);

		if (mMap.zones == null)
		{
			mMap = previous;
			return false;
		}
		Sync();
		return true;
	}

	/// <summary>
	/// Send the world map and its lock to everyone, saved with the world channel.
	/// </summary>

	static public void Sync ()
	{
		if (mInst != null && mMap != null) mInst.tno.Send("OnSetWorld", Target.OthersSaved, mMap.ToArray(), mLocked);
		mChanged = true;
		if (mInst == null) Notify();
	}

	[RFC] void OnSetWorld (byte[] data, bool locked)
	{
		mMap = WorldData.FromArray(data);

		if (mLocked != locked)
		{
			mLocked = locked;
			UnityTools.Broadcast("OnLockWorld");
		}
		mChanged = true;
	}

	/// <summary>
	/// Update the current region on the world map from its channel data (see
	/// ZoneData.UpdateChannelInfo).
	/// </summary>

	static public void RefreshZoneInfo (string data, bool isLeavingZone)
	{
		ZoneData zone = region;
		if (zone == null) return;

		zone.SetFromChannelInfo(data);
		zone.playerCount = Mathf.Max(0, isLeavingZone ? GamePlayer.list.size - 1 : GamePlayer.list.size);
		Notify();
	}

	static void Notify () { mChanged = false; if (onMapChanged != null) onMapChanged(); }

	/// <summary>
	/// The world channel has just been joined (this component lives in its scene): the world is
	/// the one its saved call brings back, or none yet.
	/// </summary>

	void Awake ()
	{
		mInst = this;
		mMap = null;
		mLocked = false;
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Map changes are announced on the next frame, after whoever made them has finished.
	/// </summary>

	void Update () { if (mChanged) Notify(); }
}
