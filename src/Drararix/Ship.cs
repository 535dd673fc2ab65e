using UnityEngine;
using TNet;

namespace Drararix
{
/// <summary>
/// Vehicle layer of a ship: moves the ship's Rigidbody from engine and steering power, keeps it
/// afloat and upright, brakes, turns in place, drives the wake emitters and the engine sound,
/// sends its position to other players and blows it up when it dies. 'mMove' holds the control
/// axes (X steering, Y throttle): UpdateMoveAxes fills it from the player's controls, and
/// 'baseEnginePower' is its throttle for the AI and mouse control; 'baseSteerPower' (AI, mouse,
/// thumbstick) is added to the steering while it keeps being set.
/// </summary>

public abstract class Ship : GameUnit
{
	/// <summary>
	/// Forward acceleration at full engine power, in meters per second squared.
	/// </summary>

	public float engineTorque = 4f;

	/// <summary>
	/// Deceleration applied while braking, in meters per second squared.
	/// </summary>

	public float brakeTorque = 4f;

	/// <summary>
	/// How strongly the ship leans with the wind and rocks on the waves.
	/// </summary>

	public float windTiltStrength = 1f;

	/// <summary>
	/// Distance between the rudder and the bow: the shorter it is, the tighter the ship turns at speed.
	/// </summary>

	public float turningLength = 2.5f;

	/// <summary>
	/// Linear drag based on the relative movement speed: 0 is full speed ahead, 0.5 is standing
	/// still and 1 is full speed in reverse.
	/// </summary>

