using System.Collections;
using System.Text;
using TNet;
using UnityEngine;

/// <summary>
/// Base class for all quests attached to a unit.
/// </summary>

public abstract class Quest : Attachable
{
	public enum Bonus
	{
		None,
		Priority,
		Sightseeing,
		Aggressive,
		Pacifist,
		Trader,
		Profit,
		Efficient,
		Timed,
		Delayed,
		Salvage,
		Stealthy,
	};

	[System.NonSerialized] public static List<Quest> list = new List<Quest>();

	/// <summary>
	/// Cooldown value associated with the quest.
	/// </summary>

	[System.NonSerialized] public float cooldown = 0f;
	[System.NonSerialized] protected GameUnit mTargetUnit;
	[System.NonSerialized] private DataNode mTempData;

	/// <summary>
	/// Whether the quest is currently valid and can be completed.
	/// </summary>

	[System.NonSerialized] public bool isValid = true;

	/// <summary>
	/// Quest can be advanced.
	/// </summary>

	public virtual bool canAdvance { get { return false; } }

	/// <summary>
	/// Current step of the quest, in case it's an escort quest. -1 means it hasn't been initialized yet, 0 means it just started.
	/// </summary>

	public virtual int stage
	{
		get
		{
			// Defaults to 0 when no "step" is stored, so a stage of -1 appears only if it was set
			// explicitly.
			return Get("step", 0);
		}
		set
		{
			// Bonus updates and the notification fire only on a real change; assigning the same
			// stage again does nothing.
			if (stage != value)
			{
				// Any stage change completes the player's Sightseeing bonus and fails Priority
				// before the new step is stored.
				MyPlayer.CompleteBonus(Bonus.Sightseeing, true, this);
				MyPlayer.CompleteBonus(Bonus.Priority, false, this);
				Set("step", value);
				// Moving to stage 0 stays silent; only later steps notify the player.
				if (value > 0) ShowObjectiveUpdatedMessage();
			}
		}
	}

	/// <summary>
	/// Show a small notification informing the player that the objective has been updated.
	/// </summary>

	public void ShowObjectiveUpdatedMessage ()
	{
		NGUITools.PlaySound(GameAudio.instance.acceptQuest);
		UIStatusBar.Show(Localization.Format("Objective updated", "[c][ffcc00]" + objectiveText + "[-][/c]"));
	}

	/// <summary>
	/// Objective of the quest, as the name suggests.
	/// </summary>

	public virtual string objectiveText { get { return FormatObjective(GetType().ToString(), source, target); } }

	/// <summary>
	/// Short description given in the status line and the quest journal.
	/// </summary>

	public virtual string description
	{
		get
		{
			if (canAdvance) return Localization.Get("Ready to Advance");

			if (targetUnit)
			{
				if (targetUnit is GameTown) return Localization.Format("Reach X", target);
				GameConfig.Reaction reaction = MyPlayer.GetReaction(targetUnit);
				return (reaction == GameConfig.Reaction.Hostile) ? Localization.Format("Defeat X", target) : Localization.Format("Assist X", target);
			}

			if (!string.IsNullOrEmpty(target)) return Localization.Format("Find X", target);
			return Localization.Get("Complete obj");
		}
	}

	/// <summary>
	/// Text to show in the tooltip when hovering over quest's progress bar.
	/// </summary>

