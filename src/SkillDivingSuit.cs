/*
 * Salvages a shipwreck near the local player's ship for 2 stone. A repeating check in PeriodicDS
 * stores whether a salvageable wreck is within 8 units. isUsable needs that flag, a local ship,
 * and a ship that is not a flying airship. OnActivate searches up to 1000 units and salvages if
 * the cost is paid; otherwise it plays the error sound.
 */
using UnityEngine;

/// <summary>
/// Ability to salvage a nearby shipwreck.
/// </summary>

public class SkillDivingSuit : GameSkill
{
	[System.NonSerialized] NamedInt[] reqRes;
	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[1] { new NamedInt("stone", 2) };
			}
			return reqRes;
		}
	}

	public override float baseCooldown { get { return 20f; } }

	public override string	skillIcon { get { return "Skill - Diving Suit"; } }
	public override SkillType type { get { return SkillType.Peace; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable || !mIsUsable || MyPlayer.myShip == null) return false;
			GameAirShip ship = MyPlayer.myShip as GameAirShip;
			return (ship == null || !ship.isFlying);
		}
	}

	[System.NonSerialized] bool mIsUsable = false;

	protected override void Start ()
	{
		base.Start();
		// The first check runs after a random delay of up to one second, then repeats every
		// second.
		InvokeRepeating("PeriodicDS", Random.Range(0f, 1f), 1f);
	}

	void PeriodicDS ()
	{
		Shipwreck sw = Shipwreck.GetClosest(8f);
		mIsUsable = (sw != null && sw.canBeSalvaged);
	}

	protected override void OnActivate ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			Shipwreck sw = Shipwreck.GetClosest(1000f);

			if (sw != null && MyPlayer.myShip != null && MyPlayer.myShip.isActive && sw.canBeSalvaged)
			{
				if (MyPlayer.SubtractResources(requiredResources))
				{
					sw.Salvage();
				}
				else
				{
					NGUITools.PlaySound(GameAudio.instance.error);
				}
			}
			else
			{
				// Clears the flag so the skill reads as unusable until the next periodic check
				// sets it again.
				mIsUsable = false;
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		Deactivate();
	}
}
