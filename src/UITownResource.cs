/*
 * Shows one row of a town's market. Set stores the town, the resource and a signed amount
 * (positive for surplus, negative for demand, zero for balanced), works out the price and fills
 * the labels. ButtonClick then buys a new shipment into cargo for a surplus row, or sells a
 * carried shipment for a demand row, using the price and sign that Set stored. OnTooltip builds
 * its text from the same fields. Set must run first, because until then mTown is null and
 * ButtonClick returns at once.
 */
using UnityEngine;

/// <summary>
/// Town resource entry in the list of resources.
/// </summary>

public class UITownResource : MonoBehaviour
{
	public UILabel resName;
	public UILabel modifier;
	public UILabel price;
	public GameObject buySell;

	/// <summary>
	/// Stays null until Set runs, and ButtonClick tests it before doing anything.
	/// </summary>
	GameTown mTown;
	int mPrice = 350;
	/// <summary>
	/// The sign of this value decides whether ButtonClick buys, sells or only plays an error sound,
	/// and it picks the tooltip colour and wording.
	/// </summary>
	int mProduction = 1;
	string mResName = "Res0";
	string mTownName = "Some Town";
	string mResText = "Some Resource";

	string localizedResource { get { return Localization.Get(mResName); } }

	string surplusDemandText
	{
		get
		{
			if (mProduction > 0) return Localization.Get("Surplus Res");
			else if (mProduction < 0) return Localization.Get("Demand Res");
			else return Localization.Get("Balanced Res");
		}
	}

	string diplomacyText
	{
		get
		{
			// With no player ship the modifier is taken as 1, which returns null so that no
			// diplomacy line is added. A modifier of 1.2 reads as 20 percent worse, and 0.85 reads
			// as 15 percent better.
			float mod = (MyPlayer.myShip != null) ? MyPlayer.GetPriceModifier(mTown.factionID) : 1.0f;
			if (mod == 1f) return null;

			if (mod > 1f)
			{
				string warning = Localization.Get("worse");
				return Localization.Format("Price Adjustment", Mathf.RoundToInt((mod - 1f) * 100f), "[c][990000]" + warning + "[-][/c]", Localization.Get("Fac" + mTown.factionID));
			}
			else
			{
				string discount = Localization.Get("better");
				return Localization.Format("Price Adjustment", Mathf.RoundToInt((1f - mod) * 100f), "[c][006600]" + discount + "[-][/c]", Localization.Get("Fac" + mTown.factionID));
			}
		}
	}

	/// <summary>
	/// Set the resource using the specified data.
	/// </summary>

	public void Set (GameTown town, string resource, int amount, bool ignoreQuest = false)
	{
		mTown = town;
		mTownName = town.name;
		mResName = resource;
		mProduction = amount;

		PlayerItem pi = null;
		float multiplier = GameZone.rewardMultiplier;

		// For a demand row, a shipment the player carries may have a "Level" stat. That level
		// replaces the zone reward multiplier, so the offer matches the level at which ButtonClick
		// loaded the cargo. pi is also kept for the price label further down.
		if (amount < 0)
		{
			// If there is a shipment item of this resource, see what the multiplier is
			pi = MyPlayer.FindShipmentItem(resource);

			if (pi != null)
			{
				int requiredLevel = pi.GetStat("Level", -1);
				if (requiredLevel != -1) multiplier = GameConfig.GetRewardMultiplier(requiredLevel);
			}
		}

		// Demand item
		if (amount < 0)
		{
			mPrice = town.GetFinalDemandOffer(resource, multiplier);
		}
		// Surplus (supply) item
		else if (amount > 0)
		{
			mPrice = town.GetFinalProductionOffer(resource, multiplier);

			if (!ignoreQuest)
			{
				// An active trade quest for this resource cuts the surplus price by 15 percent, so
				// 400 becomes 340. ButtonClick charges this reduced mPrice.
				var q = MyPlayer.GetQuest<QuestTrade>(mResName);

				if (q != null)
				{
					// Discount due to "Trading --" quests
					mPrice = Mathf.RoundToInt(mPrice * 0.85f);
				}
			}
		}
		else
		{
			mPrice = 0;
		}

		mResText = localizedResource;
		resName.text = mResText;

		// A negative amount already carries its minus sign, so -2 shows as red "-2", while a
		// positive 2 shows as green "2" with no plus.
		if (amount < 0)
			modifier.text = "[c][990000]" + amount;
		else if (amount > 0)
			modifier.text = "[c][006600]" + amount;
		else
			modifier.text = "(x)";

		// A balanced row shows a text instead of a price. If a shipment is carried, the offer is
		// compared with the gold paid for it. For example, paid 300 and offered 350 shows green "+
		// 350 +", and an offer below 300 shows red minus marks.
		if (amount == 0)
		{
			price.text = " " + Localization.Get("Balanced");
		}
		else if (pi != null)
		{
			// If the player has a shipment for this resource already, show the "turn a profit" text instead
			if (mPrice < pi.gold)
				price.text = "[c][990000]- " + GameTools.FormatGold(mPrice, false, false) + " -";
			else
				price.text = "[c][006600]+ " + GameTools.FormatGold(mPrice, false, false) + " +";
		}
		else
		{
			price.text = GameTools.FormatGold(mPrice, false, true);
		}
		// Only the UIButton components on the buySell object itself are read, and they are
		// disabled on balanced rows.
		UIButton[] buttons = buySell.GetComponents<UIButton>();

		foreach (UIButton button in buttons)
		{
			button.isEnabled = (amount != 0);
		}
	}

