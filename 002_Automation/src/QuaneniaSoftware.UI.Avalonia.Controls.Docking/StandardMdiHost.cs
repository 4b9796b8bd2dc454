/*
 * Shows documents as movable WindowControl instances on a Canvas named PART_Canvas in the
 * template. The `windows` collection decides which documents are present. Its CollectionChanged
 * handler creates or drops one WindowControl per document in `windowControls`, sets the document's
 * Container, gives the control its starting bounds, and brings it to the front, which also sets
 * PrimaryWindow. Cascade, the tiling methods and maximizing rewrite the controls' bounds from the
 * host's current Bounds. AreWindowsMaximized and the WindowState of the controls are kept in step
 * in both directions. The explicit interface members let the dock site add, remove and restore
 * documents through the same collection.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents a standard MDI host, which shows each document in a window that can be moved, resized, cascaded, tiled and
/// maximized within the workspace.
/// </summary>
public class StandardMdiHost : MdiHostBase, DockHostLayout, DockedElement, IDockGuideHost, ContentNode, ActivatableWindow
{
	/// <summary>
	/// Pixel shift applied to both axes for each cascade step.
	/// </summary>
	private const double CascadeOffset = 24;

	/// <summary>
	/// Holds one control per document; after every collection change its keys are exactly the
	/// members of `windows`.
	/// </summary>
	private readonly Dictionary<DockingWindow, WindowControl> windowControls = new();
	private readonly DockingWindowCollection windows = new();
	/// <summary>
	/// Stays null until the template is applied; controls created before then are added to it in
	/// OnApplyTemplate.
	/// </summary>
	private Canvas? canvas;
	/// <summary>
	/// Only stored and returned through DockedElement.DockedSize; starts at 200 by 200.
	/// </summary>
	private Size dockedSize = new(200, 200);
	private bool isActive;

	/// <summary>Identifies the <see cref="AreWindowsMaximized"/> property.</summary>
	public static readonly StyledProperty<bool> AreWindowsMaximizedProperty = AvaloniaProperty.Register<StandardMdiHost, bool>(nameof(AreWindowsMaximized));
	/// <summary>Identifies the <see cref="IsAutoCascadeEnabled"/> property.</summary>
	public static readonly StyledProperty<bool> IsAutoCascadeEnabledProperty = AvaloniaProperty.Register<StandardMdiHost, bool>(nameof(IsAutoCascadeEnabled), true);

	/// <summary>
	/// Initializes a new instance of the <see cref="StandardMdiHost"/> class.
	/// </summary>
	public StandardMdiHost()
	{
		// Subscribing here routes every addition, including those made before the template exists,
		// through OnWindowsChanged.
		this.windows.CollectionChanged += this.OnWindowsChanged;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the document windows are maximized.
	/// </summary>
	public bool AreWindowsMaximized
	{
		get => this.GetValue(AreWindowsMaximizedProperty);
		set => this.SetValue(AreWindowsMaximizedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a newly opened document window is placed below and right of the last one.
	/// </summary>
	public bool IsAutoCascadeEnabled
	{
		get => this.GetValue(IsAutoCascadeEnabledProperty);
		set => this.SetValue(IsAutoCascadeEnabledProperty, value);
	}

	/// <summary>
	/// Gets the document windows, from back to front.
	/// </summary>
	public DockingWindowCollection Windows => this.windows;

	/// <summary>
	/// Arranges the document windows diagonally, each offset from the previous one.
	/// </summary>
	public void Cascade()
	{
		// Turning maximize off first lets OnPropertyChanged set every control back to Normal
		// before new bounds are applied.
		this.AreWindowsMaximized = false;

		var size = this.GetCascadeSize();
		var index = 0;
		// Inactive windows sort first (false before true), then by oldest activation, so the
		// active window comes last with the largest offset and ZIndex; with three windows it lands
		// at (48, 48) with ZIndex 2.
		foreach (var window in this.windows.OrderBy(w => w.IsActive).ThenBy(w => w.LastActiveDateTime))
		{
			// A document without a control is skipped but still uses up an index, so the later
			// windows keep their diagonal spacing.
			if (this.windowControls.TryGetValue(window, out var control))
			{
				SetBounds(control, new Rect(index * CascadeOffset, index * CascadeOffset, size.Width, size.Height));
				control.ZIndex = index;
			}
			index++;
		}
	}

	/// <inheritdoc/>
	public sealed override IList<DockingWindow> GetDocuments() => this.windows.ToList();

	/// <summary>
	/// Arranges the document windows side by side.
	/// </summary>
	public void TileHorizontally() => this.Tile(true);

	/// <summary>
	/// Arranges the document windows one above the other.
	/// </summary>
	public void TileVertically() => this.Tile(false);

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Removes the controls from the old canvas so that they can be added to the new one,
		// because a control can have only one visual parent.
		this.canvas?.Children.Clear();
		this.canvas = e.NameScope.Find<Canvas>("PART_Canvas");
		if (this.canvas != null)
		{
			// The indexer relies on OnWindowsChanged having created a control for every document.
			foreach (var window in this.windows)
				this.canvas.Children.Add(this.windowControls[window]);
		}
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new StandardMdiHostAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == AreWindowsMaximizedProperty)
		{
			// Maximizing or restoring applies to every control at once.
			var isMaximized = change.GetNewValue<bool>();
			this.PseudoClasses.Set(":maximized", isMaximized);
			foreach (var control in this.windowControls.Values)
				control.WindowState = isMaximized ? WindowState.Maximized : WindowState.Normal;
			this.UpdateMaximizedBounds();
		}
		else if (change.Property == BoundsProperty)
		{
			// A resize of the host re-sizes maximized controls to the new bounds;
			// UpdateMaximizedBounds returns early when the windows are not maximized.
			this.UpdateMaximizedBounds();
		}
	}

	/// <summary>
	/// Forces Normal state, then writes the position both to the control's own Left/Top and to the
	/// Canvas attached Left/Top, which is what the canvas lays out by.
	/// </summary>
	private static void SetBounds(WindowControl control, Rect bounds)
	{
		control.WindowState = WindowState.Normal;
		control.Left = bounds.X;
		control.Top = bounds.Y;
		control.Width = bounds.Width;
		control.Height = bounds.Height;
		Canvas.SetLeft(control, bounds.X);
		Canvas.SetTop(control, bounds.Y);
	}

	private WindowControl CreateWindowControl(DockingWindow window)
	{
		// The document becomes the control's content, and one-way bindings let the document's
		// title, icon and active state drive the frame.
		var control = new WindowControl { Content = window };
		control.BindToProperty(WindowControl.TitleProperty, window, DockingWindow.TitleProperty, BindingMode.OneWay);
		control.BindToProperty(WindowControl.IconProperty, window, DockingWindow.IconProperty, BindingMode.OneWay);
		control.BindToProperty(WindowControl.IconTemplateProperty, window, DockingWindow.IconTemplateProperty, BindingMode.OneWay);
		control.BindToProperty(WindowControl.IsActiveProperty, window, DockingWindow.IsActiveProperty, BindingMode.OneWay);
		// The control itself never closes. It goes away only when its document leaves `windows`
		// and OnWindowsChanged removes it.
		control.Closing += (_, e) =>
		{
			// A document closes through its dock site, which may cancel it
			e.Cancel = true;
			window.Close();
		};
		// Moving the frame changes Left/Top, which must be copied to the canvas attached
		// properties for the new position to show.
		control.LocationChanged += (_, _) =>
		{
			Canvas.SetLeft(control, control.Left);
			Canvas.SetTop(control, control.Top);
		};
		// One control's state sets the host-wide flag, so maximizing one document maximizes all of
		// them through OnPropertyChanged, and restoring one restores all.
		control.StateChanged += (_, _) => this.AreWindowsMaximized = control.WindowState == WindowState.Maximized;
		control.GotFocus += (_, _) => this.BringToFront(window);
		return control;
	}

	private Size GetCascadeSize()
	{
		var bounds = this.Bounds.Size;
		// Uses 60% of the host, rounded; for example, 1000 by 500 gives 600 by 300. Before layout,
		// when the bounds are zero, it uses 400 by 300.
		return ((bounds.Width > 0) && (bounds.Height > 0)) ? new Size(Math.Round(bounds.Width * 0.6), Math.Round(bounds.Height * 0.6)) : new Size(400, 300);
	}

	private bool BringToFront(DockingWindow window)
	{
		if (!this.windowControls.TryGetValue(window, out var control))
			return false;

		// Finds the highest ZIndex among the other controls, or int.MinValue when this is the only
		// control, so a lone control keeps its ZIndex.
		var zIndex = this.windowControls.Values.Where(c => c != control).Select(c => c.ZIndex).DefaultIfEmpty(int.MinValue).Max();
		// Reports whether the z-order or the primary window changed; for example, if the others
		// peak at 3 and this control has 3, it becomes 4 and the method returns true.
		var changed = (control.ZIndex <= zIndex) || (this.PrimaryWindow != window);
		if (control.ZIndex <= zIndex)
			control.ZIndex = zIndex + 1;
		this.PrimaryWindow = window;
		return changed;
	}

	private void OnWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// A Move only reorders existing documents, so no control needs to be created or removed.
		if (e.Action == NotifyCollectionChangedAction.Move)
			return;

		// Old items are handled before new ones, so a Replace first tears down the outgoing
		// document's control.
		if (e.OldItems != null)
		{
			foreach (var window in e.OldItems.OfType<DockingWindow>())
			{
				if (this.windowControls.Remove(window, out var control))
				{
					this.canvas?.Children.Remove(control);
					// Clears the content so the document is no longer held by the discarded
					// control.
					control.Content = null;
				}
				// The Container is cleared only if it still points here, because the document may
				// already have been claimed by another container.
				if (window.Container == this)
					window.Container = null;
				// The primary window falls back to the last document left in the collection, or
				// null when none remain.
				if (this.PrimaryWindow == window)
					this.PrimaryWindow = this.windows.LastOrDefault();
			}
		}

		if (e.NewItems != null)
		{
			foreach (var window in e.NewItems.OfType<DockingWindow>())
			{
				// A document arriving from another container is taken out of it first, so that it
				// has only one container.
				if (window.Container != this)
					window.Container?.RemoveWindow(window);
				window.Container = this;

				var control = this.CreateWindowControl(window);
				this.windowControls[window] = control;
				var size = this.GetCascadeSize();
				// Offsets cycle through 8 steps of 24 px based on the new count: the third
				// document lands at 48, and the ninth wraps back to 0. When auto-cascade is off,
				// every document starts at the origin.
				var offset = this.IsAutoCascadeEnabled ? (this.windowControls.Count - 1) % 8 * CascadeOffset : 0;
				SetBounds(control, new Rect(offset, offset, size.Width, size.Height));
				// SetBounds has just forced Normal, so the maximized state is reapplied for
				// documents that join while maximized.
				if (this.AreWindowsMaximized)
					control.WindowState = WindowState.Maximized;
				// Without a canvas yet, the control waits for OnApplyTemplate to add it.
				this.canvas?.Children.Add(control);
				this.BringToFront(window);
			}
		}

		// Recomputed after all removals and additions of this change.
		this.IsEmpty = this.windows.Count == 0;
		// Sizes newly added controls to the host when the windows are maximized.
		this.UpdateMaximizedBounds();
	}

	private void Tile(bool sideBySide)
	{
		this.AreWindowsMaximized = false;

		var count = this.windows.Count;
		var bounds = this.Bounds.Size;
		// Apart from clearing maximize, nothing happens when there are no documents or before
		// layout has given the host a size.
		if ((count == 0) || (bounds.Width <= 0) || (bounds.Height <= 0))
			return;

		// Splits the host evenly in collection order; for example, three documents across a width
		// of 900 get 300 each, at x = 0, 300 and 600.
		var extent = (sideBySide ? bounds.Width : bounds.Height) / count;
		for (var index = 0; index < count; index++)
		{
			var control = this.windowControls[this.windows[index]];
			SetBounds(control, sideBySide
				? new Rect(index * extent, 0, extent, bounds.Height)
				: new Rect(0, index * extent, bounds.Width, extent));
		}
	}

	/// <summary>
	/// Only in maximized state, this sets every control to the host's full size at the origin.
	/// </summary>
	private void UpdateMaximizedBounds()
	{
		if (!this.AreWindowsMaximized)
			return;

		foreach (var control in this.windowControls.Values)
		{
			control.Left = 0;
			control.Top = 0;
			control.Width = this.Bounds.Width;
			control.Height = this.Bounds.Height;
		}
	}

	#region Interface Implementations

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes => this.windows;

	/// <inheritdoc/>
	bool DockHostLayout.CanCascade => true;

	/// <inheritdoc/>
	bool DockHostLayout.CanTile => true;

	/// <inheritdoc/>
	MdiKind DockHostLayout.Kind => MdiKind.Standard;

	/// <inheritdoc/>
	DockingWindow? DockHostLayout.PrimaryWindow => this.PrimaryWindow;

	/// <inheritdoc/>
	void DockHostLayout.AddRange(IEnumerable<DockingWindow>? windowsToAdd)
	{
		// A null sequence is treated as nothing to add.
		if (windowsToAdd == null)
			return;

		// Where is evaluated lazily during the loop, so both documents already present and
		// duplicates within the input are added only once.
		foreach (var window in windowsToAdd.Where(w => !this.windows.Contains(w)))
			this.windows.Add(window);
	}

	/// <inheritdoc/>
	bool DockHostLayout.BringToFront(DockingWindow window) => this.BringToFront(window);

	/// <inheritdoc/>
	DockHostLayout DockHostLayout.CloneForFloatingDockHost()
	{
		// Uses the dock site's factory when there is a site. The one-way binding makes the
		// floating copy follow this host's auto-cascade setting until DetachFromPrimaryDockHost
		// clears it.
		var result = this.DockSite?.CreateStandardMdiHost() ?? new StandardMdiHost();
		result.BindToProperty(IsAutoCascadeEnabledProperty, this, IsAutoCascadeEnabledProperty, BindingMode.OneWay);
		return result;
	}

	/// <inheritdoc/>
	void DockHostLayout.DetachFromPrimaryDockHost() => this.ClearValue(IsAutoCascadeEnabledProperty);

	/// <inheritdoc/>
	IDockTarget? DockHostLayout.GetDefaultDockTarget() => this;

	/// <inheritdoc/>
	int DockHostLayout.GetIndexInContainer(DockingWindow window) => this.windows.IndexOf(window);

	/// <inheritdoc/>
	void DockHostLayout.NotifyDockHostInvalidated() => this.IsEmpty = this.windows.Count == 0;

	/// <inheritdoc/>
	void DockHostLayout.Remove(DockingWindow window, bool leaveBreadcrumb) => this.windows.Remove(window);

	/// <inheritdoc/>
	bool DockHostLayout.RestoreToDefaultLocation(DockingWindow window)
	{
		// Returns false when the document is already present. Otherwise it adds the document,
		// which places it through OnWindowsChanged, and returns true.
		if (this.windows.Contains(window))
			return false;

		this.windows.Add(window);
		return true;
	}

	/// <inheritdoc/>
	bool DockedElement.ContainsDockingWindows => this.windows.Count > 0;

	/// <inheritdoc/>
	bool DockedElement.ContainsWorkspace => false;

	/// <inheritdoc/>
	Size DockedElement.DockedSize
	{
		get => this.dockedSize;
		set => this.dockedSize = value;
	}

	/// <inheritdoc/>
	Size DockedElement.MaxSize => new(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc/>
	Size DockedElement.MinSize => default;

	/// <inheritdoc/>
	int DockedElement.GetVisibleToolWindowContainerCount() => 0;

	/// <inheritdoc/>
	DockingWindowState IDockTarget.GetState(Dock? side) => (side == null) ? DockingWindowState.Document : DockingWindowState.Docked;

	/// <inheritdoc/>
	bool IDockGuideHost.HasDockGuides => true;

	/// <inheritdoc/>
	bool IDockGuideHost.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsAttach(DockHost? draggedDockHost)
		=> (draggedDockHost == null) || NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, null).All(n => n.Node().CanBecomeDocumentResolved);

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsInnerSideDock(DockHost? draggedDockHost) => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsOuterSideDock(DockHost? draggedDockHost)
		=> (draggedDockHost != null) && (this.DockHost?.GetVisibleToolWindowContainerCount(false) > 0);

	/// <inheritdoc/>
	DockHostLayout? ContentNode.MdiHost => this;

	/// <inheritdoc/>
	bool ActivatableWindow.IsActive
	{
		get => this.isActive;
		set => this.isActive = value;
	}

	/// <inheritdoc/>
	bool ActivatableWindow.RemoveWindow(DockingWindow window) => this.windows.Remove(window);

	#endregion
}
