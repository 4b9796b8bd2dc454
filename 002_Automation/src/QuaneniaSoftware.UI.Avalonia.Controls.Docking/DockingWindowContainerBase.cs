namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the base class of the containers that show docking windows as the tabs of a tab control.
/// </summary>
public abstract class DockingWindowContainerBase : TemplatedControl, DockedElement, IDockTarget, TabbedContainer, ActivatableWindow, BreadcrumbContainer
{
	private readonly List<BreadcrumbEntry> breadcrumbs = new();
	private readonly DockingWindowCollection windows = new();
	private DockHost? dockHost;
	private Size? dockedSize;
	private bool isWindowIndexingSuspended;
	private DockingWindow? selectedWindow;
	private IDisposable? selectionBinding;
	private DockingWindowState state;
	private AdvancedTabControl? tabControl;

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockingWindowContainerBase, bool>(nameof(IsActive));
	/// <summary>Identifies the <see cref="SelectedWindow"/> property.</summary>
	public static readonly DirectProperty<DockingWindowContainerBase, DockingWindow?> SelectedWindowProperty =
		AvaloniaProperty.RegisterDirect<DockingWindowContainerBase, DockingWindow?>(nameof(SelectedWindow), o => o.SelectedWindow, (o, v) => o.SelectedWindow = v, defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowContainerBase"/> class.
	/// </summary>
	protected DockingWindowContainerBase()
	{
		this.windows.CollectionChanged += this.OnWindowsChanged;
		this.IsVisible = false;
	}

	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that contains the container.
	/// </summary>
	public DockHost? DockHost
	{
		get => this.dockHost;
		internal set
		{
			if (this.dockHost == value)
				return;

			this.dockHost = value;
			this.OnDockHostChanged();
		}
	}

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> that contains the container.
	/// </summary>
	public DockSite? DockSite => this.dockHost?.DockSite;

	/// <summary>
	/// Gets or sets a value indicating whether the container holds the focus.
	/// </summary>
	public bool IsActive
	{
		get => this.GetValue(IsActiveProperty);
		set => this.SetValue(IsActiveProperty, value);
	}

	/// <summary>
	/// Gets or sets the selected window, whose content is shown.
	/// </summary>
	public DockingWindow? SelectedWindow
	{
		get => this.selectedWindow;
		set
		{
			// The tab control clears its selection while its items change
			if ((value == null) && this.windows.Contains(this.selectedWindow!))
				return;
			if ((value != null) && !this.windows.Contains(value))
				return;

			var oldValue = this.selectedWindow;
			// SetAndRaise returns false when the value is unchanged, so IsSelected and
			// OnSelectedWindowChanged only react to a real change.
			if (!this.SetAndRaise(SelectedWindowProperty, ref this.selectedWindow, value))
				return;

			// A window that has already moved to another container is left alone, so the
			// IsSelected value that container gave it is kept.
			if ((oldValue != null) && (oldValue.ParentContainer == this))
				oldValue.SetCurrentValue(DockingWindow.IsSelectedProperty, false);
			value?.SetCurrentValue(DockingWindow.IsSelectedProperty, true);
			this.OnSelectedWindowChanged();
		}
	}

	/// <summary>
	/// Gets the state of the windows in the container.
	/// </summary>
	public DockingWindowState State
	{
		get => this.state;
		internal set => this.state = value;
	}

	/// <summary>
	/// Gets the windows of the container, in tab order.
	/// </summary>
	[Content]
	public DockingWindowCollection Windows => this.windows;

	/// <summary>
	/// Gets the tab control of the template.
	/// </summary>
	internal AdvancedTabControl? TabControl => this.tabControl;

	/// <summary>
	/// Gets the windows of the container.
	/// </summary>
	internal DockingWindowCollection WindowsCore => this.windows;

	/// <summary>
	/// Adds a breadcrumb after the windows.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	internal void AddBreadcrumb(WindowBreadcrumb breadcrumb)
		=> this.breadcrumbs.Add(new BreadcrumbEntry(breadcrumb, this.windows.Count));

	/// <summary>
	/// Returns the size the container has in its split container: its laid out size, or its docked size before layout.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetCurrentDockedSize() => this.HasCurrentDockedSize() ? this.Bounds.Size : this.GetDockedSize();

	/// <summary>
	/// Returns the docked size of the container.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetDockedSize()
		=> this.dockedSize ?? (this.selectedWindow ?? this.windows.FirstOrDefault())?.ContainerDockedSize ?? new Size(300, 200);

	/// <summary>
	/// Returns the largest size the windows of the container allow.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetMaxSize()
	{
		// Starts unbounded, so an empty container sets no limit, and each window narrows each axis
		// on its own. For example, maxima of (400, ∞) and (∞, 300) give (400, 300).
		var result = new Size(double.PositiveInfinity, double.PositiveInfinity);
		foreach (var window in this.windows)
		{
			var max = window.ContainerMaxSizeResolved;
			result = new Size(Math.Min(result.Width, max.Width), Math.Min(result.Height, max.Height));
		}

		return result;
	}

	/// <summary>
	/// Returns the smallest size the windows of the container allow.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetMinSize()
	{
		// Starts at zero and keeps the largest minimum of each axis over the windows.
		var result = default(Size);
		foreach (var window in this.windows)
		{
			var min = window.ContainerMinSizeResolved;
			result = new Size(Math.Max(result.Width, min.Width), Math.Max(result.Height, min.Height));
		}

		return result;
	}

	/// <summary>
	/// Returns the tab items in the order they are shown.
	/// </summary>
	/// <returns>The visible tab items.</returns>
	internal IEnumerable<AdvancedTabItem> GetVisibleOrderedTabItems()
		=> this.tabControl?.TabPanel?.GetTabItemElements(null).Where(t => t.IsVisible) ?? Enumerable.Empty<AdvancedTabItem>();

	/// <summary>
	/// Returns the windows and breadcrumbs of the container, in order.
	/// </summary>
	/// <returns>The windows and breadcrumbs.</returns>
	internal IEnumerable<IDockSiteCore> GetWindows()
	{
		// Merges the breadcrumbs into the tab order. A breadcrumb comes before the window at its
		// index, and one at or past Count goes at the end. With windows A and B, a breadcrumb at 1
		// gives A, crumb, B; one at 2 gives A, B, crumb. OrderBy is stable, so breadcrumbs with
		// equal indexes keep the order they were added in.
		var entries = this.breadcrumbs.OrderBy(b => b.Index).ToList();
		var entryIndex = 0;
		for (var index = 0; index < this.windows.Count; index++)
		{
			while ((entryIndex < entries.Count) && (entries[entryIndex].Index <= index))
				yield return entries[entryIndex++].Breadcrumb;
			yield return this.windows[index];
		}

		while (entryIndex < entries.Count)
			yield return entries[entryIndex++].Breadcrumb;
	}

	/// <summary>
	/// Returns whether the container has laid out a size.
	/// </summary>
	/// <returns><c>true</c> if it has; otherwise, <c>false</c>.</returns>
	internal bool HasCurrentDockedSize() => (this.Bounds.Width > 0) && (this.Bounds.Height > 0);

	/// <summary>
	/// Returns whether the container holds windows or breadcrumbs, and so must stay in the layout.
	/// </summary>
	/// <returns><c>true</c> if it holds any; otherwise, <c>false</c>.</returns>
	internal bool HasWindowsOrBreadcrumbs() => (this.windows.Count > 0) || (this.breadcrumbs.Count > 0);

	/// <summary>
	/// Removes the specified window and leaves a breadcrumb in its place.
	/// </summary>
	/// <param name="window">The window.</param>
	internal void LeaveDockingBreadcrumb(DockingWindow window)
	{
		var index = this.windows.IndexOf(window);
		if (index < 0)
			return;

		// The size is read before RemoveAt. Before layout it falls back to the selected window's
		// size, and the removal can change which window is selected.
		var breadcrumb = new WindowBreadcrumb
		{
			ContainerDockedSize = this.GetCurrentDockedSize(),
			UniqueId = window.UniqueId,
		};
		this.windows.RemoveAt(index);
		// The breadcrumb keeps the window's old tab index, so ReplaceBreadcrumb can put a window
		// back in the same slot.
		this.breadcrumbs.Add(new BreadcrumbEntry(breadcrumb, index));
	}

	/// <summary>
	/// Updates the container after a change of the layout of its dock host.
	/// </summary>
	internal virtual void NotifyDockHostInvalidated()
	{
		this.UpdateTabStripVisibility();
	}

	/// <summary>
	/// Removes the specified breadcrumb.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	internal void RemoveBreadcrumb(WindowBreadcrumb breadcrumb)
		=> this.breadcrumbs.RemoveAll(b => b.Breadcrumb == breadcrumb);

	/// <summary>
	/// Puts the specified window in the place of a breadcrumb of the container.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	/// <param name="window">The window.</param>
	/// <returns><c>true</c> if the breadcrumb was in the container; otherwise, <c>false</c>.</returns>
	internal bool ReplaceBreadcrumb(WindowBreadcrumb breadcrumb, DockingWindow window)
	{
		var entry = this.breadcrumbs.FirstOrDefault(b => b.Breadcrumb == breadcrumb);
		if (entry == null)
			return false;

		this.breadcrumbs.Remove(entry);
		// Windows may have been removed since the breadcrumb was left, so the index is clamped.
		// For example, index 3 with two windows appends at 2. The insert also takes the window
		// from its previous container.
		this.windows.Insert(Math.Min(entry.Index, this.windows.Count), window);
		return true;
	}

	/// <summary>
	/// Restores the default state of the container after its layout was loaded.
	/// </summary>
	internal void ResetLayout()
	{
		this.EnsureSelectedWindow();
		this.UpdateTabStripVisibility();
		this.InvalidateMeasure();
	}

	/// <summary>
	/// Sets the docked size of the container, which its windows keep.
	/// </summary>
	/// <param name="value">The size.</param>
	internal void SetDockedSize(Size value)
	{
		this.dockedSize = value;
		foreach (var window in this.windows)
			window.ContainerDockedSize = value;
	}

	/// <summary>
	/// Suspends or resumes the selection of a window when the windows change.
	/// </summary>
	/// <param name="value">Whether the selection is suspended.</param>
	internal void SuspendWindowIndexing(bool value)
	{
		// While suspended, changes to the windows leave the selection empty. Resuming picks a
		// window if the current selection is no longer a member.
		this.isWindowIndexingSuspended = value;
		if (!value)
			this.EnsureSelectedWindow();
	}

	/// <summary>
	/// Moves the focus into the selected window.
	/// </summary>
	internal void TryFocusSelectedWindow()
	{
		if (this.selectedWindow != null)
			FocusHelper.TryFocusContent(this.selectedWindow);
	}

	/// <summary>
	/// Creates the context menu of the tab of the specified window.
	/// </summary>
	/// <param name="dockSite">The dock site.</param>
	/// <param name="window">The window.</param>
	/// <returns>The menu.</returns>
	private protected abstract MenuFlyout CreateTabContextMenu(DockSite dockSite, DockingWindow window);

	/// <summary>
	/// Returns whether the tab strip is hidden when the container holds a single window.
	/// </summary>
	/// <returns><c>true</c> if it is hidden; otherwise, <c>false</c>.</returns>
	private protected abstract bool IsSingleTabHidden();

	/// <summary>
	/// Called when <see cref="DockHost"/> changes.
	/// </summary>
	private protected virtual void OnDockHostChanged()
	{
	}

	/// <summary>
	/// Called when <see cref="SelectedWindow"/> changes.
	/// </summary>
	private protected virtual void OnSelectedWindowChanged()
	{
	}

	/// <summary>
	/// Raises the <see cref="DockSite.MenuOpening"/> event for a menu of the container and returns the menu to show.
	/// </summary>
	/// <param name="kind">The kind of menu.</param>
	/// <param name="window">The window the menu is for.</param>
	/// <param name="menu">The menu created for it.</param>
	/// <returns>The menu to show.</returns>
	private protected static MenuFlyout? RaiseMenuOpening(DockingMenuKind kind, DockingWindow window, MenuFlyout menu)
	{
		var dockSite = window.DockSite;
		if (dockSite == null)
			return menu;

		var args = new DockingMenuEventArgs(kind) { Menu = menu, Window = window };
		dockSite.RaiseMenuOpening(args);
		return args.Menu;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// The handlers and items source are detached from the old template's tab control before
		// the new one is looked up.
		if (this.tabControl != null)
		{
			this.selectionBinding?.Dispose();
			this.tabControl.MenuOpening -= this.OnTabControlMenuOpening;
			this.tabControl.TabClosing -= this.OnTabControlTabClosing;
			this.tabControl.TabDragStarting -= this.OnTabControlTabDragStarting;
			this.tabControl.ItemsSource = null;
		}

		this.tabControl = e.NameScope.Find<AdvancedTabControl>("PART_TabControl");

		if (this.tabControl != null)
		{
			// The tab control follows the changes of the windows before the container checks its selection
			this.windows.CollectionChanged -= this.OnWindowsChanged;
			this.tabControl.ItemsSource = this.windows;
			this.windows.CollectionChanged += this.OnWindowsChanged;
			// The tab control starts from the container's selection before the two-way binding
			// connects them.
			this.tabControl.SelectedItem = this.selectedWindow;
			this.selectionBinding = this.tabControl.BindToProperty(SelectingItemsControl.SelectedItemProperty, this, SelectedWindowProperty, BindingMode.TwoWay);
			this.tabControl.IsActive = this.IsActive;
			this.tabControl.MenuOpening += this.OnTabControlMenuOpening;
			this.tabControl.TabClosing += this.OnTabControlTabClosing;
			this.tabControl.TabDragStarting += this.OnTabControlTabDragStarting;
			this.UpdateTabStripVisibility();
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == IsActiveProperty)
		{
			var isActive = change.GetNewValue<bool>();
			this.PseudoClasses.Set(":active", isActive);
			if (this.tabControl != null)
				this.tabControl.IsActive = isActive;
		}
		else if (change.Property == IsKeyboardFocusWithinProperty)
		{
			FocusHelper.ActivateContainer(this);
		}
	}

	private void EnsureSelectedWindow()
	{
		// A selection that is still a member is kept. Otherwise a window already flagged
		// IsSelected wins, then the first one. An empty container ends with null.
		if (this.isWindowIndexingSuspended || ((this.selectedWindow != null) && this.windows.Contains(this.selectedWindow)))
			return;

		this.SelectedWindow = this.windows.FirstOrDefault(w => w.IsSelected) ?? this.windows.FirstOrDefault();
	}

	private void OnTabControlMenuOpening(object? sender, AdvancedTabControlMenuEventArgs e)
	{
		// A tab's context menu, or the menu that lists the tabs
		if (e.TabItem == null)
		{
			// With no selected window, the window list menu is shown unchanged without raising the
			// event.
			if ((this.selectedWindow != null) && (e.Menu != null))
				e.Menu = RaiseMenuOpening(DockingMenuKind.WindowList, this.selectedWindow, e.Menu);
		}
		else if ((e.TabItem.Content is DockingWindow window) && (window.DockSite is { } dockSite))
		{
			// RaiseMenuOpening may replace the created menu, or set it to null.
			e.Menu = RaiseMenuOpening(DockingMenuKind.TabContext, window, this.CreateTabContextMenu(dockSite, window));
		}
	}

	private void OnTabControlTabClosing(object? sender, AdvancedTabItemEventArgs e)
	{
		// A window closes through its dock site, which may cancel it
		e.Cancel = true;
		(e.TabItem.Content as DockingWindow)?.Close();
	}

	private void OnTabControlTabDragStarting(object? sender, TabItemPressEventArgs e)
	{
		// Dragging a tab out of its strip drags the window, once the tab control ended its own drag
		if ((this.tabControl?.ItemFromContainer(e.TabItem) is DockingWindow window) && window.CanDragTabResolved && (window.DockSite is { } dockSite))
		{
			e.Cancel = true;
			// The dock site is captured now; the window drag starts only when the press callback
			// runs.
			e.SetPressCallback(() => dockSite.CreateDockSiteAdapter().BeginWindowDrag(window, e.GetDragOffset(), e.GetPointerPressedArgs(), e.GetPressPoint()));
		}
	}

	private void OnWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// A Move only reorders tabs, so containers and the selection are unchanged, but visibility
		// is still updated.
		if (e.Action != NotifyCollectionChangedAction.Move)
		{
			if (e.OldItems != null)
			{
				foreach (var window in e.OldItems.OfType<DockingWindow>())
				{
					// Only a window whose Container is still this one is detached.
					if (window.Container == this)
					{
						window.SetCurrentValue(DockingWindow.IsSelectedProperty, false);
						window.Container = null;
					}
				}
			}

			if (e.NewItems != null)
			{
				foreach (var window in e.NewItems.OfType<DockingWindow>())
				{
					// A window belongs to one container: it is removed from its previous container
					// before it joins this one.
					if (window.Container != this)
						window.Container?.RemoveWindow(window);
					window.Container = this;
				}
			}

			if ((this.selectedWindow != null) && !this.windows.Contains(this.selectedWindow))
			{
				// The selected window was removed, so its neighbour at the removed index is
				// selected, clamped to the remaining windows. For example, removing index 2 of
				// three windows selects index 1, and a Reset (index -1) selects index 0.
				var oldIndex = e.OldStartingIndex;
				var oldSelectedWindow = this.selectedWindow;
				// The field is cleared directly, so the removed window's IsSelected and
				// OnSelectedWindowChanged are not touched for this passing null; only the property
				// change is raised.
				this.selectedWindow = null;
				this.RaisePropertyChanged(SelectedWindowProperty, oldSelectedWindow, null);
				if (!this.isWindowIndexingSuspended && (this.windows.Count > 0))
					this.SelectedWindow = this.windows[Math.Max(0, Math.Min(this.windows.Count - 1, oldIndex))];
			}

			this.EnsureSelectedWindow();
		}

		// The container is hidden whenever it is empty, as it is from construction on.
		this.IsVisible = this.windows.Count > 0;
		this.UpdateTabStripVisibility();
	}

