using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a gallery of items in a bar menu that allows for filtering and categorization.
	/// </summary>
    [TemplatePart("PART_ResizablePanel", typeof(BarMenuGalleryResizablePanel))]
    [TemplatePart("PART_FilterButton", typeof(BarMenuGalleryFilterButton))]
    [PseudoClasses(":no-padding")]
    [ToolboxItem(false)]
	public class BarMenuGallery : BarGalleryBase, IDragResizableControl {

        private BarMenuGalleryFilterButton? filterButton;
        private bool isFilterButtonVisible;
		private IEnumerable? processedItemsSource;
        private DelegateCommand<string?>? selectFilterCategoryCommand;
        public static readonly StyledProperty<bool> AreSurroundingSeparatorsAllowedProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(nameof(AreSurroundingSeparatorsAllowed), defaultValue: true);
		public static readonly StyledProperty<bool> CanCategorizeProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(nameof(CanCategorize), defaultValue: true);
        public static readonly StyledProperty<bool> CanFilterProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(nameof(CanFilter), defaultValue: false);
        public static readonly StyledProperty<ControlTheme?> CategoryContainerThemeProperty = AvaloniaProperty.Register<BarMenuGallery, ControlTheme?>(nameof(CategoryContainerTheme));
        /// <summary>
        /// A null template falls back to DefaultCategoryHeaderTemplate. Both change handlers
        /// re-coerce, so the fallback follows changes to either property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate?> CategoryHeaderTemplateProperty = AvaloniaProperty.Register<BarMenuGallery, IDataTemplate?>(nameof(CategoryHeaderTemplate), coerce: static (o, v) => ((BarMenuGallery)o).CoerceCategoryHeaderTemplate(v));
        public static readonly StyledProperty<IDataTemplate?> DefaultCategoryHeaderTemplateProperty = AvaloniaProperty.Register<BarMenuGallery, IDataTemplate?>(nameof(DefaultCategoryHeaderTemplate));
        public static readonly StyledProperty<bool> HasCategoryHeadersProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(nameof(HasCategoryHeaders), defaultValue: true);
        public static readonly DirectProperty<BarMenuGallery, bool> IsFilterButtonVisibleProperty = AvaloniaProperty.RegisterDirect<BarMenuGallery, bool>(nameof(IsFilterButtonVisible), static owner => owner.IsFilterButtonVisible);
        public static readonly StyledProperty<IDataTemplateSelector?> ItemTemplateSelectorProperty = AvaloniaProperty.Register<BarMenuGallery, IDataTemplateSelector?>(nameof(ItemTemplateSelector));
		/// <summary>
		/// The default of int.MaxValue leaves the column count effectively unlimited. Values that
		/// fail IsPositive are rejected by validation.
		/// </summary>
		public static readonly StyledProperty<int> MaxColumnCountProperty = AvaloniaProperty.Register<BarMenuGallery, int>(nameof(MaxColumnCount), 0x7FFFFFFF, validate: static (x) => x.IsPositive());
		public static readonly StyledProperty<int> MinColumnCountProperty = AvaloniaProperty.Register<BarMenuGallery, int>(nameof(MinColumnCount), 1, validate: static (x) => x.IsPositive());
        public static readonly StyledProperty<ControlResizeMode> ResizeModeProperty = AvaloniaProperty.Register<BarMenuGallery, ControlResizeMode>(nameof(ResizeMode));
        /// <summary>
        /// Binds two-way by default, so a selection made from the filter menu flows back to the
        /// bound source.
        /// </summary>
        public static readonly StyledProperty<string?> SelectedFilterCategoryProperty = AvaloniaProperty.Register<BarMenuGallery, string?>(nameof(SelectedFilterCategory), defaultBindingMode: BindingMode.TwoWay);
        public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(nameof(UseMenuItemAppearance));
        public static readonly StyledProperty<bool> UseMenuItemIndentProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(nameof(UseMenuItemIndent));
        private BarMenuGalleryResizablePanel? resizablePanel;

        /// <summary>
        /// Gets whether the user has resized the gallery (its resizable panel has a requested size).
        /// </summary>
        internal bool HasRequestedSize => this.resizablePanel?.RequestedSize.HasValue == true;

        /// <summary>
        /// Gets or sets the surrounding bar menu item maximum width.
        /// </summary>
        internal double? SurroundingMenuItemMaxWidth { get; set; }

        /// <summary>
        /// Initializes static members of the <see cref="BarMenuGallery"/> class.
        /// </summary>
        static BarMenuGallery() {
            // Marks the gallery as a menu control for BarControlService.
            BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuGallery>(true);

			// ItemsSource is coerced so that grouped views get wrapped. The constructor also
			// coerces once so the stored source and the filter button state start out consistent.
			ItemsControl.ItemsSourceProperty.OverrideMetadata<BarMenuGallery>(new StyledPropertyMetadata<IEnumerable?>(coerce: (o, v) => ((BarMenuGallery)o).CoerceItemsSource(v)));

            AreSurroundingSeparatorsAllowedProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnAreSurroundingSeparatorsAllowedChanged());
			CanCategorizeProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnCanCategorizeChanged());
			CanFilterProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnCanFilterChanged());
			CategoryHeaderTemplateProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnCategoryHeaderTemplateChanged());
			DefaultCategoryHeaderTemplateProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnDefaultCategoryHeaderTemplateChanged());
			ItemTemplateSelectorProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnItemTemplateSelectorChanged());
			MaxColumnCountProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnLayoutRelatedPropertyChanged());
			MinColumnCountProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.InvalidateItemsHostPanelLayouts());
			SelectedFilterCategoryProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnSelectedFilterCategoryChanged());
			UseMenuItemAppearanceProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.OnUseMenuItemAppearanceChanged());
			UseMenuItemIndentProperty.Changed.AddClassHandler<BarMenuGallery>((owner, e) => owner.InvalidateItemsHostPanelLayouts());

            // Render draws the items host panel through its transform relative to this gallery.
            // Scrolling changes that transform, so the gallery must be redrawn.
            ScrollViewer.ScrollChangedEvent.AddClassHandler<BarMenuGallery>(static (b, c) => b.InvalidateVisual());
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="BarMenuGallery"/> class.
        /// </summary>
        public BarMenuGallery() => CoerceValue(ItemsControl.ItemsSourceProperty);

        /// <summary>
        /// Applies the horizontal and vertical drag resize change to the dimensions.
        /// </summary>
        /// <param name="horizontalDelta">The horizontal delta.</param>
        /// <param name="verticalDelta">The vertical delta.</param>
        void IDragResizableControl.ApplyDragResizeDelta(double horizontalDelta, double verticalDelta) {
            // Without a resizable panel the drag has no effect.
            if (this.resizablePanel is { } resizablePanel) {
                Size? requestedSize = null;
                if (resizablePanel.RequestedSize.HasValue)
                    requestedSize = new Size(Math.Max(0, resizablePanel.RequestedSize.Value.Width + horizontalDelta), Math.Max(0, resizablePanel.RequestedSize.Value.Height + verticalDelta));
                else {
                    // With no requested size yet, the drag starts from the laid-out bounds. Before
                    // the first layout, when width or height is 0, the drag is ignored. For
                    // example, bounds of 200x150 with a delta of (+20, -30) give 220x120.
                    var bounds = resizablePanel.Bounds;
                    if (bounds.Width > 0 && bounds.Height > 0)
                        requestedSize = new Size(Math.Max(0, bounds.Width + horizontalDelta), Math.Max(0, bounds.Height + verticalDelta));
                }
                // Width and height are clamped at 0, so a delta of -300 on a width of 200 gives 0.
                // Measure is then invalidated up to the flyout presenter so the popup can resize.
                if (requestedSize != null) {
                    resizablePanel.RequestedSize = requestedSize;
                    ((Visual)resizablePanel).InvalidateMeasureForVisualAncestorPath<BarMenuFlyoutPresenter>(true);
                }
            }
        }

        /// <inheritdoc />
        protected override Control? CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
            // Groups produced by the wrapper get their own category containers; ordinary items use
            // the base containers.
            if (item is CollectionViewGroup)
                return new BarMenuGalleryGroupItem();
            return base.CreateContainerForItemOverride(item, index, recycleKey);
        }

        /// <summary>
        /// Coerces the category header template.
        /// </summary>
        /// <param name="value">The category header template.</param>
        private IDataTemplate? CoerceCategoryHeaderTemplate(IDataTemplate? value) => value ?? DefaultCategoryHeaderTemplate;

		/// <summary>
		/// Coerces the items source to a specialize type for handling grouping, if applicable.
		/// </summary>
		/// <param name="itemsSource">The existing items source.</param>
		/// <returns>The items source.</returns>
		private IEnumerable? CoerceItemsSource(IEnumerable? itemsSource) {
            // The unwrapped source is kept here because IsCategorizing, FilterItem and the filter
            // button all query the original ICollectionView, never the wrapper returned below. It
            // must be stored before the IsCategorizing check on the next lines.
            this.processedItemsSource = itemsSource;

			// Only a grouped ICollectionView is wrapped, and only while categorizing. Any other
			// source is returned unchanged. Each pass builds a new GroupItemUnionEnumerable, so
			// re-coercing hands the ItemsControl a fresh source object.
			if (IsCategorizing && this.processedItemsSource is ICollectionView collectionView) {
				// The filter is installed or removed on every coercion, so changes to CanFilter
				// only take effect after ItemsSource is coerced again.
				collectionView.Filter = CanFilter ? new Predicate<object>(this.FilterItem) : null;
				itemsSource = new GroupItemUnionEnumerable(collectionView);
			}

            // This runs after the filter assignment above because InternalCanFilter reads the
            // view's HasFilter.
            InvalidateCanFilterProperty();

			return itemsSource;
		}

        /// <summary>
        /// Creates a bar menu item for the specified filter category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>A <see cref="BarMenuItem"/> instance.</returns>
        private BarMenuItem CreateFilterCategoryBarMenuItem(string? category) {
            var text = category ?? SR.GetString(SRName.UIRibbonMenuItemAllFilterText);
            // The "All" entry (null category) is checked when no category is selected. A named
            // entry is checked when it equals the selection exactly, with case counted.
            var menuItem = MenuHelper.CreateBarMenuItem(null, text, this.SelectFilterCategoryCommand, category, category?.Equals(this.SelectedFilterCategory) ?? this.SelectedFilterCategory == null);
            // The menu stays open on click; SelectFilterCategory closes the filter button itself.
            menuItem.StaysOpenOnClick = true;
            return menuItem;
        }

        /// <summary>
        /// Gets or sets the filter button instance.
        /// </summary>
        internal BarMenuGalleryFilterButton? FilterButton {
            get => this.filterButton;
            set {
                // The old button's handlers are removed before the new ones are attached.
                // Otherwise a re-applied template would leave the previous button still notifying
                // this gallery.
                if (filterButton != value) {
                    if (this.filterButton != null) {
                        this.filterButton.Opening -= this.OnFilterButtonOpening;
                        this.filterButton.Closed -= this.OnFilterButtonClosed;
                    }

                    this.filterButton = value;

                    if (this.filterButton != null) {
                        this.filterButton.Opening += this.OnFilterButtonOpening;
                        this.filterButton.Closed += this.OnFilterButtonClosed;
                    }

                    // The label is set right away so a newly attached button shows the current
                    // category.
                    UpdateFilterButtonLabel();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified item passes the selected filter category.
        /// </summary>
        /// <param name="item">The item to examine.</param>
        /// <returns><c>true</c> if the item should be displayed; otherwise, <c>false</c>.</returns>
        private bool FilterItem(object item) {
            var category = this.SelectedFilterCategory;
            // A null or empty category means "All", so every item is shown.
            if (string.IsNullOrEmpty(category))
                return true;

            // Without a grouped ICollectionView there is no group name to compare against, so
            // every item passes. Matching ignores case, so "Colors" matches "colors".
            if (this.processedItemsSource is ICollectionView { HasGroups: true } collectionView)
                return string.Compare(collectionView.ResolveGroupName(item), category, StringComparison.OrdinalIgnoreCase) == 0;

            return true;
        }

        /// <summary>
        /// Gets the minimum width of the resolved gallery.
        /// </summary>
        /// <returns>A <see cref="Double"/> representing the minimum width.</returns>
        internal double GetResolvedGalleryMinWidth() {
            double minWidth = this.FindAncestorOfType<ResizablePopupContentHost>()?.RequestedMinWidth ?? 0;
            // The larger of the popup host's requested minimum and the surrounding menu item's
            // width wins. For example, 120 and 180 give 180; with neither present the result is 0.
            return Math.Max(minWidth, this.SurroundingMenuItemMaxWidth.GetValueOrDefault());
        }

        /// <summary>
        /// Invalidates the measure of any <see cref="BarMenuGalleryPanel"/> instance in the visual tree.
        /// </summary>
        internal void InvalidateItemsHostPanelLayouts() {
            var panels = this.GetVisualDescendants().OfType<BarMenuGalleryPanel>();
            if (panels is not null) {
                foreach (var panel in panels)
                    ((Visual)panel).InvalidateMeasureForVisualAncestorPath<BarMenuGallery>(true);
            }
            (this.GetVisualParent() as BarMenuPanel)?.InvalidateMeasure();
        }

        /// <summary>
        /// Updates the filter button visibility.
        /// </summary>
        private void InvalidateCanFilterProperty() => this.IsFilterButtonVisible = this.InternalCanFilter;

        /// <summary>
        /// Gets a value indicating whether the gallery is categorizing.
        /// </summary>
        internal bool IsCategorizing {
            // Categorizing needs both CanCategorize and an ICollectionView that has groups. A null
            // or plain source never categorizes.
            get {
                if (this.CanCategorize)
                    return this.processedItemsSource.As<ICollectionView>()?.HasGroups ?? false;
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the gallery can filter AND whether it is catagorizing.
        /// </summary>
        private bool InternalCanFilter {
            // The filter button shows only when CanFilter is on, the source is a grouped view, and
            // that view actually has a filter. The filter is set in CoerceItemsSource.
            get {
                if (this.CanFilter)
                    if (this.IsCategorizing)
                        return this.processedItemsSource.As<ICollectionView>()?.HasFilter ?? false;
                return false;
            }
        }

        /// <summary>
        /// Gets the <see cref="BarMenuGalleryPanel"/> from the items host.
        /// </summary>
        /// <returns>A <see cref="BarMenuGalleryPanel"/> instance or <c>null</c>.</returns>
        private BarMenuGalleryPanel? InternalItemsHostPanel => this.ItemsPanelRoot as BarMenuGalleryPanel;

        /// <summary>
		/// Called when the AreSurroundingSeparatorsAllowed property is changed.
		/// </summary>
		private void OnAreSurroundingSeparatorsAllowedChanged() {
            ((Visual)this).InvalidateMeasureForVisualAncestorPath<BarMenuPanel>(true);
            OnPresentationPropertyChanged();
        }

        /// <summary>
        /// Called when the CanCategorize property is changed.
        /// </summary>
        private void OnCanCategorizeChanged() {
			// The ItemsSource is re-coerced because both the group wrapper and the filter depend
			// on this property.
			CoerceValue(ItemsControl.ItemsSourceProperty);
	        InvalidateCanFilterProperty();
        }

        /// <summary>
        /// Called when the CanFilter property is changed.
        /// </summary>
        private void OnCanFilterChanged() {
			// The ItemsSource is re-coerced so the filter predicate is installed or removed on the
			// view.
			CoerceValue(ItemsControl.ItemsSourceProperty);
	        InvalidateCanFilterProperty();
        }

        /// <summary>
		/// Called when the CategoryHeaderTemplate property is changed.
		/// </summary>
		private void OnCategoryHeaderTemplateChanged() => CoerceValue(CategoryHeaderTemplateProperty);

		/// <summary>
		/// Called when the DefaultCategoryHeaderTemplate property is changed.
		/// </summary>
		private void OnDefaultCategoryHeaderTemplateChanged() => CoerceValue(CategoryHeaderTemplateProperty);

        /// <summary>
        /// Called when the filter button is closed.
        /// </summary>
        private void OnFilterButtonClosed(object? sender, RoutedEventArgs e) {
            // The category entries are rebuilt on every opening, so they are dropped on close.
            // This keeps them in step with the current groups and selection.
            if (this.filterButton is { } filterButton)
                filterButton.Items.Clear();
        }

        /// <summary>
        /// Called when the filter button is opening.
        /// </summary>
        private void OnFilterButtonOpening(object? sender, CancelRoutedEventArgs e) {
            if (this.filterButton != null && this.processedItemsSource is ICollectionView { HasGroups: true } collectionView) {
                // Groups with a null or empty name are not offered as filter categories. If no
                // named group remains, the menu is left unchanged.
                var categories = collectionView.GetGroupNames(true).Where(static x => !string.IsNullOrEmpty(x));
                if (categories.Any()) {
                    this.filterButton.Items.Clear();
                    // "All" is always first and passes null as its command parameter. The named
                    // categories follow in default string sort order.
                    this.filterButton.Items.Add(this.CreateFilterCategoryBarMenuItem(null));

                    foreach (var category in categories.OrderBy(static x => x))
                        this.filterButton.Items.Add(this.CreateFilterCategoryBarMenuItem(category));
                }
            }
        }

		/// <summary>
		/// Called when the ItemTemplateSelector property is changed.
		/// </summary>
		private void OnItemTemplateSelectorChanged() {
            // Pairs of a group container and a group are skipped; only item containers get the new
            // selector. ContainerFromIndex can return null for an item with no container, and such
            // an item is skipped in ApplyItemTemplateSelector.
            for (var index = this.Items.Count - 1; index >= 0; index--) {
                var container = this.ContainerFromIndex(index);
                var item = this.Items[index];
                if (container is GroupItem && item is CollectionViewGroup)
                    continue;

                ApplyItemTemplateSelector(this, container, item);
            }
        }

        /// <summary>
        /// Called when a layout-related property is changed.
        /// </summary>
        private void OnLayoutRelatedPropertyChanged() {
            InvalidateItemsHostPanelLayouts();
            OnPresentationPropertyChanged();
        }

        /// <summary>
        /// Called when a presentation property is changed to update the pseudo-classes.
        /// </summary>
        private void OnPresentationPropertyChanged() {
            // ":no-padding" is set when separators are not allowed, when there is a single column,
            // or when items use the menu item look.
            PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":no-padding", !this.AreSurroundingSeparatorsAllowed || this.MaxColumnCount == 1 || this.UseMenuItemAppearance);
		}

        /// <summary>
        /// Called when the selected filter category is changed.
        /// </summary>
        private void OnSelectedFilterCategoryChanged() {
            UpdateFilterButtonLabel();

            // The view is refreshed so FilterItem runs again for the new category. ItemsSource is
            // then re-coerced so a new wrapper is built over the refreshed groups. This only
            // happens when CanFilter is on and the view has a filter.
            if (this.CanFilter && this.processedItemsSource as ICollectionView is { HasFilter: true } collectionView) {
                collectionView.Refresh();
                CoerceValue(ItemsControl.ItemsSourceProperty);
            }
        }

        /// <summary>
		/// Called when the UseMenuItemAppearance is changed.
		/// </summary>
		private void OnUseMenuItemAppearanceChanged() {
			// This updates BarGalleryItem children that already exist. Containers created later
			// receive the value in PrepareContainerForItemOverride.
			BarsHelper.TransferPropertyValueToItemsControlChildren<BarGalleryItem>(this, BarGalleryItem.UseMenuItemAppearanceProperty, o => this.UseMenuItemAppearance);
            OnPresentationPropertyChanged();
		}

        /// <summary>
        /// Sets the resizable panel.
        /// </summary>
        /// <param name="value">The value.</param>
        private void InternalSetResizablePanel(BarMenuGalleryResizablePanel? value) => this.resizablePanel = value;

        /// <summary>
        /// Gets the resizable panel.
        /// </summary>
        /// <returns>A <see cref="BarMenuGalleryResizablePanel"/> instance.</returns>
        private BarMenuGalleryResizablePanel? InternalResizablePanel => this.resizablePanel;

        /// <summary>
        /// Sets the selected filter category (if the filter is not visible to the user).
        /// </summary>
        /// <param name="category">The category.</param>
        private void InternalSetSelectedFilterCategory(string? category) {
            // Empty text is stored as null so that it matches the "All" entry and FilterItem's
            // show-all case.
            if (category == string.Empty)
                category = null;
            this.SelectedFilterCategory = category;
        }

        /// <summary>
        /// Invalidates the resizable panel's requested size if appliable.
        /// </summary>
        private void InvalidateResizablePanel() {
            foreach (var panel in this.GetVisualDescendants().OfType<BarMenuGalleryPanel>())
                panel.InvalidateMeasure();
            if (this.InternalResizablePanel is not { } resizablePanel)
                return;

            // The user's dragged size is reset on detach, so the gallery opens at its natural size
            // the next time.
            resizablePanel.ResetRequestedSize();
        }

        /// <summary>
        /// Applies the item template selector to the container, if the container has no explicit content template.
        /// </summary>
        /// <param name="gallery">The owning gallery.</param>
        /// <param name="container">The container.</param>
        /// <param name="item">The item.</param>
        private static void ApplyItemTemplateSelector(BarMenuGallery? gallery, Control? container, object? item) {
            // An item that is its own container, or a container with an explicit ContentTemplate,
            // is left alone. A null container is not a ContentControl, so it is skipped as well.
            if (!ReferenceEquals(container, item) && container is ContentControl contentControl && !contentControl.IsSet(ContentControl.ContentTemplateProperty)) {
                var template = gallery?.ItemTemplateSelector?.SelectTemplate(item, container);
                if (template != null)
                    contentControl.SetCurrentValue(ContentControl.ContentTemplateProperty, template);
            }
        }

        /// <summary>
        /// Prepares the container for the item.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="item">The item.</param>
        /// <param name="index">The index.</param>
        protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
            // The menu item appearance is pushed to each new container before the base prepares
            // it.
            BarsHelper.TransferPropertyValueToControlChild<BarGalleryItem>(container, BarGalleryItem.UseMenuItemAppearanceProperty, this.UseMenuItemAppearance);

            base.PrepareContainerForItemOverride(container, item, index);

            {
                // A category container shows the group name as its header, lists the group's
                // items, and uses CategoryContainerTheme. Only ordinary item containers get the
                // template selector here.
                if (container is GroupItem groupItem && item is CollectionViewGroup group) {
                    groupItem.Header = group.Name;
                    groupItem.ItemsSource = group.Items;
                    groupItem.Theme = this.CategoryContainerTheme;
                }
                else
                    ApplyItemTemplateSelector(this, container, item);
            }
        }

        /// <summary>
		/// Called when a control template is applied to the control.
		/// </summary>
		/// <param name="e">The event.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
            base.OnApplyTemplate(e);

            this.FilterButton = e.NameScope.Find<BarMenuGalleryFilterButton>("PART_FilterButton");
            this.InternalSetResizablePanel(e.NameScope.Find<BarMenuGalleryResizablePanel>("PART_ResizablePanel"));
        }

        /// <summary>
        /// Automation peer for the control.
        /// </summary>
        /// <returns>Automation peer instance.</returns>
        protected override AutomationPeer? OnCreateAutomationPeer() {
            return new BarMenuGalleryAutomationPeer(this);
        }

        /// <summary>
        /// Invoked when the visual tree is detached.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
            // The size is reset before the base detach, while the visual descendants are still
            // reachable.
            this.InvalidateResizablePanel();

            base.OnDetachedFromVisualTree(e);
        }

        /// <summary>
        /// Renders the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        public override void Render(DrawingContext context) {
            base.Render(context);

            if (this.InternalItemsHostPanel is not { } itemsHostPanel)
                return;

            // The result is null when the panel and the gallery share no visual ancestor. In that
            // case nothing extra is drawn.
            var matrix = itemsHostPanel.TransformToVisual(this);
            if (matrix is null)
                return;

            using (context.PushTransform(matrix.GetValueOrDefault()))
                if (itemsHostPanel is IRenderingControl renderingControl)
                    renderingControl.Render(context);
        }

        /// <summary>
        /// Selects the filter category.
        /// </summary>
        /// <param name="category">The category.</param>
        private void SelectFilterCategory(string? category) {
            this.InternalSetSelectedFilterCategory(category);
            // The filter button is closed only if it exists and is open.
            if (this.filterButton is not null and { IsOpen: true })
                this.filterButton.Close();
        }

        /// <summary>
        /// Updates the filter button label.
        /// </summary>
        private void UpdateFilterButtonLabel() {
            if (this.filterButton is not null) {
                var label = this.SelectedFilterCategory;
                // A null or empty selection shows the localized "All" text.
                if (string.IsNullOrEmpty(label))
                    label = SR.GetString(SRName.UIRibbonMenuItemAllFilterText);
                this.filterButton.Label = label;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the surrounding separators are allowed.
        /// </summary>
        public bool AreSurroundingSeparatorsAllowed { get => this.GetValue(AreSurroundingSeparatorsAllowedProperty); set => this.SetValue(AreSurroundingSeparatorsAllowedProperty, value); }

        /// <summary>
        /// Gets or sets a value indicating whether categorization can be used.
        /// </summary>
        public bool CanCategorize { get => this.GetValue(CanCategorizeProperty); set => this.SetValue(CanCategorizeProperty, value); }

        /// <summary>
        /// Gets or sets a value indicating whether filtering can be used.
        /// </summary>
        public bool CanFilter { get => this.GetValue(CanFilterProperty); set => this.SetValue(CanFilterProperty, value); }

        /// <summary>
		/// Gets or sets the category <see cref="Control"/> <see cref="ControlTheme"/> to use for category items.
		/// </summary>
        public ControlTheme? CategoryContainerTheme { get => this.GetValue(CategoryContainerThemeProperty); set => this.SetValue(CategoryContainerThemeProperty, value); }

		/// <summary>
		/// Gets or sets the category header template.
		/// </summary>
		public IDataTemplate? CategoryHeaderTemplate { get => this.GetValue(CategoryHeaderTemplateProperty); set => this.SetValue(CategoryHeaderTemplateProperty, value); }

        /// <summary>
        /// Gets or sets the default category header template.
        /// </summary>
        public IDataTemplate? DefaultCategoryHeaderTemplate { get => this.GetValue(DefaultCategoryHeaderTemplateProperty); set => this.SetValue(DefaultCategoryHeaderTemplateProperty, value); }

        /// <summary>
        /// Gets or sets a value indicating whether category headers are shown.
        /// </summary>
        public bool HasCategoryHeaders { get => this.GetValue(HasCategoryHeadersProperty); set => this.SetValue(HasCategoryHeadersProperty, value); }

        /// <summary>
        /// Gets a value indicating whether the filter button is visible.
        /// </summary>
        public bool IsFilterButtonVisible {
            get => this.isFilterButtonVisible;
            private set => this.SetAndRaise(IsFilterButtonVisibleProperty, ref this.isFilterButtonVisible, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="IDataTemplateSelector"/> for item visuals.
        /// </summary>
        public IDataTemplateSelector? ItemTemplateSelector { get => this.GetValue(ItemTemplateSelectorProperty); set => this.SetValue(ItemTemplateSelectorProperty, value); }

        /// <summary>
		/// Gets or sets the maximum column count.
		/// </summary>
		public int MaxColumnCount { get => this.GetValue(MaxColumnCountProperty); set => this.SetValue(MaxColumnCountProperty, value); }

		/// <summary>
		/// Gets or sets the minimum column count.
		/// </summary>
		public int MinColumnCount { get => this.GetValue(MinColumnCountProperty); set => this.SetValue(MinColumnCountProperty, value); }

        /// <summary>
        /// Gets or sets the resize mode.
        /// </summary>
        public ControlResizeMode ResizeMode { get => this.GetValue(ResizeModeProperty); set => this.SetValue(ResizeModeProperty, value); }

        /// <summary>
        /// Gets or sets the selected filter category.
        /// </summary>
        public string? SelectedFilterCategory { get => this.GetValue(SelectedFilterCategoryProperty); set => this.SetValue(SelectedFilterCategoryProperty, value); }

        /// <summary>
        /// Gets the command used to select a filter category.
        /// </summary>
        public ICommand SelectFilterCategoryCommand => this.selectFilterCategoryCommand ??= new DelegateCommand<string?>(this.SelectFilterCategory);

        /// <summary>
		/// Gets or sets a value indicating whether to use the item appearance for a <see cref="BarMenuItem"/>.
		/// </summary>
		public bool UseMenuItemAppearance { get => this.GetValue(UseMenuItemAppearanceProperty); set => this.SetValue(UseMenuItemAppearanceProperty, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the individual items should include a "none" indent when placed within a menu.
        /// </summary>
        public bool UseMenuItemIndent { get => this.GetValue(UseMenuItemIndentProperty); set => this.SetValue(UseMenuItemIndentProperty, value); }

        /// <summary>
		/// Represents a category container within a <see cref="BarMenuGallery"/>.
		/// </summary>
		internal class BarMenuGalleryGroupItem
			: GroupItem {

			/// <inheritdoc/>
			protected override Control? CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
                // Inside a gallery, items get BarGalleryItem containers unless the gallery's item
                // container template selector produces another one. Outside a gallery, the base
                // container is used.
                if (this.FindAncestorOfType<BarMenuGallery>() is { } parent) {
                    if (BarControlService.GetItemContainerTemplateSelector(parent) is { } itemContainerTemplateSelector)
                        return BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, parent, item) ?? new BarGalleryItem();
                    return new BarGalleryItem();
                }

                return base.CreateContainerForItemOverride(item, index, recycleKey);
            }

			/// <inheritdoc/>
			protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
				base.PrepareContainerForItemOverride(container, item, index);
				// The selector comes from the nearest ancestor gallery. With no gallery above, no
				// template is applied.
				ApplyItemTemplateSelector(this.FindAncestorOfType<BarMenuGallery>(), container, item);
			}
		}

        /// <summary>
        /// Represents an enumerable to dynamically wrap an existing items source with custom types to handle data ordering nuances.
        /// </summary>
        internal class GroupItemUnionEnumerable : IEnumerable {
			private readonly ICollectionView collectionView;

			/// <summary>
			/// Initializes a new instance of the <see cref="GroupItemUnionEnumerable"/> class.
			/// </summary>
			/// <param name="collectionView">A <see cref="ICollectionView"/> instance.</param>
			public GroupItemUnionEnumerable(ICollectionView collectionView) => this.collectionView = collectionView;

			/// <inheritdoc />
			public IEnumerator GetEnumerator() {
				// Produces a flat sequence in which each group comes right before its own items.
				// For groups A{a1,a2} and B{b1}, the order is A, a1, a2, B, b1.
				foreach (var group in collectionView.Groups) {
					yield return group;

					foreach (var item in group.Items)
						yield return item;
				}
			}
		}
	}
}
