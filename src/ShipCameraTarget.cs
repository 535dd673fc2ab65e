/*
 * Each enabled instance joins a static list and resolves its parent GameShip, disabling itself if
 * none is found. Every frame, while that ship is the local player's active ship, it points the
 * follow camera at this transform and publishes itself and the ship as current and target, which
 * ShipCamera reads.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Adding this script to the target ship will allow the camera to track it automatically.
/// </summary>

public class ShipCameraTarget : MonoBehaviour
{
	[System.NonSerialized] public GameShip ship;
	[System.NonSerialized] Transform mTrans;

	static public GameShip target;
	static public List<ShipCameraTarget> list = new List<ShipCameraTarget>();
	static public ShipCameraTarget current;

	void Awake () { mTrans = transform; }

	static public ShipCameraTarget Find (GameShip unit)
	{
		// Linear scan that returns the first instance whose ship matches, or null.
		for (int i = 0; i < list.size; ++i)
		{
			ShipCameraTarget ct = list[i];
			if (ct.ship == unit) return ct;
		}
		return null;
	}

	void OnEnable ()
	{
		list.Add(this);
		ship = NGUITools.FindInParents<GameShip>(gameObject);

		if (ship == null)
		{
			Debug.LogError("Expected to find a ship to work with", this);
			enabled = false;
		}
	}

	void Update ()
	{
		if (ship == MyPlayer.ship && ship.isActive)
		{
			FollowCameraTarget.Set(mTrans);
			current = this;
			target = ship;
		}
		else if (current == this)
		{
			// Only current is cleared here; target keeps the last ship that matched.
			current = null;
		}
	}

	void OnDisable ()
	{
		list.Remove(this);
		if (current == this) current = null;
	}
}
