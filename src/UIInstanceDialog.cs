/*
 * Lets the player pick the kind of private instance to create and remembers the pick in
 * PlayerPrefs under "Desired Instance". Each time it is enabled, it rebuilds the popup, restores
 * the saved pick and its description, and subscribes to changes, and disabling unsubscribes. The
 * accept button turns the saved pick into a region type and requests the instance, unless the
 * player's ship is in combat.
 */
using UnityEngine;

public class UIInstanceDialog : MonoBehaviour
{
    public UIPopupList popup;
    public UILabel text;
    public UIButton acceptButton;

    /// <summary>
    /// Falls back to Combat when nothing has been saved.
    /// </summary>
    string savedValue { get { return PlayerPrefs.GetString("Desired Instance", "Combat"); } }

    /// <summary>
    /// Keys the popup never lists, such as Duel, CTF and Juggernaut, still map to their region
    /// types; any unrecognized key gives Combat.
    /// </summary>
    GameZone.RegionType type
    {
        get
        {
            string choice = savedValue;

            if (choice == "Quest") return GameZone.RegionType.Questing;
            if (choice == "Duel") return GameZone.RegionType.Duel;
            if (choice == "Heroic") return GameZone.RegionType.Heroic;
            if (choice == "Battle") return GameZone.RegionType.Battle;
            if (choice == "CTF") return GameZone.RegionType.CTF;
            if (choice == "Juggernaut") return GameZone.RegionType.Juggernaut;
            return GameZone.RegionType.Combat;
        }
    }

    void Start ()
    {
        // The type is read from PlayerPrefs at click time, so the latest saved pick is used.
        EventDelegate.Set(acceptButton.onClick, delegate()
        {
            if (MyPlayer.myShip != null && MyPlayer.myShip.isInCombat)
            {
                // We can't travel while in combat -- sorry!
                UIStatusBar.ShowLocalized("Not combat skill");
                NGUITools.PlaySound(GameAudio.instance.error);
            }
            else MyPlayer.CreatePrivateInstance(type);
        });
    }

    void OnEnable()
    {
        string q = Localization.Get("Questing / Trading");
        string c = Localization.Get("Combat");
        string h = Localization.Get("Heroic");
        string b = Localization.Get("Battle");

        popup.Clear();
        popup.AddItem(q, "Quest");
        popup.AddItem(c, "Combat");
        // Heroic is listed only with 40 or more talent points.
        if (MyPlayer.talentPoints > 39) popup.AddItem(h, "Heroic");
        popup.AddItem(b, "Battle");

        string choice = savedValue;
        bool found = false;

        // A saved Heroic choice that isn't listed (the player lacks the talent points) gives way to
        // Combat, selected and saved; another choice that isn't listed leaves the popup and the
        // info text as they were.
        for (int i = 0; i < popup.itemData.Count; ++i)
        {
            // itemData holds the keys passed as the second AddItem argument, while items holds the
            // localized labels, so matching is done on the key and selection is made by the label.
            string val = (string)popup.itemData[i];
            if (val == choice) { popup.value = popup.items[i]; UpdateInfo(val); found = true; break; }
        }

        if (!found && choice == "Heroic")
        {
            PlayerPrefs.SetString("Desired Instance", "Combat");
            popup.value = c;
            UpdateInfo("Combat");
        }

        // Paired with the removal in OnDisable, so enabling again does not stack handlers.
        EventDelegate.Add(popup.onChange, OnChange);
    }

    void OnDisable() { EventDelegate.Remove(popup.onChange, OnChange); }

    void OnChange()
    {
        // popup.data is the key of the selected item, not its label.
        PlayerPrefs.SetString("Desired Instance", (string)popup.data);
        UpdateInfo((string)popup.data);
    }

    void UpdateInfo (string type)
    {
        // Any key other than Heroic, Quest or Battle gets the combat text; every text except
        // Heroic ends with the shared note in parentheses.
        if (type == "Heroic") text.text = Localization.Get("Heroic Info");
        else if (type == "Quest") text.text = Localization.Get("Instance Quest") + "\n\n(" + Localization.Get("Instance Note") + ")";
        else if (type == "Battle") text.text = Localization.Get("Instance Battle") + "\n\n(" + Localization.Get("Instance Note") + ")";
        else text.text = Localization.Get("Instance Combat") + "\n\n(" + Localization.Get("Instance Note") + ")";
    }
}
