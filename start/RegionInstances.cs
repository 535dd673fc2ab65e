using UnityEngine;

/// <summary>
/// The region's instance pieces: the instance button on the HUD and the dialog it shows (hidden
/// until then): the popup of the instance types, the type's text and the accept button that
/// creates the private instance. Inside an instance the same button offers to leave it.
/// </summary>

static public class RegionInstances
{
	/// <summary>
	/// Creates the button and its dialog under the region's UI root.
	/// </summary>

	static public void Build (GameObject root)
	{
		UIInstanceDialog dlg = Ui.Add<UIInstanceDialog>(root, "Instance Dialog", false);
		dlg.gameObject.AddComponent<UIPanel>();
		dlg.popup = Ui.Popup(dlg.gameObject, "Type");
		dlg.text = Ui.Label(dlg.gameObject, "Text");
		dlg.acceptButton = Ui.Button(dlg.gameObject, "Accept", Localization.Get("Accept"));

		GameObject hud = root.transform.FindChild("HUD").gameObject;
		UIButton button = Ui.Button(hud, "Instance", Localization.Get("Private Region"));
		button.gameObject.AddComponent<UIInstanceButton>().dialog = dlg.GetComponent<UIPanel>();
	}
}