	private void UpdateTabStripVisibility()
	{
		if (this.tabControl != null)
			this.tabControl.IsTabStripVisible = (this.windows.Count != 1) || !this.IsSingleTabHidden();
	}

	#region Interface Implementations

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes => this.GetWindows();

	/// <inheritdoc/>
	bool DockedElement.ContainsDockingWindows => this.windows.Count > 0;

	/// <inheritdoc/>
	bool DockedElement.ContainsWorkspace => false;

	/// <inheritdoc/>
	DockHost? DockedElement.DockHost
	{
		get => this.DockHost;
		set => this.DockHost = value;
	}

	/// <inheritdoc/>
	Size DockedElement.DockedSize
	{
		get => this.GetDockedSize();
		set => this.SetDockedSize(value);
	}

	/// <inheritdoc/>
	Size DockedElement.MaxSize => this.GetMaxSize();

	/// <inheritdoc/>
	Size DockedElement.MinSize => this.GetMinSize();

	/// <inheritdoc/>
	int DockedElement.GetVisibleToolWindowContainerCount()
		=> ((this is ToolWindowContainer) && (this.state == DockingWindowState.Docked) && (this.windows.Count > 0)) ? 1 : 0;

	/// <inheritdoc/>
	DockingWindowState IDockTarget.GetState(Dock? side) => (side == null) ? this.state : ((this.state == DockingWindowState.Document) ? DockingWindowState.Document : DockingWindowState.Docked);

