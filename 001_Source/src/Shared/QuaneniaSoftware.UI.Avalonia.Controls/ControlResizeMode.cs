namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies in which directions the user may resize a control.
/// </summary>
public enum ControlResizeMode
{
	/// <summary>The control cannot be resized.</summary>
	None,

	/// <summary>The width can be resized.</summary>
	Horizontal,

	/// <summary>The height can be resized.</summary>
	Vertical,

	/// <summary>The width and height can be resized.</summary>
	Both,
}
