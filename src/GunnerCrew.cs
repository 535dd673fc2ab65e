using UnityEngine;

/// <summary>
/// Player's gunnery crew operates autonomously using cannons that the ship is equipped with.
/// </summary>

[RequireComponent(typeof(GameUnit))]
public class GunnerCrew : TNBehaviour
{
	/// <summary>
	/// Base projectile speed before the range stat multiplier; air ships scale it further by
	/// hovering height.
	/// </summary>
	const float baseRange = 16f;

	public Transform cannonRoot;
	public float baseRecharge = 1f;
	public float maxYaw = 30f;
	[System.NonSerialized] public bool canFire = true;
	public string fireEffectPrefab = "Prefabs/Fire Effect";

	[System.NonSerialized] public TNet.List<Cannon> cannons = new TNet.List<Cannon>();

	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] GameAirShip mAir;
	[System.NonSerialized] float mCalculatedRange = 0f;
	[System.NonSerialized] float mLastVelocity = 0f;
	[System.NonSerialized] ParticleSystem mFireEffect;

	/// <summary>
	/// Create the fire effect if necessary.
	/// </summary>

	public ParticleSystem fireEffect
	{
		get
		{
			if (mFireEffect == null && !string.IsNullOrEmpty(fireEffectPrefab))
			{
				mFireEffect = TNet.UnityTools.AddChild<ParticleSystem>(gameObject, fireEffectPrefab);
				// A failed load clears the path so later reads do not keep retrying it.
				if (mFireEffect == null) fireEffectPrefab = null;
			}
			return mFireEffect;
		}
	}

	/// <summary>
	/// Maximum firing range possible.
	/// </summary>

	public float maxRange
	{
		get
		{
			// Zero means not yet calculated; the 0.1 fallback keeps it non-zero so a ship without
			// cannons does not rebuild on every read.
			if (mCalculatedRange == 0f)
			{
				RebuildListOfCannons();
				if (mCalculatedRange == 0f)
					mCalculatedRange = 0.1f;
			}
			return mCalculatedRange;
		}
	}

	/// <summary>
	/// Split across all cannons, so the total per volley stays the same whatever the cannon count;
	/// no cannons gives infinity or NaN.
	/// </summary>
	public float baseDamage { get { return (2f * mUnit.maxDamage) / cannons.size; } }
	public float baseDeviation { get { int a = mUnit.GetStat(GameTools.statAccuracy, true); return GameTools.GetDeviationAngle(a); } }
	public float baseCrit { get { return mUnit.critChance; } }

	/// <summary>
	/// Projectile velocity with all stats taken into consideration.
	/// </summary>

	public float baseVelocity
	{
		get
		{
			int stat = mUnit.GetStat(GameTools.statRange, true);
			// At hovering height 1 the factor is 1, matching surface ships; each extra unit of
			// height adds 12.5% speed, so height 3 gives 1.25.
			if (mAir != null) return baseRange * (0.875f + 0.125f * mAir.hoveringHeight) * GameTools.GetRangeMultiplier(stat);
			return baseRange * GameTools.GetRangeMultiplier(stat);
		}
	}

	void RebuildListOfCannons()
	{
		float v = baseVelocity;
		// Rebuilds only when projectile speed has changed, since each cannon's range depends on
		// that speed.
		if (v == mLastVelocity) return;
		mLastVelocity = v;
		cannons.Clear();
		mCalculatedRange = 0f;
		if (cannonRoot == null) cannonRoot = mUnit.transform.FindChild("Cannons");
		if (cannonRoot == null) return;

		for (int i = 0, imax = cannonRoot.childCount; i < imax; ++i)
		{
			Transform t = cannonRoot.GetChild(i);
			Cannon cannon = new Cannon();
			cannon.unit = mUnit;
			cannon.trans = t;
			cannon.maxYaw = maxYaw;
			cannons.Add(cannon);

			// Range at a 45 degree launch, with the cannon's height above sea level (negative y)
			// as the drop, so higher cannons reach farther.
			float range = Cannon.CalculateMaxRange(v, 45f, -t.position.y);
			if (mCalculatedRange < range) mCalculatedRange = range;
		}
	}

	void OnSync (TNet.Player p)
	{
		// Unity overloads this check, so a destroyed component still subscribed to the static
		// event does nothing.
		if (this != null)
		{
			GamePlayer pl = GamePlayer.Find(p.id);
			// Only a sync for the player piloting this unit can change its stats, so other syncs
			// are skipped.
			if (pl != null && pl.ship == mUnit) RebuildListOfCannons();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		TNManager.onPlayerSync += OnSync;
	}

	void OnDisable () { TNManager.onPlayerSync -= OnSync; }

	/// <summary>
	/// Cache the transform.
	/// </summary>

	void Awake()
	{
		mTrans = transform;
		mUnit = GetComponent<GameUnit>();
		mShip = mUnit as GameShip;
		mAir = mUnit as GameAirShip;
	}

	void Start ()
	{
		// A fire effect can be a child object of the ship, cached for quicker access
		if (!string.IsNullOrEmpty(fireEffectPrefab))
		{
			GameObject go = Resources.Load<GameObject>(fireEffectPrefab);

			if (go != null)
			{
				go = Instantiate(go) as GameObject;
				Transform t = go.transform;
				t.parent = transform;
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;
				mFireEffect = go.GetComponent<ParticleSystem>();
			}
			else
			{
				Debug.LogError("Unable to load prefab '" + fireEffectPrefab + "'", this);
				fireEffectPrefab = null;
			}
		}

		// Setting some reasonable defaults for the effect
		if (mFireEffect != null)
		{
			mFireEffect.maxParticles = 1000;
			mFireEffect.enableEmission = false;
			mFireEffect.gameObject.SetActive(true);
		}

		// We should now have an updated list of cannons
		RebuildListOfCannons();

		if (cannons.Count == 0)
		{
			Debug.LogError("No cannons available to work with!", this);
			enabled = false;
		}
		else InvokeRepeating("FireCoroutine", Random.Range(0.1f, 0.2f), 0.15f);
	}

	/// <summary>
	/// Check to see if there are any more targets that can be fired at, and fire at them.
	/// </summary>

	void FireCoroutine ()
	{
		// Only the owning client decides shots; other clients just receive the RFC.
		if (mUnit == null || !tno.isMine || !mUnit.isInCombat || !mUnit.isActive) return;

		if (!canFire)
		{
			for (int i = 0, imax = cannons.Count; i < imax; ++i)
			{
				Cannon c = cannons[i];
				// While firing is blocked, cannons ready to fire are reset each tick.
				if (c.canFire) c.Reset();
			}
			return;
		}

		bool allowedToFire = false;
		float damage = 0f, deviation = 0f;

		for (int i = 0, imax = cannons.Count; i < imax; ++i)
		{
			Cannon c = cannons[i];

			if (c.canFire)
			{
				// Damage and deviation are computed at most once per tick, and only once a cannon
				// is ready; zero damage ends the whole volley.
				if (!allowedToFire)
				{
					damage = baseDamage;
					deviation = baseDeviation;
					if (damage == 0f) break;
				}

				if (Fire(c, damage, deviation))
				{
					allowedToFire = true;
				}
				else
				{
					// A ready cannon with no valid target keeps aiming with a small random delay.
					c.Aim(Random.value * 0.2f);
				}
			}
			else if (c.canAim)
			{
				c.Aim(Random.value * 0.2f);
			}
		}
	}

	/// <summary>
	/// Fire at the nearest enemy within range.
	/// </summary>

	bool Fire (Cannon c, float damage, float deviation)
	{
		if (damage == 0f) return false;
		Vector3 dir = c.trans.rotation * Vector3.forward;
		// Targets are picked inside the cannon's own facing cone, not the ship's.
		GameUnit unit = mUnit.GetNearbyUnit(dir, maxYaw, maxRange, GameTarget.Snapping.HostileUnit);

		if (unit == null) return false;

		Vector3 pos = (unit.aimTarget != null) ? unit.aimTarget.position : unit.position + new Vector3(0f, 0.25f, 0f);
		GameShip ship = unit as GameShip;
		Vector3 p = mTrans.position;

		// Calculate the distance in two dimensions
		Vector2 p1 = new Vector2(pos.x, pos.z);
		Vector2 p2 = new Vector2(p.x, p.z);

		Vector2 dir2 = p1 - p2;
		float mag = dir2.magnitude;
		// Normalized only when the distance is non-trivial, so a target directly overhead gives a
		// zero direction.
		if (mag > 0.001f) dir2 *= 1f / mag;

		// Adjust velocity based on wind
		float v = baseVelocity;
		Vector3 wind;
		float windMag;
		GameWind.GetAt(mUnit.position, out wind, out windMag);
		Vector2 wind2 = new Vector2(wind.x, wind.z);
		// Tail wind speeds the shot and head wind slows it: full tail wind of magnitude 1 gives
		// 1.1 times the speed.
		v *= 1f + 0.1f * Vector2.Dot(dir2, wind2) * windMag;

		// Predict where the ship should be aiming
		if (ship != null)
		{
			float time = (mag / v);
			// Leads the target using flight time over the flat distance; only ships move, so other
			// units are aimed at directly.
			pos += ship.movementVelocity * time;
		}

		// Fire away
		return Fire(c, pos, damage, deviation, v, baseCrit);
	}

	/// <summary>
	/// Fire at the position, with damage based on damage types.
	/// </summary>

	public bool Fire (Cannon c, Vector3 pos, float damage, float deviation, float velocity, float crit,
		bool playSound = true, bool resetCooldown = true, byte type = (byte)Projectile.Type.Regular, bool forceType = false)
	{
		// The cannon must be able to fire at the destination
		if (!c.CanFireAt(pos)) return false;

		// Ships break the aim a little bit to simulate shots coming from a bunch of different positions given's ship's size
		if (mShip != null)
		{
			Vector3 dir = mUnit.transform.forward;
			// Spread of up to 0.75 along the firing ship's length.
			pos += dir * Random.Range(-0.75f, 0.75f);
		}

		// Fire
		Vector3 vel = c.Fire(pos, velocity, deviation, baseRecharge, resetCooldown);

		// Critical hits deal twice as much damage
		bool critical = Random.value < crit;
		if (critical) damage *= 2f;
		else if (crit < 0f) damage *= (1f + crit);

		// A non-positive damage sends no projectile yet still reports failure after the cannon has
		// already fired.
		if (damage > 0f)
		{
			damage *= Random.Range(0.85f, 1.15f);

			if (!forceType)
			{
				if (!critical)
				{
					// Normal shots always use the plain type unless the caller forced a type.
					type = (byte)Projectile.Type.Regular;
				}
				else if (type == (byte)Projectile.Type.Regular || type == (byte)Projectile.Type.Critical)
				{
					if (mUnit.GetStat(GameTools.statCorrosive, true) > 0)
					{
						type = (byte)Projectile.Type.Corrosive;
					}
					else if (mUnit.GetStat(GameTools.statExplosive, true) > 0)
					{
						type = (byte)Projectile.Type.Explosive;
					}
					else if (mUnit.GetStat(GameTools.statShredding, true) > 0)
					{
						type = (byte)Projectile.Type.Shredding;
					}
				}
			}

			// Runs locally and is sent to other clients, so every client spawns its own cannonball
			// from the same velocity.
			OnFire(c.trans.position, vel, damage, type, playSound);
			if (TNManager.isConnected) tno.Send(20, TNet.Target.Others, c.trans.position, vel, damage, type, playSound);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Invoked on other clients when a cannon fires.
	/// </summary>

	[TNet.RFC(20)]
	void OnFire (Vector3 pos, Vector3 vel, float damage, byte type, bool playSound)
	{
		// Fire effect and sound
		if (mFireEffect != null)
		{
			// Sound is only played together with the visual effect, so a unit without a fire
			// effect is silent.
			if (playSound)
			{
				GameTools.PlaySound(GameAudio.instance.cannonFire, 1f, Random.Range(0.8f, 1.2f), pos);
			}

			Transform t = mFireEffect.transform;
			t.position = pos;
			t.rotation = Quaternion.LookRotation(vel);
			mFireEffect.Emit(10);
		}

		// Cannonball prefab
		GameObject prefab = Drararix.GamePrefabs.instance.regularCannonball;

		switch (type)
		{
			case (byte)Projectile.Type.Critical:	{ prefab = Drararix.GamePrefabs.instance.critCannonball; } break;
			case (byte)Projectile.Type.Corrosive:	{ prefab = Drararix.GamePrefabs.instance.corrosiveCannonball; } break;
			case (byte)Projectile.Type.Shredding:	{ prefab = Drararix.GamePrefabs.instance.shreddingCannonball; } break;
			case (byte)Projectile.Type.Explosive:	{ prefab = Drararix.GamePrefabs.instance.explosiveCannonball; } break;
		}

		// Instantiate the cannonball
		prefab = Drararix.DynamicRoot.Create(prefab, pos, Quaternion.identity);

		// Set the starting velocity
		prefab.rigidbody.velocity = vel;

		// Initialize the projectile damage
		Projectile p = prefab.GetComponent<Projectile>();
		p.damage = damage;
		p.source = mUnit;
		p.factionID = mUnit.factionID;
		p.type = (Projectile.Type)type;

		// Ignore all collision with the unit firing the projectile
		Collider proj = prefab.GetComponentInChildren<Collider>();

		// Stops the shot hitting its own ship as it spawns inside the hull colliders.
		if (proj && proj.enabled)
		{
			Collider[] colliders = mUnit.colliders;

			foreach (Collider col in colliders)
			{
				if (col && col.enabled)
				{
					Physics.IgnoreCollision(col, proj);
				}
			}
		}
	}
}
