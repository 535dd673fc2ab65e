/*
 * Drives the marker that shows where the player aims. Each frame it finds a point either from the
 * controller's right stick around the player's ship while a skill is active, or by raycasting from
 * the main camera through the secondary touch point, optionally snapping to a nearby unit.
 * onRaycast runs after a point is found and onUpdate after each active frame, while the marker
 * eases its color, alpha and width toward their targets. Losing its owner destroys it at once;
 * DestroySelf instead fades it out and then destroys it.
 */
using UnityEngine;

/// <summary>
/// General-purpose script used to display the position in the world at which the player is aiming.
/// </summary>

public class GameTarget : MonoBehaviour
{
	static public GameTarget instance;

	/// <summary>
	/// How snapping should be done.
	/// </summary>

	[System.Flags]
	public enum Snapping
	{
		None			= 0,
		Friendly		= 1 << 0,
		Hostile			= 1 << 1,
		Ship			= 1 << 2,
		Building		= 1 << 3,
		HostileUnit		= Hostile | Ship | Building,
		FriendlyUnit	= Friendly | Ship | Building,
		Unit			= Ship | Building,
		CanBeTerrain	= 1 << 4,
		All				= Hostile | Friendly | Ship | Building,
	}
	
	public delegate void Callback (GameTarget target);

