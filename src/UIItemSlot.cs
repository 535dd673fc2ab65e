using TNet;
using UnityEngine;

/// <summary>
/// Script attached to item slots in the UI that actually maps to a specific location of the player's data.
/// </summary>

[RequireComponent(typeof(UIItemIcon))]
public class UIItemSlot : UIDragDropContainer
{
	/// <summary>
	/// Shared by every slot; loaded from Resources on first need, so a failed load is retried on
	/// each refresh until it succeeds.
	/// </summary>
	static public GameObject prefab;

	/// <summary>
	/// Optional preview placed on top of the icon when there is no icon drawn.
	/// </summary>

	public UIWidget preview;

	/// <summary>
	/// Which type of item is allowed in this slot.
	/// </summary>

	public string typeRestriction;

	/// <summary>
	/// Declaration order matters: Compare sorts by this enum first, so vault slots sort after all
	/// other categories.
	/// </summary>
	public enum Category
	{
		Equipment,
		Inventory,
		TownInventory,
		TownVault,
	}

	/// <summary>
	/// Which category this item slot represents.
	/// </summary>

	public Category category = Category.Inventory;

	/// <summary>
	/// Where in the category the slot's item should be placed.
	/// </summary>

	public string slotName = "0";

	// Item icon that's currently linked to this slot
	[System.NonSerialized] GameObject mGO;
	[System.NonSerialized] UIItemIcon mIcon;
	[System.NonSerialized] bool mStarted = false;
	/// <summary>
	/// Sibling index captured in Start; used as the secondary sort key so vault slots fill in their
	/// on-screen order.
	/// </summary>
	[System.NonSerialized] int mIndex = 0;

	// List of all item slots
	static public List<UIItemSlot> list = new List<UIItemSlot>();

