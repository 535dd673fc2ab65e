using UnityEngine;
using TNet;

/// <summary>
/// One slot of the skill bar: shows the skill, its cooldown and its key; a click (or the key)
/// activates the skill, a second click cancels it.
/// </summary>

public class UISkillIcon : MonoBehaviour
{
	static List<UISkillIcon> mList = new List<UISkillIcon>();

	public UISprite icon;
	public UISprite cooldown;
	public UILabel label;
	public UIWidget selection;
	public UIGameKeyBinding binding;

	/// <summary>
	/// Skill shown by this icon.
	/// </summary>

	[System.NonSerialized] public GameSkill skill;

	/// <summary>
	/// Refresh the icon showing the specified skill (its name or picture changed).
	/// </summary>

	static public void RefreshIcon (GameSkill s)
	{
		for (int i = 0; i < mList.size; ++i) if (mList[i].skill == s) mList[i].Refresh();
	}

	/// <summary>
	/// Whether the key activates one of the skill bar's skills.
	/// </summary>

	static public bool HasKeyBinding (KeyCode key)
	{
		if (key == KeyCode.None) return false;
		for (int i = 0; i < mList.size; ++i)
		{
			UIGameKeyBinding b = mList[i].binding;
			if (b != null && b.keyCode == key) return true;
		}
		return false;
	}

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	/// <summary>
	/// Assign the skill this icon represents.
	/// </summary>

	public void Set (GameSkill s)
	{
		skill = s;
		if (binding != null) binding.Set(s.GetType().ToString());
		Refresh();
	}

	void Refresh ()
	{
		if (skill == null) return;
		icon.spriteName = skill.skillIcon;
		if (label != null) label.text = skill.skillName;
	}

	/// <summary>
	/// Wait for the next key press and make it this skill's key.
	/// </summary>

	public void Rebind () { if (binding != null) binding.StartRebind(); }

	void Update ()
	{
		if (skill == null) return;
		if (cooldown != null) cooldown.fillAmount = Mathf.Clamp01(skill.activeCooldown);
		icon.color = (skill.isUsable && !skill.isOnCooldown) ? Color.white : Color.gray;
		if (selection != null) selection.enabled = (GameSkill.activeSkill == skill) || (UISkillBar.isEditing && UISkillBar.selectedSkill == this);
	}

	void OnClick ()
	{
		if (skill == null) return;
		if (GameSkill.activeSkill == skill) skill.Deactivate();
		else skill.Activate();
	}

	void OnTooltip (bool show)
	{
		if (show && skill != null) UIGameTooltip.Show(skill.skillIcon, Color.white, skill.skillName, Localization.Get(skill.type.ToString()), skill.skillInfo);
		else UIGameTooltip.Hide();
	}
}
