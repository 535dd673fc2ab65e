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

	/// <summary>
	/// Types and submits a chat line, then returns the tab's lines.
	/// </summary>

	static string Say (string text)
	{
		TestGame.Input("type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input", "wait 0.6");
		return NGUIText.StripSymbols(Tab().text);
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

	[Fact]
	public void TheDialogOpensACombatInstanceWithItsTownsAndTheButtonLeavesIt ()
	{
		RegionTests.Enter("4242", "0 0");
		int world = TNManager.channelID;

		// The dialog lists the types a player without 40 TP may open; the saved choice is Combat
		TestGame.Input("click UI Root/HUD/Instance");
		UIInstanceDialog dlg = GameObject.Find(Dialog).GetComponent<UIInstanceDialog>();
		Assert.Equal(new string[] { "Questing / Trading", "Combat", "Battle" }, dlg.popup.items.ToArray());
		Assert.StartsWith("Combat", dlg.text.text);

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
		Assert.True(GameTown.list.size > 0);
		Assert.Equal(world, MyPlayer.regionID);

		// A duel is refused inside an instance; an invitation sends the PM with its join link
		Say("/duel Zed");
		Assert.Contains("Not possible here", TestGame.Input("screen"));
		Assert.EndsWith("Invited Bob\n[Private][Bob]: Bob invites you to join: (TP) 3 Combat. Click here to join", Say("/invite Bob"));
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
	}
}
