using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 27: the tutorial quests of zone 0 0 and the quest of a Combat instance, then the quests'
/// reward rules. Each test hosts (as Bob, a new player, or from a saved player) and enters zone
/// 0 0 of seed 4242 as the start does.
/// </summary>

public class TutorialTests : System.IDisposable
{
	const string Dialog = "UI Root/Dialog/Panel/";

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
	/// Waits (simulated time, in steps of the seconds given) until the condition holds, at most
	/// the steps given; answers whether it holds.
	/// </summary>

	static bool WaitFor (System.Func<bool> condition, float step, int steps)
	{
		for (int i = 0; i < steps && !condition(); ++i) TestGame.Input("wait " + step);
		return condition();
	}

	[Fact]
	public void Job27TheTutorialTownIsCapturedAndTheInstanceOfferFollows ()
	{
		RegionTests.Enter("4242", "0 0");
		CaptureTests.ClearTheSea();
		GameShip ship = MyPlayer.myShip;
		Assert.False(MyPlayer.Get<bool>("tutorial0"));

		// After 600 s the farthest town turns pirate and the tutorial's dialog shows
		Assert.True(WaitFor(() => ship.GetComponent<QuestTutorial0>() != null, 10f, 65));
		QuestTutorial0 q = ship.GetComponent<QuestTutorial0>();
		GameTown town = GameTown.Find(q.target);
		Assert.Equal(0, town.factionID);
		string screen = TestGame.Input("wait 0.5", "screen");
		Assert.Contains(q.objectiveText, screen);
		Assert.Contains(Localization.Get("QuestTutorial0 Info"), screen);
		Assert.Equal("(G) 250", GameObject.Find(Dialog + "Rewards").GetComponent<UILabel>().text);
		TestGame.Input("click " + Dialog + "No");

		// Staying at its berth captures it: the quest completes, the flag is saved
		ship.transform.position = town.dock.respawnPos;
		ship.transform.rotation = Quaternion.Euler(0f, town.dock.respawnAngle, 0f);
		Assert.True(WaitFor(() => town.factionID != 0, 1f, 80));
		TestGame.Input("wait 0.5");
		Assert.True(MyPlayer.Get<bool>("tutorial0"));
		Assert.False(q.isValid);

		// The instance offer follows, with its dialog, once
		Assert.True(WaitFor(() => ship.GetComponent<QuestTutorial1>() != null, 10f, 30));
		screen = TestGame.Input("wait 0.5", "screen");
		Assert.Contains(Localization.Get("QuestTutorial1 Help"), screen);
		Assert.Equal(1, MyPlayer.Get<int>("tutorial1"));
	}

	/// <summary>
	/// Items in the player's inventory.
	/// </summary>

	static int Items ()
	{
		int count = 0;
		foreach (TNet.DataNode slot in MyPlayer.inventory.children) if (slot.Get<PlayerItem>() != null) ++count;
		return count;
	}

	/// <summary>
	/// The player idle for over 5 minutes (its last input that long ago) or active again (the mouse
	/// moved), as the player's AFK flag reads it on the next frame.
	/// </summary>

	static void Idle (bool idle)
	{
		if (idle) typeof(Drararix.InputManager).GetField("mLastActive", BindingFlags.NonPublic | BindingFlags.Static)
			.SetValue(null, Time.realtimeSinceStartup - 301f);
		else TestGame.Input("mouse 10 10");
		TestGame.Input("wait 0.1");
		Assert.Equal(idle, GamePlayer.me.isAFK);
	}

	/// <summary>
	/// The pirate raid's quest the team manager gives the player's ship, its rewards set to these
	/// name and value pairs.
	/// </summary>

	static QuestRaid Raid (params object[] rewards)
	{
		TeamManager.StartRaid();
		TestGame.Input("wait 0.2");
		QuestRaid q = MyPlayer.myShip.GetComponent<QuestRaid>();
		Assert.True(q.isValid);
		q.rewards.children.Clear();
		for (int i = 0; i < rewards.Length; i += 2) q.rewards.SetChild((string)rewards[i], rewards[i + 1]);
		return q;
	}

