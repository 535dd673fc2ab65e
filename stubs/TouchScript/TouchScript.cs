// Stand-in for the TouchScript add-on (absent): only its gestures namespace, so the tree's using of it resolves.

namespace TouchScript.Gestures
{
	/// <summary>
	/// Placeholder that makes the namespace exist.
	/// </summary>

	internal class Placeholder { }
}
