/*
 * Drives a zone HUD from Update each frame. It shows a faction strip while in combat or other
 * factions' towns are present, and a contest or embassy button when many zone and player
 * conditions hold. It also fades in a status label that refreshes once a second. mIndicatorVisible
 * and mButtonVisible record the last shown state, so tweens start only when that state changes.
 * Start must run first to hide the label and button and route clicks to ChallengeZone, which asks
 * for confirmation before acting.
 */
using UnityEngine;

/// <summary>
/// Area control indicator: alert when another faction is in the local area.
/// </summary>

public class UIZoneControl : MonoBehaviour
{
	/// <summary>
	/// Indexed by faction ID: sprite i takes faction i's color and a width from GameTown.Count(i).
	/// </summary>
	public UISprite[] sprites;
	public UIWidget indicator;
	public UITweener indicatorTween;
	public UIButton contestButton;
	public UILabel contestLabel;
	public UITweener contestTween;
	public UILabel label;

	bool mIndicatorVisible;
	bool mButtonVisible;
	/// <summary>
	/// Seconds left during which the label keeps fading in.
	/// </summary>
	float mTimerShow = 0f;

	public delegate void IssueChallengeDelegate ();

	/// <summary>
	/// When set, confirming a contest calls this instead of GameZone.BeginContest.
	/// </summary>
	public IssueChallengeDelegate issueChallenge;
	
	void Start ()
	{
		label.alpha = 0f;
		contestButton.gameObject.SetActive(false);
		EventDelegate.Set(contestButton.onClick, ChallengeZone);

		for (int i = 0; i < sprites.Length; ++i)
		{
			UISprite sp = sprites[i];
			sp.color = GameConfig.GetFactionColor(i);
		}
	}

	void Update ()
	{
		Vector3 touchPos = Drararix.InputManager.primaryTouch;
		float width = Screen.width;
		float height = Screen.height;
		// Hit band is 500 pixels wide, centred horizontally, within 80 pixels of the screen
		// height; at 1920 wide, x must lie between 710 and 1210.
		bool touchingLabel = (touchPos.x > width * 0.5f - 250f && touchPos.x < width * 0.5f + 250f && touchPos.y > height - 80f);

		// Check if any other factions are around
		bool pirates, others;
		OtherFactionsPresent(out pirates, out others);

		bool inCombat = (GameZone.isInCombat || others || pirates);

		if (inCombat)
		{
			UpdateBars();

			if (!mIndicatorVisible)
			{
				mIndicatorVisible = true;
				TweenAlpha.Begin(indicatorTween.gameObject, 0.2f, 1f);
				indicatorTween.gameObject.SetActive(true);
				// The hide path registers a deactivate callback on this tween; without clearing
				// it, the forward tween would deactivate the indicator on finishing.
				indicatorTween.onFinished.Clear();
				indicatorTween.PlayForward();
			}
		}
		else if (mIndicatorVisible)
		{
			// Bars refresh once more so the fading strip shows current counts.
			UpdateBars();

			mIndicatorVisible = false;
			TweenAlpha.Begin(indicatorTween.gameObject, 0.2f, 0f);
			indicatorTween.PlayReverse();
			indicatorTween.SetOnFinished( delegate() { indicatorTween.gameObject.SetActive(false); });
		}

		float timer = GameZone.contestedTime;

		#region Contest Button

		bool establish = canEstablishEmbassy;

		// The embassy case skips the touch, other-faction, capture and timer checks. A contest
		// needs a touch on the label, other factions' towns, capturability, a zero timer and a
		// nearby controlled region. Both need the ship out of combat and, in Battle regions, no
		// white-flag buff.
		bool showContestButton = (MyPlayer.activeFaction != 0 && !GameZone.isSafe && !GameConfig.alwaysAtWar && GameZone.piratesDefeated &&
			(establish || touchingLabel) &&
			(establish || (others && GameZone.CanCaptureToOwn(MyPlayer.activeFaction))) &&
			GameWorld.region != null &&
			(establish || (timer == 0f && MyPlayer.hasNearbyRegionUnderControl)) &&
			MyPlayer.myShip != null && !MyPlayer.myShip.isInCombat &&
			(GameZone.regionType != GameZone.RegionType.Battle || !MyPlayer.myShip.HasBuff<BuffWhiteFlag>())
		);

		if (showContestButton)
		{
			if (!mButtonVisible)
			{
				mButtonVisible = true;
				UpdateContestedButton();
				contestButton.collider.enabled = true;
				contestButton.SetState(UIButtonColor.State.Normal, true);
				contestButton.gameObject.SetActive(true);
				// Cleared for the same reason as the indicator tween's callback.
				contestTween.onFinished.Clear();
				contestTween.PlayForward();
			}
		}
		else if (mButtonVisible)
		{
			mButtonVisible = false;
			contestButton.collider.enabled = false;
			contestButton.SetState(UIButtonColor.State.Disabled, false); 
			contestTween.PlayReverse();
			contestTween.SetOnFinished( delegate() { contestButton.gameObject.SetActive(false); });
		}
		
		#endregion

		// The label stays for 3 seconds after the last touch, and while the contest timer is
		// between 0 and 15.
		if (touchingLabel || (timer > 0f && timer < 15f))
		{
			mTimerShow = 3f;
		}
		else
		{
			mTimerShow -= Time.deltaTime;
		}

		inCombat = (mTimerShow > 0f);
		float alpha = label.alpha;

		if (inCombat)
		{
			// Fades in over 0.25 seconds and out over 2 seconds.
			alpha += Time.deltaTime * 4f;
		}
		else
		{
			alpha -= Time.deltaTime * 0.5f;
		}

		alpha = Mathf.Clamp01(alpha);

		if (alpha != label.alpha)
		{
			// The repeating refresh starts only as alpha leaves zero and stops when it returns, so
			// it never runs twice.
			if (label.alpha == 0f && alpha > 0f)
			{
				InvokeRepeating("UpdateLabel", 0.001f, 1f);
			}
			else if (alpha == 0f)
			{
				alpha = 0f;
				CancelInvoke("UpdateLabel");
			}
			
			label.alpha = alpha;
		}
	}

