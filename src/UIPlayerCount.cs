/*
 * Shows the total player count across all servers known to the lobby client.
 */
using UnityEngine;
using TNet;

[RequireComponent(typeof(UILabel))]
public class UIPlayerCount : MonoBehaviour
{
	UILabel mLabel;
	int mLast = -1;

	void Awake () { mLabel = GetComponent<UILabel>(); }

	void Update ()
	{
		int count = 0;
		var list = TNLobbyClient.knownServers;

		// The shared server list is summed under a lock.
		lock (list.list)
		{
			for (int i = 0; i < list.list.size; ++i) count += list.list[i].playerCount;
		}

		// The label is rewritten only when the total changes.
		if (mLast != count)
		{
			mLast = count;
			mLabel.text = count.ToString();
		}
	}
}
