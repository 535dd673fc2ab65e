/*
 * Each time a refresh timer fires, picks a source ship and a target point. The target is, in
 * order: the nearest town spot while the build-town skill is active, the nearest wreck during a
 * wreck quest, the player's target (a town's dock position), or the AI path target of the ship the
 * camera follows. It asks Pathfinding for a route and draws the result into one of two SplinePath
 * objects in turn, fading out the other. LateUpdate fades the shared SplinePath.globalAlpha in
 * while the source is more than 12 units from the target, and out otherwise.
 */
using UnityEngine;

/// <summary>
/// Script is responsible for fetching a path to whatever the player's target is, and highlighting it.
/// </summary>

public class PlayerPath : MonoBehaviour
{
	/// <summary>
	/// Squared in LateUpdate (12 → 144) and compared against a flat squared distance.
	/// </summary>
	const float minDistance = 12f;

	/// <summary>
	/// Only the first instance claims mInst and resets the global path alpha.
	/// </summary>
	static PlayerPath mInst;
	public Texture2D texture;
	public Shader shader;
	[System.NonSerialized] Vector3 mTargetPos = Vector3.zero;
	[System.NonSerialized] float mAlpha = 0f;
	[System.NonSerialized] GameObject mGo0;
	[System.NonSerialized] GameObject mGo1;
	[System.NonSerialized] GameShip mSource;
	[System.NonSerialized] SplinePath mPath0;
	[System.NonSerialized] SplinePath mPath1;
	[System.NonSerialized] bool mNeedsPath = false;
	[System.NonSerialized] bool mOdd = true;

	void Awake ()
	{
		if (mInst == null)
		{
			mInst = this;
			SplinePath.globalAlpha = 0f;
		}
	}

	/// <summary>
	/// Unity's overloaded null check makes mPath0 and mPath1 compare as null once their objects are
	/// destroyed, so OnPath rebuilds them.
	/// </summary>
	void OnDisable ()
	{
		if (mGo0 != null)
		{
			Destroy(mGo0);
			mGo0 = null;
		}
		
		if (mGo1 != null)
		{
			Destroy(mGo1);
			mGo1 = null;
		}
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	void Start ()
	{
		// Without a source, UpdatePath retries every 0.5 seconds; with one, it refreshes every 2
		// seconds.
		InvokeRepeating("Periodic50", 0.5f, 0.5f);
		InvokeRepeating("Periodic200", 0.5f, 2f);
	}

	void LateUpdate ()
	{
		if (mSource && mSource != null)
		{
			float min = minDistance;
			min *= min;
			mNeedsPath = GameTools.GetFlatSqrDistance(mSource.position, mTargetPos) > min;
		}
		else mNeedsPath = false;

		if (mSource && mNeedsPath)
		{
			// Returning early once settled skips rewriting the global alpha each frame.
			if (mAlpha == 1f) return;
			mAlpha = NGUIMath.SpringLerp(mAlpha, 1f, 4f, Time.deltaTime);
			if (mAlpha > 0.99f) mAlpha = 1f;
		}
		else
		{
			if (mAlpha == 0f) return;
			mAlpha = NGUIMath.SpringLerp(mAlpha, 0f, 4f, Time.deltaTime);
			if (mAlpha < 0.01f) mAlpha = 0;
		}

		SplinePath.globalAlpha = mAlpha;
	}

	void Periodic50 ()
	{
		if (!mSource) UpdatePath();
	}

	void Periodic200 ()
	{
		if (mSource) UpdatePath();
	}

	void UpdatePath ()
	{
		// When no source is found this pass, no query is made and LateUpdate fades the path out.
		mSource = null;

		if (MyPlayer.ship)
		{
			// Any other active skill yields no source here and falls through to the player's
			// target.
			if (GameSkill.activeSkill != null)
			{
				if (GameSkill.activeSkill is SkillBuildTown)
				{
					ProceduralTowns.TownSpot spot = ProceduralTowns.instance.FindClosest(MyPlayer.ship.position);

					if (spot == null)
					{
						NGUITools.PlaySound(GameAudio.instance.error);
						GameSkill.activeSkill.Deactivate();
						UIStatusBar.ShowLocalized("No town spots");
					}
					else
					{
						mSource = MyPlayer.ship;
						mTargetPos = spot.pos;
					}
				}
			}
			else
			{
				QuestWreck wreckQuest = MyPlayer.GetQuest<QuestWreck>();

				if (wreckQuest != null)
				{
					Shipwreck wreck = Shipwreck.GetClosest(1000f);

					if (wreck != null)
					{
						mSource = MyPlayer.myShip;
						mTargetPos = wreck.position;
					}
				}
			}

			if (mSource == null && MyPlayer.target)
			{
				mSource = MyPlayer.myShip;
				GameTown town = MyPlayer.target as GameTown;

				if (town != null)
				{
					mTargetPos = town.dockPos;
				}
				else mTargetPos = MyPlayer.target.position;
			}
		}
		else if (ShipCameraTarget.target && !ShipCameraTarget.target.playerControlled && ShipCameraTarget.target.ai != null)
		{
			mTargetPos = ShipCameraTarget.target.ai.pathTarget;
			mSource = ShipCameraTarget.target;
		}

		if (mSource)
		{
			Pathfinding.instance.CreateQuery(mSource.position, mTargetPos,
				float.MinValue, mSource.effectiveClearance, null, OnPath, true);
		}
	}

	void OnPath (PFQuery query)
	{
		// Spawn the required path
		if (mOdd && mPath0 == null)
		{
			mGo0 = new GameObject("Spline Path 0");
			mGo0.layer = LayerMask.NameToLayer("Ignore Raycast");
			mPath0 = mGo0.AddComponent<SplinePath>();
			mPath0.texture = texture;
			mPath0.shader = shader;
		}

		if (!mOdd && mPath1 == null)
		{
			mGo1 = new GameObject("Spline Path 1");
			mGo1.layer = LayerMask.NameToLayer("Ignore Raycast");
			mPath1 = mGo1.AddComponent<SplinePath>();
			mPath1.texture = texture;
			mPath1.shader = shader;
		}

		// Mark the other path as no longer needed
		SplinePath path;

		if (mOdd)
		{
			path = mPath0;
			if (mPath1 != null) mPath1.targetAlpha = 0f;
		}
		else
		{
			path = mPath1;
			if (mPath0 != null) mPath0.targetAlpha = 0f;
		}

		// Clear the path
		path.Clear();
		path.targetAlpha = 1f;
		// Flipping mOdd sends the next result to the other spline, so old and new paths crossfade.
		mOdd = !mOdd;

		int count = query.nodeCount;
		// With the cap of 12, the loop below adds nodes 2, 4, 6, 8 and 10, so at most five points.
		if (count > 12) count = 12;

		// Skip the starting nodes and take every other node
		for (int i = 2; i < count; i += 2)
		{
			PFNode node = query.GetNode(i);
			path.Add(node.pos);
		}

		// Recycle the query
		Pathfinding.instance.RecycleQuery(query);
	}
}
