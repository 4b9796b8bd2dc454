using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a group of related content in a <see xref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon" />.
	/// </summary>
	[TemplatePart("PART_ExternalHeaderHostPanel", typeof(Panel))]
	public class RibbonControlGroup : ItemsControl, IOrientedElement, ISupportsStarSizing {
		/// <summary>
		/// This stays null until a template with the host part is applied; every header routine
		/// returns early while it is null.
		/// </summary>
		private Panel? externalHeaderHostPanel = null;
		private bool isChangingLayoutMode;

		/// <summary>Identifies the <see cref="CanArrangeVertically" /> property.</summary>
		public static readonly StyledProperty<bool> CanArrangeVerticallyProperty = 
			AvaloniaProperty.Register<RibbonControlGroup, bool>
			(
				nameof(CanArrangeVertically), 
				defaultValue: false, 
				defaultBindingMode: BindingMode.OneWay
			);

		/// <summary>Identifies the <see cref="HorizontalContentAlignment" /> property.</summary>
		public static readonly StyledProperty<HorizontalAlignment> HorizontalContentAlignmentProperty = 
			AvaloniaProperty.Register<RibbonControlGroup, HorizontalAlignment>
			(
				nameof(HorizontalContentAlignment), 
				defaultValue: HorizontalAlignment.Left, 
				defaultBindingMode: BindingMode.OneWay
			);

		/// <summary>Identifies the <see cref="ItemVariantBehavior" /> property.</summary>
		public static readonly StyledProperty<ItemVariantBehavior> ItemVariantBehaviorProperty = 
			AvaloniaProperty.Register<RibbonControlGroup, ItemVariantBehavior>
			(
				nameof(ItemVariantBehavior), 
				defaultValue: ItemVariantBehavior.All, 
				defaultBindingMode: BindingMode.OneWay
			);

		/// <summary>Identifies the <see cref="ItemVariantSize" /> property.</summary>
		public static readonly StyledProperty<VariantSize> ItemVariantSizeProperty = 
			AvaloniaProperty.Register<RibbonControlGroup, VariantSize>
			(
				nameof(ItemVariantSize), 
				defaultValue: VariantSize.Small, 
				defaultBindingMode: BindingMode.OneWay
			);

		/// <summary>Identifies the <see cref="LayoutMode" /> property.</summary>
		public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = 
			Ribbon.LayoutModeProperty.AddOwner<RibbonControlGroup>();

		/// <summary>Identifies the <see cref="Orientation" /> property.</summary>
		public static readonly StyledProperty<Orientation> OrientationProperty = 
			AvaloniaProperty.Register<RibbonControlGroup, Orientation>
			(
				nameof(Orientation), 
				defaultValue: Orientation.Horizontal, 
				defaultBindingMode: BindingMode.OneWay
			);

		/// <summary>Identifies the <see cref="SeparatorMode" /> property.</summary>
		public static readonly StyledProperty<RibbonControlGroupSeparatorMode> SeparatorModeProperty = 
			AvaloniaProperty.Register<RibbonControlGroup, RibbonControlGroupSeparatorMode>
			(
				nameof(SeparatorMode), 
				defaultValue: RibbonControlGroupSeparatorMode.Default, 
				defaultBindingMode: BindingMode.OneWay
			);

		/// <summary>Identifies the <see cref="VariantSize" /> property.</summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty = 
			BarControlService.VariantSizeProperty.AddOwner<RibbonControlGroup>();

		/// <summary>
		/// Initializes the <see cref="RibbonControlGroup" /> class.
		/// </summary>
		static RibbonControlGroup() {
			// CanArrangeVertically, ItemVariantBehavior and VariantSize all feed UpdateLayoutMode,
			// so any of them can change Orientation and ItemVariantSize.
			CanArrangeVerticallyProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnCanArrangeVerticallyChanged());
			ItemVariantBehaviorProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnItemVariantBehaviorChanged());
			ItemVariantSizeProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnItemVariantSizeChanged());
			LayoutModeProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnLayoutModeChanged());
			OrientationProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnOrientationChanged());
			SeparatorModeProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnSeparatorModeChanged());
			VariantSizeProperty.Changed.AddClassHandler<RibbonControlGroup>((x, e) => x.OnVariantSizeChanged());
		}

		/// <summary>
		/// Attaches an external header presenter to the specified element, if appropriate.
		/// </summary>
		/// <param name="source">The source element.</param>
		private void AttachExternalHeaderPresenter(AvaloniaObject source) {
			if (this.externalHeaderHostPanel == null)
				return;
			// External header presenters exist only for Medium items in Classic layout. In every
			// other combination RefreshExternalHeaders just detaches them.
			if ((this.LayoutMode != RibbonLayoutMode.Classic) || (this.ItemVariantSize != VariantSize.Medium))
				return;
			if (source is not Control control)
				return;
			// This check prevents a second presenter for the same element when headers are
			// refreshed or a container is prepared again.
			if ((!ExternalHeaderPresenter.ShouldAttachPresenter(control)) || (this.IsExternalHeaderPresenterAttached(source)))
				return;

			// Presenters attached from this group may indent the element's content.
			new ExternalHeaderPresenter() { CanIndentContent = true }.Attach(this.externalHeaderHostPanel, control);
		}

		/// <summary>
		/// Gets or sets the panel that hosts external header presenters.
		/// </summary>
		private Panel? ExternalHeaderHostPanel {
			get => this.externalHeaderHostPanel;
			set {
				if (this.externalHeaderHostPanel == value)
					return;

				// The old host panel must be emptied while the field still points to it. Assigning
				// first would leave its presenters attached and detach nothing, after which
				// UpdateExternalHeaders attaches fresh presenters to the new panel.
				this.InvalidateExternalHeaderLayout();
				this.externalHeaderHostPanel = value;
				this.UpdateExternalHeaders();
			}
		}

		/// <summary>
		/// Invalidates the measure of all external header presenters.
		/// </summary>
		internal void InvalidateAllExternalHeaderMeasure() {
			if (this.externalHeaderHostPanel != null) {
				// The loop walks backwards so that indexes stay valid if a presenter leaves
				// Children during the loop. An empty Size clears each presenter's requested size.
				for (int index = this.externalHeaderHostPanel.Children.Count - 1; index >= 0; index--) {
					if (this.externalHeaderHostPanel.Children[index] is ExternalHeaderPresenter presenter)
						presenter.SetRequestedSize(new Size());
				}
			}
		}

		/// <summary>
		/// Invalidates the layout of the items host panel.
		/// </summary>
		internal void InvalidateItemsHostPanelLayout() {
			// The items host is null until the items panel has been created, and then nothing is
			// invalidated.
			var itemsHostPanel = this.ItemsHostPanel;
			if (itemsHostPanel != null)
				itemsHostPanel.InvalidateMeasureForVisualAncestorPath<RibbonGroupPanel>(true);
		}

		/// <summary>
		/// Gets a value indicating if the ribbon is currently changing layout modes.
		/// </summary>
		internal bool IsChangingLayoutMode => this.isChangingLayoutMode;

		/// <summary>
		/// Gets a value indicating if star sizing is allowed.
		/// </summary>
		bool ISupportsStarSizing.IsStarSizingAllowed {
			get {
				// Star sizing is allowed when any child allows it. With no children, or no child
				// implementing ISupportsStarSizing, the result is false.
				var result = false;
				BarsHelper.ExecuteOnItemsControlChildren<Control>(this, e => {
					if (e is ISupportsStarSizing supportsStarSizing)
						result |= supportsStarSizing.IsStarSizingAllowed;
				});
				return result;
			}
		}

		/// <summary>
		/// Detaches all external header presenters.
		/// </summary>
		private void InvalidateExternalHeaderLayout() {
			if (this.externalHeaderHostPanel != null) {
				// The loop walks backwards so that indexes stay valid if Detach removes the
				// presenter from Children. Only ExternalHeaderPresenter children are touched.
				for (int index = this.externalHeaderHostPanel.Children.Count - 1; index >= 0; index--) {
					if (this.externalHeaderHostPanel.Children[index] is ExternalHeaderPresenter presenter)
						presenter.Detach();
				}
			}
		}

		/// <summary>
		/// Returns a value indicating if a <see xref="ExternalHeaderPresenter" /> has been attached to the specified element.
		/// </summary>
		/// <param name="source">The source element.</param>
		/// <returns><see langword="true" /> if a <see cref="ExternalHeaderPresenter" /> has been attached to the specified element; otherwise, <see langword="false" />.</returns>
		private bool IsExternalHeaderPresenterAttached(AvaloniaObject source) {
			var capturedSource = source;
			// The comparison with true turns a missing host panel (null) into false.
			return this.externalHeaderHostPanel?.Children.OfType<ExternalHeaderPresenter>().Any(p => p.SourceElement == capturedSource) == true;
		}

		/// <summary>
		/// Gets a value indicating if the specified <see cref="VariantSize">variant size</see> is supported in the group.
		/// </summary>
		/// <param name="container">The container of the item whose variant size is going to be changed.</param>
		/// <param name="variantSize">The variant size to check.</param>
		/// <returns><see langword="true" /> if the <see cref="VariantSize">variant size</see> is supported; otherwise, <see langword="false" />.</returns>
		internal bool IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize) {
			var result = false;

			// In Classic mode only ItemVariantBehavior decides, and the container argument is
			// ignored. For example, NeverLarge rejects Large but accepts Medium and Small.
			if (this.LayoutMode == RibbonLayoutMode.Classic) {
				// Check the behavior
				var itemVariantBehavior = this.ItemVariantBehavior;
				switch (itemVariantBehavior) {
					case ItemVariantBehavior.AlwaysLarge:
						result = (variantSize == VariantSize.Large);
						break;
					case ItemVariantBehavior.AlwaysMedium:
						result = (variantSize == VariantSize.Medium);
						break;
					case ItemVariantBehavior.AlwaysSmall:
						result = (variantSize == VariantSize.Small);
						break;
					case ItemVariantBehavior.NeverLarge:
						result = (variantSize != VariantSize.Large);
						break;
					case ItemVariantBehavior.NeverMedium:
						result = (variantSize != VariantSize.Medium);
						break;
					case ItemVariantBehavior.NeverSmall:
						result = (variantSize != VariantSize.Small);
						break;
					default:
						// ItemVariantBehavior.All, and any value not listed, accepts every size.
						result = true;
						break;
				}
			}
			else if (this.Items.Count <= 0) {
				result = true;
			}
			else {
				// Need to test every item
				for (var itemIndex = this.Items.Count - 1; itemIndex >= 0; itemIndex--) {
					// The generated container is preferred over the raw item. When neither is a
					// Control, item is null and falls into the else branch, which counts as
					// supporting every size.
					var item = this.ContainerFromIndex(itemIndex) as Control ?? this.Items[itemIndex] as Control;
					if (item is IVariantSizeItem variantSizeItem) {
						result |= variantSizeItem.IsVariantSizeSupported(container, variantSize);
						if (result)
							break;
					}
					else {
						// An item that does not implement IVariantSizeItem places no limit on
						// size, so the whole group accepts the requested size.
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the <see cref="RibbonControlGroupPanel" /> hosted.
		/// </summary>
		internal RibbonControlGroupPanel? ItemsHostPanel => this.ItemsPanelRoot as RibbonControlGroupPanel;

		/// <summary>
		/// Called when <see cref="CanArrangeVertically" /> changes.
		/// </summary>
		private void OnCanArrangeVerticallyChanged() => this.UpdateLayoutMode();
		
		/// <summary>
		/// Called when <see cref="ItemVariantBehavior" /> changes.
		/// </summary>
		private void OnItemVariantBehaviorChanged() => this.UpdateLayoutMode();

		/// <summary>
		/// Called when <see cref="ItemVariantSize" /> changes.
		/// </summary>
		private void OnItemVariantSizeChanged() {
			this.RefreshExternalHeaders();
			this.InvalidateItemsHostPanelLayout();
		}

		/// <summary>
		/// Called when <see cref="LayoutMode" /> changes.
		/// </summary>
		private void OnLayoutModeChanged() {
			try {
				// The flag is visible through IsChangingLayoutMode while children are rebound. The
				// finally block resets it even if rebinding throws.
				this.isChangingLayoutMode = true;
				// In Classic mode every child follows ItemVariantSize through a one-way binding.
				// Otherwise the value is cleared, which also removes any binding set here or in
				// PrepareContainerForItemOverride.
				if (this.LayoutMode == RibbonLayoutMode.Classic)
					BarsHelper.ExecuteOnItemsControlChildren<Control>(this, e => e.BindToProperty(VariantSizeProperty, this, ItemVariantSizeProperty, BindingMode.OneWay));
				else {
					BarsHelper.ExecuteOnItemsControlChildren<Control>(this, containerElement => {
						if (containerElement is Control control)
							control.ClearValue(VariantSizeProperty);
					});
				}
			}
			finally {
				this.isChangingLayoutMode = false;
			}

			// This runs after rebinding so that the recomputed ItemVariantSize reaches children
			// that are already bound. Headers are refreshed last because attaching depends on both
			// LayoutMode and ItemVariantSize.
			this.UpdateLayoutMode();
			this.RefreshExternalHeaders();
		}

		/// <summary>
		/// Called when <see cref="Orientation" /> changes.
		/// </summary>
		private void OnOrientationChanged() => this.InvalidateItemsHostPanelLayout();
		
		/// <summary>
		/// Called when <see cref="SeparatorMode" /> changes.
		/// </summary>
		private void OnSeparatorModeChanged() => this.InvalidateItemsHostPanelLayout();

		/// <summary>
		/// Called when <see cref="VariantSize" /> changes.
		/// </summary>
		private void OnVariantSizeChanged() => this.UpdateLayoutMode();

		/// <summary>
		/// Detaches and reattaches the external header presenters.
		/// </summary>
		private void RefreshExternalHeaders() {
			this.InvalidateExternalHeaderLayout();
			this.UpdateExternalHeaders();
		}

		/// <summary>
		/// Attaches external header presenters to the items, if appropriate.
		/// </summary>
		private void UpdateExternalHeaders() {
			if (this.externalHeaderHostPanel != null)
				BarsHelper.ExecuteOnItemsControlChildren<Control>(this, e => this.AttachExternalHeaderPresenter(e));
		}

		/// <summary>
		/// Updates the <see cref="Orientation" /> and <see cref="ItemVariantSize" /> from the current variant size and item variant behavior.
		/// </summary>
		private void UpdateLayoutMode() {
			// This clamps the requested VariantSize to ItemVariantBehavior. With NeverLarge, Large
			// becomes Medium; with NeverMedium, Medium becomes Small; with NeverSmall, Small
			// becomes Medium. With All the value passes through unchanged.
			var variantSize = this.VariantSize;
			switch (this.ItemVariantBehavior) {
				case ItemVariantBehavior.AlwaysLarge:
					variantSize = VariantSize.Large;
					break;
				case ItemVariantBehavior.AlwaysMedium:
					variantSize = VariantSize.Medium;
					break;
				case ItemVariantBehavior.AlwaysSmall:
					variantSize = VariantSize.Small;
					break;
				case ItemVariantBehavior.NeverLarge:
					if (variantSize == VariantSize.Large)
						variantSize = VariantSize.Medium;
					break;
				case ItemVariantBehavior.NeverMedium:
					if (variantSize == VariantSize.Medium)
						variantSize = VariantSize.Small;
					break;
				case ItemVariantBehavior.NeverSmall:
					if (variantSize == VariantSize.Small)
						variantSize = VariantSize.Medium;
					break;
			}

			if (variantSize == VariantSize.Medium) {
				// Vertical stacking needs both CanArrangeVertically and Classic layout. Setting
				// Orientation or ItemVariantSize here raises their change handlers, which relayout
				// the host panel and refresh external headers.
				this.Orientation = (this.CanArrangeVertically && (this.LayoutMode == RibbonLayoutMode.Classic)) ? Orientation.Vertical : Orientation.Horizontal;
				this.ItemVariantSize = VariantSize.Medium;
			}
			else if (variantSize == VariantSize.Large) {
				// Large items are always laid out horizontally, whatever CanArrangeVertically
				// says.
				this.Orientation = Orientation.Horizontal;
				this.ItemVariantSize = VariantSize.Large;
			}
			else {
				this.Orientation = (this.CanArrangeVertically && (this.LayoutMode == RibbonLayoutMode.Classic)) ? Orientation.Vertical : Orientation.Horizontal;
				this.ItemVariantSize = VariantSize.Small;
			}
		}

		/// <summary>
		/// Undoes the effects of the <see cref="PrepareContainerForItemOverride" /> method.
		/// </summary>
		/// <param name="container">The container element.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// This undoes PrepareContainerForItemOverride: it detaches the header presenter, drops
			// the LayoutMode binding and clears VariantSize before the base cleanup runs, so
			// recycled containers carry nothing over.
			var presenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(container);
			if (presenter != null)
				presenter.Detach();

			BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty);
			container.ClearValue(BarControlService.VariantSizeProperty);

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns>The element that is used to display the given item.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
			var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			// A selector may return null for an item, and then the default container is used.
			var container = (templateSelector != null) ? BarsHelper.CreateItemsControlContainer(templateSelector, this, item) : null;
			return container ?? base.CreateContainerForItemOverride(item, index, recycleKey);
		}

		/// <summary>
		/// Determines whether the specified item needs a container.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key for the container.</param>
		/// <returns><see langword="true" /> if the item needs a container; otherwise, <see langword="false" />.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// Items that are already Visual act as their own container and are never recycled, so
			// they have no recycle key.
			if (item is Visual) {
				recycleKey = null;
				return false;
			}

			recycleKey = DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// Called when the template for the control has been applied.
		/// </summary>
		/// <param name="e">A <see cref="TemplateAppliedEventArgs" /> that contains the event data.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
			// Assigning through the property detaches presenters from a previous template's panel
			// before attaching to this one.
			this.ExternalHeaderHostPanel = e.NameScope.Get<Panel>("PART_ExternalHeaderHostPanel");
		}

		/// <summary>
		/// Creates <see cref="AutomationPeer" /> for the <see cref="RibbonControlGroup" />.
		/// </summary>
		/// <returns>A new <see cref="RibbonControlGroupAutomationPeer" /> for this <see cref="RibbonControlGroup" />.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new RibbonControlGroupAutomationPeer(this);

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The element that is used to display the given item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item in the items control.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// LayoutMode is bound for every container. VariantSize and external headers are set up
			// only in Classic mode; a later switch to Classic rebinds existing containers in
			// OnLayoutModeChanged.
			BarsHelper.ValidateContainerForDefaultContext(container);
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);

			if (this.LayoutMode == RibbonLayoutMode.Classic) {
				container.BindToProperty(BarControlService.VariantSizeProperty, this, ItemVariantSizeProperty, BindingMode.OneWay);
				this.AttachExternalHeaderPresenter(container);
			}

			base.PrepareContainerForItemOverride(container, item, index);
		}
		
		/// <summary>
		/// Returns a <see cref="string" /> that represents the current <see xref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonControlGroup" />.
		/// </summary>
		/// <returns>A <see cref="string" /> that represents the current <see xref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonControlGroup" />.</returns>
		public override string ToString() => $"{this.GetType().FullName}[{this.Items.Count} items]";
		
		/// <summary>
		/// Gets or sets a value indicating whether the <see xref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonControlGroup" /> will arrange its items vertically and automatically switch the <see cref="Orientation"/> property.
		/// </summary>
		public bool CanArrangeVertically {
			get => this.GetValue(CanArrangeVerticallyProperty);
			set => this.SetValue(CanArrangeVerticallyProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the horizontal alignment of the items in the <see xref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonControlGroup" />.
		/// </summary>
		public HorizontalAlignment HorizontalContentAlignment {
			get => this.GetValue(HorizontalContentAlignmentProperty);
			set => this.SetValue(HorizontalContentAlignmentProperty, value);
		}

		/// <summary>
		/// Gets or sets the behavior of the items when their size changes.
		/// </summary>
		public ItemVariantBehavior ItemVariantBehavior {
			get => this.GetValue(ItemVariantBehaviorProperty);
			set => this.SetValue(ItemVariantBehaviorProperty, value);
		}

		/// <summary>
		/// Gets the size of the item.
		/// </summary>
		public VariantSize ItemVariantSize {
			get => this.GetValue(ItemVariantSizeProperty);
			// Only UpdateLayoutMode assigns this; it is derived from VariantSize and
			// ItemVariantBehavior.
			private set => this.SetValue(ItemVariantSizeProperty, value);
		}

		/// <summary>
		/// Gets the layout mode of the control.
		/// </summary>
		public RibbonLayoutMode LayoutMode { 
			get => this.GetValue(LayoutModeProperty);
			private set => this.SetValue(LayoutModeProperty, value);
		}

		/// <summary>
		/// Gets the orientation of the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonControlGroup" /> items.
		/// </summary>
		public Orientation Orientation {
			get => this.GetValue(OrientationProperty);
			// Only UpdateLayoutMode assigns this, from the resolved size, CanArrangeVertically and
			// LayoutMode.
			private set => this.SetValue(OrientationProperty, value);
		}

		/// <summary>
		/// Gets or sets the separator mode of a group.
		/// </summary>
		public RibbonControlGroupSeparatorMode SeparatorMode {
			get => this.GetValue(SeparatorModeProperty);
			set => this.SetValue(SeparatorModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the size of the items in the control.
		/// </summary>
		public VariantSize VariantSize {
			get => this.GetValue(VariantSizeProperty);
			set => this.SetValue(VariantSizeProperty, value);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonControlGroup" /> class.
		/// </summary>
		public RibbonControlGroup() { }
	}
}
