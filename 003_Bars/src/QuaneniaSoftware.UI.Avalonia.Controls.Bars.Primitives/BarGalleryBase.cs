namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
  using global::Avalonia;
  using global::Avalonia.Collections;
  using global::Avalonia.Controls;
  using global::Avalonia.Controls.Primitives;
  using global::Avalonia.Data;
  using global::Avalonia.Input;
  using global::Avalonia.Interactivity;
  using global::Avalonia.LogicalTree;
  using global::Avalonia.Threading;
  using QuaneniaSoftware.Properties.Bars;
  using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
  using QuaneniaSoftware.UI.Avalonia.Data;
  using QuaneniaSoftware.UI.Avalonia.Input;
  using QuaneniaSoftware.Logging;
  using System;
  using System.Linq;
  using System.Windows.Input;

  /// <summary>
  /// Represents the base class for bar galleries.
  /// </summary>
  /// <remarks>This is an abstract class that must be inherited from.</remarks>
  /// <threadsafety level="last">
  /// After first render, this object is a thread-safe read-only store of instance and dependency property values and can be accessed concurrently. All other members other than those on the UI rendering thread are not supported and can cause an <see cref="AssertionException"/> to be thrown.
  /// </threadsafety>
  public abstract class BarGalleryBase : SelectingItemsControl, ICommandSource, ISupportsCoerceLabel {
    private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarGalleryBase));

    /// <summary>
    /// Identifies the <see cref="HighlightedItemChanged"/> routed event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> HighlightedItemChangedEvent = RoutedEvent.Register<BarGalleryBase, RoutedEventArgs>(nameof(HighlightedItemChanged), RoutingStrategies.Bubble);

    /// <summary>
    /// Identifies the <see cref="BetweenPreviewDelay"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<int> BetweenPreviewDelayProperty = AvaloniaProperty.Register<BarGalleryBase, int>(
      nameof(BetweenPreviewDelay),
      defaultValue: 0);

    /// <summary>
    /// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty = BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarGalleryBase>(new StyledPropertyMetadata<bool>(defaultValue: true));

    /// <summary>
    /// Identifies the <see cref="BarGalleryBase.Command"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<ICommand> CommandProperty = AvaloniaProperty.Register<BarGalleryBase, ICommand>(
      nameof(Command),
      enableDataValidation: true);

    /// <summary>
    /// Identifies the <see cref="BarGalleryBase.CommandParameter"/> property.
    /// </summary>
    public static readonly StyledProperty<object?> CommandParameterProperty = AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(CommandParameter));

    /// <summary>
    /// Identifies the <see cref="BarGalleryBase.HighlightedItem"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<object?> HighlightedItemProperty = AvaloniaProperty.Register<BarGalleryBase, object?>(
      nameof(HighlightedItem),
      defaultValue: default);

    /// <summary>
    /// Identifies the <see cref="InitialPreviewDelay"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<int> InitialPreviewDelayProperty = AvaloniaProperty.Register<BarGalleryBase, int>(
      nameof(InitialPreviewDelay),
      300);

    /// <summary>
    /// Identifies the <see cref="IsSelectionSupported"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<bool> IsSelectionSupportedProperty = AvaloniaProperty.Register<BarGalleryBase, bool>(nameof(IsSelectionSupported), true);

    /// <summary>
    /// Identifies the <c>ItemContainerTemplateSelector</c> attached property.
    /// </summary>
    public static readonly StyledProperty<IItemContainerTemplateSelector> ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="ItemSpacing"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<double> ItemSpacingProperty = AvaloniaProperty.Register<BarGalleryBase, double>(nameof(ItemSpacing), defaultValue: 0d);

    /// <summary>
    /// Identifies the <see cref="KeyProperty"/> attached property.
    /// </summary>
    public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="LabelProperty"/> attached property.
    /// </summary>
    public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="LargeIconProperty"/> attached property.
    /// </summary>
    public static readonly StyledProperty<object?> LargeIconProperty = BarControlService.LargeIconProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="MediumIconProperty"/> attached property.
    /// </summary>
    public static readonly StyledProperty<object?> MediumIconProperty = BarControlService.MediumIconProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="MinItemHeight"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<double> MinItemHeightProperty = AvaloniaProperty.Register<BarGalleryBase, double>(nameof(MinItemHeight), defaultValue: 16d);

    /// <summary>
    /// Identifies the <see cref="MinItemWidth"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<double> MinItemWidthProperty = AvaloniaProperty.Register<BarGalleryBase, double>(nameof(MinItemWidth), defaultValue: 16d);

    /// <summary>
    /// Identifies the <see cref="PreviewedItem"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<object?> PreviewedItemProperty = AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(PreviewedItem), defaultValue: default);

    /// <summary>
    /// Identifies the <see cref="SmallIconProperty"/> attached property.
    /// </summary>
    public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="StaysOpenOnClick"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<bool> StaysOpenOnClickProperty = AvaloniaProperty.Register<BarGalleryBase, bool>(nameof(StaysOpenOnClick), false);

    /// <summary>
    /// Identifies the <see cref="TitleProperty"/> property.
    /// </summary>
    public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty.AddOwner<BarGalleryBase>();

    /// <summary>
    /// Identifies the <see cref="UseAccentedItemBorder"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<bool> UseAccentedItemBorderProperty = AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(UseAccentedItemBorder), false);

    /// <summary>
    /// Reentrancy guard for OnHighlightedItemPropertyValueChanged. While it is set, nested
    /// HighlightedItem changes skip container updates, preview scheduling and the
    /// HighlightedItemChanged event.
    /// </summary>
    private bool isInternalCoerceLabelChange;
    private bool isEnabledState = true;
    /// <summary>
    /// The item waiting for the preview timer, which is distinct from the PreviewedItem property.
    /// StopPreviewTimer always resets it to null.
    /// </summary>
    private object? previewedItem;
    private DispatcherTimer? previewTimer;

    /// <summary>
    /// Preview state machine. A highlight from None waits InitialPreviewDelay (WaitingInitial). A
    /// highlight while Previewing waits BetweenPreviewDelay (WaitingBetween). A tick in either wait
    /// state moves to Previewing, or to None when there is no item.
    /// </summary>
    private enum PreviewState {
      None,
      WaitingInitial,
      WaitingBetween,
      Previewing
    };

    private PreviewState previewState = PreviewState.None;

    /// <inheritdoc/>
    static BarGalleryBase() {
      // Override metadata for IsEnabled property
      IsEnabledProperty.OverrideMetadata<BarGalleryBase>(new StyledPropertyMetadata<bool>(defaultValue: true, coerce: (b, c) => ((BarGalleryBase)b).IsEnabledState ? c : false));

      // Setup property change handlers
      CommandProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnCommandPropertyValueChanged(e));
      // HighlightedItem changes drive container highlight flags, preview scheduling and the routed
      // event.
      HighlightedItemProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnHighlightedItemPropertyValueChanged(e));
      IsKeyboardFocusWithinProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnIsKeyboardFocusWithinChanged(e));
      IsSelectionSupportedProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnIsSelectionSupportedPropertyValueChanged(e));
      // Rebuilds containers so existing items are regenerated through the new selector.
      ItemContainerTemplateSelectorProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.RefreshContainers());
      ItemSpacingProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnItemSpacingPropertyValueChanged(e));
      MinItemHeightProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnMinItemHeightPropertyValueChanged(e));
      MinItemWidthProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnMinItemWidthPropertyValueChanged(e));
      PreviewedItemProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnPreviewedItemPropertyValueChanged(e));
      UseAccentedItemBorderProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.UpdateUseAccentedItemBorder());
    }

    /// <summary>
    /// Occurs when the <see cref="HighlightedItem"/> property has changed.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? HighlightedItemChanged {
      add => AddHandler(HighlightedItemChangedEvent, value);
      remove => RemoveHandler(HighlightedItemChangedEvent, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BarGalleryBase"/> class.
    /// </summary>
    protected BarGalleryBase() {
      AssemblyInfo.Instance.ValidateLicense(this);

      // Update IsEnabled state with support for the Command
      SelectionChanged += this.OnSelectionChanged;

      // Access property to ensure default value is coerced
      CoerceValue(KeyProperty);
    }


    // CanExecuteChanged event handler
    void ICommandSource.CanExecuteChanged(object? sender, EventArgs e) => this.OnCommandCanExecuteChanged(sender, e);

    /// <summary>
    /// Gets a value indicating the command user interface (UI) parameter.
    /// </summary>
    /// <value>The command user interface (UI) parameter.</value>
    object? ICommandSource.CommandParameter {
      // Reports the selected item rather than CommandParameter. This matches the argument given to
      // Execute in SelectItemAndExecuteCommand and to CanExecute in UpdateCanExecute.
      get => SelectedItem;
    }

    /// <summary>
    /// Feeds the IsEnabled coercion registered in the static constructor. While this is false,
    /// IsEnabled coerces to false whatever its set value.
    /// </summary>
    private bool IsEnabledState {
      get => isEnabledState;
      set {
        if (isEnabledState != value) {
          // The field is assigned before CoerceValue because the coerce callback reads
          // IsEnabledState.
          isEnabledState = value;
          CoerceValue(IsEnabledProperty);
        }
      }
    }

    /// <summary>
    /// Requests that the item that has mouse or keyboard focus for navigation be highlighted.
    /// </summary>
    /// <param name="item">The item.</param>
    internal void HighlightItem(object? item) {
      // Setting the property runs OnHighlightedItemPropertyValueChanged, which schedules a preview
      // for a non-null item. A null item cancels any preview at once instead of waiting for a
      // tick.
      HighlightedItem = item;
      if (item is null)
        this.ClearPreview();

      // Scroll the highlighted item into view
      else if (ContainerFromItem(item) is BarGalleryItem container)
        container.BringIntoView();
    }

    /// <summary>
    /// Tries to focus the next item based on the specified direction and loop.
    /// </summary>
    /// <param name="direction">The navigation direction.</param>
    /// <param name="canFocusExternal">
    /// <see langword="true"/> if focus of external navigation elements is allowed; otherwise, <see langword="false"/>.
    /// </param>
    internal object? HighlightNextItem(NavigationDirection direction, bool canFocusExternal) {
      // An empty gallery returns null without moving highlight or focus.
      if (Items.Count > 0) {

        // Navigation starts from the highlight, falling back to the selection. Both may be null.
        object? currentItem = HighlightedItem ?? SelectedItem;
        BarGalleryItem? container = currentItem is not null ? ContainerFromItem(currentItem) as BarGalleryItem : null;
        if (container is not null) {

          // Try to get the next element in this control
          if (KeyboardNavigationHelper.GetNext(container, direction, this) is Control nextElement && ItemsControl.ItemsControlFromItemContainer(nextElement) == this) {

            // Get the item or use the container itself
            object? nextItem = ItemFromContainer(nextElement) ?? nextElement;

            // Check if the item is a legit choice
            if (nextItem is not null && Items.Contains(nextItem)) {
              // Spatial keyboard navigation among this gallery's own containers takes priority
              // over the index scan below.
              this.HighlightItem(nextItem);
              return nextItem;
            }
          }

        }

        // Find the next available item
        bool checkForwardElement = direction switch {
          NavigationDirection.Up or NavigationDirection.Left or NavigationDirection.Previous or NavigationDirection.First => false,
          _ => true,
        };
        // When the start item is not in Items, SelectedIndex is used, which may be -1. With -1, a
        // forward search starts at the first item. A backward search falls through to the last
        // item, because Skip(0).LastOrDefault scans the whole list.
        int itemIndex = Items.IndexOf(currentItem);
        if (itemIndex == -1)
          itemIndex = SelectedIndex;

        // Try to highlight the next item
        object? nextItemCandidate = null;
        // Forward order is: the next item after the index, then focus outside the gallery, then
        // wrap to the first item. For example, with 5 items at index 4, nothing follows, so
        // external focus is tried before Take(4) yields item 0. CollectionViewGroup entries are
        // never chosen.
        if (checkForwardElement) {

          // Search for available item after specified index
          if (itemIndex < Items.Count - 1)
            nextItemCandidate = Items.Skip(itemIndex + 1).FirstOrDefault(i => i is not CollectionViewGroup);

          // Search for external focusable items
          if (canFocusExternal && (container is not null || nextItemCandidate is null)) {
            // Only tried when a container was found or no item lies in the direction. If focus
            // moves, null is returned and the highlight is left unchanged.
            TopLevel? topLevel = TopLevel.GetTopLevel(this);
            IInputElement? nextTopLevelElement = topLevel is not null ? KeyboardNavigationHelper.GetNext(this, direction, topLevel) : null;
            if (nextTopLevelElement?.Focus() == true)
              return null;
          }

          // Search for available item before specified index
          if (nextItemCandidate is null && itemIndex > 0)
            nextItemCandidate = Items.Take(itemIndex).FirstOrDefault(i => i is not CollectionViewGroup);

        } else {

          // Search for available item before specified index
          if (itemIndex > 0)
            nextItemCandidate = Items.Take(itemIndex).LastOrDefault(i => i is not CollectionViewGroup);

          // Search for external focusable items
          if (canFocusExternal && (container is not null || nextItemCandidate is null)) {
            // Mirror of the forward case. On success, focus has left the gallery and the highlight
            // is unchanged.
            TopLevel? topLevel = TopLevel.GetTopLevel(this);
            IInputElement? nextTopLevelElement = topLevel is not null ? KeyboardNavigationHelper.GetNext(this, direction, topLevel) : null;
            if (nextTopLevelElement?.Focus() == true)
              return null;
          }

          // Search for available item after specified index
          if (nextItemCandidate is null && itemIndex < Items.Count - 1)
            nextItemCandidate = Items.Skip(itemIndex + 1).LastOrDefault(i => i is not CollectionViewGroup);

        }

        // Check if a legit item was found
        if (nextItemCandidate is not null)
          this.HighlightItem(nextItemCandidate);

        // Null here means no item qualified. The external-focus branches also return null.
        return nextItemCandidate;
      }

      return null;
    }

    /// <summary>
    /// Notifies the control that the specified container has been clicked by the user.
    /// </summary>
    /// <param name="container">The container.</param>
    internal void NotifyItemClick(BarGalleryItem container) {
      // ItemFromContainer may yield null, and null is then selected and passed to the command.
      object? item = ItemFromContainer(container);
      SelectItemAndExecuteCommand(item);
    }

    /// <summary>
    /// Selects the specified item and executes the command.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns><see langword="true"/>: selecting the item commits it, whether or not a command was executed.</returns>
    internal bool SelectItemAndExecuteCommand(object? item) {
      // The selection is set before Execute, so OnSelectionChanged has already refreshed the
      // enabled state. If selection is unsupported, it is reset to null, yet the command still
      // receives the clicked item.
      SelectedItem = item;
      // The command receives the item, not CommandParameter.
      CommandHelper.Invoke(Command, item, CommandOperation.Execute);
      // Always true, whether or not a command ran.
      return true;
    }

    // Handle CanExecuteChanged event
    private void OnCommandCanExecuteChanged(object? sender, EventArgs e) {
      this.UpdateCanExecute();
    }

    // Handle Command property change
    private void OnCommandPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
      // CanExecuteChanged is only rewired while attached. OnAttachedToLogicalTree and
      // OnDetachedFromLogicalTree subscribe and unsubscribe at attachment changes, so the
      // subscription count stays balanced.
      if (((ILogical)this).IsAttachedToLogicalTree) {
        (ICommand? oldCommand, ICommand? newCommand) = e.GetOldAndNewValue<ICommand?>();

        // Handle CanExecuteChanged event
        if (oldCommand is not null)
          oldCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
        if (newCommand is not null)
          newCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
      }

      // Update the command state
      this.UpdateCanExecute();

      // Coerce the ScreenTip property
      ScreenTipService.RequestCoerceToolTipPropertyValue(this);

      // Coerce the Label property
      BarControlService.RequestCoerceLabelPropertyValue(this);

      // Coerce the KeyTip text if supported
      if (this is ISupportsCoerceKeyTipText)
        KeyTipService.RequestCoerceKeyTipTextPropertyValue(this);
    }

    // Handle HighlightedItemProperty change
    private void OnHighlightedItemPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
      // Nested changes raised while handling a highlight change are ignored here.
      if (!isInternalCoerceLabelChange) {

        object? oldHighlightedItem = e.OldValue;
        object? newHighlightedItem = e.NewValue;
        try {
          isInternalCoerceLabelChange = true;
          // Either container may be null when its item is null or has no realized container. Those
          // items get no HasHighlight update.
          BarGalleryItem? oldContainer = oldHighlightedItem is not null ? ContainerFromItem(oldHighlightedItem) as BarGalleryItem : null;
          BarGalleryItem? newContainer = newHighlightedItem is not null ? ContainerFromItem(newHighlightedItem) as BarGalleryItem : null;
          if (oldContainer is not null)
            oldContainer.HasHighlight = false;
          if (newContainer is not null)
            newContainer.HasHighlight = true;
          // A null highlight does not clear the preview here. HighlightItem and the other callers
          // of ClearPreview do that.
          this.UpdatePreviewForHighlightedItem(newHighlightedItem);
        }
        finally {
          // The flag is reset before the event is raised, so handlers that change HighlightedItem
          // are processed normally.
          isInternalCoerceLabelChange = false;
        }

        // Raise the event
        this.OnHighlightedItemChanged();
      }
    }

    // Handle IsSelectionSupported change
    private void OnIsSelectionSupportedPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
      // Turning selection off drops the current selection. Turning it back on restores nothing.
      if (e.NewValue is bool newValue && newValue == false)
        SelectedItem = null;
    }

    // Handle PreviewedItem property change
    private void OnPreviewedItemPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
      // The old item's preview is always cancelled before the new one is previewed. Setting the
      // property to null only cancels.
      object? oldItem = e.OldValue;
      object? newItem = e.NewValue;
      if (oldItem is not null)
        CommandHelper.Invoke(Command, oldItem, CommandOperation.CancelPreview);
      if (newItem is not null)
        CommandHelper.Invoke(Command, newItem, CommandOperation.Preview);
    }

    // The preview timer tick handler
    private void OnPreviewTimerTick(object? sender, EventArgs e) {
      // StopPreviewTimer resets previewedItem, so the item is captured first. The state becomes
      // Previewing only when there is an item to preview.
      switch (this.previewState) {
        case PreviewState.WaitingInitial:
        case PreviewState.WaitingBetween:
          // Falls back to the current highlight when the pending item was already cleared.
          object? item = previewedItem ?? HighlightedItem;
          this.StopPreviewTimer(item is not null ? PreviewState.Previewing : PreviewState.None);
          PreviewedItem = item;
          break;

        default:
          // A tick in any other state only stops the timer. Passing null leaves the state
          // unchanged.
          this.StopPreviewTimer(null);
          break;
      }
    }

    // Handle SelectionChanged event
    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) {
      // Make sure this event is from a top-level event, not from a child item
      if (e.Source != this)
        return;

      // Cancel any changes if the selection is not supported
      if (!IsSelectionSupported && SelectedItem is not null) {
        // This raises SelectionChanged again. That nested call finds SelectedItem null and only
        // updates the enabled state.
        SelectedItem = null;
      }

      // Update the command state
      this.UpdateCanExecute();
    }

    // Updates the UseAccentedItemBorder property value throughout the gallery
    private void UpdateUseAccentedItemBorder() {

      // Update item values
      BarsHelper.TransferPropertyValueToItemsControlChildren<BarGalleryItem>(this, BarGalleryItem.UseAccentedBorderProperty, this.GetUseAccentedItemBorder);
    }

    // Starts the preview delay for the newly highlighted item
    private void UpdatePreviewForHighlightedItem(object? item) {
      // A null item leaves both the state and the timer untouched.
      if (item is null)
        return;

      // In a Waiting state, only the pending item is swapped and the timer keeps its deadline. For
      // example, with the 300 ms initial delay, highlighting A and then B 200 ms later previews B
      // at 300 ms.
      previewedItem = item;
      switch (this.previewState) {
        case PreviewState.None:
          this.StartPreviewTimer(PreviewState.WaitingInitial);
          break;

        case PreviewState.Previewing:
          this.StartPreviewTimer(PreviewState.WaitingBetween);
          break;
      }
    }

    // Restarts the initial preview delay while the pointer keeps moving
    private void RestartInitialPreviewDelay() {
      // Each pointer move during the initial wait pushes the first preview back a full
      // InitialPreviewDelay, so it fires only once the pointer rests. The between-preview delay is
      // not extended.
      if (this.previewState == PreviewState.WaitingInitial)
        this.StartPreviewTimer(PreviewState.WaitingInitial);
    }

    // Stores the preview state and restarts the timer
    private void StartPreviewTimer(PreviewState state) {
      // The timer is created lazily and reused, so the Tick handler is attached exactly once.
      if (previewTimer == null) {
        previewTimer = new DispatcherTimer();
        previewTimer.Tick += this.OnPreviewTimerTick;
      } else if (previewTimer.IsEnabled) {
        previewTimer.Stop();
      }

      // Store state
      this.previewState = state;

      // Restart the timer
      int delay = state == PreviewState.WaitingInitial ? InitialPreviewDelay : BetweenPreviewDelay;
      // Zero or negative delays are clamped to 1 ms. For example, the default BetweenPreviewDelay
      // of 0 becomes 1 ms.
      previewTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, delay));
      previewTimer.Start();
    }

    // Clears the preview
    private void ClearPreview() {
      // The timer is stopped first so no tick can re-set PreviewedItem. Clearing the property then
      // sends CancelPreview for the previewed item.
      this.StopPreviewTimer(PreviewState.None);
      PreviewedItem = default;
    }

    // Stops the timer and optionally stores the preview state
    private void StopPreviewTimer(PreviewState? state) {
      // The pending item is dropped even when state is null.
      previewedItem = null;
      if (state.HasValue)
        this.previewState = state.Value;
      if (previewTimer?.IsEnabled == true)
        previewTimer.Stop();
    }

    // Updates the enabled state from the command
    private void UpdateCanExecute() {
      // Without a command the gallery is enabled. With one, CanExecute receives the selected item,
      // which may be null.
      IsEnabledState = (Command is not null) switch
      {
        true => CommandHelper.CanExecute(Command, SelectedItem),
        _ => true,
      };
    }

    /// <summary>
    /// Updates the <see cref="HighlightedItem"/> property to the specified container's item if <paramref name="isHighlighted"/> is <see langword="true"/>; otherwise, sets
    /// <see cref="HighlightedItem"/> to <see langword="null"/> if the highlighted item is the item of the specified container.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="isHighlighted">
    /// <see langword="true"/> if the container is highlighted; otherwise, <see langword="false"/>.
    /// </param>
    internal void UpdateHighlightedItem(BarGalleryItem container, bool isHighlighted) {
      // An un-highlight only clears HighlightedItem when it still matches this container's item,
      // so a late notice from an old container does not wipe a newer highlight.
      object? item = ItemFromContainer(container);
      if (isHighlighted)
        HighlightedItem = item;
      else if (HighlightedItem == item)
        HighlightedItem = null;
    }

    /// <summary>
    /// Gets or sets the delay between previews of items that scroll beneath the mouse cursor.
    /// </summary>
    /// <value>The delay between previews of items that scroll beneath the mouse cursor.</value>
    public int BetweenPreviewDelay {
      get => GetValue(BetweenPreviewDelayProperty);
      set => SetValue(BetweenPreviewDelayProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the item can be cloned to the
    /// <see cref="RibbonQuickAccessToolBar"/> within a Ribbon control.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if the item can be cloned to the <see cref="RibbonQuickAccessToolBar"/>
    /// within a Ribbon control; otherwise, <see langword="false"/>. The default is <see langword="true"/>.
    /// </value>
    public bool CanCloneToRibbonQuickAccessToolBar {
      get => GetValue(CanCloneToRibbonQuickAccessToolBarProperty);
      set => SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether mouse move events should stop the previewing of the highlighted item.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if mouse move events should stop the previewing of the highlighted item; otherwise <see langword="false"/>.
    /// </value>
    protected virtual bool CanStopPreviewingOnMouseLeave => true;

    /// <inheritdoc/>
    protected override void ClearContainerForItemOverride(Control container) {
      // Also drops the highlight when it belongs to this container's item.
      BarsHelper.ClearCommonParentElementPropertyBindings(container);
      if (container is BarGalleryItem barGalleryItem)
        UpdateHighlightedItem(barGalleryItem, false);
      base.ClearContainerForItemOverride(container);
    }

    /// <summary>
    /// Gets or sets the command to invoke when this button is activated.
    /// </summary>
    /// <value>The command to invoke when this button is activated.</value>
    public ICommand? Command {
      get => GetValue(CommandProperty);
      set => SetValue(CommandProperty, value);
    }

    /// <summary>
    /// Gets or sets a user defined parameter to pass to the <see cref="Command"/> property.
    /// </summary>
    /// <value>The parameter for the command to pass.</value>
    public object? CommandParameter {
      get => GetValue(CommandParameterProperty);
      set => SetValue(CommandParameterProperty, value);
    }

    /// <inheritdoc/>
    protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
      // If there is no selector, or it yields no Control, a default BarGalleryItem is created.
      IItemContainerTemplateSelector? selector = BarControlService.GetItemContainerTemplateSelector(this);
      if (selector is not null && BarsHelper.CreateItemsControlContainer(selector, this, item) is Control container)
        return container;

      return new BarGalleryItem();
    }

    /// <summary>
    /// Gets the highlighted item.
    /// </summary>
    /// <value>The highlighted item.</value>
    public object? HighlightedItem {
      get => GetValue(HighlightedItemProperty);
      private set => SetValue(HighlightedItemProperty, value);
    }

    /// <summary>
    /// Gets or sets the delay before the first preview of items that scroll beneath the mouse cursor.
    /// </summary>
    /// <value>The delay before the first preview of items that scroll beneath the mouse cursor.</value>
    public int InitialPreviewDelay {
      get => GetValue(InitialPreviewDelayProperty);
      set => SetValue(InitialPreviewDelayProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to support selection.
    /// </summary>
    /// <value>
    /// <see langword="true"/> to support selection; otherwise, <see langword="false"/> to not support selection.
    /// The default is <see langword="true"/>.
    /// </value>
    public bool IsSelectionSupported {
      get => GetValue(IsSelectionSupportedProperty);
      set => SetValue(IsSelectionSupportedProperty, value);
    }

    /// <summary>
    /// Gets or sets the amount of vertical and horizontal space between each group of items.
    /// </summary>
    /// <value>The amount of vertical and horizontal space between each group of items.</value>
    public double ItemSpacing {
      get => GetValue(ItemSpacingProperty);
      set => SetValue(ItemSpacingProperty, value);
    }

    /// <summary>
    /// Gets or sets a unique key.
    /// </summary>
    /// <value>The unique key.</value>
    public string? Key {
      get => GetValue(KeyProperty);
      set => SetValue(KeyProperty, value);
    }

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    /// <value>The label.</value>
    public string? Label {
      get => GetValue(LabelProperty);
      set => SetValue(LabelProperty, value);
    }

    /// <summary>
    /// Gets or sets the large icon.
    /// </summary>
    /// <value>The large icon.</value>
    public object? LargeIcon {
      get => GetValue(LargeIconProperty);
      set => SetValue(LargeIconProperty, value);
    }

    /// <summary>
    /// Gets or sets the medium icon.
    /// </summary>
    /// <value>The medium icon.</value>
    public object? MediumIcon {
      get => GetValue(MediumIconProperty);
      set => SetValue(MediumIconProperty, value);
    }

    /// <summary>
    /// Gets or sets the minimum height of each item.
    /// </summary>
    /// <value>The minimum height of each item.</value>
    public double MinItemHeight {
      get => GetValue(MinItemHeightProperty);
      set => SetValue(MinItemHeightProperty, value);
    }

    /// <summary>
    /// Gets or sets the minimum width of each item.
    /// </summary>
    /// <value>The minimum width of each item.</value>
    public double MinItemWidth {
      get => GetValue(MinItemWidthProperty);
      set => SetValue(MinItemWidthProperty, value);
    }

    /// <inheritdoc/>
    protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {

      // Visual items act as their own containers and get no recycle key.
      if (item is Visual) {
        recycleKey = null;
        return false;
      }

      recycleKey = DefaultRecycleKey;
      return true;
    }

    /// <inheritdoc/>
    protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
      base.OnAttachedToLogicalTree(e);

      // Update the command state
      if (Command is not null) {
        // Pairs with the unsubscription in OnDetachedFromLogicalTree. The command state is also
        // re-read, since it may have changed while detached.
        Command.CanExecuteChanged += this.OnCommandCanExecuteChanged;
        this.UpdateCanExecute();
      }
    }

    /// <inheritdoc/>
    protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
      base.OnDetachedFromLogicalTree(e);

      // Update the command state
      if (Command is not null)
        Command.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
    }

    /// <inheritdoc/>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
      // The timer is stopped before detaching so a later tick cannot set PreviewedItem or invoke
      // Preview on the command.
      this.ClearPreview();
      HighlightedItem = null;

      base.OnDetachedFromVisualTree(e);
    }

    /// <summary>
    /// Raises the <see cref="HighlightedItemChanged"/> event.
    /// </summary>
    protected virtual void OnHighlightedItemChanged() {
      // Raised with this gallery as the source; it bubbles to ancestors.
      RaiseEvent(new RoutedEventArgs {
        RoutedEvent = HighlightedItemChangedEvent,
        Source = this,
      });
    }

    /// <inheritdoc/>
    protected virtual void OnIsKeyboardFocusWithinChanged(AvaloniaPropertyChangedEventArgs e) {
      // Clear highlighting if not focused anymore
      if (false.Equals(e.NewValue))
        this.ClearPreview();
    }

    /// <summary>
    /// Handles when the <see cref="ItemSpacing"/> property value changes.
    /// </summary>
    /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnItemSpacingPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) { }

    /// <summary>
    /// Handles when the <see cref="MinItemHeight"/> property value changes.
    /// </summary>
    /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnMinItemHeightPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) { }

    /// <summary>
    /// Handles when the <see cref="MinItemWidth"/> property value changes.
    /// </summary>
    /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnMinItemWidthPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) { }

    /// <inheritdoc/>
    protected override void OnPointerExited(PointerEventArgs e) {
      // Subclasses can override CanStopPreviewingOnMouseLeave to keep the preview after the
      // pointer leaves.
      base.OnPointerExited(e);

      // Clear the preview if the mouse cursor moves outside of the gallery
      if (this.CanStopPreviewingOnMouseLeave)
        this.ClearPreview();
    }

    /// <inheritdoc/>
    protected override void OnPointerMoved(PointerEventArgs e) {
      base.OnPointerMoved(e);
      // Keeps postponing the first preview while the pointer moves.
      this.RestartInitialPreviewDelay();
    }

    /// <inheritdoc/>
    protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
      BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
      // New containers take the current value. Later changes reach existing containers through
      // UpdateUseAccentedItemBorder.
      BarsHelper.TransferPropertyValueToControlChild<BarGalleryItem>(container, BarGalleryItem.UseAccentedBorderProperty, UseAccentedItemBorder);
      base.PrepareContainerForItemOverride(container, item, index);
    }

    /// <summary>
    /// Gets the item that is being previewed.
    /// </summary>
    /// <value>The item that is being previewed.</value>
    public object? PreviewedItem {
      get => GetValue(PreviewedItemProperty);
      private set => SetValue(PreviewedItemProperty, value);
    }

    /// <summary>
    /// Requests that the selected item be scrolled into view and optionally focused.
    /// </summary>
    /// <param name="canFocus">
    /// <see langword="true"/> if focus should be set on the scrolled item; otherwise, <see langword="false"/>.
    /// </param>
    public void ScrollToSelectedItem(bool canFocus) {
      object? selectedItem = SelectedItem;
      // Only items with a realized BarGalleryItem container are scrolled or focused. Otherwise
      // nothing happens.
      if (selectedItem is not null && ContainerFromItem(selectedItem) is BarGalleryItem container) {
        container.BringIntoView();
        if (canFocus)
          container.Focus();
      }
    }

    /// <summary>
    /// Gets or sets the small icon.
    /// </summary>
    /// <value>The small icon.</value>
    public object? SmallIcon {
      get => GetValue(SmallIconProperty);
      set => SetValue(SmallIconProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the gallery should stay open after an item is selected by the user through a mouse click.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if the gallery should stay open after an item is selected by the user through a mouse click; otherwise, <see langword="
    /// false"/>.
    /// The default is <see langword="false"/>.
    /// </value>
    public bool StaysOpenOnClick {
      get => GetValue(StaysOpenOnClickProperty);
      set => SetValue(StaysOpenOnClickProperty, value);
    }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    public string? Title {
      get => GetValue(TitleProperty);
      set => SetValue(TitleProperty, value);
    }

    /// <inheritdoc/>
    public override string ToString() => $"{this.GetType().FullName}[Label='{Label}', Items.Count={Items.Count}]";

    /// <summary>
    /// Gets or sets a value indicating whether items use an accented border.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if items use an accented border; otherwise, <see langword="false"/>.
    /// The default is <see langword="false"/>.
    /// </value>
    public bool UseAccentedItemBorder {
      get => GetValue(UseAccentedItemBorderProperty);
      set => SetValue(UseAccentedItemBorderProperty, value);
    }

    /// <summary>
    /// Gets the value to transfer to the accented border property of the specified item.
    /// </summary>
    /// <param name="b">The <see cref="BarGalleryItem"/>.</param>
    private object GetUseAccentedItemBorder(BarGalleryItem b) => UseAccentedItemBorder;
  }
}
