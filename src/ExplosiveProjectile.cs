using UnityEngine;
using Drararix;

/// <summary>
/// Barrel or shell that explodes where it lands: it damages enemies within 'explosionRadius' and
/// can leave an area effect behind (fog, fire, poison) for 'effectDuration' seconds, which
/// follows the unit it hit directly when 'effectClings' is set. Only the shooter's side deals the
/// damage and creates the effect; every side shows the explosion.
/// </summary>

public class ExplosiveProjectile : Projectile
{
	/// <summary>
	/// Prefab of the area effect left behind (an Effect), if any.
	/// </summary>

	public string effectPrefab;

	/// <summary>
	/// Prefab of the explosion shown on impact, if any.
	/// </summary>

	public string explosionPrefab;

	/// <summary>
	/// Radius within which enemies take the damage. Zero deals no splash damage.
	/// </summary>

	public float explosionRadius = 0f;

	/// <summary>
	/// How long the area effect lasts, in seconds.
	/// </summary>

	[System.NonSerialized] public float effectDuration = 10f;

	/// <summary>
	/// Whether the area effect follows the unit that was hit directly.
	/// </summary>

	[System.NonSerialized] public bool effectClings = false;

	/// <summary>
	/// Any impact sets the barrel off.
	/// </summary>

	protected override void OnCollisionEnter (Collision col)
	{
		if (!mArmed || source == null || TNManager.isJoiningChannel) return;
		++hitCount;
		Rigidbody rb = col.rigidbody;
		mDirectHit = (rb != null) ? rb.GetComponent<GameUnit>() : null;
		Destroy();
	}

	/// <summary>
	/// Explode before the projectile goes away (on impact, in the water or at the end of its life).
	/// </summary>

	public override void Destroy ()
	{
		if (mArmed) Explode();
		base.Destroy();
	}

	void Explode ()
	{
		Vector3 pos = mTrans.position;
		if (pos.y < 0f) pos.y = 0f;

		if (!string.IsNullOrEmpty(explosionPrefab))
		{
			GameObject go = DynamicRoot.Create(explosionPrefab, pos, Quaternion.identity);
			if (go != null) DynamicRoot.Destroy(go, 4f);
		}

		if (!source || !source.isMine) return;

		if (explosionRadius > 0f && damage > 0f && type != Type.NoDirectDamage)
		{
			Collider[] cols = Physics.OverlapSphere(pos, explosionRadius);
			TNet.List<GameUnit> hit = new TNet.List<GameUnit>();

			foreach (Collider c in cols)
			{
				Rigidbody rb = c.attachedRigidbody;
				GameUnit unit = (rb != null) ? rb.GetComponent<GameUnit>() : c.GetComponentInParent<GameUnit>();
				if (unit == null || unit == source || hit.Contains(unit)) continue;
				hit.Add(unit);

				if (!unit.isActive || !unit.canBeAttacked) continue;
				if (GameConfig.GetReaction(source, unit) != GameConfig.Reaction.Hostile) continue;

				// Full damage at the center, a quarter of it at the edge
				float dist = GameTools.GetFlatDistance(pos, unit.position);
				float falloff = Mathf.Lerp(1f, 0.25f, Mathf.Clamp01(dist / explosionRadius));
				ApplyDirectDamage(unit, damage * falloff);
			}
		}

		if (!string.IsNullOrEmpty(effectPrefab))
		{
			GameUnit cling = (effectClings && mDirectHit != null && mDirectHit.isActive) ? mDirectHit : null;
			Effect.Create(effectPrefab, pos, source, damage, effectDuration, cling);
		}
	}
}
