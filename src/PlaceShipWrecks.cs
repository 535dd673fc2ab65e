/*
 * Places ship wreck prefabs by the same grid walk as the fish placer, with stricter tests for each
 * candidate spot. A spot must lie at or below maxHeight and on a slope of at most 60 degrees. It
 * must also pass a random test that rejects flat ground most often, pass a 5% chance, and have no
 * collider of layerMask inside a sphere of half shipSize. Each placed wreck is tilted to the
 * terrain normal and given a random turn around that normal. OnDrawGizmos outlines the area in the
 * scene view.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simple script that randomly places ship wrecks into an area.
/// </summary>

public class PlaceShipWrecks : MonoBehaviour
{
	public int seed = 12345;
	public Vector2 size = new Vector2(230, 230);
	public float shipSize = 4f;
	public int gridSize = 20;
	public float variation = 4.0f;
	public float maxHeight = -0.5f;
	public Terrain terrain;
	public Transform root;
	public GameObject[] shipWrecks;
	public LayerMask layerMask = 0;

	
	RandomGenerator mRandom;
	Dictionary<int, GameObject> mGroups;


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

		for (int i = t.childCount; i > 0; )
		{
			Transform child = t.GetChild(--i);

			if (editor)
			{
				DestroyImmediate(child.gameObject);
			}
			else
			{
				Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Randomly place the ship wrecks within the area.
	/// </summary>

	[ContextMenu("Place")]
	public void Repaint ()
	{
		// Return if no ship wrecks to place
		if(shipWrecks.Length < 1) return;
		
		Clear();
				
		if (size.x > 0f && size.y > 0f)
		{
			mGroups = new Dictionary<int, GameObject>();
			if (mRandom == null) mRandom = new RandomGenerator();
			mRandom.SetSeed((uint)seed);
			// Uses the assigned terrain, then ZoneCreator.terrain, then the active terrain.
			if (terrain == null) terrain = ZoneCreator.terrain ?? Terrain.activeTerrain;
			float terrainHeight = terrain.transform.position.y;
			Vector3 pos = transform.position;
			pos.x -= size.x * 0.5f;
			pos.z -= size.y * 0.5f;
			
			// Half the wreck size is used as the overlap sphere's radius.
			float radius = shipSize * 0.5f;
			
			TerrainData data = terrain.terrainData;
			Vector3 terrainPos = terrain.GetPosition();
			Vector3 terrainSize = data.size;
			
			// For each grid cell
			for (float y = 0; y < size.y; y += gridSize)
			{
				for (float x = 0; x < size.x; x += gridSize)
				{
					bool objectFound = false;
					// Choose a location at random
					float cy = mRandom.Range(gridSize);
					
					while(cy < gridSize && !objectFound)
					{
						for (float cx = mRandom.Range(gridSize); cx < gridSize; cx += shipSize)
						{
						
							Vector3 p2 = pos;
							p2.x += x + cx + variation * mRandom.GenerateRangeFloat();
							p2.z += y + cy + variation * mRandom.GenerateRangeFloat();
							p2.y = terrain.SampleHeight(p2) + terrainHeight;
							
							if(p2.y > maxHeight) continue;
							
							// rotDice is tested against the slope limit, and rotVal is 360 times
							// GenerateFloat, used as a turn angle in degrees.
							float rotDice = mRandom.GenerateFloat();
							float rotVal = mRandom.GenerateFloat() * 360;
							
							// GetInterpolatedNormal takes coordinates normalised to the terrain's
							// extent, so the world position is made relative to the terrain and
							// divided by its size.
							float normalizedX = (p2.x - terrainPos.x) / terrainSize.x;
							float normalizedZ = (p2.z - terrainPos.z) / terrainSize.z;
							
							Vector3 un = data.GetInterpolatedNormal(normalizedX, normalizedZ);
							
							// Skip steeper cliffs
							if(Vector3.Angle (un, Vector3.up) > 60) continue;
							
							// The flatter the terrain, the less likely a wreck is accepted.
							float flatLim = 1f - Mathf.Clamp01(Vector3.Angle (un, Vector3.up) / 35f);
							// Raised to the fourth power and flipped: 0 degrees gives a limit of
							// 0, 17.5 degrees gives 1 - 0.0625 = 0.9375, and 35 degrees or more
							// gives 1.
							flatLim *= flatLim;
							flatLim *= flatLim;
							flatLim = 1f - flatLim;
							
							// A spot is kept only if rotDice is at or below the limit, so steeper
							// ground keeps more spots.
							if(rotDice > flatLim) continue;
							
							if (mRandom.value < 0.95f) continue;
							// CheckSphere is true when any collider on the mask overlaps, so only
							// empty spots are used; with layerMask 0 no wreck is placed at all.
							if(layerMask != 0 && !Physics.CheckSphere(p2, radius, layerMask))
							{
								int index = mRandom.Range(0, shipWrecks.Length);
							
							
								GameObject prefab = shipWrecks[index];
								
								if (prefab == null) continue;
								
								// Get an instance for the wreck
								int gridX = Mathf.RoundToInt((x + cx) / gridSize);
								int gridZ = Mathf.RoundToInt((y + cy) / gridSize);
								
								float treeX = pos.x + gridX * gridSize;
								float treeY = pos.z + gridZ * gridSize;
								
								GameObject go = AddChild(prefab, treeX, treeY, gridX, gridZ);
								
								Transform t = go.transform;
								t.position = p2;
								t.localScale = Vector3.one;
								
								// Aligns the wreck's up axis with the terrain normal, and the
								// Rotate that follows turns it around that tilted axis.
								t.up = un;
								
								t.Rotate(Vector3.up, rotVal);
								
								objectFound = true;
								break;
							}
						}
						// Moves to the next row of candidates in this cell when no spot in the
						// current row was used.
						cy+=shipSize;
					}
				}
			}
			mGroups.Clear();
			mGroups=null;
		}
	}
	
	GameObject AddChild (GameObject prefab, float fx, float fy, int cx, int cy)
	{
		// Same key layout as the fish placer, with cy shifted 12 bits above cx.
		int key = (cy << 12) | cx;
		GameObject g = null;
		
		if(!mGroups.TryGetValue(key, out g))
		{
			g = NGUITools.AddChild( (root != null) ? root.gameObject : gameObject);
			g.name = cx + " " + cy;
			g.transform.position = new Vector3(fx, 0 ,fy);
		
			mGroups.Add(key, g);
		}
		
		return NGUITools.AddChild(g, prefab);
	}

	void OnDrawGizmos ()
	{
		// Drawing with the object's matrix makes the outline follow its position, rotation and
		// scale.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color(0.3f, 0.2f, 0f);
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0, size.y));
	}
}
