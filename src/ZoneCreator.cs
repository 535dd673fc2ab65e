using System.Collections; 
using UnityEngine;
using System;
using System.IO;
using TNet;

/// <summary>
/// Instantiate any zone-related content here, including flattening the terrain base on the world data.
/// </summary>

public class ZoneCreator : TNBehaviour
{
	/// <summary>
	/// Dynamic terrain creator based on the zone data.
	/// </summary>

	public CreateMaskedTerrain	createTerrain;

	/// <summary>
	/// Physics material for the terrain collider.
	/// </summary>

	public PhysicMaterial material;

	/// <summary>
	/// Terrain used by the current zone.
	/// </summary>

	static public Terrain terrain;

	/// <summary>
	/// Delegate can will be called whenever the terrain gets modified. Used to update things like fog of war.
	/// </summary>

	static public OnTerrainModified onTerrainModified;
	public delegate void OnTerrainModified ();

	/// <summary>
	/// Current zone data
	/// </summary>

    [NonSerialized]
	ZoneData mZone;

    [NonSerialized]
    ProceduralTowns mTowns;

    [NonSerialized]
    bool mLootSet;

	/// <summary>
	/// Direction containing an open cliff or terrain mask, if there is one.
	/// </summary>

	static public int openSide = -1;
	/// <summary>
	/// Extra world units added on every side of the playable area; the terrain is built terrainSize
	/// + 2 * terrainPadding wide, so 256 becomes 416.
	/// </summary>
	static public int terrainPadding = 80;

	/// <summary>
	/// Desired terrain dimensions.
	/// </summary>

	static int mSize;

    /// <summary>
    /// Size used when the channel data gives none. A World zone with no loaded region gets 256, the
    /// other known region types read a server option clamped to 128..512, and any other type gets
    /// 256.
    /// </summary>
    static internal int expectedSize
    {
        get
        {
            if (GameZone.regionType == GameZone.RegionType.World)
            {
                return GameWorld.region == null ? 256 : Mathf.Clamp(TNManager.GetServerOption<int>("worldRegionSize", 256), 128, 512);
            }
            else if (GameZone.regionType == GameZone.RegionType.Combat){
                return Mathf.Clamp(TNManager.GetServerOption<int>("combatRegionSize", 256), 128, 512);
            }
            else if (GameZone.regionType == GameZone.RegionType.Heroic)
            {
                return Mathf.Clamp(TNManager.GetServerOption<int>("heroicRegionSize", 256), 128, 512);
            }
            else if (GameZone.regionType == GameZone.RegionType.Battle)
            {
                return Mathf.Clamp(TNManager.GetServerOption<int>("battleRegionSize", 256), 128, 512);
            }
            return 256;
        }
    }
	/// <summary>
	/// Terrain dimensions.
	/// </summary>

	static public int terrainSize { get { return mSize; } set { mSize = value; } }

	/// <summary>
	/// Terrain size multiplier -- used to scale buildings, ships and other prefabs to account for their
	/// view distance used by the fog of war.
	/// </summary>

	static public float sizeMultiplier { get { return Mathf.Clamp(mSize / 256f, 0.75f, 2f); } }

	/// <summary>
	/// Given N, S, E, W layout, return the value for the specified coordinates.
	/// |2|
	/// 3 4
	/// |1|
	/// </summary>

	static int GetMask (ZoneData[] zones, int size, int x, int y)
	{
		// Anything outside the map counts as blocked, so zones on the map edge get cliffs facing
		// outward.
		if (x < 0 || y < 0 || x >= size || y >= size) return 1;
		ZoneData zone = zones[x + y * size];
		return zone.isBlocked ? 1 : 0;
	}

	/// <summary>
	/// Get some basic information about the specified zone.
	/// </summary>

