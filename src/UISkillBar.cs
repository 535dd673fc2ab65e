using UnityEngine;
using TNet;

/// <summary>
/// Skill bar: one icon per skill of the player's ship. A controller edits it by moving a
/// selection left and right.
/// </summary>

public class UISkillBar : MonoBehaviour
{
	static UISkillBar mInst;
	static int mSelected = 0;

	/// <summary>
	/// Whether the skill bar is being navigated with the controller.
	/// </summary>

	static public bool isEditing = false;

	public UIGrid grid;
	public GameObject iconPrefab;

	List<UISkillIcon> mIcons = new List<UISkillIcon>();
	bool mStarted = false;
	int mRebuildFrame = -1;

	/// <summary>
	/// Icon selected while editing, if any.
	/// </summary>

	static public UISkillIcon selectedSkill
	{
		get
		{
			if (mInst == null || mSelected < 0 || mSelected >= mInst.mIcons.size) return null;
			return mInst.mIcons[mSelected];
		}
	}

	/// <summary>
	/// Move the selection one icon to the left (wrapping around).
	/// </summary>

	static public void SelectLeft () { if (mInst != null && mInst.mIcons.size > 0) mSelected = NGUIMath.RepeatIndex(mSelected - 1, mInst.mIcons.size); }

	/// <summary>
	/// Move the selection one icon to the right (wrapping around).
	/// </summary>

	static public void SelectRight () { if (mInst != null && mInst.mIcons.size > 0) mSelected = NGUIMath.RepeatIndex(mSelected + 1, mInst.mIcons.size); }

	void Awake () { mInst = this; }

	void OnDestroy () { if (mInst == this) { mInst = null; isEditing = false; } }

	/// <summary>
	/// The skills may have changed while the bar was hidden.
	/// </summary>

	void OnEnable ()
	{
		MyPlayer.onSkillsChanged += Rebuild;
		if (mStarted) Rebuild();
	}

	void Start ()
	{
		mStarted = true;
		Refresh();
	}

	void OnDisable () { MyPlayer.onSkillsChanged -= Rebuild; }

	/// <summary>
	/// The skills changed: the icons are made again in the next frame, once the skills removed in
	/// this one (an item's, as it is used up or taken off) are gone from the ship.
	/// </summary>

	void Rebuild () { mRebuildFrame = Time.frameCount; }

	void Update ()
	{
		if (mRebuildFrame != -1 && Time.frameCount > mRebuildFrame)
		{
			mRebuildFrame = -1;
			Refresh();
		}
	}

	/// <summary>
	/// Recreate the icons from the skills the player's ship has now.
	/// </summary>

	void Refresh ()
	{
		NGUITools.DestroyChildren(grid.transform);
		mIcons.Clear();

		if (MyPlayer.myShip != null)
		{
			GameSkill[] skills = MyPlayer.myShip.GetComponents<GameSkill>();

			for (int i = 0; i < skills.Length; ++i)
			{
				GameObject go = NGUITools.AddChild(grid.gameObject, iconPrefab);
				go.name = skills[i].GetType().ToString();
				UISkillIcon icon = go.GetComponent<UISkillIcon>();
				icon.Set(skills[i]);
				mIcons.Add(icon);
			}
		}

		if (mSelected >= mIcons.size) mSelected = 0;
		grid.Reposition();
	}
}
