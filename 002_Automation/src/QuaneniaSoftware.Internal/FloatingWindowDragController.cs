namespace QuaneniaSoftware.Internal;

using System;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Follows the drag of a floating dock host over dock sites: shows the dock guides of the dock host under the pointer
/// and, on the drop, docks the dragged windows at the guide under the pointer.
/// </summary>
internal abstract class FloatingWindowDragController
{
	private readonly DockRequest request;
	private DockHost? currentDockHost;
	private DockGuideOverlay? dockGuideOverlay;
	private bool isDragSessionActive;
	private bool isOpen;
	private bool isSuppressed;
	private Point? lastPoint;
	private EventHandler? previewEnded;

	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingWindowDragController"/> class.
	/// </summary>
	/// <param name="dockSite">The dock site that owns the dragged dock host.</param>
	/// <param name="request">The host of the dragged floating dock host.</param>
	protected FloatingWindowDragController(DockSite dockSite, DockRequest request)
	{
		this.DockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
		this.request = request ?? throw new ArgumentNullException(nameof(request));
	}

	/// <summary>
	/// Gets the dock site that owns the dragged dock host.
	/// </summary>
	public DockSite DockSite { get; }

	/// <summary>
	/// Gets the dragged floating dock host.
	/// </summary>
	public DockHost? FloatingDockHost => this.request.DockHost;

	/// <summary>
	/// Called when the dock site that owns the drag is activated again during the drag.
	/// </summary>
	public virtual void Activate()
	{
	}

	/// <summary>
	/// Starts the drag session.
	/// </summary>
	public void ActivateDockSite()
	{
		if (this.isOpen)
			return;

		this.isOpen = true;
		this.OnDragBegun();
	}

	/// <summary>
	/// Adds a handler that is called when the dock preview changes or the drag ends.
	/// </summary>
	/// <param name="handler">The handler.</param>
	public void AddPreviewEnded(EventHandler handler) => this.previewEnded += handler;

	/// <summary>
	/// Ends the drag: docks at the guide under the pointer, or, when a location is given, cancels the drag and moves the
	/// floating window back to that location.
	/// </summary>
	/// <param name="restoreLocation">The location the floating window returns to when the drag is canceled.</param>
	public void CompleteDrop(Point? restoreLocation)
	{
		if (restoreLocation is not { } location)
		{
			this.DockSite.HandleDrop(this.request, true, null);
			return;
		}

		this.EndSession();
		if (this.request is DockHostAdapter adapter)
		{
			if (adapter.GetFloatingWindowControl() is { } floatingWindowControl)
			{
				floatingWindowControl.Left = location.X;
				floatingWindowControl.Top = location.Y;
			}
			else if (adapter.GetFloatingWindow() is { } window)
				window.Position = new PixelPoint((int)location.X, (int)location.Y);
		}

		// The host ends its own drag without a drop
		this.request.Refresh();
	}

	/// <summary>
	/// Returns whether the drag session is open.
	/// </summary>
	/// <returns><c>true</c> if the drag session is open; otherwise, <c>false</c>.</returns>
	public bool GetIsOpen() => this.isOpen;

	/// <summary>
	/// Returns whether the nested dock host under the pointer is skipped (Shift is held).
	/// </summary>
	/// <returns><c>true</c> if it is skipped; otherwise, <c>false</c>.</returns>
	public bool GetIsSuppressed() => this.isSuppressed;

	/// <summary>
	/// Returns the target of the dock guide under the pointer, whose dock preview is shown.
	/// </summary>
	/// <returns>The target, or <c>null</c> when no dock preview is shown.</returns>
	public IDockGuideHost? GetPreviewTarget() => this.dockGuideOverlay?.ActiveGuideTarget?.GetTarget();

	/// <summary>
	/// Removes a handler added by <see cref="AddPreviewEnded"/>.
	/// </summary>
	/// <param name="handler">The handler.</param>
	public void RemovePreviewEnded(EventHandler handler) => this.previewEnded -= handler;

	/// <summary>
	/// Sets whether docking is turned off for the drag (Ctrl is held), so that the window only moves.
	/// </summary>
	/// <param name="value">Whether docking is turned off.</param>
	public void SetDragSessionActive(bool value) => this.isDragSessionActive = value;

	/// <summary>
	/// Sets whether the nested dock host under the pointer is skipped in favor of the one that contains it (Shift is held).
	/// </summary>
	/// <param name="value">Whether it is skipped.</param>
	public void SetIsSuppressed(bool value)
	{
		if (this.isSuppressed == value)
			return;

		this.isSuppressed = value;
		this.SyncDragPreview();
	}

	/// <summary>
	/// Updates the dock guides for the last pointer location, after a setting of the drag changed.
	/// </summary>
	public void SyncDragPreview()
	{
		if (this.lastPoint is { } point)
			this.UpdateDropTarget(point);
	}

	/// <summary>
	/// Ends the drag session and docks the dragged windows at the guide under the pointer.
	/// </summary>
	/// <param name="canDock">Whether the windows are docked; otherwise the session only ends.</param>
	/// <returns><c>true</c> if the windows were docked; otherwise, <c>false</c>.</returns>
	public bool TryDockWindow(bool canDock)
	{
		var guideKey = this.dockGuideOverlay?.ActiveGuideTarget;
		var dockHost = this.FloatingDockHost;
		this.EndSession();

		if (!canDock || (guideKey == null) || (dockHost == null))
			return false;

		// Windows dropped on a linked dock site move to it, and their floating host here goes
		var target = guideKey.GetTarget();
		var targetDockSite = target.DockSite ?? this.DockSite;
		if (targetDockSite == this.DockSite)
			return this.DockSite.CreateDockSiteAdapter().TryDockHostContents(dockHost, target, guideKey.GetDock());

		foreach (var entry in NodeSearch.FindAllNodes<DockingWindow>(dockHost, null).ToArray())
			entry.Node().DockSite = targetDockSite;

		var isDocked = targetDockSite.CreateDockSiteAdapter().TryDockHostContents(dockHost, target, guideKey.GetDock());
		if (dockHost.IsEmpty)
			dockHost.Close(true);

		return isDocked;
	}

