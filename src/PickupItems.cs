using UnityEngine;

/// <summary>
/// Grappling hook, attached by the item of the same name: while the ship carries it, floating loot
/// is picked up from afar (FloatingLoot reads its reach).
/// </summary>

public class PickupItems : Buff
{
	/// <summary>
	/// How far from the ship floating loot is picked up with the hook.
	/// </summary>

	public const float range = 10f;

	protected override string notificationText { get { return null; } }
}
