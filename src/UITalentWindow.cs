/*
 * Hosts the talent grid and owns the static state every UITalent reads: the list of child talents,
 * the available points and the changed flag. OnEnable loads each talent and offers a paid respec.
 * Refresh sets available to total talent points minus spent and updates every talent. Disabling
 * saves any changes and clears the static state.
 */
using UnityEngine;
using TNet;

public class UITalentWindow : MonoBehaviour
{
	public UILabel label;
	public UIButton respecButton;
	public UILabel respecLabel;

	static UITalentWindow mInst = null;
	public static UITalent[] list;
	public static int available;
	public static bool changed;

	bool mStarted;

	public static int spent
	{
		get
		{
			int sum = 0;

			if (list != null)
			{
				for (int i = 0, imax = list.Length; i < imax; ++i)
				{
					sum += list[i].points;
				}
			}
			return sum;
		}
	}

	static int respecCost
	{
		get
		{
			DataNode tal = TNManager.playerDataNode.GetChild("Talents");
			if (tal == null) return 0;
			int points = 0;

			for (int i = 0; i < tal.children.size; ++i)
			{
				DataNode node = tal.children[i];
				points += node.Get<int>();
			}

			// Cost by total saved points: 5 points cost 1, 20 cost 2000, 50 cost 12500 and 80 cost
			// 40000. A missing Talents node gives 0, which hides the button.
			if (points < 10)	return 1;
			if (points < 30)	return points * 100;
			if (points < 70)	return points * 250;
			return points * 500;
		}
	}

	void OnEnable ()
	{
		mInst = this;
		list = GetComponentsInChildren<UITalent>();
		for (int i = 0, imax = list.Length; i < imax; ++i) list[i].Load();
		// Before Start has run, the first Refresh is left to Start.
		if (mStarted) Refresh(true);

		int cost = respecCost;

		if (cost > 0)
		{
			respecLabel.text = Localization.Format("Respec", cost);

			// The cost is fixed when the window is enabled. A paid respec removes the saved
			// Talents node, reloads each talent from the player data and hides the button.
			EventDelegate.Set(respecButton.onClick, delegate()
			{
				if (!MyPlayer.isDocked)
				{
					NGUITools.PlaySound(GameAudio.instance.error);
					UIStatusBar.ShowLocalized("Must be docked", 2f);
				}
				else if (MyPlayer.Buy(cost))
				{
					NGUITools.PlaySound(GameAudio.instance.buy);
					TNManager.playerDataNode.RemoveChild("Talents");
					MyPlayer.syncNeeded = true;
					MyPlayer.Sync();
					for (int i = 0, imax = list.Length; i < imax; ++i) list[i].Load();
					Refresh(true);
					respecButton.gameObject.SetActive(false);
				}
			});

			respecButton.gameObject.SetActive(true);
		}
		else respecButton.gameObject.SetActive(false);
	}

	void Start ()
	{
		mStarted = true;
		Refresh(true);
	}

	void OnDisable ()
	{
		OnSave(false);
		mInst = null;
		// With list null, Refresh returns at once and spent reads 0.
		list = null;
		available = 0;
	}

	void OnSave (bool refresh)
	{
		if (changed)
		{
			changed = false;
			for (int i = 0, imax = list.Length; i < imax; ++i)
			{
				list[i].Save();
			}
			MyPlayer.Sync();
			MyPlayer.Save(true);
			if (refresh) Refresh(false);
		}
	}

	static public void Refresh (bool immediate)
	{
		if (mInst == null || list == null) return;
		int total = MyPlayer.talentPoints;
		// Example: 12 total points with 7 spent leaves 5 available; the label pairs this with the
		// level derived from XP.
		available = total - spent;

		if (mInst.label != null)
		{
			int lvl, cur, max;
			GameConfig.GetPointsFromXP(MyPlayer.xp, out lvl, out cur, out max);
			mInst.label.text = "(TP) " + available + "/" + lvl;
		}

		for (int i = 0, imax = list.Length; i < imax; ++i)
		{
			list[i].UpdateInfo(immediate);
		}
	}
}
