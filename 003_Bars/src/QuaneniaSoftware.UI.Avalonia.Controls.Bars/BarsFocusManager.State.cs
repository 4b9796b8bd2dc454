using Avalonia;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

internal static partial class BarsFocusManager
{
	/// <summary>
	/// The tracked state: the previously focused element while it is still in a visual tree.
	/// </summary>
	private static IInputElement? state;

	/// <summary>
	/// Refreshes the tracked state, forgetting the previously focused element once it has left the visual tree
	/// (for example along with a root bar control that is being untracked).
	/// </summary>
	private static void QueryState()
	{
		state = (PreviouslyFocusedElement is Visual element) && (element.GetVisualRoot() is not null) ? (IInputElement)element : null;
		if (state is null)
			PreviouslyFocusedElement = null;
	}
}
