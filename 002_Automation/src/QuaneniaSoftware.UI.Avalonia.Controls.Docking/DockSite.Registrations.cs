/*
 * Declares the per-instance state of the docking container, plus the static identifiers for its
 * styled properties and routed events. Each styled property is registered by
 * AvaloniaProperty.Register in a static readonly initializer, so registration runs once when the
 * type initializes. Each default value is stored once in the property metadata, and every instance
 * without a local or styled value reads that same default, including the KeyGesture objects built
 * for the gesture properties. All routed events use bubble routing, so a raise starts at the
 * source element and climbs through its ancestors, where handlers attach by the event identifier.
 * Instance fields start at their C# defaults except instanceId and linkedSiteRefs, which have
 * initializers, while CurrentSite is a single static slot shared across all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.LogicalTree;
using global::Avalonia.Styling;
using global::Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
    /// <summary>
    /// Represents the core container for docking windows.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    [global::Avalonia.Controls.Metadata.TemplatePart(Name = "PART_DockHost", Type = typeof(DockHost))]
    [global::Avalonia.Controls.Metadata.TemplatePart(Name = "PART_AdornmentHost", Type = typeof(global::Avalonia.Controls.Panel))]
    public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore
    {
        /// <summary>
        /// Static and readonly, so one logger is created during type initialization and shared by
        /// every DockSite, keyed by the DockSite type rather than by any instance.
        /// </summary>
        private static readonly Logger logger = Logger.Create(typeof(DockSite));
        /// <summary>
        /// This and the other DelegateCommand&lt;object&gt; fields below start as null, so any code
        /// reading a command field must handle the unassigned case. The object type argument lets a
        /// command accept a parameter of any type, including null.
        /// </summary>
        private DelegateCommand<object> activateNextDocumentCommand;
        /// <summary>
        /// Starts false for every new instance, so code gated on it treats a freshly constructed
        /// site as not loaded until something sets the flag.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Like the document-navigation command above, this starts as null and takes an untyped
        /// object parameter.
        /// </summary>
        private DelegateCommand<object> activateNextTabCommand;
        /// <summary>
        /// Null until assigned; its parameter type is object, so the command itself does not
        /// restrict what a caller passes.
        /// </summary>
        private DelegateCommand<object> activatePreviousDocumentCommand;
        /// <summary>
        /// Null until assigned, like the other command fields in this group.
        /// </summary>
        private DelegateCommand<object> activatePreviousTabCommand;
        /// <summary>
        /// Null until assigned; kept as its own field so this command instance can be reused rather
        /// than rebuilt per request.
        /// </summary>
        private DelegateCommand<object> closePrimaryDocumentCommand;
        /// <summary>
        /// Null until assigned; the object parameter type means callers may pass null or any value.
        /// </summary>
        private DelegateCommand<object> closeActiveWindowCommand;
        /// <summary>
        /// Null until assigned, like the other command fields in this group.
        /// </summary>
        private DelegateCommand<object> floatActiveWindowCommand;
        /// <summary>
        /// Null until assigned; separate from activateNextDocumentCommand and
        /// activateNextTabCommand, so each can be created and exposed on its own.
        /// </summary>
        private DelegateCommand<object> activateWindowCommand;
        /// <summary>
        /// Null until assigned; shares the DelegateCommand&lt;object&gt; shape of every other
        /// command field here.
        /// </summary>
        private DelegateCommand<object> dockWindowCommand;
        /// <summary>
        /// Null until assigned, like the other command fields in this group.
        /// </summary>
        private DelegateCommand<object> autoHideWindowCommand;
        /// <summary>
        /// Null until assigned; the last of the command fields, all of which follow the same
        /// start-null, object-parameter pattern.
        /// </summary>
        private DelegateCommand<object> restoreWindowCommand;
        /// <summary>
        /// Has the same type, Panel, that the TemplatePart attribute on the class declares for
        /// PART_AdornmentHost. It is null on a new instance, so reads must allow for a missing
        /// template part.
        /// </summary>
        private Panel adornmentHost;
        /// <summary>
        /// A weak reference does not keep the ActivatableWindow alive. After the window is
        /// collected, TryGetTarget returns false, so readers must check its result. The field
        /// itself is also null until a WeakReference is assigned.
        /// </summary>
        private WeakReference<ActivatableWindow> weakHost;
        /// <summary>
        /// Null on a new instance. Code that touches it must allow for the state where no
        /// DockGuideOverlay object is held.
        /// </summary>
        private DockGuideOverlay dragSession;
        /// <summary>
        /// Initialized with Guid.NewGuid() as each instance is constructed, before the constructor
        /// body runs. Two DockSite objects therefore get distinct random values, and a given
        /// instance keeps its value unless it is reassigned.
        /// </summary>
        private Guid instanceId = Guid.NewGuid();
        /// <summary>
        /// Starts false. A bool flag like this is not reentrancy-safe across threads on its own; it
        /// only records state for code on the same thread that checks it.
        /// </summary>
        private bool isSynchronizing;
        /// <summary>
        /// Nullable: null means no rectangle is stored. Readers must check HasValue, or compare
        /// with null, before using Value, because reading Value while it is null throws
        /// InvalidOperationException.
        /// </summary>
        private Rect? lastDragBounds;
        /// <summary>Identifies the <see cref="ActivateNextDocumentKeyGesture"/> property.</summary>
        public static readonly StyledProperty<KeyGesture> ActivateNextDocumentKeyGestureProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, KeyGesture>("ActivateNextDocumentKeyGesture", new KeyGesture(Key.F6, KeyModifiers.Control));
        /// <summary>Identifies the <see cref="ActivateNextTabKeyGesture"/> property.</summary>
        public static readonly StyledProperty<KeyGesture> ActivateNextTabKeyGestureProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, KeyGesture>("ActivateNextTabKeyGesture", CreateNextGesture());

        /// <summary>Identifies the <see cref="ActivatePreviousDocumentKeyGesture"/> property.</summary>
        public static readonly StyledProperty<KeyGesture> ActivatePreviousDocumentKeyGestureProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, KeyGesture>("ActivatePreviousDocumentKeyGesture", new KeyGesture(Key.F6, KeyModifiers.Control | KeyModifiers.Shift));

        /// <summary>Identifies the <see cref="ActivatePreviousTabKeyGesture"/> property.</summary>
        public static readonly StyledProperty<KeyGesture> ActivatePreviousTabKeyGestureProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, KeyGesture>("ActivatePreviousTabKeyGesture", CreatePreviousGesture());
        /// <summary>Identifies the <see cref="ActiveWindow"/> property.</summary>
        public static readonly StyledProperty<DockingWindow> ActiveWindowProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, DockingWindow>("ActiveWindow");

        /// <summary>Identifies the <see cref="AreDocumentWindowsDestroyedOnClose"/> property.</summary>
        public static readonly StyledProperty<bool> AreDocumentWindowsDestroyedOnCloseProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("AreDocumentWindowsDestroyedOnClose", true);

        /// <summary>
        /// Identifies the <see cref="AreNewTabsInsertedBeforeExistingTabs"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> AreNewTabsInsertedBeforeExistingTabsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("AreNewTabsInsertedBeforeExistingTabs", true);
        /// <summary>Identifies the <see cref="CanDocumentWindowsClose"/> property.</summary>
        public static readonly StyledProperty<bool> CanDocumentWindowsCloseProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanDocumentWindowsClose", true);

        /// <summary>
        /// Identifies the <see cref="CanDocumentWindowsDragToLinkedDockSites"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> CanDocumentWindowsDragToLinkedDockSitesProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanDocumentWindowsDragToLinkedDockSites", true);

        /// <summary>Identifies the <see cref="CanDocumentWindowsFloat"/> property.</summary>
        public static readonly StyledProperty<bool> CanDocumentWindowsFloatProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanDocumentWindowsFloat", true);
        /// <summary>Identifies the <see cref="CanFloatingDockHostsHideOnDockSiteUnload"/> property.</summary>
        public static readonly StyledProperty<bool> CanFloatingDockHostsHideOnDockSiteUnloadProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanFloatingDockHostsHideOnDockSiteUnload", true);

        /// <summary>Identifies the <see cref="CanToolWindowsAttach"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsAttachProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsAttach", true);

        /// <summary>Identifies the <see cref="CanToolWindowsBecomeDocuments"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsBecomeDocumentsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsBecomeDocuments", true);
        /// <summary>Identifies the <see cref="CanToolWindowsClose"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsCloseProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsClose", true);

        /// <summary>Identifies the <see cref="CanToolWindowsCloseOnMiddleClick"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsCloseOnMiddleClickProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsCloseOnMiddleClick", true);
        /// <summary>Identifies the <see cref="CanToolWindowsDock"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsDockProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsDock", true);

        /// <summary>
        /// Identifies the <see cref="CanToolWindowsDragToFloatingDockHostsWithWorkspaces"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsDragToFloatingDockHostsWithWorkspaces", true);

        /// <summary>
        /// Identifies the <see cref="CanToolWindowsDragToLinkedDockSites"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> CanToolWindowsDragToLinkedDockSitesProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsDragToLinkedDockSites", true);

        /// <summary>Identifies the <see cref="CanToolWindowsFloat"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsFloatProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsFloat", true);
        /// <summary>Identifies the <see cref="CanToolWindowTabsDrag"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowTabsDragProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowTabsDrag", true);

        /// <summary>Identifies the <see cref="Child"/> property.</summary>
        public static readonly StyledProperty<Control> ChildProperty = AvaloniaProperty.Register<DockSite, Control>("Child");
        /// <summary>Identifies the <see cref="ClosePerContainer"/> property.</summary>
        public static readonly StyledProperty<bool> ClosePerContainerProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ClosePerContainer", true);

        /// <summary>Identifies the <see cref="ClosePrimaryDocumentKeyGesture"/> property.</summary>
        public static readonly StyledProperty<KeyGesture> ClosePrimaryDocumentKeyGestureProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, KeyGesture>("ClosePrimaryDocumentKeyGesture", new KeyGesture(Key.F4, KeyModifiers.Control));

        /// <summary>
        /// Identifies the <see cref="FloatingToolWindowContainersHaveMaximizeButtons"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> FloatingToolWindowContainersHaveMaximizeButtonsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("FloatingToolWindowContainersHaveMaximizeButtons", true);

        /// <summary>
        /// Identifies the <see cref="FloatingToolWindowContainersHaveMinimizeButtons"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> FloatingToolWindowContainersHaveMinimizeButtonsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("FloatingToolWindowContainersHaveMinimizeButtons", true);

        /// <summary>
        /// Identifies the <see cref="FloatingToolWindowContainerTitleBarDoubleClickMode"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<FloatingWindowTitleBarDoubleClickMode> FloatingToolWindowContainerTitleBarDoubleClickModeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, FloatingWindowTitleBarDoubleClickMode>("FloatingToolWindowContainerTitleBarDoubleClickMode", FloatingWindowTitleBarDoubleClickMode.Restore);
        /// <summary>Identifies the <see cref="FloatingWindowIcon"/> property.</summary>
        public static readonly StyledProperty<object> FloatingWindowIconProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, object>("FloatingWindowIcon");

        /// <summary>
        /// Identifies the <see cref="FloatingWindowIconTemplate"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> FloatingWindowIconTemplateProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, IDataTemplate>("FloatingWindowIconTemplate");

        /// <summary>Identifies the <see cref="FloatingWindowOwnerMode"/> property.</summary>
        public static readonly StyledProperty<FloatingWindowOwnerMode> FloatingWindowOwnerModeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, FloatingWindowOwnerMode>("FloatingWindowOwnerMode", FloatingWindowOwnerMode.Root);

        /// <summary>
        /// Identifies the <see cref="FloatingWindowShowInTaskBarMode"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<FloatingWindowShowInTaskBarMode> FloatingWindowShowInTaskBarModeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, FloatingWindowShowInTaskBarMode>("FloatingWindowShowInTaskBarMode", FloatingWindowShowInTaskBarMode.Never);
        /// <summary>
        /// Identifies the <see cref="FloatingWindowSnapToScreenThreshold"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> FloatingWindowSnapToScreenThresholdProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("FloatingWindowSnapToScreenThreshold", 2.0);

        /// <summary>Identifies the <see cref="FloatingWindowTitle"/> property.</summary>
        public static readonly StyledProperty<string> FloatingWindowTitleProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, string>("FloatingWindowTitle");

        /// <summary>Identifies the <see cref="FloatingWindowTitleDelimiter"/> property.</summary>
        public static readonly StyledProperty<string> FloatingWindowTitleDelimiterProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, string>("FloatingWindowTitleDelimiter", " - ");
        /// <summary>Identifies the <see cref="IsDockGuideAnimationEnabled"/> property.</summary>
        public static readonly StyledProperty<bool> IsDockGuideAnimationEnabledProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("IsDockGuideAnimationEnabled", true);

        /// <summary>
        /// Identifies the <see cref="IsFloatingWindowSnapToScreenEnabled"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsFloatingWindowSnapToScreenEnabledProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("IsFloatingWindowSnapToScreenEnabled", true);

        /// <summary>Identifies the <see cref="IsLiveSplittingEnabled"/> property.</summary>
        public static readonly StyledProperty<bool> IsLiveSplittingEnabledProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("IsLiveSplittingEnabled", true);

        /// <summary>
        /// Identifies the <see cref="IsTabLayoutAnimationEnabled"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsTabLayoutAnimationEnabledProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("IsTabLayoutAnimationEnabled", true);
        /// <summary>
        /// Identifies the <see cref="MagnetismGapDistance"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> MagnetismGapDistanceProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("MagnetismGapDistance", 20d);

        /// <summary>
        /// Identifies the <see cref="MagnetismSnapDistance"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> MagnetismSnapDistanceProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("MagnetismSnapDistance", 20d);

        /// <summary>Identifies the <see cref="MdiKind"/> property.</summary>
        public static readonly StyledProperty<MdiKind> MdiKindProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, MdiKind>("MdiKind", MdiKind.None);
        /// <summary>
        /// Identifies the <see cref="NonHostedFloatingWindowDragOpacity"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> NonHostedFloatingWindowDragOpacityProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("NonHostedFloatingWindowDragOpacity", 0.4d);

        /// <summary>Identifies the <see cref="PrimaryDocument"/> property.</summary>
        public static readonly StyledProperty<DockingWindow> PrimaryDocumentProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, DockingWindow>("PrimaryDocument", null);

        /// <summary>Identifies the <see cref="SplitterSize"/> property.</summary>
        public static readonly StyledProperty<double> SplitterSizeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("SplitterSize", 2.0);
        /// <summary>Identifies the <see cref="Switcher"/> property.</summary>
        public static readonly StyledProperty<SwitcherBase> SwitcherProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, SwitcherBase>("Switcher");

        /// <summary>Identifies the <see cref="ToolWindowsHaveCloseButtons"/> property.</summary>
        public static readonly StyledProperty<bool> ToolWindowsHaveCloseButtonsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveCloseButtons", true);

        /// <summary>
        /// Identifies the <see cref="ToolWindowsHaveOptionsButtons"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> ToolWindowsHaveOptionsButtonsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveOptionsButtons", true);

        /// <summary>Identifies the <see cref="ToolWindowsHaveTabIcons"/> property.</summary>
        public static readonly StyledProperty<bool> ToolWindowsHaveTabIconsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveTabIcons", true);

        /// <summary>Identifies the <see cref="ToolWindowsHaveTitleBarIcons"/> property.</summary>
        public static readonly StyledProperty<bool> ToolWindowsHaveTitleBarIconsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveTitleBarIcons", true);
        /// <summary>Identifies the <see cref="ToolWindowsHaveTitleBars"/> property.</summary>
        public static readonly StyledProperty<bool> ToolWindowsHaveTitleBarsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveTitleBars", true);

        /// <summary>
        /// Identifies the <see cref="ToolWindowsHaveToggleAutoHideButtons"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> ToolWindowsHaveToggleAutoHideButtonsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveToggleAutoHideButtons", true);
        /// <summary>
        /// Identifies the <see cref="ToolWindowsSingleTabLayoutBehavior"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<SingleTabLayoutBehavior> ToolWindowsSingleTabLayoutBehaviorProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, SingleTabLayoutBehavior>("ToolWindowsSingleTabLayoutBehavior", SingleTabLayoutBehavior.Hide);

        /// <summary>
        /// Identifies the <see cref="ToolWindowsTabOverflowBehavior"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<TabOverflowBehavior> ToolWindowsTabOverflowBehaviorProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, TabOverflowBehavior>("ToolWindowsTabOverflowBehavior", TabOverflowBehavior.Shrink);

        /// <summary>Identifies the <see cref="ToolWindowsTabStripPlacement"/> property.</summary>
        public static readonly StyledProperty<Dock> ToolWindowsTabStripPlacementProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, Dock>("ToolWindowsTabStripPlacement", Dock.Top);

        /// <summary>
        /// Identifies the <see cref="ToolWindowsTitleBarContextContentAlignment"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ContextContentAlignment> ToolWindowsTitleBarContextContentAlignmentProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, ContextContentAlignment>("ToolWindowsTitleBarContextContentAlignment", ContextContentAlignment.RightBottom);

        /// <summary>
        /// Identifies the <see cref="ToolWindowTabItemContainerTheme"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ControlTheme> ToolWindowTabItemContainerThemeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, ControlTheme>("ToolWindowTabItemContainerTheme", null);

        /// <summary>
        /// Identifies the <see cref="UseDragFloatPreviews"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> UseDragFloatPreviewsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("UseDragFloatPreviews", true);

        /// <summary>Identifies the <see cref="UseHostedFloatingWindows"/> property.</summary>
        public static readonly StyledProperty<bool> UseHostedFloatingWindowsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("UseHostedFloatingWindows", false);

        /// <summary>Identifies the <see cref="UseHostedPopups"/> property.</summary>
        public static readonly StyledProperty<bool> UseHostedPopupsProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("UseHostedPopups", true);
        /// <summary>Identifies the <see cref="HostedFloatingWindowContainer"/> property.</summary>
        public static readonly StyledProperty<Control> HostedFloatingWindowContainerProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, Control>("HostedFloatingWindowContainer");

        /// <summary>
        /// Registers InactiveFloatingWindowFadeDelay with a default of 1.0. No validation or
        /// coercion callback is passed, so the property system stores any double as given,
        /// including negative numbers and NaN.
        /// </summary>
        public static readonly StyledProperty<double> InactiveFloatingWindowFadeDelayProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("InactiveFloatingWindowFadeDelay", 1.0);
        /// <summary>
        /// Registers InactiveFloatingWindowFadeDuration with a default of 0.5. As with the delay
        /// above, no validation callback is supplied, so any double is accepted.
        /// </summary>
        public static readonly StyledProperty<double> InactiveFloatingWindowFadeDurationProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("InactiveFloatingWindowFadeDuration", 0.5);

        /// <summary>
        /// Identifies the <see cref="InactiveFloatingWindowFadeOpacity"/> property.
        /// </summary>
        public static readonly StyledProperty<double> InactiveFloatingWindowFadeOpacityProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("InactiveFloatingWindowFadeOpacity", 1.0);

        /// <summary>
        /// Identifies the <see cref="IsInactiveFloatingWindowFadeEnabled"/> property.
        /// </summary>
        public static readonly StyledProperty<bool> IsInactiveFloatingWindowFadeEnabledProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("IsInactiveFloatingWindowFadeEnabled");

        /// <summary>Identifies the <see cref="AutoHidePerContainer"/> property.</summary>
        public static readonly StyledProperty<bool> AutoHidePerContainerProperty = AvaloniaProperty.Register<DockSite, bool>("AutoHidePerContainer", defaultValue: true);
        /// <summary>
        /// Registers AutoHidePopupCloseAnimationDuration with a default of 0.5, while
        /// AutoHidePopupCloseDelay just below defaults to 500.0. Check how each value is read
        /// before making one match the other. No validation callback is supplied, so any double is
        /// stored as given.
        /// </summary>
        public static readonly StyledProperty<double> AutoHidePopupCloseAnimationDurationProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("AutoHidePopupCloseAnimationDuration", 0.5);

        /// <summary>Identifies the <see cref="AutoHidePopupCloseDelay"/> property.</summary>
        public static readonly StyledProperty<double> AutoHidePopupCloseDelayProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("AutoHidePopupCloseDelay", 500.0);

        /// <summary>
        /// Registers AutoHidePopupOpenAnimationDuration with a default of 0.25, beside
        /// AutoHidePopupOpenDelay's default of 200.0. The open defaults, 0.25 and 200.0, are
        /// smaller than the close defaults, 0.5 and 500.0. No validation callback is supplied.
        /// </summary>
        public static readonly StyledProperty<double> AutoHidePopupOpenAnimationDurationProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("AutoHidePopupOpenAnimationDuration", 0.25);

        /// <summary>Identifies the <see cref="AutoHidePopupOpenDelay"/> property.</summary>
        public static readonly StyledProperty<double> AutoHidePopupOpenDelayProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, double>("AutoHidePopupOpenDelay", 200.0);

        /// <summary>
        /// Identifies the <see cref="AutoHidePopupOpensOnMouseHover"/> property.
        /// </summary>
        public static readonly StyledProperty<bool> AutoHidePopupOpensOnMouseHoverProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("AutoHidePopupOpensOnMouseHover", true);
        /// <summary>Identifies the <see cref="AutoHideTabItemTemplate"/> property.</summary>
        public static readonly StyledProperty<IDataTemplate> AutoHideTabItemTemplateProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, IDataTemplate>("AutoHideTabItemTemplate");
        /// <summary>Identifies the <see cref="CanToolWindowsAutoHide"/> property.</summary>
        public static readonly StyledProperty<bool> CanToolWindowsAutoHideProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsAutoHide", true);
        /// <summary>
        /// Holds one FloatingWindowDragController per DockSite and is null on a new instance, so
        /// readers must allow for it being unset.
        /// </summary>
        private FloatingWindowDragController layoutRoot;
        /// <summary>Identifies the <see cref="FloatingWindowOpening"/> routed event.</summary>
        public static readonly RoutedEvent<FloatingWindowOpeningEventArgs> FloatingWindowOpeningEvent = RoutedEvent.Register<DockSite, FloatingWindowOpeningEventArgs>("FloatingWindowOpening", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="MdiKindChanged"/> routed event.</summary>
        public static readonly RoutedEvent<RoutedEventArgs> MdiKindChangedEvent = RoutedEvent.Register<DockSite, RoutedEventArgs>("MdiKindChanged", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="MenuOpening"/> routed event.</summary>
        public static readonly RoutedEvent<DockingMenuEventArgs> MenuOpeningEvent = RoutedEvent.Register<DockSite, DockingMenuEventArgs>("MenuOpening", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="NewWindowRequested"/> routed event.</summary>
        public static readonly RoutedEvent<RoutedEventArgs> NewWindowRequestedEvent = RoutedEvent.Register<DockSite, RoutedEventArgs>("NewWindowRequested", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="PrimaryDocumentChanged"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> PrimaryDocumentChangedEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("PrimaryDocumentChanged", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowActivated"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> WindowActivatedEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("WindowActivated", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowAutoHidePopupClosed"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> WindowAutoHidePopupClosedEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("WindowAutoHidePopupClosed", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowAutoHidePopupOpened"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> WindowAutoHidePopupOpenedEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("WindowAutoHidePopupOpened", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowDeactivated"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> WindowDeactivatedEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("WindowDeactivated", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowDefaultLocationRequested"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowDefaultLocationEventArgs> WindowDefaultLocationRequestedEvent = RoutedEvent.Register<DockSite, DockingWindowDefaultLocationEventArgs>("WindowDefaultLocationRequested", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowRegistered"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> WindowRegisteredEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("WindowRegistered", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsAutoHiding"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsAutoHidingEventArgs> WindowsAutoHidingEvent = RoutedEvent.Register<DockSite, DockingWindowsAutoHidingEventArgs>("WindowsAutoHiding", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsClosed"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsClosedEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsClosed", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsClosing"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsClosingEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsClosing", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsDockHostChanged"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsDockHostChangedEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsDockHostChanged", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsDragged"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsDraggedEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsDragged", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsDragging"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsDraggingEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsDragging", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsDragOver"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsDragOverEventArgs> WindowsDragOverEvent = RoutedEvent.Register<DockSite, DockingWindowsDragOverEventArgs>("WindowsDragOver", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsOpened"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsOpenedEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsOpened", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsOpening"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsOpeningEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsOpening", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowsStateChanged"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsStateChangedEvent = RoutedEvent.Register<DockSite, DockingWindowsEventArgs>("WindowsStateChanged", RoutingStrategies.Bubble);
        /// <summary>Identifies the <see cref="WindowUnregistered"/> routed event.</summary>
        public static readonly RoutedEvent<DockingWindowEventArgs> WindowUnregisteredEvent = RoutedEvent.Register<DockSite, DockingWindowEventArgs>("WindowUnregistered", RoutingStrategies.Bubble);
        /// <summary>
        /// Keeps a reference to one EventHandler delegate, so the same instance can be passed to
        /// both subscribe and unsubscribe. While it is stored, the delegate also keeps its target
        /// object reachable.
        /// </summary>
        private EventHandler windowsChangedHandler;
        /// <summary>Identifies the <see cref="CanUpdateItemsSourceOnUnregister"/> property.</summary>
        public static readonly StyledProperty<bool> CanUpdateItemsSourceOnUnregisterProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, bool>("CanUpdateItemsSourceOnUnregister", true);
        /// <summary>
        /// Starts false on each instance. It is a plain field, not a styled property, so it cannot
        /// be set by styles or bindings and does not raise property-change notifications.
        /// </summary>
        private bool isDeserializing;
        /// <summary>Identifies the <see cref="DocumentItemContainerTheme"/> property.</summary>
        public static readonly StyledProperty<ControlTheme> DocumentItemContainerThemeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, ControlTheme>("DocumentItemContainerTheme", null);
        /// <summary>Identifies the <see cref="DocumentItemsSource"/> property.</summary>
        public static readonly StyledProperty<IEnumerable> DocumentItemsSourceProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, IEnumerable>("DocumentItemsSource");
        /// <summary>Identifies the <see cref="DocumentItemTemplate"/> property.</summary>
        public static readonly StyledProperty<IDataTemplate> DocumentItemTemplateProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, IDataTemplate>("DocumentItemTemplate", null);
        /// <summary>Identifies the <see cref="ToolItemContainerTheme"/> property.</summary>
        public static readonly StyledProperty<ControlTheme> ToolItemContainerThemeProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, ControlTheme>("ToolItemContainerTheme", null);
        /// <summary>Identifies the <see cref="ToolItemsSource"/> property.</summary>
        public static readonly StyledProperty<IEnumerable> ToolItemsSourceProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, IEnumerable>("ToolItemsSource");
        /// <summary>Identifies the <see cref="ToolItemTemplate"/> property.</summary>
        public static readonly StyledProperty<IDataTemplate> ToolItemTemplateProperty = global::Avalonia.AvaloniaProperty.Register<DockSite, IDataTemplate>("ToolItemTemplate", null);
        /// <summary>
        /// A single DockingWindow slot, null on a new instance. Only one window can be held at a
        /// time, so assigning a second replaces the first.
        /// </summary>
        private DockingWindow pendingContainer;
        /// <summary>
        /// Null until a list is assigned, unlike linkedSiteRefs, which is created at construction.
        /// Code that adds to it must create the list first. The element type comes from the
        /// Serialization namespace imported at the top.
        /// </summary>
        private List<Serialization.XmlDockingWindow> xmlWindows;
        /// <summary>
        /// Created empty at construction, so it is never null on a new instance. Each entry holds
        /// its DockSite weakly, so a linked site can still be collected. An entry can then remain
        /// in the list after its target is gone, which means readers must call TryGetTarget on each
        /// one. List also allows duplicate references to the same site.
        /// </summary>
        private List<WeakReference<DockSite>> linkedSiteRefs = new List<WeakReference<DockSite>>();
        /// <summary>
        /// A ReadOnlyObservableCollection wraps another ObservableCollection. Consumers cannot add
        /// or remove through it, yet it reflects every change made to the wrapped collection and
        /// raises the matching change notifications. It is null until assigned.
        /// </summary>
        private ReadOnlyObservableCollection<DockingWindow> documentsView;
        /// <summary>
        /// Starts false. Like isSynchronizing and isDeserializing, it is a same-thread state flag,
        /// not a lock.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// Has the same type, DockHost, that the TemplatePart attribute declares for PART_DockHost.
        /// It is null on a new instance, so it must be checked before use whenever the template
        /// part may be missing.
        /// </summary>
        private DockHost dockHost;
        /// <summary>
        /// Holds the DockHostLayout weakly, so this reference alone does not keep it alive. Both
        /// the field and the WeakReference's target can be null, so readers must check the field
        /// and then TryGetTarget.
        /// </summary>
        private WeakReference<DockHostLayout> registryReference;
        /// <summary>
        /// A read-only view over a collection of DockHost objects. Callers see changes and receive
        /// notifications but cannot modify it through this reference. It is null until assigned.
        /// </summary>
        private ReadOnlyObservableCollection<DockHost> dockHosts;
        /// <summary>
        /// A single static slot shared by all DockSite instances and all threads in the process. It
        /// is internal and not readonly, so any code in the assembly can overwrite it, and the last
        /// write wins. It is a strong reference, so a site stored here stays reachable until the
        /// slot is cleared or replaced.
        /// </summary>
        internal static DockSite CurrentSite;
    }
}
