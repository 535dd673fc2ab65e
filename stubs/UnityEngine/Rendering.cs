// Stand-in for UnityEngine's renderers, meshes, materials, shaders, lights and render settings (engine absent): state only, nothing is drawn; meshes combine for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	/// <summary>
	/// Base of the components that draw something.
	/// </summary>

	public class Renderer : Component
	{
		[SerializeField] bool mEnabled = true;
		[SerializeField] Material[] mMaterials = new Material[0];
		[NonSerialized] bool mInstanced = false;

		public bool castShadows = true;

		/// <summary>
		/// Disabled renderers are not drawn.
		/// </summary>

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		/// <summary>
		/// Whether a camera would draw it: enabled on an active object.
		/// </summary>

		public bool isVisible { get { return mEnabled && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set
			{
				if (mMaterials.Length == 0) mMaterials = new Material[1];
				mMaterials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mMaterials.Clone(); }
			set { mMaterials = (value != null) ? (Material[])value.Clone() : new Material[0]; mInstanced = false; }
		}

		/// <summary>
		/// This renderer's own copy of its first material (made on first use, as the engine does).
		/// </summary>

		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; mInstanced = true; }
		}

		/// <summary>
		/// This renderer's own copies of its materials.
		/// </summary>

		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set { sharedMaterials = value; mInstanced = true; }
		}

		void Instance ()
		{
			if (mInstanced) return;
			mInstanced = true;

			for (int i = 0; i < mMaterials.Length; ++i)
			{
				if (mMaterials[i] == null) continue;
				Material m = new Material(mMaterials[i]);
				m.name = mMaterials[i].name + " (Instance)";
				mMaterials[i] = m;
			}
		}

		/// <summary>
		/// World box around what it draws.
		/// </summary>

		public Bounds bounds
		{
			get
			{
				Mesh mesh = drawnMesh;
				Transform t = transform;
				if (mesh == null) return new Bounds(t.position, Vector3.zero);
				Bounds lb = mesh.bounds;
				Vector3 mn = lb.min, mx = lb.max;
				Bounds result = new Bounds(t.TransformPoint(lb.center), Vector3.zero);

				for (int i = 0; i < 8; ++i)
					result.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
				return result;
			}
		}

		internal virtual Mesh drawnMesh { get { return null; } }
	}

	/// <summary>
	/// Draws the mesh of the MeshFilter beside it.
	/// </summary>

	public class MeshRenderer : Renderer
	{
		internal override Mesh drawnMesh
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				return (mf != null) ? mf.sharedMesh : null;
			}
		}
	}

	/// <summary>
	/// Draws a mesh bent by bones.
	/// </summary>

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
		public bool updateWhenOffscreen = false;

		internal override Mesh drawnMesh { get { return sharedMesh; } }
	}

	/// <summary>
	/// Holds the mesh a MeshRenderer draws.
	/// </summary>

	public class MeshFilter : Component
	{
		[SerializeField] Mesh mMesh;
		[NonSerialized] bool mInstanced = false;

		public Mesh sharedMesh { get { return mMesh; } set { mMesh = value; mInstanced = false; } }

		/// <summary>
		/// This filter's own copy of its mesh (made on first use).
		/// </summary>

		public Mesh mesh
		{
			get
			{
				if (!mInstanced && mMesh != null)
				{
					Mesh copy = mMesh.Copy();
					copy.name = mMesh.name + " Instance";
					mMesh = copy;
				}
				mInstanced = true;
				return mMesh;
			}
			set { mMesh = value; mInstanced = true; }
		}
	}

	/// <summary>
	/// Weights of up to four bones on one vertex.
	/// </summary>

	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
	}

	/// <summary>
	/// One mesh and its placement for Mesh.CombineMeshes.
	/// </summary>

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	/// <summary>
	/// Triangle mesh: vertices, triangles and their per-vertex data. The array getters return copies.
	/// </summary>

	public sealed class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0];
		Vector3[] mNormals = new Vector3[0];
		Vector4[] mTangents = new Vector4[0];
		Vector2[] mUV = new Vector2[0];
		Vector2[] mUV2 = new Vector2[0];
		Color[] mColors = new Color[0];
		BoneWeight[] mWeights = new BoneWeight[0];
		Matrix4x4[] mBindposes = new Matrix4x4[0];
		List<int[]> mSubMeshes = new List<int[]>() { new int[0] };
		Bounds mBounds;

		public Mesh () { }

		public Vector3[] vertices { get { return (Vector3[])mVertices.Clone(); } set { mVertices = Copy(value); RecalculateBounds(); } }
		public Vector2[] uv { get { return (Vector2[])mUV.Clone(); } set { mUV = Copy(value); } }
		public BoneWeight[] boneWeights { get { return (BoneWeight[])mWeights.Clone(); } set { mWeights = Copy(value); } }
		public Matrix4x4[] bindposes { get { return (Matrix4x4[])mBindposes.Clone(); } set { mBindposes = Copy(value); } }
		public int vertexCount { get { return mVertices.Length; } }
		public Bounds bounds { get { return mBounds; } set { mBounds = value; } }

		/// <summary>
		/// A separate copy of this mesh.
		/// </summary>

		internal Mesh Copy ()
		{
			Mesh m = (Mesh)MemberwiseClone();
			m.mID = ++mNextID;
			m.mSubMeshes = new List<int[]>(mSubMeshes);
			return m;
		}

		static T[] Copy<T> (T[] a) { return (a != null) ? (T[])a.Clone() : new T[0]; }

		/// <summary>
		/// All triangles of all sub-meshes. Setting makes one sub-mesh.
		/// </summary>

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in mSubMeshes) all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				mSubMeshes.Clear();
				mSubMeshes.Add(Copy(value));
			}
		}

		/// <summary>
		/// Remove everything.
		/// </summary>

		public void Clear ()
		{
			mVertices = new Vector3[0]; mNormals = new Vector3[0]; mTangents = new Vector4[0];
			mUV = new Vector2[0]; mUV2 = new Vector2[0]; mColors = new Color[0];
			mWeights = new BoneWeight[0]; mBindposes = new Matrix4x4[0];
			mSubMeshes.Clear();
			mSubMeshes.Add(new int[0]);
			mBounds = new Bounds();
		}

		/// <summary>
		/// Box around the vertices.
		/// </summary>

		public void RecalculateBounds ()
		{
			if (mVertices.Length == 0) { mBounds = new Bounds(); return; }
			Vector3 mn = mVertices[0], mx = mVertices[0];
			foreach (Vector3 v in mVertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
			mBounds.SetMinMax(mn, mx);
		}

		/// <summary>
		/// Vertex normals: the area-weighted average of the faces around each vertex.
		/// </summary>

		public void RecalculateNormals ()
		{
			Vector3[] n = new Vector3[mVertices.Length];

			foreach (int[] tris in mSubMeshes)
			{
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
					Vector3 face = Vector3.Cross(mVertices[b] - mVertices[a], mVertices[c] - mVertices[a]);
					n[a] += face; n[b] += face; n[c] += face;
				}
			}
			for (int i = 0; i < n.Length; ++i) n[i] = n[i].normalized;
			mNormals = n;
		}

		public void CombineMeshes (CombineInstance[] combine) { CombineMeshes(combine, true, true); }

		/// <summary>
		/// Make this mesh from the given meshes, each moved by its matrix (one sub-mesh each unless merged).
		/// </summary>

		public void CombineMeshes (CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>(), uvs2 = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			bool hasNormals = true, hasUV = true, hasUV2 = true, hasColors = true;

			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				int baseIndex = verts.Count;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				foreach (Vector3 v in m.mVertices) verts.Add(mat.MultiplyPoint3x4(v));

				hasNormals &= m.mNormals.Length == m.mVertices.Length;
				hasUV &= m.mUV.Length == m.mVertices.Length;
				hasUV2 &= m.mUV2.Length == m.mVertices.Length;
				hasColors &= m.mColors.Length == m.mVertices.Length;
				if (hasNormals) foreach (Vector3 n in m.mNormals) norms.Add(mat.MultiplyVector(n).normalized);
				if (hasUV) uvs.AddRange(m.mUV);
				if (hasUV2) uvs2.AddRange(m.mUV2);
				if (hasColors) cols.AddRange(m.mColors);

				int sub = Mathf.Clamp(ci.subMeshIndex, 0, m.mSubMeshes.Count - 1);
				int[] src = m.mSubMeshes[sub];
				int[] tris = new int[src.Length];
				for (int i = 0; i < src.Length; ++i) tris[i] = src[i] + baseIndex;
				if (mergeSubMeshes) merged.AddRange(tris);
				else subs.Add(tris);
			}

			Clear();
			mVertices = verts.ToArray();
			if (hasNormals) mNormals = norms.ToArray();
			if (hasUV) mUV = uvs.ToArray();
			if (hasUV2) mUV2 = uvs2.ToArray();
			if (hasColors) mColors = cols.ToArray();
			mSubMeshes.Clear();
			if (mergeSubMeshes || subs.Count == 0) mSubMeshes.Add(merged.ToArray());
			else mSubMeshes.AddRange(subs);
			RecalculateBounds();
		}
	}

	/// <summary>
	/// A shader, known by name only.
	/// </summary>

	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> mShaders = new Dictionary<string, Shader>();
		static Dictionary<string, object> mGlobals = new Dictionary<string, object>();

		Shader () { }

		/// <summary>
		/// The shader of that name (every name is known).
		/// </summary>

		static public Shader Find (string name)
		{
			Shader s;

			if (!mShaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				mShaders[name] = s;
			}
			return s;
		}

		static public void SetGlobalColor (string propertyName, Color color) { mGlobals[propertyName] = color; }
		static public void SetGlobalFloat (string propertyName, float value) { mGlobals[propertyName] = value; }
	}

	/// <summary>
	/// Shader settings: named colours, floats, vectors and textures.
	/// </summary>

	public class Material : Object
	{
		Dictionary<string, object> mProps = new Dictionary<string, object>();

		public Shader shader;
		public int renderQueue = 2000;

		Material () { }
		public Material (Shader shader) { this.shader = shader; }

		/// <summary>
		/// Copy of another material.
		/// </summary>

		public Material (Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			mProps = new Dictionary<string, object>(source.mProps);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T> (string name, T fallback)
		{
			object o;
			return (mProps.TryGetValue(name, out o) && o is T) ? (T)o : fallback;
		}

		public void SetColor (string propertyName, Color color) { mProps[propertyName] = color; }
		public Color GetColor (string propertyName) { return Get(propertyName, propertyName == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f)); }
		public void SetFloat (string propertyName, float value) { mProps[propertyName] = value; }
		public float GetFloat (string propertyName) { return Get(propertyName, 0f); }
		public void SetVector (string propertyName, Vector4 vector) { mProps[propertyName] = vector; }
		public Vector4 GetVector (string propertyName) { return Get(propertyName, Vector4.zero); }
		public void SetTexture (string propertyName, Texture texture) { mProps[propertyName] = texture; }
		public Texture GetTexture (string propertyName) { return Get<Texture>(propertyName, null); }
	}

	/// <summary>
	/// A light. Its settings are kept; nothing is lit.
	/// </summary>

	public sealed class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows = LightShadows.None;
	}

	/// <summary>
	/// Scene-wide render settings.
	/// </summary>

	public sealed class RenderSettings : Object
	{
		static public Material skybox;
	}

	/// <summary>
	/// Graphics quality settings.
	/// </summary>

	public sealed class QualitySettings : Object
	{
		static public int antiAliasing = 0;
		static public int vSyncCount = 1;
	}

	/// <summary>
	/// Editor drawing helpers: nothing is drawn here.
	/// </summary>

	public sealed class Gizmos
	{
		static public Color color = Color.white;
		static public Matrix4x4 matrix = Matrix4x4.identity;

		static public void DrawCube (Vector3 center, Vector3 size) { }
		static public void DrawWireCube (Vector3 center, Vector3 size) { }
		static public void DrawWireSphere (Vector3 center, float radius) { }
	}
}
