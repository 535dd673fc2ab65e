using System.Reflection;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 32: the events (capture the flag, the juggernaut) and the battle regions with their summary; and the
/// specialisation that counts above 25 TP. Other players' objects are added as the server delivers them for other
/// clients (the start can't run a second client).
/// </summary>

public class EventTests : System.IDisposable
{
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";

	public void Dispose ()
	{
		CTF.isActive = false;
		Juggernaut.isActive = false;
		TNManager.players.Clear();
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// Another client's player joins the channel: the player's object arrives owned by that player.
	/// </summary>

	static GamePlayer Join (int id, string name)
	{
		TNet.Player p = new TNet.Player(name);
		p.id = id;
		TNManager.players.Add(p);
		FieldInfo owner = typeof(TNManager).GetField("mObjectOwner", BindingFlags.NonPublic | BindingFlags.Static);
		owner.SetValue(null, id);

		try
		{
			GameObject go = new GameObject("Player");
			go.AddComponent<TNObject>().ownerID = id;
			return go.AddComponent<GamePlayer>();
		}
		finally { owner.SetValue(null, -1); }
	}

	/// <summary>
	/// /ctf and /juggernaut flip their flags, but with one player nothing starts; with four the flag event begins: two
	/// towns turn to the event's factions, the flags (found by their created objects' names) rest at their berths and
	/// the ships without players sink; the juggernaut is the only player ship. Flipped off, each ends.
	/// </summary>

	[Fact]
	public void EventsWaitForFourPlayers ()
	{
		AdminTests.Enter("Bob");
		TestGame.Chat("/ctf");
		TestGame.Chat("/juggernaut");
		TestGame.Input("wait 1");
		Assert.True(CTF.isActive);
		Assert.True(Juggernaut.isActive);
		Assert.False(TeamManager.instance.isPaused);
		Assert.Null(GameObject.Find("Red HL"));
		Assert.DoesNotContain("Capture the flag has begun!", TestGame.Tab());
		Assert.DoesNotContain("Juggernaut!", TestGame.Tab());

		int npcs = 0;
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].player == null) ++npcs;
		Assert.True(npcs > 0);

		// The server's requirement (10 by default) lowered to 3: still never fewer than 4
		TestGame.Chat("/set eventPlayerRequirement=3");
		Join(2, "Ann");
		Join(3, "Cid");
		TestGame.Input("wait 1");
		Assert.Equal(3, GamePlayer.list.size);
		Assert.Null(GameObject.Find("Red HL"));
		Join(4, "Dan");
		TestGame.Input("wait 1");

		Assert.True(TeamManager.instance.isPaused);
		string tab = TestGame.Tab();
		Assert.Contains("Capture the flag has begun!", tab);
		Assert.Contains("Bob is the Juggernaut!", tab);
		GameObject red = GameObject.Find("Red HL");
		GameObject green = GameObject.Find("Green HL");
		Assert.NotNull(red.GetComponent<AttachableTarget>());
		Assert.NotNull(green.GetComponent<AttachableTarget>());
		for (int i = 0; i < GameShip.list.size; ++i) Assert.True(GameShip.list[i].player != null || !GameShip.list[i].isActive);

		// The flags rest at the berths of two towns turned to the pirates and the Crown; the host's ship is on the
		// pirates' side (the first team)
		AttachableTarget flag0 = red.GetComponent<AttachableTarget>(), flag1 = green.GetComponent<AttachableTarget>();
		Assert.Equal(0, GameTown.FindClosest(flag0.position).factionID);
		Assert.Equal(2, GameTown.FindClosest(flag1.position).factionID);
		Assert.True(GameTools.GetFlatSqrDistance(flag0.position, GameTown.FindClosest(flag0.position).respawnPos) < 1f);
		GameShip me = MyPlayer.myShip;
		Assert.Equal(0, me.factionID);

