using UnityEngine;

public class UIInstanceButton : MonoBehaviour
{
    public UIPanel dialog;

    void OnClick ()
    {
        // In NGUI, -2 is the right mouse button, so right-clicks are ignored.
        if (UICamera.currentTouchID == -2) return;

        // If we're in a private instance, show the dialog that allows us to leave it
        if (TNManager.channelID > 10000)
        {
            UIDialogWindow.Show(Localization.Get("Private Region"), Localization.Get("Leave Instance"),
                delegate() { MyPlayer.isObserver = false; MyPlayer.TravelTo(MyPlayer.regionID, GameZone.RegionType.World); },
                delegate () { });
        }
        else
        {
            // If the dialog box that's currently visible is the one we're supposed to be showing, close it
            if (UIDialogWindow.isVisible || UIWindow.current == dialog) UIWindow.Close();
            // Otherwise show the dialog
            else UIWindow.Show(dialog);
        }
    }
}
