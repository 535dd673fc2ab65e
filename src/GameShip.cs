#define USE_AI

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TNet;
using Drararix;

/// <summary>
/// Game-specific ship logic: stats, colors, combat, travel and loot.
/// </summary>

public class GameShip : Ship
{
	/// <summary>
	/// Optional death animation that will be played on ship destruction.
	/// </summary>

	[System.NonSerialized]
	public Animation deathAnimation;

	/// <summary>
	/// If enabled, the death animation will be played when the ship is destroyed.
	/// </summary>

	public bool useDeathAnimation = true;

	/// <summary>
	/// Optional prefabricated effects to display on death.
	/// </summary>

	public string deathEffectPrefab = "Prefabs/Sinking Ship";

	/// <summary>
	/// Prefabricated wake effects.
	/// </summary>

	public string wakeEffectPrefab = "Prefabs/Wake 13";

	/// <summary>
	/// Multiplier for ship's ramming that determines both the inflicted and sustained damage.
	/// </summary>

	public float rammingSize = 1f;

	/// <summary>
	/// Ship's clearance. Ships with a shallow clearance value will be able to navigate across shallow terrain.
	/// </summary>

	public float clearance = -0.5f;

	/// <summary>
	/// Our ship's radius, used for wave calculations.
	/// </summary>

	public float radius = 1.5f;

	/// <summary>
	/// How far down the ship needs to be in water to start exploding.
	/// </summary>

	public float explodeBelow = -0.5f;

	/// <summary>
	/// Ship's main color, used for hull.
	/// </summary>

	[System.NonSerialized]
	public Color hullColor0 = new Color(97f / 255, 67f / 255, 47f / 255, 1f);

	/// <summary>
	/// Ship's secondary color, used for hull.
	/// </summary>

	[System.NonSerialized]
	public Color hullColor1 = new Color(255f / 255, 178f / 255, 107f / 255, 1f);

	/// <summary>
	/// Ship's main color, used for sails.
	/// </summary>

	[System.NonSerialized]
	public Color sailColor0 = Color.white;

	/// <summary>
	/// Ship's secondary color, used for sail detailing.
	/// </summary>

	[System.NonSerialized]
	public Color sailColor1 = new Color(0.5f, 0f, 0f);

	/// <summary>
	/// Ship's main color, used for pennant/flag.
	/// </summary>

	[System.NonSerialized]
	public Color pennantColor0 = new Color(1f, 0f, 0f);

	/// <summary>
	/// Ship's secondary color, used for the pennant/flag.
	/// </summary>

	[System.NonSerialized]
	public Color pennantColor1 = new Color(0.35f, 0f, 0f);

	/// <summary>
	/// Ship's tertiary color, used for the pennant/flag.
	/// </summary>

	[System.NonSerialized]
	public Color pennantColor2 = Color.white;

	/// <summary>
	/// Image to add to the sail.
	/// </summary>

	[System.NonSerialized]
	public string symbolTex = "Squares";

	/// <summary>
	/// Cached minimum value of the wind effect curve.
	/// </summary>

	[System.NonSerialized]
	protected float mWindCurveMin = -1f;

	/// <summary>
	/// Effect of the wind on the ship's speed based on the angle between the ship and the wind.
	/// </summary>

