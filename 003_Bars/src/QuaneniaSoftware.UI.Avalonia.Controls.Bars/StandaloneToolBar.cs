using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Implements a simple standalone tool bar container that displays commands in a single row.
/// </summary>
/// <remarks>
/// <para>
/// A tool bar is a common control found in most applications. Its purpose is to provide widely-used
/// commands in a compact row, allowing the end-user to interact with the commands with a single mouse
/// click. Many applications implement multiple tool bars.
/// </para>
/// </remarks>
[TemplatePart(Name = "PART_OverflowButton", Type = typeof(StandaloneToolBarOverflowButton))]
[TemplatePart(Name = "PART_OverflowPanel", Type = typeof(StandaloneToolBarOverflowPanel))]
public class StandaloneToolBar : ItemsControl, IOrientedElement, IOverflowingBarItemsControl, IOverflowingItemsControl, IRootBarControl, IVariantSizeItemContainer {

	/// <summary>
	/// Identifies the <see cref="HasShadow"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasShadowProperty;

	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowedProperty;

	/// <summary>
	/// Identifies the <see cref="ItemContainerTemplateSelector"/> property.
	/// </summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty;

	/// <summary>
	/// Identifies the <see cref="ItemSpacing"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ItemSpacingProperty;

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty;

	/// <summary>
	/// Identifies the <see cref="OverflowButtonKeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string> OverflowButtonKeyTipTextProperty;

	/// <summary>
	/// Identifies the <see cref="OverflowButtonToolTip"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> OverflowButtonToolTipProperty;

	static StandaloneToolBar() {
		HasShadowProperty = AvaloniaProperty.Register<StandaloneToolBar, bool>(nameof(HasShadow), false, defaultBindingMode: BindingMode.OneWay);
		ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<StandaloneToolBar>();
		IsOverflowedProperty = AvaloniaProperty.Register<StandaloneToolBar, bool>(nameof(IsOverflowed), false, defaultBindingMode: BindingMode.OneWay);
		// Negative spacing is rejected by validation. The default is a 1-unit gap between items.
		ItemSpacingProperty = AvaloniaProperty.Register<StandaloneToolBar, double>(nameof(ItemSpacing), 1, defaultBindingMode: BindingMode.OneWay, validate: x => x.IsNonnegative());
		OrientationProperty = AvaloniaProperty.Register<StandaloneToolBar, Orientation>(nameof(Orientation), Orientation.Horizontal, defaultBindingMode: BindingMode.OneWay);
		OverflowButtonKeyTipTextProperty = AvaloniaProperty.Register<StandaloneToolBar, string>(nameof(OverflowButtonKeyTipText), "00", defaultBindingMode: BindingMode.OneWay);
		OverflowButtonToolTipProperty = AvaloniaProperty.Register<StandaloneToolBar, object?>(nameof(OverflowButtonToolTip), null, defaultBindingMode: BindingMode.OneWay);
		MenuOpeningEvent = RoutedEvent.Register<StandaloneToolBar, BarMenuEventArgs>("MenuOpening", RoutingStrategies.Bubble);
		// Changes to layout-affecting properties re-measure the items host panel, because the
		// panel's measure depends on these values.
		IsOverflowedProperty.Changed.AddClassHandler<StandaloneToolBar>(static (x, _) => x.InvalidateItemsHostPanelLayout());
		ItemSpacingProperty.Changed.AddClassHandler<StandaloneToolBar>(static (x, _) => x.InvalidateItemsHostPanelLayout());
		OrientationProperty.Changed.AddClassHandler<StandaloneToolBar>(static (x, _) => x.InvalidateItemsHostPanelLayout());
		// The panel's overflowed item count is what drives IsOverflowed; this handler is the only
		// place that keeps the two in step.
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.Changed.AddClassHandler<StandaloneToolBar>(static (x, e) => x.OnOverflowedItemCountPropertyChanged(e));
		// A default of 0 keeps IsOverflowed false until a panel reports overflowed items.
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.OverrideDefaultValue<StandaloneToolBar>(0);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.StandaloneToolBar"/> class.
	/// </summary>
	public StandaloneToolBar() {
		BarControlService.SetRootBarControl(this, this);
		this.ContextRequested += this.on_ContextRequested;
		Ribbon.SetLayoutMode(this, RibbonLayoutMode.Simplified);

		QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
	}

	bool IOverflowingBarItemsControl.IsOverflowed => this.IsOverflowed;

	bool IOverflowingItemsControl.CanOverflow => true;

	Panel? IOverflowingItemsControl.ItemsHostPanel => this.ItemsHostPanel;

	Panel? IOverflowingItemsControl.OverflowPanel => this.OverflowPanel;

	/// <summary>
	/// The interface setter writes through the private IsOverflowed setter.
	/// </summary>
	bool IVariantSizeItemContainer.HasOverflowedItems {
		get => this.IsOverflowed;
		set => this.IsOverflowed = value;
	}

	IEnumerable<IVariantSizeItem> IVariantSizeItemContainer.Items {
		get {
			// Unrealized items have no container and non-variant containers are skipped, so this
			// can yield fewer entries than Items.Count.
			for (var index = 0; index < this.Items.Count; index++) {
				if (this.ContainerFromIndex(index) is IVariantSizeItem item)
					yield return item;
			}
		}
	}

	IEnumerable<IVariant>? IVariantSizeItemContainer.Variants => null;

	Size IVariantSizeItemContainer.ApplyVariantSizing(Size availableSize) => default;

	/// <summary>
	/// Invalidates the measure of the items host panel and its ancestors up to this tool bar.
	/// </summary>
	internal void InvalidateItemsHostPanelLayout() {
		Panel? panel = this.ItemsHostPanel;
		// Before the items panel exists there is nothing to re-measure. Changes made then take
		// effect on the first measure.
		if (panel is null)
			return;

		panel.InvalidateMeasureForVisualAncestorPath<StandaloneToolBar>(true);
	}

	/// <summary>
	/// Gets or sets whether the overflow popup is open.
	/// </summary>
	internal bool IsOverflowPopupOpen {
		// Reports closed when the template has no overflow button.
		get => this.OverflowButton?.IsPopupOpen ?? false;
		set {
			// Without an overflow button the write is dropped. Otherwise the button is only
			// touched when the state actually changes.
			if (this.OverflowButton is not null && this.IsOverflowPopupOpen != value)
				this.OverflowButton.IsPopupOpen = value;
		}
	}

	/// <summary>
	/// Gets the panel that hosts the items.
	/// </summary>
	internal Panel? ItemsHostPanel => this.ItemsPanelRoot;

	private void OnOverflowedItemCountPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		// The lifted comparison treats null the same as 0. So 3 overflowed items sets true, while
		// 0 or null sets false.
		this.IsOverflowed = (int?)e.NewValue > 0;
	}

