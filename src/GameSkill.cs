using System;
using System.Text;
using UnityEngine;
using TNet;

/// <summary>
/// Base class for player skills that are accessed via the skill bar.
/// </summary>

public abstract class GameSkill : Attachable
{
	public enum SkillType : int
	{
		Generic,
		Combat,
		Peace,
	}

	static public GameSkill activeSkill = null;

	internal static int clickFrame = 0;
	[NonSerialized] NamedInt[] mFinalResources;
	protected float mCooldown;

	/// <summary>
	/// The name of this skill.
	/// </summary>

	protected string mName;

	public virtual string skillName { get { return Localization.Get(mName); } }

	/// <summary>
	/// Description of this skill, followed by its required resources.
	/// </summary>

	public virtual string skillInfo
	{
		get
		{
			string info = Localization.Get(mName + " Info");
			StringBuilder s = new StringBuilder(info);

			NamedInt[] req = requiredResources;

			if (req != null && req.Length > 0)
			{
				if (s.Length > 0) s.Append("\n\n");
				bool spaced = false;

				for (int i = 0; i < req.Length; ++i)
				{
					NamedInt namedInt = req[i];
					int val = namedInt.value;
					// Two spaces separate each resource entry from the previous one; the first
					// entry gets none.
					if (spaced) s.Append("  ");
					spaced = true;

					s.Append("[c] ");
					s.Append(GameTools.GetResourceSymbol(namedInt.name));

					// Red when the player holds less than the scaled cost, green otherwise, so the
					// tooltip shows which resources are lacking.
					s.Append((MyPlayer.GetResource(namedInt.name) < val) ?
						" [990000]" :
						" [006600]");

					s.Append(val);
					s.Append("[-][/c]");
				}
			}
			return s.ToString();
		}
	}

	/// <summary>
	/// Skill type.
	/// </summary>

	public virtual SkillType type { get { return SkillType.Generic; } }

	/// <summary>
	/// Skill name (both in the files as well as the icon name).
	/// </summary>
	
	public abstract string skillIcon { get; }

	/// <summary>
	/// The base resources required to activate this skill. These will be dynamically adjusted for difficulty.
	/// </summary>

	public virtual NamedInt[] baseResources { get { return null; } }

	/// <summary>
	/// Additional list of options a skill may have that should be shoin with the icon.
	/// </summary>

	public virtual string[] options { get { return null; } }

	/// <summary>
	/// Whether this skill is usable at the moment.
	/// </summary>

	public virtual bool isUsable
	{
		get
		{
			// An inactive or missing unit can never use a skill, regardless of type or resources.
			if (mUnit == null || !mUnit.isActive) return false;
			SkillType it = type;

			// Combat skills may only be used while in combat
			if (it == SkillType.Combat && !mUnit.isInCombat) return false;

			// Peace skills cannot be used while in combat
			if (it == SkillType.Peace && mUnit.isInCombat) return false;

			// Can't use a skill while in a tunnel
			if (mUnit.position.y < -0.5f) return false;

			// If not a player controlled ship, skip this check for now -- it will be rejected upon use if no resources are there anyway
			return hasRequiredResources;
		}
	}
	/// <summary>
	/// Whether this skill is a ground target only skill.
	/// </summary>

	public virtual bool groundTargetOnly { get { return false; } }

	/// <summary>
	/// Skill cooldown.
	/// </summary>

	public virtual float baseCooldown { get { return 10f; } }

	/// <summary>
	/// Skill cooldown after adjustment.
	/// </summary>

	public virtual float cooldown { get { return cooldownMultiplier * mCooldown; } }

	/// <summary>
	/// Cooldown before this skill becomes usable again.
	/// </summary>

	public bool isOnCooldown { get { return (activeCooldown > 0f || mUnit.globalCooldown > 0f); } }

	/// <summary>
	/// Name of the spec used to adjust the cooldown. Null means none, "secondary" means "Secondary Cooldown Reduction", "primary" means "Primary Cooldown Reduction".
	/// </summary>

	public virtual string cooldownReductionSpecName { get { return null; } }

	/// <summary>
	/// Cooldown modifier.
	/// </summary>

	public float cooldownMultiplier
	{
		get
		{
			// Each point of the reduction stat removes 10% of the cooldown, clamped to 0.7–1.3;
			// for example, 2 points give 0.8, and 5 points still give 0.7.
			return Mathf.Clamp(1f - 0.1f * mUnit.GetStat(cooldownReductionSpecName, true), 0.7f, 1.3f);
		}
	}

