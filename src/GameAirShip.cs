/*
 * Lets a ship unit lift off the water and hover: mHeight eases between 0 and 1 toward mFlying, and
 * that value scales clearance, sight range, top speed, brake torque, centre of mass and every
 * force applied while airborne. Only the owner changes the flying state; it broadcasts SetFlying
 * to others, and a landing starts LandingCheck, which lifts off again if the spot turns out
 * unsuitable. When landed and low, FixedUpdate hands physics to the base ship; otherwise it
 * applies its own turning, tilt, lift and wind forces and syncs through RFC 26. A ship destroyed
 * in the air spins with colliders off and runs ExtraExplosion once.
 */
using UnityEngine;
using Drararix;
using TNet;
using Random = UnityEngine.Random;

/// <summary>
/// Custom unit logic -- in this case, the Air Ship.
/// </summary>

public class GameAirShip : GameShip
{
	/// <summary>
	/// Lowered by up to 2 units as mHeight rises; explosions and landing effects are placed at or
	/// follow this transform.
	/// </summary>
	public Transform offset;

	[System.NonSerialized] bool mFlying = false;
	/// <summary>
	/// 0 on the water, 1 fully airborne; it moves 0.35 per second, so a full takeoff or landing
	/// takes about 2.9 seconds.
	/// </summary>
	[System.NonSerialized] float mHeight = 0f;
	/// <summary>
	/// x holds roll from steering and y holds pitch from the terrain slope, both in degrees.
	/// </summary>
	[System.NonSerialized] Vector2 mBodyTilt = Vector2.zero;
	[System.NonSerialized] float mTurn = 0f;

	public string extraExplosionPrefab = "Prefabs/Explosion - Medium Ship";
	public float forwardForce = 3f;
	public float turnRate = 1f;
	public float forwardTilt = 1f;
	public float sidewaysTilt = 1f;

	/// <summary>
	/// Eases to 0 while braking, which cancels the wind push.
	/// </summary>
	float mWindFactor = 1f;
	/// <summary>
	/// Ensures ExtraExplosion runs at most once; a low-altitude death clears it as well.
	/// </summary>
	[System.NonSerialized] bool mExtraExplosion = true;

	public bool isFlying
	{
		get
		{
			return mFlying;
		}
		set
		{
			// Remote copies only change through SetFlying; OthersSaved keeps the value for players
			// who join later.
			if (mFlying != value && isMine)
			{
				mFlying = value;
				if (!value) StartCoroutine(LandingCheck());
				tno.Send("SetFlying", Target.OthersSaved, value);
			}
		}
	}

	public bool canLand
	{
		get
		{
			// Landing needs a sampled height below -0.5 and nothing returned by FindClosest within
			// 4 units.
			return (GameTools.SampleHeight(position) < -0.5f && FindClosest(4f) == null );
		}
	}

	/// <summary>
	/// Polls every 0.15 s: if landing becomes impossible it lifts off again through isFlying, which
	/// also notifies others; otherwise it stops once mHeight drops under 0.1.
	/// </summary>
	System.Collections.IEnumerator LandingCheck ()
	{
		for (; ; )
		{
			yield return new WaitForSeconds(0.15f);

			if (!canLand)
			{
				isFlying = true;
				break;
			}
			else if (mHeight < 0.1f) break;
		}
	}

	[RFC] protected void SetFlying (bool val)
	{
		mFlying = val;
		// While joining a channel the height snaps to its end value, so a saved state shows
		// without replaying the transition.
		if (TNManager.isJoiningChannel) mHeight = (val ? 1f : 0f);
	}

	public override float effectiveClearance
	{
		get
		{
			// At full height this adds 7 to the clearance.
			return clearance + mHeight * 7f;
		}
	}

	public float hoveringHeight { get { return mHeight; } }

	public override float sightRange
	{
		get
		{
			// At full height the sight range is at least 22.
			return Mathf.Max(base.sightRange, 18f + 4f * mHeight);
		}
	}

	public override float maximumSpeed
	{
		get
		{
			float ms = base.maximumSpeed;
			// With a base of 10 this yields 5 on the water, 15 at full height and 10 halfway.
			return Mathf.Lerp(ms * 0.5f, ms * 1.5f, mHeight);
		}
	}

	protected override float GetMovementSpeed (float windStrength)
	{
		float ms = GameConfig.maxSpeed;
		// Wind strength 0 gives 70% of GameConfig.maxSpeed; strength 1 gives all of it.
		return Mathf.Lerp(ms * 0.7f, ms, windStrength);
	}

