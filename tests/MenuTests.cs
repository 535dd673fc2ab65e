/*
 * These tests drive the main menu through TestGame.Input commands and check the screen text, the
 * saved files, PlayerPrefs and the network state. Every test boots the game first. SaveAndRestart
 * leaves a saved world and player on disk and loads the menu again, and the listing and deleting
 * tests read the menu it produces.
 */
using System.IO;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1 to 4: the main menu, deleting saves, hosting and joining.
/// </summary>

public class MenuTests
{
	/// <summary>
	/// Widget paths under the main menu start with this prefix; commands such as "click" and "type"
	/// take the full path.
	/// </summary>
	const string menu = "UI Root/Main Menu/";

	/// <summary>
	/// Writes a world file (as the server saves it) and a player file, remembers the names as the
	/// menu's inputs do, and loads the menu again, as the game does on its next start.
	/// </summary>

	static void SaveAndRestart ()
	{
		// Starting the server on the world path and saving to it leaves a world file in the form
		// the server writes, so the menu lists "Sea".
		TNServerInstance.Start(TestGame.Documents("Worlds/Sea.dat"));
		TNServerInstance.SaveTo(TestGame.Documents("Worlds/Sea.dat"));
		TNServerInstance.Stop();
		Directory.CreateDirectory(TestGame.Documents("Players"));
		File.WriteAllBytes(TestGame.Documents("Players/Bob.player"), new byte[] { 1 });
		// These keys are what the menu's inputs would have stored, so after the reload it offers
		// Continue with the existing player.
		PlayerPrefs.SetString("World", "Sea");
		PlayerPrefs.SetString("Username", "Bob");
		Application.LoadLevel(0);
		// The reloaded level gets a second to build the menu before the screen is read.
		Engine.Run(1f);
	}

	[Fact]
	public void BootShowsTheMainMenu ()
	{
		TestGame.Boot();
		string screen = TestGame.Input("screen");
		Assert.Contains("v.2016-02-09.0", screen);
		Assert.Contains("Create", screen);
		// Nothing follows the colon because no world is saved yet.
		Assert.Contains("Worlds: \n", screen);

		SaveAndRestart();
		screen = TestGame.Input("screen");
		Assert.Contains("Continue", screen);
		Assert.Contains("existing player", screen);
		Assert.Contains("Worlds: Delete, Sea", screen);
		Assert.Contains("Players: Delete, Bob", screen);
	}

	[Fact]
	public void DeletesASavedWorldAndPlayer ()
	{
		TestGame.Boot();
		SaveAndRestart();
		string screen = TestGame.Input(
			"click " + menu + "World List",
			"click " + menu + "World List/Drop-down List/Delete",
			"wait 0.5",
			"screen");
		// The first Delete click only asks for confirmation in the status bar; the world file is
		// still there at this point.
		Assert.Contains("Delete Sea? Click here to confirm", screen);

		// Clicking the status bar confirms the world's deletion, and the same two steps then
		// delete the player.
		screen = TestGame.Input("click UI Root/Status Bar",
			"click " + menu + "Player List",
			"click " + menu + "Player List/Drop-down List/Delete",
			"click UI Root/Status Bar",
			"screen");
		Assert.False(File.Exists(TestGame.Documents("Worlds/Sea.dat")));
		Assert.False(File.Exists(TestGame.Documents("Players/Bob.player")));
		Assert.Contains("Worlds: Delete\n", screen);
		Assert.Contains("Players: Delete\n", screen);
	}

	[Fact]
	public void CreateHostsTheWorldAndJoinsIt ()
	{
		TestGame.Boot();
		TestGame.Input("type " + menu + "Username Bob", "type " + menu + "World Sea", "click " + menu + "Create", "wait 1");
		Assert.True(TNServerInstance.isActive);
		Assert.Equal(TestGame.Documents("Worlds/Sea.dat"), GlobalManager.serverFilePath);
		Assert.True(TNManager.isConnected);
		Assert.Equal(10000, TNManager.channelID);
		Assert.Equal("2. WorldGen", Application.loadedLevelName);
	}

	[Fact]
	public void CreateOrConnectWithoutANameIsRefused ()
	{
		TestGame.Boot();
		string screen = TestGame.Input("click " + menu + "Create", "wait 1", "screen");
		Assert.Contains("Give yourself a name", screen);
		Assert.False(TNServerInstance.isActive);

		screen = TestGame.Input("type " + menu + "Address 127.0.0.1:5127", "click " + menu + "Connect", "wait 1", "screen");
		Assert.Contains("Give yourself a name", screen);
		Assert.False(TNManager.isConnected);
	}

	[Fact]
	public void LicenceGateRefusesWhenTheWorldDisallowsPirates ()
	{
		TestGame.Boot();
		Directory.CreateDirectory(TestGame.Documents("Worlds"));
		// The world file is written by hand with allowPirates off, so Create must stop before
		// connecting and stay on the Menu level.
		File.WriteAllText(TestGame.Documents("Worlds/Sea.dat"), "Server\n\tOptions\n\t\tallowPirates = false\n");
		TestGame.Input("type " + menu + "Username Bob", "type " + menu + "World Sea", "click " + menu + "Create", "wait 1");
		Assert.False(TNManager.isConnected);
		Assert.NotEqual(10000, TNManager.channelID);
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void ConnectToAnAddressWhereNothingListensFails ()
	{
		TestGame.Boot();
		// The server listens on 5127 while the address typed is 5999, so the connection fails and
		// the address is never added to AddressList.
		TNServerInstance.Start(5127, 0, TestGame.Documents("Worlds/Open.dat"), true);
		string screen = TestGame.Input("type " + menu + "Username Ann", "type " + menu + "Address 127.0.0.1:5999",
			"click " + menu + "Connect", "wait 1", "screen");
		Assert.Contains("Unable to connect", screen);
		Assert.False(TNManager.isConnected);
		Assert.Equal("", PlayerPrefs.GetString("AddressList"));
	}

	[Fact]
	public void AddressListPutsTheNewestFirstAndKeepsSix ()
	{
		TestGame.Boot();
		PlayerPrefs.SetString("AddressList", "a|b|127.0.0.1:5127|c|d|e|f");
		TNServerInstance.Start(5127, 0, TestGame.Documents("Worlds/Open.dat"), true);
		TestGame.Input("type " + menu + "Username Ann", "type " + menu + "Address 127.0.0.1:5127", "click " + menu + "Connect", "wait 1");
		Assert.Equal("127.0.0.1:5127|a|b|c|d|e", PlayerPrefs.GetString("AddressList"));
	}
}
