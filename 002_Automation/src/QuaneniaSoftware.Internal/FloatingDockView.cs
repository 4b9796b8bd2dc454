namespace QuaneniaSoftware.Internal;

using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Follows the drag of a native floating window: the pointer locations are screen pixels, and the dock guides show over
/// the dock hosts of the windows that hold the dock site and its linked dock sites, in a topmost adornment window so that
/// the dragged window does not hide them.
/// </summary>
internal class FloatingDockView : FloatingWindowDragController
{
	private DockedPopupWindow? adornmentWindow;
	private DockSite? previewDockSite;

	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingDockView"/> class.
	/// </summary>
	/// <param name="dockSite">The dock site that owns the dragged dock host.</param>
	/// <param name="request">The native floating window host of the dragged dock host.</param>
	public FloatingDockView(DockSite dockSite, FloatingRequest request)
		: base(dockSite, request)
	{
	}

	/// <inheritdoc/>
	protected override void ClearDragPreview()
	{
		this.adornmentWindow?.Close();
		this.adornmentWindow = null;
		this.previewDockSite = null;

		base.ClearDragPreview();
	}

	/// <inheritdoc/>
	protected override Point ComputeDropPoint(DockSite targetDockSite, Point point)
		=> targetDockSite.PointToClient(new PixelPoint((int)point.X, (int)point.Y));

	/// <inheritdoc/>
	protected override DockHost? FindDockHostAt(Point point)
	{
		var dockSites = new[] { this.DockSite }.Concat(this.DockSite.LinkedDockSites);
		foreach (var dockSite in dockSites)
		{
			// Floating windows stand above their dock site, the last active first
			foreach (var dockHost in dockSite.GetFloatingHostsOrdered().Reverse().Append(dockSite.PrimaryDockHost))
			{
				if ((dockHost == null) || (dockHost == this.FloatingDockHost) || !dockHost.IsEffectivelyVisible || (TopLevel.GetTopLevel(dockHost) == null))
					continue;

				var hostPoint = dockHost.PointToClient(new PixelPoint((int)point.X, (int)point.Y));
				if (new Rect(dockHost.Bounds.Size).Contains(hostPoint))
					return dockHost;
			}
		}

		return null;
	}

	/// <inheritdoc/>
	protected override void ShowPreview(DockGuideOverlay dockGuidePanel)
	{
		var dockHost = this.GetCurrentDockHost();
		this.previewDockSite = dockHost?.DockSite;
		if ((dockHost == null) || (this.previewDockSite == null))
			return;

		this.adornmentWindow = new DockedPopupWindow(dockHost, dockGuidePanel, false, true, true);
		this.previewDockSite.InitializeDockingAdornmentWindow(this.adornmentWindow);
		this.adornmentWindow.Undock();
	}

	/// <inheritdoc/>
	protected override Point ToHostPoint(Control control, Point point)
		=> (this.previewDockSite != null) ? control.PointToClient(this.previewDockSite.PointToScreen(point)) : point;
}
