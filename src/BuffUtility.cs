using UnityEngine;

/// <summary>
/// Utility bonus: the unit's skills cost 20% less, and its strength (0 to 1) shields an NPC ship
/// from burning damage, down to 15% of it getting through at full strength.
/// </summary>

public class BuffUtility : Buff
{
}
