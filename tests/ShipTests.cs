using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the player's ship that no job's test covers: the keys do nothing while a text field
/// is being typed in, and a gun fires only inside its arc and reaches as far as its shot carries.
/// Each test enters zone "0 0" of seed 4242 as the start does.
/// </summary>

public class ShipTests : System.IDisposable
{
	/// <summary>
	/// Leaves no world map behind for the tests that follow.
	/// </summary>

	public void Dispose ()
	{
		Engine.Reset();
		new GameObject("World").AddComponent<GameWorld>();
		Engine.Reset();
	}

	[Fact]
	public void KeysAreIgnoredWhileTyping ()
	{
		RegionTests.Enter("4242", "0 0");
		GameShip ship = MyPlayer.myShip;
		Vector3 start = ship.position;

		// W held with the chat's input selected: the ship does not move
		TestGame.Input("click UI Root/Chat/Input", "down W", "wait 3");
		Assert.Equal(0f, ship.moveAxis.y);
		TestGame.Input("up W");
		Assert.True(Vector3.Distance(start, ship.position) < 0.1f, ship.position.ToString());
	}

	[Fact]
	public void AGunFiresOnlyInsideItsArcAndReachesAsFarAsItsShotCarries ()
	{
		RegionTests.Enter("4242", "0 0");
		GunnerCrew crew = MyPlayer.myShip.GetComponent<GunnerCrew>();
		float reach = crew.maxRange, v = crew.baseVelocity, g = -Physics.gravity.y;
		Cannon gun = crew.cannons[0];
		Vector3 muzzle = gun.trans.position;
		Vector3 fwd = gun.trans.forward;
		fwd.y = 0f;
		fwd.Normalize();

		// Within reach the shot comes down on the point, level with the muzzle
		Vector3 vel = gun.Fire(muzzle + fwd * reach * 0.5f, v, 0f, crew.baseRecharge, true);
		Assert.Equal(reach * 0.5f, new Vector2(vel.x, vel.z).magnitude * 2f * vel.y / g, 2);

		// Out of reach: the longest shot, at 45 degrees, comes down on the sea at the crew's reach
		vel = gun.Fire(muzzle + fwd * reach * 2f, v, 0f, crew.baseRecharge, true);
		float flat = new Vector2(vel.x, vel.z).magnitude;
		Assert.Equal(flat, vel.y, 3);
		Assert.Equal(reach, flat * (vel.y + Mathf.Sqrt(vel.y * vel.y + 2f * g * muzzle.y)) / g, 2);

		// Its arc: 20 degrees off its line, not the ship's bow nor the other side
		Assert.True(gun.CanFireAt(muzzle + Quaternion.Euler(0f, 20f, 0f) * fwd * 10f));
		Assert.False(gun.CanFireAt(muzzle + MyPlayer.myShip.transform.forward * 10f));
		Assert.False(gun.CanFireAt(muzzle - fwd * 10f));

		// A shot reloads the gun
		Assert.False(gun.canAim);
		TestGame.Input("wait 1.1");
		Assert.True(gun.canAim);
	}
}
