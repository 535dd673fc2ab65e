using UnityEngine;
using TNet;

/// <summary>
/// Base class for all units and structures in the game.
/// </summary>

public abstract class GameUnit : TNBehaviour
{
	/// <summary>
	/// Map visibility rules.
	/// </summary>

	public enum Visibility
	{
		Never = 0,
		OnceVisited = 1,
		LineOfSight = 2,
		Landmark = 3,
	}

	/// <summary>
	/// Generic unit notification.
	/// </summary>

	public delegate void UnitCallback (GameUnit unit);

	/// <summary>
	/// Provider prefab for hit effect.
	/// </summary>

	public string hitEffectPrefab = "Prefabs/Hit Effect";

	/// <summary>
	/// Different stat lists.
	/// </summary>

	[System.NonSerialized] public System.Collections.Generic.List<NamedInt> baseStats = new System.Collections.Generic.List<NamedInt>(); // base stats depend only on the level of the unit
	[System.NonSerialized] public System.Collections.Generic.List<NamedInt> buffStats = new System.Collections.Generic.List<NamedInt>(); // buff stats adjust the base stats
	[System.NonSerialized] public System.Collections.Generic.List<NamedInt> finalStats = new System.Collections.Generic.List<NamedInt>(); // final stat = base stat + total of buff modifiers

	/// <summary>
	/// Current health values.
	/// </summary>

	[System.NonSerialized] [Range(0f, 1f)] public float health = 1f; // current health: 0-1 (where 1 is 100%)
	[System.NonSerialized] [Range(0f, 1f)] public float secondaryHealth = 1f; // secondary health: 0-1 (where 1 is 100%). For ship it's support equipment

	/// <summary>
	/// Faction this target belongs to.
	/// </summary>
	public int factionID;

	/// <summary>
	/// Ship's player.
	/// </summary>
	
	[HideInInspector] public GamePlayer player;

	/// <summary>
	/// Transform in the center of the target where the ship should be aiming when the target is locked on.
	/// </summary>

	public Transform aimTarget;

	/// <summary>
	/// HUD associated with this unit.
	/// </summary>

	[System.NonSerialized] public UIGameUnitHud hud;

	/// <summary>
	/// If set in the future, the unit remains visible on the map until then.
	/// </summary>

	[System.NonSerialized] public float forceVisibleOnMap;

	/// <summary>
	/// Whether a ship was found close to this unit during the last sight update.
	/// </summary>

	[System.NonSerialized] public bool shipNearby;

	/// <summary>
	/// Hit effect instance.
	/// </summary>

	[System.NonSerialized] ParticleSystem mHitEffect;

	/// <summary>
	/// Whether this target has been discovered by players.
	/// </summary>
	
	[System.NonSerialized] protected bool mDiscovered = false;

	[System.NonSerialized] bool mIsQuestUnit;
	[System.NonSerialized] float mNextQuestCheck;

	/// <summary>
	/// All targets.
	/// </summary>

	static public TNet.List<GameUnit> list = new TNet.List<GameUnit>();

	/// <summary>
	/// Icon used to represent this unit on the map.
	/// </summary>

	public abstract string mapIcon { get; }

	/// <summary>
	/// How this unit is shown on the map.
	/// </summary>

	public abstract Visibility mapVisibility { get; }

	/// <summary>
	/// Type of the unit.
	/// </summary>

	public abstract string unitType { get; }

	/// <summary>
	/// Find the specified unit.
	/// </summary>

	static public GameUnit Find (int id)
	{
		TNObject obj = TNObject.Find((uint)id);
		return (obj != null) ? obj.GetComponent<GameUnit>() : null;
	}

	/// <summary>
	/// Find the specified unit.
	/// </summary>

	static public GameUnit Find (uint id)
	{
		TNObject obj = TNObject.Find(id);
		return (obj != null) ? obj.GetComponent<GameUnit>() : null;
	}

	/// <summary>
	/// Find the target with the specified name.
	/// </summary>

