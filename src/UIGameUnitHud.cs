using UnityEngine;

/// <summary>
/// Overhead display of a unit, placed under the unit: its name tag and the floating texts.
/// </summary>

public class UIGameUnitHud : MonoBehaviour
{
	public UILabel nameLabel;
	public HUDText hudText;

	GameUnit mUnit;

	void Awake () { Attach(); }

	void Attach ()
	{
		mUnit = NGUITools.FindInParents<GameUnit>(gameObject);
		if (mUnit != null) mUnit.hud = this;
	}

	void OnDestroy () { if (mUnit != null && mUnit.hud == this) mUnit.hud = null; }

	/// <summary>
	/// The unit is named once it has been created, so the tag is filled in on Start.
	/// </summary>

	void Start ()
	{
		if (mUnit == null) Attach();
		UpdateNameTag();
	}

	/// <summary>
	/// Show the unit's name in its faction's colour.
	/// </summary>

	public void UpdateNameTag ()
	{
		if (mUnit == null || nameLabel == null) return;
		nameLabel.text = mUnit.name;
		nameLabel.color = GameConfig.GetFactionColor(mUnit.factionID);
	}
}
