using UnityEngine;
using TNet;
using System.Collections;

/// <summary>
/// Load-out interactive game object.
/// </summary>

public class GameBuilding : GameUnit
{
	/// <summary>
	/// Both shaders are shared by every building and looked up once, by the first building to reach
	/// Start.
	/// </summary>
	static protected Shader mShader0;
	static protected Shader mShader1;

	[System.NonSerialized] protected Material mMat;
	[System.NonSerialized] protected float mConstruction = 0f;
	[System.NonSerialized] protected bool mCreated = false;
	public Renderer mainRenderer;
	public GameObject explosion;

	// Flattening
	[System.NonSerialized] protected bool mFlattenNeeded = false;
	[System.NonSerialized] protected Vector3 mFlattenPos;
	[System.NonSerialized] protected float mFlattenRadius;
	[System.NonSerialized] protected float mFlattenBorder;
	[System.NonSerialized] protected float mFlattenHeight;

	// All active buildings
	static public List<GameBuilding> list = new List<GameBuilding>();

	// Default building height
	[System.NonSerialized] float mHeight = 1f;

	/// <summary>
	/// Whether the building is actually "on"
	/// </summary>

	public override bool isActive { get { return (secondaryHealth == 1f) && (health > 0f); } }

	/// <summary>
	/// This is a map-worthy building.
	/// </summary>

	public override Visibility mapVisibility { get { return Visibility.OnceVisited; } }

	/// <summary>
	/// Map icon used to mark this unit on the map.
	/// </summary>

	public override string mapIcon { get { return "Map Icon - House"; } }

	/// <summary>
	/// What type of object is this?
	/// </summary>

	public override string unitType { get { return "Structure"; } }

	/// <summary>
	/// Faction color.
	/// </summary>

	Color factionColor { get { return GameConfig.GetFactionColor(factionID); } }

	/// <summary>
	/// Can the object be repaired by the specified unit?
	/// </summary>

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		// No repair of any kind while enemies are nearby or the building is in combat.
		if (enemiesNearby || isInCombat) return false;

		// Unfinished construction: hostile units can't help build, and below 35% construction each
		// repair costs stone unless the unit has no player.
		if (secondaryHealth < 1f)
		{
			if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile) return false;

