using UnityEngine;

/// <summary>
/// Monitor enemies within range and slow them down if they get too close.
/// </summary>

public class Archers : MonoBehaviour
{
	public ParticleSystem particle;
	public Transform tilt;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] GameUnit mTarget;
	public float maxRange = 8f;
	public float minVelocity = 5f;
	public float maxVelocity = 7f;
	public float minTilt = -20f;
	public float maxTilt = -35f;

	void Start ()
	{
		mTrans = transform;
		mUnit = GetComponentInParent<GameUnit>();
		particle.enableEmission = false;
		// Runs once per second; the buff only lands while Update has picked a target.
		InvokeRepeating("PeriodicSlow", 0.1f, 1f);
	}

	void OnDeath () { particle.enableEmission = false; }

	void Update ()
	{
		// The target is cleared every frame so PeriodicSlow only ever slows a unit that was chosen
		// this frame.
		mTarget = null;

		if (mUnit.isActive && mUnit.enemiesNearby && mUnit.isInCombat)
		{
			// Go through all enemies within range and find a hostile one
			TNet.List<GameUnit> list = mUnit.weaponsRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				GameUnit unit = list[i];

				// Skip units that are inactive or can't be attacked
				if (!unit.isActive || !unit.canBeAttacked) continue;

				// Only airships can target airships
				if (unit is GameAirShip && !(mUnit is GameAirShip)) continue;

				// If the unit is still hostile
				if (GameConfig.GetReaction(mUnit, unit) == 0)
				{
					Vector3 dir = unit.position - mUnit.position;
					dir.y = 0f;
					float dist = dir.magnitude;

					if (dist <= maxRange)
					{
						mTrans.LookAt(unit.position);

						// Farther enemies need a higher velocity
						float delta = Mathf.Clamp01((dist - 2f) / maxRange);
						tilt.localEulerAngles = new Vector3(Mathf.Lerp(minTilt, maxTilt, delta), 0f, 0f);
						particle.startSpeed = Mathf.Lerp(minVelocity, maxVelocity, delta);
						particle.enableEmission = true;
						mTarget = unit;
						// The first hostile unit in range wins, in list order, not the closest
						// one.
						return;
					}
				}
			}
		}
		particle.enableEmission = false;
	}

	/// <summary>
	/// Periodically slow such enemies down.
	/// </summary>

	void PeriodicSlow ()
	{
		if (mTarget != null && mTarget.CanApplyDamageFrom(mUnit))
		{
			mTarget.AddBuff("BuffChainShot", 1f, 6f);
		}
	}
}
