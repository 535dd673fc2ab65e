/*
 * Runs a quest as a stage machine that Advance moves forward one step per successful call. Stage 0
 * binds the quest to a docked size-10 town, stage 1 takes gold, wood, stone and powder, stages 2
 * to 5 take cargo in rising amounts, and stage 6 waits ten minutes of server time stored under the
 * quest's "done" child. A captain ship is then spawned at a distant town. When OnKill sees the
 * unit in mTargetUnit die, OnComplete unlocks the Zeppelin. The source field holds the chosen
 * town's name and target holds the captain's name.
 */
using UnityEngine;

/// <summary>
/// To unlock the Zeppelin you must deliver resources and cargo to a large town, then defeat Edimas.
/// </summary>

public class QuestZPL : Quest
{
	/// <summary>
	/// The resource cost is built once, on the first read of requiredResources, and then shared by
	/// every instance.
	/// </summary>
	static NamedInt[] mRes;

	static NamedInt[] requiredResources
	{
		get
		{
			if (mRes == null)
			{
				mRes = new NamedInt[]
				{
					new NamedInt("gold", 500000),
					new NamedInt("wood", 10000),
					new NamedInt("stone", 5000),
					new NamedInt("powder",3000),
				};
			}
			return mRes;
		}
	}

	/// <summary>
	/// Below stage 7 the quest can always advance. At stage 7 it can advance only when no unit
	/// named by target can be found, which lets Advance spawn the captain again.
	/// </summary>
	public override bool canAdvance { get { return (stage < 7 || (stage == 7 && GameUnit.Find(target) == null)); } }

	public override bool lostOnDeath { get { return false; } }

	public override string extraTooltipText
	{
		get
		{
			// Stage 6 shows the countdown, or the ready text once it reaches zero; stage 7 names
			// the captain to defeat; other stages add nothing.
			if (stage == 6)
			{
				int seconds = secondsRemaining;
				if (seconds == 0) return Localization.Format("ZPL Ready", source);
				return Localization.Format("ZPL Timed", source, seconds);
			}
			else if (stage == 7)
			{
				return Localization.Format("Defeat X", Localization.Get("Edimas"));
			}
			return null;
		}
	}

	int secondsRemaining
	{
		get
		{
			if (stage == 6)
			{
				// Both values are whole seconds: server time in milliseconds is divided by 1000,
				// and the stored deadline is the stage-5 completion time plus 600. Forty seconds
				// before the deadline this returns 40; past it, 0.
				long s0 = TNManager.serverTime / 1000L;
				long s1 = item.quest.GetChild<long>("done");

				if (s0 > s1) return 0;
				return (int)(s1 - s0);
			}
			return 0;
		}
	}

	/// <summary>
	/// Check to see if we are currently in the right town.
	/// </summary>

	bool isInRightTown
	{
		get
		{
			// Requires a docked town of size 10 whose name matches source; while source is still
			// empty, any size-10 town counts.
			return (MyPlayer.dockedTown != null && MyPlayer.dockedTown.townSize == 10 &&
				(string.IsNullOrEmpty(source) || MyPlayer.dockedTown.name == source));
		}
	}

	protected override void OnInit ()
	{
		// A stage of -1 marks a newly added quest: it moves to stage 0, and the intro sound and
		// dialog play once.
		if (stage == -1)
		{
			stage = 0;
			NGUITools.PlaySound(GameAudio.instance.questComplete);
			UIDialogWindow.Show(item.name, Localization.Get(GetType() + " Info"));
		}
	}

