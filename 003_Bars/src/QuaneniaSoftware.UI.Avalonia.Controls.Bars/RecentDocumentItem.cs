namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using System.ComponentModel;
using System.IO;
using Automation.Peers;
using Input;
using System.Windows.Input;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.Properties.Bars;
using Primitives;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.VisualTree;
using global::Avalonia.Styling;

/// <summary>
/// Represents a recently used document that can be activated in a <see cref="Button"/>.
/// </summary>
public class RecentDocumentItem : Button {
  /// <summary>
  /// Created on the first read of TogglePinCommand and reused after that.
  /// </summary>
  private ICommand togglePinCommand;

  // Public Static Properties

  /// <summary>
  /// Identifies the <see cref="Description"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<string> DescriptionProperty = AvaloniaProperty.Register<RecentDocumentItem, string>("Description", defaultValue: null);

  /// <summary>
  /// Identifies the <see cref="DocumentName"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<string> DocumentNameProperty = AvaloniaProperty.Register<RecentDocumentItem, string>("DocumentName", defaultValue: null, coerce: static (AvaloniaObject obj, string b) =>
  {
    // The coerce callback only applies to RecentDocumentItem owners; any other owner gets the
    // value back unchanged.
    var thisObj = obj as RecentDocumentItem;
    if (thisObj is null)
      return b;

    // A name that was set explicitly always wins. A name is derived from Location only while
    // DocumentName is null.
    if (b != null)
      return b;

    // If the Location cannot be turned into a name, either caught exception falls through and
    // leaves the name null, so nothing is thrown from inside property coercion.
    try {
      if (thisObj.Location is { } location) {
        // Covers absolute paths
        if (location.IsAbsoluteUri)
          return Path.GetFileName(location.LocalPath);

        // Covers relative paths
        return location.ToString();
      }
    }
    catch (ArgumentException) { }
    catch (InvalidOperationException) { }

    // Still null here, because an explicit value already returned earlier.
    return b;
  });

  /// <summary>
  /// Identifies the <see cref="IsPinned"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<bool> IsPinnedProperty = AvaloniaProperty.Register<RecentDocumentItem, bool>("IsPinned", defaultValue: false);

  /// <summary>
  /// Identifies the <see cref="KeyTipText"/> attached property.
  /// </summary>
  public static readonly StyledProperty<string> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RecentDocumentItem>();

  /// <summary>
  /// Identifies the <see cref="LargeIcon"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<object> LargeIconProperty = AvaloniaProperty.Register<RecentDocumentItem, object>("LargeIcon", defaultValue: null);

  /// <summary>
  /// Identifies the <see cref="LastOpenedDateTime"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<DateTime> LastOpenedDateTimeProperty = AvaloniaProperty.Register<RecentDocumentItem, DateTime>("LastOpenedDateTime", DateTime.Now);

  /// <summary>
  /// Identifies the <see cref="Location"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<Uri> LocationProperty = AvaloniaProperty.Register<RecentDocumentItem, Uri>("Location");

  /// <summary>
  /// Identifies the <see cref="PinButtonTheme"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<ControlTheme> PinButtonThemeProperty = AvaloniaProperty.Register<RecentDocumentItem, ControlTheme>("PinButtonTheme");

  /// <summary>
  /// Identifies the <see cref="SmallIcon"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<object> SmallIconProperty = AvaloniaProperty.Register<RecentDocumentItem, object>("SmallIcon", defaultValue: null);

  // Constructors

  static RecentDocumentItem() {
    // DocumentName coercion reads Location, so it has to run again whenever Location changes.
    // Without this, a derived name would go stale. An explicitly set name is not affected, because
    // coercion only replaces null.
    LocationProperty.Changed.AddClassHandler<RecentDocumentItem>((x, e) => x.CoerceValue(DocumentNameProperty));
    // The item listens for bubbled events as well as direct ones, so it also receives key tip
    // events raised by its descendants. Both handlers therefore act only when the event's Source
    // is this item.
    KeyTipService.KeyTipInvokedEvent.AddClassHandler<RecentDocumentItem>((x, e) => x.OnKeyTipInvoked(e), RoutingStrategies.Direct | RoutingStrategies.Bubble);
    KeyTipService.KeyTipOpeningEvent.AddClassHandler<RecentDocumentItem>((x, e) => x.OnKeyTipOpening(e), RoutingStrategies.Direct | RoutingStrategies.Bubble);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="RecentDocumentItem"/> class.
  /// </summary>
  public RecentDocumentItem() : base() {
    this.ContextRequested += OnContextRequested;
  }

  // Internal Methods

  internal MenuFlyout GetRecentDocumentItemContextMenu(IRootBarControl rootBarControl) {
    // The menu is rebuilt on every request. The Pin/Unpin label reflects IsPinned at build time,
    // and both items share this item's CommandParameter.
    var contextMenu = MenuHelper.CreateBarMenuFlyout(rootBarControl);
    var menuItem = MenuHelper.CreateBarMenuItem("OpenRecentDocument", SR.GetString(SRName.UIRecentDocumentItemMenuItemOpenText), this.Command, this.CommandParameter);
    menuItem.IsInputGestureTextVisible = false;
    contextMenu.Items.Add(menuItem);
    menuItem = MenuHelper.CreateBarMenuItem(this.IsPinned ? "UnpinRecentDocument" : "PinRecentDocument", SR.GetString(this.IsPinned ? SRName.UIRecentDocumentItemMenuItemUnpinText : SRName.UIRecentDocumentItemMenuItemPinText), this.TogglePinCommand, this.CommandParameter);
    contextMenu.Items.Add(menuItem);

    // Under a Ribbon, menu-opening handlers may replace the menu or cancel it. A false result or a
    // null replacement yields null, and then no menu is shown. Any other root control gets the
    // default menu.
    if (rootBarControl is Ribbon ribbon) {
      if (ribbon.RaiseMenuOpeningEvent(BarMenuKind.RecentDocumentItemContextMenu, contextMenu, this, out MenuFlyout menu) && menu != null)
        return menu;
      return null;
    }
    return contextMenu;
  }

  // Private Methods

  private void OnContextRequested(object sender, ContextRequestedEventArgs e) {
    // Another handler has already dealt with this request, so no second menu is opened.
    if (e.Handled) {
      return;
    }

    // If no IRootBarControl is an ancestor, the enclosing RibbonBackstage's Ribbon is used.
    // rootBarControl can still end up null.
    IRootBarControl rootBarControl = this.FindAncestorOfType<IRootBarControl>() ?? // Line break fix
                (this.FindAncestorOfType<RibbonBackstage>() is { } ribbonBackstage ?
      ribbonBackstage.Ribbon : null);

    if (GetRecentDocumentItemContextMenu(rootBarControl) is { } recentDocumentItemContextMenu) {
      recentDocumentItemContextMenu.ShowAt(this, true);
    }
  }

  // Protected Methods

  /// <summary>
  /// Raises the <see cref="KeyTipService.KeyTipInvokedEvent"/> attached event.
  /// </summary>
  /// <param name="e">Event arguments.</param>
  protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
    // Bubbled key tips from descendants reach this handler too. Only a key tip that targets this
    // item acts as a click.
    if (e.Source == this) {
      e.Handled = true;
      e.CanRestoreFocus = true;
      OnClick();
    }
  }

  /// <summary>
  /// Raises the <see cref="KeyTipService.KeyTipOpeningEvent"/> attached event.
  /// </summary>
  /// <param name="e">Event arguments.</param>
  protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
    if (e.Source == this) {
      e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
      // The key tip sits 32 units to the right of the item's left edge, aligned with its top.
      e.HorizontalOffset = 32;
      e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetTop;
    }
  }

  /// <inheritdoc/>
  protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
    base.OnPropertyChanged(change);

    // Pinning and the last-opened time both affect the owning RecentDocumentControl, so it is
    // asked to refresh. Nothing happens when the item is not a container inside such a control.
    if (change.Property == IsPinnedProperty ||
            change.Property == LastOpenedDateTimeProperty) {
      ItemsControl.ItemsControlFromItemContainer(this)?.FindAncestorOfType<RecentDocumentControl>(true)?.Refresh();
    }
  }

  // Public Properties

  /// <summary>
  /// Gets or sets the description of the document.
  /// </summary>
  public string Description {
    get => GetValue<string>(DescriptionProperty);
    set => SetValue(DescriptionProperty, value);
  }

  /// <summary>
  /// Gets or sets the name of the document.
  /// </summary>
  public string DocumentName {
    get => GetValue<string>(DocumentNameProperty);
    set => SetValue(DocumentNameProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the document is pinned.
  /// </summary>
  public bool IsPinned {
    get => GetValue<bool>(IsPinnedProperty);
    set => SetValue(IsPinnedProperty, value);
  }

  /// <summary>
  /// Gets or sets the key tip text.
  /// </summary>
  public string KeyTipText {
    get => GetValue<string>(KeyTipTextProperty);
    set => SetValue(KeyTipTextProperty, value);
  }

  /// <summary>
  /// Gets or sets <see cref="object"/> to use as a large icon.
  /// </summary>
  public object LargeIcon {
    get => GetValue<object>(LargeIconProperty);
    set => SetValue(LargeIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the date and time the document was last opened.
  /// </summary>
  public DateTime LastOpenedDateTime {
    get => GetValue<DateTime>(LastOpenedDateTimeProperty);
    set => SetValue(LastOpenedDateTimeProperty, value);
  }

  /// <summary>
  /// Gets or sets the location of the document.
  /// </summary>
  public Uri Location {
    get => GetValue<Uri>(LocationProperty);
    set => SetValue(LocationProperty, value);
  }

  /// <summary>
  /// Gets or sets the <see cref="ControlTheme"/> for pin buttons.
  /// </summary>
  public ControlTheme PinButtonTheme {
    get => GetValue<ControlTheme>(PinButtonThemeProperty);
    set => SetValue(PinButtonThemeProperty, value);
  }

  /// <summary>
  /// Gets or sets <see cref="object"/> to use as a small icon.
  /// </summary>
  public object SmallIcon {
    get => GetValue<object>(SmallIconProperty);
    set => SetValue(SmallIconProperty, value);
  }

  /// <summary>
  /// Gets the command that toggles the pinned state.
  /// </summary>
  public ICommand TogglePinCommand
    => togglePinCommand ??= new DelegateCommand<object>(param => TogglePin());

  // Public Methods

  /// <summary>
  /// Notifies the parent <see cref="RecentDocumentControl"/> that the document was opened.
  /// </summary>
  public void NotifyDocumentOpened(DateTime? lastOpenedDateTime = null) =>
                SetCurrentValue(LastOpenedDateTimeProperty, lastOpenedDateTime ?? DateTime.Now);

  /// <summary>
  /// Toggles the pinned state.
  /// </summary>
  public void TogglePin()
    => SetCurrentValue(IsPinnedProperty, !IsPinned);

  /// <inheritdoc />
  public override string ToString()
    => $"{GetType().FullName}[IsPinned='{IsPinned}', LastOpenedDateTime='{LastOpenedDateTime}', Location='{Location}']";

  /// <inheritdoc />
  protected override AutomationPeer OnCreateAutomationPeer()
    => new RecentDocumentItemAutomationPeer(this);
}
