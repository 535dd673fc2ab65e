using UnityEngine;

/// <summary>
/// The region's player lists: the who window that the game window links (/who), and the observer's panel with the
/// list of ships to follow (/obs).
/// </summary>

static public class RegionPlayers
{
	/// <summary>
	/// Creates the who window (hidden until /who) and the observer (its root hidden until the player observes).
	/// </summary>

	static public void Build (GameObject root)
	{
		UIGameWindow gw = root.GetComponentInChildren<UIGameWindow>(true);
		gw.whoWindow = Ui.Panel(root, "Who");
		gw.whoList = Ui.Label(gw.whoWindow.gameObject, "List");

		UIObserver obs = Ui.Add<UIObserver>(root, "Observer");
		obs.root = Ui.Child(obs.gameObject, "Root", false);
		obs.popup = Ui.Popup(obs.root, "Ships");
		obs.label = Ui.Label(obs.root, "Label");
		obs.envelop = obs.root.AddComponent<EnvelopContent>();
	}
}
