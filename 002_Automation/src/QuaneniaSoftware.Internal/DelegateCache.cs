namespace QuaneniaSoftware.Internal;

using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Holds the delegates the dock site uses to sort and filter dock hosts and windows, created once.
/// </summary>
internal sealed class DelegateCache
{
	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static DelegateCache Default { get; } = new DelegateCache();

	/// <summary>
	/// Gets a delegate that returns whether a window can close.
	/// </summary>
	public Func<DockingWindow, bool> CanCloseWindowResolved { get; } = w => w.CanCloseResolved;

	/// <summary>
	/// Gets a delegate that returns when a dock host was last active, to find the active dock host.
	/// </summary>
	public Func<DockHost, DateTime> GetHostActiveTime { get; } = h => h.LastActiveDateTime;

	/// <summary>
	/// Gets a delegate that returns when a dock host was last active, to order floating dock hosts.
	/// </summary>
	public Func<DockHost, DateTime> GetHostLastActive { get; } = h => h.LastActiveDateTime;

	/// <summary>
	/// Gets a delegate that returns when a window was last active.
	/// </summary>
	public Func<DockingWindow, DateTime> GetLastActiveDateTime { get; } = w => w.LastActiveDateTime;

	/// <summary>
	/// Gets a delegate that returns whether a dock host is shown.
	/// </summary>
	public Func<DockHost, bool> IsHostOpen { get; } = h => h.IsOpen();
}
