/*
 * Shows the host's world options, lets the host change them, and gates the accept and factions
 * buttons. Start waits for the channel join, then Refresh copies the GameConfig values into the
 * toggles, sliders and percent labels and sets which controls are enabled; only after that does
 * RegisterListeners attach handlers that write changes back to GameConfig. Update re-evaluates the
 * buttons every frame. Accept loads the player's data and shows the next window when it arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;

/// <summary>
/// Script responsible for UI that allows the host to choose the world options.
/// </summary>

public class UIWorldOptions : MonoBehaviour
{
	public UIToggle allowPlayerShips;
	public UIToggle capPlayerStats;
	public UIToggle pvp;
	public AudioClip clickSound;
	public UIButton acceptButton;
	public UIButton factionsButton;
	public UIPanel nextWindow;
	public UILabel waitingLabel;
	public UISlider challengeSlider;
	public UISlider damageSlider;
	public UISlider piratesSlider;
	public UILabel challengeLabel;
	public UILabel damageLabel;
	public UILabel pirateLabel;

	/// <summary>
	/// Stays false until Start has finished waiting, which keeps canAccept false during the join.
	/// </summary>
	[System.NonSerialized] bool mStarted = false;
	[System.NonSerialized] bool mLoading = false;

	bool canAccept { get { return mStarted && (TNManager.isHosting || GameWorld.isLocked); } }

	/// <summary>
	/// Wait until the data has been loaded, then assign options.
	/// </summary>

	System.Collections.IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel)
			yield return null;

		mStarted = true;
		Refresh();
		RegisterListeners();
	}

	/// <summary>
	/// Re-reads the options so controls tied to GameWorld.isLocked update when the world is locked.
	/// </summary>
	void OnLockWorld () { Refresh(); }

	/// <summary>
	/// Refresh the toggle buttons and labels.
	/// </summary>

	void Refresh ()
	{
		allowPlayerShips.value = GameConfig.allowPlayerShips;
		capPlayerStats.value = GameConfig.capPlayerStats;
		pvp.value = GameConfig.alwaysAtWar;

		challengeSlider.value = GameConfig.challengeScale;
		damageSlider.value = GameConfig.damageScale;
		piratesSlider.value = GameConfig.piratePresence;

		// The sliders hold scale values, while the labels show GameConfig's derived multipliers as
		// percentages; a multiplier of 1.25 reads "125%".
		challengeLabel.text = Mathf.RoundToInt(GameConfig.challengeMultiplier * 100f) + "%";
		damageLabel.text = Mathf.RoundToInt(GameConfig.damageMultiplier * 100f) + "%";
		pirateLabel.text = Mathf.RoundToInt(GameConfig.piratePresence * 100f) + "%";

		bool canChange = GameConfig.canChangeOptions;
		// Player ships can't be toggled while a local server instance is active; stat caps and PvP
		// can't be toggled once the world is locked.
		allowPlayerShips.GetComponent<UIButton>().isEnabled = canChange && !TNServerInstance.isActive;
		capPlayerStats.GetComponent<UIButton>().isEnabled = canChange && !GameWorld.isLocked;
		pvp.GetComponent<UIButton>().isEnabled = canChange && !GameWorld.isLocked;

		// Slider colliders are switched only when the player ID is 1; other players' sliders keep
		// their current collider state.
		if (TNManager.playerID == 1)
		{
			challengeSlider.GetComponent<Collider>().enabled = canChange;
			damageSlider.GetComponent<Collider>().enabled = canChange;
			piratesSlider.GetComponent<Collider>().enabled = canChange;
		}

		// The waiting label fades out over 0.25 s once accepting is allowed and fades back in
		// otherwise.
		TweenAlpha.Begin(waitingLabel.gameObject, 0.25f, canAccept ? 0f : 1f);
	}

	void Update ()
	{
		// mLoading keeps both buttons disabled while player data loads; factions also needs an
		// unlocked world and an admin.
		if (acceptButton != null) acceptButton.isEnabled = canAccept && !mLoading;
		if (factionsButton != null) factionsButton.isEnabled = canAccept && !mLoading && !GameWorld.isLocked && TNManager.isAdmin;
	}

	/// <summary>
	/// Register listeners to the various UI elements.
	/// </summary>

	void RegisterListeners ()
	{
		// EventDelegate.Set replaces any existing handlers; they are attached after the first
		// Refresh, so its initial assignments don't reach them.
		EventDelegate.Set(allowPlayerShips.onChange, delegate()
		{
			if (GameConfig.canChangeOptions)
			{
				GameConfig.allowPlayerShips = allowPlayerShips.value;
				NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Set(capPlayerStats.onChange, delegate()
		{
			if (GameConfig.canChangeOptions)
			{
				GameConfig.capPlayerStats = capPlayerStats.value;
				NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Set(pvp.onChange, delegate()
		{
			if (GameConfig.canChangeOptions)
			{
				GameConfig.alwaysAtWar = pvp.value;
				NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Set(challengeSlider.onChange, delegate()
		{
			if (GameConfig.canChangeOptions)
			{
				// The click sound plays only when the derived multiplier moves by more than 0.001,
				// so dragging within one step stays silent.
				float old = GameConfig.challengeMultiplier;
				GameConfig.challengeScale = challengeSlider.value;
				challengeLabel.text = Mathf.RoundToInt(GameConfig.challengeMultiplier * 100f) + "%";
				if (Mathf.Abs(old - GameConfig.challengeMultiplier) > 0.001f) NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Set(damageSlider.onChange, delegate()
		{
			if (GameConfig.canChangeOptions)
			{
				float old = GameConfig.damageMultiplier;
				GameConfig.damageScale = damageSlider.value;
				damageLabel.text = Mathf.RoundToInt(GameConfig.damageMultiplier * 100f) + "%";
				if (Mathf.Abs(old - GameConfig.damageMultiplier) > 0.001f) NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Set(piratesSlider.onChange, delegate()
		{
			if (GameConfig.canChangeOptions)
			{
				float old = GameConfig.piratePresence;
				GameConfig.piratePresence = piratesSlider.value;
				pirateLabel.text = Mathf.RoundToInt(GameConfig.piratePresence * 100f) + "%";
				if (Mathf.Abs(old - GameConfig.piratePresence) > 0.001f) NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Add(acceptButton.onClick, delegate()
		{
			if (!TNManager.isJoiningChannel)
			{
				// Disables both buttons and sets mLoading until OnLoadPlayerData runs; while the
				// channel join is still in progress, the error sound plays instead.
				mLoading = true;
				acceptButton.isEnabled = false;
				factionsButton.isEnabled = false;
				GamePlayer.Load(OnLoadPlayerData);
			}
			else NGUITools.PlaySound(GameAudio.instance.error);
		});
	}

	/// <summary>
	/// Called after the player's data has been loaded.
	/// </summary>

	void OnLoadPlayerData (DataNode node)
	{
		mLoading = false;
		UIWindow.Show(nextWindow);
	}
}
