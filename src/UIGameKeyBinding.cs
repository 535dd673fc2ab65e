using System;
using UnityEngine;
using TNet;

/// <summary>
/// Key bound to a skill, kept in the player's "Keybindings" data (name = key). Pressing the key
/// clicks this object; while rebinding, the next key pressed becomes the new key.
/// </summary>

public class UIGameKeyBinding : MonoBehaviour
{
	static List<UIGameKeyBinding> mList = new List<UIGameKeyBinding>();

	/// <summary>
	/// Binding waiting for a key, if any.
	/// </summary>

	static public UIGameKeyBinding rebind;

	public UILabel label;

	[NonSerialized] public KeyCode keyCode = KeyCode.None;
	[NonSerialized] string mName;

	void OnEnable () { mList.Add(this); }

	void OnDisable ()
	{
		mList.Remove(this);
		if (rebind == this) rebind = null;
	}

	/// <summary>
	/// Load the key stored under the specified name.
	/// </summary>

	public void Set (string bindingName)
	{
		mName = bindingName;
		keyCode = KeyCode.None;
		DataNode node = MyPlayer.data.GetChild("Keybindings");
		string val = (node != null) ? node.GetChild<string>(mName) : null;
		if (!string.IsNullOrEmpty(val)) Enum.TryParse<KeyCode>(val, out keyCode);
		if (label != null) label.text = (keyCode != KeyCode.None) ? keyCode.ToString() : string.Empty;
	}

	/// <summary>
	/// Start waiting for the new key.
	/// </summary>

	public void StartRebind ()
	{
		rebind = this;
		if (label != null) label.text = "...";
	}

	void Update ()
	{
		if (rebind == this)
		{
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			{
				// Mouse buttons click the UI and cannot be bound
				if (key == KeyCode.None || key.ToString().StartsWith("Mouse") || !Input.GetKeyDown(key)) continue;
				rebind = null;

				// Escape cancels; any other key replaces this binding and frees it elsewhere
				if (key != KeyCode.Escape)
				{
					DataNode node = MyPlayer.data.GetChild("Keybindings", true);
					string val = key.ToString();

					for (int i = node.children.size; i > 0; )
						if (node.children[--i].Get<string>() == val) node.children.RemoveAt(i);

					node.SetChild(mName, val);
					MyPlayer.syncNeeded = true;
				}

				for (int i = 0; i < mList.size; ++i) if (mList[i].mName != null) mList[i].Set(mList[i].mName);
				return;
			}
		}
		else if (keyCode != KeyCode.None && rebind == null && !UICamera.inputHasFocus && UICamera.GetKeyDown(keyCode))
		{
			UICamera.Notify(gameObject, "OnClick", null);
		}
	}
}