	protected override float effectiveBrakeTorque
	{
		get
		{
			float bt = base.effectiveBrakeTorque;
			if (player != null && position.y > 0.2f)
			{
				// At full height the brakes keep only a quarter of their torque.
				bt *= Mathf.Lerp(1f, 0.25f, mHeight);
			}
			return bt;
		}
	}

	protected override void TurnInPlace (float turn)
	{
		if (!isFlying)
		{
			base.TurnInPlace(turn);
		}
		else
		{
			float stationaryTurnRate = stationaryTurning;
			if (dockedTown != null && !isInCombat) stationaryTurnRate *= 4f;
			// At secondaryHealth 0 the rate drops to between 75% and 25% of normal, depending on
			// challengeScale.
			stationaryTurnRate = Mathf.Lerp(stationaryTurnRate * Mathf.Lerp(0.75f, 0.25f, GameConfig.challengeScale), stationaryTurnRate, secondaryHealth);

			float max = Mathf.Max(1.5f, 1.2f * scaleMobility);
			if (stationaryTurnRate > max) stationaryTurnRate = max;

			// Ratio of the current yaw rate to the allowed rate; torque fades from 20 at rest to 0
			// once that rate is reached, and also fades as relativeSpeed grows.
			float curSpeed = Mathf.Abs(mRb.angularVelocity.y / stationaryTurnRate);
			mRb.AddRelativeTorque(0f, turn * (1f - Mathf.Abs(relativeSpeed)) * Mathf.Lerp(20f, 0f, curSpeed) * mRb.mass, 0f);
		}
	}

