/*
 * Town-specific capture rules built on Capturable: capture and recovery times grow with town size,
 * and a unit only counts as close while the town's dock holds it. Each frame, Update shows a flag
 * icon when the local player's faction can capture the town, or a house icon otherwise, and
 * clicking it docks the player's ship if welcome and near. When a capture is announced, OnCapture
 * adjusts reputation, sends the previous faction's local AI ships home, and on the host plunders
 * the town and may offer a liberation dialog. The plunder total then reaches every client through
 * OnPlunder, which converts it into weighted resources for local ships of the new faction in
 * sight.
 */
using UnityEngine;
using TNet;
using System;
using System.Text;

/// <summary>
/// Any town in the game can be captured if the enemies are around.
/// </summary>

[RequireComponent(typeof(GameTown))]
public class CapturableTown : Capturable
{
	/// <summary>
	/// Read by secondsToCapture and secondsToRecover, so a town of size 3 takes 32 seconds to
	/// capture and 160 to recover.
	/// </summary>
	[System.NonSerialized] GameTown mTown;
	/// <summary>
	/// Remembers which icon the current target shows, so Update only swaps the sprite when
	/// capturability flips.
	/// </summary>
	[System.NonSerialized] bool mWasHostile = false;

	/// <summary>
	/// How many seconds this town takes to capture.
	/// </summary>

	override public int secondsToCapture { get { return 20 + mTown.townSize * 4; } }

	/// <summary>
	/// How many seconds this town takes to come back under control.
	/// </summary>

	override public int secondsToRecover { get { return 100 + mTown.townSize * 20; } }

	/// <summary>
	/// Cache the town component that will be used repeatedly.
	/// </summary>

	protected override void Start ()
	{
		// Must be cached before base.Start, which schedules the capture ticks that read townSize
		// through secondsToCapture.
		mTown = GetComponent<GameTown>();
		base.Start();
	}

	/// <summary>
	/// Whether ships docked at this town and the town is close enough for capture influence
	/// </summary>

