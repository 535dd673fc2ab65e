using UnityEngine;

/// <summary>
/// UI element overlayed on top of the game world.
/// </summary>

public class UIClickableTarget : MonoBehaviour
{
	/// <summary>
	/// Progress ring is split across two sprites: filled0 fills 1 - value and filled1 fills value,
	/// so at 0.3 they fill 0.7 and 0.3.
	/// </summary>
	public delegate void VoidCallback ();
	public delegate void BoolCallback (bool val);

	static GameObject mPrefab;

	public UISprite icon;
	public UIWidget border;
	public UIWidget background;
	public VoidCallback onClick;
	public BoolCallback onHover;
	public BoolCallback onTooltip;
	public UISprite filled0;
	public UISprite filled1;
	public UIWidget caption;

	/// <summary>
	/// Holds the most recently enabled overlay; disabling a different one leaves it set. Controller
	/// button 13 clicks it.
	/// </summary>
	static public UIClickableTarget instance = null;

	Collider mCol;
	UIFollowTarget mFollow;

	float mProgressValueCurrent;
	float mProgressValueTarget;
	float mProgressAlphaCurrent;
	float mProgressAlphaTarget;
	/// <summary>
	/// Guards DestroySelf so repeated calls do not restart the fade tweens or schedule a second
	/// Destroy.
	/// </summary>
	bool mActive = true;

	/// <summary>
	/// Target that the UI element is following.
	/// </summary>

	public Transform target { get { return mFollow.target; } set { mFollow.target = value; } }

	/// <summary>
	/// Whether the progress indicator is visible.
	/// </summary>

	public bool progressIsVisible { get { return mProgressAlphaTarget != 0f; } }

	/// <summary>
	/// Access to the collider.
	/// </summary>

	public Collider collider { get { return mCol; } }

	/// <summary>
	/// Whether the overlay is currently clickable.
	/// </summary>

	public bool isClickable { get { return (mCol != null && mCol.enabled); } }

	/// <summary>
	/// Forward the on-hover event notification.
	/// </summary>

	void OnHover (bool val) { if (onHover != null) onHover(val); }

	/// <summary>
	/// Forward the on-tooltip event notification.
	/// </summary>

	void OnTooltip (bool val) { if (onTooltip != null) onTooltip(val); }

	/// <summary>
	/// Forward the on-click event notification.
	/// </summary>

	void OnClick () { if (onClick != null) onClick(); }

	/// <summary>
	/// Track the instance.
	/// </summary>

	void OnEnable () { instance = this; }

	/// <summary>
	/// Remove the instance reference.
	/// </summary>

	void OnDisable () { if (instance == this) instance = null; }

	/// <summary>
	/// Cache components.
	/// </summary>

	void Awake ()
	{
		mCol = GetComponentInChildren<Collider>();
		// Progress starts invisible; Update fades it in only after ShowProgress raises the alpha
		// target.
		filled0.enabled = false;
		filled1.enabled = false;
		filled0.alpha = 0f;
		filled1.alpha = 0f;
		// The target property reads through mFollow, so it cannot be set before Awake has run.
		mFollow = NGUITools.AddMissingComponent<UIFollowTarget>(gameObject);
	}

	/// <summary>
	/// UIEventListener collider callbacks can no longer be created automatically. Created here instead.
	/// </summary>

	void Start ()
	{
		// Listeners are only wired for a collider enabled at Start; one enabled later gets none.
		if (mCol != null && mCol.enabled)
		{
			UIEventListener e = UIEventListener.Get(mCol.gameObject);

			// Handlers already on the listener are kept; only empty slots are filled.
			if (e.onClick == null)
			{
				e.onClick = delegate (GameObject go)
				{
					if (onClick != null) onClick();
				};
			}

			if (e.onHover == null)
			{
				e.onHover = delegate (GameObject go, bool hover)
				{
					if (onHover != null) onHover(hover);
				};
			}

			if (e.onTooltip == null)
			{
				e.onTooltip = delegate (GameObject go, bool show)
				{
					if (onTooltip != null) onTooltip(show);
				};
			}
		}
	}

	/// <summary>
	/// Dampen the progress value over time.
	/// </summary>

