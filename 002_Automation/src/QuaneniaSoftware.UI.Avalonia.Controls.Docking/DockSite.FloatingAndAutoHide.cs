using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Rendering;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore
{
	#region Properties

	/// <summary>
	/// Gets or sets the <see cref="ContextContentAlignment"/> of context controls that appear in the <see cref="ToolWindow"/> instances' title bars.
	/// </summary>
	/// <value>The <see cref="ContextContentAlignment"/> of context controls that appear in the <see cref="ToolWindow"/> instances' title bars.</value>
	public ContextContentAlignment ToolWindowsTitleBarContextContentAlignment
	{
		get => GetValue(ToolWindowsTitleBarContextContentAlignmentProperty);
		set => SetValue(ToolWindowsTitleBarContextContentAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> that is applied to the <see cref="ToolWindow"/> tab items for <see cref="DockSite"/> in the entire application.
	/// </summary>
	/// <value>The <see cref="ControlTheme"/> that is applied to the <see cref="ToolWindow"/> tab items for <see cref="DockSite"/> in the entire application.</value>
	public global::Avalonia.Styling.ControlTheme? ToolWindowTabItemContainerTheme
	{
		get => GetValue(ToolWindowTabItemContainerThemeProperty);
		set => SetValue(ToolWindowTabItemContainerThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets whether dragging behavior should show float previews.
	/// </summary>
	/// <value>
	/// <c>true</c> to use drag float previews; otherwise, <c>false</c>.
	/// </value>
	public bool UseDragFloatPreviews
	{
		get => GetValue(UseDragFloatPreviewsProperty);
		set => SetValue(UseDragFloatPreviewsProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="UseHostedFloatingWindows"/> setting.
	/// </summary>
	/// <value>The <see cref="UseHostedFloatingWindows"/> setting.</value>
	public bool UseHostedFloatingWindows
	{
		get => GetValue(UseHostedFloatingWindowsProperty);
		set => SetValue(UseHostedFloatingWindowsProperty, value);
	}

	/// <summary>
	/// Gets or sets whether to use hosted <c>Popup</c> controls.
	/// </summary>
	/// <value>
	/// <c>true</c> to use hosted popups; otherwise, <c>false</c>.
	/// </value>
	public bool UseHostedPopups
	{
		get => GetValue(UseHostedPopupsProperty);
		set => SetValue(UseHostedPopupsProperty, value);
	}

	#endregion

	#region Methods

	/// <summary>
	/// Puts a floating window into the host panel on top of all others. It throws on null, does
	/// nothing without a host panel, and adding the same window again leaves its z-order unchanged.
	/// </summary>
	internal void AttachFloatingWindow(FloatingWindowControl window)
	{
		if (window == null)
			throw new ArgumentNullException(nameof(window));
		
		var overlayHostPanel = HostPanel;
		if (overlayHostPanel == null)
			return;
		
		// Add the window if it isn't already added
		if (!overlayHostPanel.Children.Contains(window))
		{
			// AssignFloatingZOrder(null) renumbers the existing windows 1..n and returns n+1, the
			// top slot. For example, windows at 4, 9 and 2 become 2, 3 and 1, and the new window
			// gets 4.
			window.ZIndex = AssignFloatingZOrder(null);
			overlayHostPanel.Children.Add(window);
		}
	}

	/// <summary>
	/// Replacing the host panel empties the old one first, so floating windows and the drag preview
	/// are never left in a panel the site no longer tracks.
	/// </summary>
	private Panel? HostPanel
	{
		get => adornmentHost;
		set
		{
			if (adornmentHost != null)
			{
				// This must run while adornmentHost still points at the old panel. The DragPreview
				// setter removes the preview from HostPanel, and clearing dragSession stops it
				// being treated as already added.
				DragPreview = null;
				adornmentHost.Children.Clear();
			}

			adornmentHost = value;
		}
	}

	/// <summary>
	/// Keeps the floating window that holds the active window's dock host on top. It does nothing
	/// unless floating windows are hosted and at least one exists.
	/// </summary>
	private void ArrangeFloatingWindows()
	{
		if (!ShouldHostFloatingWindows())
			return;

		var overlayHostPanel = PART_FloatingWindowsPanelOrNull();
		if (overlayHostPanel == null || !overlayHostPanel.Children.Any())
			return;

		var dockHost = ActiveWindow?.DockHost;
		if (dockHost != null && dockHost.IsFloating())
		{
			var ancestorOfType = dockHost.FindAncestorOfType<FloatingWindowControl>();
			if (ancestorOfType != null)
				AssignFloatingZOrder(ancestorOfType);
		}
	}

	private Panel? PART_FloatingWindowsPanelOrNull() => HostPanel;

	internal void BringFloatingWindowToFront(FloatingWindowControl window)
	{
		AssignFloatingZOrder(window);
	}

	/// <summary>
	/// The sequence is deferred. It reflects the panel's children when enumerated, and it is empty
	/// when there is no host panel.
	/// </summary>
	internal IEnumerable<FloatingWindowControl> GetFloatingWindows()
	{
		var overlayHostPanel = HostPanel;
		return overlayHostPanel?.Children.OfType<FloatingWindowControl>()
			?? Enumerable.Empty<FloatingWindowControl>();
	}

	/// <summary>
	/// Holds at most one preview in the host panel. Setting a new value removes the old preview
	/// before adding the new one.
	/// </summary>
	internal DockGuideOverlay? DragPreview
	{
		get => dragSession;
		set
		{
			if (dragSession == value)
				return;
			
			var overlayHostPanel = HostPanel;
			if (dragSession != null)
			{
				if (overlayHostPanel != null && overlayHostPanel.Children.Contains(dragSession))
					overlayHostPanel.Children.Remove(dragSession);
			}

			dragSession = value;
			if (dragSession == null || overlayHostPanel == null)
				return;

			// A preview already in the panel keeps its current position and size.
			if (overlayHostPanel.Children.Contains(dragSession))
				return;

			// Floating windows are numbered upward from 1 by AssignFloatingZOrder, so 10000 keeps
			// the preview above them.
			dragSession.ZIndex = 10000;

			var targetDockHost = dragSession.TargetDockHost();
			if (targetDockHost != null)
			{
				// When no transform to the panel exists, the preview is placed at the panel's
				// origin. It is still sized to the target dock host.
				var topLeft = default(Point);
				var transform = targetDockHost.TransformToVisual(overlayHostPanel);
				if (transform.HasValue)
					topLeft = transform.Value.Transform(default(Point));

				Canvas.SetLeft(dragSession, topLeft.X);
				Canvas.SetTop(dragSession, topLeft.Y);
				dragSession.Width = targetDockHost.Bounds.Width;
				dragSession.Height = targetDockHost.Bounds.Height;
			}

			overlayHostPanel.Children.Add(dragSession);
		}
	}

	/// <summary>
	/// Gets the client bounds of the container used for floating windows.
	/// </summary>
	/// <returns>A <see cref="Rect"/> representing the client bounds of the container used for floating windows.</returns>
	internal Rect GetDragBounds()
	{
		// Update floating window bounds if invalidated
		if (!lastDragBounds.HasValue)
		{
			// Determine the panel container used for floating windows
			Control floatingWindowContainer = HostedFloatingWindowContainer ?? this;

			// Use the content of a window container
			if (floatingWindowContainer is Window w)
				floatingWindowContainer = w.Content as Control ?? this;
			
			// Make sure that we can transform to the terms of this visual
			if (floatingWindowContainer.IsVisualAncestorOf(this))
			{
				// Expresses the container's top-left in this control's coordinates, so the cached
				// rectangle and this control's own points share one coordinate space.
				var transform = floatingWindowContainer.TransformToVisual(this);
				var topLeftContainer = transform.HasValue ? transform.Value.Transform(default(Point)) : default(Point);

				// Store the bounds in the terms of this visual
				lastDragBounds = new Rect(topLeftContainer, floatingWindowContainer.Bounds.Size);
			}
			else
				lastDragBounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
		}

		// Return stored floating window bounds
		return lastDragBounds.Value;
	}

	/// <summary>
	/// Forces the next GetDragBounds call to measure again. Nothing else refreshes the cached
	/// rectangle.
	/// </summary>
	internal void ClearDragBounds() => lastDragBounds = null;

	internal bool ContainsFloatingWindow(FloatingWindowControl window)
	{
		if (window == null)
			throw new ArgumentNullException(nameof(window));
		
		var floatingWindowsPanel = HostPanel;
		if (floatingWindowsPanel == null)
			return false;
		
		return floatingWindowsPanel.Children.Contains(window);
	}

	/// <summary>
	/// Gives firstWindow a ZIndex one below secondWindow's, shifting the windows between them, when
	/// the ZIndex values are consecutive. For example, with ZIndex 1..5, first at index 1 and
	/// second at index 4, the order becomes 1, 2, 3, first = 4, second = 5.
	/// </summary>
	internal void ReorderFloatingWindow(FloatingWindowControl firstWindow, FloatingWindowControl secondWindow)
	{
		// Null windows, a missing panel, or a window that is not in the panel leave every ZIndex
		// unchanged.
		if (firstWindow == null || secondWindow == null)
			return;
		
		var floatingWindowsPanel = HostPanel;
		if (floatingWindowsPanel == null)
			return;
		
		var sortedWindows = floatingWindowsPanel.Children.OfType<FloatingWindowControl>().OrderBy(s => s.ZIndex).ToArray();
		var firstIndex = Array.IndexOf(sortedWindows, firstWindow);
		var secondIndex = Array.IndexOf(sortedWindows, secondWindow);
		
		if (firstIndex == -1 || secondIndex == -1)
			return;

		if (firstIndex <= secondIndex)
		{
			// Windows that are already adjacent, or the same window passed twice, need no change.
			if (firstIndex < secondIndex - 1)
			{
				var zIndex = sortedWindows[secondIndex].ZIndex;
				sortedWindows[firstIndex].ZIndex = --zIndex;
				for (var windowIndex = secondIndex - 1; windowIndex > firstIndex; --windowIndex)
					sortedWindows[windowIndex].ZIndex = --zIndex;
			}
		}
		else
		{
			var zIndex = sortedWindows[firstIndex].ZIndex;
			
			for (var windowIndex = firstIndex - 1; windowIndex >= secondIndex; --windowIndex)
				sortedWindows[windowIndex].ZIndex = --zIndex;
			sortedWindows[firstIndex].ZIndex = --zIndex;
		}
	}

	private void RefreshFloatingWindows()
	{
		if (!ShouldHostFloatingWindows())
			return;

		foreach (var window in GetFloatingWindows())
			window?.Refresh();
	}

	internal void RemoveFloatingWindow(FloatingWindowControl window)
	{
		if (window == null)
			throw new ArgumentNullException(nameof(window));
		
		var floatingWindowsPanel = HostPanel;
		if (floatingWindowsPanel == null)
			return;
		
		floatingWindowsPanel.Children.Remove(window);
	}

	/// <summary>
	/// Renumbers every floating window 1..n, keeping their relative order, and puts newWindow last
	/// so it ends on top. Returns the next free value: n+1, or 1 when there is no panel.
	/// </summary>
	private int AssignFloatingZOrder(FloatingWindowControl? newWindow)
	{
		var zIndex = 1;
		var overlayHostPanel = HostPanel;

		if (overlayHostPanel != null)
		{
			var floatingWindowControls = overlayHostPanel.Children.OfType<FloatingWindowControl>()
				.OrderBy(window => window == newWindow ? int.MaxValue : window.ZIndex)
				.ToArray();

			foreach (var window in floatingWindowControls)
				window.ZIndex = zIndex++;
		}

		return zIndex;
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets a container used for hosted floating windows.
	/// </summary>
	/// <value>
	/// A container used for hosted floating windows.
	/// </value>
	public Control? HostedFloatingWindowContainer
	{
		get => GetValue(HostedFloatingWindowContainerProperty);
		set => SetValue(HostedFloatingWindowContainerProperty, value);
	}

	/// <summary>
	/// Gets the number of seconds of delay used before inactive floating windows fade.
	/// </summary>
	/// <value>
	/// The number of seconds of delay used before inactive floating windows fade.
	/// </value>
	public double InactiveFloatingWindowFadeDelay
	{
		get => GetValue(InactiveFloatingWindowFadeDelayProperty);
		set => SetValue(InactiveFloatingWindowFadeDelayProperty, value);
	}

	/// <summary>
	/// Gets the time it takes for inactive floating windows to fade.
	/// </summary>
	/// <value>
	/// The number of seconds it takes for inactive floating windows to fade.
	/// </value>
	public double InactiveFloatingWindowFadeDuration
	{
		get => GetValue(InactiveFloatingWindowFadeDurationProperty);
		set => SetValue(InactiveFloatingWindowFadeDurationProperty, value);
	}

	/// <summary>
	/// Gets the maximum opacity of floating windows that have faded due to inactivity.
	/// </summary>
	/// <value>
	/// The maximum opacity of floating windows that have faded due to inactivity.
	/// </value>
	public double InactiveFloatingWindowFadeOpacity
	{
		get => GetValue(InactiveFloatingWindowFadeOpacityProperty);
		set => SetValue(InactiveFloatingWindowFadeOpacityProperty, value);
	}

	/// <summary>
	/// Gets or sets if inactive floating windows fade after some time.
	/// </summary>
	/// <value>
	/// <c>true</c> if inactive floating windows fade after some time; otherwise, <c>false</c>.
	/// </value>
	public bool IsInactiveFloatingWindowFadeEnabled
	{
		get => GetValue(IsInactiveFloatingWindowFadeEnabledProperty);
		set => SetValue(IsInactiveFloatingWindowFadeEnabledProperty, value);
	}

	#endregion

	#region Methods

	/// <summary>
	/// Returns the first <see cref="ToolWindow"/> in the container whose AutoHidePopup is open
	/// </summary>
	/// <value>
	/// The <see cref="ToolWindow"/> whose AutoHidePopup is open, or <c>null</c> if none exists.
	/// </value>
	internal ToolWindow? AutoHidePopupToolWindow => GetAllDockHosts().Select(dockHost => dockHost?.AutoHidePopupToolWindow).FirstOrDefault(foundToolWindow => foundToolWindow != null);

	/// <summary>
	/// Closes any open auto-hide <c>Popup</c> controls that are in use.
	/// </summary>
	/// <param name="animated"><c>true</c> to animate the behavior of the popup; otherwise, <c>false</c>.</param>
	internal void CloseAutoHidePopups(bool animated)
	{
		foreach (var popup in GetAllDockHosts())
			if (popup != null && popup.IsAutoHidePopupOpen)
				popup.CloseAutoHidePopup(animated, false);
	}

	/// <summary>
	/// Indicates whether the specified <see cref="ToolWindow"/> was not marked within the last 250 milliseconds, and clears the mark.
	/// </summary>
	/// <param name="toolWindow">The <see cref="ToolWindow"/> to check.</param>
	/// <returns><c>false</c> if <paramref name="toolWindow"/> was marked within the last 250 milliseconds; otherwise, <c>true</c>.</returns>
	internal bool ConsumeAutoHideSuppression(ToolWindow? toolWindow)
	{
		// The result is false only when the same tool window was marked less than 250 ms ago. For
		// example, a mark at t and a consume at t+200 ms returns false, while t+300 ms returns
		// true.
		bool result;
		
		if (toolWindow != null && instanceId == toolWindow.UniqueId)
		{
			var now = DateTime.Now;
			var diff = now.Subtract(lastUpdateTime);
			result = diff.TotalMilliseconds < 250.0;
		}
		else
		{
			result = false;
		}
		
		// The mark is cleared on every call, whether it matched or not. Each mark can therefore
		// suppress at most once.
		instanceId = Guid.Empty;
		return !result;
	}

	private void MarkAutoHideSuppression(ToolWindow? closedToolWindow)
	{
		// With hosted popups, or no window, the mark is cleared instead. Suppression then only
		// ever applies to non-hosted popups.
		if (closedToolWindow == null || ShouldHostPopups())
		{
			instanceId = Guid.Empty;
		}
		else
		{
			instanceId = closedToolWindow.UniqueId;
			lastUpdateTime = DateTime.Now;
		}
	}

	private void UpdateToolWindows()
	{
		foreach (var toolWindow in ToolWindows)
			toolWindow.RefreshState();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets the <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the bottom.
	/// </summary>
	/// <value>The <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the bottom.</value>
	public ToolWindowContainerCollection AutoHideBottomContainers => dockHost?.AutoHideBottomContainers ?? autoHideBottomContainers;

	/// <summary>
	/// Gets the <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the left.
	/// </summary>
	/// <value>The <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the left.</value>
	public ToolWindowContainerCollection AutoHideLeftContainers => dockHost?.AutoHideLeftContainers ?? autoHideLeftContainers;

	/// <summary>
	/// Gets or sets whether each tool window container automatically hides in place.
	/// </summary>
	/// <value>
	/// <c>true</c> to automatically hide in place; otherwise, <c>false</c>.
	/// </value>
	public bool AutoHidePerContainer
	{
		get => GetValue(AutoHidePerContainerProperty);
		set => SetValue(AutoHidePerContainerProperty, value);
	}

	/// <summary>
	/// Gets or sets the time it takes for AutoHide popup panels to close.
	/// </summary>
	/// <value>The number of seconds it takes for AutoHide popup panels to close.</value>
	public double AutoHidePopupCloseAnimationDuration
	{
		get => GetValue(AutoHidePopupCloseAnimationDurationProperty);
		set => SetValue(AutoHidePopupCloseAnimationDurationProperty, value);
	}

	/// <summary>
	/// Gets or sets the animated delay that is used when closing AutoHide popup panels.
	/// </summary>
	/// <value>The animated delay that is used when closing AutoHide popup panels.</value>
	public double AutoHidePopupCloseDelay
	{
		get => GetValue(AutoHidePopupCloseDelayProperty);
		set => SetValue(AutoHidePopupCloseDelayProperty, value);
	}

	/// <summary>
	/// Gets or sets the time it takes for AutoHide popup panels to open.
	/// </summary>
	/// <value>The number of seconds it takes for AutoHide popup panels to open.</value>
	public double AutoHidePopupOpenAnimationDuration
	{
		get => GetValue(AutoHidePopupOpenAnimationDurationProperty);
		set => SetValue(AutoHidePopupOpenAnimationDurationProperty, value);
	}

	/// <summary>
	/// Gets or sets the animated delay that is used when opening an AutoHide popup panel.
	/// </summary>
	/// <value>The animated delay that is used when opening an AutoHide popup panel.</value>
	public double AutoHidePopupOpenDelay
	{
		get => GetValue(AutoHidePopupOpenDelayProperty);
		set => SetValue(AutoHidePopupOpenDelayProperty, value);
	}

	/// <summary>
	/// Gets or sets whether this <see cref="ToolWindow"/> popup panel will be displayed if the mouse hovers over the tab item.
	/// </summary>
	/// <value>
	/// <see langword="true" /> to enable display of the associated popup panel if the mouse hovers over the tab item; otherwise, <see langword="false"/>.
	/// </value>
	public bool AutoHidePopupOpensOnMouseHover
	{
		get => GetValue(AutoHidePopupOpensOnMouseHoverProperty);
		set => SetValue(AutoHidePopupOpensOnMouseHoverProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the right.
	/// </summary>
	/// <value>The <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the right.</value>
	public ToolWindowContainerCollection AutoHideRightContainers => dockHost?.AutoHideRightContainers ?? autoHideRightContainers;

	/// <summary>
	/// Gets or sets the data template used to display the content of the control.
	/// </summary>
	/// <value>The data template used to display the content of the control.</value>
	public IDataTemplate? AutoHideTabItemTemplate
	{
		get => GetValue(AutoHideTabItemTemplateProperty);
		set => SetValue(AutoHideTabItemTemplateProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the top.
	/// </summary>
	/// <value>The <see cref="ToolWindowContainerCollection" /> of <see cref="ToolWindow" /> objects that automatically hide to the top.</value>
	public ToolWindowContainerCollection AutoHideTopContainers => dockHost?.AutoHideTopContainers ?? autoHideTopContainers;

	/// <summary>
	/// Gets or sets whether tool windows are allowed to auto-hide.
	/// </summary>
	/// <value>
	/// <c>true</c> if tool windows are allowed to auto-hide; otherwise, <c>false</c>.
	/// </value>
	public bool CanToolWindowsAutoHide
	{
		get => GetValue(CanToolWindowsAutoHideProperty);
		set => SetValue(CanToolWindowsAutoHideProperty, value);
	}

	private static double GetFadeScale()
	{
		return OperatingSystem.IsLinux() ? 0.3 : 1.0;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Gets whether there is a drag controller in use.
	/// </summary>
	/// <returns><c>true</c> if there is a drag controller in use; otherwise, <c>false</c>.</returns>
	internal bool HasActiveDockView() => layoutRoot != null;

	/// <summary>
	/// Activates the drag controller in use, if any.
	/// </summary>
	internal void ReleaseDockView()
	{
		// Activates the current controller but keeps it in layoutRoot. The drag still counts as
		// active until HandleDrop clears it.
		var currentController = layoutRoot;
		
		if (currentController == null)
			return;
		
		currentController.Activate();
	}

	internal FloatingWindowDragController ResolveDockView(DockRequest request)
	{
		// Any drag still in progress is finished first, non-cancellable and with no fallback
		// action, before the new controller replaces it.
		HandleDrop(request, false, null);

		FloatingWindowDragController controller;
		// Only DockTargetBase and FloatingRequest requests are supported. Any other request type
		// throws.
		if (request is DockTargetBase target)
			controller = new DockDragHandler(this, target);
		else if (request is FloatingRequest floatingRequest)
			controller = new FloatingDockView(this, floatingRequest);
		else
			throw new InvalidOperationException();

		// The controller is stored before it activates and before WindowsDragging is raised. Code
		// reached from either step already sees HasActiveDockView as true.
		layoutRoot = controller;
		controller.ActivateDockSite();

		var foundDockHost = request?.DockHost;
		// WindowsDragging is raised only when the request carries a dock host. Its Cancel result
		// is not consulted here.
		if (foundDockHost != null)
			RaiseWindowsDragging(NodeSearch.FindAllNodes<DockingWindow>(foundDockHost, null).Select(entry => entry.Node()));

		return controller;
	}

	#endregion
}
