using UnityEngine;

/// <summary>
/// Stealth: the unit is hidden from other players' maps (GameUnit.isVisibleOnTheMap).
/// </summary>

public class BuffStealth : Buff
{
}
