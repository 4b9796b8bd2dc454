namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Input;
using global::Avalonia.Layout;
using global::Avalonia.Metadata;
using global::Avalonia.Threading;
using global::Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the root of a docking layout: the primary area of a <see cref="Docking.DockSite"/> or the content of a floating
/// window, with the auto-hide tab strips on its edges.
/// </summary>
public class DockHost : TemplatedControl, IDockGuideHost, IDockSiteCore
{
	private readonly AutoHidePopupController autoHidePopupController;
	private readonly ToolWindowContainerCollection autoHideBottomContainers = new();
	private readonly ToolWindowContainerCollection autoHideLeftContainers = new();
	private readonly ToolWindowContainerCollection autoHideRightContainers = new();
	private readonly ToolWindowContainerCollection autoHideTopContainers = new();
	private AutoHidePopupPanel? autoHidePopup;
	private Panel? autoHidePopupHost;
	private ToolWindow? autoHidePopupToolWindow;
	private DockedPopupWindow? autoHidePopupWindow;
	private AutoHideTabStrip? bottomTabStrip;
	private bool canClose = true;
	private IDockSiteCore? deferredContent;
	private DockSite? dockSite;
	private Vector dragOffset;
	private Point? floatingWindowLocation;
	private Size floatingWindowSize = new(300, 200);
	private WindowState floatingWindowState;
	private bool isHidden;
	private bool isInvalidated;
	private bool isLayoutSuspended;
	private DockLayoutKind lastLayoutKind;
	private Control? layoutRoot;
	private AutoHideTabStrip? leftTabStrip;
	private AutoHideTabStrip? rightTabStrip;
	private bool suppressDockHostReset;
	private AutoHideTabStrip? topTabStrip;

	/// <summary>Identifies the <see cref="Child"/> property.</summary>
	public static readonly StyledProperty<Control?> ChildProperty = AvaloniaProperty.Register<DockHost, Control?>(nameof(Child));
	/// <summary>Identifies the <see cref="Icon"/> property.</summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<DockHost, object?>(nameof(Icon));
	/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<DockHost, IDataTemplate?>(nameof(IconTemplate));
	/// <summary>Identifies the <see cref="Title"/> property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<DockHost, string?>(nameof(Title));

