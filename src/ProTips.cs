/// <summary>
/// Pro tip keys (UIProTip shows the text "ProTip" + key).
/// </summary>

static public class ProTips
{
	/// <summary>
	/// Shown when a quest is completed.
	/// </summary>

	public const int Quest = 4;
}