	static public GameUnit Find (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < list.size; ++i)
		{
			if (list.buffer[i].name == name)
				return list.buffer[i];
		}
		return null;
	}

	/// <summary>
	/// Particle system spawned to represent the hit effect.
	/// </summary>

	public ParticleSystem hitEffectSystem
	{
		get
		{
			// When loading the prefab fails, its name is cleared so the load is not retried on
			// every access.
			if (mHitEffect == null && !string.IsNullOrEmpty(hitEffectPrefab))
			{
				mHitEffect = UnityTools.AddChild<ParticleSystem>(gameObject, hitEffectPrefab, null);

				if (mHitEffect == null)
				{
					hitEffectPrefab = null;
				}
			}
			return mHitEffect;
		}
	}

	/// <summary>
	/// Whether this ship is owned by the local player.
	/// </summary>

	public virtual bool isMine { get { return tno.isMine; } }

	/// <summary>
	/// The player who owns this object.
	/// </summary>

	public virtual int ownerID { get { return tno.ownerID; } }

	/// <summary>
	/// Rename this object.
	/// </summary>

	public void Rename (string newName)
	{
		if (!string.IsNullOrEmpty(newName) && name != newName)
			tno.Send("SetName", Target.AllSaved, newName);
	}

	/// <summary>
	/// Change the name on all players.
	/// </summary>

	[RFC] protected virtual void SetName (string newName)
	{
		name = newName;
		if (hud != null) hud.UpdateNameTag();
	}

	/// <summary>
	/// Reserved until the point this unit is discovered by the player (nearby). Once true, mDiscovered should be used instead.
	/// </summary>

	public bool discoveredByPlayer
	{
		get
		{
			// If this target has a direct reference to the player, however unlikely, then it should always be discovered
			if (player != null) return true;
			return mDiscovered;
		}
		set
		{
			// Discovery only goes from false to true. It is broadcast once, and the experience
			// handler runs on every client.
			if (value && !mDiscovered)
			{
				mDiscovered = true;
				tno.Send("SetDisc", Target.OthersSaved, true);
				tno.Send("DiscoveryXP", Target.All);
			}
		}
	}

	[RFC] protected void SetDisc (bool val) { mDiscovered = val; }
	[RFC] protected void DiscoveryXP () { OnDiscover(); }
	protected virtual void OnDiscover () { }

	/// <summary>
	/// Critical strike chance of this unit.
	/// </summary>

	public float critChance { get { return GameTools.GetCritChance(GetStat(GameTools.statCrit, true) + Mathf.Min(10, killCount)); } }

	/// <summary>
	/// Whether the next shot will crit.
	/// </summary>

	public bool doCrit { get { return Random.value < critChance; } }

	/// <summary>
	/// It it currently under the influence of the specified buff?
	/// </summary>
	public bool HasBuff<T> () where T : Buff
	{
		System.Type t = typeof(T);

		for (int i = 0; i < mActiveBuffs.size; ++i)
		{
			// The type list only records registration. The component must still exist and be
			// active.
			if (mActiveBuffs.buffer[i] == t)
			{
				Buff buff = (GetComponent(t) as Buff);
				return (buff != null && buff.isActive);
			}
		}
		return false;
	}

	/// <summary>
	/// If it's currently under the influence of the specified buff, then returns a reference to it.
	/// </summary>

	public T GetBuff<T> (bool createIfMissing = false) where T : Buff
	{
		System.Type t = typeof(T);

		for (int i = 0; i < mActiveBuffs.size; ++i)
		{
			if (mActiveBuffs.buffer[i] == t)
			{
				Buff buff = (GetComponent(t) as Buff);

				if (buff != null)
				{
					// With createIfMissing, a registered but inactive buff is returned for reuse
					// instead of adding a duplicate component.
					if (createIfMissing || buff.isActive) return (T)buff;
				}
			}
		}

		// Unregistered or missing buffs get a fresh component.
		if (createIfMissing) return gameObject.AddComponent<T>();
		return null;
	}

	[System.NonSerialized] TNet.List<BuffEntry> mSyncdBuffs = new TNet.List<BuffEntry>();
	[System.NonSerialized] TNet.List<System.Type> mActiveBuffs = new TNet.List<System.Type>();

	/// <summary>
	/// Register a buff.
	/// </summary>

	public void RegisterBuff (System.Type t)
	{
		for (int i = 0; i < mActiveBuffs.size; ++i)
		{
			if (mActiveBuffs.buffer[i] == t) return;
		}
		mActiveBuffs.Add(t);
	}

	/// <summary>
	/// Having a buff has been turned off. Remove it from the list.
	/// </summary>

	public void UnregisterBuff (System.Type t)
	{
		mActiveBuffs.Remove(t);
	}

	/// <summary>
	/// Scrolling text notification management.
	/// </summary>

	public HUDText hudText { get { return (hud != null) ? hud.hudText : null; } }

	/// <summary>
	/// Unique ID of the unit.
	/// </summary>

	public int id { get { return (int)tno.uid; } }

	/// <summary>
	/// Whether this target is a boss.
	/// </summary>

	public virtual bool isBoss { get { return false; } }

	/// <summary>
	/// Convenience reference to the object's position.
	/// </summary>

	public Vector3 position { get { return transform.position; } }

	/// <summary>
	/// Position the turret should aim at.
	/// </summary>

	public Vector3 aimPosition { get { return aimTarget != null ? aimTarget.position : position; } }

	/// <summary>
	/// Point in space used to determine whether something is within the sight range. Used for large ships.
	/// </summary>
	
	public virtual Vector3 proximityCenter { get { return transform.position; } }

	/// <summary>
	/// Whether the unit is currently active.
	/// </summary>

	public virtual bool isActive { get { return (health > 0f); } }

	/// <summary>
	/// Whether this unit can be attacked.
	/// </summary>

	public virtual bool canBeAttacked { get { return true; } }

	/// <summary>
	/// Effective hit points of this unit.
	/// </summary>

	public virtual float maxHealth { get { return GameTools.HullToHealth(GetStat(GameTools.statHull, true)); } }

	/// <summary>
	/// Amount of secondary health this ship has (e.g. support points).
	/// </summary>
	
	public virtual float maxSupport { get { return GetStat(GameTools.statDiplomacy, true); } }

	/// <summary>
	/// Maximum amount of damage this unit can dish out.
	/// </summary>
	
	public virtual float maxDamage { get { return GetStat(GameTools.statDamage, true); } }

	/// <summary>
	/// Whether this unit is also flagged as a quest unit.
	/// </summary>

	public bool isQuestUnit
	{
		get
		{
			// Quest membership is rescanned at most once a second, and the cached result is used
			// in between.
			if (mNextQuestCheck < Time.time)
			{
				mIsQuestUnit = false;
				mNextQuestCheck = Time.time + 1f;

				for (int i = 0; i < Quest.list.size; ++i)
				{
					Quest q = Quest.list.buffer[i];
					if (q == null) continue;
					if (q.targetUnit == this)
					{
						mIsQuestUnit = true;
						break;
					}
				}
			}
			return mIsQuestUnit;
		}
	}

	/// <summary>
	/// Specialized logic for quest units. They should remain invisible until the player is the closest nearby.
	/// </summary>

	public bool isUndiscoveredQuestUnit { get { return (!discoveredByPlayer && isQuestUnit); } }

	/// <summary>
	/// Whether there's a player present nearby.
	/// </summary>

	public bool isPlayerClose
	{
		get
		{
			if (player != null) return true;

			List<GameUnit> sight = sightRangeList;

			for (int i = 0; i < sight.size; ++i)
			{
				GameUnit unit = sight[i];
				if (!unit) continue;
				if (unit.player != null) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whethe there's some other player close.
	/// </summary>

	public bool isOtherPlayerClose
	{
		get
		{
			List<GameUnit> sight = sightRangeList;

			for (int i = 0; i < sight.size; ++i)
			{
				GameUnit unit = sight[i];
				if (!unit) continue;
				if (unit.player != null) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether this unit is a target of my current personal quest.
	/// </summary>

	public bool isMyQuestUnit
	{
		get
		{
			for (int i = 0; i < Quest.list.size; ++i)
			{
				Quest q = Quest.list.buffer[i];

				if (q == null) continue;
				if (q.unit != MyPlayer.myShip) continue;

				if (q.targetUnit == this)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether it's visible on the map based on its visibility and fog of war settings.
	/// </summary>

	public bool isVisibleOnTheMap
	{
		get
		{
			if (forceVisibleOnMap > Time.time) return true;
			if (MyPlayer.myShip == this) return true;
			Visibility vis = mapVisibility;

			if (vis == Visibility.Never) return false;
			if (vis == Visibility.Landmark) return true;

			// Stealthed units are hidden from the map unless forced visible or owned by the local
			// player.
			if (this.HasBuff<BuffStealth>()) return false;

			// Units flying the white flag in a contested zone are not shown
			if (GameZone.isContested && GameZone.regionType == GameZone.RegionType.World)
			{
				if (HasBuff<BuffWhiteFlag>())
					return false;
			}

			// Quest units stay hidden until the player is close
			if (isUndiscoveredQuestUnit)
				return !(this is GameShip);

			Vector3 pos = position;

			// Once visited, always visible on the map
			if ((vis == Visibility.OnceVisited && FOWSystem.IsExplored(pos)) ||

				// Visible on the map only if it's in view
				(vis == Visibility.LineOfSight && FOWSystem.IsVisible(pos)))
				return true;

			return false;
		}
	}

	/// <summary>
	/// Max range at which this unit will choose to engage in battle.
	/// </summary>

	public virtual float sightRange
	{
		get
		{
			float sight = 18f;

			if (player == null)
			{
				int val = GameZone.challengeLevel;
				// Challenge levels are capped at 13, and sight grows faster above level 8.
				// Example: level 10 gives 18+3+2=23, which is clamped to 22.
				if (val > 13) val = 13;
				sight += val * 0.3f;
				if (val > 8) sight += val - 8;
				if (sight > 22f) sight = 22f;
			}
			return sight;
		}
	}

	/// <summary>
	/// How eager to attack this unit is. 1 is default. Higher than 1 to engage from further away.
	/// </summary>

	public virtual float aggroFactor { get { return 1f; } }

	/// <summary>
	/// Whether this unit has recently been engaged with in combat.
	/// </summary>

	public bool isInCombat
	{
		get
		{
			if (!canBeAttacked) return false;
			if (mIsInCombat || HasBuff<BuffInCombat>()) return true;
			return false;
		}
		set
		{
			if (value && isActive && canBeAttacked)
			{
				BuffInCombat buff = GetBuff<BuffInCombat>(true);
				// Setting the flag keeps combat going for at least 2 seconds, and never shortens a
				// longer one.
				if (buff.duration < 2f) buff.duration = 2f;
			}
		}
	}

	[System.NonSerialized] protected float mProximityUpdate = 0f;
	[System.NonSerialized] protected List<GameUnit> mWeaponRange = new List<GameUnit>();
	[System.NonSerialized] protected List<GameUnit> mSightRange = new List<GameUnit>();
	[System.NonSerialized] protected bool mIsInCombat = false;
	[System.NonSerialized] protected bool mFriendsNearby = false;
	[System.NonSerialized] protected bool mEnemiesNearby = false;
	[System.NonSerialized] protected int mKillCount = 0;
	[System.NonSerialized] protected float mGlobalCooldown = 0f;
	[System.NonSerialized] protected Collider[] mCols;

	/// <summary>
	/// Whether there are any enemies nearby.
	/// </summary>
	
	public bool enemiesNearby { get { return mEnemiesNearby; } }

	/// <summary>
	/// Whether there are any friends nearby.
	/// </summary>

	public bool friendsNearby { get { return mFriendsNearby; } }

	/// <summary>
	/// Whether there's a faction nearby.
	/// </summary>

	public bool HasFactionNearby (int faction)
	{
		List<GameUnit> sight = sightRangeList;

		for (int b = 0; b < sight.size; ++b)
		{
			GameUnit u = sight.buffer[b];
			if (u != null && u.factionID == faction) return true;
		}
		return false;
	}

	/// <summary>
	/// How powerful is this ship by itself?
	/// </summary>

	public float soloBalanceOfPower
	{
		get
		{
			if (!isActive || !canBeAttacked) return 0f;
			// Guard towers start at 6.5 and ships at 1, each scaled by health and boosted by
			// kills.
			if (this is GuardTower) return health * (6.5f + killCount);
			return health * (1f + killCount);
		}
	}

	/// <summary>
	/// Effective balance of power for this ship, including its remaining health.
	/// </summary>

	public float alliedBalanceOfPower
	{
		get
		{
			float bop = soloBalanceOfPower;
			List<GameUnit> sight = sightRangeList;

			for (int b = 0; b < sight.size; ++b)
			{
				GameUnit u = sight.buffer[b];
				// Friendly neighbors add their power and hostile ones subtract theirs. Example: 2
				// on our side, plus 1.5 friendly, minus 3 hostile, gives 0.5.
				GameConfig.Reaction reaction = GameConfig.GetReaction(this, u);
				if (reaction == GameConfig.Reaction.Friendly)
				{
					bop += u.soloBalanceOfPower;
				}
				else if (reaction == GameConfig.Reaction.Hostile)
				{
					bop -= u.soloBalanceOfPower;
				}
			}
			return bop;
		}
	}

	/// <summary>
	/// Whether this unit can repair itself.
	/// </summary>

	public bool canRepairSelf { get { return CanBeRepairedBy(this); } }

	/// <summary>
	/// Whether this unit is equipped with a true sight skill.
	/// </summary>

	public bool hasTrueSight { get { return HasBuff<BuffSight>(); } }

	/// <summary>
	/// Amount of experience this unit is worth.
	/// </summary>

	public virtual float xp
	{
		get
		{
			// Example: hull 300 and damage 200 give (300+200-100)×0.15 = 60. The result is never
			// below 15, and only faction-0 units get the multiplier, rounded.
			float xp = GameTools.HealthToHull(maxHealth) + maxDamage - 100f;
			xp *= 0.15f;
			if (xp < 15f) xp = 15f;

			if (factionID == 0)
			{
				xp = Mathf.RoundToInt(xp * GameConfig.experienceMultiplier);
			}
			return xp;
		}
	}

	/// <summary>
	/// Number of units killed by this one.
	/// </summary>
	
	public int killCount
	{
		get
		{
			return mKillCount;
		}
		set
		{
			if (mKillCount != value)
			{
				// While joining a channel the value is set locally instead of being sent, which
				// avoids broadcasting during the initial sync.
				if (TNManager.isJoiningChannel) mKillCount = value;
				else tno.Send("OnKillCount", Target.AllSaved, value);
			}
		}
	}

	/// <summary>
	/// Whether the unit can apply the damage coming from the given source.
	/// </summary>

	public bool CanApplyDamageFrom (GameUnit source)
	{
		if (!canBeAttacked) return false;
		if (source == this) return true;
		// Damage from non-hostile sources is refused. Self-damage is always allowed.
		if (source != null && GameConfig.GetReaction(this, source) != GameConfig.Reaction.Hostile) return false;
		GameConfig.DamageApplication da = GameConfig.damageApplication;
		// The damage application mode decides who applies damage: the host, the source's owner (or
		// the host when there is no source), or this unit's owner.
		if (da == GameConfig.DamageApplication.Host) return TNManager.isHosting;
		if (da == GameConfig.DamageApplication.Source) return source != null ? source.isMine : TNManager.isHosting;
		return isMine;
	}

	/// <summary>
	/// Call this function to increase the unit's kill count.
	/// </summary>

	public void IncreaseKillCount (GameUnit kill)
	{
		if (this != kill && kill != null)
		{
			// Killing one of your own ships is not worthy of experience
			bool victimWasAPlayer = (kill.player != null && kill.player != player);

			if (victimWasAPlayer && player != null)
			{
				string vic = "[" + NGUIText.EncodeColor(GameConfig.GetFactionTextColor(factionID)) + "]" + player.name + "[-]";
				string vtm = "[" + NGUIText.EncodeColor(GameConfig.GetFactionTextColor(kill.factionID)) + "]" + kill.player.name + "[-]";
				tno.Send("OnKillMsg", Target.All, vic, vtm);
			}

			if (isMine)
			{
				OnKill(victimWasAPlayer);
			}
			else
			{
				// Kill rewards are processed on the owner of the killer, since the owner runs
				// OnKill.
				tno.Send("OnKill", ownerID, victimWasAPlayer);
			}
		}
	}

	/// <summary>
	/// Player vs player messages are relayed through this callback.
	/// </summary>

	public delegate void OnKillCallback (string victor, string victim);

	/// <summary>
	/// Kill callback.
	/// </summary>

	static public UnitCallback onKill;

	/// <summary>
	/// PvP kill message callback.
	/// </summary>

	public OnKillCallback onKillMsg;

	/// <summary>
	/// Received PvP kill notification.
	/// </summary>

	[RFC] protected void OnKillMsg (string victor, string victim)
	{
		UIStatusBar.Show(Localization.Format("PvP Kill", victim, victor));
		if (onKillMsg != null) onKillMsg(victor, victim);
	}

	private float mLastKill = 0f;

	/// <summary>
	/// Received kill message.
	/// </summary>

	[RFC] protected void OnKill (bool victimWasAPlayer)
	{
		if (player != null) player.summaryKills++;

		if (MyPlayer.myShip == this)
		{
			int kills = Steam.IncrementStat("kills", false);
			if (kills > 4) Steam.UnlockAchievement("Pirate5", false);
			if (kills > 99) Steam.UnlockAchievement("Pirate100", false);
			else if (kills == 25) Steam.ShowAchievementProgress("Pirate100", kills, 100, false);
			else if (kills == 50) Steam.ShowAchievementProgress("Pirate100", kills, 100, false);
			else if (kills == 75) Steam.ShowAchievementProgress("Pirate100", kills, 100, false);
			Steam.SyncStatsAndAchievements();

			// Two kills less than a second apart unlock Double Kill. mLastKill only updates when
			// no double kill happened.
			if (Time.time - mLastKill < 1f)
			{
				Steam.UnlockAchievement("Double Kill", true);
			}
			else mLastKill = Time.time;

			if (victimWasAPlayer) Steam.UnlockAchievement("Ganker", true);

			// The Invincible achievement needs full health and no non-hostile active unit nearby.
			if (health == 1f)
			{
				bool inFight = true;
				List<GameUnit> sight = sightRangeList;

				for (int i = 0; i < sight.size; ++i)
				{
					GameUnit u = sight[i];
					if (u && u.isActive && u.canBeAttacked && GameConfig.GetReaction(u, this) != GameConfig.Reaction.Hostile)
					{
						inFight = false;
						break;
					}
				}

				if (inFight) Steam.UnlockAchievement("Invincible", true);
			}
		}

		// This count is separate from the summary kill tracking above and feeds crit chance and
		// balance of power.
		++mKillCount;
		// Others get the new count as a saved message, so players who join later see it too.
		tno.Send("OnKillCount", Target.OthersSaved, mKillCount);
		OnKillNotification();

		if (MyPlayer.myShip == this && mKillCount > 5)
			Steam.UnlockAchievement("Skull", true);
	}

	/// <summary>
	/// Notification that the unit just killed something.
	/// </summary>

	protected virtual void OnKillNotification () { }

	/// <summary>
	/// Reset the unit's kill count to zero.
	/// </summary>

	public void ResetKillCount ()
	{
		if (isMine)
		{
			OnClearKills();
		}
		else
		{
			tno.Send("OnClearKills", TNManager.GetPlayer(ownerID));
		}
	}

	/// <summary>
	/// Reset the unit's kill count to zero.
	/// </summary>

	[RFC] protected void OnClearKills ()
	{
		if (mKillCount != 0)
		{
			mKillCount = 0;
			tno.Send("OnKillCount", Target.OthersSaved, 0);
		}
	}

	/// <summary>
	/// Kill count has been updated.
	/// </summary>

	[RFC] protected void OnKillCount (int val) { mKillCount = val; }

	/// <summary>
	/// Whether the specified unit is within this unit's sight range.
	/// </summary>

	public bool InProximityTo (GameUnit unit)
	{
		if (unit != null)
		{
			List<GameUnit> sight = sightRangeList;

			for (int i = 0; i < sight.size; ++i)
			{
				if (sight[i] == unit) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Cooldown management for skills that can take a long time to apply.
	/// </summary>

	class CooldownEntry
	{
		public string skillName;
		public float cooldown;
		public float totalCooldown;
		public float progress;
	}

	TNet.List<CooldownEntry> mList = new TNet.List<CooldownEntry>();

	/// <summary>
	/// Global cooldown value.
	/// </summary>

	public float globalCooldown
	{
		get
		{
			return mGlobalCooldown;
		}
		set
		{
			mGlobalCooldown = value;
		}
	}

	/// <summary>
	/// Cached list of colliders under the game unit.
	/// </summary>

	public Collider[] colliders
	{
		get
		{
			if (mCols == null) mCols = GetComponentsInChildren<Collider>();
			return mCols;
		}
	}

	/// <summary>
	/// Get a list of nearby units that this unit can see.
	/// </summary>

	public List<GameUnit> sightRangeList
	{
		get
		{
			float time = Time.time;
			if (mProximityUpdate < time)
				UpdateSight(time);
			return mSightRange;
		}
	}

	/// <summary>
	/// Get a list of nearby units that this unit is in range of attacking.
	/// </summary>

	public List<GameUnit> weaponsRangeList
	{
		get
		{
			float time = Time.time;
			if (mProximityUpdate < time)
				UpdateSight(time);
			return mWeaponRange;
		}
	}

	/// <summary>
	/// Notification that this unit has just been discovered.
	/// </summary>

	protected virtual void OnDiscovered () { }

	static TNet.List<float> mTempSightDistance = new TNet.List<float>();
	static TNet.List<float> mTempWeaponDistance = new TNet.List<float>();

	/// <summary>
	/// Insert the specified unit into the list in sorted order.
	/// </summary>

	static void Insert (List<GameUnit> unitList, List<float> distList, GameUnit unit, float distance)
	{
		for (int b = 0; b < distList.size; ++b)
		{
			// The lists stay sorted nearest first. Equal distances keep their insertion order.
			if (distList[b] > distance)
			{
				unitList.Insert(b, unit);
				distList.Insert(b, distance);
				return;
			}
		}

		unitList.Add(unit);
		distList.Add(distance);
	}

	/// <summary>
	/// Update lists of nearby units.
	/// </summary>

	void UpdateSight (float time)
	{
		shipNearby = false;
		mIsInCombat = false;
		mEnemiesNearby = false;
		mFriendsNearby = false;
		// The 0.3 to 0.4 second random delay spreads proximity scans across frames so that units
		// spawned together do not all rescan on the same frame. Both range lists are cached until
		// this time passes.
		mProximityUpdate = time + Random.Range(0.3f, 0.4f);
		mWeaponRange.Clear();
		mSightRange.Clear();
		mTempSightDistance.Clear();
		mTempWeaponDistance.Clear();

		Vector3 center = proximityCenter;
		bool hasTrueSight = this.hasTrueSight;

		// Despite its name, this flag is true when the unit stands outside thick fog (influence
		// below 0.25) or has true sight. Only then can it pick fights.
		bool unitIsInFog = hasTrueSight || (FogEffect.GetInfluence(position) < 0.25f);
		bool canSeeUnits = unitIsInFog;

		float aggroFactor = this.aggroFactor;
		float sightRange = this.sightRange;
		bool canFight = (canBeAttacked && isActive);

		if (sightRange > 0f)
		{
			bool friendlyIsInCombat = false;

			for (int i = 0; i < list.size; ++i)
			{
				GameUnit unit = list.buffer[i];
				if (unit == this) continue;

				if (unit.HasBuff<BuffInvisibility>()) continue;

				// This is a squared distance on the horizontal plane. Every range check below
				// compares it against a squared range.
				float distance = GameTools.GetFlatSqrDistance(unit.proximityCenter, center);

				// Indicate that there is a ship nearby, regardless of the sight range
				if (distance < 324 && unit is GameShip)
					shipNearby = true;

				// If within sight range, add it to the list
				if (distance < sightRange * sightRange)
				{
					// Players of the default specialization are treated as being closer than they are
					if (!(unit is GameAirShip) && unit.player != null && unit.player.specialization == 0)
					{
						// Halving the real distance quarters the squared distance. A
						// specialization-0 player 10 units away is stored as 25 (5 squared) rather
						// than 100, so it sorts earlier and falls inside weapon range sooner.
						distance = Mathf.Sqrt(distance);
						distance *= 0.5f;
						distance *= distance;
					}

					// The squared distance stored here is the one after the specialization
					// adjustment, so list order reflects it.
					Insert(mSightRange, mTempSightDistance, unit, distance);

					bool unitIsVisible = (hasTrueSight || FogEffect.GetInfluence(unit.position) < 0.25f);

					// If this unit is not yet known to the player, and is otherwise visible, mark its as discovered
					if (unitIsVisible && TNManager.isHosting && !unit.discoveredByPlayer)
					{
						// A quest unit is discovered only when a player is near it. An ordinary
						// unit is discovered as soon as it is seen.
						if (!unit.isQuestUnit || unit.isPlayerClose)
						{
							// If the player is close, or this unit is a player, then it should be discoverable
							if (player != null || (discoveredByPlayer && this is GameShip))
							{
								unit.discoveredByPlayer = true;
								unit.OnDiscovered();
							}
						}
					}

					var reaction = GameConfig.GetReaction(this, unit);

					// This unit is close enough to "see" us
					if (reaction == GameConfig.Reaction.Friendly && unit.isActive && unit.canBeAttacked)
					{
						mFriendsNearby = true;
						if (unit is GameShip) friendlyIsInCombat = true;
					}

					// Can potentially fight this unit if it's within range
					if (unitIsVisible && canSeeUnits && unit.isActive)
					{
						float unitSight = Mathf.Max(sightRange, unit.sightRange);
						// Towns engage at the full shared sight range. Other units scale that
						// range by the lower of the two aggro factors, so the less eager side
						// decides the range.
						float weaponRange = ((unit is GameTown || this is GameTown) ? unitSight : Mathf.Min(aggroFactor, unit.aggroFactor) * unitSight);

						// While BuffInferno is active, every visible, active unit counts as in
						// weapon range no matter how far away it is.
						if (distance < weaponRange * weaponRange || HasBuff<BuffInferno>())
						{
							if (reaction == GameConfig.Reaction.Hostile && unit.isActive && unit.canBeAttacked)
							{
								mEnemiesNearby = true;

								if (canFight)
								{
									mIsInCombat = true;
									unit.mIsInCombat = true;
									unit.mEnemiesNearby = true;

									Buff buff = NGUITools.AddMissingComponent<BuffInCombat>(gameObject);
									// Both sides get the in-combat buff. Duration is 3 seconds for
									// player units and 5 seconds for others, and it is never
									// shortened below what it already holds.
									buff.duration = Mathf.Max(buff.duration, (player != null) ? 3f : 5f);
									buff = NGUITools.AddMissingComponent<BuffInCombat>(unit.gameObject);
									buff.duration = Mathf.Max(buff.duration, (unit.player != null) ? 3f : 5f);
								}
							}
							Insert(mWeaponRange, mTempWeaponDistance, unit, distance);
						}
						else if (canFight && distance < unitSight * unitSight &&
							reaction == GameConfig.Reaction.Hostile && unit.isActive && unit.canBeAttacked)
						{
							mIsInCombat = true;
							unit.mIsInCombat = true;
							Buff buff = NGUITools.AddMissingComponent<BuffInCombat>(gameObject);
							buff.duration = Mathf.Max(buff.duration, (player != null) ? 3f : 5f);
							buff = NGUITools.AddMissingComponent<BuffInCombat>(unit.gameObject);
							buff.duration = Mathf.Max(buff.duration, (unit.player != null) ? 3f : 5f);
						}
					}
				}
			}

			// This tip appears only for the local ship in a challenge zone, when a friendly ship
			// is near and the local ship is not in combat.
			if (MyPlayer.myShip == this && GameZone.challengeLevel != 0 && friendlyIsInCombat && !isInCombat)
			{
				UIProTip.Show(21);
			}
		}
	}

	/// <summary>
	/// Whether this unit can repair itself.
	/// </summary>

	public virtual bool CanBeRepairedBy (GameUnit unit) { return false; }

	/// <summary>
	/// Used for custom actions taken when hit. Called on the server.
	/// </summary>

	public virtual void RepairTick (GameUnit source) { }

	/// <summary>
	/// Awake this instance.
	/// </summary>

	protected virtual void Awake () { }

	/// <summary>
	/// Track the object in a global list.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		// The unit appears in the global list only while enabled, so disabled units are never
		// scanned.
		list.Add(this);
	}

	/// <summary>
	/// Remove the object from the global list.
	/// </summary>

	protected virtual void OnDisable () { list.Remove(this); }

	/// <summary>
	/// Update cooldowns.
	/// </summary>

	protected virtual void Update ()
	{
		float delta = Time.deltaTime;
		mGlobalCooldown = Mathf.Max(0f, mGlobalCooldown - delta);
		UpdateSkillCooldowns(delta);
	}

	/// <summary>
	/// Change faction affiliation.
	/// </summary>

	public void ChangeFaction (int id)
	{
		if (factionID != id)
		{
			factionID = id;
			// The change goes out as saved, so players who join later get the new faction.
			tno.Send("OnFaction", Target.AllSaved, id);

			// If the unit is capturable, mark it as captured
			Capturable cap = GetComponent<Capturable>();
			if (cap != null) cap.MarkAsCaptured(id, true);
		}
	}

	/// <summary>
	/// Change the faction on all players.
	/// </summary>

	[RFC] protected virtual void OnFaction (int id)
	{
		factionID = id;
		if (player != null) player.startingFaction = id;
		if (onFactionChanged != null)
			onFactionChanged(this);
		OnFactionChanged();
		
		Capturable cap = GetComponent<Capturable>();
		// The capture state resets on every client whenever the faction changes.
		if (cap) cap.ResetCapture();
	}

	/// <summary>
	/// Notification that the faction has changed.
	/// </summary>
	
	protected virtual void OnFactionChanged () {}

	/// <summary>
	/// Faction change notification.
	/// </summary>

	static public UnitCallback onFactionChanged;

	/// <summary>
	/// Award experience to enemy players and towns (quests listen to this).
	/// </summary>

	protected virtual void AwardXP ()
	{
		if (isMine)
		{
			AwardXPToEnemies(xp, 1);
		}
	}

	/// <summary>
	/// Adjust awarded xp as needed.
	/// </summary>

	protected virtual float AdjustAwardedXP (GamePlayer receiver, float xp) { return xp; }

	/// <summary>
	/// Award experience contribution to enemy players, town and mobs (as appropriate).
	/// </summary>

	public void AwardXPToEnemies (float experience, int rep = 0)
	{
		// Player-controlled units never hand out experience through this path.
		if (this.player != null) return;

		if (experience > 0f && isPlayerClose)
		{
			// Experience value falls off with level
			float regionMult = GameConfig.GetRewardMultiplier(GameZone.challengeLevel, true);

			// Share experience with everyone, divide it by the number on the team
			if (GameConfig.sharedInstanceExperience && GameZone.regionType != GameZone.RegionType.World)
			{
				int players = 0;
				for (int p = 0; p < GamePlayer.list.size; ++p)
				{
					GamePlayer pl = GamePlayer.list[p];
					if (pl && !pl.isAFK && GameConfig.GetReaction(factionID, pl.factionID) == GameConfig.Reaction.Hostile)
						++players;
				}

				// Shared experience is split evenly among active players of hostile factions.
				// Example: 90 experience with 3 such players gives each 30.
				if (players > 0)
				{
					experience /= players;

					for (int p = 0; p < GamePlayer.list.size; ++p)
					{
						GamePlayer pl = GamePlayer.list[p];
						if (pl && !pl.isAFK && GameConfig.GetReaction(factionID, pl.factionID) == GameConfig.Reaction.Hostile)
							AwardXPToEnemy(pl, experience, regionMult);
					}
				}
			}
			else
			{
				// Dilute experience if there are more enemies around
				experience = DiluteExp(experience);

				List<GameUnit> sight = sightRangeList;

				// Award experience to all nearby enemy players
				for (int b = 0; b < sight.size; ++b)
				{
					GameUnit unit = sight.buffer[b];
					if (!unit) continue;
					if (unit.player == null || unit.player.isAFK || GameConfig.GetReaction(this, unit) != GameConfig.Reaction.Hostile) continue;
					AwardXPToEnemy(unit.player, experience, regionMult);
				}
			}
		}
	}

	/// <summary>
	/// Award experience to the specified enemy player.
	/// </summary>
	protected virtual void AwardXPToEnemy (GamePlayer player, float xp, float regionMult)
	{
		// Experience is normalized against a base of 15. Example: with xpFromCombat at 30,
		// experience doubles.
		xp *= GameConfig.xpFromCombat / 15f;
		xp = AdjustAwardedXP(player, xp);
		float myMult = GameConfig.GetRewardMultiplier(player.level + 1, true);

		// If the player is higher-level than this unit, decrease experience rewards
		if (myMult < regionMult)
		{
			// When the receiver's next-level multiplier is lower than the zone's, experience is
			// scaled by their ratio.
			xp *= (myMult / regionMult);
		}

		// Award XP to this player for the kill
		player.AwardXP(xp, "Combat");

		// Reputation goes to the player's faction
		int repID = player.factionID;

		// If this sort we are fighting is actually in the neutral zone, use the reputation there rather than of the town
		GameTown n = GameTown.FindClosestNeutral(position, repID);
		if (n != null) repID = n.factionID;

		// When repID is not positive, the else branch still adjusts reputation for that id.
		if (repID > 0)
		{
			if (factionID == 0)
			{
				player.AdjustReputation(repID, 1);
			}
			else
			{
				bool atWar = false;

				for (int i = 0; i < GamePlayer.list.size; ++i)
				{
					GamePlayer other = GamePlayer.list.buffer[i];
					
					if (other.factionID == factionID)
					{
						atWar = true;
						break;
					}
				}

				// Having a hard time puting this in words, but this factionID check is to make sure that we get the proper reputation loss for
				// attacking non-faction-member non-player ships in "contested"/"enemy" zones when nobody else is playing.
				// The point of those zones is that you're entering into a foreign faction's territory.  If only one faction is playing, you aren't
				// really gaining/losing reputation with that faction by invading them (it's self defense).  You are gaining reputation with the other
				// faction (for striking back), which is defined as the faction of the turrets you're murdering.
				if (!atWar && !GameConfig.alwaysAtWar)
				{
					player.AdjustReputation(factionID, -1);
				}
			}
		}
		else player.AdjustReputation(repID, 1);
	}

	/// <summary>
	/// Nearby units will reduce the value of experience earned (this unit is assumed to ignore nearby players in this case).
	/// </summary>

	public float DiluteExp (float experience, bool considerPlayers = true)
	{
		// If there are other enemy units nearby, reduce the awarded experience
		bool ignoreFirst = true;
		List<GameUnit> sight = sightRangeList;

		for (int b = 0; b < sight.size; ++b)
		{
			GameUnit unit = sight.buffer[b];

			if ((unit is GameBuilding) && !unit.isActive) continue;
			if (!considerPlayers && unit.player != null) continue;

			if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile)
			{
				// The first hostile is skipped, being taken as the killer. Every further hostile
				// ship or tower cuts experience by 20%. Example: 100 with two extra gives 64.
				if (ignoreFirst)
				{
					ignoreFirst = false;
				}
				else if (unit is GameShip || unit is GuardTower)
				{
					experience *= 0.8f;
				}
			}
		}
		return experience;
	}

	/// <summary>
	/// Final call to adjust the health and apply damage.
	/// </summary>

	public virtual void AdjustHP (float primary, float secondary = 0f, GameUnit source = null, float threshold = 1f)
	{
		if (primary == 0f && secondary == 0f) return;

		if (primary > 0f)
		{
			BuffRegenPenalty b = GetBuff<BuffRegenPenalty>(false);

			if (b != null)
			{
				// The regen penalty scales healing down linearly. Strength 1 cancels the healing
				// entirely, and strength 0.25 keeps 75% of it.
				primary = Mathf.Lerp(primary, 0f, b.strength);
				secondary = Mathf.Lerp(secondary, 0f, b.strength);
				if (primary == 0f && secondary == 0f) return;
			}
		}

		// Damage is recorded in hit points, primary times maxHealth. The value is negative for
		// damage and positive for healing.
		if (source != null && source.player != null)
			source.player.RecordDamage(primary * maxHealth);

		if (isMine)
		{
			AdjustRFC(primary, secondary, source != null ? (uint)source.tno.uid : 0, threshold);
		}
		else tno.Send(21, ownerID, primary, secondary, source != null ? (uint)source.tno.uid : 0, threshold);
	}

	/// <summary>
	/// RFC function that calls AdjustHP on the owner of the GameUnit to avoid an extra round-trip.
	/// </summary>

	[RFC(21)] protected void AdjustRFC (float primary, float secondary, uint srcID, float threshold)
	{
		// The kill is credited before the damage is applied, and only for the hit that takes this
		// active unit's health from above zero down to zero or below. Later hits on a dead unit do
		// not count again.
		if (srcID != 0u && primary < 0f && isActive && canBeAttacked && health + primary <= 0f)
		{
			GameUnit src = GameUnit.Find(srcID);
			if (src != null) src.IncreaseKillCount(this);
		}

		if (primary > 0f)
		{
			// Healing is clamped so that health does not rise above threshold. Example: health
			// 0.8, +0.5, threshold 1 gives +0.2. If health is already above threshold the gain
			// becomes zero, and the heal is skipped unless secondary is nonzero.
			if (health + primary > threshold)
			{
				primary = Mathf.Max(0, threshold - health);
			}
			if (primary != 0f || secondary != 0f) OnAdjustHP(primary, secondary);
		}
		else if (primary != 0f || secondary != 0f)
		{
			OnAdjustHP(primary, secondary);
		}
	}

	/// <summary>
	/// Virtual function is used to display scrolling HUD text.
	/// </summary>

	protected virtual void ShowDamage (float primary, float secondary)
	{
		if (hudText == null) return;

		float pri = primary * maxHealth;

		if (pri < 0f)
		{
			// A hit that takes away more than half of full health is shown emphasized between
			// asterisks.
			if (primary < -0.5f)
			{
				hudText.Add("* " + Mathf.RoundToInt(pri) + " *", Color.red, 1f);
			}
			else
			{
				hudText.Add(pri, Color.red, 0f);
			}
		}
	}

	/// <summary>
	/// Function called on the game object's owner.
	/// </summary>

	protected virtual void OnAdjustHP (float primary, float secondary) { }

	[RFC(17)] protected void OnSetHP (float a, float b)
	{
		// Any drop in either health value puts the unit in combat. Healing does not.
		if (a < health || b < secondaryHealth)
		{
			PlaceInCombat();
		}

		// The difference is worked out before the fields are overwritten, because ShowDamage needs
		// the old values.
		ShowDamage(a - health, b - secondaryHealth);
		health = a;
		secondaryHealth = b;
	}

	/// <summary>
	/// Put the unit in combat.
	/// </summary>

	protected virtual void PlaceInCombat() { isInCombat = true; }

	/// <summary>
	/// Add the specified attachable script.
	/// </summary>

	Attachable Attach (System.Type type)
	{
		Component comp = gameObject.AddComponent(type);
		Attachable attach = (comp as Attachable);
		if (comp == null) { Debug.LogError("Unable to attach " + type); return null; }
		// A component that is not an Attachable is destroyed right away so it does not stay on the
		// object.
		if (attach == null) { Debug.LogError(type + " is not an Attachable!"); Destroy(comp); return null; }
		return attach;
	}

	/// <summary>
	/// Attach the specified script type to an existing ship.
	/// </summary>

	public Attachable Attach (System.Type type, PlayerItem item)
	{
		bool changed = false;
		return Attach(type, item, ref changed);
	}

	/// <summary>
	/// Attach the specified script type to an existing ship.
	/// </summary>

	public Attachable Attach (System.Type type, PlayerItem item, ref bool changed)
	{
		Component comp = GetComponent(type);
		Attachable a = null;

		// Component doesn't exist
		if (comp == null)
		{
			changed = true;
			a = Attach(type);
			if (a != null) a.item = item;
			return a;
		}

		// Component is of an incorrect type
		a = (comp as Attachable);

		if (a == null)
		{
			changed = true;
			a = Attach(type);
			if (a != null) a.item = item;
			return a;
		}

		// Same item -- all good
		if (a.item == item) return a;

		// Find a component with matching type and which also has the same item
		Component[] comps = GetComponents(type);

		for (int i = 0; i < comps.Length; ++i)
		{
			a = (comps[i] as Attachable);
			if (a != null && a.item == item) return a;
		}

		// Type matches, but the item is a different one
		changed = true;
		a = Attach(type);
		if (a != null) a.item = item;
		return a;
	}

	/// <summary>
	/// Get a unit within the specified normalized vector direction.
	/// </summary>

	public GameUnit GetNearbyUnit (Vector3 dir, float maxAngle, float maxRange = 100f,
		GameTarget.Snapping snapping = GameTarget.Snapping.All)
	{
		GameUnit bestTarget = null;
		dir.y = 0f;
		float best = 0f;
		Vector3 center = proximityCenter;

		bool fr = ((snapping & GameTarget.Snapping.Friendly) != 0);
		bool ho = ((snapping & GameTarget.Snapping.Hostile) != 0);
		bool sh = ((snapping & GameTarget.Snapping.Ship) != 0);
		bool bu = ((snapping & GameTarget.Snapping.Building) != 0);

		// With hostile snapping, candidates come from the weapon range list. Otherwise they come
		// from the wider sight list.
		TNet.List<GameUnit> sight = ho ? weaponsRangeList : sightRangeList;

		for (int i = 0; i < sight.size; ++i)
		{
			GameUnit unit = sight.buffer[i];

			// Can't lock on to towns
			if (!unit || unit is GameTown) continue;

			// Ignore buildings if they aren't allowed
			if (!bu && unit is GameBuilding) continue;

			// Ignore ships if they aren't allowed
			GameShip ship = (unit as GameShip);
			if (ship != null && !sh) continue;

			if (fr)
			{
				if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile) continue;
			}
			else if (ho)
			{
				if (!unit.canBeAttacked) continue;
				if (GameConfig.GetReaction(this, unit) != GameConfig.Reaction.Hostile) continue;
			}

			float val = CalculateValue(unit, center, dir, maxRange, maxAngle);

			if (val > best)
			{
				best = val;
				bestTarget = unit;
			}
		}
		return bestTarget;
	}

	/// <summary>
	/// Calculate the angle between this unit and the specified world position.
	/// </summary>

	static float CalculateValue (GameUnit unit, Vector3 pos, Vector3 dir, float maxRange, float maxAngle)
	{
		if (!unit) return 0f;
		float val = CalculateValue(unit.proximityCenter, pos, dir, maxRange, maxAngle);
		if (val == 0f) return 0f;
		// Ships and high-priority units score three times as much, and low-priority units a
		// quarter. Example: a base value of 0.4 becomes 1.2 for a ship.
		if (unit is GameShip) return val * 3f;
		if (unit.CompareTag("Low Priority")) return val * 0.25f;
		if (unit.CompareTag("High Priority")) return val * 3f;
		return val;
	}

	/// <summary>
	/// Calculate the angle between this unit and the specified world position.
	/// </summary>

	static float CalculateValue (Vector3 targetPos, Vector3 pos, Vector3 dir, float maxRange, float maxAngle)
	{
		Vector3 diff = (targetPos - pos);
		diff.y = 0f;
		float dist = diff.magnitude;
		// Targets nearer than 0.01 are rejected, so the division below is never by zero.
		if (dist > maxRange || dist < 0.01f) return 0f;

		if (dist != 0f) diff *= 1f / dist;
		float angle = Vector3.Angle(dir, diff);

		if (angle > maxAngle) return 0f;
		// The score is range falloff times angle falloff. Example: distance 25 of 100 at 30
		// degrees gives 0.75 × 0.5 = 0.375. Once the angle passes 60 degrees the second factor
		// goes negative, so such units never beat the starting best of 0.
		return ((maxRange - dist) / maxRange) * (1f - (angle / 60f));
	}

	/// <summary>
	/// Show some local HUD text.
	/// </summary>

	public void AddHudText (string message, Color color, float duration, bool localized = true)
	{
		tno.Send("OnHT", Target.All, message, color, duration, localized);
	}

	/// <summary>
	/// Callback function invoked by the above Send on remote clients.
	/// </summary>

	[RFC] protected void OnHT (string msg, Color col, float dur, bool loc)
	{
		if (hudText != null)
		{
			if (loc) hudText.AddLocalized(msg, col, dur);
			else hudText.Add(msg, col, dur);
		}
	}

	/// <summary>
	/// Calculate the base value for the specified stat.
	/// </summary>

	public int GetBaseStat (string statName)
	{
		int val = 0;

		for (int i = 0, imax = baseStats.Count; i < imax; ++i)
		{
			NamedInt ent = baseStats[i];

			if (ent.name == statName)
			{
				val = ent.value; break;
			}
		}
		return val;
	}

	/// <summary>
	/// Returns the final value of a requested stat, where available.
	/// </summary>

	public int GetStat (string statName, bool includeAdjustments = true)
	{
		// The result is the final stat plus the first matching buff adjustment. Stats that are not
		// listed count as 0.
		if (statName == null) return 0;
		int val = 0;

		for (int i = 0, imax = finalStats.Count; i < imax; ++i)
		{
			NamedInt ent = finalStats[i];

			if (ent.name == statName)
			{
				val = ent.value; break;
			}
		}

		if (includeAdjustments)
		{
			for (int i = 0, imax = buffStats.Count; i < imax; ++i)
			{
				NamedInt ent = buffStats[i];

				if (ent.name == statName)
				{
					val += ent.value; break;
				}
			}
		}
		return val;
	}

	/// <summary>
	/// Set the specified stat's value.
	/// </summary>

	public void SetStat (string statName, int value)
	{
		for (int i = 0, imax = finalStats.Count; i < imax; ++i)
		{
			NamedInt ent = finalStats[i];

			if (ent.name == statName)
			{
				if (value == 0)
				{
					// Setting a stat to 0 removes its entry, since missing stats already read as
					// 0.
					finalStats.RemoveAt(i);
				}
				else ent.value = value;
				return;
			}
		}
		if (value != 0) finalStats.Add(new NamedInt(statName, value));
	}

	/// <summary>
	/// Adjust the specified stat value.
	/// </summary>

	public void AdjustStat (string statName, int value)
	{
		if (value == 0) return;

		for (int i = 0, imax = buffStats.Count; i < imax; ++i)
		{
			NamedInt ent = buffStats[i];

			if (ent.name == statName)
			{
				// Unlike SetStat, adjustments that reach zero keep their entry.
				ent.value += value;

				if (this == MyPlayer.myShip && UIPlayerStats.instance != null)
					UIPlayerStats.instance.Refresh();
				return;
			}
		}

		buffStats.Add(new NamedInt(statName, value));

		if (this == MyPlayer.myShip && UIPlayerStats.instance != null)
			UIPlayerStats.instance.Refresh();
	}

	/// <summary>
	/// Adjust the specified stat value.
	/// </summary>

	public void AdjustBaseStat (string statName, int value)
	{
		for (int i = 0, imax = finalStats.Count; i < imax; ++i)
		{
			NamedInt ent = finalStats[i];

			if (ent.name == statName)
			{
				ent.value += value;
				return;
			}
		}
		finalStats.Add(new NamedInt(statName, value));
	}

	/// <summary>
	/// Get the specified talent's value based on the current skill level.
	/// </summary>

	public float GetTalentValue (string talentName, string fieldName)
	{
		return GameConfig.GetTalentValue(talentName, fieldName, GetStat(talentName), 0f);
	}

	public float GetTalentStrength (string talentName) { return GameConfig.GetTalentStrength(talentName, GetStat(talentName)); }

	/// <summary>
	/// Get the specified talent's value, but only if the corresponding specialization matches.
	/// </summary>

	public float GetTalentStrength (string talentName, int spec)
	{
		return (player != null && player.specialization == spec ? GetTalentStrength(talentName) : 0f);
	}

	/// <summary>
	/// Get the specified talent's min and max values based on the current skill level.
	/// </summary>

	public bool GetTalentData (string talentName, out float strength, out float duration)
	{
		strength = 0f;
		duration = 0f;

		int level = GetStat(talentName);
		if (level == 0) return false;

		TNet.DataNode talent = GameConfig.GetTalent(talentName);
		if (talent == null) return false;

		// The talent node's own value holds the maximum level. Values below 1 reject the talent.
		int maxLevel = talent.Get<int>();
		if (maxLevel < 1) return false;
			
		TNet.DataNode str = talent.GetChild("strength");
		if (str == null) return false;

		TNet.DataNode dur = talent.GetChild("duration");
		if (dur == null) return false;

		Vector2 s = str.Get<Vector2>();
		Vector2 d = dur.Get<Vector2>();

		if (maxLevel < 2)
		{
			strength = s.x;
			duration = d.x;
		}
		else
		{
			// Level 1 maps to the low end of the range and the maximum level to the high end.
			// Example: level 3 of 5 gives 0.5, halfway between.
			float val = (float)(level - 1) / (maxLevel - 1);
			strength = Mathf.Lerp(s.x, s.y, val);
			duration = Mathf.Lerp(d.x, d.y, val);
		}
		return true;
	}

	/// <summary>
	/// Add the specified buff locally.
	/// </summary>

	public void AddBuff (string buffName, float duration) { AddBuff(buffName, 0f, duration); }

	/// <summary>
	/// Add the specified buff with the specified strength locally.
	/// </summary>

	public void AddBuff (string buffName, float strength, float duration)
	{
		if (isMine)
		{
			OnAddBuff(buffName, strength, duration);
		}
		else
		{
			TNet.Player rec = TNManager.GetPlayer(ownerID);

			if (rec != null)
				tno.Send(22, rec, buffName, strength, duration);
		}
	}

	/// <summary>
	/// Register the specified buff, removing all existing ones if new ones are specified.
	/// </summary>

	[RFC(22)] protected void OnAddBuff (string buffName, float strength, float duration)
	{
		// Expiration is an absolute server time in milliseconds, and -1 means the buff never
		// expires. Example: 2.5 seconds at serverTime 10000 gives 12500.
		long time = (duration < 0) ? -1 : TNManager.serverTime + Mathf.RoundToInt(duration * 1000f);

		for (int i = 0; i < mSyncdBuffs.size; ++i)
		{
			BuffEntry be = mSyncdBuffs[i];

			if (be.buffName == buffName)
			{
				// A permanent refresh turns a timed entry permanent. An entry whose expiration is
				// zero has already been removed and stays expired.
				if (time < 0)
				{
					if (be.expiration > 0) be.expiration = time;
					be.strength = Mathf.Max(be.strength, strength);
					SyncBuffs();
				}
				else if (be.expiration >= 0 && time > be.expiration)
				{
					be.expiration = time;
					be.strength = Mathf.Max(be.strength, strength);
					SyncBuffs();
				}
				else if (strength > be.strength)
				{
					be.strength = strength;
					SyncBuffs();
				}
				return;
			}
		}

		BuffEntry ent = new BuffEntry();
		ent.buffName = buffName;
		ent.expiration = time;
		ent.strength = strength;
		mSyncdBuffs.Add(ent);
		SyncBuffs();
	}

	/// <summary>
	/// Remove the specified buff.
	/// </summary>

	public void RemoveBuff (string buffName)
	{
		if (isMine)
		{
			OnRemoveBuff(buffName);
		}
		else
		{
			TNet.Player rec = TNManager.GetPlayer(ownerID);
			if (rec != null) tno.Send("OnRemoveBuff", rec, buffName);
		}
	}

	/// <summary>
	/// Remove an existing.
	/// </summary>

	[RFC] protected void OnRemoveBuff (string buffName)
	{
		for (int i = 0; i < mSyncdBuffs.size; ++i)
		{
			BuffEntry be = mSyncdBuffs.buffer[i];

			if (be.buffName == buffName)
			{
				be.expiration = 0;
				SyncBuffs();
				break;
			}
		}
	}

	void SyncBuffs ()
	{
		UpdateBuffs();
		SendBuffs();
	}

	/// <summary>
	/// Send the current set of buffs to everyone.
	/// </summary>

	protected void SendBuffs ()
	{
		if (!TNManager.isJoiningChannel)
		{
			tno.Send(23, Target.OthersSaved, mSyncdBuffs);
		}
	}

	/// <summary>
	/// Set the list of buffs.
	/// </summary>

	[RFC(23)] protected void SetBuffs (TNet.List<BuffEntry> buffs)
	{
		// The received list replaces the local one as a whole, and buffs missing from it are only
		// removed when UpdateBuffs sees their entries expired.
		mSyncdBuffs = buffs;
		UpdateBuffs();
	}

	/// <summary>
	/// Update all buffs, both existing and new.
	/// </summary>

	void UpdateBuffs ()
	{
		long time = TNManager.serverTime;

		// i only advances while an entry is kept, and removals shrink the list instead. safe caps
		// the pass at 100 steps so the loop cannot spin forever.
		for (int i = 0, safe = 0; i < mSyncdBuffs.size && safe < 100; ++safe)
		{
			BuffEntry buff = mSyncdBuffs.buffer[i];

			if (buff.expiration < 0 || buff.expiration > time)
			{
				Buff b = (GetComponent(buff.buffName) as Buff);
				// The remaining time converts from milliseconds to seconds. Example: an expiration
				// of 12500 at time 10000 gives 2.5 seconds.
				float dur = (buff.expiration < 0) ? -1f : 0.001f * (buff.expiration - time);

				if (b != null)
				{
					b.Refresh(Mathf.Max(b.strength, buff.strength), (dur < 0f) ? dur : Mathf.Max(b.duration, dur));
				}
				else
				{
					// New buff. Figure out which class to use.
					System.Type t = System.Type.GetType(buff.buffName);
					
					// The buff name is resolved by reflection into a concrete Buff subclass. Names
					// that do not resolve to one are skipped without creating anything.
					if (t != null && t != System.Type.Missing && !t.IsAbstract && typeof(Buff).IsAssignableFrom(t))
					{
						b = (gameObject.AddComponent(t) as Buff);

						if (b != null)
						{
							b.strength = buff.strength;
							b.duration = dur;
							GameTools.PlaySound(GameAudio.instance.buff, 1f, UnityEngine.Random.Range(0.8f, 1.2f), position, false, 128);
							// The new buff is already set up, so the loop moves on without also
							// running the ++i below.
							++i;
							continue;
						}
					}
				}
				++i;
			}
			else
			{
				// Expired.
				System.Type t = System.Type.GetType(buff.buffName);

				if (t != null && t != System.Type.Missing && typeof(Buff).IsAssignableFrom(t))
				{
					Buff b = (GetComponent(t) as Buff);

					if (b)
					{
						b.Deactivate();
						Destroy(b);
					}
				}
				else if (isMine)
				{
					// Unknown buff type: send the buff list again a bit later
					Invoke("SendBuffs", 3);
				}

				// No need to increment 'i' here as the list shrunk.
				mSyncdBuffs.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Remove all active buffs.
	/// </summary>

	public void RemoveAllBuffs ()
	{
		if (isMine)
		{
			OnRMB1();
		}
		else
		{
			TNet.Player rec = TNManager.GetPlayer(ownerID);
			if (rec != null) tno.Send("OnRMB1", rec);
		}
	}

	[RFC] protected void OnRMB1 ()
	{
		if (mSyncdBuffs.size > 0)
		{
			mSyncdBuffs.Clear();

			// The empty list goes out as a saved message so that players who join later also start
			// with no buffs. OnRMB2 then removes the components everywhere.
			tno.Send(23, Target.OthersSaved, mSyncdBuffs);
			tno.Send("OnRMB2", Target.Others);
			OnRMB2();
		}
	}

	[RFC] protected void OnRMB2 ()
	{
		Buff[] list = GetComponents<Buff>();
		foreach (Buff b in list) Destroy(b);
	}

	/// <summary>
	/// Set the cooldown for the specified skill. Also sets the cooldown for all skills in that specified skill's group.
	/// </summary>

	public void SetSkillCooldown (string skillName, float cooldown)
	{
		// Cooldowns are at least 1 second. Sending the value after clamping keeps every client the
		// same.
		cooldown = Mathf.Max(1f, cooldown);
		OnSetCD(skillName, cooldown);
		tno.Send("OnSetCD", Target.Others, skillName, cooldown);
	}

	[System.NonSerialized] DataNode mSkillNode;

	[RFC] protected void OnSetCD (string skillName, float cooldown)
	{
		// this != null uses Unity's destroyed-object check, because the call can arrive after the
		// unit has been destroyed.
		if (this != null && isActive)
		{
			// Cache the node for efficiency
			if (mSkillNode == null) mSkillNode = GameConfig.data.GetChild("Skills", true);

			// Global cooldown: at least 1 second
			mGlobalCooldown = Mathf.Max(mGlobalCooldown, 1f);

			// Set the original cooldown
			SetCooldown(skillName, cooldown);

			// Look to see if this skill is part of a group
			DataNode dn = mSkillNode.GetChild(skillName);

			if (dn != null)
			{
				int grp = dn.GetChild<int>("group", 0);

				// Set cooldown for all skills that are part of this group
				if (grp != 0)
				{
					for (int i = 0; i < mSkillNode.children.size; ++i)
					{
						DataNode child = mSkillNode.children[i];
						int id = child.GetChild<int>("group");
						if (id == grp)
						{
							if (player != null && child.name == "SkillWater" && player.specialization == 2)
							{
								// For specialization-2 players, SkillWater gets about 40% of the
								// group cooldown. Other group members get a random 90–110% of it.
								SetCooldown(child.name, Random.Range(0.35f, 0.45f) * cooldown);
							}
							else SetCooldown(child.name, Random.Range(0.9f, 1.1f) * cooldown);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Set the cooldown for a single skill.
	/// </summary>
	private void SetCooldown (string skillName, float cooldown)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			CooldownEntry entry = mList.buffer[i];

			// A shorter new cooldown finds no match to update, so it falls through and adds a
			// second entry for the same skill.
			if (entry.skillName == skillName && entry.cooldown < cooldown)
			{
				entry.cooldown = cooldown;
				entry.totalCooldown = cooldown;
				entry.progress = 1f;
				return;
			}
		}

		CooldownEntry ent = new CooldownEntry();
		ent.skillName = skillName;
		ent.cooldown = cooldown;
		ent.totalCooldown = cooldown;
		ent.progress = 1f;
		mList.Add(ent);
	}

	/// <summary>
	/// Get the cooldown for the specified skill.
	/// </summary>

	public float GetSkillCooldown (string skillName)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			CooldownEntry entry = mList.buffer[i];

			if (entry.skillName == skillName)
			{
				return entry.progress;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Update all skill cooldown progress.
	/// </summary>

	void UpdateSkillCooldowns (float delta)
	{
		for (int i = 0; i < mList.size; )
		{
			CooldownEntry entry = mList.buffer[i];
			entry.cooldown -= delta;

			if (entry.cooldown > 0f)
			{
				// Progress runs from 1 right after use down toward 0. Entries are removed once
				// they expire.
				entry.progress = entry.cooldown / entry.totalCooldown;
				++i;
			}
			else
			{
				mList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Apply the specified direct damage to the unit.
	/// </summary>

	virtual public void ApplyDirectDamage (GameUnit source, float primary, float secondary, Projectile.Type type = default(Projectile.Type)) { }
}
