using UnityEngine;
using System.Collections.Generic;
using TNet;

namespace Drararix
{
	/// <summary>
	/// Marginally optimized methods for spawning game objects from source prefabs.
	/// </summary>

	public class DynamicRoot : MonoBehaviour
	{
		/// <summary>
		/// Lazily creates a "Dynamic Root" object on first use, so static calls never need one
		/// placed in the scene.
		/// </summary>
		static public DynamicRoot instance
		{
			get
			{
				if (mInst == null)
				{
					GameObject go = new GameObject("Dynamic Root");
					mInst = go.AddComponent<DynamicRoot>();
				}
				return mInst;
			}
		}

		static DynamicRoot mInst;
		Transform mTrans;
		Dictionary<Object, int> mPrefabToIndex = new Dictionary<Object, int>();
		Dictionary<string, int> mNameToIndex = new Dictionary<string, int>();
		BetterList<Entry> mList = new BetterList<Entry>();

		public class Entry
		{
			public Object prefab;
			public BetterList<GameObject> list;
		}

		void Awake()
		{
			mTrans = transform;

			// A second root adopts every child of the old one, pooled objects included, before the
			// old one is destroyed, so nothing parented under it is lost.
			if (mInst != null && mInst != this)
			{
				Transform trans = mInst.transform;
				Transform myTrans = mTrans;

				// Reparenting removes the child from this transform, so index 0 always holds the
				// next one until the count reaches zero.
				while (trans.childCount > 0)
				{
					Transform c = trans.GetChild(0);
					c.parent = myTrans;
				}
				Destroy(mInst.gameObject);
			}

			mInst = this;
			// Delayed recycling is polled every 0.2 seconds, so a delayed destroy can fire up to
			// about 0.2 seconds late.
			InvokeRepeating("PeriodicCleanup", 0.2f, 0.2f);
		}

		/// <summary>
		/// On destroy, reset the singleton reference.
		/// </summary>

		void OnDestroy()
		{
			if (mInst == this)
			{
				mInst = null;
				mNameToIndex.Clear();
				mPrefabToIndex.Clear();
				// The pools are dropped on destroy; objects parented to this root go down with it
				// anyway.
				mList.Release();
				Resources.UnloadUnusedAssets();
			}
		}

		/// <summary>
		/// Get the index used for the specified prefab.
		/// </summary>

		int GetIndex (GameObject prefab)
		{
			int index;
			return mPrefabToIndex.TryGetValue(prefab, out index) ? index : -1;
		}

		/// <summary>
		/// Get the index used for the specified prefab.
		/// </summary>

		int GetIndex (string prefabName)
		{
			int index;
			return mNameToIndex.TryGetValue(prefabName, out index) ? index : -1;
		}

		/// <summary>
		/// Gets the prefab entry.
		/// </summary>

		Entry GetEntry (Object obj)
		{
			if (obj == null) return null;

			// Really fast method -- uses dictionary for speed comparison.
			int index;
			// Each prefab maps to a slot in mList, so its pool of inactive copies is found without
			// scanning.
			if (mPrefabToIndex.TryGetValue(obj, out index)) return mList[index];

			// Slower method -- compares the slow way
			for (int i = 0; i < mList.size; ++i)
			{
				Entry ent = mList[i];

				if (ent.prefab == obj)
				{
					// A match found by scanning is cached so the next lookup takes the dictionary
					// path.
					mPrefabToIndex[obj] = i;
					return ent;
				}
			}

			// Prefab is not yet known
			Entry e = new Entry();
			e.prefab = obj;
			e.list = new BetterList<GameObject>();

			// Remember the name->index mapping
			mNameToIndex[obj.name] = mList.size;
			mPrefabToIndex[obj] = mList.size;

			// Cache this entry
			mList.Add(e);
			return e;
		}

		/// <summary>
		/// Gets the prefab entry using its resource path.
		/// </summary>

		Entry GetEntry (string path)
		{
			// Fastest method -- fast name search
			int index;
			if (mNameToIndex.TryGetValue(path, out index)) return mList[index];
			// Also accepts names stored with a "Prefabs/" prefix, so a short path reaches an entry
			// loaded by its full resource path.
			if (mNameToIndex.TryGetValue("Prefabs/" + path, out index)) return mList[index];

			// Slower method -- compares the slow way
			for (int i = 0; i < mList.size; ++i)
			{
				Entry ent = mList[i];

				if (ent.prefab != null && ent.prefab.name == path)
				{
					mNameToIndex[path] = i;
					return mList[i];
				}
			}

			// Prefab is not yet known
			GameObject go = Resources.Load(path, typeof(GameObject)) as GameObject;

			// A failed load is still cached as an entry with a null prefab, so later calls with
			// the same path skip Resources.Load and make empty objects.
			if (go == null)
			{
				Debug.LogError("Unable to load '" + path + "' from the Resources folder", this);
			}

			Entry e = new Entry();
			e.prefab = go;
			e.list = new BetterList<GameObject>();

			// Remember the name->index mapping
			mNameToIndex[path] = mList.size;
			// Only a loaded prefab is keyed by object; a null prefab would be an invalid
			// dictionary key.
			if (go != null) mPrefabToIndex[go] = mList.size;

			// Cache this entry
			mList.Add(e);
			return e;
		}

		/// <summary>
		/// Quickly create a new empty game object.
		/// </summary>

		static public GameObject CreateEmpty (string childName)
		{
			GameObject newGO = new GameObject(childName);
			newGO.transform.parent = instance.mTrans;
			return newGO;
		}

