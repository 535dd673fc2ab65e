using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Wheel used by ships.
	/// </summary>

	public class ShipWheel : CarWheel
	{
		GameShip mShip;
		public float friction = 0.02f;

		/// <summary>
		/// Starting at -1 forces the first update to write the friction.
		/// </summary>
		float mLast = -1f;

		/// <summary>
		/// Update the suspension.
		/// </summary>

		override public bool UpdateWheel (float steer)
		{
			if (mShip == null) mShip = GetComponentInParent<GameShip>();
			base.UpdateWheel(steer * mShip.steeringWheelAngle);

			// The wheel's friction is removed while the ship is turning hard but barely moving,
			// and set back to normal otherwise
			float f = (Mathf.Abs(mShip.moveAxis.x) <= 0.5f || mShip.relativeMovementSpeed >= 0.05f || mShip.movementVelocity.magnitude >= 0.25f) ?
				friction : 0f;

			// The collider is updated only when the value changes.
			if (mLast != f)
			{
				mLast = f;
				WheelFrictionCurve curve = col.sidewaysFriction;
				curve.stiffness = f;
				col.sidewaysFriction = curve;
			}
			return isGrounded;
		}
	}
}
