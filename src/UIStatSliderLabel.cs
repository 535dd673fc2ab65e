/*
 * Maps the slider value linearly to 80–120 percent, so 0.5 shows "100%".
 */
using UnityEngine;

public class UIStatSliderLabel : MonoBehaviour
{
	public void OnChange()
	{
		GetComponent<UILabel>().text = Mathf.Lerp(80f, 120f, UIProgressBar.current.value).ToString("N0") + "%";
	}
}
