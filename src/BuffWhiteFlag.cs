using UnityEngine;

/// <summary>
/// White flag: a truce. In contested regions a unit flying it and the units of other factions are
/// neutral to each other, its offensive skills can't be used there, and the ship flies a plain
/// grey and white pennant. Comes with the starter White Flag item.
/// </summary>

public class BuffWhiteFlag : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate () { UpdateColors(); }
	public override void OnDeactivate () { UpdateColors(); }

	void UpdateColors ()
	{
		GameShip ship = mUnit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}
}
