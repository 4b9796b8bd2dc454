using Avalonia;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides extension methods for <see cref="PointerEventArgs"/>.
/// </summary>
public static class PointerEventArgsExtensions
{
	/// <summary>
	/// Returns whether the pointer of an event is within the bounds of a visual.
	/// </summary>
	/// <param name="e">The event data.</param>
	/// <param name="visual">The visual.</param>
	/// <returns><c>true</c> if the pointer is over the visual.</returns>
	public static bool IsPointerOver(this PointerEventArgs e, Visual visual)
		=> new Rect(visual.Bounds.Size).Contains(e.GetPosition(visual));
}
