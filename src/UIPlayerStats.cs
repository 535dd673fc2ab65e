/*
 * Builds the ship stats panel. Refresh writes four parallel newline-separated columns (name, full
 * value, base value, bonus), one row for each non-zero stat in a fixed order. It also records the
 * row keys in mStats and keeps one divider between rows. Hovering the names label starts
 * WatchMovement, which maps the cursor height to a row in mStats and shows that stat's tooltip
 * with ship-based details. Refresh runs on enable, on MyPlayer.onStatsChanged and when the percent
 * toggle changes.
 */
using UnityEngine;
using TNet;
using System.Collections;
using System.Text;

public class UIPlayerStats : MonoBehaviour
{
	static public UIPlayerStats instance;

	public UILabel statName;
	public UILabel fullStat;
	public UILabel baseStat;
	public UILabel bonusStat;
	public GameObject lineBreak;
	public UIToggle percentToggle;

	List<GameObject> mLines = new List<GameObject>();
	/// <summary>
	/// Keys of the rows now shown, in row order; WatchMovement indexes it by hovered row.
	/// </summary>
	List<string> mStats = new List<string>();
	/// <summary>
	/// Row the tooltip was last built for; -1 forces a rebuild on the next hover.
	/// </summary>
	int mLastIndex = -1;

	void Awake ()
	{
		// Subscribed in Awake and removed in OnDestroy, so Refresh still fires while the panel is
		// disabled.
		MyPlayer.onStatsChanged += Refresh;
	}

	void Start ()
	{
		UIEventListener.Get(statName.gameObject).onTooltip = OnStatTooltip;
		if (percentToggle != null) EventDelegate.Add(percentToggle.onChange, Refresh);
	}

	void OnDestroy () { MyPlayer.onStatsChanged -= Refresh; }

	void OnEnable ()
	{
		instance = this;
		Refresh();
	}

	void OnDisable () { instance = null; }

	/// <summary>
	/// Show the stat's tooltip when the player hovers a line.
	/// </summary>

	void OnStatTooltip (GameObject go, bool show)
	{
		if (show)
		{
			// Started by name so the matching StopCoroutine call can stop it.
			StartCoroutine("WatchMovement");
		}
		else
		{
			StopCoroutine("WatchMovement");
			UIGameTooltip.Hide();
			mLastIndex = -1;
		}
	}

	/// <summary>
	/// Format a stat value depending on how far it is from base stats.
	/// </summary>
		
