using TNet;

/// <summary>
/// One good a town produces or asks for: how many units are available (or wanted), its base price,
/// and when a sold-out production comes back.
/// </summary>

[System.Serializable]
public class TownResource
{
	/// <summary>
	/// How long a sold-out production takes to come back (milliseconds of server time).
	/// </summary>

	const long mCooldownTime = 300000L;

	public string name;
	public int count;

	/// <summary>
	/// Server time (ms) at which a sold-out production gets a unit back; 0 when not waiting.
	/// </summary>

	public long cooldown;

	/// <summary>
	/// Price from the configuration; every client fills it in itself.
	/// </summary>

	[System.NonSerialized] public int basePrice;

	public TownResource () { }
	public TownResource (string name, int count, int basePrice)
	{
		this.name = name;
		this.count = count;
		this.basePrice = basePrice;
	}

	/// <summary>
	/// Start waiting for the production to come back.
	/// </summary>

	public void ResetCooldown () { cooldown = TNManager.serverTime + mCooldownTime; }
}
