using UnityEngine;
using TNet;

/// <summary>
/// Burning damage over time.
/// </summary>

public class BuffInferno : Buff
{
	const float interval = 0.5f;

	[System.NonSerialized] float mNextTick = 0.0f;

	public override void OnActivate ()
	{
		// The tip is shown only when the local ship sets fire to a unit of the active faction.
		if (source == MyPlayer.myShip && mUnit.factionID == MyPlayer.activeFaction)
		{
			UIProTip.Show(29);
		}
	}

	protected override void OnUpdate ()
	{
		if (MyPlayer.ship == mUnit) Drararix.InputManager.Vibrate(0.15f);

		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;
			// Towns take no burn damage, but the timer still advances.
			if (mUnit is GameTown) return;
			PeriodicInferno();
		}
	}

	void PeriodicInferno ()
	{
		if (!mUnit.isActive) return;
		bool isShip = mUnit is GameShip;

		if (mUnit.CanApplyDamageFrom(source))
		{
			// Maximum hull health
			float hull = mUnit.maxHealth;

			// HP damage dealt to the hull, divided into 2 ticks per second and scaled by the challenge level
			float hullDmg = Random.Range(0.85f, 1.15f) * strength * 0.5f;
			// At challenge level 0 damage is 30% of base, reaching full at 30; e.g. level 15 gives
			// 65%.
			hullDmg = Mathf.Lerp(hullDmg * 0.3f, hullDmg, GameZone.challengeLevel / 30f);

			if (isShip)
			{
				// HP damage dealt to the sail -- 1.5 times that of the hull, divided into 2 ticks per second
				GameShip candidate = mUnit as GameShip;
				// For airships the hull divisor grows by 1.5x, so their fractional hull loss is
				// smaller.
				if (mUnit is GameAirShip) hull *= 1.5f;
				float sailMax = candidate.maxSailHealth;
				float sailDmg = Random.Range(0.85f, 1.15f) * 1.5f * strength * 0.5f;
				sailDmg = Mathf.Lerp(sailDmg * 0.3f, sailDmg, GameZone.challengeLevel / 30f);

				// Modify damage amounts by the source accuracy and defender's reduction
				float acc = GameConfig.AdjustDamage(1f, source, mUnit);
				float totalDmg = hullDmg + sailDmg;
				// Ticks of 1 total HP or less are skipped completely.
				if (totalDmg > 1f)
				{
					// Buff inflicts damage
					float defender = GameTools.GetDamageReduction(mUnit.GetStat(GameTools.statArmor, true) / 2);

					// Armor reduces the damage
					acc *= defender;

					// Utility buff (AI ships) or the defensive talent (players) reduces the damage further
					if (mUnit.player == null)
					{
						BuffUtility vig = mUnit.GetBuff<BuffUtility>(false);
						// A Utility buff of strength 1 or more still lets 15% of the damage
						// through.
						if (vig != null) acc *= (0.15f + 0.85f * Mathf.Clamp01(1f - vig.strength));
					}
					else if (mUnit.player.Get<int>("spec") == 0)
					{
						acc = Mathf.Lerp(acc, 0f, 0.0065f * mUnit.GetTalentStrength("Def3"));
					}

					// AdjustHP takes fractions of the maximum, so damage is divided by max hull
					// and max sail.
					candidate.AdjustHP(-(hullDmg / hull) * acc, -(sailDmg / sailMax) * acc, source);
				}
			}
			else if (hullDmg > 1f)
			{
				// Non-shipboard units only have their HP, stored in the hull
				int hullArmor = mUnit.GetStat(GameTools.statArmor, true);

				// Armor reduces the damage
				float acc = GameConfig.AdjustDamage(1f, source, mUnit);
				float defender = GameTools.GetDamageReduction(hullArmor / 2);
				mUnit.AdjustHP(-(hullDmg / hull) * acc * defender, 0f, source, 1f);
			}
		}
	}
}
