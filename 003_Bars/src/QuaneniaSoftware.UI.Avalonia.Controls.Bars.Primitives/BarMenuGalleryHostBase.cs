namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using System.Collections;
	using System.Collections.Specialized;
	using System.Windows.Input;
	using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
	using QuaneniaSoftware.Extensions;
	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Controls.Templates;
	using global::Avalonia.Data;
	using global::Avalonia.Layout;
	using System.Collections.ObjectModel;
	using QuaneniaSoftware.UI.Avalonia;

	/// <summary>
	/// Represents a base class for a control that is used as a host for a menu gallery.
	/// </summary>
	public abstract class BarMenuGalleryHostBase : BarGalleryBase
	{
		// Property backing fields
		private ObservableCollection<object>? menuItemsSource;

		/// <summary>
		/// Identifies the <see cref="AboveMenuItems"/> property.
		/// </summary>
		public static readonly StyledProperty<IList?> AboveMenuItemsProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IList?>(nameof(AboveMenuItems), null, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="AreSurroundingSeparatorsAllowedOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AreSurroundingSeparatorsAllowedOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(AreSurroundingSeparatorsAllowedOnMenu), true, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="BelowMenuItems"/> property.
		/// </summary>
		public static readonly StyledProperty<IList?> BelowMenuItemsProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IList?>(nameof(BelowMenuItems), null, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="CanCategorizeOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCategorizeOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(CanCategorizeOnMenu), true, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="CanFilterOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanFilterOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(CanFilterOnMenu), false, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="CategoryHeaderTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> CategoryHeaderTemplateProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IDataTemplate?>(nameof(CategoryHeaderTemplate), null, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="HasCategoryHeadersOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> HasCategoryHeadersOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(HasCategoryHeadersOnMenu), true, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="InvocationFocusBehavior"/> property.
		/// </summary>
		public static readonly StyledProperty<InvocationFocusBehavior> InvocationFocusBehaviorProperty = BarControlService.InvocationFocusBehaviorProperty.AddOwner<BarMenuGalleryHostBase>();

		/// <summary>
		/// Identifies the <see cref="ItemTemplateSelector"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplateSelector?> ItemTemplateSelectorProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IDataTemplateSelector?>(nameof(ItemTemplateSelector), null, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="MaxMenuColumnCount"/> property.
		/// </summary>
		public static readonly StyledProperty<int> MaxMenuColumnCountProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, int>(nameof(MaxMenuColumnCount), int.MaxValue, false, BindingMode.OneWay, Int32Extensions.IsPositive, null, false);

		/// <summary>
		/// Identifies the <see cref="MaxMenuGalleryHeight"/> property.
		/// </summary>
		public static readonly StyledProperty<double> MaxMenuGalleryHeightProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, double>(nameof(MaxMenuGalleryHeight), 1000, false, BindingMode.OneWay, DoubleExtensions.IsNonnegative, null, false);

		/// <summary>
		/// Identifies the <see cref="MenuResizeMode"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlResizeMode> MenuResizeModeProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, ControlResizeMode>(nameof(MenuResizeMode), default(ControlResizeMode), false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="MinMenuColumnCount"/> property.
		/// </summary>
		public static readonly StyledProperty<int> MinMenuColumnCountProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, int>(nameof(MinMenuColumnCount), 1, false, BindingMode.OneWay, Int32Extensions.IsPositive, null, false);

		/// <summary>
		/// Identifies the <see cref="PopupOpeningCommand"/> property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, ICommand?>(nameof(PopupOpeningCommand), null, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="SelectedFilterCategory"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> SelectedFilterCategoryProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, string?>(nameof(SelectedFilterCategory), null, false, BindingMode.TwoWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="UseMenuItemAppearance"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(UseMenuItemAppearance), false, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="UseMenuItemIndent"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseMenuItemIndentProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(UseMenuItemIndent), false, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Initializes a new instance of the <see cref="BarMenuGalleryHostBase"/> class.
		/// </summary>
		protected BarMenuGalleryHostBase()
		{
			// Each instance gets its own collections here instead of sharing a registered default.
			// Because these assignments raise the property-changed class handlers, the lists are
			// already subscribed for change notifications.
			this.AboveMenuItems = new ObservableCollection<object>();
			this.BelowMenuItems = new ObservableCollection<object>();
		}

		static BarMenuGalleryHostBase()
		{
			// Both collection properties share one handler. Replacing either list moves the
			// CollectionChanged subscription to the new list and rebuilds the menu source.
			BarMenuGalleryHostBase.AboveMenuItemsProperty.Changed.AddClassHandler<BarMenuGalleryHostBase>((x, e) => x.OnAdditionalMenuItemsCollectionChanged(e));
			BarMenuGalleryHostBase.BelowMenuItemsProperty.Changed.AddClassHandler<BarMenuGalleryHostBase>((x, e) => x.OnAdditionalMenuItemsCollectionChanged(e));
		}

		/// <summary>
		/// Creates and configures the popup gallery control's instance based on this instance's property values.
		/// </summary>
		/// <returns>The created and configured popup gallery control's instance.</returns>
		private object? CreatePopupGalleryControl()
		{
			// When the item container template selector produces a container for the DataContext,
			// the DataContext itself becomes the menu entry and no BarMenuGallery is created. The
			// container made here serves only as that test and is not added.
			if (BarControlService.GetItemContainerTemplateSelector(this) is { } itemContainerTemplateSelector &&
				BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, this.DataContext) is not null)
				return this.DataContext;

			// A new gallery is created on every rebuild. The previous one is dropped from the menu
			// source by the Clear call in UpdateMenuItemsSource.
			var galleryItemsControl = new BarMenuGallery();

			// Bind others gallery properties
			galleryItemsControl.BindToProperty(BarMenuGallery.AreSurroundingSeparatorsAllowedProperty, this, AreSurroundingSeparatorsAllowedOnMenuProperty);
			// Properties with the same identifier on both sides are forwarded unchanged. The
			// "OnMenu" and "Menu" properties of this host map onto the differently named
			// properties of BarMenuGallery.
			galleryItemsControl.BindToProperty(BetweenPreviewDelayProperty, this, BetweenPreviewDelayProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.CanCategorizeProperty, this, CanCategorizeOnMenuProperty);
			galleryItemsControl.BindToProperty(CommandProperty, this, CommandProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.HasCategoryHeadersProperty, this, HasCategoryHeadersOnMenuProperty);
			galleryItemsControl.BindToProperty(InitialPreviewDelayProperty, this, InitialPreviewDelayProperty);
			galleryItemsControl.BindToProperty(IsSelectionSupportedProperty, this, IsSelectionSupportedProperty);
			galleryItemsControl.BindToProperty(ItemContainerThemeProperty, this, ItemContainerThemeProperty);
			galleryItemsControl.BindToProperty(ItemSpacingProperty, this, ItemSpacingProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.ItemTemplateSelectorProperty, this, ItemTemplateSelectorProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.MaxColumnCountProperty, this, MaxMenuColumnCountProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.MinColumnCountProperty, this, MinMenuColumnCountProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.ResizeModeProperty, this, MenuResizeModeProperty);
			galleryItemsControl.BindToProperty(StaysOpenOnClickProperty, this, StaysOpenOnClickProperty);
			galleryItemsControl.BindToProperty(UseAccentedItemBorderProperty, this, UseAccentedItemBorderProperty);

			// Bind items control properties
			if (this is BarComboBox)
				galleryItemsControl.BindToProperty(ItemsControl.ItemsPanelProperty, this, ItemsControl.ItemsPanelProperty);
			// ItemsPanel is forwarded above only when this is a BarComboBox; other hosts leave the
			// gallery's own panel in place. The popup gallery shows this control's own ItemsSource
			// and ItemTemplate.
			galleryItemsControl.BindToProperty(ItemsControl.ItemsSourceProperty, this, ItemsControl.ItemsSourceProperty);
			galleryItemsControl.BindToProperty(ItemsControl.ItemTemplateProperty, this, ItemsControl.ItemTemplateProperty);
			// The gallery's height is capped by MaxMenuGalleryHeight, which defaults to 1000 and
			// rejects negative values.
			galleryItemsControl.BindToProperty(Layoutable.MaxHeightProperty, this, MaxMenuGalleryHeightProperty);

			// Bind selecting items control properties
			galleryItemsControl.BindToProperty(SelectingItemsControl.SelectedItemProperty, this, SelectingItemsControl.SelectedItemProperty, BindingMode.TwoWay);

			// Bind menu gallery properties
			galleryItemsControl.BindToProperty(BarMenuGallery.CanFilterProperty, this, CanFilterOnMenuProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.CategoryHeaderTemplateProperty, this, CategoryHeaderTemplateProperty);
			// SelectedFilterCategory is registered with BindingMode.TwoWay on this class, unlike
			// the other menu properties.
			galleryItemsControl.BindToProperty(BarMenuGallery.SelectedFilterCategoryProperty, this, SelectedFilterCategoryProperty);
			galleryItemsControl.BindToProperty(BarMenuGallery.UseMenuItemAppearanceProperty, this, UseMenuItemAppearanceProperty, BindingMode.OneWay);
			galleryItemsControl.BindToProperty(BarMenuGallery.UseMenuItemIndentProperty, this, UseMenuItemIndentProperty, BindingMode.OneWay);

			// SelectedItem is bound with BindingMode.TwoWay above, so a selection made in the
			// popup gallery updates this control's SelectedItem.
			return galleryItemsControl;
		}

		/// <summary>
		/// The order is always AboveMenuItems, then the popup gallery (or the DataContext), then
		/// BelowMenuItems. For example, above items [A, null, B] and below items [C] give [A, B,
		/// gallery, C].
		/// </summary>
		internal IEnumerable MenuItemsSource
		{
			get {
					if (this.menuItemsSource is null)
					{
					// The empty collection must be assigned before calling UpdateMenuItemsSource,
					// because that method returns early while the field is null. Until this getter
					// is first read, changes to AboveMenuItems or BelowMenuItems build nothing.
					// After that, the same collection instance is kept and only refilled, so
					// anything bound to it sees change notifications.
					this.menuItemsSource = [];
					this.UpdateMenuItemsSource();
				}
				return this.menuItemsSource;
				}
		}

		/// <summary>
		/// Occurs when the additional menu items collection has changed.
		/// </summary>
		/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> containing the event data.</param>
		private void OnAdditionalMenuItemsCollectionChanged(AvaloniaPropertyChangedEventArgs e)
		{
			var (oldCollection, newCollection) = e.GetOldAndNewValue<IList?>();

			// Unsubscribing from the old list keeps a list that has been replaced from rebuilding
			// this menu later. A list that is not INotifyCollectionChanged is read only when the
			// property is set or another rebuild occurs, so edits to its contents are not picked
			// up on their own.
			if (oldCollection is INotifyCollectionChanged oldObservable)
				oldObservable.CollectionChanged -= this.OnAdditionalMenuItemsCollectionCollectionChanged;

			if (newCollection is INotifyCollectionChanged newObservable)
				newObservable.CollectionChanged += this.OnAdditionalMenuItemsCollectionCollectionChanged;

			// Rebuilds even when neither value is observable, so assigning null clears those items
			// from the menu source.
			this.UpdateMenuItemsSource();
		}

		/// <summary>
		/// Any add, remove, move or reset in either list triggers a full rebuild, including a new
		/// popup gallery control.
		/// </summary>
		private void OnAdditionalMenuItemsCollectionCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
			=> this.UpdateMenuItemsSource();

		/// <summary>
		/// Updates the menu's <see cref="IEnumerable"/> items source.
		/// </summary>
		private void UpdateMenuItemsSource()
		{
			// This does nothing until MenuItemsSource has been read once. It also covers the
			// constructor, where setting both collections fires the change handlers before any
			// menu source exists.
			if (this.menuItemsSource is null)
				return;

			// Clear the items collection
			this.menuItemsSource.Clear();

			// Add preceding additional items
			if (this.AboveMenuItems is not null)
			{
				// Null entries in either list are skipped and never reach the menu source.
				foreach (var item in this.AboveMenuItems)
				{
					if (item is not null)
						this.menuItemsSource.Add(item);
				}
			}

			// Add the popup gallery control
			if (this.CreatePopupGalleryControl() is { } popupGalleryControl)
				this.menuItemsSource.Add(popupGalleryControl);

			// Add subsequent additional items
			if (this.BelowMenuItems is not null)
			{
				foreach (var item in this.BelowMenuItems)
				{
					if (item is not null)
						this.menuItemsSource.Add(item);
				}
			}
		}

		/// <summary>
		/// Gets a collection of items to present above the main menu items.
		/// </summary>
		/// <value>A collection of items to present above the main menu items.</value>
		/// <remarks>Each item can be any object, not just a <see cref="MenuItem"/>.</remarks>
		public IList? AboveMenuItems
		{
			get => this.GetValue(AboveMenuItemsProperty);
			set => this.SetValue(AboveMenuItemsProperty, value);
		}

		/// <summary>
		/// Gets or sets if group separators are allowed to be on the top or the bottom of the menu
		/// if its surrounded by additional menu items.
		/// </summary>
		/// <value>
		/// <c>true</c> if group separators are allowed to be on the top or the bottom of the menu
		/// if its surrounded by additional menu items by default; otherwise, <c>false</c>.
		/// </value>
		public bool AreSurroundingSeparatorsAllowedOnMenu
		{
			get => this.GetValue(AreSurroundingSeparatorsAllowedOnMenuProperty);
			set => this.SetValue(AreSurroundingSeparatorsAllowedOnMenuProperty, value);
		}

		/// <summary>
		/// Gets a collection of items to present below the main menu items.
		/// </summary>
		/// <value>A collection of items to present below the main menu items.</value>
		/// <remarks>Each item can be any object, not just a <see cref="MenuItem"/>.</remarks>
		public IList? BelowMenuItems
		{
			get => this.GetValue(BelowMenuItemsProperty);
			set => this.SetValue(BelowMenuItemsProperty, value);
		}

		/// <summary>
		/// Gets or sets if categorizing will occur by default.
		/// </summary>
		/// <value>
		/// <c>true</c> if categorizing will occur by default; otherwise, <c>false</c>.
		/// </value>
		public bool CanCategorizeOnMenu
		{
			get => this.GetValue(CanCategorizeOnMenuProperty);
			set => this.SetValue(CanCategorizeOnMenuProperty, value);
		}

		/// <summary>
		/// Gets or sets if filtering is allowed by default.
		/// </summary>
		/// <value>
		/// <c>true</c> if filtering is allowed by default; otherwise, <c>false</c>.
		/// </value>
		public bool CanFilterOnMenu
		{
			get => this.GetValue(CanFilterOnMenuProperty);
			set => this.SetValue(CanFilterOnMenuProperty, value);
		}

		/// <summary>
		/// Gets or sets the template of the category header item.
		/// </summary>
		/// <value>
		/// <para>The <see cref="IDataTemplate"/> that specifies the visualization of the category header item.</para>
		/// <para>The default is <c>null</c>.</para>
		/// </value>
		public IDataTemplate? CategoryHeaderTemplate
		{
			get => this.GetValue(CategoryHeaderTemplateProperty);
			set => this.SetValue(CategoryHeaderTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets if category headers are visible.
		/// </summary>
		/// <value>
		/// <c>true</c> if category headers are visible; otherwise, <c>false</c>.
		/// </value>
		public bool HasCategoryHeadersOnMenu
		{
			get => this.GetValue(HasCategoryHeadersOnMenuProperty);
			set => this.SetValue(HasCategoryHeadersOnMenuProperty, value);
		}

		/// <summary>
		/// Gets or sets how focus is behaving when a command is invoked while in a flyout menu.
		/// </summary>
		/// <value>An <see cref="InvocationFocusBehavior"/> value that specifies how focus is behaving when a command is invoked while in a flyout menu.</value>
		public InvocationFocusBehavior InvocationFocusBehavior
		{
			// This property is BarControlService.InvocationFocusBehaviorProperty added to this
			// owner, so both identifiers refer to the same value.
			get => this.GetValue(InvocationFocusBehaviorProperty);
			set => this.SetValue(InvocationFocusBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the template selector that is used to supply a <see cref="IDataTemplate"/> to each descendant menu gallery.
		/// </summary>
		/// <value>A <see cref="IDataTemplateSelector"/> that is used to supply a <see cref="IDataTemplate"/> to each descendant menu gallery.</value>
		/// <remarks>If both this property and the content type's template are set, this one overrides the type based <see cref="IDataTemplate"/>.</remarks>
		public IDataTemplateSelector? ItemTemplateSelector
		{
			get => this.GetValue(ItemTemplateSelectorProperty);
			set => this.SetValue(ItemTemplateSelectorProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum number of columns that a descendant menu gallery can contain.
		/// </summary>
		/// <value>The maximum number of columns that a descendant menu gallery can contain.</value>
		public int MaxMenuColumnCount
		{
			// The default is int.MaxValue, which leaves the column count unlimited. The validator
			// rejects zero and negative values.
			get => this.GetValue(MaxMenuColumnCountProperty);
			set => this.SetValue(MaxMenuColumnCountProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum height of the descendant menu galleries.
		/// </summary>
		/// <value>The maximum height of the descendant menu galleries.</value>
		public double MaxMenuGalleryHeight
		{
			// Zero passes validation; only negative values are rejected.
			get => this.GetValue(MaxMenuGalleryHeightProperty);
			set => this.SetValue(MaxMenuGalleryHeightProperty, value);
		}

		/// <summary>
		/// Gets or sets how the resizer should resize the items of the descendant menu galleries.
		/// </summary>
		/// <value>An enumeration value that indicates how the resizer should resize the items of the descendant menu galleries.</value>
		public ControlResizeMode MenuResizeMode
		{
			get => this.GetValue(MenuResizeModeProperty);
			set => this.SetValue(MenuResizeModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the minimum number of columns of the descendant menu galleries.
		/// </summary>
		/// <value>The minimum number of columns of the descendant menu galleries.</value>
		public int MinMenuColumnCount
		{
			// The default is 1, and the validator rejects zero and negative values. Nothing here
			// checks it against MaxMenuColumnCount.
			get => this.GetValue(MinMenuColumnCountProperty);
			set => this.SetValue(MinMenuColumnCountProperty, value);
		}

		/// <summary>
		/// Gets or sets an optional command that is invoked prior to opening the popup.
		/// </summary>
		/// <value>An <see cref="ICommand"/> that is invoked prior to opening the popup.</value>
		public ICommand? PopupOpeningCommand
		{
			get => this.GetValue(PopupOpeningCommandProperty);
			set => this.SetValue(PopupOpeningCommandProperty, value);
		}

		/// <summary>
		/// Prepares the specific container element to display the specific item.
		/// Called when preparing a container element to display a received item.
		/// </summary>
		/// <param name="container">The element that's used to display the given item.</param>
		/// <param name="item">The item to be displayed.</param>
		/// <param name="index">The index of the item to be displayed.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			// The base preparation runs first, so the template check below sees whatever the base
			// class and the parent ItemsControl applied.
			base.PrepareContainerForItemOverride(container, item, index);

			// Skip items that are their own containers
			if (container == item)
				return;

			// Only ContentControl containers receive a template from ItemTemplateSelector; other
			// container types are left as the base prepared them.
			if (container is ContentControl contentControl)
			{
				// If a template hasn't been set (by our parent ItemsControl), attempt
				// to use the template supplied by the item template selector
				if (!contentControl.IsSet(ContentControl.ContentTemplateProperty))
				{
					// A null result from the selector leaves ContentTemplate unset.
					// SetCurrentValue changes the value without replacing a binding on the
					// property.
					if (this.ItemTemplateSelector?.SelectTemplate(item, container) is { } template)
						contentControl.SetCurrentValue(ContentControl.ContentTemplateProperty, template);
				}
			}
		}

		/// <summary>
		/// Gets or sets the flyout menu's selected filter category.
		/// </summary>
		/// <value>The filter category that has been selected by the user in the category filter control.</value>
		/// <remarks>The value is <c>null</c> if the user has not yet selected a filtering category.</remarks>
		public string? SelectedFilterCategory
		{
			get => this.GetValue(SelectedFilterCategoryProperty);
			set => this.SetValue(SelectedFilterCategoryProperty, value);
		}

		/// <summary>
		/// Gets or sets if the default menu appearance will be used for the menu's items.
		/// </summary>
		/// <value>
		/// <c>true</c> if the default menu appearance will be used for the menu's items; otherwise, <c>false</c>.
		/// </value>
		public bool UseMenuItemAppearance
		{
			get => this.GetValue(UseMenuItemAppearanceProperty);
			set => this.SetValue(UseMenuItemAppearanceProperty, value);
		}

		/// <summary>
		/// Gets or sets if descendant menu galleries will be indented with some space on the left as necessary to mimic the <see cref="MenuItem"/> layout where menu items are offset due to additional gesture or shortcut key display.
		/// </summary>
		/// <value>
		/// <c>true</c> if descendant menu galleries will be indented with some space on the left as necessary to mimic the <see cref="MenuItem"/> layout where menu items are offset due to additional gesture or shortcut key display; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>Enabling this option allows multiple menu galleries at different nesting levels to be aligned with one another.  This option should only be used with menu galleries containing content whose width can be extended, such as <see cref="Image"/> or a vector icon.</remarks>
		public bool UseMenuItemIndent
		{
			get => this.GetValue(UseMenuItemIndentProperty);
			set => this.SetValue(UseMenuItemIndentProperty, value);
		}
	}
}