	static public int GetFullMask (ZoneData[] zones, int size, int x, int y)
	{
		int mask = 0;

		// A blocked zone gets all eight bits set (255), which GenerateLevel treats as having no
		// open side.
		if (GetMask(zones, size, x, y) == 1)
		{
			for (int i = 0; i < 8; ++i) mask |= (1 << i);
			return mask;
		}

		// Bits go clockwise from the (-1,-1) corner: even bits are corners and odd bits are edges
		// (bit 1 is y-1, 3 is x+1, 5 is y+1, 7 is x-1).
		mask |= GetMask(zones, size, x - 1, y - 1);
		mask |= GetMask(zones, size, x, y - 1) << 1;
		mask |= GetMask(zones, size, x + 1, y - 1) << 2;
		mask |= GetMask(zones, size, x + 1, y) << 3;
		mask |= GetMask(zones, size, x + 1, y + 1) << 4;
		mask |= GetMask(zones, size, x, y + 1) << 5;
		mask |= GetMask(zones, size, x - 1, y + 1) << 6;
		mask |= GetMask(zones, size, x - 1, y) << 7;
		return BlockCorners(mask);
	}

	/// <summary>
	/// Block the corners defined by the specified mask.
	/// </summary>

	static int BlockCorners (int mask)
	{
		// A blocked edge also blocks the two corners beside it. For edge bit i this sets bits i-1
		// and i+1. Edge 7 sets bit 8, which is folded back onto bit 0.
		for (int i = 1; i < 8; i += 2)
		{
			if (((mask >> i) & 1) == 1)
			{
				mask |= (0x5 << ((i - 1) & 31)); // & 31 is the same as % 32 but faster
			}
		}
		// Wraps the overflow bit 8 back onto bit 0, so edge 7 blocks corners 6 and 0.
		mask = (mask | (mask >> 8)) & 255;
		return mask;
	}

	/// <summary>
	/// Convert the mask integer into the string representation
	/// </summary>

	static string MaskToString (int mask, int shift)
	{
		// Rotates the 8-bit mask left by shift bits. Shift 2 is one quarter turn, so 0b00000010
		// becomes 0b00001000.
		int left = ((mask << shift) & 255);
		int right = ((mask >> (8 - shift)) & 255);
		return MaskToString(left | right);
	}

	/// <summary>
	/// Convert the mask integer into the string representation
	/// </summary>

	static string MaskToString (int mask)
	{
		string s = string.Empty;
		// Bit 0 is written first, so the string reads from the lowest bit to the highest.
		for (int i = 0; i < 8; ++i) s += ((mask >> i) & 1) == 1 ? '1' : '0';
		return s;
	}

	/// <summary>
	/// Get the mask texture for the specified coordinates.
	/// </summary>

	static public Texture2D GetTexture (int x, int y, ref int rotation)
	{
		WorldData data = GameWorld.worldMap;
		if (data == null) return null;
		int mask = GetFullMask(data.zones, data.size, x, y);
		return GetTexture(mask, ref rotation);
	}

	/// <summary>
	/// Get the mask texture for the specified integer mask.
	/// </summary>

	static public Texture2D GetTexture (int mask, ref int rotation)
	{
		// Tries the four quarter-turn rotations in order and keeps the first one that has a mask
		// texture. The index of that turn becomes the rotation, which GenerateLevel uses as the
		// open side.
		for (int i = 0; i < 4; ++i)
		{
			string s = MaskToString(mask, i << 1);
			Texture2D tex = (Texture2D)Resources.Load("Masks/Map Mask - " + s, typeof(Texture2D));

			if (tex != null)
			{
				rotation = i;
				return tex;
			}
		}

		// Logs the pattern when no rotation has a texture. An all-open mask (0) returns null
		// without a warning.
		if (mask != 0) Debug.LogWarning(MaskToString(mask, 0));
		return null;
	}

	/// <summary>
	/// Flatten the terrain within the specified radius.
	/// </summary>

