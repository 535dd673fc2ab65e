using UnityEngine;

/// <summary>
/// Script that lets you drag items from a UI list onto the UI panel.
/// </summary>

public class UIPartListItem : UIDragDropItem
{
	public UITexture texture;
	public UILabel label;

	[System.NonSerialized] UIWidget mWidget;
	[System.NonSerialized] PartManager.Part mPart = null;
	[System.NonSerialized] bool mAnimate = false;
	[System.NonSerialized] float mRotation = 0f;

	protected override void Awake ()
	{
		base.Awake();
		mWidget = GetComponent<UIWidget>();
	}

	public void Set (PartManager.Part part)
	{
		mPart = part;
		texture.mainTexture = part.thumbnail;
		if (label != null) label.text = part.name;
	}

	void OnHover (bool isOver) { mAnimate = isOver; }

	// Show or hide the tooltip of the part's prefab
	void OnTooltip (bool show)
	{
		if (mPart != null && mPart.prefab != null)
		{
			ShipPart sp = mPart.prefab.GetComponent<ShipPart>();
			if (sp != null) sp.OnTooltip(show);
		}
	}

	protected override void Update ()
	{
		base.Update();

		if (mPart == null) return;

		if (mAnimate)
		{
			PartManager.UpdatePreview(mPart, mRotation += Time.deltaTime * 60f);
		}
		else if (mRotation != 0f)
		{
			mRotation = Mathf.MoveTowardsAngle(mRotation, 0f, Time.deltaTime * 360f);
			// Snap to 0 close to the wrap point so the return animation stops instead of creeping
			// near 360.
			if (mRotation < 0.001f || mRotation > 359.999f) mRotation = 0f;
			PartManager.UpdatePreview(mPart, mRotation);
		}
	}

	// Special magic that makes the drag drop item actually work
	protected override void OnClone (GameObject original)
	{
		UIPartListItem item = original.GetComponent<UIPartListItem>();
		// A drag clone copies the object but not the non-serialized part, so it has to be carried
		// over by hand.
		mPart = item.mPart;
	}

	// It's drag time!
	protected override void OnDragDropStart ()
	{
	    // Call the base function
	    base.OnDragDropStart();
		
		// If we have some model to drag
	    if (mPart != null)
	    {
			// The model stays hidden while the pointer is still over the list.
			ShipBuilder.instance.StartDragging(mPart, !UICamera.isOverUI);
	    }
	    else
	    {
			Debug.LogWarning("No part available", this);
		}
	}

	// Drag callback
	protected override void OnDragDropMove (Vector2 delta)
	{
		// Call the base function
		base.OnDragDropMove(delta);
		bool onUI = UICamera.isOverUI;
		ShipBuilder.instance.DragMove(!onUI);
		// The list icon hides while the 3D model is shown over the scene, and shows again over the
		// UI.
		mWidget.alpha = onUI ? 1f : 0f;
	}

	// End drag
	protected override void OnDragDropEnd ()
	{
		ShipBuilder.instance.StopDragging();

		// Call the base function
		base.OnDragDropEnd();
	}
}
