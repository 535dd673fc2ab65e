/*
 * Plain settings object: public fields whose defaults turn controllers, keys and non-standard
 * controls on and the other flags off, plus two optional callbacks.
 */
using System;

namespace InControl
{
	public class BindingListenOptions
	{
		public bool IncludeControllers = true;
		public bool IncludeKeys = true;
		public bool IncludeMouseButtons;
		public bool IncludeModifiersAsFirstClassKeys;
		public bool IncludeNonStandardControls = true;
		public uint MaxAllowedBindings;
		public uint MaxAllowedBindingsPerType;
		public bool AllowDuplicateBindingsPerSet;
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
	}
}
