using UnityEngine;
using Xunit;

/// <summary>
/// Buffs put on a ship through GameUnit's synced buff list: they take effect, run out, give way
/// to stronger or longer entries of the same name and deal their damage over time.
/// </summary>

public class BuffTests
{
	/// <summary>
	/// A fresh engine with the game's configuration loaded and one offline ship, its own (so
	/// AddBuff applies at once), with its base stats set and held still.
	/// </summary>

	static GameShip Ship ()
	{
		Engine.Reset();
		new GameObject("Game Manager").AddComponent<GameConfig>();
		GameObject go = new GameObject("Ship");
		go.AddComponent<TNObject>();
		go.AddComponent<Rigidbody>().isKinematic = true;
		GameShip ship = go.AddComponent<GameShip>();
		ship.SetStats(null);
		Engine.Step();
		return ship;
	}

	[Fact]
	public void TimedBuffTakesEffectAndEndsAfterItsDuration ()
	{
		GameShip ship = Ship();
		int speed = ship.GetStat(GameTools.statSpeed);

		ship.AddBuff("BuffHaste", 20f, 2f);
		Engine.Run(1f);
		Assert.True(ship.HasBuff<BuffHaste>());
		Assert.Equal(speed + Mathf.RoundToInt(speed * 0.2f), ship.GetStat(GameTools.statSpeed));

		Engine.Run(1.1f);
		Assert.Equal(speed, ship.GetStat(GameTools.statSpeed));
		Assert.Null(ship.GetComponent<BuffHaste>());

		// The expired entry left the synced list too: a new one starts afresh at its own strength.
		ship.AddBuff("BuffHaste", 10f, 1f);
		Engine.Step();
		Assert.Equal(speed + Mathf.RoundToInt(speed * 0.1f), ship.GetStat(GameTools.statSpeed));
	}

	[Fact]
	public void SameBuffAgainKeepsTheStrongerStrengthAndTheLaterEnd ()
	{
		GameShip ship = Ship();
		int armor = ship.GetStat(GameTools.statArmor);

		ship.AddBuff("DebuffArmor", 10f, 4f);
		Engine.Step();
		ship.AddBuff("DebuffArmor", 20f, 1f);
		Engine.Step();
		Assert.Equal(armor - 20, ship.GetStat(GameTools.statArmor));

		// A weaker, shorter one changes nothing; the 4 s end still holds after the 1 s one's end.
		ship.AddBuff("DebuffArmor", 5f, 1f);
		Engine.Run(2f);
		Assert.Equal(armor - 20, ship.GetStat(GameTools.statArmor));
		Assert.Single(ship.GetComponents<DebuffArmor>());

		Engine.Run(2.1f);
		Assert.Equal(armor, ship.GetStat(GameTools.statArmor));
		Assert.False(ship.HasBuff<DebuffArmor>());
	}

	[Fact]
	public void PoisonDealsItsStrengthEverySecondOfItsDuration ()
	{
		GameShip ship = Ship();
		float max = ship.maxHealth;

		ship.AddBuff("BuffPoison", 100f, 2f);
		Engine.Run(3f);
		Assert.Equal(max - 200f * GameConfig.damageMultiplier, ship.health * max, 0);
		Assert.False(ship.HasBuff<BuffPoison>());
	}

	[Fact]
	public void PermanentBuffLastsUntilRemoved ()
	{
		GameShip ship = Ship();
		int armor = ship.GetStat(GameTools.statArmor);

		// A permanent add on a running 1 s buff makes it permanent.
		ship.AddBuff("DebuffArmor", 10f, 1f);
		Engine.Step();
		ship.AddBuff("DebuffArmor", 10f, -1f);
		Engine.Run(5f);
		Assert.Equal(armor - 10, ship.GetStat(GameTools.statArmor));

		ship.RemoveBuff("DebuffArmor");
		Engine.Step();
		Assert.Equal(armor, ship.GetStat(GameTools.statArmor));
		Assert.Null(ship.GetComponent<DebuffArmor>());
	}
}