	[System.NonSerialized] public Callback onRaycast;
	[System.NonSerialized] public Callback onUpdate;
	[System.NonSerialized] public GameUnit unit;
	[System.NonSerialized] public Vector3 position = Vector3.zero;
	[System.NonSerialized] public Vector3 normal = Vector3.up;
	[System.NonSerialized] public Color color = Color.white;
	[System.NonSerialized] public int layerMask;
	[System.NonSerialized] public Snapping snapping;
	[System.NonSerialized] public MonoBehaviour owner;
	[System.NonSerialized] public float size = 1f;

	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] Material mMat;
	[System.NonSerialized] bool mActive = true;

	/// <summary>
	/// Reading ren.material gives the marker its own material, so color changes stay on this
	/// renderer; alpha starts at 0 so it fades in.
	/// </summary>
	void Awake ()
	{
		mTrans = transform;
		Renderer ren = GetComponentInChildren<Renderer>();
		mMat = ren.material;
		color = mMat.color;
		color.a = 0f;
		mMat.color = color;
		size = mTrans.localScale.x;
	}

	/// <summary>
	/// Reapplies color and size after Awake, so values a creator set in between take effect as the
	/// starting state, with the width copied to both x and z.
	/// </summary>
	void Start ()
	{
		Color c = color;
		c.a = 0f;
		mMat.color = c;
		Vector3 scale = mTrans.localScale;
		mTrans.localScale = new Vector3(size, scale.y, size);
	}

	void OnEnable () { instance = this; }
	/// <summary>
	/// Clears the static only if no newer marker has replaced it.
	/// </summary>
	void OnDisable () { if (instance == this) instance = null; }

	void Update ()
	{
		// Unity's null check on the owner catches a destroyed owner as well.
		if (!owner)
		{
			Destroy(gameObject);
			return;
		}

		// Cleared every frame so a unit from a previous frame is never reported.
		unit = null;
		GameShip ship = MyPlayer.ship;

		if (mActive && ship != null)
		{
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller && GameSkill.activeSkill != null)
			{
				if (UIWindow.current == null)
				{
					Vector2 rt = Drararix.InputManager.rightThumb;
					float mag = rt.magnitude;

					// The stick is normalized and its length remapped to the mean of mag² and mag,
					// easing small inputs: 0.5 becomes lerp(0.25, 0.5, 0.5) = 0.375, while 1 stays
					// 1.
					if (mag > 0.01f)
					{
						rt /= mag;
						mag = Mathf.Lerp(mag * mag, mag, 0.5f);
						rt *= mag;
					}

					float range = 8f;
					TargetableSkill targeted = GameSkill.activeSkill as TargetableSkill;

					if (targeted != null)
					{
						// 99% of the skill's maximum keeps the point just inside it; other skills
						// use 8.
						range = targeted.maxRange * 0.99f;
					}

					// Below this dead zone the ship itself is the target.
					if (rt.magnitude > 0.05f)
					{
						if (snapping != Snapping.None)
						{
							Vector3 offset = new Vector3(rt.x, 0f, rt.y);
							GameUnit u = ship.GetNearbyUnit(offset.normalized, 45f, range, snapping);

							if (u != null)
							{
								unit = u;
								position = u.position;
								// Target heights are sampled from the ground and clamped to at
								// least 0 here and in every branch below.
								position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
							}
							else
							{
								position = ship.position;
								position.x += rt.x * range;
								position.z += rt.y * range;
								position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
							}
						}
						else
						{
							position = ship.position;
							position.x += rt.x * range;
							position.z += rt.y * range;
							position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
						}

						normal = Vector3.up;

						if (onRaycast != null)
						{
							onRaycast(this);
						}
					}
					else
					{
						unit = ship;
						position = ship.position;
						position.y = Mathf.Max(0f, GameTools.SampleHeight(position));
						normal = Vector3.up;

						if (onRaycast != null)
						{
							onRaycast(this);
						}
					}

					// Firing returns at once, so onUpdate and the fade are skipped for that frame.
					if (UICamera.GetKeyDown(KeyCode.JoystickButton5))
					{
						GameSkill.activeSkill.Use();
						return;
					}
				}
			}
			else if (layerMask != 0 && Camera.main != null)
			{
				Ray ray = Camera.main.ScreenPointToRay(Drararix.InputManager.secondaryTouch);
				RaycastHit hit;

				if (Physics.Raycast(ray, out hit, 1000f, layerMask))
				{
					position = hit.point;
					normal = hit.normal;
					// Snap only accepts a unit within 2 flat units of the hit; if found, the
					// marker moves onto it.
					unit = Snap(position, 2f);

					if (unit != null)
					{
						position = unit.position;
					}

					position.y = Mathf.Max(0f, GameTools.SampleHeight(position));

					if (onRaycast != null)
					{
						onRaycast(this);
					}
				}
			}

			if (onUpdate != null)
			{
				onUpdate(this);
			}
		}

		Color col = mMat.color;
		// Each channel closes delta of the remaining gap per frame; at 60 fps delta is about
		// 0.083.
		float delta = Time.deltaTime * 5f;
		col.r = Mathf.Lerp(col.r, color.r, delta);
		col.g = Mathf.Lerp(col.g, color.g, delta);
		col.b = Mathf.Lerp(col.b, color.b, delta);
		col.a = Mathf.Lerp(col.a, mActive ? 1f : 0f, delta);
		mMat.color = col;
		Vector3 scale = mTrans.localScale;
		scale.x = Mathf.Lerp(scale.x, size, delta);
		scale.z = Mathf.Lerp(scale.z, size, delta);
		mTrans.localScale = scale;
		// Only after DestroySelf does alpha head to 0; once below 0.01 the object is removed.
		if (!mActive && col.a < 0.01f) Destroy(gameObject);
	}

	GameUnit Snap (Vector3 pos, float radius)
	{
		GameUnit player = MyPlayer.ship;
		if (player == null) return null;

		// With Friendly set, the player's own unit can win and hostile units are skipped; with
		// only Hostile set, only hostile units are kept. Hostile also switches the scan to the
		// weapons range list.
		bool canAttack		= ((snapping & Snapping.Friendly)		!= 0);
		bool canHelp		= ((snapping & Snapping.Hostile)		!= 0);
		bool canTargetShip	= ((snapping & Snapping.Ship)			!= 0);
		bool canTargetTower	= ((snapping & Snapping.Building)		!= 0);

		GameUnit bestUnit = null;
		float closest = float.MaxValue;

		TNet.List<GameUnit> activeList = canHelp ? player.weaponsRangeList : player.sightRangeList;

		if (canAttack)
		{
			if ((canTargetTower && player is GameBuilding) || (canTargetShip && player is GameShip))
			{
				bestUnit = player;
				closest = GameTools.GetFlatSqrDistance(pos, player.position);
			}
		}

		for (int i = 0; i < activeList.size; ++i)
		{
			GameUnit unit = activeList[i];
			// Missing units and towns are never candidates.
			if (!unit || unit is GameTown) continue;
			if (!canTargetTower && unit is GameBuilding) continue;

			GameShip sh = unit as GameShip;
			if (sh != null && !canTargetShip) continue;

			if (canAttack)
			{
				if (GameConfig.GetReaction(player, unit) == GameConfig.Reaction.Hostile) continue;
			}
			else if (canHelp && GameConfig.GetReaction(player, unit) != GameConfig.Reaction.Hostile)
				continue;

			// Squared flat distance, checked against radius² at the end: with a radius of 2 the
			// limit is 4, so a unit 2.5 away (6.25) gives null.
			float dist = GameTools.GetFlatSqrDistance(pos, unit.position);

			if (dist < closest)
			{
				closest = dist;
				bestUnit = unit;
			}
		}
		return (closest < (radius * radius)) ? bestUnit : null;
	}

	/// <summary>
	/// Delete this target and gracefully return to normal control scheme.
	/// </summary>

	public void DestroySelf ()
	{
		onUpdate = null;
		mActive = false;
	}
}
