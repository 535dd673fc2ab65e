// Stand-in for UnityEngine's Resources and TextAsset (engine absent): prefabs from the start's builders, text files, placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Text or binary data loaded from the Resources folder.
	/// </summary>

	public class TextAsset : Object
	{
		byte[] mBytes = new byte[0];

		public TextAsset () { }
		internal TextAsset (byte[] bytes) { mBytes = bytes; }

		/// <summary>The data as UTF-8 text.</summary>
		public string text { get { return new UTF8Encoding(false).GetString(mBytes).TrimStart('\uFEFF'); } }

		/// <summary>The raw data.</summary>
		public byte[] bytes { get { return mBytes; } }

		public override string ToString () { return text; }
	}

	/// <summary>
	/// Loads assets by path: a GameObject is the prefab from the builder registered with Engine.RegisterPrefab (built
	/// once); a TextAsset is the file resourcesPath/path with extension .txt, .bytes, .csv or none; anything else is a
	/// blank placeholder of the asked type named after the path. Loaded assets are kept until Engine.Reset.
	/// </summary>

	static public class Resources
	{
		static Dictionary<string, Object> mCache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		static public T Load<T> (string path) where T : Object { return Load(path, typeof(T)) as T; }

		static public Object Load (string path, Type type)
		{
			string key = path + "|" + type.FullName;
			Object obj;
			if (mCache.TryGetValue(key, out obj) && obj) return obj;
			obj = null;
			Func<GameObject> build;
			string name = path.Substring(path.LastIndexOf('/') + 1);

			if ((type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)) && Engine.mPrefabs.TryGetValue(path, out build))
			{
				if (typeof(Component).IsAssignableFrom(type)) obj = ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
				else obj = BuildPrefab(build);
			}

			if (obj == null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string ext in new string[] { ".txt", ".bytes", ".csv", "" })
				{
					string file = Path.Combine(Engine.resourcesPath, path + ext);
					if (!File.Exists(file)) continue;
					obj = new TextAsset(File.ReadAllBytes(file));
					obj.mName = name;
					break;
				}
			}

			if (obj == null && type == typeof(GameObject))
			{
				obj = BuildPrefab(delegate () { return new GameObject(name); });
			}
			else if (obj == null && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Object) &&
				type != typeof(TextAsset) && !typeof(Component).IsAssignableFrom(type))
			{
				obj = (Object)Engine.New(type);
				obj.mName = name;
				obj.GetInstanceID();
			}

			if (obj != null) mCache[key] = obj;
			return obj;
		}

		/// <summary>Runs a prefab builder: what it creates is an asset, not part of the scene.</summary>

		static GameObject BuildPrefab (Func<GameObject> build)
		{
			++Engine.mBuildingPrefab;
			try { return build(); }
			finally { --Engine.mBuildingPrefab; }
		}

		/// <summary>Nothing to unload.</summary>
		static public AsyncOperation UnloadUnusedAssets () { return new AsyncOperation(); }

		/// <summary>Forgets every loaded asset (Engine.Reset).</summary>
		static internal void Clear ()
		{
			foreach (Object o in mCache.Values) Engine.DestroyNow(o);
			mCache.Clear();
		}
	}
}