	public override bool IsClose(GameUnit unit)
	{
		if (mTown && unit)
		{
			// Being docked is the only test here; distance is not checked.
			return (mTown.dock != null && mTown.dock.HasShip(unit));
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Create or destroy the clickable target as needed.
	/// </summary>

	protected void Update ()
	{
		if (TNManager.isJoiningChannel) { return; }

		if (
			UIWindow.current == null &&
			MyPlayer.ship != null &&
			GameSkill.activeSkill == null &&
			mTown.InProximityTo(MyPlayer.ship))
		{
			// True whenever GetCaptureFaction accepts the local faction, which includes restoring
			// control of the player's own damaged town.
			bool hostile = CanBeCapturedBy(MyPlayer.activeFaction);

			if (mTarget == null)
			{
				mWasHostile = hostile;
				if (hostile)
				{
					mTarget = UIClickableTarget.Create(transform, "Skill - Green Flag");
				}
				else
				{
					mTarget = UIClickableTarget.Create(transform, "Skill - House");
				}

				// The handler is attached once; reputation and closeness are re-checked on every
				// click.
				mTarget.onClick = delegate()
				{
					if (MyPlayer.myShip != null)
					{
						// A hostile reaction or a negative reputation rank refuses docking before
						// closeness is considered.
						if (MyPlayer.GetReaction(mUnit) == GameConfig.Reaction.Hostile || MyPlayer.GetReputationRank(mUnit.factionID) < 0)
						{
							MyPlayer.myShip.hudText.AddLocalized("Not welcome", Color.yellow);
							return;
						}
						else if (IsClose(MyPlayer.myShip))
						{
							mTown.dock.AddShip(MyPlayer.myShip);
							MyPlayer.myShip.dockedTown = mTown;
							MyPlayer.respawnTown = mTown;
							UIGameWindow.ShowTownUI(mTown);
						}
						else
						{
							MyPlayer.myShip.hudText.AddLocalized("Too far", Color.yellow);
						}
					}
					else
					{
						NGUITools.PlaySound(GameAudio.instance.error);
						return;
					}
				};
			}
			else if (mWasHostile != hostile)
			{
				mWasHostile = hostile;
				if (hostile)
				{
					mTarget.icon.spriteName = "Skill - Green Flag";
				}
				else
				{
					mTarget.icon.spriteName = "Skill - House";
				}
			}
		}
		else if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	/// <summary>
	/// Locally unlock the achievement.
	/// </summary>

	override protected void OnCapture (int previousFaction, int capturer, bool isPlayerClose)
	{
		// Reputation, plunder sharing and the liberation choice all use the town's faction as read
		// here, not the capturer argument.
		int faction = mTown.factionID;

		if (isPlayerClose && MyPlayer.myShip != null)
		{
			MyPlayer.AdjustReputation(faction, 2f);

			if (previousFaction == 0 && GameZone.challengeLevel > 2)
			{
				Steam.UnlockAchievement("Foothold");
			}
		}

		if (GameZone.challengeLevel > 4)
		{
			for (int i = 0, imax = GameShip.list.size; i < imax; ++i)
			{
				GameShip ship = GameShip.list[i];
				
				// Only AI ships owned by this client are redirected, so each owner moves its own
				// ships.
				if (!ship || ship.player != null || !ship.isActive || ship.isUndiscoveredQuestUnit) continue;
				if (!ship.tno.isMine || ship.factionID != previousFaction) continue;

				AIShip ai = ship.GetComponent<AIShip>();
				if (ai) ai.NavigateTo(mTown.respawnPos, AIShip.Behavior.NoThreat);
			}
		}

		if (TNManager.isHosting)
		{
			// Plunder runs on the host only; clients learn the amount through OnPlunder.
			int plundered = mTown.Plunder();

			if (plundered > 0)
			{
				float prize = plundered;
				bool leader = true;

				// Every allied ship nearby reduces the reward percentage
				List<GameUnit> list = mTown.sightRangeList;

				// Ships of the town's faction in sight cut the prize by 20% each after the first:
				// 100 plundered with three such ships gives 100 × 0.8 × 0.8 = 64.
				for (int i = 0; i < list.size; ++i)
				{
					GameShip ship = list[i] as GameShip;

					if (
						ship != null &&
						ship.factionID == faction)
					{
						if (leader)
						{
							leader = false;
						}
						else prize *= 0.8f;
					}
				}

				// Broadcast the plunder results to everyone
				plundered = Mathf.RoundToInt(prize);
				// Sent to everyone, but OnPlunder only pays clients whose ship matches the town's
				// faction and is in its sight range.
				if (plundered > 0) tno.Send("OnPlunder", Target.All, plundered);
			}

			GameZone.UpdateChannelInfo(false);

			// Update the channel's "faction" base on the current distribution of towns
			if (!TNServerInstance.isActive && GameWorld.region != null)
			{
				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < GameWorld.region.factions.Length; ++i)
				{
					byte fid = GameWorld.region.factions[i];
					if (fid < 10) sb.Append(fid);
					else sb.Append((char)('A' + (fid - 10)));
				}
			}

			if (previousFaction == 0 && GameZone.regionType == 0)
			{
				// 50% chance of a town wanting to liberate itself
				if ((mUnit.sightRangeList.Contains(MyPlayer.ship)) &&
					GameConfig.canLiberateTowns &&
					GameZone.eligibleForRandomFaction &&
					GameTown.Count(faction) > 1 &&
					UnityEngine.Random.value < 0.5f)
				{
					int max = Mathf.Min(6, GameConfig.factions.children.size);
					int randomFaction = GameConfig.random.Range(1, max);

					if (randomFaction != faction &&
						GameConfig.GetReaction(faction, randomFaction) != GameConfig.Reaction.Hostile)
					{
						// Cleared before the dialog appears so later captures in this zone won't
						// make another liberation offer.
						GameZone.eligibleForRandomFaction = false;

						string fctname = Localization.Get(GameConfig.GetFaction(randomFaction).name);

						UIDialogWindow.Show(Localization.Get("Liberate 1"), Localization.Format("Liberate 2", fctname),
							delegate()
							{
								// Accepting hands the town an embassy of the chosen faction and
								// grants reputation with it to every player ship in sight.
								mTown.EstablishEmbassy(randomFaction);
								List<GameUnit> list = mTown.sightRangeList;

								for (int i = 0; i < list.size; ++i)
								{
									GameUnit ship = list[i] as GameShip;
									if (ship == null) continue;
									if (ship.player == null) continue;
									ship.player.AdjustReputation(randomFaction, Mathf.RoundToInt(GameConfig.rewardScale * 100f));
								}
							}, null);
					}
				}
			}
		}

		// The base call handles the war timer, stats and capture quests after the town-specific
		// work.
		base.OnCapture(previousFaction, capturer, isPlayerClose);

		if (previousFaction == 0 && TNManager.isHosting)
		{
			GameZone.AwardPirateXP();
		}
		
		// A local ship docked here is re-added to the dock, and the town becomes its respawn
		// point.
		if (IsClose(MyPlayer.myShip))
		{
			mTown.dock.AddShip(MyPlayer.myShip);
			MyPlayer.myShip.dockedTown = mTown;
			MyPlayer.respawnTown = mTown;
			UIProTip.Show(24, null);
		}
	}

	/// <summary>
	/// Give resources to plundering players.
	/// </summary>

	[RFC]
	protected void OnPlunder (int value)
	{
		if (
			MyPlayer.myShip != null &&
			MyPlayer.myShip.factionID == mTown.factionID &&
			mTown.sightRangeList.Contains(MyPlayer.myShip))
		{
			DataNode node = GameConfig.data.GetChild("Loot Resources", true);

			// With the defaults the weights sum to 33, so a value of 66 yields about 30 gold, 16
			// wood, 12 stone and 8 powder before the per-resource ±15% random factor.
			int gold	= node.GetChild<int>("gold",	15);
			int wood	= node.GetChild<int>("wood",	8);
			int stone	= node.GetChild<int>("stone",	6);
			int powder	= node.GetChild<int>("powder",	4);

			// Desired percentage of each resource
			float sum = 1f / (gold + wood + stone + powder);

			// Calculate the amount of resources acquired
			gold	= Mathf.RoundToInt(value * gold		* sum * UnityEngine.Random.Range(0.85f, 1.15f));
			wood	= Mathf.RoundToInt(value * wood		* sum * UnityEngine.Random.Range(0.85f, 1.15f));
			stone	= Mathf.RoundToInt(value * stone	* sum * UnityEngine.Random.Range(0.85f, 1.15f));
			powder	= Mathf.RoundToInt(value * powder	* sum * UnityEngine.Random.Range(0.85f, 1.15f));

			var list = new NamedInt[] { new NamedInt("gold", gold), new NamedInt("wood", wood), new NamedInt("stone", stone), new NamedInt("powder", powder) };
			MyPlayer.AddResources(list);
		}
	}
}
