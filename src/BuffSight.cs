using UnityEngine;

/// <summary>
/// True sight: the unit sees and engages through fog clouds (GameUnit.hasTrueSight). Given by the
/// Fog Light item and to high-tier bosses.
/// </summary>

public class BuffSight : Buff
{
}
