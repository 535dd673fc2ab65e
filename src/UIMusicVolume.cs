/*
 * Binds the slider to the global music volume, reading it once and writing each change back.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class UIMusicVolume : MonoBehaviour
{
	UISlider mSlider;

	void Awake ()
	{
		mSlider = GetComponent<UISlider>();
		mSlider.value = GameMusic.globalVolume;
		EventDelegate.Add(mSlider.onChange, OnChange);
	}

	void OnChange ()
	{
		GameMusic.globalVolume = UIProgressBar.current.value;
	}
}