	[Fact]
	public void TheCombatInstanceQuestCompletesWhenItsPiratesAreDefeated ()
	{
		// A player offered the instance (tutorial1 = 1): back in the world the offer is carried again
		GameShip ship = CaptureTests.Enter("Tutor", "0 0");
		Assert.True(WaitFor(() => ship.GetComponent<QuestTutorial1>() != null, 0.5f, 4));
		Assert.DoesNotContain(Localization.Get("QuestTutorial1 Help"), TestGame.Input("screen"));

		// A Combat instance (the instance dialog's choice at first): its quest shows its dialog and
		// moves the tutorial on
		TestGame.Input("click UI Root/HUD/Instance", "click UI Root/Instance Dialog/Accept", "wait 6");
		Assert.Equal(GameZone.RegionType.Combat, GameZone.regionType);
		ship = MyPlayer.myShip;
		QuestCombatInstance q = ship.GetComponent<QuestCombatInstance>();
		Assert.NotNull(q);
		Assert.Equal(2, MyPlayer.Get<int>("tutorial1"));
		string screen = TestGame.Input("screen");
		Assert.Contains(Localization.Get("QuestCombatInstance Info"), screen);
		TestGame.Input("click " + Dialog + "No");

		// Six of its seven pirate towns taken at once; the last captured by staying at its berth
		CaptureTests.ClearTheSea();
		GameTown last = null;
		foreach (GameTown t in GameTown.list)
		{
			if (t.factionID != 0) continue;
			if (last != null) t.ChangeFaction(ship.factionID);
			else last = t;
		}
		Assert.Equal(1, GameTown.Count(0));
		string complete = Localization.Format("Quest complete", GameTools.FormatResources(q.rewards, "  "));
		string reward = q.rewardItem.name;
		int items = Items();
		ship.transform.position = last.dock.respawnPos;
		ship.transform.rotation = Quaternion.Euler(0f, last.dock.respawnAngle, 0f);
		Assert.True(WaitFor(() => last.factionID != 0, 1f, 80));

		// Pirates defeated: the quest complete with its rewards (no bonus done: the reward item
		// alone), the tutorial done
		screen = TestGame.Input("wait 0.5", "screen");
		Assert.Contains(complete, screen);
		Assert.Contains(reward, screen);
		Assert.True(MyPlayer.HasItem(reward));
		Assert.Equal(items + 1, Items());
		Assert.False(q.isValid);
		Assert.Equal(3, MyPlayer.Get<int>("tutorial1"));
		Assert.Equal(Localization.Get("No quests"), UIQuestLog.instance.label.text);

		// XP of an instance's quest goes to the players not away: none, the XP alone unpaid and the
		// quest complete; the player back, the whole XP
		QuestRaid raid = Raid("xp", 100f, "gold", 10);
		int xp = MyPlayer.xp, gold = MyPlayer.GetResource("gold");
		Idle(true);
		MyPlayer.CompleteQuest<QuestRaid>();
		Assert.False(raid.isValid);
		Assert.Equal(xp, MyPlayer.xp);
		Assert.Equal(gold + 10, MyPlayer.GetResource("gold"));
		Idle(false);
		Object.Destroy(raid);
		TestGame.Input("wait 0.1");
		ship.gameObject.AddComponent<QuestRaid>();
		raid = Raid("xp", 100f, "gold", 10);
		MyPlayer.CompleteQuest<QuestRaid>();
		Assert.False(raid.isValid);
		Assert.Equal(xp + Mathf.RoundToInt(100f * GameConfig.GetFactionXpMultiplier(MyPlayer.factionID)), MyPlayer.xp);
		Assert.Equal(gold + 20, MyPlayer.GetResource("gold"));
	}

	[Fact]
	public void QuestRewardsPayTheCompletedBonusesAndNothingForValuesThatMakeNoSense ()
	{
		RegionTests.Enter("4242", "0 0");
		CaptureTests.ClearTheSea();

		// One bonus completed (Pacifist, done at the end), one still pursued: the reward item and one
		// bonus item. Values outside 0 to 200000 are logged and paid as nothing. In the world the XP
		// is not shared: paid to a player away too.
		QuestRaid q = Raid("xp", 100f, "gold", 200001, "wood", 200000, "stone", -5);
		q.activeBonuses = new TNet.List<Quest.Bonus> { Quest.Bonus.Pacifist, Quest.Bonus.Aggressive };
		int items = Items(), xp = MyPlayer.xp, gold = MyPlayer.GetResource("gold"), wood = MyPlayer.GetResource("wood"),
			stone = MyPlayer.GetResource("stone");
		Idle(true);
		MyPlayer.CompleteQuest<QuestRaid>();
		Assert.False(q.isValid);
		Assert.Equal(new Quest.Bonus[] { Quest.Bonus.Pacifist }, q.completedBonuses.ToArray());
		Assert.Equal(items + 2, Items());
		Assert.Equal(gold, MyPlayer.GetResource("gold"));
		Assert.Equal(wood + 200000, MyPlayer.GetResource("wood"));
		Assert.Equal(stone, MyPlayer.GetResource("stone"));
		Assert.Equal(xp + Mathf.RoundToInt(100f * GameConfig.GetFactionXpMultiplier(MyPlayer.factionID)), MyPlayer.xp);
		string log = System.IO.File.ReadAllText(TestGame.Documents("Log.txt"));
		Assert.Contains("WARNING: Quest reward makes no sense: gold 200001", log);
		Assert.Contains("WARNING: Quest reward makes no sense: stone -5", log);
		Assert.DoesNotContain("wood", log);
	}
}
