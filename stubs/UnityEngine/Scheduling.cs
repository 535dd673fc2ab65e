// Stand-in for the engine's script scheduling (engine absent): life cycle calls, messages, Invoke, coroutines, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static public partial class Engine
	{
		/// <summary>
		/// The magic methods a component type declares (at any access level, base classes included), found once per type.
		/// </summary>

		internal sealed class TypeInfo
		{
			public MethodInfo awake, onEnable, start, update, fixedUpdate, lateUpdate, onDisable, onDestroy;
		}

		sealed class InvokeEntry
		{
			public MonoBehaviour target;
			public string name;
			public double time;
			public float rate;
			public bool cancelled;
		}

		sealed class PendingDestroy
		{
			public Object obj;
			public double time;
		}

		static internal List<GameObject> mObjects = new List<GameObject>();
		static internal List<Component> mLive = new List<Component>();
		static internal int mBuildingPrefab = 0;
		static int mSuspend = 0;
		static List<Object> mDeferred = new List<Object>();
		static internal List<Coroutine> mCoroutines = new List<Coroutine>();
		static List<InvokeEntry> mInvokes = new List<InvokeEntry>();
		static List<PendingDestroy> mDestroyQueue = new List<PendingDestroy>();
		static Dictionary<Type, TypeInfo> mTypes = new Dictionary<Type, TypeInfo>();
		static Dictionary<(Type, string), List<MethodInfo>> mMethods = new Dictionary<(Type, string), List<MethodInfo>>();

		static TypeInfo Info (Component c)
		{
			if (c.mInfo != null) return c.mInfo;
			Type type = c.GetType();
			TypeInfo info;

			if (!mTypes.TryGetValue(type, out info))
			{
				info = new TypeInfo();
				info.awake = FindMethod(type, "Awake", 0);
				info.onEnable = FindMethod(type, "OnEnable", 0);
				info.start = FindMethod(type, "Start", 0);
				info.update = FindMethod(type, "Update", 0);
				info.fixedUpdate = FindMethod(type, "FixedUpdate", 0);
				info.lateUpdate = FindMethod(type, "LateUpdate", 0);
				info.onDisable = FindMethod(type, "OnDisable", 0);
				info.onDestroy = FindMethod(type, "OnDestroy", 0);
				mTypes[type] = info;
			}
			return c.mInfo = info;
		}

		/// <summary>
		/// Instance methods of that name with no or one parameter, most derived first, stopping at the engine's base classes.
		/// </summary>

		static List<MethodInfo> Candidates (Type type, string name)
		{
			List<MethodInfo> list;

			if (!mMethods.TryGetValue((type, name), out list))
			{
				list = new List<MethodInfo>();

				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && !mi.ContainsGenericParameters && mi.GetParameters().Length <= 1) list.Add(mi);
				}
				mMethods[(type, name)] = list;
			}
			return list;
		}

		/// <summary>Method of that name taking that many parameters (0 or 1).</summary>
		static internal MethodInfo FindMethod (Type type, string name, int count)
		{
			foreach (MethodInfo mi in Candidates(type, name)) if (mi.GetParameters().Length == count) return mi;
			return null;
		}

		/// <summary>Method of that name taking the argument, else one taking nothing (as SendMessage picks).</summary>
		static internal MethodInfo FindMethod (Type type, string name, object arg)
		{
			MethodInfo none = null;

			foreach (MethodInfo mi in Candidates(type, name))
			{
				ParameterInfo[] ps = mi.GetParameters();
				if (ps.Length == 0) { if (none == null) none = mi; }
				else if (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)) return mi;
			}
			return none;
		}

		/// <summary>Calls a script method; an exception is logged (as the engine does) and the loop goes on.</summary>
		static internal object Call (Object target, MethodInfo mi, object[] args)
		{
			try { return mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e, target); return null; }
		}

		static void Run (Component c, ref Action cached, MethodInfo mi)
		{
			if (cached == null)
			{
				if (mi.ReturnType == typeof(void)) cached = (Action)mi.CreateDelegate(typeof(Action), c);
				else cached = delegate () { mi.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); };
			}

			try { cached(); }
			catch (Exception e) { Debug.LogException(e, c); }
		}

		static internal object New (Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
		}

		/// <summary>Started, enabled, on an active object and not destroyed: gets Update and the rest.</summary>
		static bool Ready (Component c) { return c.mStarted && c.mEnabledState && !c.mDestroyed && !c.mDying; }

		/// <summary>Start (once, before the first Update) of every awake and enabled script that has not started.</summary>

		static void RunStarts ()
		{
			foreach (Component c in mLive.ToArray())
			{
				if (c.mStarted || !c.mAwoken || !c.mEnabledState || c.mDestroyed || c.mDying) continue;
				c.mStarted = true;
				if (c.mInfo.start == null) continue;
				object r = Call(c, c.mInfo.start, null);
				if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r, null);
			}
		}

		/// <summary>While suspended (a level's builder or Instantiate runs), activations wait until the whole thing is made.</summary>
		static internal void Suspend () { ++mSuspend; }

		static internal void Resume ()
		{
			if (--mSuspend > 0) return;
			mSuspend = 0;
			Object[] list = mDeferred.ToArray();
			mDeferred.Clear();
			foreach (Object o in list) Activate(o);
		}

		/// <summary>
		/// Brings a game object's hierarchy (or one component) to the state its active and enabled flags ask for:
		/// Awake the first time the object is active, then OnEnable or OnDisable when that state changes.
		/// </summary>

		static internal void Activate (Object o)
		{
			if (mSuspend > 0) { mDeferred.Add(o); return; }
			GameObject go = o as GameObject;
			if (go != null) ActivateTree(go);
			else ActivateComponent((Component)o);
		}

		static void ActivateTree (GameObject go)
		{
			if (go.mAsset || go.mDestroyed) return;
			foreach (Component c in go.mComponents.ToArray()) ActivateComponent(c);
			foreach (Transform t in go.mTransform.mChildren.ToArray()) ActivateTree(t.mGameObject);
		}

		static void ActivateComponent (Component c)
		{
			GameObject go = c.mGameObject;
			if (c.mDestroyed || c.mDying || go == null || go.mAsset || go.mDestroyed) return;
			TypeInfo info = Info(c);
			bool active = go.activeInHierarchy;

			if (active && !c.mAwoken)
			{
				c.mAwoken = true;
				if (info.awake != null) Call(c, info.awake, null);
				if (c.mDestroyed || c.mDying) return;
				active = go.activeInHierarchy;
			}

			if (!active) StopCoroutines(c, null);
			bool want = active && (!(c is Behaviour) || ((Behaviour)c).mEnabled);
			if (want == c.mEnabledState) return;
			c.mEnabledState = want;
			MethodInfo mi = want ? info.onEnable : info.onDisable;
			if (mi != null) Call(c, mi, null);
		}

		/// <summary>SendMessage (mode 0), BroadcastMessage (1), SendMessageUpwards (2).</summary>

		static internal void Send (GameObject go, string name, object arg, SendMessageOptions opt, int mode)
		{
			bool found = false;
			if (mode == 1) found = Broadcast(go, name, arg);
			else if (mode == 2) for (Transform t = go.mTransform; t != null; t = t.mParent) found |= SendTo(t.mGameObject, name, arg);
			else found = SendTo(go, name, arg);
			if (!found && opt == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!", go);
		}

		static bool Broadcast (GameObject go, string name, object arg)
		{
			bool found = SendTo(go, name, arg);
			foreach (Transform t in go.mTransform.mChildren.ToArray()) found |= Broadcast(t.mGameObject, name, arg);
			return found;
		}

		/// <summary>Calls the method on every component (enabled or not) of an active object.</summary>

		static bool SendTo (GameObject go, string name, object arg)
		{
			if (go.mDestroyed || !go.activeInHierarchy) return false;
			bool found = false;

			foreach (Component c in go.mComponents.ToArray())
			{
				if (c.mDestroyed) continue;
				MethodInfo mi = FindMethod(c.GetType(), name, arg);
				if (mi == null) continue;
				found = true;
				Call(c, mi, mi.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			return found;
		}

		static internal void AddInvoke (MonoBehaviour mb, string name, float time, float rate)
		{
			InvokeEntry e = new InvokeEntry();
			e.target = mb;
			e.name = name;
			e.time = mTime + time;
			e.rate = rate;
			mInvokes.Add(e);
		}

		static internal void CancelInvoke (MonoBehaviour mb, string name)
		{
			foreach (InvokeEntry e in mInvokes) if (e.target == (object)mb && (name == null || e.name == name)) e.cancelled = true;
			mInvokes.RemoveAll(e => e.cancelled);
		}

		/// <summary>Calls the Invokes that are due (game time), repeating ones as many times as they fell due.</summary>

		static void RunInvokes ()
		{
			foreach (InvokeEntry e in mInvokes.ToArray())
			{
				while (!e.cancelled && e.time <= mTime + 1e-6)
				{
					if (e.target.mDestroyed) { e.cancelled = true; break; }
					if (e.rate > 0f) e.time += e.rate;
					else e.cancelled = true;
					MethodInfo mi = FindMethod(e.target.GetType(), e.name, 0);
					if (mi != null) Call(e.target, mi, null);
					else Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.name + " couldn't be called.");
				}
			}
			mInvokes.RemoveAll(e => e.cancelled);
		}

		/// <summary>Starts a coroutine: runs it at once up to its first yield.</summary>

		static internal Coroutine StartCoroutine (MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) return null;

			if (mb.mDestroyed || mb.mGameObject.mAsset || !mb.mGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!", mb);
				return null;
			}

			Coroutine co = new Coroutine(mb, routine, method);
			mCoroutines.Add(co);
			Advance(co);
			return co;
		}

		static internal void StopCoroutines (Component owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in mCoroutines) if (co.mOwner == (object)owner && (match == null || match(co))) co.mDone = true;
		}

		/// <summary>
		/// Resumes a coroutine up to its next yield and records what it waits for: null (next frame), WaitForSeconds,
		/// WaitForEndOfFrame, another coroutine or IEnumerator (until it ends), an AsyncOperation (until done).
		/// </summary>

		static void Advance (Coroutine co)
		{
			while (!co.mDone)
			{
				bool more;
				try { more = co.mRoutine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, co.mOwner); more = false; }
				if (co.mDone) return;

				if (!more)
				{
					co.mDone = true;
					foreach (Coroutine w in mCoroutines.ToArray()) if (w.mWaitFor == co && !w.mDone) { w.mWaitFor = null; Advance(w); }
					return;
				}

				object y = co.mRoutine.Current;
				co.mFrame = mFrame;
				co.mResumeAt = -1.0;
				co.mEndOfFrame = false;
				co.mWaitFor = null;
				co.mAsync = null;

				if (y is WaitForSeconds) co.mResumeAt = mTime + ((WaitForSeconds)y).mSeconds;
				else if (y is WaitForEndOfFrame) co.mEndOfFrame = true;
				else if (y is AsyncOperation) { if (((AsyncOperation)y).isDone) continue; co.mAsync = (AsyncOperation)y; }
				else
				{
					if (y is IEnumerator) y = StartCoroutine(co.mOwner, (IEnumerator)y, null);
					Coroutine inner = y as Coroutine;
					if (inner != null) { if (inner.mDone) continue; co.mWaitFor = inner; }
				}
				return;
			}
		}

		/// <summary>Resumes the coroutines whose wait is over (or, at the end of the frame, those waiting for it).</summary>

		static void RunCoroutines (bool endOfFrame)
		{
			foreach (Coroutine co in mCoroutines.ToArray())
			{
				if (co.mDone || co.mEndOfFrame != endOfFrame) continue;
				if (co.mOwner.mDestroyed || !co.mOwner.mGameObject.activeInHierarchy) { co.mDone = true; continue; }

				if (!endOfFrame)
				{
					if (co.mFrame >= mFrame) continue;
					if (co.mWaitFor != null) { if (!co.mWaitFor.mDone) continue; }
					else if (co.mAsync != null) { if (!co.mAsync.isDone) continue; }
					else if (co.mResumeAt >= 0.0 && mTime + 1e-6 < co.mResumeAt) continue;
				}
				Advance(co);
			}
		}

		static internal void QueueDestroy (Object o, float t)
		{
			PendingDestroy p = new PendingDestroy();
			p.obj = o;
			p.time = mTime + t;
			mDestroyQueue.Add(p);
		}

		/// <summary>End of frame: destroys what Destroy asked for (and what became due meanwhile).</summary>

		static void RunDestroys ()
		{
			while (true)
			{
				List<PendingDestroy> due = mDestroyQueue.FindAll(p => p.time <= mTime + 1e-6);
				if (due.Count == 0) break;
				mDestroyQueue.RemoveAll(p => p.time <= mTime + 1e-6);
				foreach (PendingDestroy p in due) DestroyNow(p.obj);
			}
		}

		/// <summary>
		/// Destroys at once: a game object with its children (OnDisable, OnDestroy on each component), a component, or an
		/// asset. Afterwards they compare equal to null.
		/// </summary>

		static internal void DestroyNow (Object o)
		{
			if (o.mDestroyed || o.mDying) return;
			GameObject go = o as GameObject;
			Component c = o as Component;

			if (go != null)
			{
				DestroyTree(go);
				Transform t = go.mTransform;
				if (t.mParent != null) t.mParent.mChildren.Remove(t);
				t.mParent = null;
			}
			else if (c is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'. Destroy the game object instead.");
			}
			else if (c != null)
			{
				Dispose(c);
				c.mGameObject.mComponents.Remove(c);
			}
			else o.mDestroyed = true;
		}

		static void DestroyTree (GameObject go)
		{
			go.mDying = true;
			foreach (Component c in go.mComponents.ToArray()) Dispose(c);
			foreach (Transform t in go.mTransform.mChildren.ToArray()) DestroyTree(t.mGameObject);
			go.mDestroyed = true;
		}

		static void Dispose (Component c)
		{
			if (c.mDestroyed || c.mDying) return;
			c.mDying = true;
			TypeInfo info = Info(c);

			if (c.mEnabledState)
			{
				c.mEnabledState = false;
				if (info.onDisable != null) Call(c, info.onDisable, null);
			}

			StopCoroutines(c, null);
			if (c is MonoBehaviour) CancelInvoke((MonoBehaviour)c, null);
			if (c.mAwoken && info.onDestroy != null) Call(c, info.onDestroy, null);
			c.mDestroyed = true;
		}
	}
}
