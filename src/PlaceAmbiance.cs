/*
 * Scatters fish prefabs over a rectangle centred on this object, keeping only spots where the
 * terrain height is between -5 and -1 and setting them to -1. Awake disables the component, so the
 * work runs only through the Place and Clear context menu entries. Repaint clears old children,
 * reseeds the generator so one seed always gives one layout, and walks the area in gridSize cells,
 * placing at most one fish per cell. Each fish is parented under a group object created by
 * AddChild and cached in mGroups for that one run.
 */
using UnityEngine;
using System.Collections.Generic;
using RNG = RandomGenerator;

/// <summary>
/// Simple script that randomly places fish in an area.
/// </summary>

public class PlaceAmbiance : MonoBehaviour
{
	public int seed = 12345;
	public Vector2 size = new Vector2(230, 230);
	public float objectSize = 4f;
	public int gridSize = 20;
	public float variation = 4.0f;
	public Terrain terrain;
	public Transform root;
	public Material skybox;
	public GameObject[] fish;

	RNG mRandom;

	/// <summary>
	/// Implemented to prevent the script's behaviour from actually happening
	/// when building the game.
	/// </summary>

	void Awake () { enabled = false; }

	/// <summary>
	/// Get rid of the entire tree.
	/// </summary>

	[ContextMenu("Clear")]
	public void Clear ()
	{
		Transform t = (root == null) ? transform : root;
		bool editor = !Application.isPlaying;

		// Counts down so the indices of the remaining children stay valid while children are
		// destroyed.
		for (int i = t.childCount; i > 0; )
		{
			Transform child = t.GetChild(--i);

			if (editor)
			{
				// Destroy cannot be used outside play mode, so the editor path destroys
				// immediately.
				DestroyImmediate(child.gameObject);
			}
			else
			{
				Destroy(child.gameObject);
			}
		}
	}

	Dictionary<int, GameObject> mGroups;

	/// <summary>
	/// Randomly place the fish within the area.
	/// </summary>

	[ContextMenu("Place")]
	public void Repaint ()
	{
		// Return if no fish to plaec
		if(fish.Length < 1) return;
		Clear();
		
		if(skybox != null)
		{
			RenderSettings.skybox = skybox;
		}
		
		if (size.x > 0f && size.y > 0f)
		{
			mGroups = new Dictionary<int, GameObject>();
			if (mRandom == null) mRandom = new RNG();
			// Reseeding on every run makes repeated Place calls produce the same layout.
			mRandom.SetSeed((uint)seed);
			if (terrain == null) terrain = ZoneCreator.terrain;
			float terrainHeight = terrain.transform.position.y;
			// pos becomes the area's corner; a 230 by 230 area moves it back 115 on both x and z.
			Vector3 pos = transform.position;
			pos.x -= size.x * 0.5f;
			pos.z -= size.y * 0.5f;
			
			// For each grid cell
			for (float y = 0; y < size.y; y += gridSize)
			{
				for (float x = 0; x < size.x; x += gridSize)
				{
					bool objectFound = false;
					// Choose a location at random
					float cy = mRandom.Range(gridSize);
					
					// From a random start, the search steps through the cell in objectSize rows
					// and columns until one fish is placed.
					while(cy < gridSize && !objectFound)
					{
						for (float cx = mRandom.Range(gridSize); cx < gridSize; cx += objectSize)
						{
						
							Vector3 p2 = pos;
							p2.x += x + cx + variation * mRandom.GenerateRangeFloat();
							p2.z += y + cy + variation * mRandom.GenerateRangeFloat();
							// SampleHeight is relative to the terrain, so the terrain's own y is
							// added to get a world height.
							p2.y = terrain.SampleHeight(p2) + terrainHeight;
							
							if(p2.y > -1f || p2.y < -5f) continue;
							
							p2.y = -1f;
							
							// Only draws of mRandom.value at or above 0.95 go on, so most
							// candidate spots are passed over.
							if (mRandom.value < 0.95f) continue;
							
							int index = mRandom.Range(0, fish.Length);
							
							GameObject prefab = fish[index];
							
							if (prefab == null) continue;
							
							// Get an instance for the fish
							int gridX = Mathf.RoundToInt((x + cx) / gridSize);
							int gridZ = Mathf.RoundToInt((y + cy) / gridSize);
							
							float treeX = pos.x + gridX * gridSize;
							float treeY = pos.z + gridZ * gridSize;
							
							GameObject go = AddChild(prefab, treeX, treeY, gridX, gridZ);
							
							Transform t = go.transform;
							t.position = p2;
							t.localScale = Vector3.one;
							
							objectFound = true;
							break;
						}
						cy+=objectSize;
					}
				}
			}
			// Group objects belong to this run only; the next Repaint's Clear destroys them
			// anyway.
			mGroups.Clear();
			mGroups=null;
		}
	}
	
	GameObject AddChild (GameObject prefab, float fx, float fy, int cx, int cy)
	{
		// Packs cy above the low 12 bits and cx into them; cx 3 with cy 2 gives 8192 | 3 = 8195.
		int key = (cy << 12) | cx;
		GameObject g = null;
		
		if(!mGroups.TryGetValue(key, out g))
		{
			g = NGUITools.AddChild( (root != null) ? root.gameObject : gameObject);
			g.name = cx + " " + cy;
			// The group sits at the cell's corner at height 0, and its name records the cell
			// indices.
			g.transform.position = new Vector3(fx, 0 ,fy);
		
			mGroups.Add(key, g);
		}
		
		return NGUITools.AddChild(g, prefab);
	}

}