	/// <inheritdoc/>
	Size TabbedContainer.TabPanelSize => this.tabControl?.ItemsPresenterPanel?.Bounds.Size ?? default;

	/// <inheritdoc/>
	Dock TabbedContainer.TabStripPlacement => this.tabControl?.TabStripPlacement ?? Dock.Top;

	/// <inheritdoc/>
	double TabbedContainer.GetSizeAscent(Size size)
		=> (((TabbedContainer)this).TabStripPlacement is Dock.Top or Dock.Bottom) ? size.Height : size.Width;

	/// <inheritdoc/>
	bool TabbedContainer.IsOverTabStrip(Point point)
	{
		var panel = this.tabControl?.ItemsPresenterPanel;
		// A hidden tab strip is never hit.
		if ((panel == null) || !panel.IsEffectivelyVisible || !this.tabControl!.IsTabStripVisible)
			return false;

		// TranslatePoint returns null when there is no transform between the panel and the
		// container.
		var position = panel.TranslatePoint(default, this);
		return position.HasValue && new Rect(position.Value, panel.Bounds.Size).Contains(point);
	}

	/// <inheritdoc/>
	bool TabbedContainer.IsOverTitleBar(Point point) => this.IsOverTitleBar(point);

	/// <summary>
	/// Returns whether the specified point is over the title bar of the container.
	/// </summary>
	/// <param name="point">The point, in container coordinates.</param>
	/// <returns><c>true</c> if it is; otherwise, <c>false</c>.</returns>
	private protected virtual bool IsOverTitleBar(Point point) => false;

