using System;
using System.IO;
using Drararix;
using UnityEngine;
using Xunit;

/// <summary>
/// Ships and combat: sailing on the controls and broadsides hitting an enemy, through GameShip,
/// GunnerCrew, Cannon and Projectile. The ship is built with the parts a ship prefab has.
/// </summary>

public class ShipTests
{
	/// <summary>
	/// Reset the engine, load the configuration and register a ship prefab and the cannonball.
	/// </summary>

	static void Reset ()
	{
		Engine.Reset();
		string docs = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(docs);
		Environment.SetEnvironmentVariable("GAME_DOCUMENTS", docs);
		GameConfig.Load();
		MyPlayer.myShip = null;

		Engine.RegisterPrefab("Test/Sloop", Sloop);
		Engine.RegisterPrefab("Test/Cannonball", Cannonball);
		GamePrefabs prefabs = new GameObject("Game Prefabs").AddComponent<GamePrefabs>();
		prefabs.regularCannonball = Resources.Load<GameObject>("Test/Cannonball");
	}

	/// <summary>
	/// Ship prefab: network object, rigid body, ship, gunners with a cannon facing each side and a
	/// hull collider on the "Hull" layer.
	/// </summary>

	static GameObject Sloop ()
	{
		GameObject go = new GameObject("Sloop");
		go.AddComponent<TNObject>();
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 1000f;
		go.AddComponent<GameShip>();
		go.AddComponent<GunnerCrew>().fireEffectPrefab = null;

		Transform cannons = new GameObject("Cannons").transform;
		cannons.parent = go.transform;

		for (int i = 0; i < 2; ++i)
		{
			Transform c = new GameObject("Cannon " + i).transform;
			c.parent = cannons;
			c.localPosition = new Vector3(i == 0 ? -0.8f : 0.8f, 0.8f, 0f);
			c.localRotation = Quaternion.Euler(0f, i == 0 ? -90f : 90f, 0f);
		}

		GameObject hull = new GameObject("Hull");
		hull.layer = LayerMask.NameToLayer("Hull");
		hull.transform.parent = go.transform;
		BoxCollider box = hull.AddComponent<BoxCollider>();
		box.size = new Vector3(1.6f, 1.5f, 4f);
		return go;
	}

	/// <summary>
	/// Cannonball prefab: rigid body, small sphere collider and the projectile.
	/// </summary>

	static GameObject Cannonball ()
	{
		GameObject go = new GameObject("Cannonball");
		go.layer = LayerMask.NameToLayer("Projectile");
		go.AddComponent<Rigidbody>();
		go.AddComponent<SphereCollider>().radius = 0.1f;
		go.AddComponent<Projectile>().particles = new ParticleSystem[0];
		return go;
	}

	static GameShip Ship (Vector3 pos, float angle, int factionID)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Test/Sloop"), pos, Quaternion.Euler(0f, angle, 0f));
		GameShip ship = go.GetComponent<GameShip>();
		ship.factionID = factionID;
		return ship;
	}

	[Fact]
	public void ShipWithForwardInputMoves ()
	{
		Reset();
		GameShip ship = Ship(Vector3.zero, 0f, 1);
		MyPlayer.myShip = ship;
		Engine.Run(1f);
		Vector3 start = ship.transform.position;

		Input.SetKey(KeyCode.W, true);
		Engine.Run(5f);

		Vector3 moved = ship.transform.position - start;
		Assert.True(moved.z > 2f, "moved " + moved);
		Assert.True(Mathf.Abs(moved.x) < 0.5f, "moved " + moved);
		Assert.True(ship.currentSpeed > 0.5f);
	}

	[Fact]
	public void BroadsideHitsAnEnemyAndLowersItsHealth ()
	{
		Reset();
		GameShip ship = Ship(Vector3.zero, 0f, 1);
		GameShip pirate = Ship(new Vector3(10f, 0f, 0f), 0f, 0);
		Engine.Run(5f);

		Assert.True(pirate.health < 1f, "pirate health " + pirate.health);
	}
}