	static string FormatStat (int current, bool detailed = true)
	{
		// Example: base 50, current 40 gives "40 / 50 (" then 80 in the below-base colour, then
		// "%)".
		int baseStat = Mathf.RoundToInt(GameTools.baseStatValue);
		StringBuilder sb = new StringBuilder();

		if (detailed)
		{
			sb.Append(current);
			sb.Append(" / ");
			sb.Append(baseStat);
			sb.Append(" (");
		}
		
		// Below-base values get one colour tag; values at or above base get the other.
		sb.Append(current < baseStat ? "[c][552200]" : "[c][225500]");
		sb.Append(Mathf.RoundToInt(((float)current / baseStat) * 100f));

		if (detailed)
		{
			sb.Append("%[/c][-])");
		}
		else
		{
			// The short form, used in the value column, ends with a separately tagged percent
			// sign.
			sb.Append(" [/c][-][88]%[ff]");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Watch for the mouse moving around.
	/// </summary>

	IEnumerator WatchMovement()
	{
		while (UICamera.hoveredObject == statName.gameObject)
		{
			// Rows run downward from the label's origin, so -y over the row height gives the row.
			// Example: font 20, spacing 4, y -50 gives 50/24, floored to row 2.
			Vector3 lp = statName.cachedTransform.InverseTransformPoint(UICamera.lastWorldPosition);
			int index = Mathf.FloorToInt(-lp.y / (statName.fontSize + statName.spacingY));

			// The tooltip is rebuilt only when the hovered row changes.
			if (mLastIndex != index)
			{
				mLastIndex = index;

				// Rows outside the list, above the label or past the last line, hide the tooltip.
				if (index > -1 && index < mStats.size)
				{
					string key = mStats[index];
					string stat = Localization.Get(key);
					string statInfo = Localization.Get(key + " Info");
					// Without a ship, the tooltip gets a null cap and only the localized texts.
					string cap = null;

					GameShip ship = MyPlayer.ship;

					if (ship != null)
					{
						int current = ship.GetStat(key);
						cap = FormatStat(current);

						// Some stats append a localized detail line whose values are scaled to
						// percentages.
						if (key == GameTools.statArmor)
						{
							statInfo += "\n\n" + Localization.Format("Defense detail", 100.0f * GameTools.GetDamageReduction(current));
						}
						else if (key == GameTools.statCrit)
						{
							statInfo += "\n\n" + Localization.Format("Crit detail", 100.0f * ship.critChance);
						}
						else if (key == GameTools.statRange)
						{
							statInfo += "\n\n" + Localization.Format("Range detail", 100.0f * GameTools.GetRangeMultiplier(current));
						}
						else if (key == GameTools.statDiplomacy)
						{
							// Diplomacy also shows the healing from max support and the support
							// scale.
							statInfo += "\n\n" + Localization.Format("Diplomacy detail", 100.0f * (1.0f - GameTools.GetPriceReduction(current)))
								+ "\n(+) " + Mathf.RoundToInt(SkillWater.GetHealing(ship.maxSupport)) + " (" + Mathf.RoundToInt(ship.scaleSupport * 100f) + "%)";
						}
						else if (key == GameTools.statMobility)
						{
							statInfo += "\n\n" + Localization.Format("Mobility detail", ship.mobility * 180.0f, ship.acceleration * 100f) +
								" (" + Mathf.RoundToInt(ship.scaleMobility * 100f) + "%)";
						}
						else if (key == GameTools.statSpeed)
						{
							statInfo += "\n\n" + Localization.Format("Speed detail", ship.maximumSpeed) + " (" + Mathf.RoundToInt(ship.scaleSpeed * 100f) + "%)";
						}
						else if (key == GameTools.statAccuracy)
						{
							statInfo += "\n\n" + Localization.Format("Accuracy detail", GameTools.GetDeviationAngle(current));
						}
						else if (key == GameTools.statHull)
						{
							statInfo += "\n\n(H) " + Mathf.RoundToInt(ship.maxHealth) + " (" + Mathf.RoundToInt(ship.scaleDefense * 100f) + "%)";
						}
						else if (key == GameTools.statSails)
						{
							statInfo += "\n\n(H) " + Mathf.RoundToInt(ship.maxSailHealth) + " (" + Mathf.RoundToInt(ship.scaleDefense * 100f) + "%)";
						}
						else if (key == GameTools.statDamage)
						{
							statInfo += "\n\n(D) " + Mathf.RoundToInt(SkillMortar.GetDamage(ship.maxDamage)) + " (" + Mathf.RoundToInt(ship.scaleOffense * 100f) + "%)";
						}
					}

					UIGameTooltip.Show("Item - Scroll", Color.white, stat, cap, statInfo, null);
				}
				else UIGameTooltip.Hide();
			}
			// Waits one frame per pass; the loop ends once the names label is no longer hovered.
			yield return null;
		}
	}

	/// <summary>
	/// Refresh the list of stats.
	/// </summary>

	public void Refresh ()
	{
		GameShip ship = MyPlayer.ship;
		// Without a ship, nothing is rebuilt and the previous text stays.
		if (ship == null) return;

		StringBuilder statNames = new StringBuilder();
		StringBuilder statValues = new StringBuilder();
		StringBuilder statBase = new StringBuilder();
		StringBuilder statBonus = new StringBuilder();

		// Fixed display order; each entry's number is added to the ship's stat for that row.
		List<NamedInt> orderedStats = new List<NamedInt>();
		orderedStats.Add(new NamedInt(GameTools.statHull, 0));
		orderedStats.Add(new NamedInt(GameTools.statSails, 0));
		orderedStats.Add(new NamedInt(GameTools.statDamage, 0));
		orderedStats.Add(new NamedInt(GameTools.statDiplomacy, 0));
		orderedStats.Add(new NamedInt(GameTools.statSpeed, 0));
		orderedStats.Add(new NamedInt(GameTools.statMobility, 0));
		orderedStats.Add(new NamedInt(GameTools.statAccuracy, 0));

		// Crit gains one per kill, capped at 10: 3 kills add 3, 25 kills add 10.
		orderedStats.Add(new NamedInt(GameTools.statCrit, Mathf.Min(10, ship.killCount)));
		orderedStats.Add(new NamedInt(GameTools.statPiercing, 0));
		orderedStats.Add(new NamedInt(GameTools.statArmor, 0));
		orderedStats.Add(new NamedInt(GameTools.statRange, 0));

		int lines = 0;
		mStats.Clear();

		for (int i = 0, imax = orderedStats.size; i < imax; ++i)
		{
			NamedInt pair = orderedStats[i];
			int current = ship.GetStat(pair.name) + pair.value;
			// Zero stats are skipped, so mStats and all four columns list the same rows.
			if (current == 0) continue;

			int b = GameTools.GetStat(ship.baseStats, pair.name);
			mStats.Add(pair.name);

			// Newlines precede every row but the first, keeping the four columns aligned line by
			// line.
			if (statNames.Length > 0)
			{
				statNames.Append('\n');
				statValues.Append('\n');
				statBase.Append('\n');
				statBonus.Append('\n');
			}

			++lines;
			statNames.Append(Localization.Get(pair.name));

			// Show the base stat
			statBase.Append(b);

			// With the toggle on, the value column shows the short percent of base instead of the
			// raw number.
			if (percentToggle != null && percentToggle.value)
			{
				// Show the full stat in percent
				statValues.Append(FormatStat(current, false));
			}
			else statValues.Append(current);

			// Example: current 60 on base 50 shows +10 in one colour, 45 shows -5 in another, and
			// equal values show 0.
			int delta = (current - b);

			if (delta > 0)
			{
				statBonus.Append("[c][237420]+");
				statBonus.Append(delta);
				statBonus.Append("[-][/c]");
			}
			else if (delta < 0)
			{
				statBonus.Append("[c][990000]");
				statBonus.Append(delta);
				statBonus.Append("[-][/c]");
			}
			else statBonus.Append("0");
		}

		statName.text = statNames.ToString();
		fullStat.text = statValues.ToString();
		baseStat.text = statBase.ToString();
		bonusStat.text = statBonus.ToString();

		if (lineBreak != null)
		{
			// n rows need n-1 dividers between them.
			int linesNeeded = lines - 1;

			if (mLines.size != linesNeeded)
			{
				// Only the missing dividers are created, each at row i's offset below the names
				// label's origin.
				for (int i = mLines.size; i < linesNeeded; ++i)
				{
					GameObject go = NGUITools.AddChild(statName.gameObject, lineBreak);
					mLines.Add(go);
					go.SetActive(true);
					go.transform.localPosition = new Vector3(-2f, -i * (statName.fontSize + statName.spacingY), 0f);
				}

				// Surplus dividers are destroyed from index linesNeeded onward.
				while (mLines.size > linesNeeded)
				{
					NGUITools.Destroy(mLines[linesNeeded]);
					mLines.RemoveAt(linesNeeded);
				}
			}
		}
	}
}
