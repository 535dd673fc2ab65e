/*
 * Collects scene-assigned cannonball, boss cannonball and splash prefabs plus two physic materials
 * on one component, and publishes it through a static field that each Awake overwrites, so the
 * last copy to awaken is what callers reach.
 */
using UnityEngine;

namespace Drararix
{
	public class GamePrefabs : MonoBehaviour
	{
		public static GamePrefabs instance;

		// Prefabs used by cannons
		public GameObject regularCannonball;
		public GameObject critCannonball;
		public GameObject corrosiveCannonball;
		public GameObject shreddingCannonball;
		public GameObject explosiveCannonball;

		// Prefabs used by cannons (boss)
		public GameObject regularCannonballB;
		public GameObject critCannonballB;
		public GameObject corrosiveCannonballB;
		public GameObject shreddingCannonballB;
		public GameObject explosiveCannonballB;

		// Splash prefab
		public GameObject cannonballSplash;

		// Physic materials
		public PhysicMaterial hullMat;
		public PhysicMaterial noFrictionMat;

		void Awake () { instance = this; }
	}
}
