using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>
	/// Represents the base class for popup container based controls within a bars
	///  host.
	/// </summary>
	[TemplatePart("PART_PopupToggle", typeof(IInputElement))]
	[TemplatePart("PART_Popup", typeof(Popup))]
	[PseudoClasses(":layout-mode-classic", ":layout-mode-simplified")]
	[PseudoClasses(":pressed", ":flyout-open")]
	[PseudoClasses(":pointerover-indicator")]
	public abstract class BarPopupButtonBase : MenuBase, ICommandSource {

		private IDisposable? buttonToggleBinding;
		private bool isPressed;
		private DateTime? lastClosed;
		private IInputElement? popupToggle;
		private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarPopupButtonBase));

		/// <summary>
		/// Identifies the <see cref="CanEffectivelyExecute"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanEffectivelyExecuteProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, bool>(
				nameof(CanEffectivelyExecute),
				true);

		/// <summary>
		/// Identifies the <see cref="CanEffectivelyOpenPopup"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanEffectivelyOpenPopupProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, bool>(
				nameof(CanEffectivelyOpenPopup),
				true);

		/// <summary>
		/// Identifies the <see cref="Command"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> CommandProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, ICommand?>(
				nameof(Command),
				null,
				false,
				BindingMode.OneWay,
				null,
				null,
				true);

		/// <summary>
		/// Identifies the <see cref="CommandParameter"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> CommandParameterProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, object?>(
				nameof(CommandParameter));

		/// <summary>
		/// Identifies the <see cref="HasLabel"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> HasLabelProperty =
			BarControlService.HasLabelProperty.AddOwner<BarPopupButtonBase>();

		/// <summary>
		/// Identifies the <see cref="IsPointerOverPopupToggle"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsPointerOverPopupToggleProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(IsPointerOverPopupToggle));

		/// <summary>
		/// Identifies the <see cref="IsPressed"/> dependency property.
		/// </summary>
		public static readonly DirectProperty<BarPopupButtonBase, bool> IsPressedProperty =
			AvaloniaProperty.RegisterDirect<BarPopupButtonBase, bool>(
				nameof(IsPressed),
				b => b.IsPressed);

		/// <summary>
		/// Identifies the <see cref="KeyTipText"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyTipTextProperty =
			KeyTipService.KeyTipTextProperty.AddOwner<BarPopupButtonBase>();

		/// <summary>
		/// Identifies the <see cref="Label"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty =
			BarControlService.LabelProperty.AddOwner<BarPopupButtonBase>();

		/// <summary>
		/// Identifies the <see cref="ParentGalleryMinWidth"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<double> ParentGalleryMinWidthProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, double>(
				nameof(ParentGalleryMinWidth),
				0d);

		/// <summary>
		/// Identifies the <see cref="PopupIndicatorTemplate"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, IDataTemplate?>(nameof(PopupIndicatorTemplate));

		/// <summary>
		/// Identifies the <see cref="PopupOpeningCommand"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty =
			AvaloniaProperty.Register<BarPopupButtonBase, ICommand?>(
				nameof(PopupOpeningCommand),
				null,
				false,
				BindingMode.OneWay,
				null,
				null,
				true);

		/// <summary>
		/// Identifies the <see cref="OpeningEvent"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<CancelRoutedEventArgs> OpeningEvent =
			RoutedEvent.Register<BarPopupButtonBase, CancelRoutedEventArgs>(
				nameof(Opening),
				RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the <see cref="Popup"/> is opening.
		/// </summary>
		public event EventHandler<CancelRoutedEventArgs> Opening {
			add => AddHandler(OpeningEvent, value);
			remove => RemoveHandler(OpeningEvent, value);
		}

		static BarPopupButtonBase() {
			FocusableProperty.OverrideDefaultValue<BarPopupButtonBase>(true);
			// Items are hosted in a BarMenuPanel unless a style or template overrides it.
			ItemsControl.ItemsPanelProperty.OverrideDefaultValue<BarPopupButtonBase>(new FuncTemplate<Panel?>(() => new BarMenuPanel()));

			AutomationProperties.AccessibilityViewProperty.OverrideDefaultValue<BarPopupButtonBase>(AccessibilityView.Control);
			AutomationProperties.ControlTypeOverrideProperty.OverrideDefaultValue<BarPopupButtonBase>(AutomationControlType.Button);

			BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarPopupButtonBase>(true);
			BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

			CommandProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnCommandPropertyChanged(e));
			// A new parameter can change CanExecute, so the enabled state is re-evaluated.
			CommandParameterProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnCommandCanExecuteChanged(x, EventArgs.Empty));

			CanEffectivelyExecuteProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdateIsEffectivelyEnabled());
			CanEffectivelyOpenPopupProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdateIsEffectivelyEnabled());
			IsOpenProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnIsOpenPropertyChanged());
			IsPointerOverPopupToggleProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdatePseudoClasses());
			IsPressedProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdatePseudoClasses());

			// Child galleries re-lay out their item hosts so they pick up the new minimum width.
			ParentGalleryMinWidthProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => {
				BarsHelper.ExecuteOnItemsControlChildren<BarMenuGallery>(x, (c) => c.InvalidateItemsHostPanelLayouts());
			});
			PopupOpeningCommandProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnPopupOpeningCommandPropertyChanged(e));
			Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdatePseudoClasses());

			KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarPopupButtonBase>(OnKeyTipInvoked);
			KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarPopupButtonBase>(OnKeyTipOpening);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarPopupButtonBase"/> class.
		/// </summary>
		protected BarPopupButtonBase() {
			AssemblyInfo.Instance.ValidateLicense(this);
		}

		/// <summary>
		/// Called when <see cref="ICommandSource.CanExecuteChanged"/> is raised from a command.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		void ICommandSource.CanExecuteChanged(object? sender, EventArgs e)
			=> OnCommandCanExecuteChanged(sender, e);

		private void FocusSelectedContainerOrFirstChildContainer() {
			// When the popup opens we focus the first suitable menu item or gallery item, otherwise
			//  the first child element in the popup that is focusable and tab-stop is focused
			var popup = Popup;
			// Nothing is focused when there is no popup or it is closed.
			var isPopupOpen = popup?.IsOpen ?? false;
			if (!isPopupOpen)
				return;

			// Containers are scanned in item order and the first that qualifies wins. A gallery
			// listed before any usable menu item therefore takes focus, and indexes with no
			// realized container are skipped.
			for (var i = 0; i < Items.Count; i++) {
				var container = ContainerFromIndex(i);
				if (container is MenuItem menuItem) {
					if (menuItem.Focusable && menuItem.IsVisible && menuItem.IsEnabled) {
						using var _ = logger?.BeginScope();
						menuItem.Focus(NavigationMethod.Tab);
						return;
					}
				}
				else if (container is BarMenuGallery galleryMenu
					&& galleryMenu.Items.Any()
					&& galleryMenu.IsVisible
					&& galleryMenu.IsEnabled
				) {
					// Focus the selected gallery item, if any
					if (galleryMenu.SelectedItem is not null
						&& galleryMenu.ContainerFromItem(galleryMenu.SelectedItem) is BarGalleryItem { IsEnabled: true } selectedGalleryItem
					) {
						using var _ = logger?.BeginScope();
						selectedGalleryItem.Focus(NavigationMethod.Tab);
						return;
					}

					// Otherwise focus the first enabled gallery item
					for (var j = 0; j < galleryMenu.Items.Count; j++) {
						if (galleryMenu.ContainerFromIndex(j) is BarGalleryItem { IsEnabled: true } galleryItem) {
							using var _ = logger?.BeginScope();
							galleryItem.Focus(NavigationMethod.Tab);
							return;
						}
					}
				}
			}

			// The popup is non-null here because the open check above returned otherwise. Key tip
			// mode is stopped only on this fallback path.
			var child = popup!.Child?.GetLogicalDescendants().OfType<Control>().FirstOrDefault(c => c.Focusable && c.IsTabStop);
			if (child is not null) {
				KeyTipService.Current.EnsureKeyTipModeStopped();

				using var _ = logger?.BeginScope();
				child.Focus(NavigationMethod.Tab);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the command is effectively executable.
		/// </summary>
		public bool CanEffectivelyExecute {
			get => GetValue(CanEffectivelyExecuteProperty);
			protected set => SetValue(CanEffectivelyExecuteProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether the popup can currently be opened, taking into account
		/// things like the popup command can be executed.
		/// </summary>
		public bool CanEffectivelyOpenPopup {
			get => GetValue(CanEffectivelyOpenPopupProperty);
			protected set => SetValue(CanEffectivelyOpenPopupProperty, value);
		}

		/// <summary>
		/// Removes the specified element from the collection of elements representing the menu item content.
		/// </summary>
		/// <param name="container">The element used to display the specified object.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			base.ClearContainerForItemOverride(container);

			// Clear instance settings that have been automatically bound
			BarsHelper.ClearCommonParentElementPropertyBindings(container);
		}

		/// <summary>
		/// Closes a <see cref="MenuBase" />.
		/// </summary>
		public override void Close() {
			// Submenus close before IsOpen is cleared. When already closed, nothing is raised and
			// lastClosed is not updated.
			if (IsOpen) {
				// Close any submenus
				foreach (var item in GetRealizedContainers().OfType<MenuItem>()) {
					item.Close();
				}

				IsOpen = false;

				// Reset the selected index
				SelectedIndex = -1;

				UpdatePseudoClasses();
				RaiseClosed();
				// Read by the toggle's pointer handler to ignore a press that immediately follows
				// a close.
				lastClosed = DateTime.Now;
			}
		}

		/// <summary>
		/// Gets or sets the command to execute when the popup toggle button is clicked.
		/// </summary>
		public ICommand? Command {
			get => GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		/// <summary>
		/// Gets or sets a user defined data value that is passed to the command.
		/// </summary>
		public object? CommandParameter {
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		/// <summary>
		/// Creates or identifies the element used to display item content to the user.
		/// </summary>
		/// <param name="item">The content.</param>
		/// <param name="index">The content index.</param>
		/// <param name="recycleKey">An optional recycle key.</param>
		/// <returns>An element used to display the specified object.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
			// Try to create a container using the item container template selector, in case menu items are being
			//  added directly as items
			var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			// If the selector gives nothing that can be wrapped, the item itself is wrapped, with
			// a plain BarMenuItem as the last resort, so a container is always returned.
			Control? container = templateSelector is null ? null : BarsHelper.CreateItemsControlContainer(templateSelector, this, item);

			// If the wrapping is not possible...
			if (BarMenuControlWrapper.WrapContainer(container) is not { } wrapperContainer) {
				// Attempt to wrap the content, falling back to a default menu item if necessary
				wrapperContainer = BarMenuControlWrapper.WrapItem(item) ?? new BarMenuItem();
			}

			return wrapperContainer;
		}

		/// <summary>
		/// Performs special handling when the control is activated via the keyboard.
		/// </summary>
		protected internal virtual void ExecuteClickFromKeyboard() {
			// The flag is set before Open so the deferred focus step moves into the popup content.
			WasPopupOpenedWithKeyboard = true;
			Open();
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control displays a label.
		/// </summary>
		/// <value><c>true</c> if the control displays a label; otherwise, <c>false</c>.</value>
		public bool HasLabel {
			get => GetValue(HasLabelProperty);
			private set => SetValue(HasLabelProperty, value);
		}

		/// <summary>
		/// Gets a value that indicates whether the <see cref="InputElement" /> is enabled in its current state.
		/// When overriding the IsEnabledCore property, the value should be true if the control is
		/// enabled; otherwise false.
		/// </summary>
		/// <returns>
		/// A value that indicates whether the control is enabled in its current state; <c>true</c> if
		/// the control is enabled; otherwise, <c>false</c>.
		/// </returns>
		protected override bool IsEnabledCore => base.IsEnabled && (CanEffectivelyExecute || CanEffectivelyOpenPopup);

		/// <summary>
		/// Gets or sets a value indicating whether the cursor is positioned over the toggle button (as the
		/// dropdown button overlay is hidden unless this is set to <c>true</c>).
		/// </summary>
		public bool IsPointerOverPopupToggle {
			get => GetValue(IsPointerOverPopupToggleProperty);
			private set => SetValue(IsPointerOverPopupToggleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control displays it's pressed state.
		/// </summary>
		public bool IsPressed {
			get => isPressed;
			private set => SetAndRaise(IsPressedProperty, ref isPressed, value);
		}

		/// <summary>
		/// Gets or sets the key tip text.
		/// </summary>
		public string? KeyTipText {
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the control label.
		/// </summary>
		public string? Label {
			get => GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		/// <summary>
		/// Gets the maximum height to allow the popup content to be. By default this is not restricted and therefore
		///  returns <see cref="double.PositiveInfinity"/>.
		/// </summary>
		protected virtual double MaxPopupHeight => double.PositiveInfinity;

		/// <summary>
		/// Gets the minimum width to allow the popup content to be. By default this is this popup button's width.
		/// </summary>
		protected virtual double MinPopupWidth => Bounds.Width;

		/// <summary>
		/// Gets or sets the read-only dependency property that indicates the minimum width that may be
		/// required by parent galleries.  Used to ensure that the minimum width of button-type controls
		/// are large enough to avoid clipping on buttons that contain labels.
		/// </summary>
#pragma warning disable CA1721 // Property names should not match get methods
		public double ParentGalleryMinWidth { get => GetValue(ParentGalleryMinWidthProperty); protected set => SetValue(ParentGalleryMinWidthProperty, value); }
#pragma warning restore CA1721 // Property names should not match get methods

		/// <summary>
		/// Gets an indication whether the specified item is (or is eligible to be) its own container.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The container index.</param>
		/// <param name="recycleKey">When this method returns, contains out value of null.</param>
		/// <returns>true if the item is its own container; otherwise, false.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// Items the base needs no container for, or objects flagged as menu controls, act as
			// their own containers and get no recycle key.
			if (!base.NeedsContainerOverride(item, index, out _) || (item is AvaloniaObject itemAsAvaloniaObject && BarControlService.GetIsMenuControl(itemAsAvaloniaObject))) {
				recycleKey = null;
				return false;
			}

			recycleKey = ItemsControl.DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// Invoked when the TemplateBinding's ControlTemplate is (re)created.
		/// </summary>
		/// <param name="e">The template's parent.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			Popup = e.NameScope.Get<Popup>("PART_Popup");
			// Assigning the toggle moves the pointer handler and the pointer-over binding off any
			// previous template's toggle.
			PopupToggle = e.NameScope.Get<IInputElement>("PART_PopupToggle");

			base.OnApplyTemplate(e);
		}

		/// <summary>
		/// Notifies that a control has been added to a logical tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnAttachedToLogicalTree(e);

			var hasCommand = false;
			// CanExecuteChanged subscriptions exist only while attached to the logical tree and
			// are removed on detach. The property-changed handlers move subscriptions only while
			// attached, so the two stay balanced.
			if (Command != null) {
				Command.CanExecuteChanged += OnCommandCanExecuteChanged;
				hasCommand = true;
			}
			if (PopupOpeningCommand != null) {
				PopupOpeningCommand.CanExecuteChanged += OnCommandCanExecuteChanged;
				hasCommand = true;
			}
			if (hasCommand) {
				UpdateEnabledProperties();
			}
		}

		/// <summary>
		/// Occurs when the popup button is clicked, opening the popup if it is not already open.
		/// </summary>
		protected virtual void OnClick() {
			if (!IsOpen)
				Open();
		}

		/// <summary>
		/// Invoked when the menu is closed. Propagates the routed event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected virtual void OnClosed(RoutedEventArgs e) {
			RaiseEvent(e);

			// The flag is cleared after Closed is raised, so Closed handlers still see how the
			// popup was opened.
			WasPopupOpenedWithKeyboard = false;
		}

		/// <summary>
		/// Notifies that a control has been removed from a logical tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnDetachedFromLogicalTree(e);

			if (Command != null) {
				Command.CanExecuteChanged -= OnCommandCanExecuteChanged;
			}

			if (PopupOpeningCommand != null) {
				PopupOpeningCommand.CanExecuteChanged -= OnCommandCanExecuteChanged;
			}
		}

		/// <summary>
		/// Calls the <see cref="Close()"/> method when this control is detached from the visual
		///  tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
			base.OnDetachedFromVisualTree(e);

			// When our visual tree is unloaded, close the
			// popup button if it is open
			Close();
		}

		/// <summary>
		/// Occurs when the user presses a key while the popup button has focus.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			Key key = e.Key;
			switch (key) {
				case Key.Enter:
					if (!IsOpen) {
						OnClick();
						e.Handled = true;
					}
					break;
				case Key.Escape:
					if (IsOpen) {
						// Focus returns to the button when it lives in the main focus scope or the
						// popup was opened by keyboard. Otherwise focus goes back to the main
						// focus scope, and either way this happens before closing.
						if (BarsFocusManager.IsInMainFocusScope(this) || WasPopupOpenedWithKeyboard)
							Focus(NavigationMethod.Tab);
						else
							BarsFocusManager.RestoreFocusToMainFocusScope();

						Close();
						e.Handled = true;
					}
					break;
				case Key.Space:
					// Space only shows the pressed state on key down; the click happens on key up,
					// like a button.
					if (!IsOpen) {
						IsPressed = true;
						e.Handled = true;
					}
					break;
				// Alt-Up Arrow or Alt-Down Arrow
				case Key.Up:
				case Key.Down:
					// Alt+Up or Alt+Down toggles the popup and marks it keyboard-opened only when
					// opening. Plain arrows move focus from the items panel into the first usable
					// container, unless the key was already handled.
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
						if (!IsOpen)
							WasPopupOpenedWithKeyboard = true;
						TogglePopup();
						e.Handled = true;
					}
					else if (!e.Handled && IsOpen && ItemsPanelRoot is { IsFocused: true }) {
						FocusSelectedContainerOrFirstChildContainer();
						e.Handled = true;
					}
					break;
			}

			// The base handler runs for every key, handled or not.
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Occurs when a key tip is invoked for the bar popup button, opening its popup.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// The class handler also sees events bubbling from descendants, so only key tips aimed
			// at this control open it.
			if (e.Source != this)
				return;

			// Open the popup to get access to the items
			WasPopupOpenedWithKeyboard = true;
			Open();

			// Pop back to opening layout when done with key tips
			e.PopScopeAction = () => {
				Close();
				Focus();
			};

			// Set the target scope
			e.TargetScope = Popup?.Child;

			e.Handled = true;
		}

		/// <summary>
		/// Occurs when a key tip is opening for the bar popup button.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		}

		/// <summary>
		/// Occurs when the user releases a key while the popup button has focus.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnKeyUp(KeyEventArgs e) {
			// This opens the popup and clears the pressed state set on key down.
			if (!IsOpen && e.Key == Key.Space) {
				OnClick();
				IsPressed = false;
				e.Handled = true;
			}

			base.OnKeyUp(e);
		}

		/// <summary>
		/// Occurs when the command bar loses focus.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnLostFocus(RoutedEventArgs e) {
			IsPressed = false;
			base.OnLostFocus(e);
		}

		/// <summary>
		/// Invoked when the menu is opened. Propagates the routed event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected virtual void OnOpened(RoutedEventArgs e) {
			RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="OpeningEvent"/> event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected virtual void OnOpening(CancelRoutedEventArgs e) {
			RaiseEvent(e);
		}

		/// <summary>
		/// Called when <see cref="InputElement.PointerCaptureLost"/> is raised on this element.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e) {
			IsPressed = false;
			base.OnPointerCaptureLost(e);
		}

		/// <summary>
		/// Called when the <see cref="InputElement.PointerPressed"/> event occurs.
		/// </summary>
		/// <param name="e">A <see cref="PointerPressedEventArgs"/> that contains the event data.</param>
		protected override void OnPointerPressed(PointerPressedEventArgs e) {
			base.OnPointerPressed(e);

			var point = e.GetCurrentPoint(this);

			// Presses on the popup toggle are left to OnPopupTogglePointerPressed, so only presses
			// elsewhere on the control show the pressed state.
			if (!IsPointerOverPopupToggle && e.IsPointerOver(this) && point.Properties.IsLeftButtonPressed) {
				IsPressed = true;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Called when the <see cref="InputElement.PointerReleased"/> event occurs.
		/// </summary>
		/// <param name="e">A <see cref="PointerReleasedEventArgs"/> that contains the event data.</param>
		protected override void OnPointerReleased(PointerReleasedEventArgs e) {
			base.OnPointerReleased(e);

			// The click fires only for a left press that began here and is released while the
			// pointer is still over the control.
			if (IsPressed && e.InitialPressMouseButton == MouseButton.Left) {
				IsPressed = false;
				e.Handled = true;

				if (e.IsPointerOver(this)) {
					OnClick();
				}
			}
		}

		/// <summary>
		/// Opens a <see cref="MenuBase" />.
		/// </summary>
		public override void Open() {
			if (!IsOpen) {
				// Opening happens only when closed and not cancelled, so Opened is never raised
				// twice.
				if (this.OnOpening()) {
					IsOpen = true;
					UpdatePseudoClasses();
					RaiseOpened();
				}
			}
		}

		/// <summary>
		/// Gets or sets the template used to display the popup indicator.
		/// </summary>
		public IDataTemplate? PopupIndicatorTemplate { get => GetValue(PopupIndicatorTemplateProperty); set => SetValue(PopupIndicatorTemplateProperty, value); }

		/// <summary>
		/// Gets or sets the command to execute before this popup's <see cref="Popup"/> is opened.  If
		/// the command execution cannot be performed this control will be disabled.
		/// </summary>
		public ICommand? PopupOpeningCommand { get => GetValue(PopupOpeningCommandProperty); set => SetValue(PopupOpeningCommandProperty, value); }

		/// <summary>
		/// Prepares the specified element to act as a view of the specified item.
		/// </summary>
		/// <param name="container">The element to display the item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// Validate that the container is a menu context container
			BarsHelper.ValidateContainerForMenuContext(container);

			// Bind to instance settings from this parent element
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Sets the focus to this popup button or its items panel, which allows the pointer pressed event
		///  to be handled and raised on this instance.
		/// </summary>
		/// <returns><c>true</c> if the focus could be set; otherwise, <c>false</c>.</returns>
		protected virtual bool SetFocusForPopupTogglePointerPressed() {
			var popupRoot = ItemsPanelRoot;
			// The items panel is tried first; the button itself is focused only if that fails.
			if (popupRoot is not null && popupRoot.Focus())
				return true;

			return Focus(NavigationMethod.Pointer);
		}

		/// <summary>
		/// Toggles the state of the popup.
		/// </summary>
		public void TogglePopup() {
			if (IsOpen)
				Close();
			else
				Open();
		}

		/// <summary>
		/// Updates the <see cref="CanEffectivelyExecute"/> and <see cref="CanEffectivelyOpenPopup"/> properties.
		/// </summary>
		protected virtual void UpdateEnabledProperties() {
			// CanEffectivelyExecute is always false here, so only CanEffectivelyOpenPopup decides
			// IsEnabledCore. PopupOpeningCommand takes precedence over Command, and with neither
			// the popup can always open.
			CanEffectivelyExecute = false;

			var effectiveCommand = PopupOpeningCommand ?? Command;
			if (effectiveCommand is not null)
				CanEffectivelyOpenPopup = CommandHelper.CanExecute(effectiveCommand, CommandParameter);
			else
				CanEffectivelyOpenPopup = true;
		}

		/// <summary>
		/// Updates the size constraints of the popup content, taking into account the
		///  <see cref="Border.BorderThickness"/> of the <see cref="Border"/> containing any
		///  <see cref="ResizablePopupContentHost"/>.
		/// </summary>
		protected virtual void UpdatePopupPlacement() {
			var popup = Popup;
			if (popup?.Child is Control popupContent) {
				var resizablePopupContentHost = popupContent.FindDescendantOfType<ResizablePopupContentHost>();
				if (resizablePopupContentHost is not null) {
					var parentContainerBorder = resizablePopupContentHost.FindAncestorOfType<Border>();
					var parentContainerBorderThickness = parentContainerBorder?.BorderThickness ?? default;

					// Border thickness is subtracted so the host's limits fit inside the border,
					// clamped at 0. For example, a 120 minimum width with 1-pixel side borders
					// gives 118, and an infinite max height stays infinite.
					resizablePopupContentHost.RequestedMinWidth = Math.Max(0, MinPopupWidth - parentContainerBorderThickness.Left - parentContainerBorderThickness.Right);
					resizablePopupContentHost.MaxHeight = Math.Max(0, MaxPopupHeight - parentContainerBorderThickness.Top - parentContainerBorderThickness.Bottom);

					// The content's own limits are relaxed so they are not applied a second time
					// on top of the host's.
					popupContent.MinWidth = 0;
					popupContent.MaxHeight = double.PositiveInfinity;
				}
				else {
					// Without a resizable host, the limits go straight on the popup content.
					popupContent.MinWidth = MinPopupWidth;
					popupContent.MaxHeight = MaxPopupHeight;
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="MenuBase.Opened"/> event.
		/// </summary>
		private void RaiseOpened()
			=> OnOpened(new RoutedEventArgs(OpenedEvent, this));

		/// <summary>
		/// Raises the <see cref="MenuBase.Closed"/> event.
		/// </summary>
		private void RaiseClosed()
			=> OnClosed(new RoutedEventArgs(ClosedEvent, this));

		private void OnCommandCanExecuteChanged(object? sender, EventArgs e) {
			UpdateEnabledProperties();
		}

		private void OnCommandPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// While detached, only the enabled state is refreshed; subscribing waits for
			// attachment.
			if (((ILogical)this).IsAttachedToLogicalTree) {
				var (oldValue, newValue) = e.GetOldAndNewValue<ICommand?>();
				if (oldValue is not null)
					oldValue.CanExecuteChanged -= OnCommandCanExecuteChanged;
				if (newValue is not null)
					newValue.CanExecuteChanged += OnCommandCanExecuteChanged;
			}

			UpdateEnabledProperties();
		}

		private static void OnKeyTipInvoked(object? sender, RoutedEventArgs e)
			=> (sender as BarPopupButtonBase)?.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);

		private static void OnKeyTipOpening(object? sender, RoutedEventArgs e)
			=> (sender as BarPopupButtonBase)?.OnKeyTipOpening((KeyTipOpeningEventArgs)e);

		private void OnPopupOpeningCommandPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			if (((ILogical)this).IsAttachedToLogicalTree) {
				var (oldValue, newValue) = e.GetOldAndNewValue<ICommand?>();
				if (oldValue is not null)
					oldValue.CanExecuteChanged -= OnCommandCanExecuteChanged;
				if (newValue is not null)
					newValue.CanExecuteChanged += OnCommandCanExecuteChanged;
			}

			UpdateEnabledProperties();
		}

		/// <summary>
		/// Gets a value indicating whether a popup of this type can be opened.  If the <see cref="Opening"/>
		/// event is cancelled, the popup will not be opened.
		/// </summary>
		/// <returns>Returns <c>true</c> if a popup can be opened; otherwise, <c>false</c>.</returns>
		private bool OnOpening() {
			// Placement is updated and the opening command is executed before the Opening event is
			// raised. Both therefore take effect even when a handler or the root bar control then
			// cancels the open.
			UpdatePopupPlacement();

			// Execute the popup opening command, if any
			CommandHelper.Invoke(PopupOpeningCommand, CommandParameter, CommandOperation.Execute);

			var e = new CancelRoutedEventArgs(OpeningEvent, this);
			OnOpening(e);

			if (!e.Cancel) {
				// The root bar control is only consulted when no Opening handler has cancelled,
				// and its refusal cancels the open.
				var root = BarControlService.GetRootBarControl(this);
				if (root is not null)
					e.Cancel = !root.NotifyMenuOpening(this);
			}

			return !e.Cancel;
		}

		/// <summary>
		/// Keyboard opens move focus into the popup content. Pointer opens focus the items panel or
		/// the button itself. The automation peer's child cache is reset before the expand/collapse
		/// change is raised.
		/// </summary>
		private void OnIsOpenPropertyChanged() {
			// Post to the Dispatcher as, at this point the visual tree is not yet created
			Dispatcher.UIThread.Post(() => {
				// Set the focus to a child container
				if (IsOpen) {
					if (WasPopupOpenedWithKeyboard)
						FocusSelectedContainerOrFirstChildContainer();
					else
						SetFocusForPopupTogglePointerPressed();
				}

				// Raise the peer event
				var peer = ControlAutomationPeer.FromElement(this) as BarPopupButtonBaseAutomationPeer;
				peer?.ResetChildrenCache();
				peer?.RaiseExpandCollapseStatePropertyChangedAutomationEvent(IsOpen);
			}, DispatcherPriority.Loaded);
		}

		/// <summary>
		/// Updates the popup-related pseudo-classes.
		/// </summary>
		private void UpdatePseudoClasses() {
			var layoutMode = Ribbon.GetLayoutMode(this);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-simplified", layoutMode == RibbonLayoutMode.Simplified);

			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":pressed", IsPressed);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":pointerover-indicator", IsPointerOverPopupToggle);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":flyout-open", IsOpen);
		}

		[SuppressMessage("CodeQuality", "IDE0052:Remove unread private members")]
		private IInputElement? PopupToggle {
			get => popupToggle;
			set {
				if (popupToggle == value)
					return;

				// The old binding and handler are released before the new toggle is stored, so a
				// replaced toggle never keeps driving this control.
				if (buttonToggleBinding != null) {
					buttonToggleBinding.Dispose();
					buttonToggleBinding = null;
				}

				if (popupToggle != null)
					popupToggle.PointerPressed -= OnPopupTogglePointerPressed;

				popupToggle = value;

				if (popupToggle != null) {
					popupToggle.PointerPressed += OnPopupTogglePointerPressed;
					// IsPointerOverPopupToggle tracks the toggle's own IsPointerOver.
					buttonToggleBinding = this.BindToProperty(IsPointerOverPopupToggleProperty, popupToggle, InputElement.IsPointerOverProperty);
				}
			}
		}
		internal bool WasPopupOpenedWithKeyboard { get; set; }
		internal Popup? Popup { get; private set; }

		private void OnPopupTogglePointerPressed(object? sender, PointerPressedEventArgs e)
		{
			if (CanEffectivelyOpenPopup)
			{
				var point = e.GetCurrentPoint(this);
				if (point.Properties.IsLeftButtonPressed)
				{
					// A toggle press never leaves the button in its pressed state.
					IsPressed = false;

					// With no recorded close the gap is double.MaxValue, so the first press always
					// toggles. Close sets lastClosed, so a press within 200 ms of a close never
					// reopens the popup.
					var timeSinceLastClose = lastClosed.HasValue ? DateTime.Now.Subtract(lastClosed.Value).TotalMilliseconds : double.MaxValue;
					if (timeSinceLastClose < 200)
					{
						// The popup was closed very recently (likely by this same press), so don't open it again
						if (!IsOpen)
							BarsFocusManager.RestoreFocusToMainFocusScope(this);
					}
					else
						TogglePopup();

					// The press is marked handled only when the popup can open and the left button
					// is down.
					e.Handled = true;
				}
			}
		}
	}

}
