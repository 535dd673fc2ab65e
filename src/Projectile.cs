/*
 * Runs a rigidbody projectile until it hits something, drops below y = 0 into the water, or
 * outlives maxLifetime. Each of those paths ends in Destroy, which disarms the projectile, stops
 * its particles and removes the object 1.5 seconds later. OnEnable resets the per-flight state so
 * a re-enabled object starts fresh. IgnoreCollision suppresses collisions with the shooter's
 * colliders, and FixedUpdate restores them after about one second. On impact, ApplyDirectDamage
 * passes damage to the unit and adds sail damage for ships hit by Shredding shots.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Projectile fired by a unit. Handles splashing into water, limited lifetime,
/// damage on impact and temporarily ignoring collisions with its shooter.
/// </summary>

public class Projectile : MonoBehaviour
{
	// Projectile types
	public enum Type : byte
	{
		Regular,
		Critical,
		Corrosive,
		Shredding,
		Explosive,
		IgnoreDefense,
		NoDirectDamage,
	}

	/// <summary>
	/// Object's transform is cached for speed.
	/// </summary>

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Rigidbody mRb;
	/// <summary>
	/// Drag read from the rigidbody in Awake; OnEnable restores it because entering the water
	/// raises drag to 5.
	/// </summary>
	[System.NonSerialized] protected float mDrag = 0f;

	[System.NonSerialized] protected float mLife = 0f;
	[System.NonSerialized] protected float[] mStartingAlpha;
	[System.NonSerialized] protected FOWRenderers mFR;
	/// <summary>
	/// Time after which ignored collisions are restored, set one second ahead by OnEnable and
	/// IgnoreCollision.
	/// </summary>
	[System.NonSerialized] protected float mResetTime;
	[System.NonSerialized] protected GameUnit mDirectHit;

	public ParticleSystem[] particles;
	public Renderer mainRenderer;
	public float maxLifetime = 4f;

	[Range(0f, 1f)]
	public float armorEffect = 1f;
	[Range(0f, 1f)]
	public float piercingEffect = 1f;
	
	public Rigidbody cachedRB { get { return mRb; } }

	/// <summary>
	/// Custom variables.
	/// </summary>

	[System.NonSerialized] public Type type = Type.Regular;
	[System.NonSerialized] public GameUnit source;
	[System.NonSerialized] public int factionID = 0;
	[System.NonSerialized] public float damage = 0f;
	[System.NonSerialized] public int hitCount = 0;
	/// <summary>
	/// True while in flight; Destroy clears it, so the lifetime, water and collision paths tear the
	/// projectile down only once.
	/// </summary>
	[System.NonSerialized] protected bool mArmed = true;

	[System.NonSerialized] protected bool mHasParticles = true;
	[System.NonSerialized] protected bool mSplash = true;

	[HideInInspector]
	public Collider[] disabledCollisionColliders;
	[HideInInspector]
	public Collider myCollider;

	protected bool isVisible
	{
		get
		{
			// Visible only when the fog-of-war renderer and the main renderer are each either
			// absent or visible.
			return (mFR == null || mFR.isVisible) && (mainRenderer == null || mainRenderer.isVisible);
		}
	}

	/// <summary>
	/// Cache the transform.
	/// </summary>

	protected virtual void Awake ()
	{
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
		mFR = GetComponent<FOWRenderers>();

		if (particles != null && particles.Length > 0)
		{
			mStartingAlpha = new float[particles.Length];
			
			for (int c = 0, b = particles.Length; c < b; ++c)
			{
				ParticleSystem p = particles[c];
				mStartingAlpha[c] = p.startColor.a;
			}
		}
		// Awake dereferences the rigidbody, so the object must carry one.
		mDrag = mRb.drag;
	}

	/// <summary>
	/// Activate all particles.
	/// </summary>

	protected void OnEnable ()
	{
		hitCount = 0;
		mLife = 0f;
		mHasParticles = true;
		mSplash = true;
		mArmed = true;
		mRb.drag = mDrag;
		mResetTime = Time.time + 1f;
		if (mainRenderer != null) mainRenderer.enabled = true;
		
		for (int i = 0; i < particles.Length; ++i)
		{
			particles[i].enableEmission = true;
		}
	}

	/// <summary>
	/// Ignore collisions between the projectile and the colliders in the specified list.
	/// </summary>

	public void IgnoreCollision (Collider myCollider, Collider[] otherColliders)
	{
		// Restores any earlier ignored pairs first; otherwise they would stay ignored when the
		// list is replaced.
		if (disabledCollisionColliders != null)
		{
			DisableCollision();
		}

		mResetTime = Time.time + 1f;
		this.myCollider = myCollider;
		disabledCollisionColliders = otherColliders;

		if (myCollider)
		{
			foreach (Collider col in otherColliders)
			{
				if (col) Physics.IgnoreCollision(col, myCollider);
			}
		}
	}

	/// <summary>
	/// Re-enable projectile's ability to collide next time it hits something.
	/// </summary>

	public void DisableCollision ()
	{
		// With a kinematic rigidbody the list is kept, and because FixedUpdate zeroes mResetTime,
		// restoration is retried every physics step until it succeeds.
		if (this && mRb && !mRb.isKinematic && disabledCollisionColliders != null)
		{ 
			if (myCollider && myCollider.enabled && myCollider.gameObject.activeInHierarchy)
			{
				foreach (Collider col in disabledCollisionColliders)
				{
					if (col && col.enabled && col.gameObject.activeInHierarchy)
					{
						var opr = col.GetComponentInParent<Rigidbody>();
						// Collision is re-enabled only for colliders under a dynamic rigidbody.
						if (opr && !opr.isKinematic) Physics.IgnoreCollision(col, myCollider, false);
					}
				}
			}
			disabledCollisionColliders = null;
			myCollider = null;
		}
	}

	protected void FixedUpdate ()
	{
		if (disabledCollisionColliders != null && mResetTime < Time.time)
		{
			mResetTime = 0f;
			DisableCollision();
		}

		Vector3 pos = mTrans.position;
		// The water surface is treated as y = 0.
		bool splash = pos.y < 0f;

		if (splash)
		{
			if (mSplash)
			{
				mSplash = false;
				// Drag 5 slows the sinking shot; mSplash limits this and the splash effect to the
				// first step below water.
				mRb.drag = 5f;

				if (isVisible)
				{
					if (mainRenderer != null) mainRenderer.enabled = false;

					// The splash is shown only above quality 0.5, placed on the surface and
					// removed after 2 seconds.
					if (GraphicsQuality.level > 0.5f)
					{
						pos.y = 0f;
						GameObject go = DynamicRoot.Create(GamePrefabs.instance.cannonballSplash, pos, Quaternion.identity);
						DynamicRoot.Destroy(go, 2f);
					}
				}
			}

			if (mArmed) Destroy();
		}
	}

	/// <summary>
	/// Count the projectile's lifetime and destroy it once it runs out.
	/// </summary>

	protected void LateUpdate ()
	{
		if (mArmed)
		{
			mLife += Time.deltaTime;
			if (mLife > maxLifetime) Destroy();
		}
	}

	/// <summary>
	/// Collision triggers the impact.
	/// </summary>

	protected virtual void OnCollisionEnter (Collision col)
	{
		// Returns without counting the hit or destroying the projectile when it is disarmed, has
		// no source, or the client is joining a channel.
		if (!mArmed || source == null || TNManager.isJoiningChannel) return;
		++hitCount;
		Rigidbody rb = col.rigidbody;

		if (rb != null)
		{
			GameUnit unit = rb.GetComponent<GameUnit>();
			mDirectHit = unit;

			if (unit != null && damage != 0f)
			{
				// Create a hit effect
				if (unit.hitEffectSystem != null)
				{
					Transform st = unit.hitEffectSystem.transform;
					st.position = mRb.position;
					Vector3 dir = -mRb.velocity;
					// The effect faces back along the incoming velocity; a near-zero velocity
					// falls back to identity because LookRotation needs a non-zero direction.
					st.rotation = (dir.sqrMagnitude > 0.001f) ? Quaternion.LookRotation(dir) : Quaternion.identity;
					if (GraphicsQuality.level > 0.25f) unit.hitEffectSystem.Emit(5);
				}

				if (unit.isActive && unit.canBeAttacked)
				{
					// Damage applies when the unit is the shooter itself or the reaction to it is
					// Hostile.
					if (unit == source || (source != null ? GameConfig.GetReaction(source, unit) : GameConfig.GetReaction(factionID, unit.factionID)) == GameConfig.Reaction.Hostile)
					{
						float dmg = damage;

						if (type != Type.NoDirectDamage)
						{
							ApplyDirectDamage(unit, dmg, 0f);
						}
						
						// isActive is checked again because the direct damage may have deactivated
						// the unit. Example: talent 20 and damage stat 50 give 20 × 0.01 × 50 = 10
						// armor reduction, refreshed for 3 seconds.
						if (unit.isActive && source != null && source.player != null && source.player.Get<int>("spec") == 1)
						{
							float corrode = source.GetTalentStrength("Off0");
							if (corrode != 0f)
							{
								corrode *= 0.01f * source.GetStat(GameTools.statDamage);
								DebuffArmor armor = unit.GetBuff<DebuffArmor>(true);
								armor.Refresh(corrode, 3f);
							}
						}
					}
				}
			}
		}
		// Every armed collision ends here, whether or not a unit was hit.
		Destroy();
	}

	/// <summary>
	/// Get the secondary damage applied when the projectile hits a ship's sails.
	/// </summary>

	protected virtual float GetSailDamage (float damage)
	{
		if (type == Type.Shredding) return damage;
		return 0f;
	}

	/// <summary>
	/// Apply direct damage only to the specified target.
	/// </summary>

	protected void ApplyDirectDamage (GameUnit target, float primary, float secondary = 0f)
	{
		// Example: a Shredding shot doing 40 to a ship also deals 40 sail damage; other types add
		// 0.
		if (secondary == 0f && target is GameShip) secondary = GetSailDamage(primary);

		if (target != null) target.ApplyDirectDamage(source, primary, secondary, type);
	}

	/// <summary>
	/// Stop the particles and destroy the game object.
	/// </summary>

	public virtual void Destroy ()
	{
		if (mArmed)
		{
			mArmed = false;
			damage = 0f;

			if (mHasParticles)
			{
				mHasParticles = false;
				for (int i = 0; i < particles.Length; ++i) particles[i].enableEmission = false;
			}

			// Below quality 0.49 the renderer is hidden at once; otherwise it stays visible during
			// the delay.
			if (mainRenderer != null && GraphicsQuality.level < 0.49f) mainRenderer.enabled = false;
			// The delay lets particles already emitted play out before the object is removed.
			StartCoroutine(DelayedDestroy(1.5f));
		}
	}

	System.Collections.IEnumerator DelayedDestroy (float timer)
	{
		yield return new WaitForSeconds(timer);
		DynamicRoot.Destroy(gameObject);
	}
}
