using UnityEngine;

/// <summary>
/// The unit is inside a fog cloud. Capture points ignore it, and repairing under its cover earns
/// the "Fog Repair" achievement. Fog effects keep it refreshed while the unit stays inside.
/// </summary>

public class BuffFog : Buff
{
	protected override string notificationText { get { return null; } }
}
