// Stand-in for UnityEngine's GameObject (engine absent): components, active state, layer, tag, Find and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Options of SendMessage and BroadcastMessage.
	/// </summary>

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	/// <summary>
	/// An object of the scene (or of a prefab asset): a transform, components, an active state.
	/// </summary>

	public sealed class GameObject : Object
	{
		internal Transform mTransform;
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mAsset = false;
		internal bool mKeep = false;
		internal int mLayer = 0;
		internal string mTag = "Untagged";

		public GameObject () : this("New Game Object") { }

		/// <summary>
		/// New game object in the scene (or in the prefab being built) with a transform.
		/// </summary>

		public GameObject (string name)
		{
			mName = name;
			mAsset = Engine.mBuildingPrefab > 0;
			if (!mAsset) Engine.mObjects.Add(this);
			mTransform = new Transform();
			Attach(mTransform);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get { return mLayer; } set { mLayer = value; } }
		public string tag { get { return mTag; } set { mTag = value; } }
		public bool activeSelf { get { return mActiveSelf; } }

		/// <summary>
		/// Active itself and all its parents.
		/// </summary>

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.mParent)
					if (!t.mGameObject.mActiveSelf) return false;
				return !mDestroyed;
			}
		}

		/// <summary>
		/// Activates or deactivates the object: OnEnable/OnDisable (and Awake the first time) on the hierarchy.
		/// </summary>

		public void SetActive (bool value)
		{
			if (mActiveSelf == value) return;
			mActiveSelf = value;
			Engine.Activate(this);
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		/// <summary>Adds a component of the type (and those its [RequireComponent] asks for).</summary>
		public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Adds a component of the type, first adding the missing ones named by its [RequireComponent] attributes.
		/// Awake and OnEnable run at once if the object is active.
		/// </summary>

		public Component AddComponent (Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				Debug.LogError("AddComponent asking for invalid type '" + type + "' on " + mName);
				return null;
			}

			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type rt in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
			}

			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		/// <summary>Puts a new component on this object and starts its life cycle.</summary>

		internal void Attach (Component c)
		{
			c.mGameObject = this;
			mComponents.Add(c);
			if (mAsset) return;
			Engine.mLive.Add(c);
			Engine.Activate(c);
		}

		public T GetComponent<T> () { foreach (Component c in mComponents) if (c is T) return (T)(object)c; return default(T); }

		public Component GetComponent (Type type) { foreach (Component c in mComponents) if (type.IsInstanceOfType(c)) return c; return null; }

		/// <summary>Component whose type has this name.</summary>
		public Component GetComponent (string type) { foreach (Component c in mComponents) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }

		public T[] GetComponents<T> () { return Collect<T>(mComponents); }
		public Component[] GetComponents (Type type) { return mComponents.FindAll(c => type.IsInstanceOfType(c)).ToArray(); }

		/// <summary>First component of the type on this object or its children (active objects only unless asked).</summary>
		public T GetComponentInChildren<T> (bool includeInactive = false) { T[] all = GetComponentsInChildren<T>(includeInactive); return all.Length > 0 ? all[0] : default(T); }

		/// <summary>Components of the type on this object and all its children, depth first.</summary>
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) { List<Component> list = new List<Component>(); Gather(typeof(T), includeInactive, list); return Collect<T>(list); }

		/// <summary>First component of the type on this object or its parents (active objects only).</summary>
		public T GetComponentInParent<T> () { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent (Type type)
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
			{
				if (!t.mGameObject.activeInHierarchy) continue;
				Component c = t.mGameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		void Gather (Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in mComponents) if (type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform t in mTransform.mChildren) t.mGameObject.Gather(type, includeInactive, list);
		}

		static T[] Collect<T> (List<Component> list)
		{
			List<T> result = new List<T>();
			foreach (Component c in list) if (c is T) result.Add((T)(object)c);
			return result.ToArray();
		}

		/// <summary>Calls the method on every component of this object.</summary>
		public void SendMessage (string methodName) { Engine.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage (string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, options, 0); }

		/// <summary>Calls the method on every component of this object and its active children.</summary>
		public void BroadcastMessage (string methodName) { Engine.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 1); }
		public void BroadcastMessage (string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, options, 1); }
		public void BroadcastMessage (string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, options, 1); }

		/// <summary>
		/// Active scene object by name, or by path "a/b" (a leading "/" asks for a root object).
		/// </summary>

		static public GameObject Find (string name)
		{
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');

			foreach (GameObject go in Engine.mObjects)
			{
				if (go.mDestroyed || go.mName != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform t = go.mTransform;
				bool ok = true;

				for (int i = parts.Length - 2; i >= 0 && ok; --i)
				{
					t = t.mParent;
					ok = (t != null && t.mGameObject.mName == parts[i]);
				}
				if (ok && (!rooted || t.mParent == null)) return go;
			}
			return null;
		}
	}
}
