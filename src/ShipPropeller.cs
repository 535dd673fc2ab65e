/*
 * Drives the propeller's visuals from its parent GameAirShip. It spins the renderer root with
 * throttle and faces the emitter backward when reversing. It runs the water effect below hover
 * height 0.1 and the air effect above it, scaled by throttle. Start caches each effect's start
 * speed and turns emission off, and with no air ship both effects stay off.
 */
using UnityEngine;

public class ShipPropeller : MonoBehaviour
{
	public Transform rendererRoot;
	public Transform emitterRoot;
	public ParticleSystem waterEffect;
	public ParticleSystem airEffect;

	public Vector3 rotationsPerSecond = new Vector3(0f, 0f, 0f);

	[System.NonSerialized] GameAirShip mUnit;
	[System.NonSerialized] float mWaterSpeed;
	[System.NonSerialized] float mAirSpeed;
	
	void Start ()
	{
		mUnit = gameObject.GetComponentInParent<GameAirShip>();
		
		if (waterEffect != null)
		{
			mWaterSpeed = waterEffect.startSpeed;
			waterEffect.enableEmission = false;
		}
		
		if (airEffect != null)
		{
			mAirSpeed = airEffect.startSpeed;
			airEffect.enableEmission = false;
		}
	}
	
	void Update ()
	{
		if (mUnit)
		{
			float amount = mUnit.moveAxis.y;
			float height = mUnit.hoveringHeight;
			
			if (rendererRoot != null)
			{
				float mod = Time.deltaTime * 2f;
				Vector3 angles = rendererRoot.localEulerAngles;
				// The degrees added are rotationsPerSecond times deltaTime·720·throttle·Lerp(0.45,
				// 1, height). At full throttle on water, a z of 1 turns 324° per second, rising to
				// 720° at height 1.
				mod *= 360 * amount * Mathf.Lerp(0.45f, 1f, height);
				angles.x += rotationsPerSecond.x * mod;
				angles.y += rotationsPerSecond.y * mod;
				angles.z += rotationsPerSecond.z * mod;
				rendererRoot.localEulerAngles = angles;
			}

			if (emitterRoot != null)
			{
				emitterRoot.localEulerAngles = new Vector3(0f, (amount < 0f) ? 180f : 0f, 0f);
			}
			
			if (height < 0.1f)
			{
				if (waterEffect != null)
				{
					amount = Mathf.Abs(amount);
					waterEffect.startSpeed = Mathf.Lerp(0f, mWaterSpeed, amount);
					// Emission runs only above 5% throttle in either direction.
					waterEffect.enableEmission = amount > 0.05f;
				}
				
				if (airEffect != null)
				{
					airEffect.enableEmission = false;
				}
			}
			else
			{
				if (waterEffect != null)
				{
					waterEffect.enableEmission = false;
				}
				
				if (airEffect != null)
				{
					amount = Mathf.Abs(amount);
					airEffect.startSpeed = Mathf.Lerp(0f, mAirSpeed, amount);
					// Particle alpha also follows throttle, so low throttle gives faint particles.
					airEffect.startColor = new Color(1f, 1f, 1f, amount);
					airEffect.enableEmission = amount > 0.05f;
				}
			}
		}
		else
		{
			if (waterEffect != null)
			{
				waterEffect.enableEmission = false;
			}
			
			if (airEffect != null)
			{
				airEffect.enableEmission = false;
			}
		}
	}
}
