namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a control that a <see cref="ResizablePopupContentHost"/> resizes as its resize grip is dragged.
/// </summary>
public interface IDragResizableControl
{
	/// <summary>
	/// Changes the size of the control by the distance the grip was dragged.
	/// </summary>
	/// <param name="horizontalDelta">The horizontal distance.</param>
	/// <param name="verticalDelta">The vertical distance.</param>
	void ApplyDragResizeDelta(double horizontalDelta, double verticalDelta);
}
