/*
 * Drives one item icon in an inventory-style slot. Refresh draws the item's sprite, symbol texture
 * or pennant, plus its name, caption and town price. ShowInfo builds the hover tooltip, and
 * ShowContextMenu fills the shared popup list, whose chosen entry OnPopupItem carries out. OnClick
 * routes each click by modifier key and control scheme to a shortcut action, a drop, the menu or a
 * drag. Dragging is tracked through the static dragged field and through global UICamera click and
 * mouse-move handlers, which StartDragging adds and OnDragDropRelease removes.
 */
using System;
using UnityEngine;
using TNet;

/// <summary>
/// Script that manages an item slot's icon and text.
/// </summary>

public class UIItemIcon : UIDragDropItem
{
	/// <summary>
	/// The icon currently being dragged; OnDragDropStart sets it and OnDragDropRelease clears it.
	/// While it is set, a plain click on another icon drops the dragged item there instead of
	/// starting a new drag.
	/// </summary>
	public static UIItemIcon dragged = null;
	/// <summary>
	/// Frame number of the last accepted click, shared by every icon, so OnClick and OnGenericClick
	/// together act at most once per frame.
	/// </summary>
	static int mLastClick = 0;

	/// <summary>
	/// Sprite used for the icon.
	/// </summary>

	public UISprite icon;
	/// <summary>
	/// Optional widgets; the code null-checks each one before use, so any of them may be left
	/// unassigned.
	/// </summary>
	public UIWidget background;
	public UILabel title;
	public UILabel caption;
	public UILabel price;
	public UITexture tex;
	public UITexture pennantMask;
	public UITexture pennantRGB;

	/// <summary>
	/// Item associated with this slot.
	/// </summary>

	PlayerItem mItem;

	/// <summary>
	/// Slot that owns this icon. Its category decides prices, menu entries and shortcut actions,
	/// and most actions do nothing or play the error sound when it is null.
	/// </summary>
	[NonSerialized] public UIItemSlot slot;
	/// <summary>
	/// Touch delta captured when a drag starts; OnMove adds it once to the first movement and then
	/// zeros it.
	/// </summary>
	[NonSerialized] Vector2 mOffset = Vector2.zero;

	/// <summary>
	/// Item associated with this slot.
	/// </summary>

	public PlayerItem item
	{
		get
		{
			return mItem;
		}
		set
		{
			// Redraws only when a different item is assigned; assigning the same item again does
			// nothing.
			if (mItem != value)
			{
				mItem = value;
				Refresh();
			}
		}
	}

	int itemQuality
	{
		get
		{
			// Treats a missing item or a quality of 0 as 10, e.g. quality 0 gives 10 and quality
			// 12 gives 12.
			return mItem == null || mItem.quality == 0 ? 10 : mItem.quality;
		}
	}

	/// <summary>
	/// Builds the base description. Dye, Paint and Symbol get a fixed localized text, Flag gets
	/// nothing, and every other type gets stat text. With mentionTP it adds a red requirement line
	/// when the player has fewer talent points than a nonzero requirement, e.g. a requirement of 40
	/// with 30 points. Quest tooltip text follows after a blank line, and literal backslash-n
	/// sequences become real newlines at the end.
	/// </summary>
	static string GetItemDescription (PlayerItem item, PlayerItem compareTo, bool mentionTP)
	{
		string desc = string.Empty;
		
		if (item.type == "Dye") desc = Localization.Get("Dye Info");
		else if (item.type == "Paint") desc = Localization.Get("Paint Info");
		else if (item.type == "Symbol") desc = Localization.Get("Symbol Info");
		else if (item.type != "Flag") desc = GameTools.GetItemStats(item, compareTo);

		if (mentionTP)
		{
			int reqTP = item.talentPointRequirement;

			if (reqTP != 0 && reqTP > MyPlayer.talentPoints)
			{
				desc += "\n[c][990000]- " + Localization.Format("Requires") + " (TP) " + reqTP + "[-][/c]";
			}
		}

		Quest qt = MyPlayer.GetQuest(item);
		if (qt != null)
		{
			string text = qt.extraTooltipText;

			if (!string.IsNullOrEmpty(text))
			{
				if (!string.IsNullOrEmpty(desc)) desc += "\n\n";
				desc += text;
			}
		}
		return desc.Replace("\\n", "\n");
	}

	/// <summary>
	/// Tooltip body for this icon: a price and salvage line, a right-click tip, then the static
	/// description compared with compareTo, and finally a red warning for missing mods or a bound
	/// item.
	/// </summary>
	string GetItemDescription (PlayerItem compareTo)
	{
		int gold = mItem.gold;
		var salvage = string.Empty;

		// A price is shown only when gold is nonzero, a slot exists, and the player is docked or
		// the item is a Shipment. Docked non-shipments use the town price for the slot's category;
		// a shipment away from town keeps its raw gold, e.g. 500.
		if (gold != 0 && slot != null)
		{
			if (MyPlayer.dockedTown != null || item.type == "Shipment")
			{
				if (MyPlayer.dockedTown != null && item.type != "Shipment")
				{
					if (slot.category == UIItemSlot.Category.TownInventory)
					{
						gold = MyPlayer.dockedTown.GetTownSellPrice(gold);
					}
					else
					{
						gold = MyPlayer.dockedTown.GetTownBuyPrice(gold);
					}
				}
				salvage = GameTools.FormatGold(gold, false, true) + "  ";
			}
		}

		// salvageText may be null, which concatenation treats as empty; TrimEnd removes the two
		// spaces left after the price.
		salvage += salvageText;
		salvage = salvage.TrimEnd();

		// The right-click tip appears only under mouse control and never for town vault slots.
		if (slot != null && UICamera.currentScheme == UICamera.ControlScheme.Mouse && slot.category != UIItemSlot.Category.TownVault)
		{
			if (!string.IsNullOrEmpty(salvage)) salvage += "\n\n";
			salvage += Localization.Get("RC Tip");
		}

		string text = GetItemDescription(mItem, compareTo, true);

		if (!string.IsNullOrEmpty(salvage))
		{
			if (!string.IsNullOrEmpty(text)) text += "\n\n";

			// Players who cannot evaluate items see a generic sellable text in place of the price
			// and salvage values.
			if (MyPlayer.canEvaluateItems)
			{
				text += salvage;
			}
			else text += Localization.Get("Sellable Item");
		}

		// Missing mods take precedence; the bound warning appears only when the required mods are
		// present.
		if (!mItem.hasRequiredMods)
		{
			if (!string.IsNullOrEmpty(text)) text += "\n\n";
			text += NGUIText.EncodeColor(Localization.Get("Mod mismatch 1"), Color.red);
		}
		else if (mItem.boundToAnother)
		{
			if (!string.IsNullOrEmpty(text)) text += "\n\n";
			text += NGUIText.EncodeColor(Localization.Get("Bound item"), Color.red);
		}

		return text.Replace("\\n", "\n");
	}

