/*
 * Declares the shared part of the Ribbon control: its styled, attached and routed-event
 * registrations, the wiring that connects property changes to instance handlers, and the setup
 * each new ribbon needs before use. The static constructor ties each property's Changed stream to
 * a per-instance method, so a change on any Ribbon runs that method on that Ribbon. The instance
 * constructor then creates the commands, seeds a per-instance contextual tab group list and
 * subscribes to item, selection, context and bring-into-view events. Keyboard navigation is
 * customized so that focus moving into the tab header row lands on the selected tab, and a
 * slide-and-fade animation plays over the items presenter when a tab switch is confirmed.
 */
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Animation.Easings;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Controls.Generators;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a Ribbon control that hosts <see cref="RibbonTab"/> items.
/// </summary>
/// <remarks>
/// Because <c>Ribbon</c>'s primary <c>ItemsSource</c>/<c>Items</c> are used to hold <c>RibbonTab</c> items, the default Avalonia <c>ItemsControl.Item</c> property value is not mutable.  Use the <c>RibbonTab</c>-specific methods to manipulate tabs within <c>Ribbon</c>'s <see cref="Tabs"/> collection.
/// </remarks>
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
  /// <summary>
  /// One animation runner per ribbon, reused by every AnimateConfirm call, so all tab-switch
  /// animations for this ribbon go through the same runner instance.
  /// </summary>
  private readonly QuaneniaSoftware.UI.Avalonia.Animation.AnimationRunner _tabItemsSwitchRunner = new();
  private readonly ObservableCollection<object> _contextualTabGroups = new ObservableCollection<object>();

  /// <summary>Identifies the <see cref="AreTabsVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> AreTabsVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (AreTabsVisible), true);
  /// <summary>Identifies the <see cref="CanChangeLayoutMode"/> styled property.</summary>
  public static readonly StyledProperty<bool> CanChangeLayoutModeProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (CanChangeLayoutMode), true);
  /// <summary>Identifies the <see cref="ClearFooterCommand"/> styled property.</summary>
  public static readonly StyledProperty<ICommand?> ClearFooterCommandProperty = AvaloniaProperty.Register<Ribbon, ICommand?>(nameof (ClearFooterCommand), coerce: CoerceCommand);
  /// <summary>Identifies the <see cref="ContextualTabGroups"/> styled property.</summary>
  public static readonly StyledProperty<IList?> ContextualTabGroupsProperty = AvaloniaProperty.Register<Ribbon, IList?>(nameof (ContextualTabGroups));
  /// <summary>Identifies the <see cref="FooterContent"/> styled property.</summary>
  public static readonly StyledProperty<object?> FooterContentProperty = AvaloniaProperty.Register<Ribbon, object?>(nameof (FooterContent));
  /// <summary>Identifies the <see cref="FooterControl"/> styled property.</summary>
  public static readonly StyledProperty<RibbonFooterControl?> FooterControlProperty = AvaloniaProperty.Register<Ribbon, RibbonFooterControl?>(nameof (FooterControl));
  /// <summary>Identifies the <see cref="GroupLabelMode"/> attached property.</summary>
  public static readonly AttachedProperty<RibbonGroupLabelMode> GroupLabelModeProperty = AvaloniaProperty.RegisterAttached<Visual, RibbonGroupLabelMode>("GroupLabelMode", typeof (Ribbon), RibbonGroupLabelMode.Default);
  /// <summary>Identifies the <see cref="IsAnimationEnabled"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<Ribbon>();
  /// <summary>Identifies the <see cref="IsCollapsed"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsCollapsedProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsCollapsed), false);
  /// <summary>Identifies the <see cref="IsCollapsible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsCollapsibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsCollapsible), true);
  /// <summary>Identifies the <see cref="IsContentContainerVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsContentContainerVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsContentContainerVisible), true);
  /// <summary>Identifies the <see cref="IsOptionsButtonVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsOptionsButtonVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsOptionsButtonVisible), true);
  /// <summary>Identifies the <see cref="ItemContainerTemplateSelector"/> styled property.</summary>
  public new static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<Ribbon>();
  /// <summary>Identifies the <see cref="IsFooterSeparatorVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsFooterSeparatorVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsFooterSeparatorVisible));
  /// <summary>Identifies the <see cref="IsFooterVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsFooterVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsFooterVisible));
  /// <summary>Identifies the <see cref="LayoutMode"/> attached property.</summary>
  public static readonly AttachedProperty<RibbonLayoutMode> LayoutModeProperty = AvaloniaProperty.RegisterAttached<Visual, RibbonLayoutMode>("LayoutMode", typeof (Ribbon), RibbonLayoutMode.Classic);
  /// <summary>Identifies the <see cref="OptionsButtonKeyTipText"/> styled property.</summary>
  public static readonly StyledProperty<string?> OptionsButtonKeyTipTextProperty = AvaloniaProperty.Register<Ribbon, string?>(nameof (OptionsButtonKeyTipText), "ZR");
  /// <summary>Identifies the <see cref="OptionsButtonLabel"/> styled property.</summary>
  public static readonly StyledProperty<string?> OptionsButtonLabelProperty = AvaloniaProperty.Register<Ribbon, string?>(nameof (OptionsButtonLabel));
  /// <summary>Identifies the <see cref="OptionsButtonToolTip"/> styled property.</summary>
  public static readonly StyledProperty<object?> OptionsButtonToolTipProperty = AvaloniaProperty.Register<Ribbon, object?>(nameof (OptionsButtonToolTip));
  /// <summary>Identifies the <see cref="ApplicationButton"/> styled property.</summary>
  public static readonly StyledProperty<RibbonApplicationButton?> ApplicationButtonProperty = AvaloniaProperty.Register<Ribbon, RibbonApplicationButton?>(nameof (ApplicationButton));
  /// <summary>Identifies the <see cref="ApplicationButtonContent"/> styled property.</summary>
  public static readonly StyledProperty<object?> ApplicationButtonContentProperty = AvaloniaProperty.Register<Ribbon, object?>(nameof (ApplicationButtonContent), coerce: CoerceApplicationButton);
  /// <summary>Identifies the <see cref="ApplicationButtonTheme"/> styled property.</summary>
  public static readonly StyledProperty<ControlTheme?> ApplicationButtonThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof (ApplicationButtonTheme));
  /// <summary>Identifies the <see cref="Backstage"/> styled property.</summary>
  public static readonly StyledProperty<RibbonBackstage?> BackstageProperty = AvaloniaProperty.Register<Ribbon, RibbonBackstage?>(nameof (Backstage));
  /// <summary>Identifies the <see cref="BackstageContent"/> styled property.</summary>
  public static readonly StyledProperty<object?> BackstageContentProperty = AvaloniaProperty.Register<Ribbon, object?>(nameof (BackstageContent));
  /// <summary>Identifies the <see cref="BackstageTheme"/> styled property.</summary>
  public static readonly StyledProperty<ControlTheme?> BackstageThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof (BackstageTheme));
  /// <summary>Identifies the <see cref="IsApplicationButtonVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsApplicationButtonVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsApplicationButtonVisible), true);
  /// <summary>Identifies the <see cref="IsCollapsedChanged"/> routed event.</summary>
  public static readonly RoutedEvent<RoutedEventArgs> IsCollapsedChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof (IsCollapsedChanged), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="IsMinimizedChanged"/> routed event.</summary>
  public static readonly RoutedEvent<RoutedEventArgs> IsMinimizedChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof (IsMinimizedChanged), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="MenuOpening"/> routed event.</summary>
  public new static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent = RoutedEvent.Register<Ribbon, BarMenuEventArgs>(nameof (MenuOpening), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="QuickAccessToolBarItemAdding"/> routed event.</summary>
  public static readonly RoutedEvent<RibbonQuickAccessToolBarItemAddingEventArgs> QuickAccessToolBarItemAddingEvent = RoutedEvent.Register<Ribbon, RibbonQuickAccessToolBarItemAddingEventArgs>(nameof (QuickAccessToolBarItemAdding), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="QuickAccessToolBarItemAdded"/> routed event.</summary>
  public static readonly RoutedEvent<RibbonQuickAccessToolBarItemAddedEventArgs> QuickAccessToolBarItemAddedEvent = RoutedEvent.Register<Ribbon, RibbonQuickAccessToolBarItemAddedEventArgs>(nameof (QuickAccessToolBarItemAdded), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="QuickAccessToolBarLocationChanged"/> routed event.</summary>
  public static readonly RoutedEvent<RoutedEventArgs> QuickAccessToolBarLocationChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof (QuickAccessToolBarLocationChanged), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="QuickAccessToolBarModeChanged"/> routed event.</summary>
  public static readonly RoutedEvent<RoutedEventArgs> QuickAccessToolBarModeChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof (QuickAccessToolBarModeChanged), RoutingStrategies.Bubble);
  /// <summary>Identifies the <see cref="IsMinimizable"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsMinimizableProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsMinimizable), true);
  /// <summary>Identifies the <see cref="IsMinimized"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsMinimizedProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsMinimized), coerce: ApplyIsMinimizable);
  /// <summary>Identifies the <see cref="IsMinimizedPopupOpen"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsMinimizedPopupOpen));
  /// <summary>Identifies the <see cref="AllowExternalQuickAccessToolBarHost"/> styled property.</summary>
  public static readonly StyledProperty<bool> AllowExternalQuickAccessToolBarHostProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (AllowExternalQuickAccessToolBarHost), false);
  /// <summary>Identifies the <see cref="AllowLabelsOnQuickAccessToolBar"/> styled property.</summary>
  public static readonly StyledProperty<bool> AllowLabelsOnQuickAccessToolBarProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (AllowLabelsOnQuickAccessToolBar), false);
  /// <summary>Identifies the <see cref="IsQuickAccessToolBarSeparatorVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsQuickAccessToolBarSeparatorVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>(nameof (IsQuickAccessToolBarSeparatorVisible), false);
  /// <summary>Identifies the <see cref="QuickAccessToolBarContent"/> styled property.</summary>
  public static readonly StyledProperty<object?> QuickAccessToolBarContentProperty = AvaloniaProperty.Register<Ribbon, object?>(nameof (QuickAccessToolBarContent), coerce: QuickAccessToolBarCoerceProc);
  /// <summary>Identifies the <see cref="QuickAccessToolBar"/> styled property.</summary>
  public static readonly StyledProperty<RibbonQuickAccessToolBar?> QuickAccessToolBarProperty = AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBar?>(nameof (QuickAccessToolBar));
  /// <summary>Identifies the <see cref="QuickAccessToolBarLocation"/> styled property.</summary>
  public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> QuickAccessToolBarLocationProperty = AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBarLocation>(nameof (QuickAccessToolBarLocation), RibbonQuickAccessToolBarLocation.Above);
  /// <summary>Identifies the <see cref="QuickAccessToolBarMode"/> styled property.</summary>
  public static readonly StyledProperty<RibbonQuickAccessToolBarMode> QuickAccessToolBarModeProperty = AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBarMode>(nameof (QuickAccessToolBarMode), RibbonQuickAccessToolBarMode.Visible, coerce: QuickAccessToolBarModeCoerceProc);
  /// <summary>Identifies the <see cref="QuickAccessToolBarTheme"/> styled property.</summary>
  public static readonly StyledProperty<ControlTheme?> QuickAccessToolBarThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof (QuickAccessToolBarTheme));
  /// <summary>Identifies the <see cref="TabRowToolBarContent"/> styled property.</summary>
  public static readonly StyledProperty<object?> TabRowToolBarContentProperty = AvaloniaProperty.Register<Ribbon, object?>(nameof (TabRowToolBarContent));
  /// <summary>Identifies the <see cref="TabRowToolBar"/> styled property.</summary>
  public static readonly StyledProperty<RibbonTabRowToolBar?> TabRowToolBarProperty = AvaloniaProperty.Register<Ribbon, RibbonTabRowToolBar?>(nameof (TabRowToolBar));
  /// <summary>Identifies the <see cref="TabRowToolBarTheme"/> styled property.</summary>
  public static readonly StyledProperty<ControlTheme?> TabRowToolBarThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof (TabRowToolBarTheme));
  /// <summary>
  /// Static and shared by all Ribbon instances, created once from the default logger factory.
  /// </summary>
  private static readonly ILogger _logger = LoggerFactory.DefaultInstance.CreateLogger<Ribbon>();

  /// <summary>
  /// Runs once for the type, before the first Ribbon is created. The helper calls come first, then
  /// the key-tip root scope default is overridden to true for Ribbon, so any ribbon without a local
  /// or styled value acts as a root key-tip scope. Each AddClassHandler call below listens to a
  /// property's Changed stream and invokes the handler only when the sender is a Ribbon.
  /// </summary>
  static Ribbon()
  {
    RegisterPropertyChangedHandlers();
    InitializeControlOverrides();
    ((StyledProperty<bool>) KeyTipService.IsRootKeyTipScopeProperty).OverrideDefaultValue<Ribbon>(true);
    // The handler ignores the event args and recomputes the external host state from the ribbon's
    // current values.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<bool>) AllowExternalQuickAccessToolBarHostProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateExternalQuickAccessToolBarHost()));
    // The full event args are forwarded so the handler can see both the old and the new list.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<IList>) ContextualTabGroupsProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnContextualTabGroupsChanged(e)));
    // A change to FooterContent rebuilds the footer through UpdateFooterControl; this differs from
    // the FooterControl handler on the next line.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<object>) FooterContentProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateFooterControl()));
    // Changes to FooterControl itself, not to FooterContent, are routed to
    // OnFooterContentPropertyChanged; keep the two registrations distinct when renaming.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<RibbonFooterControl>) FooterControlProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnFooterContentPropertyChanged(e)));
    // IsCollapsedProperty has no coercion, so the handler receives the raw assigned value.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<bool>) IsCollapsedProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnIsCollapsedChanged(e)));
    // Footer visibility feeds into content container visibility, so toggling IsFooterVisible
    // re-evaluates the container rather than only the footer.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<bool>) IsFooterVisibleProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateContentContainerVisibility()));
    // IsMinimized is coerced by ApplyIsMinimizable at registration, so this handler only sees
    // values that passed that coercion.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<bool>) IsMinimizedProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnIsMinimizedChanged(e)));
    // A new item container template selector only triggers a state refresh here; the old and new
    // selectors are not passed on.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<IItemContainerTemplateSelector>) ItemContainerTemplateSelectorProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateStates()));
    // LayoutMode is an attached property registered on Visual, so it can be set on any visual, but
    // this handler fires only when the changed object is a Ribbon.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<RibbonLayoutMode>) LayoutModeProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnLayoutModeChanged(e)));
    // QuickAccessToolBarContent passes through QuickAccessToolBarCoerceProc first, so
    // UpdateQuickAccessToolBar works from the coerced value.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<object>) QuickAccessToolBarContentProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateQuickAccessToolBar()));
    // The event args are passed through so the handler can compare the previous and new location.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<RibbonQuickAccessToolBarLocation>) QuickAccessToolBarLocationProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnQuickAccessToolBarLocationChanged(e)));
    // The mode is coerced by QuickAccessToolBarModeCoerceProc before this handler runs, so the
    // default of Visible may arrive here changed.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<RibbonQuickAccessToolBarMode>) QuickAccessToolBarModeProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnQuickAccessToolBarModeChanged(e)));
    // Fires when the QuickAccessToolBar control instance is replaced; content changes go through
    // the handler two lines up instead.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<RibbonQuickAccessToolBar>) QuickAccessToolBarProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnQuickAccessToolBarPropertyChanged(e)));
    // Same split as the quick access toolbar: replacing the toolbar control goes to
    // OnTabRowToolBarPropertyChanged.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<RibbonTabRowToolBar>) TabRowToolBarProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnTabRowToolBarPropertyChanged(e)));
    // Content changes rebuild the tab row toolbar through UpdateTabRowToolBar, without the event
    // args.
    AvaloniaObjectExtensions.AddClassHandler<Ribbon>((IObservable<AvaloniaPropertyChangedEventArgs>)((AvaloniaProperty<object>) TabRowToolBarContentProperty).Changed, (Action<Ribbon, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateTabRowToolBar()));
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="Ribbon" /> class.
  /// </summary>
  public Ribbon()
  {
    // Called first, before any command, property value or event subscription is set up on the new
    // instance.
    QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense((object) this);
    // The options button command runs OptionsButtonClickCommandExecute with the command parameter.
    this.OptionsButtonClickCommand = (ICommand) new DelegateCommand<object?>(new Action<object>(this.OptionsButtonClickCommandExecute));
    // The clear-footer command is stored in a backing field rather than assigned to
    // ClearFooterCommand directly.
    this.clearFooterCommand = (ICommand) new DelegateCommand<object>(new Action<object>(this.ExecuteClearFooterContent));
    // Gives each ribbon its own collection instead of a registered default that would be shared
    // across all instances. SetCurrentValue keeps the value at its current priority, so a later
    // binding or style still replaces it. Because the class handlers are already attached, this
    // also runs OnContextualTabGroupsChanged once, with a null old value.
    this.SetCurrentValue<IList>(ContextualTabGroupsProperty, (IList) new ObservableCollection<object>());
    // Registers the ribbon as the root bar control on itself through BarControlService.
    BarControlService.SetRootBarControl((Control) this, (IRootBarControl) this);
    // HandleContainerPrepared runs each time the items control prepares a container for a tab
    // item.
    this.ContainerPrepared += new EventHandler<ContainerPreparedEventArgs>(this.HandleContainerPrepared);
    // Context menu requests on the ribbon are routed to OnNotifyContextRequested.
    this.ContextRequested += new EventHandler<ContextRequestedEventArgs>(this.OnNotifyContextRequested);
    ((ItemsSourceView) this.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(this.HandleItemsCollectionChanged);
    // Selection changes among tab items go to HandleSelectionChanged; the items collection handler
    // on the line above is attached first.
    this.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(this.HandleSelectionChanged);
    // Direct plus Bubble means the handler receives bring-into-view requests raised on the ribbon
    // itself as well as those bubbling up from descendants; handled events are not delivered
    // because handledEventsToo is left false.
    this.AddHandler(RequestBringIntoViewEvent, new EventHandler<RequestBringIntoViewEventArgs>(this.HandleRequestBringIntoView), RoutingStrategies.Direct | RoutingStrategies.Bubble);
  }

  (bool, IInputElement?) ICustomKeyboardNavigation.GetNext(
    IInputElement element,
    NavigationDirection direction)
  {
    // Stays null unless a target is found, and a null result is returned as not handled, so
    // default navigation takes over.
    IInputElement? inputElement = null;
    // Elements that are not visuals get no custom handling and fall through to default navigation.
    if (element is Visual elementVisual)
    {
      // By default navigation is scoped to the ribbon.
      Visual visual = this;
      // Finds the popup root containing the focused element, if any, excluding the element itself.
      PopupRoot? popupRoot = elementVisual.FindAncestorOfType<PopupRoot>(false);
      // When focus is inside a popup, the popup root becomes the scope, so navigation cycles
      // within the popup instead of jumping back to the ribbon.
      if (popupRoot != null)
        visual = popupRoot;
      // Computes the candidate next element within the chosen scope.
      inputElement = KeyboardNavigationHelper.GetNext(element, direction, visual);
      // If the move would enter the tab header row from outside it, focus is redirected to the
      // selected tab's header. For example, with the third tab selected and focus on a button
      // inside a group, moving back into the header row would otherwise land on the first header;
      // this sends it to the third. Moves that start inside the header row are not redirected. If
      // no container exists for the selected tab, the result becomes null and the move is reported
      // as not handled.
      if (inputElement is Visual nextVisual && this.TabHeaderItemsControl.IsVisualAncestorOf(nextVisual) && !this.TabHeaderItemsControl.IsVisualAncestorOf(elementVisual) && this.SelectedTabItem != null)
        inputElement = this.TabHeaderItemsControl?.ContainerFromItem(this.SelectedTabItem);
    }
    // The flag tells the navigation system whether this method supplied the target.
    return (inputElement != null, inputElement);
  }

  /// <summary>
  /// Plays a confirm animation on the items presenter: it starts 10 units to the left with opacity
  /// 0 and ends at offset 0 with opacity 1.
  /// </summary>
  private void AnimateConfirm()
  {
    // The panel is reached through ItemsPanelRoot, and its visual parent must be the
    // ItemsPresenter to animate.
    global::Avalonia.Controls.Panel? itemsPanelRoot = this.ItemsPanelRoot;
    // ItemsPanelRoot is null before the template has produced a panel, in which case the presenter
    // is null too.
    ItemsPresenter? parent = itemsPanelRoot != null ? itemsPanelRoot.GetVisualParent<ItemsPresenter>() : (ItemsPresenter?) null;
    // With no presenter there is nothing to animate, so the method returns without running
    // anything.
    if (parent == null)
      return;
    // Animates only when animation is enabled and the ribbon is loaded; otherwise the same setters
    // run with the instant duration and no easing, so the presenter still ends at offset 0 and
    // opacity 1.
    bool runAnimation = this.IsAnimationEnabled && this.IsLoaded;
    // The first setter array gives the starting values and the second the end values; duration and
    // easing come from the shared AnimationSettings instance, using its standard exit values when
    // animating.
    this._tabItemsSwitchRunner.RunAsync((Control) parent, new Setter[2]
    {
      new Setter(global::Avalonia.Media.TranslateTransform.XProperty, (object) -10.0),
      new Setter(global::Avalonia.Visual.OpacityProperty, (object) 0.0)
    }, new Setter[2]
    {
      new Setter(global::Avalonia.Media.TranslateTransform.XProperty, (object) 0.0),
      new Setter(global::Avalonia.Visual.OpacityProperty, (object) 1.0)
    }, new TimeSpan?(runAnimation ? AnimationSettings.Instance.StandardExitDuration : AnimationSettings.Instance.InstantDuration), runAnimation ? AnimationSettings.Instance.StandardExitEasing : (Easing?) null);
  }

  /// <summary>
  /// Internal entry point that asks the tab header control to arrange its selection element with
  /// true passed as the argument.
  /// </summary>
  internal void AnimateTabSelectionIndicator()
  {
    // Does nothing when TabHeaderItemsControl is null, for example before the template is applied.
    this.TabHeaderItemsControl?.ArrangeSelectionElement(true);
  }
}
