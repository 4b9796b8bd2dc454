using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a control whose parent draws part of it (such as separators) in the parent's own rendering.
/// </summary>
public interface IRenderingControl
{
	/// <summary>
	/// Draws the control's part into a drawing context in the control's coordinates.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	void Render(DrawingContext context);
}
