// Stand-in for TNet's TNObject and TNBehaviour (library absent): object ids, ownership and remote function calls, which
// are carried out in this process for the targets that include this player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TNet;
using UnityEngine;

/// <summary>
/// Network identity of an object: its id, its owner, and the [RFC] functions of the scripts on it and its children
/// (children that have their own TNObject excluded).
/// </summary>

public class TNObject : MonoBehaviour
{
	public delegate void DestroyDelegate ();

	/// <summary>
	/// One [RFC] method of a script type.
	/// </summary>

	class RFCMethod
	{
		public MethodInfo method;
		public int id;
		public string name;
	}

	/// <summary>
	/// Ids below this are objects placed in a scene; objects created through TNManager get ids from it up.
	/// </summary>

	public const uint dynamicIDStart = 0x1000000;

	static Dictionary<uint, TNObject> mList = new Dictionary<uint, TNObject>();
	static Dictionary<Type, RFCMethod[]> mMethods = new Dictionary<Type, RFCMethod[]>();

	[SerializeField] uint mUID = 0;
	[NonSerialized] int mOwner = 0;
	[NonSerialized] bool mRegistered = false;
	[NonSerialized] internal bool mDestroying = false;

	/// <summary>
	/// Raised when the object is destroyed through the network (DestroySelf).
	/// </summary>

	[NonSerialized] public DestroyDelegate onDestroy;

	/// <summary>
	/// Unique id of the object in its channel.
	/// </summary>

	public uint uid
	{
		get
		{
			if (mUID == 0) TakePendingID();
			return mUID;
		}
		set
		{
			Unregister();
			mUID = value;
			Register();
		}
	}

	/// <summary>
	/// Id of the player that owns the object (the host for objects placed in a scene).
	/// </summary>

	public int ownerID
	{
		get { return (mOwner != 0) ? mOwner : TNManager.hostID; }
		set { mOwner = value; }
	}

	/// <summary>
	/// Whether this player controls the object (always when not connected).
	/// </summary>

	public bool isMine { get { return !TNManager.isConnected || ownerID == TNManager.playerID; } }

	/// <summary>
	/// The object with this id, or null.
	/// </summary>

	static public TNObject Find (uint id)
	{
		TNObject obj;
		if (id != 0 && mList.TryGetValue(id, out obj) && obj != null) return obj;
		return null;
	}

	void TakePendingID ()
	{
		if (TNManager.mPendingUID == 0) return;
		mUID = TNManager.mPendingUID;
		mOwner = TNManager.mPendingOwner;
		TNManager.mPendingUID = 0;
		Register();
	}

	void Register ()
	{
		if (mUID == 0) return;
		mList[mUID] = this;
		mRegistered = true;
	}

	void Unregister ()
	{
		TNObject obj;
		if (mRegistered && mList.TryGetValue(mUID, out obj) && (object)obj == this) mList.Remove(mUID);
		mRegistered = false;
	}

	/// <summary>
	/// An object created by TNManager takes the id given to it; one placed in a scene without an id (or with the id of
	/// another live object, as a copy has) gets a stable id made from its path in the hierarchy.
	/// </summary>

