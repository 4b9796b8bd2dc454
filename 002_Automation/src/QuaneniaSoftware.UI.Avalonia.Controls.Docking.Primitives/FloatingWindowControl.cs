namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System;
using global::Avalonia;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Threading;
using QuaneniaSoftware.Internal;

/// <summary>
/// Represents a floating window that is hosted within its dock site, in place of a native window.
/// </summary>
public class FloatingWindowControl : WindowControl
{
	private readonly FloatingHostBase host;
	private DispatcherTimer? fadeTimer;

	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingWindowControl"/> class.
	/// </summary>
	/// <param name="host">The host that shows its floating dock host in the window.</param>
	internal FloatingWindowControl(FloatingHostBase host)
	{
		this.host = host ?? throw new ArgumentNullException(nameof(host));
	}

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(WindowControl);

	/// <summary>
	/// Applies the inactive fade settings of the dock site: an inactive floating window fades after a delay.
	/// </summary>
	internal void Refresh()
	{
		this.fadeTimer?.Stop();
		var dockSite = this.host.DockSite;
		if ((dockSite == null) || (this.host is FloatPreviewHost))
			return;

		if (this.IsActive || !dockSite.IsInactiveFloatingWindowFadeEnabled)
		{
			this.Opacity = 1d;
			return;
		}

		this.fadeTimer ??= new DispatcherTimer();
		this.fadeTimer.Interval = TimeSpan.FromSeconds(Math.Max(0d, dockSite.InactiveFloatingWindowFadeDelay));
		this.fadeTimer.Tick -= this.OnFadeTimerTick;
		this.fadeTimer.Tick += this.OnFadeTimerTick;
		this.fadeTimer.Start();
	}

	/// <inheritdoc/>
	protected override void OnActivated(RoutedEventArgs e)
	{
		base.OnActivated(e);
		this.Refresh();
	}

	/// <inheritdoc/>
	protected override void OnClosing(CancelRoutedEventArgs e)
	{
		base.OnClosing(e);

		// Closing the window closes the windows it holds, which may be canceled
		if (!e.Cancel && (this.host.DockHost is { } dockHost))
			e.Cancel = !dockHost.Close(false);
	}

	/// <inheritdoc/>
	protected override void OnDeactivated(RoutedEventArgs e)
	{
		base.OnDeactivated(e);
		this.Refresh();
	}

	/// <inheritdoc/>
	protected override bool ShouldDragMoveWithExternalLogic(PointerPressedEventArgs e)
	{
		// The dock site drags the window, to show the dock guides
		var dockHost = this.host.DockHost;
		if (dockHost == null)
			return false;

		dockHost.BeginDrag(Vector.Zero, e, null);
		return true;
	}

	private void OnFadeTimerTick(object? sender, EventArgs e)
	{
		this.fadeTimer?.Stop();
		if (!this.IsActive && (this.host.DockSite is { } dockSite))
			this.Opacity = dockSite.InactiveFloatingWindowFadeOpacity;
	}
}
