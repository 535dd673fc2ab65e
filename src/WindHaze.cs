using UnityEngine;

/// <summary>
/// Simple class that drags wind haze through the area.
/// It's not always correct due to how the wind is applied, but it's visually good enough.
/// </summary>

[RequireComponent(typeof(ParticleSystem))]
[AddComponentMenu("Drararix/Wind Haze")]
public class WindHaze : MonoBehaviour
{
	const float maxSpeed = 4f;

	new Transform mTrans;
	ParticleSystem mSys;
	float mHeight;
	ParticleSystem.Particle[] mParts;

	void Awake ()
	{
		mTrans = transform;
		mSys = particleSystem;
		mHeight = transform.localPosition.y;
	}

	void Update ()
	{
		if (mSys.particleCount == 0) return;

		// The buffer is sized once from maxParticles.
		if (mParts == null) mParts = new ParticleSystem.Particle[mSys.maxParticles];
		int count = mSys.GetParticles(mParts);

		Vector3 wind;
		float ws;
		GameWind.GetAt(mTrans.position, out wind, out ws, true);
		ws *= maxSpeed;
		// Wind strength is scaled to at most 4 units per second, then to this frame's
		// displacement.
		wind *= (ws * Time.deltaTime);

		for (int i = 0; i < count; ++i) mParts[i].position += wind;

		mSys.SetParticles(mParts, count);
		// The emitter moves upwind by half of the distance a particle drifts over its lifetime, so
		// the haze stays centred on the area.
		mTrans.localPosition = new Vector3(0f, mHeight, -ws * mSys.startLifetime * 0.5f);
	}
}
