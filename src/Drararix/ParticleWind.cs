/*
 * Pushes each live particle of the attached ParticleSystem along the wind sampled at this object's
 * position, blending toward the parent ship's per-frame movement for young particles. UpdateSystem
 * runs from Update or from FixedUpdate, chosen by physicsUpdate. The particle buffer comes from a
 * static pool of arrays shared by every instance and goes back to that pool in OnDisable.
 */
using UnityEngine;
using TNet;

namespace Drararix
{
/// <summary>
/// Helper function that applies wind to the particle system attached to the same game object.
/// </summary>

public class ParticleWind : MonoBehaviour
{
	public bool atmosphericWind;
	public bool physicsUpdate;
	[Range(0f, 1f)] public float forceMultiplier = 1f;

	Transform mTrans;
	ParticleAnimator mAnim;
	ParticleSystem mSys;
	ParticleSystem.Particle[] mParticles;

	GameShip mShip;

	void Awake ()
	{
		mTrans = transform;
		mAnim = GetComponent<ParticleAnimator>();
		mSys = GetComponent<ParticleSystem>();
		
	}

	void Start ()
	{
		mAnim = GetComponent<ParticleAnimator>();
		mSys = GetComponent<ParticleSystem>();
		
		// Null when no GameShip is found on this object or a parent, which leaves the ship term at
		// zero.
		mShip = gameObject.GetComponentInParent<GameShip>();
	}

	void Update () { if (!physicsUpdate) UpdateSystem(); }
	void FixedUpdate () { if (physicsUpdate) UpdateSystem(); }

	static List<ParticleSystem.Particle[]> mUnused = new List<ParticleSystem.Particle[]>();

	/// <summary>
	/// Create an array of the correct size.
	/// </summary>

	static ParticleSystem.Particle[] Create (int size)
	{
		// Hands out a pooled array only when its length matches exactly, removing it from the
		// pool; null entries are pruned; otherwise a new array is allocated.
		for (int i = 0; i < mUnused.size; ++i)
		{
			ParticleSystem.Particle[] arr = mUnused[i];

			if (arr == null)
			{
				mUnused.RemoveAt(i);
			}
			else if (arr.Length == size)
			{
				mUnused.RemoveAt(i);
				return arr;
			}
		}
		return new ParticleSystem.Particle[size];
	}

	void OnDisable ()
	{
		if (mParticles != null)
        {
			mUnused.Add(mParticles);
            mParticles = null;
        }
	}

	void UpdateSystem ()
	{
		// Nothing is moved while a ParticleAnimator is present on the object.
		if (mAnim != null) return;

		if (mSys != null)
		{
			Vector3 dir;
			float strength;

			GameWind.GetAt(mTrans.position, out dir, out strength, atmosphericWind);

			if(mParticles == null)
			{
				mParticles = Create(mSys.maxParticles);
			}

			// A displacement for this frame, not a velocity, so it can be added straight to
			// positions.
			var shipVelocity = (mShip != null) ? (mShip.movementVelocity * Time.deltaTime) : Vector3.zero;
			var windImpulse = dir * (strength * 5f * Time.deltaTime * forceMultiplier);

			var particleCount = mSys.GetParticles(mParticles);

			for (int m = 0; m < particleCount; m++)
			{
				//Quadratic interpolation between smoke and ship:
				var life = mParticles[m].lifetime / mParticles[m].startLifetime;
				// life runs from 1 at birth to 0 at death. For example, 1 second left of 2 gives
				// life 0.5 and weight 0.25, so the step is 75% wind and 25% ship.
				var force = Vector3.Lerp(windImpulse, shipVelocity, life * life);

				mParticles[m].position += force;
			}

			// Only the first particleCount entries are written back.
			mSys.SetParticles(mParticles, particleCount);
		}
	}
}
}
