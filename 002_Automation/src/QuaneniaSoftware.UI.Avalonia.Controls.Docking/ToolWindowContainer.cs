/*
 * Adapts a group of tool windows to the dock site's tool window settings and turns title bar input
 * into docking actions. RefreshState pushes those settings onto the template parts and the tab
 * control; it runs after the template is applied, on attachment to the logical tree, when the dock
 * host or selected window changes, and when the dock host is invalidated. Title bar pointer events
 * form a small state machine. A press records the pending drag in titleBarPressedArgs, a move past
 * the threshold starts a drag, and a release or double-click cancels it. Buttons and menus always
 * act on the selected window.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System.Linq;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.LogicalTree;
using global::Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a container of tool windows, with a title bar and a tab for each window.
/// </summary>
public class ToolWindowContainer : DockingWindowContainerBase
{
	/// <summary>
	/// Example: a move of 3 by 2 units from the press point stays a click, while a move of 4 along
	/// either axis starts a drag.
	/// </summary>
	private const double DragThreshold = 4.0;

	private Button? autoHideButton;
	private Button? closeButton;
	private Button? optionsButton;
	private TitleBarPanel? titleBar;
	private Control? titleBarIcon;
	/// <summary>
	/// Non-null only while a left press on the title bar may still turn into a drag. It is cleared
	/// on release, on double-click and when the drag threshold is passed.
	/// </summary>
	private PointerPressedEventArgs? titleBarPressedArgs;
	private Point titleBarPressedPoint;

	/// <summary>
	/// Returns the side the container is auto-hidden at.
	/// </summary>
	/// <returns>The side, or <c>null</c> when the container is not auto-hidden.</returns>
	internal Dock? GetAutoHideSide()
		=> (this.State == DockingWindowState.AutoHide) ? this.DockHost?.GetToolWindowContainerDock(this) : null;

	/// <summary>
	/// Shows the title bar menu of the container, when the title bar of a floating window is hidden and the pointer is released on it.
	/// </summary>
	/// <returns><c>true</c> if the menu was shown; otherwise, <c>false</c>.</returns>
	internal bool HandleWindowPointerRelease() => this.ShowTitleBarMenu(DockingMenuKind.TitleBarContext, this, true);

	/// <inheritdoc/>
	internal override void NotifyDockHostInvalidated()
	{
		base.NotifyDockHostInvalidated();
		this.RefreshState();
	}

	/// <summary>
	/// Applies the tool window settings of the dock site to the title bar and tabs.
	/// </summary>
	internal void RefreshState()
	{
		var dockSite = this.DockSite;
		if (dockSite == null)
			return;

		// A container in a floating dock host never shows the auto-hide button, whatever the site
		// settings are.
		var isFloating = this.DockHost?.IsFloating() ?? false;
		if (this.titleBar != null)
			this.titleBar.IsVisible = dockSite.ToolWindowsHaveTitleBars;
		if (this.titleBarIcon != null)
			this.titleBarIcon.IsVisible = dockSite.ToolWindowsHaveTitleBarIcons;
		if (this.optionsButton != null)
			this.optionsButton.IsVisible = dockSite.ToolWindowsHaveOptionsButtons;
		if (this.autoHideButton != null)
			this.autoHideButton.IsVisible = dockSite.ToolWindowsHaveToggleAutoHideButtons && dockSite.CanToolWindowsAutoHide && !isFloating;
		// With no selected window the close button stays hidden.
		if (this.closeButton != null)
			this.closeButton.IsVisible = dockSite.ToolWindowsHaveCloseButtons && (this.SelectedWindow?.CanCloseResolved ?? false);

		if (this.TabControl is { } tabControl)
		{
			tabControl.TabStripPlacement = dockSite.ToolWindowsTabStripPlacement;
			tabControl.TabOverflowBehavior = dockSite.ToolWindowsTabOverflowBehavior;
			tabControl.HasTabIcons = dockSite.ToolWindowsHaveTabIcons;
			tabControl.CanTabsDrag = dockSite.CanToolWindowTabsDrag;
			tabControl.CanTabsCloseOnMiddleClick = dockSite.CanToolWindowsCloseOnMiddleClick;
			// A null theme leaves the current item container theme in place rather than clearing
			// it.
			if (dockSite.ToolWindowTabItemContainerTheme is { } itemContainerTheme)
				tabControl.ItemContainerTheme = itemContainerTheme;
		}

		// This calls the base notification directly; calling the override would call RefreshState
		// again and recurse without end.
		base.NotifyDockHostInvalidated();
	}

	/// <inheritdoc/>
	private protected override MenuFlyout CreateTabContextMenu(DockSite dockSite, DockingWindow window)
		=> dockSite.CreateBasicWindowMenu(window);

	/// <inheritdoc/>
	private protected override bool IsSingleTabHidden()
		=> this.DockSite?.ToolWindowsSingleTabLayoutBehavior == SingleTabLayoutBehavior.Hide;

	/// <inheritdoc/>
	private protected override bool HasDockGuides => (this.State == DockingWindowState.Docked) && (this.Windows.Count > 0);

	/// <inheritdoc/>
	private protected override bool IsOverTitleBar(Point point)
	{
		// A hidden title bar, for example when the site turns title bars off, never counts as a
		// hit.
		if ((this.titleBar == null) || !this.titleBar.IsEffectivelyVisible)
			return false;

		// Maps the title bar's origin into container coordinates. The result is null when the two
		// share no visual tree, and then the point is treated as a miss.
		var position = this.titleBar.TranslatePoint(default, this);
		return position.HasValue && new Rect(position.Value, this.titleBar.Bounds.Size).Contains(point);
	}

	/// <inheritdoc/>
	private protected override void OnDockHostChanged() => this.RefreshState();

	/// <inheritdoc/>
	private protected override void OnSelectedWindowChanged() => this.RefreshState();

	/// <inheritdoc/>
	private protected override bool SupportsDrop(DockHost? draggedDockHost, bool attach)
	{
		// Auto-hidden and floating containers accept no drops. A null dragged host is accepted
		// without further checks.
		if (this.State != DockingWindowState.Docked)
			return false;
		if (draggedDockHost == null)
			return true;

		// Every window in the dragged host must be a tool window that allows attaching or docking,
		// depending on the kind of drop. A dragged host with no windows passes, since All is true
		// on an empty sequence.
		return NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, null)
			.Select(n => n.Node())
			.All(w => (w is ToolWindow) && (attach ? w.CanAttachResolved : w.CanDockResolved));
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		// Handlers come off the old parts first, so that re-templating leaves no handlers on
		// discarded parts and never subscribes twice.
		if (this.titleBar != null)
		{
			this.titleBar.PointerPressed -= this.OnTitleBarPointerPressed;
			this.titleBar.PointerMoved -= this.OnTitleBarPointerMoved;
			this.titleBar.PointerReleased -= this.OnTitleBarPointerReleased;
			this.titleBar.ContextRequested -= this.OnTitleBarContextRequested;
		}
		if (this.optionsButton != null)
			this.optionsButton.Click -= this.OnOptionsButtonClick;
		if (this.autoHideButton != null)
			this.autoHideButton.Click -= this.OnAutoHideButtonClick;
		if (this.closeButton != null)
			this.closeButton.Click -= this.OnCloseButtonClick;

		base.OnApplyTemplate(e);

		this.titleBar = e.NameScope.Find<TitleBarPanel>("PART_TitleBar");
		this.titleBarIcon = e.NameScope.Find<Control>("PART_TitleBarIcon");
		this.optionsButton = e.NameScope.Find<Button>("PART_OptionsButton");
		this.autoHideButton = e.NameScope.Find<Button>("PART_AutoHideButton");
		this.closeButton = e.NameScope.Find<Button>("PART_CloseButton");

		if (this.titleBar != null)
		{
			this.titleBar.PointerPressed += this.OnTitleBarPointerPressed;
			this.titleBar.PointerMoved += this.OnTitleBarPointerMoved;
			this.titleBar.PointerReleased += this.OnTitleBarPointerReleased;
			this.titleBar.ContextRequested += this.OnTitleBarContextRequested;
		}
		if (this.optionsButton != null)
			this.optionsButton.Click += this.OnOptionsButtonClick;
		if (this.autoHideButton != null)
			this.autoHideButton.Click += this.OnAutoHideButtonClick;
		if (this.closeButton != null)
			this.closeButton.Click += this.OnCloseButtonClick;

		// The newly found parts receive the current site settings at once.
		this.RefreshState();
	}

	/// <inheritdoc/>
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnAttachedToLogicalTree(e);
		this.RefreshState();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new ToolWindowContainerAutomationPeer(this);

	/// <summary>
	/// This goes through the window's command, so the per-container auto-hide rule and CanExecute
	/// logic apply. A selected window that is not a tool window is ignored.
	/// </summary>
	private void OnAutoHideButtonClick(object? sender, RoutedEventArgs e)
		=> (this.SelectedWindow as ToolWindow)?.AutoHideCommand.Execute(null);

	private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
	{
		var window = this.SelectedWindow;
		if (window == null)
			return;

		// With ClosePerContainer every window in the container closes, not just the selected one.
		if (this.DockSite?.ClosePerContainer ?? false)
			window.CloseAllInContainerCommand.Execute(null);
		else
			window.Close();
	}

	private void OnOptionsButtonClick(object? sender, RoutedEventArgs e)
		=> this.ShowTitleBarMenu(DockingMenuKind.Options, this.optionsButton!, false);

	/// <summary>
	/// The event is marked handled only when a menu actually opened, so an empty or missing menu
	/// lets the request keep routing.
	/// </summary>
	private void OnTitleBarContextRequested(object? sender, ContextRequestedEventArgs e)
		=> e.Handled = this.ShowTitleBarMenu(DockingMenuKind.TitleBarContext, this.titleBar!, true);

	private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		// Only the left button activates, toggles floating or arms a drag.
		if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		this.SelectedWindow?.Activate(true);
		// A double-click drops any pending drag so the second press cannot start one.
		if (e.ClickCount == 2)
		{
			this.titleBarPressedArgs = null;
			this.ToggleFloating();
		}
		else
		{
			this.titleBarPressedArgs = e;
			this.titleBarPressedPoint = e.GetPosition(this);
		}
		e.Handled = true;
	}

	private void OnTitleBarPointerMoved(object? sender, PointerEventArgs e)
	{
		var pressedArgs = this.titleBarPressedArgs;
		if (pressedArgs == null)
			return;

		// Compared in container coordinates against the press point recorded earlier.
		var delta = e.GetPosition(this) - this.titleBarPressedPoint;
		if ((System.Math.Abs(delta.X) < DragThreshold) && (System.Math.Abs(delta.Y) < DragThreshold))
			return;

		// This is cleared before the checks, so each press tries to start a drag at most once even
		// when floating is not allowed.
		this.titleBarPressedArgs = null;
		var dockSite = this.DockSite;
		// At least one window must be able to float for the container to be dragged.
		if ((dockSite == null) || !this.Windows.Any(w => w.CanFloatResolved))
			return;

		// The grab point relative to the container's top-left is passed on, so the dragged window
		// keeps the pointer at the same spot.
		var offset = (Vector)this.titleBarPressedPoint;
		// A screen point can only be computed while the container is attached to a visual root.
		PixelPoint? screenPoint = (this.GetVisualRoot() != null) ? this.PointToScreen(this.titleBarPressedPoint) : null;

		// A container that is the whole content of a floating dock host moves its window
		if ((this.DockHost is { } dockHost) && dockHost.IsFloating() && (dockHost.Child == this))
			dockHost.BeginDrag(offset, pressedArgs, screenPoint);
		else
			dockSite.CreateDockSiteAdapter().BeginToolContainerDrag(this, offset, pressedArgs, screenPoint);
	}

	private void OnTitleBarPointerReleased(object? sender, PointerReleasedEventArgs e)
		=> this.titleBarPressedArgs = null;

	private bool ShowTitleBarMenu(DockingMenuKind kind, Control target, bool showAtPointer)
	{
		// Menus are only shown for a selected tool window that has a dock site.
		if ((this.SelectedWindow is not ToolWindow toolWindow) || (toolWindow.DockSite is not { } dockSite))
			return false;

		// Handlers of the menu-opening event may change the menu or return null, and a null or
		// empty menu is not shown.
		var menu = RaiseMenuOpening(kind, toolWindow, dockSite.CreateToolWindowMenu(toolWindow));
		if ((menu == null) || !menu.Items.Any())
			return false;

		// Context menus open at the pointer, while the options button drops its menu below its
		// left edge.
		menu.Placement = showAtPointer ? PlacementMode.Pointer : PlacementMode.BottomEdgeAlignedLeft;
		menu.ShowAt(target, showAtPointer);
		return true;
	}

	private void ToggleFloating()
	{
		var window = this.SelectedWindow;
		var dockHost = this.DockHost;
		if ((window == null) || (dockHost == null))
			return;

		// A docked container floats all its windows. A floating one either toggles maximized or
		// docks all its windows back, depending on the site's double-click mode.
		if (!dockHost.IsFloating())
		{
			window.FloatAllInContainerCommand.Execute(null);
		}
		else if (this.DockSite?.FloatingToolWindowContainerTitleBarDoubleClickMode == FloatingWindowTitleBarDoubleClickMode.ToggleMaximized)
		{
			dockHost.FloatingWindowState = (dockHost.FloatingWindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
		}
		else
		{
			this.DockSite?.CreateDockSiteAdapter().PlaceWindowsWithState(this.Windows.ToList(), DockingWindowState.Docked, null);
		}
	}
}