			if (secondaryHealth < 0.35f)
			{
				int cost = Mathf.RoundToInt(1f * GameZone.itemCostMultiplier);
				return ((unit.player == null) || unit.player.HasResource("stone", cost));
			}
			return true;
		}

		// Reached only with construction complete, so only lost health makes the building
		// repairable. Below half health each repair costs stone.
		if (health < 1f || secondaryHealth < 1f)
		{
			if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile) return false;

			if (health < 0.5f)
			{
				int cost = Mathf.RoundToInt(1f * GameZone.itemCostMultiplier);
				return ((unit.player == null) || unit.player.HasResource("stone", cost));
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Repair the object if the conditions are right.
	/// </summary>

	public override void RepairTick (GameUnit source)
	{
		// The 0.35 and 0.5 thresholds match CanBeRepairedBy. Stone is charged only when the local
		// player's ship is the one repairing.
		if (health < 0.5f || secondaryHealth < 0.35f)
		{
			if (MyPlayer.myShip == source)
			{
				int cost = Mathf.RoundToInt(SkillRepair.resourceRequirement);

				if (MyPlayer.ModifyResource("stone", -cost, true) < cost)
				{
					source.hudText.Add(Localization.Format("Need resource", GameTools.GetResourceSymbol("stone")), Color.yellow, 0f);
				}
			}
		}
		// Each tick adds 4% to both health and construction; from zero that is 25 ticks to full.
		AdjustHP(0.04f, 0.04f, source, 1f);
	}

	/// <summary>
	/// Change faction.
	/// </summary>

	[RFC]
	protected override void OnFaction (int id)
	{
		factionID = id;
		TweenColor.Begin(mainRenderer != null ? mainRenderer.gameObject : gameObject, 1f, factionColor);
	}

	/// <summary>
	/// Add this unit to the list.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		// Enable and disable pair up, so the list holds only enabled buildings.
		list.Add(this);
	}

	/// <summary>
	/// Remove this unit from the list.
	/// </summary>

	protected override void OnDisable ()
	{
		base.OnDisable();
		list.Remove(this);
	}

	/// <summary>
	/// Set some default values.
	/// </summary>

	IEnumerator SetProperStats ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		// Stats are applied only after the channel join finishes.
		SetInitialStats();
	}

	/// <summary>
	/// Position the object properly.
	/// </summary>

	protected virtual void Start ()
	{
		StartCoroutine("SetProperStats");

		// Flatten the terrain beneath the building if this is the server or a standalone game
		if (mFlattenNeeded && GameZone.isReady) FlattenTerrain();

		// Find shaders
		if (mShader0 == null) mShader0 = Shader.Find("Windward/Diffuse Bump AO2");
		if (mShader1 == null) mShader1 = Shader.Find("Windward/Under Construction Bump AO2");

		// Set the initial construction value
		mConstruction = secondaryHealth;

		Renderer ren = mainRenderer ?? renderer;
		if (ren == null) ren = GetComponentInChildren<Renderer>();

		if (ren != null)
		{
			Bounds b = ren.bounds;
			// Top of the bounds above the pivot, e.g. bounds max y 7 with the pivot at 2 gives 5.
			// Scales the construction shader's _Height.
			mHeight = b.max.y - transform.position.y;
			mMat = ren.material;

			if (mMat != null)
			{
				mMat.color = factionColor;
			}

			// Runs once now so the first rendered frame already has the right shader and height.
			Update();
		}

		// Buildings already marked created (MarkCR) skip self-construction.
		if (!mCreated) StartCoroutine("SelfConstruct");
	}

	/// <summary>
	/// Self-constructing buildings are building themselves.
	/// </summary>

	protected IEnumerator SelfConstruct ()
	{
		while (!mCreated)
		{
			// Only the owner advances construction: 0.02 every half second, 50 steps or about 25
			// seconds from zero, paused during combat.
			yield return new WaitForSeconds(0.5f);

			if (TNManager.isJoiningChannel)
			{
				continue;
			}
			else if (tno.isMine)
			{
				if (secondaryHealth == 1f)
				{
					mCreated = true;
					// Saved, so players joining later also get the created flag and don't start
					// their own loop.
					tno.Send("MarkCR", Target.OthersSaved);
					break;
				}
				else if (!isInCombat)
				{
					// New building created locally
					AdjustHP(0f, 0.02f, null, 1f);
				}
			}
		}
	}

	/// <summary>
	/// Mark this structure as being constructed.
	/// </summary>

	[RFC]
	protected void MarkCR () {mCreated = true;}

	/// <summary>
	/// Update the material's construction value.
	/// </summary>

	protected override void Update ()
	{
		base.Update();

		if (mMat != null)
		{
			// Eases the shown construction toward the real value; at 60 fps it closes about 8% of
			// the gap per frame.
			mConstruction = Mathf.Lerp(mConstruction, secondaryHealth, Time.deltaTime * 5f);

			// The lerp only approaches its target, so it is snapped to exactly 1 once the building
			// is really complete.
			if ((mConstruction > 0.99f) && secondaryHealth == 1f)
			{
				mConstruction = 1f;
			}

			if (mConstruction < 1f)
			{
				if (mMat.shader != mShader1) mMat.shader = mShader1;
			}
			else if (mMat.shader != mShader0) mMat.shader = mShader0;

			// _Height is set only while the construction shader is in use.
			if (mMat.shader == mShader1)
			{
				mMat.SetFloat("_Height", mConstruction * mHeight);
			}
		}
	}

	/// <summary>
	/// Update the proper color.
	/// </summary>

	protected override void OnFactionChanged ()
	{
		// While joining a channel the color is applied at once rather than faded in.
		float time = TNManager.isJoiningChannel ? 0f : 1f;
		TweenColor.Begin(gameObject, time, factionColor);
	}

	/// <summary>
	/// Create a new building network object.
	/// </summary>

	static public void Create (string prefab, Vector3 pos, float angle, float radius, float border, int factionID, float construction = 0f)
	{
		// 14 must match the RCC(14) handler below. Argument order must match its parameters.
		TNManager.CreateEx(14, true, prefab, pos, angle, radius, border, factionID, construction);
	}

	/// <summary>
	/// If terrain flattening was requested, do it at this point.
	/// </summary>

	public void FlattenTerrain ()
	{
		if (mFlattenNeeded)
		{
			mFlattenNeeded = false;
			ZoneCreator.FlattenTerrain(mFlattenPos, mFlattenRadius, mFlattenBorder, mFlattenHeight, false, true, false);
		}
	}

	/// <summary>
	/// Network-side version of the callback.
	/// </summary>

	[RCC(14)]
	static GameObject OnCreateBuilding (GameObject prefab, Vector3 pos, float angle, float radius, float border, int factionID, float construction)
	{
		// Runs on every client for each building created.
		GameObject go = GameRoot.AddChild(prefab, pos, Quaternion.Euler(0f, angle, 0f));
		go.name = Localization.Get(prefab.name);

		GameBuilding comp = go.GetComponent<GameBuilding>();

		// Trees are invalidated over the full footprint, e.g. radius 5 plus border 3 clears 8.
		PlaceTrees.Invalidate(pos, radius + border);

		// Flattening is only recorded here. It runs in Start once the zone is ready, at the height
		// of the spawn position.
		if (radius > 0f || border > 0f)
		{
			comp.mFlattenNeeded = true;
			comp.mFlattenPos = pos;
			comp.mFlattenRadius = radius;
			comp.mFlattenBorder = border;
			comp.mFlattenHeight = pos.y;
		}

		// This invalidates the spots as well
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (t) t.InvalidateSpots();
		}

		if (comp != null)
		{
			comp.factionID = factionID;
			comp.secondaryHealth = construction;
			comp.health = 1f;
		}
		return go;
	}

	/// <summary>
	/// Initial stat values.
	/// </summary>

	virtual protected void SetInitialStats()
	{
		// Hull gets four times the points and armor gets the points, e.g. a multiplier of 2.4
		// rounds to 2, giving +8 hull and +2 armor.
		int challenge = GameZone.challengeLevel;
		int points = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(challenge));

		AdjustBaseStat(GameTools.statHull, points * 4);
		AdjustBaseStat(GameTools.statArmor, points);
	}

	/// <summary>
	/// To avoid duplicate code, executing HP modification here in just one place.
	/// </summary>

	override protected void OnAdjustHP (float primary, float secondary)
	{
		// Guard order matters: a building under construction ignores damage but still accepts
		// healing and construction.
		if (primary == 0f && secondary == 0f) return;

		// Anything other than 100% construction means the building reacts to damage differently
		if ((secondaryHealth < 1f) && (primary < 0f)) return;

		// If shields are down, negative primary changes are not possible
		if (primary < 0f && !canBeAttacked)
		{
			return;
		}

		float oldHealth  = health;
		float oldSHealth = secondaryHealth;

		float newHealth  = Mathf.Clamp01(oldHealth + primary);
		float newSHealth = Mathf.Clamp01(oldSHealth + secondary);

		if (oldHealth != newHealth || oldSHealth != newSHealth)
		{
			OnSetHP(newHealth, newSHealth);

			// A completed building at zero health is not destroyed. It resets to full health at
			// 35% construction, so isActive turns false until it is rebuilt.
			if (health == 0f && secondaryHealth == 1f)
			{
				if (MyPlayer.target == this) MyPlayer.target = null;
				OnSetHP(1f, 0.35f);

				// Sent after the reset, so others store the reset values rather than zero health.
				tno.Send(17, Target.OthersSaved, health, secondaryHealth);
				tno.Send("CreateExplosion", Target.All);
				AwardXP();

				if (onKill != null) onKill(this);
				RemoveAllBuffs();
				ResetKillCount();
			}
			else tno.Send(17, Target.OthersSaved, health, secondaryHealth);
		}
	}

	/// <summary>
	/// Create an explosion at the specified position.
	/// </summary>

	[RFC]
	protected void CreateExplosion ()
	{
		if (explosion != null)
		{
			GameObject pfb = Drararix.DynamicRoot.Create(explosion, transform.position, transform.rotation, false);
			Destroy(pfb, 4f);
		}
	}

	/// <summary>
	/// Apply direct damage.
	/// </summary>

	public override void ApplyDirectDamage (GameUnit source, float primary, float secondary, Projectile.Type type = default(Projectile.Type))
	{
		// Allies don't damage allies
		if (source != null && !CanApplyDamageFrom(source)) return;

		// Damage counts only while the building is active. Health is a 0–1 fraction, so damage is
		// divided by maxHealth.
		float mx = maxHealth;

		if (mx > 0f && isActive)
		{
			float reduction = 1f;
			float piercng = 1f;
			float mult = 1f;

			if (type != Projectile.Type.IgnoreDefense)
			{
				// Armor and piercing penetration
				reduction = GameTools.GetDamageReduction(GetStat(GameTools.statArmor, true));
				if (source != null) piercng = GameTools.GetDamageReduction(source.GetStat(GameTools.statPiercing, true));
				// Without a source the multiplier equals the reduction and the two cancel out.
				mult = (source != null) ? piercng : reduction;

				if (type == Projectile.Type.Corrosive)
				{
					// Corrosive ammo has been used
					if (source != null && (player == null || source.player != null))
					{
						// The armor debuff is applied only when the attacker has a player or this
						// unit has none.
						float armorMult = 0.35f * source.GetStat(GameTools.statDiplomacy, false);
						DebuffArmor debuff = GetBuff<DebuffArmor>(true);
						debuff.Refresh(armorMult, 3f);
					}

					// A negative reduction is moved halfway toward 1, e.g. -0.4 becomes 0.3.
					if (reduction < 0f) reduction = Mathf.Lerp(reduction, 1f, 0.5f);
				}
				else if (type == Projectile.Type.Explosive)
				{
					if (this is GameBuilding)
					{
						// Explosive hits deal 35% more to buildings.
						primary *= 1.35f;

						if (reduction < 0f) reduction = Mathf.Lerp(reduction, 1f, 0.5f);
					}
					else
					{
						if (reduction < 0f) reduction = Mathf.Lerp(reduction, 1f, 0.25f);
					}
				}
				// Reduction over piercing, e.g. 0.8 / 0.9 scales damage by about 0.89.
				primary *= (reduction / mult);
			}

			if (primary > 0f)
			{
				// Damage applies only to fully constructed buildings, e.g. 50 damage on 200 max
				// health takes 0.25 off health.
				if (secondaryHealth == 1f)
				{
					primary = GameConfig.AdjustDamage(primary, source, this);
					AdjustHP(-primary / mx, 0f, source, 1f);
				}
			}
		}
	}
}
