using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Ship AI -- navigation, capturing, repairs and combat.
/// </summary>

public class AIShip : TNBehaviour
{
	public enum State { Combat, Forced, Escort, Capture, Recover, Repair, Assault, Follow, Idle }

	[System.Serializable]
	public class Target
	{
		public GameUnit unit;
		public Vector3 pos;
		public float sqrDist;
	}

	class Unreachable
	{
		public Vector3 target;
		public float expiration;
	}

	public State state = State.Idle;
	public GameUnit currentTarget = null;
	public System.Collections.Generic.List<Target> knownTowns = new System.Collections.Generic.List<Target>();
	public System.Collections.Generic.List<Target> knownBuildings = new System.Collections.Generic.List<Target>();
	public System.Collections.Generic.List<Target> knownHostiles = new System.Collections.Generic.List<Target>();
	[System.NonSerialized] List<Target> mUnused = new List<Target>();

	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] GameAirShip mAirShip;
	[System.NonSerialized] GameUnit mFollowTarget;
	[System.NonSerialized] SkillRepair mRepair;
	[System.NonSerialized] SkillAirShip mAirSkill;
	[System.NonSerialized] GameSkill[] mSkills;
	[System.NonSerialized] float mExplodeTime = float.MaxValue;
	[System.NonSerialized] bool mCanRepair = true;
	[System.NonSerialized] PFQuery mQuery = null;
	[System.NonSerialized] float mQueryTime = 0f;
	[System.NonSerialized] PlayerItem mCargo = null;
	[System.NonSerialized] Vector3 mNavigationTarget = Vector3.zero;
	[System.NonSerialized] public bool useWater = true;
	public bool thinking = false;
	public bool hasPath = false;
	public bool hostilesNearby = false;
	public bool hostileShipNearby = false;
	[System.NonSerialized] bool mIsReefed = false;
	[System.NonSerialized] float mNextCombatPath = 0f;
	[System.NonSerialized] bool mForcedNavigation = false;
	[System.NonSerialized] int mForcedPriority = 0;
	[System.NonSerialized] float mNextSay = 0f;
	[System.NonSerialized] float mNextGreeting = 0f;
	[System.NonSerialized] GamePlayer mControl = null;
	List<Collider> mHullCols;

	static Color grey = new Color(0.7f, 0.7f, 0.7f);

	public bool isMine
	{
		get
		{
			if (mControl == null) return tno.isMine;
			return TNManager.playerID == mControl.netPlayer.id;
		}
	}

	public int ownerID
	{
		get
		{
			if (mControl == null) return tno.ownerID;
			return mControl.netPlayer.id;
		}
	}

	/// <summary>
	/// By default AI controls its ship, but it's also possible to make it take over someone else's ship.
	/// </summary>

	public GamePlayer control
	{
		get { return (mShip != null) ? (mShip.player ?? mControl) : null; }
		set
		{
			// The change is sent as a saved message so players who join later get the same
			// controller.
			if (mControl != value)
				tno.Send("Control", TNet.Target.AllSaved, value != null ? value.netPlayer.id : -1);
		}
	}

	/// <summary>
	/// Change the control of the ship.
	/// </summary>

	[RFC]
	void Control (int id)
	{
		GamePlayer cp = (id == -1) ? null : GamePlayer.Find(id);

		if (mControl != cp)
		{
			if (cp != null)
			{
				// Taking control here first releases any ship this client already controlled, so
				// the local player controls at most one ship.
				if (cp == GamePlayer.me)
				{
					if (MyPlayer.controlledShip)
					{
						MyPlayer.controlledShip.ai.control = null;
						MyPlayer.controlledShip = null;
					}

					mControl = cp;
					MyPlayer.controlledShip = mShip;
				}
				else mControl = cp;
			}
			else
			{
				mControl = null;
				if (MyPlayer.controlledShip == mShip) MyPlayer.controlledShip = null;
			}

			// Any change of controller drops the forced order so the new controller starts clean.
			mForcedNavigation = false;
		}
	}

	/// <summary>
	/// AI ship's target position. Used by projected map to draw where the ship is supposed to go.
	/// </summary>

	public Vector3 pathTarget { get { return (mQuery != null) ? mQuery.end : (mShip != null) ? mShip.position : transform.position; } }

	/// <summary>
	/// Unit this unit is following. If this value is not null this unit will override its navigation target to approach it.
	/// </summary>

	public GameUnit followTarget { get { return mFollowTarget; } set { FollowTarget(value, true); } }

	/// <summary>
	/// Cargo currently carried by this unit. Used for quests where cargo needs to be delivered.
	/// </summary>

	public PlayerItem cargo { get { return mCargo; } set { if (mCargo != value) if (isMine) SetCargo(value); else { var pl = TNManager.GetPlayer(ownerID); if (pl != null) tno.Send("SetCargo", pl, value); } } }

	/// <summary>
	/// Set the cargo for this ship. It can be anything, really -- a mineral, a wood log, a potion... it doesn't matter.
	/// </summary>

	[RFC]
	protected void SetCargo (PlayerItem item)
	{
		OnSetCargo(item);
		tno.Send("OnSetCargo", TNet.Target.OthersSaved, item);
	}

	/// <summary>
	/// Received cargo.
	/// </summary>

	[RFC]
	protected void OnSetCargo (PlayerItem item)
	{
		mCargo = item;
	}

	/// <summary>
	/// Navigation priorities for NavigateTo: NoThreat outranks ordinary (0) orders.
	/// </summary>

	static public class Behavior { public const int NoThreat = 1; }

	/// <summary>
	/// Move the unit the specified location.
	/// </summary>

	public void NavigateTo (Vector3 pos, int priority = 0) { tno.Send("OnNavigate", TNet.Target.AllSaved, pos, true, priority); }

	/// <summary>
	/// Navigate to the specified point.
	/// </summary>

	[RFC] protected void OnNavigate (Vector3 pos, bool active, int priority)
	{
		if (active)
		{
			// An order with lower priority than the current forced order is ignored. Cancelling
			// resets the priority to 0.
			if (priority >= mForcedPriority)
			{
				mForcedPriority = priority;
				mForcedNavigation = active;
				mNavigationTarget = pos;
				mFollowTarget = null;
			}
		}
		else
		{
			mForcedNavigation = false;
			mForcedPriority = 0;
			mFollowTarget = null;
		}
	}

	/// <summary>
	/// Command this unit to follow the specified unit.
	/// </summary>

	public void FollowTarget (GameUnit unit, bool canRepair) { if (mFollowTarget != unit) tno.Send("OnFollow", TNet.Target.AllSaved, unit != null ? unit.id : -1, canRepair); }

	/// <summary>
	/// Received follow command.
	/// </summary>

	[RFC]
	protected void OnFollow (int id, bool canRepair)
	{
		mFollowTarget = (id != -1) ? GameUnit.Find(id) : null;

		// No sound while joining, since saved follow messages replay at that time.
		if (!TNManager.isJoiningChannel)
		GameTools.PlaySound(mFollowTarget != null ? GameAudio.instance.hire : GameAudio.instance.dismiss, 1f, 1f, mShip.position);

		mForcedNavigation = false;
		mForcedPriority = 0;

		if (mFollowTarget != null)
		{
			mCanRepair = canRepair;
		}
		else
		{
			mCanRepair =  true;
		}
	}

	/// <summary>
	/// Cancel the current navigation directive.
	/// </summary>

	public void CancelNavigation () { tno.Send("OnNavigate", TNet.Target.AllSaved, Vector3.zero, false, 0); }

	/// <summary>
	/// Create a new target.
	/// </summary>

	Target CreateTarget (GameUnit unit)
	{
		// Reuses pooled Target objects so the per-second sight update does not allocate.
		Target t = (mUnused.size > 0) ? mUnused.Pop() : new Target();
		t.unit = unit;
		return t;
	}

	/// <summary>
	/// Recycle a target.
	/// </summary>

	void RecycleTarget (Target t)
	{
		t.unit = null;
		mUnused.Add(t);
	}

	/// <summary>
	/// Clear the specified list.
	/// </summary>

	void ClearList (System.Collections.Generic.List<Target> list)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
			RecycleTarget(list[i]);
		list.Clear();
	}

	/// <summary>
	/// Add the specified unit to the list.
	/// </summary>

	void AddTarget (System.Collections.Generic.List<Target> list, GameUnit unit)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			Target t = list[i];
			if (t.unit == unit) return;
		}
		list.Add(CreateTarget(unit));
	}

	/// <summary>
	/// Update the distance to all targets in the list, removing inactive ones and sorting them by distance.
	/// </summary>

	void UpdateTargets (System.Collections.Generic.List<Target> list, ref Vector3 myPos)
	{
		for (int i = 0; i < list.Count;)
		{
			Target t = list[i];

			// Towns and buildings stay in the list while inactive; only gone units and inactive
			// ships are dropped.
			if (t.unit == null || (t.unit is GameShip && !t.unit.isActive))
			{
				list.RemoveAt(i);
				RecycleTarget(t);
			}
			else
			{
				GameTown town = t.unit as GameTown;
				// Towns are measured and approached at their respawn point, not their centre.
				t.pos = (town != null) ? town.respawnPos : t.unit.position;
				t.sqrDist = GameTools.GetFlatSqrDistance(t.pos, myPos);
				++i;
			}
		}

		// The comparison delegate is created once and shared, so sorting does not allocate.
		if (mComp == null) mComp = new System.Comparison<Target>(SortByDistance);
		list.Sort(mComp);
	}

	static System.Comparison<Target> mComp = null;

	/// <summary>
	/// Sort targets by distance.
	/// </summary>

	static int SortByDistance (Target a, Target b)
	{
		if (a.sqrDist < b.sqrDist) return -1;
		if (a.sqrDist > b.sqrDist) return 1;
		return 0;
	}

	/// <summary>
	/// Grab components.
	/// </summary>

	void Awake ()
	{
		mShip = GetComponent<GameShip>();
		mAirShip = mShip as GameAirShip;
	}

	/// <summary>
	/// Find skill components and start the periodic updates.
	/// </summary>

	IEnumerator Start ()
    {
		state = State.Idle;
		mRepair = GetComponent<SkillRepair>();
		mAirSkill = (mAirShip != null) ? GetComponent<SkillAirShip>() : null;
		mSkills = GetComponents<GameSkill>();
		while (TNManager.isJoiningChannel) yield return null;
        InvokeRepeating("UpdateSight", Random.Range(0f, 1f), 1f);
		InvokeRepeating("UpdateObjective", Random.Range(0f, 1f), 1f);
		InvokeRepeating("UpdateMovement", Random.Range(0f, 0.2f), 0.2f);
	}

	public void OnKill()
	{
		if (isMine && mShip != null && mShip.isBoss && mShip.isPlayerClose)
		{
			mShip.AddHudText("Taunt won" + Random.Range(0, 4), Color.white, 3f);
		}
	}

	void OnDeath()
	{
		if (isMine && mShip != null && mShip.isPlayerClose)
		{
			for (int i = 0, imax = knownHostiles.Count; i < imax; ++i)
			{
				Target hostile = knownHostiles[i];

				if (hostile.unit != null && hostile.unit.isActive)
				{
					if (!(hostile.unit is GameBuilding))
					{
						SaySomethingOnDeath(hostile.unit, 3f);
						break;
					}
				}
			}
		}
	}

	void UpdateKnownLists(GameUnit updateTarget, ref Vector3 myPos)
	{
		float time = Time.time;
		var sightRange = updateTarget.sightRangeList;
		var weaponsRange = updateTarget.weaponsRangeList;

		for (int i = 0; i < sightRange.size; ++i)
		{
			GameUnit unit = sightRange[i];
			GameTown twn = unit as GameTown;

			if (twn != null)
			{
				AddTarget(knownTowns, twn);
			}
			else
			{
				GameBuilding bld = unit as GameBuilding;

				if (bld != null)
				{
					AddTarget(knownBuildings, bld);

					if (bld.canBeAttacked && bld.isActive && GameConfig.GetReaction(mShip, bld) == GameConfig.Reaction.Hostile)
					{
						AddTarget(knownHostiles, bld);
						if (mShip == updateTarget) hostilesNearby = true;
					}
				}
				else
				{
					GameShip other = unit as GameShip;

					if (other == null || !other.isActive || !other.canBeAttacked) continue;

					// Higher-tier ships will make lower-tier ships want to follow them
					if (weaponsRange.Contains(other))
					{
						if (state == State.Idle && mShip == updateTarget && GameConfig.GetReaction(updateTarget, other) != GameConfig.Reaction.Hostile)
						{
							// Adversary ships count as tier 3 when deciding who follows whom.
							int myTier = (mShip.adversary == GameShip.AdversaryID.None) ? mShip.bossTier : 3;
							int otherTier = (other.adversary == GameShip.AdversaryID.None) ? other.bossTier : 3;

							// At challenge above 3, an idle ship with no leader follows a
							// non-player ship owned by this client that has fewer than 2 followers
							// and no leader of its own. The leader is either higher tier, or, when
							// challenge scale is above 0.5, has more kills than this ship plus an
							// offset.
							if (GameZone.challengeLevel > 3 && mFollowTarget == null && other.player == null && other.followerCount < 2 && other.isMine)
							{
								if (otherTier > myTier)
								{
									var fo = other.GetComponent<AIShip>();

									if (fo.followTarget == null)
										FollowTarget(other, true);
								}
								else
								{
									float scale = GameConfig.challengeScale;

									if (scale > 0.5f)
									{
										var fo = other.GetComponent<AIShip>();
										// The kill margin shrinks from 6 to 2 as challenge scale
										// goes from 0 to 1; at scale 0.75 a lead of more than 3
										// kills is enough.
										float offset = Mathf.Lerp(6f, 2f, scale);

										if (other.killCount > mShip.killCount + offset && fo.followTarget == null)
										{
											FollowTarget(other, true);
										}
									}
								}
							}
						}
						if (GameConfig.GetReaction(updateTarget, other) == GameConfig.Reaction.Hostile)
						{
							AddTarget(knownHostiles, other);
							if (mShip == updateTarget)
							{
								hostilesNearby = true;
								hostileShipNearby = true;

								if (mNextGreeting < time && mShip.isPlayerClose)
								{
									if (mShip.adversary == GameShip.AdversaryID.None)
									{
										if (isMine && other != null && mFollowTarget != other &&
											(other.player != null || mFollowTarget == other))
										{
											if (PrepareToSpeak())
											{
												SayRandomInsult(other, 3f);
											}
										}
									}
									else if (mShip.adversary == MyPlayer.id && MyPlayer.myShip == other)
									{
										// The adversary line also resets the speech cooldowns, so
										// this ship does not insult the player straight after.
										mNextSay = time + Random.Range(10f, 30f);
										mNextGreeting = time + Random.Range(50f, 70f);

										if (MyPlayer.Get<bool>("adversaryMet"))
										{
											mShip.AddHudText(Localization.Format("Adversary" + Random.Range(0, 3), TNManager.playerName), Color.white, 4f, false);
										}
										else
										{
											// No exclamations the first time so we will have something special about the lines
											TNManager.playerDataNode.SetChild("adversaryMet", true);
											MyPlayer.saveNeeded = true;
											mShip.AddHudText( Localization.Format("Adversary", TNManager.playerName), Color.white, 4f, false);
										}
									}
								}
							}
						}
						else if (mShip == updateTarget && isMine)
						{
							if (mShip.isPlayerClose && !mShip.enemiesNearby && mNextGreeting < time && mFollowTarget != other)
							{
								if (other.player != null || mFollowTarget == other)
								{
									SaySomeGreeting(other);
								}
							}
						}
					}
				}
			}
		}
	}

	void SaySomeGreeting(GameShip target)
	{
		PrepareToSpeak();

		string greeting = null;

		// If the user's reputation is high enough, they'll get some additional information
		if (target.player != null && target.player == GamePlayer.me)
		{
			int rank = MyPlayer.GetReputationRank(mShip.factionID);

			if (rank > 0)
			{
				// Example: rank 4 gives a 16% chance of a production or demand hint instead of a
				// plain greeting.
				float chance = 0.1f + rank * 0.015f;

				if (chance > 0f && Random.value < chance)
				{
					if (Random.value < 0.5f)
					{
						greeting = GameConfig.GetRandomProductionInfo();
						if (string.IsNullOrEmpty(greeting)) greeting = GameConfig.GetRandomDemandInfo();
					}
					else
					{
						greeting = GameConfig.GetRandomDemandInfo();
						if (string.IsNullOrEmpty(greeting)) greeting = GameConfig.GetRandomProductionInfo();
					}

					if (!string.IsNullOrEmpty(greeting))
					{
						UIGameChat.AddCurrent(name + ": " + greeting, grey);
					}
				}
			}
		}

		// No information given? Generic greeting instead
		if (string.IsNullOrEmpty(greeting))
		{
			greeting = GameConfig.GetRandomGreeting(target.name);
		}

		if (!string.IsNullOrEmpty(greeting))
		{
			mShip.AddHudText(greeting, Color.white, 4f, false);
		}
	}

	/// <summary>
	/// Calling this function makes it possible to use speech. Only 1 unit can use speech at a given point in time.
	/// </summary>

	public bool PrepareToSpeak ()
	{
		float time = Time.time;

		// Speech is allowed once mNextSay is less than 5 seconds away. A success pushes the next
		// line 10 to 30 seconds out and the next greeting 50 to 70 seconds out.
		if (mNextSay < time + 5f)
		{
			mNextSay = time + Random.Range(10f, 30f);
			mNextGreeting = time + Random.Range(50f, 70f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Say a random insult, erm.. 'greeting'.
	/// </summary>

	public void SayRandomInsult (GameShip target, float duration)
	{
		string insult = GameConfig.GetRandomInsult(target.name);
		if (!string.IsNullOrEmpty(insult)) mShip.AddHudText(insult, Color.white, duration, false);
	}

	/// <summary>
	/// Say a fearful exclamation.
	/// </summary>

	public void SayRandomFear (GameShip target, float duration)
	{
		string insult = GameConfig.GetRandomFearExclamation(target.name);
		if (!string.IsNullOrEmpty(insult)) mShip.AddHudText(insult, Color.white, duration, false);
	}

	/// <summary>
	/// Say an encouragement.
	/// </summary>

	public void SayRandomEncouragement (GameShip target, float duration)
	{
		string insult = GameConfig.GetRandomEncouragement(target.name);
		if (!string.IsNullOrEmpty(insult)) mShip.AddHudText(insult, Color.white, duration, false);
	}

	/// <summary>
	/// Say a heal thanks.
	/// </summary>

	public void SayRandomHealThanks (GameShip source, float duration)
	{
		string insult = GameConfig.GetRandomHealThanks(source.name);
		if (!string.IsNullOrEmpty(insult)) mShip.AddHudText(insult, Color.white, duration, false);
	}

	/// <summary>
	/// Say something on death.
	/// </summary>

	public void SaySomethingOnDeath (GameUnit target, float duration)
	{
		string insult = GameConfig.GetRandomDeathCry(target.name);
		if (!string.IsNullOrEmpty(insult)) mShip.AddHudText(insult, Color.white, duration, false);
	}

	/// <summary>
	/// Update the units in sight.
	/// </summary>

	void UpdateSight ()
    {
        if (!mShip || !mShip.isActive) return;
		Vector3 myPos = mShip.position;

		// Hostiles are rebuilt from scratch each second; towns and buildings are kept and only
		// pruned.
		ClearList(knownHostiles);
		hostilesNearby = false;
		hostileShipNearby = false;

		// A ship that cannot be attacked sees nothing new through faction vision.
		if (mShip.canBeAttacked)
		{
			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				GameBuilding bld = GameBuilding.list[i];
				if (!bld || bld.factionID != mShip.factionID || !bld.isActive) continue;
				UpdateKnownLists(bld, ref myPos);
			}

			// Loop through all units and see what's around.
			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];
				// Sight is shared across the faction, so anything a same-faction ship or building
				// sees is added to this ship's lists.
				if (!ship || ship.factionID != mShip.factionID || !ship.isActive || !ship.canBeAttacked) continue;
				UpdateKnownLists(ship, ref myPos);
			}
		}

		// Sort the lists by distance
		UpdateTargets(knownTowns, ref myPos);
		UpdateTargets(knownBuildings, ref myPos);
		UpdateTargets(knownHostiles, ref myPos);
	}

	/// <summary>
	/// Update movement direction.
	/// </summary>

	void UpdateMovement ()
	{
		// Remote controlled ships don't need to update their movement actions
		if (mControl && mControl.ship == null) return;

		// While the repair skill is the active skill, movement is left alone so steering does not
		// interrupt the repair.
		if (mRepair != null && mCanRepair && GameSkill.activeSkill == mRepair) return;

		// Updated before the ownership check so remote copies still report whether a path exists.
		hasPath = (mQuery != null);
		if (!isMine || !mShip || !mShip.isActive) return;

		Vector3 myPos = mShip.position;
		int hostileCount = knownHostiles.Count;
		var weaponsRange = mShip.weaponsRangeList;
		// Fighting needs both a hostile seen this tick and a non-empty hostile list. A ship that
		// cannot be attacked never steers into combat.
		bool fight = (hostilesNearby && hostileCount > 0 && mShip.canBeAttacked);

		// If we're nearly dead, we should search for a faction-aligned town and go back there.
		if (mShip.bossTier > 2 && mShip.health < 0.4f)
		{
			for (int i = 0; i < knownTowns.Count; ++i)
			{
				Target tar = knownTowns[i];

				if (tar.unit && !tar.unit.enemiesNearby && GameConfig.GetReaction(tar.unit, mShip) != GameConfig.Reaction.Hostile)
				{
					fight = false;
					MoveIfPossible(tar.pos);
					break;
				}
			}
		}

		if (fight)
		{
			float attack = 1f;
			bool engaging = false;

			for (int i = 0, imax = weaponsRange.size; i < imax; ++i)
			{
				GameUnit unit = weaponsRange[i];
				if (!unit || !unit.isActive || !unit.canBeAttacked) continue;
				if (GameConfig.GetReaction(unit, mShip) != GameConfig.Reaction.Hostile) continue;
				bool isOther = unit is GameShip;
				// When an enemy ship is around, buildings are ignored so the ship fights ships
				// first.
				if (hostileShipNearby && !isOther) continue;

				if (state != State.Combat)
				{
					mNextCombatPath = 0f;
					state = State.Combat;
					ClearPath();
				}

				Vector3 pos = unit.position;
				Vector3 dir = pos - myPos;
				dir.y = 0f;
				float dist = dir.magnitude;
				// Skips targets that are almost on top of the ship, since normalizing a near-zero
				// vector would give a bad direction.
				if (dist < 0.01f) continue;
				dir *= (1f / dist);
				currentTarget = unit;

				if (dist > 10f)
				{
					// Beyond 10 units the path to the target is rebuilt every 0.8 to 1.2 seconds.
					// Between rebuilds the loop stops, and the ship keeps following the old path.
					if (mNextCombatPath < Time.time)
					{
						mNextCombatPath = Time.time + Random.Range(0.8f, 1.2f);

						if (!MoveIfPossible(pos))
						{
							continue;
						}
					}
					else
					{
						// Still waiting before updating the path
						break;
					}
				}
				else
				{
					ClearPath();
				}

				if (mQuery == null)
				{
					Vector3 forward = mShip.forward;

					// Sideways direction relative to the target, pointing the way the ship is already facing
					Vector3 cross = Vector3.Cross(dir, Vector3.up);
					if (Vector3.Dot(forward, cross) < 0f) cross = -cross;

					// Example: a target at height 4 gives 8 - 2 = 6 units of standoff. Higher
					// targets get a smaller standoff distance.
					float baseCollateral = 8f - pos.y * 0.5f;

					// How much we shouldn't mind running into things
					float maxCollateral = isOther ? 6f : baseCollateral;

					// True if this ship is poisoned or set on fire -- in which case speed is nice to have
					bool damaged = mShip.HasBuff<BuffPoison>() || mShip.HasBuff<BuffInferno>();

					// True if we're in the middle of lowering the sails
					bool lowering = (mShip.isReefed || mShip.lastReefedTime + 3f > Time.time) &&
						Vector3.Dot(mShip.flatForward, mShip.collisionDirection) > 0f;

					// Keep some distance away from the enemy
					if (!damaged) attack = Mathf.Lerp(attack * (isOther ? 0.35f : 0f), attack, Mathf.Clamp01((dist - baseCollateral) * 0.25f));

					if (dist < maxCollateral)
					{
						// Inside the standoff distance the heading turns from broadside toward
						// backing away, by up to attack times 0.15 per unit of overlap.
						dir = Vector3.Slerp(cross, -dir, attack * Mathf.Clamp01((maxCollateral - dist) * 0.15f));
					}
					else
					{
						// Outside it the heading turns from broadside toward the target, by attack
						// times 0.25 per unit of distance past the standoff.
						dir = Vector3.Slerp(cross, dir, attack * Mathf.Clamp01((dist - maxCollateral) * 0.25f));
					}

					mShip.brake = (!isOther && attack < 0.01f);

					float angle = Vector3.Angle(forward, dir);
					Vector3 side = Vector3.Cross(forward, Vector3.up);
					if (Vector3.Dot(side, dir) > 0f) angle = -angle;
					// Steering reaches full strength at 45 degrees off course. The sign is flipped
					// when the target lies to the starboard-cross side.
					mShip.baseSteerPower = Mathf.Clamp(angle / 45f, -1f, 1f);
					mShip.baseEnginePower = lowering ? -1f : attack;
					engaging = true;
				}
				break;
			}

			if (engaging) return;
		}

		if (mQuery == null)
		{
			mShip.baseEnginePower = 0f;
			mShip.baseSteerPower = 0f;
			// With no path the engines stop. The brake is left off while hostiles are near so the
			// ship can still drift and turn.
			if (!hostilesNearby) mShip.brake = true;
			return;
		}

		// If we're close enough to our target entity, disengage
		if (state == State.Follow || state == State.Escort)
		{
			// 25 is squared, so follow and escort stop within 5 units of the unit being followed.
			if (currentTarget != null && GameTools.GetFlatSqrDistance(myPos, currentTarget.position) < 25f)
			{
				mShip.baseEnginePower = 0f;
				mShip.brake = true;
				return;
			}
		}

		// Get the closest node to the query
		int index = mQuery.GetClosestIndex(myPos);

		// We actually shouldn't pursue the current closest target -- but something that's a little bit ahead.
		// This way the bots won't oscillate as much as they would otherwise.
		index += 1 + Mathf.RoundToInt(Mathf.Max(0f, mShip.currentSpeed) * 0.5f);

		PFNode nd = mQuery.GetNode(index);

		if (nd != null)
		{
			float dist = mShip.SteerAndMoveTowards(nd.pos, false);

			if (state == State.Idle && mShip.isUndiscoveredQuestUnit) mShip.baseEnginePower *= 0.5f;

			// If this is a forced navigation and we're close to the target, land instead
			if (mForcedNavigation && dist < 2f)
			{
				CancelNavigation();
				Land();
			}
            else
            {
				Fly();
            }
		}
		else
		{
			ClearPath();
		}
	}

	/// <summary>
	/// True if this unit previously hasn't been captured and isn't scenery.
	/// </summary>

	public bool canCapture
	{
		get
		{
			return (mShip != null && mShip.canBeAttacked && mShip.adversary == GameShip.AdversaryID.None &&
				(mShip.factionID != 0 || GameZone.challengeLevel > 0) && !mShip.isUndiscoveredQuestUnit);
		}
	}

	/// <summary>
	/// Delayed call to swap materials on the ship's bottom.
	/// </summary>

	void DelayedSwap ()
	{
		// Runs only if the ship is still reefed after the delay, so a ship that was un-reefed in
		// the meantime keeps normal friction.
		if (mIsReefed && isMine)
		{
			SwapMaterial(true);
			tno.Send("SwapMaterial", TNet.Target.Others, true);
		}
	}

	/// <summary>
	/// Swap the hull materials.
	/// </summary>

	[RFC]
	protected void SwapMaterial (bool swap)
	{
		// Don't bother caching if we won't be needing this data
		if (mHullCols == null)
		{
			// Nothing was ever swapped, so a request to restore can return without building the
			// cache.
			if (!swap) return;

			mHullCols = new List<Collider>();
			Collider[] cols = GetComponentsInChildren<Collider>();
			int hull = LayerMask.NameToLayer("Hull");

			foreach (Collider col in cols)
			{
				if (!col.isTrigger && col.gameObject.layer == hull)
					mHullCols.Add(col);
			}
		}

		for (int i = 0; i < mHullCols.size; ++i)
		{
			Collider col = mHullCols[i];
			col.material = swap ? Drararix.GamePrefabs.instance.noFrictionMat : Drararix.GamePrefabs.instance.hullMat;
		}
	}

	/// <summary>
	/// Update the unit's goal.
	/// </summary>

	void UpdateObjective ()
    {
		if (thinking || !isMine || !mShip || !mShip.isActive) return;

		// Cleanup the unreachable list first
		CleanupUnreachableList();

		// Remote controlled ships don't need to update their movement actions
		if (mControl && mControl.ship == null) return;

		if (hostilesNearby || mShip.enemiesNearby)
		{
			Fly();
			state = State.Combat;

			if (mNextSay < Time.time && mShip.isPlayerClose)
			{
				for (int i = 0, imax = knownHostiles.Count; i < imax; ++i)
				{
					Target hostile = knownHostiles[i];

					if (hostile.unit != null && hostile.unit.isActive)
					{
						GameShip other = hostile.unit as GameShip;

						if (other != null && mFollowTarget != other && (other.player != null || mFollowTarget == other))
						{
							if (PrepareToSpeak())
							{
								if (mShip.health < 0.5f)
								{
									SayRandomFear(other, 3f);
								}
								else
								{
									SayRandomInsult(other, 3f);
								}
							}
							break;
						}
					}
				}
			}
		}
		else state = State.Idle;

		// Two non-player ships following each other would circle forever, so this one stops
		// following.
		if (mFollowTarget && mFollowTarget.player == null)
		{
			var ai = mFollowTarget.GetComponent<AIShip>();
			if (ai && ai.followTarget == mShip) FollowTarget(null, true);
		}

		// Try to use skills around ourselves
		bool canUseWater = false;

		if (useWater)
		{
			for (int i = 0; i < mSkills.Length; ++i)
			{
				if (mSkills[i] is SkillWater)
				{
					canUseWater = true;
					break;
				}
			}
		}

		for (int i = 0; i < mSkills.Length; ++i)
		{
			GameSkill skill = mSkills[i];

			if (skill.isOnCooldown || !skill.isUsable) continue;

			if (skill is SkillWater)
			{
				if (!canUseWater) continue;

				// Find an ally that has its health below 60%
				float lowest = 1f;
				GameUnit allyTarget = null;
				float playerLowest = 1f;
				GameUnit playerTarget = null;
				var sight = mShip.sightRangeList;

				for (int b = 0, bmax = sight.size; b < bmax; ++b)
				{
					GameUnit unit = sight[b];

					if (unit == null || !(unit is GameShip)) continue;

					// If it's an enemy, skip it
					if (GameConfig.GetReaction(unit, mShip) == GameConfig.Reaction.Hostile) continue;

					float h = unit.health;

					// Only allies at or below 60% health and within the skill's range are healed.
					if (h > 0.6f || !skill.CanUse(unit.position)) continue;

					// This unit will prioritize healing players
					if (unit.player != null)
					{
						if (h < playerLowest)
						{
							playerLowest = h;
							playerTarget = unit;
						}
					}
					else if (h > 0.2f)
					{
						// Only heal allied ships below 60%, but don't try to heal ally ships on the verge of death
						if (h < lowest)
						{
							lowest = h;
							allyTarget = unit;
						}
					}
				}

				// Units should make top priority of healing themselves
				float myHealth = mShip.health;

				// The ship heals itself when its own health is lowest, but any player under 60%
				// still comes first.
				if (myHealth < 0.6f && myHealth < lowest)
				{
					allyTarget = mShip;
					lowest = myHealth;
				}

				GameUnit final = playerTarget ?? allyTarget;

				if (final != null && skill.Use(final))
				{
					if (final != mShip && Random.value < 0.5f && PrepareToSpeak())
					{
						SayRandomEncouragement(final as GameShip, 3f);
					}
					break;
				}
			}
			else if (skill.type == GameSkill.SkillType.Combat && hostilesNearby)
			{
				for (int x = 0, xmax = knownHostiles.Count; x < xmax; ++x)
				{
					Target target = knownHostiles[x];
					if (!target.unit || !target.unit.isActive || !target.unit.canBeAttacked) continue;

					// Don't aggro player's allies if the follow target is a player
					if (canUseWater && mFollowTarget && mFollowTarget.player != null && GameConfig.GetReaction(mShip, mFollowTarget) != GameConfig.Reaction.Hostile)
					{
						// Mortar skills are dangerous against someone else, they should not be used, period
						if (skill is SkillMortar) continue;

						// Inferno super-damages player ships, so it's off-limits too
						if (skill is SkillInferno) continue;

						// Poison dosen't have a hull piercing effect, but is still a big annoyance for the players
						if (skill is SkillPoison) continue;
					}

					// Fire Breath should not be used on flying type units within its fire
					if (skill is SkillFireBreath)
					{
						if (target.unit is GameAirShip)
						{
							continue;
						}
						else
						{
							var fb = mShip.GetComponentInChildren<ShipFireBreath>();

							if (fb != null && fb.fireCenter != null)
							{
								float dist = GameTools.GetFlatDistance(target.unit.position, fb.fireCenter.position);
								// fireRadius ignores the transform's scale; the extra 1.5 factor
								// makes up for that.
								if (dist > fb.fireRadius * 1.5f) continue; // fireRadius doesn't factor in transform.scale, so we multiply it by 1.5 to make it a bit more accurate.
							}
							else continue;
						}
					}

					if (!skill.IsCloseEnoughSqr(target.sqrDist)) continue;
					if (!skill.Use(target.unit)) continue;
					break;
				}
			}
		}

		// Reefing
		if (mIsReefed && !mShip.isReefed)
		{
			// This should only happen on repair or load
			mIsReefed = false;
			CancelInvoke("DelayedSwap");
			SwapMaterial(false);
			tno.Send("SwapMaterial", TNet.Target.Others, false);
		}
		else if (mShip.isReefed != mIsReefed && !hostilesNearby)
		{
			// Reefed state changed and there are no hostiles -- do things first
			mIsReefed = mShip.isReefed;

			if (mIsReefed)
			{
				// A reefed ship with no path gets 20 seconds before it destroys itself; the hull
				// material swap happens after 5.
				mExplodeTime = Time.time + 20f;
				Invoke("DelayedSwap", 5f);
			}
			else
			{
				CancelInvoke("DelayedSwap");
			}
		}

		// Fighting ships don't pick a new objective
		if (state == State.Combat) return;

		// If we're reefing and there are no enemies in sight, we should start the autodestruct countdown
		if (mIsReefed && hasPath && mExplodeTime < Time.time)
		{
			// Self-destruct
			currentTarget = null;
			mExplodeTime = Time.time + 20f;
			ClearPath();
			// Takes away all health, using the same damage call as combat, so the ship dies
			// through the normal path.
			mShip.AdjustHP(-1f, 0f, null, 1f);
		}
        else
        {
			bool inCombat = mShip.isInCombat;

			// If the ship is low on HP but it's not stuck in combat, it should stop fighting and auto-repair
			if (mRepair != null && mCanRepair && !inCombat)
			{
				// If we're already repairing something else, hurry and finish it up
				if (mRepair.skillTarget != null)
				{
					if (mIsReefed)
					{
						// Current auto-destuct time + 20 seconds of jamming the cape until it's repaired
						mExplodeTime = Time.time + 20f;
					}
					return;
				}

				if (mShip.canRepairSelf)
				{
					// Airships must land before repairing themselves; the repair starts on a later
					// tick once the ship is on the surface.
					if (isFlying)
					{
						if (Land())
						{
							ClearPath();
							mShip.brake = true;
							return;
						}
					}
					else
					{
						ClearPath();
						mShip.brake = true;
						currentTarget = mShip;
						state = State.Repair;
						mRepair.StartRepairs(mShip.id);

						if (mIsReefed)
						{
							// Current auto-destuct time + 20 seconds of jamming the cape until it's repaired
							mExplodeTime = Time.time + 20f;
						}
						return;
					}
				}
			}

			// An adversary ship hunts its player once it is out of that player's range, by setting
			// a forced target at the player's current position.
			if (mShip.adversary != GameShip.AdversaryID.None && !mShip.isPlayerClose)
			{
				var gp = GamePlayer.Find(mShip.adversary);

				if (gp != null && gp.ship != null && gp.ship.isActive)
				{
					currentTarget = gp.ship;
					mNavigationTarget = gp.ship.position;
					mForcedNavigation = true;
				}
			}

			// Escorting trumps other kinds of automatic logic since it assumes a special action of following the target inbefinitely.
			if (mFollowTarget)
			{
				var pos = mFollowTarget.position;

				// A follow target at a blocked position is skipped so the rest of the logic can
				// run. Within 10 units the ship keeps its current path.
				if (IsReachable(pos))
				{
					state = State.Escort;
					currentTarget = mFollowTarget;
					if (GameTools.GetFlatDistance(mShip.position, pos) > 10f)
					{
						MoveTo(pos);
					}
					return;
				}
			}

			// Forced navigation trumps any automatic logic
			if (mForcedNavigation)
			{
				// Forced navigation ends within 4 units (16 squared). A forced target that cannot
				// be reached also falls through to the automatic logic.
				if ((mNavigationTarget - mShip.position).sqrMagnitude < 16f)
				{
					mForcedNavigation = false;
				}
				else if (MoveIfPossible(mNavigationTarget))
				{
					state = State.Forced;
					return;
				}
			}

			if (mCanRepair && mRepair != null && !inCombat && ProximityRepair())
			{
				return;
			}

			// By default the ship is returning home
			state = State.Idle;

			// Capturing buildings, gates, ore mines and so on is more important
			if (canCapture)
			{
				var sight = mShip.sightRangeList;

				for (int i = 0; i < sight.size; ++i)
				{
					GameUnit unit = sight[i];
					if (!unit || unit is GameShip) continue;
					Capturable building = unit.GetComponent<Capturable>();
					if (building == null || !building.CanBeCapturedBy(mShip.factionID)) continue;
					GameConfig.Reaction reaction = GameConfig.GetReaction(mShip, unit);

					if (reaction == GameConfig.Reaction.Hostile)
					{
						if (building.IsClose(mShip))
						{
							currentTarget = unit;
							state = State.Capture;
							ClearPath();
							Land();
							break;
						}
						else
						{
							GameTown twn = unit as GameTown;
							Vector3 pos = (twn != null) ? twn.respawnPos : unit.position;

							if (MoveIfPossible(pos))
							{
								currentTarget = unit;
								state = State.Capture;
								break;
							}
						}
					}
					else if (reaction == GameConfig.Reaction.Friendly && building.control < 1f)
					{
						// Find out if there are friendly units anywhere nearby
						bool friendsFound = false;
						var sightNearby = unit.sightRangeList;
						for (int b = 0, bmax = sightNearby.size; b < bmax; ++b)
						{
							GameUnit nearbyUnit = sightNearby[b];

							if (nearbyUnit && nearbyUnit.isActive && nearbyUnit.factionID == mShip.factionID)
							{
								friendsFound = true;
								break;
							}
						}

						if (friendsFound)
						{
							if (building.IsClose(mShip))
							{
								currentTarget = unit;
								state = State.Recover;
								ClearPath();
								Land();
								break;
							}
							else
							{
								GameTown twn = unit as GameTown;
								Vector3 pos = (twn != null) ? twn.respawnPos : unit.position;

								if (MoveIfPossible(pos))
								{
									currentTarget = unit;
									state = State.Recover;
									break;
								}
							}
						}
					}
				}

				// Any capture or recover pick ends the objective. Towns found here take priority
				// over the distance-limited search below.
				if (state != State.Idle) return;
			}

			currentTarget = null;
			float range = 0f;
			float maxRange = 0f;

			// For a normal ship, the whole world is their home -- they will roam freely.
			// However for player ships, we want them to surround the home towns by a certain radius
			// rather than go to the other end of the world to defend a gate.

			if (mShip.factionID == 0)
			{
				// A faction-0 ship stays inside 25 + 3.5 per challenge level, capped at level 13:
				// level 13 gives 70.5 units. The value is squared to match the squared distance
				// checks.
				maxRange = 25f + Mathf.Min(13, GameZone.challengeLevel) * 3.5f;
				maxRange *= maxRange;
			}
			else
			{
				maxRange = float.MaxValue;
			}

			// The ship only wants to attack things of a lesser tier than itself
			range = mShip.alliedBalanceOfPower;

			Vector3 myPos = mShip.position;

			// Capturing buildings is more important than destroying hostile units
			if (state == State.Idle && knownTowns.Count != 0)
			{
				for (int i = 0; i < knownTowns.Count; ++i)
				{
					Target target = knownTowns[i];
					if (target.unit == null) continue;

					CapturableTown building = target.unit.GetComponent<CapturableTown>();
					if (building == null || !building.CanBeCapturedBy(mShip.factionID)) continue;
					if (Vector3.SqrMagnitude(myPos - target.pos) > maxRange) continue;
					GameConfig.Reaction reaction = GameConfig.GetReaction(mShip, target.unit);

					if (reaction == GameConfig.Reaction.Hostile)
					{
						if (!canCapture) continue;

						if (GameZone.challengeLevel > 8 || target.unit.alliedBalanceOfPower - range < 5f)
						{
							// Prioritize friendly units within the area if they are close by
							if (target.unit.friendsNearby)
							{
								var sightNearby = target.unit.sightRangeList;
								for (int b = 0, bmax = sightNearby.size; b < bmax; ++b)
								{
									GameUnit nearbyUnit = sightNearby[b];
									if (!nearbyUnit || !nearbyUnit.isActive) continue;
									if (nearbyUnit is GameShip) continue;

									if (nearbyUnit.factionID == target.unit.factionID && nearbyUnit.canBeAttacked)
									{
										Vector3 pos = nearbyUnit.position;

										if (MoveIfPossible(pos))
										{
											state = State.Assault;
											currentTarget = nearbyUnit;
											break;
										}
									}
								}
								// Breaks out of the town loop when one of the town's defenders
								// became the assault target.
								if (state != State.Idle) break;
							}

							if (MoveIfPossible(target.pos))
							{
								currentTarget = target.unit;
								state = State.Capture;
								break;
							}
						}
					}
					else if (reaction == GameConfig.Reaction.Friendly && building.control < 1f)
					{
						// Only recover the town if units of our faction are around it
						bool friendsFound = false;
						var sightNearby = target.unit.sightRangeList;
						for (int b = 0, bmax = sightNearby.size; b < bmax; ++b)
						{
							GameUnit nearbyUnit = sightNearby[b];

							if (nearbyUnit && nearbyUnit.isActive && nearbyUnit.factionID == mShip.factionID)
							{
								friendsFound = true;
								break;
							}
						}

						if (friendsFound && MoveIfPossible(target.pos))
						{
							currentTarget = target.unit;
							state = State.Recover;
							break;
						}
					}
				}
			}

			// If we're not engaged in anything and there are buildings to repair, make sure we grab all broken ones
			if (mCanRepair && !inCombat && state == State.Idle && knownBuildings.Count != 0)
			{
				for (int i = 0; i < knownBuildings.Count; ++i)
				{
					Target target = knownBuildings[i];
					if (target.unit == null) continue;
					if (Vector3.SqrMagnitude(myPos - target.pos) > maxRange) continue;
					if (!IsReachable(target.pos)) continue;
					GameConfig.Reaction reaction = GameConfig.GetReaction(mShip, target.unit);
					CapturableBuilding cb = target.unit.GetComponent<CapturableBuilding>();

					if (reaction == GameConfig.Reaction.Hostile)
					{
						if (!canCapture || cb == null || !cb.CanBeCapturedBy(mShip.factionID)) continue;

						if (target.unit.alliedBalanceOfPower - range < 5f && MoveIfPossible(target.pos))
						{
							state = State.Capture;
							currentTarget = target.unit;
							break;
						}
					}
					else if (reaction == GameConfig.Reaction.Friendly)
					{
						// Capture the buildings that haven't been captured
						if (cb != null && cb.control < 1f && cb.CanBeCapturedBy(mShip.factionID))
						{
							if (MoveIfPossible(target.pos))
							{
								state = State.Recover;
								currentTarget = target.unit;
								break;
							}
						}
						// Fly to broken buildings last
						else if (!target.unit.enemiesNearby && !target.unit.isInCombat && target.unit.CanBeRepairedBy(mShip) && MoveIfPossible(target.pos))
						{
							state = State.Repair;
							currentTarget = target.unit;
							break;
						}
					}
				}
			}

			// Made it this far and nothing needs to be done: look for active units
			if (state == State.Idle)
			{
				// Make sure we're flying
				Fly();

				// Default behaviour: attack hostiles or explore more. Hostility ranges will retrieve the ship shortly after.
				// (It's better than stopping and staying in one place)
				if (mShip.factionID != 0 || GameZone.challengeLevel > 4)
				{
					if (knownHostiles.Count > 0)
					{
						Target target = knownHostiles[0];

						if (target.unit && target.unit.isActive && GameTools.GetFlatSqrDistance(target.unit.position, mShip.position) < maxRange && target.unit.alliedBalanceOfPower - range < 5f)
						{
							Vector3 pos = target.unit.position;

							if (MoveIfPossible(pos))
							{
								state = State.Assault;
								currentTarget = target.unit;
								return;
							}
						}
					}
				}

				// Nothing nearby: get a random position and head that way
				if (mQuery == null)
				{
					currentTarget = null;
					// Wanders to a random spot within 120 units of the world origin, moved to the
					// nearest valid pathfinding node; if none is found, this tick does nothing.
					Vector3 pos = new Vector3(Random.Range(-120f, 120f), 0f, Random.Range(-120f, 120f));
                    PFNode nd = Pathfinding.instance.FindClosestValidNode(pos, float.MinValue, -3f, true, true, false);

					if (nd == null) return;
					MoveIfPossible(nd.pos);
				}
				else MoveIfPossible(mQuery.end);
			}
			else if (mQuery != null)
			{
				MoveIfPossible(mQuery.end);
			}
		}
    }

    bool Fly()
    {
		// Remote controlled ships don't need to update their movement actions
		if (mControl && mControl.ship == null) return false;

		// Only airships with a usable air skill take off; a ship controlled by a remote player is
		// left alone.
		if (mAirSkill != null && !mAirShip.isFlying && mAirSkill.isUsable)
        {
			mAirShip.isFlying = true;
			return true;
		}
		return false;
    }

    bool isFlying
    {
        get
        {
            return mAirSkill != null && mAirShip.isFlying;
        }
    }

    bool canLand
    {
        get
        {
            return mAirSkill != null && mAirShip.isFlying && mAirSkill.isUsable;
        }
    }

    bool Land()
    {
		// Remote controlled ships don't need to update their movement actions
		if (mControl && mControl.ship == null) return false;

		if (canLand)
        {
			mAirShip.isFlying = false;
			return true;
        }
		return false;
    }

	/// <summary>
	/// Try to find a nearby unit that can be repaired and head over to repair it.
	/// </summary>

	bool ProximityRepair ()
	{
		var sight = mShip.sightRangeList;

		for (int i = 0; i < sight.size; ++i)
		{
			GameUnit unit = sight[i];
			if (!unit) continue;

			if (!unit.enemiesNearby && !unit.isInCombat && unit.CanBeRepairedBy(mShip))
			{
				currentTarget = unit;
				Vector3 pos = unit.position;

				// An airship within range lands first and starts repairing on a later tick; if
				// landing fails, this step gives up for now.
				if (mRepair.IsCloseEnough(pos))
				{
                    if (canLand)
                    {
                        if (Land())
                        {
							ClearPath();
							mShip.brake = true;
							state = State.Repair;
							return true;
						}
						else
						{
							return false;
						}
                    }

					ClearPath();
					mShip.brake = true;
					state = State.Repair;
					mRepair.StartRepairs(unit.id);
					return true;
				}
				else if (MoveIfPossible(pos))
				{
					state = State.Repair;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Try to move to the specified position and return 'true' if this is indeed possible.
	/// </summary>

	bool MoveIfPossible (Vector3 target)
	{
		if (IsReachable(target)) { MoveTo(target); return true; }
		return false;
	}

    /// <summary>
    /// Navigate towards the specified target.
    /// </summary>

    bool MoveTo (Vector3 target)
	{
        if (!thinking && mShip && mShip.isActive)
        {
			if (GameTools.GetFlatSqrDistance(target, mShip.position) < 9f)
			{
				ClearPath();
				Land();
				return true;
			}

			Fly();

			// Touching land should invalidate the path and force it to be recalculated
			// Before we reach that point the path should try updating periodically so that we get any new, possibly updated info
			if (mQuery != null)
			{
				// Paths are reused for 1 s with another ship nearby, otherwise 5 s, so a repeat
				// call in that window keeps the current query instead of starting a new search.
				if (mQueryTime + (mShip.shipNearby ? 1f : 5f) > Time.time) return true;
			}

            // Set before the query starts and cleared only in the completion callback, so
            // UpdateObjective and MoveTo skip re-planning while a search is running.
            thinking = true;

			var obs = mShip.obstacle;

			// Create a new query
			Pathfinding.instance.CreateQuery(mShip.position, target, float.MinValue, mShip.effectiveClearance,

				// Called when the query starts
				delegate (bool active)
				{
					// The ship's own obstacle is switched off during the search so the path does
					// not route around the ship itself, and switched back on when the search ends.
					if (active) obs.Deactivate();
					else obs.Reactivate();
				},

				// Called when the query is complete
				delegate (PFQuery q)
				{
					mQueryTime = Time.time;
					thinking = false;
					ClearPath();

					// It's possible that the path is wobbly. Let's count how far is the last node from our intended target,
					// and if it's really far, it's probably an incorrect path or an inaccessible path. This ship should not attempt
					// to move there again for a while -- sort of a cooldown of sorts.
					if (GameTools.GetFlatSqrDistance(target, q.end) > 64f)
					{
						Unreachable item = (mUnusedUnreachable.size > 0) ? mUnusedUnreachable.Pop() : new Unreachable();
						item.target = target;
						item.expiration = Time.time + 20f;
						mUnreachable.Add(item);
					}
					else
						mQuery = q;

					hasPath = (mQuery != null);
					// Re-runs the objective at once so the ship acts on the new path or the new
					// unreachable entry without waiting for the next one-second tick.
					UpdateObjective();
				},

				// Don't use that much time
				false
			);
		}
		// Returns false even after starting a query, because the path only exists once the
		// callback runs; callers should not read the result as success.
		return false;
	}

	// Don't keep using the list of unreachable locations forever -- clean it up periodically
	void CleanupUnreachableList ()
	{
		float time = Time.time;

		// Walks backwards so RemoveAt does not shift items that have not been checked yet.
		for (int i = mUnreachable.size; i > 0; )
		{
			Unreachable item = mUnreachable[--i];
			
			if (item.expiration < time)
			{
				mUnreachable.RemoveAt(i);
				mUnusedUnreachable.Add(item);
			}
		}
	}

	/// <summary>
	/// Cache a list of unused unreachables to avoid extra allocations/deallocations.
	/// </summary>

	static List<Unreachable> mUnusedUnreachable = new List<Unreachable>();
	List<Unreachable> mUnreachable = new List<Unreachable>();

	/// <summary>
	/// Determines if the specified locations should be given up on if close to it.
	/// </summary>

	bool IsReachable (Vector3 pos)
	{
		for (int i = 0; i < mUnreachable.size; ++i)
		{
			Unreachable item = mUnreachable[i];
			// A point within 1 unit of a blocked target (squared distance below 1) counts as the
			// same place, so tiny position drift does not get around the cooldown.
			if (GameTools.GetFlatSqrDistance(item.target, pos) < 1f) return false;
		}
		return true;
	}

	/// <summary>
	/// Clear the object.
	/// </summary>

	void OnDestroy () { if (mQuery != null) { if (Pathfinding.instance != null) { if (thinking) Pathfinding.instance.RecycleQueryThreadSafe(mQuery); else Pathfinding.instance.RecycleQuery(mQuery); } mQuery = null; } }

	/// <summary>
	/// Clear the path.
	/// </summary>

	void ClearPath()
	{
		if (mQuery != null)
		{
			Pathfinding.instance.RecycleQuery(mQuery);
			mQuery = null;
		}
	}
}
