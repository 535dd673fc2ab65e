using UnityEngine;
using TNet;

/// <summary>
/// One quest offered on a town's board: what it asks, what it pays, and a button taking it as a
/// quest scroll in an empty cargo slot.
/// </summary>

public class UIQuestListing : MonoBehaviour
{
	public UILabel title;
	public UILabel info;
	public UILabel rewards;
	public UIButton acceptButton;

	GameTown mTown;
	GameTown.QuestEntry mEntry;

	/// <summary>
	/// Show the specified quest of the specified town.
	/// </summary>

	public void Set (GameTown town, GameTown.QuestEntry entry)
	{
		mTown = town;
		mEntry = entry;
		string type = entry.data.name;

		title.text = Quest.FormatObjective(type, town.name, entry.target);
		info.text = Quest.FormatDescription(type, town.name, entry.target);

		string res = entry.hasResourceRewards ? GameTools.FormatResources(entry.rewards) : string.Empty;
		PlayerItem item = entry.rewardItem;
		if (item != null) res = (res.Length != 0 ? res + "  " : res) + NGUIText.EncodeColor(item.name, item.color);
		rewards.text = res;

		EventDelegate.Set(acceptButton.onClick, Accept);
	}

	/// <summary>
	/// Take the quest: its data goes with a scroll into the cargo hold, and the town offers it no
	/// more.
	/// </summary>

	void Accept ()
	{
		if (mTown == null || mEntry == null || !mEntry.isValid) return;

		DataNode slot = MyPlayer.FindEmptyCargoSlot();

		if (slot == null)
		{
			UIStatusBar.ShowLocalized("No cargo space", 3f);
			NGUITools.PlaySound(GameAudio.instance.error);
			return;
		}

		string type = mEntry.data.name;

		PlayerItem item = new PlayerItem();
		item.name = title.text;
		item.info = info.text;
		item.icon = "Item - Scroll";
		item.type = "Cargo";
		item.gold = 0;

		// The quest's script name is the node's value; the offer's data goes along
		item.quest = mEntry.data.Clone();
		item.quest.name = "Quest";
		item.quest.value = type;
		item.quest.SetChild("source", mTown.name);
		item.quest.SetChild("target", mEntry.target);
		item.quest.SetChild("region", TNManager.channelID);
		item.quest.SetChild("time", TNManager.serverTime);
		item.quest.SetChild("step", 0);

		slot.value = item;
		mTown.CooldownQuest(mEntry);
		mEntry = null;

		NGUITools.PlaySound(GameAudio.instance.acceptQuest);
		UIStatusBar.Show(Localization.Format("Objective updated", "[c][ffcc00]" + item.name + "[-][/c]"));
		UIItemSlot.UpdateSlot(slot.name);
		MyPlayer.syncNeeded = true;
		MyPlayer.Sync();
		NGUITools.Destroy(gameObject);
	}
}
