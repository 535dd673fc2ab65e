/*
 * Shows total XP against the next threshold and sets the slider to the fraction of the current
 * level completed.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIPlayerXP : MonoBehaviour
{
	public UISlider slider;

	void Awake () { MyPlayer.onStatsChanged += Refresh; }
	void OnDestroy () { MyPlayer.onStatsChanged -= Refresh; }
	void OnEnable () { Refresh(); }

	public void Refresh ()
	{
		int xp = MyPlayer.xp;
		int level, currentXp, nextXp;
		GameConfig.GetPointsFromXP(xp, out level, out currentXp, out nextXp);
		// Example: currentXp 100, nextXp 300 and xp 250 give (250-100)/200 = 0.75.
		slider.value = (xp - currentXp) / (float)(nextXp - currentXp);
		GetComponent<UILabel>().text = "(XP) " + xp.ToString("N0") + " / " + nextXp.ToString("N0");
	}
}
