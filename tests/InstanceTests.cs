using UnityEngine;
using Xunit;

/// <summary>
/// Job 31: private instances from the instance button and its dialog, leaving them, duels and
/// invitations typed into the chat, and the towns each instance type lays out.
/// </summary>

public class InstanceTests : System.IDisposable
{
	const string Dialog = "UI Root/Instance Dialog";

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
	/// Waits (at most 20 simulated seconds) until the joined channel's region is generated and the
	/// player's ship is in it.
	/// </summary>

	static void Arrive ()
	{
		TestGame.Input("wait 1");
		for (int i = 0; i < 40 && (!GameZone.isReady || MyPlayer.myShip == null || UILoadingScreen.isVisible); ++i) TestGame.Input("wait 0.5");
		Assert.True(GameZone.isReady && MyPlayer.myShip != null);
	}

	static UILabel Tab () { return GameObject.Find("UI Root/Chat/Tab 1/Text").GetComponent<UILabel>(); }

	/// <summary>
	/// Clicks the words on the tab's last line (a character 8 pixels wide, the last line lowest).
	/// </summary>

	static void ClickOnLastLine (string words)
	{
		string text = NGUIText.StripSymbols(Tab().text);
		string line = text.Substring(text.LastIndexOf('\n') + 1);
		TestGame.Input("mouse " + (line.IndexOf(words) * 8 + 4) + " 8", "click UI Root/Chat/Tab 1/Text");
	}

	/// <summary>
	/// Picks the dialog's popup entry as a player does: the popup, then the entry of its list.
	/// </summary>

	static void Pick (string entry)
	{
		TestGame.Input("click " + Dialog + "/Type", "click " + Dialog + "/Type/Drop-down List/" + entry);
	}

	/// <summary>
	/// The number of the region's towns the faction holds.
	/// </summary>

	static int Towns (int faction)
	{
		int count = 0;
		for (int i = 0; i < GameTown.list.size; ++i) if (GameTown.list[i].factionID == faction) ++count;
		return count;
	}

	/// <summary>
	/// Opens the instance of the dialog's type and waits until it is there.
	/// </summary>

	static void Open (string entry)
	{
		TestGame.Input("click UI Root/HUD/Instance");
		Pick(entry);
		TestGame.Input("click " + Dialog + "/Accept");
		Arrive();
	}

	/// <summary>
	/// Leaves the instance by the instance button's dialog and waits until the world region is there.
	/// </summary>

	static void Leave ()
	{
		TestGame.Input("click UI Root/HUD/Instance", "click UI Root/Dialog/Panel/Yes");
		Arrive();
	}

	[Fact]
	public void TheDialogOpensACombatInstanceWithItsTownsAndTheButtonLeavesIt ()
	{
		RegionTests.Enter("4242", "0 0");
		int world = TNManager.channelID;
		Assert.Equal(0, GameZone.challengeLevel);

		// The dialog lists the types a player without 40 TP may open; a Heroic choice saved by
		// another character gives way to Combat
		PlayerPrefs.SetString("Desired Instance", "Heroic");
		TestGame.Input("click UI Root/HUD/Instance");
		UIInstanceDialog dlg = GameObject.Find(Dialog).GetComponent<UIInstanceDialog>();
		Assert.Equal(new string[] { "Questing / Trading", "Combat", "Battle" }, dlg.popup.items.ToArray());
		Assert.StartsWith("Combat", dlg.text.text);
		Assert.Equal("Combat", PlayerPrefs.GetString("Desired Instance"));

		// An entry whose name holds "/" is reached, and the choice is saved
		Pick("Questing / Trading");
		Assert.Equal("Quest", PlayerPrefs.GetString("Desired Instance"));
		Assert.Equal("Questing\n\n(Instances are private regions for you and your friends.)", dlg.text.text);
		Pick("Combat");
		Assert.Equal("Combat", PlayerPrefs.GetString("Desired Instance"));

		TestGame.Input("click " + Dialog + "/Accept");
		Arrive();
		int instance = TNManager.channelID;
		Assert.InRange(instance, 10001, 100010000);
		Assert.Equal(GameZone.RegionType.Combat, GameZone.regionType);
		Assert.Equal(world, MyPlayer.regionID);

		// Its towns: one of the player's faction and seven of the pirates
		Assert.Equal(new int[] { 1, 7 }, new int[] { Towns(MyPlayer.savedFaction), Towns(0) });
		Assert.Equal(8, GameTown.list.size);

		// A duel is refused inside an instance; an invitation sends the PM with its join link
		TestGame.Say("/duel Zed");
		Assert.Contains("Not possible here", TestGame.Input("screen"));
		Assert.EndsWith("Invited Bob\n[Private][Bob]: Bob invites you to join: (TP) 3 Combat. Click here to join", TestGame.Say("/invite Bob"));
		Assert.Contains("[url=j:" + instance + ",1," + (int)GameZone.RegionType.Combat + "]", Tab().text);

		// The link leads to the instance the player is in already: he stays
		ClickOnLastLine("Click here");
		TestGame.Input("wait 1");
		Assert.Equal(instance, TNManager.channelID);

		// The same button now offers to leave the instance: back to the world region
		Assert.Contains("Leave Instance", TestGame.Input("click UI Root/HUD/Instance", "screen"));
		TestGame.Input("click UI Root/Dialog/Panel/Yes");
		Arrive();
		Assert.Equal(world, TNManager.channelID);
		Assert.Equal(GameZone.RegionType.World, GameZone.regionType);

		// The world region keeps its own challenge level, not the instance's
		Assert.Equal(0, GameZone.challengeLevel);
	}

