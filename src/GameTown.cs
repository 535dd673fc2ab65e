/*
 * Runs one harbour town: the host simulates its buildings, its resource production and demand, its
 * quest offers and its shop inventory, and every client mirrors that state. Creation goes from
 * Create on the host through TNManager.CreateEx to OnCreateTown2 on every client, which fills in
 * the fields and calls Init; Init sorts the building spots, spawns the dock and loads the quest
 * templates. On the host, Update places the first buildings, fills empty production and demand
 * lists, brings cooled-down resources back and resets everything on a timer. Each host-side change
 * ends in Sync, which pushes the full state to the other clients. Clients ask for changes by
 * sending RFCs to the host. Each completed task lowers a counter, and when it runs out the town
 * grows and more buildings are placed.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Town is a collection of buildings around a dock. It produces and demands resources,
/// trades items and offers quests to players.
/// </summary>

public class GameTown : GameUnit
{
	/// <summary>
	/// Handler signature for onChange, which receives the town whose replicated state or name
	/// changed.
	/// </summary>
	public delegate void OnChange (GameTown town);
	public delegate void ChangeNotification (GameTown town);
	/// <summary>
	/// Raised by Sync, by OnSyncTown3 and by SetName, so UI on the host and on clients hears about
	/// every state change.
	/// </summary>
	static public OnChange onChange;
	/// <summary>
	/// Raised once at the end of Init, after the dock and the quest templates exist.
	/// </summary>
	static public ChangeNotification onInit;
	/// <summary>
	/// Raised at the end of ResetQuestsAndInventory, which only the host runs, once the new
	/// inventory has been built.
	/// </summary>
	static public ChangeNotification onResetInventory;
	
	/// <summary>
	/// One entry is chosen with Unity's Random seeded from dockPos, so every client that runs Init
	/// picks the same dock.
	/// </summary>
	public GameObject[] dockPrefabs;
	/// <summary>
	/// Picked with mRandom in PlaceBuildings. The first building may only use the first two
	/// entries.
	/// </summary>
	public GameObject[] buildingPrefabs;
	/// <summary>
	/// Set from GameZone.SurveyResources through the creation call. Update does nothing at all
	/// while this is null or empty.
	/// </summary>
	public string[] baseResources;
	/// <summary>
	/// Copied into mSize by the host on its first Update, while mSize is still 0.
	/// </summary>
	public int startingSize = 1;

	/// <summary>
	/// Each entry's count is the number of units on offer. OnSetProduction takes a resource out of
	/// demand before adding it here, and OnSetDemand does the reverse.
	/// </summary>
	public List<TownResource> production = new List<TownResource>();
	public List<TownResource> demand = new List<TownResource>();
	/// <summary>
	/// Kept out of Unity serialization. Replicated through Sync, and OnSell trims it to the 25
	/// newest items.
	/// </summary>
	[System.NonSerialized] public List<PlayerItem> inventory = new List<PlayerItem>();

	/// <summary>
	/// Supplied by OnCreateTown2. Init logs an error and disables the component when this is null.
	/// </summary>
	[HideInInspector] public Vector3[] buildingSpots;
	[HideInInspector] public Vector3 dockPos;
	[HideInInspector] public float dockAngle;
	
	/// <summary>
	/// Seeded in Init from the world seed and the town position, so rolls made with it follow from
	/// where the town sits.
	/// </summary>
	[System.NonSerialized] RandomGenerator mRandom;
	[System.NonSerialized] GameObject mRoot;
	[System.NonSerialized] GameDock mDock;
	/// <summary>
	/// A value of 0 means no buildings have been placed yet. On clients it only grows, because
	/// OnSyncTown3 ignores smaller sizes.
	/// </summary>
	[System.NonSerialized] int mSize;
	/// <summary>
	/// When set, the next Update or PlaceBuildings call runs Recalculate to drop building spots
	/// that are now blocked.
	/// </summary>
	[System.NonSerialized] bool mRecalculate;
	/// <summary>
	/// Makes sure this town adds to mCreated only once, and lets OnDestroy undo exactly that.
	/// </summary>
	[System.NonSerialized] bool mRegistered;
	/// <summary>
	/// Reported as isActive. It becomes true only after mDock.Activate has been called.
	/// </summary>
	[System.NonSerialized] bool mFunctional;
	/// <summary>
	/// Time of the next periodic reset, in whole seconds of server time. Update compares it with
	/// TNManager.serverTime divided by 1000.
	/// </summary>
	[System.NonSerialized] long mNextReset;
	[System.NonSerialized] string mFounder;

	/// <summary>
	/// Quest templates added by AddQuest. mQuests holds the offers made from them, each one a fresh
	/// clone of its template's data.
	/// </summary>
	[System.NonSerialized] List<QuestEntry> mQuestTypes = new List<QuestEntry>();
	[System.NonSerialized] List<QuestEntry> mQuests = new List<QuestEntry>();
	
	public List<QuestEntry> quests { get { return mQuests; } }
	public int tasksNeeded { get { return mTaskRequirement; } }
	/// <summary>
	/// Tasks still needed before Complete calls Grow. Set by ResetTaskRequirement and replicated
	/// with the SetQR RFC.
	/// </summary>
	[System.NonSerialized] int mTaskRequirement = 5;

	/// <summary>
	/// Names of Quest.Bonus values, cached on first use. Only its length is used, to limit the
	/// random bonus range.
	/// </summary>
	static string[] questTypes = null;

	public override bool isActive { get { return mFunctional; } }
	public override bool canBeAttacked { get { return false; } }
	public override string unitType { get { return "Town"; } }
	public override string mapIcon { get { return "Map Icon - House"; } }
	public override GameUnit.Visibility mapVisibility { get { return GameUnit.Visibility.OnceVisited; } }

	/// <summary>
	/// Read from the dock, so it needs Init to have run. The Find helpers below measure distance
	/// with it.
	/// </summary>
	public Vector3 respawnPos { get { return mDock.respawnPos; } }
	public float respawnAngle { get { return mDock.respawnAngle; } }

	/// <summary>
	/// Radius used by IsCloseToTown. It is squared there and compared on the flat plane.
	/// </summary>
	public static float minimumPlacementDistance = 60f;

	/// <summary>
	/// Whether this town has a dock and docking is allowed.
	/// </summary>

	public GameDock dock { get { return mDock; } }
	/// <summary>
	/// Needs an unblocked dock, no enemies nearby, and less than 0.25 fog influence at the dock
	/// position.
	/// </summary>
	public bool canCreateShips { get { return !dock.isBlocked && !enemiesNearby && FogEffect.GetInfluence(dockPos) < 0.25f; } }
	
	/// <summary>
	/// Current size of the town.
	/// </summary>

	public int townSize { get { return mSize; } }

	/// <summary>
	/// Maximum size of this town.
	/// </summary>

	public int maxSize { get { return mBuildings.size; } }

	public string founder { get { return mFounder; } }

	/// <summary>
	/// List of all towns.
	/// </summary>

	static public List<GameTown> list = new List<GameTown>();

	/// <summary>
	/// Compares squared 3D distances so no square root is needed. For example, a distance of 30
	/// becomes 900, and a building of type T counts when its squared offset is below that.
	/// </summary>
	public int CountNearby<T> (float distance) where T:GameBuilding
	{
		Vector3 ourPos = position;
		distance *= distance;
		int ret = 0;

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding build = GameBuilding.list[i];
			if (build && build is T && Vector3.SqrMagnitude(build.position - ourPos) < distance)
			{
				++ret;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Keep track of how many towns are expected to be created.
	/// </summary>

	protected override void Awake ()
	{
		base.Awake();
		// Each town that wakes up raises the expected count, and Update compares it with mCreated
		// to decide when the zone is ready.
		++mExpected;
	}

	/// <summary>
	/// Manage the list.
	/// </summary>

	void OnDestroy ()
	{
		// Undoes the Awake increment always, but undoes the created count only if PlaceBuildings
		// had registered this town.
		--mExpected;
		if (mRegistered) --mCreated;
		list.Remove(this);
	}

	/// <summary>
	/// Recalculate building spot positions.
	/// </summary>

	void Recalculate ()
	{
		// The flag is cleared first. The loop moves i forward only when a spot is kept, so
		// RemoveAt never skips the entry that slides into slot i.
		mRecalculate = false;

		for (int i = 0; i < mBuildings.size; )
		{
			Building b = mBuildings[i];

			if (ValidateBuildingPos(b))
			{
				++i;
			}
			else
			{
				mBuildings.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Periodic updates.
	/// </summary>

	protected override void Update()
	{
		// Waits until the channel join has finished and the base resources have arrived, and skips
		// even base.Update until then.
		if (TNManager.isJoiningChannel || baseResources == null || baseResources.Length == 0) return;

		base.Update();

		if (mRecalculate) Recalculate();

		if (TNManager.isHosting && ! TNManager.isJoiningChannel)
		{
			// On the host's first pass mSize is 0, so the starting size is applied, buildings are
			// placed from scratch and the task counter is rolled.
			if (mSize == 0)
			{
			    mSize = startingSize;
				PlaceBuildings(0);
				ResetTaskRequirement();
			}

		    bool updated = false;
            bool wasEmpty = false;

		    // An empty production list means the town has never been stocked, so everything is
		    // rebuilt. wasEmpty keeps the timed reset below from running a second time in the same
		    // frame.
		    if (production == null || production.size == 0)
		    {
		        UpdateProduction(true);
		        UpdateDemands(true);
				ResetQuestsAndInventory();
                wasEmpty = true;
                updated = true;
            }

			// Server time in milliseconds. Production cooldowns are compared in the same unit.
			long time = TNManager.serverTime;
            
			// Update the production count as necessary
			for (int i = 0; i < production.size; ++i)
			{
				TownResource res = production[i];
				// A resource sold out to 0 with a cooldown set gets one unit back once the
				// cooldown time has passed. Zero-count entries without a cooldown stay empty.
				if (res.count == 0 && res.cooldown != 0L)
				{
					if (res.cooldown < time)
					{
						res.cooldown = 0L;
						res.count = 1;
						updated = true;
					}
				}
			}

			// Periodic reset of production, demands, quests and inventory
			if (!wasEmpty && mNextReset < (time / 1000L))
			{
				UpdateProduction(false);
				UpdateDemands(false);
				ResetQuestsAndInventory();
				updated = true;
			}

			// One Sync covers any number of changes made in this frame.
			if (updated) Sync();
		}

        // Once we create all we are expected to, finish initialization
		if (!GameZone.isReady && mExpected == mCreated)
        {
            GameZone.isReady = true;
            for (int i = 0; i < GameBuilding.list.size; ++i) GameBuilding.list[i].FlattenTerrain();
        }
	}

	/// <summary>
	/// Exposed in the component's context menu. Rolls new quests and inventory and then replicates
	/// them.
	/// </summary>
	[ContextMenu("Reset Quests and Inventory")]
	public void ResetEverything ()
	{
		ResetQuestsAndInventory();
		Sync();
	}

	/// <summary>
	/// Only sets the flag. Recalculate runs on the next Update or PlaceBuildings call.
	/// </summary>
	[ContextMenu("Invalidate spots")]
	public void InvalidateSpots ()
	{
		mRecalculate = true;
	}

	/// <summary>
	/// Validate the specified building.
	/// </summary>

	bool ValidateBuildingPos (Building bd)
	{
		// Works in the XZ plane only. It rejects spots that are too close to the dock approach or
		// to any existing building.
		if (bd == null) return false;
		
		Vector3 bp = bd.pos;
		bp.y = 0f;
		
		// The blocked point is computed once, 5 units ahead of the dock along dockAngle. Later
		// changes to dockPos or dockAngle do not move it.
		if (!mCachedDockPos)
		{
			mCachedDockPos = true;
			mDockInvalidator = dockPos;
			Vector3 dir = Quaternion.Euler(0f, dockAngle, 0f) * Vector3.forward;
			mDockInvalidator += dir * 5f;
		}

		// Squared radius 25, so a spot within 5 units of that point is rejected.
		if (Vector3.SqrMagnitude(mDockInvalidator - bp) < 25f) return false;
		
		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding build = GameBuilding.list[i];
			Vector3 pos = build.position;
			pos.y = 0f;
			
			// Squared threshold 6, so a spot closer than about 2.45 units to any GameBuilding is
			// rejected.
			if (Vector3.SqrMagnitude(pos - bp) < 6f) return false;
		}
		
		return true;
	}

	/// <summary>
	/// Set by the first ValidateBuildingPos call. mDockInvalidator stays at the origin until then,
	/// which is where the gizmo draws it before that call.
	/// </summary>
	bool mCachedDockPos = false;
	Vector3 mDockInvalidator;

	void OnDrawGizmosSelected ()
	{
		// Editor-only view. A blue sphere shows the blocked area in front of the dock, and green
		// spheres show the remaining building spots.
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.color = new Color(0f, 0.5f, 1f);
		Gizmos.DrawWireSphere(mDockInvalidator, 4f);

		for (int i = 0; i < mBuildings.size; ++i)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(mBuildings[i].pos, 1.5f);
		}
	}
    
	/// <summary>
	/// Try to interact with this town on click.
	/// </summary>

	void OnClick ()
	{
		// The town window opens only for a local player who has a ship, is docked at this town and
		// is not hostile to it.
		if (MyPlayer.myShip != null && MyPlayer.dockedTown == this && MyPlayer.GetReaction(this) != GameConfig.Reaction.Hostile)
		{
			UIGameWindow.ShowTownUI(this);
		}
	}

	/// <summary>
	/// Only initialize if it hasn't been initialized already.
	/// </summary>

	void Start ()
	{
		// OnCreateTown2 calls Init directly, so Start only initializes towns that were created
		// some other way.
		if (mRoot == null) Init();
	}

	protected void Init ()
	{
		// The town joins the static list before the spot check, so it stays in the list even if
		// that check disables the component.
		list.Add(this);

		// Create the root object
		mRoot = NGUITools.AddChild(gameObject);
		mRoot.name = "Buildings";
		
		if (buildingSpots == null)
		{
			Debug.LogError("Building spots have not been set!", this);
			enabled = false;
			return;
		}

		// Create the random generator based on position and world's seed
		Vector3 pos = transform.position;
		// Combines the world seed, or the current millisecond when there is no world map, with x +
		// 737·z. For example, seed 1000 at (10, 0, 20) gives 1000 + 10 + 14740 = 15750.
		mRandom = new RandomGenerator((uint)Mathf.RoundToInt(
			(GameWorld.worldMap != null ? GameWorld.worldMap.seed : System.DateTime.Now.Millisecond) + pos.x + pos.z * 737f));

		// Find the closest pathfinding node to the dock
		PFNode node0 = Pathfinding.instance.GetClosestNode(pos);

		// Create a list sorted by distance from dock
		for (int i = 0, imax = buildingSpots.Length; i < imax; ++i)
		{
			Building building = new Building();
			building.pos = buildingSpots[i];
			PFNode node1 = Pathfinding.instance.GetClosestNode(building.pos);
			// The spot's distance is the pathfinding estimate between the node nearest the town
			// position and the node nearest the spot.
			building.distance = Pathfinding.GetEstimate(node0.x, node0.y, node1.x, node1.y);
			mBuildings.Add(building);
		}

		// Sort the buildings so that the closest one to the dock comes first in the list
		mBuildings.Sort(CompareByDistance);
		mRecalculate = true;

		// Create the dock
		Random.seed = Mathf.RoundToInt(dockPos.x * 1000f + dockPos.z);
		GameObject dockPrefab = dockPrefabs[Random.Range(0, dockPrefabs.Length)];
		mDock = NGUITools.AddChild(gameObject, dockPrefab).GetComponent<GameDock>();
		Transform dock = mDock.transform;
		dock.position = dockPos;
		dock.rotation = Quaternion.Euler(0f, dockAngle, 0f);
		
		// Each child name under "Quests" that GlobalManager resolves to a type becomes a quest
		// template. Names that resolve to nothing are skipped.
		DataNode quests = GameConfig.data.GetChild("Quests", true);

		// Add every quest type listed in the configuration that has a matching type
		for (int i = 0; i < quests.children.size; ++i)
		{
			DataNode quest = quests.children[i];
			System.Type t = GlobalManager.GetType(quest.name);
			if (t == null) continue;
			AddQuest(t);
		}

		if (onInit != null) onInit(this);
		// Only the host flags the channel info for an update.
		if (TNManager.isHosting) GameZone.updateChannelInfo = true;
	}
	
	/// <summary>
	/// Place buildings as needed.
	/// </summary>

	void PlaceBuildings (int prevSize)
	{
		// The first call counts this town as created, which Update needs before it can mark the
		// zone ready.
		if (!mRegistered)
		{
			mRegistered = true;
			++mCreated;
		}
		// Blocked spots are pruned before indexing, so townSize counts only valid spots.
		if (mRecalculate) Recalculate();
		if (mDock != null) mDock.ModifyTerrain();

		const float minSize = 2f;
		const float delta = 1f;
		int numPrefabs = buildingPrefabs.Length;

		for (int i = 0; i < mBuildings.size; ++i)
		{
			Building building = mBuildings[i];

			// Spots below townSize get a building. Higher spots keep any building they already
			// have but hide it, so instances are reused rather than destroyed.
			if (i < townSize)
			{
				if (building.instance == null)
				{
					// The first building draws from at most the first two prefabs, and the rest
					// draw from all of them, using the position-seeded mRandom.
					GameObject prefab = buildingPrefabs[mRandom.Range(0, (i == 0) ? Mathf.Min(2, numPrefabs) : numPrefabs)];
					building.instance = NGUITools.AddChild(mRoot.gameObject, prefab);

					// Existing buildings appear instantly, new ones rise up
					if (TNManager.isJoiningChannel || i < prevSize || UILoadingScreen.isVisible)
					{
						TweenBuildingHeight.ResetShader(building.instance);
					}
					else
					{
						TweenBuildingHeight.Begin(building.instance, 4f, 0f, 1f);
					}

					Transform tr = building.instance.transform;
					// Every building sits at height 0.25, the same height the terrain is flattened
					// to on the next lines.
					building.pos.y = 0.25f;
					tr.position = building.pos;
					tr.rotation = Quaternion.Euler(0f, mRandom.GenerateRangeFloat() * 180f, 0f);
					ZoneCreator.FlattenTerrain(building.pos, minSize, delta, 0.25f, false, false, false);
					// Trees within the flattened radius, minSize + delta = 3, are rebuilt when a
					// tree placer exists.
					if (PlaceTrees.instance != null) PlaceTrees.Invalidate(building.pos, minSize + delta);
				}
				else
				{
					building.instance.SetActive(true);
				}
			}
			else if (building.instance != null)
			{
				building.instance.SetActive(false);
			}
		}

        // All terrain edits from the loop are applied in one flush.
        ZoneCreator.terrain.Flush();
		mDock.SetSize(mSize);

		// Towns that are not new become functional at once. A brand-new town raises its dock over
		// the tween, and FinishTown enables it afterwards.
		if (TNManager.isJoiningChannel || prevSize != 0 || UILoadingScreen.isVisible)
		{
            TweenBuildingHeight.ResetShader(mDock.pieceRoot.gameObject);
			mFunctional = true;
			mDock.Activate();
		}
		else
		{
			TweenBuildingHeight.Begin(mDock.pieceRoot.gameObject, 2f, -2f, 1f);
			StartCoroutine(FinishTown());
		}
	}

	System.Collections.IEnumerator FinishTown ()
	{
		// Waits 4 seconds before setting the town functional and activating its dock.
		yield return new WaitForSeconds(4f);
		mFunctional = true;
		mDock.Activate();
	}

	static public GameTown Find (int id)
	{
		return GameUnit.Find(id) as GameTown;
	}

	/// <summary>
	/// Returns the first town in list order whose GameObject name matches, or null.
	/// </summary>
	static public GameTown Find (string name)
	{
		for (int i = 0; i < list.size; ++i)
		{
			if (list[i].name == name) return list[i];
		}
		return null;
	}

	/// <summary>
	/// A faction of -1 accepts every town. Otherwise towns hostile to that faction are skipped, and
	/// the nearest respawn point by squared distance wins.
	/// </summary>
	static public GameTown FindClosestRespawn (Vector3 pos, int faction)
	{
		GameTown closest = null;
		float dist = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];
			
			if (faction == -1 || GameConfig.GetReaction(t.factionID, faction) != GameConfig.Reaction.Hostile)
			{
				float d = Vector3.SqrMagnitude(pos - t.respawnPos);
			
				if (d < dist)
				{
					dist = d;
					closest = t;
				}
			}
		}
		return closest;
	}
	
	/// <summary>
	/// A maxDistance of 0 means no limit. Any other value is squared, and it then shrinks to the
	/// best distance found so far. For example, 30 gives a 900 limit.
	/// </summary>
	static public GameTown FindClosest (Vector3 pos, float maxDistance = 0f)
	{
		GameTown closest = null;

		if (maxDistance == 0f)
		{
			maxDistance = float.MaxValue;
		}
		else
		{
			maxDistance *= maxDistance;
		}

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];
			float d = Vector3.SqrMagnitude(pos - t.respawnPos);
			
			if (d < maxDistance)
			{
				maxDistance = d;
				closest = t;
			}
		}
		return closest;
	}

	/// <summary>
	/// Only hostile towns are excluded, so friendly towns count as candidates too.
	/// </summary>
	static public GameTown FindClosestNeutral (Vector3 pos, int factionID)
	{
		GameTown closest = null;
		float dist = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];

			if (GameConfig.GetReaction(t.factionID, factionID) == GameConfig.Reaction.Hostile) continue;
			
			float d = Vector3.SqrMagnitude(pos - t.respawnPos);
			
			if (d < dist)
			{
				dist = d;
				closest = t;
			}
		}
		return closest;
	}

	/// <summary>
	/// Returns the first town in list order that belongs to the faction and whose dock has no
	/// ships, or null.
	/// </summary>
	static public GameTown FindRandom (int faction)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];
			if (t.factionID == faction && t.dock.shipCount == 0) return t;
		}
		return null;
	}

	/// <summary>
	/// A comparison function for sorting buildings by distance to the dock.
	/// </summary>

	static int CompareByDistance (Building a, Building b)
	{
		return a.distance.CompareTo(b.distance);
	}

	/// <summary>
	/// Flat squared distance against 60² = 3600 by default.
	/// </summary>
	static public bool IsCloseToTown (Vector3 pos)
	{
		float min = minimumPlacementDistance;
		min *= min;

		for (int i = 0; i < list.size; ++i)
		{
			float d = GameTools.GetFlatSqrDistance(list[i].position, pos);
			if (d < min) return true;
		}
		return false;
	}
    
	/// <summary>
	/// mExpected is raised in Awake and mCreated in PlaceBuildings. Update treats the zone as ready
	/// when the two are equal.
	/// </summary>
	static int mExpected = 0;
	static int mCreated = 0;

	static public void Create (string prefab, Vector3 pos, float angle, Vector3[] spots, int factionID, string name,
		int size = 1, string founder = null)
	{
		// An empty name gets a generated one here, and OnCreateTown2 still renames it on every
		// client if it clashes.
		if (string.IsNullOrEmpty(name)) name = GameConfig.GenerateTownName(null);
		
		// Evaluate the resources here, on the host, where all islands that will ultimately share the world are guaranteed to be loaded
		string[] baseResources = GameZone.SurveyResources(pos.x, pos.z);

		// Creation id 11 runs OnCreateTown2 on every client with these arguments, the surveyed
		// resources included.
		TNManager.CreateEx(11, true, prefab, pos, angle, spots, factionID, name, baseResources, size, founder);
	}

	/// <summary>
	/// Creation id 10 takes the same arguments without a founder and forwards them with a null
	/// founder.
	/// </summary>
	[RCC(10)]
	static GameObject OnCreateTown (GameObject prefab, Vector3 pos, float angle, Vector3[] spots, int factionID, string name,
		string[] resources, int size)
	{
		return OnCreateTown2(prefab, pos, angle, spots, factionID, name, resources, size, null);
	}
	
	[RCC(11)]
	static GameObject OnCreateTown2 (GameObject prefab, Vector3 pos, float angle, Vector3[] spots, int factionID, string name,
		string[] resources, int size, string founder)
	{
		// If there is another town with the same name, change it
		for (int r = 0; r < 10; ++r)
		{
			bool duplicate = false;

			for (int i = 0; i < list.size; ++i)
			{
				GameTown t = list[i];

				if (t.name == name)
				{
					duplicate = true;
					RandomGenerator rand = new RandomGenerator((uint)(i + r * 1000));
					name = GameConfig.GenerateTownName(rand);
					break;
				}
			}

			if (!duplicate) break;
		}

		// The town object sits at the dock position, and the dock itself is given dockAngle in
		// Init.
		GameObject go = GameRoot.AddChild(prefab, pos, Quaternion.identity);
		GameTown b = go.GetComponent<GameTown>();

		b.factionID = factionID;
		b.dockPos = pos;
		b.dockAngle = angle;
		b.buildingSpots = spots;
		b.name = name;
		b.baseResources = resources;
		b.startingSize = size;
		b.mFounder = founder;

		// Init runs here, after all fields are set, so Start later finds mRoot already made and
		// does nothing.
		b.Init();
		ProceduralTowns.InvalidateSpots();
		return go;
	}
	
	/// <summary>
	/// Complete the specified quest, causing it to go on cooldown.
	/// </summary>

	public void CooldownQuest (QuestEntry quest)
	{
		// The quest is found by reference. An index of -1 for an unknown quest is ignored by
		// OnCDQ2, which still syncs.
		int index = mQuests.IndexOf(quest);

		if (TNManager.isHosting)
		{
			OnCDQ2(index);
		}
		else
		{
			tno.Send("OnCDQ2", Target.Host, index);
		}
	}

	[RFC]
	protected void OnCDQ (string questName) { }

	[RFC]
	protected void OnCDQ2 (int index)
	{
		if (index >= 0 && index < mQuests.size) mQuests.RemoveAt(index);
		Sync();
	}

	/// <summary>
	/// Plunder the town, removing all resources.
	/// </summary>
    public int Plunder()
    {
		// Only the host may change production. Other callers get a warning and 0 gold.
		if (!TNManager.isHosting)
		{
			Debug.LogWarning("GameTown.Plunder must be called only on the host", this);
			return 0;
		}

		if (production == null) return 0;
		
		float gold = 0f;

		for (int i = 0; i < production.size; ++i)
		{
			TownResource res = production[i];
			if (res == null || res.count == 0) continue;
			// Each resource yields 20% of its price per unit. For example, a price of 250 and a
			// count of 3 give 150 gold.
			gold += (0.2f * GameConfig.GetResourcePrice(res.name)) * res.count;
			res.count = 0;
			res.ResetCooldown();
		}
		
		Sync();
        return Mathf.RoundToInt(gold);
    }

	/// <summary>
	/// Send town's settings to all other clients.
	/// </summary>

	[ContextMenu("Sync")]
	public void Sync ()
	{
		// Sends the whole town state, with the reset time, to the other clients as a saved call.
		// The host does not receive it, so onChange is raised locally here.
		tno.Send("OnSyncTown3", Target.OthersSaved, townSize, production, demand, mQuests, inventory, mNextReset);
			
		if (onChange != null) onChange(this);
	}

	/// <summary>
	/// A fully updated packet set.
	/// </summary>

	[RFC]
	protected void OnSyncTown (int size, TownResource[] production, TownResource[] demand, List<QuestEntry> q, List<PlayerItem> items) { }
	[RFC]
	protected void OnSyncTown2 (int size, TownResource[] production, TownResource[] demand, List<QuestEntry> q, List<PlayerItem> items, long reset) { }
	[RFC]
	protected void OnSyncTown3 (int size, List<TownResource> production, List<TownResource> demand, List<QuestEntry> q, List<PlayerItem> items, long reset)
	{
		// The prices are filled in from each receiver's own configuration, overwriting what was
		// sent.
		for (int i = 0; i < production.size; ++i)
		{
			var res = production[i];
			res.basePrice = GameConfig.GetResourcePrice(res.name);
		}

		for (int i = 0; i < demand.size; ++i)
		{
			var res = demand[i];
			res.basePrice = GameConfig.GetResourcePrice(res.name);
		}

		mNextReset = reset;
        this.production = production;
		this.demand = demand;
		inventory = items;
		mQuests = q;

		// A larger size places buildings. While joining, the new size counts as the previous size
		// too, so buildings appear without the tween.
		if (size > mSize)
		{
            int oldSize = mSize;
            mSize = size;
			PlaceBuildings(TNManager.isJoiningChannel ? size : oldSize);
		}
		if (onChange != null) onChange(this);
	}

	/// <summary>
	/// Returns the count of the first entry with that name, or 0 when the town does not produce it.
	/// </summary>
	public int GetProduction (string resName)
	{
		for (int i = 0; i < production.size; ++i)
		{
			TownResource p = production[i];
			if (p.name == resName) return p.count;
		}
		return 0;
	}

	public int GetDemand (string resName)
	{
		for (int i = 0; i < demand.size; ++i)
		{
			TownResource p = demand[i];
			if (p.name == resName) return p.count;
		}
		return 0;
	}

	/// <summary>
	/// True only if an entry exists and still has at least one unit.
	/// </summary>
	public bool HasResource (string resName)
	{
		for (int i = 0; i < production.size; ++i)
		{
			TownResource p = production[i];
			if (p.name == resName) return p.count > 0;
		}
		return false;
	}

	public bool NeedsResource (string resName)
	{
		for (int i = 0; i < demand.size; ++i)
		{
			TownResource p = demand[i];
			if (p.name == resName) return p.count > 0;
		}
		return false;
	}

	/// <summary>
	/// Reduce the town's production level of the specified resource.
	/// </summary>

	public void PickupResource (string resName)
	{
		// The decrement happens on the host in OnPickup.
		tno.Send("OnPickup", Target.Host, resName);
	}

	[RFC]
	void OnPickup (string resName)
	{
		for (int i = 0; i < production.size; ++i)
		{
			TownResource p = production[i];

			if (p.name == resName)
			{
				// A resource already at 0 is left alone with no sync. The search stops at the
				// first name match either way.
				if (p.count > 0)
				{
					--p.count;
					Sync();
				}
				break;
			}
		}
	}

	/// <summary>
	/// The base value times the larger of 1.5 and twice the price modifier. For example, 100 gold
	/// at modifier 0.6 gives max(1.5, 1.2) = 1.5, so 150.
	/// </summary>
	public int GetTownSellPrice (int baseValue)
	{
		if (MyPlayer.myShip == null) return 0;

		float mod = MyPlayer.GetPriceModifier(factionID);
		return Mathf.RoundToInt(baseValue * Mathf.Max(1.5f, 2f * mod));
	}
	
	public int GetTownBuyPrice (int baseValue)
	{
		if (MyPlayer.myShip == null) return 0;

		float mod = MyPlayer.GetPriceModifier(factionID);
		// The base value times the smaller of 1.3 and the inverse modifier, capped by town size
		// and player level. For example, 200 gold at modifier 0.8 gives 250, and the cap at size 2
		// and level 3 is 2·25·5 = 250.
		int offer = Mathf.RoundToInt(baseValue * Mathf.Min(1.3f, 1f / mod));
		return Mathf.Min(offer, townSize * 25 * (2 + MyPlayer.level));
	}

	/// <summary>
	/// Add the specified item to the town's inventory.
	/// </summary>

	public int Sell (PlayerItem item)
	{
		// Shipments are traded against demand, or bought back when the town produces the resource.
		// Any other item is bought at GetTownBuyPrice and added to the town inventory. The return
		// value is the gold credited.
		if (item != null)
		{
			// Test for mods before accepting the offer
			if (!item.hasRequiredMods)
			{
				UIStatusBar.ShowLocalized("Mod mismatch 1");
				return 0;
			}

			if (item.type == "Shipment")
			{
				// A missing Level stat gives a multiplier of 1. Otherwise the reward multiplier
				// for that level is used.
				int level = item.GetStat("Level", -1);
				float mult = (level == -1) ? 1f : GameConfig.GetRewardMultiplier(level, true);

				if (item.stats != null && item.hasRequiredMods && item.stats.Length > 0)
				{
					var res = item.stats[0];

					// The first stat names the shipped resource. A demand offer of 0 falls back to
					// the 75% buy-back, which also returns a unit to production.
					int offer = GetFinalDemandOffer(res.name, mult);
					
					if (offer == 0)
					{
						offer = GetBuyBackOffer(res.name, item.gold, mult);

						if (offer > 0)
						{
							IncreaseProduction(res.name);
							MyPlayer.ModifyResource("gold", offer);
						}
						return offer;
					}

					// A local demand above 2 adds a random item. The quality factor rises from 1
					// to 4 as demand goes from 3 to 10. For example, a demand of 6 gives 1 +
					// 3·3/7, about 2.29, times luck, with comp/3 = 2 as the second argument.
					int comp = GetDemand(res.name);

					if (comp > 2)
					{
						float mf = MyPlayer.GetLuckMultiplier() * Mathf.Lerp(1f, 4f, (comp - 3) / 7f);
						int quality = GameConfig.GetRandomQuality(mf, comp / 3, null);
                        // The item level is limited by both the zone challenge and the player
                        // level.
                        int z = Mathf.Min(GameZone.challengeLevel, MyPlayer.level);
						MyPlayer.AddItem(GameConfig.GenerateRandomItem(z, comp < 5, quality, null));
					}

					Steam.IncrementStat("trades");
					Steam.UnlockAchievement("First Trade");

					ReduceDemand(res.name);
					// XP is the offer relative to the item's listed gold, scaled by the trading
					// rate, the zone multiplier and a random factor between 0.85 and 1.15.
					float xp = (float)offer / item.gold;
					xp *= GameConfig.xpFromTrading * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f);

					UIProTip.Show(ProTip.Type.Trader);

					// Increase the gold first in case the player gets lucky lands a level up
					MyPlayer.ModifyResource("gold", offer);

					// Split the experience among all players within the group
					if (GameZone.regionType == GameZone.RegionType.Questing || !GameConfig.sharedInstanceExperience)
					{
						MyPlayer.AwardXP(xp, "Trading");
					}
					else
					{
						int closeToMe = 0;
						int myFaction = MyPlayer.factionID;

						for (int i = 0; i < GamePlayer.list.size; ++i)
						{
							GamePlayer gp = GamePlayer.list[i];
							if (gp && !gp.isAFK && GameConfig.GetReaction(myFaction, gp.factionID) != GameConfig.Reaction.Hostile) ++closeToMe;
						}

						if (closeToMe > 0)
						{
							xp /= closeToMe;

							for (int i = 0; i < GamePlayer.list.size; ++i)
							{
								GamePlayer gp = GamePlayer.list[i];
								if (gp && !gp.isAFK && GameConfig.GetReaction(myFaction, gp.factionID) != GameConfig.Reaction.Hostile)
									gp.AwardXP(xp, "Trading");
							}
						}
					}

					// Augment reputation
					MyPlayer.AdjustReputation(factionID, 1f);
					return offer;
				}
			}

			// Gold is credited locally before the host adds the item to the town inventory.
			int buyPrice = GetTownBuyPrice(item.gold);

			if (buyPrice > 0)
			{
				MyPlayer.ModifyResource("gold", buyPrice);
				
				if (TNManager.isHosting)
				{
					OnSell(item);
				}
				else
				{
					tno.Send("OnSell", Target.Host, item);
				}
			}
			return buyPrice;
		}
		return 0;
	}

	[RFC]
	protected void OnSell (PlayerItem item)
	{
		// Oldest items are dropped first, so the inventory keeps the 25 newest.
		inventory.Add(item);
		while (inventory.size > 25) inventory.RemoveAt(0);
		Sync();
	}

	/// <summary>
	/// Buy the specified item from the town.
	/// </summary>

	public int Buy (PlayerItem item)
	{
		if (item != null)
		{
			// A reputation below -1 refuses all purchases.
			if (MyPlayer.GetReputation(factionID) < -1) return 0;

			// Buying from town is much more expensive
			int offer = GetTownSellPrice(item.gold);

			for (int i = 0; i < inventory.size; ++i)
			{
				PlayerItem it = inventory[i];

				if (it == item)
				{
					// A negative return of the offer tells the caller the player could not pay.
					if (!MyPlayer.Buy(offer)) return -offer;
					NGUITools.PlaySound(GameAudio.instance.buy);

					if (TNManager.isHosting)
					{
						// The host removes the item by its position in the inventory list.
						OnBuy(i);
					}
					else
					{
						tno.Send("OnBuy", Target.Host, i);
					}
					return offer;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Remove the specified item from the town's inventory.
	/// </summary>

	[RFC]
	protected void OnBuy (int index)
	{
		// Any index below the inventory size is removed, and then the town syncs.
		if (index < inventory.size)
		{
			inventory.RemoveAt(index);
			Sync();
		}
	}

	/// <summary>
	/// Adds up this resource's production count over every town in the list.
	/// </summary>
	static public int CountTotalProduction (string resName)
	{
		int num = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown town = list[i];
			num += town.GetProduction(resName);
		}
		return num;
	}
	
	static public int CountTotalDemand (string resName)
	{
		int num = 0;
	
		for (int i = 0; i < list.size; ++i)
		{
			GameTown town = list[i];
			num += town.GetDemand(resName);
		}
		return num;
	}

	/// <summary>
	/// Only towns that still have units count. Distance is measured between docks, and a tie keeps
	/// the earlier town.
	/// </summary>
	static public GameTown FindClosestProduction (string resName, Vector3 pos)
	{
		GameTown town = null;
		float dist = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];

			if (t.HasResource(resName))
			{
				float d = (t.dockPos - pos).sqrMagnitude;

				if (dist > d)
				{
					dist = d;
					town = t;
				}
			}
		}
		return town;
	}

	static public GameTown FindClosestDemand (string resName, Vector3 pos)
	{
		GameTown town = null;
		float dist = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];
			Vector3 pos0 = t.dockPos;

			if (t.NeedsResource(resName))
			{
				float d = (pos0 - pos).sqrMagnitude;

				if (dist > d)
				{
					dist = d;
					town = t;
				}
			}
		}
		return town;
	}
	
	/// <summary>
	/// Returns 0 without a ship, with a reputation rank below -1, or when local demand is 0. For
	/// example, a count of 3, mult 1, price 250, a modifier of 1, a global balance of 4 and a
	/// nearest producer 135 away give 145·(1 + 0.04 + 0 + 0.15), which rounds to 173.
	/// </summary>
	public int GetFinalDemandOffer (string resName, float mult)
	{
		if (MyPlayer.myShip == null) return 0;
		if (MyPlayer.GetReputationRank(factionID) < -1) return 0;

		// Calculate global supply and demand of this item
		int globalSupply = CountTotalProduction(resName);
		int globalDemand = CountTotalDemand(resName);
		int globalBalance = globalDemand - globalSupply;

		// Calculate distance to the nearest producer -- the farther the distance is
		// the more valuable the resource becomes
		GameTown prodTown = FindClosestProduction(resName, dockPos);
		float distMod = 0f;

		if (prodTown != null)
		{
			float dist = GameTools.GetFlatDistance(dockPos, prodTown.dockPos);
			// Scales from 0 at 50 units away up to 0.3 at 220 units or more. With no producer
			// anywhere the bonus is 0.25.
			distMod = 0.3f * Mathf.Clamp01((dist - 50f) / 170f);
		}
		else
		{
			distMod = 0.25f;
		}

		for (int i = 0; i < demand.size; ++i)
		{
			TownResource res = demand[i];

			if (res.name == resName)
			{
				int localDemand = res.count - 1;
				// A count of 1 gives a local demand of 0, which still pays. Only a count of 0 pays
				// nothing.
				if (localDemand < 0) return 0;

				// Base gold rate for this resource
				float baseOffer = mult * 0.5f * res.basePrice;

				// Faction reputation multiplier
				float repMod = (1f / MyPlayer.GetPriceModifier(factionID)) - 1f;

				// Adjustment based on local need
				float localMod = Mathf.Lerp(localDemand * 0.02f, globalBalance * 0.01f, 0.5f);

				// Final offer value
				int offer = Mathf.RoundToInt((20 + baseOffer) * (1f + localMod + repMod + distMod));
				return offer;
			}
		}
		return 0;
	}
	
	public int GetFinalProductionOffer (string resName, float mult)
	{
		if (MyPlayer.myShip == null) return 0;
		// A poor reputation returns a very high price instead of 0, while 0 means the town has
		// nothing to sell.
		if (MyPlayer.GetReputationRank(factionID) < -1) return 100000;

		// Calculate global supply and demand of this item
		int globalSupply = CountTotalProduction(resName);
		int globalDemand = CountTotalDemand(resName);
		int globalBalance = (globalSupply - globalDemand);

		foreach (TownResource res in production)
		{
			if (res.name == resName)
			{
				int localSupply = res.count - 1;
				if (localSupply < 0) return 0;

				// Base gold rate for this resource
				float baseOffer = mult * 0.5f * res.basePrice;

				// Faction reputation multiplier
				float repMod = MyPlayer.GetPriceModifier(factionID) - 1f;

				// Adjustment based on local over/under-supply
				float localMod = Mathf.Lerp(localSupply * 0.02f, globalBalance * 0.01f, 0.5f);

				// Final price
				return Mathf.RoundToInt(baseOffer * (1f - localMod + repMod));
			}
		}
		return 0;
	}
	
	public int GetBuyBackOffer (string resName, int gold, float mult)
	{
		if (MyPlayer.myShip == null) return 0;
		if (MyPlayer.GetReputationRank(factionID) < -1) return 0;

		// For buying back we don't check for demand or supply -- it's a 75% buy-back offer for this resource
		foreach (TownResource res in production)
		{
			if (res.name == resName)
			{
				// Any production entry with this name qualifies, even at a count of 0. For
				// example, 200 gold gives 150.
				return Mathf.RoundToInt(gold * 0.75f);
			}
		}
		return 0;
	}
    
	public void ReduceDemand (string name)
	{
		// Trade bonuses are credited to the local player before the demand change is forwarded to
		// the host.
		MyPlayer.CompleteBonus(Quest.Bonus.Trader, true);
		MyPlayer.CompleteBonus(Quest.Bonus.Priority, false);
		MyPlayer.CompleteBonus(Quest.Bonus.Efficient, base.name, true);

		if (TNManager.isHosting)
		{
			OnReduceDemand(name);
		}
		else
		{
			tno.Send("OnReduceDemand", Target.Host, name);
		}
	}

	[RFC]
	void OnReduceDemand (string resName)
	{
        bool used = false;

        foreach (TownResource res in demand)
		{
			if (res.name == resName)
			{
				// An exhausted demand returns early, so no task progress is made.
				if (res.count < 1) return;
				--res.count;
                used = true;
				break;
			}
		}

        // The task counter always drops by one. With 35% chance the grant is 2, which adds a
        // quest. Otherwise production and demand are topped up.
        if (used) Complete(Random.value < 0.35f ? 2 : 1);
    }

	public void IncreaseProduction (string resName)
	{
		if (TNManager.isHosting)
		{
			OnIncreaseProduction(resName);
		}
		else
		{
			tno.Send("OnIncreaseProduction", Target.Host, resName);
		}
	}

	[RFC]
	void OnIncreaseProduction (string resName)
	{
		foreach (TownResource res in production)
		{
			if (res.name == resName)
			{
				// Only the first match is raised, and Sync runs even when nothing matched.
				++res.count;
				break;
			}
		}
		Sync();
	}

	public void SetProduction (string resName, int amount)
	{
		if (TNManager.isHosting)
		{
			OnSetProduction(resName, amount);
		}
		else
		{
			tno.Send("OnSetProduction", Target.Host, resName, amount);
		}
	}

	/// <summary>
	/// Makes the resource a production of at least the given amount, removing it from demand first.
	/// </summary>
	[RFC]
	void OnSetProduction (string resName, int amount)
	{
		// Remove the same resource as a demand
		for (int i = 0; i < demand.size; ++i)
		{
			TownResource res = demand[i];

			if (res.name == resName)
			{
				demand.RemoveAt(i);
				break;
			}
		}

		// Does the town already produce this resource?
		bool produced = false;

		foreach (TownResource res in production)
		{
			if (res.name == resName)
			{
				// The count only goes up. The larger of the new and the old amount is kept.
				res.count = Mathf.Max(amount, res.count);
				produced = true;
				break;
			}
		}

		// Add a new entry
		if (!produced)
		{
			DataNode prices = GameConfig.data.GetChild("Prices");
			// A new entry takes its price from the "Prices" config node, defaulting to 250 when
			// the node or the key is missing.
			int price = (prices != null) ? prices.GetChild<int>(resName, 250) : 250;
			production.Add(new TownResource(resName, amount, price));
		}

		// Make sure the production doesn't update too soon
		long seconds = TNManager.serverTime / 1000L;

		// If the next reset is less than 300 seconds away, or already past, it is pushed to 15 to
		// 24 minutes from now. Unity's integer Range excludes its upper bound, so for example a
		// roll of 20 gives 1200 seconds.
		if ((mNextReset - seconds) < 300L)
		{
			mNextReset = seconds + Random.Range(15, 25) * 60;
		}

		Sync();
	}

	public void SetDemand (string resName, int amount)
	{
		if (TNManager.isHosting)
		{
			OnSetDemand(resName, amount);
		}
		else
		{
			tno.Send("OnSetDemand", Target.Host, resName, amount);
		}
	}

	/// <summary>
	/// The mirror of OnSetProduction: the resource is taken out of production and raised to at
	/// least the given amount in demand.
	/// </summary>
	[RFC]
	void OnSetDemand (string resName, int amount)
	{
		// Remove the same resource as a production
		for (int i = 0; i < production.size; ++i)
		{
			TownResource res = production[i];

			if (res.name == resName)
			{
				production.RemoveAt(i);
				break;
			}
		}

		// Is it demanded already?
		bool demanded = false;

		foreach (TownResource res in demand)
		{
			if (res.name == resName)
			{
				res.count = Mathf.Max(amount, res.count);
				demanded = true;
				break;
			}
		}

		// Add a new entry
		if (!demanded)
		{
			DataNode prices = GameConfig.data.GetChild("Prices");
			int price = (prices != null) ? prices.GetChild<int>(resName, 250) : 250;
			demand.Add(new TownResource(resName, amount, price));
		}

		// Make sure the demand doesn't update too soon
		long seconds = TNManager.serverTime / 1000L;

		if ((mNextReset - seconds) < 300L)
		{
			mNextReset = seconds + Random.Range(15, 25) * 60;
		}

		Sync();
	}
	
	public void ReduceProduction (string resName)
	{
		tno.Send("OnReduceProduction", Target.Host, resName);
	}

	[RFC]
	void OnReduceProduction (string resName)
	{
		foreach (TownResource res in production)
		{
			if (res.name == resName)
			{
				if (res.count < 1) return;
				// Dropping to 0 starts the cooldown, which Update later turns back into one unit.
				if (--res.count == 0) res.ResetCooldown();
				Sync();
				break;
			}
		}
	}

	/// <summary>
	/// Add a new quest type to the town.
	/// </summary>

	public void AddQuest (System.Type type)
	{
		// Templates are keyed by the type's name, so adding the same type twice does nothing.
		string t = type.ToString();

		for (int i = 0; i < mQuestTypes.size; ++i)
		{
			QuestEntry qe = mQuestTypes[i];
			if (qe.data.name == t) return;
		}

		// Make sure it's valid before continuing
		DataNode node = GameConfig.GetQuest(t);

		if (node == null)
		{
			Debug.LogError("Unable to add quest " + type + " as it has no entry in the configuration file", this);
			return;
		}

		AddQuest(node);
	}

	public void AddQuest (DataNode quest)
	{
		// Valid quest
		if (quest != null)
		{
			QuestEntry entry = new QuestEntry();
			// The template keeps its own clone of the config data, so later edits to one offer's
			// data do not touch the config node.
			entry.data = quest.Clone();

			// Get all available bonus quest types
			if (questTypes == null) questTypes = System.Enum.GetNames(typeof(Quest.Bonus));

			// Add a randomly selected bonus
			List<Quest.Bonus> bonusList = new List<Quest.Bonus>();

			// One or more bonuses are drawn from mRandom. The values start at 1, so the enum value
			// 0 is never drawn.
			for (int i = 0, imax = 1 + mRandom.Range(3); i < imax; ++i)
			{
				int rand = 1 + mRandom.Range(questTypes.Length - 1);
				bonusList.Add((Quest.Bonus)rand, true);
			}

			entry.bonusList = bonusList;

			// Add the quest to the list
			mQuestTypes.Add(entry);
		}
	}

	// Update resource costs
	static void UpdateResourcePrices (List<TownResource> list)
	{
		// Refreshes each entry's base price from the current configuration.
		for (int i = 0; i < list.size; ++i)
		{
			var res = list[i];
			res.basePrice = GameConfig.GetResourcePrice(res.name);
		}
	}

	// Used to avoid miscalculated supply and demand problems with base resources
	bool HasBaseResource (string name)
	{
		if (baseResources != null)
		{
			for (int i = 0, imax = baseResources.Length; i < imax; ++i)
			{
				if (baseResources[i] == name) return true;
			}
		}
		return false;
	}
    
	/// <summary>
	/// Update the production values based on the base value + random production.
	/// </summary>

	void UpdateProduction (bool reset = false)
	{
		// The local count shadows the field. It sums the units on hand, unless reset clears the
		// list, and resources are added until it reaches 2 + (2·mSize)/3. For example, size 4
		// gives 2 + 8/3 = 4.
		int production = 0;
		
		if (this.production == null || reset)
		{
			this.production = new List<TownResource>();
		}
		else
		{
			foreach (TownResource res in this.production) production += res.count;
		}

		if (baseResources != null && baseResources.Length > 0)
		{
			int limit = 2 + (mSize * 2) / 3;

			// At most 100 draws, so a town whose base resources are all in demand cannot loop
			// forever.
			for (int safety = 0; production < limit && safety < 100; ++safety)
			{
				int rnd = mRandom.Range(baseResources.Length);

				// Resources the town already demands are never added to its production.
				if (!GameZone.HasResource(demand, baseResources[rnd]))
				{
					GameZone.AddResource(this.production, baseResources[rnd], 0);
					++production;
				}
			}
		}
		UpdateResourcePrices(this.production);
	}

	/// <summary>
	/// Update the demand values based on the resources found nearby.
	/// </summary>

	void UpdateDemands (bool reset = false)
	{
		// Works like UpdateProduction, but draws from the resources GameZone reports near the town
		// and skips anything the town produces.
		int demand = 0;
		
		if (this.demand == null || reset)
		{
			this.demand = new List<TownResource>();
		}
		else
		{
			foreach (TownResource res in this.demand) demand += res.count;
		}

		// Gather all the resources nearby
		List<TownResource> nr = GameZone.GetNearbyResources(mSize);

		// Remove any base resources from the demands list
		for (int i = 0; i < nr.size; )
		{
			// Base resources are removed in place. The index moves forward only when an entry is
			// kept.
			if (HasBaseResource(nr[i].name))
					nr.RemoveAt(i);
			else ++i;
		}
		
		// Add a random discovered resource to the demands list
		if (nr.size > 0)
		{
			int limit = 2 + (mSize * 2) / 3;

			for (int safety = 0; demand < limit && safety < 100; ++safety)
			{
				int rnd = mRandom.Range(nr.size);

				if (!GameZone.HasResource(production, nr[rnd].name))
				{
					GameZone.AddResource(this.demand, nr[rnd].name, 0);
					++demand;
				}
			}
		}
		UpdateResourcePrices(this.demand);
	}

	/// <summary>
	/// Increase the town size, generating the necessary buildings.
	/// </summary>

	public void Grow (int increment = 1)
	{
		// Growth stops at the number of valid building spots.
		int newSize = mSize + increment;
		if (newSize > mBuildings.size) newSize = mBuildings.size;

		// A real size change refreshes and syncs before placing buildings, so clients already have
		// the new size. At the maximum size the town still gets a refresh.
		if (mSize != newSize)
		{
            int prevSize = mSize;
            mSize = newSize;
			ResetQuestsAndInventory();
			UpdateProduction(false);
			UpdateDemands(false);
			Sync();

			PlaceBuildings(prevSize);
			tno.Send("ShowGrowMessage", Target.All);
		}
		else
		{
            ResetQuestsAndInventory();
			UpdateProduction(false);
			UpdateDemands(false);
			Sync();
		}
		
		// Growing always rolls a new task counter for the next stage.
		ResetTaskRequirement();
	}
	
	[RFC]
	void ShowGrowMessage ()
	{
		// Players docked at this town are not shown the status message, but every receiver gets
		// the achievement call.
		if (MyPlayer.dockedTown != this) UIStatusBar.Show(string.Format(Localization.Get("Town grown"), this.name), 2f);
		Steam.UnlockAchievement("Grow Town");
	}

	/// <summary>
	/// Add quests to the quest list.
	/// </summary>

	public void AddQuests (int count)
	{
		// Up to count offers are made, with at most 100 attempts in total. i only advances when an
		// offer is actually added.
		if (mQuestTypes.size == 0) return;

		for (int i = 0, safety = 0; i < count && safety < 100; ++safety)
		{
			QuestEntry qe = mQuestTypes[Random.Range(0, mQuestTypes.size)];
			// Templates whose conditions the town does not meet are skipped.
			if (!qe.Validate(this)) continue;

			// Quests with a higher chance are more likely to appear
			float chance = qe.data.GetChild<float>("chance", 1f);

			// Total number of currently active quests of this quest type
			int active = CountQuests(qe.data.name);

			// The more quests there is of one quest type, the slimmer the chance that another will spawn
			for (int b = 0; b < active; ++b) chance *= 0.5f;

			// Each offer of the same type already active halves the chance. For example, a chance
			// of 0.8 with 2 active offers becomes 0.2.
			float rnd = Random.value;

			if (rnd < chance)
			{
				// Create a new copy of the quest
				QuestEntry newQuest = new QuestEntry();
				newQuest.data = qe.data.Clone();

				// Templates that find no valid target are dropped without using up a slot.
				if (!newQuest.MakeAvailable(this)) continue;
				mQuests.Add(newQuest);
				++i;
			}
		}
	}

	/// <summary>
	/// Count how many quests of the specified type we have.
	/// </summary>

	int CountQuests (string type)
	{
		int num = 0;

		for (int i = 0; i < mQuests.size; ++i)
		{
			QuestEntry qe = mQuests[i];
			if (qe.data.name == type) ++num;
		}
		return num;
	}

	/// <summary>
	/// Reset the world market and other quest-related settings periodically.
	/// </summary>

	void ResetQuestsAndInventory ()
	{
		// Lerp clamps the player term, so 0 players give 1, one player 0.75, and two or more 0.5.
		// For example, one player and a roll of 20 minutes give 900 seconds until the next reset.
		float delayMod = Mathf.Lerp(1f, 0.5f, (float)TNManager.players.size * 0.5f);
		mNextReset = TNManager.serverTime / 1000L +
			Mathf.RoundToInt(delayMod * Random.Range(15f, 25f) * 60f);

		mQuests.Clear();
        
		// Set the quests available
		if (mQuestTypes.size > 0)
		{
            // The town offers 2 + townSize/2 fresh quests, so size 5 gives 4.
            AddQuests(2 + townSize / 2);
		}

		// Shipments available
		inventory.Clear();

		// GetChild is called on the node without a null check, so a "Loot Resources" config node
		// is expected here.
		DataNode resNode = GameConfig.data.GetChild("Loot Resources");
		int goldCost = resNode.GetChild<int>("gold", 15);

		float rewardMod = GameZone.rewardMultiplier;
		float costMod = GameZone.itemCostMultiplier;

		// Wood is sold from size 2, stone from size 3 and powder from size 4, with one of each, or
		// two from size 7. For example, goldCost 15, size 3 and a multiplier of 1 give a wood
		// shipment worth 15·28 = 420 gold and 8·28 = 224 wood.
		if (mSize > 1)
		{
			for (int i = 0, imax = (mSize < 7 ? 1 : 2); i < imax; ++i)
			{
				int cost = resNode.GetChild<int>("wood", 8);

				PlayerItem item = new PlayerItem();
				item.name = Localization.Format("Shipment of", Localization.Get("wood"));
				item.info = Localization.Get("wood Info") + "\n\n" + Localization.Get("Salvage to open");
				item.gold = Mathf.RoundToInt(rewardMod * goldCost * (25 + mSize));
				item.SetSalvage("wood", Mathf.RoundToInt(rewardMod * cost * (25 + mSize)));
				inventory.Add(item);
			}
		}

		if (mSize > 2)
		{
			for (int i = 0, imax = (mSize < 7 ? 1 : 2); i < imax; ++i)
			{
				int cost = resNode.GetChild<int>("stone", 6);

				PlayerItem item = new PlayerItem();
				item.name = Localization.Format("Shipment of", Localization.Get("stone"));
				item.info = Localization.Get("stone Info") + "\n\n" + Localization.Get("Salvage to open");
				item.gold = Mathf.RoundToInt(rewardMod * goldCost * (10 + mSize));
				item.SetSalvage("wood", Mathf.RoundToInt(rewardMod * 7f));
				item.SetSalvage("stone", Mathf.RoundToInt(rewardMod * cost * (10 + mSize)));
				inventory.Add(item);
			}
		}

		if (mSize > 3)
		{
			for (int i = 0, imax = (mSize < 7 ? 1 : 2); i < imax; ++i)
			{
				int cost = resNode.GetChild<int>("powder", 4);

				PlayerItem item = new PlayerItem();
				item.icon = "Item - Barrel 3";
				item.name = Localization.Format("Shipment of", Localization.Get("powder"));
				item.info = Localization.Get("powder Info") + "\n\n" + Localization.Get("Salvage to open");
				item.gold = Mathf.RoundToInt(rewardMod * goldCost * (20 + mSize));
				item.SetSalvage("wood", Mathf.RoundToInt(rewardMod * 7f));
				item.SetSalvage("powder", Mathf.RoundToInt(rewardMod * cost * (20 + mSize)));
				inventory.Add(item);
			}
		}
        
		// In combat zones, a lighthouse kit is offered when the challenge is above 0, plus one
		// guard tower kit, or two above challenge 5.
		if (GameZone.isInCombat)
		{
			int ch = GameZone.challengeLevel;

			if (ch > 0)
			{
				PlayerItem lighthouse = new PlayerItem();
				lighthouse.name = Localization.Get("Lighthouse Item");
				lighthouse.info = Localization.Get("Lighthouse Item Info");
				lighthouse.gold = Mathf.RoundToInt(costMod * 75f);
				lighthouse.type = "Cargo";
				lighthouse.attachables = new string[] { "SkillBuildOneLighthouse" };
				inventory.Add(lighthouse);
			}
            
			for (int i = 0, imax = (ch > 5) ? 2 : 1; i < imax; ++i)
			{
				PlayerItem tower = new PlayerItem();
				tower.name = Localization.Get("Guard Tower Item");
				tower.info = Localization.Get("Guard Tower Item Info");
				tower.gold = Mathf.RoundToInt(costMod * 150);
				tower.type = "Cargo";
				tower.attachables = new string[] { "SkillBuildOneTower" };
				inventory.Add(tower);
			}
		}

		// After the pirates are defeated, random gear is stocked. Quality rises with town size and
		// challenge and is capped at 15, and a 15 survives only about 10% of the time before
		// dropping to 14.
		if (GameZone.piratesDefeated)
		{
			RandomGenerator rand = GameConfig.random;

			int num0 = rand.Range(8, 12);

			for (int i = 0; i < num0; ++i)
            {
				int challenge = Mathf.Max(0, GameZone.challengeLevel);
                if (mSize > 7) ++challenge;

				int quality = GameConfig.GetRandomQuality(2f + mSize * 0.3f, rand);
                if (challenge > 5) ++quality;
                if (challenge > 11) ++quality;
                if (rand.value < mSize * 0.1f) ++quality;
                if (quality > 15) quality = 15;
                if (quality == 15 && rand.value > 0.1f) quality = 14;

				// Generate a random item
				PlayerItem item = GameConfig.GenerateRandomItem(challenge, true, quality, rand);
				inventory.Add(item);
			}
		}
        
        if (onResetInventory != null) onResetInventory(this);
	}

	public void CompletedTask ()
	{
		if (TNManager.isHosting)
		{
			// Task completion is always applied on the host.
			SubtractQR();
		}
		else
		{
			tno.Send("SubtractQR", Target.Host);
		}
	}

	[RFC]
	void SubtractQR () { Complete(Random.value < 0.35f ? 1 : 2); }

	void Complete (int grant)
	{
		// The counter drops by one. Reaching 0 calls Grow instead, and Grow rolls a new counter.
		// For example, 1 remaining means growth now.
		int next = mTaskRequirement - 1;

		if (next > 0)
		{
            // Set the requirement next
            SetQR(next);
			// The host sets its own value directly and sends it to the others as a saved call.
			tno.Send("SetQR", Target.OthersSaved, next);

            // Bonus demand/production is a chance
            if (grant == 1)
            {
                UpdateProduction(false);
                UpdateDemands(false);
            }
            else
            {
                AddQuests(1);
            }
			Sync();
		}
		else
		{
            Grow();
        }
	}

	void ResetTaskRequirement ()
	{
		if (mSize < 2)
		{
			// Small towns need few tasks. Larger ones need three per size step beyond the first
			// plus a random extra, so size 4 needs 9 plus a roll from Range(1, 4).
			SetQR(GameConfig.random.Range(2, 4));
		}
		else if (mSize == 2)
		{
			SetQR(GameConfig.random.Range(3, 5));
		}
		else
		{
			SetQR((mSize - 1) * 3 + GameConfig.random.Range(1, 4));
		}

		tno.Send("SetQR", Target.OthersSaved, mTaskRequirement);
	}

	[RFC]
	void SetQR (int val) { mTaskRequirement = val; }

	/// <summary>
	/// Counts the towns in the list that belong to the given faction.
	/// </summary>
	static public int Count (int factionID)
	{
		int num = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];
			if (t.factionID == factionID) ++num;
		}
		return num;
	}

	static public int[] CountAll (bool ignorePirates = false)
	{
        // One slot per configured faction, indexed directly by factionID. Faction 0 is the one
        // that ignorePirates skips.
        int[] counts = new int[GameConfig.factions.children.size];

		for (int i = 0; i < list.size; ++i)
		{
			GameTown t = list[i];
			if (ignorePirates && t.factionID == 0) continue;
			++counts[t.factionID];
		}
		return counts;
	}

	static public int GetDominantFaction (bool ignorePirates = false)
	{
		// The strict comparison keeps the lowest index on ties, and a list with no towns gives 0.
		int[] counts = CountAll(ignorePirates);
		int count = 0;
		int faction = 0;

		for (int i = 0, imax = counts.Length; i < imax; ++i)
		{
			if (count < counts[i])
			{
				count = counts[i];
				faction = i;
			}
		}
		return faction;
	}

	/// <summary>
	/// Each faction appears once, in the order its first town appears in the list.
	/// </summary>
	static public List<int> GetFactions (bool ignorePirates = false)
	{
		List<int> list = new List<int>();

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (ignorePirates && t.factionID == 0) continue;
			if (!list.Contains(t.factionID)) list.Add(t.factionID);
		}
		return list;
	}

	/// <summary>
	/// Counts every discovered town in the list, this one included.
	/// </summary>
	int countDiscovered { get
	{
		int num = 0;

		for (int i = 0; i < list.size; ++i)
		{
			if (list[i].discoveredByPlayer) ++num;
		}
		return num;
	}}

	protected override void OnDiscover ()
	{
		// Faction 0 names are shown without colour.
		string col = (factionID == 0) ? base.name : NGUIText.EncodeColor(base.name, GameConfig.GetFactionColor(factionID));
		UIStatusBar.Show(Localization.Format("Discovered X", col));
		NGUITools.PlaySound(GameAudio.instance.discovery);

		if (MyPlayer.myShip != null && MyPlayer.myShip.isActive)
		{
			// Exploration players get XP for each discovery after the first, and only half of it
			// in questing regions.
			if (MyPlayer.affinity == "Exploration" && countDiscovered > 1)
			{
				float xp = 15f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f);

				// Guests get half the XP
				if (GameZone.regionType == GameZone.RegionType.Questing) xp *= 0.5f;

				MyPlayer.AwardXP(xp);
			}
		}
	}

	public void EstablishEmbassy (int factionID)
	{
		// Changing to the current faction does nothing. Otherwise every client is told to show the
		// embassy message.
		if (factionID != this.factionID)
		{
			ChangeFaction(factionID);
			tno.Send("OnEmbassy", Target.All, factionID);
		}
	}

	[RFC]
	protected void OnEmbassy (int factionID)
	{
		Color c0 = (factionID == 0) ? Color.white : GameConfig.GetFactionColor(factionID);
		string name = Localization.Get(GameConfig.GetFaction(factionID).name);
		string fc = "[" + NGUIText.EncodeColor(c0) + "]";

		UIStatusBar.Show(Localization.Format("Town Embassy", base.name, fc + name + "[-]"), 3f);

		// Only the host updates the channel info after the faction change.
		if (TNManager.isHosting) GameZone.UpdateChannelInfo();
	}

	[RFC]
	protected override void SetName (string newName)
	{
		// Names are replicated through this RFC, so listeners are told after the base class
		// applies the new name.
		base.SetName(newName);
		if (onChange != null) onChange(this);
	}

	protected override void OnFactionChanged ()
	{
		// Only the owner changes buildings, and not during a channel join.
		if (TNManager.isJoiningChannel || !tno.isMine) return;

		// Change faction of any buildings that should be switched
		if (factionID != 0)
		{
			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				GameBuilding bd = GameBuilding.list[i];
				// A building belongs to this town when this is the nearest town within 30 units of
				// it.
				GameTown t = GameTown.FindClosest(bd.position, 30f);

				if (t != this) continue;

				// Buildings that are inactive or cannot be attacked always switch. Others switch
				// only when the pirates are defeated and the zone is not contested.
				if (!bd.isActive || !bd.canBeAttacked || (GameZone.piratesDefeated && !GameZone.isContested))
				{
					bd.ChangeFaction(factionID);
				}
			}
		}
	}

	protected override void OnFaction (int id)
	{
		// The capture message is suppressed while joining, so replayed faction changes do not
		// announce themselves.
		if (!TNManager.isJoiningChannel)
		{
			string fName = Localization.Get(GameConfig.GetFaction(id).name);
			string col = NGUIText.EncodeColor(fName, GameConfig.GetFactionTextColor(id));
			UIStatusBar.Show(Localization.Format("Town Captured", base.name, col), 3f);
		}
		base.OnFaction(id);
	}

	/// <summary>
	/// One quest offer. Its data is a private clone of the config entry, and target is filled in by
	/// MakeAvailable.
	/// </summary>
	[System.Serializable]
	public class QuestEntry
	{
		public DataNode data;
		public string target;
		public long available;
		public bool isValid = true;

		/// <summary>
		/// True when the data has a Rewards child. The rewards property asks GetChild to create
		/// that child when it is missing.
		/// </summary>
		public bool hasResourceRewards { get { return (data.GetChild("Rewards") != null); } }
		
		public DataNode rewards
		{
			get
			{
				return data.GetChild("Rewards", true);
			}
		}

		public PlayerItem rewardItem
		{
			get
			{
				return data.GetChild<PlayerItem>("Reward Item");
			}
			set
			{
				data.SetChild("Reward Item", value);
			}
		}

		/// <summary>
		/// The bonus list is stored inside the data node, so it travels wherever the data is sent.
		/// </summary>
		public List<Quest.Bonus> bonusList
		{
			get
			{
				return data.GetChild<List<Quest.Bonus>>("bonusList", null);
			}
			set
			{
				data.SetChild("bonusList", value);
			}
		}

		/// <summary>
		/// Quests need to only become valid after a certain town size is reached.
		/// </summary>

		public bool Validate (GameTown owner)
		{
			// Quests without a townSize entry need size 10.
			if (owner.townSize < data.GetChild<int>("townSize", 10)) return false;

			string tgt = data.GetChild<string>("target");

			if (string.IsNullOrEmpty(tgt)) return true;

			// Targets whose name contains "Pirate" are always valid, since MakeAvailable makes up
			// their names.
			if (tgt.Contains("Pirate")) return true;

			if (tgt == "New Lighthouse")
			{
				// Lighthouse quests are offered only when no lighthouse stands within 30 units of
				// the town, and tower quests only when fewer than two towers stand within 22.
				int ls = owner.CountNearby<Lighthouse>(30f);
				return (ls == 0);
			}
			
			if (tgt == "New Tower")
			{
				int gs = owner.CountNearby<GuardTower>(22f);
				return gs < 2;
			}

			if (tgt == "Excess")
			{
				// An excess quest needs a resource with more than one unit.
				for (int i = 0; i < owner.production.size; ++i)
				{
					var prod = owner.production[i];
					if (prod.count > 1) return true;
				}
				return false;
			}

			// A target already set from an earlier MakeAvailable call must still name an existing
			// unit.
			if (!string.IsNullOrEmpty(target))
			{
				GameUnit unit = GameUnit.Find(target);
				if (!unit) return false;
			}

			return true;
		}
		
		/// <summary>
		/// Generate the random quest offer parameters.
		/// </summary>

		public bool MakeAvailable (GameTown owner)
		{
			// Clears the target, then fills it in according to the template's target kind. Returns
			// false when no target fits, and otherwise scales the rewards.
			target = null;
			string tgt = data.GetChild<string>("target");
			float mod = 1f;

			if (tgt == "New Lighthouse")
			{

			}
			else if (tgt == "New Tower")
			{
				
			}
			else if (tgt == "Pirate")
			{
				target = "Pirate";

				// Tries up to 100 generated names and keeps the first one no unit uses. After that
				// the last name is kept as it is.
				for (int i = 0; i < 100; ++i)
				{
					target = GameConfig.GenerateRandomName(null);
					if (GameUnit.Find(target) == null) break;
				}
			}
			else if (tgt == "Pirate Captain")
			{
				target = "Pirate";
				string format = Localization.Get("Captain X");

				for (int i = 0; i < 100; ++i)
				{
					target = string.Format(format, GameConfig.GenerateRandomName(null));
					if (GameUnit.Find(target) == null) break;
				}
			}
			else if (tgt == "Pirate Lord")
			{
				target = "Pirate";
				string format = Localization.Get("Pirate Lord");

				for (int i = 0; i < 100; ++i)
				{
					target = string.Format(format, GameConfig.GenerateRandomName(null));
					if (GameUnit.Find(target) == null) break;
				}
			}
			else if (tgt == "Excess")
			{
				// A random resource with more than one unit becomes the target.
				List<TownResource> prods = new List<TownResource>();

				for (int i = 0; i < owner.production.size; ++i)
				{
					var prod = owner.production[i];
					if (prod.count > 1) prods.Add(prod);
				}

				if (prods.size == 0) return false;
				
				target = prods[GameConfig.random.Range(prods.size)].name;
			}
			else if (!string.IsNullOrEmpty(tgt))
			{
				// Hidden targets skip anything already explored or visible
				bool useException = false;

				// Reaction words in the target kind filter candidates. For towns, Neutral also
				// accepts friendly towns.
				bool hasReaction = false;
				GameConfig.Reaction reaction = GameConfig.Reaction.Friendly;
				
				if (tgt.Contains("Friendly"))
				{
					hasReaction = true;
					reaction = GameConfig.Reaction.Friendly;
				}
				else if (tgt.Contains("Hostile"))
				{
					hasReaction = true;
					reaction = GameConfig.Reaction.Hostile;
				}
				else if (tgt.Contains("Neutral"))
				{
					hasReaction = true;
					reaction = GameConfig.Reaction.Neutral;
				}

				// Hidden towns must not yet be explored, and hidden ships must not be visible
				// right now.
				if (tgt.Contains("Hidden")) useException = true;

				// Gather the names of all valid targets
				List<string> names = new List<string>();
				List<GameTown> controls = null;

				// controls is filled in step with names, so the chosen index also picks the town
				// used for distance.
				if (tgt.EndsWith("Town"))
				{
					controls = new List<GameTown>();

					for (int i = 0; i < GameTown.list.size; ++i)
					{
						GameTown t = GameTown.list[i];

						if (t == owner) continue;

						// Ignore towns that are already explored if we don't want to see 'hidden' ones
						if (useException && FOWSystem.IsExplored(t.respawnPos)) continue;

						if (hasReaction)
						{
							GameConfig.Reaction r = GameConfig.GetReaction(owner, t);

							if (r == reaction || (reaction == GameConfig.Reaction.Neutral && r == GameConfig.Reaction.Friendly))
							{
								controls.Add(t);
								names.Add(t.name);
							}
						}
						else
						{
							controls.Add(t);
							names.Add(t.name);
						}
					}
				}
				
				else if (tgt.EndsWith("Ship"))
				{
					for (int i = 0; i < GameShip.list.size; ++i)
					{
						GameShip t = GameShip.list[i];

						if (t == owner) continue;

						if (useException && FOWSystem.IsVisible(t.position)) continue;

						if (hasReaction)
						{
							GameConfig.Reaction r = GameConfig.GetReaction(owner, t);
							if (r == reaction) names.Add(t.name);
						}
						else names.Add(t.name);
					}
				}

				if (names.size > 0)
				{
					int index = GameConfig.random.Range(names.size);
					target = names[index];

					if (controls != null)
					{
						// Modify the bonus based on the distance
						float dist = GameTools.GetFlatDistance(owner.dockPos, controls[index].dockPos);
						// Rewards scale from 0.75 next door to 1.25 at 220 units or more. For
						// example, 110 units away gives 1.0.
						mod = Mathf.Lerp(0.75f, 1.25f, Mathf.Clamp01(dist / 220f));
					}
				}
				else
				{
					// No target available
					return false;
				}
			}

			// Rewards should be modified based on faction
			// Pay off should be scaled based on the quest reward and faction
			DataNode resNode = rewards;
			int extraReward = data.GetChild("reward", 0);

			// XP is rolled between 85% and 115% of the template value with the town's generator.
			resNode.SetChild("xp", data.GetChild<int>("xp") * owner.mRandom.Range(0.85f, 1.15f));

			// A reward below 20 adds 5 gold per point and one random resource bundle per point. A
			// reward of 20 or more gives a random item instead and clears the resource rewards.
			if (extraReward < 20)
			{
				int gold = resNode.GetChild<int>("gold");
				if (extraReward > 0) gold += extraReward * 5;
				resNode.SetChild("gold", gold);

				for (int i = 0; i < extraReward; ++i)
				{
					NamedInt[] custom = GameTools.GenerateRandomReward(1f);

					if (custom != null)
					{
						for (int b = 0; b < custom.Length; ++b)
						{
							NamedInt ni = custom[b];

							DataNode resValue = resNode.GetChild(ni.name, true);
							resValue.value = resValue.Get<int>() + ni.value;
						}
					}
				}
			}
			else
			{
				RandomGenerator rand = GameConfig.random;
				rewardItem = GameConfig.GenerateRandomItem(GameZone.challengeLevel, false, 2 + GameConfig.GetRandomQuality(2f, rand), rand);
				resNode.children.Clear();
			}

			// Modify the reward based on the faction
			mod *= GameZone.rewardMultiplier;
			// Rewards are scaled by the zone multiplier and divided by the player's price modifier
			// for the owner's faction.
			mod /= MyPlayer.GetPriceModifier(owner.factionID);

			for (int i = 0; i < resNode.children.size; ++i)
			{
				DataNode n = resNode.children[i];
				int val = n.Get<int>();
				// Every reward value is scaled and then rounded to a whole number.
				n.value = Mathf.RoundToInt(mod * val);
			}
			return true;
		}
	}

	/// <summary>
	/// List of currently present buildings in this town.
	/// </summary>

	[System.NonSerialized] List<Building> mBuildings = new List<Building>();

	/// <summary>
	/// One building spot: its position, the instance placed there (if any), and its pathfinding
	/// distance from the dock, which sets the sort order.
	/// </summary>
	public class Building
	{
		public Vector3 pos;
		public GameObject instance;
		public int distance;
	}
}