	/// <inheritdoc/>
	bool IDockGuideHost.HasDockGuides => this.HasDockGuides;

	/// <inheritdoc/>
	bool IDockGuideHost.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsAttach(DockHost? draggedDockHost) => this.SupportsDrop(draggedDockHost, true);

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsInnerSideDock(DockHost? draggedDockHost) => this.SupportsDrop(draggedDockHost, false);

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsOuterSideDock(DockHost? draggedDockHost) => false;

	/// <summary>
	/// Gets a value indicating whether the container shows dock guides.
	/// </summary>
	private protected virtual bool HasDockGuides => this.windows.Count > 0;

	/// <summary>
	/// Returns whether the windows of a dragged dock host can be dropped on the container.
	/// </summary>
	/// <param name="draggedDockHost">The dragged dock host.</param>
	/// <param name="attach">Whether they attach as tabs; otherwise they dock at a side.</param>
	/// <returns><c>true</c> if they can; otherwise, <c>false</c>.</returns>
	private protected abstract bool SupportsDrop(DockHost? draggedDockHost, bool attach);

	/// <inheritdoc/>
	bool ActivatableWindow.RemoveWindow(DockingWindow window) => this.windows.Remove(window);

	/// <inheritdoc/>
	void BreadcrumbContainer.RemoveBreadcrumb(WindowBreadcrumb breadcrumb) => this.RemoveBreadcrumb(breadcrumb);

	#endregion

	private sealed class BreadcrumbEntry
	{
		public BreadcrumbEntry(WindowBreadcrumb breadcrumb, int index)
		{
			this.Breadcrumb = breadcrumb;
			this.Index = index;
		}

		public WindowBreadcrumb Breadcrumb { get; }

		public int Index { get; }
	}
}
