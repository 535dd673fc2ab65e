/*
 * Represents one talent in the talent window. Load reads the definition named after the GameObject
 * and keeps the saved point count as mBase. Clicks change mPoints under the rules of canAdd and
 * canRemove, which read UITalentWindow's shared list, available and spent values. Each change
 * calls UITalentWindow.Refresh, so every talent recolours. Save writes the points back to the
 * player and makes them the new base.
 */
using UnityEngine;
using TNet;

public class UITalent : MonoBehaviour
{
	public UISprite icon;
	public UILabel number;
	public UIWidget border;
	public UIWidget background;
	public UIWidget activeIndicator;
	public Color canAddColor = Color.white;
	public Color canRemoveColor = Color.white;
	public Color unavailableColor = Color.white;
	public Color defaultColor = Color.white;

	string mName;
	DataNode mTalent;
	int mPoints;
	int mBase;
	UITalent mRequires;
	int mMin;
	int mMax;

	Color mBorderColor = Color.white;
	Color mContentColor = Color.white;

	public int points { get { return mPoints; } }
	bool isMaxedOut { get { return mTalent == null || points >= mMax; } }
	bool isPassive { get { return mTalent == null || !mTalent.GetChild<bool>("active"); } }

	bool canAdd
	{
		get
		{
			if (mTalent == null) return false;
			// Adding needs a free point, at least mMin points already spent in the window, room
			// below mMax, and a maxed prerequisite when one is set.
			if (UITalentWindow.available < 1) return false;
			if (UITalentWindow.spent < mMin) return false;
			return (points < mMax && (mRequires == null || mRequires.isMaxedOut));
		}
	}

	bool canRemove
	{
		get
		{
			if (mTalent == null) return false;
			if (mPoints < 1) return false;
			// Points above mMax can always be removed. Points at or below the saved base never
			// can, so only points added since the last save are refundable.
			if (mPoints > mMax) return true;
			if (mPoints <= mBase) return false;

			// Can't remove talents that the dependent talents need
			if (UITalentWindow.list == null) return false;
			// Tentatively drops one point and checks every talent in the window, for example one
			// whose prerequisite would no longer be maxed. The point is restored on both paths, so
			// the getter leaves mPoints unchanged.
			--mPoints;
			for (int i = 0, imax = UITalentWindow.list.Length; i < imax; ++i)
			{
				UITalent t = UITalentWindow.list[i];
				if (!t.isValid)
				{
					++mPoints;
					return false;
				}
			}
			++mPoints;
			return true;
		}
	}

	/// <summary>
	/// A talent with no points is always valid; otherwise its min requirement and its prerequisite
	/// must still hold.
	/// </summary>
	bool isValid { get { return (mPoints == 0 || ((mMin == 0 || MeetsPrereqs(mMin)) && (mRequires == null || mRequires.isMaxedOut))); } }

	/// <summary>
	/// Counts only points in talents whose own min is lower, so for min 10 the points in min-0 and
	/// min-5 talents count, but other min-10 talents do not.
	/// </summary>
	static bool MeetsPrereqs (int min)
	{
		int sum = 0;

		if (UITalentWindow.list != null)
		{
			for (int i = 0, imax = UITalentWindow.list.Length; i < imax; ++i)
			{
				UITalent t = UITalentWindow.list[i];
				if (t.mMin < min) sum += t.mPoints;
			}
		}
		return (sum >= min);
	}

	public void Load ()
	{
		mName = name;
		mTalent = GameConfig.GetTalent(mName);

		if (mTalent == null)
		{
			Debug.LogWarning("Talent missing: " + mName, this);
			enabled = false;
		}
		else
		{
			mRequires = FindPrerequisite(mTalent.GetChild<string>("requires"));
			mMin = mTalent.GetChild<int>("min");
			// The node's own value is the maximum rank; its "min" child is the number of points
			// that must be spent before this talent opens.
			mMax = mTalent.Get<int>();
			mPoints = MyPlayer.GetTalentPoints(mName);
			mBase = mPoints;
		}
	}

	UITalent FindPrerequisite (string talentName)
	{
		if (!string.IsNullOrEmpty(talentName))
		{
			for (int i = 0, imax = UITalentWindow.list.Length; i < imax; ++i)
			{
				UITalent t = UITalentWindow.list[i];
				if (t == this) continue;

				if (t.mName == talentName)
				{
					return t;
				}
			}
		}
		return null;
	}

