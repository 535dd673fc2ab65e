using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Town user interface.
/// </summary>

public class UITown : MonoBehaviour
{
	/// <summary>
	/// Set in OnEnable and cleared in OnDisable, so isVisible is true only while this window's
	/// component is enabled.
	/// </summary>
	static UITown mInst = null;
	/// <summary>
	/// Shared by the rumor helpers; cleared before each rumor batch so one Refresh does not list
	/// the same surplus resource twice.
	/// </summary>
	static List<string> mExcludeProduction = new List<string>();
	static List<string> mExcludeDemand = new List<string>();

	public UIPanel panel;
	public UILabel townNameLabel;
	public UILabel townInfoLabel;
	public UILabel noQuestsLabel;
	public UILabel piratesLabel;
	public UILabel lowLevelLabel;
	public UILabel cargoCount;
	public UILabel itemCount;
	public UILabel questCount;
	public UILabel shipCount;
	public UILabel rumorCount;
	public UILabel vaultCount;
	public UIGrid townProduction;
	public UIGrid townInventory;
	public UIGrid townQuests;
	public UIGrid townShips;
	public UILabel rumors;
	public UIInput input;
	public UIButton editButton;
	public UILabel editLabel;
	public GameObject productionItem;
	public GameObject demandItem;
	public GameObject questItem;
	public GameObject shipItem;

	GameTown mTown;
	bool mRefresh = true;

	static public bool isVisible { get { return mInst != null; } }
	static public UITown instance { get { return mInst; } }

	/// <summary>
	/// Example: challenge level 3 and town size 2 give 3 * 200 + 2 * 100 = 800 gold.
	/// </summary>
	int costToRename { get { return GameZone.challengeLevel * 200 + mTown.townSize * 100; } }

	void Start ()
	{
		EventDelegate.Set(editButton.onClick, delegate()
		{
			// Region type 0 blocks renaming unless the player has elevated privileges.
			if ((GameZone.regionType == 0) && !GameConfig.elevatedPrivileges)
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				UIStatusBar.ShowLocalized("Admin lock");
				return;
			}

			townNameLabel.gameObject.SetActive(false);
			editButton.gameObject.SetActive(false);

			input.gameObject.SetActive(true);
			input.value = mTown.name;
			input.isSelected = true;

			editLabel.text = Localization.Format("Cost to rename", GameTools.FormatGold(costToRename, false, true));
		} );

		// Losing focus without submitting discards the edit and shows the label again.
		UIEventListener.Get(input.gameObject).onSelect = delegate(GameObject go, bool isSelected)
		{
			if (!isSelected)
			{
				RestoreTownName();
			}
		};