	public AnimationCurve velocityDragCurve = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0.25f), new Keyframe(0.5f, 1f), new Keyframe(1f, 1.5f)
	});

	/// <summary>
	/// Extra linear drag once the ship has been destroyed, so the wreck stops quickly.
	/// </summary>

	public float destroyedVelDrag = 2f;

	/// <summary>
	/// Angular drag once the ship has been destroyed.
	/// </summary>

	public float destroyedAngDrag = 2f;

	/// <summary>
	/// Center of mass. Created at the ship's origin if the prefab doesn't have one.
	/// </summary>

	public Transform centerOfMass;

	/// <summary>
	/// Wake (dust) emitters that follow the ship's movement.
	/// </summary>

	public ParticleSystem[] dustEmitters;

	/// <summary>
	/// Looping engine sound, louder the faster the ship goes.
	/// </summary>

	public AudioSource engineSound;

	/// <summary>
	/// Explosion effect created when the ship is destroyed.
	/// </summary>

	public GameObject explosionPrefab;

	/// <summary>
	/// Objects turned off when the ship explodes.
	/// </summary>

	public GameObject[] disableOnExplosion;

	/// <summary>
	/// Whether the brake is applied.
	/// </summary>

	[System.NonSerialized]
	public bool brake = false;

	/// <summary>
	/// Town the ship is currently docked at, if any.
	/// </summary>

	[System.NonSerialized]
	public GameTown dockedTown;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Rigidbody mRb;
	[System.NonSerialized] protected Vehicle mVehicle;
	[System.NonSerialized] protected CarWheel[] mWheels;

	/// <summary>
	/// Movement axes given by the controls: X is steering, Y is the throttle (both -1 to 1).
	/// </summary>

	[System.NonSerialized] protected Vector2 mMove = Vector2.zero;

	/// <summary>
	/// Time until which the engine stays off and the brake stays on (see ForceBrake).
	/// </summary>

	[System.NonSerialized] protected float mBrakeRelease = 0f;

	/// <summary>
	/// Time of the next position update sent to other players.
	/// </summary>

	[System.NonSerialized] protected float mNextSync = 0f;

	/// <summary>
	/// Starting local position of the center of mass.
	/// </summary>

	[System.NonSerialized] protected Vector3 mCenter = Vector3.zero;

	/// <summary>
	/// Wave phases used to rock the ship.
	/// </summary>

	[System.NonSerialized] protected float mTime0 = 0f;
	[System.NonSerialized] protected float mTime1 = 0f;

	/// <summary>
	/// Current strength of the wake emitters.
	/// </summary>

	[System.NonSerialized] protected float mAlpha = 0f;

	/// <summary>
	/// Original colors of the wake emitters.
	/// </summary>

	[System.NonSerialized] protected Color[] mEmitterColors;

	/// <summary>
	/// Volume of the engine sound at full speed.
	/// </summary>

	[System.NonSerialized] protected float mMaxVolume = 1f;

	/// <summary>
	/// Whether the ship is touching the water or the ground (and can therefore be driven).
	/// </summary>

	[System.NonSerialized] protected bool mIsGrounded = true;

	[System.NonSerialized] float mSteerPower = 0f;
	[System.NonSerialized] float mSteerTime = -1f;
	[System.NonSerialized] bool mExploded = false;

	/// <summary>
	/// Throttle, -1 to 1 (the same as the Y of 'mMove'). Whoever steers the ship without the
	/// controls (AI, mouse control) sets it; the controls then change it from there.
	/// </summary>

	public float baseEnginePower
	{
		get { return mMove.y; }
		set { mMove.y = Mathf.Clamp(value, -1f, 1f); }
	}

	/// <summary>
	/// Steering set by whoever steers the ship without the controls (AI, mouse, thumbstick), -1 (left)
	/// to 1 (right), added to the steering of the controls. It stops counting half a second after it
	/// was last set, so a ship nobody steers any more goes straight.
	/// </summary>

	public float baseSteerPower
	{
		get { return mSteerPower; }
		set { mSteerPower = value; mSteerTime = Time.time; }
	}

	/// <summary>
	/// Movement axes in use: X is steering and Y is the throttle, both -1 to 1. The throttle is
	/// held at zero while the brake is forced (ForceBrake).
	/// </summary>

	public Vector2 moveAxis
	{
		get
		{
			float extra = (mSteerTime >= 0f && mSteerTime + 0.5f > Time.time) ? mSteerPower : 0f;
			float steer = Mathf.Clamp(mMove.x + extra, -1f, 1f);
			float power = (mBrakeRelease > Time.time) ? 0f : Mathf.Clamp(mMove.y, -1f, 1f);
			return new Vector2(steer, power);
		}
	}

	/// <summary>
	/// Engine power used by the physics, -1 to 1.
	/// </summary>

	public virtual float effectiveEnginePower { get { return moveAxis.y; } }

	/// <summary>
	/// Steering used by the physics, -1 to 1.
	/// </summary>

	public virtual float effectiveSteerPower { get { return moveAxis.x; } }

	/// <summary>
	/// Acceleration given by the engine at full power.
	/// </summary>

	protected virtual float effectiveEngineTorque { get { return engineTorque; } }

	/// <summary>
	/// Deceleration given by the brake.
	/// </summary>

	protected virtual float effectiveBrakeTorque { get { return brakeTorque; } }

	/// <summary>
	/// Top speed in meters per second.
	/// </summary>

	public virtual float maximumSpeed { get { return 5f; } }

	/// <summary>
	/// Rudder angle at full steering, in degrees.
	/// </summary>

	public virtual float steeringWheelAngle { get { return 30f; } }

	/// <summary>
	/// Fastest turn possible while standing still, in radians per second.
	/// </summary>

	public virtual float stationaryTurning { get { return 1f; } }

	/// <summary>
	/// Whether a player steers this ship (rather than the AI).
	/// </summary>

	public virtual bool playerControlled { get { return false; } }

	/// <summary>
	/// Whether the rudder stops working while going backwards.
	/// </summary>

	protected virtual bool freezeWheelRotationInReverse { get { return false; } }

	/// <summary>
	/// Whether steering is mirrored while going backwards (as a car does).
	/// </summary>

	protected virtual bool flipTurningInReverse { get { return false; } }

	/// <summary>
	/// Speed relative to the top speed, signed (negative in reverse). Turning in place fades as it grows.
	/// </summary>

	protected virtual float relativeSpeed
	{
		get
		{
			float ms = maximumSpeed;
			return (ms > 0f) ? Mathf.Clamp(currentSpeed / ms, -1f, 1f) : 0f;
		}
	}

	/// <summary>
	/// How much of the engine is used up by the current speed: 1 and above means no more acceleration.
	/// </summary>

	protected virtual float relativeTorque
	{
		get
		{
			float rs = relativeSpeed;
			return rs * rs * rs;
		}
	}

	/// <summary>
	/// Direction the ship is facing.
	/// </summary>

	public Vector3 forward { get { return (mTrans != null ? mTrans : transform).rotation * Vector3.forward; } }

	/// <summary>
	/// Direction the ship is facing, flattened on the water.
	/// </summary>

	public Vector3 flatForward
	{
		get
		{
			Vector3 f = forward;
			f.y = 0f;
			if (f.sqrMagnitude < 0.0001f) return Vector3.forward;
			return f.normalized;
		}
	}

	/// <summary>
	/// Velocity of the ship across the water (no vertical part).
	/// </summary>

	public Vector3 movementVelocity
	{
		get
		{
			if (mRb == null) return Vector3.zero;
			Vector3 v = mRb.velocity;
			v.y = 0f;
			return v;
		}
	}

	/// <summary>
	/// Speed along the ship's heading in meters per second, negative in reverse.
	/// </summary>

	public float currentSpeed { get { return Vector3.Dot(movementVelocity, flatForward); } }

	/// <summary>
	/// Current speed relative to the top speed, negative in reverse.
	/// </summary>

	public float relativeMovementSpeed
	{
		get
		{
			float ms = maximumSpeed;
			return (ms > 0f) ? currentSpeed / ms : 0f;
		}
	}

	/// <summary>
	/// Cache the components and make sure there is a center of mass to move around.
	/// </summary>

	protected override void Awake ()
	{
		base.Awake();
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
		if (mRb == null) mRb = gameObject.AddComponent<Rigidbody>();

		mVehicle = GetComponent<Vehicle>();
		if (mVehicle == null) mVehicle = gameObject.AddComponent<Vehicle>();
		mVehicle.ship = this;

		if (centerOfMass == null)
		{
			GameObject go = new GameObject("Center of Mass");
			centerOfMass = go.transform;
			centerOfMass.parent = mTrans;
			centerOfMass.localPosition = Vector3.zero;
			centerOfMass.localRotation = Quaternion.identity;
		}
		mCenter = centerOfMass.localPosition;

		// Every ship rocks in its own rhythm
		mTime0 = Random.value * 10f;
		mTime1 = Random.value * 10f;
	}

	/// <summary>
	/// Start the ship: wheels, sound and emitters.
	/// </summary>

	protected void Start () { OnStart(); }

	/// <summary>
	/// Post-start logic, called from Start.
	/// </summary>

	protected virtual void OnStart ()
	{
		mWheels = GetComponentsInChildren<CarWheel>();
		if (mWheels.Length == 0) mWheels = null;

		if (engineSound != null)
		{
			mMaxVolume = engineSound.volume;
			engineSound.volume = 0f;
		}

		mAlpha = 0f;
		UpdateEmitters(false, 0f);
		mNextSync = Time.time + 1f;
	}

	/// <summary>
	/// Read the controls, then update the effects.
	/// </summary>

	protected override void Update ()
	{
		base.Update();
		UpdateMoveAxes();
		OnUpdate();
	}

	/// <summary>
	/// Per-frame effects: wake and engine sound.
	/// </summary>

	protected virtual void OnUpdate ()
	{
		UpdateWheelEmitters();
		UpdateEngineSound();
	}

	/// <summary>
	/// Read the controls into 'mMove'. Ships steered by the local player take the input manager's axes.
	/// </summary>

	protected virtual void UpdateMoveAxes ()
	{
		if (playerControlled && isMine)
		{
			Vector3 dir = InputManager.moveAxis;
			mMove.x = dir.x;
			mMove.y = dir.y;
			brake = InputManager.brake;
		}
	}

	/// <summary>
	/// Fade the wake with the speed and update the wheels' emitters.
	/// </summary>

	protected virtual void UpdateWheelEmitters ()
	{
		float alpha = Mathf.Clamp01(Mathf.Abs(relativeMovementSpeed) * 2f);
		mAlpha = Mathf.Lerp(mAlpha, isActive ? alpha : 0f, Time.deltaTime * 3f);
		UpdateEmitters(isActive, mAlpha);

		if (mWheels != null)
		{
			for (int i = 0; i < mWheels.Length; ++i)
				mWheels[i].UpdateEmitter(isActive ? alpha : 0f, isActive);
		}
	}

	/// <summary>
	/// Turn the wake emitters on or off, fading their color by alpha.
	/// </summary>

	protected virtual void UpdateEmitters (bool enable, float alpha)
	{
		if (dustEmitters == null || dustEmitters.Length == 0) return;

		if (mEmitterColors == null)
		{
			mEmitterColors = new Color[dustEmitters.Length];
			for (int i = 0; i < dustEmitters.Length; ++i) mEmitterColors[i] = dustEmitters[i].startColor;
		}

		for (int i = 0; i < dustEmitters.Length; ++i)
		{
			ParticleSystem ps = dustEmitters[i];
			Color c = mEmitterColors[i];
			c.a *= alpha;
			ps.startColor = c;
			ps.enableEmission = enable && alpha > 0.01f;
		}
	}

	/// <summary>
	/// The engine gets louder the faster the ship goes.
	/// </summary>

	protected virtual void UpdateEngineSound ()
	{
		if (engineSound == null) return;
		float target = isActive ? Mathf.Abs(relativeMovementSpeed) * mMaxVolume : 0f;
		engineSound.volume = Mathf.Lerp(engineSound.volume, target, Time.deltaTime * 3f);
		if (!engineSound.isPlaying && engineSound.volume > 0.01f) engineSound.Play();
	}

	/// <summary>
	/// Advance the wave phases used to rock the ship.
	/// </summary>

	protected void AdvanceTime (float delta)
	{
		mTime0 += delta * 1.3f;
		mTime1 += delta * 0.7f;
	}

	/// <summary>
	/// Physics update: drive the ship, then keep the other players informed.
	/// </summary>

	protected virtual void FixedUpdate ()
	{
		AdvanceTime(Time.deltaTime);
		if (!mRb.isKinematic) OnFixedUpdate();
		if (isActive && mNextSync < Time.time) Sync();
	}

	/// <summary>
	/// The ship's physics: buoyancy, keel, engine, brake, rudder and turning in place.
	/// </summary>

	protected virtual void OnFixedUpdate ()
	{
		float delta = Time.deltaTime;
		if (delta <= 0f || mRb.isKinematic) return;

		bool active = isActive;
		Vector3 pos = mTrans.position;
		Vector3 vel = mRb.velocity;

		// Wheels touching the ground count as being grounded too
		bool wheelsDown = false;

		if (mWheels != null)
		{
			float steer = active ? effectiveSteerPower : 0f;

			for (int i = 0; i < mWheels.Length; ++i)
				if (mWheels[i].UpdateWheel(steer)) wheelsDown = true;
		}

		// Buoyancy: below the surface the water holds the ship up, damping the bobbing. Wrecks
		// are held up less, so they sink.
		mIsGrounded = wheelsDown || pos.y < 0.35f;

		if (pos.y < 0.35f)
		{
			float g = -Physics.gravity.y;
			float lift = active ? g : g * 0.8f;
			float spring = active ? -pos.y * 12f : 0f;
			float up = lift + spring - vel.y * 5f;
			if (pos.y > 0f) up *= Mathf.Clamp01(1f - pos.y / 0.35f);
			mRb.AddForce(Vector3.up * up, ForceMode.Acceleration);

			// Keep the ship upright
			Vector3 tilt = Vector3.Cross(mTrans.up, Vector3.up);
			Vector3 spin = mRb.angularVelocity;
			Vector3 fix = tilt * 8f - new Vector3(spin.x, 0f, spin.z) * 4f;
			mRb.AddTorque(fix * delta, ForceMode.VelocityChange);
		}

		if (!active || !mIsGrounded) return;

		Vector3 fwd = flatForward;
		Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);
		float speed = Vector3.Dot(vel, fwd);
		float power = effectiveEnginePower;
		bool forcedBrake = (mBrakeRelease > Time.time);

		// Keel: the water resists moving sideways
		float side = Vector3.Dot(vel, right);
		mRb.AddForce(-right * (side * Mathf.Min(3f, 1f / delta)), ForceMode.Acceleration);

		// Engine, weaker the closer the ship gets to its top speed
		if (!forcedBrake && Mathf.Abs(power) > 0.01f)
		{
			float used = Mathf.Clamp01(relativeTorque * Mathf.Sign(power));
			mRb.AddForce(fwd * (power * effectiveEngineTorque * (1f - used)), ForceMode.Acceleration);
		}

		// Brake, also slowing a ship that is left without power
		if (brake || forcedBrake || Mathf.Abs(power) < 0.05f)
		{
			float bt = effectiveBrakeTorque;
			float stop = Mathf.Min(bt * delta, Mathf.Abs(speed));
			if (stop > 0f) mRb.AddForce(fwd * (-Mathf.Sign(speed) * stop), ForceMode.VelocityChange);
		}

		// Rudder: the faster the ship goes, the faster it turns
		float steerPower = effectiveSteerPower;
		bool reversing = (speed < -0.05f);
		float rudder = steerPower;
		if (reversing && freezeWheelRotationInReverse) rudder = 0f;
		else if (reversing && flipTurningInReverse) rudder = -rudder;

		float angle = Mathf.Clamp(steeringWheelAngle, 0f, 80f) * Mathf.Deg2Rad;
		float turnRate = rudder * Mathf.Tan(angle) * Mathf.Abs(speed) / Mathf.Max(0.5f, turningLength);
		float yaw = mRb.angularVelocity.y;
		float target = yaw;

		if (Mathf.Abs(steerPower) < 0.05f)
		{
			// Nobody at the helm: the hull stops the spin
			target = Mathf.MoveTowards(yaw, 0f, delta * 3f);
		}
		else if (Mathf.Abs(turnRate) > Mathf.Abs(yaw) || turnRate * yaw < 0f)
		{
			target = Mathf.MoveTowards(yaw, turnRate, delta * 4f);
		}
		else
		{
			// Turning faster than both the rudder and turning in place allow: slow down
			float cap = Mathf.Max(Mathf.Abs(turnRate), stationaryTurning);
			if (Mathf.Abs(yaw) > cap) target = Mathf.MoveTowards(yaw, Mathf.Sign(yaw) * cap, delta * 3f);
		}
		if (target != yaw) mRb.AddTorque(Vector3.up * (target - yaw), ForceMode.VelocityChange);

		// Turning in place, mostly felt at low speed
		if (Mathf.Abs(steerPower) > 0.01f) TurnInPlace(steerPower);
	}

	/// <summary>
	/// Turn the ship around its own axis; the effect fades as the ship picks up speed.
	/// </summary>

	protected virtual void TurnInPlace (float turn)
	{
		float st = stationaryTurning;
		float spin = (st != 0f) ? Mathf.Abs(mRb.angularVelocity.y / st) : 1f;
		mRb.AddRelativeTorque(0f, turn * (1f - Mathf.Abs(relativeSpeed)) * Mathf.Lerp(20f, 0f, spin) * mRb.mass, 0f);
	}

	/// <summary>
	/// Stop the engine and hold the brake for a second.
	/// </summary>

	public virtual void ForceBrake () { mMove.y = 0f; mBrakeRelease = Time.time + 1f; }

	/// <summary>
	/// Push the ship away from an explosion.
	/// </summary>

	public virtual void AddExplosionForce (float force, Vector3 pos, float forceRadius)
	{
		if (mRb != null) mRb.AddExplosionForce(force, pos, forceRadius);
	}

	/// <summary>
	/// Schedule the next position update and send this one if the ship is ours.
	/// </summary>

	protected void Sync ()
	{
		mNextSync = Time.time + (playerControlled ? 0.25f : 1f);
		if (isMine && TNManager.isConnected) SyncNow();
	}

	/// <summary>
	/// Send the ship's position to the other players. Ship types decide what they send.
	/// </summary>

	protected virtual void SyncNow () { }

	/// <summary>
	/// Move the ship to where its owner says it is: a long way is jumped at once, a short one is
	/// blended so the ship doesn't stutter.
	/// </summary>

	protected void MoveLocal (Vector3 pos, Quaternion rot, Vector3 vel)
	{
		Vector3 current = mTrans.position;

		if ((pos - current).sqrMagnitude > 4f)
		{
			mTrans.position = pos;
			mTrans.rotation = rot;
		}
		else
		{
			mTrans.position = Vector3.Lerp(current, pos, 0.5f);
			mTrans.rotation = Quaternion.Slerp(mTrans.rotation, rot, 0.5f);
		}
		if (!mRb.isKinematic) mRb.velocity = vel;
	}

	/// <summary>
	/// Blow up the ship on every player's side.
	/// </summary>

	public void Explode ()
	{
		if (mExploded) return;
		if (TNManager.isConnected) tno.Send("OnExplode", Target.All);
		else OnExplode();
	}

	/// <summary>
	/// Explosion: the effect, then every script on the ship hears of the death ("OnDeath").
	/// </summary>

	[RFC]
	protected void OnExplode ()
	{
		if (mExploded) return;
		mExploded = true;
		mMove = Vector2.zero;
		mSteerPower = 0f;
		OnCreateExplosion();
		BroadcastMessage("OnDeath", mVehicle, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Create the explosion effect and turn off what shouldn't survive it.
	/// </summary>

	protected virtual void OnCreateExplosion ()
	{
		if (disableOnExplosion != null)
		{
			for (int i = 0; i < disableOnExplosion.Length; ++i)
				if (disableOnExplosion[i] != null) disableOnExplosion[i].SetActive(false);
		}

		if (explosionPrefab != null)
		{
			GameObject go = DynamicRoot.Create(explosionPrefab, mTrans.position, Quaternion.LookRotation(flatForward));
			if (go != null) Destroy(go, 4f);
		}
	}

	/// <summary>
	/// Notification of the ship's death (sent to every script on the ship).
	/// </summary>

	protected virtual void OnDeath (Vehicle v) { }

	/// <summary>
	/// Notification of the ship coming back after a death.
	/// </summary>

	protected virtual void OnRespawn (Vehicle v) { }

	/// <summary>
	/// Find a random open-water spot in the current region: away from the edges, deep enough, not on
	/// top of another ship and (optionally) out of every player's sight.
	/// </summary>

	static public bool GetRandomSpawnPosition (out Vector3 pos, out float angle, bool awayFromPlayers, bool onLand)
	{
		float half = ZoneCreator.terrainSize * 0.5f - 6f;
		if (half < 1f) half = 1f;

		for (int attempt = 0; attempt < 50; ++attempt)
		{
			Vector3 p = new Vector3(Random.Range(-half, half), 0f, Random.Range(-half, half));
			float h = GameTools.SampleHeight(p);

			if (onLand)
			{
				if (h < 0.2f) continue;
				p.y = h;
			}
			else if (h > -1f) continue;

			if (IsCrowded(p, awayFromPlayers)) continue;

			pos = p;
			angle = Random.Range(0f, 360f);
			return true;
		}

		pos = Vector3.zero;
		angle = 0f;
		return false;
	}

	/// <summary>
	/// Whether a ship is too close to the spot, or a player's ship can see it.
	/// </summary>

	static bool IsCrowded (Vector3 p, bool awayFromPlayers)
	{
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			if (ship == null || !ship.isActive) continue;
			float dist = GameTools.GetFlatDistance(p, ship.position);
			if (dist < 6f) return true;
			if (awayFromPlayers && ship.player != null && dist < ship.sightRange + 2f) return true;
		}
		return false;
	}
}
}
