// Stand-in for the QP namespace the quest files import (absent, nothing of it is used): only the namespace.

namespace QP
{
	/// <summary>
	/// Placeholder that makes the namespace exist.
	/// </summary>

	internal class Placeholder { }
}
