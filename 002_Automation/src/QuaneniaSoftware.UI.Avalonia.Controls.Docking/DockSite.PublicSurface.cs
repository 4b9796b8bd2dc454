using System;
using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {

	/// <summary>
	/// Represents a docking system that provides a flexible and user-friendly interface for
	/// managing documents and tool windows.
	/// </summary>
	public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore {

		// Fields
		private static readonly ILogger logger = LoggerFactory.DefaultInstance.CreateLogger<DockSite>();

		/// <summary>
		/// Identifies the <see cref="DockSite.ActivateNextDocumentKeyGesture"/> property.
		/// </summary>
		public static readonly StyledProperty<KeyGesture?> ActivateNextDocumentKeyGestureProperty = AvaloniaProperty.Register<DockSite, KeyGesture?>(
			"ActivateNextDocumentKeyGesture",
			new KeyGesture(Key.F6, KeyModifiers.Control),
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Identifies the <see cref="DockSite.ActivateNextTabKeyGesture"/> property.
		/// </summary>
		public static readonly StyledProperty<KeyGesture?> ActivateNextTabKeyGestureProperty = AvaloniaProperty.Register<DockSite, KeyGesture?>(
			"ActivateNextTabKeyGesture",
			CreateNextGesture(),
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Identifies the <see cref="DockSite.ActivatePreviousDocumentKeyGesture"/> property.
		/// </summary>
		public static readonly StyledProperty<KeyGesture?> ActivatePreviousDocumentKeyGestureProperty = AvaloniaProperty.Register<DockSite, KeyGesture?>(
			"ActivatePreviousDocumentKeyGesture",
			new KeyGesture(Key.F6, KeyModifiers.Control | KeyModifiers.Shift),
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Identifies the <see cref="DockSite.ActivatePreviousTabKeyGesture"/> property.
		/// </summary>
		public static readonly StyledProperty<KeyGesture?> ActivatePreviousTabKeyGestureProperty = AvaloniaProperty.Register<DockSite, KeyGesture?>(
			"ActivatePreviousTabKeyGesture",
			CreatePreviousGesture(),
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Identifies the <see cref="DockSite.ActiveWindow"/> property.
		/// </summary>
		public static readonly StyledProperty<DockingWindow?> ActiveWindowProperty = AvaloniaProperty.Register<DockSite, DockingWindow?>(
			"ActiveWindow",
			null,
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Identifies the <see cref="DockSite.AreDocumentWindowsDestroyedOnClose"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AreDocumentWindowsDestroyedOnCloseProperty = AvaloniaProperty.Register<DockSite, bool>("AreDocumentWindowsDestroyedOnClose", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.AreNewTabsInsertedBeforeExistingTabs"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AreNewTabsInsertedBeforeExistingTabsProperty = AvaloniaProperty.Register<DockSite, bool>("AreNewTabsInsertedBeforeExistingTabs", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanDocumentWindowsClose"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanDocumentWindowsCloseProperty = AvaloniaProperty.Register<DockSite, bool>("CanDocumentWindowsClose", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanDocumentWindowsDragToLinkedDockSites"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanDocumentWindowsDragToLinkedDockSitesProperty = AvaloniaProperty.Register<DockSite, bool>("CanDocumentWindowsDragToLinkedDockSites", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanDocumentWindowsFloat"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanDocumentWindowsFloatProperty = AvaloniaProperty.Register<DockSite, bool>("CanDocumentWindowsFloat");

		/// <summary>
		/// Identifies the <see cref="DockSite.CanFloatingDockHostsHideOnDockSiteUnload"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanFloatingDockHostsHideOnDockSiteUnloadProperty = AvaloniaProperty.Register<DockSite, bool>("CanFloatingDockHostsHideOnDockSiteUnload", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsAttach"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsAttachProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsAttach", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsBecomeDocuments"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsBecomeDocumentsProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsBecomeDocuments", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsClose"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsCloseProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsClose", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsCloseOnMiddleClick"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsCloseOnMiddleClickProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsCloseOnMiddleClick", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsDock"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsDockProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsDock", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsDragToFloatingDockHostsWithWorkspaces"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsDragToFloatingDockHostsWithWorkspaces", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsDragToLinkedDockSites"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsDragToLinkedDockSitesProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsDragToLinkedDockSites", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsFloat"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsFloatProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowsFloat", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowTabsDrag"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowTabsDragProperty = AvaloniaProperty.Register<DockSite, bool>("CanToolWindowTabsDrag", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.Child"/> property.
		/// </summary>
		public static readonly StyledProperty<Control?> ChildProperty = AvaloniaProperty.Register<DockSite, Control?>("Child");

		/// <summary>
		/// Identifies the <see cref="DockSite.ClosePerContainer"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ClosePerContainerProperty = AvaloniaProperty.Register<DockSite, bool>("ClosePerContainer");

		/// <summary>
		/// Identifies the <see cref="DockSite.ClosePrimaryDocumentKeyGesture"/> property.
		/// </summary>
		/// <remarks><para>Default is Ctrl + F4.</para></remarks>
		public static readonly StyledProperty<KeyGesture?> ClosePrimaryDocumentKeyGestureProperty = AvaloniaProperty.Register<DockSite, KeyGesture?>(
			"ClosePrimaryDocumentKeyGesture",
			new KeyGesture(Key.F4, KeyModifiers.Control),
			defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingToolWindowContainersHaveMaximizeButtons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> FloatingToolWindowContainersHaveMaximizeButtonsProperty = AvaloniaProperty.Register<DockSite, bool>(
			"FloatingToolWindowContainersHaveMaximizeButtons",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingToolWindowContainersHaveMinimizeButtons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> FloatingToolWindowContainersHaveMinimizeButtonsProperty = AvaloniaProperty.Register<DockSite, bool>(
			"FloatingToolWindowContainersHaveMinimizeButtons");

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingToolWindowContainerTitleBarDoubleClickMode"/> property.
		/// </summary>
		public static readonly StyledProperty<FloatingWindowTitleBarDoubleClickMode> FloatingToolWindowContainerTitleBarDoubleClickModeProperty = AvaloniaProperty.Register<DockSite, FloatingWindowTitleBarDoubleClickMode>(
			"FloatingToolWindowContainerTitleBarDoubleClickMode",
			FloatingWindowTitleBarDoubleClickMode.ToggleMaximized);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowIcon"/> property.
		/// </summary>
		public static readonly StyledProperty<object?> FloatingWindowIconProperty = AvaloniaProperty.Register<DockSite, object?>("FloatingWindowIcon");

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowIconTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> FloatingWindowIconTemplateProperty = AvaloniaProperty.Register<DockSite, IDataTemplate?>("FloatingWindowIconTemplate");

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowOwnerMode"/> property.
		/// </summary>
		public static readonly StyledProperty<FloatingWindowOwnerMode> FloatingWindowOwnerModeProperty = AvaloniaProperty.Register<DockSite, FloatingWindowOwnerMode>(
			"FloatingWindowOwnerMode",
			FloatingWindowOwnerMode.Default);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowShowInTaskBarMode"/> property.
		/// </summary>
		public static readonly StyledProperty<FloatingWindowShowInTaskBarMode> FloatingWindowShowInTaskBarModeProperty = AvaloniaProperty.Register<DockSite, FloatingWindowShowInTaskBarMode>(
			"FloatingWindowShowInTaskBarMode",
			FloatingWindowShowInTaskBarMode.Default);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowSnapToScreenThreshold"/> property.
		/// </summary>
		public static readonly StyledProperty<double> FloatingWindowSnapToScreenThresholdProperty = AvaloniaProperty.Register<DockSite, double>(
			"FloatingWindowSnapToScreenThreshold",
			defaultValue: 70.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowTitle"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> FloatingWindowTitleProperty = AvaloniaProperty.Register<DockSite, string?>("FloatingWindowTitle");

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowTitleDelimiter"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> FloatingWindowTitleDelimiterProperty = AvaloniaProperty.Register<DockSite, string?>(
			"FloatingWindowTitleDelimiter",
			" - ");

		/// <summary>
		/// Identifies the <see cref="DockSite.IsDockGuideAnimationEnabled"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsDockGuideAnimationEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(
			"IsDockGuideAnimationEnabled",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.IsFloatingWindowSnapToScreenEnabled"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsFloatingWindowSnapToScreenEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(
			"IsFloatingWindowSnapToScreenEnabled",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.IsLiveSplittingEnabled"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsLiveSplittingEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(
			"IsLiveSplittingEnabled",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.IsTabLayoutAnimationEnabled"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsTabLayoutAnimationEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(
			"IsTabLayoutAnimationEnabled",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.MagnetismGapDistance"/> property.
		/// </summary>
		public static readonly StyledProperty<double> MagnetismGapDistanceProperty = AvaloniaProperty.Register<DockSite, double>(
			"MagnetismGapDistance",
			1.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.MagnetismSnapDistance"/> property.
		/// </summary>
		public static readonly StyledProperty<double> MagnetismSnapDistanceProperty = AvaloniaProperty.Register<DockSite, double>(
			"MagnetismSnapDistance",
			5.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.MdiKind"/> property.
		/// </summary>
		public static readonly StyledProperty<MdiKind> MdiKindProperty = AvaloniaProperty.Register<DockSite, MdiKind>("MdiKind", MdiKind.None);

		/// <summary>
		/// Identifies the <see cref="DockSite.NonHostedFloatingWindowDragOpacity"/> property.
		/// </summary>
		public static readonly StyledProperty<double> NonHostedFloatingWindowDragOpacityProperty = AvaloniaProperty.Register<DockSite, double>(
			"NonHostedFloatingWindowDragOpacity",
			GetFadeScale());

		/// <summary>
		/// Identifies the <see cref="DockSite.PrimaryDocument"/> property.
		/// </summary>
		public static readonly StyledProperty<DockingWindow?> PrimaryDocumentProperty = AvaloniaProperty.Register<DockSite, DockingWindow?>("PrimaryDocument");

		/// <summary>
		/// Identifies the <see cref="DockSite.SplitterSize"/> property.
		/// </summary>
		public static readonly StyledProperty<double> SplitterSizeProperty = AvaloniaProperty.Register<DockSite, double>(
			"SplitterSize",
			5.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.Switcher"/> property.
		/// </summary>
		public static readonly StyledProperty<SwitcherBase?> SwitcherProperty = AvaloniaProperty.Register<DockSite, SwitcherBase?>("Switcher");

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsHaveCloseButtons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ToolWindowsHaveCloseButtonsProperty = AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveCloseButtons", true);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsHaveOptionsButtons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ToolWindowsHaveOptionsButtonsProperty = AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveOptionsButtons", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsHaveTabIcons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ToolWindowsHaveTabIconsProperty = AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveTabIcons");

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsHaveTitleBarIcons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ToolWindowsHaveTitleBarIconsProperty = AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveTitleBarIcons");

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsHaveTitleBars"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ToolWindowsHaveTitleBarsProperty = AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveTitleBars", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsHaveToggleAutoHideButtons"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> ToolWindowsHaveToggleAutoHideButtonsProperty = AvaloniaProperty.Register<DockSite, bool>("ToolWindowsHaveToggleAutoHideButtons", true);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsSingleTabLayoutBehavior"/> property.
		/// </summary>
		public static readonly StyledProperty<SingleTabLayoutBehavior> ToolWindowsSingleTabLayoutBehaviorProperty = AvaloniaProperty.Register<DockSite, SingleTabLayoutBehavior>(
			"ToolWindowsSingleTabLayoutBehavior",
			SingleTabLayoutBehavior.Hide);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsTabOverflowBehavior"/> property.
		/// </summary>
		public static readonly StyledProperty<TabOverflowBehavior> ToolWindowsTabOverflowBehaviorProperty = AvaloniaProperty.Register<DockSite, TabOverflowBehavior>(
			"ToolWindowsTabOverflowBehavior",
			TabOverflowBehavior.Shrink);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsTabStripPlacement"/> property.
		/// </summary>
		public static readonly StyledProperty<Dock> ToolWindowsTabStripPlacementProperty = AvaloniaProperty.Register<DockSite, Dock>(
			"ToolWindowsTabStripPlacement",
			Dock.Bottom);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowsTitleBarContextContentAlignment"/> property.
		/// </summary>
		public static readonly StyledProperty<ContextContentAlignment> ToolWindowsTitleBarContextContentAlignmentProperty = AvaloniaProperty.Register<DockSite, ContextContentAlignment>(
			"ToolWindowsTitleBarContextContentAlignment",
			ContextContentAlignment.Far);

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolWindowTabItemContainerTheme"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme?> ToolWindowTabItemContainerThemeProperty = AvaloniaProperty.Register<DockSite, ControlTheme?>("ToolWindowTabItemContainerTheme");

		/// <summary>
		/// Identifies the <see cref="DockSite.UseDragFloatPreviews"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseDragFloatPreviewsProperty = AvaloniaProperty.Register<DockSite, bool>("UseDragFloatPreviews");

		/// <summary>
		/// Identifies the <see cref="DockSite.UseHostedFloatingWindows"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseHostedFloatingWindowsProperty = AvaloniaProperty.Register<DockSite, bool>("UseHostedFloatingWindows");

		/// <summary>
		/// Identifies the <see cref="DockSite.UseHostedPopups"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseHostedPopupsProperty = AvaloniaProperty.Register<DockSite, bool>("UseHostedPopups", true);

		/// <summary>
		/// Identifies the <see cref="DockSite.HostedFloatingWindowContainer"/> property.
		/// </summary>
		public static readonly StyledProperty<Control?> HostedFloatingWindowContainerProperty = AvaloniaProperty.Register<DockSite, Control?>(
			"HostedFloatingWindowContainer");

		/// <summary>
		/// Identifies the <see cref="DockSite.InactiveFloatingWindowFadeDelay"/> property.
		/// </summary>
		public static readonly StyledProperty<double> InactiveFloatingWindowFadeDelayProperty = AvaloniaProperty.Register<DockSite, double>(
			"InactiveFloatingWindowFadeDelay",
			20000);

		/// <summary>
		/// Identifies the <see cref="DockSite.InactiveFloatingWindowFadeDuration"/> property.
		/// </summary>
		public static readonly StyledProperty<double> InactiveFloatingWindowFadeDurationProperty = AvaloniaProperty.Register<DockSite, double>(
			"InactiveFloatingWindowFadeDuration",
			20000);

		/// <summary>
		/// Identifies the <see cref="DockSite.InactiveFloatingWindowFadeOpacity"/> property.
		/// </summary>
		public static readonly StyledProperty<double> InactiveFloatingWindowFadeOpacityProperty = AvaloniaProperty.Register<DockSite, double>(
			"InactiveFloatingWindowFadeOpacity",
			0.25);

		/// <summary>
		/// Identifies the <see cref="DockSite.IsInactiveFloatingWindowFadeEnabled"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsInactiveFloatingWindowFadeEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(
			"IsInactiveFloatingWindowFadeEnabled",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHidePerContainer"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AutoHidePerContainerProperty = AvaloniaProperty.Register<DockSite, bool>(
			"AutoHidePerContainer",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHidePopupCloseAnimationDuration"/> property.
		/// </summary>
		public static readonly StyledProperty<double> AutoHidePopupCloseAnimationDurationProperty = AvaloniaProperty.Register<DockSite, double>(
			"AutoHidePopupCloseAnimationDuration",
			150.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHidePopupCloseDelay"/> property.
		/// </summary>
		public static readonly StyledProperty<double> AutoHidePopupCloseDelayProperty = AvaloniaProperty.Register<DockSite, double>(
			"AutoHidePopupCloseDelay",
			500.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHidePopupOpenAnimationDuration"/> property.
		/// </summary>
		public static readonly StyledProperty<double> AutoHidePopupOpenAnimationDurationProperty = AvaloniaProperty.Register<DockSite, double>(
			"AutoHidePopupOpenAnimationDuration",
			150.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHidePopupOpenDelay"/> property.
		/// </summary>
		public static readonly StyledProperty<double> AutoHidePopupOpenDelayProperty = AvaloniaProperty.Register<DockSite, double>(
			"AutoHidePopupOpenDelay",
			200.0);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHidePopupOpensOnMouseHover"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AutoHidePopupOpensOnMouseHoverProperty = AvaloniaProperty.Register<DockSite, bool>(
			"AutoHidePopupOpensOnMouseHover",
			defaultValue: false);

		/// <summary>
		/// Identifies the <see cref="DockSite.AutoHideTabItemTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> AutoHideTabItemTemplateProperty = AvaloniaProperty.Register<DockSite, IDataTemplate?>(
			"AutoHideTabItemTemplate");

		/// <summary>
		/// Identifies the <see cref="DockSite.CanToolWindowsAutoHide"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanToolWindowsAutoHideProperty = AvaloniaProperty.Register<DockSite, bool>(
			"CanToolWindowsAutoHide",
			defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.FloatingWindowOpeningEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<FloatingWindowOpeningEventArgs> FloatingWindowOpeningEvent =
			RoutedEvent.Register<DockSite, FloatingWindowOpeningEventArgs>(
				nameof(FloatingWindowOpening),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.MdiKindChangedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> MdiKindChangedEvent =
			RoutedEvent.Register<DockSite, RoutedEventArgs>(
				nameof(MdiKindChanged),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.MenuOpeningEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingMenuEventArgs> MenuOpeningEvent =
			RoutedEvent.Register<DockSite, DockingMenuEventArgs>(
				nameof(MenuOpening),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.NewWindowRequestedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> NewWindowRequestedEvent =
			RoutedEvent.Register<DockSite, RoutedEventArgs>(
				nameof(NewWindowRequested),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.PrimaryDocumentChangedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> PrimaryDocumentChangedEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(PrimaryDocumentChanged),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowActivatedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> WindowActivatedEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(WindowActivated),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowAutoHidePopupClosedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> WindowAutoHidePopupClosedEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(WindowAutoHidePopupClosed),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowAutoHidePopupOpenedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> WindowAutoHidePopupOpenedEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(WindowAutoHidePopupOpened),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowDeactivatedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> WindowDeactivatedEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(WindowDeactivated),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowDefaultLocationRequestedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowDefaultLocationEventArgs> WindowDefaultLocationRequestedEvent =
			RoutedEvent.Register<DockSite, DockingWindowDefaultLocationEventArgs>("WindowDefaultLocationRequested", RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowRegisteredEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> WindowRegisteredEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(WindowRegistered),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsAutoHidingEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsAutoHidingEventArgs> WindowsAutoHidingEvent =
			RoutedEvent.Register<DockSite, DockingWindowsAutoHidingEventArgs>(
				nameof(WindowsAutoHiding),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsClosedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsClosedEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsClosed),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsClosingEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsClosingEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsClosing),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsDockHostChangedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsDockHostChangedEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsDockHostChanged),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsDraggedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsDraggedEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsDragged),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsDraggingEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsDraggingEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsDragging),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsDragOverEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsDragOverEventArgs> WindowsDragOverEvent =
			RoutedEvent.Register<DockSite, DockingWindowsDragOverEventArgs>(
				nameof(WindowsDragOver),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsOpenedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsOpenedEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsOpened),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsOpeningEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsOpeningEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsOpening),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowsStateChangedEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowsEventArgs> WindowsStateChangedEvent =
			RoutedEvent.Register<DockSite, DockingWindowsEventArgs>(
				nameof(WindowsStateChanged),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.WindowUnregisteredEvent"/> routed event routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingWindowEventArgs> WindowUnregisteredEvent =
			RoutedEvent.Register<DockSite, DockingWindowEventArgs>(
				nameof(WindowUnregistered),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="DockSite.CanUpdateItemsSourceOnUnregister"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanUpdateItemsSourceOnUnregisterProperty =
			AvaloniaProperty.Register<DockSite, bool>("CanUpdateItemsSourceOnUnregister", defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="DockSite.DocumentItemContainerTheme"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme?> DocumentItemContainerThemeProperty = AvaloniaProperty.Register<DockSite, ControlTheme?>("DocumentItemContainerTheme");

		/// <summary>
		/// Identifies the <see cref="DockSite.DocumentItemsSource"/> property.
		/// </summary>
		public static readonly StyledProperty<IEnumerable?> DocumentItemsSourceProperty = AvaloniaProperty.Register<DockSite, IEnumerable?>(nameof(DocumentItemsSource));

		/// <summary>
		/// Identifies the <see cref="DockSite.DocumentItemTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> DocumentItemTemplateProperty = AvaloniaProperty.Register<DockSite, IDataTemplate?>("DocumentItemTemplate");

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolItemContainerTheme"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme?> ToolItemContainerThemeProperty = AvaloniaProperty.Register<DockSite, ControlTheme?>("ToolItemContainerTheme");

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolItemsSource"/> property.
		/// </summary>
		public static readonly StyledProperty<IEnumerable?> ToolItemsSourceProperty = AvaloniaProperty.Register<DockSite, IEnumerable?>(nameof(ToolItemsSource));

		/// <summary>
		/// Identifies the <see cref="DockSite.ToolItemTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> ToolItemTemplateProperty = AvaloniaProperty.Register<DockSite, IDataTemplate?>("ToolItemTemplate");

		// Constructors

		static DockSite() {
			// Each class handler registered here runs for every DockSite, including derived types,
			// whenever that property's effective value changes. The change can come from the CLR
			// setter, a style, a binding or ClearValue. The static property fields above are
			// initialized before this body runs, so every Changed observable already exists when
			// it is subscribed. The lambdas discard the change arguments, so each On...Changed
			// method has to read the current value itself rather than rely on an old/new pair.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ActiveWindowProperty.Changed, (target, _) => target.OnActiveWindowChanged());
			// Only the properties listed in this constructor get a class handler from it. For
			// example, AreDocumentWindowsDestroyedOnClose, ClosePerContainer, SplitterSize, the
			// key gestures and the auto-hide timings are not listed. Setting a property to the
			// value it already has raises no Changed notification, so these handlers run only on
			// an actual change.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanDocumentWindowsCloseProperty.Changed, (target, _) => target.OnCanDocumentWindowsCloseChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanDocumentWindowsDragToLinkedDockSitesProperty.Changed, (target, _) => target.OnCanDocumentWindowsDragToLinkedDockSitesChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanDocumentWindowsFloatProperty.Changed, (target, _) => target.OnCanDocumentWindowsFloatChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsAttachProperty.Changed, (target, _) => target.OnCanToolWindowsAttachChanged());
			// CanToolWindowsAutoHideProperty is declared far below the other Can... fields. That
			// does not matter here, because all static field initializers have completed before
			// this constructor body executes.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsAutoHideProperty.Changed, (target, _) => target.OnCanToolWindowsAutoHideChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsBecomeDocumentsProperty.Changed, (target, _) => target.OnCanToolWindowsBecomeDocumentsChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsCloseProperty.Changed, (target, _) => target.OnCanToolWindowsCloseChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsDockProperty.Changed, (target, _) => target.OnCanToolWindowsDockChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsDragToLinkedDockSitesProperty.Changed, (target, _) => target.OnCanToolWindowsDragToLinkedDockSitesChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsFloatProperty.Changed, (target, _) => target.OnCanToolWindowsFloatChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowTabsDragProperty.Changed, (target, _) => target.OnCanToolWindowTabsDragChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(DocumentItemContainerThemeProperty.Changed, (target, _) => target.OnDocumentItemContainerThemeChanged());
			// A new collection instance counts as a change even if it holds the same items, and it
			// runs this handler. Assigning the same reference again does not. Null is a legal
			// value, since the property type is IEnumerable?.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(DocumentItemsSourceProperty.Changed, (target, _) => target.OnDocumentItemsSourceChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(DocumentItemTemplateProperty.Changed, (target, _) => target.OnDocumentItemTemplateChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingToolWindowContainersHaveMaximizeButtonsProperty.Changed, (target, _) => target.OnFloatingToolWindowContainersHaveMaximizeButtonsChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingToolWindowContainersHaveMinimizeButtonsProperty.Changed, (target, _) => target.OnFloatingToolWindowContainersHaveMinimizeButtonsChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowIconProperty.Changed, (target, _) => target.OnFloatingWindowIconChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowIconTemplateProperty.Changed, (target, _) => target.OnFloatingWindowIconTemplateChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowTitleProperty.Changed, (target, _) => target.OnFloatingWindowTitleChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowTitleDelimiterProperty.Changed, (target, _) => target.OnFloatingWindowTitleDelimiterChanged());
			// Of the inactive-fade settings, only the opacity and the enabled flag get handlers
			// here. InactiveFloatingWindowFadeDelay and InactiveFloatingWindowFadeDuration have
			// none in this constructor.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(InactiveFloatingWindowFadeOpacityProperty.Changed, (target, _) => target.OnInactiveFloatingWindowFadeOpacityChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(IsInactiveFloatingWindowFadeEnabledProperty.Changed, (target, _) => target.OnIsInactiveFloatingWindowFadeEnabledChanged());
			// IsKeyboardFocusWithinProperty is owned by InputElement and changes on many controls.
			// AddClassHandler<DockSite> only invokes the lambda when the sender is a DockSite. The
			// handler therefore fires when keyboard focus enters or leaves this DockSite or any of
			// its descendants, not for focus changes elsewhere.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(InputElement.IsKeyboardFocusWithinProperty.Changed, (target, _) => target.OnIsKeyboardFocusWithinChanged());
			// Changing MdiKind runs OnMdiKindChanged. MdiKindChangedEvent is a separate routed
			// event declared above.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(MdiKindProperty.Changed, (target, _) => target.OnMdiKindChanged());
			// PrimaryDocument can be set to null; the property type is DockingWindow?, and the
			// handler runs for that transition too.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(PrimaryDocumentProperty.Changed, (target, _) => target.OnPrimaryDocumentChanged());
			// Replacing the Switcher, or clearing it to null, runs OnSwitcherChanged.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(SwitcherProperty.Changed, (target, _) => target.OnSwitcherChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolItemContainerThemeProperty.Changed, (target, _) => target.OnToolItemContainerThemeChanged());
			// Same rules as DocumentItemsSource: only a different reference, or null, counts as a
			// change.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolItemsSourceProperty.Changed, (target, _) => target.OnToolItemsSourceChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolItemTemplateProperty.Changed, (target, _) => target.OnToolItemTemplateChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolWindowsHaveOptionsButtonsProperty.Changed, (target, _) => target.OnToolWindowsHaveOptionsButtonsChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolWindowsHaveTabIconsProperty.Changed, (target, _) => target.OnToolWindowsHaveTabIconsChanged());
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolWindowsHaveTitleBarsProperty.Changed, (target, _) => target.OnToolWindowsHaveTitleBarsChanged());
			// UseHostedFloatingWindows gets a handler, but HostedFloatingWindowContainer, which
			// names the container for hosted windows, is not registered in this constructor.
			AvaloniaObjectExtensions.AddClassHandler<DockSite>(UseHostedFloatingWindowsProperty.Changed, (target, _) => target.OnUseHostedFloatingWindowsChanged());
		}

		// Properties

		/// <summary>
		/// Gets or sets the key gesture that triggers the next document tab navigation.
		/// </summary>
		public KeyGesture? ActivateNextDocumentKeyGesture {
			// The default is Ctrl+F6. The previous-document gesture defaults to Ctrl+Shift+F6, so
			// the two defaults differ only by Shift.
			get => this.GetValue<KeyGesture?>(ActivateNextDocumentKeyGestureProperty);
			// Keep setters like this one as plain SetValue calls. Styles, bindings and ClearValue
			// change the value without passing through the CLR setter, so any reaction to a change
			// belongs in a class handler, not here.
			set => this.SetValue(ActivateNextDocumentKeyGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets the key gesture that triggers the next tool window tab navigation.
		/// </summary>
		public KeyGesture? ActivateNextTabKeyGesture {
			// The default comes from CreateNextGesture, which runs once during type
			// initialization. Every DockSite that never sets its own value shares that single
			// default object.
			get => this.GetValue<KeyGesture?>(ActivateNextTabKeyGestureProperty);
			set => this.SetValue(ActivateNextTabKeyGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets the key gesture that triggers the previous document tab navigation.
		/// </summary>
		public KeyGesture? ActivatePreviousDocumentKeyGesture {
			// The default is Ctrl+Shift+F6, the Shift variant of the next-document gesture's
			// Ctrl+F6.
			get => this.GetValue<KeyGesture?>(ActivatePreviousDocumentKeyGestureProperty);
			set => this.SetValue(ActivatePreviousDocumentKeyGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets the key gesture that invokes the previous tool window tab navigation.
		/// </summary>
		public KeyGesture? ActivatePreviousTabKeyGesture {
			// The default comes from CreatePreviousGesture, evaluated once at type initialization
			// and shared by all instances that keep the default.
			get => this.GetValue<KeyGesture?>(ActivatePreviousTabKeyGestureProperty);
			set => this.SetValue(ActivatePreviousTabKeyGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets the window that is currently active.
		/// </summary>
		public DockingWindow? ActiveWindow {
			// ActiveWindow is registered with a OneWay default binding mode. A binding written
			// without an explicit mode therefore does not push the active window back to its
			// source; request TwoWay or OneWayToSource for that.
			get => this.GetValue(ActiveWindowProperty);
			set => this.SetValue(ActiveWindowProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether document windows are destroyed when they are closed.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to destroy the data bound data items that fed document windows when they are closed; otherwise, <see langword="false"/>.
		/// </value>
		public bool AreDocumentWindowsDestroyedOnClose {
			// The default is true, so document windows are destroyed on close unless this is
			// turned off.
			get => this.GetValue(AreDocumentWindowsDestroyedOnCloseProperty);
			set => this.SetValue(AreDocumentWindowsDestroyedOnCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether new tabs are inserted before existing tabs.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to insert new tabs before existing tabs; <see langword="false"/> to insert new tabs after existing tabs.
		/// </value>
		public bool AreNewTabsInsertedBeforeExistingTabs {
			// The default is true. Per the remarks above, with existing tabs [A, B] a new tab C
			// yields [C, A, B]. When this is false the result is [A, B, C].
			get => this.GetValue(AreNewTabsInsertedBeforeExistingTabsProperty);
			set => this.SetValue(AreNewTabsInsertedBeforeExistingTabsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether document windows can be closed.
		/// </summary>
		public bool CanDocumentWindowsClose {
			get => this.GetValue(CanDocumentWindowsCloseProperty);
			set => this.SetValue(CanDocumentWindowsCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether document windows can be dragged to dock sites linked with a link group code.
		/// </summary>
		public bool CanDocumentWindowsDragToLinkedDockSites {
			get => this.GetValue(CanDocumentWindowsDragToLinkedDockSitesProperty);
			set => this.SetValue(CanDocumentWindowsDragToLinkedDockSitesProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether document windows can be floated.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if document windows can be floated; otherwise, <see langword="false"/>.
		/// </value>
		public bool CanDocumentWindowsFloat {
			// The default is false, because the registration passes no default value. This is the
			// opposite of CanToolWindowsFloat, which defaults to true.
			get => this.GetValue(CanDocumentWindowsFloatProperty);
			set => this.SetValue(CanDocumentWindowsFloatProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating floating dock hosts can hide when the <see cref="DockSite"/> is unloaded.
		/// </summary>
		public bool CanFloatingDockHostsHideOnDockSiteUnload {
			// The default is true.
			get => this.GetValue(CanFloatingDockHostsHideOnDockSiteUnloadProperty);
			set => this.SetValue(CanFloatingDockHostsHideOnDockSiteUnloadProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can attach to one another, creating a group of tabbed tool windows.
		/// </summary>
		public bool CanToolWindowsAttach {
			get => this.GetValue(CanToolWindowsAttachProperty);
			set => this.SetValue(CanToolWindowsAttachProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can automatically hide, sliding out of view into a tab.
		/// </summary>
		public bool CanToolWindowsAutoHide {
			// The default is true.
			get => this.GetValue(CanToolWindowsAutoHideProperty);
			set => this.SetValue(CanToolWindowsAutoHideProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can become documents.
		/// </summary>
		public bool CanToolWindowsBecomeDocuments {
			get => this.GetValue(CanToolWindowsBecomeDocumentsProperty);
			set => this.SetValue(CanToolWindowsBecomeDocumentsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can be closed.
		/// </summary>
		public bool CanToolWindowsClose {
			get => this.GetValue(CanToolWindowsCloseProperty);
			set => this.SetValue(CanToolWindowsCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can close when clicked with the middle mouse button.
		/// </summary>
		public bool CanToolWindowsCloseOnMiddleClick {
			get => this.GetValue(CanToolWindowsCloseOnMiddleClickProperty);
			set => this.SetValue(CanToolWindowsCloseOnMiddleClickProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can dock.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if tool windows can dock; otherwise, <see langword="false"/>.
		/// </value>
		public bool CanToolWindowsDock {
			get => this.GetValue(CanToolWindowsDockProperty);
			set => this.SetValue(CanToolWindowsDockProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can be dragged to <see cref="FloatingDockHost"/> instances that have a window layout provider.
		/// </summary>
		public bool CanToolWindowsDragToFloatingDockHostsWithWorkspaces {
			get => this.GetValue(CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty);
			set => this.SetValue(CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can be dragged to dock sites linked with a link group code.
		/// </summary>
		public bool CanToolWindowsDragToLinkedDockSites {
			get => this.GetValue(CanToolWindowsDragToLinkedDockSitesProperty);
			set => this.SetValue(CanToolWindowsDragToLinkedDockSitesProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows can float.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if tool windows can float; otherwise, <see langword="false"/>.
		/// </value>
		public bool CanToolWindowsFloat {
			// The default is true, unlike CanDocumentWindowsFloat, which defaults to false.
			get => this.GetValue(CanToolWindowsFloatProperty);
			set => this.SetValue(CanToolWindowsFloatProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool window tabs can be dragged out of the <see cref="ToolTabStrip"/> to add the respective tool windows to an alternate <see cref="ToolTabStrip"/> or another <see cref="DockSite"/> alltogether.
		/// </summary>
		public bool CanToolWindowTabsDrag {
			get => this.GetValue(CanToolWindowTabsDragProperty);
			set => this.SetValue(CanToolWindowTabsDragProperty, value);
		}

		/// <summary>
		/// Gets or sets the child <see cref="Control"/> that is contained within the <see cref="DockSite"/>.
		/// </summary>
		/// <value>
		/// The child <see cref="Control"/> that is contained within the <see cref="DockSite"/>.
		/// </value>
		public Control? Child {
			get => this.GetValue(ChildProperty);
			set => this.SetValue(ChildProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether document windows can be closed on a per-container basis.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if documents can be closed on a per-container basis; otherwise, <see langword="false"/>.
		/// </value>
		public bool ClosePerContainer {
			// The default is false, because the registration passes no default value.
			get => this.GetValue(ClosePerContainerProperty);
			set => this.SetValue(ClosePerContainerProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="KeyGesture"/> that closes the current primary document.
		/// </summary>
		/// <value>
		/// The <see cref="KeyGesture"/> that closes the current primary document.
		/// </value>
		public KeyGesture? ClosePrimaryDocumentKeyGesture {
			// The type allows null. The default is Ctrl+F4, created once at registration.
			get => this.GetValue<KeyGesture?>(ClosePrimaryDocumentKeyGestureProperty);
			set => this.SetValue(ClosePrimaryDocumentKeyGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether floating tool window containers have maximize buttons.
		/// </summary>
		public bool FloatingToolWindowContainersHaveMaximizeButtons {
			// The default is true, while the minimize-button flag defaults to false.
			get => this.GetValue(FloatingToolWindowContainersHaveMaximizeButtonsProperty);
			set => this.SetValue(FloatingToolWindowContainersHaveMaximizeButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether floating tool window containers have minimize buttons.
		/// </summary>
		public bool FloatingToolWindowContainersHaveMinimizeButtons {
			// The default is false, because the registration passes no default value.
			get => this.GetValue(FloatingToolWindowContainersHaveMinimizeButtonsProperty);
			set => this.SetValue(FloatingToolWindowContainersHaveMinimizeButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets the mode that governs how the tool window container responds to title bar double clicks.
		/// </summary>
		public FloatingWindowTitleBarDoubleClickMode FloatingToolWindowContainerTitleBarDoubleClickMode {
			// The default is FloatingWindowTitleBarDoubleClickMode.ToggleMaximized.
			get => this.GetValue(FloatingToolWindowContainerTitleBarDoubleClickModeProperty);
			set => this.SetValue(FloatingToolWindowContainerTitleBarDoubleClickModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon for the floating window.
		/// </summary>
		public object? FloatingWindowIcon {
			get => this.GetValue(FloatingWindowIconProperty);
			set => this.SetValue(FloatingWindowIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the template used to display the icon for floating windows.
		/// </summary>
		public IDataTemplate? FloatingWindowIconTemplate {
			get => this.GetValue(FloatingWindowIconTemplateProperty);
			set => this.SetValue(FloatingWindowIconTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating how floating windows define their owners.
		/// </summary>
		public FloatingWindowOwnerMode FloatingWindowOwnerMode {
			// The default is FloatingWindowOwnerMode.Default.
			get => this.GetValue(FloatingWindowOwnerModeProperty);
			set => this.SetValue(FloatingWindowOwnerModeProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating how floating windows display in the Windows task bar.
		/// </summary>
		public FloatingWindowShowInTaskBarMode FloatingWindowShowInTaskBarMode {
			// The default is FloatingWindowShowInTaskBarMode.Default.
			get => this.GetValue(FloatingWindowShowInTaskBarModeProperty);
			set => this.SetValue(FloatingWindowShowInTaskBarModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the minimum distance from the edge of the closest screen for a floating window to snap to the screen.
		/// </summary>
		public double FloatingWindowSnapToScreenThreshold {
			// The default is 70.0. Per the summary, this threshold applies only while
			// IsFloatingWindowSnapToScreenEnabled allows snapping; that flag defaults to true.
			get => this.GetValue(FloatingWindowSnapToScreenThresholdProperty);
			set => this.SetValue(FloatingWindowSnapToScreenThresholdProperty, value);
		}

		/// <summary>
		/// Gets or sets the title of the floating window.
		/// </summary>
		public string? FloatingWindowTitle {
			get => this.GetValue(FloatingWindowTitleProperty);
			set => this.SetValue(FloatingWindowTitleProperty, value);
		}

		/// <summary>
		/// Gets or sets the string used as a delimiter between the main window title and the <see cref="DockingWindow.Title"/> of the active window within the dock site.
		/// </summary>
		public string? FloatingWindowTitleDelimiter {
			// The default is " - ". Per the summary, a main title "Main" and an active window
			// titled "Output" are joined as "Main - Output". The type allows null.
			get => this.GetValue(FloatingWindowTitleDelimiterProperty);
			set => this.SetValue(FloatingWindowTitleDelimiterProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="DockSite"/> animates the display of dock guides during drags.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to animate the display of dock guides; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsDockGuideAnimationEnabled {
			// The default is true.
			get => this.GetValue(IsDockGuideAnimationEnabledProperty);
			set => this.SetValue(IsDockGuideAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether floating windows are allowed to snap to screens.
		/// </summary>
		public bool IsFloatingWindowSnapToScreenEnabled {
			get => this.GetValue(IsFloatingWindowSnapToScreenEnabledProperty);
			set => this.SetValue(IsFloatingWindowSnapToScreenEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether live splitting is enabled.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to enable live splitting; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsLiveSplittingEnabled {
			// The default is true.
			get => this.GetValue(IsLiveSplittingEnabledProperty);
			set => this.SetValue(IsLiveSplittingEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tab layout animation is enabled.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to enable tab layout animation; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsTabLayoutAnimationEnabled {
			// The default is true.
			get => this.GetValue(IsTabLayoutAnimationEnabledProperty);
			set => this.SetValue(IsTabLayoutAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets the distance from the floating window that a magnetism gap gets created.
		/// </summary>
		public double MagnetismGapDistance {
			// The default gap distance is 1.0, against a default snap distance of 5.0. The gap
			// default is therefore the smaller of the two magnetism distances.
			get => this.GetValue(MagnetismGapDistanceProperty);
			set => this.SetValue(MagnetismGapDistanceProperty, value);
		}

		/// <summary>
		/// Gets or sets the distance from the floating window that docking windows can snap as they are being dragged.
		/// </summary>
		public double MagnetismSnapDistance {
			// The default is 5.0, five times the default MagnetismGapDistance of 1.0.
			get => this.GetValue(MagnetismSnapDistanceProperty);
			set => this.SetValue(MagnetismSnapDistanceProperty, value);
		}

		/// <inheritdoc/>
		public MdiKind MdiKind {
			// The default is MdiKind.None. The documentation is inherited from the interface this
			// class implements.
			get => this.GetValue(MdiKindProperty);
			set => this.SetValue(MdiKindProperty, value);
		}

		/// <summary>
		/// Gets or sets the opacity of the entire <see cref="Window"/> when a floating window is dragged outside the <see cref="DockSite"/>.
		/// </summary>
		public double NonHostedFloatingWindowDragOpacity {
			// The default is produced by GetFadeScale, which is evaluated once when the property
			// is registered. It is not recomputed per instance.
			get => this.GetValue(NonHostedFloatingWindowDragOpacityProperty);
			set => this.SetValue(NonHostedFloatingWindowDragOpacityProperty, value);
		}

		/// <summary>
		/// Gets or sets the primary document <see cref="DockingWindow"/>.
		/// </summary>
		public DockingWindow? PrimaryDocument {
			// Setting this runs the class handler registered in the static constructor.
			// PrimaryDocumentChanged is a separate routed event declared above.
			get => this.GetValue(PrimaryDocumentProperty);
			set => this.SetValue(PrimaryDocumentProperty, value);
		}

		/// <summary>
		/// Gets or sets the size of splitters.
		/// </summary>
		public double SplitterSize {
			// The default is 5.0. No class handler is registered for this property in the static
			// constructor.
			get => this.GetValue(SplitterSizeProperty);
			set => this.SetValue(SplitterSizeProperty, value);
		}

		/// <summary>
		/// Gets or sets the switcher.
		/// </summary>
		public SwitcherBase? Switcher {
			get => this.GetValue(SwitcherProperty);
			set => this.SetValue(SwitcherProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows have close buttons.
		/// </summary>
		public bool ToolWindowsHaveCloseButtons {
			// The default is true.
			get => this.GetValue(ToolWindowsHaveCloseButtonsProperty);
			set => this.SetValue(ToolWindowsHaveCloseButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows have options buttons.
		/// </summary>
		public bool ToolWindowsHaveOptionsButtons {
			// The default is true, and this property has a class handler in the static
			// constructor.
			get => this.GetValue(ToolWindowsHaveOptionsButtonsProperty);
			set => this.SetValue(ToolWindowsHaveOptionsButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows have tab icons within the <see cref="ToolTabStrip"/>.
		/// </summary>
		public bool ToolWindowsHaveTabIcons {
			// The default is false, and this property has a class handler in the static
			// constructor.
			get => this.GetValue(ToolWindowsHaveTabIconsProperty);
			set => this.SetValue(ToolWindowsHaveTabIconsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows have title bar icons.
		/// </summary>
		public bool ToolWindowsHaveTitleBarIcons {
			// The default is false, because the registration passes no default value.
			get => this.GetValue(ToolWindowsHaveTitleBarIconsProperty);
			set => this.SetValue(ToolWindowsHaveTitleBarIconsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows have title bars.
		/// </summary>
		public bool ToolWindowsHaveTitleBars {
			// The default is true, and this property has a class handler in the static
			// constructor.
			get => this.GetValue(ToolWindowsHaveTitleBarsProperty);
			set => this.SetValue(ToolWindowsHaveTitleBarsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether tool windows have toggle auto-hide buttons.
		/// </summary>
		public bool ToolWindowsHaveToggleAutoHideButtons {
			// The default is true.
			get => this.GetValue(ToolWindowsHaveToggleAutoHideButtonsProperty);
			set => this.SetValue(ToolWindowsHaveToggleAutoHideButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value that indicates how single tab layout is handled when a group node has a single tool window.
		/// </summary>
		public SingleTabLayoutBehavior ToolWindowsSingleTabLayoutBehavior {
			// The default is SingleTabLayoutBehavior.Hide.
			get => this.GetValue(ToolWindowsSingleTabLayoutBehaviorProperty);
			set => this.SetValue(ToolWindowsSingleTabLayoutBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the behavior of overflowing tabs.
		/// </summary>
		public TabOverflowBehavior ToolWindowsTabOverflowBehavior {
			// The default is TabOverflowBehavior.Shrink.
			get => this.GetValue(ToolWindowsTabOverflowBehaviorProperty);
			set => this.SetValue(ToolWindowsTabOverflowBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the placement of <see cref="TabStrip"/> instances that are within the tool windows.
		/// </summary>
		public Dock ToolWindowsTabStripPlacement {
			// The default is Dock.Bottom.
			get => this.GetValue(ToolWindowsTabStripPlacementProperty);
			set => this.SetValue(ToolWindowsTabStripPlacementProperty, value);
		}

		/// <summary>
		/// Gets or sets the alignment for the context content of the <see cref="ToolTitleBarButton"/> instances.
		/// </summary>
		public ContextContentAlignment ToolWindowsTitleBarContextContentAlignment {
			// The default is ContextContentAlignment.Far.
			get => this.GetValue(ToolWindowsTitleBarContextContentAlignmentProperty);
			set => this.SetValue(ToolWindowsTitleBarContextContentAlignmentProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="ControlTheme"/> for the <see cref="ToolTabItem"/> instances.
		/// </summary>
		public ControlTheme? ToolWindowTabItemContainerTheme {
			get => this.GetValue(ToolWindowTabItemContainerThemeProperty);
			set => this.SetValue(ToolWindowTabItemContainerThemeProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether preview windows should be used when dragging tool windows.
		/// </summary>
		public bool UseDragFloatPreviews {
			// The default is false, because the registration passes no default value.
			get => this.GetValue(UseDragFloatPreviewsProperty);
			set => this.SetValue(UseDragFloatPreviewsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether floating windows are hosted within a shared container.
		/// </summary>
		public bool UseHostedFloatingWindows {
			// The default is false, while UseHostedPopups defaults to true. The two settings are
			// independent properties.
			get => this.GetValue(UseHostedFloatingWindowsProperty);
			set => this.SetValue(UseHostedFloatingWindowsProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether popups can be hosted in the application as overlays.
		/// </summary>
		public bool UseHostedPopups {
			// The default is true.
			get => this.GetValue(UseHostedPopupsProperty);
			set => this.SetValue(UseHostedPopupsProperty, value);
		}

		/// <summary>
		/// Gets or sets the container used to host floating tool windows.
		/// </summary>
		public Control? HostedFloatingWindowContainer {
			// The default is null. No class handler is registered for this property in the static
			// constructor.
			get => this.GetValue(HostedFloatingWindowContainerProperty);
			set => this.SetValue(HostedFloatingWindowContainerProperty, value);
		}

		/// <summary>
		/// Gets or sets the delay before a floating window's opacity is reset to the value of the <see cref="InactiveFloatingWindowFadeOpacity"/> property when it is inactive.
		/// </summary>
		public double InactiveFloatingWindowFadeDelay {
			// Both the fade delay and the fade duration default to 20000. The values are plain
			// doubles, and no unit is fixed by this code.
			get => this.GetValue(InactiveFloatingWindowFadeDelayProperty);
			set => this.SetValue(InactiveFloatingWindowFadeDelayProperty, value);
		}

		/// <summary>
		/// Gets or sets the duration of an inactive floating window's opacity animation.
		/// </summary>
		public double InactiveFloatingWindowFadeDuration {
			// The default is 20000, the same as InactiveFloatingWindowFadeDelay.
			get => this.GetValue(InactiveFloatingWindowFadeDurationProperty);
			set => this.SetValue(InactiveFloatingWindowFadeDurationProperty, value);
		}

		/// <summary>
		/// Gets or sets the opacity applied to inactive floating windows.
		/// </summary>
		/// <value>The opacity applied to inactive floating windows.</value>
		public double InactiveFloatingWindowFadeOpacity {
			// The default is 0.25. Avalonia opacities span 0 (transparent) to 1 (opaque), so the
			// default leaves inactive floating windows at a quarter opacity.
			get => this.GetValue(InactiveFloatingWindowFadeOpacityProperty);
			set => this.SetValue(InactiveFloatingWindowFadeOpacityProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether floating windows fade when they are inactive.
		/// </summary>
		/// <value><see langword="true"/> if floating windows fade when they are inactive; otherwise, <see langword="false"/>.</value>
		public bool IsInactiveFloatingWindowFadeEnabled {
			// The default is true, and this property has a class handler in the static
			// constructor.
			get => this.GetValue(IsInactiveFloatingWindowFadeEnabledProperty);
			set => this.SetValue(IsInactiveFloatingWindowFadeEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether auto-hide popups are displayed per container.
		/// </summary>
		public bool AutoHidePerContainer {
			// The default is true.
			get => this.GetValue(AutoHidePerContainerProperty);
			set => this.SetValue(AutoHidePerContainerProperty, value);
		}

		/// <summary>
		/// Gets or sets the duration used for animating the closing of auto-hide popups.
		/// </summary>
		public double AutoHidePopupCloseAnimationDuration {
			// The open and close animation durations both default to 150.0.
			get => this.GetValue(AutoHidePopupCloseAnimationDurationProperty);
			set => this.SetValue(AutoHidePopupCloseAnimationDurationProperty, value);
		}

		/// <summary>
		/// Gets or sets the delay used before an auto-hide popup begins to close.
		/// </summary>
		public double AutoHidePopupCloseDelay {
			// The close delay defaults to 500.0, longer than the default open delay of 200.0.
			get => this.GetValue(AutoHidePopupCloseDelayProperty);
			set => this.SetValue(AutoHidePopupCloseDelayProperty, value);
		}

		/// <summary>
		/// Gets or sets the duration used for animating the opening of auto-hide popups.
		/// </summary>
		public double AutoHidePopupOpenAnimationDuration {
			get => this.GetValue(AutoHidePopupOpenAnimationDurationProperty);
			set => this.SetValue(AutoHidePopupOpenAnimationDurationProperty, value);
		}

		/// <summary>
		/// Gets or sets the delay used before an auto-hide popup begins to open.
		/// </summary>
		public double AutoHidePopupOpenDelay {
			// The default is 200.0, shorter than the default close delay of 500.0.
			get => this.GetValue(AutoHidePopupOpenDelayProperty);
			set => this.SetValue(AutoHidePopupOpenDelayProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether auto-hide popups are opened on mouse hover over the auto-hide tab.
		/// </summary>
		public bool AutoHidePopupOpensOnMouseHover {
			// The default is false.
			get => this.GetValue(AutoHidePopupOpensOnMouseHoverProperty);
			set => this.SetValue(AutoHidePopupOpensOnMouseHoverProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template used to display windows in the auto-hide zones.
		/// </summary>
		public IDataTemplate? AutoHideTabItemTemplate {
			// The default is null.
			get => this.GetValue(AutoHideTabItemTemplateProperty);
			set => this.SetValue(AutoHideTabItemTemplateProperty, value);
		}

		/// <summary>
		/// Occurs before <see cref="DockingWindow"/> instances are opened in a floating window.
		/// </summary>
		/// <remarks>Clients can handle the event to control how instances of <see cref="DockingWindow"/>
		/// are opened. For example, setting <see cref="FloatingWindowOpeningEventArgs.Handled"/>
		/// to <see langword="true"/> will prevent the default opening behavior from happening,
		/// allowing the client to instead control how docking windows are opened in floating windows.</remarks>
		public event EventHandler<FloatingWindowOpeningEventArgs> FloatingWindowOpening {
			// All events in this class are registered with RoutingStrategies.Bubble. A handler
			// attached here also receives events raised on descendants of this DockSite, and the
			// same events can be handled on an ancestor of the DockSite instead.
			add => this.AddHandler(FloatingWindowOpeningEvent, value);
			remove => this.RemoveHandler(FloatingWindowOpeningEvent, value);
		}

		/// <summary>
		/// Occurs when the <see cref="MdiKind"/> property changes.
		/// </summary>
		public event EventHandler<RoutedEventArgs>? MdiKindChanged {
			// The arguments are plain RoutedEventArgs, so a handler reads the new MdiKind from the
			// sender.
			add => this.AddHandler(MdiKindChangedEvent, value);
			remove => this.RemoveHandler(MdiKindChangedEvent, value);
		}

		/// <summary>
		/// Occurs when a popup menu is opening, allowing the event handler to customize the menu items.
		/// </summary>
		public event EventHandler<DockingMenuEventArgs>? MenuOpening {
			add => this.AddHandler(MenuOpeningEvent, value);
			remove => this.RemoveHandler(MenuOpeningEvent, value);
		}

		/// <summary>
		/// Occurs when a user requests a new window, such as through a drop-down menu in a tab group.
		/// </summary>
		public event EventHandler<RoutedEventArgs>? NewWindowRequested {
			// The arguments are plain RoutedEventArgs and carry no window. A handler has to decide
			// on its own what to create.
			add => this.AddHandler(NewWindowRequestedEvent, value);
			remove => this.RemoveHandler(NewWindowRequestedEvent, value);
		}

		/// <summary>
		/// Occurs when the <see cref="PrimaryDocument"/> has changed.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? PrimaryDocumentChanged {
			add => this.AddHandler(PrimaryDocumentChangedEvent, value);
			remove => this.RemoveHandler(PrimaryDocumentChangedEvent, value);
		}

		/// <summary>
		/// Occurs after a <see cref="DockingWindow"/> has been activated.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? WindowActivated {
			add => this.AddHandler(WindowActivatedEvent, value);
			remove => this.RemoveHandler(WindowActivatedEvent, value);
		}

		/// <summary>
		/// Occurs after a <see cref="DockingWindow"/> has closed in an auto-hide popup.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? WindowAutoHidePopupClosed {
			add => this.AddHandler(WindowAutoHidePopupClosedEvent, value);
			remove => this.RemoveHandler(WindowAutoHidePopupClosedEvent, value);
		}

		/// <summary>
		/// Occurs after a <see cref="DockingWindow"/> has opened in an auto-hide popup.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? WindowAutoHidePopupOpened {
			add => this.AddHandler(WindowAutoHidePopupOpenedEvent, value);
			remove => this.RemoveHandler(WindowAutoHidePopupOpenedEvent, value);
		}

		/// <summary>
		/// Occurs after a <see cref="DockingWindow"/> has been deactivated.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? WindowDeactivated {
			add => this.AddHandler(WindowDeactivatedEvent, value);
			remove => this.RemoveHandler(WindowDeactivatedEvent, value);
		}

		/// <summary>
		/// Occurs when a default location is requested for a <see cref="DockingWindow"/>.
		/// </summary>
		public event EventHandler<DockingWindowDefaultLocationEventArgs>? WindowDefaultLocationRequested {
			add => this.AddHandler(WindowDefaultLocationRequestedEvent, value);
			remove => this.RemoveHandler(WindowDefaultLocationRequestedEvent, value);
		}

		/// <summary>
		/// Occurs after a <see cref="DockingWindow"/> has been registered.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? WindowRegistered {
			// This event is paired with WindowUnregistered, and both carry DockingWindowEventArgs
			// for a single window.
			add => this.AddHandler(WindowRegisteredEvent, value);
			remove => this.RemoveHandler(WindowRegisteredEvent, value);
		}

		/// <summary>
		/// Occurs when one or more <see cref="DockingWindow"/> instances are auto hiding.
		/// </summary>
		public event EventHandler<DockingWindowsAutoHidingEventArgs>? WindowsAutoHiding {
			add => this.AddHandler(WindowsAutoHidingEvent, value);
			remove => this.RemoveHandler(WindowsAutoHidingEvent, value);
		}

		/// <summary>
		/// Occurs after one or more <see cref="DockingWindow"/> instances have closed.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsClosed {
			// Per the summaries, WindowsClosing describes windows that are closing and this event
			// describes windows that have closed. Both carry DockingWindowsEventArgs for one or
			// more windows.
			add => this.AddHandler(WindowsClosedEvent, value);
			remove => this.RemoveHandler(WindowsClosedEvent, value);
		}

		/// <summary>
		/// Occurs when one or more <see cref="DockingWindow"/> instances are closing.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsClosing {
			add => this.AddHandler(WindowsClosingEvent, value);
			remove => this.RemoveHandler(WindowsClosingEvent, value);
		}

		/// <summary>
		/// Occurs after one or more <see cref="DockingWindow"/> instances have changed their <see cref="DockHost"/>.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsDockHostChanged {
			add => this.AddHandler(WindowsDockHostChangedEvent, value);
			remove => this.RemoveHandler(WindowsDockHostChangedEvent, value);
		}

		/// <summary>
		/// Occurs after one or more <see cref="DockingWindow"/> instances have been dragged.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsDragged {
			add => this.AddHandler(WindowsDraggedEvent, value);
			remove => this.RemoveHandler(WindowsDraggedEvent, value);
		}

		/// <summary>
		/// Occurs when one or more <see cref="DockingWindow"/> instances are being dragged.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsDragging {
			// Per the summaries, this event covers windows being dragged and WindowsDragged covers
			// windows that have been dragged. WindowsDragOver carries its own
			// DockingWindowsDragOverEventArgs.
			add => this.AddHandler(WindowsDraggingEvent, value);
			remove => this.RemoveHandler(WindowsDraggingEvent, value);
		}
		/// <summary>
		/// Occurs when one or more <see cref="DockingWindow"/> instances are being dragged over a <see cref="DockSite"/>.
		/// </summary>
		public event EventHandler<DockingWindowsDragOverEventArgs>? WindowsDragOver {
			add => this.AddHandler(WindowsDragOverEvent, value);
			remove => this.RemoveHandler(WindowsDragOverEvent, value);
		}

		/// <summary>
		/// Occurs after one or more <see cref="DockingWindow"/> instances are opened.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsOpened {
			add => this.AddHandler(WindowsOpenedEvent, value);
			remove => this.RemoveHandler(WindowsOpenedEvent, value);
		}

		/// <summary>
		/// Occurs when one or more <see cref="DockingWindow"/> instances are opening.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsOpening {
			// Per the summaries, this event describes windows that are opening and WindowsOpened
			// describes windows that have opened. Both carry DockingWindowsEventArgs.
			add => this.AddHandler(WindowsOpeningEvent, value);
			remove => this.RemoveHandler(WindowsOpeningEvent, value);
		}

		/// <summary>
		/// Occurs after one or more <see cref="DockingWindow"/> instances have changed their state.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs>? WindowsStateChanged {
			add => this.AddHandler(WindowsStateChangedEvent, value);
			remove => this.RemoveHandler(WindowsStateChangedEvent, value);
		}

		/// <summary>
		/// Occurs after a <see cref="DockingWindow"/> has been unregistered.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs>? WindowUnregistered {
			add => this.AddHandler(WindowUnregisteredEvent, value);
			remove => this.RemoveHandler(WindowUnregisteredEvent, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether item collections that underlie <see cref="DockingWindow"/> instances can be updated with changes if a <see cref="DockingWindow"/> is unregistered without being closed. 
		/// </summary>
		/// <value>
		/// <see langword="true"/> if item collections that underlie <see cref="DockingWindow"/> instances can be updated with changes when an unregister happens without an actual close operation. <see langword="false"/> if item collections that underlie <see cref="DockingWindow"/> instances will never be updated when removals occur.
		/// </value>
		public bool CanUpdateItemsSourceOnUnregister {
			// The default is true.
			get => this.GetValue(CanUpdateItemsSourceOnUnregisterProperty);
			set => this.SetValue(CanUpdateItemsSourceOnUnregisterProperty, value);
		}

		/// <summary>
		/// Gets or sets an item container theme that is used to display document items.
		/// </summary>
		public ControlTheme? DocumentItemContainerTheme {
			// This property has a class handler in the static constructor, as does
			// ToolItemContainerTheme.
			get => this.GetValue(DocumentItemContainerThemeProperty);
			set => this.SetValue(DocumentItemContainerThemeProperty, value);
		}
		/// <summary>
		/// Gets or sets an item source that is used to populate the document items.
		/// </summary>
		public IEnumerable? DocumentItemsSource {
			// Like the other setters, this is a plain SetValue. The reaction to a new source lives
			// in OnDocumentItemsSourceChanged, so it also runs for bindings and styles.
			get => GetValue(DocumentItemsSourceProperty);
			set => SetValue(DocumentItemsSourceProperty, value);
		}

		/// <summary>
		/// Gets or sets an item template that is used to display document items.
		/// </summary>
		public IDataTemplate? DocumentItemTemplate {
			// This property has a class handler in the static constructor.
			get => this.GetValue(DocumentItemTemplateProperty);
			set => this.SetValue(DocumentItemTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets an item theme that is used to display tool items.
		/// </summary>
		public ControlTheme? ToolItemContainerTheme {
			get => this.GetValue(ToolItemContainerThemeProperty);
			set => this.SetValue(ToolItemContainerThemeProperty, value);
		}

		/// <summary>
		/// Gets or sets an item source that is used to populate the tool items.
		/// </summary>
		public IEnumerable? ToolItemsSource {
			// The same rules as DocumentItemsSource apply. Only a new reference, or null, triggers
			// OnToolItemsSourceChanged.
			get => GetValue(ToolItemsSourceProperty);
			set => SetValue(ToolItemsSourceProperty, value);
		}

		/// <summary>
		/// Gets or sets a item template that is used to display tool items.
		/// </summary>
		public IDataTemplate? ToolItemTemplate {
			// This property has a class handler in the static constructor.
			get => this.GetValue(ToolItemTemplateProperty);
			set => this.SetValue(ToolItemTemplateProperty, value);
		}
	}
}