	protected override void FixedUpdate ()
	{
		var ohei = mHeight;

		mHeight = Mathf.MoveTowards(mHeight, mFlying ? 1f : 0f, Time.deltaTime * 0.35f);

		if (GameAudio.instance != null)
		{
			if (GameAudio.instance.landInWater != null)
			{
				// Falling below 0.1 plays the landing sound and effect; rising above it plays the
				// takeoff set, both placed at water level.
				if (mHeight < 0.1f && ohei >= 0.1f)
				{
					GameTools.PlaySound(GameAudio.instance.landInWater, 1f, Random.Range(0.75f, 0.85f), mTrans.position, false, 128);
					Vector3 pos = position;
					pos.y = 0f;
					GameObject go = DynamicRoot.Create("Prefabs/Landing Effect", pos, Quaternion.LookRotation(flatForward));
					if (go != null)
					{
						FollowTarget ft = go.GetComponent<FollowTarget>();
						ft.target = offset;
						DynamicRoot.Destroy(go, 4f);
					}
				}
			}
			if (GameAudio.instance.liftoffFromWater != null)
			{
				if (mHeight > 0.1f && ohei <= 0.1f)
				{
					GameTools.PlaySound(GameAudio.instance.liftoffFromWater, 1f, Random.Range(0.75f, 0.85f), mTrans.position, false, 128);
					Vector3 pos = position;
					pos.y = 0f;
					GameObject go = DynamicRoot.Create("Prefabs/Takeoff Effect", pos, Quaternion.LookRotation(flatForward));
					if (go != null)
					{
						FollowTarget ft = go.GetComponent<FollowTarget>();
						ft.target = offset;
						DynamicRoot.Destroy(go, 4f);
					}
				}
			}
		}
		
		if (offset != null)
		{
			Vector3 p = offset.localPosition;
			p.y = Mathf.Lerp(0f, -2f, mHeight);
			offset.localPosition = p;
		}

		// Once landed and low, the base ship handles physics and the obstacle is enabled.
		if (!mFlying && mHeight < 0.15f)
		{
			if (obstacle != null) obstacle.isActive = true;
			base.FixedUpdate();
			return;
		}
		
		if (obstacle != null) obstacle.isActive = !mFlying;

		mIsGrounded = false;
		bool is3D = isActive;
		Vector3 p1 = mTrans.position;

		// Sample the wind
		Vector3 wind;
		float windStrength;
		GameWind.GetAt(position, out wind, out windStrength, true);

		// When isActive is false no forces apply; once the hull falls under 0.15 the extra
		// explosion runs.
		if (!is3D)
		{
			if (obstacle != null) obstacle.isActive = true;

			if (mExtraExplosion)
			{
				if (mTrans.position.y < 0.15f)
				{
					ExtraExplosion();
				}
			}
			return;
		}

		mRb.drag = 1f;
		mRb.angularDrag = 3f;

		if (offset != null)
		{
			Vector3 origCenter = centerOfMass.position;
			Vector3 desiredPos = origCenter;
			desiredPos.y += Mathf.Lerp(0f, -2f, mHeight);
			// Lowers the centre of mass by up to 2 units in step with mHeight.
			mRb.centerOfMass = mTrans.InverseTransformPoint(Vector3.Lerp(origCenter, desiredPos, mHeight));
		}

		Vector3 rot = mRb.rotation.eulerAngles;
		float delta = Time.deltaTime;
		float strafe = relativeMovementSpeed;
		float absStrafe = Mathf.Abs(strafe);

		// Tilt from the sides
		mBodyTilt.x = Mathf.Lerp(mBodyTilt.x, Mathf.Clamp(effectiveSteerPower, -1f, 1f) *
			40f * sidewaysTilt * absStrafe, delta);

		// The faster the ship is going, the tighter the turn
		float newTurn = turnRate * Mathf.Lerp(effectiveSteerPower * 0.75f,
			effectiveSteerPower, Mathf.Max(0f, absStrafe));

		// Adjust the torque
		mTurn = Mathf.Lerp(mTurn, newTurn, delta * 4f);
		float turn = mTurn * mRb.mass * 10f;
		mRb.AddRelativeTorque(0f, turn * stationaryTurning, 0f, ForceMode.Force);

		Vector3 forward = flatForward;
		// Heights are sampled 2.25 units ahead and behind along the flat forward direction, not to
		// the sides.
		float leftHeight = SampleHeight(p1 - forward * 2.25f);
		float centerHeight = SampleHeight(p1);
		float rightHeight = SampleHeight(p1 + forward * 2.25f);

		// Front-back tilt
		float heightDifferential = rightHeight - leftHeight;
		// Example: ground 5 units higher in front than behind gives pitch -0.5, asin of -30
		// degrees, then scaled by speed, 1.5 and forwardTilt.
		float pitch = -heightDifferential * 0.1f;

		if (Mathf.Abs(pitch) > 0.001f)
		{
			pitch = Mathf.Clamp(pitch, -1f, 1f);
			mBodyTilt.y = Mathf.Lerp(mBodyTilt.y, Mathf.Rad2Deg * Mathf.Asin(pitch) * absStrafe * 1.5f * forwardTilt, delta);
		}
		else
		{
			mBodyTilt.y = Mathf.Lerp(mBodyTilt.y, 0f, delta);
		}

		// Smoothly transition the tilt
		float refRot = rot.y;
		Quaternion rotationTarget = Quaternion.Euler(mBodyTilt.y, refRot, -mBodyTilt.x);
		// The blend rate scales with mHeight, so a ship near the water barely tilts.
		rotationTarget = Quaternion.Slerp(mRb.rotation, rotationTarget, Time.deltaTime * mHeight * 4f);
		mRb.MoveRotation(rotationTarget);

		// Leans the reference ground height toward the sample in the direction of travel.
		float center = (strafe < 0f) ?
			Mathf.Lerp(centerHeight, leftHeight, -strafe) :
			Mathf.Lerp(centerHeight, rightHeight, strafe);

		center = p1.y - center;

		// Example: mHeight 1 at y 4 over ground 0 gives lift 0.5, liftRev 0.25, and an upward
		// force of 27.5 times the mass.
		float lift = Mathf.Clamp01(Mathf.Lerp(p1.y, center, 0.5f) / (mHeight * 8f));
		float liftRev = 1f - lift;

		// Prevent units from going below ground
		if (liftRev > 0.001f)
		{
			liftRev *= liftRev;
			liftRev = Mathf.Lerp(10f, 80f, liftRev);
			liftRev *= mRb.mass;
			mRb.AddForce(Quaternion.LookRotation(forward) * (Vector3.up * liftRev));
		}

		// Raised to the fourth power: strafe 0.5 still leaves about 94% of forward thrust.
		strafe *= strafe;
		strafe *= strafe;

		// Update the moving force
		float forwardFactor = mFlying ? (mMove.y * (0.65f + health * 0.35f)) : 0f;
		if (mMove.y < 0f) forwardFactor *= 0.65f;

		// Less wind at this height
		if (p1.y > 7f) windStrength = Mathf.Lerp(windStrength, 0f, Mathf.Clamp01(p1.y - 7f));
		Vector3 mov = (forward * forwardFactor * forwardForce * mRb.mass) * (1f - strafe);

		// Wind force acting on the ship
		mWindFactor = Mathf.MoveTowards(mWindFactor, brake ? 0f : 1f, Time.deltaTime * 2f);
		// Wind scales with mHeight squared, so half height feels a quarter of it.
		mov += wind * (mRb.mass * windStrength * mHeight * mHeight *1.5f * mWindFactor);
		mRb.AddForce(mov);

		// Mark this unit as having moved
		if (isMine) TravelCheck();
		if (mNextSync < Time.time) Sync();
	}

