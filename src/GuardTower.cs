/*
 * Guard tower building that shows a repair prompt while the local player's ship can repair it, and
 * derives its combat stats from config values, challenge level, its strength and its faction.
 */
using UnityEngine;

/// <summary>
/// Defensive tower object placed on station bases.
/// </summary>

public class GuardTower : GameBuilding
{
	public float strength = 1f;

	UIClickableTarget mTarget;

	public override float xp { get { return base.xp * 0.2f; } }
	public override string mapIcon { get { return "Map Icon - Tower"; } }

	protected override void Update ()
	{
		base.Update();

		if (GameSkill.activeSkill == null && MyPlayer.ship != null && secondaryHealth < 1f)
		{
			SkillRepair rep = MyPlayer.ship.GetComponent<SkillRepair>();

			// A single prompt is kept while every condition holds; the return skips the cleanup
			// below, which removes the prompt once any condition fails.
			if (rep != null && rep.isUsable && rep.CanUse(position))
			{
				if (mTarget == null)
				{
					mTarget = UIClickableTarget.Create(transform, rep.skillIcon);
					mTarget.onClick = delegate()
					{
						rep.Use(this);
						if (mTarget) { mTarget.DestroySelf(); mTarget = null; }
					};
				}
				return;
			}
		}
		if (mTarget != null) { mTarget.DestroySelf(); mTarget = null; }
	}

	/// <summary>
	/// Set the initial stats based on the faction and the challenge level.
	/// </summary>

	protected override void SetInitialStats ()
	{
		// Challenge level influences strength
		int cl = GameZone.challengeLevel;
		int adjustment = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(cl));

		float mod_hp  = strength * GameConfig.Get<float>("towerHP", 15f);
		float mod_dps = strength * GameConfig.Get<float>("towerDPS", 1.5f);

		// Lerp clamps its factor at 1, so challenge level 10 and above gives full scaling; at
		// level 5 hit points get 0.65 and damage 1.0.
		mod_hp  *= Mathf.Lerp(0.3f, 1f, cl * 0.1f);
		mod_dps *= Mathf.Lerp(0.5f, 1.5f, cl * 0.1f);

		if (factionID == 0)
		{
			float mult = GameConfig.challengeMultiplier;
			// Only faction 0 moves hit points 70% and damage 30% toward the challenge multiplier.
			mod_hp *= Mathf.Lerp(1f, mult, 0.7f);
			mod_dps *= Mathf.Lerp(1f, mult, 0.3f);
		}

		AdjustBaseStat(GameTools.statHull, Mathf.RoundToInt((100 + adjustment) * mod_hp));
		AdjustBaseStat(GameTools.statDamage, Mathf.RoundToInt((100 + adjustment) * 8f * mod_dps));
		// Secondary stats gain half of strength times the adjustment: strength 1 with adjustment
		// 20 gives 110, and range 110*12/10 = 132.
		adjustment = 100 + Mathf.RoundToInt(adjustment * Mathf.Lerp(0f, strength, 0.5f));
		AdjustBaseStat(GameTools.statAccuracy, adjustment);
		AdjustBaseStat(GameTools.statArmor, adjustment);
		AdjustBaseStat(GameTools.statRange, adjustment * 12 / 10);
		AdjustBaseStat(GameTools.statCrit, adjustment);
		AdjustBaseStat(GameTools.statPiercing, adjustment);

		// Special puncturing guns for towers
		if (strength >= 1f && cl > 3)
		{
			// Levels 4 to 7 get shredding, 8 and above corrosive.
			if (cl < 8) AdjustBaseStat(GameTools.statShredding, 1);
			else AdjustBaseStat(GameTools.statCorrosive, 1);
		}
	}
}
