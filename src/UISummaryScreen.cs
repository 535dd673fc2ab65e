/*
 * Builds the end-of-match summary. ShowNow rebuilds one row per non-observer player, grows the
 * container by one cell per extra row, sorts rows by descending sum and opens the panel. Outside
 * the World region, with at least two rows, the local player may receive a random item when placed
 * in the top three. UpdateRow refreshes a single player's row while the panel is active. The
 * static calls reach the instance stored in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;

public class UISummaryScreen : MonoBehaviour
{
	public UIPanel panel;
	public UIWidget container;
	public UIGrid grid;
	public GameObject row;

	static UISummaryScreen mInst;

	[System.NonSerialized] int mHeight = 0;

	void Awake () { mInst = this; }
	/// <summary>
	/// mHeight is the height that fits a single row, read once before any resizing.
	/// </summary>
	void Start () { mHeight = container.height; }
	void OnDestroy () { mInst = null; }

	static public void UpdateRow (GamePlayer p)
	{
		if (NGUITools.GetActive(mInst.panel))
		{
			Transform t = mInst.grid.transform;

			foreach (Transform child in t)
			{
				UISummaryRow row = child.GetComponent<UISummaryRow>();

				if (row.player == p)
				{
					row.UpdateStats();
					break;
				}
			}
		}
	}

	static public void Show () { if (mInst) mInst.ShowNow(); }

	[ContextMenu("Show")]
	void ShowNow ()
	{
		if (GamePlayer.list.size == 0) return;
		GameObject go = grid.gameObject;
		NGUITools.DestroyChildren(grid.transform);
		int count = 0;

		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer gp = GamePlayer.list[i];
			if (gp.isObserver) continue;

			GameObject child = NGUITools.AddChild(go, row);
			UISummaryRow r = child.GetComponent<UISummaryRow>();
			r.player = gp;
			r.UpdateStats();
			++count;
		}

		if (count > 0)
		{
			// Example: mHeight 200, cellHeight 40 and 4 rows give 200 + 3 * 40 = 320.
			container.height = Mathf.RoundToInt(mHeight + (count - 1) * grid.cellHeight);

			grid.onCustomSort = OnCustomSort;
			grid.sorting = UIGrid.Sorting.Custom;
			grid.Reposition();
			UIWindow.Show(panel);
			panel.gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

			if (count > 1 && GameZone.regionType != GameZone.RegionType.World)
			{
				System.Collections.Generic.List<Transform> list = grid.GetChildList();

				// Max drop level reachable
				int dropLevel = Mathf.Min(13, 9 + count / 2);
				// Example: 4 rows give Min(13, 9 + 2) = 11. A challenge level above 12 adds one,
				// and so does a Battle or CTF zone, so the level can reach 15.
				if (GameZone.challengeLevel > 12) ++dropLevel;
				if (GameZone.regionType == GameZone.RegionType.Battle || GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive) ++dropLevel;

				// Each lower place costs one level, and the loop stops once the level falls to 10.
				// With 11, only first place can be rewarded; with 13, the top three places get 13,
				// 12 and 11.
				for (int i = 0, imax = Mathf.Min(list.Count, 3); i < imax && dropLevel > 10; ++i, --dropLevel)
				{
					UISummaryRow row = list[i].GetComponent<UISummaryRow>();

					if (row.player == GamePlayer.me)
					{
						PlayerItem special = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, dropLevel);
						MyPlayer.AddItem(special, true);
						break;
					}
				}
			}
		}
	}

	static int OnCustomSort (Transform a, Transform b)
	{
		UISummaryRow ra = a.GetComponent<UISummaryRow>();
		UISummaryRow rb = b.GetComponent<UISummaryRow>();
		// b is compared with a, so higher sums sort first.
		return rb.sum.CompareTo(ra.sum);
	}
}