	/// <summary>
	/// Whether the owner has enough resources to make the purchase.
	/// </summary>

	public bool hasRequiredResources
	{
		get
		{
			if (mUnit == null) return false;
			// Units other than the local player's ship are not charged here, so they always pass
			// this check.
			if (mUnit != MyPlayer.myShip) return true;
			return MyPlayer.HasRequiredResources(requiredResources);
		}
	}

	/// <summary>
	/// Skill's required resources, multiplied by the GameConfig.skillCostMultiplier.
	/// </summary>

	public NamedInt[] requiredResources
	{
		get
		{
			NamedInt[] req = baseResources;

			if (req != null)
			{
				// Zone and global multipliers combine; with both at 1.5 and a base cost of 20, the
				// cost becomes 45.
				float mult = GameZone.skillCostMultiplier * GameConfig.skillCostMultiplier;

				// The utility buff cuts every cost by a further 20% on top of the difficulty
				// multipliers.
				if (mUnit.HasBuff<BuffUtility>()) mult *= 0.8f;

				// The array is reused between calls and only rebuilt when the base list changes
				// length, so callers must not keep a reference expecting it to stay unchanged.
				if (mFinalResources == null || mFinalResources.Length != req.Length)
				{
					mFinalResources = new NamedInt[req.Length];
					for (int i = 0, imax = req.Length; i < imax; ++i) mFinalResources[i] = new NamedInt(req[i].name, 0);
				}

				for (int i = 0, imax = mFinalResources.Length; i < imax; ++i)
				{
					int val = Mathf.RoundToInt(req[i].value * mult);
					// Every resource costs at least 1, so a small base value scaled down never
					// becomes free.
					mFinalResources[i].value = val < 1 ? 1 : val;
				}
				return mFinalResources;
			}
			return req;
		}
	}

	/// <summary>
	/// Number of seconds left before this skill is usable again.
	/// </summary>

	public float activeCooldown { get { return (mUnit == null) ? 1f : mUnit.GetSkillCooldown(mName); } }

	/// <summary>
	/// Initialize things.
	/// </summary>

	protected override void Awake()
	{
		base.Awake();
		// The runtime type name doubles as the localization key, the cooldown config key and the
		// per-unit cooldown key.
		mName = GetType().ToString();
	}

	/// <summary>
	/// Make sure we don't get delegates while disabled.
	/// </summary>

	protected virtual void OnDisable ()
	{
		UICamera.onPress -= GenericPress;
		UICamera.onKey -= GenericKey;
	}

	/// <summary>
	/// Load the cooldown from the game config.
	/// </summary>

	protected virtual void Start() { mCooldown = GameConfig.GetSkillCooldown(mName, baseCooldown); }

	/// <summary>
	/// Put this skill into use mode -- allow it to accept clicks.
	/// </summary>

	public void Activate ()
	{
		// Only works on the player's unit
		if (mUnit.isMine && activeSkill != this)
		{
			// Clicking while another skill is in use cancels that one and activates this skill instead.
			if (activeSkill != null) activeSkill.Deactivate();

			// Don't let the player activate skills that are busy or unusable
			if (isUsable && !isOnCooldown)
			{
				activeSkill = this;
				// Recording the frame lets other code ignore the same click that activated or
				// cancelled the skill.
				clickFrame = Time.frameCount;
				UICamera.onKey += GenericKey;
				UICamera.onPress += GenericPress;
				OnActivate();
			}
		}
	}

	/// <summary>
	/// Releasing the right mouse button cancels the active skill; any other release outside the UI is a generic click.
	/// </summary>

	void GenericPress (GameObject go, bool isPressed)
	{
		if (this && !isPressed)
		{
			// Touch ID -2 is NGUI's right mouse button; releasing it cancels the skill.
			if (UICamera.currentTouchID == -2)
			{
				Deactivate();
			}
			else if (activeSkill == this && !UICamera.isOverUI)
			{
				OnGenericClick(go);
			}
		}
	}

	/// <summary>
	/// Generic click handler called while the skill is active.
	/// </summary>

	protected virtual void OnGenericClick (GameObject go)
	{
	}

	/// <summary>
	/// Generic key handler. Pressing escape when skill is in use should cancel it.
	/// </summary>

	void GenericKey (GameObject go, KeyCode key)
	{
		if (key == KeyCode.Escape)
		{
			Deactivate();
		}
	}

	/// <summary>
	/// If this skill is active, then the next click should cancel it and restore the mouse cursor.
	/// </summary>

