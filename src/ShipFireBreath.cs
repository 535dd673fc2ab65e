/*
 * Activate runs the effect locally and sends it to the other clients. The first call while idle
 * (mExpiration 0) starts a repeating damage tick, turns on the particles and fades the sound in.
 * Later calls only update strength and expiration. Each tick puts a BuffInferno on every other
 * unit in range, and once expired it stops itself, fades the sound and turns off emission.
 */
using UnityEngine;
using TNet;

public class ShipFireBreath : TNBehaviour
{
	public ParticleSystem particle;
	public Transform fireCenter;
	public AudioSource burningSound;

	public float fireRadius = 1f;
	public LayerMask mask = 1;

	[System.NonSerialized] float mStrength;
	[System.NonSerialized] float mExpiration;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] ParticleSystem[] mParticles;
	
	void Start()
	{
		mUnit = GetComponentInParent<GameUnit>();
		mParticles = particle.GetComponentsInChildren<ParticleSystem>();

		foreach (ParticleSystem ls in mParticles)
		{
			ls.enableEmission = false;
		}
	}
	
	public void Activate (float strength, float duration)
	{
		OnFireBreath(strength, duration);
		tno.Send("OnFireBreath", Target.Others, strength, duration);
	}

	[RFC]
	void OnFireBreath (float strength, float duration)
	{
		if (mExpiration == 0f)
		{
			// The first tick runs almost at once, then every 0.5 seconds.
			InvokeRepeating("ApplyFireDamage", 0.001f, 0.5f);

			foreach (ParticleSystem ls in mParticles)
			{
				ls.enableEmission = true;
				ls.Play();
			}

			burningSound.volume = 0f;

			float v = NGUITools.soundVolume;

			if (v > 0f)
			{
				TweenVolume.Begin(burningSound.gameObject, 0.25f, v);
			}
		}

		mStrength = strength;
		// Each call extends the burn. At Time.time 10 with duration 3, ticks continue until the
		// first one after 13.
		mExpiration = Time.time + duration;
	}

	void ApplyFireDamage ()
	{
		Collider[] cols = Physics.OverlapSphere(fireCenter.position, fireRadius, mask);
		List<GameUnit> list = new List<GameUnit>();

		foreach (Collider col in cols)
		{
			GameUnit unit = col.GetComponentInParent<GameUnit>();
			if (unit == null || unit == mUnit) continue;
			// A unit with several colliders in range is buffed only once per tick.
			if (list.Contains(unit)) continue;

			list.Add(unit);

			BuffInferno buff = NGUITools.AddMissingComponent<BuffInferno>(unit.gameObject);
			buff.source = mUnit;
			buff.Refresh(mStrength, 2f);
		}

		if (mExpiration < Time.time)
		{
			mExpiration = 0f;
			CancelInvoke("ApplyFireDamage");
			TweenVolume.Begin(burningSound.gameObject, 0.25f, 0f);

			foreach (ParticleSystem ls in mParticles)
			{
				ls.enableEmission = false;
			}
		}
	}
}
