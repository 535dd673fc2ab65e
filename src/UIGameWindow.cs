using UnityEngine;

/// <summary>
/// In-game window hub: the shared popup list, the inventory, menu, talent and map windows, the
/// town window, the town creation window and the list of players ("who").
/// </summary>

public class UIGameWindow : MonoBehaviour
{
	/// <summary>
	/// Instance of the hub in the current scene.
	/// </summary>

	static public UIGameWindow instance;

	public UIPopupList popup;
	public UIPanel menu;
	public UIPanel talentWindow;
	public UIPanel mapWindow;
	public GameObject inventory;
	public UITown town;

	public UIPanel createTown;
	public UIInput townName;
	public UIButton createButton;

	public UIPanel whoWindow;
	public UILabel whoList;

	ProceduralTowns.TownSpot mSpot;
	System.Action mOnCreate;

	/// <summary>
	/// Popup list shared by every context menu.
	/// </summary>

	static public UIPopupList popupList { get { return (instance != null) ? instance.popup : null; } }

	void Awake () { instance = this; }

	void Start () { if (createButton != null) EventDelegate.Set(createButton.onClick, CreateTown); }

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Show the town window for the specified town (null closes it).
	/// </summary>

	static public void ShowTownUI (GameTown t)
	{
		if (instance != null && instance.town != null) instance.town.Show(t);
	}

	/// <summary>
	/// Open the town creation window for the town spot at the specified position. Returns false
	/// if there is no free town spot there. 'onCreate' runs once the town is founded.
	/// </summary>

	static public bool ShowCreateTown (Vector3 pos, System.Action onCreate)
	{
		if (instance == null || instance.createTown == null || ProceduralTowns.instance == null) return false;

		ProceduralTowns.TownSpot spot = ProceduralTowns.instance.FindClosest(pos);
		if (spot == null || GameTools.GetFlatDistance(spot.pos, pos) > 1f || GameTown.IsCloseToTown(spot.pos)) return false;

		instance.mSpot = spot;
		instance.mOnCreate = onCreate;
		instance.townName.value = GameConfig.GenerateTownName(null);
		UIWindow.Show(instance.createTown);
		return true;
	}

	/// <summary>
	/// Found the town on the chosen spot, named after the input field (a random name if empty).
	/// </summary>

	void CreateTown ()
	{
		ProceduralTowns.TownSpot spot = mSpot;
		System.Action cb = mOnCreate;
		mSpot = null;
		mOnCreate = null;
		UIWindow.Close(createTown);

		// Another town may have been founded nearby while the window was open.
		if (spot == null || GameTown.IsCloseToTown(spot.pos) || ProceduralTowns.instance == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("Invalid location");
			return;
		}

		ProceduralTowns.instance.Create(spot, MyPlayer.activeFaction, townName.value);
		if (cb != null) cb();
	}

	/// <summary>
	/// List the players in the specified region (-1 means every region).
	/// </summary>

	static public void ShowWho (int channelID) { if (instance != null) instance.RequestWho(channelID, null); }

	/// <summary>
	/// List the players whose name contains the specified text.
	/// </summary>

	static public void ShowWho (string playerName) { if (instance != null) instance.RequestWho(-1, playerName); }

	void RequestWho (int channelID, string playerName)
	{
		whoList.text = string.Empty;
		GameChat.onWho -= OnWho;
		GameChat.onWho += OnWho;
		GameChat.SendWho(channelID, playerName);
		UIWindow.Show(whoWindow);
	}

	/// <summary>
	/// One line per player that answered.
	/// </summary>

	void OnWho (string name, int faction, int level, int spec, int region, int ping, int version,
		bool obs, bool afk, GameZone.RegionType type)
	{
		string line = NGUIText.EncodeColor(name, GameConfig.GetFactionColor(faction)) + " " + GameTools.FormatLevel(level) +
			" " + GameTools.GetSpecialization(spec) + ", " + Localization.Get(type.ToString()) + " " + region + ", " + ping + " ms";
		if (afk) line += " (AFK)";
		if (obs) line += " (" + Localization.Get("Observer") + ")";
		whoList.text = string.IsNullOrEmpty(whoList.text) ? line : whoList.text + "\n" + line;
	}
}