	/// <summary>
	/// Follows the pointer: shows the dock guides of the dock host under it and selects the guide under it.
	/// </summary>
	/// <param name="point">The pointer location, in the coordinates the controller works in.</param>
	public void UpdateDropTarget(Point point)
	{
		if (!this.isOpen)
			return;

		this.lastPoint = point;
		var dockHost = this.isDragSessionActive ? null : this.FindDockHostAt(point);
		if ((dockHost != null) && !this.CanDropOn(dockHost))
			dockHost = null;

		if (dockHost != this.currentDockHost)
		{
			this.ClearDragPreview();
			this.currentDockHost = dockHost;
			this.OnDockHostChanged();

			if ((dockHost != null) && (this.FloatingDockHost is { } draggedDockHost))
			{
				var windows = NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, null).Select(entry => entry.Node()).ToArray();
				this.dockGuideOverlay = new DockGuideOverlay(
					draggedDockHost,
					dockHost,
					draggedDockHost.FloatingWindowSize,
					windows.All(w => w.CanDockResolved),
					windows.All(w => w.CanAttachResolved),
					windows.All(w => w.CanBecomeDocumentResolved));
				this.ShowPreview(this.dockGuideOverlay);
			}
		}

		var overlay = this.dockGuideOverlay;
		if ((overlay == null) || (this.currentDockHost?.DockSite is not { } targetDockSite))
			return;

		var oldTarget = this.GetPreviewTarget();
		overlay.OnDragOver(this.ToHostPoint(overlay, this.ComputeDropPoint(targetDockSite, point)));
		if (this.GetPreviewTarget() != oldTarget)
			this.RaisePreviewEnded();
	}

	/// <summary>
	/// Removes the dock guides.
	/// </summary>
	protected virtual void ClearDragPreview()
	{
		if (this.dockGuideOverlay == null)
			return;

		this.dockGuideOverlay = null;
		this.RaisePreviewEnded();
	}

	/// <summary>
	/// Converts a pointer location to the coordinates of a dock site.
	/// </summary>
	/// <param name="targetDockSite">The dock site.</param>
	/// <param name="point">The pointer location, in the coordinates the controller works in.</param>
	/// <returns>The location relative to <paramref name="targetDockSite"/>.</returns>
	protected virtual Point ComputeDropPoint(DockSite targetDockSite, Point point) => point;

	/// <summary>
	/// Returns the dock host over which the pointer is.
	/// </summary>
	/// <param name="point">The pointer location, in the coordinates the controller works in.</param>
	/// <returns>The dock host, or <c>null</c>.</returns>
	protected abstract DockHost? FindDockHostAt(Point point);

	/// <summary>
	/// Returns the dock host whose dock guides are shown.
	/// </summary>
	/// <returns>The dock host, or <c>null</c>.</returns>
	protected DockHost? GetCurrentDockHost() => this.currentDockHost;

	/// <summary>
	/// Called when the drag session starts.
	/// </summary>
	protected virtual void OnDragBegun()
	{
	}

	/// <summary>
	/// Called when the drag session ends.
	/// </summary>
	protected virtual void OnDragEnded()
	{
	}

	/// <summary>
	/// Called when the pointer moves over another dock host.
	/// </summary>
	protected virtual void OnDockHostChanged()
	{
	}

	/// <summary>
	/// Shows the dock guides over their dock host.
	/// </summary>
	/// <param name="dockGuidePanel">The dock guides.</param>
	protected abstract void ShowPreview(DockGuideOverlay dockGuidePanel);

	/// <summary>
	/// Converts a location relative to the dock site that shows the dock guides to the coordinates of the dock guides.
	/// </summary>
	/// <param name="control">The dock guides.</param>
	/// <param name="point">The location relative to the dock site.</param>
	/// <returns>The location relative to the dock guides.</returns>
	protected virtual Point ToHostPoint(Control control, Point point) => point;

	/// <summary>
	/// Returns whether the dragged windows may be dropped on a dock host: those of another dock site only when it is linked
	/// and the windows may move to it.
	/// </summary>
	private bool CanDropOn(DockHost dockHost)
	{
		var targetDockSite = dockHost.DockSite;
		if ((targetDockSite == null) || (targetDockSite == this.DockSite))
			return true;

		if (!this.DockSite.IsLinkedDockSite(targetDockSite) || (this.FloatingDockHost is not { } draggedDockHost))
			return false;

		return NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, null).All(entry => entry.Node().CanDragToLinkedDockSitesResolved);
	}

	/// <summary>
	/// Ends the drag session.
	/// </summary>
	private void EndSession()
	{
		if (!this.isOpen)
			return;

		this.ClearDragPreview();
		this.currentDockHost = null;
		this.lastPoint = null;
		this.isOpen = false;
		this.OnDragEnded();
		this.RaisePreviewEnded();
	}

	/// <summary>
	/// Raises the handlers added by <see cref="AddPreviewEnded"/>.
	/// </summary>
	private void RaisePreviewEnded() => this.previewEnded?.Invoke(this, EventArgs.Empty);
}
