/*
 * Places parts onto a spaceship by drag and drop. StartDragging spawns a preview of the part and
 * collects the ship's free points that fit it, or a single temporary point when the ship is empty.
 * DragMove makes the preview follow the pointer, and Snap pulls it onto a matching point nearby.
 * StopDragging either joins the preview to the ship or destroys it. The m-prefixed fields hold the
 * state of one drag and are reset when it ends, so only one part can be dragged at a time, and
 * Update adds Q/E quarter turns while the part is unsnapped.
 */
using UnityEngine;

/// <summary>
/// Class that makes it possible to create spaceships out of parts.
/// </summary>

public class ShipBuilder : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so with several builders the last one to wake is the one that instance
	/// returns.
	/// </summary>
	static ShipBuilder mInst;
	public Spaceship spaceship;

	public GameObject attachmentPrefab;
	public UIRect rotateHint;

	/// <summary>
	/// mEligiblePoints holds ship points that can accept the dragged part, mSnapAP the one it is
	/// snapped to, and mMyAP the dragged part's matching point. mSnapAP is null while unsnapped,
	/// and mMyAP is also null when snapped to the temporary point.
	/// </summary>
	[System.NonSerialized] PartManager.Part mPartData = null;
	[System.NonSerialized] GameObject mGO = null;
	[System.NonSerialized] ShipPart mPart = null;
	[System.NonSerialized] TNet.List<AttachmentPoint> mEligiblePoints = new TNet.List<AttachmentPoint>();
	[System.NonSerialized] AttachmentPoint mTemporaryAttachment = null;
	[System.NonSerialized] AttachmentPoint mSnapAP = null;
	[System.NonSerialized] AttachmentPoint mMyAP = null;
	[System.NonSerialized] bool mShowingRotateHint = false;
	public bool smoothSnap = true;
	public bool smoothRotate = true;

	public static ShipBuilder instance { get { return mInst; } }
	public ShipPart draggedPart { get { return mPart; } }

	void Awake ()
	{
		mInst = this;

		if (rotateHint != null)
		{
			rotateHint.alpha = 0f;
		}
	}

	void ShowAttachmentPoints ()
	{
		Vector3 fwd = Camera.main.transform.forward;

		for (int i = 0; i < mEligiblePoints.size; ++i)
		{
			AttachmentPoint ap = mEligiblePoints[i];
			Transform t = ap.transform;

			// A point gets a marker only if it is free, it faces the camera (dot of forwards below
			// 0) and either nothing is snapped or it is the snap target. The temporary point skips
			// the facing test. Markers are reused while shown, and OverlapAP ignores points
			// without one.
			if (ap.isBlocked || (mSnapAP != ap && mSnapAP != null) || (ap != mTemporaryAttachment && Vector3.Dot(t.forward, fwd) >= 0f))
			{
				if (ap.visualization != null) { Destroy(ap.visualization); ap.visualization = null; }
			}
			else if (ap.visualization == null)
			{
				ap.visualization = Instantiate(attachmentPrefab, t.position, t.rotation) as GameObject;
			}
		}
	}

	void HideAttachmentPoints ()
	{
		for (int i = 0; i < mEligiblePoints.size; ++i)
		{
			AttachmentPoint ap = mEligiblePoints[i];
			if (ap.visualization != null) { Destroy(ap.visualization); ap.visualization = null; }
		}
	}

	/// <summary>
	/// Adds only free points of the existing part that accept at least one point of the new part.
	/// </summary>
	void AddMatchingAttachments (ShipPart existingPart, ShipPart newPart)
	{
		if (existingPart.attachmentPoints != null && newPart.attachmentPoints != null)
		{
			foreach (AttachmentPoint a0 in existingPart.attachmentPoints)
			{
				if (!a0.isBlocked && a0.CanAttachTo(newPart))
				{
					mEligiblePoints.Add(a0);
				}
			}
		}
	}

	/// <summary>
	/// Start dragging a new part, attaching it to a first AttachmentPoint that will accommodate it.
	/// </summary>

	public void StartDragging (PartManager.Part part, bool makeVisible = true)
	{
		if (mPartData == null && part.prefab != null && part.prefab.GetComponent<ShipPart>() != null)
		{
			mPartData = part;
			mGO = PartManager.Instantiate(part);
			mGO.SetActive(true);
			mPart = mGO.GetComponent<ShipPart>();
			mEligiblePoints.Clear();

			if (spaceship.parts.size != 0)
			{
				if (mTemporaryAttachment != null)
				{
					Destroy(mTemporaryAttachment.gameObject);
					mTemporaryAttachment = null;
				}
				
				for (int i = 0; i < spaceship.parts.size; ++i)
				{
					AddMatchingAttachments(spaceship.parts[i], mPart);
				}
			}
			else 
			{
				// An empty ship offers one temporary point at the world origin. It is created once
				// and reused, and it is destroyed once the ship has parts.
				if (mTemporaryAttachment == null)
				{
					GameObject go = new GameObject("Temporary Attachment Point");
					mTemporaryAttachment = go.AddComponent<AttachmentPoint>();
				}
				mEligiblePoints.Add(mTemporaryAttachment);
			}
			mGO.SetActive(makeVisible);			
			if (makeVisible) ShowAttachmentPoints();
		}
	}

	/// <summary>
	/// Update the position of the currently dragged part.
	/// </summary>

	public void DragMove (bool makeVisible = true, bool immediate = false)
	{
		if (mGO != null)
		{
			AttachmentPoint beforeSnap = mSnapAP;

			mGO.SetActive(makeVisible);

			if (makeVisible)
			{
				Transform t = mGO.transform;
				Camera cam = Camera.main;
				// The pointer is projected onto the y = 0 plane. Subtracting the part's center
				// puts that center under the cursor, and if the ray misses the part keeps its
				// place.
				Plane p = new Plane((cam.transform.position.y < 0f) ? Vector3.down : Vector3.up, 0f);
				Ray ray = cam.ScreenPointToRay(UICamera.lastEventPosition);
				float dist;
				Vector3 pos = p.Raycast(ray, out dist) ? ray.GetPoint(dist) - mPartData.center : t.position;

				// Disable snapping while the part is being tweened into position
				TweenPosition tp = mGO.GetComponent<TweenPosition>();

				Vector3 orig = t.position;
				// The preview moves to the raw pointer spot first, so Snap measures its attachment
				// points from there. orig keeps the old spot for the tweened branches.
				t.position = pos;
				pos = Snap(pos);

				// With no target, or when forced, the part jumps to pos and any snap tween stops.
				// A new target tweens the part there over 0.05 s, and while that tween runs the
				// position is left to it.
				if (immediate || mSnapAP == null)
				{
					if (tp != null) tp.enabled = false;
					t.position = pos;
				}
				else if (smoothSnap && beforeSnap != mSnapAP)
				{
					t.position = orig;
					TweenPosition.Begin(mGO, 0.05f, pos);
				}
				else if (tp != null && tp.enabled)
				{
					t.position = orig;
				}
				else
				{
					t.position = pos;
				}
				ShowAttachmentPoints();
			}
			else
			{
				mMyAP = null;
				mSnapAP = null;
			}
		}
	}

	/// <summary>
	/// Find an eligible attachment point that overlaps the specified one of the dragged part.
	/// </summary>

	AttachmentPoint OverlapAP (AttachmentPoint dragged)
	{
		Transform draggedTr = dragged.transform;
		Vector3 dirA = draggedTr.forward;
		Vector3 posA = draggedTr.position;

		for (int i = 0; i < mEligiblePoints.size; ++i)
		{
			AttachmentPoint eligible = mEligiblePoints[i];

			if (eligible.isBlocked ||
				eligible.visualization == null ||
				!dragged.CanAttachTo(eligible)) continue;

			Transform eligibleTr = eligible.transform;

			// The points must face roughly opposite ways (dot at most -0.7, about 134° or more
			// apart) and be less than 0.5 units apart. The first candidate in list order that
			// passes wins.
			if (Vector3.Dot(dirA, eligibleTr.forward) > -0.7f) continue;

			if (Vector3.Distance(posA, eligibleTr.position) < 0.5f) return eligible;
		}
		return null;
	}

	/// <summary>
	/// Snap the dragged part in place, based on which attachment point is closest to it.
	/// </summary>

	Vector3 Snap (Vector3 pos)
	{
		// During a running tween this returns before the snap fields are cleared, so the current
		// snap is kept.
		TweenPosition tp = mGO.GetComponent<TweenPosition>();

		if (tp != null && tp.enabled)
		{
			return tp.to;
		}

		TweenRotation tr = mGO.GetComponent<TweenRotation>();

		if (tr != null && tr.enabled)
		{
			return pos;
		}

		mMyAP = null;
		mSnapAP = null;

		// The temporary point exists only while the ship is empty. The part snaps when it is
		// within 3 units of the point, with its center placed on it.
		if (mTemporaryAttachment != null)
		{
			Vector3 offset = pos - mTemporaryAttachment.transform.position;

			if (offset.magnitude < 3f)
			{
				mMyAP = null;
				mSnapAP = mTemporaryAttachment;
				return mTemporaryAttachment.transform.position - mPartData.center;
			}
		}
		else
		{
			foreach (AttachmentPoint cap in mPart.attachmentPoints)
			{
				mSnapAP = OverlapAP(cap);

				if (mSnapAP != null)
				{
					mMyAP = cap;

					// Match to the corresponding attachment point
					Transform sa = mSnapAP.transform;
					Transform ma = mMyAP.transform;
					// Shifts the part by the gap between the two points. For example, with the
					// ship point at (5,0,0) and the part at (10,0,0) with its point at (11,0,0),
					// the result is (4,0,0), which puts its point on (5,0,0).
					return sa.position - (ma.position - mPart.trans.position);
				}
			}
		}
		return pos;
	}

	/// <summary>
	/// Check for overlapping parts. This is necessary just in case two single-connection
	/// points connect to each other -- which wouldn't be a problem for a linear ship, but matters for
	/// more complex shapes.
	/// </summary>

	void LinkOverlappingParts (ShipPart part0)
	{
		// Also links free, compatible points of other parts that lie within 0.1 units (squared
		// 0.01) of this part's free points, so contacts the snap did not make are recorded.
		AttachmentPoint[] ap0 = part0.attachmentPoints;
		if (ap0 == null || ap0.Length == 0) return;

		for (int i = 0; i < spaceship.parts.size; ++i)
		{
			ShipPart part1 = spaceship.parts[i];
			if (part1 == part0) continue;

			AttachmentPoint[] ap1 = part1.attachmentPoints;
			if (ap1 == null || ap1.Length == 0) continue;

			foreach (AttachmentPoint p0 in ap0)
			{
				if (p0.attachedTo != null) continue;

				Vector3 pos0 = p0.transform.position;

				foreach (AttachmentPoint p1 in ap1)
				{
					if (p1.attachedTo != null) continue;
					if (!p0.CanAttachTo(p1)) continue;

					if ((pos0 - p1.transform.position).sqrMagnitude > 0.01f) continue;

					p0.attachedTo = p1;
					p1.attachedTo = p0;
				}
			}
		}
	}

	/// <summary>
	/// Stop dragging the currently selected part.
	/// </summary>

	public void StopDragging ()
	{
		if (mGO != null)
		{
			// Tweens jump to their end so the final snap check sees the part's resting position
			// and rotation.
			TweenPosition tp = mGO.GetComponent<TweenPosition>();

			if (tp != null && tp.enabled)
			{
				tp.transform.position = tp.to;
				tp.enabled = false;
			}

			TweenRotation tr = mGO.GetComponent<TweenRotation>();

			if (tr != null && tr.enabled)
			{
				tr.transform.rotation = Quaternion.Euler(tr.to);
				tr.enabled = false;
			}

			DragMove(true, true);

			if (mSnapAP != null)
			{
				// Snapped into place. The preview object should become the actual part.
				mGO.transform.parent = spaceship.transform;

				// Inform the part that it's now part of the current spaceship
				ShipPart sp = mGO.GetComponent<ShipPart>();
				if (sp != null) sp.spaceship = spaceship;
				// When the part landed on the temporary point, mMyAP is null and no link is
				// recorded.
				mSnapAP.attachedTo = mMyAP;
				if (mMyAP != null) mMyAP.attachedTo = mSnapAP;

				// Link overlapping parts
				LinkOverlappingParts(mPart);
			}
			else
			{
				Destroy(mGO);
			}

			mPartData = null;
			mSnapAP = null;
			mMyAP = null;
			mPart = null;
			mGO = null;
		}
		HideAttachmentPoints();
		mEligiblePoints.Clear();
	}

	/// <summary>
	/// Picked up on input from the keyboard to rotate the part being dragged.
	/// </summary>

	void Update ()
	{
		// The hint fades in once over 0.1 s while an unsnapped, visible part is dragged, and it
		// fades out otherwise.
		if (mGO != null && mSnapAP == null && mGO.activeSelf)
		{
			if (rotateHint != null && !mShowingRotateHint)
			{
				TweenAlpha.Begin(rotateHint.gameObject, 0.1f, 1f);
				mShowingRotateHint = true;
			}

			if (Input.GetKeyDown(KeyCode.Q))
			{
				Transform t = mGO.transform;
				TweenRotation tr = mGO.GetComponent<TweenRotation>();
				// Starting from a running tween's target lets quick presses add up to whole
				// quarter turns, and rounding keeps the angles in whole degrees.
				Vector3 rot = (tr != null && tr.enabled) ? tr.to : t.eulerAngles;
				rot.x = 0f;
				rot.y = Mathf.Round(rot.y - 90f);
				rot.z = 0f;

				if (smoothRotate)
				{
					tr = TweenRotation.Begin(mGO, 0.1f, Quaternion.Euler(rot));
					tr.quaternionLerp = true;
					// Snap skips positioning while the rotation tween runs, so the part is
					// re-snapped when the tween finishes.
					EventDelegate.Set(tr.onFinished, delegate() { DragMove(true, false); });
					
				}
				else
				{
					t.eulerAngles = rot;
					DragMove(true, false);
				}
			}
			else if (Input.GetKeyDown(KeyCode.E))
			{
				Transform t = mGO.transform;
				TweenRotation tr = mGO.GetComponent<TweenRotation>();
				Vector3 rot = (tr != null && tr.enabled) ? tr.to : t.eulerAngles;
				rot.x = 0f;
				rot.y = Mathf.Round(rot.y + 90f);
				rot.z = 0f;

				if (smoothRotate)
				{
					tr = TweenRotation.Begin(mGO, 0.1f, Quaternion.Euler(rot));
					tr.quaternionLerp = true;
					EventDelegate.Set(tr.onFinished, delegate() { DragMove(true, false); });
				}
				else
				{
					t.eulerAngles = rot;
					DragMove(true, false);
				}
			}
		}
		else if (rotateHint != null && mShowingRotateHint)
		{
			TweenAlpha.Begin(rotateHint.gameObject, 0.1f, 0f);
			mShowingRotateHint = false;
		}
	}
}
