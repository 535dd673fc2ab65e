/*
 * Fills one summary row from its assigned player. sum, used by UISummaryScreen for sorting, is
 * damage plus repair. The name is tinted 65% of the way from black toward the faction colour of
 * the player's ship, or of the player when there is no ship. Negative counters display as 0,
 * except reputation, which is shown as is.
 */
using UnityEngine;

public class UISummaryRow : MonoBehaviour
{
	[System.NonSerialized] public GamePlayer player;
	[System.NonSerialized] public int sum;

	public UILabel lblName;
	public UILabel lblDamage;
	public UILabel lblRepair;
	public UILabel lblCapture;
	public UILabel lblDefend;
	public UILabel lblKills;
	public UILabel lblDeaths;
	public UILabel lblRep;

	public void UpdateStats ()
	{
		sum = player.summaryDamage + player.summaryRepair;
		lblName.text = player.name;
		lblName.color = Color.Lerp(Color.black, GameConfig.GetFactionColor(player.ship != null ? player.ship.factionID : player.factionID), 0.65f);
		lblDamage.text = Mathf.Max(0, player.summaryDamage).ToString("N0");
		lblRepair.text = Mathf.Max(0, player.summaryRepair).ToString("N0");
		lblCapture.text = Mathf.Max(0, player.summaryCapture).ToString();
		lblDefend.text = Mathf.Max(0, player.summaryDefend).ToString();
		lblKills.text = Mathf.Max(0, player.summaryKills).ToString();
		lblDeaths.text = Mathf.Max(0, player.summaryDeaths).ToString();
		lblRep.text = player.summaryRep.ToString();
	}
}
