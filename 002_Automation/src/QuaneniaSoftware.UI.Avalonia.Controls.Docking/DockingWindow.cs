namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Input;
using global::Avalonia.LogicalTree;
using global::Avalonia.Media;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Represents a window of a <see cref="Docking.DockSite"/>: a tool window or a document that can be opened, closed, docked,
/// floated and moved between containers.
/// </summary>
public abstract class DockingWindow : ContentControl, IDockTarget, IDockSiteCore
{
	private ActivatableWindow? container;
	private DockSite? dockSite;
	private DelegateCommand<object>? activateCommand;
	private DelegateCommand<object>? closeAllInContainerCommand;
	private DelegateCommand<object>? closeCommand;
	private DelegateCommand<object>? closeOthersCommand;
	private DelegateCommand<object>? floatAllInContainerCommand;
	private DelegateCommand<object>? floatCommand;
	private DelegateCommand<object>? moveToMdiCommand;
	private DelegateCommand<object>? moveToNewHorizontalContainerCommand;
	private DelegateCommand<object>? moveToNewVerticalContainerCommand;
	private DelegateCommand<object>? moveToNextContainerCommand;
	private DelegateCommand<object>? moveToPreviousContainerCommand;
	private DelegateCommand<object>? moveToPrimaryMdiHostCommand;
	private DelegateCommand<object>? setTabbedMdiLayoutKindCommand;
	/// <summary>
	/// Every resolved flag starts true, matching the "?? true" fallback used when there is no site.
	/// </summary>
	private bool canAttachResolved = true;
	private bool canBecomeDocumentResolved = true;
	private bool canCloseResolved = true;
	private bool canDockResolved = true;
	private bool canDragTabResolved = true;
	private bool canDragToLinkedDockSitesResolved = true;
	private bool canFloatResolved = true;
	private bool isClearingContainer;
	/// <summary>
	/// This flag is true while IsOpen is being made to match the container, so that the change is
	/// not treated as a request to open or close.
	/// </summary>
	private bool isSyncingIsOpen;
	private bool isThemeFromDockSite;
	/// <summary>
	/// This holds the floating state taken when the window left its last container. It is read only
	/// while the window is closed.
	/// </summary>
	private bool lastIsFloating;
	private DockingWindowState state;
	/// <summary>
	/// A new identifier is generated per instance. The setter lets a saved identifier replace it.
	/// </summary>
	private Guid uniqueId = Guid.NewGuid();

	#region Properties

