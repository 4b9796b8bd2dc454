namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the edge or corner a window is resized by, or that it is moved.
/// </summary>
public enum ResizeOperation
{
	/// <summary>No resize.</summary>
	None,

	/// <summary>Resize by the left edge.</summary>
	Left,

	/// <summary>Resize by the right edge.</summary>
	Right,

	/// <summary>Resize by the top edge.</summary>
	Top,

	/// <summary>Resize by the bottom edge.</summary>
	Bottom,

	/// <summary>Resize by the top-left corner.</summary>
	TopLeft,

	/// <summary>Resize by the top-right corner.</summary>
	TopRight,

	/// <summary>Resize by the bottom-left corner.</summary>
	BottomLeft,

	/// <summary>Resize by the bottom-right corner.</summary>
	BottomRight,

	/// <summary>The window is moved, not resized.</summary>
	Move,
}
