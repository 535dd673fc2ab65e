using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Merges the meshes of the object's children into one mesh per material, held by a new child, so that many
/// small pieces (fences, crates, trees) draw as a few. The pieces' own renderers are switched off, or destroyed.
/// </summary>

public class MergeMeshes : MonoBehaviour
{
	[System.NonSerialized] bool mMerged = false;

	/// <summary>
	/// Merge the child meshes (once). 'destroyOriginals' destroys the pieces' renderers and mesh filters
	/// instead of only disabling the renderers.
	/// </summary>

	public void Merge (bool destroyOriginals)
	{
		if (mMerged) return;
		mMerged = true;

		Transform root = transform;
		Matrix4x4 toLocal = root.worldToLocalMatrix;
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		Dictionary<Material, List<CombineInstance>> groups = new Dictionary<Material, List<CombineInstance>>();
		List<Material> order = new List<Material>();
		List<MeshFilter> used = new List<MeshFilter>();

		for (int i = 0; i < filters.Length; ++i)
		{
			MeshFilter mf = filters[i];
			MeshRenderer mr = mf.GetComponent<MeshRenderer>();
			if (mr == null || !mr.enabled || mf.sharedMesh == null || mr.sharedMaterial == null) continue;

			Material mat = mr.sharedMaterial;
			List<CombineInstance> list;

			if (!groups.TryGetValue(mat, out list))
			{
				list = new List<CombineInstance>();
				groups.Add(mat, list);
				order.Add(mat);
			}

			CombineInstance ci = new CombineInstance();
			ci.mesh = mf.sharedMesh;
			ci.transform = toLocal * mf.transform.localToWorldMatrix;
			list.Add(ci);
			used.Add(mf);
		}

		if (used.Count < 2) return;

		for (int i = 0; i < order.Count; ++i)
		{
			Mesh mesh = new Mesh();
			mesh.name = "Merged Mesh";
			mesh.CombineMeshes(groups[order[i]].ToArray(), true, true);

			GameObject go = new GameObject("Merged Mesh");
			go.layer = gameObject.layer;
			Transform t = go.transform;
			t.parent = root;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = order[i];
		}

		for (int i = 0; i < used.Count; ++i)
		{
			MeshFilter mf = used[i];
			MeshRenderer mr = mf.GetComponent<MeshRenderer>();

			if (destroyOriginals)
			{
				Destroy(mr);
				Destroy(mf);
			}
			else mr.enabled = false;
		}
	}
}
