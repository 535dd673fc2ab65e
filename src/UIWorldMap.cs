/*
 * Builds and maintains a clickable grid of zone widgets under this widget from GameWorld.worldMap,
 * tinting each zone by its faction presence and marking zones that hold players or war. Start
 * waits for the channel join, unlocks the seed and size controls for an editing host, then calls
 * Refresh, which calls UpdateMap; UpdateMap ends with UpdateWorldInfo and UpdatePlayerZone, which
 * lead to UpdateSelection. The chosen zone and faction live in static fields on UIZoneInfo and
 * MyPlayer, so these methods share that state with other scripts. SetSeedToInput regenerates the
 * world and destroys every zone object, so the next UpdateMap rebuilds the grid from scratch.
 */
using UnityEngine;
using TNet;
using TouchScript.Gestures;

/// <summary>
/// World map is divided into zones. Each zone can be visited and represents a scene.
/// </summary>

[RequireComponent(typeof(UIWidget))]
public class UIWorldMap : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy; the static UpdatePlayerZone reaches the live map
	/// through it and does nothing while it is null.
	/// </summary>
	public static UIWorldMap instance;
	public Material material;
	public UILabel worldInfo;
	public UILabel regionTitle;
	public UILabel regionInfo;
	public UILabel factionInfo;
	public UILabel factionTitle;
	public Gradient temperature;
	public Gradient challenge;
	public UIPopupList worldSize;
	public UIInput randomInput;
	public GameObject randomButton;
	public GameObject acceptButton;
	public GameObject selectionPrefab;
	public UIAtlas atlas;
	public AudioClip clickSound;
	public AudioClip errorSound;

	[System.NonSerialized] UIWidget mWidget;
	[System.NonSerialized] GameObject mSelection;
	/// <summary>
	/// Every UIZoneInfo that UpdateMap creates is added here; UpdateWorldInfo counts climates over
	/// this list, and SetSeedToInput destroys and clears it.
	/// </summary>
	[System.NonSerialized] List<UIZoneInfo> mZones = new List<UIZoneInfo>();
	/// <summary>
	/// Replaced in Awake by the widget's starting width, which UpdateMap divides among the map's
	/// cells.
	/// </summary>
	[System.NonSerialized] int mInitialSize = 512;
	/// <summary>
	/// Set while SetSeedToInput runs GameWorld.Generate so any UpdateMap called in the meantime
	/// returns at once.
	/// </summary>
	[System.NonSerialized] bool mIgnoreUpdate = false;

	/// <summary>
	/// Editing needs the join to be finished, this client to be hosting, and the world to be
	/// unlocked.
	/// </summary>
	bool canEdit { get { return !TNManager.isJoiningChannel && TNManager.isHosting && !GameWorld.isLocked; } }

	void Awake ()
	{
		instance = this;
		mWidget = GetComponent<UIWidget>();
		mInitialSize = mWidget.width;
		if (randomButton != null) EventDelegate.Add(randomButton.GetComponent<UIButton>().onClick, RandomizeSeed);
	}

	/// <summary>
	/// The seed field shows the current seed and the size list shows an "NxN" string, the format
	/// SetSeedToInput splits on 'x'.
	/// </summary>
	void OnEnable () { GameWorld.onMapChanged += Refresh; if (randomInput != null) { randomInput.value = GameWorld.seed.ToString(); } if (worldSize != null) { worldSize.value = GameWorld.mapSize + "x" + GameWorld.mapSize; } }
	void OnDisable () { GameWorld.onMapChanged -= Refresh; }
	void OnDestroy () { instance = null; }

	/// <summary>
	/// Refresh the world map.
	/// </summary>

	System.Collections.IEnumerator Start ()
	{
		// Wait until the connection to the lobby has been established
		while (TNManager.isJoiningChannel) yield return null;

		// The selection starts on the player's own region; UpdateSelection resets it to -1 if no
		// zone widget matches.
		UIZoneInfo.chosenZoneID = MyPlayer.regionID;

		if (canEdit)
		{
			if (randomInput != null) randomInput.collider.enabled = true;
			if (worldSize != null) worldSize.collider.enabled = true;

			if (randomButton != null)
			{
				randomButton.GetComponent<UIButton>().isEnabled = true;
				// With no generated zones yet, the simulated click runs RandomizeSeed so the seed
				// field holds a fresh random value.
				if (GameWorld.zones == null) randomButton.SendMessage("OnClick");
			}
		}

		Refresh();
		ResetRegionInfo();
	}

	/// <summary>
	/// Randomize the seed.
	/// </summary>

	void RandomizeSeed ()
	{
		if (canEdit)
		{
			RandomGenerator rdm = new RandomGenerator();
			// Seeds from real time in milliseconds, e.g. 12.3456 s becomes 12346.
			rdm.SetSeed((uint)Mathf.RoundToInt(RealTime.time * 1000f));
			randomInput.value = rdm.Range(0, int.MaxValue).ToString();
		}
	}

	/// <summary>
	/// Clear the region text.
	/// </summary>

	public void ResetRegionInfo ()
	{
		if (regionTitle != null) regionTitle.text = Localization.Get("Region");
		if (regionInfo != null) regionInfo.text = MyPlayer.myShip != null ? Localization.Get("Fast travel info") : Localization.Get("Hover over a region");
	}

	public void SetSeedToInput ()
	{
		if (canEdit)
		{
			int seed = 12345;
			int.TryParse(randomInput.value, out seed);

			string val = worldSize.value;
			// A value like "16x16" splits into "16" and "16"; only the first part is used as the
			// map size.
			string[] sizes = val.Split('x');

			int size = 9;
			int.TryParse(sizes[0], out size);

			mIgnoreUpdate = true;

			// Only when generation succeeds are the old zone objects destroyed and the player's
			// faction, region and chosen zone and faction reset to -1.
			if (GameWorld.Generate(seed, size))
			{
				for (int i = 0; i < mZones.size; ++i)
				{
					UIZoneInfo zone = mZones[i];
					NGUITools.Destroy(zone.button);
					NGUITools.Destroy(zone.gameObject);
				}
				mZones.Clear();
				MyPlayer.factionID = -1;
				MyPlayer.regionID = -1;
				UIZoneInfo.chosenFaction = -1;
				UIZoneInfo.chosenZoneID = -1;
				mIgnoreUpdate = false;
			}
			mIgnoreUpdate = false;
		}
	}

	/// <summary>
	/// Update the map.
	/// </summary>

	public void UpdateMap ()
	{
		if (mIgnoreUpdate) return;

		if (GameConfig.data == null)
		{
			Debug.LogError("No config data");
			return;
		}

		// Get the world map
		WorldData map = GameWorld.worldMap;

		if (map != null && map.size != 0)
		{
			// Resize the grid area to fit the map
			int zsize = Mathf.RoundToInt((float)mInitialSize / GameWorld.mapSize);
			mWidget.width = zsize * GameWorld.mapSize;
			mWidget.height = mWidget.width;

			Vector3[] corners = mWidget.localCorners;
			// Base tint for zones with no faction presence, and the colour that faction tints
			// blend away from.
			Color flat = new Color(159f / 255f, 126f / 255f, 76f / 255f, 200f / 255f);
			// Half a cell of offset so each zone sits at its cell's centre, not its corner.
			Vector3 start = new Vector3(zsize * 0.5f, zsize * 0.5f, 0f);

			// Get the list of factions for later use
			DataNode factions = GameConfig.factions;
			// Icon scale is 1 on a 9-wide map and 0.5 on an 18-wide one.
			float iconScale = 9f / map.size;
			Vector3 scale = new Vector3(iconScale, iconScale, iconScale);

			for (int y = 0; y < map.size; ++y)
			{
				for (int x = 0; x < map.size; ++x)
				{
					// Determine the zone index
					ZoneData zone = map.GetZone(x, y);
					if (zone == null) continue;

					// In stage 0, a blocked zone with no towns and no players, other than the
					// player's own region, gets no widget at all.
					if (UIEditWorldMap.stage == 0 && zone.isBlocked && zone.townCount == 0
						&& zone.playerCount == 0 && zone.id != MyPlayer.regionID) continue;

					// The "x y" name is the key FindChild uses here and in UpdateSelection to find
					// an existing zone object.
					string zoneName = x + " " + y;
					UIWidget widget = null;
					UITexture icon = null;
					GameObject go = null;

					// Create a new zone if one doesn't exist
					Transform child = transform.FindChild(zoneName);

					if (child != null)
					{
						go = child.gameObject;
						widget = go.GetComponent<UIWidget>();
						icon = go.GetComponentInChildren<UITexture>();
					}
					else
					{
						widget = NGUITools.AddWidget<UIWidget>(gameObject, mWidget.depth);
						widget.width = zsize;
						widget.height = zsize;

						go = widget.gameObject;
						go.name = zoneName;

						Vector3 pos = start;
						// Interpolates from corners[0] to corners[2] by x / size, so on a 9-wide
						// map x = 3 lands one third of the way across before the half-cell offset.
						pos.x += Mathf.Lerp(corners[0].x, corners[2].x, (float)x / map.size);
						pos.y += Mathf.Lerp(corners[0].y, corners[2].y, (float)y / map.size);
						go.transform.localPosition = pos;

						icon = NGUITools.AddWidget<UITexture>(go, mWidget.depth);
						icon.width = zsize;
						icon.height = zsize;
						icon.uvRect = new Rect(0.15625f, 0.15625f, 0.6875f, 0.6875f);
						icon.material = material;
						icon.flip = UITexture.Flip.Vertically;

						NGUITools.AddWidgetCollider(go);

						var keyNav = go.AddComponent<UIKeyNavigation>();
						// Keyboard focus starts on the player's own region.
						keyNav.startsSelected = MyPlayer.regionID == zone.id;

						// Edge cells route key navigation out of the grid: left, right and down go
						// to the accept button, and up from the top row goes to the random button.
						if (x == 0) keyNav.onLeft = acceptButton;
						else if (x + 1 == map.size) keyNav.onRight = acceptButton;

						if (y == 0) keyNav.onDown = acceptButton;
						else if (y + 1 == map.size) keyNav.onUp = randomButton;

						UIZoneInfo info = go.AddComponent<UIZoneInfo>();
						mZones.Add(info);
					}

					if (widget != null && widget.enabled)
					{
						UIZoneInfo info = widget.GetComponent<UIZoneInfo>();
						info.zone = zone;
						info.map = this;

						// Use a virtually empty texture for unexplored regions
						int rotation = 0;
						// Only zones that are open, hold towns or players, or are the player's
						// region get a terrain texture; the rest get null. GetTexture reports
						// quarter turns through rotation, applied as -90 degrees each.
						icon.mainTexture = (!zone.isBlocked || zone.townCount != 0 || zone.playerCount != 0
							|| zone.id == MyPlayer.regionID) ?
							ZoneCreator.GetTexture(x, y, ref rotation) : null;
						icon.transform.localRotation = Quaternion.Euler(0f, 0f, -90f * rotation);

						// Calculate the color of this zone
						Color zc = Color.black;
						int count = 0;

						// The zone colour is the average of faction colours weighted by each
						// faction's count. For example, counts of 2 and 2 give an even mix with
						// count 4, which Color.Lerp places halfway from the flat tint; a count of
						// 8 or more gives the full mix.
						for (int b = 0, bend = factions.children.size; b < bend; ++b)
						{
							int fc = zone.factions[b];
							if (fc == 0) continue;

							DataNode node = factions.children[b];
							Color col = node.GetChild<Color>("color");

							zc.r += col.r * fc;
							zc.g += col.g * fc;
							zc.b += col.b * fc;
							count += fc;
						}

						if (count > 0)
						{
							float mult = 1f / count;
							zc.r *= mult;
							zc.g *= mult;
							zc.b *= mult;
							icon.color = Color.Lerp(flat, zc, count / 8f);
						}
						else
						{
							icon.color = flat;
						}

						// The highlight sprite and the UIButton are created once per zone object.
						// The sprite starts fully transparent, and the button tweens its colour to
						// the hover and pressed shades.
						if (info.highlight == null)
						{
							info.highlight = NGUITools.AddWidget<UISprite>(go, 9);
							info.highlight.atlas = atlas;
							info.highlight.spriteName = "ButtonX";
							info.highlight.MakePixelPerfect();
							info.highlight.color = new Color(0f, 0f, 0f, 0f);

							UIButton btn = go.AddComponent<UIButton>();
							btn.tweenTarget = info.highlight.gameObject;
							btn.hover = new Color(0f, 0f, 0f, 0.25f);
							btn.pressed = new Color(0f, 0f, 0f, 0.35f);
							btn.dragHighlight = true;
						}

						Transform tr = info.highlight.transform;
						// The highlight's rotation and scale are reset on every pass, not only
						// when it is created.
						tr.rotation = Quaternion.identity;
						tr.localScale = scale;

						// At war, the swords sprite is set, and continue skips the SmallX and
						// removal step below, so the swords stay.
						if (zone.playerCount > 0 || GameConfig.alwaysAtWar)
						{
							// If the player is at war with players present in the region, show crossed swords
							if (zone.isAtWar)
							{
								if (info.player == null)
								{
									info.player = NGUITools.AddWidget<UISprite>(go, 10);
									info.player.atlas = atlas;
								}

								info.player.color = new Color(0f, 0f, 0f, 0.5f);
								info.player.spriteName = "Swords";
								info.player.MakePixelPerfect();
								info.player.transform.localScale = scale;
								continue;
							}
						}

						// A SmallX marks players present when this is the current channel or war
						// is not forced; otherwise any earlier player sprite is destroyed.
						if (zone.playerCount > 0 && (TNManager.channelID == zone.id || !GameConfig.alwaysAtWar))
						{
							if (info.player == null)
							{
								info.player = NGUITools.AddWidget<UISprite>(go, 10);
								info.player.atlas = atlas;
							}

							info.player.color = new Color(0f, 0f, 0f, 0.5f);
							info.player.spriteName = "SmallX";
							info.player.MakePixelPerfect();
							info.player.transform.localScale = scale;
						}
						else if (info.player != null)
						{
							NGUITools.Destroy(info.player.gameObject);
						}
					}
				}
			}
		}

		// Runs even when the map is missing or empty, so the labels and selection still update.
		UpdateWorldInfo();
		UpdatePlayerZone();
	}

	/// <summary>
	/// Update the faction list in the middle window if the player hasn't chosen some other faction yet.
	/// </summary>

	void UpdateWorldInfo ()
	{
		// Labels follow the edit stage; stage 0 hands the faction labels to OnUpdatePlayerZone.
		if (GameWorld.zones == null)
		{
			if (factionTitle != null) factionTitle.text = Localization.Get("WorldGen title");
			if (factionInfo != null) factionInfo.text = Localization.Get("WorldGen info");
		}
		else if (UIEditWorldMap.stage == 1)
		{
			if (factionTitle != null) factionTitle.text = Localization.Get("Draw map title");
			if (factionInfo != null) factionInfo.text = Localization.Get("Draw map info");
		}
		else if (UIEditWorldMap.stage == 2)
		{
			if (factionTitle != null) factionTitle.text = Localization.Get("Place faction title");
			if (factionInfo != null) factionInfo.text = Localization.Get("Place faction info");
		}
		else if (UIEditWorldMap.stage == 0)
		{
			OnUpdatePlayerZone();
		}
		if (GameWorld.zones != null)
		{
			// Climate is cast to int: values below -1 count as northern, above 1 as tropical, and
			// -1 through 1 as temperate. Zones that are blocked and have no towns are skipped.
			// Each share is rounded on its own, so three equal thirds show 33% each.
			int north = 0, middle = 0, south = 0;

			for (int i = 0; i < mZones.size; ++i)
			{
				ZoneData zone = mZones[i].zone;
				if (zone.isBlocked && zone.townCount == 0) continue;

				int climate = (int)zone.climate;

				if (climate < -1) ++north;
				else if (climate > 1) ++south;
				else ++middle;
			}

			int total = north + middle + south;
			north = Mathf.RoundToInt(north * 100f / total);
			middle = Mathf.RoundToInt(middle * 100f / total);
			south = Mathf.RoundToInt(south * 100f / total);

			if (worldInfo != null) worldInfo.text = "* " + total + " " + Localization.Get("regions") +
				"\n* " + north + "% " + Localization.Get("Northern") +
				"\n* " + middle + "% " + Localization.Get("Temperate") +
				"\n* " + south + "% " + Localization.Get("Tropical");
		}
		else if (worldInfo != null) worldInfo.text = string.Empty;
	}

	/// <summary>
	/// Refresh the UI.
	/// </summary>

	public void Refresh ()
	{
		// Unless the world is locked with a faction already chosen, the chosen faction and zone
		// are reloaded from the player's saved values before the map is redrawn.
		if (!GameWorld.isLocked || UIZoneInfo.chosenFaction == -1)
		{
			UIZoneInfo.chosenFaction = MyPlayer.savedFaction;
			UIZoneInfo.chosenZoneID = MyPlayer.regionID;
			UIPlayButton.Refresh();
		}
		UpdateMap();
	}

	/// <summary>
	/// Locking things down.
	/// </summary>

	void OnLockWorld ()
	{
		// Re-applies canEdit to the seed controls, which Start enabled only for an editing host.
		bool show = canEdit;

		if (randomButton != null) randomButton.GetComponent<UIButton>().isEnabled = show;
		if (randomInput != null) randomInput.collider.enabled = show;
		if (worldSize != null) worldSize.collider.enabled = show;
	}

	/// <summary>
	/// Update the selection.
	/// </summary>

	void UpdateSelection ()
	{
		// Places a marker on the chosen zone's widget, colours it by the saved faction or else the
		// zone's dominant player faction, and sets chosenFaction the same way. If the zone or its
		// widget is not found, the chosen zone becomes -1 and the marker is destroyed.
		int id = UIZoneInfo.chosenZoneID;

		if (id != -1)
		{
			ZoneData zd = GameWorld.GetZone(id, false);

			if (zd != null)
			{
				Transform tr = transform.FindChild(zd.x + " " + zd.y);

				if (tr != null)
				{
					if (mSelection == null)
						mSelection = NGUITools.AddChild(gameObject, selectionPrefab);

					UIWidget w = mSelection.GetComponent<UIWidget>();

					if (w != null)
					{
						int choice = MyPlayer.savedFaction;
						if (choice == -1)
							 w.color = GameConfig.GetFactionColor(zd.dominantPlayerFaction);
						else w.color = GameConfig.GetFactionColor(choice);
					}

					if (MyPlayer.savedFaction != -1)
						 UIZoneInfo.chosenFaction = MyPlayer.savedFaction;
					else UIZoneInfo.chosenFaction = zd.dominantPlayerFaction;

					WorldData world = GameWorld.worldMap;
					float scale = 9f / world.size;

					mSelection.transform.localPosition = tr.localPosition;
					mSelection.transform.localScale = new Vector3(scale, scale, scale);

					UIWidget img = mSelection.GetComponentInChildren<UIWidget>();
					// Forces the marker's widget to redraw after it moves.
					if (img != null) img.MarkAsChanged();
					return;
				}
			}
		}

		UIZoneInfo.chosenZoneID = -1;

		if (mSelection != null)
		{
			Destroy(mSelection);
			mSelection = null;
		}
	}

	/// <summary>
	/// Update text labels.
	/// </summary>

	void OnUpdatePlayerZone ()
	{
		UpdateSelection();

		// Only a faction id above 0 shows faction text, using the faction node's name as the
		// localization key and that name plus " Info" for the description.
		if (UIZoneInfo.chosenFaction > 0)
		{
			DataNode node = GameConfig.GetFaction(UIZoneInfo.chosenFaction);

			if (node != null)
			{
				if (factionTitle != null) factionTitle.text = Localization.Get(node.name);
				if (factionInfo != null) factionInfo.text = Localization.Get(node.name + " Info");
			}
		}
		else if (UIEditWorldMap.stage == 0)
		{
			if (factionTitle != null) factionTitle.text = Localization.Get("Choose a Faction");
			if (factionInfo != null) factionInfo.text = Localization.Get("Choose a Faction Info");
		}
		else if (UIEditWorldMap.stage == 1)
		{
			if (factionTitle != null) factionTitle.text = Localization.Get("Draw Title");
			if (factionInfo != null) factionInfo.text = Localization.Get("Draw Info");
		}
		else if (UIEditWorldMap.stage == 2)
		{
			if (factionTitle != null) factionTitle.text = Localization.Get("Place Title");
			if (factionInfo != null) factionInfo.text = Localization.Get("Place Info");
		}
	}

	/// <summary>
	/// A convenient way to trigger the OnUpdatePlayerZone call without the need for any kind of notifications.
	/// </summary>

	static public void UpdatePlayerZone () { if (instance != null) instance.OnUpdatePlayerZone(); }
}
