using UnityEngine;

/// <summary>
/// A town's dock: the berth in front of it is where ships dock and where new ships appear. It
/// grows with the town, digs the berth deep enough to sail into, and keeps track of the ships at
/// it: ships sailing up to the berth are at the dock (and may then dock at the town), and are let
/// go once they sail away.
/// </summary>

public class GameDock : MonoBehaviour
{
	/// <summary>
	/// Root of the dock's pieces, shown more of as the town grows.
	/// </summary>

	public Transform pieceRoot;

	/// <summary>
	/// Distance of the berth in front of the dock.
	/// </summary>

	public float berthDistance = 5f;

	/// <summary>
	/// Ships coming this close to the berth are at the dock.
	/// </summary>

	public float dockDistance = 6f;

	/// <summary>
	/// Ships farther than this from the berth are no longer at the dock.
	/// </summary>

	public float undockDistance = 8f;

	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] GameTown mTown;
	[System.NonSerialized] bool mActive = false;
	[System.NonSerialized] TNet.List<GameShip> mShips = new TNet.List<GameShip>();

	/// <summary>
	/// Where ships dock and appear.
	/// </summary>

	public Vector3 respawnPos
	{
		get
		{
			Transform t = (mTrans != null) ? mTrans : transform;
			Vector3 fwd = t.rotation * Vector3.forward;
			fwd.y = 0f;
			Vector3 pos = t.position + fwd.normalized * berthDistance;
			pos.y = 0f;
			return pos;
		}
	}

	/// <summary>
	/// Heading of ships appearing at the berth: out to sea.
	/// </summary>

	public float respawnAngle { get { return ((mTrans != null) ? mTrans : transform).rotation.eulerAngles.y; } }

	/// <summary>
	/// Number of ships at the dock.
	/// </summary>

	public int shipCount { get { return mShips.size; } }

	/// <summary>
	/// Whether no ship can appear at the berth: the dock isn't built yet, or a ship is in the way.
	/// </summary>

	public bool isBlocked
	{
		get
		{
			if (!mActive) return true;
			Vector3 berth = respawnPos;

			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];
				if (ship && ship.isActive && GameTools.GetFlatSqrDistance(berth, ship.position) < 9f) return true;
			}
			return false;
		}
	}

	void Awake ()
	{
		mTrans = transform;
		if (pieceRoot == null) pieceRoot = mTrans;
	}

	void Start () { mTown = GetComponentInParent<GameTown>(); }

	/// <summary>
	/// The dock is built and in use.
	/// </summary>

	public void Activate ()
	{
		mActive = true;
		pieceRoot.gameObject.SetActive(true);
	}

	/// <summary>
	/// Show as much of the dock as the town's size calls for (sizes 1 to 10).
	/// </summary>

	public void SetSize (int size)
	{
		if (pieceRoot == mTrans) return;
		int count = pieceRoot.childCount;
		int shown = Mathf.Clamp(Mathf.CeilToInt(count * Mathf.Clamp(size, 1, 10) / 10f), 1, count);

		for (int i = 0; i < count; ++i)
			pieceRoot.GetChild(i).gameObject.SetActive(i < shown);
	}

	/// <summary>
	/// Dig the berth so ships can sail into it. The caller flushes the terrain afterwards.
	/// </summary>

	public void ModifyTerrain ()
	{
		if (ZoneCreator.terrain == null) return;
		ZoneCreator.FlattenTerrain(respawnPos, 3f, 2f, -1.5f, false, false, false);
	}

	/// <summary>
	/// The ship is at the dock.
	/// </summary>

	public void AddShip (GameShip ship)
	{
		if (ship != null && !mShips.Contains(ship)) mShips.Add(ship);
	}

	/// <summary>
	/// Whether the unit is at the dock.
	/// </summary>

	public bool HasShip (GameUnit unit)
	{
		GameShip ship = unit as GameShip;
		return ship != null && mShips.Contains(ship);
	}

	/// <summary>
	/// Take in ships that sailed up to the berth and let go of those that sank or sailed away.
	/// </summary>

	void Update ()
	{
		if (!mActive) return;
		Vector3 berth = respawnPos;
		float max = undockDistance * undockDistance;

		for (int i = mShips.size; i > 0; )
		{
			GameShip ship = mShips[--i];

			if (!ship || !ship.isActive || GameTools.GetFlatSqrDistance(berth, ship.position) > max)
			{
				mShips.RemoveAt(i);
				if (ship && mTown != null && ship.dockedTown == mTown) ship.dockedTown = null;
			}
		}

		float min = dockDistance * dockDistance;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			if (ship && ship.isActive && !mShips.Contains(ship) && GameTools.GetFlatSqrDistance(berth, ship.position) < min)
				mShips.Add(ship);
		}
	}
}
