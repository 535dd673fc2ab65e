using UnityEngine;

/// <summary>
/// The region's town pieces: the town window the game window links (name and rename, the tabs of
/// goods, items, quests, ships, rumours and the vault), the player's equipment and inventory
/// slots, the tooltip, and the prefabs the window fills its lists with (the good, quest and ship
/// rows and the item icon).
/// </summary>

static public class RegionTown
{
	/// <summary>
	/// The ship's equipment slots: each named after the type it takes, but for the two paints, the
	/// two dyes and the cargo hold.
	/// </summary>

	static readonly string[] mEquipment = new string[] { "Hull", "Sails", "Cannons", "Ammo", "Crew", "Captain",
		"Specialist", "Tool", "Special", "Paint0", "Paint1", "Dye0", "Dye1", "Symbol", "Flag" };

	/// <summary>
	/// Cargo slots: as many as the largest hold (slots past the ship's hold are hidden).
	/// </summary>

	const int mCargoSlots = 5;

	/// <summary>
	/// Creates the pieces under the region's UI root and links the town window to the game window.
	/// </summary>

	static public void Build (GameObject root)
	{
		UIGameWindow gw = root.GetComponentInChildren<UIGameWindow>(true);

		// The player's equipment and inventory, always shown
		GameObject inv = (gw.inventory != null) ? gw.inventory : Ui.Child(root, "Inventory");
		GameObject eq = Ui.Child(inv, "Equipment");
		eq.transform.localPosition = new Vector3(-450f, 300f, 0f);
		for (int i = 0; i < mEquipment.Length; ++i) Slot(eq, UIItemSlot.Category.Equipment, mEquipment[i], mEquipment[i].TrimEnd('0', '1'), i);
		for (int i = 0; i < mCargoSlots; ++i) Slot(eq, UIItemSlot.Category.Equipment, "Cargo" + i, "Cargo", mEquipment.Length + i);
		GameObject items = Ui.Child(inv, "Items");
		items.transform.localPosition = new Vector3(-450f, 100f, 0f);
		Slots(items, UIItemSlot.Category.Inventory, 25);
		gw.inventory = inv;

		// The town window, shown by the window stack while docked
		UIPanel panel = Ui.Panel(root, "Town");
		GameObject go = panel.gameObject;
		go.transform.localPosition = new Vector3(100f, 0f, 0f);
		UITown town = go.AddComponent<UITown>();
		town.panel = panel;
		town.townNameLabel = Ui.Label(go, "Name");
		town.editButton = Ui.Button(go, "Rename", "Rename");
		town.input = Ui.Input(go, "Name Input");
		town.editLabel = Ui.Label(town.input.gameObject, "Cost");
		town.townInfoLabel = Ui.Label(go, "Info");

		GameObject cargo = Tab(go, "Cargo", true, out town.cargoCount);
		town.piratesLabel = Ui.Label(cargo, "Notice");
		town.townProduction = Ui.Add<UIGrid>(cargo, "List");
		town.productionItem = Resources.Load<GameObject>("Prefabs/Town Production");
		town.demandItem = Resources.Load<GameObject>("Prefabs/Town Demand");

		GameObject goods = Tab(go, "Items", false, out town.itemCount);
		town.lowLevelLabel = Ui.Label(goods, "Low Level", Localization.Get("Low level"));
		town.townInventory = Ui.Add<UIGrid>(goods, "List");
		Slots(town.townInventory.gameObject, UIItemSlot.Category.TownInventory, 25);

		GameObject quests = Tab(go, "Quests", false, out town.questCount);
		town.noQuestsLabel = Ui.Label(quests, "None", Localization.Get("No quests"));
		town.townQuests = Ui.Add<UIGrid>(quests, "List");
		town.questItem = Resources.Load<GameObject>("Prefabs/Town Quest");

		GameObject ships = Tab(go, "Ships", false, out town.shipCount);
		town.townShips = Ui.Add<UIGrid>(ships, "List");
		town.shipItem = Resources.Load<GameObject>("Prefabs/Town Ship");

		town.rumors = Ui.Label(Tab(go, "Rumors", false, out town.rumorCount), "Text");

		GameObject vault = Tab(go, "Vault", false, out town.vaultCount);
		Slots(Ui.Child(vault, "List"), UIItemSlot.Category.TownVault, 120);

		gw.town = town;

		// The tooltip of items and goods, hidden until shown
		UIGameTooltip tip = Ui.Add<UIGameTooltip>(root, "Tooltip");
		tip.icon = Ui.Add<UISprite>(tip.gameObject, "Icon");
		tip.title = Ui.Label(tip.gameObject, "Title");
		tip.caption = Ui.Label(tip.gameObject, "Caption");
		tip.text = Ui.Label(tip.gameObject, "Text");
		tip.comparison = Ui.Label(tip.gameObject, "Comparison");
	}

	/// <summary>
	/// A tab of the town window: a radio toggle with its caption and count, showing its page (the
	/// object returned) while chosen.
	/// </summary>