	public AnimationCurve windEffectCurve = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 1f), new Keyframe(90f, 0.5f), new Keyframe(180f, 0f)
	});

	/// <summary>
	/// Cached aggro factor.
	/// </summary>

	[System.NonSerialized]
	private float mAggro = 1f;

	/// <summary>
	/// Optional prefabricated effects to display when the ship is in ghost form.
	/// </summary>

	public string ghostEffectPrefab = "Prefabs/Ghost 13";

	/// <summary>
	/// Speed limiter.
	/// </summary>

	[Range(0.1f, 1f)]
	public float speedLimiter = 1f;

	/// <summary>
	/// Modifier to stationary turning rate, used by tutorials.
	/// </summary>

	[System.NonSerialized]
	internal float stationaryTurningMultiplier = 1f;

	/// <summary>
	/// Scaling, usually applied by creating custom prefabs that override the ship.
	/// </summary>

	[System.NonSerialized]
	public float scaleDefense = 1f;

	/// <summary>
	/// Scaling, usually applied by creating custom prefabs that override the ship.
	/// </summary>

	[System.NonSerialized]
	public float scaleOffense = 1f;

	/// <summary>
	/// Scaling, usually applied by creating custom prefabs that override the ship.
	/// </summary>

	[System.NonSerialized]
	public float scaleSupport = 1f;

	/// <summary>
	/// Scaling, usually applied by creating custom prefabs that override the ship.
	/// </summary>

	[System.NonSerialized]
	public float scaleMobility = 1f;

	/// <summary>
	/// Scaling, usually applied by creating custom prefabs that override the ship.
	/// </summary>

	[System.NonSerialized]
	public float scaleSpeed = 1f;

	/// <summary>
	/// Optional auto-brake behaviour.
	/// </summary>

	public bool autoBrake = false;

	/// <summary>
	/// Zoom bonus.
	/// </summary>

	public float zoomBonus;

	/// <summary>
	/// List of all game ships currently alive.
	/// </summary>

	static public TNet.List<GameShip> list = new TNet.List<GameShip>();

	/// <summary>
	/// Optional obstacle to be used for global rerouting of other ships.
	/// </summary>

	public PFObstacle obstacle;

	/// <summary>
	/// Index of the 'Terrain' layer.
	/// </summary>

	static protected int terrainLayer = -1;

	/// <summary>
	/// Get the effective ship clearance, used to determine how easily will it navigate the shallow water when reefed.
	/// </summary>

	public virtual float effectiveClearance { get { return clearance; } }

	/// <summary>
	/// Whether the ship is allowed to start travelling to the next sector.
	/// </summary>

	[System.NonSerialized]
	private bool mCanTravel = true;

	/// <summary>
	/// Array of innate skill names.
	/// </summary>

	public string[] innateSkills;

	/// <summary>
	/// Innate skills (scripts) added by the server.
	/// </summary>

	[System.NonSerialized]
	private TNet.List<System.Type> mInnate;

	/// <summary>
	/// Delegate used for ship death notifications.
	/// </summary>

	public delegate void DeathCallback (GameShip ship);

	/// <summary>
	/// What to call when the ship dies.
	/// </summary>

	public DeathCallback onDeath;

	/// <summary>
	/// Name of the prefab this ship was created from.
	/// </summary>

	[System.NonSerialized]
	public string prefabName;

	/// <summary>
	/// Whether this ship is able to travel on land.
	/// </summary>

	[System.NonSerialized]
	public bool canGoOnLand;

	/// <summary>
	/// Image used on the pennant.
	/// </summary>

	[System.NonSerialized]
	public string pennantTex;

	/// <summary>
	/// Whether the death animation has already been started.
	/// </summary>

	[System.NonSerialized]
	protected bool mIsPlayingAnim;

	/// <summary>
	/// Cached faction data.
	/// </summary>

	[System.NonSerialized]
	protected TNet.DataNode mFactionData;

	/// <summary>
	/// Number of ships we're currently colliding with.
	/// </summary>

	[System.NonSerialized]
	protected int mCollisions;

	/// <summary>
	/// Number of repair ticks that can still be done without spending more wood.
	/// </summary>

	[System.NonSerialized]
	protected int mRepairWood;

	/// <summary>
	/// Whether Init() has been called.
	/// </summary>

	[System.NonSerialized]
	protected bool mInitDone;

	/// <summary>
	/// Cached stats, refreshed periodically by UpdateStats().
	/// </summary>

	[System.NonSerialized] private float mNextStatUpdate;
	[System.NonSerialized] private float mHullHP;
	[System.NonSerialized] private float mSailHP;
	[System.NonSerialized] private float mHullVal;
	[System.NonSerialized] private float mSailVal;
	[System.NonSerialized] private float mDamageVal;
	[System.NonSerialized] private float mSupportVal;
	[System.NonSerialized] private float mSpeedVal;
	[System.NonSerialized] private float mMobilityVal;
	[System.NonSerialized] private float mSpeedFactor;
	[System.NonSerialized] private float mMobilityFactor;
	[System.NonSerialized] private float mTurningVal;
	[System.NonSerialized] private int mTier;

	/// <summary>
	/// Time until which the ship is considered to be reefed.
	/// </summary>

	[System.NonSerialized]
	private float mReefTime;

	/// <summary>
	/// ID of the player this ship is an adversary of.
	/// </summary>

	[System.NonSerialized]
	private int mAdv;

	/// <summary>
	/// Whether the ship is currently travelling to another region.
	/// </summary>

	private bool mIsTraveling;

	/// <summary>
	/// Point of the last terrain collision.
	/// </summary>

	[System.NonSerialized]
	public Vector3 collisionPoint;

	/// <summary>
	/// Flat direction away from the last terrain collision.
	/// </summary>

	[System.NonSerialized]
	public Vector3 collisionDirection;

	/// <summary>
	/// Innate skills.
	/// </summary>

	public TNet.List<System.Type> innateSkillTypes
	{
		get
		{
			if (mInnate == null)
			{
				mInnate = new TNet.List<System.Type>();

				if (innateSkills != null && innateSkills.Length != 0)
				{
					for (int i = 0; i < innateSkills.Length; ++i)
					{
						string skillName = innateSkills[i];
						System.Type type = GlobalManager.GetType(skillName);

						if (type != null)
						{
							mInnate.Add(type);
						}
						else
						{
							Debug.LogWarning("Unable to resolve innate skill type '"+skillName+"'", this);
						}
					}
				}
			}
			return mInnate;
		}
	}

	/// <summary>
	/// Get a unique (copied) material for the specified shared material.
	/// </summary>

	public Material GetMaterial (Material sharedMaterial)
	{
		if (sharedMaterial == null) return null;
		if (mMats == null) mMats = new Dictionary<Material, Material>();

		Material mat;
		
		if (!mMats.TryGetValue(sharedMaterial, out mat))
		{
			mat = new Material(sharedMaterial);
			mMats[sharedMaterial] = mat;
		}
		return mat;
	}

	/// <summary>
	/// Get an array of materials corresponding to specified shared materials.
	/// </summary>

	public Material[] GetMaterials (Material[] sharedMaterials)
	{
		if (sharedMaterials == null) return null;

		Material[] mats = new Material[sharedMaterials.Length];

		for (int i = 0, imax = sharedMaterials.Length; i < imax; ++i)
		{
			mats[i] = GetMaterial(sharedMaterials[i]);
		}
		return mats;
	}

	/// <summary>
	/// Return the root of the renderers -- death animation if available.
	/// </summary>

	public GameObject rendererRoot
	{
		get
		{
			return (deathAnimation == null) ? gameObject : deathAnimation.gameObject;
		}
	}

	/// <summary>
	/// Whether the ship is a ghost ship -- unreachable and only used for looks.
	/// </summary>

	public bool isGhost
	{
		get
		{
			return mIsGhost;
		}
		set
		{
			if (mIsGhost != value)
			{
				SetGhost(value);
				tno.Send("SetGhost", Target.AllSaved, value);
			}
		}
	}

	/// <summary>
	/// Set the ghost state of the ship.
	/// </summary>

	[RFC]
	protected void SetGhost (bool val)
	{
		if (mIsGhost != val)
		{
			mIsGhost = val;
		}
	}

	/// <summary>
	/// Whether this ship is being controlled by a player.
	/// </summary>

	public GamePlayer controllingPlayer
	{
		get
		{
			return mAI != null ? mAI.control : player;
		}
	}

	/// <summary>
	/// Number of ships following this ship.
	/// </summary>

	public int followerCount
	{
		get
		{
			int count = 0;

			for (int i = 0; i < list.size; ++i)
			{
				GameShip us = list[i];
				if (us == this || us.factionID == 0 || us.player != null) continue;

				if (us.mAI != null)
				{
					if (us.mAI.followTarget == this) ++count;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// First follower found for this ship.
	/// </summary>

	public GameShip firstFollower
	{
		get
		{
			for (int i = 0; i < list.size; ++i)
			{
				GameShip us = list[i];
				if (us == this || us.factionID == 0 || us.player != null) continue;

				if (us.mAI != null)
				{
					if (us.mAI.followTarget == this && GameConfig.GetReaction(factionID, us.factionID) != GameConfig.Reaction.Hostile) return us;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Count the number of active ships belonging to the specified faction.
	/// </summary>

	static public int CountFaction (int fid)
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip ship = list[i];

			if (ship && ship.factionID == fid && ship.isActive)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Adjust the awarded XP based on whether the receiver is this ship's adversary target.
	/// </summary>

	protected override float AdjustAwardedXP (GamePlayer receiver, float xp)
	{
		if (receiver != null && receiver.netPlayer.id == mAdv)
		{
			return xp *= 10f;
		}
		return xp;
	}

	/// <summary>
	/// Convenience function that updates all the stats.
	/// </summary>

	private void UpdateStats ()
	{
		mNextStatUpdate = Time.time + 0.25f;

		mHullVal = GetStat(GameTools.statHull, true) * scaleDefense;
		mSailVal = GetStat(GameTools.statSails, true) * scaleDefense;
		mDamageVal = GetStat(GameTools.statDamage, true) * scaleOffense;
		mSupportVal = GetStat(GameTools.statDiplomacy, true) * scaleSupport;
		mMobilityVal = GetStat(GameTools.statMobility, true) * scaleMobility;
		mSpeedVal = GetStat(GameTools.statSpeed, true) * scaleSpeed;

		mHullHP = GameTools.HullToHealth(mHullVal);
		mSailHP = GameTools.HullToHealth(mSailVal);

		mMobilityFactor = GameTools.GetMobilityFactor(mMobilityVal);
		mSpeedFactor = GameTools.GetMovementSpeed(mSpeedVal);
		mTurningVal = Mathf.Min(30f, 22f * mMobilityFactor);

		// Speed above 7 is heavily dampened
		if (mSpeedFactor > 7f)
		{
			mSpeedFactor = 7f + Mathf.Clamp01((mSpeedFactor - 7f) * 0.1f);
		}

		// Chain shot slows the ship down
		if (this.HasBuff<BuffChainShot>()) mSpeedFactor *= 0.65f;

		if (player != null)
		{
			if (player != null && player.Get<int>("spec") == 2)
			{
				float talentSupport3 = 0.01f * GetTalentStrength("Sup3");
				mSupportVal *= (1f + talentSupport3);
			}
		}
		else
		{
			float bonus = 0.01f * Mathf.Min(30, 6 * (GameZone.challengeLevel - 2) / 2);
			mSupportVal *= (1f + bonus*2f);
		}

		mTier = GetStat("Boss", true);
		mAdv = GetStat("Adversary", false);

		if (player != null && player.Get<int>("spec") == 2)
		{
			float talentSupport0 = GetTalentStrength("Sup0");

			if (talentSupport0 != 0f)
			{
				float ser = sightRange;
				float talentSupport0Factor = 0.0008f * talentSupport0 * mSupportVal;
				mAggro = Mathf.Max(ser - talentSupport0Factor, 10f) / ser;
			}
			else
			{
				mAggro = 1f;
			}
		}
		else
		{
			mAggro = 1f;
		}
	}

	/// <summary>
	/// Minimum value for the effect the wind has on the ship, falloff value for sailing directly against the wind.
	/// </summary>

	protected float windCurveMin
	{
		get
		{
			if (mWindCurveMin == -1f)
			{
				mWindCurveMin = 1f;

				for (int i = 0, imax = windEffectCurve.keys.Length; i < imax; ++i)
				{
					float val = windEffectCurve.keys[i].value;
					if (val < mWindCurveMin) mWindCurveMin = val;
				}
			}
			return mWindCurveMin;
		}
	}

	/// <summary>
	/// Type of unit we've selected. This should match the UI name prefix.
	/// </summary>

	override public string unitType { get { return "Ship"; } }

	/// <summary>
	/// Icon shown on the map when the unit is not hovered over.
	/// </summary>

	override public string mapIcon { get { return "Blip"; } }

	/// <summary>
	/// Visibility on the map.
	/// </summary>

	override public Visibility mapVisibility { get { return Visibility.LineOfSight; } }

	/// <summary>
	/// Whether the ship is reefed.
	/// </summary>

	public bool isReefed { get { return mReefTime > Time.time; } }

	/// <summary>
	/// Time at which the ship was last reefing on land.
	/// </summary>

	public float lastReefedTime { get { return mReefTime; } }

	/// <summary>
	/// Ship's heading angle around the Y axis.
	/// </summary>

	public float angle { get { return Quaternion.LookRotation(flatForward).eulerAngles.y; } }

	/// <summary>
	/// Whether this unit is allowed to be moved by any game player.
	/// </summary>

	override public bool playerControlled { get { return player != null || (mAI != null && mAI.control != null); } }

	/// <summary>
	/// Whether this ship is a camera target.
	/// </summary>

	public bool isCameraTarget { get { return ShipCameraTarget.target == this; } }

	/// <summary>
	/// Brake torque of the ship based on the relative movement speed.
	/// </summary>

	protected override float effectiveBrakeTorque
	{
		get
		{
			float rel = Mathf.Abs(relativeMovementSpeed);
			float val = brake || dockedTown != null && !isInCombat ? brakeTorque : brakeTorque * 0.4f;
			val *= 0.25f + 0.75f * Mathf.Clamp01(rel * 4f);
			return val;
		}
	}

	/// <summary>
	/// Maximum HP available for this ship.
	/// </summary>

	override public float maxHealth
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mHullHP;
		}
	}

	/// <summary>
	/// Maximum sail HP available for this ship.
	/// </summary>

	public float maxSailHealth
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSailHP;
		}
	}

	/// <summary>
	/// Maximum damage this ship is capable of dishing out.
	/// </summary>

	override public float maxDamage
	{
		get 
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mDamageVal;
		}
	}

	/// <summary>
	/// Support value of this ship.
	/// </summary>

	override public float maxSupport
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSupportVal;
		}
	}

	/// <summary>
	/// Maximum speed this ship can go.
	/// </summary>

	override public float maximumSpeed
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSpeedFactor * speedLimiter;
		}
	}

	/// <summary>
	/// Maximum wheel angle for this ship.
	/// </summary>

	override public float steeringWheelAngle
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mTurningVal;
		}
	}

	/// <summary>
	/// Engine torque is based entirely on our mobility stat.
	/// </summary>

	protected override float effectiveEngineTorque { get { return engineTorque * acceleration; } }

	/// <summary>
	/// Adjust acceleration pretending that under-mobile ships weigh more.
	/// </summary>

	public float acceleration { get { return Mathf.Lerp(1f, mobility, 0.5f); } }

	/// <summary>
	/// Ship's mobility directly affects the turning rate.
	/// </summary>

	public float mobility
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			float val = mMobilityFactor;

			// Submerged ships lose mobility
			Vector3 ct = mTrans.position;

			if (ct.y < -0.5f)
			{
				val = Mathf.Lerp(val, val * 0.5f, -(ct.y + 0.5f));
			}
			return val;
		}
	}

	/// <summary>
	/// How fast ship can turn while effectively stationary.
	/// </summary>

	public override float stationaryTurning
	{
		get
		{
			// Docked ships ignore the stationary turning multiplier
			float mobility = (dockedTown == null ? this.mobility * stationaryTurningMultiplier : this.mobility);
			return Mathf.Lerp(mobility * Mathf.Lerp(0.75f, 0.25f, GameConfig.challengeScale), mobility, secondaryHealth);
		}
	}

	/// <summary>
	/// Wheel rotation is frozen in reverse unless the ship is on land.
	/// </summary>

	protected override bool freezeWheelRotationInReverse { get { return !canGoOnLand || position.y < 0.15f; } }

	/// <summary>
	/// Flip turning when going backwards. ONLY when on land.
	/// </summary>

	protected override bool flipTurningInReverse { get { return canGoOnLand && position.y > 0.15f; } }

	/// <summary>
	/// Whether this ship is a ghost ship -- unreachable and only used for looks.
	/// </summary>

	[System.NonSerialized]
	private bool mIsGhost;

	/// <summary>
	/// Cached dictionary of materials.
	/// </summary>

	[System.NonSerialized]
	private Dictionary<Material, Material> mMats;

	/// <summary>
	/// Ship's ghost object.
	/// </summary>

	[System.NonSerialized]
	private GameObject mGhost;

	/// <summary>
	/// Prefabricated ghost effects, if available.
	/// </summary>

	[System.NonSerialized]
	private ParticleSystem[] mGhostEffects;

	/// <summary>
	/// Whether the ship is a boss ship.
	/// </summary>

	override public bool isBoss { get { return bossTier > 0; } }

	/// <summary>
	/// Boss tier of this ship.
	/// </summary>

	public int bossTier
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mTier;
		}
	}

	/// <summary>
	/// Values of 'adversary': None means the ship is nobody's adversary.
	/// </summary>

	static public class AdversaryID { public const int None = 0; }

	/// <summary>
	/// Adversary tier of this ship.
	/// </summary>

	public int adversary
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mAdv;
		}
	}

	/// <summary>
	/// Combat aggro for ship's AI.
	/// </summary>

	override public float aggroFactor
	{
		get
		{
			if (player == null) return base.aggroFactor;
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mAggro;
		}
	}

	/// <summary>
	/// Engine power is reduced by sail damage.
	/// </summary>

	public override float effectiveEnginePower { get { return base.effectiveEnginePower * (0.25f + secondaryHealth * 0.75f); } }

	/// <summary>
	/// Effective steering power.
	/// </summary>

	public override float effectiveSteerPower { get { return base.effectiveSteerPower * (0.5f + health * 0.5f); } }

	/// <summary>
	/// AI for this ship.
	/// </summary>

	[System.NonSerialized]
	private AIShip mAI;

	/// <summary>
	/// Maximum effective speed is based on the wind.
	/// </summary>

	virtual public float maximumEffectiveSpeed
	{
		get
		{
			Vector3 windDir;
			float windStrength;

			Transform tr = mTrans ?? transform;
			Vector3 pos = tr.position;
			GameWind.GetAt(pos, out windDir, out windStrength, false);
			bool reversed = relativeMovementSpeed < -0.1f;

			Vector3 shipDir = reversed ? -flatForward : flatForward;

			float minC = windCurveMin;
			if (minC < 0f) minC = 0f;
			else if (minC > 1f) minC = 1f;

			float angle = Vector3.Angle(shipDir, windDir);
			float wp = windEffectCurve.Evaluate(angle);
			float mul = (minC < 1f) ? (wp - minC) / (1f - minC) : 1f;
			float movementSpeed = GetMovementSpeed(windStrength * mul);

			if (mNextStatUpdate < Time.time) UpdateStats();
			if (reversed && !canGoOnLand) movementSpeed *= 0.35f;

			if (canGoOnLand && pos.y < 0f)
			{
				movementSpeed *= Mathf.Max(0.65f, 1f + pos.y);
			}
			return maximumSpeed * movementSpeed;
		}
	}

	/// <summary>
	/// Get movement speed based on wind strength.
	/// </summary>

	protected virtual float GetMovementSpeed (float windStrength)
	{
		float movementSpeed = Mathf.Lerp(GameConfig.minSpeed, GameConfig.maxSpeed, windStrength);
		if (controllingPlayer == null && movementSpeed < 0.1f) movementSpeed = 0.1f;
		return movementSpeed;
	}

	/// <summary>
	/// Relative movement speed affects the propeller animation.
	/// </summary>

	protected override float relativeSpeed
	{
		get
		{
			float cs = currentSpeed;

			// Avoid dividing by zero
			float ms = maximumSpeed * GetMovementSpeed(1f);
			if (ms == 0f) return 0f;

			float rs = Mathf.Clamp01((Mathf.Abs(cs) + 0.05f) * 0.9f / ms);
			rs = rs * rs * rs;
			return (cs < 0f ? -rs : rs);
		}
	}

	/// <summary>
	/// Relative ship speed based on the wind and user movement abilities.
	/// </summary>

	protected override float relativeTorque
	{
		get
		{
			float mms = maximumEffectiveSpeed;
			float cs = (mms != 0f) ? currentSpeed / mms : 0f;
			return (cs * cs * cs);
		}
	}

	/// <summary>
	/// Whether the ship is not dead already.
	/// </summary>

	public override bool isActive { get { return health > 0f && base.isActive; } }

	/// <summary>
	/// AI controlling this ship.
	/// </summary>

	public AIShip ai { get { return mAI; } }

	/// <summary>
	/// Whether this ship is under our control.
	/// </summary>

	public override bool isMine { get { return (mAI == null) ? tno.isMine : mAI.isMine; } }

	/// <summary>
	/// The network player ID in control over this object.
	/// </summary>

	public override int ownerID { get { return (mAI == null) ? tno.ownerID : mAI.ownerID; } }

	/// <summary>
	/// Experience points awarded to all party members on kill.
	/// </summary>

	public override float xp
	{
		get
		{
			float val = (mHullVal + mSailVal + mDamageVal + mSupportVal) / 2f - 100f;
			val *= 0.15f;
			if (val < 15f) val = 15f;
			if (factionID == 0) val = Mathf.RoundToInt(val * GameConfig.experienceMultiplier);

			if (player == null && ai != null && ai.control != null)
			{
				val *= 1.5f;
			}
			return val;
		}
	}

	/// <summary>
	/// Immediately find a game ship by name.
	/// </summary>

	static public GameShip Find (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < list.size; ++i)
		{
			if (list[i].name == name)
				return list[i];
		}
		return null;
	}

	/// <summary>
	/// Immediately find a ship controlled by the specified player.
	/// </summary>

	static public GameShip Find (GamePlayer p)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GameShip gs = list[i];
			if (gs.player == p) return gs;

			if (gs.ai != null && gs.ai.control == p)
				return gs;
		}
		return null;
	}

	/// <summary>
	/// Awake event.
	/// </summary>

	protected override void Awake()
	{
		base.Awake();
		mWindCurveMin = -1f;
		tno.onDestroy += RemoveCloth;

		// If we're not allowed to have this ship, just remove it
		if (!isActive && TNManager.isHosting)
		{
			DestroySelf();
			return;
		}

		TNet.DataNode fd = GameConfig.factions;

		if (fd == null || fd.children.size < 1)
		{
			Debug.LogError("No faction data available");
			DestroySelf();
			return;
		}
	}

	/// <summary>
	/// Game port enable.
	/// </summary>

	protected override void OnEnable() { base.OnEnable(); list.Add(this); }

	/// <summary>
	/// Game port disable.
	/// </summary>

	protected override void OnDisable() { list.Remove(this); base.OnDisable(); }

	/// <summary>
	/// Post-start logic.
	/// </summary>

	protected override void OnStart()
	{
		if (tno.isMine && health == 0f)
		{
			tno.DestroySelf();
			return;
		}

		if (GamePrefabs.instance != null)
		{
			Collider[] cols = GetComponentsInChildren<Collider>();
			int hullMask = LayerMask.NameToLayer("Hull");

			foreach (Collider col in cols)
			{
				if (!col.isTrigger && col.gameObject.layer == hullMask)
				{
					col.sharedMaterial = GamePrefabs.instance.hullMat;
				}
			}
		}

		if (obstacle == null) obstacle = GetComponentInChildren<PFObstacle>();
		if (explosionPrefab == null) explosionPrefab = Resources.Load<GameObject>("Prefabs/Explosion - Medium Ship");

		// Try to locate a valid death animation
		if (useDeathAnimation)
		{
			if (deathAnimation == null)
				deathAnimation = gameObject.GetComponentInChildren<Animation>();

			if (deathAnimation == null)
			{
				Transform mModelRoot = mTrans.FindChild("FBX");
				if (mModelRoot == null) mModelRoot = mTrans.FindChild("Renderers");

				if (mModelRoot != null)
					deathAnimation = mModelRoot.gameObject.AddComponent<Animation>();
			}

			if (deathAnimation != null)
			{
				AnimationClip clip = Resources.Load<AnimationClip>("Animations/Ship Death");

				deathAnimation.playAutomatically = false;
				deathAnimation.clip = clip;
				deathAnimation.AddClip(clip, "Ship Death");
			}
		}

		if (dustEmitters == null || dustEmitters.Length == 0)
		{
			if (!string.IsNullOrEmpty(wakeEffectPrefab))
			{
				dustEmitters = UnityTools.AddChildren<ParticleSystem>(gameObject, wakeEffectPrefab, delegate(GameObject go)
				{
					dustEmitters = go.GetComponentsInChildren<ParticleSystem>();
					UpdateEmitters(false, 0f);
				});

				if (dustEmitters == null || dustEmitters.Length == 0)
				{
					wakeEffectPrefab = null;
				}
			}
		}

		base.OnStart();
		if (!mInitDone) Init();

		if (bossTier > 1 && tno.isMine && GameConfig.isHalloween)
		{
			isGhost = true;
		}

		if (MyPlayer.myShip == this)
		{
			if (MyPlayer.isObserver)
			{
				DestroySelf();
				return;
			}

			// Carry over any kill points from previous ships
			killCount = MyPlayer.carryOverKillPoints;
			int fid = factionID;

			if (fid == 0)
			{
				if (GameZone.challengeLevel < 1 || GameZone.isSafe || GameZone.regionType != GameZone.RegionType.World)
				{
					fid = GamePlayer.GetUnderdogFaction(null);
					if (fid == 0) fid = 1;
					ChangeFaction(fid);
				}
			}

			if (!GameZone.CanCaptureToOwn(fid))
			{
				UIStatusBar.Show(Localization.Format("Can't capture", Localization.Get("Fac" + fid)), 10f);
			}

			int rank = MyPlayer.GetReputationRank(factionID);

			// High reputation grants followers
			if (rank > 5) MyPlayer.carryOverFollowers = 2;

			// Factions may provide additional followers
			TNet.DataNode fd = GameConfig.GetFaction(factionID);
			int max = fd.GetChild<int>("followers");
			if (max > MyPlayer.carryOverFollowers) MyPlayer.carryOverFollowers = max;

			// Request the followers to be spawned nearby
			if (MyPlayer.carryOverFollowers > 0 && GetComponent<BuffWhiteFlag>() == null && !canGoOnLand && !GameZone.isContested)
			{
				if (max != 0 || MyPlayer.hasNearbyRegionUnderControl)
					tno.Send("OnSpawnHelp", Target.Host, fid, (byte)MyPlayer.carryOverFollowers);
			}
			MyPlayer.carryOverFollowers = 0;
			MyPlayer.carryOverKillPoints = 0;

			UIProTip.Show(0, null, 0);

			// If the region is not under anyone's control, put up a pro-tip informing the player that they can fight and take control
			if (GameWorld.region != null)
			{
				if (GameWorld.region.dominantPlayerFaction < 1)
				{
					UIProTip.Show(30, null, 0);
				}
			}

			// If we just traveled to the very first region, start the tutorial quest
			if (GameZone.regionType == GameZone.RegionType.World)
			{
				int tut1 = MyPlayer.Get<int>("tutorial1");
				if (tut1 == 1)
				{
					NGUITools.AddMissingComponent<QuestTutorial1>(gameObject);
					if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
				}
			}
			// If we're in a combat instance, attach the combat instance quest
			else if (GameZone.regionType == GameZone.RegionType.Combat || GameZone.regionType == GameZone.RegionType.Heroic)
			{
				NGUITools.AddMissingComponent<QuestCombatInstance>(gameObject);
				if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
			}

			// Add a raid quest if this is a pirate raid
			if (TeamManager.pirateRaidInProgress)
			{
				NGUITools.AddMissingComponent<QuestRaid>(gameObject);
				if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
			}

			// December 2015 starter pack
			if (!MyPlayer.Get<bool>("dec15"))
			{
				MyPlayer.Set("dec15", true);

				EquipStarterItem(GameConfig.GenerateRandomHull(0, 10));
				EquipStarterItem(GameConfig.GenerateRandomSails(0, 10));
				EquipStarterItem(GameConfig.GenerateRandomCannons(0, 10));
				EquipStarterItem(GameConfig.GenerateRandomAmmo(0, 10));
				EquipStarterItem(GameConfig.GenerateRandomCaptain(0, 10));
				EquipStarterItem(GameConfig.GenerateRandomCrew(0, 10));

				TNet.DataNode fac = GameConfig.GetFaction(factionID);
				string affinity = fac.GetChild<string>("affinity");

				if (affinity == "Exploration")
				{
					// Diving suit
					EquipStarterItem(new PlayerItem()
					{
						icon		= "Item - Diving Suit",
						name		= Localization.Get("Diving Suit"),
						info		= Localization.Get("Diving Suit Info"),
						quality		= 10,
						type		= "Tool",
						attachables	= new string[] { "SkillDivingSuit" },
					});
				}
				else if (affinity == "Questing")
				{
					// Grappling hook
					EquipStarterItem(new PlayerItem()
					{
						icon		= "Item - Hook",
						name		= Localization.Get("Grappling Hook"),
						info		= Localization.Get("Grappling Hook Info"),
						quality		= 10,
						type		= "Tool",
						attachables = new string[] { "PickupItems" },
					});
				}

				if (!GameConfig.alwaysAtWar)
				{
					EquipStarterItem(new PlayerItem()
					{
						name		= Localization.Get("White Flag"),
						info		= Localization.Get("White Flag Info"),
						type		= "Flag",
						icon		= "Item - White Flag",
						attachables	= new string[]{ "BuffWhiteFlag" },
						quality		= 10,
					});
				}

				MyPlayer.Sync();
				MyPlayer.Save(false);
			}
		}

		StartCoroutine(NemesisCheck());
	}

	/// <summary>
	/// Adversary ships are removed after a delay if they're duplicates or their player is not present.
	/// </summary>

	protected IEnumerator NemesisCheck ()
	{
		yield return new WaitForSeconds(5f);

		// Remove duplicate adversaries and those whose player is gone
		if (mAdv != 0 && isMine)
		{
			if (GameUnit.Find(name) != this)
			{
				AdjustHP(-1f, 0f, null, 1f);
			}
			else
			{
				GamePlayer pl = GamePlayer.Find(mAdv);
				if (pl == null) AdjustHP(-1f, 0f, null, 1f);
			}
		}
	}

	/// <summary>
	/// Convenience method that quickly assigns a new item to the player.
	/// </summary>

	static void EquipStarterItem (PlayerItem item)
	{
		item.gold = 0;
		MyPlayer.EquipItem(item, null, true, false);
	}

	/// <summary>
	/// Our ship carried over enough following ships. Spawn a few of them nearby.
	/// </summary>

	[RFC]
	protected void OnSpawnHelp (int factionID, byte count)
	{
		if (player == null) return;

		int follow = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip ship = list[i];

			if (ship && GameConfig.GetReaction(factionID, ship.factionID) != GameConfig.Reaction.Hostile)
			{
				++follow;
			}
		}

		if (follow < 4)
		{
			++follow;

			Vector3 pos = mTrans.position;
			Vector3 ofs = mTrans.right * 3.5f;
			float ang = angle;

			TeamManager.CreateRandomShip(pos + ofs, ang, factionID, 0);

			if (follow < 4 && count > 1)
			{
				TeamManager.CreateRandomShip(pos - ofs, ang, factionID, 0);
			}
		}
	}

	/// <summary>
	/// Update all the colors on the ship.
	/// </summary>

	public void Init ()
	{
		mInitDone = true;
		UpdateFactionColors();

		if (player != null)
		{
			// Attach the player's scripts
			player.AttachScripts();

			// Apply the player's custom colors
			UpdateCustomColors();
		}
		else
		{
			// Default colors are provided by the faction (base) data
			sailColor0 = mFactionData.GetChild<Color>("sail0", Color.white);
			sailColor1 = mFactionData.GetChild<Color>("sail1", Color.black);
			hullColor0 = mFactionData.GetChild<Color>("hull0", GameConfig.defaultHull0);
			hullColor1 = mFactionData.GetChild<Color>("hull1", GameConfig.defaultHull1);
			symbolTex = mFactionData.GetChild<string>("symbol", "Pirate");

			// Local pirates get a randomized color that's always the same if the name doesn't change -- stylized pirates
			if (factionID == 0)
			{
				RandomGenerator rg = new RandomGenerator();
				rg.SetSeed((uint)name.GetHashCode());

				Color random = new Color((rg.value * 0.2f + 0.2f), (rg.value * 0.2f + 0.2f), (rg.value * 0.2f + 0.2f));

				if (rg.value < 0.5f)
				{
					hullColor0 = random;
					if (rg.value < 0.5f) hullColor1 *= rg.Range(0.75f, 1f);
				}
				else
				{
					hullColor0 = hullColor1;
					hullColor1 = random;
					if (rg.value < 0.5f) hullColor0 *= rg.Range(1.2f, 1f);
				}

				sailColor0 = random * 0.5f;

				// Adversaries and bosses get a random symbol.
				if (mAdv != 0 || bossTier > 1)
				{
					string[] symbols = GameConfig.data.GetChild<string[]>("symbols");
					symbolTex = symbols[rg.Range(symbols.Length)];
				}
			}
		}

		// Update all stats
		UpdateStatsAndTalents();

		if (MyPlayer.myShip == this)
		{
			// First ship init -- create effects that are local to the player
			Effect.CreatePlayerEffects();

			// We need to make sure that the stats are stored properly before any callback functions get called.

			if (MyPlayer.onSync != null) MyPlayer.onSync();
			if (MyPlayer.onStatsChanged != null) MyPlayer.onStatsChanged();
			if (MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
		}
	}

	/// <summary>
	/// Update all the faction colors.
	/// </summary>

	public void UpdateFactionColors ()
	{
		TNet.DataNode factions = GameConfig.factions;
		int c = QuestSmuggle.IsActiveOn(this) ? 0 : factionID;
		mFactionData = (c > -1 && c < factions.children.size) ? factions.children[c] : null;

		if (mFactionData == null || (!GameConfig.alwaysAtWar && this.HasBuff<BuffWhiteFlag>()))
		{
			pennantColor0 = Color.gray;
			pennantColor1 = Color.white;
			pennantColor2 = Color.white;
		}
		else
		{
			pennantColor0 = mFactionData.GetChild<Color>("pennant0", Color.white);
			pennantColor1 = mFactionData.GetChild<Color>("pennant1", Color.white);
			pennantColor2 = mFactionData.GetChild<Color>("pennant2", Color.white);
		}
	}

	/// <summary>
	/// Player-specific color update.
	/// </summary>

	public void UpdateCustomColors ()
	{
		if (player == null) return;

		// Set default colors
		hullColor0 = GameConfig.defaultHull0;
		hullColor1 = GameConfig.defaultHull1;

		// Update default colors first
		TNet.DataNode factions = GameConfig.factions;
		mFactionData = (factionID > -1 && factionID < factions.children.size) ? factions.children[factionID] : null;

		if (mFactionData != null)
		{
			hullColor0 = mFactionData.GetChild<Color>("hull0", hullColor0);
			hullColor1 = mFactionData.GetChild<Color>("hull1", hullColor1);
			sailColor0 = mFactionData.GetChild<Color>("sail0", Color.white);
			sailColor1 = mFactionData.GetChild<Color>("sail1", Color.black);
			symbolTex = mFactionData.GetChild<string>("symbol", "Pirate");
		}

		// Player's color data may take priority
		TNet.DataNode ndColors = player.data.GetChild("Custom", false);

		if (ndColors != null)
		{
			// Set the colors using old approach
			hullColor0 = ndColors.GetChild<Color>("hull0", hullColor0);
			hullColor1 = ndColors.GetChild<Color>("hull1", hullColor1);
			sailColor0 = ndColors.GetChild<Color>("sail0", sailColor0);
			sailColor1 = ndColors.GetChild<Color>("sail1", sailColor1);
			pennantTex = ndColors.GetChild<string>("pennant", pennantTex);
			symbolTex = ndColors.GetChild<string>("symbol", symbolTex);
		}

		TNet.DataNode eq = player.equipment;

		if (eq != null)
		{
			PlayerItem pi = eq.GetChild<PlayerItem>("Paint0");

			if (pi != null)
			{
				hullColor0 = GetHullColor0(pi.info);
			}

			pi = eq.GetChild<PlayerItem>("Paint1");

			if (pi != null)
			{
				hullColor1 = GetHullColor1(pi.info);
			}

			pi = eq.GetChild<PlayerItem>("Dye0");

			if (pi != null)
			{
				sailColor0 = GetSailColor0(pi.info);
			}

			pi = eq.GetChild<PlayerItem>("Dye1");

			if (pi != null)
			{
				sailColor1 = GetSailColor1(pi.info);
			}

			pi = eq.GetChild<PlayerItem>("Symbol");

			if (pi != null)
			{
				symbolTex = pi.info;
			}

			pi = eq.GetChild<PlayerItem>("Flag");

			if (pi != null)
			{
				if (pi.attachables == null || pi.attachables.Length == 0)
				{
					pennantTex = pi.info;
				}
			}
		}
	}

	/// <summary>
	/// Convert the string to Color.
	/// </summary>

	static Color GetHullColor0 (string text)
	{
		Color col = NGUIText.ParseColor(text);
		col.r = Mathf.Clamp01(0.1f + col.r * 0.9f);
		col.g = Mathf.Clamp01(0.1f + col.g * 0.9f);
		col.b = Mathf.Clamp01(0.1f + col.b * 0.9f);
		col.a = Mathf.Clamp01(col.a);
		return col;
	}

	/// <summary>
	/// Convert the string to Color.
	/// </summary>

	static Color GetHullColor1 (string text)
	{
		Color col = NGUIText.ParseColor(text);
		col.r = Mathf.Clamp01(0.3f + col.r * 0.7f);
		col.g = Mathf.Clamp01(0.3f + col.g * 0.7f);
		col.b = Mathf.Clamp01(0.3f + col.b * 0.7f);
		col.a = Mathf.Clamp01(col.a);
		return col;
	}

	/// <summary>
	/// Convert the string to Color.
	/// </summary>

	static Color GetSailColor0 (string text)
	{
		Color col = NGUIText.ParseColor(text);
		col.r = Mathf.Clamp01(col.r);
		col.g = Mathf.Clamp01(col.g);
		col.b = Mathf.Clamp01(col.b);
		col.a = Mathf.Clamp01(col.a);
		return col;
	}

	/// <summary>
	/// Convert the string to Color.
	/// </summary>

	static Color GetSailColor1 (string text)
	{
		Color col = NGUIText.ParseColor(text);
		col.r = Mathf.Clamp01(col.r);
		col.g = Mathf.Clamp01(col.g);
		col.b = Mathf.Clamp01(col.b);
		col.a = Mathf.Clamp01(col.a);
		return col;
	}

	/// <summary>
	/// Faction has changed for this ship.
	/// </summary>

	protected override void OnFactionChanged ()
	{
		UpdateFactionColors();
	}

	/// <summary>
	/// Whether the ship's hull can be repaired.
	/// </summary>

	public bool canRepairHull
	{
		get
		{
			// Can't repair right now if enemies are nearby or we're in combat
			if (enemiesNearby || isInCombat) return false;

			// Only damaged ships can be repaired
			if (health < 1f)
			{
				// Bosses must be docked to repair
				if (bossTier > 1)
				{
					// If the ship isn't already in dock, it needs to be in a nearby one.
					if (dockedTown == null || GameConfig.GetReaction(dockedTown, this) == GameConfig.Reaction.Hostile)
					{
						// Only non-enemy towns can be used, and the ship has to be close to the dock
						TNet.List<GameUnit> list = sightRangeList;

						for (int i = 0; i < list.size; ++i)
						{
							GameUnit unit = list[i];
							if (!(unit is GameTown)) continue;

							GameTown town = unit as GameTown;

							// Boss can't dock with those it considers its enemies
							if (GameConfig.GetReaction(town, this) == GameConfig.Reaction.Hostile) continue;

							if (GameTools.GetFlatSqrDistance(position, town.dockPos) < 6f)
							{
								return true;
							}
						}
						return false;
					}
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether the ship can be repaired by the specified unit.
	/// </summary>

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		if (!this || !unit) return false;
		if (enemiesNearby || isInCombat) return false;

		if (unit == this)
		{
			if (secondaryHealth < 1f)
				return true;

			if (health < 1f)
			{
				if (!canRepairHull) return false;
				if (player == null) return true;
				if (dockedTown != null && GameConfig.GetReaction(dockedTown, this) != GameConfig.Reaction.Hostile) return true;

				// Our own hull can be repaired when we have enough wood. NPCs can always repair
				if (MyPlayer.myShip == this)
				{
					int woodNeeded = 1;

					PlayerItem hull = MyPlayer.equipment.GetChild<PlayerItem>("Hull");

					if (hull != null)
					{
						woodNeeded = Mathf.Min(60, 1 + hull.gold / 2000);
					}

					if (mRepairWood > 0 || MyPlayer.GetResource("wood") >= woodNeeded) return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Repair the specified unit. This function will be called once every second.
	/// </summary>

	public override void RepairTick (GameUnit source)
	{
		if (canRepairHull)
		{
			// Base repair rate as a fraction of the maximum health
			float max = maxHealth;
			float repairRate = Mathf.Lerp(16f, 0.08f * max, 0.5f) / max;

			// Repair at full speed if docked
			if (dockedTown != null && GameConfig.GetReaction(this, dockedTown) != GameConfig.Reaction.Hostile)
			{
				AdjustHP(repairRate, 0.08f, null, 1f);
				return;
			}
			else if (health < 1f)
			{
				float h = GameTools.SampleHeight(position);
				repairRate = Mathf.Lerp(repairRate, repairRate * 0.5f, -(h + 1.5f) / 3f);

				// NPCs don't need resources in order to repair themselves
				if (source != this || player == null)
				{
					AdjustHP(repairRate, 0.08f, null, 1f);
					return;
				}
				else if (MyPlayer.myShip == this)
				{
					// Repairing at sea requires wood
					SkillRepair sr = GetComponent<SkillRepair>();
					int wood = (sr == null) ? 0 : sr.requiredResources[0].value;

					if (mRepairWood > 0 || wood == 0 || MyPlayer.ModifyResource("wood", -wood, true) >= 0)
					{
						AdjustHP(repairRate, 0.08f, source, 1f);

						if (this.HasBuff<BuffFog>()) Steam.UnlockAchievement("Fog Repair", true);

						if (mRepairWood > 0)
						{
							--mRepairWood;
						}
						else
						{
							mRepairWood = 1;
						}
						return;
					}
					else source.hudText.Add(Localization.Format("Need resource", GameTools.GetResourceSymbol("wood")), Color.yellow, 0f);
				}
			}
		}
		AdjustHP(0f, 0.08f, source, 1f);
	}

	/// <summary>
	/// Sets the brake to the maximum value.
	/// </summary>

	public override void ForceBrake () { mMove.y = 0f; mBrakeRelease = Time.time + 1f; }

	/// <summary>
	/// Update the move axes for the ship.
	/// </summary>

	protected override void UpdateMoveAxes ()
	{
		// Only the local player's ship reads the input
		if (!MouseControl.isActive && !UILoadingScreen.isVisible && MyPlayer.ship == this)
		{
			Vector3 dir = Drararix.InputManager.moveAxis;
			mMove.x = dir.x;
			brake = InputManager.brake || (autoBrake && Mathf.Abs(dir.y) < 0.1f);
			if (brake) UIProTip.Hide(1);

			bool b = brake;
			if (b) dir.y = 0f;

			// Ensure that the docked ships aren't moving back after the player releases the control
			bool isMoving = Mathf.Abs(dir.y) > 0.1f;

			if (!isMoving && dockedTown != null && !isInCombat) b = true;

			if (isMoving)
			{
				mMove.y = Mathf.Clamp(mMove.y + Time.unscaledDeltaTime * dir.y, -1f, 1f);
			}
			else if (mMove.y < 0f) b = true;

			// Steer using the left thumbstick
			if (UIWindow.current == null && InputManager.leftThumb.magnitude > 0.1f)
			{
				Vector3 point = position;
				point.x += InputManager.leftThumb.x * 10f;
				point.z += InputManager.leftThumb.y * 10f;
				SteerTowards(point);
			}

			if (b)
			{
				if (mMove.y < 0f)
				{
					mMove.y = Mathf.Min(mMove.y + Time.unscaledDeltaTime, 0f);
				}
				else
				{
					mMove.y = Mathf.Max(mMove.y - Time.unscaledDeltaTime, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Update the dust and the wheels based on how fast we're going.
	/// </summary>

	protected override void UpdateWheelEmitters ()
	{
		float alpha = 1f - Mathf.Clamp01(Mathf.Abs(relativeMovementSpeed * 2f));
		alpha *= alpha;
		alpha = 1f - alpha;

		Vector3 ts = mTrans.position;
		bool a = isActive;
		mAlpha = Mathf.Lerp(mAlpha, (a && ts.y > -0.5f && ts.y < 0.2f) ? alpha : 0f, Time.deltaTime * 3f);
		UpdateEmitters(isActive, mAlpha);

		if (mWheels != null)
		{
			a = (isActive && ts.y > 0f);
			float wheelStrength = a ? alpha : 0f;

			for (int i = 0; i < mWheels.Length; ++i)
				mWheels[i].UpdateEmitter(wheelStrength, a);
		}
	}

	/// <summary>
	/// Update all ship wake effects.
	/// </summary>

	protected override void UpdateEmitters (bool enable, float alpha)
	{
		if (dustEmitters != null && dustEmitters.Length > 0)
		{
			// Ensure that the colors are remembered before we start modifying them, and all the emitters are turned off
			if (mEmitterColors == null)
			{
				mEmitterColors = new Color[dustEmitters.Length];

				for (int j = 0; j < dustEmitters.Length; ++j)
				{
					ParticleSystem emitter = dustEmitters[j];
					mEmitterColors[j] = emitter.startColor;
					emitter.enableEmission = false;
				}
			}

			for (int j = 0; j < dustEmitters.Length; ++j)
			{
				ParticleSystem emitter = dustEmitters[j];

				if (enable && (j < 2 || GraphicsQuality.level > 0.15f))
				{
					Color col = mEmitterColors[j];
					col.a *= alpha;
					emitter.startColor = col;

					if (isActive && !emitter.isPlaying) emitter.Play();
					emitter.enableEmission = isActive;
				}
				else
				{
					emitter.enableEmission = false;
				}
			}
		}
	}

	/// <summary>
	/// Update the alpha level of the engine sound based on relative movement speed.
	/// </summary>

	protected override void UpdateEngineSound ()
	{
		if (engineSound != null)
		{
			float delta = Time.deltaTime * 3f;
			engineSound.volume = Mathf.Lerp(engineSound.volume, isActive ? Mathf.Abs(relativeMovementSpeed) * NGUITools.soundVolume * mMaxVolume : 0f, delta);

			if (!engineSound.isPlaying && engineSound.volume > 0.01f)
			{
				engineSound.enabled = true;
				engineSound.loop = true;
				engineSound.Play();
			}
		}
	}

	/// <summary>
	/// Fixed update call, intended for physics.
	/// </summary>

	protected override void OnFixedUpdate ()
	{
		base.OnFixedUpdate();
		Vector3 myPos = mTrans.position;

#if USE_AI
		if (!mIsTraveling && isActive && isMine)
		{
			if (myPos.y < explodeBelow || (myPos.y < 0.2f && Vector3.Dot(Vector3.up, mTrans.rotation * Vector3.up) < 0f))
			{
				// Place the wreck upright on the water's surface before the death animation plays
				if (deathAnimation != null)
				{
					myPos.y = 0f;
					mTrans.position = myPos;
					Vector3 ffwd = mTrans.rotation * Vector3.forward;
					ffwd.y = 0f;
					ffwd.Normalize();
					mTrans.rotation = Quaternion.LookRotation(ffwd);
				}
				Explode();
			}
			else
			{
				TravelCheck();
			}
		}
#endif

		float rel = relativeMovementSpeed;
		float vel = Mathf.Clamp(rel, -1f, 1f);
		vel = velocityDragCurve.Evaluate(1f - (vel * 0.5f + 0.5f));
		if (!isActive) vel += destroyedVelDrag;
		mRb.drag = Mathf.Max(0.05f, vel);
		mRb.angularDrag = isActive ? 0.05f : Mathf.Max(0.05f, destroyedAngDrag);

		if (explodeBelow < -1f && myPos.y < 0f)
		{
			float f0 = Mathf.Clamp01(-myPos.y * 2f);

			if (f0 > 0.001f)
			{
				f0 *= mRb.mass * -Physics.gravity.y * 0.8f;
				mRb.AddForce(Vector3.up * f0);
			}
		}
	}

	/// <summary>
	/// Cache the thresholds used for final teleporting.
	/// </summary>

	[System.NonSerialized] float mThreshold0 = 0f;
	[System.NonSerialized] float mThreshold1 = 0f;

	/// <summary>
	/// Check to see if the ship has reached the edge of the world.
	/// </summary>

	protected void TravelCheck ()
	{
		if (!mCanTravel) return;

		Vector3 pos = mTrans.position;

		if (mThreshold0 == 0f)
		{
			mThreshold0 = ZoneCreator.terrainSize * 0.5f + 0.5f;
			mThreshold1 = ZoneCreator.terrainSize * 0.5f + 7f;
		}

		// We're close to the edge of this zone
		if (pos.x < -mThreshold0 || pos.x > mThreshold0 || pos.z < -mThreshold0 || pos.z > mThreshold0)
		{
			ZoneData cz = GameWorld.region;
			if (cz == null) return;

			if (MyPlayer.ship == this)
			{
				UIStatusBar.ShowLocalized("Leaving area", 0.25f);
			}

			// +X
			if (pos.x > mThreshold1)
			{
				// No player? Go poof.
				if (player == null || (isInCombat && isOtherPlayerClose))
				{
					AdjustHP(-1f, 0f, null, 1f);
				}
				else
				{
					ZoneData nz = GameWorld.GetZone(cz.x + 1, cz.y);
					if (nz == null || (nz.isBlocked && nz.townCount == 0)) return;
					mIsTraveling = true;

					// Position used for source and destination
					pos.x = -(ZoneCreator.terrainSize * 0.5f - 1f);
					mCanTravel = false;
					MyPlayer.TravelTo(nz.id, pos, angle, 0);
				}
			}
			else if (pos.z > mThreshold1)
			{
				// No player? Go poof.
				if (player == null || (isInCombat && isOtherPlayerClose))
				{
					AdjustHP(-1f, 0f, null, 1f);
				}
				else
				{
					ZoneData nz = GameWorld.GetZone(cz.x, cz.y + 1);
					if (nz == null || (nz.isBlocked && nz.townCount == 0)) return;
					mIsTraveling = true;

					// Position used for source and destination
					pos.z = -(ZoneCreator.terrainSize * 0.5f - 1f);
					mCanTravel = false;
					MyPlayer.TravelTo(nz.id, pos, angle, 3);
				}
			}
			// -X
			else if (pos.x < -mThreshold1)
			{
				// No player? Go poof.
				if (player == null || (isInCombat && isOtherPlayerClose))
				{
					AdjustHP(-1f, 0f, null, 1f);
				}
				else
				{
					ZoneData nz = GameWorld.GetZone(cz.x - 1, cz.y);
					if (nz == null || (nz.isBlocked && nz.townCount == 0)) return;
					mIsTraveling = true;

					// Position used for source and destination
					pos.x = ZoneCreator.terrainSize * 0.5f - 1f;
					mCanTravel = false;
					MyPlayer.TravelTo(nz.id, pos, angle, 2);
				}
			}
			else if (pos.z < -mThreshold1)
			{
				// No player? Go poof.
				if (player == null || (isInCombat && isOtherPlayerClose))
				{
					AdjustHP(-1f, 0f, null, 1f);
				}
				else
				{
					ZoneData nz = GameWorld.GetZone(cz.x, cz.y - 1);
					if (nz == null || (nz.isBlocked && nz.townCount == 0)) return;
					mIsTraveling = true;

					// Position used for source and destination
					pos.z = ZoneCreator.terrainSize * 0.5f - 1f;
					mCanTravel = false;
					MyPlayer.TravelTo(nz.id, pos, angle, 1);
				}
			}
		}
	}

	/// <summary>
	/// Send an occasional update to other players about this ship's position.
	/// </summary>

	protected override void SyncNow ()
	{
		if (isActive)
		{
			Vector3 pos = mTrans.position;
			Vector3 vel = mRb.velocity;

			if (canGoOnLand)
			{
				tno.Send(18, Target.OthersSaved, pos.x, pos.z, mTrans.rotation, vel, brake);
			}
			else
			{
				float angle = mTrans.rotation.eulerAngles.y;
				tno.Send(16, Target.OthersSaved, pos.x, pos.z, angle, vel, brake);
			}
		}
	}

	/// <summary>
	/// Sync the specified ship.
	/// </summary>

	[RFC(16)]
	protected void OnSyncShip (float x, float z, float angle, Vector3 vel, bool br)
	{
		Vector3 pos = new Vector3(x, mTrans.position.y, z);
		Vector3 rot = mTrans.rotation.eulerAngles;

		rot.y = angle;
		brake = br;
		MoveLocal(pos, Quaternion.Euler(rot), vel);
		UpdateFactionColors();
	}

	/// <summary>
	/// Sync the specified ship.
	/// </summary>

	[RFC(18)]
	protected void OnSyncShip (float x, float z, Quaternion rot, Vector3 vel, bool br)
	{
		Vector3 pos = new Vector3(x, mTrans.position.y, z);
		brake = br;
		MoveLocal(pos, rot, vel);
		UpdateFactionColors();
	}

	/// <summary>
	/// When hit by projectiles, take damage.
	/// </summary>

	protected void OnTriggerEnter (Collider col)
	{
#if USE_AI
		Projectile proj = col.GetComponent<Projectile>();

		// Only consider projectiles that haven't hit anything yet
		if (proj != null && proj.hitCount == 0 && proj.damage != 0f)
		{
			// If either the ship or the projectile have a source listed, only legitimate attacks can go through immunity checks
			if (proj.source != null && !CanApplyDamageFrom(proj.source)) return;

			// Check the relationship between units
			GameConfig.Reaction reaction = (proj.source != null) ? GameConfig.GetReaction(proj.source, this) : GameConfig.GetReaction(proj.factionID, factionID);

			// Only projectiles from enemies can be accepted.
			if (reaction == GameConfig.Reaction.Hostile)
			{
				float max = maxSailHealth;

				if (max > 0f)
				{
					float dmg = proj.damage;

					// Chain shot damages sails much more
					if (proj.type == Projectile.Type.Shredding && Random.value < 0.15f)
					{
						AddBuff("BuffChainShot", 1f, 6f);
					}
					else
					{
						dmg *= 0.35f;
					}

					// Damage ship sails if this is a chain shot... or just a bit of them
					AdjustHP(0f, -dmg / max, null, 1f);
				}

				// Reduce the damage done by the percentage remaining on the sails, then
				proj.damage *= (1f - secondaryHealth);

				// Increase drag based on how damaged the sails are.
				float drag = secondaryHealth * 4f;
				if (proj.cachedRB.drag < drag) proj.cachedRB.drag = drag;

				// Only let damagers do damage once
				proj.hitCount++;
			}
		}
#endif
	}

	/// <summary>
	/// Collisions with terrain reef the ship, while collisions with other ships cause ramming damage.
	/// </summary>

	virtual protected void OnCollisionEnter (Collision col)
	{
		if (isActive)
		{
			Rigidbody rb = col.rigidbody;
			Projectile ps = (rb != null) ? rb.GetComponent<Projectile>() : null;

			// If this is a projectile, just return out
			if (ps != null) return;

			Vector3 rv = col.relativeVelocity;
			rv.y = 0f;
			float dmg = rv.magnitude;

			// Give haptic feedback if the controlled ship hits something
			if (MyPlayer.ship == this)
			{
				Drararix.InputManager.Vibrate(dmg * (0.15f));
			}

			int lay = col.gameObject.layer;

			if (terrainLayer == -1) terrainLayer = LayerMask.NameToLayer("Terrain");

			// Hit terrain
			if (lay == terrainLayer)
			{
				// Ships that are easily kept afloat are able to go across shallow terrain
				if (effectiveClearance < 0f)
				{
					// Mark the ship as reefed
					mReefTime = Time.time + 2f;
					
					// Calculate the collision direction
					if (col.contacts.Length > 0)
					{
						collisionPoint = col.contacts[0].point;
						collisionDirection = mTrans.position - collisionPoint;
						collisionDirection.y = 0f;
						collisionDirection.Normalize();
					}
					else collisionDirection = Vector3.zero;

					// Take damage
					if (isMine)
					{
						float skill = 0.05f * dmg;
						if (skill > 0.35f) skill = 0.35f;

						if (skill > 0.1f)
						{
							ForceBrake();
							Sync();

							GameTools.PlaySound(GameAudio.instance.hitReef, 1f, 1f, transform.position, false, 128);
							if (player != null || (mAI != null && mAI.control != null))
							{
								AdjustHP(-skill, 0f, null, 1f);
							}
						}
						else if (MyPlayer.ship == this)
						{
							UIProTip.Show(1, null, 0);
						}
					}
				}
			}
			// Ships are ramming too, not just grinding the shore
			else if (lay == 0)
			{
				if (isMine)
				{
					float skill = 0.05f * dmg;

					// Ramming and hitting a cliff is dangerous stuff, you know. Let's keep it in check.
					if (skill > 0.35f) skill = 0.35f;

					if (skill > 0.1f)
					{
						ForceBrake();
						Sync();

						GameTools.PlaySound(GameAudio.instance.hitReef, 1f, 1f, transform.position, false, 128);
						if (player != null || (mAI != null && mAI.control != null))
						{
							AdjustHP(-skill, 0f, null, 1f);
						}
					}
					else if (MyPlayer.ship == this)
					{
						UIProTip.Show(1, null, 0);
					}
				}
			}

			// Hit another ship is determined below
			else
			{
				GameShip otherShip = col.gameObject.GetComponentInParent<GameShip>();

				if (otherShip != null)
				{
					// Restrict the ship's physics while colliding with another ship
					if (++mCollisions == 1)
					{
						// Without this flag, the ships can actually fly above the water into the air
						mRb.constraints |= RigidbodyConstraints.FreezePositionY;
					}

					// Play the ship hitting sound
					if (GameAudio.instance != null)
					{
						GameTools.PlaySound(GameAudio.instance.hitShip, 1f, 1f, transform.position, false, 128);
					}

					if (otherShip.CanApplyDamageFrom(this))
					{
						// Ramming the other ship: do we want to apply damage?
						int tier = otherShip.bossTier;

						// Size ratio is used to determine how much damage to apply, as well as sustain from the other boat.
						float ratio = (rammingSize + bossTier) / (otherShip.rammingSize + tier);

						// Our boats should not be destroyed instantly
						float ramDmg = 0.035f * dmg * ratio;

						// Limit the ramming damage
						float dmgLimit = 0.35f;
						if (ramDmg > dmgLimit) ramDmg = dmgLimit;

						// Weak hits cause no damage
						if (ramDmg > 0.1f)
						{
							if (otherShip.player == null && otherShip.isBoss) ramDmg *= 0.75f;
							if (tier > 3) ramDmg *= 0.5f;
							else if (otherShip.player != null && otherShip.player.Get<int>("spec") == 0) ramDmg = Mathf.Lerp(ramDmg, 0f, 0.03f * otherShip.GetTalentStrength("Def2"));

							if (ramDmg != 0f) otherShip.AdjustHP(-ramDmg, 0f, this, 1f);
						}
					}
				}
			}
		}
		else mReefTime = 0f;
	}

	/// <summary>
	/// Restore the ship's moving ability.
	/// </summary>

	protected void OnCollisionExit (Collision col)
	{
		if (col.gameObject.GetComponentInParent<GameShip>() != null)
		{
			if (--mCollisions < 1)
			{
				mCollisions = 0;
				mRb.constraints &= ~RigidbodyConstraints.FreezePositionY;

				if (!mRb.isKinematic)
				{
					mRb.angularVelocity = Vector3.zero;
					LimitVelocity();
				}
				return;
			}
		}

		if (terrainLayer != -1 && col.gameObject.layer == terrainLayer)
		{
			mReefTime = 0f;
		}
	}

	/// <summary>
	/// Limit the ship's velocity to local X axis.
	/// </summary>

	private void LimitVelocity ()
	{
		if (!mRb.isKinematic)
		{
			Vector3 o = mTrans.forward;
			o.y = 0f;
			Quaternion q = Quaternion.LookRotation(o);

			Vector3 vel = Quaternion.Inverse(q) * mRb.velocity;
			vel.x = Mathf.Clamp(vel.x, -0.5f, 0.5f);
			vel.y = 0f;
			mRb.velocity = q * vel;
		}
	}

	/// <summary>
	/// The ship needs to rotate in the direction of the wind.
	/// </summary>

	protected override void FixedUpdate ()
	{
		bool active = isActive;
		Vector3 windDir;
		float windStr;
		GameWind.GetAt(mTrans.position, out windDir, out windStr, false);

		if (active)
		{
			// Advance our cached timer used below
			AdvanceTime(Time.deltaTime);

			if (isReefed)
			{
				mRb.AddForce(collisionDirection * mRb.mass * 8f, ForceMode.Force);
			}
			else
			{
				float strength = windTiltStrength;
				Vector3 cen = mCenter;

				// Tilt towards the wind
				if (!canGoOnLand || mTrans.position.y < 0f)
				{
					cen.x += strength * 0.015f * Mathf.Sin(mTime0);
					cen.z += strength * 0.1f * Mathf.Sin(mTime1);
					cen += mTrans.InverseTransformDirection(windDir) * (windStr * strength * 0.03f);
				}
				else if (mTrans.up.y < 0f)
				{
					cen.y -= 1f;
				}

				// Update the center of mass
				centerOfMass.localPosition = cen;
				mRb.centerOfMass = cen;

				// Eliminate drifting when not moving and trying to turn
				if (Mathf.Abs(mMove.y) < 0.15f)
				{
					float rel = Mathf.Abs(relativeMovementSpeed);

					if (rel < 0.25f)
					{
						Vector3 rbvel = mRb.velocity;
						rel = Mathf.Lerp(0.95f, 1f, rel / 0.25f);
						rbvel.x *= rel;
						rbvel.z *= rel;
						mRb.velocity = rbvel;
					}
				}
			}
		}

		if (!mRb.isKinematic)
		{
			// Collision detection should minimize drag side to side. When the ship is spun, however, collision detection should not kick in.
			if (mCollisions > 0) LimitVelocity();

			// Ownership should make the ship move towards its designated target and affect other ships if they're close enough
			OnFixedUpdate();
		}

		if (active && mNextSync < Time.time)
		{
			Sync();
		}
	}

	/// <summary>
	/// Apply damage to the ship.
	/// </summary>

	public override void AdjustHP (float primary, float secondary = 0f, GameUnit source = null, float threshold = 1f)
	{
		// Don't let enemies get hurt if the player is not around
		if (primary < 0f || secondary < 0f)
		{
			if (factionID != 0 && !enemiesNearby && isUndiscoveredQuestUnit) return;
		}

		// Figure out how much health we're adjusting by, in maximum hit points
		float hp = primary * maxHealth + secondary * maxSailHealth;
		if (hp == 0f) return;

		if (source != null && source.player != null)
		{
			source.player.RecordDamage(hp);
		}

		if (isMine)
		{
			AdjustRFC(primary, secondary, (source != null ? source.tno.uid : 0), threshold);
		}
		else
		{
			TNet.Player target = TNManager.GetPlayer(ownerID);

			// Send the damage to the player we know
			if (target != null)
			{
				tno.Send(21, target, primary, secondary, (source != null ? source.tno.uid : 0), threshold);
			}
			// Otherwise pass it through the host
			else tno.Send(21, Target.Host, primary, secondary, (source != null ? source.tno.uid : 0), threshold);
		}
	}

	/// <summary>
	/// Show damage text above the head.
	/// </summary>

	protected override void ShowDamage (float primary, float secondary)
	{
		if (hudText == null) return;
		float damage = primary * maxHealth + secondary * maxSailHealth;

		if (damage < 0f)
		{
			if (primary < -0.5f)
			{
				hudText.Add("* " + Mathf.RoundToInt(damage) + " *", Color.red, 1f);
			}
			else
			{
				hudText.Add(damage, Color.red, 0f);
			}
		}
	}

	/// <summary>
	/// Reefed ships only enter combat when enemies are nearby.
	/// </summary>

	protected override void PlaceInCombat ()
	{
		if (!isReefed || enemiesNearby) isInCombat = true;
	}

	/// <summary>
	/// Whether this ship can currently be attacked.
	/// </summary>

	public override bool canBeAttacked
	{
		get
		{
			if (!this) return false;
			if (mTrans != null && mTrans.position.y < -0.5f) return false;

			if (player != null)
			{
				// Just restored players should not be attacked
				if (this.HasBuff<BuffInvulnerable>()) return false;

				// In lands where the white flag can be used, it's a really good idea to do that -- and to not be attacked
				if (GameZone.isRegularType && this.HasBuff<BuffWhiteFlag>() && GameZone.isContested) return false;

				// This unit can be attacked
				return true;
			}

			// If this is an adversary, it can be attacked by the player even if it's not reacting to the player's pings
			if (mAdv != 0) return discoveredByPlayer;

			// Undiscovered quest units can only be attacked when a player is close
			return (!isUndiscoveredQuestUnit || isPlayerClose);
		}
	}

	/// <summary>
	/// Apply damage and repairing.
	/// </summary>

	protected override void OnAdjustHP (float primary, float secondary)
	{
		// Ships that can't be attacked can't be damaged
		if (!canBeAttacked)
		{
			if (primary < 0f) primary = 0f;
			if (secondary < 0f) secondary = 0f;
		}

		if (health > 0f)
		{
			float curHP = health;
			float curSail = secondaryHealth;

			// Adjust our hit points by the argument
			float hp = Mathf.Clamp01(curHP + primary);
			float sp = Mathf.Clamp01(curSail + secondary);

			// If we adjusted the hit points, inform of the change
			if (curHP != hp || curSail != sp)
			{
				OnSetHP(hp, sp);
				tno.Send(17, Target.OthersSaved, hp, sp);

				// If the hull is dangerously low, pro tip
				if (hp < 0.25f && MyPlayer.myShip == this) UIProTip.Show(25, null, 0);

				// If we fell to zero, this ship has been destroyed
				if (health == 0f)
				{
					// High challenge boss achievement
					if (factionID == 0 && isPlayerClose && player == null && GameZone.challengeLevel > 12 && isBoss)
						Steam.UnlockAchievement("Ch13", true);

					// Award all the local players with XP
					AwardXP();

					if (onKill != null) onKill(this);
					Explode();
				}
			}
		}
	}

	/// <summary>
	/// Called when this unit has killed something.
	/// </summary>

	protected override void OnKillNotification ()
	{
		if (player == null && mAI != null)
		{
			mAI.OnKill();
		}
	}

	/// <summary>
	/// Remove all the cloth at once so it doesn't have to be done via distance checks.
	/// </summary>

	void RemoveCloth ()
	{
		ShipSail[] cloths = GetComponentsInChildren<ShipSail>();

		foreach (ShipSail sail in cloths)
		{
			sail.DestroyCloth();
		}
	}

	/// <summary>
	/// Shipwreck logic.
	/// </summary>

	protected override void OnDeath (Vehicle v)
	{
		// The server must, and only the server should, re-evaluate the zone's state
		if (TNManager.isHosting) GameZone.EndWarIfPossible();

		// Player has taken down their nemesis
		if (mAdv != 0 && MyPlayer.id == mAdv)
		{
			Steam.IncrementStat("Adv", true);
		}

		// We want to track this ship for the player -- obtainable parts, achievements, etc
		if (MyPlayer.myShip != null && sightRangeList.Contains(MyPlayer.myShip))
		{
			MyPlayer.CompleteBonus(Quest.Bonus.Aggressive);
			MyPlayer.CompleteBonus(Quest.Bonus.Pacifist, false);

			if (isBoss) Steam.UnlockAchievement("Pirate Captain", false);
			Steam.IncrementStat("part", true);

			// If this ship has a prefab name, count kill towards that ship
			if (!string.IsNullOrEmpty(prefabName))
			{
				string bpName = prefabName + " Blueprints";

				// If this ship has no blueprints, accumulate kills
				if (!MyPlayer.IsUnlocked(bpName))
				{
					if (MyPlayer.IncrementCounter(prefabName) > 9 || GameConfig.random.value < 0.05f * MyPlayer.GetLuckMultiplier())
					{
						string text = NGUIText.EncodeColor(Localization.Get(prefabName), new Color(1f, 0.65f, 0.33f));
						UIStatusBar.Show(Localization.Format("Unlock Blueprints", text, 5f));
						MyPlayer.Unlock(bpName);
					}
				}
			}
		}

		health = 0f;
		secondaryHealth = 0f;

		if (player != null) player.summaryDeaths++;
		RemoveCloth();

		if (MyPlayer.myShip == this && isMine)
		{
			MyPlayer.carryOverKillPoints = 0;
			MyPlayer.carryOverFollowers = 0;

			Steam.IncrementStat("deaths", true);

			// When the player dies while carrying cargo, spawn FloatingLoot for each instance of cargo
			// The player will be given a small window of time to retrieve their valuable goods
			TNet.DataNode eq = MyPlayer.equipment;

			for (int i = 0; i < 5; ++i)
			{
				TNet.DataNode ndCargo = eq.GetChild("Cargo" + i);
				if (ndCargo == null) continue;

				PlayerItem cargo = ndCargo.Get<PlayerItem>();
				if (cargo == null) continue;
				if (cargo.type != "Shipment") continue;

				// Check if the shipment is important or not
				Quest q = MyPlayer.GetQuest(cargo);
				if (q != null && !q.lostOnDeath) continue;

				// Erase the item
				ndCargo.value = null;
				MyPlayer.syncNeeded = true;
				MyPlayer.saveNeeded = true;

				// Notify the player of what they lost
				UIStatusBar.Show(Localization.Format("Something lost", cargo.name));
				UIProTip.Show(13, null, 0);

				// Spawn FloatingLoot for the cargo if this isn't a quest item
				if (cargo.quest == null) StartCoroutine(DelayedDrop(cargo, 8f + i * 0.65f));
			}

			// Figure out where the player will respawn on their next ship
			MyPlayer.respawnTown = GameTown.FindClosestRespawn(transform.position, factionID);
		}

		// Determine whether the ship is eligible for dropping items
		bool eligibleForItems = true;

		if (player != null && player.ship == this)
		{
			eligibleForItems = killCount > 3 && GameZone.challengeLevel < 13;
			player.ship = null;
		}
		player = null;

		if (!mIsPlayingAnim)
		{
			mIsPlayingAnim = true;
			PlayDeathAnimation(eligibleForItems);
		}

		// All the players must receive XP for killing the previously discovered pirates
		if (factionID == 0)
		{
			if (TNManager.isHosting)
			{
				GameZone.AwardPirateXP();
			}
		}

		// Disable ghost particle emitters
		if (mGhostEffects != null)
		{
			foreach (ParticleSystem emitter in mGhostEffects)
			{
				emitter.enableEmission = false;
			}
		}

		// Death notification
		if (onDeath != null) onDeath(this);
	}

	/// <summary>
	/// Animate the ship.
	/// </summary>

	protected virtual void PlayDeathAnimation (bool eligibleForItems)
	{
		if (deathAnimation != null)
		{
			deathAnimation.Play();
			StartCoroutine(DelayedSplash());
			StartCoroutine(DelayedDisable());
		}
		else Splash();

		// Loot the ship
		if (discoveredByPlayer && !MyPlayer.isObserver && GamePlayer.me != null && !GamePlayer.me.isAFK)
			StartCoroutine(DelayedLoot(eligibleForItems));

		// Destroy the ship when it's not visible
		StartCoroutine(DelayedDestroy());
	}

	/// <summary>
	/// Spawn the specified loot with a delay.
	/// </summary>

	protected IEnumerator DelayedDrop (PlayerItem item, float delay)
	{
		yield return new WaitForSeconds(delay);

		Vector3 pos = position;
		pos.x += Random.Range(-0.2f, 0.2f);
		pos.y = -0.1f;
		pos.z += Random.Range(-0.2f, 0.2f);
		FloatingLoot.Create(pos, item);
	}

	/// <summary>
	/// Create an explosion effect, damaging nearby ships.
	/// </summary>

	override protected void OnCreateExplosion ()
	{
		// Search for nearby hull layer
		Vector3 myPos = position;
		DamageNearbyShips(myPos);
		DisableObjectsOnExplosion();

		GameObject auxGO = DynamicRoot.Create(explosionPrefab, mTrans.position, Quaternion.LookRotation(flatForward));
		Destroy(auxGO, 4f);
	}

	/// <summary>
	/// Damage nearby ships, if any are found, by a modest amount.
	/// </summary>

	protected void DamageNearbyShips (Vector3 myPos)
	{
		int hull = (1 << LayerMask.NameToLayer("Hull"));
		Collider[] cols = Physics.OverlapSphere(myPos, 5f, hull);
		TNet.List<GameUnit> damaged = new TNet.List<GameUnit>();

		for (int i = 0, imax = cols.Length; i < imax; ++i)
		{
			Collider col = cols[i];
			GameUnit unit = col.GetComponentInParent<GameUnit>();

			if (unit != null && unit is GameShip && unit.isActive && unit.isMine && !damaged.Contains(unit))
			{
				damaged.Add(unit);

				// Get the ship distance, remove the ships radiuses and the 2 unit distance, and now figure out how close to each other are they
				float distance = (Vector3.Distance(myPos, unit.position) - 2f) / 5f;
				distance = Mathf.Clamp01(1f - distance);

				// Damage scales better making it not 1/r
				distance = Mathf.Lerp(distance, distance * distance, 0.5f);

				// Apply damage if the ship is close enough
				if (distance > 0.01f)
				{
					unit.AdjustHP(-0.25f * distance, -0.35f * distance);
				}
			}
		}
	}

	/// <summary>
	/// Disable the specified game objects on explosion.
	/// </summary>

	protected void DisableObjectsOnExplosion ()
	{
		// Disable objects so that they don't remain floating in the air
		if (disableOnExplosion != null)
		{
			for (int i = 0, imax = disableOnExplosion.Length; i < imax; ++i)
			{
				GameObject go = disableOnExplosion[i];
				if (go != null) go.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Alternative splash animation.
	/// </summary>

	protected IEnumerator DelayedSplash ()
	{
		yield return new WaitForSeconds(2.25f);
		Splash();
	}

	/// <summary>
	/// Splash the water with a wreck effect, such as bubbles.
	/// </summary>

	protected void Splash ()
	{
		if (deathEffectPrefab != null)
		{
			Vector3 myPos = mTrans.position;

			if (myPos.y < 0.2f)
			{
				myPos.y = 0f;
				Vector3 fwd = mTrans.forward;
				fwd.y = 0f;
				GameObject go = DynamicRoot.Create(deathEffectPrefab, myPos, Quaternion.LookRotation(fwd.normalized));
				Destroy(go, 12f);
			}
		}
	}

	/// <summary>
	/// DelayedDisable all colliders after the death animation has completed.
	/// </summary>

	protected IEnumerator DelayedDisable ()
	{
		yield return new WaitForSeconds(7f);

		if (mTrans.position.y > -0.5f)
		{
			Collider[] cols = GetComponentsInChildren<Collider>();
			foreach (Collider c in cols) c.enabled = false;
		}
	}

	/// <summary>
	/// Create loot after a delay.
	/// </summary>

	protected IEnumerator DelayedLoot (bool eligibleForItems)
	{
		yield return new WaitForSeconds(7.5f);

		int tier = bossTier;
		bool heroicLoot = (GameZone.regionType == GameZone.RegionType.Heroic && factionID == 0 && !GameZone.piratesDefeated
			&& (tier > 1 || GameConfig.random.value < 0.25f));

		// Non-bosses drop cargo
		if (factionID == 0 || !heroicLoot)
		{
			Vector3 pos = position;
			pos.y = -0.1f;
			int level = GameZone.challengeLevel;

			bool nonHeroicLoot = (!heroicLoot && tier > 0 && mAI != null);

			if (nonHeroicLoot && tier < 2 && eligibleForItems && level > 12)
			{
				if (!GameZone.piratesDefeated || TeamManager.pirateRaidInProgress)
				{
					nonHeroicLoot = (Random.value < 0.125f);
				}
				else
				{
					int count = 1;
					for (int i = 0; i < list.size; ++i)
					{
						GameShip ship = list[i];
						if (ship != null && ship && ship.bossTier > 0) ++count;
					}

					if (count > 3) nonHeroicLoot = (Random.value < 0.125f);
					else if (count > 2) nonHeroicLoot = (Random.value < 0.2f);
					else if (count > 1) nonHeroicLoot = (Random.value < 0.25f);
				}
			}

			// Adversaries always drop non-heroic loot, and better than before
			bool isAdversary = (adversary != 0);
			if (isAdversary) nonHeroicLoot = true;

			// Non-heroic loot may include premium items
			if (nonHeroicLoot && eligibleForItems)
			{
				float rv = GameConfig.random.value;

				if (rv < 0.1f)
				{
					PlayerItem cargo = new PlayerItem();

					// Construction supplies
					if (GameZone.challengeLevel > 12)
					{
						cargo.quality = 13;
						cargo.type = "Tool";
						cargo.name = Localization.Get("Advanced Construction Supplies");
						cargo.info = Localization.Get("Advanced Construction Supplies Info");
						cargo.attachables = new string[] { "SkillBuildSiege", "SkillBuildTower", "SkillBuildLighthouse", "SkillClearSand" };
					}
					else
					{
						cargo.quality = 11;
						cargo.type = "Cargo";
						cargo.name = Localization.Get("Construction Supplies");
						cargo.info = Localization.Get("Construction Supplies Info");
						cargo.attachables = new string[] { "SkillBuildTower", "SkillBuildLighthouse", "SkillClearSand" };
					}
					cargo.icon = "Item - Crates";

					FloatingLoot.Create(pos, cargo);
					yield return new WaitForSeconds(0.35f);
				}
				else if (rv < (level < 13 ? 0.60f : 0.25f))
				{
					// Random special part
					PlayerItem special = GameConfig.GenerateRandomSpecial(GameZone.lootLevel, null);
					FloatingLoot.Create(pos, special);
					yield return new WaitForSeconds(0.35f);
				}
				else
				{
					// Random customization item
					PlayerItem custom = GameConfig.GenerateRandomCustomization(null);
					FloatingLoot.Create(pos, custom);
					yield return new WaitForSeconds(0.35f);
				}

				if (player != null && GameConfig.random.value < 0.05f)
				{
					// Random fluff item
					PlayerItem fluff = GameConfig.GenerateRandomFluffItem(null);
					FloatingLoot.Create(pos, fluff);
					yield return new WaitForSeconds(0.35f);
				}
			}

			// Luck multiplier increases the chance for high quality items to spawn
			float multiplier = 1f;

			if (MyPlayer.myShip != null && !heroicLoot)
			{
				multiplier += 0.01f * MyPlayer.myShip.GetTalentStrength("Luck");
			}

			// Heroic loot
			if (heroicLoot)
			{
				int quality = (tier > 3) ? 15 : GameConfig.GetRandomQuality(0.67f, 3);
				int drops = 1 + Mathf.Clamp(tier - 3, 0, 3);

				for (int i = 0; i < drops; ++i)
				{
					PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, quality);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.5f);
				}
			}
			// Non-heroic drops
			else
			{
				// Some ships drop items
				if (eligibleForItems)
				{
					// Bosses always drop items, adversaries drop two
					if (nonHeroicLoot || GameConfig.random.value < 0.125f)
					{
						int count = isAdversary? 2 : 1;
						
						for (int i = 0; i < count; ++i)
						{
							int quality = GameConfig.GetRandomQuality(multiplier);

							// Non-heroic loot goes one quality higher than normal, with a chance for more
							if (nonHeroicLoot)
							{
								++quality;
								if (quality == 11 || Random.value < 0.1f * multiplier) ++quality;
								int lvl = isAdversary ? 3 : bossTier;
								if (lvl > 2) quality += lvl - 2;
							}
							if (quality > 15) quality = 15;

							PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, quality);
							FloatingLoot.Create(pos, item);
							yield return new WaitForSeconds(0.5f);
						}
						yield break;
					}
				}

				// Ships drop either a random customization item
				if (GameConfig.random.value < 0.15f)
				{
					FloatingLoot.Create(pos, GameConfig.GenerateRandomCustomization(null));
				}
				// Or cargo with resources
				else if (GameConfig.random.value < 0.1f)
				{
					PlayerItem cargo = new PlayerItem();

					cargo.name = Localization.Get("Chest" + GameConfig.random.Range(3));
					cargo.info = Localization.Get("Chest Info");
					cargo.icon = "Item - Crates";

					level = GameZone.lootLevel;

					if (GameConfig.random.value < 0.1f)
					{
						cargo.quality = 12;
						cargo.gold = Mathf.RoundToInt(multiplier * GameConfig.random.Range(130 + level * 40, 200 + level * 70));
					}
					else
					{
						cargo.quality = 11;
						cargo.gold = Mathf.RoundToInt(multiplier * GameConfig.random.Range(65 + level * 20, 100 + level * 35));
					}

					// There is a 25% chance that there will be gold in the chest
					float val = GameConfig.random.value;

					TNet.DataNode data = GameConfig.data.GetChild("Loot Resources", true);

					if (val < 0.25f)
					{
						cargo.salvage = new Resource[]
						{
							new Resource("gold", cargo.gold),
							new Resource("wood", GameConfig.random.Range(10, 15))
						};
					}
					else
					{
						int gold = data.GetChild<int>("gold", 15);

						// Otherwise extra wood
						if (val < 0.5f)
						{
							int wood = data.GetChild<int>("wood", 8);
							float diff = (float)wood / (float)gold;

							cargo.salvage = new Resource[]
							{
								new Resource("wood", GameConfig.random.Range(10, 15) + Mathf.RoundToInt(diff * cargo.gold))
							};
						}
						// Otherwise some stone
						else if (val < 0.75f)
						{
							int stone = data.GetChild<int>("stone", 6);
							float diff = (float)stone / (float)gold;

							cargo.salvage = new Resource[]
							{
								new Resource("stone", Mathf.RoundToInt(diff *cargo.gold)),
								new Resource("wood", GameConfig.random.Range(10, 15))
							};
						}
						// Otherwise some powder
						else
						{
							int powder = data.GetChild<int>("powder", 4);
							float diff = (float)powder / (float)gold;

							cargo.salvage = new Resource[]
							{
								new Resource("powder", Mathf.RoundToInt(diff * cargo.gold)),
								new Resource("wood", GameConfig.random.Range(10, 15))
							};
						}
					}
					
					FloatingLoot.Create(pos, cargo);
				}
				// Lastly, the ship can drop a random reward
				else
				{
					NamedInt[] reward = GameTools.GenerateRandomReward(GameZone.rewardMultiplier);
					FloatingLoot.Create(pos, reward);
				}
			}
		}
	}

	/// <summary>
	/// Destroy the ship's physical remains after a delay.
	/// </summary>

	protected IEnumerator DelayedDestroy ()
	{
		if (aimTarget != null)
		{
			mRb.centerOfMass = mTrans.InverseTransformPoint(aimTarget.position);
		}

		if (deathAnimation != null)
		{
			mRb.isKinematic = true;
			mTrans.rotation = Quaternion.LookRotation(flatForward);
		}

		yield return new WaitForSeconds((deathAnimation != null && deathAnimation.clip != null) ?
			deathAnimation.clip.length : 8f);

		if (isMine) DestroySelf();
	}

	/// <summary>
	/// Clean up the copied materials and the player reference.
	/// </summary>

	void OnDestroy ()
	{
		if (mMats != null)
		{
			foreach (KeyValuePair<Material, Material> kv in mMats)
			{
				Destroy(kv.Value);
			}
			mMats.Clear();
		}

		if (player && player.ship == this)
		{
			player.ship = null;
		}
		player = null;
	}

	/// <summary>
	/// Respawn notification.
	/// </summary>

	protected override void OnRespawn (Vehicle v)
	{
		Debug.LogError("This should never be called!");
	}

	/// <summary>
	/// Create a ship for the specified player at the specified position and rotation.
	/// Only the host (local player) should be calling this function.
	/// </summary>

	static public void Create (GamePlayer player, Vector3 pos, float angle)
	{
		string prefab = player.shipPrefab;

		if (string.IsNullOrEmpty(prefab))
		{
			Debug.LogError("Player's ship has no prefab associated with it", player);
		}
		else TNManager.CreateEx(22, false, "Ships/" + prefab, pos, angle, player.factionID);
	}

	/// <summary>
	/// Create a ship for the specified player at the specified position and rotation.
	/// </summary>

	[RCC(12)]
	static protected GameObject OnCreateShipOld (GameObject go, Vector3 pos, float angle)
	{
		return OnCreateShip(go, pos, angle, GamePlayer.Find(TNManager.objectOwnerID).factionID);
	}

	/// <summary>
	/// Create a ship for the specified player at the specified position and rotation.
	/// </summary>

	[RCC(22)]
	static protected GameObject OnCreateShip (GameObject go, Vector3 pos, float angle, int factionID)
	{
		GameObject ob = (GameObject)GameObject.Instantiate(go, pos, Quaternion.Euler(0f, angle, 0f));
		ob.SetActive(true);
		GameShip ship = ob.GetComponent<GameShip>();

		if (ship != null)
		{
			ship.prefabName = go.name;

			TNet.DataNode shipData = GameConfig.GetShipData(ship.prefabName);

			if (shipData != null)
			{
				ship.canGoOnLand = shipData.GetChild<bool>("land");
			}

			// Assign the owning player
			ship.player = GamePlayer.Find(TNManager.objectOwnerID);

			if (ship.player != null)
			{
				ship.name = ship.player.name;
				ship.factionID = factionID;
				ship.player.SetShip(ship);
			}

			// Spawn invulnerability
			BuffInvulnerable harbor = ship.gameObject.AddComponent<BuffInvulnerable>();
			harbor.duration = 10f;
			harbor.strength = 1f;

			if (TNManager.playerID == TNManager.objectOwnerID)
			{
				// Only one local ship at a time
				if (MyPlayer.myShip) MyPlayer.myShip.DestroySelf();

				GamePlayer.me.isReadyToRespawn = false;
				MyPlayer.myShip = ship;
			}
			ship.Init();
		}
		else Debug.LogError("Ship creation function called, but the prefab has no ship script attached!", ob);
		return ob;
	}

	/// <summary>
	/// Determine the ship name to be used based on that random generator.
	/// </summary>

	static public string ChooseRandomShip (string shipName, int extraChallenge, int boss, out int level)
	{
		level = GameZone.challengeLevel;
		if (level == 0)
		{
			extraChallenge -= 2;
		}
		else if (level == 1)
		{
			extraChallenge--;
		}
		level = level + extraChallenge;
		if (level < 0) level = 0;

		RandomGenerator rg = new RandomGenerator();
		rg.SetSeed((uint)shipName.GetHashCode());

		return ChooseRandomShip(level, boss, rg);
	}

	/// <summary>
	/// Actually randomly determine which ship is going to be created for the specified level.
	/// </summary>

	static public string ChooseRandomShip (int level, int boss = 0, RandomGenerator rg = null)
	{
		// Negative boss value: choose the boss tier based on the challenge level
		if (boss < 0)
		{
			int challenge = GameZone.challengeLevel;
			if (challenge < 4) boss = 0;
			else if (challenge < 9) boss = 1;
			else if (challenge < 25) boss = 2;
			else boss = 3;
		}

		level += boss * 2;

		// The rest of the boats at the given level should be selected from what's available for the given challenge level
		TNet.List<string> list = new TNet.List<string>();
		TNet.List<float> chance = new TNet.List<float>();
		TNet.DataNode ships = GameConfig.ships;
		float chanceLimit = 0f;

		for (int i = 0; i < ships.children.size; ++i)
		{
			TNet.DataNode node = ships.children[i];

			int minTier = node.GetChild<int>("minTier", 0);
			int maxTier = node.GetChild<int>("maxTier", 999);

			if (minTier > level || maxTier < level) continue;

			float c = node.GetChild<float>("chance", 1);
			chanceLimit += c;

			list.Add(node.name);
			chance.Add(c);
		}

		if (chanceLimit > 0f)
		{
			if (rg == null) rg = GameConfig.random;
			chanceLimit *= rg.value;

			for (int i = 0; i < chance.size; ++i)
			{
				chanceLimit -= chance[i];

				if (chanceLimit < 0f)
				{
					return list[i];
				}
			}
			return list[list.size-1];
		}
		return "Sloop";
	}

	/// <summary>
	/// Create a randomly-generated ship.
	/// </summary>

	static public string CreateRandom (Vector3 pos, float angle, int faction, int size, int challenge)
	{
		// Name will be auto-generated
		string shipName = GameConfig.GenerateRandomName();
		float hp = 1f;
		float damage = 1f;
		int boss = 0;

		if (size == 1)
		{
			if (faction == 0)
			{
				shipName = Localization.Format("Captain X", shipName);
			}
			else
			{
				shipName = Localization.Get("Rep3") + " " + shipName;
			}

			hp = GameConfig.Get<float>("captainHP", 4f);
			damage = GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 1;
		}
		else if (size == 2)
		{
			if (faction == 0)
			{
				shipName = Localization.Format("Pirate Lord", shipName);
			}
			else
			{
				shipName = Localization.Get("Rep4") + " " + shipName;
			}

			hp = 6f * GameConfig.Get<float>("captainHP", 4f);
			damage = 1.5f * GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 2;
		}
		else if (size == 3)
		{
			if (faction == 0)
			{
				if (GameConfig.isHalloween && Localization.language == "English")
				{
					shipName = "Ghost Lord " + shipName;
				}
				else
				{
					shipName = Localization.Format("Dread Lord", shipName);
				}
			}
			else
			{
				shipName = Localization.Get("Rep6") + " " + shipName;
			}

			hp = 12f * GameConfig.Get<float>("captainHP", 4f);
			damage = 2f * GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 3;
		}
		else if (size == 4)
		{
			if (faction == 0)
			{
				if (GameConfig.isHalloween && Localization.language == "English")
				{
					shipName = "Ghost King " + shipName;
				}
				else
				{
					shipName = Localization.Format("Pirate King", shipName);
				}
			}
			else
			{
				shipName = Localization.Format("Grand Admiral", shipName);
			}

			hp = 25f * GameConfig.Get<float>("captainHP", 4f);
			damage = 5f * GameConfig.Get<float>("captainDPS", 1.25f);
			boss = 4;
			challenge += 10;
		}

		CreateRandom(shipName, pos, angle, faction, challenge, hp, damage, boss);
		return shipName;
	}

	/// <summary>
	/// Create a randomly-generated ship.
	/// </summary>

	static public void CreateRandom (string shipName, Vector3 pos, float angle, int factionID = 0, int extraChallenge = 0,
		float hp = 1f, float damage = 1f, int boss = 0)
	{
		int level;
		string shipType = ChooseRandomShip(shipName, extraChallenge, boss, out level);
		Create(shipName, shipType, factionID, pos, angle, level, hp, damage, boss);
	}

	/// <summary>
	/// Create the specified ship type with optional boss or adversary status.
	/// </summary>

	static public void Create (string shipName, string shipType, int factionID, Vector3 pos, float angle, int level, float hp = 1f, float damage = 1f, int boss = 0)
	{
		TNet.DataNode shipData = GameConfig.GetShipData(shipType);

		if (shipData == null)
		{
			Debug.LogError("Unable to load ship " + shipName);
			shipData = GameConfig.GetShipData("Sloop");
			if (shipData == null) return;
		}
		else if (shipData != null && shipData.GetChild<bool>("land"))
		{
			// Align the ship on land by finding the closest landable node to it
			PFNode node = Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f, true);
			if (node != null) pos = node.pos + Vector3.up;
		}

		Create(shipName, shipData, factionID, pos, angle, level, hp, damage, boss);
	}

	/// <summary>
	/// Create the specified ship type with optional boss or adversary status.
	/// </summary>

	static public void Create (string shipName, TNet.DataNode shipData, int factionID, Vector3 pos, float angle, int level, float hp = 1f, float damage = 1f, int boss = 0)
	{
		// Expected stats
		System.Collections.Generic.List<NamedInt> stats = new System.Collections.Generic.List<NamedInt>();

		if (level > 8)
		{
			float val = Random.value;
			float pct = (level - 7) * 0.1f;
			if (val < pct) GameTools.AddStat(stats, GameTools.statCorrosive, 1);
			else if (val < pct * 2) GameTools.AddStat(stats, GameTools.statExplosive, 1);
		}

		// Positive "Boss" value - actual boss, negative "Boss" value - adversary
		if (boss > 0) GameTools.AddStat(stats, "Boss", boss);
		else if (boss < 0) GameTools.SetStat(stats, "Adversary", -boss);

		Create(shipName, shipData, factionID, pos, angle, level, stats, hp, damage);
	}

	/// <summary>
	/// Create the specified ship type.
	/// </summary>

	static public void Create (string shipName, string shipType, int factionID, Vector3 pos, float angle, int level, System.Collections.Generic.List<NamedInt> stats,
		float hp = 1f, float damage = 1f)
	{
		TNet.DataNode shipData = GameConfig.GetShipData(shipType);

		if (shipData == null)
		{
			Debug.LogError("Unable to load ship " + shipName);
			return;
		}
		
		if (shipData != null && shipData.GetChild<bool>("land"))
		{
			// Align the ship on land by finding the closest landable node to it
			PFNode node = Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f, true);
			if (node != null) pos = node.pos + Vector3.up;
		}

		Create(shipName, shipData, factionID, pos, angle, level, stats, hp, damage);
	}

	/// <summary>
	/// Create the specified ship type.
	/// </summary>

	static public void Create (string shipName, TNet.DataNode shipData, int factionID, Vector3 pos, float angle, int level, System.Collections.Generic.List<NamedInt> stats,
		float hp = 1f, float damage = 1f)
	{
		TNManager.CreateEx(29, true, "Ships/" + shipData.name, shipName, factionID, pos, angle, stats, level, hp, damage);
	}

	/// <summary>
	/// Create an NPC ship using the old creation call.
	/// </summary>

	[RCC(9)]
	static GameObject OnCreateOldNPC (GameObject go, string name, int factionID, Vector3 pos, float angle, System.Collections.Generic.List<NamedInt> stats, int level)
	{
		return OnCreateNPC(go, name, factionID, pos, angle, stats, level, 1f, 1f);
	}

	/// <summary>
	/// Add randomized skills.
	/// </summary>

	static void AddRandomizedSkills (GameShip ship, RandomGenerator rg, int max)
	{
		GameObject ob = ship.gameObject;

		TNet.List<int> bl = new TNet.List<int>();
		bl.Add(0);
		if (max > 1) bl.Add(1);
		if (max > 2) bl.Add(2);

		for (int i = 0, b = bl.size; i < b; ++i)
		{
			int rndInt = rg.Range(bl.size);
			int id = bl[rndInt];
			bl.RemoveAt(rndInt);

			if (id == 0)
			{
				ob.AddComponent<SkillInferno>();
				ship.AdjustBaseStat("Inferno", 3);
			}
			else if (id == 1)
			{
				ob.AddComponent<SkillPoison>();
				ship.AdjustBaseStat("Poison", 3);
			}
			else ob.AddComponent<SkillMortar>();
		}
	}

	/// <summary>
	/// Create an NPC version of the ship.
	/// </summary>

	[RCC (29)]
	static GameObject OnCreateNPC (GameObject go, string name, int factionID, Vector3 pos, float angle, System.Collections.Generic.List<NamedInt> stats, int level,
		float hp, float damage)
	{
		TNet.DataNode data = GameConfig.GetShipData(go);
		if (data == null) { Debug.LogError("The ship type '" + go.name + "' has no data associated with it", go); return null; }

		RandomGenerator rg = new RandomGenerator((uint)name.GetHashCode());

		GameObject ob = (GameObject)GameObject.Instantiate(go, pos, Quaternion.Euler(0f, angle, 0f));
		ob.SetActive(true);
		GameShip ship = ob.GetComponent<GameShip>();

		if (ship != null)
		{
			ship.name = name;
			ship.prefabName = go.name;
			TNet.DataNode shipData = GameConfig.GetShipData(ship.prefabName);

			if (shipData != null)
			{
				ship.canGoOnLand = shipData.GetChild<bool>("land");
			}

			ship.factionID = factionID;
			ship.SetStats(data, stats, level);

			// Every NPC can repair and is controlled by the AI
			ob.AddComponent<SkillRepair>();
			ship.mAI = ob.AddComponent<AIShip>();

			// Optional hit point modification
			if (hp != 1f)
			{
				int val = GameTools.GetStat(ship.finalStats, GameTools.statHull);
				val = Mathf.RoundToInt(val * hp);
				GameTools.SetStat(ship.finalStats, GameTools.statHull, val);

				val = GameTools.GetStat(ship.finalStats, GameTools.statSails);
				val = Mathf.RoundToInt(val * hp);
				GameTools.SetStat(ship.finalStats, GameTools.statSails, val);
			}

			// Optional damage modification
			if (damage != 1f)
			{
				int val = GameTools.GetStat(ship.finalStats, GameTools.statDamage);
				val = Mathf.RoundToInt(val * damage);
				GameTools.SetStat(ship.finalStats, GameTools.statDamage, val);
			}

			if (level == -100)
			{
				level = GameZone.challengeLevel;
			}

			float cm = GameConfig.challengeMultiplier;
			float upperLimit = Mathf.Clamp01(cm - 1f);
			float lowerLimit = Mathf.Clamp01(1f - cm);
			level += (cm < 1f ? -Mathf.RoundToInt(lowerLimit * 4f) : Mathf.RoundToInt(upperLimit * 4f));

			ship.AdjustBaseStat("Volley", Mathf.Min(5, level));

			if (rg.value < 0.5f)
			{
				if (level > 2) ob.AddComponent<SkillChainShot>();

				if (level > 4)
				{
					if (rg.value < 0.5f)
					{
						ob.AddComponent<SkillRecklessVolley>();
					}
					else
					{
						ob.AddComponent<SkillAimedVolley>();
					}
				}
				else
				{
					ob.AddComponent<SkillNormalVolley>();
				}
			}
			else
			{
				if (level > 4)
				{
					if (rg.value < 0.5f)
					{
						ob.AddComponent<SkillRecklessVolley>();
					}
					else
					{
						ob.AddComponent<SkillAimedVolley>();
					}
				}
				else
				{
					ob.AddComponent<SkillNormalVolley>();
				}

				if (level > 2) ob.AddComponent<SkillChainShot>();
			}

			ship.mAdv = GameTools.GetStat(stats, "Adversary");

			if (ship.mAdv != 0 || rg.value * 0.25f < upperLimit)
			{
				ship.mKillCount = 10;
			}
			else
			{
				ship.mKillCount = rg.Range(0, 7);
			}

			float supportRating = data.GetChild("Stats", true).GetChild<float>("Support");

			// The AI doesn't use the water skill unless chosen below
			ship.mAI.useWater = false;
			
			// Higher level ships get the water skill
			if (level > 4)
			{
				ob.AddComponent<SkillWater>();

				if (supportRating > 2f)
				{
					if (factionID != 0 || GameZone.regionType == GameZone.RegionType.Heroic || rg.value < upperLimit)
					{
						if (supportRating > 3.1f || rg.value < 0.5f)
						{
							ship.mAI.useWater = true;
						}
					}
				}
			}

			// Boss skills
			if (ship.bossTier != 0)
			{
				if (level > 4)
				{
					AddRandomizedSkills(ship, rg, 1 + Mathf.Max(0, (level - 4) / 2));
				}

				// Higher tier bosses get additional skills
				if (ship.bossTier > 2) ob.AddComponent<BuffSight>();

				if (ship.bossTier > 3)
				{
					ob.AddComponent<SkillFog>();
					ship.AdjustBaseStat("Fog", 3);
					ob.AddComponent<SkillHaste>();
					ship.AdjustBaseStat("Haste", 3);
					ob.AddComponent<SkillBuildSiege>();
					ob.AddComponent<SkillImprove>();
					ship.AdjustBaseStat("Improve", 3);
				}
			}
			else if (level > 8 && rg.value < (level - 4) * 0.2f)
			{
				// Every non-boss ship has a chance of getting a skill based on the difficulty level
				AddRandomizedSkills(ship, rg, !ship.mAI.useWater && level > 12 ? 3 : 2);
			}
			else if (level > 4 && rg.value < (level - 4) * 0.2f)
			{
				// Every non-boss ship has a chance of getting poison
				ob.AddComponent<SkillPoison>();
				ship.AdjustBaseStat("Poison", level - 4);
			}

			// Non-boss, non-adversary ships get haste and deflect at higher levels
			if (ship.adversary == 0 && ship.bossTier == 0)
			{
				if (level > 7)
				{
					if (rg.value < 0.5f)
					{
						ob.AddComponent<SkillHaste>();
						ship.AdjustBaseStat("Haste", Mathf.Min(3, level - 7));
						ob.AddComponent<SkillDeflect>();
						ship.AdjustBaseStat("Deflect", 3);
					}
					else
					{
						ob.AddComponent<SkillDeflect>();
						ship.AdjustBaseStat("Deflect", 3);
						ob.AddComponent<SkillHaste>();
						ship.AdjustBaseStat("Haste", Mathf.Min(3, level - 7));
					}
				}
				else if (level > 4)
				{
					ob.AddComponent<SkillDeflect>();
					ship.AdjustBaseStat("Deflect", Mathf.Min(3, level - 4));
				}
			}
			// Adversaries and bosses have a chance of getting deflect
			else if (level > 4 && rg.value < upperLimit)
			{
				ob.AddComponent<SkillDeflect>();
				ship.AdjustBaseStat("Deflect", Mathf.Min(3, level - 4));
			}

			// Validate innate skills last
			foreach (System.Type type in ship.innateSkillTypes)
			{
				if (ob.GetComponent(type) == null) ob.AddComponent(type);
			}
		}
		else Debug.LogError("Ship creation function called, but the prefab has no ship script attached!", ob);
		return ob;
	}

	/// <summary>
	/// Update all ship stats and talents.
	/// </summary>

	public void UpdateStatsAndTalents ()
	{
		if (player != null && player.netPlayer != null)
		{
			TNet.DataNode shipItem = player.shipItem;

			// Ensure that the ship item and the current ship are in sync
			if (shipItem != null) { if (shipItem.name != player.Get<string>("ship")) player.shipItem = null; }

			SetStats(shipItem, level: player.level);
		}
	}

	/// <summary>
	/// Update the base stat (hull, sails, damage).
	/// </summary>

	void SetBaseStat (string statName, TNet.DataNode factionMultipliers)
	{
		int baseAmount = 100;

		if (factionMultipliers != null)
		{
			TNet.DataNode node = factionMultipliers.GetChild(statName);

			if (node != null)
			{
				float mul = node.Get<float>(1f);
				mul = Mathf.Clamp(mul, 0.8f, 1.2f);
				baseAmount = Mathf.RoundToInt(mul * baseAmount);
			}
		}

		GameTools.SetStat(finalStats, statName, baseAmount);
		GameTools.SetStat(baseStats, statName, baseAmount);
	}

	/// <summary>
	/// Update all ship stats.
	/// </summary>

	public void SetStats (TNet.DataNode shipData, System.Collections.Generic.List<NamedInt> bonusStats = null, int level = 0)
	{
		// Disable the active buffs while updating the ship's stats
		TNet.List<Buff> list = new TNet.List<Buff>();
		Buff[] buffs = GetComponents<Buff>();

		foreach (Buff buff in buffs)
		{
			if (buff && buff.isActive)
			{
				list.Add(buff);
				buff.OnDeactivate();
			}
		}

		finalStats.Clear();
		baseStats.Clear();
		buffStats.Clear();

		// Retrieve multipliers from the faction data
		TNet.DataNode fm = null;

		if (GameZone.isRegularType)
		{
			int fid = factionID;
			if (fid < GameConfig.factions.children.size) fm = GameConfig.factions.children[fid].GetChild("Multipliers");
		}

		SetBaseStat(GameTools.statHull, fm);
		SetBaseStat(GameTools.statSails, fm);
		SetBaseStat(GameTools.statDamage, fm);
		SetBaseStat(GameTools.statDiplomacy, fm);
		SetBaseStat(GameTools.statMobility, fm);
		SetBaseStat(GameTools.statSpeed, fm);

		SetBaseStat(GameTools.statAccuracy, fm);
		SetBaseStat(GameTools.statCrit, fm);
		SetBaseStat(GameTools.statRange, fm);
		SetBaseStat(GameTools.statArmor, fm);
		SetBaseStat(GameTools.statPiercing, fm);

		// Per-ship scaling
		TNet.DataNode shipStats = (shipData != null) ? shipData.GetChild("Stats") : null;

		if (shipStats != null)
		{
			// Scaling based on min tier
			scaleDefense = shipStats.GetChild<float>(GameTools.specDefense, 1f);
			scaleOffense = shipStats.GetChild<float>(GameTools.specOffense, 1f);
			scaleSupport = shipStats.GetChild<float>(GameTools.specSupport, 1f);

			scaleMobility = shipStats.GetChild<float>(GameTools.statMobility, 1f);
			scaleSpeed = shipStats.GetChild<float>(GameTools.statSpeed, 1f);

			// Lighter ships have an innate advantage, so if their stats sum is more than 3, reduce the below value as well
			int minTier = shipData.GetChild<int>("minTier");

			float uniSpecs = Mathf.Max(1f, (scaleDefense + scaleOffense + scaleSupport) / 3);
			float statLimiter = Mathf.Min(1f, (1f + 0.3f * minTier) / uniSpecs);

			scaleDefense *= statLimiter;
			scaleOffense *= statLimiter;
			scaleSupport *= statLimiter;

			float uniStats = (scaleMobility + scaleSpeed) * 0.5f;
			statLimiter = Mathf.Min(1f, (1f + 0.1f * minTier) / uniStats);

			scaleMobility *= statLimiter;
			scaleSpeed *= statLimiter;
		}

		if (player != null)
		{
			// Every 3 talent points goes towards equipment upgrade level (so that the gold is factored in as well)
			int upgradeLevel = player.talentPoints / 3;

			// Player always has stats stored
			TNet.DataNode eq = player.equipment;

			if (eq != null)
			{
				// Captain, Crew, Specialist
				PlayerItem pi = eq.GetChild<PlayerItem>("Captain");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				pi = eq.GetChild<PlayerItem>("Crew");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				pi = eq.GetChild<PlayerItem>("Specialist");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				// Ammo, Cannons, Sails, Hull, and Special all affect stats
				pi = eq.GetChild<PlayerItem>("Ammo");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				pi = eq.GetChild<PlayerItem>("Cannons");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				pi = eq.GetChild<PlayerItem>("Sails");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				pi = eq.GetChild<PlayerItem>("Hull");
				if (pi != null) pi.AddStats(finalStats, upgradeLevel);

				// Special parts have built-in levels
				pi = eq.GetChild<PlayerItem>("Special");

				if (pi != null)
				{
					if (pi.stats != null)
					{
						if (pi.stats.Length < 4)
						{
							for (int k = 0; k < pi.stats.Length; ++k)
							{
								Resource res = pi.stats[k];
								if ((int)res.value < 6) PlayerItem.AddStat(finalStats, res.name, (int)res.value);
							}
						}
					}
				}
			}

			// If talents are available, they shall be increasing our stats
			TNet.DataNode ndTalents = player.data.GetChild("Talents");

			if (ndTalents != null)
			{
				for (int i = 0; i < ndTalents.children.size; ++i)
				{
					TNet.DataNode child = ndTalents.children[i];
					int talentRank = child.Get<int>();
					
					if (talentRank > 0)
					{
						TNet.DataNode node = GameConfig.GetTalent(child.name);
						if (node == null) continue;
						
						bool isStat = node.GetChild<bool>("stat", false);

						if (isStat)
						{
							float val = GameConfig.GetTalentStrength(child.name, talentRank);
							val = 1f + 0.01f * val;

							GameTools.MultiplyStat(finalStats, child.name, val);
							GameTools.MultiplyStat(baseStats, child.name, val);
						}
						else
						{
							// Talent is not a stat -- just store the rank that we have -- let other systems handle it
							GameTools.SetStat(finalStats, child.name, talentRank);
						}
					}
				}
			}

			// Player stat scaling is capped based on the zone's challenge level
			if (GameConfig.forceScaleStats || GameConfig.capPlayerStats)
			{
				int ch = GameZone.challengeLevel;
				float scalingCap = 1f + ch *(ch < 4 ? 0.25f : ch < 9 ? 0.3f : 0.35f);

				if (scaleDefense > scalingCap) scaleDefense = scalingCap;
				if (scaleOffense > scalingCap) scaleOffense = scalingCap;
				if (scaleSupport > scalingCap) scaleSupport = scalingCap;

				if (scaleMobility > scalingCap) scaleMobility = scalingCap;
				if (scaleSpeed    > scalingCap) scaleSpeed = scalingCap;
			}
		}
		// NPCs are dynamically leveled
		else
		{
			// If level of -100 is specified, only use the bonus stats specified
			if (level == -100 && bonusStats != null)
			{
				for (int i = 0, imax = bonusStats.Count; i < imax; ++i)
				{
					NamedInt ni = bonusStats[i];
					GameTools.AddStat(finalStats, ni.name, ni.value);
				}
			}
			else
			{
				// Increase attributes by a bit more using this formula
				int addStats = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(level));

				if (addStats > 0)
				{
					RandomGenerator rg = new RandomGenerator((uint)(name.GetHashCode() + 47157));

					float atkBias = rg.Range(0.8f, 1.2f);
					float supBias = rg.Range(0.8f, 1.2f);
					int atkBonus = Mathf.RoundToInt(atkBias * addStats);
					int defBonus = Mathf.RoundToInt((2f - atkBias) * addStats);
					int supBonus = Mathf.RoundToInt(supBias * addStats);
					int speBonus = Mathf.RoundToInt((2f - supBias) * addStats);

					GameTools.AddStat(finalStats, GameTools.statHull, atkBonus);
					GameTools.AddStat(finalStats, GameTools.statSails, atkBonus);
					GameTools.AddStat(finalStats, GameTools.statArmor, atkBonus);
					GameTools.AddStat(finalStats, GameTools.statDamage, defBonus);
					GameTools.AddStat(finalStats, GameTools.statAccuracy, defBonus);
					GameTools.AddStat(finalStats, GameTools.statRange, defBonus);
					GameTools.AddStat(finalStats, GameTools.statSpeed, supBonus);
					GameTools.AddStat(finalStats, GameTools.statMobility, supBonus);
					GameTools.AddStat(finalStats, GameTools.statDiplomacy, supBonus);
					GameTools.AddStat(finalStats, GameTools.statPiercing, speBonus);
					GameTools.AddStat(finalStats, GameTools.statCrit, speBonus);
				}

				if (bonusStats != null)
				{
					for (int i = 0, imax = bonusStats.Count; i < imax; ++i)
					{
						NamedInt ni = bonusStats[i];
						GameTools.AddStat(finalStats, ni.name, ni.value);
					}
				}

				// Challenge multiplier is applied to pirates after everything else
				if (factionID == 0)
				{
					float challenge = GameConfig.challengeMultiplier;

					if (challenge != 1f)
					{
						float hullChallenge = Mathf.Lerp(1f, challenge, 0.7f);
						float enDmgChallenge = Mathf.Lerp(1f, challenge, 0.3f);

						GameTools.MultiplyStat(finalStats, GameTools.statHull, hullChallenge);
						GameTools.MultiplyStat(finalStats, GameTools.statSails, hullChallenge);
						GameTools.MultiplyStat(finalStats, GameTools.statDamage, enDmgChallenge);

						GameTools.MultiplyStat(baseStats, GameTools.statHull, hullChallenge);
						GameTools.MultiplyStat(baseStats, GameTools.statSails, hullChallenge);
						GameTools.MultiplyStat(baseStats, GameTools.statDamage, enDmgChallenge);
					}
				}
			}
		}

		for (int i = 0; i < list.size; ++i)
		{
			list[i].OnActivate();
		}
	}

	/// <summary>
	/// Steer the ship towards a specific position.
	/// </summary>

	public float SteerTowards (Vector3 target)
	{
		Vector3 dir = target - position;
		dir.y = 0f;
		dir.Normalize();

		Vector3 forward = this.forward;
		float angle = Vector3.Angle(forward, dir);
		float dot = Vector3.Dot(forward, dir);

		Vector3 cross = Vector3.Cross(forward, Vector3.up);
		if (Vector3.Dot(cross, dir) > 0f) angle = -angle;

		baseSteerPower = Mathf.Clamp(angle / 45f, -1f, 1f);
		return dot;
	}

	/// <summary>
	/// Steer and move the ship towards the specified target.
	/// </summary>

	public float SteerAndMoveTowards (Vector3 target, bool stopIfClose = false)
	{
		float dot = SteerTowards(target);
		float dist = GameTools.GetFlatDistance(target, position);

		if (dot < 0f)
		{
			bool reef = (isReefed || lastReefedTime + 3f > Time.time);
			bool inDir = (reef && Vector3.Dot(flatForward, collisionDirection) > 0f);
			if (reef || GameTools.SampleHeight(position) > -1f)
			{
				baseEnginePower = inDir ? -1f : 0.3f;
			}
			else
			{
				baseEnginePower = stopIfClose ? Mathf.Min(baseEnginePower, 0.3f) : 0.3f;
			}
			brake = false;
		}
		else
		{
			dot = 1f - dot;
			dot *= dot;
			dot *= dot;
			dot = 1f - dot;

			if (stopIfClose)
			{
				if (dist < 4f)
				{
					baseEnginePower = 0f;
					brake = true;
				}
				else
				{
					dist -= 4f;
					baseEnginePower = dot * Mathf.Clamp01(dist * 0.15f);
					brake = false;
				}
			}
			else
			{
				baseEnginePower = 0.3f + 0.7f * dot * Mathf.Clamp01(dist * 0.15f);
				brake = false;
			}
		}
		return dist;
	}

	/// <summary>
	/// Convenience function to merge the stat into the list.
	/// </summary>

	static void Merge (System.Collections.Generic.List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == statName)
			{
				list[i].value += statValue;
				return;
			}
		}
		list.Add(new NamedInt(statName, statValue));
	}

	/// <summary>
	/// Apply force to move the ship and vibrate the player's phone.
	/// </summary>

	public override void AddExplosionForce (float force, Vector3 pos, float forceRadius)
	{
		if (isActive)
		{
			if (MyPlayer.ship == this)
			{
				Drararix.InputManager.Vibrate(force / 50000f);
			}
			mRb.AddExplosionForce(force, pos, forceRadius);
		}
	}

	/// <summary>
	/// Hire, bribe, dismiss or observe the ship by clicking on it.
	/// </summary>

	void OnClick ()
	{
		if (GameSkill.clickFrame == Time.frameCount) return;
		if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.currentTouchID == -1) return;
		NGUITools.PlaySound(GameAudio.instance.tap);

		// Only NPCs can be hired
		if (player != null || !isActive || isQuestUnit || mAI == null) return;

		// Observers to let go of ships or take ownership
		if (MyPlayer.myShip == null && MyPlayer.isObserver)
		{
			UIPopupList popup = UIGameWindow.popupList;
			popup.Clear();

			// Observer
			if (GameObserver.ship != this)
			{
				popup.AddItem(Localization.Get("Observe"), "Observe");
			}
			else
			{
				popup.AddItem(Localization.Get("Stop observing"), "Stop");
			}

			// Ownership
			if (mAI.control == GamePlayer.me)
			{
				popup.AddItem(Localization.Get("Release"), "Release");
			}
			else if (mAI.control == null)
			{
				popup.AddItem(Localization.Get("Control"), "Control");
			}

			EventDelegate.Set(popup.onChange, delegate ()
			{
				string val = popup.data as string;

				if (val == "Observe")
				{
					GameObserver.ship = this;
				}
				else if (val == "Stop")
				{
					GameObserver.ship = null;
				}
				else if (val == "Control")
				{
					if (!TNManager.GetServerOption<bool>("freeControl", false))
					{
						int req = 50 + bossTier * 75;

						if (MyPlayer.MeetsTalentRequirement(req))
						{
							mAI.control = GamePlayer.me;
						}
						else UIStatusBar.Show(Localization.Format("Requires TP", req));
					}
					else mAI.control = GamePlayer.me;
				}
				else if (val == "Release")
				{
					mAI.control = null;
				}

				NGUITools.PlaySound(GameAudio.instance.tap);
			});
			popup.Show();
			return;
		}

		// Pirate players can't hire ships
		int playerFaction = MyPlayer.activeFaction;
		if (playerFaction == 0) return;

		// If this ship is already following the player, give an option to stop following
		if (mAI.followTarget == MyPlayer.myShip)
		{
			UIPopupList popup = UIGameWindow.popupList;
			popup.Clear();
			popup.AddItem(Localization.Get("Dismiss"), "Dismiss");
			EventDelegate.Set(popup.onChange, delegate ()
			{
				mAI.followTarget = null;
			});
			popup.Show();
			return;
		}

		// Ships already following someone else cannot be hired
		if (mAI.followTarget != null) return;

		// Ensure we don't exceed the maximum amount of allies
		int maxFollowers = MyPlayer.myShip.followerCount;

		if (maxFollowers > 1)
		{
			UIStatusBar.Show(Localization.Format("Max followers", maxFollowers));
			return;
		}

		// Whether the region is at war
		bool war = (GameConfig.alwaysAtWar || (GameWorld.region != null && GameWorld.region.isAtWar));

		// Pirates are bribed separately from other factions
		if (factionID == 0)
		{
			// Some factions get a bonus to their support stat
			int sup = MyPlayer.myShip.GetStat(GameTools.statDiplomacy, true);
			if (playerFaction == 2) sup = Mathf.RoundToInt(sup * 1.5f);
			else if (playerFaction == 4) sup = Mathf.RoundToInt(sup * 1.25f);

			if (adversary != 0 || isBoss) return;

			// The price scales with the challenge
			float scale = GameConfig.challengeScale;
			float x = xp * 6f * GameTools.GetPriceReduction(sup);
			if (scale > 0.5f) x = Mathf.Lerp(x, x * 10f, scale * 2f - 1f);
			else if (scale < 0.5f) x = Mathf.Lerp(x * 0.25f, x, scale * 2f);
			int gold = Mathf.RoundToInt(x);
			string price = GameTools.FormatGold(gold, false, true);

			UIPopupList popup = UIGameWindow.popupList;
			popup.Clear();
			popup.AddItem(Localization.Format("Bribe for", price), "Hire");
			EventDelegate.Set(popup.onChange, delegate ()
			{
				int sc = 0;

				for (int i = 0; i < list.size; ++i)
				{
					GameShip gs = list[i];
					if (!gs || gs.factionID == 0 || !gs.isActive) continue;

					if (!war || gs.factionID == playerFaction)
					{
						++sc;
					}
				}

				if (sc > 6)
				{
					UIStatusBar.Show(Localization.Format("Max ships", sc));
					return;
				}

				if (MyPlayer.Buy(gold))
				{
					// Bribed pirates join the player's faction
					ChangeFaction(playerFaction);
					UIProTip.Hide(21);
					UIProTip.Show(22, null, 0);
					NGUITools.PlaySound(GameAudio.instance.buy);
					hudText.AddLocalized("Following" + GameConfig.random.Range(3), Color.white, 3f);
					mAI.followTarget = MyPlayer.myShip;
					Steam.UnlockAchievement("Hire", true);
				}
			});
			popup.Show();
		}
		else if (!war || playerFaction == factionID)
		{
			if (!isInCombat)
			{
				int rank = MyPlayer.GetReputationRank(factionID);
				if (rank < 0) return;

				int gold = 0;

				if (MyPlayer.factionID != 6)
				{
					// Normal price
					if (rank <= 5 && MyPlayer.myShip.killCount <= 5 && !(GamePlayer.me.talentPoints > 25 && GamePlayer.me.specialization == 2))
						gold = Mathf.RoundToInt(MyPlayer.GetPriceModifier(factionID) * xp);
				}

				string price = GameTools.FormatGold(gold, false, true);

				// Final price after the multipliers are applied
				UIPopupList popup = UIGameWindow.popupList;
				popup.Clear();
				popup.AddItem(Localization.Format("Hire for", price), "Hire");
				EventDelegate.Set(popup.onChange, delegate ()
				{
					if (MyPlayer.Buy(gold))
					{
						UIProTip.Hide(21);
						UIProTip.Show(22, null, 0);
						NGUITools.PlaySound(GameAudio.instance.buy);
						AddHudText("Following" + GameConfig.random.Range(3), Color.white, 3f);
						mAI.followTarget = MyPlayer.myShip;
						Steam.UnlockAchievement("Hire", true);
					}
				});
				popup.Show();
			}
		}
	}

	/// <summary>
	/// Find the closest game ship in range.
	/// </summary>

	public GameShip FindClosest (float maxDistance = 100f)
	{
		Vector3 pos = position;
		pos.y = 0f;
		float min = maxDistance * maxDistance;
		GameShip closest = null;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip gs = list[i];

			if (gs && gs != this)
			{
				Vector3 gspos = gs.position;
				gspos.y = 0f;
				float dist = Vector3.SqrMagnitude(gspos - pos);

				if (dist < min)
				{
					min = dist;
					closest = gs;
				}
			}
		}
		return closest;
	}

	/// <summary>
	/// Find the closest game ship with the specified reaction in range.
	/// </summary>

	public GameShip FindClosest (Vector3 pos, float maxDistance, GameConfig.Reaction reaction)
	{
		pos.y = 0f;
		float min = maxDistance * maxDistance;
		GameShip closest = null;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip gs = list[i];

			if (gs)
			{
				Vector3 gspos = gs.position;
				gspos.y = 0f;
				float dist = Vector3.SqrMagnitude(gspos - pos);

				if (dist < min && GameConfig.GetReaction(this, gs) == reaction)
				{
					min = dist;
					closest = gs;
				}
			}
		}
		return closest;
	}

	/// <summary>
	/// Turn as required if no one is manning the helm.
	/// </summary>

	protected override void TurnInPlace (float turn)
	{
		float stationaryTurn = stationaryTurning;
		if (dockedTown != null && !isInCombat) stationaryTurn *= 4;
		float scaleSteering = Mathf.Max(1.5f, 1.2f * scaleMobility);
		if (stationaryTurn > scaleSteering) stationaryTurn = scaleSteering;

		float speed = (stationaryTurn != 0f) ? Mathf.Abs(mRb.angularVelocity.y / stationaryTurn) : 0f;

		if (dockedTown == null)
		{
			Vector3 dir;
			float str;
			GameWind.GetAt(transform.position, out dir, out str, false);

			float minC = windCurveMin;
			float angle = Vector3.Angle(flatForward, dir);
			float wp = windEffectCurve.Evaluate(angle);
			float mul = (minC < 1f) ? (wp - minC) / (1f - minC) : 1f;

			speed = Mathf.Max(speed, (1f - GameConfig.minSpeed) * (1f - str * mul));
		}

		mRb.AddRelativeTorque(0f, turn * (1f - Mathf.Abs(relativeSpeed)) * Mathf.Lerp(20f, 0f, speed) * mRb.mass, 0f);
	}

	/// <summary>
	/// Award the specified amount of XP to the specified player, adjusting it based on what's on the ship.
	/// </summary>

	protected override void AwardXPToEnemy (GamePlayer player, float xp, float regionMult)
	{
		float mul = player.GetDamageMultiplier(prefabName);
		if (mul < 1f) xp /= mul;
		base.AwardXPToEnemy(player, xp, regionMult);
	}

	/// <summary>
	/// Notification of a direct hit by a projectile.
	/// </summary>

	public override void ApplyDirectDamage (GameUnit source, float primary, float secondary, Projectile.Type type = Projectile.Type.Regular)
	{
		if (source != null && !CanApplyDamageFrom(source)) return;

		float max = maxHealth;
		if (max <= 0f || !isActive) return;

		float defResistance = 1f;
		float armResistance = 1f;
		float mult = 1f;

		// Apply armor reduction based on the stats of the source and self
		if (type != Projectile.Type.IgnoreDefense)
		{
			defResistance = GameTools.GetDamageReduction(GetStat(GameTools.statArmor, true));
			if (source != null) armResistance = GameTools.GetDamageReduction(source.GetStat(GameTools.statPiercing, true));
			mult = (source != null) ? armResistance : defResistance;

			if (type == Projectile.Type.Corrosive)
			{
				if (source != null)
				{
					// Only NPCs or player sources can apply the armor debuff
					if (player == null || source.player != null)
					{
						float amount = 0.35f * source.GetStat(GameTools.statDiplomacy, false);
						DebuffArmor dar = this.GetBuff<DebuffArmor>(true);
						dar.Refresh(amount, 3f);
					}
				}

				// Corrosive damage gets halved if the enemy has too much armor
				if (defResistance < 0f) defResistance = Mathf.Lerp(defResistance, 1f, 0.5f);
			}
			// Explosive ammunition is less effective on enemies that have more armor
			else if (type == Projectile.Type.Explosive)
			{
				if (defResistance < 0f) defResistance = Mathf.Lerp(defResistance, 1f, 0.25f);
			}

			primary *= (defResistance / mult);
		}

		if (primary > 0)
		{
			primary = GameConfig.AdjustDamage(primary, source, this);

			if (type != Projectile.Type.IgnoreDefense)
			{
				defResistance = GameTools.GetDamageReduction(GetStat(GameTools.statSails, true));
				mult = (source != null) ? armResistance : defResistance;

				secondary *= (defResistance / mult);
			}

			// Player damage against NPCs is scaled by the player's damage multiplier for this ship type
			if (player == null && source != null && source.player != null)
			{
				float damageMult = source.player.GetDamageMultiplier(prefabName);
				primary *= damageMult;
				secondary *= damageMult;
			}

			secondary = GameConfig.AdjustDamage(secondary, source, this);

			// Apply the damage
			AdjustHP(-primary / max, -secondary / maxSailHealth, source, 1f);

			if (primary > 0f && this == MyPlayer.myShip)
			{
				UIProTip.Show(7, null, 0);
			}
		}
	}
}
