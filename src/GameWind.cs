using UnityEngine;

/// <summary>
/// The wind: one prevailing direction and strength that slowly change over time, plus local gusts
/// near the surface that differ from place to place. High up ("atmospheric") only the prevailing
/// wind blows. Strength runs from 0 (calm) to 1 (full wind).
/// </summary>

static public class GameWind
{
	// Heading of the prevailing wind at the start, in degrees (0 blows toward +Z)
	const float baseAngle = 45f;

	/// <summary>
	/// Strength of the prevailing wind right now (0 to 1).
	/// </summary>

	static public float strength
	{
		get
		{
			float t = Time.time;
			float s = 0.6f + 0.25f * Mathf.Sin(t * 0.013f) + 0.1f * Mathf.Sin(t * 0.041f + 1.7f);
			return Mathf.Clamp01(s);
		}
	}

	// Direction of the prevailing wind right now (flat, normalized)
	static Vector3 direction
	{
		get
		{
			float t = Time.time;
			float angle = baseAngle + 40f * Mathf.Sin(t * 0.007f) + 15f * Mathf.Sin(t * 0.023f + 0.5f);
			return Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
		}
	}

	/// <summary>
	/// Wind at the specified position: its direction (flat, normalized) and strength (0 to 1).
	/// Surface wind gusts a little from place to place; atmospheric wind is the prevailing wind only.
	/// </summary>

	static public void GetAt (Vector3 pos, out Vector3 dir, out float str, bool atmospheric = false)
	{
		dir = direction;
		str = strength;

		if (!atmospheric)
		{
			float t = Time.time;
			float gust = Mathf.Sin(pos.x * 0.05f + t * 0.3f) * Mathf.Sin(pos.z * 0.05f - t * 0.2f);
			dir = Quaternion.Euler(0f, gust * 10f, 0f) * dir;
			str = Mathf.Clamp01(str + gust * 0.1f);
		}
	}
}