	void Update ()
	{
		// The button caption is shown only in controller mode and only while the overlay is
		// clickable.
		if (caption != null)
			caption.enabled = (UICamera.currentScheme == UICamera.ControlScheme.Controller) &&
				(mCol != null && mCol.enabled);

		if (mProgressValueTarget != mProgressValueCurrent)
		{
			// Approaches the target by about 3 x deltaTime of the remaining gap each frame, e.g.
			// near 5% per frame at 60 fps, in unscaled time.
			mProgressValueCurrent = Mathf.Lerp(mProgressValueCurrent, mProgressValueTarget, RealTime.deltaTime * 3f);
			filled0.fillAmount = 1f - mProgressValueCurrent;
			filled1.fillAmount = mProgressValueCurrent;
		}

		if (mProgressAlphaTarget != mProgressAlphaCurrent)
		{
			// Alpha moves 4 per second, so a full fade takes 0.25 s; sprites are disabled only
			// once fully transparent.
			if (mProgressAlphaTarget == 1f)
			{
				mProgressAlphaCurrent = Mathf.Clamp01(mProgressAlphaCurrent + RealTime.deltaTime * 4f);
				filled0.enabled = true;
				filled1.enabled = true;
			}
			else
			{
				mProgressAlphaCurrent = Mathf.Clamp01(mProgressAlphaCurrent - RealTime.deltaTime * 4f);
				if (mProgressAlphaCurrent == 0f) { filled0.enabled = false; filled1.enabled = false; }
			}
			filled0.alpha = mProgressAlphaCurrent;
			filled1.alpha = mProgressAlphaCurrent;
		}
	}

	/// <summary>
	/// Prevent all of the icons from being interactable.
	/// </summary>

	public void MakeNotInteractable ()
	{
		if (mCol != null) mCol.enabled = false;
	}

	/// <summary>
	/// Remove this element from existence.
	/// </summary>

	public void DestroySelf ()
	{
		if (mActive)
		{
			mActive = false;
			TweenAlpha a = TweenAlpha.Begin(gameObject, 0.2f, 0f);
			a.method = UITweener.Method.EaseOut;
			TweenScale s = TweenScale.Begin(gameObject, 0.2f, new Vector3(1.25f, 1.25f, 1.25f));
			s.method = UITweener.Method.EaseOut;
			// Destroy delay matches the 0.2 s fade and scale tweens.
			Destroy(gameObject, 0.2f);
		}
	}

	/// <summary>
	/// Show a progress indication on the unit.
	/// </summary>

	public void ShowProgress (float value, Color c0, Color c1)
	{
		// Tween the progress value
		mProgressAlphaTarget = 1f;
		mProgressValueTarget = value;
		// Alpha is kept so a colour change does not interrupt a fade in progress.
		filled0.color = new Color(c0.r, c0.g, c0.b, filled0.color.a);
		filled1.color = new Color(c1.r, c1.g, c1.b, filled1.color.a);

		// When the ring is fully hidden, jump straight to the new value instead of sweeping from a
		// stale one.
		if (filled0.alpha == 0f)
		{
			mProgressValueCurrent = value;
			filled0.fillAmount = 1f - value;
			filled0.enabled = true;
			filled1.fillAmount = value;
			filled1.enabled = true;
		}
	}

	/// <summary>
	/// Hide the progress indication.
	/// </summary>

	public void HideProgress (Color c)
	{
		filled0.color = new Color(c.r, c.g, c.b, filled0.color.a);
		filled1.color = new Color(c.r, c.g, c.b, filled1.color.a);
		mProgressAlphaTarget = 0f;
	}

	/// <summary>
	/// Helper function that will create a new overlay for the specified target.
	/// </summary>

	static public UIClickableTarget Create (Transform target, string spriteName)
	{
		// The prefab is loaded once and cached for all overlays.
		if (mPrefab == null) mPrefab = Resources.Load<GameObject>("Prefabs/Clickable UI Target");
		if (mPrefab == null) { Debug.LogError("Unable to load the Clickable UI Target prefab!", target); return null; }

		// AddChild instantiates the prefab, running Awake, so target can be assigned right after.
		GameObject go = NGUITools.AddChild(UIHudRoot.root, mPrefab);
		UIClickableTarget trg = go.GetComponent<UIClickableTarget>();

		// A prefab without this component returns null without logging.
		if (trg != null)
		{
			trg.icon.spriteName = trg.icon.atlas.GetRandomSprite(spriteName);
			trg.target = target;
		}
		return trg;
	}
}
