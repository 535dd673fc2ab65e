/*
 * Lets a ship repair itself or a nearby unit, chosen through a ground-target marker or started
 * automatically while docked. While targeting, UpdateTarget runs on each marker update, snaps to a
 * unit and records an error string. Use then either interrupts an ongoing repair, reports that
 * error, or calls StartRepairs. Repair state lives in mSkillTarget and is set through the
 * OnSetRepair RFC, applied locally and sent saved to others, so every copy plays the looping sound
 * and schedules RepairTarget. Only the owner's RepairTarget applies ticks and decides when to
 * Stop, which broadcasts the cancel.
 */
using UnityEngine;
using TNet;

/// <summary>
/// All ships are able to repair themselves and other nearby ships.
/// </summary>

public class SkillRepair : GameSkill
{
    public const float maxRange = 8.5f;

    protected GameShip mShip;
    protected GameAirShip mAir;
    protected GameObject mPrefab;
    protected GameTarget mTarget;
    protected UIClickableTarget mCT;
    protected GameUnit mDesiredTarget;
    protected GameUnit mSkillTarget;

    protected int mRaycastMask;
    protected string mError;

	/// <summary>
	/// Shared by every instance and built on first access, so the wood cost reflects the
	/// itemCostMultiplier in effect at that moment.
	/// </summary>
	static NamedInt[] mRes = null;

	static public float resourceRequirement
	{
		get
		{
			float steepness = GameZone.itemCostMultiplier;
			// With a multiplier of 2, steepness becomes Lerp(2, 4, 0.15) = 2.3 and the result is 1
			// + 2.3 × 2.5 = 6.75.
			steepness = Mathf.Lerp(steepness, steepness * steepness, 0.15f);

			float mult = 1f + steepness * 2.5f;
			return mult;
		}
	}

	public override NamedInt[] baseResources
	{
		get
		{
			if (mRes == null)
			{
				// Dividing by the multiplier again gives round(6.75 / 2) = 3 wood for a multiplier
				// of 2, and round(3.5 / 1) = 4 for a multiplier of 1.
				mRes = new NamedInt[] { new NamedInt("wood", Mathf.RoundToInt(resourceRequirement / GameZone.itemCostMultiplier)) };
			}
			return mRes;
		}
	}

    public override SkillType type			{ get { return SkillType.Peace; } }
    public override string skillIcon		{ get { return "Skill - Repair"; } }
	public GameUnit skillTarget				{ get { return mSkillTarget; } }
	public override float baseCooldown		{ get { return 1f; } }

