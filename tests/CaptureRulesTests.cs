using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules jobs 21 and 22 rest on, each group in one region entered as the start does (see
/// CaptureTests): how fast a town changes hands by its size and the ships docked there, how it
/// comes back, the plunder and its shares, who may take a town for their own faction and what
/// stops it, the war's timer and the lock after it.
/// </summary>

public class CaptureRulesTests : IDisposable
{
	/// <summary>
	/// Leaves no world map behind for the tests that follow (a GameWorld clears it as it wakes).
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// Enters the Crown's region "5 0" of seed 4242 (three pirate towns, two of the Crown's) as the
	/// saved player of that name in an easy world.
	/// </summary>

	static GameShip Begin (string name) { return CaptureTests.Enter(name, "5 0", CaptureTests.Easy); }

	/// <summary>
	/// Clears the sea of NPC ships, puts the ship on open water at that point (away from the
	/// guarded pirate town it starts at in "5 0") and waits (at most 20 s) until the harbour's
	/// protection is over and it is out of combat, so that it counts at a town.
	/// </summary>

	static GameShip Settle (float x, float z)
	{
		GameShip me = MyPlayer.myShip;
		CaptureTests.ClearTheSea();
		me.transform.position = new Vector3(x, 0f, z);
		for (int i = 0; i < 20 && (!me.canBeAttacked || me.isInCombat); ++i) TestGame.Input("wait 1");
		Assert.True(me.canBeAttacked && !me.isInCombat);
		return me;
	}

	/// <summary>
	/// The change of the town owner's control over one second, read between two of the town's
	/// once-a-second ticks: waits (at most 3 s) for a tick that changes it, then reads it half a
	/// second later and again three seconds (three ticks) after that.
	/// </summary>

	static float StepPerSecond (Capturable cap)
	{
		float before = cap.control;
		for (int i = 0; i < 30 && cap.control == before; ++i) TestGame.Input("wait 0.1");
		TestGame.Input("wait 0.5");
		float c0 = cap.control;
		TestGame.Input("wait 3");
		return (cap.control - c0) / 3f;
	}

	[Fact]
	public void CaptureSpeedBySizeAndShipsRecoveryAndPlunderShares ()
	{
		// The pirates' West Point (size 6) has no guard tower near
		Begin("Bob");
		GameShip me = Settle(30f, 85f);
		GameTown town = CaptureTests.TownAt(44.5f, 98.5f);
		Capturable cap = town.GetComponent<CapturableTown>();
		Assert.Equal(0, town.factionID);
		Assert.Equal(6, town.townSize);

		// Docked alone: the pirates' control falls by one part in 20 + 4 per town size a second
		me.transform.position = town.respawnPos;
		Assert.Equal(-1f / (20 + 4 * town.townSize), StepPerSecond(cap), 4);

		// Off the berth, still in the town's sight: it comes back by one part in 100 + 20 per town
		// size a second
		me.transform.position = new Vector3(37f, 0f, 91f);
		Assert.Equal(1f / (100 + 20 * town.townSize), StepPerSecond(cap), 4);

		// Two more Crown ships docked beside: each further ship adds a quarter to the pace
		GameShip.Create("Escort A", "Sloop", 1, town.respawnPos + new Vector3(3f, 0f, 0f), 0f, 1);
		GameShip.Create("Escort B", "Sloop", 1, town.respawnPos + new Vector3(0f, 0f, -3f), 0f, 1);
		TestGame.Input("wait 0.1");
		GameShip[] escorts = { Find("Escort A"), Find("Escort B") };
		me.transform.position = town.respawnPos;
		Hold(town, escorts);
		Assert.Equal(-1.5f / (20 + 4 * town.townSize), StepPerSecond(cap), 4);

		// Held until the town falls to the Crown
		int[] before = new int[4];
		for (int i = 0; i < 4; ++i) before[i] = MyPlayer.GetResource(CaptureTests.Resources[i]);
		float value = 0f;

		for (int i = 0; i < 60 && town.factionID == 0; ++i)
		{
			value = 0f;
			for (int b = 0; b < town.production.size; ++b)
				value += 0.2f * GameConfig.GetResourcePrice(town.production[b].name) * town.production[b].count;
			Hold(town, escorts);
			TestGame.Input("wait 1");
		}
		Assert.Equal(1, town.factionID);
		Assert.True(value > 100f);

		// Plundered: the town's goods are gone, worth a fifth of their price; the first Crown ship
		// in sight keeps the whole prize, each further one takes a fifth off (here 0.8 × 0.8), and
		// the prize comes as gold, wood, stone and powder by 15 : 8 : 6 : 4, each within 15%
		for (int b = 0; b < town.production.size; ++b) Assert.Equal(0, town.production[b].count);
		int[] parts = { 15, 8, 6, 4 };

		for (int i = 0; i < 4; ++i)
		{
			float share = value * 0.64f * parts[i] / 33f;
			Assert.InRange(MyPlayer.GetResource(CaptureTests.Resources[i]) - before[i],
				Mathf.FloorToInt(share * 0.85f) - 1, Mathf.CeilToInt(share * 1.15f) + 1);
		}
	}

	[Fact]
	public void AFactionTakesATownWhereItOrANeighbourHoldsTownsOrInASafeRegion ()
	{
		// From the Crown's "5 0" over its western edge into "4 0", the pirates' seven towns: the
		// Crown holds none there, but two next door
		Begin("Flagger");
		GameShip me = Settle(-ZoneCreator.terrainSize * 0.5f + 2f, 0f);
		me.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
		TestGame.Input("hold W 6", "wait 5");
		Assert.Equal(GameWorld.GetZone(4, 0).id, TNManager.channelID);
		Assert.Equal(new byte[] { 7, 0, 0, 0, 0, 0, 0, 0 }, GameWorld.region.factions);
		me = Settle(110f, -110f);
		Assert.Equal(1, me.factionID);

		// Docked at the pirates' Westholm Point (size 6, no guard tower near): the Crown takes it
		GameTown town = CaptureTests.TownAt(91f, -6f);
		Capturable cap = town.GetComponent<CapturableTown>();
		me.transform.position = town.respawnPos;
		Assert.Equal(-1f / (20 + 4 * town.townSize), StepPerSecond(cap), 4);

		// Under the Republic's flag (no town here nor next door) the ship adds nothing: the
		// pirates' control comes back
		TestGame.Input("click UI Root/HUD/Flag", "click " + CaptureTests.Popup + "The Republic");
		Assert.Equal(2, me.factionID);
		Assert.Equal(1f / (100 + 20 * town.townSize), StepPerSecond(cap), 4);

		// Made safe by the admin: any faction may take a pirate town there
		TestGame.Input(CaptureTests.Say("/safe"));
		Assert.True(GameZone.isSafe);
		Assert.Equal(-1f / (20 + 4 * town.townSize), StepPerSecond(cap), 4);
	}

	[Fact]
	public void PiratesTakeAFactionTownForThemselvesButNotUnderTheWhiteFlagOrInASafeRegion ()
	{
		// Millshore Landing (size 6) is the Crown's
		Begin("Bob");
		GameShip me = Settle(30f, 85f);
		GameTown town = CaptureTests.TownAt(-68f, -1f);
		Capturable cap = town.GetComponent<CapturableTown>();
		Assert.Equal(1, town.factionID);

		// Docked at the Crown's town, then under the black flag, still flying the starter White
		// Flag: a ship under a truce takes no faction's town
		me.transform.position = town.respawnPos;
		TestGame.Input("wait 0.5", "click UI Root/HUD Root/Clickable UI Target(Clone)/Collider", "wait 0.5");
		Assert.Equal(town, MyPlayer.dockedTown);
		TestGame.Input("click UI Root/HUD/Flag", "click " + CaptureTests.Popup + "Pirates");
		Assert.Equal(0, me.factionID);
		Assert.True(me.HasBuff<BuffWhiteFlag>());
		Assert.Equal(0f, StepPerSecond(cap));

		// In a safe region, the White Flag taken off: still only pirate towns change hands there
		TestGame.Input(CaptureTests.Say("/safe"));
		TestGame.Input("rclick UI Root/Inventory/Equipment/Flag/Item Icon(Clone)", "click " + CaptureTests.Popup + "Unequip");
		Assert.False(me.HasBuff<BuffWhiteFlag>());
		Assert.Equal(0f, StepPerSecond(cap));

		// Not safe: the pirates may always take a town for themselves
		TestGame.Input(CaptureTests.Say("/safe"));
		Assert.False(GameZone.isSafe);
		Assert.Equal(-1f / (20 + 4 * town.townSize), StepPerSecond(cap), 4);
		for (int i = 0; i < 60 && town.factionID == 1; ++i) TestGame.Input("wait 1");
		Assert.Equal(0, town.factionID);
		Assert.Equal(new byte[] { 4, 1, 0, 0, 0, 0, 0, 0 }, GameWorld.region.factions);
	}

	[Fact]
	public void AWarGrowsWithEachCaptureThenLocksTheAreaForTenMinutes ()
	{
		// The Crown's four towns in "6 0"; the player, docked at one, also has the Republic's flag
		GameShip me = CaptureTests.Enter("Flagger", "6 0", CaptureTests.Easy);
		CaptureTests.ClearTheSea();
		UIZoneControl zone = GameObject.Find("UI Root/Zone Control").GetComponent<UIZoneControl>();
		TestGame.Input("click UI Root/HUD Root/Clickable UI Target(Clone)/Collider", "wait 0.5");
		Assert.NotNull(MyPlayer.dockedTown);

		// The White Flag off (a truce takes no faction's town), the Republic's flag up, an embassy
		// gives the Republic this town, then the area is contested: five minutes of war
		TestGame.Input("rclick UI Root/Inventory/Equipment/Flag/Item Icon(Clone)", "click " + CaptureTests.Popup + "Unequip");
		TestGame.Input("click UI Root/HUD/Flag", "click " + CaptureTests.Popup + "The Republic", "mouse 640 360", "wait 1");
		TestGame.Input("click UI Root/Zone Control/Contest", "click UI Root/Dialog/Panel/Yes", "wait 4", "mouse 640 700", "wait 1");
		TestGame.Input("click UI Root/Zone Control/Contest", "click UI Root/Dialog/Panel/Yes", "wait 0.5");
		Assert.Equal(new byte[] { 0, 3, 1, 0, 0, 0, 0, 0 }, GameWorld.region.factions);
		Assert.InRange(GameZone.contestedTime, 299f, 300f);

		// At war, the Republic (holding a town here now) takes the Crown's Millshore Landing: the
		// war goes on for that town's capture time longer, as two factions still hold towns
		GameTown town = CaptureTests.TownAt(113f, 8f);
		Assert.Equal(1, town.factionID);
		me.transform.position = town.respawnPos;
		float left = 0f;

		for (int i = 0; i < 80 && town.factionID == 1; ++i)
		{
			left = GameZone.contestedTime;
			TestGame.Input("wait 1");
		}
		Assert.Equal(2, town.factionID);
		Assert.InRange(GameZone.contestedTime - left, town.GetComponent<CapturableTown>().secondsToCapture - 2f,
			town.GetComponent<CapturableTown>().secondsToCapture);
		Assert.True(GameZone.isContested);

		// The time up: the area is locked for ten minutes from the war's end, the factions at peace
		// again, and no contest is offered while it lasts
		for (int i = 0; i < 400 && GameZone.isContested; ++i) TestGame.Input("wait 1");
		Assert.InRange(GameZone.contestedTime, -600f, -598f);
		Assert.Equal(GameConfig.Reaction.Neutral, GameConfig.GetReaction(1, 2));
		TestGame.Input("mouse 640 700", "wait 1");
		Assert.False(zone.contestButton.gameObject.activeInHierarchy);

	}

	[Fact]
	public void Job21ALighthouseIsTakenByStayingBesideItUnlessItsFriendsAreNearAndATowerFirstFalls ()
	{
		// The pirates' lighthouse beside West Point (a pirate town, hostile to the Crown) and the
		// pirates' guard tower beside Stonedale Harbor
		Begin("Bob");
		GameShip me = Settle(30f, 85f);
		GameBuilding light = null, tower = null;

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding b = GameBuilding.list[i];
			if (GameTools.GetFlatSqrDistance(b.position, new Vector3(50f, 0f, 92f)) < 1f) light = b;
			if (GameTools.GetFlatSqrDistance(b.position, new Vector3(-24f, 0f, 26f)) < 1f) tower = b;
		}
		Assert.IsType<Lighthouse>(light);
		Assert.IsType<GuardTower>(tower);
		Assert.Equal(0, light.factionID);
		Capturable cap = light.GetComponent<CapturableBuilding>();

		// A guard tower can be attacked: only once it has fallen (its construction below full) may it
		// be taken; a lighthouse can't be attacked, so it may be taken as it stands
		Assert.False(tower.GetComponent<CapturableBuilding>().canBeCaptured);
		Assert.True(cap.canBeCaptured);

		// Within 8 units of the lighthouse, with a pirate ship beside it: no progress
		GameShip.Create("Guard", "Sloop", 0, new Vector3(53f, 0f, 95f), 0f, 1);
		TestGame.Input("wait 0.1");
		GameShip guard = Find("Guard");
		guard.GetComponent<AIShip>().enabled = false;
		me.transform.position = new Vector3(47f, 0f, 88f);
		TestGame.Input("wait 3");
		Assert.True(light.friendsNearby);
		Assert.Equal(1f, cap.control);

		// The pirate gone: the pirates' control falls by a twentieth a second until the Crown holds it
		guard.DestroySelf();
		Settle(47f, 88f);
		Assert.Equal(-1f / cap.secondsToCapture, StepPerSecond(cap), 4);
		string screen = "";
		for (int i = 0; i < 30 && light.factionID == 0; ++i) screen = TestGame.Input("wait 1", "screen");
		Assert.Equal(1, light.factionID);
		Assert.Contains("Objective captured!", screen);

		// Broadside on to the guard tower, 7 units off: the guns of both wear each other down, the
		// tower still whole enough that it is not taken
		me.transform.position = new Vector3(-24f, 0f, 33f);
		me.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		for (int i = 0; i < 15 && tower.health == 1f; ++i) TestGame.Input("wait 1");
		Assert.True(tower.health < 1f && me.health < 1f);
		Assert.False(tower.GetComponent<CapturableBuilding>().canBeCaptured);
		Assert.Equal(1f, tower.GetComponent<CapturableBuilding>().control);
	}

	/// <summary>
	/// The NPC ship of that name.
	/// </summary>

	static GameShip Find (string name)
	{
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].name == name) return GameShip.list[i];
		return null;
	}

	/// <summary>
	/// Keeps the NPC ships docked at the town: their AI off, put back beside the berth.
	/// </summary>

	static void Hold (GameTown town, GameShip[] ships)
	{
		for (int i = 0; i < ships.Length; ++i)
		{
			ships[i].GetComponent<AIShip>().enabled = false;
			ships[i].transform.position = town.respawnPos + (i == 0 ? new Vector3(3f, 0f, 0f) : new Vector3(0f, 0f, -3f));
		}
	}
}
