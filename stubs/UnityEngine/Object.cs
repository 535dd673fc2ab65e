// Stand-in for UnityEngine's Object (engine absent): identity, names, "destroyed equals null", Destroy, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything the engine owns. A destroyed object compares equal to null, as in the engine.
	/// </summary>

	public class Object
	{
		static internal int mNextID = 0;

		internal int mID;
		internal string mName = "";
		internal bool mDestroyed = false;
		internal bool mDying = false;

		public Object () { mID = ++mNextID; }

		/// <summary>
		/// Name of the object. On a component it is the name of its game object.
		/// </summary>

		public string name
		{
			get
			{
				Component c = this as Component;
				return (c != null && c.mGameObject != null) ? c.mGameObject.mName : mName;
			}
			set
			{
				Component c = this as Component;
				if (c != null && c.mGameObject != null) c.mGameObject.mName = value;
				else mName = value;
			}
		}

		/// <summary>Unique number of this object for the run.</summary>
		public int GetInstanceID () { if (mID == 0) mID = ++mNextID; return mID; }

		public override string ToString () { return name + " (" + GetType().FullName + ")"; }

		/// <summary>
		/// Null and destroyed objects are equal to null; two live objects are equal only if they are the same object.
		/// </summary>

		static public bool operator == (Object a, Object b)
		{
			bool an = (object)a == null;
			bool bn = (object)b == null;
			if (an && bn) return true;
			if (bn) return a.mDestroyed;
			if (an) return b.mDestroyed;
			return (object)a == (object)b;
		}

		static public bool operator != (Object a, Object b) { return !(a == b); }

		/// <summary>True if the object exists and was not destroyed.</summary>
		static public implicit operator bool (Object o) { return (object)o != null && !o.mDestroyed; }

		/// <summary>Destroys the object (game object, component or asset) at the end of the frame.</summary>
		static public void Destroy (Object obj) { Destroy(obj, 0f); }

		/// <summary>Destroys the object after t seconds of game time, at the end of that frame.</summary>
		static public void Destroy (Object obj, float t) { if ((object)obj != null) Engine.QueueDestroy(obj, t); }

		/// <summary>Destroys the object at once.</summary>
		static public void DestroyImmediate (Object obj) { if ((object)obj != null) Engine.DestroyNow(obj); }

		/// <summary>Keeps the object's hierarchy when a level is loaded.</summary>
		static public void DontDestroyOnLoad (Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).mGameObject;
			if (go != null) go.transform.root.mGameObject.mKeep = true;
		}

		/// <summary>Copies the object and places the copy at the given position and rotation.</summary>
		static public Object Instantiate (Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation, true); }

		/// <summary>Typed form of Instantiate.</summary>
		static public T Instantiate<T> (T original) where T : Object { return (T)Clone(original, Vector3.zero, Quaternion.identity, false); }

		/// <summary>First active loaded object of the type, or null.</summary>
		static public Object FindObjectOfType (Type type)
		{
			Object[] list = FindObjectsOfType(type);
			return list.Length > 0 ? list[0] : null;
		}

		/// <summary>Every active loaded object of the type (game objects or components).</summary>
		static public Object[] FindObjectsOfType (Type type)
		{
			List<Object> list = new List<Object>();

			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				foreach (GameObject go in Engine.mObjects)
					if (!go.mDestroyed && go.activeInHierarchy) list.Add(go);
			}

			foreach (Component c in Engine.mLive)
				if (!c.mDestroyed && type.IsInstanceOfType(c) && c.mGameObject.activeInHierarchy) list.Add(c);
			return list.ToArray();
		}

		/// <summary>Typed form of FindObjectOfType.</summary>
		static public T FindObjectOfType<T> () where T : Object { return FindObjectOfType(typeof(T)) as T; }

		/// <summary>
		/// Instantiate: a game object (or a component's game object) is copied with its hierarchy, the components' fields
		/// copied the way the engine serializes them and references into the copied hierarchy pointed at the copies.
		/// Awake and OnEnable run once the whole copy is made.
		/// </summary>

		static Object Clone (Object original, Vector3 pos, Quaternion rot, bool place)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null && original is Component) src = ((Component)original).mGameObject;

			if (src == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.mID = ++mNextID;
				copy.mName = original.mName + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> comps = new List<Component>();
			GameObject root;
			Engine.Suspend();

			try
			{
				root = CloneTree(src, null, map, comps);
				root.mName = src.mName + "(Clone)";
				for (int i = 0; i < comps.Count; ++i) CopyFields(comps[i], (Component)map[comps[i]], map);
				Transform t = root.mTransform;
				t.mPos = place ? pos : src.mTransform.position;
				t.mRot = place ? rot : src.mTransform.rotation;
			}
			finally { Engine.Resume(); }

			if (original is Component) return map[original];
			return root;
		}

		static GameObject CloneTree (GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> comps)
		{
			GameObject dst = new GameObject(src.mName);
			dst.mLayer = src.mLayer;
			dst.mTag = src.mTag;
			dst.mActiveSelf = src.mActiveSelf;
			Transform st = src.mTransform;
			Transform dt = dst.mTransform;
			dt.mPos = st.mPos;
			dt.mRot = st.mRot;
			dt.mScale = st.mScale;
			map[src] = dst;
			map[st] = dt;

			if (parent != null)
			{
				dt.mParent = parent;
				parent.mChildren.Add(dt);
			}

			foreach (Component c in src.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (n is Behaviour) ((Behaviour)n).mEnabled = ((Behaviour)c).mEnabled;
				dst.Attach(n);
				map[c] = n;
				comps.Add(c);
			}

			foreach (Transform child in st.mChildren.ToArray()) CloneTree(child.mGameObject, dt, map, comps);
			return dst;
		}

		/// <summary>
		/// Engine components (namespace UnityEngine, not scripts) keep all their fields; scripts keep their public and
		/// [SerializeField] fields that are not [NonSerialized].
		/// </summary>

		static void CopyFields (Component src, Component dst, Dictionary<Object, Object> map)
		{
			Type type = src.GetType();
			bool engine = type.Namespace == "UnityEngine" && !(src is MonoBehaviour);

			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					object val;
					if (CopyValue(f.GetValue(src), f.FieldType, map, 0, out val)) f.SetValue(dst, val);
				}
			}
		}

		/// <summary>
		/// Copies a serialized value: engine objects are remapped into the copy, arrays, lists and [Serializable] classes
		/// are copied; values of types the engine does not serialize are left alone (false).
		/// </summary>

		static bool CopyValue (object val, Type type, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = val;
			if (depth > 7) return false;

			if (typeof(Object).IsAssignableFrom(type))
			{
				Object mapped;
				if (val != null && map.TryGetValue((Object)val, out mapped)) result = mapped;
				return true;
			}

			if (type == typeof(string)) { if (val == null) result = ""; return true; }
			if (type.IsValueType) return true;

			if (type.IsArray)
			{
				Type et = type.GetElementType();
				if (type.GetArrayRank() != 1 || !IsSerializable(et)) return false;
				Array a = (Array)val;
				Array copy = Array.CreateInstance(et, a == null ? 0 : a.Length);
				object v;
				for (int i = 0; i < copy.Length; ++i) if (CopyValue(a.GetValue(i), et, map, depth + 1, out v)) copy.SetValue(v, i);
				result = copy;
				return true;
			}

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				if (!IsSerializable(et)) return false;
				IList copy = (IList)Activator.CreateInstance(type);
				object v;
				if (val != null) foreach (object o in (IList)val) copy.Add(CopyValue(o, et, map, depth + 1, out v) ? v : null);
				result = copy;
				return true;
			}

			if (!IsSerializable(type)) return false;
			object inst = Engine.New(val != null ? val.GetType() : type);

			if (val != null)
			{
				for (Type t = val.GetType(); t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
						object v;
						if (CopyValue(f.GetValue(val), f.FieldType, map, depth + 1, out v)) f.SetValue(inst, v);
					}
				}
			}
			result = inst;
			return true;
		}

		/// <summary>Whether the engine would serialize a field of this type.</summary>

		static bool IsSerializable (Type type)
		{
			if (type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
			if (type.IsArray) return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && IsSerializable(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
			if (type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type) || type.ContainsGenericParameters) return false;
			if (type.Namespace != null && type.Namespace.StartsWith("System")) return false;
			return type.IsDefined(typeof(SerializableAttribute), false);
		}
	}
}
