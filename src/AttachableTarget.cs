/*
 * Keeps a world position that either follows a GameUnit or stays at a fixed point, and mirrors
 * changes to other clients. SetTarget and SetPos apply the change locally and send saved RFCs to
 * the other clients, so players who join later also receive the latest state; a unit id of 0 means
 * no target. Update moves the transform onto the followed unit every frame, at sampled ground
 * height but never below zero. Trigger enter and exit events are passed to the onTrigger callback.
 */
using UnityEngine;
using TNet;

/// <summary>
/// CTF attachable target that can be synchronized between clients and the server.
/// </summary>

public class AttachableTarget : TNBehaviour
{
	public delegate void OnTriggerFunc (Collider col, bool enter);
	public GameUnit target;
	public OnTriggerFunc onTrigger;

	[System.NonSerialized] public Vector3 position;
	Transform mTrans;
	Material mMat;
	Rigidbody mRb;

	public void SetTarget (GameUnit unit)
	{
		if (target != unit)
		{
			target = unit;
			if (target != null) position = target.position;
			tno.Send("OnSetTarget", Target.OthersSaved, unit != null ? unit.id : 0);
		}
	}

	public void SetColor (Color c) { tno.Send("OnSetColor", Target.AllSaved, c); }

	public void SetPos (Vector3 p)
	{
		// Clearing the target first stops Update from pulling the object back onto its carrier
		// after the new position is applied.
		SetTarget(null);
		if (position != p)
		{
			OnSetPos(p);
			tno.Send("OnSetPos", Target.OthersSaved, p);
		}
	}

	[RFC] void OnSetTarget (int shipID)
	{
		target = (shipID == 0) ? null : GameUnit.Find(shipID);
		if (target != null) position = target.position;
	}

	[RFC] void OnSetColor (Color c) { if (mMat != null) mMat.color = c; }

	[RFC] void OnSetPos (Vector3 p)
	{
		position = p;
		if (mRb != null) mRb.MovePosition(p);
		else if (mTrans != null) mTrans.position = p;
	}

	void Awake ()
	{
		mTrans = transform;
		mRb = rigidbody;
		Renderer ren = GetComponentInChildren<Renderer>();
		if (ren != null) mMat = ren.material;
	}

	void Update ()
	{
		if (target != null)
		{
			position = target.position;
			position.y = GameTools.SampleHeight(position);
			if (position.y < 0f) position.y = 0f;
			mTrans.position = position;
		}
	}

	void OnTriggerEnter (Collider col) { if (onTrigger != null) onTrigger.Invoke(col, true); }
	void OnTriggerExit (Collider col) { if (onTrigger != null) onTrigger.Invoke(col, false); }
}
