using UnityEngine;
using TNet;

/// <summary>
/// Base class used for anything that can be captured in the game world -- towns, outposts, watchtowers and fortresses.
/// </summary>

[RequireComponent(typeof(GameUnit))]
abstract public class Capturable : TNBehaviour
{
	protected GameUnit mUnit;
	protected UIClickableTarget mTarget;
	/// <summary>
	/// Per-faction capture weight for this tick, indexed by faction ID; rebuilt each tick and
	/// clamped to at most 2.
	/// </summary>
	protected float[] mPresence;
	/// <summary>
	/// Per-faction support in the range 0 to 1, indexed by faction ID; the owner sits at 1 when
	/// nothing is contested.
	/// </summary>
	protected float[] mControl;
	protected AudioSource mAudio;
	/// <summary>
	/// Game time after which the riot loop fades out; each StartAudio call pushes it two seconds
	/// ahead.
	/// </summary>
	[System.NonSerialized] float mExpire;

	/// <summary>
	/// Whether the unit is close enough to begin the capturing process.
	/// </summary>

	public abstract bool IsClose (GameUnit unit);

	/// <summary>
	/// How many seconds this objective takes to capture.
	/// </summary>
	
	virtual public int secondsToCapture { get { return 20; } }

	/// <summary>
	/// How many seconds this objective takes to come back under control.
	/// </summary>
	
	virtual public int secondsToRecover { get { return 100; } }

	/// <summary>
	/// Experience awarded to the enemies of the previous owner on capture.
	/// </summary>
	public int expOnCapture = 20;
	/// <summary>
	/// Clickable target that shows the capture progress.
	/// </summary>

	protected UIClickableTarget target { get { return mTarget; } }

	/// <summary>
	/// Faction control (in the range of 0 to 1).
	/// </summary>

	public float control
	{
		get
		{
			// Reports full control until Start has allocated the array, so callers never read an
			// empty table.
			return (mUnit != null && mControl != null ? mControl[mUnit.factionID] : 1f);
		}
	}

	/// <summary>
	/// Whether this building can be captured right now.
	/// </summary>

	virtual public bool canBeCaptured { get { return true; } }

	/// <summary>
	/// Is this building currently capturable by the specified faction?
	/// </summary>
	
	public bool CanBeCapturedBy (int attackerFaction)
	{
		return (GetCaptureFaction(attackerFaction) != -1);
	}

	/// <summary>
	/// Which faction a building will change to once it's captured by the specified faction.
	/// </summary>

	public int GetCaptureFaction (int attackerFaction)
	{
		// Capture is switched off entirely for capture-the-flag regions and while a CTF round is
		// active.
		if (!canBeCaptured || GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive)
		{
			return -1;
		}

		if (mUnit.factionID == attackerFaction)
		{
			// The owner can only capture its own building to restore lost control, never when
			// control is already full.
			return (control < 1f ? attackerFaction : -1);
		}

		// Duel and battle regions skip the discovery, safe-zone and reaction checks below.
		if (
			GameZone.regionType == GameZone.RegionType.Duel ||
			GameZone.regionType == GameZone.RegionType.Battle)
			return attackerFaction;

		if (!mUnit.discoveredByPlayer)
		{
			return -1;
		}
		
		if (GameZone.isSafe)
		{
			// In safe zones only unowned (faction 0) buildings can change hands, and only while a
			// player is close.
			if (!mUnit.isPlayerClose) return -1;
			return (mUnit.factionID == attackerFaction || mUnit.factionID == 0 ? attackerFaction : -1);
		}

		// Can the building be captured? See if there is a building of an enemy of the attacker's reaction
		int capture = GameZone.GetCaptureFaction(attackerFaction, mUnit.factionID, control);

		if (capture != -1)
		{
			GameConfig.Reaction r = GameConfig.GetReaction(attackerFaction, mUnit.factionID);

			// Defenders nearby block a hostile capture, enemies nearby block any other
			if (r == GameConfig.Reaction.Hostile)
			{
				if (mUnit.friendsNearby) return -1;
			}
			else if (mUnit.enemiesNearby)
			{
				return -1;
			}
		}

		// Reached both when GameZone allowed a capture and when it returned -1; -1 only matches
		// the owner if factionID is -1.
		if (capture == mUnit.factionID)
		{
			// Friendly/neuturl faction -- can only repair it if it's damanged
			return (control < 1f ? capture : -1);
		}
		else
		{
			// Enemy faction
			return capture;
		}
	}

