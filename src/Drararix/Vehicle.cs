using UnityEngine;

namespace Drararix
{
/// <summary>
/// The ship's body as the rest of the world sees it: what moves it (explosions) and how fast it
/// goes. The ship adds it to itself, and it is what the ship hands to the "OnDeath" message.
/// </summary>

public class Vehicle : MonoBehaviour
{
	/// <summary>
	/// Ship this vehicle belongs to.
	/// </summary>

	[System.NonSerialized]
	public Ship ship;

	/// <summary>
	/// Speed along the heading in meters per second (negative in reverse).
	/// </summary>

	public float currentSpeed { get { return (ship != null) ? ship.currentSpeed : 0f; } }

	/// <summary>
	/// Push the vehicle away from an explosion.
	/// </summary>

	public void AddExplosionForce (float force, Vector3 pos, float radius)
	{
		if (ship != null) ship.AddExplosionForce(force, pos, radius);
	}
}
}
