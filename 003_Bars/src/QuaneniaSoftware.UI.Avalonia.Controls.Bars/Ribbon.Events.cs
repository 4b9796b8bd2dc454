/*
 * Exposes the ribbon's backstage and application-button properties and its routed events for
 * collapse, minimize, menu opening and Quick Access Toolbar changes. Each private or internal
 * Raise helper builds or completes the event args and passes them to a protected virtual On
 * method, which routes them with RaiseEvent, so subclasses can intercept them. Menus opened from
 * bar controls reach the ribbon through IRootBarControl.NotifyMenuOpening and go through the
 * MenuOpening event, where handlers can cancel them or replace the menu. The Quick Access Toolbar
 * context menu and customize-menu items are built here, and CloneItemForMenuContext turns bar
 * controls into menu-ready clones kept in sync with the originals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using RoutedEventArgs = Avalonia.Interactivity.RoutedEventArgs;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using Size = Avalonia.Size;
using Rect = Avalonia.Rect;
using Point = Avalonia.Point;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

public partial class Ribbon :
	SelectingItemsControl,
	ICustomKeyboardNavigation,
	IRootBarControl
{
	/// <summary>
	/// Gets or sets the backstage content.
	/// </summary>
	[Category("Appearance")]
	public object? BackstageContent
	{
		get => GetValue(BackstageContentProperty);
		set => SetValue(BackstageContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the backstage theme
	/// </summary>
	public ControlTheme? BackstageTheme
	{
		get => GetValue(BackstageThemeProperty);
		set => SetValue(BackstageThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates whether the <see cref="RibbonApplicationButton"/> is visible.
	/// </summary>
	/// <value><c>true</c> if the <see cref="RibbonApplicationButton"/> is visible; <c>false</c> if it is collapsed. The default is <c>true</c>.</value>
	[Category("Appearance")]
	public bool IsApplicationButtonVisible
	{
		get => GetValue(IsApplicationButtonVisibleProperty);
		set => SetValue(IsApplicationButtonVisibleProperty, value);
	}

	#pragma warning disable CS0109 // Member does not hide an inherited member; new keyword is not required

    /// <summary>
    /// Occurs when the collapsed state of the ribbon changes.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? IsCollapsedChanged
    {
        add => AddHandler(IsCollapsedChangedEvent, value);
        remove => RemoveHandler(IsCollapsedChangedEvent, value);
    }
    /// <summary>
    /// Occurs when the <see cref="IsMinimized"/> property value changes.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? IsMinimizedChanged
	{
		add => AddHandler(IsMinimizedChangedEvent, value);
		remove => RemoveHandler(IsMinimizedChangedEvent, value);
	}

	#pragma warning restore CS0109

	/// <summary>
	/// Occurs when a menu is opening.
	/// </summary>
	public event EventHandler<BarMenuEventArgs>? MenuOpening
	{
		add => AddHandler(MenuOpeningEvent, value);
		remove => RemoveHandler(MenuOpeningEvent, value);
	}

	/// <summary>
	/// Occurs when an element is added to the Quick Access Toolbar.
	/// </summary>
	public event EventHandler<RibbonQuickAccessToolBarItemAddedEventArgs>? QuickAccessToolBarItemAdded
	{
		add => AddHandler(QuickAccessToolBarItemAddedEvent, value);
		remove => RemoveHandler(QuickAccessToolBarItemAddedEvent, value);
	}

	/// <summary>
	/// Occurs when an element is about to be added to the Quick Access Toolbar.
	/// </summary>
	public event EventHandler<RibbonQuickAccessToolBarItemAddingEventArgs>? QuickAccessToolBarItemAdding
	{
		add => AddHandler(QuickAccessToolBarItemAddingEvent, value);
		remove => RemoveHandler(QuickAccessToolBarItemAddingEvent, value);
	}

	/// <summary>
	/// Occurs when the location of the Quick Access Toolbar has changed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? QuickAccessToolBarLocationChanged
	{
		add => AddHandler(QuickAccessToolBarLocationChangedEvent, value);
		remove => RemoveHandler(QuickAccessToolBarLocationChangedEvent, value);
	}

	/// <summary>
	/// Occurs when the Quick Access Toolbar mode has changed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? QuickAccessToolBarModeChanged
	{
		add => AddHandler(QuickAccessToolBarModeChangedEvent, value);
		remove => RemoveHandler(QuickAccessToolBarModeChangedEvent, value);
	}
    /// <summary>
    /// Raises the <see cref="IsCollapsedChanged"/> event.
    /// </summary>
    private void RaiseIsCollapsedChangedEvent()
    {
        OnIsCollapsedChanged(new RoutedEventArgs(IsCollapsedChangedEvent, this));
    }

    /// <summary>
    /// Raises the <see cref="IsMinimizedChanged"/> event.
    /// </summary>
    private void RaiseIsMinimizedChangedEvent() {
		OnIsMinimizedChanged(new RoutedEventArgs(IsMinimizedChangedEvent, this));
	}

	/// <summary>
	/// Raises MenuOpening for a flyout and reports whether it should open. A handler may replace
	/// e.Menu, and the out value is whatever e.Menu holds afterwards as a MenuFlyout, set even when
	/// the result is false. Cancel gives false. With no menu passed in, the result is true whatever
	/// the handler did. Otherwise the resolved flyout needs at least one item, so a handler that
	/// clears all items gives false.
	/// </summary>
	internal bool RaiseMenuOpeningEvent(BarMenuKind kind, MenuFlyout? menu, object? owner, out MenuFlyout? resolvedMenu) {
		var e = new BarMenuEventArgs(kind) { Menu = menu, Owner = owner };
		// The routed event and source are filled in only when the args left them unset, so values
		// the args already carry are kept.
		if (e.RoutedEvent == null)
			e.RoutedEvent = MenuOpeningEvent;
		if (e.Source == null)
			e.Source = this;
		OnMenuOpening(e);
		resolvedMenu = e.Menu as MenuFlyout;
		if (e.Cancel)
			return false;
		return menu is null || (resolvedMenu?.Items.Count ?? 0) > 0;
	}

	/// <summary>
	/// Variant for menus hosted by bar controls, where the result is a bool only. For a
	/// ContextMenu, the result is true only if e.Menu ends up as a MenuFlyout with items. Every
	/// other kind of menu opens unless a handler cancels.
	/// </summary>
	private bool RaiseMenuOpeningEvent(BarMenuKind kind, ItemsControl menu) {
		var e = new BarMenuEventArgs(kind) { Menu = menu };
		if (e.RoutedEvent == null)
			e.RoutedEvent = MenuOpeningEvent;
		if (e.Source == null)
			e.Source = this;
		OnMenuOpening(e);
		var resolvedMenu = e.Menu as MenuFlyout;
		if (e.Cancel)
			return false;
		return menu is ContextMenu ? (resolvedMenu?.Items.Count ?? 0) > 0 : true;
	}

	/// <summary>
	/// A menu item's submenu is always reported as MenuItemSubmenu, with the item itself as the
	/// menu.
	/// </summary>
	bool IRootBarControl.NotifyMenuOpening(BarMenuItem menuItem) {
		return RaiseMenuOpeningEvent(BarMenuKind.MenuItemSubmenu, menuItem);
	}
	/// <summary>
	/// The specific ribbon button types are tested in order, and any other popup button falls back
	/// to PopupButtonMenu. The button itself is passed as the menu.
	/// </summary>
	bool IRootBarControl.NotifyMenuOpening(BarPopupButtonBase popupButton) => RaiseMenuOpeningEvent(
		popupButton is RibbonGroupOverflowButton ? BarMenuKind.RibbonGroupOverflowButtonMenu :
		popupButton is RibbonOptionsButton ? BarMenuKind.RibbonOptionsButtonMenu :
		popupButton is RibbonQuickAccessToolBarCustomizeButton ? BarMenuKind.RibbonQuickAccessToolBarCustomizeButtonMenu :
		popupButton is RibbonTabItemOverflowButton ? BarMenuKind.RibbonTabItemOverflowButtonMenu :
		BarMenuKind.PopupButtonMenu,
		popupButton
	);

	[UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Unreferenced code primarily applies to XAML configurations only and documentation warns against the use of trimming.")]
	internal static object? CloneItemForMenuContext(ICloneService cloneService, object original, out List<IDisposable>? temporaryBindings) {
		temporaryBindings = null;
		// Picks the control type the clone should become. Controls not listed here give null,
		// which is still passed as CloneType.
		Type? type = original switch {
			BarButton => typeof(BarMenuItem),
			BarSplitButton => typeof(BarSplitMenuItem),
			BarPopupButton => typeof(BarMenuItem),
			BarSeparator => typeof(BarMenuSeparator),
			BarMenuGalleryHostBase => typeof(BarMenuItem),
			RibbonGroupLauncherButton => typeof(BarMenuItem),
			_ => null
		};
		// A view model short-circuits cloning, so no bindings are made and the list stays null.
		var viewModel = BarsHelper.GetViewModel(original);
		if (viewModel is not null)
			return viewModel;
		// A clone that is not a Control becomes null, and then none of the binding branches below
		// apply.
		var clonedControl = cloneService.CreateClone(original, new CloneOptions() { CloneType = type! }) as Control;
		// BarToggleButton is tested before the general ToggleButton so that its own IsChecked
		// property is the binding source. Two-way binding means that checking the menu item
		// updates the original and the other way round.
		if (original is BarToggleButton && clonedControl is MenuItem menuItem_tb) {
			(temporaryBindings ??= []).Add(menuItem_tb.BindToProperty(MenuItem.IsCheckedProperty, original, BarToggleButton.IsCheckedProperty, BindingMode.TwoWay));
		}
		else if (original is ToggleButton && clonedControl is MenuItem menuItem_cb) {
			(temporaryBindings ??= []).Add(menuItem_cb.BindToProperty(MenuItem.IsCheckedProperty, original, ToggleButton.IsCheckedProperty, BindingMode.TwoWay));
		}
		else if (original is TextBox && clonedControl is TextBox textBox) {
			(temporaryBindings ??= []).Add(textBox.BindToProperty(TextBox.TextProperty, original, TextBox.TextProperty, BindingMode.TwoWay));
		}
		else if (original is BarComboBox) {
			// Binds only when the combo box was cloned as a BarMenuItem holding exactly one
			// BarMenuGallery, and keeps the gallery's selection in step with the original. Any
			// other clone shape gets no binding.
			if (clonedControl is BarMenuItem { ItemCount: 1 } comboBox && comboBox.Items[0] is BarMenuGallery gallery)
				(temporaryBindings ??= []).Add(gallery.BindToProperty(SelectingItemsControl.SelectedItemProperty, original, SelectingItemsControl.SelectedItemProperty, BindingMode.TwoWay));
		}
		return clonedControl;
	}
    /// <summary>
    /// Raises the <see cref="IsCollapsedChanged"/> event.
    /// </summary>
    protected virtual void OnIsCollapsedChanged(RoutedEventArgs e) {
        // Overrides must call the base method, or the event is never routed to handlers.
        RaiseEvent(e);
    }

    /// <summary>
    /// Raises the <see cref="IsMinimizedChanged"/> event.
    /// </summary>
    protected virtual void OnIsMinimizedChanged(RoutedEventArgs e) {
		RaiseEvent(e);
	}
	/// <summary>
	/// Raises the <see cref="MenuOpening"/> event.
	/// </summary>
	protected virtual void OnMenuOpening(BarMenuEventArgs e) {
		RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarItemAdded"/> event.
	/// </summary>
	protected virtual void OnQuickAccessToolBarItemAdded(RibbonQuickAccessToolBarItemAddedEventArgs e) {
		RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarItemAdding"/> event.
	/// </summary>
	protected virtual void OnQuickAccessToolBarItemAdding(RibbonQuickAccessToolBarItemAddingEventArgs e) {
		RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarLocationChanged"/> event.
	/// </summary>
	protected virtual void OnQuickAccessToolBarLocationChanged(RoutedEventArgs e) {
		RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarModeChanged"/> event.
	/// </summary>
	protected virtual void OnQuickAccessToolBarModeChanged(RoutedEventArgs e) {
		RaiseEvent(e);
	}

	/// <summary>
	/// Fills in the routed event and source only if the caller left them unset, so prebuilt args
	/// keep their own values.
	/// </summary>
	internal void RaiseQuickAccessToolBarItemAddedEvent(RibbonQuickAccessToolBarItemAddedEventArgs e) {
		if (e.RoutedEvent == null)
			e.RoutedEvent = QuickAccessToolBarItemAddedEvent;
		if (e.Source == null)
			e.Source = this;

		// Notify the control
		OnQuickAccessToolBarItemAdded(e);
	}

	/// <summary>
	/// Same defaulting as the Added event. The args object is the caller's own, so the caller still
	/// holds it after handlers run.
	/// </summary>
	internal void RaiseQuickAccessToolBarItemAddingEvent(RibbonQuickAccessToolBarItemAddingEventArgs e) {
		if (e.RoutedEvent == null)
			e.RoutedEvent = QuickAccessToolBarItemAddingEvent;
		if (e.Source == null)
			e.Source = this;

		// Notify the control
		OnQuickAccessToolBarItemAdding(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarLocationChanged"/> event.
	/// </summary>
	private void RaiseQuickAccessToolBarLocationChangedEvent() {
		// A new args instance is created for each raise, so handlers never share state between
		// notifications.
		var e = new RoutedEventArgs() {
			RoutedEvent = QuickAccessToolBarLocationChangedEvent,
			Source = this,
		};
		OnQuickAccessToolBarLocationChanged(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarModeChanged"/> event.
	/// </summary>
	private void RaiseQuickAccessToolBarModeChangedEvent() {
		var e = new RoutedEventArgs() {
			RoutedEvent = QuickAccessToolBarModeChangedEvent,
			Source = this,
		};
		OnQuickAccessToolBarModeChanged(e);
	}

	/// <summary>
	/// Builds one toggle menu item per common toolbar entry that has both a key and a label.
	/// Returns null rather than an empty list when nothing qualifies or the toolbar has no common
	/// items.
	/// </summary>
	private List<BarMenuItem>? GetQuickAccessToolBarCustomizeMenuItems() {
		List<BarMenuItem>? galleryItems = null;
		var currentQuickAccessToolBar = QuickAccessToolBar;
		if (currentQuickAccessToolBar?.CommonItems is not null)
			foreach (var element in currentQuickAccessToolBar.CommonItems) {
				// Data items get a container from the template selector. The container is
				// measured, arranged and laid out at unbounded size so that its templated key and
				// label can be read.
				if (element is not Control control) {
					control = ItemContainerTemplateSelector?.CreateItemsControlContainer(this, element) as Control;
					if (control is not null) {
						control.DataContext = element;
						control.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
						control.Arrange(new(default, control.DesiredSize));
						control.UpdateLayout();
					}
				}
				BarMenuItem? menuItem = null;
				if (control is not null) {
					// Entries with an empty key or label produce no menu item.
					var uniqueInstanceKey = BarControlService.GetKey(control);
					var text = BarControlService.GetLabel(control);
					if (!string.IsNullOrEmpty(uniqueInstanceKey) && !string.IsNullOrEmpty(text)) {
						// An entry already on the toolbar gets the remove command with its
						// existing container as parameter; otherwise it gets the add command with
						// the control. hasItem is also passed last, which sets the item's checked
						// state. For example, key "Save" yields an item named "ToggleSave".
						var hasItem = currentQuickAccessToolBar.FindItemContainerWithKey(uniqueInstanceKey) is not null;
						menuItem = MenuHelper.CreateBarMenuItem(
							!string.IsNullOrEmpty(uniqueInstanceKey) ? $"Toggle{uniqueInstanceKey}" : null,
							text,
							hasItem ? RemoveFromQuickAccessToolBarCommand : AddToQuickAccessToolBarCommand,
							hasItem ? currentQuickAccessToolBar.FindItemContainerWithKey(uniqueInstanceKey) : control,
							hasItem
						);
						// Copies the source control's automation id so UI automation can find the
						// matching menu item.
						var automationId = AutomationProperties.GetAutomationId(control);
						if (!string.IsNullOrEmpty(automationId))
							AutomationProperties.SetAutomationId(menuItem, automationId);
					}
				}
				if (menuItem is not null)
					(galleryItems ??= []).Add(menuItem);
			}
		return galleryItems;
	}
	/// <summary>
	/// Builds the ribbon's right-click menu and returns it only if MenuOpening allows it.
	/// </summary>
	private MenuFlyout? CreateQuickAccessToolBarContextMenu(Control control) {
		var menu = MenuHelper.CreateBarMenuFlyout(this);
		var location = QuickAccessToolBarMode;
		// Mode None leaves out every Quick Access Toolbar entry, including add, remove and
		// show/hide.
		if (location != RibbonQuickAccessToolBarMode.None) {
			// An add entry appears when a cloneable element is found and may be added. Its label
			// names a group, gallery or button, and group is checked first. Failing that, a remove
			// entry appears if the control itself can be removed.
			if (RibbonQuickAccessToolBar.TryFindElementToClone(control, out var elementToAdd, out var isInGallery) && CanAddToQuickAccessToolBar(elementToAdd)) {
				var isInGroup = elementToAdd is RibbonGroup;
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"AddToQuickAccessToolBar",
					SR.GetString(isInGroup ? SRName.UIRibbonMenuItemAddGroupToQatText : isInGallery ? SRName.UIRibbonMenuItemAddGalleryToQatText : SRName.UIRibbonMenuItemAddButtonToQatText),
					AddToQuickAccessToolBarCommand,
					elementToAdd
				));
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}
			else if (CanRemoveFromQuickAccessToolBar(control)) {
				menu.Items.Add(MenuHelper.CreateBarMenuItem("RemoveFromQuickAccessToolBar", SR.GetString(SRName.UIRibbonMenuItemRemoveFromQatText), RemoveFromQuickAccessToolBarCommand, control));
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}

			// Hidden mode offers Show, and any other mode offers Hide. Both go through
			// SetQuickAccessToolBarModeCommand with the target mode as parameter.
			if (location == RibbonQuickAccessToolBarMode.Hidden) {
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"ShowQuickAccessToolBar",
					SR.GetString(SRName.UIRibbonMenuItemShowQatText),
					SetQuickAccessToolBarModeCommand,
					RibbonQuickAccessToolBarMode.Visible
				));
			}
			else {
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"HideQuickAccessToolBar",
					SR.GetString(SRName.UIRibbonMenuItemHideQatText),
					SetQuickAccessToolBarModeCommand,
					RibbonQuickAccessToolBarMode.Hidden
				));
			}
		}

		// The separator is added only when earlier entries exist. The command parameter is the
		// opposite of IsMinimized, and the item's checked state mirrors IsMinimized.
		if (IsMinimizable && AreTabsVisible) {
			if (menu.Items.Count > 0)
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			menu.Items.Add(MenuHelper.CreateBarMenuItem("ToggleRibbonMinimization", SR.GetString(SRName.UIRibbonMenuItemCollapseRibbonText), SetIsMinimizedCommand, !IsMinimized, IsMinimized));
		}

		// The returned menu may be a handler's replacement. An empty menu returns null, for
		// example with mode None and a ribbon that is not minimizable, and so does a cancelled
		// one.
		return RaiseMenuOpeningEvent(BarMenuKind.ControlContextMenu, menu, control, out var resolvedMenu) ? resolvedMenu : null
		;
	}
}
