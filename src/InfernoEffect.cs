using UnityEngine;

/// <summary>
/// Burning area: enemies inside catch fire (BuffInferno), taking 'strength' damage over time for as
/// long as they stay, and a moment after.
/// </summary>

public class InfernoEffect : AreaEffect
{
	protected override void Affect (GameUnit unit)
	{
		if (!IsHostile(unit)) return;
		BuffInferno buff = NGUITools.AddMissingComponent<BuffInferno>(unit.gameObject);
		buff.source = source;
		buff.Refresh(strength, 1f);
	}
}