	static public void FlattenTerrain (Vector3 center, float radius, float border, float targetHeight,
		bool pow2 = false, bool flush = true, bool leaveMountains = false)
	{
		// Needs the static terrain to be set; GenerateLevel assigns it.
		TerrainData terrainData = terrain.terrainData;

		// Calculate terrain-space scaling factor
		targetHeight -= terrain.transform.position.y;
		// Converts a world height into the 0..1 heightmap range. With the default offset -7.5 and
		// height 16, a target of 0.5 gives (0.5+7.5)/16 = 0.5.
		targetHeight /= terrainData.size.y;
		targetHeight = Mathf.Clamp01(targetHeight);

		float maxWidth = terrainData.heightmapWidth - 1f;
		float maxHeight = terrainData.heightmapHeight - 1f;
		float xScale = maxWidth / terrainData.size.x;
		float zScale = maxHeight / terrainData.size.z;
		// Uses one scale for both axes, so the circle stays round when samples per unit differ
		// between x and z.
		float scale = Mathf.Min(xScale, zScale);
		radius *= scale;
		border *= scale;

		// Allow some room for the border
		float sizeF = radius + border;

		// Terrain size in coordinates
		int size = Mathf.RoundToInt(sizeF * 2f);

		// Calculate the area starting position within the terrain
		Vector2 pos = new Vector2(center.x * xScale - sizeF + maxWidth * 0.5f, center.z * zScale - sizeF + maxHeight * 0.5f);

		int startX = Mathf.RoundToInt(pos.x);
		int startY = Mathf.RoundToInt(pos.y);

		// Since we're going to be modifying the height, get it, and save it in a temporary array
		float[,] heights = terrainData.GetHeights(startX, startY, size, size);

		// Calculate the desired values for each point
		Vector2 centerPos = new Vector2(sizeF, sizeF);
		bool useBorder = border > 0f;

		for (int i = 0; i < size; ++i)
		{
			for (int j = 0; j < size; ++j)
			{
				float val = heights[i, j];

				// Distance used for specifying how close or how far to the flattened terrain this pixel is located
				Vector2 offset = new Vector2(j, i);
				// The array is indexed [row z, column x], so the offset is (j, i).
				float dist = (offset - centerPos).magnitude;

				// The closer to center, the more we want the flattened terrain
				float amount = useBorder ? Mathf.Clamp01((dist - radius) / border) : (dist > radius ? 1f : 0f);
				if (pow2) amount *= amount;

				// Adding the cube of the height keeps high points close to their old height; for
				// example a height of 0.8 adds 0.512.
				if (leaveMountains) amount += val * val * val;

				// Update the height on the y axis
				heights[i, j] = Mathf.Lerp(targetHeight, val, Mathf.Clamp01(amount));
			}
		}

		// Mark the terrain as dirty and flush the changes
		terrainData.SetHeights(startX, startY, heights);
		// Callers that make several edits in a row can pass false and flush once at the end.
		if (flush) terrain.Flush();

		// Immediately update the pathfinding grid
		if(Pathfinding.instance != null) Pathfinding.instance.Invalidate();

		// Notify the listeners
		if (onTerrainModified != null) onTerrainModified();
	}

	/// <summary>
	/// Modify the terrain within the specified radius.
	/// </summary>