	private StandaloneToolBarOverflowButton? _overflowButton;
	private StandaloneToolBarOverflowButton? OverflowButton {
		get => _overflowButton;
		set {
			// Reassigning the same button is a no-op, so its bindings are not torn down and
			// rebuilt.
			if (_overflowButton != value) {
				// Clear out old bindings
				StandaloneToolBarOverflowButton? oldButton = _overflowButton;
				// The old button's bindings are cleared first, so a button from a replaced
				// template stops following this tool bar.
				if (oldButton is not null) {
					BarsHelper.ClearCommonParentElementPropertyBindings(oldButton);
				}

				// Bind common GUI properties from tool bar or container
				_overflowButton = value;
				StandaloneToolBarOverflowButton? newButton = _overflowButton;
				if (newButton is not null)
					BarsHelper.BindToCommonPropertiesFromParentElement(newButton, this);
			}
		}
	}

	private OverflowingItemsControlOverflowPanel? _overflowPanel;

	private OverflowingItemsControlOverflowPanel? OverflowPanel {
		get => _overflowPanel;
		set => _overflowPanel = value;
	}

	/// <summary>
	/// Clears the specified item when it is no longer rendered as an item container.
	/// </summary>
	/// <param name="container">The item to clear.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		// Clear common properties
		BarsHelper.ClearCommonParentElementPropertyBindings(container);