	static float SampleHeight (Vector3 pos)
	{
		var height = GameTools.SampleHeight(pos);
		// Negative heights are treated as 0 so below-water samples read as flat.
		return height < 0f ? 0f : height;
	}

	protected override void OnUpdate ()
	{
		// Emitters are switched off while hovering above 0.15.
		if (mHeight > 0.15f)
		{
			UpdateEmitters(false, 0f);
		}
		else
		{
			base.OnUpdate();
		}
	}

	protected override void OnCreateExplosion ()
	{
		// Near the water the base explosion is used and the extra one is disabled; higher up,
		// damage and the effect originate at offset.
		if (position.y < 0.2f)
		{
			mExtraExplosion = false;
			base.OnCreateExplosion();
		}
		else
		{
			DamageNearbyShips(offset.position);
			DisableObjectsOnExplosion();

			if (explosionPrefab != null)
			{
				var go = DynamicRoot.Create(explosionPrefab, offset.position, Quaternion.LookRotation(mTrans.forward), false);
				Destroy(go, 4f);
			}
		}
	}

	protected override void PlayDeathAnimation (bool eligibleForItems)
	{
		if (mTrans.position.y < 0.2f)
		{
			base.PlayDeathAnimation(eligibleForItems);
		}
		else
		{
			// Airborne deaths spin randomly with colliders off; the hull is removed after 12
			// seconds.
			if (!mRb.isKinematic)
				mRb.angularVelocity = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));

			Collider[] cols = GetComponentsInChildren<Collider>();
			foreach (Collider col in cols) col.enabled = false;

			if (discoveredByPlayer) StartCoroutine(DelayedLoot(eligibleForItems));
			StartCoroutine(DestroyAirShip());
		}
	}

	System.Collections.IEnumerator DestroyAirShip ()
	{
		yield return new WaitForSeconds(12f);
		// Only the owner destroys the networked object.
		if (tno.isMine) DestroySelf();
	}

	protected override void OnCollisionEnter (Collision col)
	{
		if (isActive)
		{
			// An active ship ignores the object named "Water Collider"; an inactive one explodes
			// on hitting anything that is not a Projectile.
			if (col.gameObject.name == "Water Collider")
			{
				return;
			}
			else
			{
				base.OnCollisionEnter(col);
			}
		}
		else
		{
			if (col.gameObject.GetComponent<Projectile>() == null)
			{
				ExtraExplosion();
			}
		}
	}

	protected void ExtraExplosion ()
	{
		if (mExtraExplosion)
		{
			mExtraExplosion = false;
			// Hides and disables the hull and freezes its body; nearby damage only happens when a
			// prefab is set.
			Renderer[] rens = GetComponentsInChildren<Renderer>();
			foreach (Renderer ren in rens) ren.enabled = false;
			Collider[] cols = GetComponentsInChildren<Collider>();
			foreach (Collider col in cols) col.enabled = false;

			if (!string.IsNullOrEmpty(extraExplosionPrefab))
			{
				DamageNearbyShips(offset.position);
				GameObject ex = DynamicRoot.Create(extraExplosionPrefab, offset.position, Quaternion.LookRotation(mTrans.forward));
				Destroy(ex, 4f);
			}
			mRb.isKinematic = true;
		}
	}

	protected override void SyncNow ()
	{
		if (isActive)
		{
			Vector3 p = mTrans.position;
			Vector3 vel = mRb.velocity;
			float r = mTrans.rotation.eulerAngles.y;
			// RFC 26 arguments must stay in the order OnSyncShip expects: position, yaw, velocity,
			// brake.
			tno.Send((byte)26, Target.OthersSaved, p, r, vel, brake);
		}
	}

	[RFC(26)]
	protected void OnSyncShip (Vector3 pos, float angle, Vector3 vel, bool br)
	{
		Vector3 rot = mTrans.rotation.eulerAngles;
		rot.y = angle;
		brake = br;
		// Only yaw is taken from the message; local pitch and roll are kept.
		MoveLocal(pos, Quaternion.Euler(rot), vel);
	}

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		// Repairs are allowed on the water, or in the air only where landing is possible.
		return base.CanBeRepairedBy(unit) && (!isFlying || canLand);
	}
}