	/// <summary>
	/// True only when docked at a neutral town of the dominant faction, that faction holds more
	/// than 2 towns and the player's faction holds none.
	/// </summary>
	private bool canEstablishEmbassy
	{
		get
		{
			if (GameWorld.region == null) return false;
			if (GameConfig.alwaysAtWar) return false;
			if (GameZone.isSafe) return false;
			if (MyPlayer.activeFaction == 0) return false;
			return (MyPlayer.myShip != null && MyPlayer.dockedTown != null && !MyPlayer.myShip.isInCombat &&
				MyPlayer.GetReaction(MyPlayer.dockedTown) == GameConfig.Reaction.Neutral && 
				GameTown.Count(MyPlayer.activeFaction) == 0 &&
				GameTown.Count(MyPlayer.dockedTown.factionID) > 2 &&
				MyPlayer.dockedTown.factionID == GameTown.GetDominantFaction(false));
		}
	}

	private void UpdateContestedButton()
	{
		if (canEstablishEmbassy)
		{
			contestLabel.text = Localization.Get("Establish an Embassy");
		}
		else
		{
			contestLabel.text = Localization.Get("Contest the Area");
		}
	}

	/// <summary>
	/// Faction 0 towns count as pirates unless the player's own faction is 0.
	/// </summary>
	private static void OtherFactionsPresent (out bool pirates, out bool others)
	{
		pirates = false;
		others = false;
		int myFaction = MyPlayer.activeFaction;

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			int f = GameTown.list[i].factionID;

			if (f != myFaction)
			{
				if (f == 0)
				{
					pirates = true;
				}
				else
				{
					others = true;
				}
			}
		}
	}

	/// <summary>
	/// A zero contestedTime shows the controlling faction, a negative one a locked zone and a
	/// positive one a contest countdown. For example, -125 becomes 125, giving 2 minutes and 5
	/// seconds, shown as "2:05".
	/// </summary>
	private void UpdateLabel ()
	{
		float time = GameZone.contestedTime;
		UpdateContestedButton();

		if (time == 0f)
		{
			string controlled = Localization.Get("Controlled by");
			label.text = string.Format(controlled, Localization.Get("Fac" + GameTown.GetDominantFaction(false)));
			label.enabled = true;
		}
		else if (time < 0f)
		{
			string txt = Localization.Get("Locked zone");
			time = -time;
			int min = Mathf.FloorToInt(time / 60f);
			int sec = Mathf.FloorToInt(time - min * 60f);
			string str = min + ":" + (sec < 10 ? "0" + sec : sec.ToString());
			label.text = string.Format(txt, Localization.Get("Fac" + GameTown.GetDominantFaction(false)), str);
			label.enabled = true;
		}
		else
		{
			int min = Mathf.FloorToInt(time / 60f);
			int sec = Mathf.FloorToInt(time - min * 60f);
			string str = min + ":" + (sec < 10 ? "0" + sec : sec.ToString());
			label.text = string.Format(Localization.Get("Contested zone"), str);
			label.enabled = true;
		}
	}

	/// <summary>
	/// Widths are proportional and laid left to right: width 300 with counts 2 and 1 gives 200 and
	/// 100. Rounding can leave the total a pixel off.
	/// </summary>
	private void UpdateBars ()
	{
		int count = GameTown.list.size;
		
		if (count == 0)
		{
			for (int i = 0, imax = sprites.Length; i < imax; ++i)
			{
				sprites[i].enabled = false;
			}
		}
		else
		{
			float width = indicator.width;
			float offset = 0f;

			for (int i = 0, imax = sprites.Length; i < imax; ++i)
			{
				UISprite sp = sprites[i];
				int num = GameTown.Count(i);

				if (num == 0)
				{
					sp.enabled = false;
				}
				else
				{
					Transform t = sp.cachedTransform;
					Vector3 pos = t.localPosition;
					pos.x = offset;
					t.localPosition = pos;
					sp.width = Mathf.RoundToInt(width * num / count);
					sp.enabled = true;
					offset += sp.width;
				}
			}
		}
	}

	private void ChallengeZone()
	{
		if (canEstablishEmbassy)
		{
			UIDialogWindow.Show(Localization.Get("Establish an Embassy"), Localization.Get("Embassy Info"), delegate()
			{
				// Rechecked because conditions may change while the dialog is open.
				if (canEstablishEmbassy) MyPlayer.dockedTown.EstablishEmbassy(MyPlayer.activeFaction);
			}, null);
		}
		else if (!GameZone.piratesDefeated)
		{
			// Shows a status message and no dialog.
			UIStatusBar.ShowLocalized("Pirates about");
		}
		else
		{
			UIDialogWindow.Show(Localization.Get("Contest the Area"), Localization.Get("Contest Info"), delegate()
			{
				if (issueChallenge != null)
				{
					issueChallenge();
				}
				else
				{
					GameZone.BeginContest();
				}
			}, 
			null);
		}
	}
}
