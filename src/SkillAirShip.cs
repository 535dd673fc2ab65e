/*
 * Toggles the unit's airship between flying and landed, and switches its icon, name and info text
 * to match. In low-challenge zones it also lands the ship on a timer.
 */
using UnityEngine;

/// <summary>
/// Very simple skill that toggles the airship for a brief period of time.
/// </summary>

public class SkillAirShip : GameSkill
{
	public override float baseCooldown { get { return 5f; } }

	public override string skillIcon { get { return (mAir != null && mAir.isFlying) ? "Skill - Float" : "Skill - Fly"; } }

	public override string skillName { get { return Localization.Get((mAir != null && mAir.isFlying) ? "Land" : "Fly"); } }

	public override string skillInfo { get { return Localization.Get((mAir != null && mAir.isFlying) ? "Land Info" : "Fly Info"); } }

	[System.NonSerialized]
	GameAirShip mAir;

	public override bool isUsable
	{
		get
		{
			if (mAir == null || !base.isUsable) return false;
			if (mAir.canLand) return true;
			// Otherwise only a landed ship may take off, and only in contested or always-at-war
			// zones with challenge level 8 or more.
			if (!mAir.isFlying && ((GameZone.isContested || GameConfig.alwaysAtWar) && GameZone.challengeLevel > 7)) return true;
			return false;
		}
	}

	protected override void Awake ()
	{
		base.Awake();
		mAir = mUnit as GameAirShip;
		// Below challenge level 8, PeriodicLand runs every 3 seconds and lands a flying ship in
		// contested or always-at-war zones once landing is possible.
		if (GameZone.challengeLevel < 8) InvokeRepeating("PeriodicLand", 0.001f, 3f);
	}

	void PeriodicLand()
	{
		if (mAir.isFlying && (GameZone.isContested || GameConfig.alwaysAtWar) && mAir.canLand)
		{
			mAir.isFlying = false;
		}
	}

	protected override void OnActivate ()
	{
		// The flip happens at activation; no target is needed, so the skill deactivates and starts
		// its cooldown right away.
		if (mAir != null) mAir.isFlying = !mAir.isFlying;
		if (mAir == MyPlayer.ship) UISkillIcon.RefreshIcon(this);
		Deactivate();
		ResetCooldown();
	}
}
