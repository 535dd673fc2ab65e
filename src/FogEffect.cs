using UnityEngine;

/// <summary>
/// Fog cloud: units inside are hidden (they carry BuffFog while there) and spots inside can't be
/// seen or targeted. A ship with true sight sees through it, so the cloud is drawn faint for it.
/// </summary>

public class FogEffect : AreaEffect
{
	/// <summary>
	/// How thick the fog is at the position: 1 in the middle half of a cloud, fading to 0 at its edge
	/// and as the cloud runs out.
	/// </summary>

	static public float GetInfluence (Vector3 pos)
	{
		float best = 0f;

		for (int i = 0; i < list.size; ++i)
		{
			FogEffect fog = list[i] as FogEffect;
			if (!fog) continue;

			float r = fog.radius;
			if (r <= 0f) continue;

			float dist = GameTools.GetFlatDistance(pos, fog.position);
			float val = 1f - Mathf.Clamp01((dist - r * 0.5f) / (r * 0.5f));
			val *= Mathf.Clamp01(fog.timeLeft);
			if (val > best) best = val;
		}
		return best;
	}

	/// <summary>
	/// Everyone sees the same fog, so every player marks the units in it.
	/// </summary>

	protected override bool actsEverywhere { get { return true; } }

	protected override void Affect (GameUnit unit)
	{
		BuffFog buff = NGUITools.AddMissingComponent<BuffFog>(unit.gameObject);
		buff.source = source;
		buff.Refresh(1f, 1f);
	}

	/// <summary>
	/// Draw the cloud faint for a player whose ship sees through fog.
	/// </summary>

	protected override void OnCreatePlayerEffect ()
	{
		GameShip ship = MyPlayer.myShip;
		float alpha = (ship != null && ship.hasTrueSight) ? 0.35f : 1f;
		Renderer[] rens = GetComponentsInChildren<Renderer>();

		for (int i = 0; i < rens.Length; ++i)
		{
			Material mat = rens[i].material;
			if (mat == null) continue;
			Color c = mat.color;
			c.a = alpha;
			mat.color = c;
		}
	}
}