	/// <summary>
	/// Clicking on the buy/sell button should result in the appropriate action being taken.
	/// </summary>

	public void ButtonClick ()
	{
		if (mTown == null)
		{
			return;
		}
		else if (mProduction < 0)
		{
			// Selling needs a carried shipment of this resource. mTown.Sell returns a positive
			// value when the town accepts it, and profit is measured against the gold paid. For
			// example, paid 200 and got 261 gives a profit of 61, which is 30.5 percent and earns
			// the profit bonus, while 260 gives exactly 30 and does not.
			var shipment = MyPlayer.FindShipmentByResource(mResName);

			if (shipment != null)
			{
				PlayerItem item = shipment.Get<PlayerItem>();
				int bonus = mTown.Sell(item);

				if (bonus > 0)
				{
					int profit = bonus - item.gold;
					float perc = 100f * profit / item.gold;
					// The shipment leaves the equipment only after an accepted sale, followed by a
					// sync and a slot refresh.
					MyPlayer.equipment.RemoveChild(shipment.name);
					MyPlayer.Sync();
					UIItemSlot.UpdateSlot(shipment.name);

					if (profit < 0)
					{
						string msg = Localization.Format("Sold Loss", item.name, GameTools.FormatGold(-profit, true, true), (-perc).ToString("N0"));
						UIStatusBar.Show(msg);
					}
					else
					{
						if (perc > 30f)
						{
							 MyPlayer.CompleteBonus(Quest.Bonus.Profit, true);
						}
						string msg = Localization.Format("Sold Profit", item.name, GameTools.FormatGold(profit, true, true), perc.ToString("N0"));
						UIStatusBar.Show(msg);
					}
				}
				else
				{
					UIStatusBar.Show(Localization.Format("Shipment not needed", mTown.name, Localization.Get(mResName)));
					NGUITools.PlaySound(GameAudio.instance.error);
				}
			}
			else
			{
				UIStatusBar.Show(Localization.Format("Shipment not found", Localization.Get(mResName)));
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (mProduction > 0)
		{
			int askingPrice = mPrice;

			TNet.DataNode node = MyPlayer.FindEmptyCargoSlot();
			QuestTrade trade = MyPlayer.GetQuest<QuestTrade>(mResName);

			// The purchase goes ahead with no free slot only when a trade quest exists, because a
			// slot is searched for again after that quest completes.
			if (node == null && trade == null)
			{
				UIStatusBar.ShowLocalized("No cargo space", 3f);
				NGUITools.PlaySound(GameAudio.instance.error);
				return;
			}

			// Gold is taken before the quest path checks for a slot, so if no slot appears the
			// same askingPrice is handed back.
			if (MyPlayer.Buy(askingPrice))
			{
				// If there is a trade quest for this item, complete it immediately
				if (trade != null)
				{
					trade.Complete();

					// Find a new empty slot to add the item to
					node = MyPlayer.FindEmptyCargoSlot();

					// The player doesn't have room for this item -- refund the gold
					if (node == null)
					{
						MyPlayer.ModifyResource("gold", askingPrice, false);
						NGUITools.PlaySound(GameAudio.instance.error);
						return;
					}
				}

				// Town production is reduced only once the purchase is committed.
				mTown.ReduceProduction(mResName);

				PlayerItem item = new PlayerItem();
				item.name = Localization.Format("Shipment of", Localization.Get(mResName));
				item.info = Localization.Format("Loaded in", mTownName);
				item.gold = askingPrice;
				item.type = "Shipment";
				// The shipment stores its resource as a stat and the current challenge level as
				// "Level", which Set later reads back. Its gold records the price paid, which
				// selling compares against.
				item.SetStat(mResName, 1);
				item.SetStat("Level", GameZone.challengeLevel);

				UIStatusBar.Show(Localization.Format("Bought Item", item.name, GameTools.FormatGold(askingPrice, true, true)));

				if (GameAudio.instance != null)
				{
					NGUITools.PlaySound(GameAudio.instance.buy);
				}
				node.value = item;
				UIItemSlot.UpdateSlot(node.name);
				MyPlayer.saveNeeded = true;
				MyPlayer.Sync();
			}
		}
		else
		{
			// Balanced rows cannot be traded.
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	void OnTooltip (bool show)
	{
		if (show)
		{
			string res = localizedResource;

			if (mProduction > 0)
			{
				string text = Localization.Format("Surplus Info", mTownName, res);

				string diplomacy = diplomacyText;
				if (!string.IsNullOrEmpty(diplomacy)) text += "\n\n" + diplomacy;

				// Quest discount
				if (MyPlayer.GetQuest<QuestTrade>(mResName) != null) text += "\n\n" + Localization.Get("Discount15");

				// The nearest buyer is named only if the player has discovered it. Distance is
				// scaled by 0.1 and shown to one decimal, so a flat distance of 235 shows as
				// "23.5".
				GameTown demand = GameTown.FindClosestDemand(mResName, mTown.dockPos);

				if (demand != null && demand.discoveredByPlayer)
				{
					string dist = (GameTools.GetFlatDistance(mTown.dockPos, demand.dockPos) * 0.1f).ToString("N1");
					text += "\n\n" + Localization.Format("X Exported to", localizedResource, demand.name, dist);
				}
				else
				{
					text += "\n\n" + Localization.Format("No demand", localizedResource);
				}

				UIGameTooltip.Show("Item - Crates", Color.Lerp(Color.green, Color.white, 0.5f), res, surplusDemandText, text);
			}
			else if (mProduction < 0)
			{
				string text = Localization.Format("Demand Info", mTownName, res);

				string diplomacy = diplomacyText;
				if (!string.IsNullOrEmpty(diplomacy)) text += "\n\n" + diplomacy;

				GameTown prod = GameTown.FindClosestProduction(mResName, mTown.dockPos);

				// When no town produces the resource, the configured climates are listed if any
				// exist. A producer the player has not discovered gets "No source" instead.
				if (prod == null)
				{
					string climates = GameConfig.GetResourceClimates(mResName);

					if (!string.IsNullOrEmpty(climates))
					{
						text += "\n\n" + Localization.Format("Found in", localizedResource) + climates;
					}
				}
				else if (prod.discoveredByPlayer)
				{
					string dist = (GameTools.GetFlatDistance(mTown.dockPos, prod.dockPos) * 0.1f).ToString("N1");
					text += "\n\n" + Localization.Format("X Imported from", localizedResource, prod.name, dist);
				}
				else
				{
					text += "\n\n" + Localization.Format("No source", localizedResource);
				}

				UIGameTooltip.Show("Item - Crates", Color.Lerp(Color.red, Color.white, 0.5f), res, surplusDemandText, text);
			}
			else
			{
				string text = Localization.Format("Balanced Info", mTownName, res);
				UIGameTooltip.Show("Item - Crates", Color.white, res, surplusDemandText, text);
			}
		}
		else
		{
			UIGameTooltip.Hide();
		}
	}
}