		// Its own flag is not picked up; the other side's is, and brought to its own flag at home it scores
		me.transform.position = flag0.position;
		TestGame.Input("wait 0.5");
		Assert.Null(flag0.target);
		me.transform.position = flag1.position;
		TestGame.Input("wait 0.5");
		Assert.Equal(me, flag1.target);
		Assert.Contains("picked up the flag", TestGame.Tab());
		int items = MyPlayer.inventory.children.size;
		me.transform.position = flag0.position;
		TestGame.Input("wait 0.5");
		Assert.Contains("scores against", TestGame.Tab());
		Assert.Null(flag1.target);
		Assert.Equal(items + 1, MyPlayer.inventory.children.size);

		TestGame.Chat("/ctf");
		TestGame.Input("wait 0.5");
		Assert.Contains("Pirates wins the capture!", TestGame.Tab());
		Assert.Null(GameObject.Find("Red HL"));

		// The juggernaut's end sinks the ship holding the role
		TestGame.Chat("/juggernaut");
		TestGame.Input("wait 0.5");
		Assert.False(me.isActive);
	}

	/// <summary>
	/// Specialisation: the talent window's toggles change it only while docked and once per 5 seconds, and it counts
	/// only above 25 TP (a spec talent gives nothing at 25).
	/// </summary>

	[Fact]
	public void SpecialisationCountsAbove25TP ()
	{
		AdminTests.Enter("Spec", 30251);
		Assert.Equal(25, MyPlayer.talentPoints);
		const string T = "UI Root/Talents/";
		TestGame.Input("key JoystickButton8", "wait 0.5");
		Assert.True(GameObject.Find(T + "Defense").GetComponent<UIToggle>().value);

		// At sea the switch is refused; the active one can't be turned off
		Assert.Contains("You must be docked", TestGame.Input("click " + T + "Offense", "screen"));
		Assert.Equal(0, MyPlayer.Get<int>("spec"));
		Assert.True(GameObject.Find(T + "Defense").GetComponent<UIToggle>().value);
		Assert.False(GameObject.Find(T + "Offense").GetComponent<UIToggle>().value);

		// Docked: Support is chosen; another switch within 5 seconds waits
		TestGame.Input("key JoystickButton8", Dock, "wait 0.1", "key JoystickButton8", "wait 0.2", "key JoystickButton8",
			"wait 0.2", "click " + T + "Support");
		Assert.NotNull(MyPlayer.dockedTown);
		Assert.Equal(2, MyPlayer.Get<int>("spec"));
		Assert.True(GameObject.Find(T + "Support").GetComponent<UIToggle>().value);
		Assert.Contains("Please wait 5 seconds", TestGame.Input("click " + T + "Offense", "screen"));
		Assert.Equal(2, MyPlayer.Get<int>("spec"));

		// At 25 TP the spec gives nothing; above, its talents count
		MyPlayer.SetTalentPoints("Sup2", 1);
		MyPlayer.syncNeeded = true;
		MyPlayer.Sync();
		TestGame.Input("wait 0.5");
		Assert.Equal(-1, GamePlayer.me.specialization);
		Assert.Equal(0f, MyPlayer.myShip.GetTalentStrength("Sup2", 2));
		MyPlayer.xp = 33801;
		Assert.Equal(26, MyPlayer.talentPoints);
		Assert.Equal(2, GamePlayer.me.specialization);
		Assert.True(MyPlayer.myShip.GetTalentStrength("Sup2", 2) > 0f);
	}

	/// <summary>
	/// Job 32: a Battle instance from the instance dialog: its towns held by two factions, the player on the side with
	/// fewer players (with another player on it, the other side) and the area contested for 30 minutes; the player
	/// lowers the white flag (docked at a town of his side) and takes the other side's towns: the war ends, the area is
	/// locked and the summary screen shows his row.
	/// </summary>

	[Fact]
	public void Job32BattleInstanceUnderdogContestAndSummary ()
	{
		RegionTests.Enter("4242", "0 0");
		const string D = "UI Root/Instance Dialog";
		TestGame.Input("click UI Root/HUD/Instance", "click " + D + "/Type", "click " + D + "/Type/Drop-down List/Battle",
			"click " + D + "/Accept", "wait 1");
		for (int i = 0; i < 40 && (!GameZone.isReady || MyPlayer.myShip == null || UILoadingScreen.isVisible); ++i) TestGame.Input("wait 0.5");
		Assert.Equal(GameZone.RegionType.Battle, GameZone.regionType);
		Assert.True(TNManager.channelID > 10000);

		// Two factions hold the towns (InstanceTests checks the layout); the player joins the one with fewer players
		// (none yet: the first); the area is contested for 30 minutes
		TNet.List<int> factions = GameTown.GetFactions();
		Assert.Equal(2, factions.size);
		GameShip me = MyPlayer.myShip;
		int side = GamePlayer.me.factionID;
		Assert.Equal(factions[0], side);
		Assert.Equal(side, me.factionID);
		Assert.True(GameZone.isContested);
		Assert.InRange(GameZone.contestedTime, 1790f, 1800f);
		Assert.False(GameObject.Find("UI Root/Summary Screen").transform.Find("Panel").gameObject.activeSelf);

		// With another player on that side, the faction with fewer players is the other one
		GamePlayer ann = Join(2, "Ann");
		ann.startingFaction = side;
		Assert.Equal(factions[1], GamePlayer.GetUnderdogFaction());
		Object.Destroy(ann.gameObject);
		TNManager.players.Clear();

		// No NPC ships to meet (their courses vary from run to run)
		TeamManager.instance.isPaused = true;
		System.Collections.Generic.List<GameShip> npcs = new System.Collections.Generic.List<GameShip>();
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].player == null) npcs.Add(GameShip.list[i]);
		foreach (GameShip npc in npcs) npc.DestroySelf();

		// The white flag keeps the towns from being taken: docked at a town of his side, the player unequips it
		TNet.List<GameTown> enemy = new TNet.List<GameTown>();
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			if (GameTown.list[i].factionID != side) enemy.Add(GameTown.list[i]);
			else me.transform.position = GameTown.list[i].dock.respawnPos;
		}
		TestGame.Input("wait 1");
		Assert.True(me.HasBuff<BuffWhiteFlag>());
		TestGame.Input(Dock, "wait 0.2", "rclick UI Root/Inventory/Equipment/Flag/Item Icon(Clone)",
			"click UI Root/Game Window/Popup/Drop-down List/Unequip", "wait 0.5");
		Assert.False(me.HasBuff<BuffWhiteFlag>());

		// Staying at an enemy berth takes the town (60 s here); in a battle a capture does not lengthen the war
		me.transform.position = enemy[0].dock.respawnPos;
		for (int i = 0; i < 90 && enemy[0].factionID != side; ++i) TestGame.Input("wait 1");
		Assert.Equal(side, enemy[0].factionID);
		Assert.InRange(GameZone.contestedTime, 1700f, 1740f);

		// The last enemy town taken, the war ends: the area is locked and the summary shows the player's row
		me.transform.position = enemy[1].dock.respawnPos;
		for (int i = 0; i < 90 && enemy[1].factionID != side; ++i) TestGame.Input("wait 1");
		TestGame.Input("wait 0.5");
		Assert.True(GameZone.contestedTime < -590f);
		Assert.True(GameObject.Find("UI Root/Summary Screen").transform.Find("Panel").gameObject.activeSelf);
		const string R = "UI Root/Summary Screen/Panel/Container/Grid/Summary Row(Clone)/";
		Assert.Equal("Bob", TestGame.Text(R + "Name"));
		Assert.Equal(1, GameObject.Find("UI Root/Summary Screen/Panel/Container/Grid").transform.childCount);
		Assert.Equal("0", TestGame.Text(R + "Damage"));
		Assert.Equal("0", TestGame.Text(R + "Kills"));
		Assert.Equal(GamePlayer.me.summaryCapture.ToString(), TestGame.Text(R + "Capture"));
		Assert.True(GamePlayer.me.summaryCapture > 0);
	}
}
