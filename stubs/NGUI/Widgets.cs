// Stand-in for NGUI's widgets (library absent): rectangles, sprites, textures, labels, panels and the root keep their state; nothing is drawn.

using UnityEngine;

/// <summary>
/// Base of every NGUI rectangle: anchors kept as state, a cached transform and an alpha.
/// </summary>

public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One side's anchor: the target it follows, the relative point on it and a pixel offset.
	/// </summary>

	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint () { }
		public AnchorPoint (float relative) { this.relative = relative; }
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	Transform mTrans;

	/// <summary>
	/// Cached transform of this rectangle.
	/// </summary>

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	/// <summary>
	/// Opacity of the rectangle, 0 to 1.
	/// </summary>

	public abstract float alpha { get; set; }

	/// <summary>
	/// The four corners in local space: bottom-left, top-left, top-right, bottom-right.
	/// </summary>

	public abstract Vector3[] localCorners { get; }

	/// <summary>
	/// Apply the anchors now.
	/// </summary>

	public void UpdateAnchors () { OnAnchor(); }

	/// <summary>
	/// Forget the cached anchor state and apply the anchors now.
	/// </summary>

	public void ResetAndUpdateAnchors () { OnAnchor(); }

	/// <summary>
	/// Apply the anchors (nothing for rectangles without a size).
	/// </summary>

	protected virtual void OnAnchor () { }
}

/// <summary>
/// A sized, coloured rectangle with a depth.
/// </summary>

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	/// <summary>
	/// Point of the widget its position is: the label's text is placed around it.
	/// </summary>

	public Pivot pivot = Pivot.Center;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	/// <summary>
	/// Colour tint of the widget, alpha included.
	/// </summary>

	public Color color { get { return mColor; } set { mColor = value; } }

	/// <summary>
	/// Widget's alpha: the alpha of its colour.
	/// </summary>

	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

	/// <summary>
	/// Width in pixels (at least 2).
	/// </summary>

	public int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); } }

	/// <summary>
	/// Height in pixels (at least 2).
	/// </summary>

	public int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); } }

	/// <summary>
	/// Drawing order among widgets.
	/// </summary>

	public int depth { get { return mDepth; } set { mDepth = value; } }

	/// <summary>
	/// Corners of the widget around its centre.
	/// </summary>

	public override Vector3[] localCorners
	{
		get
		{
			float x = mWidth * 0.5f, y = mHeight * 0.5f;
			return new Vector3[] { new Vector3(-x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(x, y, 0f), new Vector3(x, -y, 0f) };
		}
	}

	/// <summary>
	/// Snap the widget to its content's pixel size (nothing to snap without art).
	/// </summary>

	public virtual void MakePixelPerfect () { }

	/// <summary>
	/// Ask for the widget to be redrawn (nothing is drawn).
	/// </summary>

	public void MarkAsChanged () { }

	/// <summary>
	/// Anchored sides set the size: width from the left and right offsets, height from the bottom and top ones.
	/// </summary>

	protected override void OnAnchor ()
	{
		if (rightAnchor.target != null) width = rightAnchor.absolute - leftAnchor.absolute;
		if (topAnchor.target != null) height = topAnchor.absolute - bottomAnchor.absolute;
	}
}

/// <summary>
/// Common base of sprites and textures: fill amount and flip.
/// </summary>

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	/// <summary>
	/// How to flip the image.
	/// </summary>

	public Flip flip = Flip.Nothing;

	[SerializeField] protected float mFillAmount = 1f;

	/// <summary>
	/// Filled portion, 0 to 1.
	/// </summary>

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

/// <summary>
/// A sprite from an atlas, named.
/// </summary>

public class UISprite : UIBasicSprite
{
	/// <summary>
	/// Atlas the sprite comes from.
	/// </summary>

	public UIAtlas atlas;

	[SerializeField] string mSpriteName;

	/// <summary>
	/// Name of the sprite shown.
	/// </summary>

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

/// <summary>
/// A widget showing a texture.
/// </summary>

public class UITexture : UIBasicSprite
{
	/// <summary>
	/// Texture shown.
	/// </summary>

	public Texture mainTexture;

	/// <summary>
	/// Material used to draw it.
	/// </summary>

	public Material material;

