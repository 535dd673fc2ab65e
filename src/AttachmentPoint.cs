using UnityEngine;

/// <summary>
/// Attachment points can be attached to each other.
/// </summary>

public class AttachmentPoint : MonoBehaviour
{
	public enum Size
	{
		/// <summary>
		/// Power-of-two values, though CanAttachTo compares sizes by equality, not by bit masks.
		/// </summary>
		Tiny = 1,
		SmallA = 2,
		SmallB = 4,
		MediumA = 8,
		MediumB = 16
	}

	/// <summary>
	/// Size class determines what it can attach to. E.g. tiny only attaches to smallA, smallA attaches to tiny in addition to
	/// another smallA, and so on.
	/// </summary>

	public Size leftSize = Size.SmallA;
	public Size rightSize = Size.SmallA;

	/// <summary>
	/// Health of the attachment point in health units.
	/// </summary>

	public float health = 100f;

	/// <summary>
	/// Condition of the attachment point.
	/// </summary>

	[Range(0f, 1f)]
	public float condition = 1f;

	/// <summary>
	/// Object connected to this attachment point, if any.
	/// </summary>

	[System.NonSerialized] public AttachmentPoint attachedTo;

	[System.NonSerialized] bool mBlocked = false;

	/// <summary>
	/// Whether the attachment is blocked by something (or occupied), preventing building.
	/// </summary>

	public bool isBlocked
	{
		// A point linked to another counts as blocked even without the explicit flag.
		get { return mBlocked || (attachedTo != null); }
		set { mBlocked = value; }
	}

	/// <summary>
	/// When dragging a part, this is the visualization of the attachment point.
	/// </summary>

	[System.NonSerialized] public GameObject visualization;

	/// <summary>
	/// Whether the part can attach to another part.
	/// </summary>

	public bool CanAttachTo (AttachmentPoint ap)
	{
		// Simple match -- opposite sizes
  		if (leftSize == ap.rightSize && rightSize == ap.leftSize) return true;

		// Complex match -- same size
		if (leftSize == rightSize && ap.leftSize == ap.rightSize)
		{
			// Tiny and SmallA can attach to each other
			if (leftSize == Size.Tiny && ap.leftSize == Size.SmallA) return true;
			// Tiny and SmallA are the only pair of uniform points with different sizes that can
			// mate, in either order.
			if (leftSize == Size.SmallA && ap.leftSize == Size.Tiny) return true;
		}
		return false;
	}

	/// <summary>
	/// Convenience check to see if any of the whole part's attachment points are eligible for attaching to this one.
	/// </summary>

	public bool CanAttachTo (ShipPart part)
	{
		if (part.attachmentPoints != null)
		{
			foreach (AttachmentPoint ap in part.attachmentPoints)
			{
				// True if any of the part's points matches; the particular point is not reported.
				if (CanAttachTo(ap)) return true;
			}
		}
		return false;
	}
}
