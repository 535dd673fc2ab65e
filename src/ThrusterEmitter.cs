using UnityEngine;

/// <summary>
/// Adjusts the emission of particle systems to produce thrusters on the rear of each ship.
/// </summary>

public class ThrusterEmitter : MonoBehaviour
{
	/// <summary>
	/// Emission level (0-1).
	/// </summary>

	[Range(0f, 1f)]
	public float emission = 0f;

	/// <summary>
	/// Primary particle system, backed by a light source.
	/// </summary>

	public ParticleSystem primarySystem;

	/// <summary>
	/// Secondary particle system, always turned on if 'emission' is not 0.
	/// </summary>

	public ParticleSystem secondarySystem;

	/// <summary>
	/// Volumetric particle system -- light glow around where the ship is.
	/// </summary>

	public ParticleSystem glowSystem;

	/// <summary>
	/// Overall engine color when this ship is at full emission.
	/// </summary>

	public Color primaryColor = new Color(1f, 0.35f, 0f);

	/// <summary>
	/// Color used by the secondary particle system.
	/// </summary>

	public Color secondaryColor = new Color(1f, 0.35f, 0f);

	/// <summary>
	/// Light source associated with the primary particle system, if any.
	/// </summary>

	public Light lightSource;

	[System.NonSerialized] bool mActive = false;
	[System.NonSerialized] float mStartingIntensity = 1f;

	static void ScaleSystem (ParticleSystem sys, float size)
	{
		// Multiplies the inspector values, so this must run only once per instance.
		sys.startSize  *= size;
		sys.startSpeed *= size;
	}

	void Awake ()
	{
		if (primarySystem != null) primarySystem.enableEmission = false;
		if (secondarySystem != null) secondarySystem.enableEmission = false;
		if (glowSystem != null) glowSystem.enableEmission = false;

		if (lightSource != null)
		{
			lightSource.enabled = false;
			// The light's original intensity is the level reached at full emission.
			mStartingIntensity = lightSource.intensity;
		}
	}

	void Start ()
	{
		Vector3 scale = transform.lossyScale;

		// Scaling is skipped when the object has no scale, judged by the x axis only.
		if (Mathf.Abs(scale.x - 1f) > 0.001f)
		{
			if (primarySystem   != null) ScaleSystem(primarySystem,   scale.x);
			if (secondarySystem != null) ScaleSystem(secondarySystem, scale.x);
			if (glowSystem      != null) ScaleSystem(glowSystem,      scale.x);
		}
	}

	void Update ()
	{
		if (emission == 0)
		{
			// mActive makes emission switch only on changes instead of every frame.
			if (mActive)
			{
				if (primarySystem != null) primarySystem.enableEmission = false;
				if (secondarySystem != null) secondarySystem.enableEmission = false;
				if (glowSystem != null) glowSystem.enableEmission = false;
				mActive = false;
			}
		}
		else
		{
			Color a = Color.Lerp(primaryColor, Color.white, 0.2f);
			Color b = secondaryColor;
			Color c = Color.Lerp(primaryColor, secondaryColor, 0.35f);

			// Emission is carried in the alpha of all three start colours.
			a.a = emission;
			b.a = emission;
			c.a = emission;

			if (primarySystem != null) primarySystem.startColor = a;
			if (secondarySystem != null) secondarySystem.startColor = b;
			if (glowSystem != null) glowSystem.startColor = c;

			if (lightSource != null)
			{
				Color aa = Color.Lerp(Color.Lerp(primaryColor, secondaryColor, 0.5f), Color.white, 0.35f);
				lightSource.color = aa;
			}

			if (!mActive)
			{
				if (primarySystem != null) primarySystem.enableEmission = true;
				if (secondarySystem != null) secondarySystem.enableEmission = true;
				if (glowSystem != null) glowSystem.enableEmission = true;
				mActive = true;
			}
			mActive = true;
		}

		if (lightSource != null)
		{
			// Light fades toward emission times the starting intensity at 12 units per second, and
			// is disabled once it is nearly dark.
			lightSource.intensity = Mathf.MoveTowards(lightSource.intensity, emission * mStartingIntensity, Time.deltaTime * 12);
			lightSource.enabled = (lightSource.intensity > 0.01f);
		}
	}
}