		EventDelegate.Add(input.onSubmit, delegate()
		{
			string s = input.value;
			// An empty name or the current name costs nothing and changes nothing.
			if (string.IsNullOrEmpty(s) || s == mTown.name) return;

			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown town = GameTown.list[i];
				if (town == mTown) continue;
				// Another town already uses this name, so the rename is dropped silently.
				if (town.name == s) return;
			}

			// The deduction happens first; a negative result means the player could not pay and
			// the town keeps its name.
			if (MyPlayer.ModifyResource("gold", -costToRename) < 0)
			{
				UIStatusBar.Show(Localization.Format("Can't afford", costToRename, MyPlayer.gp));
			}
			else
			{
				mTown.Rename(s);
			}
		});
	}

	void RestoreTownName()
	{
		input.gameObject.SetActive(false);
		editButton.gameObject.SetActive(true);
		townNameLabel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Forces a full Refresh on the next Update and leaves the window in label mode rather than
	/// edit mode.
	/// </summary>
	void OnEnable () { mInst = this; GameTown.onChange += OnTownChange; mRefresh = true; RestoreTownName(); }
	void OnDisable () { mInst = null; GameTown.onChange -= OnTownChange; }

	/// <summary>
	/// Only flags the window; the rebuild happens in Update, so several changes in one frame cause
	/// one Refresh.
	/// </summary>
	void OnTownChange (GameTown town) { mRefresh = true; }

	/// <summary>
	/// Show the town UI for the specified town.
	/// </summary>

	public void Show (GameTown town)
	{
		mTown = town;

		// A null town, a missing ship or an inactive ship all close the window, which is how
		// Show(null) is used.
		if (mTown != null && MyPlayer.myShip != null && MyPlayer.myShip.isActive)
		{
			UIWindow.Show(panel);

			// If the town is bigger than 1 and the player has enough gold to buy a Sloop, show the tip
			if (mTown.townSize > 1 && MyPlayer.gp > 2000 && !MyPlayer.IsUnlocked("Sloop of War"))
			{
				UIProTip.Show(26);
			}
		}
		else
		{
			UIWindow.Close(panel);
			UIProTip.Hide(26);
		}
	}

	/// <summary>
	/// Close the window once the player leaves the town, and refresh it when needed.
	/// </summary>

	void Update ()
	{
		if (mTown != null)
		{
			// Undocking or docking at another town closes the window before any refresh runs.
			if (MyPlayer.dockedTown != mTown)
			{
				Show(null);
			}
			else if (mRefresh)
			{
				mRefresh = false;
				Refresh();
			}
		}
	}

	/// <summary>
	/// Refresh the contents of the window.
	/// </summary>

	void Refresh ()
	{
		// Guards against a call made after the player has left the town.
		if (mTown == null || MyPlayer.dockedTown != mTown)
			return;

		townNameLabel.text = mTown.name;

		int size = mTown.townSize;
		int max = mTown.maxSize;

		townInfoLabel.text = size == max ?
			string.Format(Localization.Get("Town Info"), Localization.Get("Fac" + mTown.factionID), size) :
			string.Format(Localization.Get("Town Info 2"), size, max, mTown.tasksNeeded);

		// Available ships
		{
			GameObject grid = townShips.gameObject;
			Transform t = townShips.transform;
			NGUITools.DestroyChildren(t);
			int shipsAdded = 0;

			var ships = GameConfig.ships;

			for (int i = 0; i < ships.children.size; ++i)
			{
				var ship = ships.children[i];
			
				// Skip locked ships
				if (!MyPlayer.IsUnlocked(ship.name) &&
					!MyPlayer.IsUnlocked(ship.name + " Blueprints")) continue;

				var itemGO = NGUITools.AddChild(grid, this.shipItem);
				itemGO.name = ship.name;
				UIShipItem item = itemGO.GetComponent<UIShipItem>();

				// Set may reject the ship for this town, in which case the row is removed again.
				if (item.Set(mTown, ship))
				{
					++shipsAdded;
				}
				else
				{
					NGUITools.Destroy(itemGO);
				}
			}

			townShips.hideInactive = false;
			townShips.Reposition();

			shipCount.text = shipsAdded.ToString();
		}

		// Example: at challenge level 5 a level 3 player cannot trade, while a level 4 player can.
		bool cannotMarket = (GameZone.challengeLevel - 1 > MyPlayer.level);
		int cargoAdded = 0;

		// Production
		{
			GameObject grid = townProduction.gameObject;
			Transform t = townProduction.transform;
			NGUITools.DestroyChildren(t);

			if (!GameZone.piratesDefeated)
			{
				piratesLabel.text = Localization.Get("Pirates about");
				piratesLabel.enabled = true;
			}
			else if (cannotMarket)
			{
				piratesLabel.text = Localization.Get("Low level");
				piratesLabel.enabled = true;
			}
			else
			{
				piratesLabel.enabled = false;

				// Items that towns produce
				foreach (var e in mTown.production)
				{
					// Resources the town also demands are left to the demand loop so they are not
					// listed twice.
					if (mTown.GetDemand(e.name) != 0) continue;
					
					var itemGO = NGUITools.AddChild(grid, this.productionItem);
					itemGO.name = e.name;
					UITownResource item = itemGO.GetComponent<UITownResource>();
					// Faction 0 towns list their production with amount 0, which the row shows as
					// balanced with its buttons disabled and which is not counted as cargo.
					int preference = mTown.factionID != 0 ? e.count : 0;
					item.Set(mTown, e.name, preference);
					if (preference > 0) ++cargoAdded;
				}

				// Items that towns demand
				foreach (var e in mTown.demand)
				{
					var itemGO = NGUITools.AddChild(grid, this.demandItem);
					itemGO.name = e.name;
					UITownResource item = itemGO.GetComponent<UITownResource>();
					// The negated count marks the row as a demand item.
					item.Set(mTown, e.name, -e.count);
				}

				townProduction.Reposition();
			}
		}

		if (cannotMarket)
		{
			townInventory.gameObject.SetActive(false);
			lowLevelLabel.gameObject.SetActive(true);
		}
		else
		{
			lowLevelLabel.gameObject.SetActive(false);
			townInventory.gameObject.SetActive(true);
		}

		// Remove children of the quest panel
		{
			GameObject grid = townQuests.gameObject;
			Transform t = townQuests.transform;
			NGUITools.DestroyChildren(t);

			int questsAdded = 0;

			if (cannotMarket)
			{
				noQuestsLabel.enabled = true;
			}
			else
			{
				var quests = mTown.quests;
				int reputation = MyPlayer.GetReputation(mTown.factionID);

				for (int i = 0; i < quests.size; ++i)
				{
					var e = quests[i];
					// Only valid quests whose available value is 0 are listed.
					if (!e.isValid || e.available != 0) continue;

					// Quest requires more reputation than the player has? Skip it
					if (reputation < e.data.GetChild<int>("reputation", 0))
						continue;

					// Pirate town and not a pirate quest? Ignore it
					if (mTown.factionID == 0 && e.data.GetChild<int>("available", 1) > 0) continue;

					// Non-pirate town and a pirate quest? Ignore it
					if (mTown.factionID != 0 && e.data.GetChild<int>("available", 1) < 0) continue;

					var itemGO = NGUITools.AddChild(grid, this.questItem);
					itemGO.name = e.data.name;
					UIQuestListing item = itemGO.GetComponent<UIQuestListing>();
					item.Set(mTown, e);
					++questsAdded;
				}
			}

			// The generator is seeded from the server time and the town, so that it
			// produces the same results on every machine.
			uint rs = (uint)((TNManager.serverTime / 1000L) / 60L + (long)(ulong)mTown.tno.uid);
			RandomGenerator rg = new RandomGenerator(rs);

			// Rumors
			int rumorsAdded = 0;
			int repRank = MyPlayer.GetReputationRank(mTown.factionID);

			// A reputation rank below 0 shows no rumors and leaves the rumor label unchanged.
			if (repRank > -1)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				// The higher the reputation, the more rumors we show, and the higher the chance
				// its going to be with the best profit.

				int rumorCount = 1 + Mathf.Min(repRank, 4);
				float bestChance = repRank * 0.2f;

				mExcludeProduction.Clear();
				mExcludeDemand.Clear();

				for (int i = 0; i < rumorCount; ++i)
				{
					string res;
					GameTown source, target;
					int profit;

					// Even odds between a rumor about this town's surplus and one about its
					// demand; if the chosen side finds nothing, the other side is tried before the
					// rumor is skipped.
					if (rg.value < 0.5f)
					{
						source = mTown;

						if (rg.value < bestChance)
						{
							if (GetBestProductionProfit(mTown, out res, out target, out profit)) mExcludeProduction.Add(res);
							else
							{
								target = mTown;
								if (rg.value < bestChance)
								{
									if (GetBestDemandProfit(mTown, out res, out source, out profit)) mExcludeDemand.Add(res);
									else continue;
								}
								else
								{
									if (GetRandomDemandProfit(rg, mTown, out res, out source, out profit)) mExcludeDemand.Add(res);
									else continue;
								}
							}
						}
						else
						{
							if (GetRandomProductionProfit(rg, mTown, out res, out target, out profit)) mExcludeProduction.Add(res);
							else
							{
								target = mTown;
								if (rg.value < bestChance)
								{
									if (GetBestDemandProfit(mTown, out res, out source, out profit)) mExcludeDemand.Add(res);
									else continue;
								}
								else
								{
									if (GetRandomDemandProfit(rg, mTown, out res, out source, out profit)) mExcludeDemand.Add(res);
									else continue;
								}
							}
						}
					}
					else
					{
						target = mTown;

						if (rg.value < bestChance)
						{
							if (GetBestDemandProfit(mTown, out res, out source, out profit)) mExcludeDemand.Add(res);
							else
							{
								source = mTown;
								if (rg.value < bestChance)
								{
									if (GetBestProductionProfit(mTown, out res, out target, out profit)) mExcludeProduction.Add(res);
									else continue;
								}
								else
								{
									if (GetRandomProductionProfit(rg, mTown, out res, out target, out profit)) mExcludeProduction.Add(res);
									else continue;
								}
							}
						}
						else
						{
							if (GetRandomDemandProfit(rg, mTown, out res, out source, out profit)) mExcludeDemand.Add(res);
							else
							{
								source = mTown;
								if (rg.value < bestChance)
								{
									if (GetBestProductionProfit(mTown, out res, out target, out profit)) mExcludeProduction.Add(res);
									else continue;
								}
								else
								{
									if (GetRandomProductionProfit(rg, mTown, out res, out target, out profit)) mExcludeProduction.Add(res);
									else continue;
								}
							}
						}
					}

					string txt;

					// Higher ranks favour rumor texts 3 to 5 over texts 0 to 2; ranks 4 and up use
					// only 3 to 5.
					if (repRank < 2)
					{
						txt = Localization.Get("Rumor Cargo " + rg.Range(3));
					}
					else if (repRank == 2)
					{
						if (rg.value < 0.3f)
							txt = Localization.Get("Rumor Cargo " + (3 + rg.Range(3)));
						else
							txt = Localization.Get("Rumor Cargo " + rg.Range(3));
					}
					else if (repRank == 3)
					{
						if (rg.value < 0.7f)
							txt = Localization.Get("Rumor Cargo " + (3 + rg.Range(3)));
						else
							txt = Localization.Get("Rumor Cargo " + rg.Range(3));
					}
					else
					{
						txt = Localization.Get("Rumor Cargo " + (3 + rg.Range(3)));
					}

					txt = txt.Replace("%RES%", Localization.Get(res));
					txt = txt.Replace("%SOURCE%", source.name);
					txt = txt.Replace("%TARGET%", target.name);
					txt = txt.Replace("%PROFIT%", GameTools.FormatGold(profit, false, true));

					if (sb.Length != 0) sb.Append("\n\n");
					sb.Append("* ");
					sb.Append(txt);
					++rumorsAdded;
				}

				if (sb.Length == 0)
				{
					rumors.text = Localization.Get("None available");
				}
				else
				{
					rumors.text = sb.ToString();
				}
			}

			cargoCount.text = cargoAdded.ToString();
			itemCount.text = mTown.inventory.size.ToString();
			// One vault child is not counted; the count never drops below 0.
			vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 1).ToString();
			rumorCount.text = rumorsAdded.ToString();
			questCount.text = questsAdded.ToString();

			noQuestsLabel.enabled = (questsAdded == 0);
			townQuests.Reposition();
		}
	}

	static bool GetRandomProductionProfit (RandomGenerator rg, GameTown town, out string resName, out GameTown demandTown, out int profit)
	{
		profit = 0;
		resName = null;
		demandTown = null;

		float mult = GameZone.rewardMultiplier;
		var list = new TNet.List<TownResource>();

		// Collect the candidate resources
		for (int a = 0; a < town.production.size; ++a)
		{
			TownResource res = town.production[a];

			// Excluded resource
			if (mExcludeProduction.Contains(res.name)) continue;

			// Invalid resource
			if (res == null || res.count < 1) continue;

			// This town doesn't offer the specified resource
			int prod = town.GetFinalProductionOffer(res.name, mult);
			if (prod == 0) continue;

			list.Add(res);
		}

		if (list.size == 0) return false;

		// Picks a random candidate, so a random rumor may show a loss and then return false even
		// when another candidate would have made a profit.
		TownResource sel = list[rg.Range(list.size)];

		// Price not acceptable at all
		int price = town.GetFinalProductionOffer(sel.name, mult);
		if (price == 0) return false;

		// No town wants the specified resource
		demandTown = GetRandomDemand(rg, sel.name, mult);
		if (demandTown == null) return false;

		resName = sel.name;
		// Profit is the best sale price somewhere else minus the buying price here.
		profit = demandTown.GetFinalDemandOffer(sel.name, mult) - price;
		return profit > 0;
	}

	static GameTown GetRandomDemand (RandomGenerator rg, string resName, float mult)
	{
		var list = new TNet.List<GameTown>();

		for (int b = 0, bmax = GameTown.list.size; b < bmax; ++b)
		{
			GameTown t = GameTown.list[b];
			int demand = t.GetFinalDemandOffer(resName, mult);
			if (demand > 0) list.Add(t);
		}

		return (list.size == 0) ? null : list[rg.Range(list.size)];
	}

	static bool GetRandomDemandProfit (RandomGenerator rg, GameTown town, out string resName, out GameTown productionTown, out int profit)
	{
		profit = 0;
		resName = null;
		productionTown = null;

		float mult = GameZone.rewardMultiplier;
		var list = new TNet.List<TownResource>();

		// Collect the candidate resources
		for (int a = 0; a < town.demand.size; ++a)
		{
			TownResource res = town.demand[a];

			// Excluded resource
			if (mExcludeDemand.Contains(res.name)) continue;

			// Invalid resource
			if (res == null || res.count < 1) continue;

			// There is no demand in this town for the specified resource
			int demand = town.GetFinalDemandOffer(res.name, mult);
			if (demand == 0) continue;

			list.Add(res);
		}

		if (list.size == 0) return false;

		TownResource sel = list[rg.Range(list.size)];

		// Town doesn't want this item
		int price = town.GetFinalDemandOffer(sel.name, mult);
		if (price == 0) return false;

		// No town produces the specified resource
		productionTown = GetRandomProduction(rg, sel.name, mult);
		if (productionTown == null) return false;

		resName = sel.name;
		profit = price - productionTown.GetFinalProductionOffer(sel.name, mult);
		return profit > 0;
	}

	static GameTown GetRandomProduction (RandomGenerator rg, string resName, float mult)
	{
		var list = new TNet.List<GameTown>();

		for (int b = 0, bmax = GameTown.list.size; b < bmax; ++b)
		{
			GameTown t = GameTown.list[b];
			int prod = t.GetFinalProductionOffer(resName, mult);
			if (prod > 0) list.Add(t);
		}

		return (list.size == 0) ? null : list[rg.Range(list.size)];
	}

	/// <summary>
	/// Find the surplus resource with the highest possible profit to be made somewhere in the world.
	/// </summary>

	static bool GetBestProductionProfit (GameTown town, out string resName, out GameTown demandTown, out int bestProfit)
	{
		bestProfit = 0;
		resName = null;
		demandTown = null;

		float mult = GameZone.rewardMultiplier;

		// Select the most profitable item
		for (int a = 0; a < town.production.size; ++a)
		{
			TownResource res = town.production[a];

			// Excluded resource
			if (mExcludeProduction.Contains(res.name))
				continue;

			// Invalid resource
			if (res == null || res.count < 1) continue;

			// This town doesn't offer the specified resource
			int prod = town.GetFinalProductionOffer(res.name, mult);
			if (prod == 0) continue;

			GameTown dt;
			int demand = GetBestDemand(res.name, out dt, mult);
			if (demand == 0 || dt == null) continue;

			// How much gold is the player going to make off this item?
			int profit = demand - prod;

			// This is the best profit so far
			if (bestProfit < profit)
			{
				resName = res.name;
				demandTown = dt;
				bestProfit = profit;
			}
		}

		return (demandTown != null) && (bestProfit > 0);
	}

	/// <summary>
	/// Find the most optimal demand for the resource and determine how much gold is going to be paid for it.
	/// </summary>

	static int GetBestDemand (string resName, out GameTown bestTown, float mult)
	{
		bestTown = null;
		// Returns 0 with a null town when nowhere has a demand, and callers treat 0 as "no buyer".
		int bestDemand = 0;

		for (int b = 0, bmax = GameTown.list.size; b < bmax; ++b)
		{
			GameTown t = GameTown.list[b];
			int demand = t.GetFinalDemandOffer(resName, mult);

			if (demand == 0) continue;

			// Highest demand on this item so far
			if (demand > bestDemand)
			{
				bestTown = t;
				bestDemand = demand;
			}
		}

		return (bestTown != null) ? bestDemand : 0;
	}

	/// <summary>
	/// Determine which demanded resource yields the greatest profits.
	/// </summary>

	static bool GetBestDemandProfit (GameTown town, out string resName, out GameTown productionTown, out int bestProfit)
	{
		bestProfit = 0;
		resName = null;
		productionTown = null;

		float mult = GameZone.rewardMultiplier;

		// Select the most profitable item
		for (int a = 0; a < town.demand.size; ++a)
		{
			TownResource res = town.demand[a];

			// Excluded resource
			if (mExcludeDemand.Contains(res.name))
				continue;

			// Invalid resource
			if (res == null || res.count < 1) continue;

			// This town doesn't actually want the specified resource
			int demand = town.GetFinalDemandOffer(res.name, mult);
			if (demand == 0) continue;

			GameTown pt;
			int prod = GetBestProduction(res.name, out pt, mult);
			if (prod == 0 || pt == null) continue;

			// How much gold is the player going to make off this item?
			int profit = demand - prod;

			// This is the best profit so far
			if (bestProfit < profit)
			{
				resName = res.name;
				productionTown = pt;
				bestProfit = profit;
			}
		}

		return (productionTown != null) && (bestProfit > 0);
	}

	/// <summary>
	/// Find the cheapest production of the resource and determine how much gold it is going to cost.
	/// </summary>

	static int GetBestProduction (string resName, out GameTown bestTown, float mult)
	{
		bestTown = null;
		// Starts at int.MaxValue so the first non-zero price always wins; returns 0 if no town
		// produces the resource.
		int bestProd = int.MaxValue;

		for (int b = 0, bmax = GameTown.list.size; b < bmax; ++b)
		{
			GameTown t = GameTown.list[b];
			int prod = t.GetFinalProductionOffer(resName, mult);

			if (prod == 0) continue;

			// Lowest price on this item so far
			if (prod < bestProd)
			{
				bestTown = t;
				bestProd = prod;
			}
		}

		return (bestTown != null) ? bestProd : 0;
	}
}
