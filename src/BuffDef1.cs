/*
 * For a player whose spec value is 0, sets strength from the Def1 talent. Then, about once a
 * second, it refreshes a BuffHull on this ship and on every active, non-hostile ship in its sight
 * list until deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Periodically grants a hull buff to this ship and nearby non-hostile ships.
/// </summary>

public class BuffDef1 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		// Repeatedly empower this ship's surrounding area
		if (mUnit.player != null && mUnit.player.Get<int>("spec") == 0)
		{
			strength = 0.01f * mUnit.GetTalentStrength("Def1");
			InvokeRepeating("Def1Update", 0.001f, 1f);
		}
	}

	public override void OnDeactivate () { CancelInvoke("Def1Update"); }

	void Def1Update ()
	{
		// A talent strength of 10 gives 0.1, so a hull stat of 500 grants 50; a zero or negative
		// result skips the whole pass.
		float amount = (strength * mUnit.GetStat(GameTools.statHull));

		if (amount > 0f)
		{
			ApplyBuff(mUnit, amount);

			TNet.List<GameUnit> units = mUnit.sightRangeList;

			for (int i = 0; i < units.size; ++i)
			{
				ApplyBuff(units[i], amount);
			}
		}
	}

	void ApplyBuff (GameUnit target, float strength)
	{
		if (target && target is GameShip && target.isActive && GameConfig.GetReaction(target, mUnit) != GameConfig.Reaction.Hostile)
		{
			BuffHull buff = target.GetBuff<BuffHull>(true);
			buff.Refresh(strength, 3f);
		}
	}
}
