namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.Internal;

/// <summary>
/// Provides data for events about a <see cref="DockingWindow"/>.
/// </summary>
public class DockingWindowEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Gets or sets the window.
	/// </summary>
	public DockingWindow? Window { get; set; }
}

/// <summary>
/// Provides data for events about one or more <see cref="DockingWindow"/> objects.
/// </summary>
public class DockingWindowsEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowsEventArgs"/> class.
	/// </summary>
	/// <param name="windows">The windows.</param>
	public DockingWindowsEventArgs(IEnumerable<DockingWindow> windows)
	{
		this.Windows = (windows ?? throw new ArgumentNullException(nameof(windows))).ToList();
	}

	/// <summary>
	/// Gets or sets a value indicating whether the operation is canceled (for events raised before it).
	/// </summary>
	public bool Cancel { get; set; }

	/// <summary>
	/// Gets the windows.
	/// </summary>
	public IReadOnlyList<DockingWindow> Windows { get; }
}

/// <summary>
/// Provides data for the <see cref="DockSite.WindowsAutoHiding"/> event.
/// </summary>
public class DockingWindowsAutoHidingEventArgs : DockingWindowsEventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowsAutoHidingEventArgs"/> class.
	/// </summary>
	/// <param name="windows">The windows.</param>
	public DockingWindowsAutoHidingEventArgs(IEnumerable<DockingWindow> windows)
		: base(windows)
	{
	}

	/// <summary>
	/// Gets or sets the side the windows auto-hide to.
	/// </summary>
	public Dock Side { get; set; }
}

/// <summary>
/// Provides data for the <see cref="DockSite.WindowsDragOver"/> event.
/// </summary>
public class DockingWindowsDragOverEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowsDragOverEventArgs"/> class.
	/// </summary>
	/// <param name="dockHost">The dragged dock host.</param>
	/// <param name="dockTarget">The target the windows are over.</param>
	/// <param name="allowedDockGuideKinds">The dock guides allowed over the target.</param>
	public DockingWindowsDragOverEventArgs(DockHost dockHost, IDockTarget dockTarget, DockGuideKinds allowedDockGuideKinds)
	{
		this.DockHost = dockHost ?? throw new ArgumentNullException(nameof(dockHost));
		this.DockTarget = dockTarget ?? throw new ArgumentNullException(nameof(dockTarget));
		this.AllowedDockGuideKinds = allowedDockGuideKinds;
		this.Windows = NodeSearch.FindAllNodes<DockingWindow>(dockHost, null).Select(n => n.Node()).ToList();
	}

	/// <summary>
	/// Gets or sets the dock guides allowed over the target.
	/// </summary>
	public DockGuideKinds AllowedDockGuideKinds { get; set; }

	/// <summary>
	/// Gets the dragged dock host.
	/// </summary>
	public DockHost DockHost { get; }

	/// <summary>
	/// Gets the target the windows are over.
	/// </summary>
	public IDockTarget DockTarget { get; }

	/// <summary>
	/// Gets the dragged windows.
	/// </summary>
	public IReadOnlyList<DockingWindow> Windows { get; }
}

/// <summary>
/// Provides data for the <see cref="DockSite.WindowDefaultLocationRequested"/> event.
/// </summary>
public class DockingWindowDefaultLocationEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowDefaultLocationEventArgs"/> class.
	/// </summary>
	/// <param name="window">The window that opens.</param>
	/// <param name="state">The state it opens in.</param>
	public DockingWindowDefaultLocationEventArgs(DockingWindow window, DockingWindowState state)
	{
		this.Window = window ?? throw new ArgumentNullException(nameof(window));
		this.State = state;
	}

	/// <summary>
	/// Gets or sets the location of the floating window, when <see cref="ShouldFloat"/> is set.
	/// </summary>
	public Point? FloatingLocation { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the window opens floating.
	/// </summary>
	public bool ShouldFloat { get; set; }

	/// <summary>
	/// Gets or sets the side of <see cref="Target"/> to dock to, or <c>null</c> to attach as a tab.
	/// </summary>
	public Dock? Side { get; set; }

	/// <summary>
	/// Gets the state the window opens in.
	/// </summary>
	public DockingWindowState State { get; }

	/// <summary>
	/// Gets or sets the target the window is placed at.
	/// </summary>
	public IDockTarget? Target { get; set; }

	/// <summary>
	/// Gets the window that opens.
	/// </summary>
	public DockingWindow Window { get; }
}

/// <summary>
/// Provides data for the <see cref="DockSite.FloatingWindowOpening"/> event.
/// </summary>
public class FloatingWindowOpeningEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingWindowOpeningEventArgs"/> class.
	/// </summary>
	/// <param name="dockHost">The dock host shown by the floating window.</param>
	public FloatingWindowOpeningEventArgs(DockHost dockHost)
	{
		this.DockHost = dockHost ?? throw new ArgumentNullException(nameof(dockHost));
	}

	/// <summary>
	/// Gets the dock host shown by the floating window.
	/// </summary>
	public DockHost DockHost { get; }

	/// <summary>
	/// Gets or sets the size of the floating window.
	/// </summary>
	public Size Size { get; set; }
}
