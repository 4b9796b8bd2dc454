using System;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Represents a simple one line text box container that can display an image, title, label, screen tips, and supports commands and star sizing.
	/// </summary>
	/// <threadsafety static="true" instance="false"/>
	public class BarTextBox : TextBox, ICommandSource, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel, ISupportsStarSizing {

		// Static fields
		private static readonly Logger _logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarTextBox));

		// Dependency properties
		/// <summary>Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> dependency property.</summary>
		public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty =
			BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarTextBox>(new StyledPropertyMetadata<bool>(defaultValue: true));
		/// <summary>Identifies the <see cref="Command"/> dependency property.</summary>
		public static readonly StyledProperty<ICommand?> CommandProperty =
			AvaloniaProperty.Register<BarTextBox, ICommand?>(nameof(Command), coerce: null, enableDataValidation: true);
		/// <summary>Identifies the <see cref="CommandParameter"/> dependency property.</summary>
		public static readonly StyledProperty<object?> CommandParameterProperty =
			AvaloniaProperty.Register<BarTextBox, object?>(nameof(CommandParameter));
		/// <summary>Identifies the <see cref="InvocationFocusBehavior"/> dependency property.</summary>
		public static readonly StyledProperty<InvocationFocusBehavior> InvocationFocusBehaviorProperty =
			BarControlService.InvocationFocusBehaviorProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="IsStarSizingAllowed"/> dependency property.</summary>
		public static readonly StyledProperty<bool> IsStarSizingAllowedProperty =
			AvaloniaProperty.Register<BarTextBox , bool>(nameof(IsStarSizingAllowed), defaultValue: false);
		/// <summary>Identifies the <see cref="Key"/> dependency property.</summary>
		public static readonly StyledProperty<string?> KeyProperty =
			BarControlService.KeyProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="KeyTipText"/> dependency property.</summary>
		public static readonly StyledProperty<string?> KeyTipTextProperty =
			KeyTipService.KeyTipTextProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="Label"/> dependency property.</summary>
		public static readonly StyledProperty<string?> LabelProperty =
			BarControlService.LabelProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="PlaceholderText"/> dependency property.</summary>
		public static readonly StyledProperty<string?> PlaceholderTextProperty =
			AvaloniaProperty.Register<BarTextBox , string?>(nameof(PlaceholderText));
		/// <summary>Identifies the <see cref="RequestedWidth"/> dependency property.</summary>
		public static readonly StyledProperty<double> RequestedWidthProperty =
			AvaloniaProperty.Register<BarTextBox , double>(nameof(RequestedWidth), defaultValue: 110d, validate: (value) => value.IsNonnegative());
		/// <summary>Identifies the <see cref="ScreenTipFooter"/> dependency property.</summary>
		public static readonly StyledProperty<object?> ScreenTipFooterProperty =
			ScreenTipService.ScreenTipFooterProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="ScreenTipHeader"/> dependency property.</summary>
		public static readonly StyledProperty<object?> ScreenTipHeaderProperty =
			ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="SmallIcon"/> dependency property.</summary>
		public static readonly StyledProperty<object?> SmallIconProperty =
			BarControlService.SmallIconProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="Title"/> dependency property.</summary>
		public static readonly StyledProperty<string?> TitleProperty =
			BarControlService.TitleProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="ToolBarItemCollapseBehavior"/> dependency property.</summary>
		public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty =
			BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarTextBox>();
		/// <summary>Identifies the <see cref="VariantSize"/> dependency property.</summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty =
			BarControlService.VariantSizeProperty.AddOwner<BarTextBox>();

		// Fields
		private string? _initialTextValue;
		/// <summary>
		/// Command-driven enablement. It is folded into IsEnabled through coercion, so setting
		/// IsEnabled to true cannot override a command that cannot execute.
		/// </summary>
		private bool _isEnabled = true;

		/// <summary>
		/// Initializes the <see cref="BarTextBox"/> class.
		/// </summary>
		static BarTextBox() {
			// Override metadata
			BarControlService.HasExternalHeaderProperty.OverrideDefaultValue<BarTextBox>(true);
			// The IsEnabled coercion below forces false while the command cannot execute;
			// otherwise the requested value passes through unchanged.
			BarControlService.PanelSpacingSuggestionProperty.OverrideDefaultValue<BarTextBox>(PanelSpacingSuggestion.Both);
			InputElement.IsEnabledProperty.OverrideMetadata<BarTextBox>(new StyledPropertyMetadata<bool>(defaultValue: true, coerce: (d, value) => (((BarTextBox)d).GetIsEnabled()) ? value : false));
			// A Collapsed variant size forces IsVisible to false regardless of the requested
			// value.
			Visual.IsVisibleProperty.OverrideMetadata<BarTextBox>(new StyledPropertyMetadata<bool>(defaultValue: true, coerce: (d, value) => (((BarTextBox)d).VariantSize != VariantSize.Collapsed) ? value : false));
			// Register property changed handlers
			CommandProperty.Changed.AddClassHandler<BarTextBox>((x, e) => x.OnCommandPropertyChanged(e));
			// CanExecute can depend on the parameter, so a parameter change re-queries it.
			CommandParameterProperty.Changed.AddClassHandler<BarTextBox>((x, e) => x.UpdateCommandState());
			// Set up service configurations
			ScreenTipService.ConfigureScreenTipProperties<BarTextBox>();
			// Register event handlers
			ContextRequestedEvent.AddClassHandler<BarTextBox>(OnContextRequested, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
			// Listens on both direct and bubbling routes, but not to events that are already
			// handled.
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarTextBox>(OnKeyTipInvoked, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarTextBox"/> class.
		/// </summary>
		public BarTextBox() {
			AssemblyInfo.Instance.ValidateLicense(this);
			// Runs Key through its coercion once at construction, so the coerced value is in place
			// before any assignment.
			this.CoerceValue(KeyProperty);
		}

		/// <summary>
		/// Handles the CanExecuteChanged event of the Command.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event information.</param>
		void ICommandSource.CanExecuteChanged(object? sender, EventArgs e) => this.Command_CanExecuteChanged(sender, e);

		/// <summary>
		/// Returns the step count for a particular <see cref="VariantSize"/>.
		/// </summary>
		/// <param name="variantSize">The variant size whose step count is requested.</param>
		/// <returns>An integer value indicating the step count.</returns>
		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

		/// <summary>
		/// Returns whether a particular <see cref="VariantSize"/> is supported by the item.
		/// </summary>
		/// <param name="container">The container in which the item resides.</param>
		/// <param name="variantSize">The variant size whose support is being queried.</param>
		/// <returns><c>true</c> if the variant size is supported; otherwise, <c>false</c>.</returns>
		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			// A container that is not an AvaloniaObject cannot report a layout mode and falls
			// through to the small-sizes-only rule.
			AvaloniaObject? containerObject = container as AvaloniaObject;
			// Handle the simplified layout's behaviors explicitly; otherwise support only the smaller variant sizes
			if ((containerObject != null) && (Ribbon.GetLayoutMode(containerObject) == RibbonLayoutMode.Simplified)) return (BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.ToolBarItemCollapseBehavior, ItemVariantBehavior.AlwaysSmall, variantSize));
			else return (variantSize <= VariantSize.Small);
		}

		/// <summary>
		/// Measures the preferred size of the item.
		/// </summary>
		/// <param name="container">The hosting container of the variant size item.</param>
		/// <param name="availableSize">The available size that item can assume.</param>
		/// <returns>A <see cref="Size"/> representing the new <see cref="Control.DesiredSize"/> to apply.</returns>
		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
			// A container is required. It builds the measure size with infinity as the first
			// extent, so the item reports its own preference; MeasureOverride then fixes the
			// width.
			if (container == null) throw new ArgumentNullException(nameof(container));
			// Make sure to put into the layout queue
			this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
			return (this.DesiredSize);
		}

		/// <summary>
		/// Gets the index of the current item's variant size step.
		/// </summary>
		/// <value>The index of the current item's variant size step.</value>
		int IVariantSizeItem.VariantStepIndex {
			// The item has exactly one step (GetVariantStepCount returns 1), so the index is
			// always 0 and assignments are ignored.
			get => 0;
			set { }
		}

		private bool GetIsEnabled() => _isEnabled;

		private void SetIsEnabled(bool value) {
			// Re-coerces IsEnabled only on a real change, avoiding needless property
			// notifications.
			if (_isEnabled != value) {
				_isEnabled = value;
				this.CoerceValue(InputElement.IsEnabledProperty);
			}
		}

		/// <summary>
		/// Commits the <see cref="Text"/> value and executes the <see cref="Command"/>.
		/// </summary>
		/// <returns><c>true</c> if the command was executed; otherwise, <c>false</c>.</returns>
		private bool CommitTextIfDataContextDifferent() {
			// Order matters. Re-capturing the baseline first makes HasTextChanged false, so a
			// following LostFocus does not commit again. The text is pushed to its source before
			// the command runs, so the command sees the new value.
			CaptureInitialCommittedValue();
			CommitText();
			return (CommandHelper.Invoke(this.Command, this.CommandParameter, CommandOperation.Execute));
		}

		private void CommitText() {
			// With no binding on Text nothing is written back, but the command still runs.
			BindingExpressionBase? bindingExpression = BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty);
			if (bindingExpression != null) bindingExpression.UpdateSource();
		}

		/// <summary>
		/// Gets whether the text has changed.
		/// </summary>
		/// <value><c>true</c> if the text has changed; otherwise, <c>false</c>.</value>
		private bool HasTextChanged => (_initialTextValue != this.Text);

		private void Command_CanExecuteChanged(object? sender, EventArgs e) => this.UpdateCommandState();

		/// <summary>
		/// Called when the command changes.
		/// </summary>
		/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that contains the event data.</param>
		private void OnCommandPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			(ICommand? OldCommand, ICommand? NewCommand) = e.GetOldAndNewValue<ICommand>();

			// Update the instance tracking the new elements
			if (((ILogical)this).IsAttachedToLogicalTree) {
				// Subscriptions are changed only while attached. Otherwise the attach and detach
				// overrides take care of them, which keeps additions and removals paired. Removal
				// with a new delegate works because delegate equality compares target and method.
				if (OldCommand != null) OldCommand.CanExecuteChanged -= new EventHandler(this.Command_CanExecuteChanged);
				if (NewCommand != null) NewCommand.CanExecuteChanged += new EventHandler(this.Command_CanExecuteChanged);
			}

			// Label, tooltip and key tip may be derived from the command, so their coerced values
			// are refreshed as well.
			this.UpdateCommandState();
			ScreenTipService.RequestCoerceToolTipPropertyValue(this);
			BarControlService.RequestCoerceLabelPropertyValue(this);
			KeyTipService.RequestCoerceKeyTipTextPropertyValue(this);
		}

		/// <summary>
		/// Called when the context is requested.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A <see cref="ContextRequestedEventArgs"/> that contains the event data.</param>
		private static void OnContextRequested(object? sender, ContextRequestedEventArgs e) {
			if (sender is not TextBox control) return;
			// Check if the context menu was requested outside of the text area of the control
			if (!e.TryGetPosition(control, out var point)) return;
			// The text area is the control's bounds shrunk by its border and padding. Requests
			// inside it are left to the TextBox's own menu. Example: at 100×24 with border 1 and
			// padding 4 on every side, the text area is 90×14 at (5,5), so a right-click at (2,10)
			// falls outside it and goes to the bar.
			var controlBounds = control.Bounds;
			var controlAvailableBounds = new Rect(controlBounds.Size);
			var padding = new Thickness(-control.BorderThickness.Left - control.Padding.Left, -control.BorderThickness.Top - control.Padding.Top,
				-control.BorderThickness.Right - control.Padding.Right, -control.BorderThickness.Bottom - control.Padding.Bottom);
			controlAvailableBounds = controlAvailableBounds.Inflate(padding);
			if (controlAvailableBounds.Contains(point)) return;
			// Try to open the root bar control's context menu for the control
			if (BarControlService.GetRootBarControl(control) is IRootBarControl rootBarControl) {
				// Marked handled only if the root bar control actually opened a menu.
				if (rootBarControl.OpenContextMenuForElement(control))
					e.Handled = true;
			}
		}

		/// <summary>
		/// Called when the key tip is invoked.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
		private static void OnKeyTipInvoked(object? sender, RoutedEventArgs e) => (sender as BarTextBox)?.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);

		/// <summary>
		/// Puts the focus to the bar.
		/// </summary>
		private void PutFocusToBar() {
			// Any other behavior leaves focus where it is.
			switch (this.InvocationFocusBehavior) {
				case InvocationFocusBehavior.Self:
					this.Focus();
					break;
				case InvocationFocusBehavior.Default:
					BarsFocusManager.RestoreFocusToMainFocusScope(this);
					break;
			}
		}

		/// <summary>
		/// Resets the <see cref="Text"/> back to the initially captured value.
		/// </summary>
		private void CancelChanges() {
			// Reset text
			this.Text = _initialTextValue;
			// Selecting all after a revert lets the next keystroke replace the restored text.
			this.SelectAll();
		}

		/// <summary>
		/// Updates the value for the content's text.
		/// </summary>
		private void CaptureInitialCommittedValue() {
			// This baseline drives both HasTextChanged and the Escape revert.
			_initialTextValue = this.Text;
		}

		/// <summary>
		/// Gets the preferred width of the control.
		/// </summary>
		/// <value>The preferred width of the control.</value>
		private double PreferredWidth {
			get {
				double requestedWidth = this.RequestedWidth;
				double scaleUnit = LayoutSettings.Instance.ScaleUnit;
				// Adjusts the requested width for the layout scale unit. With the default 110:
				// scale unit 4 gives 110 × 0.9285714… − 4 ≈ 98.14 (clamped at 0), scale unit 8
				// gives 110 + 6 = 116, and any other unit gives 110 unchanged.
				if (scaleUnit == 4d)
					return Math.Max(0d, requestedWidth * 0.9285714285714286 - (scaleUnit - 2d) * 2d);
				else if (scaleUnit == 8d)
					return requestedWidth + (scaleUnit - 2d);
				else
					return requestedWidth;
			}
		}

		/// <summary>
		/// Updates the enabled state.
		/// </summary>
		private void UpdateCommandState() {
			// With no command the control is always enabled.
			if (this.Command == null) SetIsEnabled(true);
			else SetIsEnabled(CommandHelper.CanExecute(this.Command, this.CommandParameter));
		}

		/// <summary>
		/// Gets or sets whether the item can be cloned to the Ribbon QAT.
		/// </summary>
		/// <value><c>true</c> if the item can be cloned to the Ribbon QAT; otherwise, <c>false</c>.</value>
		public bool CanCloneToRibbonQuickAccessToolBar {
			get => this.GetValue(CanCloneToRibbonQuickAccessToolBarProperty);
			set => this.SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value);
		}

		/// <summary>
		/// Gets or sets a command to be invoked when the text is committed.
		/// </summary>
		/// <value>An <see cref="ICommand"/> to invoke when the text is committed.</value>
		public ICommand? Command {
			get => this.GetValue(CommandProperty);
			set => this.SetValue(CommandProperty, value);
		}

		/// <summary>
		/// Gets or sets a value passed to the <see cref="Command"/>.
		/// </summary>
		/// <value>The value passed to the <see cref="Command"/>.</value>
		public object? CommandParameter {
			get => this.GetValue(CommandParameterProperty);
			set => this.SetValue(CommandParameterProperty, value);
		}

		/// <summary>
		/// Gets or sets the focus behavior that is used when the container is invoked.
		/// </summary>
		/// <value>The focus behavior that is used when the container is invoked.</value>
		public InvocationFocusBehavior InvocationFocusBehavior {
			get => this.GetValue(InvocationFocusBehaviorProperty);
			set => this.SetValue(InvocationFocusBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets whether star sizing is enabled.
		/// </summary>
		/// <value><c>true</c> if star sizing is enabled; otherwise, <c>false</c>. The default is <c>false</c>.</value>
		public bool IsStarSizingAllowed {
			get => this.GetValue(IsStarSizingAllowedProperty);
			set => this.SetValue(IsStarSizingAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets a value that becomes the base for <see cref="KeyTip"/>s on controls that need a unique key within the whole <see cref="LogicalTreeHelper">logical tree</see> where they are used.
		/// </summary>
		/// <value>The key that serves as the basis for a unique key tip within the application instance.</value>
		public string? Key {
			get => this.GetValue(KeyProperty);
			set => this.SetValue(KeyProperty, value);
		}

		/// <summary>
		/// Gets or sets a value that represents the string that should be used as the <see cref="KeyTip"/> for an element that needs to be activated from the keyboard when no unique value can be generated automatically.
		/// </summary>
		/// <value>The string that should be used as the key tip when an element does not provide an explicit unique value and cannot be activated from the keyboard through a unique, generated key tip.</value>
		public string? KeyTipText {
			get => this.GetValue(KeyTipTextProperty);
			set => this.SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets a value converted into a string that is displayed as the control's header.
		/// </summary>
		/// <value>The string that is displayed as the control's header.</value>
		public string? Label {
			get => this.GetValue(LabelProperty);
			set => this.SetValue(LabelProperty, value);
		}

		/// <summary>
		/// Measures the control.
		/// </summary>
		/// <param name="constraint">Indicates an upper limit size that should not be exceeded.</param>
		/// <returns>The desired size of the control.</returns>
		protected override Size MeasureOverride(Size constraint) {
			double width;
			// An explicit Width wins over the derived preferred width. NaN means Width is unset.
			if (double.IsNaN(this.Width)) width = this.PreferredWidth;
			else width = this.Width;
			// The chosen width replaces the available width, and the reported width is that value
			// whatever the base measure returns. Only the height comes from the base, rounded away
			// from zero.
			constraint = constraint.WithWidth(width);
			var desiredSize = base.MeasureOverride(constraint);
			desiredSize = new Size(width, desiredSize.Height.Round(RoundMode.AwayFromZero));
			return (desiredSize);
		}

		/// <summary>
		/// Called when an element is added to a rooted logical tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnAttachedToLogicalTree(e);
			// Pairs with the unsubscription on detach. CanExecute is re-queried because it may
			// have changed while the control was detached.
			if (this.Command != null) {
				this.Command.CanExecuteChanged += new EventHandler(this.Command_CanExecuteChanged);
				this.UpdateCommandState();
			}
		}

		/// <summary>
		/// Creates the <see cref="AutomationPeer"/> for the control.
		/// </summary>
		/// <returns>The control's <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return (new BarTextBoxAutomationPeer(this));
		}

		/// <summary>
		/// Called when an element is removed from a rooted logical tree.
		/// </summary>
		/// <param name="e">A <see cref="LogicalTreeAttachmentEventArgs"/> that contains the event data.</param>
		protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnDetachedFromLogicalTree(e);
			if (this.Command != null) {
				// Unsubscribes so the command does not keep raising events into a detached
				// control.
				this.Command.CanExecuteChanged -= new EventHandler(this.Command_CanExecuteChanged);
			}
		}

		/// <summary>
		/// Called when focus is received.
		/// </summary>
		/// <param name="e">A <see cref="GotFocusEventArgs"/> that contains the event data.</param>
		protected override void OnGotFocus(GotFocusEventArgs e) {
			base.OnGotFocus(e);
			// Every focus entry starts a new edit session against the current text.
			this.CaptureInitialCommittedValue();
		}

		/// <summary>
		/// Called when the key tip is invoked.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		}

		/// <summary>
		/// Called when focus is lost.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnLostFocus(RoutedEventArgs e) {
			base.OnLostFocus(e);
			// Leaving the control commits the text and runs the command, but only when the text
			// differs from the baseline.
			if (this.HasTextChanged)
				CommitTextIfDataContextDifferent();
		}

		/// <summary>
		/// Called before the <see cref="InputElement.KeyDown"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			// Reacts only to keys the base TextBox left unhandled and that originate from this
			// control itself.
			if (!e.Handled && (e.Source == this)) {
				Key key = e.Key;
				switch (key) {
					case global::Avalonia.Input.Key.Enter:
						// Enter commits and runs the command even when the text is unchanged, then
						// moves focus according to InvocationFocusBehavior.
						CommitTextIfDataContextDifferent();
						PutFocusToBar();
						e.Handled = true;
						break;
					case global::Avalonia.Input.Key.Escape:
						// Escape with modifiers is left unhandled. Plain Escape is consumed only
						// when there is something to revert, so otherwise it keeps bubbling.
						if (e.KeyModifiers != KeyModifiers.None) return;
						// If the initial value doesn't match the latest content value then revert it
						if (this.HasTextChanged) {
							CancelChanges();
							e.Handled = true;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the text that is displayed in the control until the value is changed by a user action or some other operation.
		/// </summary>
		/// <value>The text that is displayed in the control.</value>
		public string? PlaceholderText {
			get => this.GetValue(PlaceholderTextProperty);
			set => this.SetValue(PlaceholderTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the width that should be requested.
		/// </summary>
		/// <value>The requested width.</value>
		public double RequestedWidth {
			get => this.GetValue(RequestedWidthProperty);
			set => this.SetValue(RequestedWidthProperty, value);
		}

		/// <summary>
		/// Gets or sets the footer to use for the <see cref="Control.ToolTip"/>.
		/// </summary>
		/// <value>The footer to use for the <see cref="Control.ToolTip"/>.</value>
		public object? ScreenTipFooter {
			get => this.GetValue(ScreenTipFooterProperty);
			set => this.SetValue(ScreenTipFooterProperty, value);
		}

		/// <summary>
		/// Gets or sets the header to use for the <see cref="Control.ToolTip"/>.
		/// </summary>
		/// <value>The header to use for the <see cref="Control.ToolTip"/>.</value>
		public object? ScreenTipHeader {
			get => this.GetValue(ScreenTipHeaderProperty);
			set => this.SetValue(ScreenTipHeaderProperty, value);
		}

		/// <summary>
		/// Gets or sets an <see cref="Object"/> to display as the small icon.
		/// </summary>
		/// <value>An <see cref="Object"/> to display as the small icon.</value>
		public object? SmallIcon {
			get => this.GetValue(SmallIconProperty);
			set => this.SetValue(SmallIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the title text.
		/// </summary>
		/// <value>The item's title text.</value>
		public string? Title {
			get => this.GetValue(TitleProperty);
			set => this.SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="ItemCollapseBehavior"/> to use when the item is hosted in a ToolBar.
		/// </summary>
		/// <value>An <see cref="ItemCollapseBehavior"/> indicating how the item responds to overflow when hosted within a ToolBar.</value>
		public ItemCollapseBehavior ToolBarItemCollapseBehavior {
			get => this.GetValue(ToolBarItemCollapseBehaviorProperty);
			set => this.SetValue(ToolBarItemCollapseBehaviorProperty, value);
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </summary>
		/// <returns>A <see cref="String"/> that represents the current <see cref="Object"/>.</returns>
		public override string ToString() {
			// Includes the label so instances can be told apart in logs and the debugger.
			return (this.GetType().FullName + "[Label='" + this.Label + "']");
		}

		/// <summary>
		/// Gets or sets the <see cref="VariantSize"/> for the item.
		/// </summary>
		/// <value>The variant size for the item.</value>
		public VariantSize VariantSize {
			get => this.GetValue(VariantSizeProperty);
			set => this.SetValue(VariantSizeProperty, value);
		}

	}

}