	string salvageText
	{
		get
		{
			// Salvage exists only for items that have salvage data, have their required mods and
			// are not bound to another player. Otherwise the value is null, which ShowContextMenu
			// reads as no Salvage entry.
			return (item.salvage != null && item.hasRequiredMods && !item.boundToAnother) ? GameTools.FormatResources(item.salvage) : null;
		}
	}

	string iconSprite
	{
		get
		{
			// Falls back to the crates sprite name when the item has no icon, then passes that
			// name to the atlas's GetRandomSprite. The result is written back to mItem.icon, so
			// later reads start from the chosen sprite.
			string i = (mItem == null || string.IsNullOrEmpty(mItem.icon)) ? "Item - Crates" : mItem.icon;
			mItem.icon = icon.atlas.GetRandomSprite(i);
			return mItem.icon;
		}
	}

	/// <summary>
	/// Update the visual.
	/// </summary>

	public void Refresh()
	{
		// An empty slot draws and clears nothing, so the widgets keep their previous state.
		if (mItem == null) return;

		// Picks one of three display modes: a symbol texture, a pennant texture for a flag that
		// has info and no attachables, or the atlas sprite for everything else. Each mode hides
		// the widgets that belong to the other modes.
		bool isSymbol = (mItem.type == "Symbol");
		bool isFlag = (mItem.type == "Flag");
		// Dye and Paint sprites are tinted with the color parsed from their info string. Other
		// sprites are reset to white, so a reused icon loses any old tint.
		bool isDye = !isSymbol && (mItem.type == "Dye" || mItem.type == "Paint");

		if (isSymbol)
		{
			if (icon != null) icon.spriteName = string.Empty;

			if (tex != null)
			{
				tex.mainTexture = ShipCloth.GetSymbol(mItem.info);
				tex.gameObject.SetActive(true);
			}

			if (pennantRGB != null) pennantRGB.gameObject.SetActive(false);
			if (pennantMask != null) pennantMask.gameObject.SetActive(false);
		}
		else if (isFlag && !string.IsNullOrEmpty(mItem.info) && (mItem.attachables == null || mItem.attachables.Length == 0))
		{
			if (tex != null) tex.gameObject.SetActive(false);
			if (icon != null) icon.spriteName = string.Empty;

			// A flag whose info ends in "RGB" uses the full-color pennant widget; any other flag
			// uses the mask widget.
			if (mItem.info.EndsWith("RGB"))
			{
				if (pennantRGB != null)
				{
					pennantRGB.mainTexture = ShipPennant.GetTexture(mItem.info);
					pennantRGB.gameObject.SetActive(true);
				}
				if (pennantMask != null) pennantMask.gameObject.SetActive(false);
			}
			else
			{
				if (pennantMask != null)
				{
					pennantMask.mainTexture = ShipPennant.GetTexture(mItem.info);
					pennantMask.gameObject.SetActive(true);
				}
				if (pennantRGB != null) pennantRGB.gameObject.SetActive(false);
			}
		}
		else
		{
			if (tex != null) tex.gameObject.SetActive(false);
			if (pennantRGB != null) pennantRGB.gameObject.SetActive(false);
			if (pennantMask != null) pennantMask.gameObject.SetActive(false);

			if (icon != null)
			{
				if (isDye)
				{
					icon.color = NGUIText.ParseColor(mItem.info);
					icon.spriteName = iconSprite;
				}
				else
				{
					icon.color = Color.white;
					icon.spriteName = iconSprite;
				}
			}
		}

		if (background != null) background.color = item.color;
		if (title != null) title.text = mItem.name;
		if (caption != null) caption.text = mItem.caption;

		if (price != null)
		{
			// Prices appear only while docked, with a slot and positive gold. Inventory items show
			// the town buy price and town items show the town sell price; in every other case the
			// label is disabled.
			if (slot != null && MyPlayer.dockedTown != null)
			{
				if (item.gold > 0 && slot.category == UIItemSlot.Category.Inventory)
				{
					price.text = MyPlayer.dockedTown.GetTownBuyPrice(item.gold).ToString();
					price.enabled = true;
				}
				else if (item.gold > 0 && slot.category == UIItemSlot.Category.TownInventory)
				{
					price.text = MyPlayer.dockedTown.GetTownSellPrice(item.gold).ToString();
					price.enabled = true;
				}
				else price.enabled = false;
			}
			else price.enabled = false;
		}
	}

	/// <summary>
	/// Ignored while a popup list is open, so the tooltip does not cover the menu.
	/// </summary>
	internal void OnTooltip (bool show)
	{
		if (UIPopupList.isOpen) return;

		if (show)
		{
			ShowInfo();
		}
		else
		{
			UIGameTooltip.Hide();
		}
	}

	void ShowInfo ()
	{
		if (mItem != null)
		{
			string desc = null;
			PlayerItem stats = null;

			// Compares the item against the equipped item of the same type, except for equipment
			// slots, untyped items and cargo. desc gets the equipped item's stats measured against
			// this item, while GetItemDescription measures this item against the equipped one.
			if (slot != null && slot.category != UIItemSlot.Category.Equipment && !string.IsNullOrEmpty(mItem.type) &&
				mItem.type != "Cargo")
			{
				stats = MyPlayer.GetEquippedItem(mItem.type);
				if (stats != null) desc = GameTools.GetItemStats(stats, mItem);
			}

			Color col;
			bool isDye = false;

			// Dye and paint tooltips take their color from the info string, matching the icon tint
			// set in Refresh.
			if (mItem.type == "Dye" || mItem.type == "Paint")
			{
				isDye = true;
				col = NGUIText.ParseColor(mItem.info);
			}
			else col = item.color;

			string text = GetItemDescription(stats);
			UIGameTooltip.Show(iconSprite, col, mItem.name, mItem.caption, text, desc, isDye);
		}
		else
		{
			Debug.LogError("No item present");
		}
	}

