using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;

using AnimatedPanelBase = QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {

	/// <summary>Represents a control that is a tabbed user interface component that is able to position and dock dockable content. Useful for the scenario commonly represented by a tabbed form.</summary>
	[PseudoClasses(":active", ":overflowed", ":left", ":top", ":right", ":bottom")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[TemplatePart(Name = "PART_ButtonsPanel", Type = typeof(Panel))]
	[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ScrollableOverflowPresenter))]
	[TemplatePart(Name = "PART_MenuButton", Type = typeof(Button))]
	[TemplatePart(Name = "PART_NewTabButton", Type = typeof(Primitives.NewTabButton))]
	[TemplatePart(Name = "PART_SelectedContentPresenter", Type = typeof(ContentPresenter))]
	public partial class AdvancedTabControl : TabControl {
		
		// Define logger
		private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<AdvancedTabControl>();

		/// <summary>
		/// Backing field for the direct property. It is written only through SetAndRaise so that
		/// bindings see changes.
		/// </summary>
		private bool _areScrollButtonsVisible;
		private TabDragHandler? _dragHandler;
		private ScrollableOverflowPresenter? _scrollableOverflowPresenter;
		private Button? _menuButton;
		/// <summary>
		/// Both commands are created on first read and then reused.
		/// </summary>
		private DelegateCommand<object>? _requestNewTabCommand;
		private DelegateCommand<object>? _selectItemCommand;
		private AdvancedTabPanel? _tabPanel;
		private AdvancedTabControlTemplateSettings? _templateSettings;
		private EventHandler<AdvancedTabControlMenuEventArgs>? _menuOpening;
		private EventHandler? _newTabRequested;
		private EventHandler<AdvancedTabItemEventArgs>? _tabClosing;
		private EventHandler<TabItemPressEventArgs>? _tabDragStarting;
		private EventHandler<AdvancedTabItemEventArgs>? _tabDragReordered;
		private Panel? _buttonsPanel;
		private Primitives.NewTabButton? _newTabButton;
		private ContentPresenter? _selectedContentPresenter;
		private readonly SyncGate _opacityAnimationGate = new SyncGate();
	    
		// Defines the styled properties
		/// <summary>Identifies the <see cref="ActivateNextTabKeyGesture"/> styled property.</summary>
		public static readonly StyledProperty<KeyGesture> ActivateNextTabKeyGestureProperty =
			AvaloniaProperty.Register<AdvancedTabControl, KeyGesture>(
				nameof(ActivateNextTabKeyGesture),
				CreateNextTabKeyGesture());

		/// <summary>Identifies the <see cref="ActivateNormalTabKeyModifiers"/> styled property.</summary>
		public static readonly StyledProperty<KeyModifiers> ActivateNormalTabKeyModifiersProperty =
			AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
				nameof(ActivateNormalTabKeyModifiers),
				KeyModifiers.Control);

		/// <summary>Identifies the <see cref="ActivatePinnedTabKeyModifiers"/> styled property.</summary>
		public static readonly StyledProperty<KeyModifiers> ActivatePinnedTabKeyModifiersProperty =
			AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
				nameof(ActivatePinnedTabKeyModifiers),
				KeyModifiers.Control | KeyModifiers.Alt);

		/// <summary>Identifies the <see cref="ActivatePreviewTabKeyModifiers"/> styled property.</summary>
		public static readonly StyledProperty<KeyModifiers> ActivatePreviewTabKeyModifiersProperty =
			AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
				nameof(ActivatePreviewTabKeyModifiers),
				KeyModifiers.Control | KeyModifiers.Shift);

		/// <summary>Identifies the <see cref="ActivatePreviousTabKeyGesture"/> styled property.</summary>
		public static readonly StyledProperty<KeyGesture> ActivatePreviousTabKeyGestureProperty =
			AvaloniaProperty.Register<AdvancedTabControl, KeyGesture>(
				nameof(ActivatePreviousTabKeyGesture),
				CreatePreviousTabKeyGesture());

		/// <summary>Identifies the <see cref="AreScrollButtonsVisible"/> direct property.</summary>
		public static readonly DirectProperty<AdvancedTabControl, bool> AreScrollButtonsVisibleProperty =
			AvaloniaProperty.RegisterDirect<AdvancedTabControl, bool>(
				nameof(AreScrollButtonsVisible),
				o => o.AreScrollButtonsVisible);
		
		/// <summary>Identifies the <see cref="AreTabEmbeddedButtonsAlwaysVisible"/> styled property.</summary>
		public static readonly StyledProperty<bool> AreTabEmbeddedButtonsAlwaysVisibleProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(AreTabEmbeddedButtonsAlwaysVisible),
				false);

		/// <summary>Identifies the <see cref="CanTabsCloseOnMiddleClick"/> styled property.</summary>
		public static readonly StyledProperty<bool> CanTabsCloseOnMiddleClickProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(CanTabsCloseOnMiddleClick),
				false);

		/// <summary>Identifies the <see cref="CanTabsDrag"/> styled property.</summary>
		public static readonly StyledProperty<bool> CanTabsDragProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(CanTabsDrag),
				false);

		/// <summary>Identifies the <see cref="CanTabsHighlightOnPointerOverWhenInactive"/> styled property.</summary>
		public static readonly StyledProperty<bool> CanTabsHighlightOnPointerOverWhenInactiveProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(CanTabsHighlightOnPointerOverWhenInactive),
				false);

		/// <summary>Identifies the <see cref="CanTabsPin"/> styled property.</summary>
		public static readonly StyledProperty<bool> CanTabsPinProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(CanTabsPin),
				false);

		/// <summary>Identifies the <see cref="CanTabsPromote"/> styled property.</summary>
		public static readonly StyledProperty<bool> CanTabsPromoteProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(CanTabsPromote),
				true);

		/// <summary>Identifies the <see cref="CanTabsSelectOnDragOver"/> styled property.</summary>
		public static readonly StyledProperty<bool> CanTabsSelectOnDragOverProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(CanTabsSelectOnDragOver),
				true);

		/// <summary>Identifies the <see cref="EmbeddedButtonTheme"/> styled property.</summary>
		public static readonly StyledProperty<ControlTheme> EmbeddedButtonThemeProperty =
			AvaloniaProperty.Register<AdvancedTabControl, ControlTheme>(
				nameof(EmbeddedButtonTheme));

		/// <summary>Identifies the <see cref="HasNewTabButton"/> styled property.</summary>
		public static readonly StyledProperty<bool> HasNewTabButtonProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(HasNewTabButton),
				false);

		/// <summary>Identifies the <see cref="HasTabCloseButtons"/> styled property.</summary>
		public static readonly StyledProperty<bool> HasTabCloseButtonsProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(HasTabCloseButtons),
				false);

		/// <summary>Identifies the <see cref="HasTabIcons"/> styled property.</summary>
		public static readonly StyledProperty<bool> HasTabIconsProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(HasTabIcons),
				false);

		/// <summary>Identifies the <see cref="HeaderBackground"/> styled property.</summary>
		public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty =
			AvaloniaProperty.Register<AdvancedTabControl, IBrush?>(
				nameof(HeaderBackground));

		/// <summary>Identifies the <see cref="HighlightBrush"/> styled property.</summary>
		public static readonly StyledProperty<IBrush?> HighlightBrushProperty =
			AvaloniaProperty.Register<AdvancedTabControl, IBrush?>(
				nameof(HighlightBrush),
				coerce: CoerceTabHighlightBrush);

		/// <summary>Identifies the <see cref="HighlightThickness"/> styled property.</summary>
		public static readonly StyledProperty<Thickness> HighlightThicknessProperty =
			AvaloniaProperty.Register<AdvancedTabControl, Thickness>(
				nameof(HighlightThickness));

		/// <summary>Identifies the <see cref="IsActive"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsActiveProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsActive),
				false);

		/// <summary>Identifies the <see cref="IsAnimationEnabled"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
			ThemeProperties.IsAnimationEnabledProperty.AddOwner<AdvancedTabControl>();

		/// <summary>Identifies the <see cref="IsMenuButtonVisible"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsMenuButtonVisibleProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsMenuButtonVisible),
				false);

		/// <summary>Identifies the <see cref="IsOverflowed"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsOverflowedProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsOverflowed),
				false);

		/// <summary>Identifies the <see cref="IsTabContentHorizontal"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsTabContentHorizontalProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsTabContentHorizontal),
				true);

		/// <summary>Identifies the <see cref="IsTabKeyboardAccessEnabled"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsTabKeyboardAccessEnabledProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsTabKeyboardAccessEnabled),
				true);

		/// <summary>Identifies the <see cref="IsTabKeyboardSwitchingEnabled"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsTabKeyboardSwitchingEnabledProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsTabKeyboardSwitchingEnabled),
				true);

		/// <summary>Identifies the <see cref="IsTabStripVisible"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsTabStripVisibleProperty =
			AvaloniaProperty.Register<AdvancedTabControl, bool>(
				nameof(IsTabStripVisible),
				true);

		/// <summary>Identifies the <see cref="MaxTabExtent"/> styled property.</summary>
		public static readonly StyledProperty<double> MaxTabExtentProperty =
			AvaloniaProperty.Register<AdvancedTabControl, double>(
				nameof(MaxTabExtent),
				260d);

		/// <summary>Identifies the <see cref="MenuButtonContentTemplate"/> styled property.</summary>
		public static readonly StyledProperty<IDataTemplate?> MenuButtonContentTemplateProperty =
			AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
				nameof(MenuButtonContentTemplate));

		/// <summary>Identifies the <see cref="MinTabExtent"/> styled property.</summary>
		public static readonly StyledProperty<double> MinTabExtentProperty =
			AvaloniaProperty.Register<AdvancedTabControl, double>(
				nameof(MinTabExtent),
				30d);

		/// <summary>Identifies the <see cref="OverflowMenuButtonContentTemplate"/> styled property.</summary>
		public static readonly StyledProperty<IDataTemplate?> OverflowMenuButtonContentTemplateProperty =
			AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
				nameof(OverflowMenuButtonContentTemplate));

		/// <summary>Identifies the <see cref="NewTabButtonTheme"/> styled property.</summary>
		public static readonly StyledProperty<ControlTheme> NewTabButtonThemeProperty =
			AvaloniaProperty.Register<AdvancedTabControl, ControlTheme>(
				nameof(NewTabButtonTheme));

		/// <summary>Identifies the <see cref="ScrollBackwardButtonContentTemplate"/> styled property.</summary>
		public static readonly StyledProperty<IDataTemplate?> ScrollBackwardButtonContentTemplateProperty =
			AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
				nameof(ScrollBackwardButtonContentTemplate));

		/// <summary>Identifies the <see cref="ScrollForwardButtonContentTemplate"/> styled property.</summary>
		public static readonly StyledProperty<IDataTemplate?> ScrollForwardButtonContentTemplateProperty =
			AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
				nameof(ScrollForwardButtonContentTemplate));

		/// <summary>Identifies the <see cref="TabCornerRadius"/> styled property.</summary>
		public static readonly StyledProperty<CornerRadius> TabCornerRadiusProperty =
			AvaloniaProperty.Register<AdvancedTabControl, CornerRadius>(
				nameof(TabCornerRadius));
		
		/// <summary>Identifies the <see cref="TabFarSlantExtent"/> styled property.</summary>
		public static readonly StyledProperty<double> TabFarSlantExtentProperty =
			AvaloniaProperty.Register<AdvancedTabControl, double>(
				nameof(TabFarSlantExtent),
				0d);

		/// <summary>Identifies the <see cref="TabNearSlantExtent"/> styled property.</summary>
		public static readonly StyledProperty<double> TabNearSlantExtentProperty =
			AvaloniaProperty.Register<AdvancedTabControl, double>(
				nameof(TabNearSlantExtent),
				0d);

		/// <summary>Identifies the <see cref="TabOverflowBehavior"/> property.</summary>
		public static readonly StyledProperty<TabOverflowBehavior> TabOverflowBehaviorProperty =
			AvaloniaProperty.Register<AdvancedTabControl, TabOverflowBehavior>(
				nameof(TabOverflowBehavior),
				TabOverflowBehavior.Shrink);

		/// <summary>Identifies the <see cref="TabPadding"/> styled property.</summary>
		public static readonly StyledProperty<Thickness> TabPaddingProperty =
			AvaloniaProperty.Register<AdvancedTabControl, Thickness>(
				nameof(TabPadding),
				new Thickness(5, 2, 5, 2));
	    
		/// <summary>Identifies the <see cref="TabSpacing"/> styled property.</summary>
		public static readonly StyledProperty<double> TabSpacingProperty =
			AvaloniaProperty.Register<AdvancedTabControl, double>(
				nameof(TabSpacing),
				0);

		/// <summary>Occurs when a context menu for a tab item is opening.</summary>
		public event EventHandler<AdvancedTabControlMenuEventArgs> MenuOpening {
			add => _menuOpening = (EventHandler<AdvancedTabControlMenuEventArgs>)Delegate.Combine(_menuOpening, value);
			remove => _menuOpening = (EventHandler<AdvancedTabControlMenuEventArgs>?)Delegate.Remove(_menuOpening, value);
		}

		/// <summary>Occurs when the new tab button has been pressed.</summary>
		public event EventHandler? NewTabRequested {
			add => _newTabRequested += value;
			remove => _newTabRequested -= value;
		}

		/// <summary>Occurs when a tab is stating to close.</summary>
		public event EventHandler<AdvancedTabItemEventArgs>? TabClosing {
			add => _tabClosing = (EventHandler<AdvancedTabItemEventArgs>)Delegate.Combine(_tabClosing, value);
			remove => _tabClosing = (EventHandler<AdvancedTabItemEventArgs>?)Delegate.Remove(_tabClosing, value);
		}
		
		/// <summary>Occurs when a tab drag is starting.</summary>
		internal event EventHandler<TabItemPressEventArgs>? TabDragStarting {
			add => _tabDragStarting = (EventHandler<TabItemPressEventArgs>)Delegate.Combine(_tabDragStarting, value);
			remove => _tabDragStarting = (EventHandler<TabItemPressEventArgs>?)Delegate.Remove(_tabDragStarting, value);
		}
		
		/// <summary>Occurs when the tab item order has changed after the tab drag has changed.</summary>
		public event EventHandler<AdvancedTabItemEventArgs>? TabDragReordered {
			add => _tabDragReordered = (EventHandler<AdvancedTabItemEventArgs>)Delegate.Combine(_tabDragReordered, value);
			remove => _tabDragReordered = (EventHandler<AdvancedTabItemEventArgs>?)Delegate.Remove(_tabDragReordered, value);
		}

		/// <summary>Initializes static members of the <see cref="AdvancedTabControl"/> class.</summary>
		static AdvancedTabControl() {
			
			// Add class handlers
			HasNewTabButtonProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnLayoutQualityChanged());
			MaxTabExtentProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnLayoutQualityChanged());
			MinTabExtentProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnLayoutQualityChanged());
			TabPaddingProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnLayoutQualityChanged());
			TabSpacingProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnLayoutQualityChanged());

			HasTabCloseButtonsProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnHasTabCloseButtonsChanged());
			HasTabIconsProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnHasTabIconsChanged());

			IsActiveProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnIsActiveChanged());
			IsOverflowedProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnIsOverflowedChanged());
			IsTabStripVisibleProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnIsTabStripVisibleChanged());
			TabOverflowBehaviorProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnTabOverflowBehaviorChanged());
			// TabStripPlacement is registered by TabControl; this class handler adds the
			// placement-dependent updates.
			TabStripPlacementProperty.Changed.AddClassHandler<AdvancedTabControl>((x, _) => x.OnTabStripPlacementChanged());
		}

		/// <summary>Initializes a new instance of the <see cref="AdvancedTabControl"/> class.</summary>
		public AdvancedTabControl() {
			QuaneniaSoftware.Properties.Docking.AssemblyInfo.Instance.ValidateLicense(this);
			// Selection changes are routed to the virtual OnSelectionChanged, where overrides hook
			// in.
			SelectionChanged += AdvancedTabControl_SelectionChanged;
			// Sets the placement pseudo-class for the default TabStripPlacement before any change
			// handler has run.
			UpdatePseudoClasses();
		}

		/// <summary>Gets the <see cref="TemplateSettings"/>.</summary>
		public AdvancedTabControlTemplateSettings TemplateSettings => _templateSettings ??= new(this);

		/// <summary>Gets or sets whether the tab control is active.</summary>
		public bool IsActive {
			get => GetValue(IsActiveProperty);
			set => SetValue(IsActiveProperty, value);
		}
		
		/// <summary>Gets or sets the brush used to highlight the selected tab.</summary>
		public IBrush? HighlightBrush {
			get => GetValue(HighlightBrushProperty);
			set => SetValue(HighlightBrushProperty, value);
		}

		/// <summary>Gets or sets the thickness for the highlight.</summary>
		public Thickness HighlightThickness {
			get => GetValue(HighlightThicknessProperty);
			set => SetValue(HighlightThicknessProperty, value);
		}

		/// <summary>Gets or sets whether there is a new tab button at the end of the tab headers.</summary>
		public bool HasNewTabButton {
			get => GetValue(HasNewTabButtonProperty);
			set => SetValue(HasNewTabButtonProperty, value);
		}

		/// <summary>Gets or sets whether the tab items have close buttons.</summary>
		public bool HasTabCloseButtons {
			get => GetValue(HasTabCloseButtonsProperty);
			set => SetValue(HasTabCloseButtonsProperty, value);
		}

		/// <summary>Gets or sets whether the tab items have icons.</summary>
		public bool HasTabIcons {
			get => GetValue(HasTabIconsProperty);
			set => SetValue(HasTabIconsProperty, value);
		}

		/// <summary>Gets or sets whether animation is enabled.</summary>
		public bool IsAnimationEnabled {
			get => GetValue(IsAnimationEnabledProperty);
			set => SetValue(IsAnimationEnabledProperty, value);
		}

		/// <summary>Gets or sets whether the menu button is shown at the header.</summary>
		public bool IsMenuButtonVisible {
			get => GetValue(IsMenuButtonVisibleProperty);
			private set => SetValue(IsMenuButtonVisibleProperty, value);
		}

		/// <summary>Gets or sets whether the tab headers are overflowed.</summary>
		public bool IsOverflowed {
			get => GetValue(IsOverflowedProperty);
			private set => SetValue(IsOverflowedProperty, value);
		}

		/// <summary>Gets or sets whether the tab item content is laid out horizontally.</summary>
		public bool IsTabContentHorizontal {
			get => GetValue(IsTabContentHorizontalProperty);
			set => SetValue(IsTabContentHorizontalProperty, value);
		}

		/// <summary>Gets or sets whether tabs can be activated by index through the keyboard.</summary>
		public bool IsTabKeyboardAccessEnabled {
			get => GetValue(IsTabKeyboardAccessEnabledProperty);
			set => SetValue(IsTabKeyboardAccessEnabledProperty, value);
		}

		/// <summary>Gets or sets whether the next and previous tabs can be activated through the keyboard.</summary>
		public bool IsTabKeyboardSwitchingEnabled {
			get => GetValue(IsTabKeyboardSwitchingEnabledProperty);
			set => SetValue(IsTabKeyboardSwitchingEnabledProperty, value);
		}

		/// <summary>Gets or sets whether the tab strip is visible.</summary>
		public bool IsTabStripVisible {
			get => GetValue(IsTabStripVisibleProperty);
			set => SetValue(IsTabStripVisibleProperty, value);
		}
		
		/// <summary>Gets or sets the maximum size of the tab item extent.</summary>
		public double MaxTabExtent {
			get => GetValue(MaxTabExtentProperty);
			set => SetValue(MaxTabExtentProperty, value);
		}

		/// <summary>Gets or sets the content template used for the menu button.</summary>
		public IDataTemplate? MenuButtonContentTemplate {
			get => GetValue(MenuButtonContentTemplateProperty);
			set => SetValue(MenuButtonContentTemplateProperty, value);
		}

		/// <summary>Gets or sets the minimum size of the tab item extent.</summary>
		public double MinTabExtent {
			get => GetValue(MinTabExtentProperty);
			set => SetValue(MinTabExtentProperty, value);
		}

		/// <summary>Gets or sets the content template used for the scroll overflow button.</summary>
		public IDataTemplate? OverflowMenuButtonContentTemplate {
			get => GetValue(OverflowMenuButtonContentTemplateProperty);
			set => SetValue(OverflowMenuButtonContentTemplateProperty, value);
		}

		/// <summary>Gets or sets the theme used for the new tab button.</summary>
		public ControlTheme NewTabButtonTheme {
			get => GetValue(NewTabButtonThemeProperty);
			set => SetValue(NewTabButtonThemeProperty, value);
		}

		/// <summary>Gets or sets the content template used for the scroll overflow backward button.</summary>
		public IDataTemplate? ScrollBackwardButtonContentTemplate {
			get => GetValue(ScrollBackwardButtonContentTemplateProperty);
			set => SetValue(ScrollBackwardButtonContentTemplateProperty, value);
		}

		/// <summary>Gets or sets the content template used for the scroll overflow forward button.</summary>
		public IDataTemplate? ScrollForwardButtonContentTemplate {
			get => GetValue(ScrollForwardButtonContentTemplateProperty);
			set => SetValue(ScrollForwardButtonContentTemplateProperty, value);
		}

		/// <summary>Gets or sets the content corner radius used by each tab item and the content area.</summary>
		public CornerRadius TabCornerRadius {
			get => GetValue(TabCornerRadiusProperty);
			set => SetValue(TabCornerRadiusProperty, value);
		}

		/// <summary>Gets or sets the extent of the far side slant for the tabs.</summary>
		public double TabFarSlantExtent {
			get => GetValue(TabFarSlantExtentProperty);
			set => SetValue(TabFarSlantExtentProperty, value);
		}

		/// <summary>Gets or sets the extent of the near side slant for the tabs.</summary>
		public double TabNearSlantExtent {
			get => GetValue(TabNearSlantExtentProperty);
			set => SetValue(TabNearSlantExtentProperty, value);
		}

		/// <summary>Gets or sets the tab overflow behaviors.</summary>
		public TabOverflowBehavior TabOverflowBehavior {
			get => GetValue(TabOverflowBehaviorProperty);
			set => SetValue(TabOverflowBehaviorProperty, value);
		}

		/// <summary>Gets or sets the padding of the tab headers.</summary>
		public Thickness TabPadding {
			get => GetValue(TabPaddingProperty);
			set => SetValue(TabPaddingProperty, value);
		}
		
		/// <summary>Gets or sets the pixel spacing between tabs.</summary>
		public double TabSpacing {
			get => GetValue(TabSpacingProperty);
			set => SetValue(TabSpacingProperty, value);
		}

		/// <summary>Activates the next tab.</summary>
		/// <returns><c>true</c> if a new tab was activated; otherwise, <c>false</c>.</returns>
		public bool ActivateNextTab() => ActivateTab(true);
		
		/// <summary>Gets or sets the next key gesture.</summary>
		public KeyGesture ActivateNextTabKeyGesture {
			get => GetValue(ActivateNextTabKeyGestureProperty);
			set => SetValue(ActivateNextTabKeyGestureProperty, value);
		}

		/// <summary>Gets or sets the normal tab key modifiers.</summary>
		public KeyModifiers ActivateNormalTabKeyModifiers {
			get => GetValue(ActivateNormalTabKeyModifiersProperty);
			set => SetValue(ActivateNormalTabKeyModifiersProperty, value);
		}

		/// <summary>Gets or sets the pinned tab key modifiers.</summary>
		public KeyModifiers ActivatePinnedTabKeyModifiers {
			get => GetValue(ActivatePinnedTabKeyModifiersProperty);
			set => SetValue(ActivatePinnedTabKeyModifiersProperty, value);
		}
		
		/// <summary>Gets or sets the preview tab key modifiers.</summary>
		public KeyModifiers ActivatePreviewTabKeyModifiers {
			get => GetValue(ActivatePreviewTabKeyModifiersProperty);
			set => SetValue(ActivatePreviewTabKeyModifiersProperty, value);
		}
		
		/// <summary>Activates the previous tab.</summary>
		/// <returns><c>true</c> if a new tab was activated; otherwise, <c>false</c>.</returns>
		public bool ActivatePreviousTab() => ActivateTab(false);

		/// <summary>Gets or sets the previous key gesture.</summary>
		public KeyGesture ActivatePreviousTabKeyGesture {
			get => GetValue(ActivatePreviousTabKeyGestureProperty);
			set => SetValue(ActivatePreviousTabKeyGestureProperty, value);
		}

		/// <summary>Gets or sets whether the tab header's scroll buttons are visible.</summary>
		public bool AreScrollButtonsVisible {
			get => _areScrollButtonsVisible;
			private set => SetAndRaise(AreScrollButtonsVisibleProperty, ref _areScrollButtonsVisible, value);
		}

		/// <summary>Gets or sets whether the tab item's embedded buttons are always visible.</summary>
		public bool AreTabEmbeddedButtonsAlwaysVisible {
			get => GetValue(AreTabEmbeddedButtonsAlwaysVisibleProperty);
			set => SetValue(AreTabEmbeddedButtonsAlwaysVisibleProperty, value);
		}

		/// <summary>Arranges the content of the <see cref="TabControl" />.</summary>
		/// <param name="finalSize">The size the <see cref="TabControl" /> should use to arrange its child elements.</param>
		/// <returns>The <see cref="Size" /> that represents the arranged size of the <see cref="TabControl" />.</returns>
		protected override Size ArrangeOverride(Size finalSize) {
			var returnValue = base.ArrangeOverride(finalSize);

			// Runs after the base arrange, because the corner checks read the tabs' arranged
			// bounds.
			UpdateTabCornerSquareness();

			return returnValue;
		}

		/// <summary>Gets or sets whether tabs can be closed on a middle click.</summary>
		public bool CanTabsCloseOnMiddleClick {
			get => GetValue(CanTabsCloseOnMiddleClickProperty);
			set => SetValue(CanTabsCloseOnMiddleClickProperty, value);
		}

		/// <summary>Gets or sets whether the tabs can be dragged.</summary>
		public bool CanTabsDrag {
			get => GetValue(CanTabsDragProperty);
			set => SetValue(CanTabsDragProperty, value);
		}
		
		/// <summary>Gets or sets whether tabs should highlight when there is a pointer moving over the tab but the tab is inactive.</summary>
		public bool CanTabsHighlightOnPointerOverWhenInactive {
			get => GetValue(CanTabsHighlightOnPointerOverWhenInactiveProperty);
			set => SetValue(CanTabsHighlightOnPointerOverWhenInactiveProperty, value);
		}
		
		/// <summary>Gets or sets whether the tabs can be pinned.</summary>
		public bool CanTabsPin {
			get => GetValue(CanTabsPinProperty);
			set => SetValue(CanTabsPinProperty, value);
		}
		
		/// <summary>Gets or sets whether the tabs can be promoted.</summary>
		public bool CanTabsPromote {
			get => GetValue(CanTabsPromoteProperty);
			set => SetValue(CanTabsPromoteProperty, value);
		}
		
		/// <summary>Gets or sets whether the tab will instantly become active when the pointer is dragged over.</summary>
		public bool CanTabsSelectOnDragOver {
			get => GetValue(CanTabsSelectOnDragOverProperty);
			set => SetValue(CanTabsSelectOnDragOverProperty, value);
		}

		/// <summary>Undoes the effects of the <see cref="ItemsControl.PrepareContainerForItemOverride(Control, Object, Int32)" /> method.</summary>
		/// <param name="element">The container element.</param>
		protected override void ClearContainerForItemOverride(Control element) {
			// Resets what PrepareContainerForItemOverride set, so a recycled container carries
			// nothing over from its previous item.
			if (element is AdvancedTabItem tabItem) {
				
				// Keep a tab whose layout is suspended (while it is being moved) intact
				if (tabItem.GetLayoutSuspended()) return;
				
				tabItem.ClearValue(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty);
				tabItem.ClearValue(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty);
				tabItem.ClearValue(AdvancedTabItem.CanPinProperty);
				tabItem.ClearValue(AdvancedTabItem.CanPromoteProperty);
				tabItem.ClearValue(AdvancedTabItem.ContextContentProperty);
				tabItem.ClearValue(TemplatedControl.CornerRadiusProperty);
				tabItem.ClearValue(AdvancedTabItem.EmbeddedButtonThemeProperty);
				tabItem.ClearValue(AdvancedTabItem.FarSlantExtentProperty);
				tabItem.ClearValue(AdvancedTabItem.IsContentHorizontalProperty);
				tabItem.ClearValue(AdvancedTabItem.NearSlantExtentProperty);
				tabItem.ClearValue(TemplatedControl.PaddingProperty);
			}
			
			// Clears DataContext for every container that reaches this point, whatever its type,
			// mirroring the assignment in PrepareContainerForItemOverride.
			element.DataContext = null;
			base.ClearContainerForItemOverride(element);
		}

		/// <summary>Gets or sets the <see cref="ControlTheme"/> to use for the embedded close buttons.</summary>
		public ControlTheme EmbeddedButtonTheme {
			get => GetValue(EmbeddedButtonThemeProperty);
			set => SetValue(EmbeddedButtonThemeProperty, value);
		}

		/// <summary>Returns a new container.</summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The index.</param>
		/// <param name="recycleKey">The key used to identify the container for recycling.</param>
		/// <returns>A new container.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new AdvancedTabItem();

		/// <summary>Gets or sets the header background brush.</summary>
		public IBrush? HeaderBackground {
			get => GetValue(HeaderBackgroundProperty);
			set => SetValue(HeaderBackgroundProperty, value);
		}

		/// <summary>Determines whether the specified item is (or is eligible to be) its own container.</summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The key used to identify the container for recycling.</param>
		/// <returns><see langword="true" /> if the item is (or is eligible to be) its own container; otherwise, <see langword="false" />.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) =>
			NeedsContainer<AdvancedTabItem>(item, out recycleKey);

		/// <inheritdoc />
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
			
			// Reset so that the TabPanel setter clears the previous panel's orientation binding
			// before the new template parts are wired.
			TabPanel = null;
			// Each part is optional. Find returns null for a missing part, and the members below
			// treat null as absent.
			ButtonsPanel = e.NameScope.Find<Panel>("PART_ButtonsPanel");
			// Assigning the presenter rebinds IsOverflowed and moves the scroll handler to the new
			// part.
			ScrollableOverflowPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_HeaderPresenter");
			// Assigning the menu button attaches a fresh overflow flyout to it.
			MenuButton = e.NameScope.Find<Button>("PART_MenuButton");
			NewTabButton = e.NameScope.Find<Primitives.NewTabButton>("PART_NewTabButton");
			SelectedContentPresenter = e.NameScope.Find<ContentPresenter>("PART_SelectedContentPresenter");
			
			// Template settings
			UpdateTemplateSettingsBindings();

			// Recoerced once the template is applied, because the default highlight depends on the
			// selected tab's container and its border brush.
			CoerceValue(HighlightBrushProperty);
		}

		/// <summary>Returns class-specific <see cref="AutomationPeer" /> implementations for the Avalonia UI automation infrastructure.</summary>
		/// <returns>The class-specific subclass of <see cref="AutomationPeer" />.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new AdvancedTabControlAutomationPeer(this);

		/// <summary>Invoked when an unhandled <see cref="InputElement.KeyDownEvent" /> attached event is raised on this element. Implement this method to add class handling for this event.</summary>
		/// <param name="e">The <see cref="KeyEventArgs" /> that contains the event data.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override void OnKeyDown(KeyEventArgs e) {
			// Gestures are tried before the index shortcuts, and next before previous, so a key
			// that fits more than one rule goes to the first match.
			if (!e.Handled) {
				var normalGesture = ActivateNextTabKeyGesture;
				var previousGesture = ActivatePreviousTabKeyGesture;
				
				// Handled follows the result, so with no selected tab the key falls through to the
				// base TabControl.
				if (IsTabKeyboardSwitchingEnabled && (normalGesture?.Matches(e) == true)) e.Handled = ActivateNextTab();
				else if (IsTabKeyboardSwitchingEnabled && (previousGesture?.Matches(e) == true)) e.Handled = ActivatePreviousTab();
				else if (IsTabKeyboardAccessEnabled && (e.KeyModifiers != KeyModifiers.None)) {
					// Index access needs at least one modifier, so bare digit keys reach the
					// content.
					var key = e.Key;
					// Digits 1 to 8 pick the tab at index 0 to 7. Digit 9 maps to int.MaxValue,
					// which ActivateTabItemByIndex reads as the last tab. With 12 tabs, 9 picks
					// the twelfth tab. With 3 tabs, 5 gives index 4, which is out of range and
					// falls back to the first tab. Only the top-row digit keys are mapped.
					int index = key switch {
						Key.D1 => 0,
						Key.D2 => 1,
						Key.D3 => 2,
						Key.D4 => 3,
						Key.D5 => 4,
						Key.D6 => 5,
						Key.D7 => 6,
						Key.D8 => 7,
						Key.D9 => int.MaxValue,
						_ => -1
					};

					if (index != -1) {
						TabLayoutKind? layoutKind = null;
						// The modifiers must equal one of the three sets exactly, and they are
						// checked in the order normal, pinned, preview. If two of these properties
						// hold the same set, the earlier one wins. Modifiers that match none of
						// them leave the key unhandled.
						if (e.KeyModifiers == ActivateNormalTabKeyModifiers) layoutKind = TabLayoutKind.Normal;
						else if (e.KeyModifiers == ActivatePinnedTabKeyModifiers) layoutKind = TabLayoutKind.Pinned;
						else if (e.KeyModifiers == ActivatePreviewTabKeyModifiers) layoutKind = TabLayoutKind.Preview;
						if (layoutKind.HasValue) e.Handled = ActivateTabItemByIndex(index, layoutKind.Value);
					}
				}
			}
			
			// Only keys not used above reach the base TabControl handling.
			if (!e.Handled) base.OnKeyDown(e);
		}

		/// <summary>Invoked when the selected item changes in the control.</summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) {
			object? selectedItem = null;
		    
			// The brush is recoerced first, because the default highlight follows the newly
			// selected tab's border brush. This happens even when the selection is now empty.
			CoerceHighlightBrush();
			selectedItem = SelectedItem;
			if (selectedItem == null) return;
			
			// The bring-into-view step is posted at input priority. The check inside drops a
			// request if the selection changed before it ran, so earlier posts from a quick run of
			// selections do nothing.
			Dispatcher.UIThread.InvokeAsync(() => {
				if (selectedItem != SelectedItem) return;
				
				// Bring into view
				BringItemIntoView(selectedItem);
			}, DispatcherPriority.Input);
		}
		
		/// <summary>Invoked when the <see cref="Control.SizeChanged" /> event is raised.</summary>
		/// <param name="e">The event data.</param>
		protected override void OnSizeChanged(SizeChangedEventArgs e) {
			base.OnSizeChanged(e);
			// This applies only to an overflowed strip that shrank along its own direction. For
			// example, a top strip going from 800 to 600 wide brings the selected tab back into
			// view, while growing or a height change does nothing.
			if (!IsOverflowed) return;
			
			var selectedTabItem = SelectedTab;
			if (selectedTabItem == null) return;
			
			// Get orientation
			var orientation = GetTabStripOrientation();
			if (orientation == Orientation.Horizontal) {
				if (e.NewSize.Width < e.PreviousSize.Width) BringTabIntoView(selectedTabItem);
			}
			else {
				if (e.NewSize.Height < e.PreviousSize.Height) BringTabIntoView(selectedTabItem);
			}
		}

		/// <summary>Prepares the specified element to display the specified item.</summary>
		/// <param name="element">The container element.</param>
		/// <param name="item">The item.</param>
		/// <param name="index">The item index.</param>
		protected override void PrepareContainerForItemOverride(Control element, object? item, int index) {
			base.PrepareContainerForItemOverride(element, item, index);
			
			// DataContext is set before the type check so that containers of any type get the
			// item.
			element.DataContext = item;
			if (element is not AdvancedTabItem tabItem) return;
			
			// A tab that is its own item and is being moved is already prepared
			if ((tabItem == item) && tabItem.GetLayoutSuspended()) return;

			// Later changes to HasTabCloseButtons and HasTabIcons reach realized tabs through the
			// class handlers, which call these same methods.
			tabItem.UpdateCloseButton();
			tabItem.UpdateIconVisibility();

			// The load animation is only switched on here, never off.
			if (IsAnimationEnabled) tabItem.IsLoadAnimationEnabled = true;

			// Every property bound here is cleared in ClearContainerForItemOverride. Keep the two
			// lists matching, or a recycled container keeps a binding to this control from its
			// previous use.
			tabItem.BindToProperty(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty, this, AreTabEmbeddedButtonsAlwaysVisibleProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty, this, CanTabsHighlightOnPointerOverWhenInactiveProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.CanPinProperty, this, CanTabsPinProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.CanPromoteProperty, this, CanTabsPromoteProperty, BindingMode.OneWay);
			tabItem.BindToProperty(TemplatedControl.CornerRadiusProperty, this, TabCornerRadiusProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.EmbeddedButtonThemeProperty, this, EmbeddedButtonThemeProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.IsContentHorizontalProperty, this, IsTabContentHorizontalProperty, BindingMode.OneWay);
			tabItem.BindToProperty(TemplatedControl.PaddingProperty, this, TabPaddingProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.FarSlantExtentProperty, this, TabFarSlantExtentProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.NearSlantExtentProperty, this, TabNearSlantExtentProperty, BindingMode.OneWay);

			if (item is StyledElement styledElement) {
				// ContextContent follows the item's own DataContext only when the item is a
				// StyledElement. For other items it stays unset.
				tabItem.BindToProperty(AdvancedTabItem.ContextContentProperty, styledElement, StyledElement.DataContextProperty, BindingMode.OneWay, new NonVisualConverter(), null);
			}

			// A container realized after its item was already selected is marked selected here.
			if (SelectedItem == item) tabItem.IsSelected = true;
		}

		/// <summary>Invoked when a <see cref="ContentPresenter" /> shared template part is available. Implement this method to control the association between this <see cref="ItemsControl" /> and the <see cref="ContentPresenter" />.</summary>
		/// <param name="presenter">The <see cref="ContentPresenter" />.</param>
		/// <returns><see langword="true" /> if the presenter was registered to the control; otherwise, <see langword="false" />.</returns>
		protected override bool RegisterContentPresenter(ContentPresenter presenter) =>
			presenter.Name == "PART_SelectedContentPresenter" || base.RegisterContentPresenter(presenter);

		/// <summary>Gets the command that requests a new tab.</summary>
		public ICommand RequestNewTabCommand => _requestNewTabCommand ??= new DelegateCommand<object>(_ => RequestNewTab());

		/// <summary>Gets the command to select an item.</summary>
		public ICommand SelectItemCommand => _selectItemCommand ??= new DelegateCommand<object>(SelectItem);

		private void AdvancedTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e) => OnSelectionChanged(e);

		/// <summary>
		/// Rebuilds the overflow menu from the current tabs each time it opens, so entries,
		/// headers, icons and check marks match the present state. Each entry's command parameter
		/// is the item, not its container, because SelectItem looks the item up in Items.
		/// </summary>
		private void itemTemp_Opening(object? sender, EventArgs e) {
			
			// Verify menu
			if (!(sender is MenuFlyout menu)) return;

			// Clear menu
			menu.Items.Clear();
			
			// Enumerate items
			for (var i = 0; i < Items.Count; i += 1) {
				
				// Get tab item
				var tabItem = GetTabAt(i);
				// Items without a realized container are skipped. Entry names still use the item's
				// 1-based position, so numbers can have gaps, for example SelectItem1 followed by
				// SelectItem3.
				if (tabItem == null) continue;
				
				// Add item
				menu.Items.Add(MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions {
					Name = $"SelectItem{i + 1}DockingMenuItem",
					Text = tabItem.Header?.ToString(),
					AllowAccessKey = false,
					Icon = tabItem.Icon,
					IconTemplate = tabItem.IconTemplate,
					Command = SelectItemCommand,
					CommandParameter = Items[i],
					IsChecked = tabItem.IsSelected,
					Owner = tabItem
				}));
			}

			// Create event args
			var args = new AdvancedTabControlMenuEventArgs {
				Menu = menu,
			};

			// Raise overflow menu opening
			OnMenuOpening(args);

			// Keep showing the populated menu unless it was replaced
			if (args.Menu == menu) return;
			// Without a menu button to anchor a replacement, the populated menu still opens.
			if (MenuButton is not { } menuButton) return;

			// Show the replacement menu instead
			if (e is CancelEventArgs cancelEventArgs) {
				// If the event args cannot be cancelled, the populated menu opens anyway. A null
				// replacement cancels the opening and shows no menu at all.
				cancelEventArgs.Cancel = true;
				if (args.Menu is { } replacementMenu) replacementMenu.ShowAt(menuButton);
			}
		}

		/// <summary>Raises the custom <see cref="MenuOpening"/> event.</summary>
		/// <param name="e">The <see cref="AdvancedTabControlMenuEventArgs"/> instance containing the event data.</param>
		private void OnMenuOpening(AdvancedTabControlMenuEventArgs e) => _menuOpening?.Invoke(this, e);

		/// <summary>Raises the custom <see cref="NewTabRequested"/> event.</summary>
		private void OnNewTabRequested() => _newTabRequested?.Invoke(this, EventArgs.Empty);

		/// <summary>Raises the custom <see cref="TabClosing"/> event.</summary>
		/// <returns><see langword="true" /> when the closing was canceled; otherwise <see langword="false" />.</returns>
		internal bool RaiseTabClosing(AdvancedTabItem tabItem) {
			// No subscribers means the close is not cancelled. All handlers share one args
			// instance, so the last handler to set Cancel decides.
			if (_tabClosing == null) return false;
			
			var args = new AdvancedTabItemEventArgs {
				TabItem = tabItem
			};
			_tabClosing.Invoke(this, args);
			return args.Cancel;
		}

		/// <summary>Raises the custom <see cref="TabDragStarting"/> event.</summary>
		/// <param name="pressedEventArgs">The <see cref="PointerPressedEventArgs"/> that initiated this operation.</param>
		/// <param name="tabItem">The <see cref="AdvancedTabItem" />.</param>
		/// <param name="offset">The offset the pointer has moved since the drag was initiated.</param>
		/// <param name="globalPoint">The pixel point location where the pointer was pressed.</param>
		/// <returns>The raised and populated <see cref="TabItemPressEventArgs"/> instance containing the event data.</returns>
		private TabItemPressEventArgs? OnTabDragStarting(PointerPressedEventArgs pressedEventArgs, AdvancedTabItem tabItem, Vector offset, PixelPoint? globalPoint) {
			// Returns null when nobody listens, so callers can tell that apart from a populated
			// result.
			var handler = _tabDragStarting;
			if (handler == null) return null;
			
			var args = new TabItemPressEventArgs { TabItem = tabItem };
			args.SetDragOffset(offset);
			args.SetPressPoint(globalPoint);
			args.SetPointerPressedArgs(pressedEventArgs);
			
			handler.Invoke(this, args);
			return args;
		}
		
		/// <summary>Raises the custom <see cref="TabDragReordered"/> event.</summary>
		private void OnTabDragReordered(AdvancedTabItem tabItem) => _tabDragReordered?.Invoke(this, new AdvancedTabItemEventArgs { TabItem = tabItem });

		/// <summary>Gets or sets the content presenter used to show the selected content.</summary>
		private ContentPresenter? SelectedContentPresenter {
			get => _selectedContentPresenter;
			set => _selectedContentPresenter = value;
		}

		/// <summary>Gets the selected tab item.</summary>
		internal AdvancedTabItem? SelectedTab => SelectedItem == null ? null : ContainerFromItem(SelectedItem) as AdvancedTabItem;

		/// <summary>Gets the panel that lays out the tabs.</summary>
		internal Panel? ItemsPresenterPanel => TabPanel;

		/// <summary>Gets or sets the tab panel.</summary>
		internal AdvancedTabPanel? TabPanel {
			get => _tabPanel;
			set {
				// Bindings change only for a different panel. The old panel has its orientation
				// cleared so it stops following this control.
				if (_tabPanel != value) {
					// Clear styled properties set on the old panel
					if (_tabPanel != null) _tabPanel.ClearValue(AdvancedTabPanel.OrientationProperty);

					// Assign
					_tabPanel = value;

					// Set styled properties on the new panel
					if (_tabPanel != null) {
						// Orientation follows TabStripPlacement through the converter, so it
						// updates whenever the placement changes.
						var converter = new DockToOrientationConverter();
						converter.IsAlongSide = true;
						_tabPanel.BindToProperty(AdvancedTabPanel.OrientationProperty, this, TabStripPlacementProperty, BindingMode.OneWay, converter, null);
					}
				}
			}
		}
		
		/// <summary>
		/// Moves one step through the panel's tab elements and wraps at both ends. With 5 tabs,
		/// next from index 4 goes to 0, and previous from 0 goes to 4.
		/// </summary>
		private bool ActivateTab(bool nextTab) {
			var initialTabItem = SelectedTab;
			var tabItems = TabPanel?.GetTabItemElements(null).ToList();
			// -1 covers no selection, no panel, and a selected tab missing from the panel's list.
			// Each of these returns false, so the key stays unhandled.
			var tabIndex = initialTabItem != null && tabItems != null ? tabItems.IndexOf(initialTabItem) : -1;
			if (tabIndex == -1) return false;
			
			var nextTabIndex = tabIndex + (nextTab ? 1 : -1);
			if (nextTabIndex >= tabItems!.Count) nextTabIndex = 0;
			else if (nextTabIndex < 0) nextTabIndex = tabItems.Count - 1;
			
			return ActivateTabItemByIndex(nextTabIndex);
		}
		
		/// <summary>Activates a tab from an index.</summary>
		/// <param name="index">The index.</param>
		/// <param name="layoutKind">An optional <see cref="TabLayoutKind"/> tab item to filter by.</param>
		/// <returns>Whether the tab was activated successfully.</returns>
		private bool ActivateTabItemByIndex(int index, TabLayoutKind? layoutKind = null) {
			// A null layoutKind takes all tab elements; otherwise the index counts only among tabs
			// of that kind. An empty list activates nothing.
			var arr = TabPanel?.GetTabItemElements(layoutKind)?.ToArray();
			if (arr == null || arr.Length == 0) return false;
			
			AdvancedTabItem tabItem;
			// Negative and int.MaxValue indices take the last tab. Any other out-of-range index
			// takes the first.
			if ((index >= 0) && (index < arr.Length)) tabItem = arr[index];
			else if (index is < 0 or int.MaxValue) tabItem = arr[^1];
			else tabItem = arr[0];
			
			// A hidden tab is not activated and reports false.
			if (!tabItem.IsVisible) return false;
			tabItem.Activate();
			return true;
		}

		/// <summary>Animate the new tab button opacity.</summary>
		/// <param name="opacity">The opacity.</param>
		private void BeginTabControlNewTabButtonOpacityAnimation(double opacity) {
			var newTabButton = NewTabButton;
			if (newTabButton == null) return;

			// Animates from the button's current opacity to the target clamped to 0..1, so 1.5
			// ends at 1 and -0.2 ends at 0.
			_opacityAnimationGate.RunAsync(newTabButton,
				new SetterList<Setter>(new Setter(OpacityProperty, newTabButton.Opacity)),
				new SetterList<Setter>(new Setter(OpacityProperty, opacity.ClampToRange(0d, 1d))),
				AnimationSettings.Instance.StandardEnterDuration,
				AnimationSettings.Instance.StandardEnterEasing,
				null);
		}
		
		/// <summary>Gets the buttons panel.</summary>
		internal Panel? ButtonsPanel {
			get => _buttonsPanel;
			private set => _buttonsPanel = value;
		}

		private static IBrush? CoerceTabHighlightBrush(AvaloniaObject obj, IBrush? e) {
			// A brush set by the caller always wins; only a null value is replaced by a default.
			if (e != null) return e;

			if ((obj is AdvancedTabControl tabControl) && (tabControl.SelectedItem is { } selectedItem)) {
				// An item may be its own tab; otherwise its realized container is used. With no
				// container or no selection, the brush stays null.
				var tabItem = (selectedItem as AdvancedTabItem) ?? tabControl.ContainerFromItem(selectedItem) as AdvancedTabItem;
				// The default is the end colour of the selected tab's effective border brush.
				if (tabItem != null) return GradientBrushHelper.GetEndColorBrush(tabItem.EffectiveBorderBrush);
			}

			return e;
		}

		/// <summary>Gets the key gesture for the next tab activation.</summary>
		internal static KeyGesture CreateNextTabKeyGesture() => OperatingSystem.IsBrowser() ? new KeyGesture(Key.PageDown, KeyModifiers.Control | KeyModifiers.Alt) : new KeyGesture(Key.Tab, KeyModifiers.Control);

		/// <summary>Gets the key gesture for the previous tab activation.</summary>
		internal static KeyGesture CreatePreviousTabKeyGesture() => OperatingSystem.IsBrowser() ? new KeyGesture(Key.PageUp, KeyModifiers.Control | KeyModifiers.Alt) : new KeyGesture(Key.Tab, KeyModifiers.Control | KeyModifiers.Shift);

		/// <summary>Starts tracking a possible drag of a tab whose pointer was pressed.</summary>
		internal static void HandleTabPointerPressed(AdvancedTabItem tabItem, PointerPressedEventArgs e) => TabDragHandler.StartTabDrag(tabItem, e);

		/// <summary>Gets the active tab drag handler.</summary>
		internal TabDragHandler? DragHandler => _dragHandler;

		/// <summary>Requests a new tab.</summary>
		private void RequestNewTab() {
			// Focus is pulled to the selected tab only when it is outside the control, so focus
			// already inside is kept.
			if (!IsKeyboardFocusWithin) FocusSelectedTab();
			OnNewTabRequested();
		}

		/// <summary>Selects the specified item.</summary>
		private void SelectItem(object item) {
			// An item no longer in the collection, such as one from a menu that was open while its
			// tab was removed, is ignored.
			if (Items.IndexOf(item) == -1) return;

			// Reselecting the current item raises no selection change, so it is brought into view
			// directly.
			if (SelectedItem != item) SelectedItem = item;
			else if (item != null) BringItemIntoView(item);

			FocusSelectedTab();
		}

		private void ScrollableOverflowPresenter_ScrollOffsetChanged(object? sender, RoutedEventArgs e) => UpdateTabCornerSquareness();

		/// <summary>Invalidates the arrange of the tab panel.</summary>
		/// <param name="updateLayout"><see langword="true" /> if the layout should also be updated immediately; otherwise <see langword="false" />.</param>
		private void ArrangeTabItemElements(bool updateLayout = false) {
			var tabPanel = TabPanel;
			if (tabPanel == null) return;
			
			tabPanel.InvalidateArrange();
			// UpdateLayout runs the layout pass now instead of waiting for the next cycle.
			if (updateLayout) tabPanel.UpdateLayout();
		}

		/// <summary>Invalidates the measure of the tab panel.</summary>
		private void InvalidateTabPanelMeasure() => TabPanel?.InvalidateMeasure();

		/// <summary>Brings the tab of the specified item into view.</summary>
		internal void BringItemIntoView(object? item) {
			if (item == null) return;
			
			// Find and show
			var index = Items.IndexOf(item);
			if (index == -1) return;
			
			var tabItem = GetTabAt(index);
			if (tabItem != null) BringTabIntoView(tabItem);
		}

		/// <summary>Brings the specified tab into view.</summary>
		internal void BringTabIntoView(AdvancedTabItem? tabItem) {
			if (tabItem != null) tabItem.BringIntoView();
		}

		/// <summary>Moves the focus into the selected tab's content, or to the selected content presenter.</summary>
		internal void FocusSelectedTab() {
			var presenter = SelectedContentPresenter;
			// Without the content presenter, as before the template is applied, nothing is
			// focused.
			if (presenter == null) return;
			
			var focusTarget = SelectedTab?.GetFocusTarget() as InputElement;
			// The selected tab's focus target is used only if it sits inside the content presenter
			// and accepts focus.
			if ((focusTarget != null) && presenter.IsVisualAncestorOf(focusTarget) && focusTarget.Focus()) return;
			
			// Content that takes no focus leaves it on the tab, where the tab keys still reach the control
			if (!FocusHelper.TryFocusContent(presenter)) SelectedTab?.Focus();
		}
		
		private ScrollableOverflowPresenter? ScrollableOverflowPresenter {
			get => _scrollableOverflowPresenter;
			set {
				// For the same presenter, the binding and the handler are kept as they are.
				if (_scrollableOverflowPresenter == value) return;
				
				// Update
				ClearValue(IsOverflowedProperty);
				// IsOverflowed was cleared just before this, which drops the binding to the old
				// presenter. With no new presenter it returns to its default of false. The scroll
				// handler moves with the presenter, so the old one no longer calls back here.
				if (_scrollableOverflowPresenter != null) _scrollableOverflowPresenter.ScrollOffsetChanged -= ScrollableOverflowPresenter_ScrollOffsetChanged;
				_scrollableOverflowPresenter = value;
				if (_scrollableOverflowPresenter != null) {
					this.BindToProperty(IsOverflowedProperty, _scrollableOverflowPresenter, ScrollableOverflowPresenter.IsOverflowedProperty, BindingMode.OneWay);
					// Scroll offset changes move the tabs relative to the presenter, so corner
					// squareness is recomputed.
					_scrollableOverflowPresenter.ScrollOffsetChanged += ScrollableOverflowPresenter_ScrollOffsetChanged;
				}
			}
		}

		/// <summary>Gets the new tab button.</summary>
		internal Primitives.NewTabButton? NewTabButton {
			get => _newTabButton;
			private set => _newTabButton = value;
		}
		
		private Button? MenuButton {
			get => _menuButton;
			set {
				// Clear
				if (_menuButton != null) {
					// Detaches from the old button's flyout so it no longer rebuilds its items for
					// this control.
					if ((_menuButton.Flyout as MenuFlyout) is { } previousFlyout) previousFlyout.Opening -= itemTemp_Opening;
				}
				
				// Assign and setup
				_menuButton = value;
				if (_menuButton != null) {
					// Each assignment builds a new flyout, even when the same button is set again.
					// The placeholder item is cleared and replaced by one entry per tab every time
					// the flyout opens.
					var flyout = MenuFactory.Current.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions {
						MenuItems = new SetterList<Control>(MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions { Name = "TEMPORARY" }))
					});
					flyout.Opening += itemTemp_Opening;
					_menuButton.Flyout = flyout;
				}
			}
		}

		/// <summary>Shows the tab context menu.</summary>
		/// <param name="tabItem">The <see cref="AdvancedTabItem"/> to show the menu from.</param>
		/// <param name="position">The optional position to show the menu at.</param>
		internal void ShowTabContextMenu(AdvancedTabItem tabItem, Point? position) {
			var contextFlyout = tabItem.ContextFlyout;
			var contextMenu = contextFlyout as MenuFlyout;
			// A context flyout that is not a MenuFlyout is left to the tab: no event is raised and
			// nothing is shown here. When there is no flyout, handlers receive a null menu they
			// may fill.
			if ((contextFlyout != null) && (contextMenu == null)) return;

			// Create event args
			var args = new AdvancedTabControlMenuEventArgs {
				Menu = contextMenu,
				TabItem = tabItem
			};

			// Raise overflow menu opening
			OnMenuOpening(args);

			// Check arguments after raised
			var flyout = args.Menu;
			// A null or empty menu is not shown. A position only selects pointer placement;
			// without one the menu opens below the tab.
			if (flyout != null && flyout.Items.Any()) {
				flyout.Placement = position.HasValue ? PlacementMode.Pointer : PlacementMode.Bottom;
				flyout.ShowAt(tabItem);
			}
		}
		
		/// <summary>Coerces the <see cref="HighlightBrush"/> property.</summary>
		internal void CoerceHighlightBrush() => CoerceValue(HighlightBrushProperty);

		/// <summary>Gets the <see cref="AdvancedTabItem"/> from a 0-based index.</summary>
		/// <param name="tabIndex">The index.</param>
		/// <returns>The <see cref="AdvancedTabItem"/> instance found; otherwise <see langword="null"/>.</returns>
		internal AdvancedTabItem? GetTabAt(int tabIndex) {
			// Out-of-range indices give null. An item that is itself an AdvancedTabItem is
			// returned directly. Otherwise only a realized container is found, so unrealized items
			// give null.
			if ((tabIndex >= 0) && (tabIndex < Items.Count)) {
				
				// Get
				return (Items[tabIndex] as AdvancedTabItem) ?? ContainerFromIndex(tabIndex) as AdvancedTabItem;
			}
			
			return null;
		}

		/// <summary>Gets the orientation of the tab strip.</summary>
		internal Orientation GetTabStripOrientation() => TabStripPlacement is Dock.Bottom or Dock.Top ? Orientation.Horizontal : Orientation.Vertical;

		/// <summary>Updates the pseudo-classes.</summary>
		internal void UpdatePseudoClasses() {
			PseudoClasses.SetWorkaround(":active", IsActive);
			PseudoClasses.SetWorkaround(":overflowed", IsOverflowed);
			
			var placement = TabStripPlacement;
			// Exactly one placement class is set for any Dock value.
			PseudoClasses.SetWorkaround(":left", placement == Dock.Left);
			PseudoClasses.SetWorkaround(":top", placement == Dock.Top);
			PseudoClasses.SetWorkaround(":right", placement == Dock.Right);
			PseudoClasses.SetWorkaround(":bottom", placement == Dock.Bottom);
		}
		
		/// <summary>Updates every tab's close button.</summary>
		private void OnHasTabCloseButtonsChanged() {
			// Only tabs that are items themselves or realized containers are updated here. Tabs
			// realized later are updated when they are prepared.
			for (var i = Items.Count - 1; i >= 0; i--) GetTabAt(i)?.UpdateCloseButton();
		}

		/// <summary>Updates every tab's icon visibility.</summary>
		private void OnHasTabIconsChanged() {
			for (var i = Items.Count - 1; i >= 0; i--) GetTabAt(i)?.UpdateIconVisibility();
		}

		/// <summary>This method is invoked when the <see cref="IsActiveProperty"/> changes.</summary>
		private void OnIsActiveChanged() {
			// Only a realized selected tab is asked to refresh its highlight.
			if ((SelectedItem is { } selectedItem) && (ContainerFromItem(selectedItem) is AdvancedTabItem tabItem)) tabItem.RequestHighlightUpdate();
			UpdatePseudoClasses();
		}

		/// <summary>Handles the case where the tab strip is newly overflowed.</summary>
		private void OnIsOverflowedChanged() => UpdatePseudoClasses();

		/// <summary>Handles the case where the tab strip visibility has changed.</summary>
		private void OnIsTabStripVisibleChanged() => UpdateTabCornerSquareness();

		/// <summary>Handles the case where a property affecting the tab sizes has changed.</summary>
		private void OnLayoutQualityChanged() => InvalidateTabPanelMeasure();

		/// <summary>Calculates whether the content corners next to the first and last tabs need to be square and sets the values.</summary>
		internal void UpdateTabCornerSquareness() {
			// Both flags start false and are always written at the end. A hidden strip, a missing
			// template part or an unmapped panel therefore resets both corners to round.
			var requiresNearTabSquareCorner = false;
			var requiresFarTabSquareCorner = false;

			// If tab strip is visible
			var tabPanel = TabPanel;
			// TransformToVisual yields null when the panel and the presenter share no visual tree,
			// and that skips both checks.
			if (IsTabStripVisible && ScrollableOverflowPresenter != null && tabPanel != null && tabPanel.TransformToVisual(ScrollableOverflowPresenter) is { } transformVisual) {
				
				// Check for near side square
				var firstItem = tabPanel.GetTabItemElements(null).FirstOrDefault();
				if (firstItem != null) {
					// The first tab's arranged top-left corner, mapped into presenter coordinates,
					// counts as being at the near edge when it lies within the content corner
					// radius of that edge. For example, with Top placement and
					// CornerRadius.TopLeft of 4, a tab at x = 3 gives 3 - 4 = -1, so the corner is
					// squared. At x = 10 it gives 6 and the corner stays round. A tab scrolled
					// past the edge, at a negative x, also counts.
					var point = transformVisual.Transform(AnimatedPanelBase.GetArrangeBounds(firstItem).TopLeft);
					// Bottom, and any other placement, falls to the last arm, which measures along
					// X against the bottom-left radius.
					var isAtNearEdge = TabStripPlacement switch {
						Dock.Left => (point.Y - CornerRadius.TopLeft) <= 0,
						Dock.Top => (point.X - CornerRadius.TopLeft) <= 0,
						Dock.Right => (point.Y - CornerRadius.TopRight) <= 0,
						_ => (point.X - CornerRadius.BottomLeft) <= 0
					};
					// The near corner is squared only when the first tab also shows a visible
					// background.
					requiresNearTabSquareCorner = isAtNearEdge && firstItem.HasVisibleBackground();
				}

				// If no new tab button...
				if (!HasNewTabButton) {
					// The far corner is checked only when there is no new tab button and the
					// behaviour is Menu or Shrink. Any other behaviour, such as Scroll or
					// ShrinkWithMenu, leaves it false.
					switch (TabOverflowBehavior) {
						case TabOverflowBehavior.Menu
							or TabOverflowBehavior.Shrink: {
								
							// Check for the far side
							var lastItem = tabPanel.GetTabItemElements(null).LastOrDefault();
							if (lastItem != null) {
								// The panel's own bottom-right corner, in presenter coordinates,
								// marks the far edge of the strip.
								var controlVisualPoint = transformVisual.Transform(new Point(tabPanel.Bounds.Size.Width, tabPanel.Bounds.Size.Height));
								var lastItemVisualPoint = transformVisual.Transform(AnimatedPanelBase.GetArrangeBounds(lastItem).BottomRight);
								// The last tab reaches the far edge when its far end plus the
								// corner radius meets or passes that edge. For example, with Top
								// placement, a panel width of 400, a TopRight radius of 4 and a
								// last tab ending at 398, 402 >= 400, so the far corner is
								// squared.
								requiresFarTabSquareCorner = TabStripPlacement switch {
									Dock.Left => (lastItemVisualPoint.Y + CornerRadius.BottomLeft) >= controlVisualPoint.Y,
									Dock.Top => (lastItemVisualPoint.X + CornerRadius.TopRight) >= controlVisualPoint.X,
									Dock.Right => (lastItemVisualPoint.Y + CornerRadius.BottomRight) >= controlVisualPoint.Y,
									_ => (lastItemVisualPoint.X + CornerRadius.BottomRight) >= controlVisualPoint.X
								} && lastItem.HasVisibleBackground();
							}
							break;
						}
					}
				}
			}

			// Set values on the template
			TemplateSettings.RequiresNearTabSquareCorner = requiresNearTabSquareCorner;
			TemplateSettings.RequiresFarTabSquareCorner = requiresFarTabSquareCorner;
		}

		/// <summary>Updates the <see cref="AreScrollButtonsVisible"/> and <see cref="IsMenuButtonVisible"/> properties.</summary>
		private void UpdateOverflowProperties() {

			// Set AreScrollButtonsVisible
			switch (TabOverflowBehavior) {
				// Scroll and ScrollWithMenu show the scroll buttons. Menu, ShrinkWithMenu and
				// ScrollWithMenu show the menu button. Shrink shows neither. The constructor does
				// not call this, and the initial false values match the default Shrink.
				case TabOverflowBehavior.Scroll
					or TabOverflowBehavior.ScrollWithMenu:
					AreScrollButtonsVisible = true;
					break;
				default:
					AreScrollButtonsVisible = false;
					break;
			}
			
			// Set IsMenuButtonVisible
			switch (TabOverflowBehavior) {
				case TabOverflowBehavior.Menu:
				case TabOverflowBehavior.ShrinkWithMenu:
				case TabOverflowBehavior.ScrollWithMenu:
					IsMenuButtonVisible = true;
					break;
				default:
					IsMenuButtonVisible = false;
					break;
			}
		}

		/// <summary>Binds the rotated template settings to the tab control's properties for the current tab strip placement.</summary>
		private void UpdateTemplateSettingsBindings() {
			// The converter keeps the placement it was built with, so these bindings are rebuilt
			// whenever TabStripPlacement changes.
			var converter = new PlacementThicknessConverter {
				TabStripPlacement = TabStripPlacement
			};
			
			TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedBorderThicknessProperty, this, BorderThicknessProperty, BindingMode.OneWay, converter, null);
			// The corner radius is passed through without the placement converter.
			TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedCornerRadiusProperty, this, CornerRadiusProperty, BindingMode.OneWay);
			TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedHighlightThicknessProperty, this, HighlightThicknessProperty, BindingMode.OneWay, converter, null);
			TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedPaddingProperty, this, PaddingProperty, BindingMode.OneWay, converter, null);
		}

		private void OnTabStripPlacementChanged() {
			// Pseudo-classes and bindings follow the new placement before the panel is remeasured.
			UpdatePseudoClasses();
			UpdateTemplateSettingsBindings();
			UpdateOverflowProperties();
			InvalidateTabPanelMeasure();
		}
		
		private void OnTabOverflowBehaviorChanged() {
			// Overflow properties are updated before squareness, since the far corner check
			// depends on the behaviour.
			UpdateOverflowProperties();
			UpdateTabCornerSquareness();
			InvalidateTabPanelMeasure();
		}
	}
}
