namespace QuaneniaSoftware.Internal;

using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;

/// <summary>
/// Represents a borderless popup window that can be docked to an edge of a target element.
/// </summary>
internal class DockedPopupWindow : Window
{
	private Dock? dock;
	private readonly bool isPositionDynamic;
	private Window? parentWindow;
	private bool isParentWindowHooked;
	private readonly Control targetElement;
	private Thickness offset;
	private readonly LayoutTransformControl layoutTransformControl = new LayoutTransformControl();

	/// <summary>
	/// Initializes a new instance of the <see cref="DockedPopupWindow"/> class.
	/// </summary>
	/// <param name="targetElement"></param>
	/// <param name="child"></param>
	/// <param name="isPositionDynamic"></param>
	/// <param name="attachToParentWindow"></param>
	/// <param name="topMost"></param>
	public DockedPopupWindow(Control targetElement, Control child, bool isPositionDynamic, bool attachToParentWindow, bool topMost)
	{
		this.Child = child ?? throw new ArgumentNullException("child");
		this.targetElement = targetElement ?? throw new ArgumentNullException("targetElement");
		this.isPositionDynamic = isPositionDynamic;

		var ownerWindow = targetElement.FindAncestorOfType<Window>();
		// A topmost owner makes the popup topmost too, so the popup cannot fall behind the window
		// that owns its target.
		if (ownerWindow != null)
			topMost |= ownerWindow.Topmost;

		var parent = this;
		parent.Background = Brushes.Transparent;
		parent.CanResize = false;
		parent.Content = this.layoutTransformControl;
		parent.FlowDirection = targetElement.FlowDirection;

		// Only popups whose position is dynamic take part in hit testing. Static ones let pointer
		// input through to what lies beneath.
		this.IsHitTestVisible = isPositionDynamic;
		this.MinWidth = 0;
		this.MinHeight = 0;
		// Showing the popup does not activate it, so focus stays in the owner window.
		this.ShowActivated = false;
		this.ShowInTaskbar = false;
		this.SystemDecorations = SystemDecorations.None;
		this.Topmost = topMost;
		// Requesting transparency lets the transparent background show through, so only the child
		// is visible.
		this.TransparencyLevelHint = new SetterList<WindowTransparencyLevel>(WindowTransparencyLevel.Transparent);
		this.Focusable = false;

		if (attachToParentWindow)
			HookParentWindow(ownerWindow);
	}

	/// <summary>
	/// Gets or sets the child.
	/// </summary>
	private Control? Child {
		get => this.layoutTransformControl.Child;
		set => this.layoutTransformControl.Child = value;
	}

	/// <summary>
	/// Stores the parent window and, when the position is dynamic, hooks its events.
	/// </summary>
	/// <param name="parentWindow"></param>
	private void HookParentWindow(Window? parentWindow)
	{
		// Handlers on the previous parent are detached before it is replaced. Passing null, as
		// OnClosed does, only unhooks.
		if (this.parentWindow != null && isParentWindowHooked)
		{
			this.parentWindow.PositionChanged -= ParentWindow_PositionChanged;
			this.parentWindow.PropertyChanged -= ParentWindow_PropertyChanged;
			this.parentWindow.SizeChanged -= Parent_SizeChanged;
			this.parentWindow = null;
		}

		this.parentWindow = parentWindow;

		// A non-dynamic popup still keeps the parent as its owner for Show, but never follows the
		// parent's moves or resizes.
		if (!isPositionDynamic || this.parentWindow == null)
			return;

		isParentWindowHooked = true;
		this.parentWindow.PropertyChanged += ParentWindow_PropertyChanged;
		this.parentWindow.PositionChanged += ParentWindow_PositionChanged;
		this.parentWindow.SizeChanged += Parent_SizeChanged;
	}

	/// <summary>
	/// Occurs when the parent window's position changes.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void ParentWindow_PositionChanged(object? sender, EventArgs e)
	{
		if (!isPositionDynamic)
			return;

		UpdatePlacement();
	}

	/// <summary>
	/// Occurs when a property of the parent window changes.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void ParentWindow_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (!isPositionDynamic)
			return;

		// Of the parent's properties, only flow direction changes the computed placement.
		if (e.Property != Visual.FlowDirectionProperty)
			return;

