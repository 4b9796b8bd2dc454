namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies in which directions the user may resize a control.
/// </summary>
public enum ControlResizeMode
{
	/// <summary>The control cannot be resized.</summary>
	None,
}
