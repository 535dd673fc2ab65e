// Stand-in for TNet's UnityTools (library absent): type lookup hooks, broadcasts to every script, child prefabs, MD5.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// Engine-side helpers of the network library.
	/// </summary>

	static public class UnityTools
	{
		public delegate Type GetTypeFunc (string name);
		public delegate byte[] LoadBinaryFunc (string path);

		/// <summary>
		/// Hook resolving type names (the game adds its mod assemblies); serialization uses it first.
		/// </summary>

		static public GetTypeFunc GetType;

		/// <summary>
		/// Hook loading binary resources (assigned by the game).
		/// </summary>

		static public LoadBinaryFunc LoadBinary;

		static Dictionary<string, Type> mTypes = new Dictionary<string, Type>();
		static HashSet<string> mMissing = new HashSet<string>();
		static int mAssemblies = 0;
		static Dictionary<string, MethodInfo> mMethods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Type with this full name (or, failing that, this short name) in any loaded assembly; null if none.
		/// </summary>

		static public Type GetTypeEx (string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type type;
			if (mTypes.TryGetValue(name, out type)) return type;
			Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();

			// Names that were not found are remembered until another assembly is loaded
			if (asms.Length != mAssemblies) { mMissing.Clear(); mAssemblies = asms.Length; }
			if (mMissing.Contains(name)) return null;
			type = Type.GetType(name, false);

			for (int i = 0; type == null && i < asms.Length; ++i) type = asms[i].GetType(name, false);

			for (int i = 0; type == null && i < asms.Length; ++i)
			{
				if (asms[i].IsDynamic) continue;
				Type[] types;
				try { types = asms[i].GetTypes(); }
				catch (ReflectionTypeLoadException ex) { types = ex.Types; }
				foreach (Type t in types) if (t != null && t.Name == name) { type = t; break; }
			}
			if (type != null) mTypes[name] = type;
			else mMissing.Add(name);
			return type;
		}

		/// <summary>
		/// Method of this name taking this many arguments, declared on the type or a base class (most derived first).
		/// </summary>

		static internal MethodInfo FindMethod (Type type, string name, int argCount)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + argCount;
			MethodInfo found;
			if (mMethods.TryGetValue(key, out found)) return found;

			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == argCount) { found = m; break; }
				}
			}
			mMethods[key] = found;
			return found;
		}

		/// <summary>
		/// Call the method with the arguments converted to its parameter types; exceptions are logged.
		/// </summary>

		static internal void Invoke (object target, MethodInfo method, object[] args)
		{
			ParameterInfo[] pars = method.GetParameters();
			object[] conv = new object[pars.Length];

			for (int i = 0; i < pars.Length; ++i)
			{
				object a = (args != null && i < args.Length) ? args[i] : null;
				conv[i] = (a != null && pars[i].ParameterType.IsInstanceOfType(a)) ? a : Serialization.ConvertValue(a, pars[i].ParameterType);
			}

			try { method.Invoke(target, conv); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
		}

		/// <summary>
		/// Call the named method on every script of every active object in the scene (kept objects included).
		/// </summary>

		static public void Broadcast (string methodName, params object[] parameters)
		{
			int argc = (parameters != null) ? parameters.Length : 0;
			System.Collections.Generic.List<MonoBehaviour> scripts = new System.Collections.Generic.List<MonoBehaviour>();

			foreach (GameObject root in Engine.GetRootGameObjects())
				if (root.activeInHierarchy) scripts.AddRange(root.GetComponentsInChildren<MonoBehaviour>());

			for (int i = 0; i < scripts.Count; ++i)
			{
				MonoBehaviour mb = scripts[i];
				if (mb == null || !mb.gameObject.activeInHierarchy) continue;
				MethodInfo m = FindMethod(mb.GetType(), methodName, argc);
				if (m != null) Invoke(mb, m, parameters);
			}
		}

		/// <summary>
		/// Instantiate the prefab at the Resources path as a child of the parent; null if there is no such prefab.
		/// </summary>

		static public GameObject AddChild (GameObject parent, string path)
		{
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab == null) return null;
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
			go.name = prefab.name;

			if (parent != null)
			{
				Transform t = go.transform;
				t.parent = parent.transform;
				t.localPosition = prefab.transform.localPosition;
				t.localRotation = prefab.transform.localRotation;
				t.localScale = prefab.transform.localScale;
				go.layer = parent.layer;
			}
			return go;
		}

		/// <summary>
		/// Add the prefab as a child and return its first T (the child is destroyed again if it has none).
		/// </summary>

		static public T AddChild<T> (GameObject parent, string path, Action<GameObject> onCreated = null) where T : Component
		{
			GameObject go = AddChild(parent, path);
			if (go == null) return null;
			T comp = go.GetComponentInChildren<T>();

			if (comp == null)
			{
				UnityEngine.Object.Destroy(go);
				return null;
			}
			if (onCreated != null) onCreated(go);
			return comp;
		}

		/// <summary>
		/// Add the prefab as a child and return all its T (the child is destroyed again if it has none).
		/// </summary>

		static public T[] AddChildren<T> (GameObject parent, string path, Action<GameObject> onCreated = null) where T : Component
		{
			GameObject go = AddChild(parent, path);
			if (go == null) return null;
			T[] comps = go.GetComponentsInChildren<T>();

			if (comps.Length == 0)
			{
				UnityEngine.Object.Destroy(go);
				return null;
			}
			if (onCreated != null) onCreated(go);
			return comps;
		}

		/// <summary>
		/// MD5 of the bytes as 32 lowercase hex digits.
		/// </summary>

		static public string GetMD5Hash (byte[] bytes)
		{
			byte[] hash = MD5.HashData(bytes);
			StringBuilder sb = new StringBuilder(32);
			for (int i = 0; i < hash.Length; ++i) sb.Append(hash[i].ToString("x2"));
			return sb.ToString();
		}
	}
}
