// Stand-in for NGUI's EventDelegate (library absent): a callback, or a target and method name, kept in the lists widgets run.

using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One entry of an event list: a callback, or a component and the name of its parameterless method.
/// </summary>

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[System.NonSerialized] Callback mCachedCallback;

	public EventDelegate (Callback call) { mCachedCallback = call; }
	public EventDelegate (MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	/// <summary>
	/// Call it. Returns whether something was called.
	/// </summary>

	public bool Execute ()
	{
		if (mCachedCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			MethodInfo mi = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (mi != null) mCachedCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, mi);
			else Debug.LogError("No " + mMethodName + "() on " + mTarget.GetType().Name);
		}
		if (mCachedCallback == null) return false;
		mCachedCallback();
		return true;
	}

	/// <summary>
	/// Call every entry of the list, in order.
	/// </summary>

	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;

		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null) del.Execute();
		}
	}

	/// <summary>
	/// Replace the list's entries with this callback.
	/// </summary>

	static public EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		return Add(list, callback);
	}

	/// <summary>
	/// Add the callback unless the list already has it.
	/// </summary>

	static public EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.mCachedCallback != null && del.mCachedCallback.Equals(callback)) return del;
		}
		EventDelegate ed = new EventDelegate(callback);
		list.Add(ed);
		return ed;
	}

	/// <summary>
	/// Remove the callback from the list. Returns whether it was there.
	/// </summary>

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];

			if (del != null && del.mCachedCallback != null && del.mCachedCallback.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