    public override bool isUsable
    {
        get
        {
            // Blocked while a repair is running or while an airship is flying. Past that, either
            // self-repair ability or any unit in sight that this unit can repair is enough.
            if (base.isUsable && this && mUnit && mSkillTarget == null && (!(mUnit is GameAirShip) || !(mUnit as GameAirShip).isFlying))
            {
                if (mUnit.canRepairSelf) return true; // self-repair is always usable
                
                var units = mUnit.sightRangeList;

                for (int i = 0; i < units.size; ++i)
                {
                    var unit = units[i];
                    if (unit.CanBeRepairedBy(mUnit)) return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 72.25 is 8.5 squared, the same limit as maxRange.
    /// </summary>
    public override bool IsCloseEnoughSqr(float sqrDist) { return sqrDist < 72.25f; }

    protected override void Start()
    {
        base.Start();
        mShip = mUnit as GameShip;
        mAir = mUnit as GameAirShip;
        mPrefab = Resources.Load<GameObject>("Prefabs/Ground Highlight");
        mRaycastMask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("Water"));
        // Auto-repair is checked once a second, with a random first delay between 0 and 1 second
        // that staggers instances.
        InvokeRepeating("PeriodicAutoRepair", UnityEngine.Random.Range(0f, 1f), 1f);
    }

    protected GameUnit GetClosestUnit(Vector3 pos, float radius)
    {
        if (this == null) return null;

        GameUnit unit = mUnit;
        if (unit == null) return null;

        // The firing unit itself is the first candidate, so it wins when nothing in sight is
        // closer to the point; with radius 2 the winner must be under 4 squared units away.
        float sqrDist = Vector3.SqrMagnitude(pos - mUnit.position);
        var units = mUnit.sightRangeList;

        for (int i = 0; i < units.size; ++i)
        {
            GameUnit u = units[i];
            if (!u) continue;

            float sqr = Vector3.SqrMagnitude(pos - u.position);

            if (sqr < sqrDist)
            {
                sqrDist = sqr;
                unit = u;
            }
        }
        return (sqrDist < radius * radius) ? unit : null;
    }

    protected void UpdateTarget(GameTarget target)
    {
        // A unit under the marker wins; otherwise the nearest unit within 2 units of the marker is
        // used, which may be this unit.
        mDesiredTarget = (target.unit != null) ? target.unit : GetClosestUnit(target.position, 2.0f);

        if (mDesiredTarget != null)
        {
            target.position = mDesiredTarget.position;
        }
		target.transform.position = target.position;

        if (mDesiredTarget != null)
        {
            // For another unit this one can't repair, "Can't repair" is shown if the target passes
            // CanBeRepairedBy for itself, otherwise "Nothing to repair".
            if (mDesiredTarget != mUnit && !mDesiredTarget.CanBeRepairedBy(mUnit))
            {
                mError = mDesiredTarget.CanBeRepairedBy(mDesiredTarget) ?
                    "Can't repair" : "Nothing to repair";
                target.color = Color.red;
            }
            else if (!mDesiredTarget.CanBeRepairedBy(mUnit))
            {
                mError = "Nothing to repair";
                target.color = Color.red;
            }
            else if (mDesiredTarget.isInCombat)
            {
                mError = "Not combat skill";
                target.color = Color.red;
            }
            else if (!IsCloseEnough(target.position))
            {
                mError = "Too far";
                target.color = Color.yellow;
            }
            else
            {
                mError = null;
                target.color = Color.green;
            }
        }
        else
        {
            mError = "Invalid target";
            target.color = Color.red;
        }

        // The clickable icon exists only while this skill is active and the target has no error,
        // and is torn down as soon as either fails.
        if (activeSkill == this && string.IsNullOrEmpty(mError))
        {
            if (mCT == null)
            {
                mCT = UIClickableTarget.Create(target.transform, skillIcon);
                mCT.onClick = delegate() { OnGenericClick(null); };
            }
        }
        else if (mCT != null)
        {
            mCT.DestroySelf();
            mCT = null;
        }
    }

    protected override void OnActivate()
    {
		if (mPrefab != null)
		{
			// Only one GameTarget marker is kept, so any existing one is destroyed first.
			if (GameTarget.instance != null) GameTarget.instance.DestroySelf();
			GameObject go = Drararix.DynamicRoot.Create(mPrefab);
			mTarget = go.AddMissingComponent<GameTarget>();
			mTarget.snapping = GameTarget.Snapping.Unit | GameTarget.Snapping.CanBeTerrain;
			mTarget.onUpdate = UpdateTarget;
			mTarget.layerMask = mRaycastMask;
			mTarget.color = Color.red;
			mTarget.owner = this;

			if (MyPlayer.ship == mUnit && UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
				// The controller aim hint is shown at most 30 times, counted in PlayerPrefs under
				// Fire Hint.
				int numTimesShown = PlayerPrefs.GetInt("Fire Hint", 0);

				if (numTimesShown < 30)
				{
					PlayerPrefs.SetInt("Fire Hint", ++numTimesShown);
					UIStatusBar.ShowLocalized("Ctrl Aim", 3f);
				}
			}
		}
    }

    public override bool Use(GameUnit target)
    {
        // Stored before base.Use runs, since OnUse only forwards to Use() while a desired target
        // is set.
        mDesiredTarget = target;
        return base.Use(target);
    }

    protected override void OnUse(Vector3 pos)
    {
        if (mDesiredTarget != null)
        {
            Use();
        }
    }

    public override bool Use()
    {
        // Using the skill during a repair acts as an interrupt rather than a new start.
        if (mSkillTarget != null)
        {
            NGUITools.PlaySound(GameAudio.instance.error);
            if (mSkillTarget.hudText != null)
                mSkillTarget.hudText.AddLocalized("Interrupted", Color.yellow, 0.0f);
            CancelRepairs();
        }
        else if (!string.IsNullOrEmpty(mError))
        {
            CancelRepairs();
            NGUITools.PlaySound(GameAudio.instance.error);

            if (mUnit.hudText != null)
            {
                mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
            }
        }
        else if (mDesiredTarget != null)
        {
            // Targeting ends before the range check, so a failed CanUse still leaves the marker
            // closed.
            if (activeSkill == this) Deactivate();

            if (CanUse(mDesiredTarget.position))
            {
                mShip.ForceBrake();

				if (mDesiredTarget == MyPlayer.ship)
					UIProTip.Hide(UIProTip.Hint.Combat, true);

                StartRepairs(mDesiredTarget.id);
                return true;
            }
        }
        return false;
    }

    protected override void OnGenericClick(GameObject go) { Use(); }

    public void StartRepairs(int id)
    {
        OnSetRepair(id);
        // OthersSaved applies the change on other players and keeps it saved, so later joiners get
        // the same repair state.
        tno.Send("OnSetRepair", Target.OthersSaved, id);
    }

    public void CancelRepairs()
    {
        if (mSkillTarget != null)
        {
            // -1 is the value OnSetRepair reads as no target.
            OnSetRepair(-1);
            tno.Send("OnSetRepair", Target.OthersSaved, -1);
        }
    }

    [RFC]
    protected void OnSetRepair(int targetID)
    {
        if (this == null)
        {
            Debug.LogError("Trying to repair " + targetID);
            return;
        }

        // Any running repair is torn down first, including its cooldown reset, so a new target id
        // replaces the old repair rather than stacking on it.
        if (mSkillTarget != null)
        {
            CancelInvoke("RepairTarget");
            Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
            mSkillTarget = null;
            ResetCooldown();
        }

        if (targetID != -1)
        {
            // If the id no longer resolves, the call ends with no target and no scheduled ticks.
            mSkillTarget = GameUnit.Find(targetID);

            if (mSkillTarget != null)
            {
                Drararix.LoopingSound.Play(mSkillTarget.gameObject, GameAudio.instance.repair, 0.35f, 30f);

                if (mSkillTarget != null)
                {
                    GameShip ship = MyPlayer.ship;

                    if (mSkillTarget.hudText != null)
                    {
                        if (mSkillTarget == ship || mUnit == ship)
                            mSkillTarget.hudText.AddLocalized("Repair start", Color.white, 0.0f);
                    }
                }
                // Runs on every copy, but only the owner's RepairTarget applies RepairTick.
                InvokeRepeating("RepairTarget", 0.5f, 0.5f);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Cleared locally without sending -1.
        if (mSkillTarget != null)
        {
            Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
            mSkillTarget = null;
        }
    }

    protected void RepairTarget()
    {
        GameShip ship = mUnit as GameShip;

        if (mSkillTarget == null)
        {
            Stop();
            return;
        }

        if (tno.isMine)
        {
            // Stops if this unit is inactive, or if a ship target is.
            if (!mUnit.isActive || (mSkillTarget is GameShip && !mSkillTarget.isActive))
            {
                Stop();
                return;
            }

            GameShip player = MyPlayer.ship;

            if (!mSkillTarget.CanBeRepairedBy(mUnit))
            {
                if (mSkillTarget.hudText != null)
                {
                    if (mSkillTarget == player || mUnit == player)
                        mSkillTarget.hudText.AddLocalized("Repair end", Color.white, 0.0f);
                }
                Stop();
                return;
            }

            if (mUnit.isInCombat || mSkillTarget.isInCombat)
            {
                if (mUnit.hudText != null)
                {
                    if (mSkillTarget == player || mUnit == player)
                        mUnit.hudText.AddLocalized("Interrupted Combat", Color.yellow, 0.0f);
                }
            }

            GameShip skillShip = (mSkillTarget as GameShip);
            bool inAir = (mSkillTarget is GameAirShip && (mSkillTarget as GameAirShip).isFlying);

            // Vertical move input above 0.2 on the target ship or on this ship, or the target
            // flying, ends the repair.
            if (inAir || (skillShip != null && Mathf.Abs(skillShip.moveAxis.y) > 0.2f ||
                (ship != null && Mathf.Abs(ship.moveAxis.y) > 0.2f)))
            {
                if (mSkillTarget.hudText != null)
                {
                    if (mSkillTarget == player || mUnit == player)
                        mSkillTarget.hudText.AddLocalized("Interrupted Move", Color.yellow, 0.0f);
                }
                Stop();
                return;
            }
            mSkillTarget.RepairTick(mUnit);
        }
    }

    private void Stop()
    {
        // mSkillTarget stays set until after deactivation, because OnDeactivate only broadcasts
        // the cancel through CancelRepairs while a target is still recorded.
        CancelInvoke("RepairTarget");

        if (activeSkill == this)
        {
            Deactivate();
        }
        else
        {
            OnDeactivate();
        }

        if (mSkillTarget != null)
        {
            Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
            mSkillTarget = null;
        }
    }

    protected override void OnDeactivate()
    {
        if (mSkillTarget != null)
        {
            CancelRepairs();
        }

        if (mCT != null)
        {
            mCT.DestroySelf();
            mCT = null;
        }

        if (mTarget != null)
        {
            mTarget.DestroySelf();
            mTarget = null;
        }
    }

    private void PeriodicAutoRepair()
    {
        // Only the owning copy of a player unit auto-repairs.
        if (!tno.isMine || mUnit.player == null) return;

        // Already repairing something
        if (mSkillTarget != null) return;

        // Dead cannot auto-repair
        if (!mUnit.isActive) return;

        // If in combat or doesn't need repairs, skip auto-repair
        if (mUnit.isInCombat || !mUnit.CanBeRepairedBy(mUnit)) return;

        // Only auto-repair while docked at a town that isn't hostile
        if (mShip == null || !mShip.isActive || mShip.dockedTown == null || GameConfig.GetReaction(mShip.dockedTown, mShip) == GameConfig.Reaction.Hostile)
            return;

        // Needs near-zero vertical move input, a tighter bound than the 0.2 that interrupts a
        // running repair.
        if (Mathf.Abs(mShip.moveAxis.y) < 0.1f)
        {
            // Don't auto-repair in flying mode
            if (mAir == null || !mAir.isFlying) StartRepairs(mUnit.id);
        }
    }
}
