using UnityEngine;
using TNet;

/// <summary>
/// Shipwreck that can be salvaged by the player and periodically spawns floating loot nearby.
/// </summary>

public class Shipwreck : MonoBehaviour
{
	/// <summary>
	/// List of shipwrecks in the game.
	/// </summary>

	static public List<Shipwreck> list = new List<Shipwreck>();

	// Cached positions, faster to access than the transform
	public Vector3 position;
	public Vector2 pos2d;

	// Time the player can salvage again
	[System.NonSerialized] float mNextSalvage = 0f;

	/// <summary>
	/// Register this instance.
	/// </summary>

	void OnEnable ()
	{
		list.Add(this);
	}

	/// <summary>
	/// Cleanup.
	/// </summary>

	void OnDisable ()
	{
		list.Remove(this);
	}

	void Start ()
	{
		// Cached once in Start, so a wreck that moves afterwards keeps its old cached position.
		position = transform.position;
		pos2d.x = position.x;
		pos2d.y = position.z;
		
		StartCoroutine(CreateRandomItem());
	}
	
	/// <summary>
	/// Whether the object can be salvaged right now.
	/// </summary>

	public bool canBeSalvaged { get { return mNextSalvage < Time.time; } }

	/// <summary>
	/// Salvage the object.
	/// </summary>

	public void Salvage ()
	{
		if (canBeSalvaged)
		{
			// The cooldown is 60 to 120 seconds, set before the delayed work so repeated calls are
			// refused immediately.
			mNextSalvage = Time.time + Random.Range(60f, 120f);
			StartCoroutine(DelayedSalvage());
		}
	}

	/// <summary>
	/// Delayed salvage logic.
	/// </summary>

	System.Collections.IEnumerator DelayedSalvage ()
	{
		// Loot surfaces at the wreck's position, just below the water line
		Vector3 pos = transform.position;
		pos.y = -0.1f;

		RandomGenerator rand = GameConfig.random;
		GameTools.PlaySound(GameAudio.instance.diveDown, 1f, rand.Range(0.8f, 1.2f), pos);
		yield return new WaitForSeconds(2f);

		GameTools.PlaySound(GameAudio.instance.diveUp, 1f, rand.Range(0.8f, 1.2f), pos);

		// A 10% chance of a gear item, limited by the player's flag; the item category is chosen
		// evenly among four kinds using a separate roll.
		if (rand.value < 0.1f && MyPlayer.canDiveForItems)
		{
			MyPlayer.canDiveForItems = false;
			int level = GameZone.challengeLevel;
			float val = GameConfig.random.value;
			// Quality is capped at 15.
			int quality = Mathf.Min(15, 1 + GameConfig.GetRandomQuality(2f, rand));
			PlayerItem item = null;

			if (val < 0.25f)
			{
				item = GameConfig.GenerateRandomHull(level, quality, rand, GameConfig.Bias.None);
			}
			else if (val < 0.50f)
			{
				item = GameConfig.GenerateRandomSails(level, quality, rand, GameConfig.Bias.None);
			}
			else if (val < 0.75f)
			{
				item = GameConfig.GenerateRandomCannons(level, quality, rand, GameConfig.Bias.None);
			}
			else
			{
				item = GameConfig.GenerateRandomAmmo(level, quality, rand, GameConfig.Bias.None);
			}

			FloatingLoot.Create(pos, item);
			MyPlayer.CompleteBonus(Quest.Bonus.Salvage);
		}
		else
		{
			NamedInt[] items = GameTools.GenerateRandomReward(GameZone.rewardMultiplier);
			if (items != null) FloatingLoot.Create(pos, items);
		}

		if (MyPlayer.affinity == "Exploration")
			MyPlayer.AwardXP(5f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f));
	}

	/// <summary>
	/// Find the closest shipwreck to the player.
	/// </summary>

	static public Shipwreck GetClosest (float min = 1000f)
	{
		if (MyPlayer.myShip == null || !MyPlayer.myShip.isActive) return null;

		Vector3 pos = MyPlayer.myShip.position;
		Vector2 pos2 = new Vector2(pos.x, pos.z);
		Shipwreck sw = null;
		// Squared to match the squared distances; shrinking it as matches are found makes it track
		// the nearest wreck. Returns null when none is within min.
		min *= min;

		for (int i = 0; i < list.size; ++i)
		{
			Shipwreck s = list[i];
			float dist = (s.pos2d - pos2).sqrMagnitude;

			if (dist < min)
			{
				min = dist;
				sw = s;
			}
		}
		return sw;
	}

	/// <summary>
	/// Spawn random items in world.
	/// </summary>

	System.Collections.IEnumerator CreateRandomItem ()
	{
		yield return new WaitForSeconds(GameConfig.random.Range(30f, 240f));

		while (true)
		{
			// Global loot is capped at 30; it is rechecked every 10 seconds while full or while
			// the player has no ship.
			if (FloatingLoot.count < 30 && MyPlayer.myShip)
			{
				CreateLoot();
				yield return new WaitForSeconds(GameConfig.random.Range(120f, 240f));
			}
			else
			{
				yield return new WaitForSeconds(10f);
			}
		}
	}

	void CreateLoot ()
	{
		Vector3 pos = transform.position;
		pos.y = -0.1f;

		RandomGenerator rand = GameConfig.random;
		float val = rand.value;

		// A 4% chance of a luck-scaled item, 4% of a quest, and otherwise a plain reward.
		if (val < 0.04f)
		{
			float luck = 1f + 0.01f * MyPlayer.myShip.GetTalentStrength("Luck");
			int quality = GameConfig.GetRandomQuality(luck, rand);

			PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, true, quality, rand);
			FloatingLoot.Create(pos, item);
		}
		else if (val < 0.08f)
		{
			FloatingLoot.Create(pos, GameConfig.GenerateRandomQuest(rand));
		}
		else
		{
			NamedInt[] items = GameTools.GenerateRandomReward(GameConfig.GetRewardMultiplier(GameZone.lootLevel));
			if (items != null) FloatingLoot.Create(pos, items);
		}
	}
}
