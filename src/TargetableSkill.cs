using UnityEngine;

/// <summary>
/// Skill aimed at a spot or a unit. Activating it puts a target marker (GameTarget) in the world
/// that follows the mouse or the right thumbstick, snaps to units as 'snapping' says, and turns
/// green where the skill can be used and yellow or red (with a reason) where it can't. Clicking
/// uses the skill on the marker; right-click or Escape cancels it.
/// </summary>

public abstract class TargetableSkill : GameSkill
{
	/// <summary>
	/// Target marker, while the skill is active.
	/// </summary>

	[System.NonSerialized] protected GameTarget mTarget;

	/// <summary>
	/// Why the skill can't be used on the marker right now (a localization key), or null.
	/// </summary>

	[System.NonSerialized] protected string mError;

	[System.NonSerialized] int mEliminationMask = -1;

	/// <summary>
	/// Closest distance the skill can reach.
	/// </summary>

	public virtual float minRange { get { return 0f; } }

	/// <summary>
	/// Farthest distance the skill can reach.
	/// </summary>

	public virtual float maxRange { get { return 10f; } }

	/// <summary>
	/// Lowest ground height the target spot may have (0 is sea level).
	/// </summary>

	public virtual float minHeight { get { return -1000f; } }

	/// <summary>
	/// Highest ground height the target spot may have.
	/// </summary>

	public virtual float maxHeight { get { return 1000f; } }

	/// <summary>
	/// Radius of the area the skill affects, which is also the size of the marker.
	/// </summary>

	public virtual float targetRadius { get { return 1f; } }

	/// <summary>
	/// Layers the marker follows the mouse on.
	/// </summary>

	public virtual string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }

	/// <summary>
	/// Layers that must have nothing within the target radius for the spot to be valid.
	/// </summary>

	public virtual string[] eliminationLayers { get { return null; } }

	/// <summary>
	/// Which units the marker snaps to.
	/// </summary>

	public virtual GameTarget.Snapping snapping { get { return GameTarget.Snapping.None; } }

	/// <summary>
	/// Prefab of the target marker.
	/// </summary>

	public virtual string highlightPrefabPath { get { return "Prefabs/Ground Target"; } }

	/// <summary>
	/// Whether a spot hidden by fog can't be targeted (unless the unit has true sight).
	/// </summary>

	public virtual bool isAffectedByFog { get { return true; } }

	/// <summary>
	/// Skill-specific check of the marker, after the general ones pass: set the marker's color and
	/// return why it can't be used (a localization key), or null if it can.
	/// </summary>

	protected virtual string OnUpdateTarget (GameTarget target) { return null; }

	/// <summary>
	/// Within reach: farther than 'minRange' and closer than 'maxRange' (squared distances).
	/// </summary>

	public override bool IsCloseEnoughSqr (float distance)
	{
		float min = minRange;
		float max = maxRange;
		return distance >= min * min && distance <= max * max;
	}

	/// <summary>
	/// The spot must be within reach, at an allowed height, visible and clear.
	/// </summary>

	public override bool CanUse (Vector3 pos) { return GetError(pos) == null; }

	/// <summary>
	/// Why the spot can't be targeted, or null.
	/// </summary>

	string GetError (Vector3 pos)
	{
		if (!IsCloseEnough(pos)) return "Too far";

		float ground = Mathf.Max(0f, GameTools.SampleHeight(pos));
		if (ground < minHeight || ground > maxHeight) return "Invalid location";

		if (isAffectedByFog && !mUnit.hasTrueSight && FogEffect.GetInfluence(pos) > 0.25f)
			return "Target not in view";

		string[] layers = eliminationLayers;

		if (layers != null && layers.Length > 0)
		{
			if (mEliminationMask == -1)
			{
				mEliminationMask = 0;
				foreach (string layer in layers) mEliminationMask |= (1 << LayerMask.NameToLayer(layer));
			}
			if (Physics.CheckSphere(pos, targetRadius, mEliminationMask)) return "Target blocked";
		}
		return null;
	}

	/// <summary>
	/// Put the target marker out.
	/// </summary>

	protected override void OnActivate ()
	{
		if (GameTarget.instance != null) GameTarget.instance.DestroySelf();
		mError = null;

		GameObject go = Drararix.DynamicRoot.Create(highlightPrefabPath);

		if (go == null)
		{
			Deactivate();
			return;
		}

		mTarget = go.AddMissingComponent<GameTarget>();
		mTarget.owner = this;
		mTarget.snapping = snapping;
		mTarget.size = targetRadius * 2f;
		mTarget.color = Color.red;
		mTarget.onUpdate = UpdateTarget;

		int mask = 0;
		string[] layers = raycastLayers;
		if (layers != null) foreach (string layer in layers) mask |= (1 << LayerMask.NameToLayer(layer));
		mTarget.layerMask = mask;
	}

	/// <summary>
	/// Check the marker's spot every frame and color it.
	/// </summary>

	void UpdateTarget (GameTarget target)
	{
		target.transform.position = target.position;
		mError = GetError(target.position);

		if (mError != null)
		{
			target.color = (mError == "Too far") ? Color.yellow : Color.red;
			return;
		}

		target.color = Color.green;
		mError = OnUpdateTarget(target);
	}

	/// <summary>
	/// A click uses the skill on the marker.
	/// </summary>

	protected override void OnGenericClick (GameObject go) { Use(); }

	/// <summary>
	/// Use the skill on the marker, unless the marker shows why it can't be.
	/// </summary>

	public override bool Use ()
	{
		if (mTarget != null && !string.IsNullOrEmpty(mError))
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null) mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
			return false;
		}
		return base.Use();
	}

	/// <summary>
	/// Using the skill doesn't activate it again (the general skill does); skills add their effect here.
	/// </summary>

	protected override void OnUse (Vector3 pos) { }

	/// <summary>
	/// Take the marker away. The cooldown starts only when the skill is actually used.
	/// </summary>

	protected override void OnDeactivate ()
	{
		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
		mError = null;
	}
}