		UpdatePlacement();
	}

	/// <summary>
	/// Occurs when the parent window's size changes.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void Parent_SizeChanged(object? sender, SizeChangedEventArgs e)
	{
		// Placement runs at Send priority, after this handler returns but ahead of other queued
		// work.
		if (isPositionDynamic)
			Dispatcher.UIThread.InvokeAsync(UpdatePlacement, DispatcherPriority.Send);
	}

	/// <summary>
	/// Shows the popup window docked to the specified side, or covering the target element when no side is given.
	/// </summary>
	/// <param name="dock"></param>
	private void Show(Dock? dock)
	{
		this.dock = dock;

		// Always update placement before updating visibility
		UpdatePlacement();

		// Showing with an owner keeps the popup above that window.
		if (parentWindow != null) Show(parentWindow);
		else Show();
	}

	/// <summary>
	/// Arranges the window and, on Linux, reapplies the position.
	/// </summary>
	/// <param name="finalRect"></param>
	protected override void ArrangeCore(Rect finalRect)
	{
		base.ArrangeCore(finalRect);

		// On Linux, Position is assigned to itself after every arrange so the platform window
		// picks up the position again.
		if (OperatingSystem.IsLinux())
			Position = Position;
	}

	/// <summary>
	/// Gets the adjustment to the target element's bounds that is used when the window is not docked.
	/// </summary>
	/// <returns>The offset.</returns>
	public Thickness GetOffset()
	{
		return offset;
	}

	/// <summary>
	/// Sets the adjustment to the target element's bounds that is used when the window is not docked.
	/// </summary>
	/// <param name="offset"></param>
	public void SetOffset(Thickness offset)
	{
		this.offset = offset;
	}

	/// <summary>
	/// Unhooks the parent window's events when closing.
	/// </summary>
	/// <param name="e"></param>
	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);

		HookParentWindow(null);
		// Releasing the child lets it be placed in another parent after the window closes.
		Child = null;
	}

	/// <summary>
	/// Updates the size and position of the window relative to the target element and updates the layout transform as required.
	/// </summary>
	public void UpdatePlacement()
	{
		// A hidden target leaves the window where it is.
		if (targetElement == null || !targetElement.IsVisible)
			return;

		var child = this.Child;
		// A missing child gives zero width and height, so a docked popup collapses along the
		// docking axis.
		var childWidth = child?.Width ?? 0d;
		var childHeight = child?.Height ?? 0d;

		var targetBounds = targetElement.Bounds;
		Point position;
		Size size;
		switch (dock) {
			case Dock.Left:
				position = new Point(0, 0);
				size = new Size(childWidth, targetBounds.Height);
				break;
			case Dock.Bottom:
				// For example, a 400x300 target with a 50-high child gives position (0,250) and
				// size 400x50.
				position = new Point(0, targetBounds.Height - childHeight);
				size = new Size(targetBounds.Width, childHeight);
				break;
			case Dock.Right:
				position = new Point(targetBounds.Width - childWidth, 0);
				size = new Size(childWidth, targetBounds.Height);
				break;
			case Dock.Top:
				position = new Point(0, 0);
				size = new Size(targetBounds.Width, childHeight);
				break;
			default:
				// Cover the target element, adjusted by the offset
				var thickness = GetOffset();
				// For example, an offset of (4,2,4,2) on a 100x50 target gives position (-4,-2)
				// and size 108x54.
				position = new Point(-thickness.Left, -thickness.Top);
				size = new Size(targetBounds.Width + thickness.Left + thickness.Right, targetBounds.Height + thickness.Top + thickness.Bottom);
				break;
		}

		// Under right-to-left flow the anchor moves by the rect's width, e.g. X 0 with width 120
		// becomes 120.
		if (targetElement.FlowDirection == FlowDirection.RightToLeft)
			position = position.WithX(position.X + size.Width);

		// Get the render scale of the target element within its top level
		var identityScale = new Size(1d, 1d);
		var renderScale = identityScale;
		var topLevel = TopLevel.GetTopLevel(targetElement);
		if (topLevel != null) {
			// The scale is measured by mapping a unit square into the top level. A 1.5 zoom maps
			// (1,1) to (1.5,1.5). Abs keeps flipped axes positive.
			var matrix = targetElement.TransformToVisual(topLevel);
			if (matrix.HasValue) {
				var unitRect = new Rect(new Point(0, 0), identityScale);
				var scaledRect = new Rect(matrix.Value.Transform(unitRect.TopLeft), matrix.Value.Transform(unitRect.BottomRight));
				renderScale = new Size(Math.Abs(scaledRect.Size.Width), Math.Abs(scaledRect.Size.Height));
			}
		}

		// A scale close to 1 drops the transform instead of applying a near-identity one.
		if (renderScale.NearlyEquals(identityScale))
			layoutTransformControl.LayoutTransform = null;
		else {
			// Window size follows the content scale, e.g. 200x40 at 1.5 becomes 300x60.
			size = new Size(size.Width * renderScale.Width, size.Height * renderScale.Height);
			layoutTransformControl.LayoutTransform = new ScaleTransform(renderScale.Width, renderScale.Height);
		}

		Width = size.Width;
		Height = size.Height;

		var screenPosition = targetElement.PointToScreen(position);

		// When screens use different scaling, the position can only be set once the scaling change has been processed
		var hasMixedScaling = false;
		if (!this.IsLoaded) {
			var screens = Screens.All;
			if (screens.Count > 1) {
				// Every screen is compared with the first. A single screen never counts as mixed.
				var scaling = screens[0].Scaling;
				hasMixedScaling = !screens.All(x => x.Scaling == scaling);
			}
		}

		if (!hasMixedScaling) {
			Position = screenPosition;
			return;
		}

		// Content stays hidden at the origin until the deferred callback moves the window and
		// shows it again.
		this.layoutTransformControl.IsVisible = false;
		Position = PixelPoint.Origin;

		Dispatcher.UIThread.InvokeAsync(() => {
			Position = screenPosition;
			this.layoutTransformControl.IsVisible = true;
		});
	}

	/// <summary>
	/// Shows the popup window docked to the specified side of the target element.
	/// </summary>
	/// <param name="dock"></param>
	public void DockTo(Dock dock)
	{
		Show(new Dock?(dock));
	}

	/// <summary>
	/// Shows the popup window covering the target element.
	/// </summary>
	public void Undock()
	{
		// A null dock selects the default branch, where the popup covers the target.
		Show(default(Dock?));
	}
}