	/// <summary>
	/// Which faction is contesting the town and percenage of support.
	/// </summary>

	public void GetContestedLeader (out int faction, out float amount)
	{
		faction = 0;
		amount = 0f;

		// Leaves faction 0 with zero support, which UpdateTarget reads as uncontested and hides
		// the progress.
		if (mUnit == null || mControl == null) return;

		int factionID = mUnit.factionID;
		float max = 0f;
		int f = 0;

		for (int i = 0, imax = mControl.Length; i < imax; ++i)
		{
			// Ignore the owner of the building
			if (i == factionID) continue;

			// Get the support of this faction
			float val = mControl[i];

			// If it has the highest support, mark it
			if (val > max)
			{
				max = val;
				f = i;
			}
		}

		faction = f;
		amount = max;
	}

	/// <summary>
	/// Mark every faction as 100% in control.
	/// </summary>

	protected virtual void Start()
	{
		mUnit = GetComponent<GameUnit>();
		DataNode facs = GameConfig.factions;
		int factionCount = facs.children.size;

		// Arrays are only allocated when still null, so state already set by OnCaptureTick or
		// MarkAsCaptured before Start is kept.
		if (mPresence == null) mPresence = new float[factionCount];

		if (mControl == null)
		{
			mControl = new float[factionCount];
			mControl[mUnit.factionID] = 1f;
		}

		// The random first delay spreads the once-per-second ticks of many buildings across the
		// second.
		InvokeRepeating("CaptureCoroutine", Random.Range(0f, 1f), 1f);
	}

    public void ResetCapture()
    {
        // While the unit carries a white flag every iteration is skipped, so control stays as it
        // is.
        if (mControl != null && mUnit)
        {
            for (int i = 0; i < mControl.Length; ++i )
            {
                //only removes flag when the flag is not plented by white flaggers -  preventing the towns getting stuck
                if (mUnit.HasBuff<BuffWhiteFlag>())
                    continue;
                
                mControl[i] = (i == mUnit.factionID ? 1f : 0f); 
            }
        }
    }

	/// <summary>
	/// Update the target's visibility and progress in the contested state.
	/// </summary>

	protected void UpdateTarget ()
	{
		if (mTarget != null)
		{
			int faction;
			float amount;
			GetContestedLeader(out faction, out amount);

			// Exact zero means no rival faction has any support left.
			if (amount == 0f)
			{
				if (mTarget.progressIsVisible) mTarget.HideProgress(GameConfig.GetFactionColor(mUnit.factionID));
			}
			else
			{
				mTarget.ShowProgress(amount, GameConfig.GetFactionColor(mUnit.factionID), GameConfig.GetFactionColor(faction));
			}
		}
	}

	/// <summary>
	/// Start the riot audio.
	/// </summary>

	protected void StartAudio ()
	{
		mExpire = Time.time + 2f;

		// Only one riot loop exists per building; later calls just extend mExpire.
		if (mAudio == null)
		{
			Transform trans = transform;
			mAudio = GameTools.PlaySound(GameAudio.instance.riotLoop, 0f, 1f, trans.position, true, 50);
			if (mAudio == null) return;
			mAudio.gameObject.AddComponent<FollowTarget>().target = trans;
			mAudio.maxDistance = 25f;
			// Fades in over one second to a quarter of the UI sound volume.
			TweenVolume.Begin(mAudio.gameObject, 1f, 0.25f * NGUITools.soundVolume);
		}
	}