	static public void ModifyTerrain (Vector3 center, float radius, float amount,
		float minHeight, float maxHeight, bool leaveMountains)
	{
		TerrainData terrainData = terrain.terrainData;

		// Calculate terrain-space values
		float yOffset = terrain.transform.position.y;
		amount /= terrainData.size.y;
		// The height limits are converted to the 0..1 range the same way as the target in
		// FlattenTerrain.
		maxHeight = Mathf.Clamp01((maxHeight - yOffset) / terrainData.size.y);
		minHeight = Mathf.Clamp01((minHeight - yOffset) / terrainData.size.y);

		// Calculate the modifier
		float halfModifier = Mathf.Lerp(maxHeight, minHeight, 0.5f);
		// Divides by the span, so equal minimum and maximum heights give an infinite modifier.
		float modifier = 0.5f / (maxHeight - minHeight);

		float maxWidth = terrainData.heightmapWidth - 1f;
		float maxHeight2 = terrainData.heightmapHeight - 1f;
		float xScale = maxWidth / terrainData.size.x;
		float zScale = maxHeight2 / terrainData.size.z;
		radius *= Mathf.Min(xScale, zScale);

		float sizeF = radius;

		// Terrain size in coordinates
		int size = Mathf.RoundToInt(sizeF * 2f);

		// Calculate the area starting position within the terrain
		Vector2 pos = new Vector2(center.x * xScale - sizeF + maxWidth * 0.5f, center.z * zScale - sizeF + maxHeight2 * 0.5f);

		int startX = Mathf.RoundToInt(pos.x);
		int startY = Mathf.RoundToInt(pos.y);

		// Since we're going to be modifying the height, get it, and save it in a temporary array
		float[,] heights = terrainData.GetHeights(startX, startY, size, size);

		// Calculate the desired values for each point
		Vector2 centerPos = new Vector2(sizeF, sizeF);

		for (int i = 0; i < size; ++i)
		{
			for (int j = 0; j < size; ++j)
			{
				float val = heights[i, j];
				float target = Mathf.Clamp(val + amount, minHeight, maxHeight);

				// Distance used for specifying how close or how far to the flattened terrain this pixel is located
				Vector2 offset = new Vector2(j, i);
				float dist = (offset - centerPos).magnitude;

				// The closer to center, the more we want the flattened terrain
				float volume = Mathf.Clamp01(dist / radius);
				// The falloff is 1 at the centre and 0 at the radius, with a quadratic curve;
				// halfway out it is 0.75.
				volume = 1f - volume * volume;

				// Decfrease the amount of influence for the remaining pixels closer to the edge of the target height
				float delta = Mathf.Clamp01(Mathf.Abs(halfModifier - val) * modifier);
				// Points far from the middle of the height band get less influence, so the change
				// eases off as it nears either limit.
				volume *= 1f - delta * delta;

				if (leaveMountains) volume -= val * val * val;

				// Update the height on the y axis
				heights[i, j] = Mathf.Lerp(val, target, Mathf.Clamp01(volume));
			}
		}

		// Mark the terrain as dirty and flush the changes
		terrainData.SetHeights(startX, startY, heights);
		terrain.Flush();

		// Immediately update the pathfinding grid
		if(Pathfinding.instance != null) Pathfinding.instance.Invalidate();

		// Notify the listeners
		if (onTerrainModified != null) onTerrainModified();
	}

	/// <summary>
	/// Generate the zone.
	/// </summary>

	void Awake ()
	{
		// The size is static and shared, so it is reset before each zone is parsed.
		mSize = 0;

		string data = TNManager.channelData;

		// World data is already loaded
		if (GameWorld.region != null)
		{
			GameZone.initialLevel = GameWorld.region.challengeLevel;
		}

		if (!string.IsNullOrEmpty(data))
		{
			// Field 3 of the channel data is the terrain size, field 4 the initial level and field
			// 5 the region type, in the order UpdateChannelInfo writes them.
			string[] csv = data.Split('|');

			if (csv.Length > 3)
			{
				// Zero or unparsable values keep mSize at 0, and the expectedSize fallback below
				// then applies.
				if (int.TryParse(csv[3], out mSize) && mSize != 0)
					mSize = Mathf.Clamp(mSize, 128, 512);
			}

			if (csv.Length > 4)
			{
				int.TryParse(csv[4], out GameZone.initialLevel);
			}

			int regionType;

			if (csv.Length > 5 && int.TryParse(csv[5], out regionType))
			{
				GameZone.desiredRegionType = (GameZone.RegionType)regionType;
			}
		}

		if (mSize == 0) mSize = expectedSize;

		FOWSystem.readyToCreate = false;
		TNManager.AddRCCs(this);
		// Network traffic stays paused until generation finishes; GenerateLevel turns it back on.
		TNManager.isActive = false;
	}