	/// <summary>Identifies the <see cref="CanSerialize"/> property.</summary>
	public static readonly StyledProperty<bool> CanSerializeProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanSerialize), true);
	/// <summary>Identifies the <see cref="CanCloseResolved"/> property.</summary>
	public static readonly DirectProperty<DockingWindow, bool> CanCloseResolvedProperty = AvaloniaProperty.RegisterDirect<DockingWindow, bool>(nameof(CanCloseResolved), o => o.CanCloseResolved);
	/// <summary>Identifies the <see cref="CloseReason"/> property.</summary>
	public static readonly StyledProperty<CloseOperation> CloseReasonProperty = AvaloniaProperty.Register<DockingWindow, CloseOperation>(nameof(CloseReason));
	/// <summary>Identifies the <see cref="ContainerDockedSize"/> property.</summary>
	public static readonly StyledProperty<Size> ContainerDockedSizeProperty = AvaloniaProperty.Register<DockingWindow, Size>(nameof(ContainerDockedSize), new Size(300, 200));
	/// <summary>Identifies the <see cref="ContainerMaxSize"/> property.</summary>
	public static readonly StyledProperty<Size> ContainerMaxSizeProperty = AvaloniaProperty.Register<DockingWindow, Size>(nameof(ContainerMaxSize), new Size(double.PositiveInfinity, double.PositiveInfinity));
	/// <summary>Identifies the <see cref="ContainerMinSize"/> property.</summary>
	public static readonly StyledProperty<Size> ContainerMinSizeProperty = AvaloniaProperty.Register<DockingWindow, Size>(nameof(ContainerMinSize), new Size(30, 30));
	/// <summary>Identifies the <see cref="Icon"/> property.</summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<DockingWindow, object?>(nameof(Icon));
	/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate?>(nameof(IconTemplate));
	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsActive));
	/// <summary>Identifies the <see cref="IsOpen"/> property.</summary>
	public static readonly StyledProperty<bool> IsOpenProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsOpen));
	/// <summary>Identifies the <see cref="IsSelected"/> property.</summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsSelected));
	/// <summary>Identifies the <see cref="SerializationId"/> property.</summary>
	public static readonly StyledProperty<string?> SerializationIdProperty = AvaloniaProperty.Register<DockingWindow, string?>(nameof(SerializationId));
	/// <summary>Identifies the <see cref="SizeToContentModes"/> property.</summary>
	public static readonly StyledProperty<SizeToContentModes> SizeToContentModesProperty = AvaloniaProperty.Register<DockingWindow, SizeToContentModes>(nameof(SizeToContentModes));
	/// <summary>Identifies the <see cref="TabbedMdiLayoutKind"/> property.</summary>
	public static readonly StyledProperty<TabLayoutKind> TabbedMdiLayoutKindProperty = AvaloniaProperty.Register<DockingWindow, TabLayoutKind>(nameof(TabbedMdiLayoutKind), TabLayoutKind.Normal);
	/// <summary>Identifies the <see cref="TabbedMdiTabContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> TabbedMdiTabContextContentTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate?>(nameof(TabbedMdiTabContextContentTemplate));
	/// <summary>Identifies the <see cref="TabFlashColor"/> property.</summary>
	public static readonly StyledProperty<Color> TabFlashColorProperty = AvaloniaProperty.Register<DockingWindow, Color>(nameof(TabFlashColor), Color.FromArgb(128, 255, 160, 0));
	/// <summary>Identifies the <see cref="TabFlashMode"/> property.</summary>
	public static readonly StyledProperty<TabFlashMode> TabFlashModeProperty = AvaloniaProperty.Register<DockingWindow, TabFlashMode>(nameof(TabFlashMode));
	/// <summary>Identifies the <see cref="TabTintColor"/> property.</summary>
	public static readonly StyledProperty<Color> TabTintColorProperty = AvaloniaProperty.Register<DockingWindow, Color>(nameof(TabTintColor), Colors.Transparent);
	/// <summary>Identifies the <see cref="TabToolTip"/> property.</summary>
	public static readonly StyledProperty<object?> TabToolTipProperty = AvaloniaProperty.Register<DockingWindow, object?>(nameof(TabToolTip));
	/// <summary>Identifies the <see cref="Title"/> property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<DockingWindow, string?>(nameof(Title));
	/// <summary>Identifies the <see cref="UniqueId"/> property.</summary>
	public static readonly DirectProperty<DockingWindow, Guid> UniqueIdProperty = AvaloniaProperty.RegisterDirect<DockingWindow, Guid>(nameof(UniqueId), o => o.UniqueId, (o, v) => o.UniqueId = v);
	/// <summary>Identifies the <see cref="WindowGroupName"/> property.</summary>
	public static readonly StyledProperty<string?> WindowGroupNameProperty = AvaloniaProperty.Register<DockingWindow, string?>(nameof(WindowGroupName));

	/// <summary>
	/// Gets a value indicating whether the window can attach as a tab to other windows.
	/// </summary>
	public bool CanAttachResolved => this.canAttachResolved;

	/// <summary>
	/// Gets a value indicating whether the window can become a document.
	/// </summary>
	public bool CanBecomeDocumentResolved => this.canBecomeDocumentResolved;

	/// <summary>
	/// Gets a value indicating whether the window can close.
	/// </summary>
	public bool CanCloseResolved
	{
		get => this.canCloseResolved;
		// CanCloseResolved is the only resolved value that raises a property change. The others
		// are plain fields, and bindings on them do not update.
		private set => this.SetAndRaise(CanCloseResolvedProperty, ref this.canCloseResolved, value);
	}

	/// <summary>
	/// Gets a value indicating whether other windows can dock to the sides of the window.
	/// </summary>
	public bool CanDockResolved => this.canDockResolved;

	/// <summary>
	/// Gets a value indicating whether the tab of the window can be dragged.
	/// </summary>
	public bool CanDragTabResolved => this.canDragTabResolved;

	/// <summary>
	/// Gets a value indicating whether the window can be dragged to linked dock sites.
	/// </summary>
	public bool CanDragToLinkedDockSitesResolved => this.canDragToLinkedDockSitesResolved;

	/// <summary>
	/// Gets a value indicating whether the window can float.
	/// </summary>
	public bool CanFloatResolved => this.canFloatResolved;

	/// <summary>
	/// Gets or sets a value indicating whether the window is saved with the layout.
	/// </summary>
	public bool CanSerialize
	{
		get => this.GetValue(CanSerializeProperty);
		set => this.SetValue(CanSerializeProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the window can move to a new horizontal tab group below its current one.
	/// </summary>
	public bool CanMoveToNewHorizontalContainer => this.CanMoveToNewContainer();

	/// <summary>
	/// Gets a value indicating whether the window can move to a new vertical tab group beside its current one.
	/// </summary>
	public bool CanMoveToNewVerticalContainer => this.CanMoveToNewContainer();

	/// <summary>
	/// Gets a value indicating whether the window can move to the next tab group.
	/// </summary>
	public bool CanMoveToNextContainer => this.GetSiblingMdiContainer(1) != null;

	/// <summary>
	/// Gets a value indicating whether the window can move to the previous tab group.
	/// </summary>
	public bool CanMoveToPreviousContainer => this.GetSiblingMdiContainer(-1) != null;

	/// <summary>
	/// Gets the reason the window was last closed.
	/// </summary>
	public CloseOperation CloseReason => this.GetValue(CloseReasonProperty);

	/// <summary>
	/// Gets or sets the size of the container the window is docked in, used when a container is created for it.
	/// </summary>
	public Size ContainerDockedSize
	{
		get => this.GetValue(ContainerDockedSizeProperty);
		set => this.SetValue(ContainerDockedSizeProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum size of the container the window is docked in.
	/// </summary>
	public Size ContainerMaxSize
	{
		get => this.GetValue(ContainerMaxSizeProperty);
		set => this.SetValue(ContainerMaxSizeProperty, value);
	}

	/// <summary>
	/// Gets the maximum size of the container, never less than <see cref="ContainerMinSizeResolved"/>.
	/// </summary>
	public Size ContainerMaxSizeResolved
	{
		get
		{
			var min = this.ContainerMinSizeResolved;
			var max = this.ContainerMaxSize;
			// Max is raised to min on each side. Example: min 30x30 with max 20x∞ gives 30x∞.
			return new Size(Math.Max(min.Width, max.Width), Math.Max(min.Height, max.Height));
		}
	}

	/// <summary>
	/// Gets or sets the minimum size of the container the window is docked in.
	/// </summary>
	public Size ContainerMinSize
	{
		get => this.GetValue(ContainerMinSizeProperty);
		set => this.SetValue(ContainerMinSizeProperty, value);
	}

	/// <summary>
	/// Gets the minimum size of the container, never negative.
	/// </summary>
	public Size ContainerMinSizeResolved
	{
		get
		{
			var min = this.ContainerMinSize;
			// A negative minimum becomes 0 on that side. Example: (-5, 40) gives (0, 40).
			return new Size(Math.Max(0, min.Width), Math.Max(0, min.Height));
		}
	}

	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that contains the window, if it is open.
	/// </summary>
	public DockHost? DockHost => this.container?.DockHost;

	/// <summary>
	/// Gets or sets the <see cref="Docking.DockSite"/> the window is registered with; <c>null</c> unregisters it.
	/// </summary>
	public DockSite? DockSite
	{
		get => this.dockSite;
		set
		{
			// The field is assigned before the old site unregisters and the new site registers the
			// window. During both calls, DockSite already returns the new value.
			var oldValue = this.dockSite;
			// Assigning the same site again returns here, so the window is never registered twice
			// with one site.
			if (oldValue == value)
				return;

			this.dockSite = value;
			// With a null value only unregistration happens, and the window keeps its container.
			oldValue?.UnregisterWindow(this);
			value?.RegisterWindow(this, !this.IsContainerForItem);
			// Without a site every permission resolves to true, so setting null resets all of
			// them.
			this.UpdateResolvedValues();
		}
	}

	/// <summary>
	/// Gets or sets the icon.
	/// </summary>
	public object? Icon
	{
		get => this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the icon.
	/// </summary>
	public IDataTemplate? IconTemplate
	{
		get => this.GetValue(IconTemplateProperty);
		set => this.SetValue(IconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the window is the active window of its dock site.
	/// </summary>
	public bool IsActive
	{
		get => this.GetValue(IsActiveProperty);
		set => this.SetValue(IsActiveProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the window is in a container now.
	/// </summary>
	public bool IsCurrentlyOpen => this.container != null;

	/// <summary>
	/// Gets a value indicating whether the window is in a floating dock host, or was when it closed.
	/// </summary>
	public bool IsFloating => (this.DockHost is { } dockHost) ? dockHost.IsFloating() : this.lastIsFloating;

	/// <summary>
	/// Gets or sets a value indicating whether the window is open; setting it opens or closes the window.
	/// </summary>
	public bool IsOpen
	{
		get => this.GetValue(IsOpenProperty);
		set => this.SetValue(IsOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the window is the selected window of its container.
	/// </summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>
	/// Gets the date and time the window was last active.
	/// </summary>
	public DateTime LastActiveDateTime { get; internal set; }

	/// <summary>
	/// Gets the element within the window that last had the focus.
	/// </summary>
	public IInputElement? LastFocusedElement { get; private set; }

	/// <summary>
	/// Gets the container that holds the window.
	/// </summary>
	public DockingWindowContainerBase? ParentContainer => this.container as DockingWindowContainerBase;

	/// <summary>
	/// Gets or sets the identifier that matches the window with its serialized data.
	/// </summary>
	public string? SerializationId
	{
		get => this.GetValue(SerializationIdProperty);
		set => this.SetValue(SerializationIdProperty, value);
	}

	/// <summary>
	/// Gets or sets where the window sizes itself to its content.
	/// </summary>
	public SizeToContentModes SizeToContentModes
	{
		get => this.GetValue(SizeToContentModesProperty);
		set => this.SetValue(SizeToContentModesProperty, value);
	}

	/// <summary>
	/// Gets the state of the window: the state of its container, or the state it had when it closed.
	/// </summary>
	public DockingWindowState State
	{
		// While in a container, the state is read from it each time. When closed, the state
		// snapshot taken on leaving is returned.
		get => (this.container != null) ? GetContainerState(this.container, this.state) : this.state;
		internal set => this.state = value;
	}

	/// <summary>
	/// Gets or sets the layout kind of the window's tab in tabbed MDI.
	/// </summary>
	public TabLayoutKind TabbedMdiLayoutKind
	{
		get => this.GetValue(TabbedMdiLayoutKindProperty);
		set => this.SetValue(TabbedMdiLayoutKindProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the context content shown in the window's tab in tabbed MDI.
	/// </summary>
	public IDataTemplate? TabbedMdiTabContextContentTemplate
	{
		get => this.GetValue(TabbedMdiTabContextContentTemplateProperty);
		set => this.SetValue(TabbedMdiTabContextContentTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the color the window's tab flashes with.
	/// </summary>
	public Color TabFlashColor
	{
		get => this.GetValue(TabFlashColorProperty);
		set => this.SetValue(TabFlashColorProperty, value);
	}

	/// <summary>
	/// Gets or sets how the window's tab flashes.
	/// </summary>
	public TabFlashMode TabFlashMode
	{
		get => this.GetValue(TabFlashModeProperty);
		set => this.SetValue(TabFlashModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the color the window's tab is tinted with.
	/// </summary>
	public Color TabTintColor
	{
		get => this.GetValue(TabTintColorProperty);
		set => this.SetValue(TabTintColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip of the window's tab.
	/// </summary>
	public object? TabToolTip
	{
		get => this.GetValue(TabToolTipProperty);
		set => this.SetValue(TabToolTipProperty, value);
	}

	/// <summary>
	/// Gets or sets the title.
	/// </summary>
	public string? Title
	{
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the identifier of the window, unique within its dock site.
	/// </summary>
	public Guid UniqueId
	{
		get => this.uniqueId;
		set => this.SetAndRaise(UniqueIdProperty, ref this.uniqueId, value);
	}

	/// <summary>
	/// Gets or sets the name of the group of windows a newly opened window joins.
	/// </summary>
	public string? WindowGroupName
	{
		get => this.GetValue(WindowGroupNameProperty);
		set => this.SetValue(WindowGroupNameProperty, value);
	}

	/// <summary>
	/// Gets or sets the element that holds the window (a container, or a standard MDI host); set by that element.
	/// </summary>
	internal ActivatableWindow? Container
	{
		get => this.container;
		set
		{
			// The old container's state and floating flag are copied into fields before the
			// container is replaced. This lets State and IsFloating keep reporting where the
			// window was after it closes. OnContainerLeaving runs while Container still returns
			// the old holder.
			var oldValue = this.container;
			if (oldValue == value)
				return;

			if (oldValue != null)
			{
				this.state = GetContainerState(oldValue, this.state);
				// A container without a dock host counts as not floating.
				this.lastIsFloating = oldValue.DockHost?.IsFloating() ?? false;
				this.OnContainerLeaving();
			}

			// The field is assigned before the new container's state is read, and before the
			// resolved values are recomputed. Both of those steps read the new container through
			// ParentContainer, State and DockHost.
			this.container = value;
			if (value != null)
				this.state = GetContainerState(value, this.state);

			// The resolved permissions depend on State and on the tabbed MDI host of the parent
			// container, so every change of container may change them.
			this.UpdateResolvedValues();
			// A window that enters a container before it has a dock site picks up the site of that
			// container here.
			this.EnsureRegistered();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the window was created by the dock site for an item of an items source.
	/// </summary>
	internal bool IsContainerForItem { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the dock site is updating its items source for the window.
	/// </summary>
	internal bool IsUpdatingItemsSource { get; set; }

	#endregion

	#region Commands

	/// <summary>
	/// Gets the command that activates the window.
	/// </summary>
	public ICommand ActivateCommand
		=> this.activateCommand ??= new DelegateCommand<object>(_ => this.Activate(true), _ => this.DockSite != null);

	/// <summary>
	/// Gets the command that closes all the windows of the window's container.
	/// </summary>
	public ICommand CloseAllInContainerCommand
		=> this.closeAllInContainerCommand ??= new DelegateCommand<object>(_ => this.CloseWindows(this.GetContainerWindows()), _ => this.GetContainerWindows().Any(w => w.CanCloseResolved));

	/// <summary>
	/// Gets the command that closes the window.
	/// </summary>
	public ICommand CloseCommand
		=> this.closeCommand ??= new DelegateCommand<object>(_ => this.Close(), _ => this.CanCloseResolved);

	/// <summary>
	/// Gets the command that closes the other windows of the window's container.
	/// </summary>
	public ICommand CloseOthersCommand
		=> this.closeOthersCommand ??= new DelegateCommand<object>(_ => this.CloseWindows(this.GetContainerWindows().Where(w => w != this)), _ => this.GetContainerWindows().Any(w => w != this && w.CanCloseResolved));

	/// <summary>
	/// Gets the command that floats all the windows of the window's container.
	/// </summary>
	public ICommand FloatAllInContainerCommand
		=> this.floatAllInContainerCommand ??= new DelegateCommand<object>(_ => this.DockSite?.CreateDockSiteAdapter().FloatWindowGroup(this.GetContainerWindows().ToList(), null, null), _ => this.GetContainerWindows().All(w => w.CanFloatResolved));

	/// <summary>
	/// Gets the command that floats the window.
	/// </summary>
	public ICommand FloatCommand
		=> this.floatCommand ??= new DelegateCommand<object>(_ => this.Float(), _ => this.CanFloatResolved);

	/// <summary>
	/// Gets the command that moves the window to MDI; the parameter may be the <see cref="IDockTarget"/> to move to.
	/// </summary>
	public ICommand MoveToMdiCommand
		=> this.moveToMdiCommand ??= new DelegateCommand<object>(p => this.DockSite?.CreateDockSiteAdapter().TryOpenAsDocument(this, p as IDockTarget), _ => this.CanBecomeDocumentResolved);

	/// <summary>
	/// Gets the command that moves the window to a new horizontal tab group below its current one.
	/// </summary>
	public ICommand MoveToNewHorizontalContainerCommand
		=> this.moveToNewHorizontalContainerCommand ??= new DelegateCommand<object>(_ => this.MoveToNewContainer(Dock.Bottom), _ => this.CanMoveToNewHorizontalContainer);

	/// <summary>
	/// Gets the command that moves the window to a new vertical tab group beside its current one.
	/// </summary>
	public ICommand MoveToNewVerticalContainerCommand
		=> this.moveToNewVerticalContainerCommand ??= new DelegateCommand<object>(_ => this.MoveToNewContainer(Dock.Right), _ => this.CanMoveToNewVerticalContainer);

	/// <summary>
	/// Gets the command that moves the window to the next tab group.
	/// </summary>
	public ICommand MoveToNextContainerCommand
		=> this.moveToNextContainerCommand ??= new DelegateCommand<object>(_ => this.MoveToContainer(this.GetSiblingMdiContainer(1)), _ => this.CanMoveToNextContainer);

	/// <summary>
	/// Gets the command that moves the window to the previous tab group.
	/// </summary>
	public ICommand MoveToPreviousContainerCommand
		=> this.moveToPreviousContainerCommand ??= new DelegateCommand<object>(_ => this.MoveToContainer(this.GetSiblingMdiContainer(-1)), _ => this.CanMoveToPreviousContainer);

	/// <summary>
	/// Gets the command that moves the window to the MDI host of the primary dock host.
	/// </summary>
	public ICommand MoveToPrimaryMdiHostCommand
		=> this.moveToPrimaryMdiHostCommand ??= new DelegateCommand<object>(_ => this.DockSite?.CreateDockSiteAdapter().TryOpenAsDocument(this, this.DockSite.PrimaryDockHost), _ => this.CanBecomeDocumentResolved && (this.DockSite?.PrimaryDockHost != null));

	/// <summary>
	/// Gets the command that sets the <see cref="TabbedMdiLayoutKind"/>; the parameter is the <see cref="TabLayoutKind"/>.
	/// </summary>
	public ICommand SetTabbedMdiLayoutKindCommand
		=> this.setTabbedMdiLayoutKindCommand ??= new DelegateCommand<object>(p => { if (p is TabLayoutKind kind) this.TabbedMdiLayoutKind = kind; });

	#endregion

	#region Methods

	/// <summary>
	/// Opens the window if needed, brings it to the front and focuses it.
	/// </summary>
	public void Activate()
		=> this.Activate(true);

	/// <summary>
	/// Opens the window if needed and brings it to the front.
	/// </summary>
	/// <param name="focus">Whether the window becomes the active, focused window.</param>
	public void Activate(bool focus)
		=> this.DockSite?.CreateDockSiteAdapter().ShowWindow(this, focus);

	/// <summary>
	/// Closes the window; the <see cref="Docking.DockSite.WindowsClosing"/> event may cancel it.
	/// </summary>
	public void Close()
		=> this.DockSite?.CreateDockSiteAdapter().Close(this, CloseOperation.Closing, false, true);

	/// <summary>
	/// Closes the window and unregisters it from its dock site.
	/// </summary>
	public void Destroy()
		=> this.DockSite?.CreateDockSiteAdapter().RemoveWindow(this);

	/// <summary>
	/// Floats the window.
	/// </summary>
	public virtual void Float()
		=> this.DockSite?.CreateDockSiteAdapter().FloatWindowGroup(new SetterList<DockingWindow>(this), null, null);

	/// <summary>
	/// Opens the window at its last location, or at its default location, and brings it to the front.
	/// </summary>
	public void Open()
		=> this.DockSite?.CreateDockSiteAdapter().ShowWindow(this, false);

	/// <summary>
	/// Makes <see cref="IsOpen"/> match whether the window is in a container.
	/// </summary>
	internal void EnsureDepSynced()
		=> this.SetIsOpen(this.IsCurrentlyOpen);

	/// <summary>
	/// Returns the size a floating window takes when the window floats: its docked size within its size limits.
	/// </summary>
	/// <returns>The size.</returns>
	internal Size GetDefaultFloatingSize()
	{
		var size = this.ContainerDockedSize;
		var min = this.ContainerMinSizeResolved;
		var max = this.ContainerMaxSizeResolved;
		// Each side is clamped into min..max. Max is raised first, so min wins when the limits
		// conflict. Example: docked 300x200, min 30x30, max 250x∞ gives 250x200.
		return new Size(Math.Min(max.Width, Math.Max(min.Width, size.Width)), Math.Min(max.Height, Math.Max(min.Height, size.Height)));
	}

	/// <summary>
	/// Returns the index of the window in its container.
	/// </summary>
	/// <returns>The index, or <c>-1</c> when the window is not in a container.</returns>
	internal int GetIndexInContainer()
	{
		// A window in neither kind of holder reports -1.
		if (this.container is DockingWindowContainerBase windowContainer)
			return windowContainer.WindowsCore.IndexOf(this);

		// A DockHostLayout holding the window directly supplies the index itself.
		return (this.container is DockHostLayout layout) ? layout.GetIndexInContainer(this) : -1;
	}

	/// <summary>
	/// Returns whether the dock site is clearing the window as a container of an item.
	/// </summary>
	/// <returns><c>true</c> if it is clearing it; otherwise, <c>false</c>.</returns>
	internal bool GetIsClearingContainer() => this.isClearingContainer;

	/// <summary>
	/// Returns whether the theme of the window was applied by the dock site.
	/// </summary>
	/// <returns><c>true</c> if the dock site applied it; otherwise, <c>false</c>.</returns>
	internal bool GetIsThemeFromDockSite() => this.isThemeFromDockSite;

	/// <summary>
	/// Called before the window is placed at its default location; a derived window may change the location.
	/// </summary>
	/// <param name="e">The event data, whose target, side and floating settings may be changed.</param>
	protected internal virtual void OnDefaultLocationRequested(DockingWindowDefaultLocationEventArgs e)
	{
	}

	/// <summary>
	/// Brings <see cref="IsOpen"/> up to date and refreshes the commands, once the window opened or closed.
	/// </summary>
	internal void RaiseIsOpenChanged()
	{
		this.EnsureDepSynced();
		this.RaiseCommandsCanExecuteChanged();
	}

	/// <summary>
	/// Sets whether the dock site is clearing the window as a container of an item.
	/// </summary>
	/// <param name="value">The new value.</param>
	internal void SetIsClearingContainer(bool value) => this.isClearingContainer = value;

	/// <summary>
	/// Sets <see cref="IsOpen"/> without opening or closing the window.
	/// </summary>
	/// <param name="value">The new value.</param>
	internal void SetIsOpen(bool value)
	{
		// The previous flag is saved and restored rather than cleared. A nested call therefore
		// cannot end the outer sync early, and the flag is restored even if a property-changed
		// handler throws.
		var wasSyncing = this.isSyncingIsOpen;
		this.isSyncingIsOpen = true;
		try
		{
			// SetCurrentValue changes the value without replacing a binding or style on IsOpen.
			// OnPropertyChanged sees isSyncingIsOpen and does not open or close the window.
			this.SetCurrentValue(IsOpenProperty, value);
		}
		finally
		{
			this.isSyncingIsOpen = wasSyncing;
		}
	}

	/// <summary>
	/// Sets whether the theme of the window was applied by the dock site.
	/// </summary>
	/// <param name="value">The new value.</param>
	internal void SetIsThemeFromDockSite(bool value) => this.isThemeFromDockSite = value;

	/// <summary>
	/// Updates <see cref="CanAttachResolved"/>.
	/// </summary>
	internal void UpdateCanAttachResolved()
	{
		var tabbedMdiHost = this.GetTabbedMdiHost();
		// Attach, dock and tab dragging are decided by state instead. A tool window in the
		// Document state uses the tabbed MDI host's settings, and falls back to true when there is
		// no host.
		this.canAttachResolved = this.IsDocumentSettingResolved()
			? (tabbedMdiHost?.CanDocumentsAttach ?? true)
			: (this.DockSite?.CanToolWindowsAttach ?? true);
	}

	/// <summary>
	/// Updates <see cref="CanBecomeDocumentResolved"/>.
	/// </summary>
	internal void UpdateCanBecomeDocumentResolved()
	{
		// Document windows can always become documents. For other windows, a missing site gives
		// true on both sides, because null differs from MdiKind.None. So without a site the result
		// is true.
		this.canBecomeDocumentResolved = (this is DocumentWindow) || ((this.DockSite?.CanToolWindowsBecomeDocuments ?? true) && (this.DockSite?.MdiKind != MdiKind.None));
		this.moveToMdiCommand?.RaiseCanExecuteChanged();
		this.moveToPrimaryMdiHostCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Updates <see cref="CanCloseResolved"/>.
	/// </summary>
	internal void UpdateCanCloseResolved()
	{
		// Close, float and drag-to-linked-sites are decided by window type: anything that is not a
		// ToolWindow uses the document settings.
		this.CanCloseResolved = (this is ToolWindow)
			? (this.DockSite?.CanToolWindowsClose ?? true)
			: (this.DockSite?.CanDocumentWindowsClose ?? true);
		this.closeCommand?.RaiseCanExecuteChanged();
		this.closeOthersCommand?.RaiseCanExecuteChanged();
		this.closeAllInContainerCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Updates <see cref="CanDockResolved"/>.
	/// </summary>
	internal void UpdateCanDockResolved()
	{
		var tabbedMdiHost = this.GetTabbedMdiHost();
		this.canDockResolved = this.IsDocumentSettingResolved()
			? (tabbedMdiHost?.CanDocumentsDock ?? true)
			: (this.DockSite?.CanToolWindowsDock ?? true);
	}

	/// <summary>
	/// Updates <see cref="CanDragTabResolved"/>.
	/// </summary>
	internal void UpdateCanDragTabResolved()
	{
		var tabbedMdiHost = this.GetTabbedMdiHost();
		this.canDragTabResolved = this.IsDocumentSettingResolved()
			? (tabbedMdiHost?.CanDocumentTabsDrag ?? true)
			: (this.DockSite?.CanToolWindowTabsDrag ?? true);
	}

	/// <summary>
	/// Updates <see cref="CanDragToLinkedDockSitesResolved"/>.
	/// </summary>
	internal void UpdateCanDragToLinkedDockSitesResolved()
	{
		this.canDragToLinkedDockSitesResolved = (this is ToolWindow)
			? (this.DockSite?.CanToolWindowsDragToLinkedDockSites ?? true)
			: (this.DockSite?.CanDocumentWindowsDragToLinkedDockSites ?? true);
	}

	/// <summary>
	/// Updates <see cref="CanFloatResolved"/>.
	/// </summary>
	internal void UpdateCanFloatResolved()
	{
		this.canFloatResolved = (this is ToolWindow)
			? (this.DockSite?.CanToolWindowsFloat ?? true)
			: (this.DockSite?.CanDocumentWindowsFloat ?? true);
		this.floatCommand?.RaiseCanExecuteChanged();
		this.floatAllInContainerCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Updates all the resolved permissions and the commands that depend on them.
	/// </summary>
	internal void UpdateResolvedValues()
	{
		this.UpdateCanAttachResolved();
		this.UpdateCanBecomeDocumentResolved();
		this.UpdateCanCloseResolved();
		this.UpdateCanDockResolved();
		this.UpdateCanDragTabResolved();
		this.UpdateCanDragToLinkedDockSitesResolved();
		this.UpdateCanFloatResolved();
		// The Update methods already raise some commands. This raises all the created commands
		// once more, for those whose can-execute depends on container or state.
		this.RaiseCommandsCanExecuteChanged();
	}

	/// <summary>
	/// Called when the window leaves its container, before <see cref="Container"/> changes.
	/// </summary>
	private protected virtual void OnContainerLeaving()
	{
	}

	/// <summary>
	/// Raises the <c>CanExecuteChanged</c> event of the commands.
	/// </summary>
	private protected virtual void RaiseCommandsCanExecuteChanged()
	{
		// Only commands that were already created are raised. SetTabbedMdiLayoutKindCommand has no
		// can-execute condition and is not listed.
		this.activateCommand?.RaiseCanExecuteChanged();
		this.closeAllInContainerCommand?.RaiseCanExecuteChanged();
		this.closeCommand?.RaiseCanExecuteChanged();
		this.closeOthersCommand?.RaiseCanExecuteChanged();
		this.floatAllInContainerCommand?.RaiseCanExecuteChanged();
		this.floatCommand?.RaiseCanExecuteChanged();
		this.moveToMdiCommand?.RaiseCanExecuteChanged();
		this.moveToNewHorizontalContainerCommand?.RaiseCanExecuteChanged();
		this.moveToNewVerticalContainerCommand?.RaiseCanExecuteChanged();
		this.moveToNextContainerCommand?.RaiseCanExecuteChanged();
		this.moveToPreviousContainerCommand?.RaiseCanExecuteChanged();
		this.moveToPrimaryMdiHostCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// A breadcrumb container reports its own state and a content node means Document. For any
	/// other holder, the last known state is kept.
	/// </summary>
	private static DockingWindowState GetContainerState(ActivatableWindow container, DockingWindowState fallback)
		=> container switch
		{
			BreadcrumbContainer breadcrumbContainer => breadcrumbContainer.State,
			ContentNode => DockingWindowState.Document,
			_ => fallback,
		};

	/// <summary>
	/// The container needs at least two windows. A single window cannot be split off into a new
	/// group.
	/// </summary>
	private bool CanMoveToNewContainer()
		=> (this.State == DockingWindowState.Document) && (this.ParentContainer is TabbedMdiContainer mdiContainer) && (mdiContainer.Windows.Count > 1);

	/// <summary>
	/// Windows that cannot close are skipped. The list is materialized before closing starts, so it
	/// does not follow changes the close makes to the container's windows.
	/// </summary>
	private void CloseWindows(IEnumerable<DockingWindow> windows)
		=> this.DockSite?.CreateDockSiteAdapter().Close(windows.Where(w => w.CanCloseResolved).ToList(), CloseOperation.ClosingAll, false, true);

	/// <summary>
	/// Registers the window with the dock site that holds it, for windows placed in the layout directly (XAML).
	/// </summary>
	private void EnsureRegistered()
	{
		// A window that already has a site is never moved to another site here, even if its
		// logical ancestor is a different site.
		if (this.dockSite != null)
			return;

		// The container's site is preferred. The logical ancestor is the fallback for a window
		// placed in the tree before any container holds it.
		var site = this.container?.DockHost?.DockSite ?? this.FindLogicalAncestorOfType<DockSite>();
		if (site == null)
			return;

		// A window placed in the layout is open unless it says otherwise
		if (this.IsCurrentlyOpen && !this.IsSet(IsOpenProperty))
			this.SetIsOpen(true);

		// The window is marked open before the site is assigned, so registration already sees
		// IsOpen as true for a window that is in a container.
		this.DockSite = site;
	}

	/// <summary>
	/// Outside a container, the window alone is used. "Close all" and "Float all" then act on just
	/// this window.
	/// </summary>
	private IEnumerable<DockingWindow> GetContainerWindows()
		=> (this.ParentContainer is { } parentContainer) ? parentContainer.WindowsCore : new SetterList<DockingWindow>(this);

	private TabbedMdiContainer? GetSiblingMdiContainer(int offset)
	{
		// Only a document in a tabbed MDI container that has a host has siblings. Otherwise both
		// move commands are disabled.
		if ((this.ParentContainer is not TabbedMdiContainer mdiContainer) || (mdiContainer.Host is not { } host))
			return null;

		// The sibling order is the order in which NodeSearch.FindAllNodes returns the tabbed MDI
		// containers under the host.
		var containers = NodeSearch.FindAllNodes<TabbedMdiContainer>(host, null).Select(n => n.Node()).ToList();
		var index = containers.IndexOf(mdiContainer);
		// The container may be missing from the search, for example while the layout is changing.
		// Then there is no sibling.
		if (index < 0)
			return null;

		index += offset;
		// There is no wrap-around. With three containers and this one at index 2, offset 1 gives 3
		// and returns null. The same happens for index 0 with offset -1.
		return ((index >= 0) && (index < containers.Count)) ? containers[index] : null;
	}

	/// <summary>
	/// The parent container's host is preferred. The site's host layout counts only when it is a
	/// TabbedMdiHost.
	/// </summary>
	private TabbedMdiHost? GetTabbedMdiHost()
		=> (this.ParentContainer as TabbedMdiContainer)?.Host ?? (this.DockSite?.hostLayout as TabbedMdiHost);

	/// <summary>
	/// Either the type or the current state makes document settings apply.
	/// </summary>
	private bool IsDocumentSettingResolved()
		=> (this is DocumentWindow) || (this.State == DockingWindowState.Document);

	private void MoveToContainer(TabbedMdiContainer? target)
	{
		if (target != null)
			this.DockSite?.CreateDockSiteAdapter().PlaceWindowsWithState(new SetterList<DockingWindow>(this), DockingWindowState.Document, target);
	}

	private void MoveToNewContainer(Dock side)
	{
		if (this.ParentContainer is TabbedMdiContainer mdiContainer)
			this.DockSite?.CreateDockSiteAdapter().TryDockWindow(this, mdiContainer, side);
	}

	/// <inheritdoc/>
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnAttachedToLogicalTree(e);
		// Attaching to the logical tree is the other moment a window declared in XAML can find its
		// site.
		this.EnsureRegistered();
	}

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		base.OnGotFocus(e);

		// This records the element that received focus, which may be any descendant of the window.
		this.LastFocusedElement = e.Source as IInputElement;

		// Focus within an open window makes it the active window
		var site = this.DockSite;
		// The check keeps the window from reassigning ActiveWindow when it is already active, or
		// when it has been closed.
		if ((site != null) && this.IsCurrentlyOpen && (site.ActiveWindow != this))
			site.ActiveWindow = this;
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == IsActiveProperty)
		{
			var isActive = change.GetNewValue<bool>();
			// The time is local time and is recorded only when the window becomes active.
			if (isActive)
				this.LastActiveDateTime = DateTime.Now;
			// The ":active" pseudo-class follows IsActive for styling, in both directions.
			this.PseudoClasses.Set(":active", isActive);
		}
		else if (change.Property == IsOpenProperty)
		{
			// Setting IsOpen opens or closes the window
			var site = this.DockSite;
			// While syncing, without a site, before the site is loaded, or while it updates,
			// IsOpen only records the value and the window is not moved. RaiseIsOpenChanged brings
			// it back in line later.
			if (this.isSyncingIsOpen || (site == null) || !site.IsLoaded || site.GetIsUpdating())
				return;

			var isOpen = change.GetNewValue<bool>();
			// Only a mismatch with IsCurrentlyOpen acts. Setting IsOpen to the state the window is
			// already in does nothing, so Open and Close syncing IsOpen back does not recurse.
			if (isOpen && !this.IsCurrentlyOpen)
				this.Open();
			else if (!isOpen && this.IsCurrentlyOpen)
				this.Close();
		}
		else if (change.Property == IsSelectedProperty)
		{
			// Selecting the window selects it in its container
			if (change.GetNewValue<bool>() && (this.ParentContainer is { } parentContainer) && (parentContainer.SelectedWindow != this))
				parentContainer.SelectedWindow = this;
		}
	}

	#endregion

	#region Interface Implementations

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes => Array.Empty<IDockSiteCore>();

	/// <inheritdoc/>
	DockingWindowState IDockTarget.GetState(Dock? side)
		=> (side == null) ? this.State : ((this.State == DockingWindowState.Document) ? DockingWindowState.Document : DockingWindowState.Docked);

	#endregion
}
