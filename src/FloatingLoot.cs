using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Crate bobbing on the water, holding an item or some resources for the local player: sailing
/// the player's ship next to it picks it up. Loot is local to each player and sinks after a
/// few minutes.
/// </summary>

public class FloatingLoot : MonoBehaviour
{
	/// <summary>
	/// How close the ship has to come to pick the loot up (PickupItems.range with a grappling hook).
	/// </summary>

	public float pickupRange = 2.5f;

	/// <summary>
	/// Seconds before the loot sinks.
	/// </summary>

	public float lifetime = 180f;

	/// <summary>
	/// Item held by the crate, if any.
	/// </summary>

	[System.NonSerialized] public PlayerItem item;

	/// <summary>
	/// Resources held by the crate, if any.
	/// </summary>

	[System.NonSerialized] public NamedInt[] resources;

	static TNet.List<FloatingLoot> mList = new TNet.List<FloatingLoot>();

	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] float mEnd = 0f;
	[System.NonSerialized] float mPhase = 0f;
	[System.NonSerialized] bool mTaken = false;
	[System.NonSerialized] float mNextTry = 0f;

	/// <summary>
	/// Number of loot crates currently floating.
	/// </summary>

	static public int count { get { return mList.size; } }

	/// <summary>
	/// Put a crate holding the item on the water at the position.
	/// </summary>

	static public FloatingLoot Create (Vector3 pos, PlayerItem item)
	{
		if (item == null) return null;
		FloatingLoot loot = Create(pos);
		loot.item = item;
		return loot;
	}

	/// <summary>
	/// Put a crate holding the resources on the water at the position.
	/// </summary>

	static public FloatingLoot Create (Vector3 pos, NamedInt[] resources)
	{
		if (resources == null || resources.Length == 0) return null;
		FloatingLoot loot = Create(pos);
		loot.resources = resources;
		return loot;
	}

	static FloatingLoot Create (Vector3 pos)
	{
		pos.y = 0f;
		GameObject go = DynamicRoot.Create("Prefabs/Floating Loot", pos, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
		if (go == null) go = DynamicRoot.CreateEmpty("Floating Loot");
		go.transform.position = pos;
		return go.AddMissingComponent<FloatingLoot>();
	}

	void Awake ()
	{
		mTrans = transform;
		mPhase = Random.value * 6f;
	}

	void OnEnable ()
	{
		mList.Add(this);
		mTaken = false;
		mEnd = Time.time + lifetime;
	}

	void OnDisable () { mList.Remove(this); }

	void Update ()
	{
		if (mTaken) return;
		Vector3 pos = mTrans.position;

		// Sink once the time is up
		if (Time.time > mEnd)
		{
			pos.y -= Time.deltaTime * 0.5f;
			mTrans.position = pos;
			if (pos.y < -1f) Remove();
			return;
		}

		// Bob on the waves
		pos.y = 0.05f * Mathf.Sin(Time.time * 2f + mPhase);
		mTrans.position = pos;

		GameShip ship = MyPlayer.myShip;
		if (ship == null || !ship.isActive || mNextTry > Time.time) return;
		if (GameTools.GetFlatDistance(pos, ship.position) > (ship.HasBuff<PickupItems>() ? PickupItems.range : pickupRange)) return;

		if (item != null)
		{
			// Without room for it, the crate stays where it is for a while
			if (!MyPlayer.AddItem(item, true, false, true))
			{
				mNextTry = Time.time + 5f;
				return;
			}
		}
		else if (resources != null)
		{
			MyPlayer.AddResources(resources);
		}

		if (GameAudio.instance != null) NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
		Remove();
	}

	void Remove ()
	{
		mTaken = true;
		item = null;
		resources = null;
		DynamicRoot.Destroy(gameObject);
	}
}