	/// <summary>
	/// Initializes static members of the <see cref="DockHost"/> class.
	/// </summary>
	static DockHost()
	{
		FocusableProperty.OverrideDefaultValue<DockHost>(true);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DockHost"/> class.
	/// </summary>
	public DockHost()
	{
		this.autoHidePopupController = new AutoHidePopupController(this);
		this.autoHideLeftContainers.CollectionChanged += this.OnAutoHideContainersChanged;
		this.autoHideTopContainers.CollectionChanged += this.OnAutoHideContainersChanged;
		this.autoHideRightContainers.CollectionChanged += this.OnAutoHideContainersChanged;
		this.autoHideBottomContainers.CollectionChanged += this.OnAutoHideContainersChanged;
	}

	#region Events

	/// <summary>
	/// Occurs when <see cref="CanClose"/> changes.
	/// </summary>
	internal event EventHandler? CanCloseChanged;

	/// <summary>
	/// Occurs when the chrome of the floating window that shows the dock host must change, after its layout changed.
	/// </summary>
	internal event EventHandler? ChromeChanged;

	/// <summary>
	/// Occurs when the dock host closed; the floating window that shows it closes.
	/// </summary>
	internal event EventHandler? Closed;

	/// <summary>
	/// Occurs when a drag of the dock host starts; the floating window that shows it follows the pointer.
	/// </summary>
	internal event EventHandler<PointerSourceEventArgs>? DragStarting;

	/// <summary>
	/// Occurs when <see cref="FloatingWindowState"/> changes.
	/// </summary>
	internal event EventHandler? FloatingWindowStateChanged;

	/// <summary>
	/// Occurs when the minimum or maximum size of the content may have changed.
	/// </summary>
	internal event EventHandler? SizeConstraintsChanged;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the tool window containers auto-hidden at the bottom side.
	/// </summary>
	public ToolWindowContainerCollection AutoHideBottomContainers => this.autoHideBottomContainers;

	/// <summary>
	/// Gets the tool window containers auto-hidden at the left side.
	/// </summary>
	public ToolWindowContainerCollection AutoHideLeftContainers => this.autoHideLeftContainers;

	/// <summary>
	/// Gets the tool window containers auto-hidden at the right side.
	/// </summary>
	public ToolWindowContainerCollection AutoHideRightContainers => this.autoHideRightContainers;

	/// <summary>
	/// Gets the tool window containers auto-hidden at the top side.
	/// </summary>
	public ToolWindowContainerCollection AutoHideTopContainers => this.autoHideTopContainers;

	/// <summary>
	/// Gets a value indicating whether the windows of the dock host can close, and so the floating window that shows it.
	/// </summary>
	public bool CanClose => this.canClose;

	/// <summary>
	/// Gets or sets the root element of the layout: a split container, a container or a workspace.
	/// </summary>
	[Content]
	public Control? Child
	{
		get => this.GetValue(ChildProperty);
		set => this.SetValue(ChildProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> the dock host belongs to.
	/// </summary>
	public DockSite? DockSite
	{
		get => this.dockSite;
		internal set
		{
			if (this.dockSite == value)
				return;

			this.CloseAutoHidePopup(false, false);
			this.dockSite = value;
			this.RefreshLayout();
		}
	}

	/// <summary>
	/// Gets or sets the location of the floating window that shows the dock host.
	/// </summary>
	public Point? FloatingWindowLocation
	{
		get => this.floatingWindowLocation;
		set => this.floatingWindowLocation = value;
	}

	/// <summary>
	/// Gets or sets the size of the floating window that shows the dock host.
	/// </summary>
	public Size FloatingWindowSize
	{
		get => this.floatingWindowSize;
		set => this.floatingWindowSize = value;
	}

	/// <summary>
	/// Gets or sets the state of the floating window that shows the dock host.
	/// </summary>
	public WindowState FloatingWindowState
	{
		get => this.floatingWindowState;
		set
		{
			if (this.floatingWindowState == value)
				return;

			this.floatingWindowState = value;
			this.FloatingWindowStateChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Gets or sets the icon of the floating window that shows the dock host.
	/// </summary>
	public object? Icon
	{
		get => this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the icon of the floating window that shows the dock host.
	/// </summary>
	public IDataTemplate? IconTemplate
	{
		get => this.GetValue(IconTemplateProperty);
		set => this.SetValue(IconTemplateProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the auto-hide popup shows a tool window.
	/// </summary>
	public bool IsAutoHidePopupOpen => this.autoHidePopupToolWindow != null;

	/// <summary>
	/// Gets a value indicating whether the dock host holds no docking window.
	/// </summary>
	public bool IsEmpty => !NodeSearch.FindAllNodes<DockingWindow>(this, null).Any();

	/// <summary>
	/// Gets a value indicating whether the floating window of the dock host is hidden.
	/// </summary>
	public bool IsHidden => this.isHidden;

	/// <summary>
	/// Gets a value indicating whether the dock host is the primary dock host of its dock site.
	/// </summary>
	public bool IsPrimary => (this.dockSite != null) && (this.dockSite.PrimaryDockHost == this);

	/// <summary>
	/// Gets the kind of layout of the dock host, which decides the chrome of its floating window.
	/// </summary>
	public DockLayoutKind LayoutKind
	{
		get
		{
			if (this.IsPrimary)
				return DockLayoutKind.Primary;

			return (this.Child ?? (this.deferredContent as Control)) switch
			{
				DockingWindow => DockLayoutKind.SingleWindow,
				ToolWindowContainer container => (container.Windows.Count > 1) ? DockLayoutKind.SingleContainer : DockLayoutKind.SingleWindow,
				SplitContainer => DockLayoutKind.Split,
				Workspace _ => DockLayoutKind.Mdi,
				_ => DockLayoutKind.Floating,
			};
		}
	}

	/// <summary>
	/// Gets the size of the splitters between the panes.
	/// </summary>
	public double SplitterSize => this.dockSite?.SplitterSize ?? 5;

	/// <summary>
	/// Gets or sets the title of the floating window that shows the dock host.
	/// </summary>
	public string? Title
	{
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the identifier of the dock host, which is kept in saved layouts.
	/// </summary>
	public Guid UniqueId { get; set; } = Guid.NewGuid();

	/// <summary>
	/// Gets the workspace of the layout, if any.
	/// </summary>
	public Workspace? Workspace => NodeSearch.FindAllNodes<Workspace>(this, null).FirstOrDefault()?.Node();

	/// <summary>
	/// Gets the control shown in the auto-hide popup.
	/// </summary>
	internal Control? AutoHidePopup => this.autoHidePopup;

	/// <summary>
	/// Gets the tool window shown in the auto-hide popup.
	/// </summary>
	internal ToolWindow? AutoHidePopupToolWindow => this.autoHidePopupToolWindow;

	/// <summary>
	/// Gets the auto-hide tab strips of the template.
	/// </summary>
	internal IEnumerable<AutoHideTabStrip> AutoHideTabStrips
		=> new[] { this.leftTabStrip, this.topTabStrip, this.rightTabStrip, this.bottomTabStrip }.OfType<AutoHideTabStrip>();

	/// <summary>
	/// Gets or sets the factory that, when the dragged content of the dock host is dropped, removes it from its former place and
	/// returns it (third argument <c>true</c>), or places it in the specified dock host.
	/// </summary>
	internal Func<DockSiteCoordinator, DockHost, bool, IDockSiteCore>? DeferredContentFactory { get; set; }

	/// <summary>
	/// Gets or sets the dock host a dragged dock host was torn from.
	/// </summary>
	internal DockHost? DragSourceDockHost { get; set; }

	/// <summary>
	/// Gets or sets the state the windows of a dragged dock host had before the drag.
	/// </summary>
	internal DockingWindowState DragSourceState { get; set; }

	/// <summary>
	/// Gets when a window of the dock host was last active, to order dock hosts.
	/// </summary>
	internal DateTime LastActiveDateTime { get; private set; }

	/// <summary>
	/// Gets or sets the MDI host of the layout, the content of its workspace; setting it moves the documents to the new host.
	/// </summary>
	internal DockHostLayout? MdiHost
	{
		get => this.Workspace?.GetParentMdiHost();
		set
		{
			var workspace = this.Workspace;
			var oldValue = workspace?.GetParentMdiHost();
			if ((workspace == null) || (oldValue == value))
				return;

			// Without a new host the documents close, which needs them still in the layout
			if (value == null)
				this.dockSite?.CreateDockSiteAdapter().TransferWindowContainer(this, oldValue, value);
			workspace.SetParentMdiHost(value);
			if (value != null)
				this.dockSite?.CreateDockSiteAdapter().TransferWindowContainer(this, oldValue, value);
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Starts a drag of the dock host: the floating window that shows it follows the pointer.
	/// </summary>
	/// <param name="offset">The offset of the pointer in the dock host.</param>
	/// <param name="e">The press that started the drag.</param>
	/// <param name="screenPoint">The screen position of the press, if known.</param>
	internal void BeginDrag(Vector offset, PointerPressedEventArgs e, PixelPoint? screenPoint)
		=> this.DragStarting?.Invoke(this, new PointerSourceEventArgs(offset, e, screenPoint));

	/// <summary>
	/// Returns whether the dock host can hold documents.
	/// </summary>
	/// <returns><c>true</c> if it can; otherwise, <c>false</c>.</returns>
	internal bool CanBeDocumentWindowHost() => (this.MdiHost ?? this.dockSite?.PrimaryDockHost?.MdiHost) != null;

	/// <summary>
	/// Closes the dock host: its windows close unless the content is discarded, then it leaves its dock site.
	/// </summary>
	/// <param name="discardContent">Whether the content is dropped without closing the windows, as for a drag preview.</param>
	/// <returns><c>true</c> if the dock host closed; <c>false</c> if closing a window was canceled.</returns>
	internal bool Close(bool discardContent)
	{
		if (this.IsPrimary)
			return false;

		var site = this.dockSite;
		if (!discardContent && (site != null))
		{
			var windows = NodeSearch.FindAllNodes<DockingWindow>(this, null).Select(n => n.Node()).Where(w => w.IsCurrentlyOpen).ToList();
			if ((windows.Count > 0) && !site.CreateDockSiteAdapter().Close(windows, CloseOperation.Closing, false, true))
				return false;

			// Closing the last windows may have closed the dock host already
			if (this.dockSite == null)
				return true;
		}

		this.CloseAutoHidePopup(false, false);
		this.Closed?.Invoke(this, EventArgs.Empty);
		site?.RemoveDockHost(this);
		return true;
	}

	/// <summary>
	/// Closes the auto-hide popup.
	/// </summary>
	/// <param name="animated">Whether the popup closes with an animation.</param>
	/// <param name="restoreFocus">Whether the focus moves back to the window that had it before.</param>
	internal void CloseAutoHidePopup(bool animated, bool restoreFocus)
	{
		var toolWindow = this.autoHidePopupToolWindow;
		if (toolWindow == null)
			return;

		var popup = this.autoHidePopup;
		this.autoHidePopup = null;
		this.autoHidePopupToolWindow = null;
		if (popup != null)
		{
			popup.Content = null;
			// Laid out while what the popup held is in no window: no pass of this window reaches it where it goes next
			TopLevel.GetTopLevel(popup)?.UpdateLayout();
			this.autoHidePopupHost?.Children.Remove(popup);
		}

		this.autoHidePopupWindow?.Close();
		this.autoHidePopupWindow = null;

		if (restoreFocus)
		{
			// A pending hover does not open it again
			this.autoHidePopupController.DeactivatePopup(toolWindow, false);
			if (toolWindow.IsActive && (this.dockSite != null))
			{
				NodeSearch.FindAllNodes<DockingWindow>(this.dockSite, w => w.IsCurrentlyOpen && (w.State != DockingWindowState.AutoHide))
					.Select(n => n.Node()).OrderByDescending(w => w.LastActiveDateTime).FirstOrDefault()?.Activate(true);
			}
		}

		this.NotifyPeerChildrenChanged();
		this.dockSite?.RaiseWindowAutoHidePopupClosed(toolWindow);
	}

	/// <summary>
	/// Hides the floating window of the dock host when it has no windows, or closes it when nothing can come back to it.
	/// </summary>
	internal void CloseIfEmpty()
	{
		if (!this.IsFloating() || !this.IsEmpty)
			return;

		if (NodeSearch.FindAllNodes<WindowBreadcrumb>(this, null).Any())
			this.HideWindow();
		else
			this.Close(true);
	}

	/// <summary>
	/// Moves an auto-hidden container into the layout of a floating dock host that would show nothing else.
	/// </summary>
	internal void EnsureAtLeastOnePinnedContainer()
	{
		if (!this.IsFloating() || ((this.Child as DockedElement)?.ContainsDockingWindows ?? false))
			return;

		foreach (var containers in new[] { this.autoHideLeftContainers, this.autoHideTopContainers, this.autoHideRightContainers, this.autoHideBottomContainers })
		{
			var container = containers.FirstOrDefault(c => c.Windows.Count > 0);
			if (container == null)
				continue;

			containers.Remove(container);
			container.State = DockingWindowState.Docked;
			this.Child = container;
			return;
		}
	}

	/// <summary>
	/// Restores the floating window of the dock host when it is minimized.
	/// </summary>
	/// <param name="activate">Whether the window is activated.</param>
	internal void EnsureFloatingWindowRestored(bool activate)
	{
		if (!this.IsFloating())
			return;

		if (this.FloatingWindowState == WindowState.Minimized)
			this.FloatingWindowState = WindowState.Normal;
		if (activate && (this.Parent is Window window))
			window.Activate();
	}

	/// <summary>
	/// Returns the auto-hidden containers of the specified side.
	/// </summary>
	/// <param name="side">The side.</param>
	/// <returns>The containers.</returns>
	internal ToolWindowContainerCollection GetToolWindows(Dock side)
		=> side switch
		{
			Dock.Left => this.autoHideLeftContainers,
			Dock.Top => this.autoHideTopContainers,
			Dock.Right => this.autoHideRightContainers,
			_ => this.autoHideBottomContainers,
		};

	/// <summary>
	/// Returns the controller that opens and closes the auto-hide popup as the pointer moves over the tabs.
	/// </summary>
	/// <returns>The controller.</returns>
	internal AutoHidePopupController GetAutoHidePopupController() => this.autoHidePopupController;

	/// <summary>
	/// Returns the auto-hide tab strip at the bottom side.
	/// </summary>
	/// <returns>The tab strip, if the template has one.</returns>
	internal AutoHideTabStrip? GetBottomHostTabStrip() => this.bottomTabStrip;

	/// <summary>
	/// Returns the content being dragged, while it still stays in its former place.
	/// </summary>
	/// <returns>The content, if any.</returns>
	internal IDockSiteCore? GetDeferredContent() => this.deferredContent;

	/// <summary>
	/// Returns the offset of the pointer in the dock host when it was torn off.
	/// </summary>
	/// <returns>The offset.</returns>
	internal Vector GetDragOffset() => this.dragOffset;

	/// <summary>
	/// Returns whether layout changes wait until the layout is resumed.
	/// </summary>
	/// <returns><c>true</c> if they wait; otherwise, <c>false</c>.</returns>
	internal bool GetIsLayoutSuspended() => this.isLayoutSuspended;

	/// <summary>
	/// Returns the element that holds the layout, inside the auto-hide tab strips.
	/// </summary>
	/// <returns>The element, once the template is applied.</returns>
	internal Control? GetLayoutRoot() => this.layoutRoot;

	/// <summary>
	/// Returns the auto-hide tab strip at the left side.
	/// </summary>
	/// <returns>The tab strip, if the template has one.</returns>
	internal AutoHideTabStrip? GetLeftHostTabStrip() => this.leftTabStrip;

	/// <summary>
	/// Returns the largest size the content allows.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetMaximumContentSize() => (this.Child as DockedElement)?.MaxSize ?? new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <summary>
	/// Returns the smallest size the content allows.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetMinimumContentSize() => (this.Child as DockedElement)?.MinSize ?? default;

	/// <summary>
	/// Returns the auto-hide tab strip at the right side.
	/// </summary>
	/// <returns>The tab strip, if the template has one.</returns>
	internal AutoHideTabStrip? GetRightHostTabStrip() => this.rightTabStrip;

	/// <summary>
	/// Returns the selected tool window of the dock host: that of its only container, or the last active one.
	/// </summary>
	/// <returns>The tool window, if any.</returns>
	internal ToolWindow? GetSelectedToolWindow()
		=> ((this.Child as ToolWindowContainer)?.SelectedWindow as ToolWindow)
			?? NodeSearch.FindAllNodes<ToolWindow>(this, null).Select(n => n.Node()).OrderByDescending(w => w.LastActiveDateTime).FirstOrDefault();

	/// <summary>
	/// Returns the side of the dock host the specified tool window container is at.
	/// </summary>
	/// <param name="container">The container.</param>
	/// <returns>The side of its auto-hide tab strip, or the edge of the layout it is nearest to, if known.</returns>
	internal Dock? GetToolWindowContainerDock(ToolWindowContainer container)
	{
		if (this.autoHideLeftContainers.Contains(container))
			return Dock.Left;
		if (this.autoHideTopContainers.Contains(container))
			return Dock.Top;
		if (this.autoHideRightContainers.Contains(container))
			return Dock.Right;
		if (this.autoHideBottomContainers.Contains(container))
			return Dock.Bottom;

		// A docked container is at the side of the workspace it lies on, or at the nearest edge
		var root = this.layoutRoot ?? this;
		if ((container.TranslatePoint(default, root) is not { } position) || (container.Bounds.Width <= 0) || (container.Bounds.Height <= 0))
			return null;

		var rect = new Rect(position, container.Bounds.Size);
		if ((this.Workspace is { IsEffectivelyVisible: true } workspace) && (workspace.TranslatePoint(default, root) is { } workspacePosition))
		{
			var workspaceRect = new Rect(workspacePosition, workspace.Bounds.Size);
			if (rect.Right <= workspaceRect.Left)
				return Dock.Left;
			if (rect.Left >= workspaceRect.Right)
				return Dock.Right;
			if (rect.Bottom <= workspaceRect.Top)
				return Dock.Top;
			if (rect.Top >= workspaceRect.Bottom)
				return Dock.Bottom;
		}

		var size = root.Bounds.Size;
		var spansWidth = rect.Width >= size.Width - 1;
		var spansHeight = rect.Height >= size.Height - 1;
		var candidates = new List<(Dock Side, double Distance)>();
		if (!spansWidth || spansHeight)
		{
			candidates.Add((Dock.Left, rect.Left));
			candidates.Add((Dock.Right, size.Width - rect.Right));
		}
		if (!spansHeight || spansWidth)
		{
			candidates.Add((Dock.Top, rect.Top));
			candidates.Add((Dock.Bottom, size.Height - rect.Bottom));
		}

		return candidates.OrderBy(c => c.Distance).First().Side;
	}

	/// <summary>
	/// Returns the auto-hide tab strip at the top side.
	/// </summary>
	/// <returns>The tab strip, if the template has one.</returns>
	internal AutoHideTabStrip? GetTopHostTabStrip() => this.topTabStrip;

	/// <summary>
	/// Returns the number of tool window containers that show windows.
	/// </summary>
	/// <param name="includeAutoHide">Whether auto-hidden containers count.</param>
	/// <returns>The number of containers.</returns>
	internal int GetVisibleToolWindowContainerCount(bool includeAutoHide)
	{
		var result = (this.Child as DockedElement)?.GetVisibleToolWindowContainerCount() ?? 0;
		if (includeAutoHide)
		{
			foreach (var containers in new[] { this.autoHideLeftContainers, this.autoHideTopContainers, this.autoHideRightContainers, this.autoHideBottomContainers })
				result += containers.Count(c => c.Windows.Count > 0);
		}

		return result;
	}

	/// <summary>
	/// Returns whether content is being dragged while it stays in its former place.
	/// </summary>
	/// <returns><c>true</c> if it is; otherwise, <c>false</c>.</returns>
	internal bool HasDeferredContent() => this.deferredContent != null;

	/// <summary>
	/// Returns whether the floating window that shows the dock host has an owner window.
	/// </summary>
	/// <returns><c>true</c> if it has; otherwise, <c>false</c>.</returns>
	internal bool HasOwnerWindow() => this.dockSite != null;

	/// <summary>
	/// Hides the floating window of the dock host.
	/// </summary>
	internal void HideWindow()
	{
		if (!this.IsFloating())
			return;

		this.isHidden = true;
		if (this.Parent is Window window)
			window.Hide();
		else if (this.Parent is Control control)
			control.IsVisible = false;
	}

	/// <summary>
	/// Returns whether the auto-hide popup holds the focus or the pointer.
	/// </summary>
	/// <returns><c>true</c> if it does; otherwise, <c>false</c>.</returns>
	internal bool IsAutoHidePopupActive()
		=> (this.autoHidePopup != null) && (this.autoHidePopup.IsKeyboardFocusWithin || this.autoHidePopup.IsPointerOver);

	/// <summary>
	/// Returns whether the dock host is shown in a floating window.
	/// </summary>
	/// <returns><c>true</c> if it is floating; otherwise, <c>false</c>.</returns>
	internal bool IsFloating() => (this.dockSite != null) && !this.IsPrimary;

	/// <summary>
	/// Returns whether the dock host is shown.
	/// </summary>
	/// <returns><c>true</c> if it is shown; otherwise, <c>false</c>.</returns>
	internal bool IsOpen() => this.IsPrimary || (!this.isHidden && (this.Parent != null) && (this.GetVisualRoot() != null));

	/// <summary>
	/// Returns whether the floating window shows its own title bar; it does not when a single container shows its title bar.
	/// </summary>
	/// <returns><c>true</c> if it shows its title bar; otherwise, <c>false</c>.</returns>
	internal bool IsWindowTitleBarVisible() => this.LayoutKind is not (DockLayoutKind.SingleWindow or DockLayoutKind.SingleContainer);

	/// <summary>
	/// Shows the specified auto-hidden tool window in the auto-hide popup.
	/// </summary>
	/// <param name="toolWindow">The tool window.</param>
	internal void OpenAutoHidePopup(ToolWindow toolWindow)
	{
		if ((toolWindow.ParentContainer is not ToolWindowContainer container) || (container.State != DockingWindowState.AutoHide) || (this.autoHidePopupToolWindow == toolWindow))
			return;

		this.CloseAutoHidePopup(false, false);

		var side = this.GetToolWindowContainerDock(container) ?? Dock.Left;
		var size = container.GetDockedSize();
		var popup = new AutoHidePopupPanel(this) { Side = side };
		if ((side == Dock.Left) || (side == Dock.Right))
		{
			popup.Width = size.Width;
			popup.HorizontalAlignment = (side == Dock.Left) ? HorizontalAlignment.Left : HorizontalAlignment.Right;
		}
		else
		{
			popup.Height = size.Height;
			popup.VerticalAlignment = (side == Dock.Top) ? VerticalAlignment.Top : VerticalAlignment.Bottom;
		}

		this.autoHidePopup = popup;
		this.autoHidePopupToolWindow = toolWindow;
		if (container.SelectedWindow != toolWindow)
			container.SelectedWindow = toolWindow;

		var site = this.dockSite;
		if ((site == null) || site.ShouldHostPopups() || (this.autoHidePopupHost == null))
		{
			this.autoHidePopupHost?.Children.Add(popup);
			popup.Content = container;
		}
		else
		{
			popup.Content = container;
			var window = new DockedPopupWindow(this.layoutRoot ?? this, popup, true, true, false);
			site.InitializeAutoHidePopupWindow(window);
			window.DockTo(side);
			this.autoHidePopupWindow = window;
		}

		this.NotifyPeerChildrenChanged();
		site?.RaiseWindowAutoHidePopupOpened(toolWindow);
	}

	/// <summary>
	/// Shows the floating window of the dock host, after it was hidden or before it was ever shown.
	/// </summary>
	/// <param name="activate">Whether the window is activated.</param>
	internal void PollTryForceInitializeTimer(bool activate)
		=> Dispatcher.UIThread.Post(() => this.ShowWindow(activate), DispatcherPriority.Loaded);

	/// <summary>
	/// Brings the chrome and the auto-hide tab strips up to date with the layout.
	/// </summary>
	internal void RefreshLayout()
	{
		var layoutKind = this.LayoutKind;
		var newCanClose = NodeSearch.FindAllNodes<DockingWindow>(this, null).All(n => n.Node().CanCloseResolved);
		if (newCanClose != this.canClose)
		{
			this.canClose = newCanClose;
			this.CanCloseChanged?.Invoke(this, EventArgs.Empty);
		}

		if (layoutKind != this.lastLayoutKind)
		{
			this.lastLayoutKind = layoutKind;
			this.ChromeChanged?.Invoke(this, EventArgs.Empty);
		}

		this.SizeConstraintsChanged?.Invoke(this, EventArgs.Empty);

		foreach (var tabStrip in this.AutoHideTabStrips)
			tabStrip.Refresh();

		this.NotifyPeerChildrenChanged();
		this.InvalidateMeasure();
	}

	/// <summary>
	/// Sets when a window of the dock host was last active, as a restored layout orders its dock hosts.
	/// </summary>
	/// <param name="value">The date and time.</param>
	internal void SeedForSorting(DateTime value) => this.LastActiveDateTime = value;

	/// <summary>
	/// Sets the content being dragged, which stays in its former place until it is dropped.
	/// </summary>
	/// <param name="value">The content, or <c>null</c>.</param>
	internal void SetDeferredContent(IDockSiteCore? value) => this.deferredContent = value;

	/// <summary>
	/// Sets the offset of the pointer in the dock host when it was torn off.
	/// </summary>
	/// <param name="value">The offset.</param>
	internal void SetDragOffset(Vector value) => this.dragOffset = value;

	/// <summary>
	/// Sets whether the dock host is being changed by a docking operation, which refreshes it once it completes.
	/// </summary>
	/// <param name="value">Whether it is being changed.</param>
	internal void SetIsInvalidated(bool value) => this.isInvalidated = value;

	/// <summary>
	/// Sets whether layout changes wait until the layout is resumed.
	/// </summary>
	/// <param name="value">Whether they wait.</param>
	internal void SetIsLayoutSuspended(bool value) => this.isLayoutSuspended = value;

	/// <summary>
	/// Sets whether a replaced child keeps its dock host, as when it moves into a new split container.
	/// </summary>
	/// <param name="value">The new value.</param>
	internal void SetSuppressDockHostReset(bool value) => this.suppressDockHostReset = value;

	/// <summary>
	/// Returns whether the floating window that shows the dock host appears in the task bar.
	/// </summary>
	/// <returns><c>true</c> if it appears; otherwise, <c>false</c>.</returns>
	internal bool ShouldShowInTaskbar() => this.dockSite?.FloatingWindowShowInTaskBarMode != FloatingWindowShowInTaskBarMode.Never;

	/// <summary>
	/// Shows the floating window of the dock host when it has windows, creating the window if there is none yet.
	/// </summary>
	/// <param name="activate">Whether the window is activated.</param>
	internal void ShowWindow(bool activate)
	{
		var site = this.dockSite;
		if ((site == null) || !this.IsFloating() || this.IsEmpty)
			return;

		this.isHidden = false;
		if (this.Parent == null)
		{
			site.ResolveDropTarget(this).ApplyState(true, activate, false);
		}
		else if (this.Parent is Window window)
		{
			window.Show();
			if (activate)
				window.Activate();
		}
		else if (this.Parent is Control control)
		{
			control.IsVisible = true;
		}
	}

	/// <summary>
	/// Updates the title and icon of the floating window from the dock site.
	/// </summary>
	internal void UpdateTitle()
	{
		var site = this.dockSite;
		if (site == null)
			return;

		this.Title = site.GetFloatingDockHostTitle(this);
		this.Icon = site.FloatingWindowIcon;
		this.IconTemplate = site.FloatingWindowIconTemplate;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		this.layoutRoot = e.NameScope.Find<Control>("PART_LayoutRoot");
		this.autoHidePopupHost = e.NameScope.Find<Panel>("PART_AutoHidePopupHost");
		this.leftTabStrip = e.NameScope.Find<AutoHideTabStrip>("PART_LeftTabStrip");
		this.topTabStrip = e.NameScope.Find<AutoHideTabStrip>("PART_TopTabStrip");
		this.rightTabStrip = e.NameScope.Find<AutoHideTabStrip>("PART_RightTabStrip");
		this.bottomTabStrip = e.NameScope.Find<AutoHideTabStrip>("PART_BottomTabStrip");
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new DockHostAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		this.dockSite?.ProcessDockHostKeyDown(this, e);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == ChildProperty)
		{
			this.OnChildChanged(change.GetOldValue<Control?>(), change.GetNewValue<Control?>());
		}
		else if ((change.Property == IsKeyboardFocusWithinProperty) && change.GetNewValue<bool>())
		{
			this.LastActiveDateTime = DateTime.Now;
		}
	}

	private void NotifyPeerChildrenChanged()
		=> (ControlAutomationPeer.FromElement(this) as DockHostAutomationPeer)?.OnChildrenChanged();

	private void OnAutoHideContainersChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		if (e.OldItems != null)
		{
			foreach (var container in e.OldItems.OfType<ToolWindowContainer>())
			{
				if ((this.autoHidePopup?.Content == container) || ((this.autoHidePopupToolWindow?.ParentContainer == container) && !this.IsInAutoHideCollection(container)))
					this.CloseAutoHidePopup(false, false);
			}
		}

		if (e.NewItems != null)
		{
			foreach (var container in e.NewItems.OfType<ToolWindowContainer>())
			{
				container.State = DockingWindowState.AutoHide;
				container.DockHost = this;
			}
		}

		foreach (var tabStrip in this.AutoHideTabStrips)
			tabStrip.Refresh();
		this.NotifyPeerChildrenChanged();
	}

	private void OnChildChanged(Control? oldValue, Control? newValue)
	{
		if (oldValue != null)
		{
			if (oldValue.Parent == this)
				this.LogicalChildren.Remove(oldValue);
			if (!this.suppressDockHostReset && (oldValue is DockedElement oldElement) && (oldElement.DockHost == this))
				oldElement.DockHost = null;
		}

		if (newValue != null)
		{
			if (newValue.Parent == null)
				this.LogicalChildren.Add(newValue);
			if (newValue is DockedElement newElement)
				newElement.DockHost = this;
		}

		// A child set while the layout is being rebuilt (suppressed reset) does not hold the workspace yet
		if (this.IsPrimary && !this.suppressDockHostReset)
			this.dockSite!.RefreshMdiState();
		if (!this.isInvalidated && !this.isLayoutSuspended)
			this.RefreshLayout();
	}

	private bool IsInAutoHideCollection(ToolWindowContainer container)
		=> this.autoHideLeftContainers.Contains(container) || this.autoHideTopContainers.Contains(container)
			|| this.autoHideRightContainers.Contains(container) || this.autoHideBottomContainers.Contains(container);

	#endregion

	#region Interface Implementations

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes
	{
		get
		{
			if ((this.deferredContent ?? this.Child as IDockSiteCore) is { } content)
				yield return content;

			foreach (var containers in new[] { this.autoHideLeftContainers, this.autoHideTopContainers, this.autoHideRightContainers, this.autoHideBottomContainers })
			{
				foreach (var container in containers)
					yield return container;
			}
		}
	}

	/// <inheritdoc/>
	DockHost? IDockTarget.DockHost => this;

	/// <inheritdoc/>
	DockingWindowState IDockTarget.GetState(Dock? side) => ((side == null) && (this.MdiHost != null)) ? DockingWindowState.Document : DockingWindowState.Docked;

	/// <inheritdoc/>
	bool IDockGuideHost.HasDockGuides => true;

	/// <inheritdoc/>
	bool IDockGuideHost.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsAttach(DockHost? draggedDockHost) => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsInnerSideDock(DockHost? draggedDockHost) => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsOuterSideDock(DockHost? draggedDockHost)
		=> (draggedDockHost == null) || NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, null).All(n => n.Node().CanDockResolved);

	#endregion
}