	/// <summary>
	/// Returns true only when the stage changed; every refusal shows a message and falls through to
	/// false with the stage untouched.
	/// </summary>
	public override bool Advance ()
	{
		switch (stage)
		{
			// Start
			case 0:
			{
				if (MyPlayer.dockedTown == null)
				{
					UIStatusBar.ShowLocalized("Must be docked");
				}
				else if (GameZone.challengeLevel < 12)
				{
					UIStatusBar.Show(Localization.Format("Requires CL", 36));
				}
				else if (MyPlayer.dockedTown.townSize < 10)
				{
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Get("ZPL0"));
				}
				else
				{
					string resources = GameTools.FormatResources(requiredResources);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL1", resources));
					// From here on the quest is tied to this town by name, which isInRightTown
					// checks in every later stage.
					source = MyPlayer.dockedTown.name;
					item.name = Localization.Get("ZPL Task");
					item.info = Localization.Format("ZPL Task 1", source, resources);
					stage = 1;
					return true;
				}
				break;
			}

			// Pay the required resources
			case 1:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!MyPlayer.HasRequiredResources(requiredResources))
				{
					string resources = GameTools.FormatResources(requiredResources);
					UIStatusBar.Show(Localization.Format("ZPL Task 1", source, resources));
				}
				else if (MyPlayer.SubtractResources(requiredResources))
				{
					// Payment succeeded, so the next step asks for one unit of Res1 cargo, and the
					// info text lists the climates where it is found.
					const string field = "Res1";
					string res = Localization.Get(field);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL2", res));
					item.info = Localization.Format("ZPL Task 1", source, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(field);
					stage = 2;
					return true;
				}
				break;
			}