	void Awake ()
	{
		if (mUID == 0) TakePendingID();
		TNObject other = Find(mUID);
		if (other != null && other != this) mUID = 0;

		if (mUID == 0)
		{
			string path = name;
			for (Transform t = transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			uint hash = 2166136261;
			foreach (char c in path) hash = (hash ^ c) * 16777619;
			uint id = hash % (dynamicIDStart - 1) + 1;
			while (Find(id) != null) id = id % (dynamicIDStart - 1) + 1;
			mUID = id;
		}
		Register();
	}

	void OnDestroy () { Unregister(); }

	/// <summary>
	/// Destroy the object for everyone: it is removed from the channel with its saved calls.
	/// </summary>

	public void DestroySelf ()
	{
		if (mDestroying) return;
		mDestroying = true;
		if (onDestroy != null) onDestroy();
		TNManager.RemoveObject(uid);
		Destroy(gameObject);
	}

	#region Remote function calls

	public void Send (string rfcName, Target target, params object[] objs) { SendRFC(0, rfcName, target, objs); }
	public void Send (byte rfcID, Target target, params object[] objs) { SendRFC(rfcID, null, target, objs); }
	public void Send (string rfcName, Player target, params object[] objs) { SendToPlayer(0, rfcName, target != null && target == TNManager.player, objs); }
	public void Send (byte rfcID, Player target, params object[] objs) { SendToPlayer(rfcID, null, target != null && target == TNManager.player, objs); }
	public void Send (string rfcName, int playerID, params object[] objs) { SendToPlayer(0, rfcName, playerID == TNManager.playerID, objs); }
	public void Send (byte rfcID, int playerID, params object[] objs) { SendToPlayer(rfcID, null, playerID == TNManager.playerID, objs); }

	/// <summary>
	/// Send to the player with this name: this player, or nobody (the ForwardTargetNotFound handler is told).
	/// </summary>

	public void Send (string rfcName, string playerName, params object[] objs)
	{
		if (playerName == TNManager.playerName) Execute(0, rfcName, objs);
		else TNManager.TargetNotFound(playerName);
	}

	void SendToPlayer (int rfcID, string rfcName, bool isMe, object[] objs) { if (isMe) Execute(rfcID, rfcName, objs); }

	void SendRFC (int rfcID, string rfcName, Target target, object[] objs)
	{
		bool local;

		switch (target)
		{
			case Target.All:
			case Target.AllSaved:
			case Target.Broadcast: local = true; break;
			case Target.Host: local = TNManager.isHosting; break;
			case Target.Admin: local = TNManager.isAdmin; break;
			default: local = false; break;
		}

		if (target == Target.AllSaved || target == Target.OthersSaved) TNManager.SaveRFC(uid, rfcID, rfcName, objs);
		if (local) Execute(rfcID, rfcName, objs);
	}

	/// <summary>
	/// [RFC] methods of a script type (overrides counted once), cached.
	/// </summary>

	static RFCMethod[] GetMethods (Type type)
	{
		RFCMethod[] list;
		if (mMethods.TryGetValue(type, out list)) return list;
		System.Collections.Generic.List<RFCMethod> found = new System.Collections.Generic.List<RFCMethod>();
		HashSet<MethodInfo> seen = new HashSet<MethodInfo>();

		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				RFC rfc = (RFC)Attribute.GetCustomAttribute(m, typeof(RFC), true);
				if (rfc == null || !seen.Add(m.GetBaseDefinition())) continue;
				found.Add(new RFCMethod { method = m, id = rfc.id, name = m.Name });
			}
		}
		list = found.ToArray();
		mMethods[type] = list;
		return list;
	}

	static bool Accepts (MethodInfo m, object[] args)
	{
		ParameterInfo[] pars = m.GetParameters();
		for (int i = 0; i < pars.Length; ++i) if (args[i] != null && !pars[i].ParameterType.IsInstanceOfType(args[i])) return false;
		return true;
	}

	/// <summary>
	/// Call the [RFC] function (by id when rfcID is not 0, else by name) on every script that has it.
	/// </summary>

	internal void Execute (int rfcID, string rfcName, object[] args)
	{
		if (args == null) args = new object[0];
		bool found = false;

		foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (mb == null) continue;
			TNObject owner = null;
			for (Transform t = mb.transform; t != null && owner == null; t = t.parent) owner = t.GetComponent<TNObject>();
			if ((object)owner != this) continue;

			RFCMethod best = null;

			foreach (RFCMethod r in GetMethods(mb.GetType()))
			{
				if (rfcID != 0 ? r.id != rfcID : r.name != rfcName) continue;
				if (r.method.GetParameters().Length != args.Length) continue;
				if (best == null || (!Accepts(best.method, args) && Accepts(r.method, args))) best = r;
			}

			if (best != null)
			{
				found = true;
				UnityTools.Invoke(mb, best.method, args);
			}
		}

		if (!found) Debug.LogError("[TNet] Unable to execute function " + (rfcID != 0 ? "#" + rfcID : "'" + rfcName + "'") +
			" with " + args.Length + " argument(s) on " + name + ". Did you forget an [RFC] prefix?");
	}

	#endregion
}

/// <summary>
/// Script base class with quick access to its object's TNObject.
/// </summary>

public abstract class TNBehaviour : MonoBehaviour
{
	[NonSerialized] TNObject mTNO;

	/// <summary>
	/// The TNObject of this object or its nearest parent (added to this object if there is none).
	/// </summary>

	public TNObject tno
	{
		get
		{
			if (mTNO == null)
			{
				for (Transform t = transform; t != null && mTNO == null; t = t.parent) mTNO = t.GetComponent<TNObject>();
				if (mTNO == null) mTNO = gameObject.AddComponent<TNObject>();
			}
			return mTNO;
		}
	}

	/// <summary>
	/// Makes sure the TNObject exists.
	/// </summary>

	protected virtual void OnEnable () { if (tno == null) Debug.LogError("No TNObject on " + name, this); }

	/// <summary>
	/// Destroy this object for everyone.
	/// </summary>

	public void DestroySelf () { tno.DestroySelf(); }
}
