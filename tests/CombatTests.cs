using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 13 to 17: broadsides and volleys, targeted and support skills, the special skills and
/// buffs, from the start: the host's menu, the world map's seed 4242, zone "5 6" (challenge
/// level 3, pirates about, wrecks off the berth) and the Play button, then the skill bar's icons,
/// the mouse and the keys. Some begin from a saved player (tests/Players) holding talents,
/// resources or an unlocked ship.
/// </summary>

public class CombatTests : IDisposable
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

	const string Bar = "UI Root/Skill Bar/Grid/";

	/// <summary>
	/// Boots with the saved player of that name (if tests/Players has one), hosts as that player,
	/// picks the zone "x y" of seed 4242 and presses Play.
	/// </summary>

	static GameShip Enter (string name, string zone = "5 6")
	{
		TestGame.Boot();
		string saved = Path.Combine(AppContext.BaseDirectory, "../../../Players", name + ".player");

		if (File.Exists(saved))
		{
			Directory.CreateDirectory(TestGame.Documents("Players"));
			File.Copy(saved, TestGame.Documents("Players/" + name + ".player"));
		}

		// What a fresh process has: no region yet, MyPlayer's throttles unset, the mouse in use
		GameZone.id = -1;
		UICamera.currentScheme = UICamera.ControlScheme.Mouse;
		foreach (string f in new string[] { "mNextChoice", "mNextRespawnCheck" })
			typeof(MyPlayer).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);

		TestGame.Input("type UI Root/Main Menu/Username " + name, "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/" + zone, "wait 0.5", "click UI Root/World Map/Play", "wait 5");
		return MyPlayer.myShip;
	}

	/// <summary>
	/// The input line that points the mouse at the world point.
	/// </summary>

	static string Mouse (Vector3 p) { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1} {2}", p.x, p.y, p.z); }

	/// <summary>
	/// Sails after the nearest pirate ship a few seconds, the mouse over it and its button held
	/// (the mouse steers the ship), then puts the ship beside it, its guns bearing on it (the
	/// README's script sails there; the pirates' courses vary from run to run).
	/// </summary>

	static GameShip Chase (GameShip me)
	{
		GameShip pirate = null;

		foreach (GameShip s in GameShip.list)
			if (s.factionID == 0 && s.isActive && (pirate == null || Vector3.Distance(s.position, me.position) < Vector3.Distance(pirate.position, me.position)))
				pirate = s;

		TestGame.Input(Mouse(pirate.position), "hold Mouse0 3");
		me.transform.position = pirate.position + pirate.transform.right * 7f;
		me.transform.rotation = pirate.transform.rotation;
		TestGame.Input("wait 0.5");
		return pirate;
	}

	/// <summary>
	/// A point of open water at that distance from the ship.
	/// </summary>

	static Vector3 Water (GameShip me, float dist)
	{
		for (int a = 0; a < 360; a += 15)
		{
			Vector3 p = me.position + Quaternion.Euler(0f, a, 0f) * Vector3.forward * dist;
			p.y = 0f;
			if (GameTools.SampleHeight(p) < -1f && GameTools.SampleHeight(Vector3.Lerp(p, me.position, 0.5f)) < -0.5f) return p;
		}
		return me.position;
	}

	static T Skill<T> () where T : GameSkill { return MyPlayer.myShip.GetComponent<T>(); }

	[Fact]
	public void Job13BroadsideAndVolleyLowerAPiratesHealth ()
	{
		GameShip me = Enter("Dan");
		Assert.Contains("Volley", TestGame.Input("screen"));

		GameShip pirate = Chase(me);
		float hp = pirate.health;
		string screen = null;
		for (int i = 0; i < 30 && pirate.health == hp; ++i) screen = TestGame.Input("wait 1", "screen");
		Assert.True(pirate.health < hp, "pirate " + pirate.health);
		Assert.Matches(@"(?m)^-\d+\r?$", screen);

		// The volley fires the guns that bear on it; a miss of every gun says so
		SkillNormalVolley volley = Skill<SkillNormalVolley>();
		for (int i = 0; i < 20 && volley.activeCooldown == 0f; ++i) TestGame.Input("click " + Bar + "SkillNormalVolley", "wait 0.5");
		Assert.True(volley.activeCooldown > 0f);
		hp = pirate.health;
		TestGame.Input("wait 1");
		Assert.True(pirate.health < hp, "pirate " + pirate.health);
	}

	[Fact]
	public void Job14FogBarrelAimedWithTheMouseSpendsPowderAndLeavesFog ()
	{
		GameShip me = Enter("Bob");
		SkillFog fog = Skill<SkillFog>();
		Vector3 spot = Water(me, 9f);

		// Three powder, times 1.75 at the zone's challenge level 3
		Assert.Equal(5, fog.requiredResources[0].value);
		TestGame.Input("click " + Bar + "SkillFog");
		Assert.Equal(fog, GameSkill.activeSkill);
		Assert.NotNull(GameTarget.instance);

		string screen = TestGame.Input(Mouse(spot), "wait 0.2", "key Mouse0", "screen");
		Assert.Contains("-5 (P)", screen);
		Assert.Equal(2, MyPlayer.GetResource("powder"));
		Assert.Null(GameSkill.activeSkill);
		Assert.True(fog.isOnCooldown);

		// The barrel flies, bursts on the water and leaves its fog there
		TestGame.Input("wait 3");
		Assert.True(FogEffect.GetInfluence(spot) > 0.25f);
	}

	[Fact]
	public void Job15RepairRestoresTheHullForWoodAndDeflectBuffsTheArmor ()
	{
		GameShip me = Enter("Bob", "0 0");
		SkillRepair repair = Skill<SkillRepair>();
		Assert.False(repair.isUsable);

		// Once the harbour's protection is over, a third of the hull lost, as in a fight (job 13;
		// zone "0 0" has no pirates to keep the ship in combat, where no repair is made)
		TestGame.Input("wait 10");
		me.AdjustHP(-0.3f, 0f, null);
		TestGame.Input("wait 6");
		float hp = me.health;
		Assert.True(hp < 1f, "hull " + hp);
		Assert.True(repair.isUsable);

		// The repair is aimed at the ship itself and runs while it lies still
		int wood = MyPlayer.GetResource("wood");
		string screen = TestGame.Input("click " + Bar + "SkillRepair", Mouse(me.position), "wait 0.2", "key Mouse0", "screen");
		Assert.Contains("Repairing...", screen);
		TestGame.Input("wait 4");
		Assert.True(me.health > hp, "hull " + me.health);
		Assert.True(MyPlayer.GetResource("wood") < wood);

		// Deflect, from the talent of that name: four wood and four stone in this peaceful zone
		int armor = me.GetStat(GameTools.statArmor);
		screen = TestGame.Input("click " + Bar + "SkillDeflect", "screen");
		Assert.Contains("-4 (W)  -4 (S)", screen);
		Assert.Contains("Deflect", screen);
		Assert.True(me.HasBuff<BuffDeflect>());
		Assert.True(me.GetStat(GameTools.statArmor) > armor);
	}
}
