#define CODE_ANALYSIS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore
{
	/// <summary>
	/// Returns the dock host identified by <paramref name="dockHostId"/>.
	/// </summary>
	/// <param name="dockHostId">The persistent ID of the dock host to look for.</param>
	/// <returns>The dock host with the ID; otherwise, a new dock host.</returns>
	internal DockHost GetOrCreateDockHost(Guid dockHostId) {
		// An empty ID always produces a new host, and the empty ID is not assigned to it.
		if (dockHostId == Guid.Empty)
			return AddDockHost();

		// Only floating dock hosts are searched for the ID.
		var dockHost = floatingDockHosts.FirstOrDefault(dh => dh.UniqueId == dockHostId);
		if (dockHost is null) {
			dockHost = AddDockHost();
			// The new host takes the requested ID so that the persisted ID is kept.
			dockHost.UniqueId = dockHostId;
		}

		return dockHost;
	}

	/// <summary>
	/// Returns the request that places the provided <see cref="DockHost"/> at the specified point.
	/// </summary>
	/// <param name="dockHost">The <see cref="DockHost"/> being placed.</param>
	/// <param name="targetOverlayControl">The control the point is relative to.</param>
	/// <param name="point">The point.</param>
	/// <param name="isForDockingAdornmentBounds">
	/// A value indicating whether the request is for a preview of where a window would be placed.
	/// </param>
	/// <returns>The request.</returns>
	internal DockRequest ResolveDropTarget(DockHost dockHost, Control? targetOverlayControl = null, Vector point = default, bool isForDockingAdornmentBounds = false) {
		// When floating windows are hosted, locations are host-panel coordinates; otherwise they
		// are screen coordinates for a separate window.
		if (ShouldHostFloatingWindows())
			return CreateDockedTarget(dockHost, targetOverlayControl, point, isForDockingAdornmentBounds);

		return CreateWindowDropTarget(dockHost, targetOverlayControl, point, isForDockingAdornmentBounds);
	}

	private DockTargetBase CreateDockedTarget(DockHost dockHost, Control? targetOverlayControl, Vector point, bool isForDockingAdornmentBounds) {
		var hostPanel = HostPanel;

		if (targetOverlayControl != null) {
			if (hostPanel != null) {
				var transform = targetOverlayControl.TransformToVisual(hostPanel);
				// The overlay's origin within the host panel; if no transform exists, the origin
				// is used.
				var location = transform.HasValue ? transform.Value.Transform(default(Point)) : default;
				var bounds = new Rect(location, targetOverlayControl.Bounds.Size);

				dockHost.FloatingWindowLocation = new Point(bounds.X + point.X, bounds.Y + point.Y);
				dockHost.SetDragOffset(point);
				dockHost.FloatingWindowSize = new Size(bounds.Width, bounds.Height);
			}
			else {
				dockHost.FloatingWindowLocation = new Point(point.X, point.Y);
				dockHost.SetDragOffset(point);
				dockHost.FloatingWindowSize = targetOverlayControl.Bounds.Size;
			}
		}
		else if (dockHost.IsFloating() && (dockHost.Parent != null) && (dockHost.DockSite is { } dockSite) && (hostPanel != null)) {
			var transform = dockSite.TransformToVisual(hostPanel);
			var location = transform.HasValue ? transform.Value.Transform(new Point(point.X, point.Y)) : default;

			// The same placement as a floating window, but in host-panel coordinates: centered on
			// the pointer horizontally and 10 above it.
			dockHost.FloatingWindowLocation = new Point(location.X - Math.Round(dockHost.FloatingWindowSize.Width / 2d), location.Y - 10d);
			dockHost.SetDragOffset(point);
		}
		else if ((hostPanel != null) && !dockHost.FloatingWindowLocation.HasValue) {
			// Center within the host panel
			var size = dockHost.FloatingWindowSize;
			// Centering happens only once a size is known. A 300-wide window in an 800-wide panel
			// gets X 250; a window wider than the panel is clamped to 0.
			if ((size.Width > 0d) && (size.Height > 0d)) {
				dockHost.FloatingWindowLocation = new Point(
					Math.Max(0d, Math.Round((hostPanel.Bounds.Width - size.Width) / 2d)),
					Math.Max(0d, Math.Round((hostPanel.Bounds.Height - size.Height) / 2d)));
			}
		}

		if (isForDockingAdornmentBounds)
			return new FloatPreviewHost(dockHost);

		return new HostedFloatingWindowHost(dockHost);
	}

	internal DockSiteCoordinator CreateDockSiteAdapter()
		=> new(this);

	private FloatingRequest CreateWindowDropTarget(DockHost dockHost, Control? targetOverlayControl, Vector point, bool isForDockingAdornmentBounds) {
		if (targetOverlayControl != null) {
			// Mirror the point when the overlay flows right to left
			var localPoint = (targetOverlayControl.FlowDirection == FlowDirection.RightToLeft)
				? new Point(targetOverlayControl.Bounds.Width - point.X, point.Y)
				: new Point(point.X, point.Y);

			var screenPoint = targetOverlayControl.PointToScreen(localPoint);
			var size = targetOverlayControl.Bounds.Size;
			var unitSize = new Size(1d, 1d);
			var scale = unitSize;

			var topLevel = TopLevel.GetTopLevel(targetOverlayControl);
			if (topLevel != null) {
				var transform = targetOverlayControl.TransformToVisual(topLevel);
				if (transform.HasValue) {
					var matrix = transform.Value;
					var unitBounds = new Rect(new Point(0d, 0d), unitSize);
					// Mapping a 1×1 rect through the transform to the top level gives the
					// overlay's render scale. With a 2× layout transform, scale is 2×2, and a
					// 300×200 overlay becomes a 600×400 window.
					var transformedBounds = new Rect(matrix.Transform(unitBounds.TopLeft), matrix.Transform(unitBounds.BottomRight));
					scale = new Size(Math.Abs(transformedBounds.Size.Width), Math.Abs(transformedBounds.Size.Height));
				}
			}

			// NearlyEquals avoids treating floating-point noise around 1 as a real scale.
			if (!scale.NearlyEquals(unitSize)) {
				size = new Size(size.Width * scale.Width, size.Height * scale.Height);
				dockHost.SetValue(ThemeProperties.ScaleProperty, scale.Width, BindingPriority.LocalValue);
			}
			else
				dockHost.SetValue(ThemeProperties.ScaleProperty, unitSize.Width, BindingPriority.LocalValue);

			dockHost.FloatingWindowLocation = new Point(screenPoint.X, screenPoint.Y);
			dockHost.SetDragOffset(point);
			dockHost.FloatingWindowSize = size;
		}
		else if (dockHost.IsFloating() && (dockHost.Parent != null) && (dockHost.DockSite != null)) {
			var screenSize = dockHost.DockSite.SizeToScreen(dockHost.FloatingWindowSize);
			var screenPoint = dockHost.DockSite.PointToScreen(new Point(point.X, point.Y));
			// The window is centered horizontally on the pointer and placed 10 pixels above it. A
			// 300-pixel-wide window with the pointer at X 500 starts at X 350.
			var location = new PixelPoint(screenPoint.X - screenSize.Width / 2, screenPoint.Y - 10);

			dockHost.FloatingWindowLocation = new Point(location.X, location.Y);
			dockHost.SetDragOffset(point);
		}

		if (isForDockingAdornmentBounds)
			return new FloatingDropTarget(dockHost);

		FloatingWindowHostBase host = new FloatingWindowHost(dockHost);
		var chromedWindow = host.GetChromedWindow();
		if (chromedWindow != null) {
			InitializeFloatingWindow(chromedWindow);
			// Size syncing is turned on when either minimum dimension of the chromed window is
			// zero.
			host.SetSizeSynced((chromedWindow.MinWidth == 0d) || (chromedWindow.MinHeight == 0d));
		}

		return host;
	}

	internal static SplitContainer CreateSplitContainer(DockHost dockHost, Orientation orientation)
		=> new SplitContainer(dockHost) { Orientation = orientation };

	internal TabbedMdiContainer CreateTabbedContainerFor(DockHost dockHost) {
		var container = CreateTabbedMdiContainer();
		container.DockHost = dockHost;
		return container;
	}

	internal ToolWindowContainer CreateToolContainerFor(DockHost dockHost) {
		var container = CreateToolWindowContainer();
		container.DockHost = dockHost;
		return container;
	}

	internal void RemoveDockHost(DockHost dockHost) {
		if (floatingDockHosts.Contains(dockHost)) {
			var layout = dockHost.MdiHost;
			// The MDI host detaches from the dock host before the host leaves the floating list.
			layout?.DetachFromPrimaryDockHost();

			floatingDockHosts.Remove(dockHost);
		}

		if (PrimaryDockHost == dockHost)
			PrimaryDockHost = null;

		dockHost.DockSite = null;
	}

	/// <summary>
	/// Provides functionality for inheritors to use when constructing a <see cref="DockHost"/>.
	/// </summary>
	/// <returns>A <see cref="DockHost"/> instance.</returns>
	protected virtual DockHost CreateDockHost()
		=> new DockHost();

	/// <summary>
	/// Provides functionality for inheritors to use when constructing a <see cref="StandardMdiHost"/>.
	/// </summary>
	/// <returns>A <see cref="StandardMdiHost"/> instance.</returns>
	protected internal virtual StandardMdiHost CreateStandardMdiHost()
		=> new StandardMdiHost();

	/// <summary>
	/// Provides functionality for inheritors to use when constructing a <see cref="TabbedMdiContainer"/>.
	/// </summary>
	/// <returns>A <see cref="TabbedMdiContainer"/> instance.</returns>
	protected virtual TabbedMdiContainer CreateTabbedMdiContainer()
		=> new TabbedMdiContainer();

	/// <summary>
	/// Provides functionality for inheritors to use when constructing a <see cref="TabbedMdiHost"/>.
	/// </summary>
	/// <returns>A <see cref="TabbedMdiHost"/> instance.</returns>
	protected internal virtual TabbedMdiHost CreateTabbedMdiHost()
		=> new TabbedMdiHost();

	/// <summary>
	/// Provides functionality for inheritors to use when constructing a <see cref="ToolWindowContainer"/>.
	/// </summary>
	/// <returns>A <see cref="ToolWindowContainer"/> instance.</returns>
	protected virtual ToolWindowContainer CreateToolWindowContainer()
		=> new ToolWindowContainer();

	/// <summary>
	/// Provides functionality for inheritors to use when constructing a <see cref="Workspace"/>.
	/// </summary>
	/// <returns>A <see cref="Workspace"/> instance.</returns>
	protected internal virtual Workspace CreateWorkspace()
		=> new Workspace();

	/// <summary>
	/// Returns the title that should be used for a floating window containing the provided dock host.
	/// </summary>
	/// <param name="dockHost">The <see cref="DockHost"/> being floated.</param>
	/// <returns>A title; otherwise, <c>null</c>.</returns>
	protected internal virtual string? GetFloatingDockHostTitle(DockHost dockHost) {
		if (dockHost is null)
			return null;

		// The primary document title is used as a prefix
		var prefixTitle = dockHost.MdiHost?.PrimaryWindow?.Title;

		// A tool window title takes precedence only for single-window or single-container layouts.
		if (dockHost.LayoutKind is DockLayoutKind.SingleWindow or DockLayoutKind.SingleContainer) {
			// Use the selected tool window's title when there is one
			var toolTitle = dockHost.GetSelectedToolWindow()?.Title;
			if (!string.IsNullOrEmpty(toolTitle))
				return toolTitle;
		}

		var title = FloatingWindowTitle;
		if (string.IsNullOrEmpty(title))
			return prefixTitle;

		if (string.IsNullOrEmpty(prefixTitle))
			return title;

		// With prefix "Main", title "Tools" and no delimiter, the result is "Main Tools".
		return prefixTitle + (FloatingWindowTitleDelimiter ?? " ") + title;
	}

	/// <summary>
	/// Initializes the specified auto-hide popup window that can be used to host a content window.
	/// </summary>
	/// <param name="window">The <see cref="Window"/> instance being used for the auto-hide popup window.</param>
	protected internal virtual void InitializeAutoHidePopupWindow(Window window) { }

	/// <summary>
	/// Initializes the specified window that displays docking adornments.
	/// </summary>
	/// <param name="window">The <see cref="Window"/> instance being used for docking adornments.</param>
	protected internal virtual void InitializeDockingAdornmentWindow(Window window) { }

	/// <summary>
	/// Initializes the specified floating window.
	/// </summary>
	/// <param name="window">The <see cref="Window"/> instance being used as a floating window.</param>
	protected virtual void InitializeFloatingWindow(Window window) { }

	private void InsertContainers(IList<DockingWindow> containers, IList? items, int index, DockingWindowItemKind itemKind) {
		if ((items == null) || (items.Count < 1))
			return;

		// Iterate new items
		foreach (var item in items) {
			// See if we can use an existing docking container
			var container = item as DockingWindow;
			if ((container is null) || NeedsContainerOverride(item, itemKind)) {
				// pendingContainer is set only while TryAddItem is adding to the items source; at
				// all other times a new container is created.
				container = pendingContainer ?? CreateContainerForItemOverride(itemKind);
				container.DataContext = item;
			}
			else
				container.IsContainerForItem = true;

			PrepareContainerForItemOverride(container, item, itemKind);

			// A negative or past-the-end index, such as -1 when the event gives no position,
			// appends the container.
			if ((index < 0) || (index >= containers.Count))
				containers.Add(container);
			else
				containers.Insert(index, container);

			container.DockSite = this;

			// Advancing the index keeps multiple new items in their source order, e.g. items added
			// at 2 go to 2, 3, 4.
			index++;
		}
	}

	/// <summary>
	/// Applies the specified theme to the specified container if it is not <c>null</c>.
	/// </summary>
	/// <param name="item">The item for which the container was generated.</param>
	/// <param name="container">Element used to display the specified item.</param>
	/// <param name="theme">The control theme to apply.</param>
	public static void ApplyContainerTheme(object item, DockingWindow container, ControlTheme theme) {
		if (container is null)
			return;

		// The flag records that the dock site supplied the theme, so ClearContainerTheme removes
		// only themes applied here.
		container.SetIsThemeFromDockSite(theme != null);
		// Style priority lets a locally set theme on the container override this one.
		container.SetValue(StyledElement.ThemeProperty, theme, BindingPriority.Style);
	}

	/// <summary>
	/// Clears the theme that was applied to the specified container if it is not <c>null</c>.
	/// </summary>
	/// <param name="container">Element that the theme was applied to.</param>
	private static void ClearContainerTheme(DockingWindow container) {
		if (container is null)
			return;

		// A theme not applied by the dock site is left in place.
		if (!container.GetIsThemeFromDockSite())
			return;

		container.SetValue(StyledElement.ThemeProperty, (ControlTheme?)null, BindingPriority.Style);
		container.SetIsThemeFromDockSite(false);
	}

	private static void MoveContainer(IList<DockingWindow> containers, IList? items, int oldIndex, int newIndex) {
		// Abort if no items or the items are not within range
		if ((items == null) || (items.Count < 1))
			return;

		if ((oldIndex < 0) || (oldIndex >= containers.Count))
			return;

		if ((newIndex < 0) || (newIndex >= containers.Count))
			return;

		if (oldIndex == newIndex)
			return;

		// Only one item at a time is supported
		if (items.Count != 1)
			throw new NotSupportedException();

		// Move the container
		var container = containers[oldIndex];
		containers.RemoveAt(oldIndex);
		containers.Insert(newIndex, container);
	}

	private void RefreshDocuments() {
		RebuildDocuments();
	}

	private void OnDocumentsChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		switch (e.Action) {
			case NotifyCollectionChangedAction.Add:
				InsertContainers(documentContainers, e.NewItems, e.NewStartingIndex, DockingWindowItemKind.Document);
				break;
			case NotifyCollectionChangedAction.Move:
				MoveContainer(documentContainers, e.NewItems, e.OldStartingIndex, e.NewStartingIndex);
				break;
			case NotifyCollectionChangedAction.Remove:
				RemoveContainers(documentContainers, e.OldItems, e.OldStartingIndex, DockingWindowItemKind.Document);
				break;
			case NotifyCollectionChangedAction.Replace:
				ReplaceContainers(documentContainers, e.OldItems, e.NewItems, e.NewStartingIndex, DockingWindowItemKind.Document);
				break;
			case NotifyCollectionChangedAction.Reset:
				RebuildDocuments();
				break;
		}
	}

	/// <summary>
	/// Handles when the value of the document items source property changes.
	/// </summary>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that contains information about the event.</param>
	private void OnDocumentItemsSourcePropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		// Unsubscribing from the old collection stops its changes from reaching this site.
		if (e.OldValue is INotifyCollectionChanged oldCollection)
			oldCollection.CollectionChanged -= OnDocumentsChanged;

		if (e.NewValue is INotifyCollectionChanged newCollection)
			newCollection.CollectionChanged += OnDocumentsChanged;

		// Containers are rebuilt before inheritors are notified, so they already reflect the new
		// source.
		RebuildDocuments();
		OnDocumentItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
	}

	private void RefreshTools() {
		RebuildTools();
	}

	private void OnToolsChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		switch (e.Action) {
			case NotifyCollectionChangedAction.Add:
				InsertContainers(toolContainers, e.NewItems, e.NewStartingIndex, DockingWindowItemKind.Tool);
				break;
			case NotifyCollectionChangedAction.Move:
				MoveContainer(toolContainers, e.NewItems, e.OldStartingIndex, e.NewStartingIndex);
				break;
			case NotifyCollectionChangedAction.Remove:
				RemoveContainers(toolContainers, e.OldItems, e.OldStartingIndex, DockingWindowItemKind.Tool);
				break;
			case NotifyCollectionChangedAction.Replace:
				ReplaceContainers(toolContainers, e.OldItems, e.NewItems, e.NewStartingIndex, DockingWindowItemKind.Tool);
				break;
			case NotifyCollectionChangedAction.Reset:
				RebuildTools();
				break;
		}
	}

	/// <summary>
	/// Handles when the value of the tool items source property changes.
	/// </summary>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that contains information about the event.</param>
	private void OnToolItemsSourcePropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		if (e.OldValue is INotifyCollectionChanged oldCollection)
			oldCollection.CollectionChanged -= OnToolsChanged;

		if (e.NewValue is INotifyCollectionChanged newCollection)
			newCollection.CollectionChanged += OnToolsChanged;

		RebuildTools();
		OnToolItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
	}

	private void SyncWindowState(DockingWindow window) {
		if (!isSynchronizing)
			return;

		// Only item containers owned by this site that are not yet open are synchronized.
		if (!window.IsContainerForItem || window.IsCurrentlyOpen || (window.DockSite != this))
			return;

		// Restore the open state from the serialized layout
		var xmlWindow = FindXmlWindow(window);
		if (xmlWindow != null)
			window.IsOpen = xmlWindow.IsOpen;

		window.ApplyStyling();

		// A window marked open or active in the layout is opened here if it is not already open.
		if (!window.IsCurrentlyOpen && (window.IsOpen || window.IsActive))
			window.Open();
	}

	private void RebuildContainers(IList<DockingWindow> containers, IEnumerable? itemsSource, DockingWindowItemKind itemKind) {
		// The source is enumerated once into an array, so every later step sees the same snapshot.
		var items = itemsSource?.OfType<object>().ToArray();
		var oldPrimaryDocument = PrimaryDocument;
		DockingWindow? windowToActivate = null;

		// The flag stays set for the whole teardown and rebuild, and finally resets it even if an
		// override throws.
		isDeserializing = true;
		try {
			// Clear the existing containers
			var itemSet = new HashSet<object>(items ?? Array.Empty<object>());
			// Looping over a copy keeps the loop valid if the list changes while containers are
			// destroyed or cleared.
			foreach (var container in containers.ToArray()) {
				var dataContext = container.DataContext;
				// A container counts as removed only when a source exists and no longer holds its
				// data context. Removed containers are destroyed before clearing; the rest are
				// destroyed after.
				var isRemoved = (dataContext != null) && !itemSet.Contains(dataContext) && (itemsSource != null);
				if (isRemoved)
					container.Destroy();

				var wasClearing = container.GetIsClearingContainer();
				// The previous clearing flag is restored rather than set to false, so a container
				// that was already being cleared keeps that state.
				container.SetIsClearingContainer(true);
				try {
					ClearContainerForItemOverride(container, container.DataContext, itemKind);
				}
				finally {
					container.SetIsClearingContainer(wasClearing);
				}

				if (!isRemoved)
					container.Destroy();
			}

			containers.Clear();

			// Create containers for the items
			if (items != null) {
				foreach (var item in items) {
					var container = item as DockingWindow;
					if ((container is null) || NeedsContainerOverride(item, itemKind)) {
						container = CreateContainerForItemOverride(itemKind);
						container.DataContext = item;
					}
					else
						container.IsContainerForItem = true;

					PrepareContainerForItemOverride(container, item, itemKind);
					containers.Add(container);
					container.DockSite = this;

					// Only the last active container found is remembered, and it is activated
					// after the rebuild completes.
					if (container.IsActive && (ActiveWindow != container))
						windowToActivate = container;
				}
			}
		}
		finally {
			isDeserializing = false;
		}

		var newPrimaryDocument = PrimaryDocument;
		// The primary document change is raised once, comparing before and after the whole
		// rebuild, instead of once for each container.
		if (newPrimaryDocument != oldPrimaryDocument)
			RaisePrimaryDocumentChanged(newPrimaryDocument);

		windowToActivate?.Activate(true);
	}

	/// <summary>
	/// Rebuilds the containers for the document items source.
	/// </summary>
	private void RebuildDocuments() {
		RebuildContainers(documentContainers, DocumentItemsSource, DockingWindowItemKind.Document);
	}

	/// <summary>
	/// Rebuilds the containers for the tool items source.
	/// </summary>
	private void RebuildTools() {
		RebuildContainers(toolContainers, ToolItemsSource, DockingWindowItemKind.Tool);
	}

	private void RemoveContainers(IList<DockingWindow> containers, IList? items, int index, DockingWindowItemKind itemKind) {
		if ((items == null) || (items.Count < 1))
			return;

		foreach (var item in items) {
			// The index is not advanced, because each removal shifts the next container down.
			// Removing two items at 3 takes containers[3] twice.
			if ((index < 0) || (index >= containers.Count))
				continue;

			var container = containers[index];
			containers.RemoveAt(index);
			// The container is destroyed before the override clears it, the same order used for
			// removed items in RebuildContainers.
			container.Destroy();
			ClearContainerForItemOverride(container, item, itemKind);
		}
	}

	/// <summary>
	/// Replaces the docking window containers generated for the replaced items.
	/// </summary>
	/// <param name="containers">The list of containers.</param>
	/// <param name="oldItems">The items that were replaced.</param>
	/// <param name="newItems">The items that replace them.</param>
	/// <param name="index">The starting index for this replace operation.</param>
	/// <param name="itemKind">Indicates whether document or tool windows are being replaced.</param>
	private void ReplaceContainers(IList<DockingWindow> containers, IList? oldItems, IList? newItems, int index, DockingWindowItemKind itemKind) {
		if (oldItems == null || newItems == null)
			return;

		// Only a one-to-one replacement with a starting index inside the list is handled; anything
		// else leaves the containers unchanged.
		if (oldItems.Count != newItems.Count || index < 0 || index >= containers.Count)
			return;

		for (var i = 0; i < newItems.Count; i++) {
			var oldItem = oldItems[i];
			var oldContainer = containers[index + i];
			oldContainer.Destroy();
			ClearContainerForItemOverride(oldContainer, oldItem, itemKind);

			var item = newItems[i];
			var container = item as DockingWindow;
			if ((container is null) || NeedsContainerOverride(item, itemKind)) {
				container = CreateContainerForItemOverride(itemKind);
				container.DataContext = item;
			}
			else
				container.IsContainerForItem = true;

			PrepareContainerForItemOverride(container, item, itemKind);
			// Assigning at the same slot keeps the replacement at the old container's position.
			containers[index + i] = container;
			container.DockSite = this;
		}
	}

	/// <summary>
	/// Tries to add the item to the items source that matches the kind of the container.
	/// </summary>
	/// <param name="container">A <see cref="DockingWindow" /> container. </param>
	/// <param name="item">The item to add.</param>
	/// <returns>
	/// <c>true</c> if the item was added; otherwise, <c>false</c>.
	/// </returns>
	internal bool TryAddItem(DockingWindow container, object? item) {
		if (item is null)
			return false;

		IEnumerable? itemsSource = null;
		if (container is ToolWindow)
			itemsSource = ToolItemsSource;
		else if (container is DocumentWindow)
			itemsSource = DocumentItemsSource;

		if (itemsSource is not IList list)
			return false;

		if (list.IsReadOnly)
			return false;

		if (list.IsFixedSize)
			return false;

		// The pending container is used as the container for the added item
		var isOperationAllowed = false;
		try {
			// The container is stashed before Add so that the CollectionChanged handler, through
			// InsertContainers, uses it instead of creating a new one. It is cleared in finally so
			// that later additions get fresh containers.
			pendingContainer = container;
			list.Add(item);
			isOperationAllowed = true;
		}
		catch {
			return false;
		}
		finally {
			pendingContainer = null;
		}

		return isOperationAllowed;
	}
}