		// Bindings to this tool bar are removed before base cleanup, so a recycled container does
		// not keep following it.
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates or identifies the element that is used to display the given item.
	/// </summary>
	/// <returns>
	/// The element that is used to display the given item.
	/// </returns>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item to display.</param>
	/// <param name="recycleKey">The recycle key.</param>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		IItemContainerTemplateSelector? itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		// A selector that yields no container for an item falls back to the default container.
		Control? container = (itemContainerTemplateSelector is not null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null);
		return container ?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <summary>
	/// Gets or sets a value indicating whether an application-defined shadow is shown around the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.StandaloneToolBar"/>.
	/// </summary>
	public bool HasShadow {
		get => this.GetValue(HasShadowProperty);
		set => this.SetValue(HasShadowProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the tool bar has overflowed items.
	/// </summary>
	public bool IsOverflowed {
		get => this.GetValue(IsOverflowedProperty);
		private set => this.SetValue(IsOverflowedProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IItemContainerTemplateSelector"/> that can be used to
	/// select an <see cref="IItemContainerTemplate"/> to use as an item container based on the
	/// type of membership item object.
	/// </summary>
	public IItemContainerTemplateSelector? ItemContainerTemplateSelector {
		get => this.GetValue(ItemContainerTemplateSelectorProperty);
		set => this.SetValue(ItemContainerTemplateSelectorProperty, value);
	}

	/// <summary>
	/// Gets or sets the vertical or horizontal distance between the items.
	/// </summary>
	public double ItemSpacing {
		get => this.GetValue(ItemSpacingProperty);
		set => this.SetValue(ItemSpacingProperty, value);
	}

	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// Get template parts
		this.OverflowButton = e.NameScope.Find<StandaloneToolBarOverflowButton>("PART_OverflowButton");
		// Get throws when the part is missing, so every template must supply PART_OverflowPanel.
		// Find lets PART_OverflowButton be absent.
		this.OverflowPanel = e.NameScope.Get<StandaloneToolBarOverflowPanel>("PART_OverflowPanel");
	}

	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Creates <see cref="AutomationPeer" /> (<see cref="StandaloneToolBarAutomationPeer" />) for this control as part of the automation infrastructure.
	/// </summary>
	/// <returns>
	///     <see cref="AutomationPeer" /> object for this instance of the <see cref="StandaloneToolBar" /> control.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new StandaloneToolBarAutomationPeer(this);

	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnDetachedFromVisualTree(e);
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Gets or sets the orientation in which the items are arranged.
	/// </summary>
	public Orientation Orientation {
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the text to use for showing the key tips for the overflow button, if visible.
	/// </summary>
	public string OverflowButtonKeyTipText {
		get => this.GetValue(OverflowButtonKeyTipTextProperty);
		set => this.SetValue(OverflowButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip content to display when the mouse is over the overflow button, if visible.
	/// </summary>
	public object? OverflowButtonToolTip {
		get => this.GetValue(OverflowButtonToolTipProperty);
		set => this.SetValue(OverflowButtonToolTipProperty, value);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">The element that is used to display the specified item.</param>
	/// <param name="item">The specified item to display.</param>
	/// <param name="index">The index of the item.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// The container is validated before any bindings are attached to it.
		BarsHelper.ValidateContainerForToolBarContext(container);

		// Bind common GUI properties from tool bar or container
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

		// Common properties are bound before base preparation runs.
		base.PrepareContainerForItemOverride(container, item, index);
	}

	public override string ToString() => $"{this.GetType().FullName}[{this.Items.Count} items]";

	/// <summary>
	/// Occurs before displaying a context or dropdown item menu.
	/// </summary>
	/// <remarks>
	/// The context or dropdown menu event is raised just prior to displaying the menu and allows you to
	/// customize the menu content by adding, removing, or changing its items.
	/// </remarks>
	public event EventHandler<BarMenuEventArgs>? MenuOpening {
		// Handlers also run when the event is raised directly on the tool bar, not only when it
		// bubbles up from a descendant.
		add => this.AddHandler(MenuOpeningEvent, value, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		remove => this.RemoveHandler(MenuOpeningEvent, value);
	}

	/// <summary>
	/// Identifies the <see cref="MenuOpening"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent;

	private bool PreShowMenu(BarMenuKind menuKind, MenuFlyout menu, Control owner, out MenuFlyout? effectiveMenu) {
		BarMenuEventArgs args;

		args = new BarMenuEventArgs(menuKind) { Menu = menu, Owner = owner };
		// The args are built with only a kind, so source and routed event are filled in before
		// raising.
		if (args.Source is null) args.Source = this;
		if (args.RoutedEvent is null) args.RoutedEvent = MenuOpeningEvent;
		this.OnMenuOpening(args);
		// The out value is set before the cancel check, so callers get the handler's menu even
		// when the result is false.
		effectiveMenu = args.Menu as MenuFlyout;

		if (args.Cancel) return false;

		// When a menu was supplied, a handler may replace it. Showing then requires the result to
		// be a MenuFlyout with at least one item; an empty or non-flyout menu suppresses it.
		if (menu is not null)
			return effectiveMenu?.Items.Count > 0;

		// With no menu supplied, only cancellation stops the caller.
		return true;
	}

	private bool PreShowMenuForItemsControl(BarMenuKind menuKind, ItemsControl owner) {
		var args = new BarMenuEventArgs(menuKind) { Menu = owner };
		if (args.RoutedEvent is null) args.RoutedEvent = MenuOpeningEvent;

		if (args.Source is null) args.Source = this;

		this.OnMenuOpening(args);

		var menu = args.Menu as MenuFlyout;
		if (args.Cancel) return false;

		// Owners that are not ContextMenu proceed unless cancelled.
		return owner is ContextMenu ? menu?.Items.Count > 0 : true;
	}

	protected virtual void OnMenuOpening(BarMenuEventArgs e) => this.RaiseEvent(e);

	bool IRootBarControl.NotifyMenuOpening(BarMenuItem menuItem) => this.PreShowMenuForItemsControl(BarMenuKind.MenuItemSubmenu, menuItem);

	bool IRootBarControl.NotifyMenuOpening(BarPopupButtonBase popupButton) => this.PreShowMenuForItemsControl(BarMenuKind.PopupButtonMenu, popupButton);

	private MenuFlyout? BuildAndPreShowContextMenu(Control sourceObj) {
		BarMenuFlyout? menu = MenuHelper.CreateBarMenuFlyout(this);
		// Null means a handler cancelled, or the menu ended up empty or not a flyout.
		if (!this.PreShowMenu(BarMenuKind.ControlContextMenu, menu, sourceObj, out MenuFlyout? effectiveMenu)) return null;
		return effectiveMenu;
	}

	/// <summary>
	/// Handles the notification of context menu opening.
	/// </summary>
	/// <param name="e">A <see cref="ContextRequestedEventArgs" /> that contains the event data.</param>
	internal void NotifyContextRequested(ContextRequestedEventArgs e) {
		// A request already handled by a descendant is left alone.
		if (e.Handled) return;

		// Target is assumed to be origin of request
		var target = e.Source as Control;
		if (target is null) return;

		// Attempt to hit test the target control for a disabled descendant element to respect
		if (e.TryGetPosition(target, out Point offset)) {
			// Passing false includes disabled elements in the hit test. A disabled descendant
			// would otherwise be skipped and the tool bar's menu would appear over it.
			if (global::Avalonia.Input.InputExtensions.InputHitTest(target, offset, false) is InputElement obj) {
				// The hit element must be inside the target. A disabled element outside it does
				// not redirect the request.
				if (!obj.IsEffectivelyEnabled && target.IsVisualAncestorOf(obj)) {
					e.Handled = true;
					// The request is marked handled here and re-raised on the disabled element
					// itself with fresh args, so the tool bar shows no menu.
					obj.RaiseEvent(new ContextRequestedEventArgs());
					return;
				}
			}
		}

		// Handled is true only when a menu was actually shown. Otherwise the request keeps
		// routing.
		e.Handled = this.OpenContextMenuForElement(target);
	}

	/// <summary>
	/// Handles the context requested.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The <see cref="ContextRequestedEventArgs" /> instance containing the event data.</param>
	private void on_ContextRequested(object? sender, ContextRequestedEventArgs e) => this.NotifyContextRequested(e);

	public bool OpenContextMenuForElement(Control sourceObj) {
		// If no context menu target is found, nothing is shown and false is returned.
		Control? target = MenuHelper.FindContextMenuTarget(sourceObj);
		if (target is null) return false;

		MenuFlyout? menu = this.BuildAndPreShowContextMenu(target);
		// A cancelled or empty menu is not shown.
		if (menu is null) return false;

		menu.ShowAt(target);
		return true;
	}
}