	/// <summary>
	/// True while any enabled vault slot exists, since slots only stay in the list between OnEnable
	/// and OnDisable.
	/// </summary>
	static public bool isVaultVisible
	{
		get
		{
			for (int i = 0; i < list.size; ++i)
			{
				UIItemSlot isl = list[i];
				if (isl.category == Category.TownVault) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns the first empty vault slot in category-then-sibling order, or null when every vault
	/// slot holds an item or none is enabled.
	/// </summary>
	static public UIItemSlot GetEmptyVaultSlot ()
	{
		// Sort the list first to make sure they are in the right order
		list.Sort(Compare);

		for (int i = 0; i < list.size; ++i)
		{
			UIItemSlot isl = list[i];
			if (isl.category == Category.TownVault && isl.item == null)
				return isl;
		}
		return null;
	}

	/// <summary>
	/// List comparison function.
	/// </summary>

	static int Compare (UIItemSlot a, UIItemSlot b)
	{
		int val = a.category.CompareTo(b.category);
		if (val != 0) return val;
		return a.mIndex.CompareTo(b.mIndex);
	}

	/// <summary>
	/// Find the specified item and update it's state.
	/// </summary>

	static public void UpdateSlot (string name)
	{
		// Only the first slot with a matching name is refreshed; names are assumed unique across
		// categories.
		for (int i = 0; i < list.size; ++i)
		{
			UIItemSlot isl = list[i];

			if (isl.slotName == name)
			{
				isl.Refresh();
				return;
			}
		}
	}

	static public UIItemSlot Find (string name)
	{
		for (int i = 0; i < list.size; ++i)
		{
			UIItemSlot isl = list[i];
			if (isl.slotName == name) return isl;
		}
		return null;
	}

	/// <summary>
	/// Access the item slot's current item. Can actually result in a save operation if the item is given.
	/// </summary>

	public PlayerItem item
	{
		get
		{
			if (category == Category.TownInventory)
			{
				int val = 0;
				// A non-numeric slot name leaves val at 0, so such a slot maps to the first depot
				// entry.
				int.TryParse(slotName, out val);

				// It's possible that the player disconnected but the script is still running.
				// At that point during OnDisable the connection will have already closed. Ignore it.
				if (MyPlayer.dockedTown == null) return null;

				// Access the depot inventory
				List<PlayerItem> inventory = MyPlayer.dockedTown.inventory;
				// Depot slots past the end of the town inventory read as empty rather than
				// throwing.
				return (val < inventory.size) ? inventory[val] : null;
			}
			else if (category == Category.TownVault)
			{
				// Vault items are keyed by slot name, not by index.
				return MyPlayer.vault.GetChild<PlayerItem>(slotName);
			}
			else
			{
				// In order to maintain the ability to drag and drop items between slots, we always need to try to load the item
				DataNode cat = TNManager.playerDataNode.GetChild(category.ToString());
				return (cat != null) ? cat.GetChild<PlayerItem>(slotName) : null;
			}
		}
		set
		{
			// Assigning to a depot slot sells the item; there is no way to place or clear an item
			// here directly.
			if (category == Category.TownInventory)
			{
				int val = 0;
				int.TryParse(slotName, out val);

				// It's possible that the player disconnected but the script is still running.
				// At that point during OnDisable the connection will have already closed. Ignore it.
				if (MyPlayer.dockedTown == null) return;

				// Access the depot inventory
				List<PlayerItem> inventory = MyPlayer.dockedTown.inventory;

				// If the inventory already contains this item, that means we already sold it
				if (inventory.Contains(value)) return;

				// Do the selling logic
				MyPlayer.dockedTown.Sell(value);
			}
			else if (category == Category.TownVault)
			{
				// Setting the value to 'null' effectively deletes it
				if (value == null) MyPlayer.vault.RemoveChild(slotName);
				else MyPlayer.vault.SetChild(slotName, value);
			}
			else
			{
				// Store the item in the data node
				DataNode cat = TNManager.playerDataNode.GetChild(category.ToString(), true);
				// Assigning null here stores a null child rather than removing it, unlike the
				// vault branch.
				cat.SetChild(slotName, value);
			}
			// Every assignment redraws this slot's icon, including depot sales that return early
			// only when the town is missing.
			Refresh();
		}
	}

	/// <summary>
	/// Remember the transform and finalize initialization.
	/// </summary>

	protected override void Start ()
	{
		// Must happen before base.Start and Refresh so the index is valid for any sort that
		// follows.
		mIndex = transform.GetSiblingIndex();
		mStarted = true;
		// Inventory slot objects are renamed to their slot name, so they can be found by name in
		// the hierarchy.
		if (category == Category.Inventory) name = slotName;
		base.Start();
		Refresh();
	}

	/// <summary>
	/// Listen for player updates.
	/// </summary>

	void OnEnable ()
	{
		list.Add(this);
		// Skipped before Start so the first refresh happens once the index and name are set up.
		if (mStarted) Refresh();
		MyPlayer.onSync += Refresh;
		GameTown.onChange += OnTownRefresh;
	}

	/// <summary>
	/// Stop listening for player updates.
	/// </summary>

	void OnDisable ()
	{
		list.Remove(this);
		MyPlayer.onSync -= Refresh;
		GameTown.onChange -= OnTownRefresh;
	}

	void OnTownRefresh (GameTown t)
	{
		// Other towns' changes are ignored, and only depot slots redraw on a town change.
		if (t == MyPlayer.dockedTown && category == Category.TownInventory) Refresh();
	}

	/// <summary>
	/// Validate the existance of the item icon. If it doesn't exist, create it.
	/// </summary>

	public void Refresh ()
	{
		PlayerItem it = item;

		// Cargo slots are hidden, not disabled, when their index is at or past the ship's cargo
		// capacity.
		if (category != Category.TownInventory
			&& category != Category.TownVault
			&& slotName.StartsWith("Cargo") && slotName.Length > 5)
		{
			int maxSlots = MyPlayer.cargoSlots;
			// Reads only the single character after "Cargo", so this works for slots Cargo0 to
			// Cargo9; e.g. "Cargo3" gives 3, shown when cargoSlots is 4 or more.
			int slot = slotName[5] - '0';
			GetComponent<UIRect>().alpha = (slot < maxSlots) ? 1f : 0f;
		}

		if (it != null)
		{
			if (mGO == null)
			{
				if (prefab == null)
				{
					prefab = Resources.Load<GameObject>("Prefabs/Item Icon");

					if (prefab == null)
					{
						Debug.LogError("Unable to load 'Prefabs/Item Icon'", this);
						return;
					}
				}

				// The icon is created once and reused; only its item and slot are updated on later
				// refreshes.
				mGO = NGUITools.AddChild(gameObject, prefab);
				mIcon = NGUITools.AddMissingComponent<UIItemIcon>(mGO);
			}

			mIcon.item = it;
			mIcon.slot = this;
			mIcon.Refresh();
		}
		else if (mGO != null)
		{
			// It's imperative that we destroy our reference here otherwise it references stale data
			mIcon = null;
			NGUITools.Destroy(mGO);
			mGO = null;
		}
	}

	/// <summary>
	/// Check to see if this item can be put into this slot.
	/// </summary>

	public bool CanEquip (PlayerItem item)
	{
		// A null item always fits, which lets a swap move an item into an empty slot.
		if (item == null) return true;
		// Shipments can only go into cargo slots, whatever the slot's category.
		if (item.type == "Shipment") return typeRestriction == "Cargo";

		if (category == Category.TownInventory)
		{
			if (MyPlayer.dockedTown == null) return false;

			// A zero-value item cannot be sold
			return MyPlayer.dockedTown.GetTownBuyPrice(item.gold) > 0;
		}
		else if (category == Category.TownVault)
		{
			if (MyPlayer.dockedTown == null) return false;
			// Cargo stays out of the vault even while docked.
			if (item.type == "Cargo") return false;
			return true;
		}
		else
		{
			if (category == Category.Equipment)
			{
				// Equipping is blocked in combat, and the status message shows every time this
				// check runs during combat.
				if (MyPlayer.myShip != null && MyPlayer.myShip.isInCombat)
				{
					UIStatusBar.ShowLocalized("Not combat skill", 2f);
					return false;
				}
			}

			// If this item can't be equipped, no need to check further
			if (category == Category.Equipment)
			{
				if (!item.meetsLevelRequirement
					|| !item.hasRequiredMods
					|| item.boundToAnother) return false;
			}
		}

		// An empty restriction accepts any type that passed the category checks above.
		if (string.IsNullOrEmpty(typeRestriction)) return true;
		return typeRestriction == item.type;
	}

	/// <summary>
	/// Equip the specified item. Returns the item that was swapped out (castoff) so the caller class can determine what to do with it.
	/// </summary>

	public PlayerItem Equip (PlayerItem newItem)
	{
		// Returning the same item tells the caller nothing changed and it keeps the item.
		if (!CanEquip(newItem)) return newItem;
		PlayerItem wasItem = item;

		if (category == Category.TownInventory)
		{
			// Items equipped into the town inventory are considered to be sold
			if (MyPlayer.dockedTown.Sell(newItem) > 0)
			{
				MyPlayer.saveNeeded = true;
				return null;
			}
			return newItem;
		}
		else
		{
			item = newItem;

			if (category == Category.Equipment)
			{
				MyPlayer.Sync();
				Effect.CreatePlayerEffects();
			}

			// Update the number in the town vault
			if (category == Category.TownVault && UITown.isVisible && UITown.instance != null && UITown.instance.vaultCount != null)
			{
				// Shows the child count minus one, clamped at 0.
				UITown.instance.vaultCount.text = Mathf.Max(0, MyPlayer.vault != null? MyPlayer.vault.children.size - 1 : 0).ToString();
			}
		}
		MyPlayer.saveNeeded = true;
		return wasItem;
	}

	/// <summary>
	/// Show the item preview when nothing else is here.
	/// </summary>

	void Update()
	{
		if (preview != null)
		{
			// The faint preview shows while the slot is empty and also while its own icon is being
			// dragged away.
			preview.alpha = (mIcon == null || UIItemIcon.dragged == mIcon) ? 0.4f : 0f;
		}
	}

	/// <summary>
	/// Swap the specified slot's item into this one, transferring this slot's item into it.
	/// </summary>

	public bool Swap (UIItemSlot other)
	{
		if (other == null) return false;

		// Save the items before swapping
		PlayerItem myItem = item;
		// Both items are read before any assignment, because the item setter writes through to
		// player data right away.
		PlayerItem otherItem = other.item;

		if (category == Category.TownInventory)
		{
			// 'This' is being sold into the local inventory
			if (otherItem != null)
			{
				// Local inventory slot swaps are not allowed
				if (other.category == Category.TownInventory) return false;

				// Here we can sell the item (as long as we're in town).
				// If it works, remove it from the 'other' list. It will be removed on this end through the change event.
				if (MyPlayer.dockedTown == null) return false;

				// A zero-gold item is removed from the other slot without a sale, so it is
				// discarded.
				if (otherItem.gold == 0)
				{
					// A zero-valued item doesn't sell
					other.item = null;
				}
				else if (MyPlayer.dockedTown.Sell(otherItem) > 0)
				{
					other.item = null;
				}
				else
				{
					UIStatusBar.ShowLocalized("Too expensive", 5f);
					NGUITools.PlaySound(GameAudio.instance.error);
				}
				MyPlayer.saveNeeded = true;
				// Returns true even when the sale fails, after showing the error.
				return true;
			}
			return false;
		}
		else if (other.category == Category.TownInventory)
		{
			// 'Other' is being bought from the depot inventory
			if (myItem == null && otherItem != null && CanEquip(otherItem))
			{
				// Buying only works into an empty slot; if this slot holds an item, nothing is
				// bought.
				if (MyPlayer.dockedTown != null && MyPlayer.dockedTown.Buy(otherItem) > 0)
				{
					item = otherItem;
					MyPlayer.saveNeeded = true;
					if (category == Category.Equipment)
					{
						MyPlayer.Sync();
						Effect.CreatePlayerEffects();
					}
					return true;
				}
				return false;
			}
			return false;
		}
		else if (CanEquip(otherItem) && other.CanEquip(myItem))
		{
			item = otherItem;
			other.item = myItem;

			if (category == Category.Equipment || other.category == Category.Equipment)
			{
				// Achievements use the item as it is after the swap, in whichever slot is
				// equipment.
				if (category == Category.Equipment) MyPlayer.UnlockEquipmentAchievements(item);
				else if (other.category == Category.Equipment) MyPlayer.UnlockEquipmentAchievements(other.item);

				MyPlayer.saveNeeded = true;
				MyPlayer.Sync();
				Effect.CreatePlayerEffects();
			}
			MyPlayer.saveNeeded = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Forward the click message to the item.
	/// </summary>

	void OnClick ()
	{
		if (mIcon != null) mIcon.OnClick();
	}

	/// <summary>
	/// Forward the tooltip message to the item.
	/// </summary>

	void OnTooltip (bool show)
	{
		if (mIcon != null) mIcon.OnTooltip(show);
	}

	/// <summary>
	/// Highlight the button in the appropriate state.
	/// </summary>

	void OnHover (bool isOver)
	{
		if (mIcon != null)
		{
			UIButton btn = mIcon.GetComponent<UIButton>();
			if (btn != null) btn.SetState(isOver ? UIButtonColor.State.Hover : UIButtonColor.State.Normal, false);
		}
	}

	/// <summary>
	/// Show the context menu for this item icon.
	/// </summary>

	public void ShowContextMenu ()
	{
		if (mIcon != null)
		{
			mIcon.ShowContextMenu();
		}
	}

	/// <summary>
	/// Start dragging the item in this slot.
	/// </summary>

	public void StartDragging ()
	{
		if (mIcon != null)
		{
			// A second press while something is being dragged drops that drag instead of starting
			// a new one.
			if (UIItemIcon.dragged != null)
			{
				UIItemIcon.dragged.StopDragging(null);
			}
			else
			{
				mIcon.StartDragging();
			}
		}
	}
}
