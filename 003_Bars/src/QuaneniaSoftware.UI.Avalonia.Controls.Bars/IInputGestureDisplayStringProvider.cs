using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a provider of the text that displays an input gesture, such as in a screen tip.
/// </summary>
public interface IInputGestureDisplayStringProvider
{
	/// <summary>
	/// Returns the text that displays an input gesture.
	/// </summary>
	/// <param name="gesture">The gesture.</param>
	/// <returns>The text, or <c>null</c> if there is no gesture.</returns>
	string? GetDisplayString(KeyGesture? gesture);
}
