using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 33: the talent window, spending and respec, and the HUD's XP, resource and name labels; then the rules they
/// rest on. The player starts from a saved file holding the XP (saved through the game's own save).
/// </summary>

public class TalentTests : System.IDisposable
{
	const string Dock = "click UI Root/HUD Root/Clickable UI Target(Clone)";

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// Job 33: the pad's button 9 opens the talent window with the point; spending it raises the hull and the player
	/// file keeps it; respec is refused at sea and costs its gold while docked; the HUD's labels.
	/// </summary>

	[Fact]
	public void SpendAndRespec ()
	{
		AdminTests.Enter("Tal", 60);
		Assert.Equal("(XP) 60 / 120", TestGame.Text("UI Root/HUD/XP"));
		Assert.Equal("(G) 250", TestGame.Text("UI Root/HUD/gold"));
		Assert.Equal("(P) 15", TestGame.Text("UI Root/HUD/powder"));
		Assert.Equal("Tal", TestGame.Text("UI Root/HUD/Name"));
		int hull = MyPlayer.myShip.GetStat(GameTools.statHull);

		TestGame.Input("key JoystickButton8", "wait 0.5");
		Assert.Equal("(TP) 1/1", TestGame.Text("UI Root/Talents/Points"));
		Assert.False(GameObject.Find("UI Root/Talents").transform.Find("Respec").gameObject.activeSelf);
		TestGame.Input("click UI Root/Talents/Hull", "click UI Root/Talents/Damage");
		Assert.Equal("(TP) 0/1", TestGame.Text("UI Root/Talents/Points"));
		Assert.Equal("1/5", TestGame.Text("UI Root/Talents/Hull/Number"));
		Assert.Equal("0/5", TestGame.Text("UI Root/Talents/Damage/Number"));

		// Closing saves the point: the stat rises and the file keeps it
		TestGame.Input("key JoystickButton8", "wait 0.5");
		Assert.True(MyPlayer.myShip.GetStat(GameTools.statHull) > hull);
		DataNode saved = DataNode.Read(TestGame.Documents("Players/Tal.player"));
		Assert.Equal(1, saved.GetChild("Talents").GetChild<int>("Hull"));

		// Respec at sea is refused; docked it costs 1 gold and frees the point
		string screen = TestGame.Input("key JoystickButton8", "wait 0.5", "click UI Root/Talents/Respec", "screen");
		Assert.Contains("You must be docked", screen);
		Assert.Equal("1/5", TestGame.Text("UI Root/Talents/Hull/Number"));
		TestGame.Input("key JoystickButton8", Dock, "wait 0.1", "key JoystickButton8", "wait 0.2", "key JoystickButton8",
			"wait 0.2", "click UI Root/Talents/Respec", "wait 0.2");
		Assert.NotNull(MyPlayer.dockedTown);
		Assert.Equal("(TP) 1/1", TestGame.Text("UI Root/Talents/Points"));
		Assert.Equal("0/5", TestGame.Text("UI Root/Talents/Hull/Number"));
		Assert.Equal("(G) 249", TestGame.Text("UI Root/HUD/gold"));
	}

	/// <summary>
	/// The rules: points from XP (50 XP for the first, each next point 20 + 10 per point more), the cap of 750 TP
	/// (the window shows the capped points of the uncapped level), the respec cost by the saved points, and a
	/// maxed talent that another rests on keeps its points.
	/// </summary>

	[Fact]
	public void PointsCapAndRespecCost ()
	{
		AdminTests.Enter("Rules", 856568001);
		Assert.Equal(750, MyPlayer.talentPoints);
		TestGame.Input("key JoystickButton8", "wait 0.5");
		Assert.Equal("(TP) 750/800", TestGame.Text("UI Root/Talents/Points"));

		foreach (int[] c in new int[][] { new int[] { 9, 1 }, new int[] { 10, 1000 }, new int[] { 30, 7500 }, new int[] { 70, 35000 } })
		{
			MyPlayer.SetTalentPoints("Hull", c[0]);
			TestGame.Input("key JoystickButton8", "key JoystickButton8", "wait 0.2");
			Assert.Equal("Reset talents (" + c[1] + ")", TestGame.Text("UI Root/Talents/Respec/Label"));
		}

		// Off1 needs Off0 maxed: with a point in Off1, Off0 gives none back
		const string talents = "click UI Root/Talents/";
		TestGame.Input(talents + "Off0", talents + "Off0", talents + "Off0", talents + "Off1", "rclick UI Root/Talents/Off0");
		Assert.Equal("3/3", TestGame.Text("UI Root/Talents/Off0/Number"));
		Assert.Equal("1/3", TestGame.Text("UI Root/Talents/Off1/Number"));

		foreach (int[] c in new int[][] { new int[] { 50, 0 }, new int[] { 51, 1 }, new int[] { 120, 1 }, new int[] { 121, 2 } })
		{
			MyPlayer.xp = c[0];
			Assert.Equal(c[1], MyPlayer.talentPoints);
		}
	}
}
