/*
 * Fills a UI grid with one draggable item per loaded part. The Start coroutine shows a loading
 * label until PartManager finishes loading. It then fills the popup with "All" plus each distinct
 * filter found on the parts and hooks FilterParts to its changes. FilterParts rebuilds the grid
 * from scratch for the selected filter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages a list of parts that need to be instantiated.
/// </summary>

public class UIPartList : MonoBehaviour
{
	public UILabel loadingLabel;
	public UIGrid grid;
	public UIScrollView view;
	public GameObject prefab;
	public UIPopupList popupList;

	/// <summary>
	/// Prepare the UI.
	/// </summary>

	IEnumerator Start ()
	{
		if (loadingLabel != null)
		{
			loadingLabel.enabled = true;
		}

		// Checks once per frame until loading is done.
		while (!PartManager.finishedLoading)
		{
			yield return null;
		}

		if (loadingLabel != null)
		{
			loadingLabel.enabled = false;
		}

		if (popupList != null)
		{
			popupList.Clear();
			popupList.AddItem("ALL", "All");

			for (int i = 0; i < PartManager.parts.size; ++i)
			{
				PartManager.Part part = PartManager.parts[i];
				string[] filters = part.prefab.GetComponent<ShipPart>().filters;

				if (filters != null)
				{
					foreach (string filter in filters)
					{
						// Filters shared by several parts are added only once. The shown text is
						// upper-cased, but the stored data keeps the original string.
						if (popupList.itemData.Contains(filter)) continue;
						popupList.AddItem(filter.ToUpper(), filter);
					}
				}
			}
			EventDelegate.Add(popupList.onChange, FilterParts);
		}
		FilterParts();
	}

	/// <summary>
	/// Re-create the part items in the grid based on the current filter.
	/// </summary>

	public void FilterParts ()
	{
		List<Transform> children = grid.GetChildList();

		foreach (Transform trans in children)
		{
			NGUITools.Destroy(trans.gameObject);
		}

		// Without a popup every part is listed.
		string filter = (popupList != null) ? popupList.data as string : "All";

		if (filter == "All")
		{
			for (int i = 0; i < PartManager.parts.size; ++i)
			{
				PartManager.Part part = PartManager.parts[i];
				GameObject itemGo = NGUITools.AddChild(grid.gameObject, prefab);
				UIPartListItem item = itemGo.GetComponent<UIPartListItem>();
				item.Set(part);
			}
		}
		else
		{
			for (int i = 0; i < PartManager.parts.size; ++i)
			{
				PartManager.Part part = PartManager.parts[i];
				string[] filters = part.prefab.GetComponent<ShipPart>().filters;
				// Parts with no filters appear only under "All".
				if (filters == null) continue;
				bool match = false;

				foreach(string f in filters)
				{
					if (f == filter)
					{
						match = true;
						break;
					}
				}

				if (match)
				{
					GameObject itemGo = NGUITools.AddChild(grid.gameObject, prefab);
					UIPartListItem item = itemGo.GetComponent<UIPartListItem>();
					item.Set(part);
				}
			}
		}

		grid.Reposition();

		// We want the scroll view to be reset back to the top left
		if (view.horizontalScrollBar != null)
		{
			view.horizontalScrollBar.value = 0f;
		}
		else if (view.verticalScrollBar != null)
		{
			view.verticalScrollBar.value = 0f;
		}
		else view.SetDragAmount(0f, 0f, true);
	}
}
