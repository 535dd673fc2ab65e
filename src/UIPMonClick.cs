/*
 * Handles clicks on a player-name label. A click with touch ID -2 (the right button in NGUI) opens
 * a popup with PM, Duel or Invite, and Observe entries. Any other click starts a private message.
 * OnPopupItem acts on the chosen entry's data key.
 */
using UnityEngine;

public class UIPMonClick : MonoBehaviour
{
	public UILabel nameLabel;

	/// <summary>
	/// -1 means no region is known, so Observe shows an error instead.
	/// </summary>
	[System.NonSerialized]
	public int regionID = -1;

	void OnClick ()
	{
		if (nameLabel == null) return;

		if (UICamera.currentTouchID == -2)
		{
			UIPopupList pl = UIGameWindow.popupList;

			// No popup is offered for the local player's own name.
			if (pl != null && TNManager.playerName != nameLabel.text)
			{
				pl.Clear();
				pl.AddItem(Localization.Get("PM"), "PM");

				// World regions offer a duel; other region types offer an invite.
				if (GameZone.regionType == GameZone.RegionType.World)
				{
					pl.AddItem(Localization.Get("Duel"), "Duel");
				}
				else pl.AddItem(Localization.Get("Invite"), "Invite");

				pl.AddItem(Localization.Get("Observe"), "Observe");
				EventDelegate.Set(pl.onChange, OnPopupItem);
				pl.Show();
			}
		}
		else UIGameChat.PM(nameLabel.text, string.Empty);
	}

	void OnPopupItem ()
	{
		if (nameLabel != null)
		{
			string key = UIPopupList.current.data as string;

			if (key == "PM")
			{
				// Names may carry an [i] tag, which is stripped before use.
				UIGameChat.PM(nameLabel.text.Replace("[i]", string.Empty), string.Empty);
			}
			else if (key == "Invite")
			{
				UIGameChat.Invite(nameLabel.text.Replace("[i]", string.Empty));
			}
			else if (key == "Duel")
			{
				MyPlayer.Duel(nameLabel.text.Replace("[i]", string.Empty), true);
			}
			else if (key == "Observe")
			{
				if (regionID != -1)
				{
					MyPlayer.Observe(regionID);
				}
				else UIStatusBar.ShowLocalized("Observer err");
			}
			UICamera.selectedObject = null;
		}
	}
}
