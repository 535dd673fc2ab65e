using UnityEngine;

/// <summary>
/// The region's quest pieces: the quest log with its label (the objectives of the quests the ship
/// carries), the berth's trigger by which the town quests know the ship has arrived, and the fog's
/// revealer around the player's ship.
/// </summary>

static public class RegionQuests
{
	/// <summary>
	/// Creates the quest log under the region's UI root.
	/// </summary>

	static public void Build (GameObject root)
	{
		UIQuestLog log = Ui.Add<UIQuestLog>(root, "Quest Log");
		log.label = Ui.Label(log.gameObject, "Label");
		log.gameObject.AddComponent<Revealer>();
	}

	/// <summary>
	/// Reveals the fog within the player's ship's sight, as the fog add-on's revealer does.
	/// </summary>

	public class Revealer : MonoBehaviour
	{
		void Update ()
		{
			GameShip ship = MyPlayer.myShip;
			if (ship != null) FOWSystem.Reveal(ship.position, ship.sightRange);
		}
	}

	/// <summary>
	/// The trigger around a dock's berth (the quests' OnTriggerEnter looks for the town above it),
	/// on the layer raycasts ignore.
	/// </summary>

	static public void Berth (GameObject dock, float distance)
	{
		GameObject go = Ui.Child(dock, "Berth");
		go.layer = 2;
		go.transform.localPosition = new Vector3(0f, 0f, distance);
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.isTrigger = true;
		col.radius = 3f;
	}
}
