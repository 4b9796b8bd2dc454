namespace QuaneniaSoftware.Internal;

using System;
using global::Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the host that shows a floating <see cref="UI.Avalonia.Controls.Docking.DockHost"/>.
/// </summary>
internal interface DockRequest
{
	/// <summary>
	/// Gets the floating dock host.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Shows the host in the state of its dock host.
	/// </summary>
	/// <param name="snapToScreen">Whether to keep the window on the screen.</param>
	/// <param name="activate">Whether to activate the window.</param>
	/// <param name="sizeToContent">Whether to size the window to its content.</param>
	void ApplyState(bool snapToScreen, bool activate, bool sizeToContent);

	/// <summary>
	/// Refreshes the host from its dock host.
	/// </summary>
	void Refresh();
}

/// <summary>
/// Represents a floating host shown inside the dock site (hosted floating windows).
/// </summary>
internal interface DockTargetBase : DockRequest
{
	/// <summary>
	/// Returns the control that shows the floating window.
	/// </summary>
	/// <returns>The <see cref="FloatingWindowControl"/>, if any.</returns>
	FloatingWindowControl? GetFloatingWindowControl();
}

/// <summary>
/// Represents a floating host shown in a native window.
/// </summary>
internal interface FloatingRequest : DockRequest
{
}

/// <summary>
/// Represents a pointer drag of a window.
/// </summary>
internal interface DragListener : IDisposable
{
	/// <summary>
	/// Gets a value indicating whether the drag was canceled.
	/// </summary>
	bool Canceled { get; }

	/// <summary>
	/// Gets the screen position of the pointer.
	/// </summary>
	PixelPoint? CurrentPointerScreenPosition { get; }

	/// <summary>
	/// Gets or sets the screen position of the dragged window.
	/// </summary>
	PixelPoint? CurrentWindowScreenPosition { get; set; }

	/// <summary>
	/// Gets a value indicating whether a Ctrl key is down.
	/// </summary>
	bool IsCtrlKeyDown { get; }

	/// <summary>
	/// Gets a value indicating whether a Shift key is down.
	/// </summary>
	bool IsShiftKeyDown { get; }

	/// <summary>
	/// Adds a callback invoked when the drag completes.
	/// </summary>
	/// <param name="callback">The callback.</param>
	/// <returns>This drag.</returns>
	DragListener OnDragComplete(Action<DragListener> callback);

	/// <summary>
	/// Adds a callback invoked when the pointer moves during the drag.
	/// </summary>
	/// <param name="callback">The callback.</param>
	/// <returns>This drag.</returns>
	DragListener OnDragMove(Action<DragListener> callback);
}

/// <summary>
/// Represents a window that other floating windows snap to.
/// </summary>
internal interface ISnapTarget
{
	/// <summary>
	/// Gets the screen bounds of the window.
	/// </summary>
	Rect Bounds { get; }
}
