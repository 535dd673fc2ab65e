using UnityEngine;
using System.Text;

/// <summary>
/// Quest log: the objective and current step of every quest the player's ship carries.
/// </summary>

public class UIQuestLog : MonoBehaviour
{
	/// <summary>
	/// Quest log of the current scene.
	/// </summary>

	static public UIQuestLog instance;

	public UILabel label;

	void Awake () { instance = this; }
	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Quest steps change on their own, so the log also refreshes every second.
	/// </summary>

	void OnEnable ()
	{
		MyPlayer.onSync += Refresh;
		InvokeRepeating("Refresh", 0f, 1f);
	}

	void OnDisable ()
	{
		MyPlayer.onSync -= Refresh;
		CancelInvoke("Refresh");
	}

	/// <summary>
	/// Rebuild the list of quests.
	/// </summary>

	public void Refresh ()
	{
		StringBuilder sb = new StringBuilder();

		if (MyPlayer.myShip != null)
		{
			Quest[] quests = MyPlayer.myShip.GetComponents<Quest>();

			for (int i = 0; i < quests.Length; ++i)
			{
				Quest q = quests[i];
				if (!q.isValid) continue;
				if (sb.Length != 0) sb.Append("\n");
				sb.Append("[ffcc00]").Append(q.objectiveText).Append("[-]\n").Append(q.description);
			}
		}
		label.text = (sb.Length != 0) ? sb.ToString() : Localization.Get("No quests");
	}
}