	public virtual string extraTooltipText
	{
		get
		{
			List<Bonus> bl = activeBonuses;
			// With no active bonuses the tooltip is null, even if completed bonuses exist.
			if (bl == null || bl.size == 0) return null;

			StringBuilder sb = new StringBuilder();

			foreach (var b in bl)
			{
				if (sb.Length == 0) sb.Append("(+) ");
				else sb.Append("\n(+) ");
				sb.Append(Localization.Get(b + " Info"));
			}

			bl = completedBonuses;

			if (bl != null)
			{
				foreach (var b in bl)
				{
					// Completed bonuses are drawn italic and dimmed and marked as done.
					if (sb.Length == 0) sb.Append("(+) [i][99]");
					else sb.Append("\n(+) [i][99]");
					sb.Append(Localization.Get(b + " Info"));
					sb.Append(" (");
					sb.Append(Localization.Get("Done"));
					sb.Append(")[/i][FF]");
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Some quests (like sub-quests of chains) get destroyed on death, and this is what determines that.
	/// </summary>

	public virtual bool lostOnDeath { get { return true; } }

	/// <summary>
	/// Quest's starting source (town).
	/// </summary>

	public string source
	{
		get
		{
			return Get<string>("source");
		}
		set
		{
			Set("source", value);
		}
	}

	/// <summary>
	/// Quest's ending destination name.
	/// </summary>

	public string target
	{
		get
		{
			return Get<string>("target");
		}
		set
		{
			Set("target", value);
			mTargetUnit = null;
		}
	}

	/// <summary>
	/// Quest's ending destination unit.
	/// </summary>

	public GameUnit targetUnit
	{
		get
		{
			// A null cache triggers a name lookup on every read until the target is found.
			if (mTargetUnit == null) mTargetUnit = GameUnit.Find(target);
			return mTargetUnit;
		}
		set
		{
			// A null or destroyed unit clears the stored name, so the target name and the cached
			// unit stay in step.
			Set("target", value ? value.name : null);
			mTargetUnit = value;
		}
	}

	/// <summary>
	/// Quest destination is where the quest should be tracked.
	/// </summary>

	public virtual GameUnit destination { get { return targetUnit; } }

	/// <summary>
	/// Whether the quest has rewards defined.
	/// </summary>

	public bool hasRewards
	{
		get
		{
			// With an item, data lives in the item's quest node; without one, it lives in a
			// temporary node that is not saved.
			return (item == null) ? (mTempData != null && mTempData.GetChild("Rewards") != null) :
				(item.quest != null && item.quest.GetChild("Rewards") != null);
		}
	}

	/// <summary>
	/// Data node containing all the rewards. "xp" awards XP.
	/// </summary>

	public DataNode rewards
	{
		get
		{
			if (item == null)
			{
				if (mTempData == null) mTempData = new DataNode("Data");
				return mTempData.GetChild("Rewards", true);
			}
			// Returns null if the item has no quest node, so callers must check before adding
			// rewards.
			return (item.quest != null) ? item.quest.GetChild("Rewards", true) : null;
		}
	}

	/// <summary>
	/// Item reward for completing the quest.
	/// </summary>

	public PlayerItem rewardItem
	{
		get
		{
			return Get<PlayerItem>("Reward Item");
		}
		set
		{
			Set("Reward Item", value);
		}
	}

	/// <summary>
	/// List of bonus challenges the quest is currently pursuing.
	/// </summary>

	public List<Bonus> activeBonuses
	{
		get
		{
			return Get<List<Bonus>>("bonusList", null);
		}
		set
		{
			Set("bonusList", value);
		}
	}

	/// <summary>
	/// List of completed bonuses. Unlike active, this one is permanent.
	/// </summary>

	public List<Bonus> completedBonuses
	{
		get
		{
			return Get<List<Bonus>>("completed", null);
		}
		set
		{
			Set("completed", value);
		}
	}

	/// <summary>
	/// Whether the quest has the specified bonus enabled.
	/// </summary>

	public bool HasBonus (Bonus bonus)
	{
		List<Bonus> list = activeBonuses;
		if (list == null) return false;

		for (int i = 0; i < list.size; ++i) if (list[i] == bonus) return true;
		return false;
	}

	/// <summary>
	/// Convenience function that makes it easy to read or write quest data nodes.
	/// </summary>

	public T Get<T> (string name)
	{
		if (item == null)
		{
			return (mTempData == null) ? default(T) : mTempData.GetChild<T>(name);
		}
		return (item.quest != null) ? item.quest.GetChild<T>(name) : default(T);
	}

	/// <summary>
	/// Convenience function that makes it easy to read or write quest data nodes.
	/// </summary>

	public T Get<T> (string name, T def)
	{
		if (item == null)
		{
			return (mTempData == null) ? def : mTempData.GetChild<T>(name, def);
		}
		// With an item but no quest node this returns default(T), not def.
		return (item.quest != null) ? item.quest.GetChild<T>(name, def) : default(T);
	}

	/// <summary>
	/// Convenience function that makes it easy to read or write quest data nodes.
	/// </summary>

	public void Set (string name, object val)
	{
		if (item != null)
		{
			if (item.quest == null) item.quest = new DataNode("Quest");
			// A null value removes the key rather than storing null.
			if (val != null) item.quest.SetChild(name, val);
			else item.quest.RemoveChild(name);
			// Only changes to the local player's ship mark the save as dirty.
			if (mUnit == MyPlayer.myShip) MyPlayer.saveNeeded = true;
		}
		else if (val != null)
		{
			if (mTempData == null) mTempData = new DataNode("Data");
			mTempData.SetChild(name, val);
		}
		else if (mTempData != null)
		{
			mTempData.RemoveChild(name);
		}
	}

	/// <summary>
	/// Reset the cached target unit because it was either removed or changed.
	/// </summary>

	public void ResetCachedTarget () { mTargetUnit = GameUnit.Find(target); }

	/// <summary>
	/// Faction that's being helped (pirate bounties) or harmed (escort quests).
	/// </summary>

	public int faction { get { return Get<int>("faction", 0); } }

	/// <summary>
	/// Add this quest to the list on start.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	/// <summary>
	/// Remove this quest from the master list.
	/// </summary>

	protected virtual void OnDisable () { list.Remove(this); }

	/// <summary>
	/// Override to do some initialization work.
	/// </summary>

	protected virtual void OnInit () { }

	/// <summary>
	/// Wait until the channel has been joined, then validate and initialize the quest.
	/// </summary>

	IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		// Starts out invalid and turns valid only once the data checks below pass.
		isValid = false;

		if (item != null && item.quest == null)
		{
			Debug.LogWarning("Quest attached, but no quest data available: " + GetType());
			// An item without quest data cannot hold any state, so the component removes itself.
			Destroy(this);
		}
		else if (!Get<bool>("complete", false))
		{
			isValid = true;

			if (MyPlayer.ship == mUnit)
			{
				int region = TNManager.channelID;

				// A quest taken in another region fails here; OnInit still runs first so
				// subclasses can set up before the failure.
				if (Get("region", region) != region)
				{
					isValid = false;
					OnInit();
					Complete(false);
				}
				else if (isValid)
				{
					OnInit();
					// Auto-tracks only when the player has nothing selected, so an existing
					// selection is kept.
					if (!MyPlayer.target) Track();
				}
			}
		}
	}

	/// <summary>
	/// Track this quest.
	/// </summary>

	public void Track () { if (isValid) MyPlayer.target = destination; }

	public static string ReplaceTarget (string text, string target)
	{
		// %LTARGET% localizes the target and, when present, stops the other replacements from
		// running.
		return text.Contains("%LTARGET%") ? text.Replace("%LTARGET%", Localization.Get(target)) :
			text.Replace("%TARGET%", target).Replace("* ", string.Empty).Replace(" *", string.Empty);
	}

	public static string FormatObjective (string type, string source, string target)
	{
		string s = Localization.Get(type).Replace("%SOURCE%", source);
		return ReplaceTarget(s, target);
	}

	public static string FormatDescription (string type, string source, string target, string localizationString = null)
	{
		if (localizationString == null) localizationString = type + " Info";
		string s = Localization.Get(localizationString).Replace("%SOURCE%", source);
		s = ReplaceTarget(s, target);

		if (s.Contains("%RSOURCE%"))
		{
			RandomGenerator gen = new RandomGenerator();
			// Seeding from the source, zone and type gives the same generated name each time for
			// the same quest.
			gen.SetSeed((uint)(source.GetHashCode() + GameZone.id + type.Length));
			s = s.Replace("%RSOURCE%", GameConfig.GenerateRandomName(gen));
		}

		if (s.Contains("%RTARGET%"))
		{
			RandomGenerator gen = new RandomGenerator();
			gen.SetSeed((uint)(target.GetHashCode() + GameZone.id + type.Length));
			s = s.Replace("%RTARGET%", GameConfig.GenerateRandomName(gen));
		}

		return s;
	}

	/// <summary>
	/// Advance the quest. Should only be called if there is a way to do so.
	/// </summary>

	public virtual bool Advance () { return false; }

	/// <summary>
	/// Complete the quest, either by failing or by succeeding, then delete it.
	/// </summary>

	public void Complete (bool success = true)
	{
		// Only the local player's own valid quest does anything, so a second call after completion
		// is ignored.
		if (MyPlayer.ship == mUnit && isValid)
		{
			UIProTip.Show(ProTips.Quest);
			if (MyPlayer.target == targetUnit) MyPlayer.target = null;
			DataNode rewards = this.rewards;

			if (success)
			{
				Steam.UnlockAchievement("First Quest");
				int stat = Steam.IncrementStat("quests");

				// Progress popups appear at 12, 25 and 38 completed quests; at 50 or more the
				// achievement unlocks.
				if (stat < 50)
				{
					if (stat == 12 || stat == 25 || stat == 38)
						Steam.ShowAchievementProgress("Quester", stat, 50);
				}
				else Steam.UnlockAchievement("Quester");

				CompleteBonus(Bonus.Priority);
				CompleteBonus(Bonus.Pacifist);
				CompleteBonus(Bonus.Stealthy);
				MyPlayer.CompleteBonus(Bonus.Priority, false, this);

				if (MyPlayer.CompleteBonus(Bonus.Efficient, target, true, this))
				{
					CompleteBonus(Bonus.Efficient);
					Steam.UnlockAchievement("Double Quest");
				}

				MyPlayer.CompleteBonus(Bonus.Sightseeing, true, this);

				// Timed and delayed bonuses depend on how long the quest took
				long duration = (TNManager.serverTime - Get<long>("time")) / 1000;
				if (duration < 90L) CompleteBonus(Bonus.Timed);
				else if (duration > 600L) CompleteBonus(Bonus.Delayed);
				NGUITools.PlaySound(GameAudio.instance.questComplete);

				// Reward item for completing this quest
				PlayerItem reward = rewardItem;
				if (reward != null) MyPlayer.AddItem(reward);

				// Reward the player with a random item based on the number of completed bonuses
				List<Bonus> bonusList = completedBonuses;

				if (bonusList != null && bonusList.size > 0)
				{
					// More completed bonuses give a better quality roll; the item level is capped
					// at both zone challenge and player level.
					int qual = GameConfig.GetRandomQuality(bonusList.size, bonusList.size - 1);
					MyPlayer.AddItem(GameConfig.GenerateRandomItem(Mathf.Min(GameZone.challengeLevel, MyPlayer.level), bonusList.size == 1, qual));
				}

				if (rewards != null && rewards.children.size > 0)
				{
					NamedInt[] res = new NamedInt[rewards.children.size];
				
					for (int i = 0; i < rewards.children.size; ++i)
					{
						DataNode dn = rewards.children[i];

						if (dn.name == "xp")
						{
							// Reward XP is scaled so that 25 in the data equals xpFromQuesting.
							float xp = (GameConfig.xpFromQuesting / 25f) * dn.Get<float>();
							res[i] = new NamedInt(dn.name, 0);

							if (GameZone.regionType == GameZone.RegionType.World || !GameConfig.sharedInstanceExperience)
							{
								// Experience is not shared -- award the full amount
								MyPlayer.AwardXP(xp, "Questing");
							}
							else
							{
								// Faction of the quest's unit, used to determine who shares the experience
								int qf = unit.factionID;

								// Count how many active players share the experience
								int count = 0;

								for (int c = 0; c < GamePlayer.list.size; ++c)
								{
									GamePlayer gp = GamePlayer.list[c];
									if (gp && !gp.isAFK && GameConfig.GetReaction(qf, gp.factionID) != 0) ++count;
								}

								// With no eligible players the XP reward is skipped and the
								// remaining rewards are still processed.
								if (count == 0) continue;
								// Split evenly, e.g. 300 XP among 3 eligible players gives 100
								// each.
								xp /= count;

								for (int c = 0; c < GamePlayer.list.size; ++c)
								{
									GamePlayer gp = GamePlayer.list[c];
									if (gp && !gp.isAFK && GameConfig.GetReaction(qf, gp.factionID) != 0) gp.AwardXP(xp, "Questing");
								}
							}
						}
						else
						{
							int val = dn.Get<int>();

							// Values below 0 or above 200000 are logged and granted as 0.
							if (val < 0 || val > 200000)
							{
								TNManager.Log("WARNING: Quest reward makes no sense: " + dn.name + " " + val);
								val = 0;
							}
							res[i] = new NamedInt(dn.name, val);
						}
					}

					UIStatusBar.Show(Localization.Format("Quest complete", GameTools.FormatResources(rewards, "  ")));

					MyPlayer.AddResources(res);

					// Find the initial town
					GameTown town = GameTown.Find(source);

					if (town != null)
					{
						town.CompletedTask();
						MyPlayer.AdjustReputation(town.factionID, 1f);
					}
				}
				else
				{
					UIStatusBar.Show(Localization.Format("Quest complete", string.Empty));
				}
			}
			else if (MyPlayer.ship.hudText != null)
			{
				string msg = Localization.Get(GetType().ToString());
				msg = msg.Replace("%SOURCE%", source);
				msg = ReplaceTarget(msg, target);
				if (msg.Contains("%RANDOM%")) msg = msg.Replace("%RANDOM%", GameConfig.GenerateRandomName());
				MyPlayer.ship.hudText.Add(Localization.Format("Quest failed", msg), new Color(1f, 0.5f, 0f), 3f);
			}

			// Rewards and the item are cleared so a chained quest that keeps its data can't pay
			// out twice.
			if (rewards != null) rewards.children.Clear();
			rewardItem = null;
			isValid = false;

			OnComplete(success);

			// Chained quests keep their item and are only flagged complete; Start then skips them.
			if (Get<bool>("chained", false))
			{
				Set("complete", true);
				UIStatusBar.ShowLocalized("Continue investigation");
			}
			else if (item != null)
			{
				if (MyPlayer.RemoveItem(item))
				{
					MyPlayer.Sync();
				}
				else
				{
					Debug.LogWarning("Quest item not found for quest " + GetType());
				}
			}
		}
	}

	/// <summary>
	/// Callback function triggered when the quest finishes. You can pass 'false' if the quest failed.
	/// </summary>

	protected virtual void OnComplete (bool success)
	{
		// If the quest target is currently selected, deselect it
		if (MyPlayer.target == mTargetUnit) MyPlayer.target = null;

		// If quest source is currently targeted
		if (MyPlayer.target != null)
		{
			GameUnit source = GameUnit.Find(this.source);

			// Deselect
			if (MyPlayer.target == source) MyPlayer.target = null;
		}
	}

	/// <summary>
	/// Complete the specified bonus.
	/// </summary>

	public bool CompleteBonus (Bonus bonus, bool success = true)
	{
		List<Bonus> active = activeBonuses;

		if (active != null)
		{
			for (int i = 0; i < active.size; ++i)
			{
				if (active[i] == bonus)
				{
					// Removed from the active list whether it succeeded or failed, so each bonus
					// resolves only once.
					active.RemoveAt(i);

					if (success)
					{
						if (bonus == Bonus.Efficient) Steam.UnlockAchievement("Double Quest");
						if (completedBonuses == null) completedBonuses = new List<Bonus>();
						completedBonuses.Add(bonus);
						UIStatusBar.Show(Localization.Format("Bonus complete", "[c][ffcc00]" + Localization.Get(bonus.ToString()) + "[-][/c]"));
					}
					MyPlayer.saveNeeded = true;
					return true;
				}
			}
		}
		return false;
	}
}
