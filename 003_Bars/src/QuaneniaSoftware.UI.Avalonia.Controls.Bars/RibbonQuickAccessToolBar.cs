using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents the host for <see cref="Ribbon"/> quick access toolbar content.
	/// </summary>
	[TemplatePart("PART_OverflowCustomizeButton", typeof(RibbonQuickAccessToolBarCustomizeButton))]
	[TemplatePart("PART_OverflowPanel", typeof(RibbonQuickAccessToolBarOverflowPanel))]
	[TemplatePart("PART_InlineOverflowButton", typeof(RibbonQuickAccessToolBarOverflowButton))]
	[TemplatePart("PART_InlineCustomizeButton", typeof(RibbonQuickAccessToolBarCustomizeButton))]
	public class RibbonQuickAccessToolBar : ItemsControl, IOverflowingBarItemsControl, IOverflowingItemsControl, IOrientedElement
	{
		#region Private Members
		private RibbonQuickAccessToolBarCustomizeButton? inlineCustomizeButton;
		private RibbonQuickAccessToolBarOverflowButton? inlineOverflowButton;
		private RibbonQuickAccessToolBarCustomizeButton? overflowCustomizeButton;
		/// <summary>
		/// Holds, per item key, the bindings that sync a clone with its original. They are disposed
		/// when the item is removed or the toolbar is cleared.
		/// </summary>
		private readonly Dictionary<string, HashSet<IDisposable>> registeredElements = new Dictionary<string, HashSet<IDisposable>>();

		#endregion

		#region Static Constructor

		static RibbonQuickAccessToolBar()
		{
			AllowLabelsProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar>((x, e) => x.OnAllowLabelsChanged(e));
			IsVisibleProperty.OverrideMetadata<RibbonQuickAccessToolBar>(new StyledPropertyMetadata<bool>(coerce: OnIsVisibleCoerceValue));
			LocationProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar>((x, e) => x.OnLocationChanged(e));
			OverflowingItemsControlPanelBase.OverflowedItemCountProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar>((x, e) => x.OnOverflowedItemCountChanged(e));
		}

		#endregion

		#region Constructors/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBar"/> class.
		/// </summary>
		public RibbonQuickAccessToolBar()
		{
			// Each toolbar gets its own collection instead of sharing one default.
			CommonItems = new ObservableCollection<object>();

			// Marks the toolbar itself as being in the toolbar, which the checks in TryAddElement
			// and TryRemoveElement read.
			BarControlService.SetIsInRibbonQuickAccessToolBar(this, true);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Identifies the <see cref="AllowLabels"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> AllowLabelsProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(
			nameof(AllowLabels));

		/// <summary>
		/// Identifies the <see cref="CommonItems"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IList?> CommonItemsProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, IList?>(
			nameof(CommonItems));

		/// <summary>
		/// Identifies the <see cref="CustomizeButtonKeyTipText"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> CustomizeButtonKeyTipTextProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(
			nameof(CustomizeButtonKeyTipText), defaultValue: "00");

		/// <summary>
		/// Identifies the <see cref="CustomizeButtonToolTip"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> CustomizeButtonToolTipProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, object?>(
			nameof(CustomizeButtonToolTip));

		/// <summary>
		/// Identifies the <see cref="IsCustomizeButtonVisible"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsCustomizeButtonVisibleProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(
			nameof(IsCustomizeButtonVisible), defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="IsInWindowTitleBar"/> attached property.
		/// </summary>
		public static readonly StyledProperty<bool> IsInWindowTitleBarProperty = BarControlService.IsInWindowTitleBarProperty.AddOwner<RibbonQuickAccessToolBar>();

		/// <summary>
		/// Identifies the <see cref="IsOverflowed"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsOverflowedProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(
			nameof(IsOverflowed));

		/// <summary>
		/// Identifies the <see cref="KeyTipTextPrefix"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyTipTextPrefixProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(
			nameof(KeyTipTextPrefix));

		/// <summary>
		/// Identifies the <see cref="Location"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> LocationProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, RibbonQuickAccessToolBarLocation>(
			nameof(Location), defaultValue: RibbonQuickAccessToolBarLocation.Below);

		/// <summary>
		/// Identifies the <see cref="OverflowButtonKeyTipText"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> OverflowButtonKeyTipTextProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(
			nameof(OverflowButtonKeyTipText), defaultValue: "00");

		/// <summary>
		/// Identifies the <see cref="OverflowButtonToolTip"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> OverflowButtonToolTipProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, object?>(
			nameof(OverflowButtonToolTip));

		/// <summary>
		/// Gets or sets a value indicating whether labels are allowed to be displayed.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if labels are allowed to be displayed; otherwise, <see langword="false"/>.
		/// </value>
		public bool AllowLabels
		{
			get => GetValue(AllowLabelsProperty);
			set => SetValue(AllowLabelsProperty, value);
		}

		/// <summary>
		/// Gets or sets the common items.
		/// </summary>
		public IList? CommonItems
		{
			get => GetValue(CommonItemsProperty);
			set => SetValue(CommonItemsProperty, value);
		}

		/// <summary>
		/// Gets or sets the key tip text for the overflow customize button.
		/// </summary>
		public string CustomizeButtonKeyTipText
		{
			get => GetValue(CustomizeButtonKeyTipTextProperty);
			set => SetValue(CustomizeButtonKeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the tool tip for the overflow customize button.
		/// </summary>
		public object? CustomizeButtonToolTip
		{
			get => GetValue(CustomizeButtonToolTipProperty);
			set => SetValue(CustomizeButtonToolTipProperty, value);
		}

		/// <summary>
		/// Gets the inline customize button.
		/// </summary>
		internal RibbonQuickAccessToolBarCustomizeButton? InlineCustomizeButton
		{
			get => inlineCustomizeButton;
			private set
			{
				if (inlineCustomizeButton == value)
					return;

				if (inlineCustomizeButton != null)
					BarsHelper.ClearCommonParentElementPropertyBindings(inlineCustomizeButton);
				inlineCustomizeButton = value;
				if (inlineCustomizeButton != null)
					BarsHelper.BindToCommonPropertiesFromParentElement(inlineCustomizeButton, this);
			}
		}

		/// <summary>
		/// Gets the inline overflow button.
		/// </summary>
		internal RibbonQuickAccessToolBarOverflowButton? InlineOverflowButton
		{
			get => inlineOverflowButton;
			private set
			{
				if (inlineOverflowButton == value)
					return;

				if (inlineOverflowButton != null)
					BarsHelper.ClearCommonParentElementPropertyBindings(inlineOverflowButton);
				inlineOverflowButton = value;
				if (inlineOverflowButton != null)
					BarsHelper.BindToCommonPropertiesFromParentElement(inlineOverflowButton, this);
			}
		}

		/// <summary>
		/// Gets the items host panel.
		/// </summary>
		internal Panel? ItemsHostPanel => ItemsPanelRoot;

		/// <summary>
		/// Gets a value indicating whether the toolbar is overflowed.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the toolbar is overflowed; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsOverflowed
		{
			get => GetValue(IsOverflowedProperty);
			private set => SetValue(IsOverflowedProperty, value);
		}

		/// <summary>
		/// Gets or sets the key tip text prefix.
		/// </summary>
		public string? KeyTipTextPrefix
		{
			get => GetValue(KeyTipTextPrefixProperty);
			set => SetValue(KeyTipTextPrefixProperty, value);
		}

		/// <summary>
		/// Gets or sets the location of the quick access toolbar.
		/// </summary>
		public RibbonQuickAccessToolBarLocation Location
		{
			get => GetValue(LocationProperty);
			set => SetValue(LocationProperty, value);
		}

		/// <summary>
		/// Gets or sets the key tip text for the overflow button.
		/// </summary>
		public string OverflowButtonKeyTipText
		{
			get => GetValue(OverflowButtonKeyTipTextProperty);
			set => SetValue(OverflowButtonKeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the tool tip for the overflow button.
		/// </summary>
		public object? OverflowButtonToolTip
		{
			get => GetValue(OverflowButtonToolTipProperty);
			set => SetValue(OverflowButtonToolTipProperty, value);
		}

		/// <summary>
		/// Gets the overflow panel.
		/// </summary>
		internal OverflowingItemsControlOverflowPanel? OverflowPanel { get; private set; }

		/// <summary>
		/// Gets the parent <see cref="Ribbon"/> instance.
		/// </summary>
		internal Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

		/// <inheritdoc/>
		Orientation IOrientedElement.Orientation => Orientation.Horizontal;

		/// <inheritdoc/>
		bool IOverflowingBarItemsControl.IsOverflowed => IsOverflowed;

		/// <inheritdoc/>
		double IOverflowingBarItemsControl.ItemSpacing => 2.0;

		/// <inheritdoc/>
		bool IOverflowingItemsControl.CanOverflow => true;

		/// <inheritdoc/>
		Panel? IOverflowingItemsControl.ItemsHostPanel => ItemsHostPanel;

		/// <inheritdoc/>
		Panel? IOverflowingItemsControl.OverflowPanel => OverflowPanel;

		#endregion

		#region Methods

		/// <summary>
		/// Clones an item which is being added to the quick access toolbar.
		/// </summary>
		/// <param name="cloneService">The <see cref="ICloneService"/> to use to clone the item.</param>
		/// <param name="original">The original item.</param>
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Unreferenced code primarily applies to XAML configurations only and documentation warns against the use of trimming.")]
		internal static object? CloneItemForQuickAccessToolBar(ICloneService? cloneService, object original)
		{
			// Items that are not AvaloniaObjects, such as view models, are added as they are. An
			// AvaloniaObject with no clone service gives null, which makes the add fail.
			if (original is not AvaloniaObject)
				return original;

			if (cloneService == null)
				return null;

			var cloneOptions = new CloneOptions();
			if (original is BarSplitMenuItem splitMenuItem)
			{
				// BarSplitMenuItem -> BarSplitButton or BarSplitToggleButton
				cloneOptions.CloneType = splitMenuItem.IsCheckable
					? typeof(BarSplitToggleButton)
					: typeof(BarSplitButton);
			}
			else if (original is MenuItem menuItem)
			{
				if (menuItem.ItemCount > 0)
				{
					// MenuItem with submenu is converted to a popup button, or a split toggle button when it toggles
					cloneOptions.CloneType = menuItem.ToggleType == MenuItemToggleType.None
						? typeof(BarPopupButton)
						: typeof(BarSplitToggleButton);
				}
				else
				{
					// MenuItem without submenu can be clicked and executed
					cloneOptions.CloneType = menuItem.ToggleType == MenuItemToggleType.None
						? typeof(BarButton)
						: typeof(BarToggleButton);
				}
			}

			// Types not matched above keep the default CloneOptions.
			return cloneService.CreateClone(original, cloneOptions);
		}

		/// <summary>
		/// Coerces the <see cref="StyledElement.IsVisible"/> property value.
		/// </summary>
		internal void CoerceIsVisible()
			=> CoerceValue(IsVisibleProperty);

		/// <summary>
		/// Coerces the <see cref="StyledElement.IsVisible"/> property value.
		/// </summary>
		private static bool OnIsVisibleCoerceValue(AvaloniaObject o, bool newValue)
		{
			var quickAccessToolBar = (RibbonQuickAccessToolBar)o;
			var ribbon = quickAccessToolBar.Ribbon;
			// The toolbar is hidden only when all of these hold: it is the ribbon's own toolbar,
			// the backstage is open, the toolbar sits above in the title bar, and the backstage
			// asks to hide it. Otherwise the set value passes through. The coercion does not
			// re-run on its own, so CoerceIsVisible must be called when any of these change.
			return ribbon?.QuickAccessToolBar == quickAccessToolBar
				&& ribbon.IsBackstageOpen
				&& ribbon.IsQuickAccessToolBarVisibleAboveInTitleBar
				&& (ribbon.Backstage?.ShouldHideQuickAccessToolBarWhenOpen ?? false)
					? false
					: newValue;
		}

		/// <summary>
		/// Finds the item container with the specified key.
		/// </summary>
		/// <param name="key">The container key.</param>
		/// <returns>The container if found; otherwise, <see langword="null"/>.</returns>
		internal AvaloniaObject? FindItemContainerWithKey(string key)
		{
			AvaloniaObject? container = null;
			// A null or empty key finds nothing. When several containers share the key, the first
			// one found is returned.
			if (!string.IsNullOrEmpty(key))
				BarsHelper.ExecuteOnItemsControlChildren<Control>(this, obj =>
				{
					if (container == null)
						if (BarControlService.GetKey(obj) == key)
							container = obj;
				});
			return container;
		}

		/// <summary>
		/// Returns the variant size for the specified item container.
		/// </summary>
		private VariantSize VariantSizeSelectorFunction(AvaloniaObject container)
		{
			// A RibbonGroup is always collapsed
			if (container is RibbonGroup)
				return VariantSize.Collapsed;

			// Labels are presented, below the ribbon, and medium size is supported?
			if (AllowLabels
				&& container is IVariantSizeItem variantSizeItem
				&& variantSizeItem.IsVariantSizeSupported(null, VariantSize.Medium)
				&& Location == RibbonQuickAccessToolBarLocation.Below)
				return VariantSize.Medium;

			// Otherwise, this is small size
			return VariantSize.Small;
		}

		private void OnAllowLabelsChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// AllowLabels matters only below the ribbon, where Medium size can apply, so nothing
			// changes while the toolbar is above.
			if (Location == RibbonQuickAccessToolBarLocation.Below)
				UpdateVariantSize();
		}

		/// <summary>
		/// The location decides whether Medium size is allowed, so every child is sized again.
		/// </summary>
		private void OnLocationChanged(AvaloniaPropertyChangedEventArgs e)
			=> UpdateVariantSize();

		/// <summary>
		/// The toolbar counts as overflowed whenever at least one item sits in the overflow panel.
		/// </summary>
		private void OnOverflowedItemCountChanged(AvaloniaPropertyChangedEventArgs e)
			=> IsOverflowed = e.GetNewValue<int>() > 0;

		/// <summary>
		/// Creates the <see cref="AutomationPeer"/> appropriate for this control.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new RibbonQuickAccessToolBarAutomationPeer(this);

		/// <summary>
		/// Updates the variant sizes of child items.
		/// </summary>
		private void UpdateVariantSize()
			=> BarsHelper.TransferPropertyValueToItemsControlChildren<Control>(this, BarControlService.VariantSizeProperty, container => VariantSizeSelectorFunction(container));

		/// <summary>
		/// Gets the <see cref="Ribbon"/> quick access toolbar overflow customize button.
		/// </summary>
		internal RibbonQuickAccessToolBarCustomizeButton? OverflowCustomizeButton
		{
			get => overflowCustomizeButton;
			private set
			{
				if (overflowCustomizeButton == value)
					return;

				if (overflowCustomizeButton != null)
					BarsHelper.ClearCommonParentElementPropertyBindings(overflowCustomizeButton);
				overflowCustomizeButton = value;
				if (overflowCustomizeButton != null)
					BarsHelper.BindToCommonPropertiesFromParentElement(overflowCustomizeButton, this);
			}
		}

		/// <summary>
		/// Gets the hosting items for the current items.
		/// </summary>
		private IList GetHostingItems()
		{
			// Prefer use of ItemsSource collection
			var result = ItemsSource as IList;
			// When ItemsSource is set but is not an IList, the Items collection is used instead.
			if (result == null)
				result = Items;
			return result;
		}

		/// <summary>
		/// Tries to add an element using the specified key.
		/// </summary>
		/// <param name="key">The element container key.</param>
		/// <returns><see langword="true"/> if the element was added; otherwise, <see langword="false"/>.</returns>
		internal bool TryAddElement(string key)
		{
			// Only a null key throws. An empty key is not rejected here.
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			var ribbon = Ribbon;
			var hostingItems = GetHostingItems();
			// Adding is impossible without a root ribbon or with a read-only collection.
			if (ribbon == null
				|| hostingItems == null
				|| hostingItems.IsReadOnly)
				return false;

			// Quit if an element with the key is already present
			if (hostingItems.OfType<AvaloniaObject>().FirstOrDefault(obj => BarControlService.GetKey(obj) == key) != null)
				return false;

			// Prefer a matching common item, otherwise resolve the keyed object from the ribbon
			var keyedElement = ribbon.QuickAccessToolBar?.CommonItems?.OfType<AvaloniaObject>().FirstOrDefault(obj => BarControlService.GetKey(obj) == key);
			// A matching common item wins. The ribbon's keyed-object lookup is used only when
			// there is none.
			if (keyedElement == null)
				keyedElement = BarKeyedObjectResolver.Find(ribbon, key) as AvaloniaObject;

			// This path always clones, because canAdd is true.
			return TryAddElement(ribbon, hostingItems, key, keyedElement, true);
		}

		/// <summary>
		/// Tries to add the specified element to the quick access toolbar.
		/// </summary>
		/// <param name="element">The element to add, if possible.</param>
		/// <param name="canAdd"><see langword="true"/> to attempt a clone; otherwise, <see langword="false"/>.</param>
		/// <returns><see langword="true"/> if the element was added; otherwise, <see langword="false"/>.</returns>
		internal bool TryAddElement(AvaloniaObject element, bool canAdd)
		{
			// An element that is already in the toolbar is refused, which stops a clone from being
			// cloned again. The element also needs a ribbon root, writable items and a non-empty
			// key.
			if (Ribbon is Ribbon ribbon
				&& element != null
				&& GetHostingItems() is IList items)
				if (!items.IsReadOnly)
					if (!BarControlService.GetIsInRibbonQuickAccessToolBar(element))
						if (!string.IsNullOrEmpty(BarControlService.GetKey(element)))
							return TryAddElement(ribbon, items, BarControlService.GetKey(element)!, element, canAdd);
			return false;
		}

		/// <summary>
		/// Attempts to add the key-identified element to the quick access toolbar.
		/// </summary>
		/// <param name="ribbon">The root <see cref="Ribbon"/> instance.</param>
		/// <param name="items">The hosting items.</param>
		/// <param name="key">The key.</param>
		/// <param name="element">The element to add.</param>
		/// <param name="canAdd"><see langword="true"/> to attempt a clone; otherwise, <see langword="false"/>.</param>
		/// <returns><see langword="true"/> if the element was added; otherwise, <see langword="false"/>.</returns>
		private bool TryAddElement(Ribbon ribbon, IList items, string key, AvaloniaObject? element, bool canAdd)
		{
			// Resolve the item, preferring a view model
			object? item = null;
			if (element != null)
				item = BarsHelper.GetViewModel(element) ?? element;

			// Raise the adding event, which may cancel or replace the item
			var args = new RibbonQuickAccessToolBarItemAddingEventArgs(key, item);
			ribbon.RaiseQuickAccessToolBarItemAddingEvent(args);
			// A handler may cancel, or may set Item to null. Both reject the add.
			if (args.Cancel)
				return false;

			item = args.Item;
			if (item == null)
				return false;

			// With canAdd false this is only a check. The adding event is still raised, but
			// nothing is cloned or added, and true means the add would go ahead.
			if (!canAdd)
				return true;

			// Attempt to clone using registered clone service
			var clone = CloneItemForQuickAccessToolBar(ribbon.CloneService, item);
			if (clone == null)
				return false;

			// Register bindings that keep the clone synchronized with the original
			if (item is BarTextBox && clone is BarTextBox textBox)
			{
				// Two-way bindings keep the clone and the original in step. Only these four types
				// are synced, and only when the item itself is the control. The sets are stored by
				// key so that removal and clear can dispose them.
				registeredElements[key] = new HashSet<IDisposable>
				{
					textBox.BindToProperty(TextBox.TextProperty, item, TextBox.TextProperty, BindingMode.TwoWay),
				};
			}
			else if (item is BarComboBox && clone is BarComboBox comboBox)
			{
				registeredElements[key] = new HashSet<IDisposable>
				{
					comboBox.BindToProperty(SelectingItemsControl.SelectedIndexProperty, item, SelectingItemsControl.SelectedIndexProperty, BindingMode.TwoWay),
					comboBox.BindToProperty(BarComboBox.TextProperty, item, BarComboBox.TextProperty, BindingMode.TwoWay),
				};
			}
			else if (item is RibbonGallery && clone is RibbonGallery gallery)
			{
				registeredElements[key] = new HashSet<IDisposable>
				{
					gallery.BindToProperty(SelectingItemsControl.SelectedIndexProperty, item, SelectingItemsControl.SelectedIndexProperty, BindingMode.TwoWay),
				};
			}
			else if (item is BarToggleButton && clone is BarToggleButton toggleButton)
			{
				registeredElements[key] = new HashSet<IDisposable>
				{
					toggleButton.BindToProperty(BarToggleButton.IsCheckedProperty, item, BarToggleButton.IsCheckedProperty, BindingMode.TwoWay),
				};
			}

			// The item is added only after the bindings are registered. The ItemAdded event then
			// receives the clone, not the original.
			items.Add(clone);

			// Raise event
			ribbon.RaiseQuickAccessToolBarItemAddedEvent(new RibbonQuickAccessToolBarItemAddedEventArgs(key, clone));
			return true;
		}

		/// <summary>
		/// Tries to clear all items from the tool bar.
		/// </summary>
		internal bool TryClearItems()
		{
			if (GetHostingItems() is IList items)
			{
				if (items.IsReadOnly)
					return false;

				// The items are cleared first, and then every registered sync binding is disposed.
				items.Clear();

				foreach (var elementBindingSet in registeredElements.Values)
					foreach (var elementBinding in elementBindingSet)
						elementBinding?.Dispose();

				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries to resolve an element to clone given the specified source element.
		/// </summary>
		/// <param name="sourceElement">The element that was right clicked.</param>
		/// <param name="elementToClone">When found, the element that should be examined in terms of cloning.</param>
		/// <param name="isRoutedToParentGallery"><see langword="true"/> if the element was routed to a parent gallery; otherwise, <see langword="false"/>.</param>
		internal static bool TryFindElementToClone(AvaloniaObject? sourceElement, out AvaloniaObject? elementToClone, out bool isRoutedToParentGallery)
		{
			// Clear output values
			elementToClone = null;
			isRoutedToParentGallery = false;

			if (sourceElement == null)
				return false;

			// Gallery items are routed to their parent gallery
			if (sourceElement is BarGalleryItem galleryItem)
			{
				// A gallery item is replaced by the ItemsControl that owns it. When it has no
				// owner, the search fails.
				sourceElement = ItemsControl.ItemsControlFromItemContainer(galleryItem);
				isRoutedToParentGallery = true;
			}

			if (sourceElement == null
				|| !BarControlService.GetCanCloneToRibbonQuickAccessToolBar(sourceElement))
				return false;

			// Check the source element for a clone strategy
			var strategy = BarControlService.GetCloneToRibbonQuickAccessToolBarStrategy(sourceElement);
			// With the Self strategy, the source element itself is cloned. Only the Parent
			// strategy goes on below, and any other value fails.
			if (strategy == CloneToRibbonQuickAccessToolBarStrategy.Self)
			{
				elementToClone = sourceElement;
				return true;
			}

			if (strategy != CloneToRibbonQuickAccessToolBarStrategy.Parent)
				return false;

			// The parent is the TemplatedParent of the nearest ItemsPresenter ancestor. A source
			// that is not a Visual has none.
			AvaloniaObject? templatedParent = null;
			if (sourceElement is Visual visual)
				if (visual.FindAncestorOfType<ItemsPresenter>() is ItemsPresenter itemsPresenter)
					templatedParent = itemsPresenter.TemplatedParent;

			if (templatedParent == null)
				return false;

			// A more button hands over its gallery instead of itself. The gallery's own can-clone
			// flag must also be set.
			if (templatedParent is RibbonGalleryMoreButton galleryMoreButton)
			{
				// Cloning a RibbonGalleryMenuItem inside a RibbonGallery
				if (galleryMoreButton.TemplatedParent is RibbonGallery ribbonGallery
					&& BarControlService.GetCanCloneToRibbonQuickAccessToolBar(ribbonGallery))
				{
					elementToClone = ribbonGallery;
					isRoutedToParentGallery = true;
					return true;
				}
				return false;
			}

			if (templatedParent is BarPopupButtonBase popupButtonBase
				&& BarControlService.GetCanCloneToRibbonQuickAccessToolBar(popupButtonBase))
			{
				// Cloning a popup button, possibly hosting a BarMenuGallery
				elementToClone = popupButtonBase;
				// True when the popup hosts a BarMenuGallery as the drag-resizable control inside
				// a ResizablePopupContentHost.
				isRoutedToParentGallery = popupButtonBase.Popup is ChromedPopup popupButtonPopup
					&& (popupButtonPopup.ChromeChild as ResizablePopupContentHost)?.DragResizableControl is BarMenuGallery;
				return true;
			}

			if (templatedParent is BarMenuItem menuItem
				&& BarControlService.GetCanCloneToRibbonQuickAccessToolBar(menuItem))
			{
				// Cloning a menu item, possibly hosting a BarMenuGallery
				elementToClone = menuItem;
				isRoutedToParentGallery = menuItem.Popup is ChromedPopup menuItemPopup
					&& (menuItemPopup.ChromeChild as ResizablePopupContentHost)?.DragResizableControl is BarMenuGallery;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Attempts to remove the specified element from the quick access toolbar.
		/// </summary>
		/// <param name="element">The element to remove, if possible.</param>
		/// <param name="canRemove">Attempt removal if it is an implemented quick access toolbar.</param>
		/// <returns><see langword="true"/> if the element was removed; otherwise, <see langword="false"/>.</returns>
		internal bool TryRemoveElement(AvaloniaObject element, bool canRemove)
		{
			var ribbon = Ribbon;
			var hostingItems = GetHostingItems();
			var container = element as Control;
			if (ribbon == null
				|| container == null
				|| hostingItems == null
				|| hostingItems.IsReadOnly)
				return false;

			// Verify the element is in the quick access toolbar and managed by this Ribbon instance
			if (!BarControlService.GetIsInRibbonQuickAccessToolBar(element)
				|| BarControlService.GetRootBarControl(element) != ribbon)
				return false;

			// Verify the element exists as a list item
			var item = ItemFromContainer(container);
			// The container is mapped back to its item, so view-model items are found in the
			// hosting list.
			if (item == null)
				return false;

			var index = hostingItems.IndexOf(item);
			if (index == -1)
				return false;

			// With canRemove false this is only a check: true means the element could be removed.
			if (canRemove)
			{
				hostingItems.RemoveAt(index);

				// Release registered bindings
				var key = BarControlService.GetKey(container);
				if (key != null
					&& registeredElements.TryGetValue(key, out var elementBindingSet))
				{
					foreach (var elementBinding in elementBindingSet)
						elementBinding?.Dispose();
				}
			}
			return true;
		}

		#endregion

		#region Overridden Methods

		/// <summary>
		/// Clears the specified container from being the representation of the item.
		/// </summary>
		/// <param name="container">The container element used to display the specified item.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			// These must be the same properties that PrepareContainerForItemOverride binds.
			BarsHelper.ClearCommonParentElementPropertyBindings(container,
				BarControlService.IsInRibbonQuickAccessToolBarProperty,
				BarControlService.IsInWindowTitleBarProperty,
				ThemeProperties.IsActiveProperty);

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		protected override Control? CreateContainerForItemOverride(object? item, int index, object? recycleKey)
			=> BarControlService.GetItemContainerTemplateSelector(this) is IItemContainerTemplateSelector templateSelector
				? BarsHelper.CreateItemsControlContainer(templateSelector, this, item)
				?? base.CreateContainerForItemOverride(item, index, recycleKey)
				: base.CreateContainerForItemOverride(item, index, recycleKey);

		/// <summary>
		/// Gets or sets a value indicating whether the toolbar customize button is visible.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the toolbar customize button is visible; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsCustomizeButtonVisible
		{
			get => GetValue(IsCustomizeButtonVisibleProperty);
			set => SetValue(IsCustomizeButtonVisibleProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether the quick access toolbar is in the window title bar.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the quick access toolbar is in the window title bar; otherwise, <see langword="false"/>.
		/// </value>
		/// <remarks>This is a read-only property that is managed by the framework.</remarks>
		public bool IsInWindowTitleBar
		{
			get => GetValue(IsInWindowTitleBarProperty);
			internal set => SetValue(IsInWindowTitleBarProperty, value);
		}

		/// <summary>
		/// Returns whether the specified item should be placed within its own container.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <param name="index">The index of the item being evaluated.</param>
		/// <param name="recycleKey">An out parameter which provides a recycle key to be associated with the item.</param>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// A Visual item is used as its own container. Every other item gets a generated
			// container under the default recycle key.
			if (item is not Visual)
			{
				recycleKey = DefaultRecycleKey;
				return true;
			}
			recycleKey = null;
			return false;
		}

		/// <summary>
		/// Called when the control's template is applied.
		/// </summary>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);
			// These setters clear the bindings on the parts of any previous template before
			// binding the new parts.
			OverflowCustomizeButton = e.NameScope.Find<RibbonQuickAccessToolBarCustomizeButton>("PART_OverflowCustomizeButton");
			InlineCustomizeButton = e.NameScope.Find<RibbonQuickAccessToolBarCustomizeButton>("PART_InlineCustomizeButton");
			OverflowPanel = e.NameScope.Find<RibbonQuickAccessToolBarOverflowPanel>("PART_OverflowPanel");
			InlineOverflowButton = e.NameScope.Find<RibbonQuickAccessToolBarOverflowButton>("PART_InlineOverflowButton");
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The element that is used to display the given item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item to display.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			// The container follows these toolbar properties for as long as it is prepared, and
			// ClearContainerForItemOverride removes the bindings.
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this,
				BarControlService.IsInRibbonQuickAccessToolBarProperty,
				BarControlService.IsInWindowTitleBarProperty,
				ThemeProperties.IsActiveProperty);

			// Transfer variant size to container
			BarsHelper.TransferPropertyValueToControlChild<Control>(container, BarControlService.VariantSizeProperty, VariantSizeSelectorFunction(container));

			base.PrepareContainerForItemOverride(container, item, index);
		}

		#endregion

	}
}
