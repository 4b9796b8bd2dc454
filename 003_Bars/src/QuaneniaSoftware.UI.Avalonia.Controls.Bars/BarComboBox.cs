/*
 * Implements an editable or select-only combo box for bars, built from a templated drop-down
 * button that hosts a gallery and an optional embedded text box. When editable, typing in the text
 * box highlights and auto-completes the first matching item. Enter or losing focus commits the
 * text: an exact match is selected, and unmatched text is accepted only when allowed and the
 * command permits it; otherwise the text reverts. When not editable, typed characters build a
 * type-ahead string that selects items and resets after one second without input. The flags
 * isReverting and isQuietlyChangingText keep the text, the selection and the completion logic from
 * feeding back into one another.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Metadata;
using Avalonia.Threading;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a combobox control that can be used within bars, such as a <see cref="BarToolBar"/>.
/// </summary>
[TemplatePart("PART_DropDownButton", typeof(BarComboBoxDropDownButton))]
[TemplatePart("PART_TextBox", typeof(EmbeddedTextBox))]
[PseudoClasses(PSEUDOCLASS_EDITABLE)]
public class BarComboBox : BarMenuGalleryHostBase, ISupportsStarSizing, IVariantSizeItem {

	/// <summary>
	/// Pseudo-class toggled by UpdatePseudoClasses so templates can style the editable layout
	/// differently.
	/// </summary>
	private const string PSEUDOCLASS_EDITABLE = ":editable";

	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarComboBox));

	public static readonly StyledProperty<bool> HasLabelProperty = BarControlService.HasLabelProperty.AddOwner<BarComboBox>();
	public static readonly StyledProperty<object?> InlineIconProperty = AvaloniaProperty.Register<BarComboBox, object?>(nameof(InlineIcon));
	public static readonly StyledProperty<IBinding?> InlineIconMemberBindingProperty = AvaloniaProperty.Register<BarComboBox, IBinding?>(nameof(InlineIconMemberBinding));
	public static readonly StyledProperty<bool> IsEditableProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsEditable));
	public static readonly StyledProperty<bool> IsPopupOpenProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsPopupOpen));
	public static readonly StyledProperty<bool> IsPreviewEnabledWhenPopupClosedProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsPreviewEnabledWhenPopupClosed));
	public static readonly StyledProperty<bool> IsReadOnlyProperty = global::Avalonia.Controls.TextBox.IsReadOnlyProperty.AddOwner<BarComboBox>();
	public static readonly StyledProperty<bool> IsStarSizingAllowedProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsStarSizingAllowed));
	public static readonly StyledProperty<bool> IsTextCompletionEnabledProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsTextCompletionEnabled), defaultValue: true);
	public static readonly StyledProperty<bool> IsTextSearchCaseSensitiveProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsTextSearchCaseSensitive), false);
	public static readonly StyledProperty<bool> IsUnmatchedTextAllowedProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsUnmatchedTextAllowed), true);
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarComboBox>();
	public static readonly StyledProperty<double> MaxPopupHeightProperty = AvaloniaProperty.Register<BarComboBox, double>(nameof(MaxPopupHeight), double.PositiveInfinity);
	public static readonly StyledProperty<string?> PlaceholderTextProperty = AvaloniaProperty.Register<BarComboBox, string?>(nameof(PlaceholderText));
	public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty = AvaloniaProperty.Register<BarComboBox, IDataTemplate?>(nameof(PopupIndicatorTemplate));
	/// <summary>
	/// The default is 110, and validation rejects negative widths; ScaledRequestedWidth adjusts
	/// this value before MeasureOverride uses it.
	/// </summary>
	public static readonly StyledProperty<double> RequestedWidthProperty = AvaloniaProperty.Register<BarComboBox, double>(nameof(RequestedWidth), 110.0, validate: DoubleExtensions.IsNonnegative);
	public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarComboBox>();
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarComboBox>();
	/// <summary>
	/// Binds two-way by default, and CommitText pushes an exact-match normalization back to the
	/// source through UpdateTextBindingSource.
	/// </summary>
	public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<BarComboBox, string>(nameof(Text), string.Empty, defaultBindingMode: BindingMode.TwoWay);
	public static readonly StyledProperty<IBinding?> TextMemberBindingProperty = AvaloniaProperty.Register<BarComboBox, IBinding?>(nameof(TextMemberBinding));
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty = BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarComboBox>();
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty = BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarComboBox>();
	public static readonly StyledProperty<ICommand?> UnmatchedTextCommandProperty = AvaloniaProperty.Register<BarComboBox, ICommand?>(nameof(UnmatchedTextCommand));
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<BarComboBox>();
	public static readonly RoutedEvent<RoutedEventArgs> PopupClosedEvent = RoutedEvent.Register<BarComboBox, RoutedEventArgs>(nameof(PopupClosed), RoutingStrategies.Bubble);
	public static readonly RoutedEvent<RoutedEventArgs> PopupOpenedEvent = RoutedEvent.Register<BarComboBox, RoutedEventArgs>(nameof(PopupOpened), RoutingStrategies.Bubble);
	public static readonly RoutedEvent<CancelRoutedEventArgs> PopupOpeningEvent = RoutedEvent.Register<BarComboBox, CancelRoutedEventArgs>(nameof(PopupOpening), RoutingStrategies.Bubble);
	public static readonly RoutedEvent<RoutedEventArgs> TextCommittedEvent = RoutedEvent.Register<BarComboBox, RoutedEventArgs>(nameof(TextCommitted), RoutingStrategies.Bubble);

	/// <summary>
	/// Created lazily and shared by GetItemText and WireInlineIcon to evaluate member bindings
	/// against arbitrary items.
	/// </summary>
	private BindingExpressionHelper? bindingExpressionHelper;
	private BarComboBoxDropDownButton? dropDownButton;
	/// <summary>
	/// True only while SetTextQuietly assigns Text; HighlightItemFromTextAndPerformCompletion
	/// returns early when it is set, so programmatic text changes never trigger completion.
	/// </summary>
	private bool isQuietlyChangingText;
	/// <summary>
	/// True while CommitText runs; it guards CommitText against re-entry and stops
	/// OnSelectionChanged from overwriting the text with the selected item's text mid-commit.
	/// </summary>
	private bool isReverting;
	/// <summary>
	/// Created on the first type-ahead keystroke and discarded on each tick, so a fresh timer is
	/// built after every one-second idle period.
	/// </summary>
	private DispatcherTimer? lastKeyDateTimeTimer;
	/// <summary>
	/// Baseline text used to detect edits (IsInTextBoxMode) and to restore the text in RevertText;
	/// set on text box focus, on commit and when the selection changes.
	/// </summary>
	private string? lastTextCommitted;
	private WeakEventListener<BarComboBox, PropertyChangedEventArgs>? selectedItemPropertyChangedWeakListener;
	private EmbeddedTextBox? textBox;
	/// <summary>
	/// Accumulated type-ahead string for the non-editable mode; cleared by TextSearchTimer_Tick.
	/// </summary>
	private string textSearchText = string.Empty;

	/// <summary>
	/// Occurs after the popup is closed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? PopupClosed {
		add => this.AddHandler(PopupClosedEvent, value);
		remove => this.RemoveHandler(PopupClosedEvent, value);
	}

	/// <summary>
	/// Occurs after the popup is opened.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? PopupOpened {
		add => this.AddHandler(PopupOpenedEvent, value);
		remove => this.RemoveHandler(PopupOpenedEvent, value);
	}

	/// <summary>
	/// Occurs before the popup is opened, allowing the open to be cancelled.
	/// </summary>
	public event EventHandler<CancelRoutedEventArgs>? PopupOpening {
		add => this.AddHandler(PopupOpeningEvent, value);
		remove => this.RemoveHandler(PopupOpeningEvent, value);
	}

	/// <summary>
	/// Occurs after the text has been committed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? TextCommitted {
		add => this.AddHandler(TextCommittedEvent, value);
		remove => this.RemoveHandler(TextCommittedEvent, value);
	}

	/// <summary>
	/// Overrides inherited defaults: a single-column menu, text search on, and no vertical layout
	/// orientation.
	/// </summary>
	static BarComboBox() {
		// Configure properties
		BarControlService.HasExternalHeaderProperty.OverrideDefaultValue<BarComboBox>(true);
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarComboBox>(false);
		BarMenuGalleryHostBase.MaxMenuColumnCountProperty.OverrideDefaultValue<BarComboBox>(1);
		BarControlService.PanelSpacingSuggestionProperty.OverrideDefaultValue<BarComboBox>(PanelSpacingSuggestion.Both);
		SelectingItemsControl.IsTextSearchEnabledProperty.OverrideDefaultValue<BarComboBox>(true);
		// Coerces visibility to false whenever VariantSize is Collapsed, regardless of the
		// requested value.
		IsVisibleProperty.OverrideMetadata<BarComboBox>(new StyledPropertyMetadata<bool>(true, coerce: (o, value) => ((BarComboBox)o).VariantSize != VariantSize.Collapsed && value));

		InlineIconMemberBindingProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.WireInlineIcon());
		IsEditableProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.UpdatePseudoClasses());
		IsPopupOpenProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.OnIsPopupOpenChanged());
		TextProperty.Changed.AddClassHandler<BarComboBox>((x, e) => { });
		// A new text binding re-derives Text from the current selection, which also resets the
		// committed baseline.
		TextMemberBindingProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.UpdateTextFromSelectedItem());

		ScreenTipService.ConfigureScreenTipProperties<BarComboBox>();

		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarComboBox>(BarComboBox_KeyTipInvoked);
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarComboBox>(BarComboBox_KeyTipOpening);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBox"/> class.
	/// </summary>
	public BarComboBox() {
		// The handler ignores selection events that bubble up from descendants and reacts only to
		// this control's own selection.
		this.SelectionChanged += this.OnSelectionChanged;

		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Only one variant step exists, so VariantStepIndex always reads 0 and ignores writes.
	/// </summary>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <summary>
	/// Relies on enum ordering: Small and any VariantSize value ordered before it are accepted.
	/// </summary>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) => variantSize <= VariantSize.Small;

	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
		if (container == null) throw new ArgumentNullException(nameof(container));
		// Measures with an unbounded first dimension, so the width logic in MeasureOverride
		// decides how wide the control becomes.
		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.DesiredSize;
	}

	int IVariantSizeItem.VariantStepIndex { get => 0; set { } }

	internal BarComboBoxDropDownButton? DropDownButton {
		get => this.dropDownButton;
		// Detaches the old part's bindings and handlers before attaching the new one, so a
		// re-applied template never leaves a stale button raising events here.
		private set {
			if (this.dropDownButton != value) {
				if (this.dropDownButton != null) {
					BarsHelper.ClearCommonParentElementPropertyBindings(this.dropDownButton);

					this.dropDownButton.Closed -= this.DropDownButton_Closed;
					this.dropDownButton.Opened -= this.DropDownButton_Opened;
					this.dropDownButton.Opening -= this.DropDownButton_Opening;
				}

				this.dropDownButton = value;
				if (this.dropDownButton != null) {
					BarsHelper.BindToCommonPropertiesFromParentElement(this.dropDownButton, this);

					this.dropDownButton.Closed += this.DropDownButton_Closed;
					this.dropDownButton.Opened += this.DropDownButton_Opened;
					this.dropDownButton.Opening += this.DropDownButton_Opening;
				}
			}
		}
	}

	/// <summary>
	/// The first gallery in the drop-down button's menu; null before a template is applied, so
	/// every caller must tolerate null.
	/// </summary>
	private BarMenuGallery? Gallery => this.dropDownButton?.FirstGallery;

	public bool HasLabel {
		get => this.GetValue(HasLabelProperty);
		// Private setter; the value normally comes from BarControlService through AddOwner or from
		// styles.
		private set { this.SetValue(HasLabelProperty, value); }
	}

	public object? InlineIcon {
		get => this.GetValue(InlineIconProperty);
		// Written only by WireInlineIcon, which evaluates InlineIconMemberBinding against the
		// selected item.
		private set { this.SetValue(InlineIconProperty, value); }
	}

	[AssignBinding]
	[InheritDataTypeFromItems(nameof(ItemsSource))]
	public IBinding? InlineIconMemberBinding {
		get => this.GetValue(InlineIconMemberBindingProperty);
		set { this.SetValue(InlineIconMemberBindingProperty, value); }
	}

	public bool IsEditable {
		get => this.GetValue(IsEditableProperty);
		set { this.SetValue(IsEditableProperty, value); }
	}

	/// <summary>
	/// Gets whether the text differs from the text that was last committed.
	/// </summary>
	private bool IsInTextBoxMode
		=> this.lastTextCommitted != this.Text;

	public bool IsPopupOpen {
		get => this.GetValue(IsPopupOpenProperty);
		set { this.SetValue(IsPopupOpenProperty, value); }
	}

	public bool IsPreviewEnabledWhenPopupClosed {
		get => this.GetValue(IsPreviewEnabledWhenPopupClosedProperty);
		set { this.SetValue(IsPreviewEnabledWhenPopupClosedProperty, value); }
	}

	public bool IsReadOnly {
		get => this.GetValue(IsReadOnlyProperty);
		set { this.SetValue(IsReadOnlyProperty, value); }
	}

	public bool IsStarSizingAllowed {
		get => this.GetValue(IsStarSizingAllowedProperty);
		set { this.SetValue(IsStarSizingAllowedProperty, value); }
	}

	public bool IsTextCompletionEnabled {
		get => this.GetValue(IsTextCompletionEnabledProperty);
		set { this.SetValue(IsTextCompletionEnabledProperty, value); }
	}

	public bool IsTextSearchCaseSensitive {
		get => this.GetValue(IsTextSearchCaseSensitiveProperty);
		set { this.SetValue(IsTextSearchCaseSensitiveProperty, value); }
	}

	public bool IsUnmatchedTextAllowed {
		get => this.GetValue(IsUnmatchedTextAllowedProperty);
		set { this.SetValue(IsUnmatchedTextAllowedProperty, value); }
	}

	public string? KeyTipText {
		get => this.GetValue(KeyTipTextProperty);
		set { this.SetValue(KeyTipTextProperty, value); }
	}

	public double MaxPopupHeight {
		get => this.GetValue(MaxPopupHeightProperty);
		set { this.SetValue(MaxPopupHeightProperty, value); }
	}

	public string? PlaceholderText {
		get => this.GetValue(PlaceholderTextProperty);
		set { this.SetValue(PlaceholderTextProperty, value); }
	}

	public IDataTemplate? PopupIndicatorTemplate {
		get => this.GetValue(PopupIndicatorTemplateProperty);
		set { this.SetValue(PopupIndicatorTemplateProperty, value); }
	}

	public double RequestedWidth {
		get => this.GetValue(RequestedWidthProperty);
		set { this.SetValue(RequestedWidthProperty, value); }
	}

	/// <summary>
	/// Adjusts the requested width by the layout scale unit. With the default 110: a unit of 4
	/// gives max(0, 0.9285714285714286 × 110 − 8) ≈ 94.14; a unit of 8 gives 110 + 8 = 118; any
	/// other unit returns 110 unchanged.
	/// </summary>
	private double ScaledRequestedWidth {
		get {
			var requestedWidth = this.RequestedWidth;
			var scaleUnit = LayoutSettings.Instance.ScaleUnit;

			if (scaleUnit == 4.0)
				return Math.Max(0.0, 0.9285714285714286 * requestedWidth - LayoutSettings.Instance.ScaleUnit * 2.0);
			if (scaleUnit == 8.0)
				return requestedWidth + LayoutSettings.Instance.ScaleUnit;

			return requestedWidth;
		}
	}

	public object? ScreenTipFooter {
		get => this.GetValue(ScreenTipFooterProperty);
		set { this.SetValue(ScreenTipFooterProperty, value); }
	}

	public object? ScreenTipHeader {
		get => this.GetValue(ScreenTipHeaderProperty);
		set { this.SetValue(ScreenTipHeaderProperty, value); }
	}

	public string Text {
		get => this.GetValue(TextProperty);
		set { this.SetValue(TextProperty, value); }
	}

	internal EmbeddedTextBox? TextBox {
		get => this.textBox;
		// Subscribes the text box handlers; KeyDown is attached as a tunnel handler so this
		// control sees Enter, Escape and the arrow keys before the text box acts on them.
		private set {
			if (this.textBox != value) {
				if (this.textBox != null) {
					this.textBox.GotFocus -= this.TextBox_GotFocus;
					this.textBox.LostFocus -= this.TextBox_LostFocus;
					this.textBox.PostTextInput -= this.TextBox_PostTextInput;
					this.textBox.RemoveHandler(KeyDownEvent, this.TextBox_KeyDown);
				}

				this.textBox = value;
				if (this.textBox != null) {
					this.textBox.GotFocus += this.TextBox_GotFocus;
					this.textBox.LostFocus += this.TextBox_LostFocus;
					this.textBox.PostTextInput += this.TextBox_PostTextInput;
					this.textBox.AddHandler(KeyDownEvent, this.TextBox_KeyDown, RoutingStrategies.Tunnel);
				}
			}
		}
	}

	[AssignBinding]
	[InheritDataTypeFromItems(nameof(ItemsSource))]
	public IBinding? TextMemberBinding {
		get => this.GetValue(TextMemberBindingProperty);
		set { this.SetValue(TextMemberBindingProperty, value); }
	}

	public ItemCollapseBehavior ToolBarItemCollapseBehavior {
		get => this.GetValue(ToolBarItemCollapseBehaviorProperty);
		set { this.SetValue(ToolBarItemCollapseBehaviorProperty, value); }
	}

	public ItemVariantBehavior ToolBarItemVariantBehavior {
		get => this.GetValue(ToolBarItemVariantBehaviorProperty);
		set { this.SetValue(ToolBarItemVariantBehaviorProperty, value); }
	}

	public ICommand? UnmatchedTextCommand {
		get => this.GetValue(UnmatchedTextCommandProperty);
		set { this.SetValue(UnmatchedTextCommandProperty, value); }
	}

	public VariantSize VariantSize {
		get => this.GetValue(VariantSizeProperty);
		set { this.SetValue(VariantSizeProperty, value); }
	}

	/// <summary>
	/// Proxies the drop-down button's flag; reads false and ignores writes when no button part
	/// exists yet.
	/// </summary>
	private bool WasPopupOpenedWithKeyboard {
		get => this.dropDownButton?.WasPopupOpenedWithKeyboard ?? false;
		set {
			if (this.dropDownButton != null)
				this.dropDownButton.WasPopupOpenedWithKeyboard = value;
		}
	}

	/// <summary>
	/// Default behaves as None when the popup stays open on click, so focus remains where it is
	/// instead of returning to the main focus scope.
	/// </summary>
	private void ApplyInvocationFocusBehavior() {
		var behavior = this.InvocationFocusBehavior;
		if (behavior == InvocationFocusBehavior.Default && this.StaysOpenOnClick)
			behavior = InvocationFocusBehavior.None;

		if (behavior == InvocationFocusBehavior.Default)
			BarsFocusManager.RestoreFocusToMainFocusScope(this);
		else if (behavior == InvocationFocusBehavior.Self)
			this.Focus();
	}

	/// <summary>
	/// Always drops the previous listener first, so switching the selection or unloading never
	/// leaves a subscription on an old item; a new one is attached only while loaded and only for
	/// items that raise PropertyChanged.
	/// </summary>
	private void AttachToSelectedItemPropertyChanged() {
		if (this.selectedItemPropertyChangedWeakListener != null) {
			this.selectedItemPropertyChangedWeakListener.Detach();
			this.selectedItemPropertyChangedWeakListener = null;
		}

		if (!this.IsLoaded) {
			return;
		}

		if (this.SelectedItem is INotifyPropertyChanged inpc) {
			// The detach callback captures this same inpc, so Detach unsubscribes from the item
			// that was subscribed, even after the selection has moved on.
			this.selectedItemPropertyChangedWeakListener = new WeakEventListener<BarComboBox, PropertyChangedEventArgs>(
				this,
				static (instance, source, eventArgs) => instance.OnSelectedItemPropertyChanged(source, eventArgs),
				weakEventListener => inpc.PropertyChanged -= weakEventListener.OnEvent);

			inpc.PropertyChanged += this.selectedItemPropertyChangedWeakListener.OnEvent;
		}
	}

	private static void BarComboBox_KeyTipInvoked(object? sender, RoutedEventArgs e) {
		if (sender is BarComboBox barComboBox)
			barComboBox.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}

	private static void BarComboBox_KeyTipOpening(object? sender, RoutedEventArgs e) {
		if (sender is BarComboBox barComboBox)
			barComboBox.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
	}

	/// <summary>
	/// Commits the current text, selecting a matching item or accepting unmatched text when allowed; otherwise reverts the text.
	/// </summary>
	/// <returns><see langword="true"/> if the text was committed; otherwise, <see langword="false"/>.</returns>
	internal bool CommitText() {
		// A commit that is already running returns false immediately, because RevertText or a
		// selection change can cause focus or text events that call back in.
		if (this.isReverting) {
			return false;
		}

		this.isReverting = true;
		try {
			var text = this.Text;
			var completionItemWasExactMatch = false;
			// With text search disabled, no item is looked up, so every commit takes the
			// unmatched-text path.
			var item = this.IsTextSearchEnabled ? this.GetItemFromText(text, 0, out completionItemWasExactMatch) : null;
			var handled = false;

			// Only an exact match is selected; a prefix-only match (typing "app" when "Apple"
			// exists) falls through to the unmatched path.
			if (completionItemWasExactMatch && item != null) {
				// Normalizes the text to the item's own casing, so typing "apple" with
				// case-insensitive search commits as "Apple"; the binding source is then pushed
				// explicitly.
				this.SetTextAndLastCommitted(this.GetItemText(item));
				this.TextBox?.SelectAll();
				this.UpdateTextBindingSource();
				handled = this.SelectItemAndExecuteCommand(item);
			}
			else {
				var command = this.UnmatchedTextCommand;
				// Unmatched text is accepted when allowed and either no command is set or the
				// command can execute with the text as parameter; an empty string also lands here,
				// because GetItemFromText returns null for it.
				if (this.IsUnmatchedTextAllowed && (command == null || CommandHelper.CanExecute(command, text))) {
					// Clearing the selection would normally reset Text to empty through
					// OnSelectionChanged, but isReverting suppresses that, so the typed text
					// survives.
					this.SelectedItem = null;

					if (command != null) {
						CommandHelper.Invoke(command, text, CommandOperation.Execute);
					}

					handled = true;

					this.lastTextCommitted = text;
				}
				else {
					// Rejected text goes back to the last committed value, and handled stays
					// false, so TextCommitted is not raised.
					this.RevertText();
				}
			}

			if (handled) {
				this.RaiseTextCommitted();
			}

			return handled;
		}
		finally {
			this.isReverting = false;
		}
	}

	/// <summary>
	/// One-shot handler: it unsubscribes itself and clears the selection that TextBox_LostFocus
	/// left in place while the context flyout was open.
	/// </summary>
	private void ContextFlyout_Closed(object? sender, EventArgs e) {
		if (sender is FlyoutBase flyout)
			flyout.Closed -= this.ContextFlyout_Closed;

		this.TextBox?.ClearSelection();
	}

	private void DropDownButton_Closed(object? sender, RoutedEventArgs e) {
		// The button's events are marked handled and re-raised as this control's own events, so
		// listeners see this control as the source.
		e.Handled = true;

		this.RaisePopupClosed();
	}

	private void DropDownButton_Opened(object? sender, RoutedEventArgs e) {
		e.Handled = true;

		this.RaisePopupOpened();
	}

	private void DropDownButton_Opening(object? sender, CancelRoutedEventArgs e) {
		e.Handled = true;
		// A PopupOpening handler that sets Cancel stops the drop-down button from opening.
		e.Cancel = !this.RaisePopupOpening();
	}

	/// <summary>
	/// Scans the items cyclically from startIndex, wrapping to 0, and stops on returning to
	/// startIndex. An exact match returns at once; otherwise the first prefix match in scan order
	/// wins. With items Apple, Banana, Apricot, start 1 and text "ap": Banana fails, Apricot is the
	/// prefix match, and Apple is skipped because a match is already held. A startIndex at or past
	/// the count yields null.
	/// </summary>
	private object? GetItemFromText(string text, int startIndex, out bool exactMatch) {
		exactMatch = false;
		if (string.IsNullOrEmpty(text)) {
			return null;
		}

		StringComparison stringComparison = (this.IsTextSearchCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
		var items = this.Items;
		var itemCount = items.Count;

		object? foundItem = null;
		var index = startIndex;
		while (index < itemCount) {
			var item = items[index];
			var itemText = this.GetItemText(item);

			// Items whose text is empty can never match, even an empty search text, which is
			// rejected earlier anyway.
			if (!string.IsNullOrEmpty(itemText)) {
				if (itemText.Equals(text, stringComparison)) {
					exactMatch = true;
					return item;
				}

				if ((foundItem == null) && itemText.StartsWith(text, stringComparison)) {
					foundItem = item;
				}
			}

			++index;
			if (index >= itemCount) {
				index = 0;
			}

			if (index == startIndex) {
				break;
			}
		}

		return foundItem;
	}

	/// <summary>
	/// Resolves display text in order: TextSearch.Text on control items, then the TextMemberBinding
	/// value, then ToString; a null binding value falls through to ToString.
	/// </summary>
	private string GetItemText(object? item) {
		if (item == null) {
			return string.Empty;
		}

		if (item is Control itemControl) {
			var searchText = TextSearch.GetText(itemControl);
			if (!string.IsNullOrEmpty(searchText)) {
				return searchText;
			}
		}

		if (this.TextMemberBinding != null) {
			this.bindingExpressionHelper ??= new BindingExpressionHelper();
			var value = this.bindingExpressionHelper.GetBindingValue<object?>(this.TextMemberBinding, item);
			if (value != null) {
				return value.ToString() ?? string.Empty;
			}
		}

		// Fall back to ToString
		return item.ToString() ?? string.Empty;
	}

	/// <summary>
	/// Performs any necessary highlighting of an item and attempts to auto-complete, depending on the provided text.
	/// </summary>
	/// <param name="text">The text to search for, or <see langword="null"/> to use the current text.</param>
	/// <returns><see langword="true"/> if a matching item was found; otherwise, <see langword="false"/>.</returns>
	internal bool HighlightItemFromTextAndPerformCompletion(string? text = null) {
		if (text == null) {
			text = this.Text;
		}

		bool editable = this.IsEditable;

		bool hasKeyboardFocus;
		// Requires real keyboard focus: the text box when editable, otherwise this control or the
		// gallery, so completion never runs on text changed from code or bindings.
		if (editable)
			hasKeyboardFocus = this.TextBox?.IsFocused ?? false;
		else if (this.IsFocused)
			hasKeyboardFocus = true;
		else
			hasKeyboardFocus = this.Gallery?.IsKeyboardFocusWithin ?? false;

		if (this.isQuietlyChangingText || !hasKeyboardFocus || string.IsNullOrEmpty(text)) {
			return false;
		}

		// Type-ahead in non-editable mode searches from the current selection (−1 clamps to 0), so
		// repeated keys move onward from the selected item; editable mode always searches from the
		// first item.
		var baseIndex = Math.Max(0, editable ? 0 : this.SelectedIndex);

		var exactMatch = false;
		var item = this.IsTextSearchEnabled ? this.GetItemFromText(text, baseIndex, out exactMatch) : null;

		if (editable) {
			if (this.IsTextCompletionEnabled) {
				if (this.IsPopupOpen || this.IsPreviewEnabledWhenPopupClosed) {
					this.HighlightItemInPopup(item);
				}

				// Attempt to autocomplete
				if (item != null && this.TextBox != null && !exactMatch) {
					var itemText = this.GetItemText(item);
					if (!string.IsNullOrEmpty(itemText)) {
						// With typed "ap" and item "Apple", remainder is 3, the text becomes "ap"
						// + "ple" = "apple" (keeping the user's casing for the typed part), and
						// the caret is placed at 2 with "ple" selected so further typing replaces
						// the suggestion.
						var remainder = Math.Max(0, itemText.Length - text.Length);
						if (remainder > 0) {
							var completedText = text + itemText.Substring(text.Length);
							this.SetTextQuietly(completedText);

							this.TextBox.CaretIndex = completedText.Length - remainder;
							this.TextBox.SelectionStart = this.TextBox.CaretIndex;
							this.TextBox.SelectionEnd = completedText.Length;
						}
					}
				}
			}
			else if (this.IsPopupOpen || this.IsPreviewEnabledWhenPopupClosed) {
				// Without completion, only an exact match is highlighted; a partial match clears
				// the highlight.
				this.HighlightItemInPopup(exactMatch ? item : null);
			}
		}
		else if (item != null && this.SelectedItem != item) {
			// Non-editable type-ahead selects the item directly, then moves keyboard focus to its
			// gallery container when focus is already inside the gallery.
			this.SelectItemAndExecuteCommand(item);

			var gallery = this.Gallery;
			if (gallery != null && gallery.IsKeyboardFocusWithin && gallery.ContainerFromItem(item) is BarGalleryItem galleryItem) {
				galleryItem.Focus();
			}
		}

		// The result reports any match, including a prefix match, and OnTextInput uses it to
		// decide whether to keep the typed character.
		return item != null;
	}

	private void HighlightItemInPopup(object? item) {
		// While the popup is closed, the highlight goes to this control's own HighlightItem, the
		// preview path used when IsPreviewEnabledWhenPopupClosed is set.
		if (!this.IsPopupOpen) {
			this.HighlightItem(item);
			return;
		}

		var gallery = this.Gallery;
		if (gallery == null) {
			return;
		}

		// An item that is already selected in the gallery is only scrolled into view rather than
		// highlighted again.
		if (item != null && gallery.SelectedItem == item)
			gallery.ScrollToSelectedItem(false);
		else
			gallery.HighlightItem(item);
	}

	private object? InternalHighlightNextItem(NavigationDirection direction) {
		return this.Gallery?.HighlightNextItem(direction, true);
	}

	/// <summary>
	/// Matches only a simple path equal to the property name; nested paths such as "A.B", or other
	/// binding types, never match, so those changes do not refresh text or icon.
	/// </summary>
	private static bool IsBindingForProperty(IBinding? binding, string? propertyName) {
		return binding switch {
			Binding pathBinding => pathBinding.Path == propertyName,
			CompiledBindingExtension compiledBinding => compiledBinding.Path?.ToString() == propertyName,
			_ => false,
		};
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size constraint) {
		// An explicit Width overrides the scaled requested width; NaN means Width is unset.
		var requestedWidth = double.IsNaN(this.Width) ? this.ScaledRequestedWidth : this.Width;

		Size result;
		// Under an unbounded width the control reports exactly the requested width; under a
		// bounded one it reports at least the requested width or the content width, whichever is
		// larger. Height is rounded in both cases.
		if (double.IsPositiveInfinity(constraint.Width)) {
			constraint = constraint.WithWidth(requestedWidth);
			result = base.MeasureOverride(constraint);
			result = new Size(requestedWidth, result.Height.Round());
		}
		else {
			result = base.MeasureOverride(constraint);
			result = new Size(Math.Max(requestedWidth, result.Width), result.Height.Round());
		}

		return result;
	}

	/// <summary>
	/// Prepares the control for use.
	/// </summary>
	/// <param name="e">A <see cref="TemplateAppliedEventArgs"/> that contains the event data.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		this.DropDownButton = e.NameScope.Get<BarComboBoxDropDownButton>("PART_DropDownButton");
		this.TextBox = e.NameScope.Get<EmbeddedTextBox>("PART_TextBox");

		// A selection set before the template existed had nowhere to show its text or icon, so
		// both are re-derived once the parts are available.
		if (this.SelectedItem != null) {
			this.WireInlineIcon();
			this.UpdateTextFromSelectedItem();
		}
	}

	protected override AutomationPeer OnCreateAutomationPeer() => new BarComboBoxAutomationPeer(this);

	/// <summary>
	/// Invoked when an unhandled <see cref="InputElement.GotFocusEvent"/> reaches this element.
	/// </summary>
	/// <param name="e">The <see cref="GotFocusEventArgs"/> that contains the event data.</param>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		var eventArgs = e;
		// Focus that lands on the embedded text box is re-reported with this control as the
		// source, so the base class treats it as focus on the combo box.
		if (e.Source == this.TextBox) {
			eventArgs = new GotFocusEventArgs() { KeyModifiers = e.KeyModifiers, NavigationMethod = e.NavigationMethod, Route = e.Route, Source = this, };
		}

		base.OnGotFocus(eventArgs);

		// Checks the original source: only focus arriving on this control itself is forwarded into
		// the text box, which avoids looping when the text box already has focus.
		if (e.Handled || !this.IsEditable || e.Source != this) {
			return;
		}

		this.TextBox?.Focus();
	}

	private void OnIsPopupOpenChanged() {
		using (logger?.BeginScope()) {
			if (this.dropDownButton != null) {
				var isPopupOpen = this.IsPopupOpen;
				// Keeps the drop-down button in step with IsPopupOpen, but calls Open or Close
				// only when their states differ.
				if (this.dropDownButton.IsOpen != isPopupOpen) {
					if (isPopupOpen)
						this.dropDownButton.Open();
					else
						this.dropDownButton.Close();
				}
			}

			this.HighlightItem(null);

			// The automation event is posted at Loaded priority so the peer reads the popup state
			// after layout has settled.
			Dispatcher.UIThread.Post(this.RaiseExpandCollapseAutomationEvent, DispatcherPriority.Loaded);
		}
	}

	/// <summary>
	/// Invoked before the <see cref="InputElement.KeyDownEvent"/> event occurs.
	/// </summary>
	/// <param name="e">The event data for the event.</param>
	protected override void OnKeyDown(KeyEventArgs e) {
		// These keys apply only in non-editable mode; in editable mode TextBox_KeyDown handles the
		// keyboard.
		if (!e.Handled && !this.IsEditable) {
			switch (e.Key) {
				case global::Avalonia.Input.Key.Back:
					e.Handled = true;

					if (!string.IsNullOrEmpty(this.textSearchText)) {
						// Backspace shortens the type-ahead string by one character, restarts the
						// idle timer and searches again; on an empty string it is swallowed and
						// does nothing.
						this.textSearchText = this.textSearchText.Substring(0, this.textSearchText.Length - 1);
						this.RestartTextSearchTimer();
						this.HighlightItemFromTextAndPerformCompletion(this.textSearchText);
					}
					break;
				case global::Avalonia.Input.Key.Enter:
				case global::Avalonia.Input.Key.Space:
					if (!this.IsPopupOpen) {
						this.WasPopupOpenedWithKeyboard = true;
						this.IsPopupOpen = true;
						e.Handled = true;
					}
					break;
				case global::Avalonia.Input.Key.Up:
				case global::Avalonia.Input.Key.Down:
					// Up and Down open the popup only with Alt held; without Alt they pass on to
					// the base class.
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
						if (!this.IsPopupOpen) {
							this.WasPopupOpenedWithKeyboard = true;
							this.IsPopupOpen = true;
						}

						e.Handled = true;
					}
					break;
			}
		}

		base.OnKeyDown(e);
	}

	/// <summary>
	/// Occurs when the key tip for this control is invoked.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		if (e.Source != this) {
			return;
		}

		// Editable boxes take the key tip themselves by focusing and selecting all text; otherwise
		// the drop-down button handles it, which opens the popup.
		if (this.IsEditable && this.TextBox != null) {
			e.Handled = true;
			this.TextBox.SelectAll();
			this.TextBox.Focus();
			return;
		}

		this.dropDownButton?.InvokeKeyTip(e);
	}

	/// <summary>
	/// Occurs when the key tip for this control is opening.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
	}

	/// <inheritdoc/>
	protected override void OnLoaded(RoutedEventArgs e) {
		base.OnLoaded(e);

		// Subscribes to the selected item's change notifications now that IsLoaded is true; a
		// selection made before loading is not watched.
		this.AttachToSelectedItemPropertyChanged();
	}

	/// <inheritdoc/>
	protected override void OnLostFocus(RoutedEventArgs e) {
		base.OnLostFocus(e);

		// Scrolls the editable text back to its start so the beginning of a long value is visible
		// when unfocused.
		if (this.IsEditable) {
			this.TextBox?.ScrollToLine(0);
		}
	}

	/// <summary>
	/// Raises the <see cref="PopupClosed"/> event.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnPopupClosed(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="PopupOpened"/> event.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnPopupOpened(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="PopupOpening"/> event.
	/// </summary>
	/// <param name="e">A <see cref="CancelRoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnPopupOpening(CancelRoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when a property on the selected item changes.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">A <see cref="PropertyChangedEventArgs"/> that contains the event data.</param>
	protected virtual void OnSelectedItemPropertyChanged(object? sender, PropertyChangedEventArgs e) {
		// Change notifications may arrive from other threads; they are re-dispatched to the UI
		// thread before the control is touched.
		if (!Dispatcher.UIThread.CheckAccess()) {
			Dispatcher.UIThread.InvokeAsync(() => this.OnSelectedItemPropertyChanged(sender, e));
			return;
		}

		// Ignores notifications from an item that is no longer selected, and whole-object
		// notifications with no property name.
		if (sender == null || this.SelectedItem != sender || string.IsNullOrEmpty(e.PropertyName)) {
			return;
		}

		// The text binding is checked first; a property bound by both text and icon therefore
		// refreshes only the text.
		if (IsBindingForProperty(this.TextMemberBinding, e.PropertyName)) {
			this.UpdateTextFromSelectedItem();
			return;
		}

		if (IsBindingForProperty(this.InlineIconMemberBinding, e.PropertyName)) {
			this.WireInlineIcon();
		}
	}

	private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) {
		if (e.Source != this) {
			return;
		}

		this.AttachToSelectedItemPropertyChanged();
		this.WireInlineIcon();

		// During CommitText the text has already been decided, so it must not be replaced by the
		// selected item's text.
		if (!this.isReverting) {
			this.UpdateTextFromSelectedItem();
		}

		// Selects all text after a selection change while the text box is focused, so the next
		// keystroke replaces it.
		if (this.TextBox?.IsFocused ?? false) {
			this.TextBox.SelectAll();
		}
	}

	/// <summary>
	/// Raises the <see cref="TextCommitted"/> event.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnTextCommitted(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <inheritdoc/>
	protected override void OnTextInput(TextInputEventArgs e) {
		// Non-editable type-ahead: each character is appended to the search string and the
		// one-second idle timer restarts.
		if (!e.Handled && !this.IsEditable) {
			e.Handled = true;

			var previousTextSearchText = this.textSearchText;
			this.textSearchText += e.Text;
			this.RestartTextSearchTimer();

			// A character that produces no match is dropped from the search string, so one
			// mistyped key does not block the rest of the search.
			if (!this.HighlightItemFromTextAndPerformCompletion(this.textSearchText)) {
				this.textSearchText = previousTextSearchText;
			}
		}

		base.OnTextInput(e);
	}

	/// <inheritdoc/>
	protected override void OnUnloaded(RoutedEventArgs e) {
		base.OnUnloaded(e);

		// With the control unloaded, this detaches the listener and, once IsLoaded reports false,
		// does not attach a new one.
		this.AttachToSelectedItemPropertyChanged();
	}

	private void RaiseExpandCollapseAutomationEvent() {
		if (ControlAutomationPeer.FromElement(this) is BarComboBoxAutomationPeer peer) {
			peer.RaiseExpandCollapseStatePropertyChangedAutomationEvent(this.IsPopupOpen);
		}
	}

	/// <summary>
	/// Raises the <see cref="PopupClosed"/> event.
	/// </summary>
	private void RaisePopupClosed() {
		var eventArgs = new RoutedEventArgs(PopupClosedEvent, this);
		this.OnPopupClosed(eventArgs);
	}

	/// <summary>
	/// Raises the <see cref="PopupOpened"/> event.
	/// </summary>
	private void RaisePopupOpened() {
		var eventArgs = new RoutedEventArgs(PopupOpenedEvent, this);
		this.OnPopupOpened(eventArgs);
	}

	/// <summary>
	/// Raises the <see cref="PopupOpening"/> event.
	/// </summary>
	/// <returns><see langword="true"/> if the popup may open; otherwise, <see langword="false"/> if it was cancelled.</returns>
	private bool RaisePopupOpening() {
		var eventArgs = new CancelRoutedEventArgs(PopupOpeningEvent, this);
		this.OnPopupOpening(eventArgs);
		return !eventArgs.Cancel;
	}

	/// <summary>
	/// Raises the <see cref="TextCommitted"/> event.
	/// </summary>
	private void RaiseTextCommitted() {
		var eventArgs = new RoutedEventArgs(TextCommittedEvent, this);
		this.OnTextCommitted(eventArgs);
	}

	private void RestartTextSearchTimer() {
		if (this.lastKeyDateTimeTimer != null) {
			this.lastKeyDateTimeTimer.Stop();
		}
		else {
			this.lastKeyDateTimeTimer = new DispatcherTimer(DispatcherPriority.Normal);
			this.lastKeyDateTimeTimer.Tick += this.TextSearchTimer_Tick;
		}

		// A one-second interval: type-ahead characters typed within a second of each other
		// accumulate into one search string.
		this.lastKeyDateTimeTimer.Interval = TimeSpan.FromSeconds(1.0);
		this.lastKeyDateTimeTimer.Start();
	}

	private void RevertText() {
		// Restoring a null baseline (before any focus or commit) passes null into Text through
		// SetTextQuietly.
		this.SetTextQuietly(this.lastTextCommitted);
		this.TextBox?.SelectAll();
	}

	/// <summary>
	/// Updates the baseline before Text, so IsInTextBoxMode reads false as soon as the new text is
	/// set.
	/// </summary>
	private void SetTextAndLastCommitted(string text) {
		this.lastTextCommitted = text;
		this.SetTextQuietly(text);
	}

	private void SetTextQuietly(string? text) {
		this.isQuietlyChangingText = true;
		try {
			this.Text = text!;
		}
		finally {
			this.isQuietlyChangingText = false;
		}
	}

	private void TextBox_GotFocus(object? sender, GotFocusEventArgs e) {
		// Records the text at focus time as the baseline; any later edit makes IsInTextBoxMode
		// true and triggers a commit on focus loss.
		this.lastTextCommitted = this.Text;
	}

	private void TextBox_KeyDown(object? sender, KeyEventArgs e) {
		// Ignores keys already handled or aimed at other elements inside the text box.
		if (e.Handled || e.Source != this.TextBox) {
			return;
		}

		switch (e.Key) {
			case global::Avalonia.Input.Key.Enter:
				// Commits before closing the popup; the popup closes even when the commit was
				// rejected and the text reverted.
				this.CommitText();

				if (this.StaysOpenOnClick)
					this.Focus();
				else
					this.ApplyInvocationFocusBehavior();

				this.IsPopupOpen = false;
				e.Handled = true;
				break;
			case global::Avalonia.Input.Key.Escape:
				if (e.KeyModifiers == KeyModifiers.None) {
					// Escape reverts only when the text differs from the baseline, then closes the
					// popup, clears any highlight and returns focus to the main focus scope.
					if (this.IsInTextBoxMode) {
						this.RevertText();
					}

					this.IsPopupOpen = false;
					this.HighlightItemInPopup(null);
					BarsFocusManager.RestoreFocusToMainFocusScope(this);
					e.Handled = true;
				}
				break;
			case global::Avalonia.Input.Key.Up:
			case global::Avalonia.Input.Key.Down: {
					if (this.IsPopupOpen) {
						var item = this.InternalHighlightNextItem(e.Key == global::Avalonia.Input.Key.Up ? NavigationDirection.Up : NavigationDirection.Down);
						if (item != null) {
							// Arrow navigation shows the highlighted item's text without
							// committing it; lastTextCommitted is unchanged, so Enter or focus
							// loss later commits that text.
							this.SetTextQuietly(this.GetItemText(item));
							this.TextBox?.SelectAll();
						}
					}
					else {
						// With the popup closed, Up or Down opens it instead of moving through
						// items.
						this.WasPopupOpenedWithKeyboard = true;
						this.IsPopupOpen = true;
					}

					e.Handled = true;
				}
				break;
			case global::Avalonia.Input.Key.Left:
			case global::Avalonia.Input.Key.Right: {
					// Left and Right navigate only in a multi-column menu; the default
					// MaxMenuColumnCount of 1 lets the text box move the caret instead.
					if (this.IsPopupOpen && this.MaxMenuColumnCount > 1) {
						var item = this.InternalHighlightNextItem(e.Key == global::Avalonia.Input.Key.Left ? NavigationDirection.Left : NavigationDirection.Right);
						if (item != null) {
							this.SetTextQuietly(this.GetItemText(item));
							this.TextBox?.SelectAll();
						}

						e.Handled = true;
					}
				}
				break;
		}
	}

	private void TextBox_LostFocus(object? sender, RoutedEventArgs e) {
		// Commits edited text on focus loss unless a commit is already running, such as when focus
		// moves during a revert.
		if (this.IsInTextBoxMode && !this.isReverting) {
			this.CommitText();
		}

		var contextFlyout = this.TextBox?.ContextFlyout;
		// While the text box's context flyout is open, clearing the selection is deferred until
		// the flyout closes, so its commands still see the selection.
		if (contextFlyout?.IsOpen ?? false) {
			contextFlyout.Closed += this.ContextFlyout_Closed;
		}
		else {
			this.TextBox?.ClearSelection();
		}
	}

	private void TextBox_PostTextInput(object? sender, RoutedEventArgs e) {
		// Runs after the text box has applied the typed input, so the search sees the updated
		// Text.
		this.HighlightItemFromTextAndPerformCompletion(null);
	}

	private void TextSearchTimer_Tick(object? sender, EventArgs e) {
		this.textSearchText = string.Empty;

		this.lastKeyDateTimeTimer?.Stop();
		// The timer is discarded rather than reused; RestartTextSearchTimer creates a new one on
		// the next keystroke.
		this.lastKeyDateTimeTimer = null;
	}

	private void UpdatePseudoClasses() {
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, PSEUDOCLASS_EDITABLE, this.IsEditable);
	}

	private void UpdateTextBindingSource() {
		BindingOperations.GetBindingExpressionBase(this, TextProperty)?.UpdateSource();
	}

	private void UpdateTextFromSelectedItem() {
		var item = this.SelectedItem;
		// No selection resets both the text and the baseline to empty.
		var text = (item != null ? this.GetItemText(item) : null) ?? string.Empty;
		this.SetTextAndLastCommitted(text);
	}

	private void WireInlineIcon() {
		// The icon resets to null when nothing is selected or no icon binding is set.
		object? icon = null;

		var item = this.SelectedItem;
		if (item != null && this.InlineIconMemberBinding is { } binding) {
			this.bindingExpressionHelper ??= new BindingExpressionHelper();
			icon = this.bindingExpressionHelper.GetBindingValue<object?>(binding, item);
		}

		this.InlineIcon = icon;
	}
}