			// Deliver cargo
			case 2:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res1", 1))
				{
					string res = Localization.Get("Res1");
					UIStatusBar.Show(Localization.Format("ZPL Task 1", source, res));
				}
				else
				{
					// Each delivery stage follows one pattern: remove the current cargo, then
					// announce the next cargo and its count, which rises 1, 2, 3, 4 across stages
					// 2 to 5.
					const string field = "Res19";
					string res = Localization.Get(field);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL3", 2, res));
					item.info = Localization.Format("ZPL Task 2", source, 2, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(field);
					stage = 3;
					return true;
				}
				break;
			}
			case 3:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res19", 2))
				{
					string res = Localization.Get("Res19");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 2, res));
				}
				else
				{
					const string field = "Res23";
					string res = Localization.Get(field);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL4", 3, res));
					item.info = Localization.Format("ZPL Task 2", source, 3, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(field);
					stage = 4;
					return true;
				}
				break;
			}
			case 4:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res23", 3))
				{
					string res = Localization.Get("Res23");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 3, res));
				}
				else
				{
					const string field = "Res16";
					string res = Localization.Get(field);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL5", 4, res));
					item.info = Localization.Format("ZPL Task 2", source, 4, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(field);
					stage = 5;
					return true;
				}
				break;
			}
			case 5:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res16", 4))
				{
					string res = Localization.Get("Res16");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 4, res));
				}
				else
				{
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Get("ZPL6"));
					item.info = string.Empty;
					// The deadline is saved on the quest data in seconds, ten minutes ahead, and
					// secondsRemaining counts down to it during stage 6.
					item.quest.SetChild("done", TNManager.serverTime / 1000L + 600L);
					stage = 6;
					return true;
				}
				break;
			}
			case 6:
			case 7:
			{
				// At stage 7 the spawn runs again only when the captain named by target cannot be
				// found; while that ship exists, nothing happens.
				if (stage == 6 || GameUnit.Find(target) == null)
				{
					int seconds = secondsRemaining;

					if (seconds > 0)
					{
						UIStatusBar.Show(Localization.Format("ZPL Timed", source, seconds));
					}
					else if (!isInRightTown)
					{
						UIStatusBar.Show(Localization.Format("ZPL Town", source));
					}
					else
					{
						GameTown town = null;
						// Starting at negative infinity and keeping the larger distance picks the
						// town farthest from the player's ship on the flat plane. Candidates are
						// towns other than the docked one that have no ships docked.
						float dis = Mathf.NegativeInfinity;
						Vector3 pos = MyPlayer.myShip.position;

						for (int i = 0; i < GameTown.list.size; ++i)
						{
							GameTown ts = GameTown.list[i];

							if (ts != null && ts != MyPlayer.dockedTown && ts.dock.shipCount == 0)
							{
								float td = GameTools.GetFlatSqrDistance(pos, ts.position);

								if (dis < td)
								{
									dis = td;
									town = ts;
								}
							}
						}

						if (town == null)
						{
							// With no candidate town the stage stays put and false is returned, so
							// the player can retry later.
							Debug.LogError("Action not possible right now. Try again in a minute.");
							return false;
						}

						TNet.DataNode node = GameConfig.GetShipData("Zeppelin");

						if (node == null)
						{
							Debug.LogError("Zeppelin was not found in the config");
							return false;
						}

						UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL7", town.name));
						// The chosen town is switched to faction 0 before the captain is placed at
						// its respawn point.
						town.ChangeFaction(0);

						// Set all buildings that are near this town to the town's new faction
						for (int i = 0; i < GameBuilding.list.size; ++i)
						{
							GameBuilding bd = GameBuilding.list[i];
							if (town.InProximityTo(bd)) bd.ChangeFaction(0);
						}

						string captain = Localization.Get("Edimas");
						// Storing the captain's name in target is what canAdvance and the stage 7
						// check use to look the ship up again.
						target = captain;

						// Captain is way, way tougher than his ships appear
						float maxHP = GameConfig.Get<float>("captainHP", 4.0f) * GamePlayer.me.GetDamageMultiplier("Zeppelin");
						// With the default captainHP of 4 and a damage multiplier of 1, the ship
						// gets 4 * 2.5 = 10 as its health argument. The default captainDPS of 1.25
						// becomes 1.5, and the ship's level is the challenge level but never below
						// 12.
						float dps = GameConfig.Get<float>("captainDPS", 1.25f);

						// Create the captain at the town furthest away from the player
						GameShip.Create(captain, node, 0, town.respawnPos, town.respawnAngle,
							Mathf.Max(12, GameZone.challengeLevel), maxHP * 2.5f, dps * 1.2f, 1);
						// Targeting the town points the player at the place where the captain was
						// spawned.
						stage = 7;
						MyPlayer.target = town;
						return true;
					}
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Get rid of the specified amount of the specified resource from the cargo hold.
	/// </summary>

	static bool RemoveCargo (string resName, int needed)
	{
		// First sums the resource across every cargo slot and fails without any change if the
		// total is short. It then removes whole slots that hold any of it until the need is met,
		// so a slot holding more than is still needed goes entirely. For example, needing 3 from
		// two slots of 2 removes both slots.
		int cargoSlots = MyPlayer.cargoSlots;
		TNet.DataNode equipment = MyPlayer.equipment;
		int has = 0;

		for (int i = 0; i < cargoSlots; ++i)
		{
			PlayerItem cg = equipment.GetChild<PlayerItem>("Cargo" + i);
			if (cg == null) continue;
			has += cg.GetStat(resName);
		}

		// The ship doesn't carry enough of this resource -- give up
		if (has < needed) return false;

		// Subtract the necessary cargo
		for (int i = 0; i < cargoSlots; ++i)
		{
			PlayerItem cg = equipment.GetChild<PlayerItem>("Cargo" + i);
			if (cg == null) continue;
			int cur = cg.GetStat(resName);
			if (cur == 0) continue;

			// Remove this cargo
			equipment.RemoveChild("Cargo" + i);
			needed -= cur;
			if (needed < 1) break;
		}
		return true;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		// Subscribing while enabled and unsubscribing in OnDisable means the static kill event
		// only reaches an enabled quest.
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		// Completion happens only where tno.isMine holds, and only for the unit held in
		// mTargetUnit.
		if (unit != null && mTargetUnit == unit && tno.isMine) Complete(true);
	}

	/// <summary>
	/// Task completed -- unlock the Zeppelin ship.
	/// </summary>

	protected override void OnComplete(bool success)
	{
		// A failed completion unlocks nothing; only success shows the finish message and unlocks
		// the Zeppelin.
		base.OnComplete(success);

		if (success)
		{
			UIStatusBar.ShowLocalized("ZPL Finished");
			MyPlayer.Unlock("Zeppelin");
		}
	}
}
