namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using global::Avalonia.VisualTree;
using System;
using System.ComponentModel;

/// <summary>
/// Represents an item within a <see cref="BarGalleryBase"/>.
/// </summary>
[PseudoClasses(":pressed")]
[PseudoClasses(":label-visible")]
[PseudoClasses(":selected")]
[PseudoClasses(":highlighted")]
[ToolboxItem(false)]
public class BarGalleryItem : ContentControl {

	/// <summary>
	/// Identifies the <see cref="HasHighlight"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasHighlightProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(
			nameof(HasHighlight),
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Identifies the <see cref="IsHighlighted"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsHighlightedProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(
			nameof(IsHighlighted),
			coerce: (b, c) => ((BarGalleryItem)b).HasHighlight ? true : c,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Identifies the <see cref="IsPressed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsPressedProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(
			nameof(IsPressed),
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Identifies the <see cref="IsSelected"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty =
		SelectingItemsControl.IsSelectedProperty.AddOwner<BarGalleryItem>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<BarGalleryItem>();

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string> LabelProperty =
		BarControlService.LabelProperty.AddOwner<BarGalleryItem>();

	/// <summary>
	/// Identifies the <see cref="LayoutBehavior"/> property.
	/// </summary>
	public static readonly StyledProperty<BarGalleryItemLayoutBehavior> LayoutBehaviorProperty =
		AvaloniaProperty.Register<BarGalleryItem, BarGalleryItemLayoutBehavior>(
			nameof(LayoutBehavior),
			defaultValue: BarGalleryItemLayoutBehavior.Default,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Identifies the <see cref="ScreenTipFooter"/> property.
	/// </summary>
	public static readonly StyledProperty<object> ScreenTipFooterProperty =
		ScreenTipService.ScreenTipFooterProperty.AddOwner<BarGalleryItem>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipHeader"/> property.
	/// </summary>
	public static readonly StyledProperty<object> ScreenTipHeaderProperty =
		ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarGalleryItem>();
	
	/// <summary>
	/// Identifies the <see cref="UseAccentedBorder"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> UseAccentedBorderProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(
			nameof(UseAccentedBorder),
			coerce: (b, c) => ((BarGalleryItem)b).LayoutBehavior != BarGalleryItemLayoutBehavior.MenuItem ? c : false,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Identifies the <see cref="UseMenuItemAppearance"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(
			nameof(UseMenuItemAppearance),
			coerce: (b, c) => ((BarGalleryItem)b).LayoutBehavior == BarGalleryItemLayoutBehavior.MenuItem ? true : c,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Handles the KeyTipInvokedEvent event.
	/// </summary>
	private static void KeyTipService_KeyTipInvokedEvent(object? sender, RoutedEventArgs e) {
		if (sender is BarGalleryItem control)
			control.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}

	/// <summary>
	/// Handles the KeyTipOpeningEvent event.
	/// </summary>
	private static void KeyTipService_KeyTipOpeningEvent(object? sender, RoutedEventArgs e) {
		if (sender is BarGalleryItem control)
			control.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
	}

	/// <summary>
	/// Gets the gallery that owns this item.
	/// </summary>
	/// <value>The gallery that owns this item.</value>
	private BarGalleryBase? Gallery => ItemsControl.ItemsControlFromItemContainer(this) as BarGalleryBase;

	/// <summary>
	/// Gets the combobox whose popup hosts the gallery, if any.
	/// </summary>
	/// <returns>The enclosing combobox, or <c>null</c>.</returns>
	private BarComboBox? GetEnclosingComboBox() {
		// Only a BarMenuGallery is looked at. The chain is gallery to its ItemsPresenter, then to
		// that presenter's templated drop-down button, then to that button's templated combobox.
		// If any link is missing, the result is null.
		if (this.Gallery is BarMenuGallery menuGallery) {
			var itemsPresenter = menuGallery.FindAncestorOfType<ItemsPresenter>();
			if (itemsPresenter?.TemplatedParent is BarComboBoxDropDownButton dropDownButton) {
				if (dropDownButton.TemplatedParent is BarComboBox comboBox)
					return comboBox;
			}
		}

		return null;
	}

	/// <summary>
	/// Closes the popup of the enclosing combobox, if it is open.
	/// </summary>
	/// <returns><c>true</c> if a popup was closed; otherwise, <c>false</c>.</returns>
	private bool TryCloseEnclosingComboBoxPopup() {
		var comboBox = GetEnclosingComboBox();
		if ((comboBox == null) || (!comboBox.IsPopupOpen))
			return false;

		// Focus goes to the combobox while its popup is still open, and only then is the popup
		// closed. SetCurrentValue keeps any binding on IsPopupOpen in place.
		comboBox.Focus(NavigationMethod.Pointer);
		comboBox.SetCurrentValue(BarComboBox.IsPopupOpenProperty, false);
		return true;
	}

	/// <summary>
	/// Handles potentially invoking the control.
	/// </summary>
	private void HandleControlInvocation() {
		// A null gallery counts as not staying open. When it stays open, the only focus work is
		// closing a hosting combobox popup.
		if (this.Gallery?.StaysOpenOnClick ?? false) {
			// Close any open combobox popup that hosts the gallery...
			TryCloseEnclosingComboBoxPopup();
		} else {
			Control? focusTarget = null;
			InvocationFocusBehavior invocationFocusBehavior;
			// A RibbonGallery supplies its own focus behavior and uses its MoreButton as the
			// target. Other galleries take both from the root popup anchor.
			if (this.Gallery is RibbonGallery ribbonGallery) {
				invocationFocusBehavior = ribbonGallery.InvocationFocusBehavior;
				focusTarget = ribbonGallery.MoreButton;
			} else
				BarsHelper.GetRootPopupAnchorInvocationFocusBehavior(this, out focusTarget, out invocationFocusBehavior);

			if (invocationFocusBehavior == InvocationFocusBehavior.Default) {
				// Restore to whatever was focused before...
				BarsFocusManager.RestoreFocusToMainFocusScope(this);
			} else if (invocationFocusBehavior == InvocationFocusBehavior.Self) {
				// If a combobox popup was closed, focus has already moved to the combobox, so the
				// target is skipped. A null target leaves focus where it is.
				if (!TryCloseEnclosingComboBoxPopup())
					focusTarget?.Focus();
			}
		}

		// The click is reported after focus handling in every branch. Nothing is reported when the
		// item is not in a BarGalleryBase.
		Gallery?.NotifyItemClick(this);
	}

	/// <summary>
	/// Updates the dynamic pseudo-classes for the control.
	/// </summary>
	private void UpdateDynamicPseudoclasses() {
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":highlighted", IsHighlighted);
		// Menu-item appearance always shows the label, whatever IsLabelVisible says.
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":label-visible", UseMenuItemAppearance || BarControlService.GetIsLabelVisible(this));
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":pressed", IsPressed);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":selected", IsSelected);
	}

	/// <summary>
	/// Gets a value indicating whether the control has a highlight.
	/// </summary>
	/// <value>
	/// <c>true</c> if the control has a highlight; otherwise, <c>false</c>.
	/// </value>
	public bool HasHighlight {
		get => GetValue(HasHighlightProperty);
		// Only this assembly sets HasHighlight. While it is true, IsHighlighted is coerced to
		// true.
		internal set => SetValue(HasHighlightProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether to highlight the item.
	/// </summary>
	/// <value>
	/// <c>true</c> if the item should be highlighted; otherwise, <c>false</c>.
	/// </value>
	public bool IsHighlighted {
		get => GetValue(IsHighlightedProperty);
		set => SetValue(IsHighlightedProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the control is in a pressed state.
	/// </summary>
	/// <value>
	/// <c>true</c> if the control is in a pressed state; otherwise, <c>false</c>.
	/// </value>
	public bool IsPressed {
		get => GetValue(IsPressedProperty);
		private set => SetValue(IsPressedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the control is selected.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the control is selected; otherwise, <see langword="false"/>.
	/// </value>
	public bool IsSelected {
		get => GetValue(IsSelectedProperty);
		set => SetValue(IsSelectedProperty, value);
	}

	/// <summary>
	/// Gets or sets the KeyTip text.
	/// </summary>
	/// <value>The KeyTip text.</value>
	public string? KeyTipText {
		get => GetValue(KeyTipTextProperty);
		set => SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label of the item.
	/// </summary>
	/// <value>The label of the item.</value>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the layout behavior of the item.
	/// </summary>
	/// <value>The layout behavior of the item.</value>
	public BarGalleryItemLayoutBehavior LayoutBehavior {
		get => GetValue(LayoutBehaviorProperty);
		set => SetValue(LayoutBehaviorProperty, value);
	}

	/// <summary>
	/// Creates the <see cref="AutomationPeer"/> for this item.
	/// </summary>
	/// <returns>The automation peer.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new BarGalleryItemAutomationPeer(this);
	}

	/// <summary>
	/// Raises the GotFocus event.
	/// </summary>
	/// <param name="e">Event data for the event.</param>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		base.OnGotFocus(e);

		// The HasHighlight change handler re-coerces IsHighlighted and tells the gallery which
		// item is highlighted.
		HasHighlight = true;
	}

	/// <summary>
	/// Called before the KeyDown event occurs.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnKeyDown(KeyEventArgs e) {
		// Check for navigation...
		if (!e.Handled && e.Source == this) {
			var key = e.Key;
			// Enter invokes on key down. Space only marks the item pressed here and invokes on key
			// up.
			if (key == Key.Enter) {
				e.Handled = true;
				HandleControlInvocation();
			} else if (key == Key.Space) {
				// Alt+Space is left unhandled so it can reach other handlers.
				if ((e.KeyModifiers & KeyModifiers.Alt) != KeyModifiers.Alt) {
					IsPressed = true;
					e.Handled = true;
				}
			}
		}

		base.OnKeyDown(e);
	}

	/// <summary>
	/// Called when a key tip in the item's scope is invoked.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		// The handlers also run for bubbled key tips, so only a key tip aimed at this item is
		// handled here.
		if (e.Source == this) {
			// Don't process further; we handled this at a higher level...
			e.Handled = true;

			// Mark for possibly re-focusing the previously focused item...
			e.CanRestoreFocus = true;

			HandleControlInvocation();
		}
	}

	/// <summary>
	/// Called when a key tip in the item's scope is opening.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		if (e.Source == this) {
			e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
			// The key tip's left edge sits 16 units right of the item's left edge, and the bottom
			// edges line up.
			e.HorizontalOffset = 16;
			e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom;
		}
	}

	/// <summary>
	/// Called before the KeyUp event occurs.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnKeyUp(KeyEventArgs e) {
		if ((e.Source == this) && (e.Key == Key.Space)) {
			// The pressed state is cleared even with Alt held, so it cannot stick. The invocation
			// is still skipped in that case.
			IsPressed = false;
			if (!e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
				e.Handled = true;
				HandleControlInvocation();
			}
		}

		base.OnKeyUp(e);
	}

	/// <summary>
	/// Raises the LostFocus event.
	/// </summary>
	/// <param name="e">Event data for the event.</param>
	protected override void OnLostFocus(RoutedEventArgs e) {
		base.OnLostFocus(e);

		// LostFocus bubbles, so only this item's own focus loss clears the highlight.
		if (e?.Source == this)
			HasHighlight = false;
	}

	/// <summary>
	/// Called when the pointer captures some other control.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e) {
		base.OnPointerCaptureLost(e);

		// Only losing this item's own capture clears the highlight, not a descendant's.
		if (e.Source == this)
			HasHighlight = false;
	}

	/// <summary>
	/// Called when the pointer moves off of the visual.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerExited(PointerEventArgs e) {
		// Clearing IsPressed here means a pointer released outside the item does not invoke it.
		HasHighlight = false;
		IsPressed = false;
		base.OnPointerExited(e);
	}

	/// <summary>
	/// Called when the pointer moves over the visual.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerMoved(PointerEventArgs e) {
		// Moves over a descendant that is not part of the pointer-over area do not set the
		// highlight.
		if (e.IsPointerOver(this))
			HasHighlight = true;

		base.OnPointerMoved(e);
	}

	/// <summary>
	/// Called before the PointerPressed event occurs.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		// A press is claimed only inside a gallery. Outside one, IsPressed stays false, so a
		// release never invokes the item.
		if (!e.Handled && this.Gallery != null) {
			e.Handled = true;
			IsPressed = true;
		}

		base.OnPointerPressed(e);
	}

	/// <summary>
	/// Called before the PointerReleased event occurs.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerReleased(PointerReleasedEventArgs e) {
		// Invocation happens only when the press started on this item and the pointer has not left
		// it since.
		if (!e.Handled && IsPressed) {
			e.Handled = true;
			HandleControlInvocation();
		}

		// Cleared whether or not the release was already handled, so a pressed state never
		// outlives the release.
		IsPressed = false;
		base.OnPointerReleased(e);
	}

	/// <summary>
	/// Gets or sets the screen tip footer.
	/// </summary>
	/// <value>The screen tip footer.</value>
	public object? ScreenTipFooter {
		get => GetValue(ScreenTipFooterProperty);
		set => SetValue(ScreenTipFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the screen tip header.
	/// </summary>
	/// <value>The screen tip header.</value>
	public object? ScreenTipHeader {
		get => GetValue(ScreenTipHeaderProperty);
		set => SetValue(ScreenTipHeaderProperty, value);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString() {
		return $"{GetType().FullName}[Label='{Label}']";
	}

	/// <summary>
	/// Gets a value indicating whether the control should use an accented border.
	/// </summary>
	/// <value>
	/// <c>true</c> if the control should use an accented border; otherwise, <c>false</c>.
	/// </value>
	public bool UseAccentedBorder {
		get => GetValue(UseAccentedBorderProperty);
		set => SetValue(UseAccentedBorderProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the control should use menu item appearance.
	/// </summary>
	/// <value>
	/// <c>true</c> if the control should use menu item appearance; otherwise, <c>false</c>.
	/// </value>
	public bool UseMenuItemAppearance {
		get => GetValue(UseMenuItemAppearanceProperty);
		set => SetValue(UseMenuItemAppearanceProperty, value);
	}

	/// <summary>
	/// Initializes the <see cref="BarGalleryItem"/> class.
	/// </summary>
	static BarGalleryItem() {
		// Focusable by default so keyboard navigation and Enter or Space can reach items.
		FocusableProperty.OverrideDefaultValue(typeof(BarGalleryItem), true);

		// The layout behavior changes border thickness through the converter, so a new value
		// triggers a new measure.
		AffectsMeasure<BarGalleryItem>(LayoutBehaviorProperty);

		HasHighlightProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => {
			// IsHighlighted is coerced from HasHighlight. Without re-coercing here, it would stay
			// forced to true after the highlight is lost.
			x.CoerceValue(IsHighlightedProperty);

			x.Gallery?.UpdateHighlightedItem(x, true.Equals(e.NewValue));
		});
		IsHighlightedProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.UpdateDynamicPseudoclasses());
		IsPressedProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.UpdateDynamicPseudoclasses());
		IsSelectedProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.UpdateDynamicPseudoclasses());
		LayoutBehaviorProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => {
			// MenuItem layout forces UseAccentedBorder to false and UseMenuItemAppearance to true.
			// Both must be re-coerced whenever the layout changes, or they keep stale values.
			x.CoerceValue(UseAccentedBorderProperty);
			x.CoerceValue(UseMenuItemAppearanceProperty);
		});
		UseMenuItemAppearanceProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.UpdateDynamicPseudoclasses());
		BarControlService.IsLabelVisibleProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.UpdateDynamicPseudoclasses());

		ScreenTipService.ConfigureScreenTipProperties<BarGalleryItem>();

		// Manage KeyTips...
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarGalleryItem>(KeyTipService_KeyTipInvokedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		// Direct and Bubble routing are both registered. The virtual handlers filter by source.
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarGalleryItem>(KeyTipService_KeyTipOpeningEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble);
	}
}
