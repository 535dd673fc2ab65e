/*
 * Keeps one root GameObject as a parent for spawned objects, created lazily by the static instance
 * property when none exists. A second GameRoot that awakens takes over every child of the previous
 * one and destroys it, so spawned objects survive the swap. The AddChild overloads instantiate a
 * prefab, or an empty object when there is none, parent it under the root and activate it.
 */
using UnityEngine;

[AddComponentMenu("Common/Game Root")]
public class GameRoot : MonoBehaviour
{
	static GameRoot mInst;

	Transform mTrans;
	
	static public GameRoot instance
	{
		get
		{
			// Lazy creation means any AddChild call works even if no root was placed in the scene.
			if (mInst == null)
			{
				GameObject go = new GameObject("Game Root");
				mInst = go.AddComponent<GameRoot>();
			}
			return mInst;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
				mTrans = transform;
			return mTrans;
		}
	}

	void Awake ()
	{
		if (mInst != null && mInst != this)
		{
			Transform oldParent = mInst.transform;
			Transform newParent = cachedTransform;

			// GetChild(0) is taken each pass because reparenting removes that child from the old
			// list, so childCount drops by one until the loop ends.
			while (oldParent.childCount > 0)
			{
				Transform child = oldParent.GetChild(0);
				child.parent = newParent;
			}
			Destroy(mInst.gameObject);
		}
		mInst = this;
	}

	static public GameObject AddChild (string childName)
	{
		GameObject go = AddChild(instance.cachedTransform, null);
		go.name = childName;
		return go;
	}

	static public GameObject AddChild (GameObject prefab)
	{
		return AddChild(instance.cachedTransform, prefab);
	}

	static public GameObject AddChild (GameObject prefab, Vector3 pos, Quaternion rot)
	{
		return AddChild(instance.cachedTransform, prefab, pos, rot);
	}

	static protected GameObject AddChild (Transform parent, GameObject prefab)
	{
		GameObject go = null;

		if (prefab != null) go = Instantiate(prefab) as GameObject;
		// Also covers a failed or non-GameObject instantiate, so the caller always receives an
		// object.
		if (go == null) go = new GameObject("New Object");

		Transform t = go.transform;
		if (parent != null) t.parent = parent;
		// Forces the clone active even when the prefab was saved inactive.
		go.SetActive(true);
		return go;
	}

	static protected GameObject AddChild (Transform parent, GameObject prefab, Vector3 pos, Quaternion rot)
	{
		GameObject go = null;

		if (prefab != null) go = Instantiate(prefab, pos, rot) as GameObject;
		if (go == null) go = new GameObject("New Object");

		Transform t = go.transform;
		if (parent != null) t.parent = parent;
		go.SetActive(true);
		return go;
	}

	static public void CreateMarker (Vector3 pos)
	{
		// The marker is not parented under the root, and nothing happens if the resource cannot be
		// loaded.
		GameObject prefab = Resources.Load<GameObject>("Prefabs/Marker");

		if (prefab != null)
		{
			Instantiate(prefab, pos, Quaternion.identity);
		}
	}
}
