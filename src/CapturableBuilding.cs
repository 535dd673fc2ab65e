using UnityEngine;

/// <summary>
/// Building that can be captured in the game world.
/// </summary>

[RequireComponent(typeof(GameBuilding))]
public class CapturableBuilding : Capturable
{
	[System.NonSerialized] GameBuilding mBuilding;

	/// <summary>
	/// Buildings can be captured if they can't be attacked or are damaged.
	/// </summary>

	public override bool canBeCaptured { get { return (!mUnit.canBeAttacked || mBuilding.secondaryHealth < 1f); } }

	/// <summary>
	/// Whether the unit is close enough to begin the capturing process.
	/// </summary>

	public override bool IsClose (GameUnit unit)
	{
		// Squared flat distance, so a 64 limit means within 8 units.
		return (unit != null && GameTools.GetFlatSqrDistance(mBuilding.position, unit.position) < 64f);
	}

	protected override int OnAboutToCapture(int factionID)
	{
		// A building captured near a town that is not hostile to the capturer goes to the town's
		// faction.
		GameTown town = GameTown.FindClosest(mBuilding.position, 20f);
		if (town != null && town.factionID != factionID &&
			GameConfig.GetReaction(factionID, town.factionID) != GameConfig.Reaction.Hostile)
		{
			return town.factionID;
		}
		return factionID;
	}

	protected override void Start ()
	{
		// Cached before base Start, since canBeCaptured and IsClose read mBuilding.
		mBuilding = GetComponent<GameBuilding>();
		base.Start();
	}

	/// <summary>
	/// Create or destroy the clickable target as needed.
	/// </summary>

	protected void Update ()
	{
		if (TNManager.isJoiningChannel) { return; }

		GameShip ship = MyPlayer.ship;
		if (
			UIWindow.current == null &&
			GameSkill.activeSkill == null &&
			ship != null &&
			ship.InProximityTo(mBuilding) &&
			CanBeCapturedBy(MyPlayer.activeFaction))
		{
			if (mTarget == null)
			{
				mTarget = UIClickableTarget.Create(transform, "Skill - Green Flag");
				mTarget.MakeNotInteractable();
			}
		}
		else if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}
}
