using UnityEngine;

/// <summary>
/// Observer (spectator) mode: while the player is an observer without a ship of their own, the
/// camera follows the chosen ship, the chosen player's ship, or else a random ship that changes
/// every half minute or when it sinks. It lives on its own object that survives level changes,
/// created the first time a ship or player is chosen if the scene doesn't hold one.
/// </summary>

public class GameObserver : MonoBehaviour
{
	static GameObserver mInst;
	static GameShip mShip;
	static GamePlayer mPlayer;
	static ShipCameraTarget mTarget;

	[System.NonSerialized] GameShip mRandom;
	[System.NonSerialized] float mNextRandom = 0f;

	/// <summary>
	/// Ship chosen to be observed (null for a player's ship or a random one).
	/// </summary>

	static public GameShip ship { get { return mShip; } set { mShip = value; Ensure(); } }

	/// <summary>
	/// Player whose ship is observed (null for a chosen ship or a random one).
	/// </summary>

	static public GamePlayer player { get { return mPlayer; } set { mPlayer = value; Ensure(); } }

	/// <summary>
	/// Camera target of the ship being observed right now.
	/// </summary>

	static public ShipCameraTarget target { get { return mTarget; } }

	static void Ensure ()
	{
		if (mInst == null) new GameObject("Game Observer").AddComponent<GameObserver>();
	}

	void Awake ()
	{
		// One is enough: a scene's own observer gives way to the one kept from before
		if (mInst != null && mInst != this)
		{
			Destroy(gameObject);
			return;
		}
		mInst = this;
		DontDestroyOnLoad(gameObject);
	}
	void OnDestroy () { if (mInst == this) mInst = null; }

	void Update ()
	{
		if (!MyPlayer.isObserver || MyPlayer.myShip != null)
		{
			mTarget = null;
			return;
		}

		GameShip observed = null;

		if (mPlayer != null) observed = mPlayer.ship;
		else if (mShip != null && mShip.isActive) observed = mShip;

		if (observed == null)
		{
			if (mRandom == null || !mRandom.isActive || mNextRandom < Time.time) PickRandom();
			observed = mRandom;
		}

		mTarget = (observed != null) ? ShipCameraTarget.Find(observed) : null;

		if (mTarget != null)
		{
			ShipCameraTarget.target = observed;
			Drararix.FollowCameraTarget.Set(mTarget.transform);
		}
	}

	/// <summary>
	/// Pick a random active ship, preferring ships sailed by players.
	/// </summary>

	void PickRandom ()
	{
		mNextRandom = Time.time + 30f;
		mRandom = null;
		TNet.List<GameShip> players = new TNet.List<GameShip>();
		TNet.List<GameShip> others = new TNet.List<GameShip>();

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			if (!s || !s.isActive) continue;
			if (s.player != null) players.Add(s);
			else others.Add(s);
		}

		TNet.List<GameShip> pool = (players.size > 0) ? players : others;
		if (pool.size > 0) mRandom = pool[Random.Range(0, pool.size)];
	}
}
