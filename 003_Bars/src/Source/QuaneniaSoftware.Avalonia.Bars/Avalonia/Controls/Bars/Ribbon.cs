using System.Collections;
using System.Windows.Input;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents a set of controls representing a toolbar or command bar.</summary>
[TemplatePart("PART_QatAbovePresenter", typeof(ContentPresenter))]
[TemplatePart("PART_PrimaryContent", typeof(Control))]
[TemplatePart("PART_QatBelowPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_PrimaryContentHost", typeof(Decorator))]
[PseudoClasses(":minimized")]
[TemplatePart("PART_TabHeaderItemsControl", typeof(RibbonTabHeaderItemsControl))]
[TemplatePart("PART_ApplicationButtonPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_FooterPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_ContextualTabGroupItemsControl", typeof(RibbonContextualTabGroupItemsControl))]
[TemplatePart("PART_TabRowToolBarPresenter", typeof(ContentPresenter))]
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
	// Private members
	private ICloneService cloneService;
	private RibbonContextualTabGroupItemsControl contextualTabGroupItemsControl;
	private bool isSelectionChanging;
	private bool isTabSelectionPending;
	private RibbonTabHeaderItemsControl tabHeaderItemsControl;
	private bool isTemplateApplied;
	private readonly ICommand clearFooterCommand;
	private ContentPresenter footerPresenter;
	private DelegateCommand<RibbonLayoutMode>? changeLayoutModeCommand;
	private Control primaryContent;
	private Decorator primaryContentHost;
	private bool isLayoutUpdatePending;
	private static readonly Logger logger;
	private bool isKeyboardNavigating;
	private bool isPointerOverTabs;
	private static Ribbon currentRibbon;

	public static readonly StyledProperty<bool> AreTabsVisibleProperty;

	public static readonly StyledProperty<bool> CanChangeLayoutModeProperty;

	public static readonly StyledProperty<ICommand> ClearFooterCommandProperty;

	public static readonly StyledProperty<IList> ContextualTabGroupsProperty;

	public static readonly StyledProperty<object?> FooterContentProperty;

	internal static readonly StyledProperty<RibbonFooterControl?> FooterControlProperty;

	public static readonly AttachedProperty<RibbonGroupLabelMode> GroupLabelModeProperty;

	public static readonly StyledProperty<bool> IsAnimationEnabledProperty;

	public static readonly StyledProperty<bool> IsCollapsedProperty;

	public static readonly StyledProperty<bool> IsCollapsibleProperty;

	public static readonly StyledProperty<bool> IsContentContainerVisibleProperty;

	public static readonly StyledProperty<bool> IsOptionsButtonVisibleProperty;

	public static readonly StyledProperty<Templates.IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty;

	public static readonly StyledProperty<bool> IsFooterSeparatorVisibleProperty;

	public static readonly StyledProperty<bool> IsFooterVisibleProperty;

	public static readonly AttachedProperty<RibbonLayoutMode> LayoutModeProperty;

	public static readonly StyledProperty<string?> OptionsButtonKeyTipTextProperty;

	public static readonly StyledProperty<string?> OptionsButtonLabelProperty;

	public static readonly StyledProperty<object?> OptionsButtonToolTipProperty;

	/// <summary>Identifies the <see cref="ApplicationButton"/> dependency property.</summary>
	internal static readonly StyledProperty<RibbonApplicationButton> ApplicationButtonProperty;

	/// <summary>Identifies the <see cref="ApplicationButtonContent"/> dependency property.</summary>
	public static readonly StyledProperty<object?> ApplicationButtonContentProperty;

	/// <summary>Identifies the <see cref="ApplicationButtonTheme"/> dependency property.</summary>
	public static readonly StyledProperty<ControlTheme?> ApplicationButtonThemeProperty;

	/// <summary>Identifies the <see cref="Backstage"/> dependency property.</summary>
	internal static readonly StyledProperty<RibbonBackstage> BackstageProperty;

	/// <summary>Identifies the <see cref="BackstageContent"/> dependency property.</summary>
	public static readonly StyledProperty<object?> BackstageContentProperty;

	/// <summary>Identifies the <see cref="BackstageTheme"/> dependency property.</summary>
	public static readonly StyledProperty<ControlTheme?> BackstageThemeProperty;

	/// <summary>Identifies the <see cref="IsApplicationButtonVisible"/> dependency property.</summary>
	public static readonly StyledProperty<bool> IsApplicationButtonVisibleProperty;

	// Private members
	private ContentPresenter applicationButtonPresenter;

	/// <summary>Identifies the <see cref="IsCollapsedChangedEvent"/> attached event.</summary>
	public static readonly RoutedEvent<RoutedEventArgs> IsCollapsedChangedEvent;

	/// <summary>Identifies the <see cref="IsMinimizedChangedEvent"/> attached event.</summary>
	public static readonly RoutedEvent<RoutedEventArgs> IsMinimizedChangedEvent;

	/// <summary>Identifies the <see cref="MenuOpeningEvent"/> attached event.</summary>
	public static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent;

	/// <summary>Identifies the <see cref="IsMinimizableProperty"/> dependency property.</summary>
	public static readonly StyledProperty<bool> IsMinimizableProperty;

	/// <summary>Identifies the <see cref="IsMinimizedProperty"/> dependency property.</summary>
	public static readonly StyledProperty<bool> IsMinimizedProperty;

	/// <summary>Identifies the <see cref="IsMinimizedPopupOpenProperty"/> dependency property.</summary>
	public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty;

	public static readonly RoutedEvent QuickAccessToolBarItemAddingEvent;

	public static readonly RoutedEvent QuickAccessToolBarItemAddedEvent;

	public static readonly RoutedEvent QuickAccessToolBarLocationChangedEvent;

	public static readonly RoutedEvent QuickAccessToolBarModeChangedEvent;

	private DelegateCommand<bool> setIsMinimizedCommand;

	public static readonly StyledProperty<bool> AllowExternalQuickAccessToolBarHostProperty;

	public static readonly StyledProperty<bool> AllowLabelsOnQuickAccessToolBarProperty;

	public static readonly StyledProperty<bool> IsQuickAccessToolBarSeparatorVisibleProperty;

	public static readonly StyledProperty<object?> QuickAccessToolBarContentProperty;

	internal static readonly StyledProperty<RibbonQuickAccessToolBar?> QuickAccessToolBarProperty;

	public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> QuickAccessToolBarLocationProperty;

	public static readonly StyledProperty<RibbonQuickAccessToolBarMode> QuickAccessToolBarModeProperty;

	public static readonly StyledProperty<ControlTheme?> QuickAccessToolBarThemeProperty;

	private DelegateCommand<AvaloniaObject>? addToQuickAccessToolBarCommand;
	private DelegateCommand<AvaloniaObject>? removeFromQuickAccessToolBarCommand;
	private DelegateCommand<RibbonQuickAccessToolBarLocation>? setQuickAccessToolBarLocationCommand;
	private DelegateCommand<RibbonQuickAccessToolBarMode>? setQuickAccessToolBarModeCommand;
	private DelegateCommand<object>? customizeQuickAccessToolBarCommand;

	// Private members
	private ContentPresenter qatAbovePresenter;
	private bool isQuickAccessToolBarHostAttached;
	private ContentPresenter qatBelowPresenter;
	private TopLevel topLevel;
	private RibbonQuickAccessToolBarHost externalQuickAccessToolBarHost;
	private bool isQuickAccessToolBarUpdating;

	public static readonly StyledProperty<object?> TabRowToolBarContentProperty;

	internal static readonly StyledProperty<RibbonTabRowToolBar?> TabRowToolBarProperty;

	public static readonly StyledProperty<ControlTheme?> TabRowToolBarThemeProperty;

	// Private members
	private ContentPresenter tabRowToolBarPresenter;
}
