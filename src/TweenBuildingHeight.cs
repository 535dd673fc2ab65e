using UnityEngine;

/// <summary>
/// Raises a building (or sinks it) through its shader: the materials of every renderer under the object show
/// it up to the '_BuildingHeight' value, where 1 is the whole building.
/// </summary>

public class TweenBuildingHeight : UITweener
{
	public float from = 0f;
	public float to = 1f;

	protected override void OnUpdate (float factor, bool isFinished) { SetHeight(gameObject, Mathf.Lerp(from, to, factor)); }

	/// <summary>
	/// Tween the object's building height from one value to another.
	/// </summary>

	static public TweenBuildingHeight Begin (GameObject go, float duration, float from, float to)
	{
		TweenBuildingHeight comp = UITweener.Begin<TweenBuildingHeight>(go, duration);
		comp.from = from;
		comp.to = to;
		SetHeight(go, from);
		comp.FinishIfInstant();
		return comp;
	}

	/// <summary>
	/// Stop any height tween on the object and show the whole building.
	/// </summary>

	static public void ResetShader (GameObject go)
	{
		TweenBuildingHeight comp = go.GetComponent<TweenBuildingHeight>();
		if (comp != null) comp.enabled = false;
		SetHeight(go, 1f);
	}

	/// <summary>
	/// Set the building height on the materials of every renderer under the object.
	/// </summary>

	static void SetHeight (GameObject go, float height)
	{
		Renderer[] rens = go.GetComponentsInChildren<Renderer>(true);

		for (int i = 0; i < rens.Length; ++i)
		{
			Material[] mats = rens[i].materials;
			for (int b = 0; b < mats.Length; ++b) if (mats[b] != null) mats[b].SetFloat("_BuildingHeight", height);
		}
	}
}
