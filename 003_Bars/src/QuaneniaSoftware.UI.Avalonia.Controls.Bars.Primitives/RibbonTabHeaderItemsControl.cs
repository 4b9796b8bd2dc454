using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using Bars = QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>
	/// Represents a ribbon tab header items control.
	/// </summary>
	[TemplatePart("PART_OverflowPresenter", typeof(ScrollableOverflowPresenter))]
	[TemplatePart("PART_TabSelectionElement", typeof(Control))]
	[TemplatePart("PART_MinimizedPopup", typeof(Popup))]
	[global::System.ComponentModel.ToolboxItem(false)]
	public class RibbonTabHeaderItemsControl : ItemsControl {

		private AnimationRunner            selectionElementAnimationRunner = new AnimationRunner();
		private Popup?                     minimizedPopup;
		private ScrollableOverflowPresenter overflowPresenter;
		private Control                    tabSelectionElement;

		private static readonly Logger s_logger = LoggerFactory.DefaultInstance.CreateLogger<RibbonTabHeaderItemsControl>();

		/// <summary>
        /// Identifies the <c>IsMinimizedPopupOpen</c> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, bool>(
			nameof(IsMinimizedPopupOpen)
        );

		/// <summary>
		/// Identifies the <c>MinimizedPopupContent</c> styled property.
		/// </summary>
		public static readonly StyledProperty<object> MinimizedPopupContentProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, object>(
			nameof(MinimizedPopupContent));

		/// <summary>
		/// Identifies the <c>MinimizedPopupBackground</c> styled property.
		/// </summary>
		public static readonly StyledProperty<IBrush> MinimizedPopupBackgroundProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, IBrush>(
			nameof(MinimizedPopupBackground));

		/// <summary>
		/// Identifies the <c>MinimizedPopupCornerRadius</c> styled property.
		/// </summary>
		public static readonly StyledProperty<CornerRadius> MinimizedPopupCornerRadiusProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, CornerRadius>(
			nameof(MinimizedPopupCornerRadius));

		/// <summary>
		/// Identifies the <c>MinimizedPopupForeground</c> styled property.
		/// </summary>
		public static readonly StyledProperty<IBrush> MinimizedPopupForegroundProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, IBrush>(
			nameof(MinimizedPopupForeground));

		/// <summary>
		/// Moves and sizes the selection element under the selected tab header. Nothing happens
		/// until the presenter and template parts exist. The element is hidden (opacity 0) when no
		/// selected header is realized under this control.
		/// </summary>
		internal void ArrangeSelectionElement(bool animate) {
			if (this.Presenter == null)
				return;
			if (this.OverflowPresenter == null)
				return;
			if (this.TabSelectionElement == null)
				return;

			// Animation is turned off in the browser, and the move then uses the instant duration.
			animate = animate && !OperatingSystem.IsBrowser();

			RibbonTabItem? selectedTabItem = null;
			if (this.TemplatedParent is Ribbon ribbon) 
				selectedTabItem = ribbon.SelectedTabItem;

			if (selectedTabItem != null) {
				var selectedHolder = this.ContainerFromItem(selectedTabItem) as RibbonTabHeader;
				// A container that is missing or not in this control's logical tree leaves the
				// indicator hidden.
				if (selectedHolder != null && this.IsLogicalAncestorOf(selectedHolder)) {
					var headerX = 0d;

					// Add the origin that accounts for the overflow (slide) presenter
					var transform = selectedHolder.TransformToVisual(this.Presenter);
					// The position is taken relative to the presenter, so scrolling the overflow
					// presenter moves the indicator. That is why ScrollOffsetChanged re-arranges
					// it.
					if (transform.HasValue)
						headerX += transform.Value.Transform(default(Point)).X;

					var selectionElement = selectedHolder.SelectionElement;
					// The header's own selection element margin lifts the indicator. For example,
					// Margin.Bottom 2 gives Y = -2.
					var headerY = (selectionElement != null ? -selectionElement.Margin.Bottom : 0d);

					var headerWidth = selectedHolder.Bounds.Width;
					// While the pointer is over the header, the indicator spans the full width.
					// Otherwise it is inset by border and padding. For example, width 80, borders
					// 1 and 1, and padding 8 and 8 give X += 9 and width 62, clamped at 0.
					if (!selectedHolder.IsPointerOver) {
						headerX += selectedHolder.BorderThickness.Left + selectedHolder.Padding.Left;
						headerWidth = Math.Max(0d, headerWidth - selectedHolder.BorderThickness.Left - selectedHolder.Padding.Left - selectedHolder.Padding.Right - selectedHolder.BorderThickness.Right);
					}

					this.TabSelectionElement.Opacity = 1d;

					// Translate animation
					var renderTransform = this.TabSelectionElement.RenderTransform;
					// The animation starts from the current translation (M31/M32) and width, so an
					// interrupted move continues from where the indicator is.
					this.selectionElementAnimationRunner.RunAsync(
						this.TabSelectionElement,
						new Setter[] {
							new Setter(TranslateTransform.XProperty, renderTransform?.Value.M31 ?? 0d),
							new Setter(TranslateTransform.YProperty, renderTransform?.Value.M32 ?? 0d),
							new Setter(WidthProperty, this.TabSelectionElement.Width)
						},
						new Setter[] {
							new Setter(TranslateTransform.XProperty, headerX),
							new Setter(TranslateTransform.YProperty, headerY),
							new Setter(WidthProperty, headerWidth)
						},
						animate? AnimationSettings.Instance.StandardMoveDuration : AnimationSettings.Instance.InstantDuration,
						animate? AnimationSettings.Instance.StandardMoveEasing : null
					);
					// Returning here keeps the opacity at 1 set above.
					return;
				}
			}

			this.TabSelectionElement.Opacity = 0d;
		}

		static RibbonTabHeaderItemsControl() {
			AnnotateIsMinimized();
		}

		private static void AnnotateIsMinimized() {
			// The handler keeps the popup's open state in step with IsMinimizedPopupOpen for every
			// instance.
			IsMinimizedPopupOpenProperty.Changed.AddClassHandler<RibbonTabHeaderItemsControl>((x, e) => x.OnIsMinimizedPopupOpenChanged());
		}

		private void OverflowPresenter_ScrollOffsetChanged(object? sender, RoutedEventArgs e) {
			// The header's offset within the presenter changed, so the indicator follows it with
			// animation.
			this.ArrangeSelectionElement(true);
		}

		/// <summary>
		/// Gets the <see cref="ScrollableOverflowPresenter"/> child.
		/// </summary>
		internal ScrollableOverflowPresenter? OverflowPresenter {
			get => this.overflowPresenter;
			private set {
				// Moving the handler from the old presenter to the new one keeps exactly one
				// subscription when the template is reapplied.
				if (this.overflowPresenter != value) {
					if (this.overflowPresenter != null)
						this.overflowPresenter.ScrollOffsetChanged -= this.OverflowPresenter_ScrollOffsetChanged;
					this.overflowPresenter = value;
					if (this.overflowPresenter != null)
						this.overflowPresenter.ScrollOffsetChanged += this.OverflowPresenter_ScrollOffsetChanged;
				}
			}
		}

		/// <summary>
		/// Gets or sets the element that indicates the selected tab.
		/// </summary>
		private Control? TabSelectionElement {
			get => this.tabSelectionElement;
			set => this.tabSelectionElement = value;
		}

		/// <summary>
		/// Gets or sets the popup that displays the tab content while the ribbon is minimized.
		/// </summary>
		private Popup? MinimizedPopup {
			get => this.minimizedPopup;
			set => this.minimizedPopup = value;
		}

		/// <inheritdoc/>
		protected override void ClearContainerForItemOverride(Control element) {
			// Clears every value set in PrepareContainerForItemOverride so a recycled header
			// carries nothing over from its previous tab.
			if (element is RibbonTabHeader holder) {
				var holderBindableObject = (AvaloniaObject)holder;
				holderBindableObject.ClearValue(RibbonTabHeader.KeyProperty);
				holderBindableObject.ClearValue(ToolTip.TipProperty);
				holderBindableObject.ClearValue(RibbonTabHeader.KeyTipTextProperty);
				holderBindableObject.ClearValue(RibbonTabHeader.IsFirstTabInContextualTabGroupProperty);
				holderBindableObject.ClearValue(RibbonTabHeader.IsLastTabInContextualTabGroupProperty);
				holderBindableObject.ClearValue(RibbonTabHeader.ContextualTabGroupProperty);
				holderBindableObject.ClearValue(StyledElement.DataContextProperty);
				holderBindableObject.ClearValue(AutomationProperties.AutomationIdProperty);

				BarsHelper.ClearCommonParentElementPropertyBindings(holder, Bars.BarControlService.LabelProperty, Bars.BarControlService.TitleProperty, SelectingItemsControl.IsSelectedProperty, InputElement.IsEnabledProperty, Visual.IsVisibleProperty);
				BarsHelper.ClearCommonParentElementPropertyBindings(holder, IsTabContentVisibleProperty);
			}

			base.ClearContainerForItemOverride(element);
		}

		/// <inheritdoc/>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
			=> new RibbonTabHeader();

		/// <summary>
		/// Moves focus to the first focusable element within the minimized popup.
		/// </summary>
		private void FocusMinimizedPopup() {
			this.FocusFirstElementInMinimizedPopup();
		}

		/// <summary>
		/// Focuses the first focusable element within the minimized popup.
		/// </summary>
		/// <returns>The element that was focused, if any.</returns>
		private InputElement? FocusFirstElementInMinimizedPopup() {
			var popup = this.MinimizedPopup;
			// Returns null when there is no popup, nothing in it can take focus, or Focus refuses.
			var element = (popup != null ? VisualExtensions.GetFirstFocusableVisualDescendant(popup.Child) : null);
			if (element == null)
				return null;

			if (!element.Focus(NavigationMethod.Unspecified, KeyModifiers.None))
				return null;

			return element;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the minimized popup is open.
		/// </summary>
		public bool IsMinimizedPopupOpen {
			get => GetValue(IsMinimizedPopupOpenProperty);
			set => this.SetValue(IsMinimizedPopupOpenProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tab content is visible.
		/// </summary>
		public bool IsTabContentVisible {
			get => GetValue(IsTabContentVisibleProperty);
			set => this.SetValue(IsTabContentVisibleProperty, value);
		}

		/// <summary>
		/// Gets the value of the IsTabContentVisible attached property for a specified object.
		/// </summary>
		/// <param name="obj">The object to which the property is attached.</param>
		/// <returns>True if the tab content is visible.</returns>
		public static bool GetIsTabContentVisible(AvaloniaObject obj)
			=> obj.GetValue(IsTabContentVisibleProperty);

		/// <summary>
		/// Sets the value of the IsTabContentVisible attached property for a specified object.
		/// </summary>
		/// <param name="obj">The object to which the property is attached.</param>
		/// <param name="value">True if the tab content is to be visible.</param>
		public static void SetIsTabContentVisible(AvaloniaObject obj, bool value)
			=> obj.SetValue(IsTabContentVisibleProperty, value);

		/// <summary>
		/// The Is Tab Content Visible attached property, which indicates whether the tab content is visible.
		/// </summary>
		public static readonly AttachedProperty<bool> IsTabContentVisibleProperty = AvaloniaProperty.RegisterAttached<Visual, bool>(
			"IsTabContentVisible",
			ownerType: typeof(RibbonTabHeaderItemsControl),
			defaultValue: true,
			inherits: false,
			defaultBindingMode: BindingMode.OneWay
		);

		/// <summary>
		/// Gets or sets the background of the minimized popup.
		/// </summary>
		public IBrush MinimizedPopupBackground {
			get => GetValue(MinimizedPopupBackgroundProperty);
			set => this.SetValue(MinimizedPopupBackgroundProperty, value);
		}

		/// <summary>
		/// Gets or sets the content of the minimized popup.
		/// </summary>
		public object MinimizedPopupContent {
			get => GetValue(MinimizedPopupContentProperty);
			set => this.SetValue(MinimizedPopupContentProperty, value);
		}

		/// <summary>
		/// Gets or sets the corner radius of the minimized popup.
		/// </summary>
		public CornerRadius MinimizedPopupCornerRadius {
			get => GetValue(MinimizedPopupCornerRadiusProperty);
			set => this.SetValue(MinimizedPopupCornerRadiusProperty, value);
		}

		/// <summary>
		/// Gets or sets the foreground of the minimized popup.
		/// </summary>
		public IBrush MinimizedPopupForeground {
			get => GetValue(MinimizedPopupForegroundProperty);
			set => this.SetValue(MinimizedPopupForegroundProperty, value);
		}

		/// <inheritdoc/>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// A header supplied directly as an item is its own container. All other items get a
			// recyclable RibbonTabHeader.
			if (item is RibbonTabHeader) {
				recycleKey = null;
				return false;
			}
			recycleKey = DefaultRecycleKey;
			return true;
		}

		/// <inheritdoc/>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
			// NameScope Get throws when a part is missing, so these three parts are required by
			// the template.
			this.TabSelectionElement = e.NameScope.Get<Control>("PART_TabSelectionElement");
			this.MinimizedPopup = e.NameScope.Get<Popup>("PART_MinimizedPopup");
			// However the popup closes, the ribbon is told to close its minimized popup, keeping
			// IsMinimizedPopupOpen in step.
			this.MinimizedPopup.Closed += (_, _) => (this.TemplatedParent as Ribbon)?.CloseMinimizedPopup(false);
			this.OverflowPresenter = e.NameScope.Get<ScrollableOverflowPresenter>("PART_OverflowPresenter");
		}

		/// <inheritdoc/>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new RibbonTabHeaderItemsControlAutomationPeer(this);

		/// <summary>
		/// Opens or closes the minimized popup to match the <see cref="IsMinimizedPopupOpen"/> property.
		/// </summary>
		private void OnIsMinimizedPopupOpenChanged() {
			using (s_logger?.BeginScope()) {
				if (this.IsMinimizedPopupOpen) {
					// The layout is updated before opening so the popup opens at the ribbon's
					// width. Focus waits for Loaded priority because the content is not laid out
					// yet.
					this.UpdateMinimizedPopupLayout();
					this.MinimizedPopup?.Open();
					Dispatcher.UIThread.InvokeAsync(this.FocusMinimizedPopup, DispatcherPriority.Loaded);
				}
				else {
					this.MinimizedPopup?.Close();
				}
			}
		}

		/// <inheritdoc/>
		protected override void OnLoaded(RoutedEventArgs e) {
			base.OnLoaded(e);
			// The indicator is placed without animation on load so it starts under the selected
			// tab.
			this.ArrangeSelectionElement(false);
		}

		/// <inheritdoc/>
		protected override void PrepareContainerForItemOverride(Control element, object? item, int index) {
			if (element is RibbonTabHeader holder) {
				if (item is RibbonTabItem holderSource) {
					BarsHelper.BindToCommonPropertiesFromParentElement(holder, holderSource, Bars.BarControlService.LabelProperty, Bars.BarControlService.TitleProperty, SelectingItemsControl.IsSelectedProperty, InputElement.IsEnabledProperty, Visual.IsVisibleProperty);
					// IsTabContentVisible flows from this control down to each header.
					BarsHelper.BindToPropertiesFromParentElement(holder, this, IsTabContentVisibleProperty);

					// SetCurrentValue gives the header the tab item as its data context without
					// replacing a binding.
					holder.SetCurrentValue(DataContextProperty, item);
					holder.BindToProperty(AutomationProperties.AutomationIdProperty, holderSource, AutomationProperties.AutomationIdProperty, BindingMode.OneWay);
					holder.BindToProperty(RibbonTabHeader.ContextualTabGroupProperty, holderSource, RibbonTabItem.ContextualTabGroupProperty, BindingMode.OneWay);
					holder.BindToProperty(RibbonTabHeader.IsFirstTabInContextualTabGroupProperty, holderSource, RibbonTabItem.IsFirstTabInContextualTabGroupProperty, BindingMode.OneWay);
					holder.BindToProperty(RibbonTabHeader.IsLastTabInContextualTabGroupProperty, holderSource, RibbonTabItem.IsLastTabInContextualTabGroupProperty, BindingMode.OneWay);
					holder.BindToProperty(RibbonTabHeader.KeyProperty, holderSource, RibbonTabItem.KeyProperty, BindingMode.OneWay);
					holder.BindToProperty(RibbonTabHeader.KeyTipTextProperty, holderSource, RibbonTabItem.KeyTipTextProperty, BindingMode.OneWay);
					holder.BindToProperty(ToolTip.TipProperty, holderSource, RibbonTabItem.HeaderToolTipProperty, BindingMode.OneWay);
				}
			}

			base.PrepareContainerForItemOverride(element, item, index);
		}

		/// <inheritdoc/>
		public override string ToString()
			=> GetType().FullName + "[" + this.Items.Count + " tabs]";

		/// <summary>
		/// Sizes and positions the minimized popup so that it spans the ribbon.
		/// </summary>
		private void UpdateMinimizedPopupLayout() {
			using (s_logger?.BeginScope()) {
				var popup = this.MinimizedPopup;
				if (popup == null)
					return;

				// The width comes from the parent panel. Without a Panel parent the popup keeps
				// its last size.
				var parentPanel = this.Parent as Panel;
				if (parentPanel == null)
					return;

				var ribbonMargin = default(Thickness);
				var ribbon = parentPanel.TemplatedParent as Ribbon;
				if (ribbon != null) {
					// Only the ribbon's horizontal margins widen the popup. For example, a panel
					// 1000 wide with margins 4 and 4 gives a child 1008 wide.
					ribbonMargin = new Thickness(ribbon.Margin.Left, 0d, ribbon.Margin.Right, 0d);
					popup.PlacementTarget = ribbon;
				}

				var popupChild = popup.Child;
				if (popupChild != null)
					popupChild.Width = ribbonMargin.Left + parentPanel.Bounds.Width + ribbonMargin.Right;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the popup was opened with the keyboard.
		/// </summary>
		internal bool WasPopupOpenedWithKeyboard { get; set; }
	}
}
