namespace QuaneniaSoftware.Internal;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Shows, in a translucent native window, where a window dragged out of the dock site would float; dropping it away from
/// the dock guides floats the window there, dropping it on a guide docks it.
/// </summary>
internal class FloatingDropTarget : FloatingWindowHostBase
{
	private const double PreviewOpacity = 0.4;
	private PixelPoint? dragPosition;
	private bool isHiddenForDockPreview;

	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingDropTarget"/> class.
	/// </summary>
	/// <param name="dockHost">The dock host that holds the dragged windows until they are dropped.</param>
	public FloatingDropTarget(DockHost dockHost)
		: base(dockHost)
	{
		var window = this.GetChromedWindow();
		if (window == null)
			return;

		window.Content = new FloatPreview();
		window.Opacity = PreviewOpacity;
		window.IsTitleBarVisible = false;
		window.ShowInTaskbar = false;
	}

	/// <inheritdoc/>
	public override void ApplyState(bool snapToScreen, bool activate, bool sizeToContent)
	{
		var window = this.GetChromedWindow();
		if ((window == null) || window.IsVisible)
			return;

		var owner = this.DockSite?.FindAncestorOfType<Window>();
		window.ShowActivated = false;
		if (owner != null)
			window.Show(owner);
		else
			window.Show();
	}

	/// <inheritdoc/>
	protected override void ApplyHostLocation()
	{
	}

	/// <inheritdoc/>
	protected override ChromedWindow CreateChromedWindow() => new ChromedWindow();

	/// <inheritdoc/>
	protected override PixelPoint? GetPendingPosition() => this.dragPosition;

	/// <inheritdoc/>
	protected override void OnChromedWindowChanged(Window? oldValue, Window? newValue)
	{
		if (oldValue is ChromedWindow oldWindow)
		{
			oldWindow.DragStarted -= this.OnDragStarted;
			oldWindow.DragMove -= this.OnDragMove;
			oldWindow.DragStopped -= this.OnDragStopped;
		}

		if (newValue is ChromedWindow newWindow)
		{
			newWindow.DragStarted += this.OnDragStarted;
			newWindow.DragMove += this.OnDragMove;
			newWindow.DragStopped += this.OnDragStopped;
		}

		base.OnChromedWindowChanged(oldValue, newValue);
	}

	/// <inheritdoc/>
	protected override void OnHostActivated()
	{
	}

	/// <inheritdoc/>
	protected override void OnSiteChanged()
	{
		// Hide the float preview while a dock preview shows where the windows would dock (a window made fully transparent
		// shows black where no compositor blends it)
		var window = this.GetChromedWindow();
		if (window == null)
			return;

		var isDockPreviewShown = (this.GetSite()?.GetIsOpen() == true) && (this.GetSite()?.GetPreviewTarget() != null);
		if (isDockPreviewShown && window.IsVisible)
		{
			window.Hide();
			this.isHiddenForDockPreview = true;
		}
		else if (!isDockPreviewShown && this.isHiddenForDockPreview)
		{
			this.isHiddenForDockPreview = false;
			window.Show();
		}
	}

	private void OnDragMove(object? sender, MouseDragEventArgs e)
	{
		var site = this.GetSite();
		if (site != null)
		{
			site.SetDragSessionActive(e.IsControlKeyDown);
			site.SetIsSuppressed(e.IsShiftKeyDown);
		}

		this.dragPosition = e.ScreenPoint;
	}

	private void OnDragStarted(object? sender, MouseDragEventArgs e)
	{
		this.dragPosition = e.ScreenPoint;
		this.AttachToDockSite();
	}

	private void OnDragStopped(object? sender, MouseDragStopEventArgs e)
	{
		this.dragPosition = null;
		var dockSite = this.DockSite;
		var dockHost = this.DockHost;
		var isDropped = (dockSite != null) && dockSite.HandleDrop(this, !e.Canceled, null);
		this.ClearSiteSubscription();

		// Float the windows where the preview was dropped, or leave them where they were
		if (!isDropped && !e.Canceled && (dockSite != null) && dockSite.CreateDockSiteAdapter().TryFloatDockHost(dockHost))
			return;

		this.CloseHost();
	}
}
