using UnityEngine;

/// <summary>
/// A buff that makes its target completely invulnerable.
/// </summary>

public class BuffInvulnerable : Buff
{
}
