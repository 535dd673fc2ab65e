using UnityEngine;

/// <summary>
/// One region on the world map: hovering describes it, clicking chooses it as the destination
/// (or, while the host edits the map, blocks it or places a faction's home in it).
/// </summary>

public class UIZoneInfo : MonoBehaviour
{
	/// <summary>
	/// Region chosen on the map (-1 for none).
	/// </summary>

	static public int chosenZoneID = -1;

	/// <summary>
	/// Faction the player would play with in the chosen region (-1 for none).
	/// </summary>

	static public int chosenFaction = -1;

	[System.NonSerialized] public ZoneData zone;
	[System.NonSerialized] public UIWorldMap map;
	[System.NonSerialized] public UISprite highlight;
	[System.NonSerialized] public UISprite player;

	/// <summary>
	/// The zone's button.
	/// </summary>

	public UIButton button { get { return GetComponent<UIButton>(); } }

	void OnHover (bool isOver)
	{
		if (zone == null || map == null) return;

		if (!isOver)
		{
			map.ResetRegionInfo();
			return;
		}

		if (map.regionTitle != null) map.regionTitle.text = Localization.Get("Region") + " " + zone.id;

		if (map.regionInfo != null)
		{
			string info = Localization.Get(zone.climate.ToString()) +
				"\n" + Localization.Get("Challenge") + ": " + zone.challengeLevel +
				"\n" + Localization.Get("Towns") + ": " + zone.townCount +
				"\n" + Localization.Get("Players") + ": " + zone.playerCount;
			if (zone.isAtWar) info += "\n" + Localization.Get("At war");
			map.regionInfo.text = info;
		}
	}

	void OnClick ()
	{
		if (zone == null || map == null) return;
		int stage = UIEditWorldMap.stage;

		if (stage == 0)
		{
			// The selection itself and its faction are resolved by the map
			chosenZoneID = zone.id;
			UIWorldMap.UpdatePlayerZone();
			UIPlayButton.Refresh();
			NGUITools.PlaySound(map.clickSound);
		}
		else if (!TNManager.isHosting || GameWorld.isLocked)
		{
			NGUITools.PlaySound(map.errorSound);
		}
		else if (stage == 1)
		{
			// Drawing the map: regions are blocked or opened one click at a time
			zone.isBlocked = !zone.isBlocked;
			NGUITools.PlaySound(map.clickSound);
			GameWorld.Sync();
		}
		else if (zone.isBlocked)
		{
			NGUITools.PlaySound(map.errorSound);
		}
		else
		{
			// Placing factions: each click moves the home to the next faction, then to none
			int next = zone.dominantPlayerFaction + 1;
			for (int i = 0; i < zone.factions.Length; ++i) zone.factions[i] = 0;
			if (next < GameConfig.factions.children.size && next < zone.factions.Length) zone.factions[next] = 1;
			NGUITools.PlaySound(map.clickSound);
			GameWorld.Sync();
		}
	}
}