	static GameObject Tab (GameObject window, string name, bool chosen, out UILabel count)
	{
		UIToggle tog = Ui.Toggle(window, name, name, 7);
		tog.startsActive = chosen;
		count = Ui.Label(tog.gameObject, "Count");
		GameObject page = Ui.Child(tog.gameObject, "Page", chosen);
		tog.onChange.Add(new EventDelegate(delegate() { NGUITools.SetActive(page, tog.value); }));
		return page;
	}

	/// <summary>
	/// Item slots of the category named "0", "1" and so on.
	/// </summary>

	static void Slots (GameObject parent, UIItemSlot.Category category, int count)
	{
		for (int i = 0; i < count; ++i) Slot(parent, category, i.ToString(), null, i);
	}

	/// <summary>
	/// An item slot, the index-th of its rows of ten: the widget whose alpha hides it, the collider
	/// that takes clicks and drops, and the slot itself (which brings its own item icon).
	/// </summary>

	static void Slot (GameObject parent, UIItemSlot.Category category, string name, string type, int index)
	{
		GameObject go = Ui.Add<UIWidget>(parent, name).gameObject;
		go.transform.localPosition = new Vector3((index % 10) * 40f, (index / 10) * -40f, 0f);
		go.AddComponent<BoxCollider>();
		UIItemSlot slot = go.AddComponent<UIItemSlot>();
		slot.category = category;
		slot.slotName = name;
		slot.typeRestriction = type;
	}

	/// <summary>
	/// Registers the prefabs the town window and the item slots instantiate.
	/// </summary>

	static public void RegisterPrefabs ()
	{
		Engine.RegisterPrefab("Prefabs/Town Production", delegate() { return Resource("Town Production", "Buy"); });
		Engine.RegisterPrefab("Prefabs/Town Demand", delegate() { return Resource("Town Demand", "Sell"); });
		Engine.RegisterPrefab("Prefabs/Town Quest", Quest);
		Engine.RegisterPrefab("Prefabs/Town Ship", Ship);
		Engine.RegisterPrefab("Prefabs/Item Icon", ItemIcon);
	}

	/// <summary>
	/// A good of the town's list: name, amount, price and the button buying or selling it; the
	/// row's collider brings its tooltip.
	/// </summary>

	static GameObject Resource (string name, string action)
	{
		GameObject go = Ui.Child(null, name);
		go.AddComponent<BoxCollider>();
		UITownResource res = go.AddComponent<UITownResource>();
		res.resName = Ui.Label(go, "Name");
		res.modifier = Ui.Label(go, "Amount");
		res.price = Ui.Label(go, "Price");
		UIButton btn = Ui.Button(go, action, action);
		btn.onClick.Add(new EventDelegate(res, "ButtonClick"));
		res.buySell = btn.gameObject;
		return go;
	}

	/// <summary>
	/// A quest of the town's board: objective, description, rewards and the accept button.
	/// </summary>

	static GameObject Quest ()
	{
		GameObject go = Ui.Child(null, "Town Quest");
		UIQuestListing q = go.AddComponent<UIQuestListing>();
		q.title = Ui.Label(go, "Title");
		q.info = Ui.Label(go, "Info");
		q.rewards = Ui.Label(go, "Rewards");
		q.acceptButton = Ui.Button(go, "Accept", "Accept");
		return go;
	}

	/// <summary>
	/// A ship of the town's shipyard: name, hold, price and the button choosing it.
	/// </summary>

	static GameObject Ship ()
	{
		GameObject go = Ui.Child(null, "Town Ship");
		UIShipItem s = go.AddComponent<UIShipItem>();
		s.shipName = Ui.Label(go, "Name");
		s.info = Ui.Label(go, "Info");
		s.price = Ui.Label(go, "Price");
		s.button = Ui.Button(go, "Choose", "Choose");
		return go;
	}

	/// <summary>
	/// The icon of an item in a slot: sprite (from the game's atlas), symbol and pennant textures,
	/// background, the item's name, caption and price, and the collider that is clicked and dragged.
	/// </summary>

	static GameObject ItemIcon ()
	{
		GameObject go = Ui.Child(null, "Item Icon");
		go.AddComponent<BoxCollider>();
		UIItemIcon icon = go.AddComponent<UIItemIcon>();
		icon.background = Ui.Add<UIWidget>(go, "Background");
		icon.icon = Ui.Add<UISprite>(go, "Icon");
		icon.icon.atlas = Resources.Load<UIAtlas>("UI/Game Atlas");
		icon.tex = Ui.Add<UITexture>(go, "Symbol", false);
		icon.pennantMask = Ui.Add<UITexture>(go, "Pennant Mask", false);
		icon.pennantRGB = Ui.Add<UITexture>(go, "Pennant RGB", false);
		icon.title = Ui.Label(go, "Title");
		icon.caption = Ui.Label(go, "Caption");
		icon.price = Ui.Label(go, "Price");
		return go;
	}
}
