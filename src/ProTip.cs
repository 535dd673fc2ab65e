/// <summary>
/// Pro tip keys by name (UIProTip shows the text "ProTip" + key).
/// </summary>

static public class ProTip
{
	/// <summary>
	/// Tip keys.
	/// </summary>

	static public class Type
	{
		/// <summary>
		/// Shown after selling a shipment.
		/// </summary>

		public const int Trader = 3;
	}
}
