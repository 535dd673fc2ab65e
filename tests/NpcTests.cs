using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Jobs 28 to 30: NPC ships hired, bribed, dismissed and controlled; the AI's raids, adversaries
/// and speech; death, respawn, loot and blueprints. Each test enters zone "2 0" of seed 4242
/// (the faction 2 home, with allied and pirate ships about) as the start does.
/// </summary>

public class NpcTests : System.IDisposable
{
	const string List = "UI Root/Game Window/Popup/Drop-down List/";
	ITestOutputHelper mOut;
	public NpcTests (ITestOutputHelper o) { mOut = o; }

	/// <summary>
	/// Leaves no world map behind for the tests that follow.
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	/// <summary>
	/// An NPC ship of the faction that is not in combat (the names are random: the player reads
	/// them off the name tags).
	/// </summary>

	static GameShip Npc (int faction, GameShip except = null)
	{
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			if (s != except && s.player == null && s.isActive && s.factionID == faction && s.ai != null && !s.isInCombat) return s;
		}
		return null;
	}

	/// <summary>
	/// Right-clicks the ship by its name and returns the popup's entries, as the screen shows them.
	/// </summary>

	static string[] RightClick (GameShip ship)
	{
		UIGameWindow.popupList.Clear();
		TestGame.Input("rclick " + ship.name);
		return System.Array.ConvertAll(UIGameWindow.popupList.items.ToArray(), NGUIText.StripSymbols);
	}

	/// <summary>
	/// Types the line into the chat's input and submits it.
	/// </summary>

	static string Say (string text) { return TestGame.Input("type UI Root/Chat/Input " + text, "submit UI Root/Chat/Input", "screen"); }

	void Dump ()
	{
		mOut.WriteLine("t=" + Time.time + " me=" + (MyPlayer.myShip ? MyPlayer.myShip.position.ToString() : "-") + " gold=" + MyPlayer.gp);
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			AIShip ai = s.ai;
			mOut.WriteLine(s.name + " f=" + s.factionID + " pos=" + s.position + " xp=" + s.xp + " combat=" + s.isInCombat + " ai=" + (ai != null ? ai.state + " follow=" + ai.followTarget + " ctl=" + ai.control : "-"));
		}
	}

	[Fact]
	public void HireDismissBribeAndControl ()
	{
		RegionTests.Enter("4242", "2 0");
		GameShip me = MyPlayer.myShip;
		int gold = MyPlayer.gp;

		// An allied ship: hired for its price, it follows and escorts
		GameShip ally = Npc(2);
		string[] items = RightClick(ally);
		Assert.Single(items);
		Assert.StartsWith(Localization.Format("Hire for", ""), items[0]);
		int price = int.Parse(items[0].Substring(items[0].LastIndexOf(' ') + 1));
		Assert.Contains(items[0], TestGame.Input("screen"));
		string screen = TestGame.Input("click " + List + items[0], "wait 0.5", "screen");
		Assert.Equal(gold - price, MyPlayer.gp);
		Assert.Same(me, ally.ai.followTarget);
		Assert.Matches(Localization.Get("Following0") + "|" + Localization.Get("Following1") + "|" + Localization.Get("Following2"), screen);
		TestGame.Input("wait 3");
		Assert.Equal(AIShip.State.Escort, ally.ai.state);

		// Again: Dismiss
		Assert.Equal(new string[] { Localization.Get("Dismiss") }, RightClick(ally));
		TestGame.Input("click " + List + Localization.Get("Dismiss"), "wait 0.5");
		Assert.Null(ally.ai.followTarget);
		gold = MyPlayer.gp;

		// A pirate: bribed, it joins the player's faction and follows
		GameShip pirate = Npc(0);
		items = RightClick(pirate);
		Assert.StartsWith(Localization.Format("Bribe for", ""), items[0]);
		price = int.Parse(items[0].Substring(items[0].LastIndexOf(' ') + 1));
		TestGame.Input("click " + List + items[0], "wait 0.5");
		Assert.Equal(gold - price, MyPlayer.gp);
		Assert.Equal(2, pirate.factionID);
		Assert.Same(me, pirate.ai.followTarget);

		// Another pirate with too little gold left
		GameShip other = Npc(0);
		items = RightClick(other);
		price = int.Parse(items[0].Substring(items[0].LastIndexOf(' ') + 1));
		Assert.True(price > MyPlayer.gp);
		Assert.Contains(NGUIText.StripSymbols(Localization.Format("Can't afford", GameTools.FormatGold(price, false, true), GameTools.FormatGold(MyPlayer.gp, false, true))),
			NGUIText.StripSymbols(TestGame.Input("click " + List + items[0], "wait 0.5", "screen")));
		Assert.Equal(0, other.factionID);
		Assert.Null(other.ai.followTarget);

		// Two followers are the most: the third gets no popup
		items = RightClick(ally);
		TestGame.Input("click " + List + items[0], "wait 0.5");
		Assert.Same(me, ally.ai.followTarget);
		Assert.Empty(RightClick(other));
		Assert.Contains(Localization.Format("Max followers", 2), TestGame.Input("screen"));

		// An observer: Control needs the TP, unless the server option frees it; steered with
		// the keys as the player's own ship, then released
		Assert.Contains(Localization.Get("Observer on"), Say("/obs"));
		Assert.Null(MyPlayer.myShip);
		GameShip npc = Npc(2);
		Assert.Equal(new string[] { Localization.Get("Observe"), Localization.Get("Control") }, RightClick(npc));
		Assert.Contains(Localization.Format("Requires TP", 50), NGUIText.StripSymbols(TestGame.Input("click " + List + Localization.Get("Control"), "wait 0.5", "screen")));
		Assert.Null(npc.ai.control);
		Say("/set freeControl=true");
		RightClick(npc);
		TestGame.Input("click " + List + Localization.Get("Control"), "wait 0.5");
		Assert.Same(GamePlayer.me, npc.ai.control);
		Assert.Same(npc, MyPlayer.ship);
		Vector3 pos = npc.position;
		TestGame.Input("hold W 4");
		Assert.True(Vector3.Distance(pos, npc.position) > 5f, npc.position.ToString());
		Assert.Equal(new string[] { Localization.Get("Observe"), Localization.Get("Release") }, RightClick(npc));
		TestGame.Input("click " + List + Localization.Get("Release"), "wait 0.5");
		Assert.Null(npc.ai.control);
		Assert.Null(MyPlayer.ship);
	}
}
