/*
 * A building that reports it cannot be attacked and is worth no XP, and whose child light sources
 * stay lit only while secondaryHealth is exactly 1, rechecked at Start and after every HP change.
 */
using UnityEngine;

/// <summary>
/// Lighthouse acts as the starting point for players. It cannot be attacked.
/// </summary>

public class Lighthouse : GameBuilding
{
	GameLightSource[] mLights;

	public override string mapIcon { get { return "Map Icon - Lighthouse"; } }

	public override bool canBeAttacked { get { return false; } }
	public override float xp { get { return 0f; } }

	protected override void Awake ()
	{
		base.Awake();
		SetStat(GameTools.statHull, 100);
	}

	protected override void Start ()
	{
		base.Start();
		mLights = GetComponentsInChildren<GameLightSource>();
		UpdateLights();
	}

	protected override void OnAdjustHP (float prev, float current)
	{
		base.OnAdjustHP(prev, current);
		UpdateLights();
	}

	void UpdateLights ()
	{
		if (mLights != null)
		{
			for (int i = 0; i < mLights.Length; ++i)
			{
				// Lights are either fully on or fully off, so a value such as 0.99 turns every
				// light off.
				mLights[i].alpha = (secondaryHealth == 1f) ? 1f : 0f;
			}
		}
	}

	protected override void AwardXP() {}
}
