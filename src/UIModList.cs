using UnityEngine;
using TNet;

/// <summary>
/// Main menu's ability to display a list of all installed mods.
/// </summary>

[RequireComponent(typeof(UIGrid))]
[RequireComponent(typeof(UIScrollView))]
[AddComponentMenu("NGUI/UI/Mod List")]
public partial class UIModList : UIWindow
{
	/// <summary>
	/// The current mod list script instance.
	/// </summary>

	static public UIModList instance;

	/// <summary>
	/// Prefab used to create new mod item entries.
	/// </summary>

	public GameObject prefab;

	// List of all currently added mods
	[System.NonSerialized] List<GameObject> mAddedMods = new List<GameObject>();

	/// <summary>
	/// Ability to refresh the mod list.
	/// </summary>

	public void RefreshMods ()
	{
		if (prefab != null)
		{
			UIGrid grid = GetComponent<UIGrid>();
			Transform tr = grid.transform;
			List<GlobalManager.Mod> mods = GlobalManager.availableMods;

			if (mods != null)
			{
				for (int i = 0; i < mods.size; ++i)
				{
					GlobalManager.Mod mod = mods[i];
					GameObject go;

					// Entries made earlier are reused in order, so the list only grows to the
					// largest mod count seen.
					if (i < mAddedMods.size)
					{
						go = mAddedMods[i];
					}
					else
					{
						// Entries beyond the current mod count stay as they were; ClearMods hides
						// them.
						go = NGUITools.AddChild(gameObject, prefab);
						mAddedMods.Add(go);
					}
					NGUITools.SetActive(go, true);
					go.GetComponent<UIModItem>().SetMod(mod);
				}
			}
			// Repositioned after entries are enabled so the grid lays out only active children.
			grid.Reposition();
			GetComponent<UIScrollView>().ResetPosition();
		}
	}

	/// <summary>
	/// Start an importation from the Steam folder.
	/// </summary>

	public void ImportMods () { GlobalManager.instance.ImportMods(); }

	/// <summary>
	/// Remove all mod entries.
	/// </summary>

	public void ClearMods ()
	{
		for (int i = 0; i < mAddedMods.size; ++i)
		{
			NGUITools.SetActive(mAddedMods[i], false);
		}
	}
}
