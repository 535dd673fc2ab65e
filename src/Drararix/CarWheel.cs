using UnityEngine;

namespace Drararix
{
/// <summary>
/// Wheel of a vehicle, driven through its WheelCollider: the vehicle turns it by the steering
/// and asks whether it touches the ground. An optional emitter throws dust while it rolls.
/// </summary>

public class CarWheel : MonoBehaviour
{
	/// <summary>
	/// Wheel collider doing the physics. Found on this object if not set.
	/// </summary>

	public WheelCollider col;

	/// <summary>
	/// Dust thrown while the wheel rolls on the ground.
	/// </summary>

	public ParticleSystem dustEmitter;

	[System.NonSerialized] bool mGrounded = false;

	/// <summary>
	/// Whether the wheel touched the ground on the last update.
	/// </summary>

	public bool isGrounded { get { return mGrounded; } }

	protected virtual void Awake ()
	{
		if (col == null) col = GetComponent<WheelCollider>();
	}

	/// <summary>
	/// Turn the wheel by the steering angle (degrees) and report whether it touches the ground.
	/// </summary>

	public virtual bool UpdateWheel (float steer)
	{
		if (col == null) return false;
		col.steerAngle = steer;
		mGrounded = col.isGrounded;
		return mGrounded;
	}

	/// <summary>
	/// Throw dust by the given strength while the wheel is active and on the ground.
	/// </summary>

	public void UpdateEmitter (float strength, bool active)
	{
		if (dustEmitter == null) return;
		dustEmitter.enableEmission = active && mGrounded && strength > 0.05f;
	}
}
}