	[Fact]
	public void QuestingAndBattleInstancesLayOutTheirOwnTowns ()
	{
		RegionTests.Enter("4242", "0 0");
		int faction = MyPlayer.savedFaction;

		// Questing: eight towns of the player's faction
		Open("Questing / Trading");
		Assert.Equal(GameZone.RegionType.Questing, GameZone.regionType);
		Assert.Equal(8, Towns(faction));
		Assert.Equal(8, GameTown.list.size);
		Leave();

		// Battle: two towns each of two factions other than the pirates, all of size 10
		Open("Battle");
		Assert.Equal(GameZone.RegionType.Battle, GameZone.regionType);
		Assert.Equal(4, GameTown.list.size);
		int first = GameTown.list[0].factionID;
		int second = -1;
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			Assert.Equal(10, GameTown.list[i].startingSize);
			if (GameTown.list[i].factionID != first) second = GameTown.list[i].factionID;
		}
		Assert.True(first > 0 && second > 0);
		Assert.Equal(new int[] { 2, 2 }, new int[] { Towns(first), Towns(second) });
	}

	[Fact]
	public void FortyTalentPointsOfferAHeroicInstanceLaidOutAsACombatOne ()
	{
		// 116401 XP are 40 TP (level 13)
		AdminTests.Enter("Hero", 116401);
		Assert.Equal(40, MyPlayer.talentPoints);
		TestGame.Input("click UI Root/HUD/Instance");
		UIInstanceDialog dlg = GameObject.Find(Dialog).GetComponent<UIInstanceDialog>();
		Assert.Equal(new string[] { "Questing / Trading", "Combat", "Heroic", "Battle" }, dlg.popup.items.ToArray());
		Pick("Heroic");
		Assert.Equal("Heroic regions are much harder and give better rewards.", dlg.text.text);

		TestGame.Input("click " + Dialog + "/Accept");
		Arrive();
		Assert.Equal(GameZone.RegionType.Heroic, GameZone.regionType);
		Assert.Equal(new int[] { 1, 7 }, new int[] { Towns(MyPlayer.savedFaction), Towns(0) });
	}

	[Fact]
	public void DuelsTravelAloneAndAnInvitationsLinkLeadsToItsInstance ()
	{
		RegionTests.Enter("4242", "0 0");
		int world = TNManager.channelID;

		// In the world region there is no instance to invite to
		Assert.EndsWith("Unable to invite that player", TestGame.Say("/invite Bob"));

		// In combat (the harbour's protection over) neither an instance nor a duel is started
		TestGame.Input("wait 11");
		MyPlayer.myShip.isInCombat = true;
		TestGame.Input("click UI Root/HUD/Instance", "click " + Dialog + "/Accept");
		Assert.Contains("Not possible in combat", TestGame.Input("screen"));
		TestGame.Input("click UI Root/HUD/Instance");
		TestGame.Say("/duel Zed");
		Assert.Contains("Not while in combat", TestGame.Input("screen"));
		Assert.Equal(world, TNManager.channelID);

		// Out of combat a duel goes to the channel the name gives, whether anyone has that name or
		// not: the player alone in a duel region of level 18 without towns
		TestGame.Input("wait 3");
		TestGame.Say("/duel Zed");
		Arrive();
		Assert.Equal(10001 + Mathf.Abs("Zed".GetHashCode() % 10000000), TNManager.channelID);
		Assert.Equal(GameZone.RegionType.Duel, GameZone.regionType);
		Assert.Equal(18, GameZone.challengeLevel);
		Assert.Equal(0, GameTown.list.size);
		Leave();
		Assert.Equal(world, TNManager.channelID);

		// A duel invitation as another player's client sends it (MyPlayer.Duel's invite): its link
		// carries the duel's channel, level and type, and clicking it travels to that duel
		UIGameChat.Invite("Bob", 54321, 18, GameZone.RegionType.Duel);
		TestGame.Input("wait 0.6");
		Assert.EndsWith("[Private][Bob]: Bob invites you to join: (TP) 54 Duel. Click here to join", NGUIText.StripSymbols(Tab().text));
		ClickOnLastLine("Click here");
		Arrive();
		Assert.Equal(54321, TNManager.channelID);
		Assert.Equal(GameZone.RegionType.Duel, GameZone.regionType);
		Assert.Equal(18, GameZone.challengeLevel);
	}
}
