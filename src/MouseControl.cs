using UnityEngine;

/// <summary>
/// Optional script used for mouse control.
/// </summary>

public class MouseControl : MonoBehaviour
{
	static public bool allowed = true;
	static public bool isActive = false;

	public UIToggle toggle;

	Plane mPlane;
	int mTouchID = 0;
	float mPower;
	float mStart = 0f;
	bool mPressed = false;

	void Awake ()
	{
		allowed = PlayerPrefs.GetInt("MouseControl", 1) == 1;
		toggle.value = allowed;
		EventDelegate.Set(toggle.onChange, SetMouseControl);
		UICamera.onPress += OnMyPress;
	}

	void SetMouseControl () { allowed = UIToggle.current.value; PlayerPrefs.SetInt("MouseControl", allowed ? 1 : 0); }
	/// <summary>
	/// Removes this script's handler from the static press event.
	/// </summary>
	void OnDestroy () { UICamera.onPress -= OnMyPress; }

	/// <summary>
	/// Toggle the pressed state.
	/// </summary>

	void OnMyPress (GameObject go, bool isPressed)
	{
		if (isPressed && UICamera.isOverUI) return;
		int touchID = UICamera.currentTouchID;

		if (mPressed != isPressed)
		{
			if (isPressed)
			{
				if (allowed && !UICamera.isOverUI)
				{
					mPressed = true;

					// Create a movement plane around the ship
					GameShip ship = MyPlayer.ship;

					if (ship != null && ship is GameAirShip)
					{
						GameAirShip air = ship as GameAirShip;
						float altitude = air.position.y;
						// Steering plane at the air ship's current height, so clicks map to points
						// at its altitude.
						mPlane = new Plane(Vector3.up, -altitude);
					}
					else
					{
						mPlane = new Plane(Vector3.up, 0f);
					}

					mTouchID = touchID;

					if (GameSkill.activeSkill != null && go != null)
					{
						if (go.GetComponent<GameUnit>() == null || go.GetComponent<GameTarget>() == null)
						{
							// With a skill active, pressing on something that is not a target
							// delays steering by 0.35 seconds.
							mStart = Time.time + 0.35f;
						}
					}
				}
			}
			else if (mTouchID == touchID)
			{
				mPressed = false;
			}
		}
	}

	/// <summary>
	/// Turn the ship towards the click point.
	/// </summary>

	void Update ()
	{
		UICamera.MouseOrTouch touch = null;

		if (mPressed)
		{
			touch = UICamera.GetTouch(mTouchID, false);

			if (touch != null && mTouchID < 0)
			{
				// If the mouse button is no longer held, the press ends
				if (!Input.GetMouseButton(-mTouchID - 1)) mPressed = false;
			}
		}

		GameShip ship = MyPlayer.ship;

		if (ship == null)
		{
			isActive = false;
			mPower = 0f;
			return;
		}

		if (touch != null && allowed && mPressed && UICamera.currentScheme != UICamera.ControlScheme.Controller &&
			mStart < Time.time && Camera.main)
		{
			isActive = true;

			// Raycast into the world, and find the intersection point with the specified plane.
			Ray ray = Camera.main.ScreenPointToRay(touch.pos);
			float dist;
			
			if (mPlane.Raycast(ray, out dist))
			{
				// Right button turns in place with the engine stopped; other input steers and
				// moves.
				if (mTouchID == -2)
				{
					ship.SteerTowards(ray.GetPoint(dist));
					ship.baseEnginePower = 0f;
				}
				else ship.SteerAndMoveTowards(ray.GetPoint(dist), true);
			}

			// Translate the power into the non-rounded version
			float power = ship.baseEnginePower;
			// Above 0.9 counts as full power; changes are ramped at 2 units per second.
			if (power > 0.9f) power = 1f;
			mPower = Mathf.MoveTowards(mPower, power, Time.deltaTime * 2f);
			ship.baseEnginePower = mPower;
			
			// Releasing throttle brakes once the ramp nears zero, except with the left mouse
			// button.
			if (power == 0f && mTouchID != -1 && mPower < 0.01f)
				ship.brake = true;
		}
		else
		{
			isActive = false;
			mPower = ship.baseEnginePower;
		}
	}
}