	void OnDisable ()
	{
		mSize = 0;
	}

	/// <summary>
	/// Start the procedural terrain generation.
	/// </summary>

	void Start ()
	{
		StartCoroutine(GenerateLevel());
	}

	/// <summary>
	/// Continue terrain generation next frame.
	/// </summary>

	IEnumerator GenerateLevel ()
	{
		// Recorded now so a disconnect during generation can be told apart from playing offline.
		bool wasConnected = TNManager.isConnected;

		UILoadingScreen.Show("Generating terrain...", 0.2f);
		// Yields once so the loading screen draws before the heavy work starts.
		yield return null;

		WorldData map = GameWorld.worldMap;
		GameZone.id = TNManager.channelID;
		terrain = Terrain.activeTerrain;

		// Error handling
		if (terrain == null)
		{
			if (map == null && TNManager.isConnected)
			{
				Debug.LogError("No world instance found");
				TNManager.Disconnect();
				yield return null;
			}
			else if (map != null)
			{
				if (map.zones == null || map.zones.Length == 0)
				{
					TNManager.Disconnect();
					yield return null;
				}
			}
		}

		// No pre-existing terrain
		if (terrain == null)
		{
			int mask = 255;

			if (mZone == null && map != null)
			{
				mZone = map.GetZone(GameZone.id, false);
			}

			if (mZone != null)
			{
				mask = GetFullMask(map.zones, map.size, mZone.x, mZone.y);
			}

			// Figure out what kind of terrain we will be creating for this zone
			if (createTerrain == null)
			{
				int climate = (int)GameWorld.regionalClimate;
				string climateName = climate.ToString();
				if (climate > 0) climateName = "+" + climateName;

				GameObject climateGO = transform.FindChild(climateName).gameObject;
				NGUITools.SetActive(climateGO, true);

				createTerrain = climateGO.GetComponent<CreateMaskedTerrain>();
			}

			// Create new terrain
			TerrainData td = new TerrainData();

			// Two height samples per world unit plus one, so 256 gives a resolution of 513.
			td.heightmapResolution = terrainSize * 2 + 1;
			td.alphamapResolution = 16;
			td.SetDetailResolution(0, 16);
			td.size = new Vector3(terrainSize + terrainPadding * 2,
				TNManager.GetServerOption<float>("terrainHeight", 16f),
				terrainSize + terrainPadding * 2);
			td.physicMaterial = material;

			GameObject go = new GameObject("Terrain");
			go.layer = LayerMask.NameToLayer("Terrain");
			terrain = go.AddComponent<Terrain>();
			terrain.transform.position = new Vector3(-td.size.x * 0.5f, 
				TNManager.GetServerOption<float>("terrainOffset", -7.5f), -td.size.z * 0.5f);
			terrain.terrainData = td;
			terrain.castShadows = false;

			// Generate the shaders
			RandomGenerator random = new RandomGenerator((uint)GameZone.id);
			createTerrain.terrain = terrain;
			// The seed mixes the world seed with a value tied to the zone id, so every client
			// makes the same terrain. Without a world map the current millisecond is used instead.
			createTerrain.seed = (map != null ? map.seed : DateTime.Now.Millisecond) + (int)random.GenerateUint();
			createTerrain.cliffMask = GetTexture(mask, ref createTerrain.cliffRotation);
			createTerrain.terrainSize = terrainSize;
			createTerrain.terrainPadding = terrainPadding;

			if (GameZone.challengeLevel > 12)
			{
				createTerrain.paintTerrain.fogColor = Color.white;
			}

			// The terrain has to exist before the pathfinding grid is built below, because the
			// grid reads it.
			yield return StartCoroutine(createTerrain.ContinueGeneration(GameConfig.terrainMaskLimit, 0.2f, 0.7f, false));

			// Create a terrain collider so the mesh can interact with other objects
			TerrainCollider col = go.AddComponent<TerrainCollider>();
			col.terrainData = td;

			UILoadingScreen.Show("Generating pathfinding grid...", 0.7f);
			yield return null;

			openSide = -1;
			Vector3 pos = Vector3.zero;

			// Update the pathfinding grid, excluding any blocked nodes and rebuilding the grid
			if (Pathfinding.instance != null)
			{
			// 255 means fully blocked, which leaves no open side, and pathfinding starts from the
			// centre.
			if (mask != 255)
			{
				// The mask rotation picks the side where pathfinding starts, half the playable
				// size from the centre.
				openSide = createTerrain.cliffRotation;
				if (openSide == 0)
				{
					pos = new Vector3(-terrainSize * 0.5f, 0f, 0f);
				}
				else if (openSide == 1)
				{
					pos = new Vector3(0f, 0f, terrainSize * 0.5f);
				}
				else if (openSide == 2)
				{
					pos = new Vector3(terrainSize * 0.5f, 0f, 0f);
				}
				else if (openSide == 3)
				{
					pos = new Vector3(0f, 0f, -terrainSize * 0.5f);
				}
			}

				
				Pathfinding.instance.size = new Vector2(terrainSize, terrainSize);
				Pathfinding.instance.reachableMaxHeight = -0.7f;
				Pathfinding.instance.startingPos = pos;
				Pathfinding.instance.Generate(false);
			}
			else
			{
				Debug.LogWarning("No pathfinding found", this);
			}

			// Open the gates
			if (TNManager.isConnected)
			{
				TNManager.isActive = true;
			}
			else
			{
				// Offline, the join handler is called directly so this client acts as host and
				// places the towns.
				OnNetworkJoinChannel(true, null);
			}

			UILoadingScreen.Show("Placing towns...", 0.72f);

			// Waits until the towns are placed, or until the connection drops.
			while (GameZone.isReady == false)
			{
				if (TNManager.isConnected == false) break;
				yield return null;
			}

			// Paint the trees after the towns are placed so that they don't interfere with the quasi-random tree placement
			if (createTerrain.placeTrees != null)
			{
				UILoadingScreen.Show("Painting trees...", 0.9f);
				yield return null;

				createTerrain.placeTrees.Repaint();
				yield return null;

				UILoadingScreen.Show("Merging trees...", 0.95f);

				yield return null;
			}
		}
		// Pre-made terrain
		else
		{
			if (TNManager.isConnected) TNManager.isActive = true;

			// Update pathfinder
			if (Pathfinding.instance != null)
			{
				Pathfinding.instance.size = new Vector2(terrainSize, terrainSize);
				Pathfinding.instance.reachableMaxHeight = -0.7f;
				Pathfinding.instance.startingPos = Vector3.zero;
				Pathfinding.instance.Generate(false);
				OnNetworkJoinChannel(true, null);
			}
			else
			{
				Debug.LogWarning("No pathfinding found", this);
			}
		}

		if (!TNManager.isConnected && wasConnected)
		{
			UILoadingScreen.Show("Disconnected!", 0f);
			yield return new WaitForSeconds(2f);
			// Returns to the first scene after a disconnect in the middle of loading.
			Application.LoadLevel(0);
		}
		else
		{
			UILoadingScreen.Show(string.Empty, 1f);
			FOWSystem.readyToCreate = true;
		}
	}

