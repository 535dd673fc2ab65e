/*
 * Waits for subscribed item downloads to finish, polling every 0.1 seconds and showing the
 * progress percentage in the status bar. Once no downloads remain, it reads each item folder's
 * info.txt, registers the mods with GlobalManager, and lists them as grid rows in the mod menu.
 * Closing that menu, or finding no mods, calls Done, which opens the main menu or the auto-connect
 * panel and loads enabled mods. The static mInitDone flag limits this to the first instance; later
 * instances go straight to Done in Awake.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Game UI class.
/// </summary>

public partial class UIModList
{
	/// <summary>
	/// Static, so it outlives this component; Start sets it on the first instance.
	/// </summary>
	static bool mInitDone = false;

	public UIPanel modMenu;
	public UIPanel mainMenu;

	/// <summary>
	/// UIWindow used to auto-connect after a successful download.
	/// </summary>

	public UIPanel autoConnect;

	public GameObject rowPrefab;
	public UIGrid grid;
	public UIButton closeButton;
	public GameObject[] enableWhenDone;

	public void Done()
	{
		instance = this;
		UIPanel panel = string.IsNullOrEmpty(Steam.autoConnectString) ? mainMenu : autoConnect;
		UIWindow.Show(panel);
		GlobalManager.LoadEnabledMods();
		foreach (GameObject go in enableWhenDone) go.SetActive(true);
		UIStatusBar.Hide(false);
	}

	void Awake()
	{
		// Remember this instance.
		instance = this;
		if (mInitDone) Done();
	}

	void OnDestroy () { instance = null; }

	void Start ()
	{
		// Refresh the mod list on start.
		RefreshMods();

		if (!mInitDone)
		{
			mInitDone = true;
			EventDelegate.Set(closeButton.onClick, Done);

			NGUITools.DestroyChildren(grid.transform);
			InvokeRepeating("UpdateProgress", 0.001f, 0.1f);
		}
	}

	void UpdateProgress ()
	{
		float progress = Steam.downloadProgress;

		// Polling stops here, so the mod list is built once, after all downloads end.
		if (Steam.currentDownloads == 0)
		{
			CancelInvoke("UpdateProgress");
			ulong[] items = Steam.GetSubscribedItems();

			if (items != null)
			{
				foreach (ulong i in items)
				{
					string folder = Steam.GetItemPath(i);
					DataNode node = DataNode.Read(folder + "/info.txt");
					if (node != null)
					{
						node.SetChild("fileID", i);
						// If info.txt has no title, the item's numeric ID string becomes the mod's
						// name.
						GlobalManager.AddMod(node.GetChild<string>("title", i.ToString()), folder, node.Get<int>());
					}
				}
			}

			if (GlobalManager.availableMods.size != 0)
			{
				for (int i = 0; i < GlobalManager.availableMods.size; ++i)
				{
					GlobalManager.Mod mod = GlobalManager.availableMods[i];
					GameObject go = NGUITools.AddChild(grid.gameObject, rowPrefab);
					UIModItem item = go.GetComponent<UIModItem>();
					item.SetMod(mod);
				}

				grid.Reposition();
				UIWindow.Show(modMenu);
				UIStatusBar.Hide(true);
			}
			else Done();
		}
		else UIStatusBar.Show(Localization.Get("Downloading") + " " + Mathf.RoundToInt(progress * 100f) + "%");
	}
}
