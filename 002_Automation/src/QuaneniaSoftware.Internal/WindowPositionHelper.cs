namespace QuaneniaSoftware.Internal;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Provides the pointer drags that move native floating windows.
/// </summary>
internal static class WindowPositionHelper
{
	/// <summary>
	/// Starts moving a window with the pointer that was pressed.
	/// </summary>
	/// <param name="window">The window to move.</param>
	/// <param name="e">The event data of the pointer press that starts the drag.</param>
	/// <param name="pointerScreenPosition">The screen position the pointer was pressed at, if known.</param>
	/// <returns>The drag, which ends when the pointer is released or Esc is pressed.</returns>
	public static DragListener CreateDrag(Window window, PointerPressedEventArgs e, PixelPoint? pointerScreenPosition)
		=> new WindowDragOperation(window, e, pointerScreenPosition);

	/// <summary>
	/// Returns whether a pointer press was made on a floating window itself, rather than on the dock site it was torn from.
	/// </summary>
	/// <param name="e">The event data of the pointer press.</param>
	/// <returns><c>true</c> if the press was made within a floating window; otherwise, <c>false</c>.</returns>
	public static bool IsDirectDrag(PointerPressedEventArgs? e)
		=> (e?.Source is Visual source) && (TopLevel.GetTopLevel(source) is ChromedWindow);
}
