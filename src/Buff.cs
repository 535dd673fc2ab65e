using UnityEngine;

/// <summary>
/// Base class of every timed status effect on a unit. A buff is a component on the unit: it
/// registers itself with the unit when added, activates on its first frame (OnActivate), runs
/// OnUpdate every frame while active, and once its duration runs out it deactivates
/// (OnDeactivate) and removes itself. A negative duration never runs out. Buffs either come
/// through GameUnit.AddBuff (synced to everyone by name), are added directly as components, or
/// are attached by items and talents.
/// </summary>

public abstract class Buff : Attachable
{
	/// <summary>
	/// How strong the effect is. Its meaning depends on the buff (stat points, percent, damage...).
	/// </summary>

	[System.NonSerialized] public float strength = 0f;

	/// <summary>
	/// Seconds left before the buff runs out. Negative means it lasts until removed.
	/// </summary>

	[System.NonSerialized] public float duration = -1f;

	/// <summary>
	/// Unit that caused this buff, if any (credited with the damage a harmful buff deals).
	/// </summary>

	[System.NonSerialized] public GameUnit source;

	[System.NonSerialized] bool mActive = false;

	/// <summary>
	/// Whether the buff's effect is currently applied.
	/// </summary>

	public bool isActive { get { return mActive; } }

	/// <summary>
	/// Text shown above the unit when the buff takes effect. Null shows nothing.
	/// </summary>

	protected virtual string notificationText { get { return Localization.Get(GetType().ToString()); } }

	/// <summary>
	/// Called when the effect should be applied.
	/// </summary>

	public virtual void OnActivate () { }

	/// <summary>
	/// Called when the effect should be removed.
	/// </summary>

	public virtual void OnDeactivate () { }

	/// <summary>
	/// Called every frame while the buff is active.
	/// </summary>

	protected virtual void OnUpdate () { }

	/// <summary>
	/// Change the buff's strength and remaining duration. An active buff whose strength changes
	/// has its effect removed and applied again, so stat changes follow the new strength.
	/// </summary>

	public void Refresh (float strength, float duration)
	{
		this.duration = duration;
		if (this.strength == strength) return;

		if (mActive)
		{
			OnDeactivate();
			this.strength = strength;
			OnActivate();
		}
		else this.strength = strength;
	}

	/// <summary>
	/// Remove the buff's effect. The component itself is left for the caller to destroy.
	/// </summary>

	public void Deactivate ()
	{
		if (!mActive) return;
		mActive = false;
		OnDeactivate();
	}

	protected override void Awake ()
	{
		base.Awake();
		mUnit.RegisterBuff(GetType());
	}

	/// <summary>
	/// Activation waits for the first frame so that whoever added the component can set its
	/// strength, duration and source first.
	/// </summary>

	void Start ()
	{
		mActive = true;
		OnActivate();

		string text = notificationText;

		if (!string.IsNullOrEmpty(text))
		{
			HUDText hud = mUnit.hudText;
			if (hud != null) hud.Add(text, Color.green, 0f);
		}
	}

	void Update ()
	{
		if (!mActive) return;

		OnUpdate();

		if (duration < 0f) return;
		duration -= Time.deltaTime;
		if (duration > 0f) return;

		Deactivate();
		Destroy(this);

		// The unit's owner also drops the expired entry from the synced list, so everyone else
		// hears of it and players joining later don't receive it.
		if (mUnit.isMine) mUnit.RemoveBuff(GetType().ToString());
	}

	void OnDestroy ()
	{
		Deactivate();
		mUnit.UnregisterBuff(GetType());
	}
}
