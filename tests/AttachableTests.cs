using UnityEngine;
using Xunit;

/// <summary>
/// Job 19's attachables that name no class of the first commit: the Grappling Hook's PickupItems,
/// the specialists' Regeneration and Spymaster. Each test enters zone "0 0" of seed 4242 (no
/// pirates) as the start does, docks at the home town, gives the item as loot comes aboard
/// (MyPlayer.AddItem) and equips it through its menu.
/// </summary>

public class AttachableTests : System.IDisposable
{
	const string Menu = "UI Root/Game Window/Popup/Drop-down List/";

	/// <summary>
	/// Leaves no world map behind for the tests that follow.
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// Enters the region and docks at the town the ship starts at (items are equipped in port).
	/// </summary>

	static GameShip EnterDocked ()
	{
		RegionTests.Enter("4242", "0 0");
		TestGame.Input("click UI Root/HUD Root/Clickable UI Target(Clone)", "wait 0.1");
		Assert.NotNull(MyPlayer.dockedTown);
		return MyPlayer.myShip;
	}

	/// <summary>
	/// Chooses Equip on the item in the inventory, or Unequip on it in its equipment slot, through
	/// its menu, and lets the ship's scripts follow.
	/// </summary>

	static void Choose (PlayerItem item, string choice)
	{
		string icon = "UI Root/Inventory/Equipment/" + item.type;

		foreach (TNet.DataNode node in MyPlayer.inventory.children)
			if (node.Get<PlayerItem>() == item) icon = "UI Root/Inventory/Items/" + node.name;

		TestGame.Input("rclick " + icon + "/Item Icon(Clone)", "click " + Menu + Localization.Get(choice), "wait 0.5");
	}

	/// <summary>
	/// The first item the game's generator makes, seeded 1, 2, 3..., whose name begins with the text.
	/// </summary>

	static PlayerItem Generate (System.Func<uint, PlayerItem> make, string name)
	{
		for (uint seed = 1; seed < 1000; ++seed)
		{
			PlayerItem item = make(seed);
			if (item.name.StartsWith(name)) return item;
		}
		return null;
	}

	/// <summary>
	/// A crate of wood floating that far east of the ship.
	/// </summary>

	static FloatingLoot Crate (GameShip ship, float distance)
	{
		return FloatingLoot.Create(ship.position + new Vector3(distance, 0f, 0f), new NamedInt[] { new NamedInt("wood", 5) });
	}

	[Fact]
	public void TheGrapplingHookPicksUpLootFromAfarWhileEquipped ()
	{
		GameShip me = EnterDocked();
		PlayerItem hook = Generate(delegate (uint seed) { return GameConfig.GenerateRandomTool(new RandomGenerator(seed)); }, Localization.Get("Grappling Hook"));
		Assert.True(MyPlayer.AddItem(hook, false, false, true));

		// Without it, a crate six units off stays where it floats
		int wood = MyPlayer.GetResource("wood");
		FloatingLoot near = Crate(me, 6f);
		FloatingLoot far = Crate(me, 12f);
		TestGame.Input("wait 1");
		Assert.True(near.gameObject.activeSelf);
		Assert.Equal(wood, MyPlayer.GetResource("wood"));

		// Equipped, the hook reaches it but not the crate twelve units off
		Choose(hook, "Equip");
		Assert.Same(hook, MyPlayer.GetEquippedItem("Tool"));
		Assert.True(me.HasBuff<PickupItems>());
		Assert.False(near.gameObject.activeSelf);
		Assert.True(far.gameObject.activeSelf);
		Assert.Equal(wood + 5, MyPlayer.GetResource("wood"));

		// Unequipped, the reach is the plain one again
		Choose(hook, "Unequip");
		Assert.Null(MyPlayer.GetEquippedItem("Tool"));
		Assert.False(me.HasBuff<PickupItems>());
		near = Crate(me, 6f);
		TestGame.Input("wait 1");
		Assert.True(near.gameObject.activeSelf);
		Assert.Equal(wood + 5, MyPlayer.GetResource("wood"));
	}

	[Fact]
	public void ASpymasterRevealsHiddenShipsInSightAndRegenerationMendsTheHull ()
	{
		// At sea, undocked: no town repairs the ship
		RegionTests.Enter("4242", "0 0");
		GameShip me = MyPlayer.myShip;
		Assert.Null(MyPlayer.dockedTown);

		// Two NPC ships, one beside the ship and one far off, on the map until stealthed
		GameShip near = null, far = null;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			if (s == me || s.player != null || !s.isActive) continue;
			if (near == null) near = s;
			else if (far == null) far = s;
		}
		Assert.NotNull(far);
		near.transform.position = me.position + new Vector3(8f, 0f, 0f);
		far.transform.position = me.position + new Vector3(60f, 0f, 60f);
		Assert.True(near.isVisibleOnTheMap && far.isVisibleOnTheMap);
		near.AddBuff("BuffStealth", -1f);
		far.AddBuff("BuffStealth", -1f);
		TestGame.Input("wait 0.5");
		Assert.False(near.isVisibleOnTheMap || far.isVisibleOnTheMap);

		// A third of the hull lost once the harbour's protection is over: no mending by itself
		TestGame.Input("wait 10");
		me.AdjustHP(-0.3f, 0f, null);
		TestGame.Input("wait 0.1");
		float hp = me.health;
		Assert.True(hp < 0.75f, "hull " + hp);
		TestGame.Input("wait 3");
		Assert.Equal(hp, me.health);

		// A legendary spymaster (above quality 14 it also regenerates), equipped as its menu does
		PlayerItem spy = Generate(delegate (uint seed) { return GameConfig.GenerateRandomSpecialist(0, 15, new RandomGenerator(seed)); }, Localization.Format("Spymaster Name", ""));
		Assert.EndsWith(Localization.Get("SpecialistRegen"), spy.info);
		Assert.True(MyPlayer.AddItem(spy, false, false, true));
		Assert.Null(MyPlayer.EquipItem(spy, null, true, false));
		MyPlayer.Sync();
		TestGame.Input("wait 0.5");
		Assert.True(me.HasBuff<Spymaster>() && me.HasBuff<Regeneration>());

		// Within its check of a second the ship in sight shows, the far one does not
		near.transform.position = me.position + new Vector3(8f, 0f, 0f);
		TestGame.Input("wait 1");
		Assert.True(near.isVisibleOnTheMap);
		Assert.False(far.isVisibleOnTheMap);

		// The hull rises half a percent a second
		hp = me.health;
		TestGame.Input("wait 4");
		Assert.InRange(me.health - hp, 0.015f, 0.025f);
	}
}