	/// <summary>
	/// Make sure to kill the audio on disable.
	/// </summary>

	protected void OnDisable() { StopAudio(); }

	/// <summary>
	/// Stop the riot audio.
	/// </summary>

	protected void StopAudio ()
	{
		if (mAudio != null)
		{
			TweenVolume.Begin(mAudio.gameObject, 1f, 0f);
			// Destroyed one second later so the fade-out tween can finish first.
			Destroy(mAudio.gameObject, 1f);
			// Cleared now so a following StartAudio creates a fresh source instead of reusing the
			// fading one.
			mAudio = null;
		}
	}

	/// <summary>
	/// Advance the specified faction's control over this building.
	/// </summary>

	bool Advance (int factionID, float amount)
	{
		// Presence scales the step: with presence 1.25 and a 20-second capture, one tick adds
		// 0.0625. With nobody present (the owner's recovery) the step is kept as it is.
		if (mPresence != null && factionID < mPresence.Length && mPresence[factionID] > 0f) amount *= mPresence[factionID];
		bool changed = false;
		float fromValue = mControl[factionID];
		float toValue = Mathf.Clamp01(fromValue + amount);

		if (toValue != fromValue)
		{
			changed = true;
			mControl[factionID] = toValue;
		}

		// Hostile factions lose the same amount of support
		for (int i = 0, imax = mControl.Length; i < imax; ++i)
		{
			if (factionID == i) continue;
			// Only hostile factions lose support, by the same scaled amount; allied and neutral
			// support is left as is.
			if (GameConfig.GetReaction(factionID, i) == GameConfig.Reaction.Hostile)
			{
				fromValue = mControl[i];
				toValue = Mathf.Clamp01(fromValue - amount);
				if (toValue != fromValue)
				{
					changed = true;
					mControl[i] = toValue;
				}
			}
		}
		// True if any entry moved, which tells the caller whether to broadcast.
		return changed;
	}

	/// <summary>
	/// Find the game ship that has jurisdiction over the town. The jurisdiction is given to whichever ship that has a team
	/// in range and is the oldest of those.
	/// </summary>

	GameUnit controllingShip
	{
		get
		{
			// Only one client runs the capture tick: the one owning the ship with the lowest
			// network uid in sight range.
			List<GameUnit> list = mUnit.sightRangeList;
			uint oldest = uint.MaxValue;
			GameUnit leader = null;

			for (int i = 0; i < list.size; ++i)
			{
				GameUnit unit = list[i];

				// A lower uid is treated as older, so control passes to the next ship only when
				// the current leader leaves or deactivates.
				if (unit && unit is GameShip && unit.isActive && unit.tno.uid < oldest)
				{
					oldest = unit.tno.uid;
					leader = unit;
				}
			}
			return leader;
		}
	}

	/// <summary>
	/// Town control is a function of faction populace.
	/// </summary>

