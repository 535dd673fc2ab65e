/*
 * Town placement skill. Activating it does not end it at once; instead OnActivate generates
 * candidate town spots. While active, Update keeps ground markers on spots near the unit, adding
 * them inside 15.2 units and removing them beyond 16.8. Markers turn green within 8 units of the
 * unit. A click there opens the town-creation window, which receives ResetCooldown as its
 * callback. With a controller, a clickable icon follows the marker nearest the player's ship, and
 * deactivation destroys all markers.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Skill used to build a town.
/// </summary>

public class SkillBuildTown : GameSkill
{
	/// <summary>
	/// Spots are added within 0.8 units less than this and removed beyond 0.8 units more, so
	/// markers near the edge do not flicker.
	/// </summary>
	const float showTargetDistance = 16f;
	const float skillBecomesUsableDistance = 8f;

	static Color validColor = new Color(0.3f, 1f, 0f);
	static Color invalidColor = new Color(1f, 0.3f, 0f);

	UnityEngine.GameObject mPrefab;
	UIClickableTarget mCT;
	/// <summary>
	/// Markers currently shown, one per town spot.
	/// </summary>
	List<Entry> mTargets = new List<Entry>();

	public override float baseCooldown { get { return 30f; } }
	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - House"; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			var air = mUnit as GameAirShip;
			return (air == null || !air.isFlying);
		}
	}

	/// <summary>
	/// Generate the towns and show the targets around the player's ship.
	/// </summary>

	protected override void OnActivate()
	{
		ProceduralTowns.instance.DetermineSpots();
		mPrefab = Resources.Load<UnityEngine.GameObject>("Prefabs/Ground Target");
	}

	/// <summary>
	/// Generic click away from any target -- indicate that the location is invalid.
	/// </summary>

	protected override void OnGenericClick(UnityEngine.GameObject go)
	{
		// Reached only for releases outside the UI while this skill is active. Anything but a
		// marker counts as an invalid location.
		if (go == null || go.GetComponent<ClickableTarget>() == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);

			if (mUnit.hudText != null)
				mUnit.hudText.AddLocalized("Invalid location", Color.yellow, 2f);
		}
	}

	/// <summary>
	/// Remove all target markers when deactivated.
	/// </summary>

	protected override void OnDeactivate()
	{
		for (int i = 0; i < mTargets.size; ++i) mTargets[i].target.DestroySelf();
		mTargets.Clear();

		if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	/// <summary>
	/// Periodic update: refresh the targets around the player ship.
	/// </summary>

	protected override void Update ()
	{
		// The base call clears the active skill if the unit became inactive, so the check below
		// stops the update after that.
		base.Update();

		if (GameSkill.activeSkill != this)
			return;

		Vector3 pos = mUnit.position;
		float maxTargetDist = showTargetDistance + 0.8f;
		float playerTownDist = showTargetDistance - 0.8f;
		// Squared for comparison with SqrMagnitude: 16.8 squared is 282.24, and 15.2 squared is
		// 231.04.
		maxTargetDist *= maxTargetDist;
		playerTownDist *= playerTownDist;

		// Remove all farther-away targets
		for (int i = 0; i < mTargets.size; )
		{
			Entry ent = mTargets[i];
			float d = Vector3.SqrMagnitude(ent.spot.pos - pos);

			if (d > maxTargetDist)
			{
				mTargets.RemoveAt(i);
				ent.target.DestroySelf();
			}
			else ++i;
		}

		// Add all missing targets
		var spots = ProceduralTowns.instance.spots;

		for (int i = 0; i < spots.size; ++i)
		{
			ProceduralTowns.TownSpot spot = spots[i];
			float d = Vector3.SqrMagnitude(spot.pos - pos);
			if (d < playerTownDist) AddSpot(spot);
		}

		Entry nearest = null;

		// Distances here are measured from the player's ship, not from the skill's unit.
		if (UICamera.currentScheme == UICamera.ControlScheme.Controller && MyPlayer.ship != null)
		{
			var shipPos = MyPlayer.ship.position;
			float minDist = float.MaxValue;

			for (int i = 0; i < mTargets.size; ++i)
			{
				var ent = mTargets[i];
				float d = Vector3.SqrMagnitude(ent.spot.pos - shipPos);
				if (d < minDist)
				{
					minDist = d;
					nearest = ent;
				}
			}
		}

		if (nearest != null)
		{
			if (mCT != null)
			{
				// Keeps the existing icon when it already points at the nearest marker, and
				// otherwise rebuilds it.
				if (mCT.target == nearest.go.transform) return;
				mCT.DestroySelf();
			}

			mCT = UIClickableTarget.Create(nearest.go.transform, skillIcon);
			mCT.onClick = nearest.target.OnClickIcon;
		}
		else if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	/// <summary>
	/// Add a new target at the specified position.
	/// </summary>

	void AddSpot (ProceduralTowns.TownSpot spot)
	{
		// A spot that already has a marker is skipped, since Update offers every spot in range
		// each frame.
		for (int i = 0; i < mTargets.size; ++i)
			if (mTargets[i].spot == spot)
				return;

		Vector3 pos = spot.pos;
		// The marker is placed on the ground height at the spot.
		pos.y = GameTools.SampleHeight(pos);

		Entry ent = new Entry();
		ent.spot = spot;
		ent.go = GameRoot.AddChild(mPrefab);
		ent.go.transform.position = pos;
		ent.target = NGUITools.AddMissingComponent<ClickableTarget>(ent.go);
		ent.target.onUpdate = OnTargetUpdate;
		ent.target.onClick = OnTargetClick;
		ent.target.icon = skillIcon;
		// Colours the new marker at once instead of waiting for the next update.
		OnTargetUpdate(ent.target);
		mTargets.Add(ent);
	}

	/// <summary>
	/// Update icon colors and closeness.
	/// </summary>

	void OnTargetUpdate (ClickableTarget target)
	{
		Vector3 pos = target.transform.position;
		pos.y = 0f;
		float dist = GameTools.GetFlatDistance(pos, mUnit.position);
		bool isNear = (dist < skillBecomesUsableDistance);

		target.color = isNear ? SkillBuildTown.validColor : SkillBuildTown.invalidColor;

		// isClose is set within 8 units but cleared only beyond 8.4, so between 8 and 8.4 it keeps
		// its last value.
		if (!isNear)
		{
			// Must be noticeably further than the "is near" radius
			if (target.isClose && dist > 8.4f)
				target.isClose = false;
		}
		else target.isClose = isNear;
	}

	/// <summary>
	/// Handle clicks.
	/// </summary>

	void OnTargetClick (ClickableTarget target)
	{
		Vector3 pos = target.transform.position;
		pos.y = 0f;
		float dist = GameTools.GetFlatDistance(pos, mUnit.position);

		if (dist > skillBecomesUsableDistance)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			mUnit.hudText.AddLocalized("Too far", Color.yellow, 2f);
		}
		else
		{
			// Deactivating first removes all markers before the window opens.
			Deactivate();

			// The cooldown starts only through the window's callback, not here.
			if (UIGameWindow.ShowCreateTown(pos, ResetCooldown))
			{
				MyPlayer.myShip.ForceBrake();
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				mUnit.hudText.AddLocalized("Invalid location", Color.yellow, 2f);
			}
		}
	}

	/// <summary>
	/// Used internally.
	/// </summary>

	class Entry
	{
		/// <summary>
		/// The spot this marker was made for; AddSpot compares it to avoid duplicates.
		/// </summary>
		public ProceduralTowns.TownSpot spot;
		public UnityEngine.GameObject go;
		public ClickableTarget target;
	}
}
