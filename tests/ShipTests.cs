using System;
using System.IO;
using Drararix;
using UnityEngine;
using Xunit;

/// <summary>
/// Ships and combat: sailing on the controls and broadsides hitting an enemy, through GameShip,
/// GunnerCrew, Cannon and Projectile, with the start's "Ships/Sloop" prefab.
/// </summary>

public class ShipTests
{
	/// <summary>
	/// Reset the engine and its random numbers (so a fight goes the same way in any test order),
	/// with the game's configuration, a region of the usual size, the start's prefabs and the
	/// cannonball set.
	/// </summary>

	static void Reset ()
	{
		Engine.Reset();
		UnityEngine.Random.seed = 1;
		string docs = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(docs);
		Environment.SetEnvironmentVariable("GAME_DOCUMENTS", docs);
		GameObject config = new GameObject("Game Config");
		config.AddComponent<TNObject>();
		config.AddComponent<GameConfig>();
		MyPlayer.myShip = null;
		ZoneCreator.terrainSize = 256;

		Scenes.Register();
		GamePrefabs prefabs = new GameObject("Game Prefabs").AddComponent<GamePrefabs>();
		prefabs.regularCannonball = Resources.Load<GameObject>("Prefabs/Cannonball");
	}

	/// <summary>
	/// A ship of the nation, built from the prefab and given the sloop's stats, as the game does
	/// for the player's ship.
	/// </summary>

	static GameShip Ship (Vector3 pos, float angle, int factionID)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Ships/Sloop"), pos, Quaternion.Euler(0f, angle, 0f));
		GameShip ship = go.GetComponent<GameShip>();
		ship.factionID = factionID;
		ship.SetStats(GameConfig.GetShipData("Sloop"), null, 1);
		return ship;
	}

	/// <summary>
	/// An NPC ship made through the game's own creation call (it gets the AI).
	/// </summary>

	static GameShip Npc (string name, int factionID, Vector3 pos)
	{
		GameShip.Create(name, "Sloop", factionID, pos, 0f, 1);
		return GameObject.Find(name).GetComponent<GameShip>();
	}

	/// <summary>
	/// The player's ship, steered by the controls.
	/// </summary>

	static GameShip PlayerShip ()
	{
		GameShip ship = Ship(Vector3.zero, 0f, 1);
		MyPlayer.myShip = ship;
		Engine.Run(1f);
		return ship;
	}

	[Fact]
	public void ShipWithForwardInputMoves ()
	{
		Reset();
		GameShip ship = PlayerShip();
		Vector3 start = ship.transform.position;

		Input.SetKey(KeyCode.W, true);
		Engine.Run(5f);

		Vector3 moved = ship.transform.position - start;
		Assert.True(moved.z > 2f && Mathf.Abs(moved.x) < 0.5f, "moved " + moved);

		// The brake stops it
		Input.SetKey(KeyCode.W, false);
		Input.SetKey(KeyCode.Space, true);
		Engine.Run(3f);
		Assert.True(Mathf.Abs(ship.currentSpeed) < 0.05f, "speed " + ship.currentSpeed);
	}

	[Fact]
	public void KeysAreIgnoredWhileTyping ()
	{
		Reset();
		GameShip ship = PlayerShip();
		GameObject chat = new GameObject("Chat Input");
		chat.AddComponent<UIInput>();
		UICamera.selectedObject = chat;

		Input.SetKey(KeyCode.W, true);
		Engine.Run(3f);

		Assert.True(ship.transform.position.z < 0.1f, "moved to " + ship.transform.position);
		UICamera.selectedObject = null;
	}

	[Fact]
	public void BroadsideHitsAnEnemyAndLowersItsHealth ()
	{
		Reset();
		GameShip ship = Ship(Vector3.zero, 0f, 1);
		GameShip pirate = Npc("Blackbeard", 0, new Vector3(10f, 0f, 0f));
		Engine.Run(5f);

		Assert.True(pirate.health < 1f, "pirate health " + pirate.health);
	}

	[Fact]
	public void ShotLandsOnItsTargetWithinReachAndOnlyInsideTheGunsArc ()
	{
		Reset();
		Cannon c = new Cannon();
		c.trans = new GameObject("Cannon").transform;
		c.trans.rotation = Quaternion.Euler(0f, 90f, 0f);
		float g = -Physics.gravity.y;

		foreach (float dist in new float[] { 4f, 12f, 20f })
		{
			Vector3 vel = c.Fire(new Vector3(dist, 0f, 0f), 16f, 0f, 1f, true);
			float flight = 2f * vel.y / g;
			Assert.Equal(dist, vel.x * flight, 2);
			Assert.Equal(0f, vel.z, 3);
		}

		// Out of reach: the longest shot, at 45 degrees
		Vector3 far = c.Fire(new Vector3(100f, 0f, 0f), 16f, 0f, 1f, true);
		Assert.Equal(far.x, far.y, 3);
		Assert.Equal(16f * 16f / g, Cannon.CalculateMaxRange(16f, 45f, 0f), 3);

		Assert.True(c.CanFireAt(new Vector3(10f, 0f, 3f)));
		Assert.False(c.CanFireAt(new Vector3(0f, 0f, 10f)));
		Assert.False(c.CanFireAt(new Vector3(-10f, 0f, 0f)));

		// A shot reloads the gun
		Assert.False(c.canAim);
		Engine.Run(1.1f);
		Assert.True(c.canAim);
	}
}