	void CaptureCoroutine ()
	{
		// No point in running this coroutine if the unit has died
		if (!mUnit)
		{
			return;
		}

		// With the default timings one tick moves control by 0.05 when capturing and 0.01 when
		// recovering.
		float inc = 1f / secondsToCapture;
		float dec = 1f / secondsToRecover;

		// Runs on every client so the progress display follows broadcast state even where this
		// client does not drive the tick.
		UpdateTarget();

		if (mExpire < Time.time) StopAudio();

		GameUnit unit = controllingShip;

		// Only the controlling ship's owner advances control, which keeps one authority per
		// building across the network.
		if (unit == null || !unit.isMine || !canBeCaptured || secondsToCapture < 1) return;

		// If there is any fog within the influence range, don't do anything
		if (FogEffect.GetInfluence(mUnit.position) > 0.25f) return;

		UpdateFactionList();
		bool dirty = false;

		int myFaction = mUnit.factionID;

		// For every faction with people within the influence range, advance their control
		for (int i = 0, imax = mPresence.Length; i < imax; ++i)
		{
			if (mPresence[i] == 0f) continue;
			GameConfig.Reaction r = GameConfig.GetReaction(i, myFaction);

			// Neutral factions never gain control; the owner's own presence counts as friendly and
			// restores control.
			if (r != GameConfig.Reaction.Neutral && Advance(i, inc))
			{
				dirty = true;
				StartAudio();

				// Record captures and defends of the players close by
				for (int b = 0; b < GamePlayer.list.size; ++b)
				{
					GamePlayer pl = GamePlayer.list[b];
					if (pl != null && pl.ship != null && pl.ship.factionID == i && IsClose(pl.ship))
					{
						GameConfig.Reaction r2 = GameConfig.GetReaction(mUnit, pl.ship);
						if(r2 == GameConfig.Reaction.Friendly)
						{
							pl.RecordDefend();
						}
						else if (r2 == GameConfig.Reaction.Hostile)
						{
							pl.RecordCapture();
						}
					}
				}
			}
		}

		if (dirty)
		{
			bool changed = false;

			// See if any single faction has reached 100% control -- capture it
			for (int i = 0, imax = mControl.Length; i < imax; ++i)
			{
				// Exact comparison is fine because Advance clamps to 1 and writes that value.
				if (mControl[i] == 1f)
				{
					// Stops at the first faction at full control; when that is the owner, no
					// capture happens.
					if (i == mUnit.factionID) break;
					int before = mUnit.factionID;
					// Awarded before the faction change so the enemies of the previous owner
					// receive it.
					mUnit.AwardXPToEnemies(GameZone.rewardMultiplier * expOnCapture, 0);
					mUnit.ChangeFaction(OnAboutToCapture(i));
					// Sent to All so the sender plays the capture sound and runs OnCapture as
					// well.
					tno.Send("CaptureMsg2", Target.All, before, i);
					changed = true;
					break;
				}
			}

			// If nothing changed, notify other players of the current state of things
			if (!changed)
			{
				// Sends the whole control array, so receivers overwrite their state rather than
				// merging it.
				tno.Send("OnCaptureTick", Target.Others, mControl, true);
				PlaySoundAndUpdateTarget();
			}
		}
		else if (Advance(mUnit.factionID, dec))
		{
			tno.Send("OnCaptureTick", Target.Others, mControl, false);
			UpdateTarget();
		}
	}

	/// <summary>
	/// Lets subclasses hand the building to a different faction than the one that reached full
	/// control.
	/// </summary>
	protected virtual int OnAboutToCapture (int factionID) { return factionID; }

	/// <summary>
	/// Notification that this object has been captured by the specified player.
	/// </summary>

	public virtual void MarkAsCaptured (int fid, bool notifyOthers)
	{
		if (mControl != null)
		{
			for (int i = 0, imax = mControl.Length; i < imax; ++i)
				mControl[i] = (fid == i ? 1f : 0f);

			// Make sure everyone else knows about this change
			if (notifyOthers) tno.Send("OnCaptureTick", Target.Others, mControl, false);
			UpdateTarget();
		}
	}

	/// <summary>
	/// Figure out which factions are within range and how many units they have there.
	/// </summary>

	void UpdateFactionList ()
	{
		// Start with no players
		for (int i = 0, imax = mPresence.Length; i < imax; ++i)
		{
			mPresence[i] = 0f;
		}

		// Find how many players are within range of each faction
		List<GameUnit> list = mUnit.sightRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			// Skip actively fighting targets
			GameUnit target = list[i];

			// Units that have enemies nearby are left out of the count.
			if (
				target != null &&
				target.isActive && target.canBeAttacked &&
				!target.enemiesNearby &&
				IsClose(target))
			{
				// White Flag support
				if ((mUnit.factionID != 0) && target.HasBuff<BuffWhiteFlag>()) continue;

				// Skip units that are in combat
				if (target.isInCombat) continue;

				// Skip units that are being affected by fog
				if (target.HasBuff<BuffFog>()) continue;

				// Don't allow players to capture things in air
				if (target is GameAirShip)
				{
					GameAirShip air = (target as GameAirShip);
					if (air.isFlying) continue;
				}

				int fid = GetCaptureFaction(target.factionID);

				if (fid != -1)
				{
					// Presence is 1 for the first unit in range, and grows by a quarter for every other one
					if (mPresence[fid] == 0f)
						mPresence[fid] = 1f;
					else mPresence[fid] += 0.25f;

					// Support special ability
					if (
						GameZone.isRegularType &&
						target.player != null && target.player.specialization == 2)
						mPresence[fid] += target.GetTalentStrength("Sup2");
				}
			}
		}

