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

	static internal GameShip Enter (string name, string zone = "5 6")
	{
		TestGame.Boot();
		string saved = Path.Combine(AppContext.BaseDirectory, "../../../Players", name + ".player");

		if (File.Exists(saved))
		{
			Directory.CreateDirectory(TestGame.Documents("Players"));
			File.Copy(saved, TestGame.Documents("Players/" + name + ".player"));
		}


		TestGame.Input("type UI Root/Main Menu/Username " + name, "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/" + zone, "wait 0.5", "click UI Root/World Map/Play", "wait 5");
		return MyPlayer.myShip;
	}

	/// <summary>
	/// Sails after the nearest pirate ship a few seconds, the mouse over it and its button held
	/// (the mouse steers the ship), brakes, then puts the ship beside it, its guns bearing on it
	/// (the README's script sails there; the pirates' courses vary from run to run).
	/// </summary>

	static GameShip Chase (GameShip me)
	{
		GameShip pirate = null;

		foreach (GameShip s in GameShip.list)
			if (s.factionID == 0 && s.isActive && (pirate == null || Vector3.Distance(s.position, me.position) < Vector3.Distance(pirate.position, me.position)))
				pirate = s;

		TestGame.Input(TestGame.Mouse(pirate.position), "hold Mouse0 3", "hold Space 1");
		Beside(me, pirate);
		TestGame.Input("wait 0.5");
		return pirate;
	}

	/// <summary>
	/// Puts the ship 7 units off the pirate's side, heading as it heads: its broadside bears on it.
	/// </summary>

	static void Beside (GameShip me, GameShip pirate)
	{
		me.transform.position = pirate.position + pirate.transform.right * 7f;
		me.transform.rotation = pirate.transform.rotation;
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

	/// <summary>
	/// The nearest wreck to the ship.
	/// </summary>

	static Shipwreck NearestWreck (GameShip me)
	{
		Shipwreck best = null;
		foreach (Shipwreck w in Shipwreck.list)
			if (best == null || Vector3.Distance(w.position, me.position) < Vector3.Distance(best.position, me.position)) best = w;
		return best;
	}

	static T Skill<T> () where T : GameSkill { return MyPlayer.myShip.GetComponent<T>(); }

	[Fact]
	public void Job13BroadsideAndVolleyLowerAPiratesHealth ()
	{
		GameShip me = Enter("Dan");
		Assert.Contains("Volley", TestGame.Input("screen"));

		// Sailed (here: put) to the berth of a pirate town where a pirate lies (the pirates set out
		// from their towns), as the ship of a faction starts at a town of its own
		Vector3 berth = me.position;
		float best = float.MaxValue;
		foreach (GameShip s in GameShip.list)
			for (int i = 0; i < GameTown.list.size; ++i)
				if (s.factionID == 0 && s.isActive && GameTown.list[i].factionID == 0 && Vector3.Distance(s.position, GameTown.list[i].respawnPos) < best)
				{
					best = Vector3.Distance(s.position, GameTown.list[i].respawnPos);
					berth = GameTown.list[i].respawnPos;
				}
		me.transform.position = berth;
		TestGame.Input("wait 0.5");
		GameShip pirate = Chase(me);
		float hp = pirate.health;
		string screen = null;
		// Until it is lower (a pirate's friends mend it out of combat, so a change may be a rise),
		// the broadside kept on it as the pirate turns about the ship (sailed alongside in the game)
		for (int i = 0; i < 30 && pirate.health >= hp; ++i)
		{
			Beside(me, pirate);
			screen = TestGame.Input("wait 1", "screen");
		}
		Assert.True(pirate.health < hp, "pirate " + pirate.health);
		Assert.Matches(@"(?m)^-\d+\r?$", screen);

		// The volley fires the guns that bear on a pirate (a miss of every gun says "Invalid
		// target" and starts no cooldown)
		SkillNormalVolley volley = Skill<SkillNormalVolley>();
		for (int i = 0; i < 20 && volley.activeCooldown == 0f; ++i) TestGame.Input("click " + Bar + "SkillNormalVolley", "wait 0.5");
		Assert.True(volley.activeCooldown > 0f);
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

		string screen = TestGame.Input(TestGame.Mouse(spot), "wait 0.2", "key Mouse0", "screen");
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
		string screen = TestGame.Input("click " + Bar + "SkillRepair", TestGame.Mouse(me.position), "wait 0.2", "key Mouse0", "screen");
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

	[Fact]
	public void Job16AirshipFliesTheDivingSuitSalvagesAndIwinSinksThePirates ()
	{
		// The Zeppelin, unlocked in the saved player, over the wreck nearest to its berth (the
		// README sails there)
		GameAirShip me = (GameAirShip)Enter("Ann");
		Shipwreck wreck = NearestWreck(me);
		Assert.NotNull(wreck);
		me.transform.position = new Vector3(wreck.position.x + 3f, 0f, wreck.position.z);
		TestGame.Input("wait 2");

		// The diving suit (the starter item of an exploring nation): two stone, times 1.75
		int loot = FloatingLoot.count;
		string screen = TestGame.Input("click " + Bar + "SkillDivingSuit", "screen");
		Assert.Contains("-4 (S)", screen);
		TestGame.Input("wait 3");
		Assert.True(FloatingLoot.count > loot);
		Assert.False(wreck.canBeSalvaged);

		// Take off: the takeoff effect follows the ship; the icon now offers the landing
		Assert.Contains("Fly", TestGame.Input("screen"));
		TestGame.Input("click " + Bar + "SkillAirShip", "wait 1");
		Assert.True(me.isFlying);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(FollowTarget)));
		Assert.Contains("Land", TestGame.Input("wait 4", "screen"));
		TestGame.Input("click " + Bar + "SkillAirShip", "wait 5");
		Assert.False(me.isFlying);

		// IWIN: the counter of seconds in combat stands at 599, as after ten minutes of fighting
		// (not saved with the player, nor reached in a short run); a pirate comes in sight
		typeof(GamePlayer).GetField("mCombatSeconds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GamePlayer.me, 599);
		GameShip pirate = Chase(me);
		screen = null;
		for (int i = 0; i == 0 || (i < 20 && Skill<SkillIWIN>() == null); ++i) screen = TestGame.Input("wait 0.5", "screen");
		Assert.NotNull(Skill<SkillIWIN>());
		Assert.Contains("A special skill is ready", screen);

		int xp = MyPlayer.GetResource("xp");
		// Usable once more than 600 seconds are counted
		Assert.False(Skill<SkillIWIN>().isUsable);
		TestGame.Input("wait 1.5");
		screen = TestGame.Input("click " + Bar + "SkillIWIN", "screen");
		Assert.Contains("-35 (W)", screen);
		Assert.False(pirate.isActive);
		TestGame.Input("wait 1");
		Assert.Null(Skill<SkillIWIN>());
		Assert.True(MyPlayer.GetResource("xp") > xp);
	}

	[Fact]
	public void Job17SpawnProtectionAndASkillsBuffTakeEffectAndExpire ()
	{
		// The harbour's protection at spawn: damage is held off until it ends, ten seconds on
		GameShip me = Enter("Bob", "0 0");
		Assert.True(me.HasBuff<BuffInvulnerable>());
		me.AdjustHP(-0.3f, 0f, null);
		Assert.Equal(1f, me.health);
		TestGame.Input("wait 6");
		Assert.False(me.HasBuff<BuffInvulnerable>());
		me.AdjustHP(-0.3f, 0f, null);
		Assert.True(me.health < 1f);

		// Deflect's buff, through the unit's synced list: shown as it comes, the armor raised for
		// the talent's four seconds, then taken off the list and the armor back
		int armor = me.GetStat(GameTools.statArmor);
		Assert.Contains("Deflect", TestGame.Input("click " + Bar + "SkillDeflect", "screen"));
		Assert.True(me.GetStat(GameTools.statArmor) > armor);
		TestGame.Input("wait 4.5");
		Assert.False(me.HasBuff<BuffDeflect>());
		Assert.Equal(armor, me.GetStat(GameTools.statArmor));
	}

	[Fact]
	public void SkillCostsCooldownsAndRefusals ()
	{
		GameShip me = Enter("Bob", "0 0");
		SkillFog fog = Skill<SkillFog>();
		SkillDeflect deflect = Skill<SkillDeflect>();

		// Costs: the zone's multiplier (1 at challenge level 0), the world's option, the utility
		// buff's 20% off, and never below 1
		Assert.Equal(3, fog.requiredResources[0].value);
		TestGame.Input("type UI Root/Chat/Input /set skillCostMultiplier=2", "submit UI Root/Chat/Input");
		Assert.Equal(6, fog.requiredResources[0].value);
		me.AddBuff("BuffUtility", 60f);
		TestGame.Input("wait 0.5");
		Assert.Equal(5, fog.requiredResources[0].value);
		TestGame.Input("type UI Root/Chat/Input /set skillCostMultiplier=0.05", "submit UI Root/Chat/Input");
		Assert.Equal(1, fog.requiredResources[0].value);
		TestGame.Input("type UI Root/Chat/Input /set skillCostMultiplier=1", "submit UI Root/Chat/Input");
		me.RemoveBuff("BuffUtility");
		TestGame.Input("wait 0.5");

		// Cooldown: Deflect's 18 seconds; the icon fills with the part left; a click meanwhile
		// does nothing
		TestGame.Input("click " + Bar + "SkillDeflect", "wait 6");
		int wood = MyPlayer.GetResource("wood");
		UISprite fill = GameObject.Find(Bar + "SkillDeflect").GetComponent<UISkillIcon>().cooldown;
		Assert.True(deflect.isOnCooldown);
		Assert.InRange(fill.fillAmount, 0.6f, 0.7f);
		TestGame.Input("click " + Bar + "SkillDeflect");
		Assert.Equal(wood, MyPlayer.GetResource("wood"));
		TestGame.Input("wait 12.5");
		Assert.False(deflect.isOnCooldown);
		Assert.Equal(0f, fill.fillAmount);

		// Not usable: a combat skill out of combat, a peace skill with nothing to mend
		TestGame.Input("click " + Bar + "SkillAimedVolley");
		Assert.Null(GameSkill.activeSkill);
		Assert.False(Skill<SkillAimedVolley>().isOnCooldown);
		Assert.False(Skill<SkillRepair>().isUsable);

		// The fog barrel: too far, or onto land, says why and spends nothing
		Vector3 far = Water(me, 20f);
		string screen = TestGame.Input("click " + Bar + "SkillFog", TestGame.Mouse(far), "wait 0.2", "key Mouse0", "screen");
		Assert.Contains("Too far", screen);
		Assert.Equal(7, MyPlayer.GetResource("powder"));
		Assert.Equal(fog, GameSkill.activeSkill);

		// Escape puts it away; used twice, it leaves too little powder to come out again (its
		// cooldown is its group's, 15 s drawn between 90% and 110%)
		TestGame.Input("key Escape");
		Assert.Null(GameSkill.activeSkill);
		string use = TestGame.Mouse(Water(me, 9f));
		TestGame.Input("click " + Bar + "SkillFog", use, "wait 0.2", "key Mouse0", "wait 17");
		TestGame.Input("click " + Bar + "SkillFog", use, "wait 0.2", "key Mouse0", "wait 17");
		Assert.Equal(1, MyPlayer.GetResource("powder"));
		Assert.False(fog.isUsable);
		TestGame.Input("click " + Bar + "SkillFog");
		Assert.Null(GameSkill.activeSkill);
		Assert.Null(GameTarget.instance);
	}
}
