using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides the platform's display text of input gestures (for example <c>"Ctrl+S"</c>, or <c>"⌘S"</c> on macOS).
/// </summary>
public class InputGestureDisplayStringProvider : IInputGestureDisplayStringProvider
{
	/// <summary>
	/// Returns the platform's display text of an input gesture.
	/// </summary>
	/// <param name="gesture">The gesture.</param>
	/// <returns>The text, or <c>null</c> if there is no gesture.</returns>
	public virtual string? GetDisplayString(KeyGesture? gesture) => gesture?.ToString("p", null);
}