		/// <summary>
		/// Create a new object from the specified prefab.
		/// </summary>

		static public GameObject Create (Object obj)
		{
			return Create(instance.mTrans, obj, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Create a new object from the specified prefab.
		/// </summary>

		static public GameObject Create (Object obj, Vector3 pos, Quaternion rot, bool resetTween = false)
		{
			return Create(instance.mTrans, obj, pos, rot, resetTween);
		}

		/// <summary>
		/// Create a new object from the specified prefab.
		/// </summary>

		static GameObject Create (Transform parent, Object obj)
		{
			return Create(parent, obj, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Create a new object from the specified prefab.
		/// </summary>

		static GameObject Create (Transform parent, Object obj, Vector3 pos, Quaternion rot, bool resetTween = false)
		{
			GameObject go = null;

			if (obj != null)
			{
				Entry ent = instance.GetEntry(obj);

				if (ent != null && ent.list.size > 0) go = ent.list.Pop();

				// The pool may hold references to objects Unity already destroyed; the implicit
				// bool check treats those as missing and instantiates fresh.
				if (!go)
				{
					if (obj is GameObject)
					{
						go = Instantiate(obj, pos, rot) as GameObject;
						// The instance keeps the prefab name, not "(Clone)", because recycling
						// finds the pool by name.
						go.name = obj.name;
					}
					else go = new GameObject(obj.name);
				}

				Transform t = go.transform;
				t.position = pos;
				t.rotation = rot;
				// Parenting comes after the position and rotation are set, so they stay
				// world-space values.
				t.parent = parent;
				go.SetActive(true);

				// A recycled object may hold a finished tween; rewinding it makes it play again
				// like a new spawn.
				if (resetTween)
				{
					UITweener tw = go.GetComponent<UITweener>();

					if (tw != null)
					{
						tw.ResetToBeginning();
						tw.PlayForward();
					}
				}
			}
			return go;
		}

		/// <summary>
		/// Create a new object from the specified resource path.
		/// </summary>

		static public GameObject Create (string path)
		{
			return Create(instance.mTrans, path, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Create a new object from the specified resource path.
		/// </summary>

		static public GameObject Create (string path, Vector3 pos, Quaternion rot)
		{
			return Create(instance.mTrans, path, pos, rot);
		}

		/// <summary>
		/// Create a new object from the specified resource path.
		/// </summary>

		static GameObject Create (Transform parent, string path)
		{
			return Create(parent, path, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Create a new object from the specified resource path.
		/// </summary>

		static GameObject Create (Transform parent, string path, Vector3 pos, Quaternion rot)
		{
			GameObject go = null;

			if (!string.IsNullOrEmpty(path))
			{
				Entry ent = instance.GetEntry(path);

				if (ent != null && ent.prefab != null)
				{
					if (ent.list.size > 0) go = ent.list.Pop();

					if (!go)
					{
						go = Instantiate(ent.prefab, pos, rot) as GameObject;
						// Named by path so that recycling returns it to this path's pool.
						go.name = path;
					}
				}
				else
				{
					go = new GameObject(path);
				}
			}
			else
			{
				// With an empty or null path a bare object is still returned, never null.
				go = new GameObject(path);
			}

			Transform t = go.transform;
			t.position = pos;
			t.rotation = rot;
			t.parent = parent;
			go.SetActive(true);
			return go;
		}

		/// <summary>
		/// Recycle an object, pushing it into the cache.
		/// </summary>

		static public void Destroy (GameObject go)
		{
			// Disabled and reparented first, then pushed; a pooled object stays inactive until
			// Create pops it.
			if (go)
			{
				go.SetActive(false);
				go.transform.parent = instance.mTrans;

				// The pool comes from go.name, so renaming a spawned object sends it to a
				// different pool or makes a new entry.
				Entry ent = mInst.GetEntry(go.name);

				// Pushing the same object twice would let two Create calls hand it out at once.
				if (ent.list.Contains(go))
				{
					Debug.LogError("Item already present", go);
					return;
				}

				ent.list.Add(go);
			}
		}

		class DelayedDestroy
		{
			public GameObject go;
			public float time;
		}

		static TNet.List<DelayedDestroy> mDelayed = new TNet.List<DelayedDestroy>();
		static TNet.List<DelayedDestroy> mUnused = new TNet.List<DelayedDestroy>();

		/// <summary>
		/// Delayed destruction -- useful and faster than Unity's for particle effects.
		/// </summary>

		static public void Destroy (GameObject go, float delay)
		{
			// Records are reused from mUnused to avoid allocating one per call.
			DelayedDestroy dd = mUnused.Pop() ?? new DelayedDestroy();
			dd.go = go;
			// The deadline uses scaled time, so it stretches while Time.timeScale is reduced.
			dd.time = Time.time + delay;
			mDelayed.Add(dd);
		}

		/// <summary>
		/// Process delayed deletions.
		/// </summary>

		void PeriodicCleanup ()
		{
			float time = Time.time;

			// The index advances only when nothing is removed, since RemoveAt shifts the next
			// record into slot i.
			for (int i = 0; i < mDelayed.size; )
			{
				DelayedDestroy dd = mDelayed[i];

				// Strictly earlier than now, so a zero delay still waits until the next cleanup
				// tick.
				if (dd.time < time)
				{
					// Recycles into the pool rather than destroying the object.
					Destroy(dd.go);
					dd.go = null;
					mUnused.Add(dd);
					mDelayed.RemoveAt(i);
				}
				else ++i;
			}
		}
	}
}
