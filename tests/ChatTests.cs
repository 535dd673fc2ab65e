using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 35 and 36: the region's chat (channels, private messages, ignore list, window size,
/// links) and pirate speak, typed into the chat input as a player does.
/// </summary>

public class ChatTests : System.IDisposable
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
	/// Hosts as Bob and enters zone 0 0 of seed 4242, alone on the server.
	/// </summary>

	static void Enter ()
	{
		TestGame.Boot();


		TestGame.Input("type UI Root/Main Menu/Username Bob", "click UI Root/Main Menu/Create", "wait 2",
			"click UI Root/World Options/Accept", "wait 1", "type UI Root/World Map/Seed 4242", "wait 0.5",
			"click UI Root/World Map/Map/0 0", "wait 0.5", "click UI Root/World Map/Play", "wait 5");
	}

	[Fact]
	public void ChannelsAndPrivateMessagesShowInTheTab ()
	{
		Enter();
		Assert.EndsWith("No one here", TestGame.Say("Ahoy"));
		Assert.EndsWith("[Global][Bob]: Hi all", TestGame.Say("/g Hi all"));
		Assert.EndsWith("[Faction][Bob]: Hi team", TestGame.Say("/gt Hi team"));
		Assert.EndsWith("No one here", TestGame.Say("/t Hi crew"));
		Assert.EndsWith("To Bob:  hi me\n[Private][Bob]:  hi me", TestGame.Say("/pm Bob: hi me"));
		Assert.EndsWith("To Bob: again\n[Private][Bob]: again", TestGame.Say("/r again"));
		Assert.EndsWith("To Zed:  who\nPlayer Zed not found\nPlayer Zed not found", TestGame.Say("/pm Zed: who"));
		Assert.Contains("[Private][Bob]: again", TestGame.Input("screen"));

		Assert.EndsWith("Ignoring Zed", TestGame.Say("/ignore Zed"));
		Assert.Equal(new string[] { "Zed" }, File.ReadAllLines(TestGame.Documents("ClientConfig/ignore.txt")));

		// Each link of a line: the name opens a private message to it, the patch notes their page
		// (the last line is the lowest on the screen, a character 8 pixels wide)
		Assert.EndsWith("[Global][Bob]: read the patch notes", TestGame.Say("/g read the patch notes"));
		TestGame.Input("mouse 76 8", "click UI Root/Chat/Tab 1/Text");
		Assert.Equal("/pm Bob: ", UIGameChat.instance.input.value);
		Assert.Contains("https://patchnotes.example/changelog", TestGame.Console("mouse 196 8", "click UI Root/Chat/Tab 1/Text"));

		// The window as a player's drag left it, then reset
		UIWidget window = UIGameChat.instance.window;
		window.rightAnchor.absolute = 800;
		window.UpdateAnchors();
		PlayerPrefs.SetInt("ChatWidth", 800);
		Assert.Equal(800, window.width);
		TestGame.Say("/resetChat");
		Assert.Equal(500, window.width);
		Assert.Equal(212, window.height);
		Assert.Equal(500, PlayerPrefs.GetInt("ChatWidth"));
	}

	[Fact]
	public void PirateSpeakTranslatesGlobalLines ()
	{
		Enter();
		Assert.EndsWith("pirateSpeak: True", TestGame.Say("/pirateSpeak"));
		Assert.EndsWith("[Global][Bob]: Ahoy sailin' mateys", TestGame.Say("/g Hello sailing friends"));

		// Private messages too; "king" keeps its g, short apostrophe words join the next one, the
		// punctuation stays
		Assert.EndsWith("[Private][Bob]:  Th'king o'th'sea, be ye singin'?", TestGame.Say("/pm Bob: The king of the sea, are you singing?"));
		Assert.EndsWith("pirateSpeak: False", TestGame.Say("/pirateSpeak"));
		Assert.EndsWith("[Global][Bob]: Hello sailing friends", TestGame.Say("/g Hello sailing friends"));
	}

	[Fact]
	public void LinesBeforeTheWindowShowsAreKeptAndFilteredOrIgnoredLinesHidden ()
	{
		Enter();

		// Alone on the host nothing shows the window; the tab keeps its lines all the same
		Assert.Matches("([^\n]+: -?[0-9,]+\n){4}[^\n]+: -?[0-9,]+$", TestGame.Say("/rep"));
		Assert.False(UIGameChat.instance.window.gameObject.activeSelf);
		Assert.Contains(TestGame.Tab(), TestGame.Input("screen"));
		Assert.Contains("\nContribution: ", TestGame.Say("/info"));

		// The window's first showing wires the clicks on the links: the profile link of /info
		// (the line above the last) opens its page only then
		string profile = "http://steamcommunity.com/profiles/" + Steam.steamID;
		Assert.DoesNotContain(profile, TestGame.Console("mouse 100 24", "click UI Root/Chat/Tab 1/Text"));
		Assert.EndsWith("\n[Global][Bob]: Hi", TestGame.Say("/g Hi"));
		Assert.True(UIGameChat.instance.window.gameObject.activeSelf);
		Assert.Contains(profile, TestGame.Console("mouse 100 40", "click UI Root/Chat/Tab 1/Text"));

		// The tab's right-click menu turns a channel off: its lines no longer reach the tab, and the
		// tab's filter bits keep it (Global is 2)
		Assert.Contains("(+) Global", TestGame.Input("rclick UI Root/Chat/Tab 1", "screen"));
		TestGame.Input("click UI Root/Game Window/Popup/Drop-down List/(+) Global");
		Assert.Equal(2, PlayerPrefs.GetInt("Tab 1"));
		Assert.True(GameObject.Find("UI Root/Chat/Tab 1").GetComponent<UIToggle>().value);
		Assert.EndsWith("\n[Global][Bob]: Hi", TestGame.Say("/g Unheard"));

		// Ignoring a name hides what it sends, what this player sends included
		Assert.EndsWith("Ignoring Bob", TestGame.Say("/ignore Bob"));
		Assert.EndsWith("Ignoring Bob\nTo Bob:  psst", TestGame.Say("/pm Bob: psst"));
		Assert.EndsWith("No longer ignoring Bob", TestGame.Say("/ignore Bob"));
		Assert.Empty(File.ReadAllLines(TestGame.Documents("ClientConfig/ignore.txt")));

		// Five idle minutes make the player away, a key brings it back: the lines go to the tab.
		// (A fresh process has touched no control yet; the engine reset winds the clock back.)
		typeof(Drararix.InputManager).GetField("mLastActive", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Time.realtimeSinceStartup);
		TestGame.Input("wait 301");
		Assert.EndsWith("Bob is away", TestGame.Tab());
		TestGame.Input("key W");
		Assert.EndsWith("Bob is back", TestGame.Tab());
	}
}
