/*
 * Hosts docking windows as tabbed documents inside one logical Child, usually a
 * TabbedMdiContainer, and acts as the dock host's document layout. Layout calls such as add,
 * remove, restore and bring-to-front are routed to the primary container, which is created through
 * the dock site when it is missing. Documents are never stored here: every query walks the subtree
 * with NodeSearch, so results always reflect the current tree. The host tracks a primary window,
 * re-chosen when the child changes, on load and when a container reports a change. Its appearance
 * and behaviour settings are styled properties that a floating clone binds to one-way and that
 * detaching clears.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Chrome;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Data;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using global::Avalonia.LogicalTree;
using global::Avalonia.Metadata;
using global::Avalonia.Styling;
using Primitives;
using QuaneniaSoftware.Internal;
using UI.Avalonia;

/// <summary>
/// Represents a tabbed MDI host that can host multiple <see cref="DockingWindow"/> objects in a tabbed manner.
/// </summary>
public class TabbedMdiHost : MdiHostBase, IDockGuideHost, IDockTarget, DockHostLayout, DockedElement, IDockSiteCore
{
  /// <summary>
  /// When true, replacing Child leaves the old child's DockHost as it was instead of setting it to
  /// null; it is read and written only through the internal Get/Set pair below.
  /// </summary>
  private bool suppressDockHostReset;

  /// <summary>Identifies the CanDocumentsAttach avalonia property.</summary>
  public static readonly StyledProperty<bool> CanDocumentsAttachProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(CanDocumentsAttach), true, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the CanDocumentsCloseOnMiddleClick avalonia property.</summary>
  public static readonly StyledProperty<bool> CanDocumentsCloseOnMiddleClickProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(CanDocumentsCloseOnMiddleClick), true, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the CanDocumentsDock avalonia property.</summary>
  public static readonly StyledProperty<bool> CanDocumentsDockProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(CanDocumentsDock), true, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the CanDocumentTabsDrag avalonia property.</summary>
  public static readonly StyledProperty<bool> CanDocumentTabsDragProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(CanDocumentTabsDrag), true, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the Child avalonia property.</summary>
  public static readonly StyledProperty<Control?> ChildProperty =      AvaloniaProperty.Register<TabbedMdiHost, Control?>(nameof(Child), null, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the ContainersHaveNewTabButtons avalonia property.</summary>
  public static readonly StyledProperty<bool> ContainersHaveNewTabButtonsProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(ContainersHaveNewTabButtons), false, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the EmptyContent avalonia property.</summary>
  public static readonly StyledProperty<object?> EmptyContentProperty =      AvaloniaProperty.Register<TabbedMdiHost, object?>(nameof(EmptyContent), null, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the EmptyContentTemplate avalonia property.</summary>
  public static readonly StyledProperty<IDataTemplate?> EmptyContentTemplateProperty =      AvaloniaProperty.Register<TabbedMdiHost, IDataTemplate?>(nameof(EmptyContentTemplate), null, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the HasTabCloseButtons avalonia property.</summary>
  public static readonly StyledProperty<bool> HasTabCloseButtonsProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(HasTabCloseButtons), true, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the HasTabIcons avalonia property.</summary>
  public static readonly StyledProperty<bool> HasTabIconsProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(HasTabIcons), false, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the HasTabPinButtons avalonia property.</summary>
  public static readonly StyledProperty<bool> HasTabPinButtonsProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(HasTabPinButtons), false, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the HasTabPromoteButtons avalonia property.</summary>
  public static readonly StyledProperty<bool> HasTabPromoteButtonsProperty =      AvaloniaProperty.Register<TabbedMdiHost, bool>(nameof(HasTabPromoteButtons), true, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the MaxTabExtent avalonia property.</summary>
  public static readonly StyledProperty<double> MaxTabExtentProperty =      AvaloniaProperty.Register<TabbedMdiHost, double>(nameof(MaxTabExtent), 430, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the MinTabExtent avalonia property.</summary>
  public static readonly StyledProperty<double> MinTabExtentProperty =      AvaloniaProperty.Register<TabbedMdiHost, double>(nameof(MinTabExtent), 30, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the SingleTabLayoutBehavior avalonia property.</summary>
  public static readonly StyledProperty<SingleTabLayoutBehavior> SingleTabLayoutBehaviorProperty =      AvaloniaProperty.Register<TabbedMdiHost, SingleTabLayoutBehavior>(nameof(SingleTabLayoutBehavior), SingleTabLayoutBehavior.Show, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the TabControlTheme avalonia property.</summary>
  public static readonly StyledProperty<ControlTheme?> TabControlThemeProperty =      AvaloniaProperty.Register<TabbedMdiHost, ControlTheme?>(nameof(TabControlTheme), null, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the TabItemContainerTheme avalonia property.</summary>
  public static readonly StyledProperty<ControlTheme?> TabItemContainerThemeProperty =      AvaloniaProperty.Register<TabbedMdiHost, ControlTheme?>(nameof(TabItemContainerTheme), null, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the TabOverflowBehavior property.</summary>
  public static readonly StyledProperty<TabOverflowBehavior> TabOverflowBehaviorProperty =      AvaloniaProperty.Register<TabbedMdiHost, TabOverflowBehavior>(nameof(TabOverflowBehavior), TabOverflowBehavior.Menu, false, BindingMode.OneWay, null, null, false);
          /// <summary>Identifies the <see cref="TabStripPlacement"/> avalonia property.</summary>
  public static readonly StyledProperty<Dock> TabStripPlacementProperty =      AvaloniaProperty.Register<TabbedMdiHost, Dock>(nameof(TabStripPlacement), Dock.Top, false, BindingMode.OneWay, null, null, false);
               
  /// <summary>
          /// Initializes the <see cref="TabbedMdiHost"/> class.
          /// </summary>
  static TabbedMdiHost()
  {
    // Each Can* flag that documents resolve for themselves gets a class handler that re-resolves
    // every document under this host; CanDocumentsCloseOnMiddleClick and the visual properties
    // have no handler here.
    CanDocumentsAttachProperty.Changed.AddClassHandler<TabbedMdiHost>((x, e) => x.UpdateAllowDocumentsAttach());
    CanDocumentsDockProperty.Changed.AddClassHandler<TabbedMdiHost>((x, e) => x.UpdateAllowDocumentsDock());
    CanDocumentTabsDragProperty.Changed.AddClassHandler<TabbedMdiHost>((x, e) => x.UpdateAllowDocumentTabsDrag());
    // Child changes go through one handler that keeps the logical tree, the DockHost link and the
    // primary window consistent.
    ChildProperty.Changed.AddClassHandler<TabbedMdiHost>((x, e) => x.OnChildPropertyChanged(e));
      }
  
  /// <summary>
          /// Initializes a new instance of the <see cref="TabbedMdiHost"/> class.
          /// </summary>
  public TabbedMdiHost()
  {
    // IsEmpty and PrimaryWindow are first computed on Loaded, once the subtree exists to be
    // searched.
    this.Loaded += this.OnLoaded;
  }

  /// <summary>
  /// Read by OnChildPropertyChanged to decide whether the old child's DockHost is cleared.
  /// </summary>
  internal bool GetSuppressDockHostReset() => this.suppressDockHostReset;

  /// <summary>
  /// Callers set this to true around a Child swap when the outgoing child must keep its DockHost,
  /// and back to false afterwards.
  /// </summary>
  internal void SetSuppressDockHostReset(bool value)
  {
    this.suppressDockHostReset = value;
  }
  
  /// <summary>
  /// GetDocuments returns a fresh list, so each document found at call time recomputes its resolved
  /// attach flag.
  /// </summary>
  private void UpdateAllowDocumentsAttach()
  {
    foreach (var document in this.GetDocuments())
      document.UpdateCanAttachResolved();
  }

  /// <summary>
  /// Same pattern as the attach update, recomputing each document's resolved dock flag.
  /// </summary>
  private void UpdateAllowDocumentsDock()
  {
    foreach (var document in this.GetDocuments())
      document.UpdateCanDockResolved();
  }

  /// <summary>
  /// Same pattern again, recomputing each document's resolved tab-drag flag.
  /// </summary>
  private void UpdateAllowDocumentTabsDrag() {
    foreach (var document in this.GetDocuments())
      document.UpdateCanDragTabResolved();
  }
  
          /// <summary>
          /// Order matters: the logical tree is fixed before DockHost is handed over, and the
          /// primary window is recomputed last so it searches the new child.
          /// </summary>
          private void OnChildPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
      // Detach old
      var oldValue = e.GetOldValue<Control?>();
      // The old child is only removed if this host is its logical parent, so a control that was
      // already reparented elsewhere is not touched.
      if (oldValue?.GetLogicalParent() == this)
        this.LogicalChildren.Remove(oldValue);
      
      // Attach new
      var newValue = e.GetNewValue<Control?>();
      // A control that already has a logical parent is not claimed; it becomes Child without being
      // added to this host's logical children.
      if ((newValue != null) && (newValue.GetLogicalParent() == null))
        this.LogicalChildren.Add(newValue);

      // Keep dock site up to date
      if (oldValue is DockedElement oldDockHostTarget && !this.GetSuppressDockHostReset())
        oldDockHostTarget.DockHost = null;
      // The new child always inherits this host's current DockHost, which may be null;
      // OnDockHostChanged keeps it in sync later.
      if (newValue is DockedElement newDockHostTarget)
        newDockHostTarget.DockHost = this.DockHost;
      
      // No changed container is passed, so if an update is needed the first TabbedMdiContainer in
      // the subtree supplies the candidate.
      this.UpdatePrimaryWindow(null);
    }

  /// <summary>
  /// Runs both refreshes because neither can be computed reliably before the subtree is loaded.
  /// </summary>
  private void OnLoaded(object? sender, RoutedEventArgs e)
  {
    this.UpdateIsEmpty();
    this.UpdatePrimaryWindow(null);
  }

  /// <summary>
  /// Prefers the container of the primary window, but only when it is a TabbedMdiContainer hosted
  /// by this host; otherwise the first TabbedMdiContainer found in the subtree, or null if there is
  /// none.
  /// </summary>
  internal TabbedMdiContainer? PrimaryContainer
  {
    get {
      // Primary container
      if ((this.PrimaryWindow?.ParentContainer is TabbedMdiContainer result) && (result.Host == this))
        return result;

      return NodeSearch.FindAllNodes<TabbedMdiContainer>(this, null).Select(n => n.Node()).FirstOrDefault();
    }
  }

  /// <summary>
  /// Passing a container means "this container's selection changed"; passing null means "re-check
  /// using the subtree".
  /// </summary>
  internal void UpdatePrimaryWindow(TabbedMdiContainer? changedContainer)
  {
    var primaryWindow = this.PrimaryWindow;
    // A missing primary window, or one that is closed or no longer selected, always forces an
    // update.
    var requiresPrimaryWindowUpdate =
      (primaryWindow == null) || !primaryWindow.IsCurrentlyOpen || !primaryWindow.IsSelected;
    // Example: the primary window A is open and selected in this host with last activation 10:00,
    // and changedContainer has selected B with 10:05, so an update is needed; a null
    // changedContainer leaves A in place.
    if (!requiresPrimaryWindowUpdate)
    {
      // Use the last active date/time to determine whether the primary window has to be updated
      requiresPrimaryWindowUpdate = ((primaryWindow!.ParentContainer as TabbedMdiContainer)?.Host != this) || ((changedContainer?.SelectedWindow != null) && (changedContainer.SelectedWindow.LastActiveDateTime > primaryWindow.LastActiveDateTime));
    }
    if (requiresPrimaryWindowUpdate)
    {
      // The changed container wins; otherwise the first TabbedMdiContainer in the subtree is used.
      var primaryWindowParentContainer = changedContainer ?? NodeSearch.FindAllNodes<TabbedMdiContainer>(this, null).Select(n => n.Node()).FirstOrDefault();
      
      // If there is no container, or it has no selected window, the first document found is used,
      // and PrimaryWindow becomes null when the host has none.
      this.PrimaryWindow = primaryWindowParentContainer?.SelectedWindow ?? this.GetDocuments().FirstOrDefault();
    }
  }

  /// <inheritdoc/>
  public void Cascade()
  {
    // Without a dock site this is a silent no-op; cascading is carried out by having a new adapter
    // consolidate the tabbed documents.
    var dockSite = this.DockSite;
    if (dockSite == null)
      return;

    dockSite.CreateDockSiteAdapter().ConsolidateTabbedDocuments();
  }

  /// <inheritdoc cref="CanDocumentsAttachProperty"/>
  public bool CanDocumentsAttach
  {
    get => this.GetValue(CanDocumentsAttachProperty);
    set => this.SetValue(CanDocumentsAttachProperty, value);
  }
    
  /// <inheritdoc cref="CanDocumentsCloseOnMiddleClickProperty"/>
  public bool CanDocumentsCloseOnMiddleClick
  {
    get => this.GetValue(CanDocumentsCloseOnMiddleClickProperty);
    set => this.SetValue(CanDocumentsCloseOnMiddleClickProperty, value);
  }

  /// <inheritdoc cref="CanDocumentsDockProperty"/>
  public bool CanDocumentsDock
  {
    get => this.GetValue(CanDocumentsDockProperty);
    set => this.SetValue(CanDocumentsDockProperty, value);
  }

  /// <inheritdoc cref="CanDocumentTabsDragProperty"/>
  public bool CanDocumentTabsDrag
  {
    get => this.GetValue(CanDocumentTabsDragProperty);
    set => this.SetValue(CanDocumentTabsDragProperty, value);
  }

  /// <inheritdoc cref="ChildProperty"/>
  [Content]
  public Control? Child
  {
    get => this.GetValue(ChildProperty);
    set => this.SetValue(ChildProperty, value);
  }
  
  /// <inheritdoc/>
  public sealed override IList<DockingWindow> GetDocuments() => NodeSearch.FindAllNodes<DockingWindow>(this, null).Select(n => n.Node()).ToList();

  /// <inheritdoc cref="ContainersHaveNewTabButtonsProperty"/>
  public bool ContainersHaveNewTabButtons
  {
    get => this.GetValue(ContainersHaveNewTabButtonsProperty);
    set => this.SetValue(ContainersHaveNewTabButtonsProperty, value);
  }

  /// <inheritdoc cref="EmptyContentProperty"/>
  public object? EmptyContent
  {
    get => this.GetValue(EmptyContentProperty);
    set => this.SetValue(EmptyContentProperty, value);
  }

  /// <inheritdoc cref="EmptyContentTemplateProperty"/>
  public IDataTemplate? EmptyContentTemplate
  {
    get => this.GetValue(EmptyContentTemplateProperty);
    set => this.SetValue(EmptyContentTemplateProperty, value);
  }

  /// <inheritdoc cref="HasTabCloseButtonsProperty"/>
  public bool HasTabCloseButtons
  {
    get => this.GetValue(HasTabCloseButtonsProperty);
    set => this.SetValue(HasTabCloseButtonsProperty, value);
  }

  /// <inheritdoc cref="HasTabIconsProperty"/>
  public bool HasTabIcons
  {
    get => this.GetValue(HasTabIconsProperty);
    set => this.SetValue(HasTabIconsProperty, value);
  }

  /// <inheritdoc cref="HasTabPinButtonsProperty"/>
  public bool HasTabPinButtons
  {
    get => this.GetValue(HasTabPinButtonsProperty);
    set => this.SetValue(HasTabPinButtonsProperty, value);
  }

  /// <inheritdoc cref="HasTabPromoteButtonsProperty"/>
  public bool HasTabPromoteButtons
  {
    get => this.GetValue(HasTabPromoteButtonsProperty);
    set => this.SetValue(HasTabPromoteButtonsProperty, value);
  }

  /// <inheritdoc cref="MaxTabExtentProperty"/>
  public double MaxTabExtent
  {
    get => this.GetValue(MaxTabExtentProperty);
    set => this.SetValue(MaxTabExtentProperty, value);
  }

  /// <inheritdoc cref="MinTabExtentProperty"/>
  public double MinTabExtent
  {
    get => this.GetValue(MinTabExtentProperty);
    set => this.SetValue(MinTabExtentProperty, value);
  }

  /// <inheritdoc/>
  protected override void OnDockHostChanged(DockHost? oldValue, DockHost? newValue) {
    // Mirrors the DockHost handoff in OnChildPropertyChanged so a child keeps following the host's
    // DockHost after assignment.
    if (this.Child is DockedElement dockHostTarget)
      dockHostTarget.DockHost = newValue;
  }

  /// <inheritdoc cref="SingleTabLayoutBehaviorProperty"/>
  public SingleTabLayoutBehavior SingleTabLayoutBehavior
  {
    get => this.GetValue(SingleTabLayoutBehaviorProperty);
    set => this.SetValue(SingleTabLayoutBehaviorProperty, value);
  }

  /// <inheritdoc cref="TabControlThemeProperty"/>
  public ControlTheme? TabControlTheme
  {
    get => this.GetValue(TabControlThemeProperty);
    set => this.SetValue(TabControlThemeProperty, value);
  }

  /// <inheritdoc cref="TabItemContainerThemeProperty"/>
  public ControlTheme? TabItemContainerTheme
  {
    get => this.GetValue(TabItemContainerThemeProperty);
    set => this.SetValue(TabItemContainerThemeProperty, value);
  }

  /// <inheritdoc cref="TabOverflowBehaviorProperty"/>
  public TabOverflowBehavior TabOverflowBehavior
  {
    get => this.GetValue(TabOverflowBehaviorProperty);
    set => this.SetValue(TabOverflowBehaviorProperty, value);
  }

  /// <inheritdoc cref="TabStripPlacementProperty"/>
  public Dock TabStripPlacement
  {
    get => this.GetValue(TabStripPlacementProperty);
    set => this.SetValue(TabStripPlacementProperty, value);
  }

  /// <inheritdoc/>
  public void TileHorizontally()
  {
    // int.MaxValue places no limit on the column count.
    this.TileHorizontally(int.MaxValue);
  }

  /// <inheritdoc/>
  public void TileHorizontally(int maxColumnCount)
  {
    // Like Cascade, this does nothing when no dock site is attached.
    var dockSite = this.DockSite;
    if (dockSite == null)
      return;

    // The grid layout itself is done by the adapter; the host only supplies the orientation and
    // the cap.
    dockSite.CreateDockSiteAdapter().TileDocumentsInGrid(Orientation.Horizontal, maxColumnCount);
  }

  /// <inheritdoc/>
  public void TileVertically()
  {
    // int.MaxValue places no limit on the row count.
    this.TileVertically(int.MaxValue);
  }

  /// <inheritdoc/>
  public void TileVertically(int maxRowCount)
  {
    var dockSite = this.DockSite;
    if (dockSite == null)
      return;

    // Same as TileHorizontally but with vertical orientation and a row cap.
    dockSite.CreateDockSiteAdapter().TileDocumentsInGrid(Orientation.Vertical, maxRowCount);
  }

  /// <inheritdoc/>
  DockingWindowState IDockTarget.GetState(Dock? side) => side == null ? DockingWindowState.Document : DockingWindowState.Docked;

  /// <inheritdoc/>
  bool IDockGuideHost.HasDockGuides => !this.ContainsDockingWindows;

  /// <inheritdoc/>
  bool IDockGuideHost.RequiresReverseOrderInsertion => false;

  /// <inheritdoc/>
  bool IDockGuideHost.SupportsAttach(DockHost? draggedDockHost) => (draggedDockHost == null) || !NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, w => !w.CanBecomeDocumentResolved).Any();

  /// <inheritdoc/>
  bool IDockGuideHost.SupportsInnerSideDock(DockHost? draggedDockHost) => false;

  /// <inheritdoc/>
  bool IDockGuideHost.SupportsOuterSideDock(DockHost? draggedDockHost) {
    // Outer side docking needs something being dragged.
    if (draggedDockHost == null)
      return false;

    // Only dragged hosts whose layout is Docked or Floating qualify; any other layout kind is
    // rejected.
    if (draggedDockHost.LayoutKind is not (DockLayoutKind.Docked or DockLayoutKind.Floating))
      return false;

    // The nullable comparison yields false when DockHost is null, so at least one visible
    // tool-window container is required.
    return this.DockHost?.GetVisibleToolWindowContainerCount(false) > 0;
  }

  /// <inheritdoc/>
  bool DockedElement.ContainsDockingWindows => this.ContainsDockingWindows;

  /// <inheritdoc/>
  bool DockedElement.ContainsWorkspace => false;

  /// <inheritdoc/>
  Size DockedElement.DockedSize
  {
    // The getter always reports a zero size; the setter forwards only to a TabbedMdiContainer
    // child and is otherwise ignored.
    get => default;
    set {
      if (this.Child is TabbedMdiContainer container)
        container.SetDockedSize(value);
    }
  }
  
  /// <inheritdoc/>
  DockHost? DockedElement.DockHost
  {
    // Routes the interface property to the base DockHost, so setting it triggers
    // OnDockHostChanged.
    get => this.DockHost;
    set => this.DockHost = value;
  }

  /// <inheritdoc/>
  int DockedElement.GetVisibleToolWindowContainerCount() => 0;

  /// <inheritdoc/>
  Size DockedElement.MaxSize => this.Child is DockedElement dockHostTarget ? dockHostTarget.MaxSize : new(double.PositiveInfinity, double.PositiveInfinity);

  /// <inheritdoc/>
  Size DockedElement.MinSize => this.Child is DockedElement dockHostTarget ? dockHostTarget.MinSize : default;

  /// <inheritdoc/>
  IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes {
    // Yields the child only when it takes part in the dock-site tree, so this sequence has either
    // no element or one.
    get {
      if (this.Child is IDockSiteCore child)
      yield return child;
    }
  }

  /// <summary>
  /// A null sequence or the lack of a primary container (for example, no dock site) adds nothing.
  /// </summary>
  void DockHostLayout.AddRange(IEnumerable<DockingWindow>? windowsToAdd) {
    if (windowsToAdd == null)
      return;
    if (this.GetOrCreatePrimaryContainer() is not { } primaryContainer)
      return;

    // The document list is captured once before the loop; windows already under the host are
    // skipped and the rest are appended to the primary container.
    var documents = this.GetDocuments();
    foreach (var item in windowsToAdd) {
      if (!documents.Contains(item))
        primaryContainer.Windows.Add(item);
    }
  }

  /// <summary>
  /// Returns true only when the selection actually changed.
  /// </summary>
  bool DockHostLayout.BringToFront(DockingWindow window) {
    if (window == null)
      throw new ArgumentNullException(nameof(window));

    if ((window.ParentContainer is TabbedMdiContainer container) && container.Windows.Contains(window)) {
      if (container.SelectedWindow != window) {
        // A window that is already selected is not reselected; the code instead tries to focus it
        // and still returns false.
        container.SelectedWindow = window;
        return true;
      }

      container.TryFocusSelectedWindow();
    }
    
    // Windows not held by a TabbedMdiContainer are ignored.
    return false;
  }

  /// <summary>
  /// Both arrangements are always offered, although Cascade and Tile do nothing without a dock
  /// site.
  /// </summary>
  bool DockHostLayout.CanCascade => true;
  bool DockHostLayout.CanTile => true;
  
  /// <summary>
  /// The clone comes from CreateNew, so a dock site's own factory is honoured; each of the 18
  /// styled properties is bound one-way, so later changes here flow to the floating host.
  /// </summary>
  DockHostLayout DockHostLayout.CloneForFloatingDockHost() {
    var result = this.CreateNew();
    
    result.BindToProperty(CanDocumentsAttachProperty, this, CanDocumentsAttachProperty, BindingMode.OneWay);
    result.BindToProperty(CanDocumentsCloseOnMiddleClickProperty, this, CanDocumentsCloseOnMiddleClickProperty, BindingMode.OneWay);
    result.BindToProperty(CanDocumentsDockProperty, this, CanDocumentsDockProperty, BindingMode.OneWay);
    result.BindToProperty(CanDocumentTabsDragProperty, this, CanDocumentTabsDragProperty, BindingMode.OneWay);
    result.BindToProperty(ContainersHaveNewTabButtonsProperty, this, ContainersHaveNewTabButtonsProperty, BindingMode.OneWay);
    result.BindToProperty(EmptyContentProperty, this, EmptyContentProperty, BindingMode.OneWay);
    result.BindToProperty(EmptyContentTemplateProperty, this, EmptyContentTemplateProperty, BindingMode.OneWay);
    result.BindToProperty(HasTabCloseButtonsProperty, this, HasTabCloseButtonsProperty, BindingMode.OneWay);
    result.BindToProperty(HasTabIconsProperty, this, HasTabIconsProperty, BindingMode.OneWay);
    result.BindToProperty(HasTabPinButtonsProperty, this, HasTabPinButtonsProperty, BindingMode.OneWay);
    result.BindToProperty(HasTabPromoteButtonsProperty, this, HasTabPromoteButtonsProperty, BindingMode.OneWay);
    result.BindToProperty(MaxTabExtentProperty, this, MaxTabExtentProperty, BindingMode.OneWay);
    result.BindToProperty(MinTabExtentProperty, this, MinTabExtentProperty, BindingMode.OneWay);
    result.BindToProperty(SingleTabLayoutBehaviorProperty, this, SingleTabLayoutBehaviorProperty, BindingMode.OneWay);
    result.BindToProperty(TabControlThemeProperty, this, TabControlThemeProperty, BindingMode.OneWay);
    result.BindToProperty(TabItemContainerThemeProperty, this, TabItemContainerThemeProperty, BindingMode.OneWay);
    result.BindToProperty(TabOverflowBehaviorProperty, this, TabOverflowBehaviorProperty, BindingMode.OneWay);
    result.BindToProperty(TabStripPlacementProperty, this, TabStripPlacementProperty, BindingMode.OneWay);

    return result;
  }

  /// <summary>
  /// Clearing the local values also removes the one-way bindings set by the clone method, so the
  /// host falls back to its defaults or styles.
  /// </summary>
  void DockHostLayout.DetachFromPrimaryDockHost() {
    this.ClearValue(CanDocumentsAttachProperty);
    this.ClearValue(CanDocumentsCloseOnMiddleClickProperty);
    this.ClearValue(CanDocumentsDockProperty);
    this.ClearValue(CanDocumentTabsDragProperty);
    this.ClearValue(ContainersHaveNewTabButtonsProperty);
    this.ClearValue(EmptyContentProperty);
    this.ClearValue(EmptyContentTemplateProperty);
    this.ClearValue(HasTabCloseButtonsProperty);
    this.ClearValue(HasTabIconsProperty);
    this.ClearValue(HasTabPinButtonsProperty);
    this.ClearValue(HasTabPromoteButtonsProperty);
    this.ClearValue(MaxTabExtentProperty);
    this.ClearValue(MinTabExtentProperty);
    this.ClearValue(SingleTabLayoutBehaviorProperty);
    this.ClearValue(TabControlThemeProperty);
    this.ClearValue(TabItemContainerThemeProperty);
    this.ClearValue(TabOverflowBehaviorProperty);
    this.ClearValue(TabStripPlacementProperty);
  }

  /// <summary>
  /// Asking for the default target may create the primary container and set Child as a side effect.
  /// </summary>
  IDockTarget? DockHostLayout.GetDefaultDockTarget() => this.GetOrCreatePrimaryContainer();

  int DockHostLayout.GetIndexInContainer(DockingWindow window) {
    if (window == null)
      throw new ArgumentNullException(nameof(window));

    // Returns -1 when the window is not held by a TabbedMdiContainer.
    return window.ParentContainer is not TabbedMdiContainer mdiContainer ? -1 : mdiContainer.Windows.IndexOf(window);
  }
  
  /// <summary>
  /// Reports this layout as the tabbed MDI kind.
  /// </summary>
  MdiKind DockHostLayout.Kind => MdiKind.Tabbed;

  /// <summary>
  /// Exposes the tracked primary window, which may be null.
  /// </summary>
  DockingWindow? DockHostLayout.PrimaryWindow => this.PrimaryWindow;

  /// <summary>
  /// Windows that are not under this host, or whose parent is not a TabbedMdiContainer, are left
  /// alone.
  /// </summary>
  void DockHostLayout.Remove(DockingWindow window, bool leaveBreadcrumb) {
    if (window == null)
      throw new ArgumentNullException(nameof(window));

    if (!this.GetDocuments().Contains(window))
      return;
    
    if (window.ParentContainer is not TabbedMdiContainer mdiContainer)
      return;

    // A breadcrumb lets the container mark the window's place instead of dropping it outright from
    // Windows.
    if (leaveBreadcrumb)
      mdiContainer.LeaveDockingBreadcrumb(window);
    else
      mdiContainer.Windows.Remove(window);
  }

  /// <summary>
  /// Returns false if the window is already a document here or if no primary container can be
  /// obtained.
  /// </summary>
  bool DockHostLayout.RestoreToDefaultLocation(DockingWindow window) {
    if (window == null)
      throw new ArgumentNullException(nameof(window));

    if (this.GetDocuments().Contains(window))
      return false;

    if (this.GetOrCreatePrimaryContainer() is not { } tabbedMdiContainer)
      return false;

    // The window takes on the container's current docked size only when the container has one.
    if (tabbedMdiContainer.HasCurrentDockedSize())
      window.ContainerDockedSize = tabbedMdiContainer.GetCurrentDockedSize();

    // With no dock site the window is inserted before the existing tabs.
    var newInsertIndexAtTabBeforeExistingTabs = window.DockSite?.AreNewTabsInsertedBeforeExistingTabs ?? true;

    // The index is either 0 or the current count, so the window becomes the first or the last tab.
    tabbedMdiContainer.Windows.Insert(newInsertIndexAtTabBeforeExistingTabs ? 0 : tabbedMdiContainer.Windows.Count, window);
    return true;
  }

  /// <inheritdoc/>
  void DockHostLayout.NotifyDockHostInvalidated() {
    // Emptiness is refreshed before the containers are told, so they see the host's current state.
    this.UpdateIsEmpty();
    this.NotifyContainersDockHostInvalidated();
  }

  /// <summary>
  /// Gets a value indicating whether the host or its child contains <see cref="DockingWindow"/> objects.
  /// </summary>
  private bool ContainsDockingWindows => this.Child is DockedElement dockHostTarget && dockHostTarget.ContainsDockingWindows;

  /// <summary>
  /// Creating a container assigns Child, which runs OnChildPropertyChanged: the container joins the
  /// logical tree, receives the DockHost and the primary window is recomputed.
  /// </summary>
  private TabbedMdiContainer? GetOrCreatePrimaryContainer()
  {
    var result = this.PrimaryContainer;
    if (result == null) {
      var dockHost = this.DockHost;
      var dockSite = dockHost?.DockSite;
      if (dockSite != null) {
        // Creation is only possible when the host is attached to a DockHost that belongs to a dock
        // site; otherwise null is returned.
        result = dockSite.CreateTabbedContainerFor(dockHost!);
        this.Child = result;
      }
    }

    return result;
  }

  private void NotifyContainersDockHostInvalidated()
  {
    // Every TabbedMdiContainer in the subtree is notified, not only the primary one.
    foreach (var entry in NodeSearch.FindAllNodes<TabbedMdiContainer>(this, null))
      entry.Node().NotifyDockHostInvalidated();
  }

  /// <summary>
  /// Updates the <see cref="MdiHostBase.IsEmpty"/> property based on whether the host contains dockable content.
  /// </summary>
  private void UpdateIsEmpty()
  {
    // IsEmpty is true when no DockingWindow exists anywhere under the host.
    this.IsEmpty = !NodeSearch.FindAllNodes<DockingWindow>(this, null).Any();
  }

  /// <summary>
  /// Creates a new <see cref="TabbedMdiHost"/> instance.
  /// </summary>
  /// <returns>The <see cref="TabbedMdiHost"/> created.</returns>
  protected virtual TabbedMdiHost CreateNew() 
    => this.DockSite?.CreateTabbedMdiHost() ?? new();
}
