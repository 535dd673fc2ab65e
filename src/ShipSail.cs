using UnityEngine;
using TNet;

/// <summary>
/// Ship sail controller. The cloth is expected to have been assigned to a very small area,
/// such as a single polygon or a line. The reason for this is that Unity's cloth physics are
/// not 100% accurate, so the wind won't often end up looking correct, unless the cloth is really small and simple.
/// A basic sheet of cloth (a plane, a quad) is suggested.
/// </summary>

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class ShipSail : MonoBehaviour
{
	/// <summary>
	/// Enum representing the anchors.
	/// </summary>

	public enum AnchorSide
	{
		None = 0,
		Left = 1,
		Right = 2,
		Back = 3,
		Front = 4,
		Up = 5,
		Down = 6,
	}

    // Effect the external forces have on the cloth
	[Range(0f, 50f)] public float externalStrength = 50f;
    // Effect of the random forces on the cloth
	[Range(0f, 50f)] public float randomStrength = 10f;

	// Side the cloth will be anchored to. Use 'None' if you're planning to skin the cloth meshes.
	public AnchorSide anchorSide = AnchorSide.Right;

	// [0-1] range. 
	[Range(0f, 1f)] public float slack = 1f;

	// Given the new method of setting up the cloth, the defaults are as follows:
	// http://forum.unity3d.com/threads/scripting-reference-for-collider-component-especially-for-cloth-simulation.295764/
	public float bendingStiffness = 0.5f;
	public float stretchingStiffness = 1f;
	public float thickness = 0.001f;

	public bool hasMast;
	public float[] clothCoefficients;
	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Renderer mRen;
	[System.NonSerialized] protected Cloth mCloth;
	[System.NonSerialized] protected GameShip mShip;
	[System.NonSerialized] protected Material[] mMats;
	[System.NonSerialized] protected Rigidbody mRb;

	/// <summary>
	/// Coefficients are cached per mesh across all sails, so sails sharing a mesh reuse the first
	/// computed set.
	/// </summary>
	static System.Collections.Generic.Dictionary<Mesh, ClothSkinningCoefficient[]> mCoeffs = new System.Collections.Generic.Dictionary<Mesh, ClothSkinningCoefficient[]>();

	/// <summary>
	/// Notification called from Ship Reposition.
	/// </summary>

	public void OnRepositionStart ()
	{
		// The cloth has to be disabled while repositioning, otherwise the vertices will be all over the place
		if (mCloth != null) mCloth.enabled = false;
	}

	/// <summary>
	/// Notification called from Ship Reposition.
	/// </summary>

	public void OnRepositionEnd ()
	{
		// Re-enable the cloth after repositioning
		if (mEnabled && mCloth != null) mCloth.enabled = true;
	}

	/// <summary>
	/// Set the cloth as either visible or hidden.
	/// </summary>

	void SetVisible (bool vis)
	{
		// Wind accelerations are zeroed unless the rigidbody is kinematic, so a re-enabled cloth
		// starts without a stale push.
		if (mRb == null || !mRb.isKinematic)
		{
			if (mCloth != null)
			{
				mCloth.externalAcceleration = Vector3.zero;
				mCloth.randomAcceleration = Vector3.zero;
			}
		}

		if (vis)
		{
			if (mCloth != null) mCloth.enabled = true;
			mRen.enabled = true;
		}
		else if (mCloth != null) mCloth.enabled = false;
	}

	/// <summary>
	/// Whether the cloth is used based on the graphics settings.
	/// </summary>

	bool useCloth { get { return GraphicsQuality.level > 0.35f; } }

	/// <summary>
	/// Enable or disable the cloth.
	/// </summary>

	void SetCloth (bool val)
	{
		// Delete the cloth if this ship shouldn't have it.
		if (!val)
		{
			if (mCloth != null)
			{
				Destroy(mCloth);
				mCloth = null;
			}
		}
		else if (mCloth == null)
		{
			// The cloth is built at runtime, so stiffness and thickness come from the inspector
			// fields rather than a saved component.
			mCloth = gameObject.AddComponent<SkinnedCloth>();
			mCloth.damping = 0f;
			mCloth.bendingStiffness = bendingStiffness;
			mCloth.stretchingStiffness = stretchingStiffness;
			mCloth.thickness = thickness;
			mCloth.useGravity = true;
			mCloth.selfCollision = false;

			int v0 = mCloth.vertices.Length;
			int v1 = GetComponent<SkinnedMeshRenderer>().sharedMesh.vertexCount;

			// Verify that the cloth's vertex count matches the model's vertex count.
			// For some reason Unity doesn't allow this to happen at times, but then it still lets you query vertices...
			// If they don't match, the cloth will be discarded.
			if (v0 != v1)
			{
				Debug.LogError("Unity derped. Cloth reports " + v0 + " vertices, when in reality there should be " + v1, this);
				GraphicsQuality.onChange -= OnGraphics;
				Destroy(mCloth);
				mCloth = null;
				return;
			}
			
			UpdateClothCoefficients();
		}
	}

#region Initialization
	[System.NonSerialized] bool mStarted = false;

	void OnEnable () { if (mStarted) Register(); }
	void OnDisable () { GraphicsQuality.onChange -= OnGraphics; }

	static Material mMat0;
	static Material mMat1;

	void Register ()
	{
		GraphicsQuality.onChange += OnGraphics;

		// The ship is looked up again only after Start, since before it the parent hierarchy may
		// not be final.
		if (mStarted)
		{
			mShip = NGUITools.FindInParents<GameShip>(gameObject);
			if (mShip != null) mRb = mShip.rigidbody;
		}

		// If all has been assigned, it should mean that this ship is ready to be initialized
		if (mShip != null && mRen != null)
		{
			// The ship supplies its own material instances, which OnWillRenderObject later tints
			// per frame.
			mMats = mShip.GetMaterials(mRen.sharedMaterials);
			mRen.sharedMaterials = mMats;
		}
	}

	static int mLayer = -1;

	protected virtual void OnInit ()
	{
		if (mLayer == -1) mLayer = LayerMask.NameToLayer("Sail Cloth");
		if (mMat0 == null) mMat0 = Resources.Load<Material>("Models/Cloth/Sails - Front");
		if (mMat1 == null) mMat1 = Resources.Load<Material>("Models/Cloth/Sails - Back");

		// Resources provide shared assets
		gameObject.layer = mLayer;
		Renderer ren = GetComponent<Renderer>();
		if (ren != null) ren.sharedMaterials = new Material[] { mMat0, mMat1 };
	}
#endregion

	void OnApplicationFocus (bool focus)
	{
		// Every time the cloth is un-paused in single player mode, update the cloth's graphical setting
		if (focus && Application.isPlaying && TNServerInstance.isActive && TNManager.players.size == 0)
		{
			OnGraphics();
		}
	}

	void OnGraphics ()
	{
		// Forcing mEnabled to false makes the next Update treat the state as changed and call
		// SetVisible again.
		mEnabled = false;
		SetCloth(useCloth);

		if (mCloth != null)
		{
			if (mRen != null) mRen.enabled = false;
			mCloth.externalAcceleration = Vector3.zero;
			mCloth.randomAcceleration = Vector3.zero;
			mCloth.enabled = false;
		}
	}

	protected virtual void Start ()
	{
		if (!Application.isPlaying) return;
		mTrans = transform;
		mRen = GetComponent<Renderer>();
		mCloth = GetComponent<Cloth>();
		mStarted = true;

		mShip = NGUITools.FindInParents<GameShip>(gameObject);
		if (mShip != null) mRb = mShip.rigidbody;
		OnInit();
		Register();

		SetCloth(useCloth);

		if (mCloth != null)
		{
			SkinnedCloth skinned = mCloth as SkinnedCloth;

			if (skinned != null)
			{
				skinned.worldAccelerationScale = 0f;
				skinned.worldVelocityScale = 0f;
			}
		}
	}

	[System.NonSerialized] bool mEnabled = true;

	void Update ()
	{
		if (Application.isPlaying)
		{
			// Only update if not kinematic
			bool go = (Time.timeScale != 0f && (mRb == null || !mRb.isKinematic));

			if (mEnabled != go)
			{
				mEnabled = go;
				SetVisible(mEnabled);
			}
			else if (mEnabled && mCloth != null)
			{
				Vector3 windDir;
				float windSpeed;
				GameWind.GetAt(mTrans.position, out windDir, out windSpeed, false);

				// Update the acceleration based on the wind speed
				Vector3 accel = windDir * windSpeed;
				// Both strengths scale the same wind vector. For example, wind speed 2 along +x
				// with the defaults gives an external acceleration of 100 and a random one of 20.
				mCloth.externalAcceleration = accel * externalStrength;
				mCloth.randomAcceleration = accel * randomStrength;
			}
		}
	}

	[System.NonSerialized] Texture2D mCachedSail;
	[System.NonSerialized] Texture2D mCachedSymbol;
	[System.NonSerialized] string mLastSymName;
	[System.NonSerialized] float mMaskEffect = 1.0f;

	protected virtual void OnWillRenderObject ()
	{
		if (mShip != null && mMats != null)
		{
			bool ghost = mShip.isGhost;
			// Ghost ships render as if at quarter health. Cutoff goes from 0.6 at zero health to 0
			// at full, for example 0.45 for a ghost.
			float health = ghost ? 0.25f : mShip.secondaryHealth;
			float cutoff = Mathf.Lerp(0.6f, 0f, health);
			Color col = mShip.sailColor0;
			Color sym = mShip.sailColor1;

			if (mCachedSymbol == null || mLastSymName != mShip.symbolTex)
			{
				mLastSymName = mShip.symbolTex;
				mCachedSymbol = ShipCloth.GetSymbol(mShip.symbolTex);
				// Symbol names ending in RGB turn the mask effect off.
				mMaskEffect = mLastSymName.EndsWith("RGB") ? 0.0f : 1.0f;
			}

			Texture2D sails = ShipCloth.GetSails(col, mMaskEffect);

			if (mCachedSail == null || mCachedSail != sails)
			{
				mCachedSail = sails;
			}

			for (int i = 0; i < mMats.Length; ++i)
			{
				Material mat = mMats[i];
				if (mat == null) continue;

				mat.SetFloat("_Cutoff", cutoff);

				if (ghost)
				{
					mat.SetColor("_Color", Color.white);
					mat.SetColor("_Symbol", Color.white);
				}
				else
				{
					mat.SetColor("_Color", col);
					mat.SetColor("_Symbol", sym);
				}

				mat.SetFloat("_MaskEffect", mMaskEffect);
				mat.SetTexture("_SymbolMap", mCachedSymbol);
				mat.mainTexture = mCachedSail;
			}
		}
		else
		{
			// Without a ship, global defaults keep the sail shader from showing leftover colours.
			Shader.SetGlobalColor("_Color", Color.white);
			Shader.SetGlobalColor("_Symbol", Color.black);
		}
	}

	/// <summary>
	/// Destroy the cloth component, leaving only the static mesh.
	/// </summary>

	public void DestroyCloth ()
	{
		if (mCloth != null)
		{
			// This assumes the renderer is a SkinnedMeshRenderer, which RequireComponent
			// guarantees on this object.
			SkinnedMeshRenderer skin = renderer as SkinnedMeshRenderer;
			skin.updateWhenOffscreen = false;
			skin.enabled = false;

			// Disable the cloth component
			mCloth.enabled = false;

			// Since the physics will be disabled as soon as this component is destroyed,
			// null-ing out the mesh will prevent it from showing up in the corner.
			skin.sharedMesh = null;
			skin.sharedMaterials = new Material[0];

			// Move this object away as we're not going to be destroying it
			Transform t = transform;
			// The object is moved rather than destroyed, so only this script is removed.
			transform.parent = Drararix.DynamicRoot.instance.transform;
			t.position = new Vector3(0f, 100f, 0f);
			mCloth = null;
			Destroy(this);
		}
	}

	/// <summary>
	/// Calculate the cloth coefficients using the specified mesh.
	/// </summary>

	float[] UpdateClothCoefficients ()
	{
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();

		if (skin == null)
		{
			Debug.LogWarning("Missing a skinned mesh renderer", this);
			return null;
		}

		// Fetch the mesh and the cloth
		Mesh mesh = skin.sharedMesh;
		SkinnedCloth scCloth = GetComponent<SkinnedCloth>();

		// Fetch the cloth coefficients
		ClothSkinningCoefficient[] cc = null;

		// The cached set is used only while its length still matches the mesh's vertex count.
		if (mCoeffs.TryGetValue(mesh, out cc) && cc != null && cc.Length == mesh.vertexCount)
		{
			if (scCloth != null) scCloth.coefficients = cc;

			if (clothCoefficients == null || clothCoefficients.Length != cc.Length)
			{
				clothCoefficients = new float[cc.Length];
				for (int i = 0, imax = cc.Length; i < imax; ++i) clothCoefficients[i] = cc[i].maxDistance;
			}
			return clothCoefficients;
		}

		// Make sure we have a correctly sized coefficient array
		if (clothCoefficients == null || clothCoefficients.Length == 0 || clothCoefficients.Length != mesh.vertexCount)
		{
			// With no anchor side, coefficients can't be derived, so a combined sail depends on
			// the array set on it.
			if (anchorSide == AnchorSide.None)
			{
				Debug.LogWarning("Anchor side has not been set", this);
				return null;
			}

			clothCoefficients = CalculateClothCoefficients(mesh, anchorSide, slack, hasMast);
		}

		// Set the coefficients
		if (Application.isPlaying)
		{
			// Only play mode writes to the shared cache, so edit-time results never leak into the
			// game.
			cc = new ClothSkinningCoefficient[clothCoefficients.Length];
			for (int i = 0, imax = clothCoefficients.Length; i < imax; ++i) cc[i].maxDistance = clothCoefficients[i];
			if (scCloth != null) scCloth.coefficients = cc;
			mCoeffs[mesh] = cc;
		}
		else if (scCloth != null)
		{
			cc = new ClothSkinningCoefficient[clothCoefficients.Length];
			for (int i = 0, imax = clothCoefficients.Length; i < imax; ++i) cc[i].maxDistance = clothCoefficients[i];
			if (scCloth != null) scCloth.coefficients = cc;
		}
		return clothCoefficients;
	}

	/// <summary>
	/// Calculate the cloth coefficients using the specified mesh.
	/// </summary>

	static public float[] CalculateClothCoefficients (Mesh mesh, AnchorSide side, float slack, bool hasMast)
	{
		// Fetch the vertices
		Vector3[] vs = mesh.vertices;

		// Calculate the bounds
		float[] coefficients = new float[vs.Length];
		// This throws on a mesh with no vertices.
		Vector3 min = vs[0], max = min;

		for (int i = 0, imax = vs.Length; i < imax; ++i)
		{
			Vector3 v = vs[i];
			if (v.x < min.x) min.x = v.x;
			if (v.y < min.y) min.y = v.y;
			if (v.z < min.z) min.z = v.z;
			if (v.x > max.x) max.x = v.x;
			if (v.y > max.y) max.y = v.y;
			if (v.z > max.z) max.z = v.z;
		}

		// The size of this mesh
		Vector3 sz = max - min;
		float f, dist;

		// Right sail
		if (side == AnchorSide.Right)
		{
			for (int i = 0, imax = vs.Length; i < imax; ++i)
			{
				// Vertices within 1% of the anchored edge get a max distance of 0 and stay pinned.
				// The rest may move 4 units. For example, with a width of 10, a vertex 0.05 from
				// the edge is pinned.
				dist = max.x - vs[i].x;
				f = (dist / sz.x);
				vs[i].x = (max.x - slack * dist);
				coefficients[i] = (f < 0.01f) ? 0f : 4f;
			}
		}
		// Left sail
		else if (side == AnchorSide.Left)
		{
			for (int i = 0, imax = vs.Length; i < imax; ++i)
			{
				dist = vs[i].x - min.x;
				f = (dist / sz.x);
				vs[i].x = (min.x + slack * dist);
				coefficients[i] = (f < 0.01f) ? 0f : 4f;
			}
		}
		// Front sail
		else if (side == AnchorSide.Front)
		{
			float mast = min.x + sz.x * 0.5f;
			float mastWidth = sz.x * 0.1f;

			for (int i = 0, imax = vs.Length; i < imax; ++i)
			{
				dist = max.z - vs[i].z;
				f = (dist / sz.z);
				vs[i].z = (max.z - slack * dist);

				if (hasMast)
				{
					// With a mast, freedom drops near the centre line. For a width of 10, a vertex
					// 0.5 from centre gives m = 1 and the full range, while one on the centre line
					// is held at 0.1.
					float m = Mathf.Clamp01(Mathf.Abs((mast - vs[i].x) / mastWidth));
					m *= m;
					coefficients[i] = (f < 0.01f) ? 0f : Mathf.Lerp(0.1f, 4f, f * m);
				}
				else coefficients[i] = (f < 0.01f) ? 0f : 4f;

				// The vertex copy is local to this method, so these writes never reach the mesh.
				vs[i].z = dist;
			}
		}
		// Back sail
		else if (side == AnchorSide.Back)
		{
			float mast = min.x + sz.x * 0.5f;
			float mastWidth = sz.x * 0.1f;

			for (int i = 0, imax = vs.Length; i < imax; ++i)
			{
				dist = vs[i].z - min.z;
				f = (dist / sz.z);
				dist = (min.z + slack * dist);

				if (hasMast)
				{
					float m = Mathf.Clamp01(Mathf.Abs((mast - vs[i].x) / mastWidth));
					m *= m;
					coefficients[i] = (f < 0.01f) ? 0f : Mathf.Lerp(0.1f, 4f, f * m);
				}
				else coefficients[i] = (f < 0.01f) ? 0f : 4f;

				vs[i].z = dist;
			}
		}
		// Top sail
        else if (side == AnchorSide.Up)
        {
            for (int i = 0, imax = vs.Length; i < imax; ++i)
            {
                dist = max.y - vs[i].y;
                f = (dist / sz.y);
                vs[i].y = (max.y - slack * dist);
				coefficients[i] = (f < 0.01f) ? 0f : 4f;
            }
        }
		// Bottom sail
        else if (side == AnchorSide.Down)
        {
            for (int i = 0, imax = vs.Length; i < imax; ++i)
            {
                dist = vs[i].y - min.y;
                f = (dist / sz.y);
                // The vertex copy is local to this method, so this write never reaches the mesh.
                vs[i].y = (min.y - slack * dist);
				coefficients[i] = (f < 0.01f) ? 0f : 4f;
            }
        }
		return coefficients;
	}

	/// <summary>
	/// Combine all of the specified renderers into a single mesh.
	/// </summary>

	static public ShipSail Combine (List<ShipSail> list)
	{
		// Parent for all the new sails
		Transform par = list[0].transform.parent;

		// Materials and lists used for the mesh being combined.
		Material[] shared = null;
		List<Transform> bones = new List<Transform>();
		List<BoneWeight> weights = new List<BoneWeight>();
		List<Matrix4x4> poses = new List<Matrix4x4>();
		List<float> coefficients = new List<float>();
		List<CombineInstance> combines = new List<CombineInstance>();
		System.Collections.Generic.Dictionary<Transform, int> boneMap = new System.Collections.Generic.Dictionary<Transform, int>();

		// Extract the mesh from each child and add it to the list
		for (int i = 0; i < list.size; ++i)
		{
			ShipSail rs = list[i];
			SkinnedMeshRenderer skin = rs.GetComponent<SkinnedMeshRenderer>();

			// Make sure the material is the same
			if (shared == null)
			{
				shared = skin.sharedMaterials;
			}
			else
			{
				bool canCombine = true;
				Material[] mats = skin.sharedMaterials;

				if (mats.Length != shared.Length)
				{
					canCombine = false;
				}
				else
				{
					for (int b = 0; b < mats.Length; ++b)
					{
						if (mats[b] != shared[b])
						{
							canCombine = false;
							break;
						}
					}
				}

				if (!canCombine)
				{
					Debug.LogError("The selected renderers need to use the same materials before they can be combined.");
					return null;
				}
			}

			// Copy from the filter to the combined list
			Mesh m = skin.sharedMesh;
			Transform[] trs = skin.bones;
			BoneWeight[] ws = m.boneWeights;
			Matrix4x4[] ps = m.bindposes;

			// Parent transform must be skipped
			Matrix4x4 parPose = ps[0];
			Transform rootTrans = skin.rootBone;

			for (int b = 0, bmax = trs.Length; b < bmax; ++b)
			{
				Transform t = trs[b];
				// The root bone's bind pose places this mesh in world space. If the renderer has
				// no root bone, the first bind pose is used.
				if (t == rootTrans) parPose = ps[b];
				int idx;

				if (!boneMap.TryGetValue(t, out idx))
				{
					idx = bones.size;
					bones.Add(t);
					// The bind pose is taken from the bone's current world inverse, so sails need
					// to be in place when combined.
					poses.Add(t.worldToLocalMatrix);
				}
				boneMap[t] = idx;
			}

			for (int b = 0, bmax = ws.Length; b < bmax; ++b)
			{
				BoneWeight w = ws[b];
				// Per-mesh bone indices are remapped to indices into the merged bone list.
				w.boneIndex0 = boneMap[trs[w.boneIndex0]];
				w.boneIndex1 = boneMap[trs[w.boneIndex1]];
				w.boneIndex2 = boneMap[trs[w.boneIndex2]];
				w.boneIndex3 = boneMap[trs[w.boneIndex3]];
				weights.Add(w);
			}

			// The coefficients are appended in mesh order, so they line up with the combined
			// vertex order.
			float[] coefs = rs.UpdateClothCoefficients();

			for (int b = 0, bmax = coefs.Length; b < bmax; ++b)
				coefficients.Add(coefs[b]);

			CombineInstance ci;
			ci = new CombineInstance();
			ci.mesh = m;
			ci.transform = (rootTrans != null) ? rootTrans.localToWorldMatrix * parPose : (trs[0].localToWorldMatrix * parPose);
			combines.Add(ci);
			// Source sails are deactivated, not destroyed.
			skin.gameObject.SetActive(false);
		}

		// Combine all of the meshes
		GameShip csd = list[0].GetComponentInParent<GameShip>();
		Mesh final = new Mesh();
		final.name = (csd != null) ? csd.name + " Sails" : "Sails " + Mathf.Abs(final.GetInstanceID());
		final.CombineMeshes(combines.ToArray());

		// Create a new game object for the combined mesh
		GameObject go = new GameObject();
		go.name = "Sails";
		go.layer = list[0].gameObject.layer;

		if (par != null)
		{
			Transform trans = go.transform;
			trans.parent = par;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
		}

		SkinnedMeshRenderer smr = go.AddComponent<SkinnedMeshRenderer>();
		smr.sharedMesh = final;
		smr.sharedMaterials = shared;
		smr.bones = bones.ToArray();

		final.boneWeights = weights.ToArray();
		final.bindposes = poses.ToArray();
		final.RecalculateBounds();

		// Add the sail script to the game object
		ShipSail ss = go.AddComponent<ShipSail>();

		// Combined meshes don't have enough information to reverse-engineer the slack, so it gets cloth coefficient'd
		ss.clothCoefficients = coefficients.ToArray();
		ss.anchorSide = AnchorSide.None;
		return ss;
	}
}
