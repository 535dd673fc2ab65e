// Stand-in for UnityEngine's particle systems and cloth (engine absent): settings kept; particles live, move and die with game time when asked for; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Particle emitter. Particles are aged lazily: each read moves them on by the game time since the last one.
	/// </summary>

	public sealed class ParticleSystem : Component
	{
		/// <summary>
		/// One particle.
		/// </summary>

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float angularVelocity { get; set; }
			public Color32 color { get; set; }
			public float randomValue { get; set; }
		}

		public bool enableEmission = true;
		public float emissionRate = 10f;
		public Color startColor = Color.white;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public float startLifetime = 5f;
		public float startRotation = 0f;
		public float gravityModifier = 0f;
		public float playbackSpeed = 1f;
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public int maxParticles = 1000;

		static System.Random mRandom = new System.Random(0);

		[NonSerialized] List<Particle> mParticles = new List<Particle>();
		[NonSerialized] bool mPlaying = false;
		[NonSerialized] bool mPaused = false;
		[NonSerialized] float mLast = -1f;
		[NonSerialized] float mPlayTime = 0f;
		[NonSerialized] float mCarry = 0f;

		public bool isPlaying { get { Advance(); return mPlaying && !mPaused; } }
		public int particleCount { get { Advance(); return mParticles.Count; } }

		/// <summary>
		/// Plays on its own when the object wakes, if asked to.
		/// </summary>

		void OnEnable () { if (playOnAwake && !mPlaying) Play(false); }

		/// <summary>
		/// Move the particles on by the game time since the last look; emit while playing; drop the dead.
		/// </summary>

		void Advance ()
		{
			float now = Time.time;
			if (mLast < 0f) mLast = now;
			float dt = (now - mLast) * playbackSpeed;
			mLast = now;
			if (dt <= 0f || mPaused) return;

			Vector3 g = Physics.gravity * gravityModifier;

			for (int i = mParticles.Count - 1; i >= 0; --i)
			{
				Particle p = mParticles[i];
				p.lifetime -= dt;

				if (p.lifetime <= 0f)
				{
					mParticles.RemoveAt(i);
					continue;
				}
				p.velocity += g * dt;
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				mParticles[i] = p;
			}

			if (!mPlaying) return;
			mPlayTime += dt;

			if (!loop && mPlayTime >= duration)
			{
				mPlaying = false;
				return;
			}

			if (enableEmission && emissionRate > 0f)
			{
				mCarry += emissionRate * dt;
				int n = (int)mCarry;
				mCarry -= n;
				if (n > 0) Spawn(n);
			}
		}

		void Spawn (int count)
		{
			Transform t = transform;
			Vector3 pos = t.position;
			Vector3 vel = t.forward * startSpeed;

			for (int i = 0; i < count && mParticles.Count < maxParticles; ++i)
			{
				Particle p = new Particle();
				p.position = pos;
				p.velocity = vel;
				p.lifetime = startLifetime;
				p.startLifetime = startLifetime;
				p.size = startSize;
				p.rotation = startRotation;
				p.color = startColor;
				p.randomValue = (float)mRandom.NextDouble();
				mParticles.Add(p);
			}
		}

		public void Play () { Play(true); }

		public void Play (bool withChildren)
		{
			Advance();
			if (!mPlaying) mPlayTime = 0f;
			mPlaying = true;
			mPaused = false;
			if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) if (ps != this) ps.Play(false);
		}

		public void Stop () { Stop(true); }

		public void Stop (bool withChildren)
		{
			Advance();
			mPlaying = false;
			mPaused = false;
			if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) if (ps != this) ps.Stop(false);
		}

		public void Pause () { Advance(); mPaused = true; }

		public void Clear () { Clear(true); }

		public void Clear (bool withChildren)
		{
			mParticles.Clear();
			if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) if (ps != this) ps.Clear(false);
		}

		/// <summary>
		/// Emit particles at once with the start settings.
		/// </summary>

		public void Emit (int count)
		{
			Advance();
			Spawn(count);
		}

		/// <summary>
		/// Copy the live particles into the array; returns how many were copied.
		/// </summary>

		public int GetParticles (Particle[] particles)
		{
			Advance();
			int n = Math.Min(particles.Length, mParticles.Count);
			for (int i = 0; i < n; ++i) particles[i] = mParticles[i];
			return n;
		}

		/// <summary>
		/// Replace the live particles with the first size of the array.
		/// </summary>

		public void SetParticles (Particle[] particles, int size)
		{
			mParticles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < maxParticles; ++i) mParticles.Add(particles[i]);
		}
	}

	/// <summary>
	/// Legacy particle animator (settings only).
	/// </summary>

	public sealed class ParticleAnimator : Component
	{
	}

	/// <summary>
	/// How far one vertex of a skinned cloth may leave its skinned place.
	/// </summary>

	public struct ClothSkinningCoefficient
	{
		public float maxDistance;
	}

	/// <summary>
	/// Base of the cloth components (settings only; the cloth hangs as modelled).
	/// </summary>

	public class Cloth : Component
	{
		[SerializeField] bool mEnabled = true;

		public float bendingStiffness = 1f;
		public float stretchingStiffness = 1f;
		public float damping = 0f;
		public float thickness = 0.2f;
		public bool useGravity = true;
		public bool selfCollision = false;
		public Vector3 externalAcceleration = Vector3.zero;
		public Vector3 randomAcceleration = Vector3.zero;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		/// <summary>
		/// Cloth vertices in world space: the skinned mesh's vertices where the model puts them.
		/// </summary>

		public Vector3[] vertices
		{
			get
			{
				SkinnedMeshRenderer smr = GetComponent<SkinnedMeshRenderer>();
				if (smr == null || smr.sharedMesh == null) return new Vector3[0];
				Vector3[] v = smr.sharedMesh.vertices;
				Transform t = transform;
				for (int i = 0; i < v.Length; ++i) v[i] = t.TransformPoint(v[i]);
				return v;
			}
		}
	}

	/// <summary>
	/// Cloth that follows a skinned mesh within per-vertex limits.
	/// </summary>

	public sealed class SkinnedCloth : Cloth
	{
		public ClothSkinningCoefficient[] coefficients = new ClothSkinningCoefficient[0];
		public float worldVelocityScale = 0.5f;
		public float worldAccelerationScale = 1f;
	}
}
