namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System;
using global::Avalonia;

/// <summary>
/// Provides data for a pointer drag of a <see cref="ChromedWindow"/>.
/// </summary>
internal class MouseDragEventArgs : EventArgs
{
	/// <summary>
	/// Gets or sets a value indicating whether a Ctrl key is down (the drag floats only, without dock guides).
	/// </summary>
	public bool IsControlKeyDown { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether a Shift key is down (the drag targets the next nested host).
	/// </summary>
	public bool IsShiftKeyDown { get; set; }

	/// <summary>
	/// Gets or sets the screen position of the pointer.
	/// </summary>
	public PixelPoint? ScreenPoint { get; set; }

	/// <summary>
	/// Gets or sets the screen position of the window; a handler may change it to move the window elsewhere.
	/// </summary>
	public PixelPoint? ScreenWindowPosition { get; set; }
}

/// <summary>
/// Provides data for the end of a pointer drag of a <see cref="ChromedWindow"/>.
/// </summary>
internal class MouseDragStopEventArgs : EventArgs
{
	/// <summary>
	/// Gets or sets a value indicating whether the drag was canceled.
	/// </summary>
	public bool Canceled { get; set; }
}
