using UnityEngine;
using TNet;

/// <summary>
/// Networked effect left in the world for a while (fog, fire, poison...). Its owner creates it for
/// everyone with Create; it can cling to the unit it was dropped on, and its owner removes it when
/// its time runs out. Every live effect is kept in 'list'.
/// </summary>

public abstract class Effect : TNBehaviour
{
	/// <summary>
	/// Every effect currently in the world.
	/// </summary>

	static public TNet.List<Effect> list = new TNet.List<Effect>();

	/// <summary>
	/// Unit that created the effect, if it is still around.
	/// </summary>

	[System.NonSerialized] public GameUnit source;

	/// <summary>
	/// Faction of the unit that created the effect.
	/// </summary>

	[System.NonSerialized] public int factionID;

	/// <summary>
	/// How strong the effect is; its meaning depends on the effect.
	/// </summary>

	[System.NonSerialized] public float strength = 1f;

	/// <summary>
	/// How long the effect lasts, in seconds.
	/// </summary>

	[System.NonSerialized] public float duration = 10f;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected float mStart = 0f;
	[System.NonSerialized] protected GameUnit mCling;

	/// <summary>
	/// Seconds left before the effect ends.
	/// </summary>

	protected float timeLeft { get { return Mathf.Max(0f, mStart + duration - Time.time); } }

	/// <summary>
	/// Create the effect for everyone at the position. With 'cling' set, it follows that unit around.
	/// </summary>

	static public void Create (string prefabPath, Vector3 pos, GameUnit source, float strength, float duration, GameUnit cling)
	{
		int fid = (source != null) ? source.factionID : 0;
		uint sid = (source != null) ? source.tno.uid : 0u;
		uint cid = (cling != null) ? cling.tno.uid : 0u;
		TNManager.CreateEx(30, false, prefabPath, pos, fid, sid, strength, duration, cid);
	}

	/// <summary>
	/// Creation of an effect on every player's side.
	/// </summary>

	[RCC(30)]
	static GameObject OnCreateEffect (GameObject prefab, Vector3 pos, int factionID, uint sourceID, float strength, float duration, uint clingID)
	{
		GameObject go = (GameObject)GameObject.Instantiate(prefab, pos, Quaternion.identity);
		go.SetActive(true);
		Effect e = go.GetComponent<Effect>();

		if (e != null)
		{
			e.factionID = factionID;
			e.source = (sourceID != 0u) ? GameUnit.Find(sourceID) : null;
			e.strength = strength;
			e.duration = duration;
			e.mCling = (clingID != 0u) ? GameUnit.Find(clingID) : null;
			e.mStart = Time.time;
			e.OnCreatePlayerEffect();
		}
		return go;
	}

	/// <summary>
	/// Refresh the parts of every effect that depend on the local player (what their ship can see
	/// through, for example): called when the player's ship or equipment changes.
	/// </summary>

	static public void CreatePlayerEffects ()
	{
		for (int i = 0; i < list.size; ++i)
		{
			Effect e = list[i];
			if (e) e.OnCreatePlayerEffect();
		}
	}

	/// <summary>
	/// Set up the parts of the effect that depend on the local player.
	/// </summary>

	protected virtual void OnCreatePlayerEffect () { }

	protected virtual void Awake ()
	{
		mTrans = transform;
		mStart = Time.time;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	protected virtual void OnDisable () { list.Remove(this); }

	/// <summary>
	/// Follow the unit the effect clings to, and end the effect when its time is up.
	/// </summary>

	protected virtual void Update ()
	{
		if (mCling != null)
		{
			if (mCling.isActive)
			{
				Vector3 pos = mCling.position;
				pos.y = mTrans.position.y;
				mTrans.position = pos;
			}
			else mCling = null;
		}

		if (Time.time > mStart + duration && tno.isMine) DestroySelf();
	}
}
