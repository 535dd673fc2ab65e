using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 24: building a guard tower (and the lighthouse's rules) from the items that grant the build
/// skills, aimed with the mouse at the shore beside the ship, and the Tower and Lighthouse quest
/// families that such a building completes. Each test hosts as Builder (tests/Players: a Guard
/// Tower item, a Lighthouse item and Construction Supplies in the hold, 200 wood, 200 stone, 100
/// powder) and enters zone "0 0" of seed 4242 (challenge level 0, no pirates). The supplies also
/// clear sand (job 14): the barrel's burst removes the trees around it.
/// </summary>

public class BuildTests : IDisposable
{
	const string Bar = "UI Root/Skill Bar/Grid/";
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";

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
	/// Boots with the saved Builder, hosts, enters zone "0 0" of seed 4242 and turns the camera's
	/// panning off (the pointer would move the camera under it).
	/// </summary>

	static GameShip Enter ()
	{
		TestGame.Boot();
		Directory.CreateDirectory(TestGame.Documents("Players"));
		File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../Players/Builder.player"), TestGame.Documents("Players/Builder.player"));
		TestGame.Input("type UI Root/Main Menu/Username Builder", "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5",
			"click UI Root/Options/Pan Camera");
		return MyPlayer.myShip;
	}

	/// <summary>
	/// A point of the ground at x, z.
	/// </summary>

	static Vector3 Ground (float x, float z) { return new Vector3(x, Mathf.Max(0f, GameTools.SampleHeight(new Vector3(x, 0f, z))), z); }

	/// <summary>
	/// Why the active skill's marker can't be used where it stands, or null.
	/// </summary>

	static string Refusal (TargetableSkill skill)
	{
		return (string)typeof(TargetableSkill).GetField("mError", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(skill);
	}

	/// <summary>
	/// Moves the mouse over the ground around the ship, as a player looks for a green marker, until
	/// the active skill accepts the spot under it (within the reach of 'near', if given). Returns
	/// the spot, or null.
	/// </summary>

	static Vector3? FindSpot (TargetableSkill skill, Vector3 near, float reach)
	{
		Vector3 ship = MyPlayer.myShip.position;

		for (float r = 3f; r <= 6.5f; r += 0.5f)
		{
			for (int a = 0; a < 360; a += 15)
			{
				Vector3 p = ship + Quaternion.Euler(0f, a, 0f) * Vector3.forward * r;
				p = Ground(p.x, p.z);
				if (p.y <= 0f || Vector3.Distance(p, near) > reach) continue;
				TestGame.Input(TestGame.Mouse(p));
				// The pointer on the ground itself, not on a house over it (a click there docks)
				bool ground = UICamera.hoveredObject != null && UICamera.hoveredObject.layer == LayerMask.NameToLayer("Terrain");
				if (!ground || Refusal(skill) != null) continue;

				// Taken around it too (the camera shifts a little as the button goes down)
				bool firm = true;
				for (int n = 0; n < 4 && firm; ++n)
				{
					TestGame.Input(TestGame.Mouse(Ground(p.x + (n == 0 ? 0.5f : n == 1 ? -0.5f : 0f), p.z + (n == 2 ? 0.5f : n == 3 ? -0.5f : 0f))));
					firm = (Refusal(skill) == null);
				}
				TestGame.Input(TestGame.Mouse(p));
				if (firm && Refusal(skill) == null && skill.CanUse(GameTarget.instance.position)) return GameTarget.instance.position;
			}
		}
		return null;
	}

	/// <summary>
	/// A point of open water at least that far from the point.
	/// </summary>

	static Vector3 FarWater (Vector3 from, float dist)
	{
		for (float x = -100f; x <= 100f; x += 10f)
			for (float z = -100f; z <= 100f; z += 10f)
			{
				Vector3 p = new Vector3(x, 0f, z);
				if (Vector3.Distance(p, from) > dist && GameTools.SampleHeight(p) < -2f) return p;
			}
		return from;
	}

	/// <summary>
	/// The guard towers standing at the spot.
	/// </summary>

	static GuardTower TowerAt (Vector3 pos)
	{
		foreach (GameBuilding b in GameBuilding.list)
			if (b is GuardTower && GameTools.GetFlatSqrDistance(b.position, pos) < 0.01f) return (GuardTower)b;
		return null;
	}

	[Fact]
	public void Job14AClearSandBarrelBurstingBesideTreesRemovesThoseWithinItsRadius ()
	{
		GameShip me = Enter();
		System.Collections.Generic.List<Transform> trees = new System.Collections.Generic.List<Transform>();
		foreach (Transform t in PlaceTrees.instance.GetComponentsInChildren<Transform>())
			if (t.name.StartsWith("Tree")) trees.Add(t);
		Vector3[] pos = trees.ConvertAll(t => t.position).ToArray();

		// Aimed at a tree on the shore within the barrel's reach, 5 units clear of the hull and houses
		int mask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Hull");
		Vector3 spot = Array.Find(pos, p => Vector3.Distance(p, me.position) < 11f && !Physics.CheckSphere(p, 5.5f, mask));
		Assert.NotEqual(Vector3.zero, spot);
		TestGame.Input("click " + Bar + "SkillClearSand", TestGame.Mouse(spot), "wait 0.2", "key Mouse0", "wait 5");

		// Where it burst, trees keep away: those within its radius are gone, the others stand
		TreeInvalidator burst = UnityEngine.Object.FindObjectOfType<TreeInvalidator>();
		Assert.NotNull(burst);
		int gone = 0;

		for (int i = 0; i < trees.Count; ++i)
		{
			bool within = GameTools.GetFlatDistance(pos[i], burst.transform.position) < burst.radius;
			Assert.Equal(within, trees[i] == null);
			if (within) ++gone;
		}
		Assert.True(gone > 0);
	}

	[Fact]
	public void Job24AGuardTowerItemBuildsATowerOnTheShoreThatFiresAtPirates ()
	{
		GameShip me = Enter();
		SkillBuildOneTower skill = me.GetComponent<SkillBuildOneTower>();
		Assert.NotNull(skill);
		Assert.Equal(0, GameBuilding.list.size);

		// Challenge level 0: the first strength, for 40 wood, 10 stone and 10 powder
		Assert.Equal("Prefabs/Guard Tower S1", skill.prefabPath);
		TestGame.Input("click " + Bar + "SkillBuildOneTower");
		Assert.Equal(skill, GameSkill.activeSkill);

		// The shore's slope beside the berth: refused, nothing spent or built
		string screen = TestGame.Input(TestGame.Mouse(Ground(-31f, 23f)), "key Mouse0", "screen");
		Assert.Equal("Too steep", Refusal(skill));
		Assert.Contains("Too steep", screen);
		Assert.Equal(200, MyPlayer.GetResource("wood"));
		Assert.Equal(0, GameBuilding.list.size);

		// The flat shore west of the berth: the resources spent, the item used up, the tower of the
		// player's faction placed where the marker stood, its construction at 0
		Vector3 spot = Ground(-32f, 23f);
		screen = TestGame.Input(TestGame.Mouse(spot), "key Mouse0", "screen");
		Assert.Contains("-40 (W)  -10 (S)  -10 (P)", screen);
		Assert.Equal(160, MyPlayer.GetResource("wood"));
		Assert.Equal(190, MyPlayer.GetResource("stone"));
		Assert.Equal(90, MyPlayer.GetResource("powder"));
		GuardTower tower = TowerAt(spot);
		Assert.NotNull(tower);
		Assert.Equal(me.factionID, tower.factionID);
		Assert.Equal(0f, tower.secondaryHealth);
		Assert.Null(MyPlayer.equipment.GetChild<PlayerItem>("Cargo0"));
		TestGame.Input("wait 1");
		Assert.Null(me.GetComponent<SkillBuildOneTower>());
		Assert.Null(GameObject.Find(Bar + "SkillBuildOneTower"));

		// It builds itself, 2% every half second, and is then active
		TestGame.Input("wait 10");
		Assert.InRange(tower.secondaryHealth, 0.3f, 0.95f);
		for (int i = 0; i < 20 && !tower.isActive; ++i) TestGame.Input("wait 1");
		Assert.True(tower.isActive);

		// A pirate comes within its reach: its guns fire and the pirate's hull goes down (the
		// player's ship sails off out of the pirate's sight, so the tower alone fires)
		me.transform.position = FarWater(me.position, 60f);
		Vector3 sea = new Vector3(-30f, 0f, 31f);
		GameShip.CreateRandom(sea, 90f, 0, 0, 0);
		GameShip pirate = null;
		foreach (GameShip s in GameShip.list) if (s.factionID == 0) pirate = s;
		Assert.NotNull(pirate);
		float hp = pirate.health;
		TestGame.Input("wait 1");
		for (int i = 0; i < 20 && pirate.health >= hp; ++i)
		{
			pirate.transform.position = sea;
			TestGame.Input("wait 0.5");
		}
		Assert.True(pirate.health < hp, "pirate " + pirate.health);
		Assert.True(Vector3.Distance(me.position, pirate.position) > 40f);
		Assert.True(tower.isInCombat);
	}

	[Fact]
	public void ATowerBuiltNearTheQuestsTownCompletesTheTowerQuest ()
	{
		GameShip me = Enter();
		// The Construction Supplies' skill (the Guard Tower item's is a kind of it)
		SkillBuildTower build = null;
		foreach (SkillBuildTower b in me.GetComponents<SkillBuildTower>()) if (b.GetType() == typeof(SkillBuildTower)) build = b;

		// A town offering the quest (the offers are drawn afresh each run) with ground near it that
		// takes a tower, from the water about the town (the test puts the ship there)
		Vector3? spot = null;
		Vector3 shipAt = Vector3.zero;
		Quaternion heading = Quaternion.identity;
		GameTown source = null;

		foreach (GameTown t in GameTown.list)
		{
			bool offers = false;
			foreach (GameTown.QuestEntry e in t.quests) if (e.data.name == "QuestTower") offers = true;
			if (!offers) continue;

			for (float r = 8f; r < 24f && spot == null; r += 4f)
			{
				for (int a = 0; a < 360 && spot == null; a += 30)
				{
					shipAt = t.position + Quaternion.Euler(0f, a, 0f) * Vector3.forward * r;
					if (GameTools.SampleHeight(shipAt) > -1.2f) continue;
					shipAt.y = 0f;
					me.transform.position = shipAt;
					TestGame.Input("wait 5", "click " + Bar + "SkillBuildTower");
					if (GameSkill.activeSkill == build) spot = FindSpot(build, t.position, QuestTower.maxDistance);
					TestGame.Input("key Escape");
				}
			}
			if (spot != null) { source = t; heading = me.transform.rotation; break; }
		}
		Assert.NotNull(spot);

		// Its board at its berth: the quest's scroll in the hold
		me.transform.position = source.dock.respawnPos;
		me.transform.rotation = Quaternion.Euler(0f, source.dock.respawnAngle, 0f);
		TestGame.Input("wait 3", Dock, "wait 0.1", "click UI Root/Town/Quests", "wait 0.1",
			"click UI Root/Town/Quests/Page/List/QuestTower/Accept", "wait 0.5");
		QuestTower quest = me.GetComponent<QuestTower>();
		Assert.NotNull(quest);

		// Back to that water, the tower aimed at that ground
		me.transform.position = shipAt;
		me.transform.rotation = heading;
		TestGame.Input("wait 5", "click " + Bar + "SkillBuildTower");
		spot = FindSpot(build, source.position, QuestTower.maxDistance);
		Assert.NotNull(spot);
		Assert.True(quest.IsClose(spot.Value));

		int gold = MyPlayer.GetResource("gold");
		int goldReward = quest.rewards.GetChild<int>("gold");
		string screen = TestGame.Input("key Mouse0", "screen");
		Assert.NotNull(TowerAt(spot.Value));
		TestGame.Input("wait 1");
		Assert.Null(me.GetComponent<QuestTower>());
		Assert.Equal(gold + goldReward, MyPlayer.GetResource("gold"));
		// The achievement comes only with a tower that completes its quest
		object kept = typeof(Steam).GetField("mAchievements", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.True(((System.Collections.Generic.HashSet<string>)kept).Contains("Guard Tower"));
	}

	/// <summary>
	/// The object's path, as the start's input lines name it.
	/// </summary>

	static string PathOf (Transform t) { return (t.parent == null) ? t.name : PathOf(t.parent) + "/" + t.name; }

	[Fact]
	public void FoundingATownFromABattleInstance ()
	{
		GameShip me = Enter();

		// A Battle instance from the instance button's dialog: its two factions' towns, the skill
		TestGame.Input("click UI Root/HUD/Instance", "click UI Root/Instance Dialog/Type",
			"click UI Root/Instance Dialog/Type/Drop-down List/Battle", "click UI Root/Instance Dialog/Accept", "wait 1");
		for (int i = 0; i < 40 && (!GameZone.isReady || MyPlayer.myShip == null || UILoadingScreen.isVisible); ++i) TestGame.Input("wait 0.5");
		Assert.Equal(GameZone.RegionType.Battle, GameZone.regionType);
		me = MyPlayer.myShip;
		SkillBuildTown skill = me.GetComponent<SkillBuildTown>();
		Assert.NotNull(skill);
		int towns = GameTown.list.size;

		// A free town spot: the ship in the water beside it (the test puts it there), the skill's
		// markers out; the marker of that spot clicked
		TestGame.Input("click " + Bar + "SkillBuildTown");
		ProceduralTowns.TownSpot free = null;
		foreach (ProceduralTowns.TownSpot sp in ProceduralTowns.instance.spots)
			if (!GameTown.IsCloseToTown(sp.pos) && sp.seaNode != null) { free = sp; break; }
		Assert.NotNull(free);
		TestGame.Input("key Escape");
		me.transform.position = new Vector3(free.seaNode.pos.x, 0f, free.seaNode.pos.z);
		TestGame.Input("wait 3", "click " + Bar + "SkillBuildTown", "wait 0.5");
		ClickableTarget marker = null;
		foreach (ClickableTarget ct in UnityEngine.Object.FindObjectsOfType(typeof(ClickableTarget)))
			if (GameTools.GetFlatSqrDistance(ct.transform.position, free.pos) < 0.01f) marker = ct;
		Assert.NotNull(marker);
		Assert.True(marker.isClose);

		// The town creation window: its name typed, Create: a town of the player's faction there
		TestGame.Input("click " + PathOf(marker.transform), "wait 0.2");
		Assert.True(GameObject.Find("UI Root/Create Town") != null);
		TestGame.Input("type UI Root/Create Town/Name New Haven", "click UI Root/Create Town/Create", "wait 1");
		Assert.Equal(towns + 1, GameTown.list.size);
		GameTown town = GameTown.Find("New Haven");
		Assert.NotNull(town);
		Assert.Equal(me.factionID, town.factionID);
		Assert.True(skill.isOnCooldown);
	}

	[Fact]
	public void TowersKeepApartBuildingsBlockAndUnfinishedOnesTakeNoDamage ()
	{
		GameShip me = Enter();
		SkillBuildTower build = null;
		foreach (SkillBuildTower b in me.GetComponents<SkillBuildTower>()) if (b.GetType() == typeof(SkillBuildTower)) build = b;
		SkillBuildLighthouse light = me.GetComponent<SkillBuildLighthouse>();

		// A tower from the Construction Supplies (not used up), then a second within 20 units of
		// it once the skill's cooldown (20 s of its group, drawn from 90% to 110%) is over: "Too
		// close 2", nothing spent
		TestGame.Input("click " + Bar + "SkillBuildTower", TestGame.Mouse(Ground(-32f, 23f)), "key Mouse0");
		GuardTower tower = TowerAt(Ground(-32f, 23f));
		Assert.NotNull(tower);
		Assert.Equal("Construction Supplies", MyPlayer.equipment.GetChild<PlayerItem>("Cargo1").name);
		TestGame.Input("wait 23", "click " + Bar + "SkillBuildTower", TestGame.Mouse(Ground(-32f, 26f)));
		Assert.Equal(build, GameSkill.activeSkill);
		Assert.Equal("Too close 2", Refusal(build));
		Assert.Contains("Too close to another building", TestGame.Input("key Mouse0", "screen"));
		Assert.Equal(160, MyPlayer.GetResource("wood"));

		// Under construction a building takes no damage
		Assert.True(tower.secondaryHealth < 1f);
		tower.AdjustHP(-0.5f, 0f, null);
		Assert.Equal(1f, tower.health);

		// A lighthouse (its marker twice as wide) beside the tower: the tower is in its way
		TestGame.Input("key Escape", "click " + Bar + "SkillBuildLighthouse", TestGame.Mouse(Ground(-32f, 26f)));
		Assert.Equal("Target blocked", Refusal(light));
		TestGame.Input("key Mouse0", "key Escape");
		Assert.Equal(160, MyPlayer.GetResource("wood"));
	}
}
