// Stand-in for NGUI's layout and drag-and-drop helpers (library absent): grid, scroll view, text list, drag-drop item and container, envelope.

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lays its children out in cells, ordered by name (or as sorting says).
/// </summary>

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	/// <summary>
	/// Direction cells are filled in, and how many fit a line (0: one line).
	/// </summary>

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;

	/// <summary>
	/// Order of the children.
	/// </summary>

	public Sorting sorting = Sorting.Alphabetic;

	/// <summary>
	/// Size of a cell.
	/// </summary>

	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Whether inactive children are left out.
	/// </summary>

	public bool hideInactive = true;

	/// <summary>
	/// Comparison used with Sorting.Custom.
	/// </summary>

	public System.Comparison<Transform> onCustomSort;

	/// <summary>
	/// The children in grid order.
	/// </summary>

	public List<Transform> GetChildList ()
	{
		Transform t = transform;
		List<Transform> list = new List<Transform>();

		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}

		System.Comparison<Transform> cmp = null;
		if (sorting == Sorting.Alphabetic) cmp = delegate(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); };
		else if (sorting == Sorting.Horizontal) cmp = delegate(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); };
		else if (sorting == Sorting.Vertical) cmp = delegate(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); };
		else if (sorting == Sorting.Custom) cmp = onCustomSort;

		// A stable sort: equal children keep their hierarchy order.
		if (cmp != null) list = list.OrderBy(x => x, Comparer<Transform>.Create(cmp)).ToList();
		return list;
	}

	/// <summary>
	/// Place the children in their cells.
	/// </summary>

	public void Reposition ()
	{
		List<Transform> list = GetChildList();
		int x = 0, y = 0;

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float depth = t.localPosition.z;
			t.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

/// <summary>
/// A scrolled area (nothing scrolls here): its scroll bars and drag amount.
/// </summary>

public class UIScrollView : MonoBehaviour
{
	/// <summary>
	/// Scroll bars driven by the view.
	/// </summary>

	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	/// <summary>
	/// Scroll to the given amounts, 0 to 1.
	/// </summary>

	public void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		if (!updateScrollbars) return;
		if (horizontalScrollBar != null) horizontalScrollBar.value = x;
		if (verticalScrollBar != null) verticalScrollBar.value = y;
	}

	/// <summary>
	/// Scroll back to the start.
	/// </summary>

	public void ResetPosition () { SetDragAmount(0f, 0f, true); }
}

/// <summary>
/// A list of text paragraphs shown in a label, the oldest dropped past paragraphHistory.
/// </summary>

public class UITextList : MonoBehaviour
{
	/// <summary>
	/// Label the paragraphs are shown in.
	/// </summary>

	public UILabel textLabel;

	/// <summary>
	/// Paragraphs kept.
	/// </summary>

	public int paragraphHistory = 100;

	[System.NonSerialized] List<string> mParagraphs = new List<string>();

	/// <summary>
	/// Add a paragraph.
	/// </summary>

	public void Add (string text)
	{
		mParagraphs.Add(text);
		if (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		UpdateLabel();
	}

	/// <summary>
	/// Remove every paragraph.
	/// </summary>

	public void Clear () { mParagraphs.Clear(); UpdateLabel(); }

	void UpdateLabel ()
	{
		if (textLabel == null) textLabel = GetComponentInChildren<UILabel>();
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}

/// <summary>
/// Something the player drags and drops. Drag messages (OnDragStart, OnDrag, OnDragEnd) drive it; subclasses hook the virtuals.
/// </summary>

public class UIDragDropItem : MonoBehaviour
{
	/// <summary>
	/// Whether the item can be dragged, and whether a copy is dragged instead of the item.
	/// </summary>

	public bool interactable = true;
	public bool cloneOnDrag = false;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Transform mParent;
	[System.NonSerialized] protected UIRoot mRoot;
	[System.NonSerialized] protected bool mDragging = false;
	[System.NonSerialized] bool mClone = false;

	protected virtual void Awake () { mTrans = transform; }

	protected virtual void Update () { }

	void OnDragStart () { StartDragging(); }

	void OnDragEnd () { StopDragging(UICamera.hoveredObject); }

	/// <summary>
	/// Pointer moved while dragging.
	/// </summary>

	protected virtual void OnDrag (Vector2 delta)
	{
		if (mDragging) OnDragDropMove(delta * ((mRoot != null) ? mRoot.pixelSizeAdjustment : 1f));
	}

	/// <summary>
	/// Begin dragging this item, or a copy of it if cloneOnDrag.
	/// </summary>

	public virtual void StartDragging ()
	{
		if (!interactable || mDragging) return;
		if (mTrans == null) mTrans = transform;

		if (cloneOnDrag)
		{
			GameObject clone = NGUITools.AddChild(mTrans.parent.gameObject, gameObject);
			clone.transform.localPosition = mTrans.localPosition;
			UIDragDropItem item = clone.GetComponent<UIDragDropItem>();

			if (item != null)
			{
				item.cloneOnDrag = false;
				item.mClone = true;
				item.OnClone(gameObject);
				item.StartDragging();
			}
			return;
		}

		mDragging = true;
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		OnDragDropStart();
	}

	/// <summary>
	/// Drop the item on the object (null: on nothing).
	/// </summary>

	public void StopDragging (GameObject go)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(go);
	}

	/// <summary>
	/// The clone was made from this original.
	/// </summary>

	protected virtual void OnClone (GameObject original) { }

	/// <summary>
	/// Dragging began.
	/// </summary>

	protected virtual void OnDragDropStart () { }

	/// <summary>
	/// Move the dragged item by this many UI units.
	/// </summary>

	protected virtual void OnDragDropMove (Vector2 delta) { mTrans.localPosition += (Vector3)delta; }

	/// <summary>
	/// Dropped on the surface: into its container if it has one, else back where it came from (a dragged copy is destroyed).
	/// </summary>

	protected virtual void OnDragDropRelease (GameObject surface)
	{
		UIDragDropContainer container = (surface != null) ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;

		if (container != null)
		{
			mTrans.parent = (container.reparentTarget != null) ? container.reparentTarget : container.transform;
			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;
			mTrans.localPosition = pos;
		}
		else if (mClone) NGUITools.Destroy(gameObject);
		else mTrans.parent = mParent;

		OnDragDropEnd();
	}

	/// <summary>
	/// Dragging ended.
	/// </summary>

	protected virtual void OnDragDropEnd () { }
}

/// <summary>
/// Where dropped items go: the reparent target (this object by default).
/// </summary>

public class UIDragDropContainer : MonoBehaviour
{
	/// <summary>
	/// Parent given to items dropped here.
	/// </summary>

	public Transform reparentTarget;

	protected virtual void Start () { if (reparentTarget == null) reparentTarget = transform; }
}

/// <summary>
/// Sizes a widget to envelop its children (nothing is laid out here).
/// </summary>

public class EnvelopContent : MonoBehaviour
{
	/// <summary>
	/// Resize now.
	/// </summary>

	public void Execute () { }
}
