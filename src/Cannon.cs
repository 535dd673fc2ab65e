using UnityEngine;

/// <summary>
/// One gun of a ship's battery. It reloads, takes a moment to aim, then fires a ballistic shot
/// within 'maxYaw' degrees of the way its transform faces. Also holds the ballistics helpers.
/// </summary>

public class Cannon
{
	/// <summary>
	/// Unit the cannon belongs to.
	/// </summary>

	public GameUnit unit;

	/// <summary>
	/// Gun's transform: its position is the muzzle and its forward is the firing direction.
	/// </summary>

	public Transform trans;

	/// <summary>
	/// How far to either side of its forward direction the gun can turn, in degrees.
	/// </summary>

	public float maxYaw = 30f;

	float mReloaded = 0f;
	float mAimed = 0f;

	/// <summary>
	/// Whether the gun is loaded and not yet aiming.
	/// </summary>

	public bool canAim { get { return mAimed == 0f && Time.time >= mReloaded; } }

	/// <summary>
	/// Whether the gun is loaded and aimed.
	/// </summary>

	public bool canFire { get { return mAimed != 0f && Time.time >= mAimed && Time.time >= mReloaded; } }

	/// <summary>
	/// Start aiming: the gun can fire once the delay has passed.
	/// </summary>

	public void Aim (float delay) { mAimed = Time.time + Mathf.Max(0.001f, delay); }

	/// <summary>
	/// Stop aiming.
	/// </summary>

	public void Reset () { mAimed = 0f; }

	/// <summary>
	/// Whether the position lies within the gun's firing arc.
	/// </summary>

	public bool CanFireAt (Vector3 pos)
	{
		if (trans == null) return false;
		Vector3 origin = trans.position;
		Vector3 dir = pos - origin;
		dir.y = 0f;
		if (dir.sqrMagnitude < 0.25f) return false;

		Vector3 fwd = trans.rotation * Vector3.forward;
		fwd.y = 0f;
		if (fwd.sqrMagnitude < 0.0001f) return false;
		return Vector3.Angle(fwd, dir) <= maxYaw;
	}

	/// <summary>
	/// Fire at the position with the given muzzle speed, scattered by up to 'deviation' degrees.
	/// Returns the velocity of the shot. When 'resetCooldown' is set the gun reloads for 'recharge' seconds.
	/// </summary>

	public Vector3 Fire (Vector3 pos, float velocity, float deviation, float recharge, bool resetCooldown)
	{
		Vector3 origin = trans.position;
		Vector3 flat = pos - origin;
		flat.y = 0f;
		float dist = flat.magnitude;
		Vector3 dir = (dist > 0.001f) ? flat / dist : trans.rotation * Vector3.forward;
		dir.y = 0f;
		dir.Normalize();

		// Lowest arc that reaches the target, or the longest shot if it is out of reach
		float elevation = CalculateElevation(velocity, dist, pos.y - origin.y);

		// Scatter the shot
		if (deviation > 0f)
		{
			dir = Quaternion.Euler(0f, Random.Range(-deviation, deviation) * 0.5f, 0f) * dir;
			elevation += Random.Range(-deviation, deviation) * 0.1f;
		}

		float rad = elevation * Mathf.Deg2Rad;
		Vector3 vel = dir * (Mathf.Cos(rad) * velocity) + Vector3.up * (Mathf.Sin(rad) * velocity);

		if (resetCooldown)
		{
			mReloaded = Time.time + recharge;
			mAimed = 0f;
		}
		return vel;
	}

	/// <summary>
	/// Elevation angle (degrees) of the lower arc hitting a point 'dist' away and 'height' higher,
	/// or 45 degrees if the speed can't reach it.
	/// </summary>

	static float CalculateElevation (float velocity, float dist, float height)
	{
		float g = -Physics.gravity.y;
		if (dist < 0.001f || g <= 0f) return 0f;

		float v2 = velocity * velocity;
		float disc = v2 * v2 - g * (g * dist * dist + 2f * height * v2);
		if (disc < 0f) return 45f;
		return Mathf.Atan((v2 - Mathf.Sqrt(disc)) / (g * dist)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// How far a shot fired at 'velocity' and 'angle' degrees travels before it comes down
	/// 'heightDifference' below (negative) or above (positive) where it started.
	/// </summary>

	static public float CalculateMaxRange (float velocity, float angle, float heightDifference)
	{
		float g = -Physics.gravity.y;
		if (g <= 0f) return 0f;
		float rad = angle * Mathf.Deg2Rad;
		float vx = velocity * Mathf.Cos(rad);
		float vy = velocity * Mathf.Sin(rad);
		float disc = vy * vy - 2f * g * heightDifference;
		if (disc < 0f) return 0f;
		return vx * (vy + Mathf.Sqrt(disc)) / g;
	}

	/// <summary>
	/// Velocity that lobs a shot from 'from' to 'to', peaking 'height' above the higher of the two.
	/// </summary>

	static public Vector3 CalculateMortarVelocity (Vector3 from, Vector3 to, float height)
	{
		float g = -Physics.gravity.y;
		if (g <= 0f) return Vector3.zero;

		float peak = Mathf.Max(from.y, to.y) + Mathf.Max(0.01f, height);
		float up = Mathf.Sqrt(2f * g * (peak - from.y));
		float time = up / g + Mathf.Sqrt(2f * (peak - to.y) / g);

		Vector3 flat = to - from;
		flat.y = 0f;
		return flat / time + Vector3.up * up;
	}
}