	internal void OnClick ()
	{
		if (!interactable || UIPopupList.isOpen || slot == null) return;
		// Drops a second click in the same frame; see mLastClick.
		if (mLastClick == Time.frameCount) return;
		mLastClick = Time.frameCount;

		// Control-click is a shortcut. From the inventory it moves the item to the vault when the
		// vault is visible, sells it when docked, or salvages and destroys it at sea. From the
		// vault it returns the item to the inventory, and from the town it buys. Any other case
		// opens the menu.
		if (UICamera.GetKey(KeyCode.LeftControl) || UICamera.GetKey(KeyCode.RightControl))
		{
			if (slot.category == UIItemSlot.Category.Inventory)
			{
				if (MyPlayer.isDocked)
				{
					if (UIItemSlot.isVaultVisible)
					{
						var vaultSlot = UIItemSlot.GetEmptyVaultSlot();

						if (vaultSlot != null)
						{
							slot.Swap(vaultSlot);
							if (UITown.isVisible)
								UITown.instance.vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 1).ToString();
							NGUITools.PlaySound(GameAudio.instance.transferItem);
							// The item has left this slot, so the hover highlight is cleared by
							// hand.
							OnHover(false);
						}
						else NGUITools.PlaySound(GameAudio.instance.error);

					}
					else
					{
						Sell();
						OnHover(false);
					}
				}
				else
				{
					// Salvage resources are granted only for usable, unbound items, but the item
					// is destroyed either way.
					if (item.hasRequiredMods && !item.boundToAnother) MyPlayer.AddResources(item.salvage);
					slot.Equip(null);
					NGUITools.PlaySound(GameAudio.instance.trashCan);
					OnHover(false);
				}
			}
			else if (slot.category == UIItemSlot.Category.TownVault)
			{
				// Moving an item out of the vault needs inventory space; when AddItem returns
				// false the item stays in the vault.
				if (MyPlayer.AddItem(item, false, false, false))
				{
					slot.Equip(null);
					MyPlayer.syncNeeded = true;
					MyPlayer.saveNeeded = true;
					NGUITools.PlaySound(GameAudio.instance.tap);
					OnHover(false);
				}
				else NGUITools.PlaySound(GameAudio.instance.error);

			}
			else if (slot.category == UIItemSlot.Category.TownInventory &&
				MyPlayer.dockedTown != null && MyPlayer.hasInventorySpace)
			{
				var itemCopy = item;
				// The item is added to the inventory only when the town's Buy returns a positive
				// amount.
				if (MyPlayer.dockedTown.Buy(itemCopy) > 0) MyPlayer.AddItem(itemCopy, false, false, true);
				OnHover(false);
			}
			else ShowContextMenu();
		}
		else if (UICamera.GetKey(KeyCode.LeftShift) || UICamera.GetKey(KeyCode.RightShift))
		{
			// Shift-click buys from the town, unequips from equipment, and equips from any other
			// slot.
			if (slot.category == UIItemSlot.Category.TownInventory)
			{
				if (MyPlayer.dockedTown != null && MyPlayer.hasInventorySpace)
				{
					var itemCopy = item;
					if (MyPlayer.dockedTown.Buy(itemCopy) > 0) MyPlayer.AddItem(itemCopy, false, false, true);
					OnHover(false);
				}
				else NGUITools.PlaySound(GameAudio.instance.error);

			}
			else if (slot.category == UIItemSlot.Category.Equipment)
			{
				Unequip();
			}
			else
			{
				Equip();
			}
		}
		// Drag & Drop item
		else if (dragged != null)
		{
			// A click on this icon while another icon is being dragged makes this icon the drop
			// target.
			if (dragged.CanDropOn(gameObject)) dragged.SwapWith(gameObject);
		}
		// Touch-screen devices require a simple left-click to show the context menu
		else if (UICamera.currentScheme == UICamera.ControlScheme.Touch ||
			(UICamera.currentKey == KeyCode.Mouse1 || UICamera.currentKey == KeyCode.JoystickButton0))
		{
			ShowContextMenu();
		}
		else StartDragging();
	}

	/// <summary>
	/// Returns true only when the item has at least one attachable and none of them equals script
	/// or "Lantern". For example, ["Compass", "Sextant"] with "Map" gives true, and with "Compass"
	/// gives false.
	/// </summary>
	static bool CanCombineWith (PlayerItem item, string script)
	{
		// Cannot be combined if it has no attachable scripts at all
		if (item.attachables == null) return false;
		if (item.attachables.Length < 1) return false;

		for (int i = 0, imax = item.attachables.Length; i < imax; ++i)
			if (script == item.attachables[i] || item.attachables[i] == "Lantern") return false;
		return true;
	}

	/// <summary>
	/// Show a context menu with actions based on the item.
	/// </summary>

	public void ShowContextMenu ()
	{
		// Unity's overloaded equality makes this == null true for a destroyed component, so a menu
		// requested after destruction is skipped.
		if (this == null || mItem == null || MyPlayer.ship == null || slot == null) return;
		var list = UIGameWindow.popupList;
		if (list == null) return;

		// Clear the previous list
		list.Clear();

		if (UICamera.currentScheme == UICamera.ControlScheme.Touch)
            list.AddItem(Localization.Get("Examine"), "Examine");

		// Read once here because both the bundle entry and the upgrade entries at the end depend
		// on it.
		bool canBeBundled = mItem.canBeBundled;

		// An item that lacks its mods or is bound to another player can only be given to players
		// in sight range (when canBeGiven allows it) or destroyed.
		if (!mItem.hasRequiredMods || mItem.boundToAnother)
		{
			if (mItem.canBeGiven)
			{
				// Options: Destroy, or "Give to (player)"
				var vis = MyPlayer.ship.sightRangeList;

				for (int i = 0; i < vis.size; ++i)
				{
					var obj = vis[i];
					list.AddItem(Localization.Format("Give to", obj.player.name), "GiveTo " + obj.player.netPlayer.id);
				}
			}
			list.AddItem(Localization.Get("Destroy Item"), "Destroy");
		}
		else if (slot.category == UIItemSlot.Category.Equipment)
		{
			var qt = MyPlayer.GetQuest(mItem);
			// Track is offered whenever the item's quest data names a target.
			if (mItem.quest != null && !string.IsNullOrEmpty(mItem.quest.GetChild<string>("target")))list.AddItem(Localization.Get("Track"), "Track");

			// Letters with the legacy flag advance through the "Legacy" action, which is separate
			// from quests returned by MyPlayer.GetQuest.
			if (mItem.quest != null && mItem.quest.GetChild<bool>("legacy"))
			{
				list.AddItem(Localization.Get("Advance"), "Legacy");
				list.AddItem(Localization.Get("Destroy Item"), "Destroy");
			}
			else if (qt != null)
			{
				if (qt.canAdvance) list.AddItem(Localization.Get("Advance"), "Advance");
				list.AddItem(Localization.Get("Destroy Item"), "Destroy");
			}
			else if (mItem.type != "Shipment")
			{
				list.AddItem(Localization.Get("Unequip"), "Unequip");
				if (canBeBundled)
				{
					list.AddItem(Localization.Get("Create Bundle"), "Bundle");
				}
				if (TNManager.players.size > 0) list.AddItem(Localization.Get("Share Local"), "Local");
				list.AddItem(Localization.Get("Share Global"), "Global");
			}
			else // Quest Shipment
			{
				var dt = MyPlayer.dockedTown;

				// Below the level requirement, the shipment is treated as if the player were not
				// docked.
				if (!MyPlayer.MeetsLevelRequirement(1)) dt = null;

				if (dt == null || MyPlayer.GetReaction(dt) == GameConfig.Reaction.Hostile)
				{
					list.AddItem(Localization.Get("Info"), "Info");
					list.AddItem(Localization.Get("Destroy Item"), "Destroy");
				}
				else if (mItem.stats != null && mItem.hasRequiredMods && !mItem.boundToAnother && mItem.stats.Length > 0)
				{
					// Without a Level stat the multiplier is 1; otherwise GameConfig supplies it
					// for that level.
					int level = mItem.GetStat("Level", -1);
					float levelMod = (level == -1) ? 1f : GameConfig.GetRewardMultiplier(level, false);

					// The first stat's name is the demanded good. The town's demand offer is tried
					// first, and the buy-back offer is used only when that offer is not positive.
					var demand = mItem.stats[0].name;
					int offer = dt.GetFinalDemandOffer(demand, levelMod);

					if (offer > 0)
					{
						var goldString = GameTools.FormatGold(offer, false, true);
						list.AddItem(Localization.Format("Sell Item", goldString), "Sell");
					}
					else
					{
						offer = dt.GetBuyBackOffer(demand, mItem.gold, levelMod);

						if (offer > 0)
						{
							var goldString = GameTools.FormatGold(offer, false, true);
							list.AddItem(Localization.Format("Sell Back", goldString), "Sell");
						}
						else
						{
							list.AddItem(Localization.Get("Info"), "Info");
							list.AddItem(Localization.Get("Destroy Item"), "Destroy");
						}
					}
				}
				else list.AddItem(Localization.Get("Destroy Item"), "Destroy");
			}
		}
		else if (slot.category == UIItemSlot.Category.TownInventory)
		{
			// Town inventory slot: Buy from the town
			if (MyPlayer.dockedTown != null)
			{
				int sell = mItem.gold;

				// Buying from the town uses the town's sell price for the item's gold.
				sell = MyPlayer.dockedTown.GetTownSellPrice(sell);
				var goldString = GameTools.FormatGold(sell, false, true);
				list.AddItem(Localization.Format("Buy Item", goldString), "Buy");
			}
		}
		else if (slot.category == UIItemSlot.Category.Inventory)
		{
			// Inventory slot

			if (!string.IsNullOrEmpty(mItem.type))
				list.AddItem(Localization.Get("Equip"), "Equip");

			// If it's a tool with one or more components
			if (mItem.type == "Tool" && mItem.attachables != null && mItem.attachables.Length >= 1 &&
				mItem.attachables[0] != "Lantern")
			{
				// Run through all of the attachables to see if there is a tool to combine with
				for (int i = 0, imax = mItem.attachables.Length; i < imax; ++i)
				{
					// For each attachable, the equipped tool is checked first and then every Tool
					// in the inventory. The first match adds a single Combine entry and stops the
					// search.
					var att = mItem.attachables[i];
					// Always look in the equipped tools first
					bool found = false;
					var combiner = MyPlayer.equipment.GetChild<PlayerItem>("Tool");
					// Can this item be combined with the equipped tool?
					if (combiner != null && CanCombineWith(combiner, att))
					{
						found = true;
					}
					else
					{
						// Cannot be combined with the equipped tool, look in the inventory
						var inv = MyPlayer.inventory;

						for (int n = 0; n < inv.children.size; ++n)
						{
							combiner = inv.children[n].Get<PlayerItem>(); if (combiner == null) continue;
							if (combiner.type != "Tool") continue;
							if (CanCombineWith(combiner, att)) { found = true; break; }
						}
					}

					// Found a tool that can be combined with this tool
					if (found)
					{
						list.AddItem(Localization.Get("Add to tools"), "Combine");
						break;
					}
				}
			}

			// Away from town, sell stays 0, so no Sell entry appears.
			int sell = (MyPlayer.dockedTown == null) ? 0 : mItem.gold;

			if (MyPlayer.dockedTown != null)
				sell = MyPlayer.dockedTown.GetTownBuyPrice(sell);

			// A salvageable item gets Salvage in place of Destroy; allowSell only controls whether
			// the Destroy entry is added.
			bool allowSell = true;

			if (sell > 0)
			{
				var goldString = GameTools.FormatGold(sell, false, true);
				list.AddItem(Localization.Format("Sell Item", goldString), "Sell");
			}

			string relic = salvageText;

			if (!string.IsNullOrEmpty(relic))
			{
				allowSell = false;
				// Players who cannot evaluate items see placeholder text instead of the resource
				// amounts.
				if (MyPlayer.canEvaluateItems)
				{
					list.AddItem(Localization.Format("Salvage Item", relic), "Salvage");
				}
				else list.AddItem(Localization.Format("Salvage Item", "(W)(S)(P)"), "Salvage");
			}

			// Allow the item to be given to players within visibility range
			if (mItem.quest == null)
			{
				// Items tied to quest data cannot be given.
				var vis = MyPlayer.ship.sightRangeList;

				for (int i = 0; i < vis.size; ++i)
				{
					var go = vis[i];
					if (go.player == null) continue;
					list.AddItem(Localization.Format("Give to", go.player.name), "GiveTo " + go.player.netPlayer.id);
				}
			}

			if (mItem.quest != null)
			{
				// Quest data holding a string, or nothing, marks a letter, which is examined from
				// the menu. A list of items marks a bundle, which can be equipped or unpacked.
				if (mItem.quest.value == null || mItem.quest.value is string)
				{
					// On touch, the Examine entry was already added at the top of the menu.
					if (UICamera.currentScheme != UICamera.ControlScheme.Touch)
					{
						var target = mItem.quest.Get<string>();
						if (!string.IsNullOrEmpty(target) || mItem.quest.GetChild<bool>("legacy")) list.AddItem(Localization.Get("Examine"), "Examine");
					}
				}
				else if (mItem.quest.value is List<PlayerItem>)
				{
					list.AddItem(Localization.Get("Equip Bundle"), "Equip");
					list.AddItem(Localization.Get("Unpack Bundle"), "Unpack");
				}
			}

			if (TNManager.players.size > 0) list.AddItem(Localization.Get("Share Local"), "Local");
			list.AddItem(Localization.Get("Share Global"), "Global");

			if (allowSell)
				list.AddItem(Localization.Get("Destroy Item"), "Destroy");
		}

		// Upgrades need a bundle-capable item whose level is below a third of the player's talent
		// points (e.g. 30 points allow up to level 9), and docking in a town whose townSize is
		// above 9. The talent-point option also needs more than 400 points beyond the cost.
		if (canBeBundled && mItem.level < MyPlayer.talentPoints / 3 && MyPlayer.isDocked && MyPlayer.dockedTown.townSize > 9)
		{
			int tp = mItem.talentPointsToUpgrade;
			int gold = mItem.goldToUpgrade;
			list.AddItem(Localization.Format("Upgrade using", GameTools.FormatGold(gold, false, true)), "Level Gold");

			if (MyPlayer.talentPoints > 400 + tp)
			{
				list.AddItem(Localization.Format("Upgrade using", "(TP) [c][006600]" + tp), "Level XP");
			}
		}

		// An empty list is never shown. Otherwise OnPopupItem becomes the list's only change
		// handler before the list opens.
		if (list.items.Count != 0)
		{
			EventDelegate.Set(list.onChange, OnPopupItem);
			NGUITools.PlaySound(GameAudio.instance.tap);
			list.Show();
		}
	}

	void HideContextMenu () { UIPopupList.Close(); }

	/// <summary>
	/// Sells through the docked town, and only from inventory or equipment slots. A positive offer
	/// empties the slot and reports the result; any other offer leaves the item in place.
	/// </summary>
	bool Sell ()
	{
		if (slot == null || slot.category != UIItemSlot.Category.Inventory && slot.category != UIItemSlot.Category.Equipment)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			return false;
		}

		var dt = MyPlayer.dockedTown;
		if (dt == null) return false;

		int offer = dt.Sell(item);

		if (offer > 0)
		{
			slot.Equip(null);
			if (item.type == "Shipment")
			{
				// Shipments report profit against their gold value. For example, gold 100 sold for
				// 140 is a profit of 40, or 40%, which passes the 30% bonus mark; a sale at 80
				// reports a loss of 20 at 20%.
				int profit = offer - item.gold;
				float percent = 100f * profit / (float)item.gold;
				if (profit < 0)
				{
					string message = Localization.Format("Sold Loss", item.name, GameTools.FormatGold(-profit, true, true), (-percent).ToString("N0"));
					UIStatusBar.Show(message);
				}
				else
				{
					if (percent > 30f)
					{
						MyPlayer.CompleteBonus(Quest.Bonus.Profit, true, null);
					}

					string message = Localization.Format("Sold Profit", item.name, GameTools.FormatGold(profit, true, true), percent.ToString("N0"));
					UIStatusBar.Show(message);
				}
			}
			else
			{
				UIStatusBar.Show(Localization.Format("Sold Item", item.name, GameTools.FormatGold(offer, true, true)));
			}
			return true;
		}
		else
		{
			// A failed shipment sale only plays the error sound; other items also show a status
			// message.
			if (item.type != "Shipment") UIStatusBar.ShowLocalized("Too expensive", 5f);
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		return false;
	}

	/// <summary>
	/// Carries out the chosen popup entry. The command string comes from the entry's data and falls
	/// back to its displayed value. Choices up to Level Gold work at any time, while the later ones
	/// are refused when the ship is in combat.
	/// </summary>
	void OnPopupItem ()
	{
		var dt = MyPlayer.dockedTown;
		string choice = (UIPopupList.current.data as string) ?? UIPopupList.current.value;

		// Something chosen
		if (choice == "Destroy")
		{
			slot.Equip(null);
			NGUITools.PlaySound(GameAudio.instance.trashCan, 0.2f);
		}
		else if (choice == "Info")
		{
			if (item.type == "Shipment" && item.hasRequiredMods && !item.boundToAnother)
			{
				string demand = Localization.Get(item.stats[0].name);

				if (dt == null)
				{
					string message = Localization.Format("Shipment Info", demand, GameTools.FormatGold(item.gold, true, true));
					UIStatusBar.Show(message, 4f);
					NGUITools.PlaySound(GameAudio.instance.error);
				}
				else
				{
					string message = Localization.Format("Shipment not needed", dt.name, demand);
					UIStatusBar.Show(message, 4f);
					NGUITools.PlaySound(GameAudio.instance.error);
				}
			}
		}
		else if (choice == "Buy")
		{
			// The isDocked property shows the must-be-docked message itself when it returns false.
			if (isDocked)
			{
				var itemCopy = item;
				if (dt.Buy(itemCopy) > 0)
				{
					MyPlayer.AddItem(itemCopy, false, false, true);
				}
			}
		}
		else if (choice == "Sell")
		{
			Sell();
		}
		else if (choice == "Salvage")
		{
			if (item.hasRequiredMods && !item.boundToAnother) MyPlayer.AddResources(item.salvage);
			slot.Equip(null);
		}
		else if (choice == "Track")
		{
			Quest qt = MyPlayer.GetQuest(item);
			if (qt != null) qt.Track();
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
		else if (choice == "Bundle")
		{
			var bundle = MyPlayer.CreateBundle();

			if (bundle != null)
			{
				MyPlayer.AddItem(bundle, true, false, true);
				MyPlayer.Sync();
			}
		}
		else if (choice == "Unpack")
		{
			if (mItem.quest != null && mItem.quest.value is List<PlayerItem>)
			{
				var list = mItem.quest.value as List<PlayerItem>;

				// Unpacking needs one free inventory space per bundled item, e.g. 3 items need 3
				// spaces; otherwise nothing is added.
				if (MyPlayer.countInventorySpace < list.size)
				{
					UIStatusBar.ShowLocalized("Inventory full", 1f);
					NGUITools.PlaySound(GameAudio.instance.error);
				}
				else
				{
					for (int i = 0; i < list.size; ++i)
						MyPlayer.AddItem(list[i], false, false, true);

					NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
					// The bundle's slot is emptied only after all of its items have been added.
					slot.Equip(null);
				}
			}
		}
		else if (choice == "Local" || choice == "Global")
		{
			// Builds a chat line: the colored name, then a type, quality and TP suffix, then the
			// description flattened onto one line.
			string invString = "[c][" + NGUIText.EncodeColor(item.color) + "]" + item.name + "[-][/c]";

			if (!string.IsNullOrEmpty(mItem.type))
			{
				string lang = Localization.Get(mItem.type == "Special" ? "Special Item" : mItem.type);
				// Quality above 10 shows the bonus, e.g. 13 gives " (+3 Tool"; quality 10 shows
				// just the type. The TP part closes the parenthesis when the item has a level;
				// otherwise it is closed directly when quality is at least 10.
				if (mItem.quality > 10)
				{
					invString += " (+" + (mItem.quality - 10) + " " + lang;
				}
				else if (mItem.quality == 10) invString += " (" + Localization.Get(lang);

				if (mItem.level != -1)
				{
					invString += ", (TP) " + mItem.talentPointRequirement + ")";
				}
				else if (mItem.quality >= 10) invString += ")";
			}

			string desc = GetItemDescription(mItem, null, false);

			if (!string.IsNullOrEmpty(desc))
			{
				// The two color codes in the description are replaced, e.g. the 990000 of the TP
				// requirement line becomes ff0000.
				desc = desc.Replace("006600", "99ff00");
				desc = desc.Replace("990000", "ff0000");
				invString += ": " + desc;
			}

			// Newlines, whether doubled or escaped, become comma separators, and leftover ", - "
			// and ":, " pairs are tidied, e.g. "Name: A\n- B" becomes "Name: A, B".
			invString = invString.Replace("\n\n", "\n");
			invString = invString.Replace("\n", ", ");
			invString = invString.Replace("\\n", ", ");
			invString = invString.Replace(", - ", ", ");
			invString = invString.Replace(":, ", ": ");

			if (choice == "Local")
			{
				GameChat.SendLocal(invString, false);
			}
			else
			{
				GameChat.SendGlobal(invString, false);
			}
		}
		// GiveTo player
		else if (choice.StartsWith("GiveTo "))
		{
			// The menu entry is "GiveTo " followed by the player id. The seven-character prefix is
			// cut off and the rest parsed, e.g. "GiveTo 42" gives 42.
			var suffix = choice.Substring(7).Trim();

			int id = 0;

			if (int.TryParse(suffix, out id))
			{
				var gp = GamePlayer.Find(id);

				if (gp != null)
				{
					// The clone goes to the recipient while the item leaves this slot, and the
					// player is saved right away.
					var giveCopy = item.Clone();

					// Reduce the item's level to the recipient's level
					if (MyPlayer.talentPoints >= 250 && giveCopy.level > gp.level) giveCopy.MakeLevel(gp.level);
					// Anonymous players send 0 as the sender id instead of their own id.
					gp.GiveItem(giveCopy, (MyPlayer.isAnonymous ? 0 : TNManager.playerID));
					slot.Equip(null);
					MyPlayer.Save(true);
					NGUITools.PlaySound(GameAudio.instance.transferItem);
				}
				else
				{
					NGUITools.PlaySound(GameAudio.instance.error);
				}
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (choice == "Level XP")
		{
			// The upgrade happens only if spending the talent points succeeds, and it sets the
			// item to the player's level. Equipped items sync at once; others are only marked for
			// saving. Level Gold works the same way with gold.
			if (MyPlayer.SpendTalentPoints(item.talentPointsToUpgrade))
			{
				item.MakeLevel(MyPlayer.level);
				if (slot.category == UIItemSlot.Category.Equipment)
					MyPlayer.Sync();
				MyPlayer.saveNeeded = true;
				NGUITools.PlaySound(GameAudio.instance.buy);
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (choice == "Level Gold")
		{
			if (MyPlayer.Buy(item.goldToUpgrade))
			{
				item.MakeLevel(MyPlayer.level);
				if (slot.category == UIItemSlot.Category.Equipment)
					MyPlayer.Sync();
				MyPlayer.saveNeeded = true;
				NGUITools.PlaySound(GameAudio.instance.buy);
			}
		}
		// The remaining actions are not allowed while in combat
		else if (MyPlayer.ship != null && MyPlayer.ship.isInCombat)
		{
			UIStatusBar.ShowLocalized("Not combat skill", 2f);
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else if (choice == "Combine")
		{
			// pit starts as the equipped tool and node as its equipment node. If that tool cannot
			// take one of the item's attachables, the inventory is searched, and node moves to the
			// first Tool there that can, which ends the search.
			var node = MyPlayer.equipment.GetChild("Tool");
			var pit = (node != null) ? node.Get<PlayerItem>() : null;

			foreach (var att in item.attachables)
			{
				if (pit == null || !CanCombineWith(pit, att))
				{
					node = null;
					var inv = MyPlayer.inventory;

					for (int i = 0; i < inv.children.size; ++i)
					{
						var child = inv.children[i];
						pit = child.Get<PlayerItem>(); if (pit == null) continue;
						if (pit.type != "Tool") continue;
						if (CanCombineWith(pit, att)) { node = child; break; }
					}
					if (node != null) break;
				}
			}

			// The matched tool is replaced in place by a new "Captain Tools" item. It carries both
			// tools' attachables, the higher of the two qualities and a bullet list of parts, and
			// this item's slot is cleared.
			if (pit != null && node != null)
			{
				var scripts = new List<string>();
				foreach (var script in pit.attachables) scripts.Add(script, true);
				foreach (var script in item.attachables) scripts.Add(script, true);

				var captainTools = new PlayerItem();
				captainTools.name = Localization.Get("Captain Tools");
				captainTools.info = Localization.Get("Captain Tools Info");
				captainTools.attachables = scripts.ToArray();
				captainTools.type = "Tool";
				captainTools.icon = "Item - Crates";
				captainTools.quality = Mathf.Max(item.quality, pit.quality);

				var parts = new TNet.List<string>();
				string[] clist;
				// Each info string is split on bullet markers and its first piece is skipped, e.g.
				// "Kit\n- Compass\n- Map" contributes Compass and Map. Both tool names are listed
				// too, except a name equal to the new item's name.
				clist = item.info.Split(new string[] { "\n- " }, System.StringSplitOptions.RemoveEmptyEntries);

				for (int i = 1; i < clist.Length; ++i) parts.Add(clist[i].Trim(), true);
				clist = pit.info.Split(new string[] { "\n- " }, System.StringSplitOptions.RemoveEmptyEntries);

				for (int i = 1; i < clist.Length; ++i) parts.Add(clist[i].Trim(), true);

				parts.Add(item.name, true);
				parts.Add(pit.name, true);

				for (int i = 0; i < parts.size; ++i)
				{
					var str = parts[i];
					if (str != captainTools.name) captainTools.info += "\n- " + str;
				}
				// Assigning the node's value replaces the matched tool, whether it sits in the
				// equipment or the inventory.
				node.value = captainTools;
				slot.Equip(null);
				MyPlayer.Sync();
				Effect.CreatePlayerEffects();
				MyPlayer.saveNeeded = true;
				NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
			}
			else NGUITools.PlaySound(GameAudio.instance.error);
		}
		else if (choice == "Unequip")
		{
			Unequip();
		}
		else if (choice == "Equip")
		{
			Equip();
		}
		else if (choice == "Examine")
		{
			// Opening a letter
			if (mItem.quest != null && (!string.IsNullOrEmpty(mItem.quest.Get<string>()) || mItem.quest.GetChild<bool>("legacy")))
			{
				// A letter opens only in the open world and needs a free cargo slot; both checks
				// return before anything changes.
				if (GameZone.regionType != GameZone.RegionType.World)
				{
					UIStatusBar.ShowLocalized("Not in instance");
					NGUITools.PlaySound(GameAudio.instance.error);
					return;
				}

				var dn = MyPlayer.FindEmptyCargoSlot();

				if (dn == null)
				{
					UIStatusBar.ShowLocalized("No cargo space");
					NGUITools.PlaySound(GameAudio.instance.error);
					return;
				}

				var tgt = item.quest.Get<string>();

				// Targeted letter
				if (!string.IsNullOrEmpty(tgt))
				{
					// A letter with a target becomes a shipment in cargo at once, with step -1,
					// and leaves the inventory slot.
					item.type = "Shipment";
					item.quest.SetChild("step", -1);
					dn.value = item;
					slot.item = null;
					MyPlayer.syncNeeded = true;
					MyPlayer.Sync();
				}
				else // Random letter
				{
					GameTown target;

					// A letter without a target is sent to a random town; when no town is
					// available, the error sound plays and nothing changes.
					if ((target = GetRandomTown()) == null)
					{
						NGUITools.PlaySound(GameAudio.instance.error);
						return;
					}

					if (string.IsNullOrEmpty(item.quest.Get<string>()))
					{
						Steam.UnlockAchievement("Chain Quest", true);
						// Create a quest
						item.quest = new DataNode("Quest", "QuestDelivery");
						// The letter becomes a chained legacy delivery quest whose source and
						// target are the chosen town and whose step is 0; it is renamed, described
						// and marked for saving and syncing.
						if (GameWorld.region != null) item.quest.SetChild("region", GameWorld.region.id);
						item.quest.SetChild("source", target.name);
						item.quest.SetChild("target", target.name);
						item.quest.SetChild("chained", true);
						item.quest.SetChild("legacy", true);
						item.quest.SetChild("step", 0);
						item.name = Localization.Get("Opened Letter");
						item.info = Localization.Get("Random Quest").Replace("%TARGET%", target.name);
						MyPlayer.saveNeeded = true;
						MyPlayer.syncNeeded = true;
					}

					// When docked, the current town replaces the source.
					if (MyPlayer.dockedTown != null) item.quest.SetChild("source", MyPlayer.dockedTown.name);

					// Generate a new description for the letter
					var rnd = new RandomGenerator();
					// The seed changes only every 60000 units of server time, so reopening the
					// letter within that window shows the same message text.
					rnd.SetSeed((uint)(TNManager.serverTime / 60000));
					var msg = Localization.Get("RndQuest" + rnd.Range(4)).Replace("%TARGET%", target.name);
					msg = msg.Replace("%TARGET%", item.quest.GetChild<string>("target"));
					msg = msg.Replace("%SOURCE%", item.quest.GetChild<string>("source"));

					UIDialogWindow.Show(item.name, msg, null, null, delegate
					{
						// The cargo slot is looked up again when the dialog is accepted, because
						// the earlier one may have been filled in the meantime.
						var dn2 = MyPlayer.FindEmptyCargoSlot();

						if (dn2 == null)
						{
							UIStatusBar.ShowLocalized("No cargo space");
							NGUITools.PlaySound(GameAudio.instance.error);
							return;
						}

						NGUITools.PlaySound(GameAudio.instance.acceptQuest);
						dn2.value = item;
						slot.item = null; // Drag it out of the inventory slot
						item.type = "Shipment";
						// Accepting sets step 1, where a targeted letter gets -1.
						item.quest.SetChild("step", 1);
						MyPlayer.syncNeeded = true;
						MyPlayer.Sync();
					}, null);
				}
			}
			else ShowInfo();
		}
		else if (choice == "Advance")
		{
			var qt = MyPlayer.GetQuest(item);

			// On a successful advance, the quest's cached target is reset and tracked again, and
			// the icon is redrawn.
			if (qt != null && qt.Advance())
			{
				qt.ResetCachedTarget();
				qt.Track();

				NGUITools.PlaySound(GameAudio.instance.questComplete);
				Refresh();
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (choice == "Legacy")
		{
			// Legacy letters advance only after the quest has marked itself complete; the flag is
			// cleared again as the step goes up.
			if (!item.quest.GetChild<bool>("complete"))
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				return;
			}

			int step = item.quest.GetChild<int>("step");
			var type = item.quest.Get<string>();
			string lastSource;

			// The docked town becomes the new source; away from town, the stored source is reused
			// for the message.
			if (dt != null)
			{
				lastSource = dt.name;
				item.quest.SetChild("source", lastSource);
			}
			else lastSource = item.quest.GetChild<string>("source");

			item.quest.SetChild("step", ++step);
			item.quest.SetChild("complete", false);

			// prob picks the next stage of a delivery: below 0.6 another town, from 0.6 to below
			// 0.9 a pirate, otherwise a wreck, e.g. 0.75 gives a pirate.
			float prob = GameConfig.random.value;

			if (type == "QuestDelivery")
			{
				if (prob < 0.6f)
				{
					// Target a different town
					var tgt = GetRandomTown();
					item.quest.value = "QuestDelivery";
					item.quest.SetChild("target", tgt.name);
					item.info = Localization.Get("Random Quest").Replace("%TARGET%", tgt.name);

					var msg = Localization.Get("RndTown" + GameConfig.random.Range(4));
					msg = msg.Replace("%TARGET%", tgt.name);
					msg = msg.Replace("%SOURCE%", lastSource);

					NGUITools.PlaySound(GameAudio.instance.questComplete);
					UIDialogWindow.Show(item.name, msg);
				}
				else if (prob < 0.9f)
				{
					// Send the player to deal with pirates
					var tgt = GameConfig.GenerateUniqueShipName(null);
					var msg = Localization.Get("RndPirate" + GameConfig.random.Range(4));
					msg = msg.Replace("%SOURCE%", lastSource);
					msg = msg.Replace("%TARGET%", tgt);
					item.info = Localization.Get("Random Pirate").Replace("%TARGET%", tgt);
					// A challenge level below 7 gets a pirate quest; 7 and above gets a small
					// boss.
					if (GameZone.challengeLevel < 7) item.quest.value = "QuestPirate";
					else item.quest.value = "QuestSmallBoss";
					item.quest.SetChild("target", tgt);
					NGUITools.PlaySound(GameAudio.instance.questComplete);
					UIDialogWindow.Show(item.name, msg);
				}
				else
				{
					// Turn this letter into a treasure hunt letter
					item.quest.value = "QuestWreck";
					item.quest.RemoveChild("target");
					item.info = Localization.Get("Random Wreck");
					var msg = Localization.Get("RndWreck" + GameConfig.random.Range(4));
					NGUITools.PlaySound(GameAudio.instance.questComplete);
					UIDialogWindow.Show(item.name, msg);
				}
			}
			else if (type == "QuestPirate" || type == "QuestSmallBoss")
			{
				// Turn this letter into a treasure hunt letter
				item.quest.value = "QuestWreck";
				// A finished pirate or boss stage always leads to a wreck.
				item.quest.RemoveChild("target");
				item.info = Localization.Get("Random Wreck");
				var msg = Localization.Get("RndWreck" + GameConfig.random.Range(4));
				NGUITools.PlaySound(GameAudio.instance.questComplete);
				UIDialogWindow.Show(item.name, msg);
			}
			else if (type == "QuestWreck")
			{
				// The gold reward is step × reward multiplier × 25, rounded, e.g. step 3 at
				// multiplier 2 gives 150. The loot argument is 11 plus a quarter of the step
				// capped at 3, e.g. step 6 gives 12 and step 12 or more gives 14.
				MyPlayer.ModifyResource("gold", Mathf.RoundToInt(step * GameZone.rewardMultiplier * 25f), true);
				var treasure = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, 11 + Mathf.Min(3, step / 4), null);
				MyPlayer.AddItem(treasure, true, false, true);
				NGUITools.PlaySound(GameAudio.instance.questComplete);
				UIStatusBar.Show(Localization.Format("Recovered", treasure.name));

				// Dispose of the letter
				item.quest = null;
				// The letter leaves the slot once its quest data is dropped.
				slot.item = null;
			}

			var qt = MyPlayer.GetQuest(item);

			if (qt != null)
			{
				// The quest tracker is invalidated when the letter has been used up.
				qt.isValid = (item.quest != null);
				qt.ResetCachedTarget();
				qt.Track();
			}
			MyPlayer.syncNeeded = true;
			MyPlayer.Sync();
		}
	}

	/// <summary>
	/// Acts as a check with feedback: when the player is not docked, it shows the status message
	/// and plays the error sound before returning false.
	/// </summary>
	bool isDocked
	{
		get
		{
			if (!MyPlayer.isDocked)
			{
				UIStatusBar.ShowLocalized("Must be docked", 2f);
				NGUITools.PlaySound(GameAudio.instance.error);
				return false;
			}
			return true;
		}
	}

	void Equip ()
	{
		// Unusable or bound items cannot be equipped, and nothing happens unless the player is
		// docked.
		if (slot == null || item == null || !item.hasRequiredMods || item.boundToAnother) return;

		if (isDocked)
		{
			// Equipping a bundle first puts the new bundle from CreateBundle into this slot, then
			// equips the bundled items.
			if (mItem.quest != null && mItem.quest.value is List<PlayerItem>)
			{
				var bundle = MyPlayer.CreateBundle();
				var list = mItem.quest.value as List<PlayerItem>;
				slot.item = bundle;
				slot.Refresh();

				MyPlayer.EquipItems(list, true);
				NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
			}
			else
			{
				// EquipItem returns the item to show in this slot; getting back the slot's own
				// item means nothing was equipped.
				var equipped = MyPlayer.EquipItem(mItem, null, true, false);

				if (equipped == slot.item)
				{
					NGUITools.PlaySound(GameAudio.instance.error);
				}
				else
				{
					slot.item = equipped;
					NGUITools.PlaySound(GameAudio.instance.tap);
					MyPlayer.Sync();
				}
			}
        }
	}

	void Unequip ()
	{
		if (slot == null || slot.item == null) return;

		if (isDocked)
		{
			// The slot must allow being emptied and the inventory must take the item before the
			// equipment slot is cleared.
			if (!slot.CanEquip(null))
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else if (MyPlayer.AddItem(slot.item, false, false, true))
			{
				slot.Equip(null);
				NGUITools.PlaySound(GameAudio.instance.tap);
			}
			else
			{
				UIStatusBar.ShowLocalized("Inventory full", 1f);
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
	}

	/// <summary>
	/// Picks a random town other than the docked one, trying up to 100 times and returning null if
	/// every try lands on the docked town. With a single town, that town is returned even when
	/// docked; with no towns, the result is null.
	/// </summary>
	static GameTown GetRandomTown ()
	{
		if (GameTown.list == null || GameTown.list.size == 0) return null;
		if (GameTown.list.size == 1) return GameTown.list[0];

		for (int i = 0; i < 100; ++i)
		{
			var t = GameTown.list[GameConfig.random.Range(GameTown.list.size)];
			if (t != MyPlayer.dockedTown) return t;
		}
		return null;
	}

	/// <summary>
	/// Global click handler, active during a drag, that finishes the drag at the clicked object or
	/// sends the item back.
	/// </summary>
	void OnGenericClick (GameObject go)
	{
		if (!this) return;

		// Ignore the click if we're targeting some other UI element
		if (go != null && go.GetComponent<UIDragDropItem>() != null) return;

		// Android and iOS devices end up generating extra clicks, so ignore them
		if (mLastClick == Time.frameCount) return;
		mLastClick = Time.frameCount;

		// If we cannot drop the item here (or there is nothing to drop onto), return it to its original position.
		if (!CanDropOn(go)) go = null;
		StopDragging(go);
	}

	public override void StartDragging ()
	{
		mOffset = (UICamera.currentTouch != null) ? UICamera.currentTouch.delta : Vector2.zero;

		// Handlers are added only when no icon is being dragged, and OnDragDropRelease removes
		// them.
		if (dragged == null)
		{
			NGUITools.PlaySound(GameAudio.instance.tap);
			UICamera.onClick += OnGenericClick;
			UICamera.onMouseMove += OnMove;
			base.StartDragging();
		}
	}

	protected override void OnDragDropStart ()
	{
		// Set before the base call so other icons see this drag at once.
		dragged = this;
		base.OnDragDropStart();
	}

	/// <summary>
	/// Moves the icon by the mouse delta plus the one-time start offset, scaled by the root's pixel
	/// size adjustment.
	/// </summary>
	void OnMove (Vector2 delta)
	{
		if (!this) return;
		mTrans.localPosition += (Vector3)((delta + mOffset) * mRoot.pixelSizeAdjustment);
		mOffset = Vector2.zero;
	}

	/// <summary>
	/// Left empty so the base drag movement is not applied; the position follows OnMove instead.
	/// </summary>
	protected override void OnDrag (Vector2 delta)
	{
	}

	/// <summary>
	/// Looks for a UIItemSlot on the target or its parents and asks whether that slot accepts this
	/// item.
	/// </summary>
	bool CanDropOn (GameObject target)
	{
		var obj = (target != null) ? target.GetComponentInParent<UIItemSlot>() : null;

		return obj != null && obj.CanEquip(item);
	}

	bool SwapWith (GameObject target)
	{
		var obj = (target != null) ? target.GetComponentInParent<UIItemSlot>() : null;

		if (slot != null && obj != null)
		{
			// Any swap into or out of equipment needs docking; isDocked reports the failure.
			if (slot.category == UIItemSlot.Category.Equipment || obj.category == UIItemSlot.Category.Equipment)
			{
				if (!isDocked) return false;
			}

			if (obj.Swap(slot))
			{
				if (UITown.isVisible)
					UITown.instance.vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 1).ToString();
				NGUITools.PlaySound(GameAudio.instance.tap);
				return true;
			}
		}

		NGUITools.PlaySound(GameAudio.instance.error);
		return false;
	}

	/// <summary>
	/// Removes the global handlers first, performs the swap here and clears dragged. The base gets
	/// no target, and the icon then snaps back to its slot's origin.
	/// </summary>
	protected override void OnDragDropRelease (GameObject target)
	{
		UICamera.onMouseMove -= OnMove;
		UICamera.onClick -= OnGenericClick;
		SwapWith(target);
		dragged = null;
		base.OnDragDropRelease(null);
		transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Sets every UIButton on the slot to hover or normal; OnClick calls it with false to clear the
	/// highlight after an item has moved.
	/// </summary>
	void OnHover (bool isOver)
	{
		if (slot == null) return;
		UIButton[] buttons = slot.GetComponents<UIButton>();
		for (int i = 0; i < buttons.Length; ++i) buttons[i].SetState(isOver ? UIButtonColor.State.Hover : UIButtonColor.State.Normal, false);
	}
}
