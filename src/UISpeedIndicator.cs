using UnityEngine;

/// <summary>
/// Indicator that fills up as you move forward faster, and empties as you're slowing down.
/// </summary>

public class UISpeedIndicator : MonoBehaviour
{
	public UISprite sprite;

	float mFadeTime = 0f;
	float mMaxAlpha = 0;

	void Start ()
	{
		mMaxAlpha = sprite.alpha;
		sprite.alpha = 0f;
		sprite.fillAmount = 0f;
	}

	void Update ()
	{
		// Unscaled time keeps the gauge fading while the game's time scale is changed or zero.
		float time = Time.unscaledTime;
		GameShip ship = MyPlayer.ship;
		// Only forward thrust fills the gauge; reverse input is clamped to 0.
		float val = (ship != null && ship.isActive) ? Mathf.Max(0f, ship.moveAxis.y) : 0f;

		if (sprite.fillAmount != val)
		{
			// Any change in fill keeps the gauge visible for one more second.
			mFadeTime = time + 1f;
			sprite.fillAmount = val;
		}

		float alpha = sprite.alpha;

		if (mFadeTime > time)
		{
			if (alpha != mMaxAlpha)
			{
				// Fades in at 8 per second and out at 2 per second, so it appears fast and leaves
				// slowly.
				alpha += Time.unscaledDeltaTime * 8f;
				sprite.alpha = Mathf.Min(alpha, mMaxAlpha);
			}
		}
		else if (alpha != 0f)
		{
			alpha -= Time.unscaledDeltaTime * 2f;
			sprite.alpha = Mathf.Max(alpha, 0f);
		}
	}
}
