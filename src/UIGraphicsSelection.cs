/*
 * Offers three graphics settings in the attached popup list, stores the chosen one in
 * GraphicsQuality.level as 0, 0.25 or 0.5, and preselects the entry matching the current level.
 */
using UnityEngine;

[RequireComponent(typeof(UIPopupList))]
public class UIGraphicsSelection : MonoBehaviour
{
    [System.NonSerialized] UIPopupList mList;

	void Awake ()
    {
        mList = GetComponent<UIPopupList>();
        mList.Clear();
        mList.AddItem("Graphics25");
        mList.AddItem("Graphics75");
        mList.AddItem("Graphics100");
        EventDelegate.Add(mList.onChange, delegate ()
        {
            string value = UIPopupList.current.value;
            // An empty value leaves the level unchanged, and an unknown name resets it to 0.
            if (!string.IsNullOrEmpty(value))
            {
                if (value == "Graphics25") GraphicsQuality.level = 0f;
                else if (value == "Graphics75") GraphicsQuality.level = 0.25f;
                else if (value == "Graphics100") GraphicsQuality.level = 0.5f;
                else GraphicsQuality.level = 0f;
            }
        });

        
        // The thresholds sit between the stored levels, so each level maps back to its own entry;
        // 0.25 fails the first test and passes the second, selecting Graphics75.
        if(GraphicsQuality.level < 0.15f)
            mList.value = "Graphics25";
        else if (GraphicsQuality.level < 0.35f)
            mList.value = "Graphics75";
        else
            mList.value = "Graphics100";
    }
}