		// Clamp presence to at most 2
		for (int i = 0, imax = mPresence.Length; i < imax; ++i)
			if (mPresence[i] > 2f) mPresence[i] = 2f;
	}

	/// <summary>
	/// Notification that this object has been captured.
	/// </summary>

	[RFC]
	protected void CaptureMsg (int before)
{
	if (mUnit == null || GameAudio.instance == null)
	{
		return;
	}

	GameTools.PlaySound(GameAudio.instance.capture, 1f, 1f, mUnit.proximityCenter, false, 128);

	if (IsClose(MyPlayer.ship))
	{
		mUnit.hudText.AddLocalized("Captured Objective", Color.yellow, 1f);
		OnCapture(before, mUnit.factionID, true);
	}
	else OnCapture(before, mUnit.factionID, false);
}

	[RFC]
	protected void CaptureMsg2 (int before, int capturer)
	{
		if (mUnit == null || GameAudio.instance == null)
		{
			return;
		}
		GameTools.PlaySound(GameAudio.instance.capture, 1f, 1f, mUnit.proximityCenter, false, 128);

		if (IsClose(MyPlayer.ship))
		{
			if(mUnit.hudText)
				mUnit.hudText.AddLocalized("Captured Objective", Color.yellow, 1f);
			OnCapture(before, capturer, true);
		}
		else OnCapture(before, capturer, false);
	}

	/// <summary>
	/// Notification of control change from another player.
	/// </summary>

	[RFC]
	protected void OnCaptureTick (float[] control, bool audio)
	{
		StartAudio();

		// The received array replaces local state, including one still waiting for Start.
		mControl = control;

		if (mUnit == null)
		{
			return;
		}

		if (audio)
		{
			PlaySoundAndUpdateTarget();
		}
		else UpdateTarget();
	}

	void PlaySoundAndUpdateTarget ()
	{
		if (IsClose(MyPlayer.ship))
		{
			StartAudio();
			OnTick(true);
		}
		else OnTick(false);

		UpdateTarget();
	}

	/// <summary>
	/// Notification that an audio update has been received.
	/// </summary>

	virtual protected void OnTick (bool isPlayerClose) { }

	/// <summary>
	/// Notification that this object has been captured.
	/// </summary>

	virtual protected void OnCapture (int previousFaction, int capturer, bool isPlayerClose)
	{
		// Only the host adjusts the war timer and checks for the end of the war, so it happens
		// once per capture.
		if (TNManager.isHosting)
		{
			if (GameZone.regionType != GameZone.RegionType.Battle)
				GameZone.IncreaseWarTimer(secondsToCapture);
			GameZone.EndWarIfPossible();
		}

		if (MyPlayer.myShip == null) return;

		if (mUnit.InProximityTo(MyPlayer.myShip)) Steam.IncrementStat("caps");

		GameConfig.Reaction r = GameConfig.GetReaction(MyPlayer.activeFaction, mUnit.factionID);

        // Shows the notice only when the quest completed and this player was not close.
        if (MyPlayer.CompleteQuest<QuestCapture>( name, isPlayerClose && (r != GameConfig.Reaction.Hostile) ) && !isPlayerClose)
		{
			GameBuilding b = mUnit as GameBuilding;
			UIStatusBar.Show(Localization.Format("Captured by another", b != null ? b.name : mUnit.name));
		}
	}
}