	public void Deactivate ()
	{
		if (this && activeSkill != null && activeSkill == this)
		{
			UICamera.onPress -= GenericPress;
			UICamera.onKey -= GenericKey;
			// The base OnDeactivate starts the cooldown, so a cancelled skill also goes on
			// cooldown, but only for the local player's unit.
			if (this && mUnit && mUnit.isMine) activeSkill.OnDeactivate();
			activeSkill = null;
			clickFrame = Time.frameCount;
		}
	}

	/// <summary>
	/// Escape means deactivate.
	/// </summary>

	void OnKey (KeyCode key)
	{
		if (key == KeyCode.Escape)
		{
			Deactivate();
		}
	}

	/// <summary>
	/// Whether the skill will apply if used right away.
	/// </summary>

	public bool IsCloseEnough (Vector3 targetPos)
	{
		Vector3 start = mUnit.position;
		// Units below the tunnel depth can never reach a target; heights are then flattened so
		// range is measured in the horizontal plane only.
		if (start.y < -0.5f) return false;
		start.y = 0f;
		targetPos.y = 0f;
		return IsCloseEnoughSqr(Vector3.SqrMagnitude(targetPos - start));
	}

	/// <summary>
	/// Whether the skill will apply if used right away.
	/// </summary>

	public virtual bool IsCloseEnoughSqr (float distance) { return true; }

	/// <summary>
	/// When activated, the skill should quit.
	/// </summary>

	protected virtual void OnActivate() { Deactivate(); }

	/// <summary>
	/// Start the cooldown when the skill is deactivated.
	/// </summary>

	protected virtual void OnDeactivate() { ResetCooldown(); }

	/// <summary>
	/// Start the cooldown cycle.
	/// </summary>

	public void ResetCooldown()
	{
		if (mUnit && mUnit.isMine) mUnit.SetSkillCooldown(mName, cooldown);
	}

	/// <summary>
	/// Periodic update.
	/// </summary>

	protected virtual void Update()
	{
		// If the unit stops being active while aiming, the skill is torn down without Deactivate's
		// unsubscribe or isMine check.
		if (activeSkill == this && !mUnit.isActive)
		{
			OnDeactivate();
			activeSkill = null;
			clickFrame = Time.frameCount;
		}
	}

	/// <summary>
	/// Whether the skill can be used against the specified target.
	/// </summary>

	public virtual bool CanUse (Vector3 pos)
	{
		return IsCloseEnough(pos);
	}

	/// <summary>
	/// Get a position to aim a skill at.
	/// </summary>

	protected virtual Vector3 GetAimTarget(GameUnit target)
	{
		return target.aimPosition;
	}

	/// <summary>
	/// Use the skill on the specified position.
	/// </summary>

	public virtual bool Use (Vector3 pos)
	{
		if (this && mUnit && mUnit.isMine && isUsable && CanUse(pos))
		{
			// Only the local player's ship pays resources; SubtractResources must fail without
			// side effects when the player cannot afford the cost.
			if (mUnit != MyPlayer.myShip || MyPlayer.SubtractResources(requiredResources))
			{
				OnUse(pos);
				// Deactivate runs before ResetCooldown, so the cooldown is set after any cooldown
				// started by OnDeactivate.
				Deactivate();
				ResetCooldown();
				return true;
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);

				if (mUnit.hudText != null)
					mUnit.hudText.AddLocalized("Missing resources", Color.yellow, 2f);
			}
		}
		return false;
	}

	/// <summary>
	/// Use the skill on the specified target.
	/// </summary>

	public virtual bool Use(GameUnit target)
	{
		if (this)
		{
			if (target == null) return false;
			// Ground-only skills reject airship targets outright instead of aiming at them.
			if (target is GameAirShip && groundTargetOnly) return false;
			return Use(GetAimTarget(target));
		}
		return false;
	}

	/// <summary>
	/// Use the skill on its own.
	/// </summary>

	protected virtual void OnUse(Vector3 pos) { OnActivate(); }

	/// <summary>
	/// Use the skill on the currently selected target.
	/// </summary>

	public virtual bool Use()
	{
		// Mouse's currently selected target
		if (this && GameTarget.instance != null)
		{
			// A selected unit takes priority over the selected ground position.
			if (GameTarget.instance.unit != null)
			{
				if (Use(GameTarget.instance.unit)) return true;
			}
			else if (Use(GameTarget.instance.position)) return true;
		}
		return false;
	}
}
