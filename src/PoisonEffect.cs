using UnityEngine;

/// <summary>
/// Poison cloud: enemies inside are poisoned (BuffPoison), losing 'strength' hit points a second
/// while they stay, and a moment after.
/// </summary>

public class PoisonEffect : AreaEffect
{
	protected override void Affect (GameUnit unit)
	{
		if (!IsHostile(unit)) return;
		BuffPoison buff = NGUITools.AddMissingComponent<BuffPoison>(unit.gameObject);
		buff.source = source;
		buff.Refresh(strength, 1f);
	}
}
