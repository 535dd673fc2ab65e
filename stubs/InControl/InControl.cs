// Stand-in for the InControl input add-on (absent): the two types the tree names, inert.

namespace InControl
{
	/// <summary>
	/// A bindable player action.
	/// </summary>

	public class PlayerAction { }

	/// <summary>
	/// A source an action can be bound to.
	/// </summary>

	public class BindingSource { }
}
