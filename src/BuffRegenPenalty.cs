using UnityEngine;

/// <summary>
/// Healing penalty: any repair or healing the unit receives is cut by its strength (0 to 1, where
/// 1 stops healing entirely). GameUnit.AdjustHP reads it.
/// </summary>

public class BuffRegenPenalty : Buff
{
}