	[TNet.RFC]
	void SetZD (ZoneData zd, int regionType)
	{
		mZone = zd;
		GameZone.initialLevel = zd.challengeLevel;
		GameZone.desiredRegionType = (GameZone.RegionType)regionType;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			// Ship stats depend on the zone level, so they are worked out again once the shared
			// zone data arrives.
			ship.UpdateStatsAndTalents();
		}
	}

	void OnNetworkJoinChannel (bool success, string msg)
	{
		if (!success) return;

		if (TNManager.isHosting)
		{
			// First person in the channel gets the task of assigning who lives where
			if (mZone == null)
			{
				mZone = new ZoneData();
				mZone.id = GameZone.id;
				mZone.isBlocked = true;
				mZone.challengeLevel = GameZone.initialLevel;

				if (GameZone.regionType == GameZone.RegionType.Combat || GameZone.regionType == GameZone.RegionType.Heroic)
				{
					// Factions hold town counts: index 0 gets 7 towns and the player's faction 1.
					mZone.factions[0] = 7;
					mZone.factions[MyPlayer.savedFaction] = 1;
				}
				else if (GameZone.regionType == GameZone.RegionType.Questing)
				{
					mZone.factions[(MyPlayer.savedFaction)] = 8;
				}
				else if (GameZone.regionType == GameZone.RegionType.Battle ||
						 GameZone.regionType == GameZone.RegionType.CTF || CTF.isActive)
				{
					int factions = GameConfig.factions.children.size;
					
					// With fewer than three factions configured there aren't two different player
					// factions to pick, so a single faction-0 town is used.
					if (factions < 3)
					{
						mZone.factions[0] = 1;
					}
					else
					{
						int f1 = GameConfig.random.Range(1, factions);
						int f2 = GameConfig.random.Range(1, factions);

						while (f1 == f2) f2 = GameConfig.random.Range(1, factions);

						mZone.factions[f1] = 2;
						mZone.factions[f2] = 2;
					}
				}

				tno.Send("SetZD", Target.OthersSaved, mZone, (int)GameZone.regionType);
			}

			// Every client derives the same seed, so town and building placement comes out the
			// same everywhere.
			int seed = GameWorld.seed + mZone.id;

			mTowns = createTerrain.GetComponent<ProceduralTowns>();
			if (mTowns == null) mTowns = GetComponent<ProceduralTowns>();
			if (mTowns == null) return;

			// Where the towns are supposed to be located but may not necessarily be "valid" until scenery is generated
			mTowns.DetermineSpots();

			// If we're creating a new game and finished generating the terrain, it's time to place towns
			// NOTE: Towns used to be placed after foliage, and only one position validation pass was done.
			// Now towns are placed before the foliage, so that when this script returns false, the foliage placer
			// will be able to paint right where towns are supposed to be placed. Result is significantly improved.

			if (!GameZone.isReady && GameTown.list.size == 0)
			{
				// Zone has settlements
				if (mZone.townCount > 0)
				{
					List<Vector3> towns = new List<Vector3>();
					List<int> factions = new List<int>();

					mTowns.PlaceRandomTowns(seed, mZone.factions, towns, factions);
					PlaceBuildings(seed, towns, factions);
				}
				else
				{
					GameZone.isReady = true;
				}
			}

			// Loot score
			if (!mLootSet || GameConfig.challengeMultiplier < GameConfig.rewardScale)
			{
				SetReward(GameConfig.challengeMultiplier);
				tno.Send("SetReward", Target.OthersSaved, GameConfig.challengeMultiplier);
			}
		}
	}

	[TNet.RFC]
	protected void SetReward (float val)
	{
		if (!mLootSet)
		{
			mLootSet = true;
			GameConfig.rewardScale = val;
		}
		else if (GameConfig.rewardScale > val) GameConfig.rewardScale = val;
	}

	void PlaceBuildings (int seed, List<Vector3> towns, List<int> factions)
	{
		RandomGenerator generator = new RandomGenerator((uint)(seed + 8353567));

		List<Vector3> placementPoints = new List<Vector3>();
		int challengeLevel = GameZone.challengeLevel;

		// Challenge level adjustments

		int count = towns.size * Mathf.Min(2, challengeLevel) + challengeLevel;
		if (challengeLevel > 24) count = 80;
		else if (challengeLevel > 17) count = 45;
		else if (challengeLevel > 12) count = 30;

		// Larger maps mean more lighthouses or guard towers
		float sizebasedCount = (float)terrainSize;
		// Scales by area: a size of 512 makes the count four times as large.
		float countMultiplier = Mathf.Pow(sizebasedCount / 256f, 2);
		count = Mathf.RoundToInt(count * countMultiplier);

		// The attempt cap keeps crowded maps from looping forever, so fewer buildings than count
		// may be placed.
		int iterations = 600;
		float limitRange = terrainSize * 0.5f - 8f;

		for (int i = 0; i < iterations && placementPoints.size < count; ++i)
		{
			float x = generator.Range(-limitRange, limitRange);
			float z = generator.Range(-limitRange, limitRange);
			Vector3 pos = new Vector3(x, 0f, z);

			PFNode node = Pathfinding.instance.FindClosestValidNode(pos, 0f, 2f, true, false, false);
			if (node == null) continue;

			// First trim off edge cases that overlap towns or other buildings
			bool valid = true;

			// Checking distance to towns
			if (towns != null && towns.size > 0)
			{
				for (int b = 0; b < towns.size; ++b)
				{
					// Squared distances: a building must be 10 units from every town and 15 units
					// from every other building.
					if (GameTools.GetFlatSqrDistance(node.pos, towns[b]) < 100f)
					{
						valid = false;
						break;
					}
				}

				if (!valid) continue;
			}

			// Check other previously placed buildings
			for (int b = 0; b < placementPoints.size; ++b)
			{
				if (GameTools.GetFlatSqrDistance(node.pos, placementPoints[b]) < 225f)
				{
					valid = false;
					break;
				}
			}

			if (!valid) continue;

			// Double-check that it is close to the water
			PFNode waterNode = Pathfinding.instance.FindClosestValidNode(node.pos, -10f, -0.5f, true, true, false);

			if (waterNode == null) continue;

			// A building is only kept if water is within 5 units.
			if (GameTools.GetFlatSqrDistance(node.pos, waterNode.pos) < 25f)
			{
				placementPoints.Add(node.pos);
				int faction = 0;
				float best = float.MaxValue;

				// The building takes the faction of the nearest town. With no towns it keeps
				// faction 0.
				for (int b = 0; b < towns.size; ++b)
				{
					float sqrDist = (towns[b] - node.pos).sqrMagnitude;

					if (sqrDist < best)
					{
						best = sqrDist;
						faction = factions[b];
					}
				}

				bool spawnLighthouse = false;

				// Lighthouses appear only below level 12, with odds of 1/2, 1/3 and 1/4 as the
				// level rises.
				if (challengeLevel < 4) spawnLighthouse = (generator.Range(2) == 0);
				else if (challengeLevel < 8) spawnLighthouse = (generator.Range(3) == 0);
				else if (challengeLevel < 12) spawnLighthouse = (generator.Range(4) == 0);

				if (spawnLighthouse)
				{
					GameBuilding.Create(
						"Prefabs/Lighthouse",
						node.pos,
						GameConfig.random.Range(0f, 360f),
						1.25f,
						1f,
						faction,
						1f);
				}
				else
				{
					float scale = 2f;
					string name = "Prefabs/Guard Tower S3";
					float dice = GameConfig.random.value;

					// Checked from the strongest tower down. Above level 12 it is always S4, and a
					// lower level has a chance of 5% for each level past the threshold.
					if (challengeLevel > 12 || dice < (challengeLevel - 7) * 0.05f)
					{
						name = "Prefabs/Guard Tower S4";
						scale = 2f;
					}
					else if (challengeLevel > 5 || dice < (challengeLevel - 2) * 0.05f)
					{
						name = "Prefabs/Guard Tower S3";
						scale = 2f;
					}
					else if (challengeLevel > 2 || dice < (challengeLevel) * 0.05f)
					{
						name = "Prefabs/Guard Tower S2";
						scale = 1.75f;
					}
					else
					{
						name = "Prefabs/Guard Tower S1";
						scale = 1.25f;
					}

					GameBuilding.Create(
						name,
						node.pos,
						UnityEngine.Random.Range(0, 360f),
						scale,
						1f,
						faction,
						1f);
				}
			}
		}
	}
}