	/// <summary>
	/// Part of the texture shown, in 0-1 coordinates.
	/// </summary>

	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

/// <summary>
/// A text widget. Its text is what the console screen shows.
/// </summary>

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	/// <summary>
	/// Text of the label, NGUI colour codes included.
	/// </summary>

	public string text { get { return mText; } set { mText = value ?? ""; } }

	/// <summary>
	/// Font size in pixels.
	/// </summary>

	public int fontSize = 16;

	/// <summary>
	/// Extra pixels between lines.
	/// </summary>

	public int spacingY = 0;

	/// <summary>
	/// Gradient colours and the outline or shadow colour.
	/// </summary>

	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Color effectColor = Color.black;

	/// <summary>
	/// Index in the text (markup included) of the character at a world position, -1 where none is
	/// (always precise). Nothing is drawn, so the text is laid out plainly: its lines (markup left
	/// out) are fontSize + spacingY tall and their characters fontSize / 2 wide, left-aligned, the
	/// block placed on the label's position by its pivot.
	/// </summary>

	public int GetCharacterIndexAtPosition (Vector3 worldPos, bool precise)
	{
		string[] lines = NGUIText.StripSymbols(mText).Split('\n');
		float h = fontSize + spacingY, w = fontSize * 0.5f;
		int longest = 0;
		foreach (string s in lines) longest = Mathf.Max(longest, s.Length);

		// Pivot's share of the block left of and above the position: 0, a half or all of it
		int px = (int)pivot % 3, py = (int)pivot / 3;
		Vector3 lp = cachedTransform.InverseTransformPoint(worldPos);
		int line = Mathf.FloorToInt((py * lines.Length * h * 0.5f - lp.y) / h);
		int column = Mathf.FloorToInt((lp.x + px * longest * w * 0.5f) / w);
		if (line < 0 || line >= lines.Length || column < 0 || column >= lines[line].Length) return -1;

		for (int i = 0, ln = 0, col = 0; i < mText.Length; )
		{
			int len = (mText[i] == '[') ? NGUIText.SymbolLength(mText, i) : 0;
			if (len > 0) i += len;
			else if (mText[i] == '\n') { ++ln; col = 0; ++i; }
			else if (ln == line && col++ == column) return i;
			else ++i;
		}
		return -1;
	}

	/// <summary>
	/// The [url=...] link the character at a world position lies in, null if none.
	/// </summary>

	public string GetUrlAtPosition (Vector3 worldPos)
	{
		int index = GetCharacterIndexAtPosition(worldPos, true);
		int start = (index == -1) ? -1 : mText.LastIndexOf("[url=", index);
		if (start == -1 || mText.LastIndexOf("[/url]", index) > start) return null;
		start += 5;
		return mText.Substring(start, mText.IndexOf(']', start) - start);
	}

	/// <summary>
	/// Lay the text out again (nothing to lay out).
	/// </summary>

	public void ProcessText () { }
}

/// <summary>
/// A panel: the alpha its widgets are drawn with.
/// </summary>

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;

	/// <summary>
	/// Opacity of the whole panel.
	/// </summary>

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	/// <summary>
	/// A panel has no size of its own: all corners at its origin.
	/// </summary>

	public override Vector3[] localCorners { get { return new Vector3[4]; } }
}

/// <summary>
/// Root of a UI hierarchy: the height range its pixel size follows.
/// </summary>

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// Largest virtual screen height the UI is laid out for.
	/// </summary>

	public int maximumHeight = 1536;

	/// <summary>
	/// Screen pixels to UI units: the clamped virtual height over the screen height.
	/// </summary>

	public float pixelSizeAdjustment
	{
		get
		{
			int h = Mathf.Max(2, Screen.height);
			return Mathf.Clamp(h, 320, maximumHeight) / (float)h;
		}
	}

	/// <summary>
	/// Re-apply the scale after a height change (the scale is computed when read).
	/// </summary>

	public void UpdateScale (bool updateAnchors = true) { }
}

/// <summary>
/// A sprite atlas. No art is present, so it holds no sprite list.
/// </summary>

public class UIAtlas : MonoBehaviour
{
	/// <summary>
	/// A random sprite whose name starts with the text: the text itself, the only name known here.
	/// </summary>

	public string GetRandomSprite (string startsWith) { return startsWith; }
}
