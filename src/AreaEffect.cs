using UnityEngine;

/// <summary>
/// Effect covering a round area: twice a second it acts on every unit inside its radius.
/// The owner of the effect does the acting unless the effect says everyone should.
/// </summary>

public abstract class AreaEffect : Effect
{
	/// <summary>
	/// Radius of the area.
	/// </summary>

	public float radius = 5f;

	[System.NonSerialized] float mNextTick = 0f;

	/// <summary>
	/// Center of the area.
	/// </summary>

	public Vector3 position { get { return (mTrans != null ? mTrans : transform).position; } }

	/// <summary>
	/// Whether every player acts on the units (the effect is only local), rather than just the owner.
	/// </summary>

	protected virtual bool actsEverywhere { get { return false; } }

	/// <summary>
	/// Act on a unit inside the area.
	/// </summary>

	protected abstract void Affect (GameUnit unit);

	/// <summary>
	/// Whether the unit is an enemy of whoever created the effect.
	/// </summary>

	protected bool IsHostile (GameUnit unit)
	{
		GameConfig.Reaction r = (source != null) ? GameConfig.GetReaction(source, unit) : GameConfig.GetReaction(factionID, unit.factionID);
		return r == GameConfig.Reaction.Hostile;
	}

	protected override void Update ()
	{
		base.Update();
		if (mNextTick > Time.time) return;
		mNextTick = Time.time + 0.5f;
		if (!actsEverywhere && !tno.isMine) return;

		Vector3 center = position;
		float sqr = radius * radius;

		for (int i = 0; i < GameUnit.list.size; ++i)
		{
			GameUnit unit = GameUnit.list[i];
			if (!unit || !unit.isActive || unit is GameTown) continue;
			if (GameTools.GetFlatSqrDistance(center, unit.position) <= sqr) Affect(unit);
		}
	}
}