	public void Save ()
	{
		// Raising the base means these points can no longer be removed by clicking.
		mBase = mPoints;
		MyPlayer.SetTalentPoints(mName, mPoints);
		MyPlayer.syncNeeded = true;
		MyPlayer.saveNeeded = true;
	}

	public void UpdateInfo (bool immediate)
	{
		if (mTalent == null) return;
		number.text = mPoints + "/" + mMax;
		activeIndicator.alpha = (isPassive ? 0f : 1f);

		Color content, bord;
		bool add = canAdd;

		// Grey content with the unavailable border when the talent has no points and cannot take
		// one. Otherwise the border shows removable first, then addable, then the default.
		if (mPoints == 0 && !add)
		{
			content = Color.gray;
			bord = unavailableColor;
		}
		else
		{
			content = Color.white;
			bord = (canRemove ? canRemoveColor : (add ? canAddColor : defaultColor));
		}
		SetColor(content, bord, immediate);
	}

	void SetColor (Color content, Color border, bool immediate)
	{
		// Cached colours skip restarting the 0.2-second tweens when nothing changed.
		if (mBorderColor != border)
		{
			mBorderColor = border;

			if (immediate)
			{
				this.border.color = border;
				background.color = border;
			}
			else
			{
				TweenColor.Begin(this.border.gameObject, 0.2f, border);
				TweenColor.Begin(background.gameObject, 0.2f, border);
			}
		}

		if (mContentColor != content)
		{
			mContentColor = content;
			if (immediate) icon.color = content;
			else TweenColor.Begin(icon.gameObject, 0.2f, content);
		}
	}

	void OnClick ()
	{
		// In NGUI, -2 is the right mouse button, so right-click removes a point and any other
		// click adds one.
		if (UICamera.currentTouchID != -2)
		{
			if (canAdd)
			{
				++mPoints;
				UITalentWindow.changed = true;
				NGUITools.PlaySound(GameAudio.instance.talentClick);
				UITalentWindow.Refresh(false);
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (canRemove)
		{
			--mPoints;
			UITalentWindow.changed = true;
			NGUITools.PlaySound(GameAudio.instance.talentClick);
			UITalentWindow.Refresh(false);
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	void OnTooltip (bool show)
	{
		if (show)
		{
			DataNode tal = GameConfig.GetTalent(mName);
			if (tal == null) return;
			string info = Replace(Localization.Get(mName + " Talent Info"));
			string script = tal.GetChild<string>("script");

			// A talent that names a script gets the script's description placed before its own.
			if (!string.IsNullOrEmpty(script))
			{
				info = Localization.Get(script + " Info") + "\n\n" + info;
			}
			UIGameTooltip.Show(icon.spriteName, Color.white, Localization.Get(mName + " Talent"), Localization.Get(isPassive ? "Passive Talent" : "Active Talent"), info);
		}
		else UIGameTooltip.Hide();
	}

	/// <summary>
	/// Fills %STR%, %STR2% (double the strength) and %DUR% from GameConfig. At the maximum it uses
	/// the current rank. Below it, it shows current and next rank, so 2 of 5 shows rank 2 and rank
	/// 3 values. With no points it shows rank 1 alone.
	/// </summary>
	string Replace (string info)
	{
		if (mPoints > 0)
		{
			string str1 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints)).ToString();
			string str2 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints) * 2f).ToString();
			string dur = Mathf.RoundToInt(GameConfig.GetTalentDuration(mName, mPoints)).ToString();

			if (isMaxedOut)
			{
				return info.Replace("%STR%", str1).Replace("%DUR%", dur).Replace("%STR2%", str2);
			}
			else
			{
				string nextStr1 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1)).ToString();
				string nextStr2 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1) * 2f).ToString();
				string nextDur = Mathf.RoundToInt(GameConfig.GetTalentDuration(mName, mPoints + 1)).ToString();

				string currentInfo = info.Replace("%STR%", str1).Replace("%DUR%", dur).Replace("%STR2%", str2);
				string nextInfo = info.Replace("%STR%", nextStr1).Replace("%DUR%", nextDur).Replace("%STR2%", nextStr2);
				return Localization.Format("Current rank", currentInfo) + "\n\n" + Localization.Format("Next rank", nextInfo);
			}
		}
		else
		{
			string str1 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1)).ToString();
			string str2 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1) * 2f).ToString();
			string dur = Mathf.RoundToInt(GameConfig.GetTalentDuration(mName, mPoints + 1)).ToString();
			return info.Replace("%STR%", str1).Replace("%DUR%", dur).Replace("%STR2%", str2);
		}
	}
}
