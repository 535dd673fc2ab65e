using UnityEngine;

/// <summary>
/// Marker in the world that the player can click, such as a spot where a town can be founded.
/// Its owner updates it every frame (color, whether the ship is close) through 'onUpdate' and hears
/// of clicks through 'onClick'. While the ship is close, a clickable icon is shown over it.
/// </summary>

public class ClickableTarget : MonoBehaviour
{
	public delegate void Callback (ClickableTarget target);

	/// <summary>
	/// Called every frame to update the marker.
	/// </summary>

	[System.NonSerialized] public Callback onUpdate;

	/// <summary>
	/// Called when the marker or its icon is clicked.
	/// </summary>

	[System.NonSerialized] public Callback onClick;

	/// <summary>
	/// Color of the marker.
	/// </summary>

	[System.NonSerialized] public Color color = Color.white;

	/// <summary>
	/// Sprite of the clickable icon.
	/// </summary>

	[System.NonSerialized] public string icon = "Skill - Help";

	/// <summary>
	/// Whether the player's ship is close enough to use the marker.
	/// </summary>

	[System.NonSerialized] public bool isClose = false;

	[System.NonSerialized] Renderer[] mRens;
	[System.NonSerialized] UIClickableTarget mCT;

	void Start () { mRens = GetComponentsInChildren<Renderer>(); }

	void Update ()
	{
		if (onUpdate != null) onUpdate(this);

		// Faded while the ship is too far
		Color c = color;
		if (!isClose) c.a *= 0.5f;

		if (mRens != null)
		{
			for (int i = 0; i < mRens.Length; ++i)
			{
				Material mat = mRens[i].material;
				if (mat != null) mat.color = c;
			}
		}

		// The icon is for the mouse; with a controller the skill shows its own
		bool show = isClose && UICamera.currentScheme != UICamera.ControlScheme.Controller;

		if (show && mCT == null)
		{
			mCT = UIClickableTarget.Create(transform, icon);
			if (mCT != null) mCT.onClick = OnClickIcon;
		}
		else if (!show && mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	/// <summary>
	/// Clicked in the world.
	/// </summary>

	void OnClick () { OnClickIcon(); }

	/// <summary>
	/// The clickable icon was clicked.
	/// </summary>

	public void OnClickIcon () { if (onClick != null) onClick(this); }

	/// <summary>
	/// Remove the marker and its icon.
	/// </summary>

	public void DestroySelf ()
	{
		onUpdate = null;
		onClick = null;

		if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
		Destroy(gameObject);
	}
}
