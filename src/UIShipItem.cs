using UnityEngine;
using TNet;

/// <summary>
/// A ship offered by the town's shipyard: a ship the player has unlocked is chosen for free,
/// one known only from its blueprints is bought first (the "gold" price of its data).
/// </summary>

public class UIShipItem : MonoBehaviour
{
	public UILabel shipName;
	public UILabel info;
	public UILabel price;
	public UIButton button;

	string mShip;
	int mPrice = 0;
	bool mUnlocked = false;

	/// <summary>
	/// Show the specified ship. Returns false if the town is too small to offer it.
	/// </summary>

	public bool Set (GameTown town, DataNode ship)
	{
		if (town.townSize < ship.GetChild<int>("townSize", 0)) return false;

		mShip = ship.name;
		mUnlocked = MyPlayer.IsUnlocked(mShip);
		mPrice = mUnlocked ? 0 : ship.GetChild<int>("gold", 0);
		bool isCurrent = (MyPlayer.data.GetChild<string>("ship") == mShip);

		shipName.text = Localization.Get(mShip);
		info.text = Localization.Get("Cargo") + ": " + ship.GetChild<int>("cargo", 2);

		if (isCurrent) price.text = Localization.Get("Current");
		else if (mUnlocked) price.text = Localization.Get("Unlocked");
		else price.text = GameTools.FormatGold(mPrice, false, true);

		button.isEnabled = !isCurrent;
		EventDelegate.Set(button.onClick, Choose);
		return true;
	}

	/// <summary>
	/// Buy the ship if needed, then sail it.
	/// </summary>

	void Choose ()
	{
		if (!mUnlocked)
		{
			if (!MyPlayer.Buy(mPrice)) return;
			MyPlayer.Unlock(mShip);
			mUnlocked = true;
			NGUITools.PlaySound(GameAudio.instance.buy);
		}

		// Ship changes are throttled
		if (!MyPlayer.ChooseShip(mShip))
		{
			UIStatusBar.ShowLocalized("Please wait", 3f);
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}
}
