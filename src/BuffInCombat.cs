using UnityEngine;

/// <summary>
/// Marks a unit as being in combat. Used to cancel the Stealthy bonus.
/// </summary>

public class BuffInCombat : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		base.OnActivate();

		// The player's ship entered combat -- the Stealthy bonus is lost
		if (MyPlayer.myShip == mUnit) MyPlayer.CompleteBonus(Quest.Bonus.Stealthy, false);
	}
}
