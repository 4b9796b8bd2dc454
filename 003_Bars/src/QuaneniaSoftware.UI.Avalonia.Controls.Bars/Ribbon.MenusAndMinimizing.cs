/*
 * Builds the ribbon's popup menus and manages its minimized state. The options, quick access
 * toolbar customize and overflow menus are rebuilt from scratch on each call: the items are
 * cleared, then added from the ribbon's current property values. The two overflow builders clone
 * collapsed items through CloneService and hand the collected disposables back to the caller.
 * Class handlers registered in InitializeControlOverrides send IsMinimized changes through
 * OnMinimizedStateChanged and UpdatePrimaryContent, which move one shared primaryContent control
 * between primaryContentHost and the tab header control's minimized popup. Coerce callbacks keep
 * the quick access toolbar value and its mode consistent.
 */
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
    /// <summary>
    /// Adds up to three sections: layout mode when CanChangeLayoutMode is set, show-ribbon choices
    /// when minimizable with visible tabs, and a toolbar visibility toggle unless the mode is None.
    /// A separator is placed before a section only when earlier items exist, so the menu never
    /// starts with one.
    /// </summary>
    internal void InitializeOptionsButtonMenu(BarPopupButtonBase menu)
    {
        menu.Items.Clear();

        if (CanChangeLayoutMode)
        {
            menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderRibbonLayoutText)));
            // Both layout items share SetLayoutModeCommand and differ only in the parameter. The
            // last argument compares against the current LayoutMode, so exactly one of the pair
            // gets a true flag.
            menu.Items.Add(MenuHelper.CreateBarMenuItem(
                "SetClassicLayoutMode",
                SR.GetString(SRName.UIRibbonMenuItemClassicRibbonText),
                this.SetLayoutModeCommand,
                RibbonLayoutMode.Classic,
                this.LayoutMode == RibbonLayoutMode.Classic));
            menu.Items.Add(MenuHelper.CreateBarMenuItem(
                "SetSimplifiedLayoutMode",
                SR.GetString(SRName.UIRibbonMenuItemSimplifiedRibbonText),
                this.SetLayoutModeCommand,
                RibbonLayoutMode.Simplified,
                this.LayoutMode == RibbonLayoutMode.Simplified));
        }
        if (IsMinimizable)
        {
            // The minimize choices need both IsMinimizable and AreTabsVisible; if either is false,
            // this section adds nothing.
            if (AreTabsVisible)
            {
                if (menu.Items.Count > 0)
                    menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
                menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderShowRibbonText)));
                // Both items pass true or false to SetIsMinimizedCommand. Their flags are
                // IsMinimized and its negation, so one of the two is always flagged.
                menu.Items.Add(MenuHelper.CreateBarMenuItem(
                    "MinimizeRibbon",
                    SR.GetString(SRName.UIRibbonMenuItemMinimizeText),
                    this.SetIsMinimizedCommand,
                    true,
                    IsMinimized));
                menu.Items.Add(MenuHelper.CreateBarMenuItem(
                    "AlwaysShowRibbon",
                    SR.GetString(SRName.UIRibbonMenuItemAlwaysShowRibbonText),
                    this.SetIsMinimizedCommand,
                    false,
                    !IsMinimized));
            }
        }

        // The mode is read once so that the separator test and the item agree. Mode Hidden adds
        // "ShowQuickAccessToolBar" with parameter Visible, mode Visible adds
        // "HideQuickAccessToolBar" with parameter Hidden, and mode None adds neither the separator
        // nor the item.
        RibbonQuickAccessToolBarMode ribbonQuickAccessToolBarMode = this.QuickAccessToolBarMode;
        if ((menu.Items.Count > 0) && (ribbonQuickAccessToolBarMode != RibbonQuickAccessToolBarMode.None))
            menu.Items.Add(MenuHelper.CreateBarMenuSeparator());

        if (ribbonQuickAccessToolBarMode != RibbonQuickAccessToolBarMode.None)
            menu.Items.Add(MenuHelper.CreateBarMenuItem(
                ribbonQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar",
                SR.GetString(ribbonQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? SRName.UIRibbonMenuItemShowQuickAccessToolBarText : SRName.UIRibbonMenuItemHideQuickAccessToolBarText),
                this.SetQuickAccessToolBarModeCommand,
                ribbonQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden));
    }

    /// <summary>
    /// Rebuilds the customize menu in a fixed order: heading, custom items and a separator, a
    /// location toggle, a visibility toggle, and a labels toggle that appears only when the toolbar
    /// is below.
    /// </summary>
    internal void InitializeQuickAccessToolBarCustomizeButtonMenu(RibbonQuickAccessToolBarCustomizeButton menu)
    {
        menu.Items.Clear();

        menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderCustomizeQatText)));

        List<BarMenuItem>? barMenuItems = this.GetQuickAccessToolBarCustomizeMenuItems();

        // A null list and an empty list are treated the same, so no separator follows the heading
        // without items between them.
        if (barMenuItems is not null)
        {
            if (barMenuItems.Any())
            {
                foreach (BarMenuItem barMenuItem in barMenuItems)
                    menu.Items.Add(barMenuItem);
                menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
            }
        }

        RibbonQuickAccessToolBarLocation ribbonQuickAccessToolBarLocation = this.QuickAccessToolBarLocation;
        // Offers the opposite location. Any value other than Below is treated as Above, so the
        // menu offers "ShowQuickAccessToolBarBelow".
        if (ribbonQuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below)
            menu.Items.Add(MenuHelper.CreateBarMenuItem(
                "ShowQuickAccessToolBarAbove",
                SR.GetString(SRName.UIRibbonMenuItemShowQuickAccessToolBarAboveText),
                SetQuickAccessToolBarLocationCommand,
                RibbonQuickAccessToolBarLocation.Above));
        else
            menu.Items.Add(MenuHelper.CreateBarMenuItem(
                "ShowQuickAccessToolBarBelow",
                SR.GetString(SRName.UIRibbonMenuItemShowQuickAccessToolBarBelowText),
                SetQuickAccessToolBarLocationCommand,
                RibbonQuickAccessToolBarLocation.Below));

        // Unlike the options menu, this item has no None check. A None mode is not Hidden, so it
        // yields "HideQuickAccessToolBar" with parameter Hidden.
        RibbonQuickAccessToolBarMode ribbonQuickAccessToolBarMode = this.QuickAccessToolBarMode;
        menu.Items.Add(MenuHelper.CreateBarMenuItem(
            ribbonQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar",
            SR.GetString(ribbonQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? SRName.UIRibbonMenuItemShowQuickAccessToolBarText : SRName.UIRibbonMenuItemHideQuickAccessToolBarText),
            this.SetQuickAccessToolBarModeCommand,
            ribbonQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden));

        if (ribbonQuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below)
        {
            // The labels item carries no parameter and only its key and text depend on the current
            // value. With labels disallowed, it reads as the allow-labels item.
            bool allowLabels = this.AllowLabelsOnQuickAccessToolBar;
            menu.Items.Add(MenuHelper.CreateBarMenuItem(
                !allowLabels ? "ShowQuickAccessToolBarLabels" : "HideQuickAccessToolBarLabels",
                SR.GetString(!allowLabels ? SRName.UIRibbonMenuItemAllowLabelsOnQuickAccessToolBarText : SRName.UIRibbonMenuItemRevertDefaultLabelsOnQuickAccessToolBarText),
                this.ToggleAllowLabelsOnQuickAccessToolBarCommand));
        }
    }

    /// <summary>
    /// Fills a group's overflow menu with clones of the owner group's collapsed items. Returns null
    /// when no clone produced disposables; otherwise it returns the combined list for the caller to
    /// keep and dispose.
    /// </summary>
    internal List<IDisposable>? InitializeRibbonGroupOverflowButtonMenu(RibbonGroupOverflowButton menu)
    {
        List<IDisposable>? disposables = null;

        // Copies the ribbon's ItemContainerTemplateSelector onto the menu before any items are
        // added.
        BarControlService.SetItemContainerTemplateSelector(menu, this.ItemContainerTemplateSelector);

        // Clear the existing items
        menu.Items.Clear();

        // Populate for the owning container
        RibbonGroup? ownerRibbonGroup = menu.Owner;
        if (ownerRibbonGroup != null)
        {
            // Copy small sized items as menu items
            foreach (IVariantSizeItem item in ownerRibbonGroup.GetContainedVariantSizeItems())
            {
                // Only items whose VariantSize is Collapsed are cloned; items at any other size
                // are skipped.
                if (item.VariantSize == VariantSize.Collapsed)
                {
                    // A null clone adds no menu item, but any disposables it produced are still
                    // collected.
                    object? menuItem = CloneItemForMenuContext(this.CloneService, item, out List<IDisposable>? newDisposables);
                    if (menuItem != null)
                        menu.Items.Add(menuItem);
                    if (newDisposables != null)
                    {
                        // The list is created on the first batch of disposables, so a null return
                        // means none were produced.
                        disposables ??= [];
                        disposables.AddRange(newDisposables);
                    }
                }
            }
        }

        return disposables;
    }

    /// <summary>
    /// Walks the owner's Items in order, treating each item whose IsSubContainer is set as the
    /// start of a section. Collapsed items that follow a sub-container whose OverflowsToSelf is
    /// false are cloned under a heading with that sub-container's label. Items before the first
    /// sub-container are ignored because currentSubContainer is still null.
    /// </summary>
    internal List<IDisposable>? InitializeRibbonTabItemOverflowButtonMenu(RibbonTabItemOverflowButton menu)
    {
        List<IDisposable>? disposables = null;

        BarControlService.SetItemContainerTemplateSelector(menu, this.ItemContainerTemplateSelector);

        // Clear the existing items
        menu.Items.Clear();

        // Populate for the owning container
        IVariantSizeItemContainer? ownerContainer = menu.Owner;
        if (ownerContainer != null)
        {
            ISubContainerVariantSizeItem? currentSubContainer = null;
            bool hasMenuItems = false, hasAddedMenuHeading = false;

            // Closes the previous section: a separator is added only when the previous
            // sub-container is itself a BarMenuHeading. It runs at each new sub-container and once
            // after the loop.
            Action setCurrentSubContainer = () =>
            {
                if (currentSubContainer is BarMenuHeading)
                    menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
            };

            foreach (IVariantSizeItem item in ownerContainer.Items)
            {
                // A new sub-container resets the per-section flags, so each section can add its
                // own heading.
                if ((item is ISubContainerVariantSizeItem subContainer) && (subContainer.IsSubContainer))
                {
                    setCurrentSubContainer();
                    currentSubContainer = subContainer;
                    hasMenuItems = false;
                    hasAddedMenuHeading = false;
                    continue;
                }

                if (currentSubContainer != null)
                {
                    if (item.VariantSize != VariantSize.Collapsed)
                        hasMenuItems = true;
                    else if (!currentSubContainer.OverflowsToSelf)
                    {
                        // The heading is added at the first collapsed item, so sections without
                        // collapsed items add nothing. Example: [S1, a Collapsed, b Large, S2, c
                        // Collapsed] gives heading S1 and a, then a separator, heading S2 and c.
                        // The separator before S2 appears because the menu is not empty.
                        if (!hasAddedMenuHeading)
                        {
                            hasAddedMenuHeading = true;
                            if (menu.Items.Count > 0)
                                menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
                            // A heading is added only when the sub-container is an AvaloniaObject,
                            // since its label is read through BarControlService.GetLabel.
                            if (currentSubContainer is AvaloniaObject avaloniaObject)
                                menu.Items.Add(MenuHelper.CreateBarMenuHeading(BarControlService.GetLabel(avaloniaObject)!));
                        }

                        // Copy small sized item as menu item
                        object? menuItem = CloneItemForMenuContext(this.CloneService, item, out List<IDisposable>? newDisposables);
                        if (menuItem != null)
                            menu.Items.Add(menuItem);
                        if (newDisposables != null)
                        {
                            disposables ??= [];
                            disposables.AddRange(newDisposables);
                        }
                    }
                }
            }

            setCurrentSubContainer();
        }

        return disposables;
    }

    /// <summary>
    /// Ignores requests that are already handled or whose source is not a Control. A request
    /// hitting a disabled element inside the source is redirected to that element; all other
    /// requests fall through to OpenContextMenuForElement, and its result sets Handled.
    /// </summary>
    internal void NotifyContextRequested(ContextRequestedEventArgs e)
    {
        if (e.Handled)
            return;

        Control? sourceControl = e.Source as Control;
        if (sourceControl is null)
            return;

        // When the request carries no pointer position, the hit test is skipped and the menu opens
        // for the source control itself.
        if (e.TryGetPosition(sourceControl, out Point point))
        {
            // Hit test including disabled elements
            InputElement? visual = sourceControl.InputHitTest(point, false) as InputElement;

            // The ancestor check limits the redirect to elements inside the source control. The
            // original request is marked handled before a fresh ContextRequestedEventArgs is
            // raised on the disabled element.
            if ((visual != null) && (!visual.IsEffectivelyEnabled) && (sourceControl.IsVisualAncestorOf(visual)))
            {
                e.Handled = true;

                visual.RaiseEvent(new ContextRequestedEventArgs());
                return;
            }
        }

        // Ensure a context menu is attached to the element we want to use as the placement target
        e.Handled = OpenContextMenuForElement(sourceControl);
    }

    /// <summary>
    /// Event-handler adapter that forwards to NotifyContextRequested.
    /// </summary>
    private void OnNotifyContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        NotifyContextRequested(e);
    }

    /// <summary>
    /// Opens the context menu.
    /// </summary>
    /// <returns>
    /// <c>true</c> if there was a contextual menu; otherwise, <c>false</c>.
    /// </returns>
    public bool OpenContextMenuForElement(Control? sourceObj)
    {
        // Determine placement target
        Control? placementTarget = MenuHelper.FindContextMenuTarget(sourceObj);
        if (placementTarget is not null)
        {
            // Only the quick access toolbar context menu is created here. If no target is found or
            // the factory returns null, false is returned and the request stays unhandled.
            MenuFlyout? contextMenu = this.CreateQuickAccessToolBarContextMenu(placementTarget);
            if (contextMenu is not null)
            {
                // The second argument of ShowAt places the flyout at the pointer instead of
                // aligning it to the target.
                contextMenu.ShowAt(placementTarget, true);
                return true;
            }
        }

        // Default
        return false;
    }

    /// <summary>
    /// Registers class handlers shared by every Ribbon instance. A change to IsMinimized runs the
    /// full state update and then reports the popup as previously closed. A change to
    /// IsMinimizedPopupOpen passes the old value along.
    /// </summary>
    private static void InitializeControlOverrides()
    {
        // Minimized state
        IsMinimizedProperty.Changed.AddClassHandler<Ribbon>((ribbon, _) =>
        {
            ribbon.OnMinimizedStateChanged();
            ribbon.UpdatePrimaryContent();
            ribbon.OnMinimizedPopupOpenChanged(false);
        });
        IsMinimizedPopupOpenProperty.Changed.AddClassHandler<Ribbon>((ribbon, e) => ribbon.OnMinimizedPopupOpenChanged((bool)e.OldValue!));
    }

    /// <summary>
    /// Returns whether a popup was open to close. The selected tab header is brought into view only
    /// when the popup was opened with the keyboard and is also being closed with it.
    /// </summary>
    internal bool CloseMinimizedPopup(bool viaKeyboard)
    {
        if (IsMinimizedPopupOpen)
        {
            using var scope = logger?.BeginScope();

            bool wasPopupOpenedWithKeyboard = (tabHeaderItemsControl is not null) && (tabHeaderItemsControl.WasPopupOpenedWithKeyboard);
            if (wasPopupOpenedWithKeyboard && viaKeyboard)
                this.BringSelectedTabHeaderIntoView(true);

            IsMinimizedPopupOpen = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns whether a ribbon should be the source of any minimization changes.
    /// </summary>
    /// <param name="control">The <see cref="AvaloniaObject"/> object to evaluate.</param>
    /// <param name="minimized">The minimized state.</param>
    /// <returns>
    /// The <paramref name="minimized"/> value if the <paramref name="control"/> object is a <see cref="Ribbon"/> that
    /// delegates its minimizable properties; otherwise, <c>false</c>.
    /// </returns>
    private static bool ApplyIsMinimizable(AvaloniaObject control, bool minimized)
    {
        // Only a Ribbon whose isContainerPrepared flag is set passes the requested value through.
        // Any other object, or an unprepared ribbon, yields false.
        if (control is Ribbon ribbon)
        {
            if (ribbon.isContainerPrepared)
                return minimized;
        }
        return false;
    }

    /// <summary>
    /// The order matters: pseudo-classes and tab content visibility update first, then the content
    /// moves, the backstage and popup close, the automation peer is told the new expand state, and
    /// focus moves last. The popup is closed with viaKeyboard false, so no tab header is scrolled
    /// into view.
    /// </summary>
    private void OnMinimizedStateChanged()
    {
        this.UpdatePseudoClasses();
        this.UpdateTabHeaderItemsControlIsMinimizedPopupOpen();
        this.UpdatePrimaryContent();

        // Close the backstage and the popup
        IsBackstageOpen = false;
        using (var scope = logger?.BeginScope())
        {
            CloseMinimizedPopup(false);
        }

        // Raise an automation event if there's an automation peer
        if (ControlAutomationPeer.FromElement(this) is RibbonAutomationPeer automationPeer)
            automationPeer.RaiseExpandCollapseStatePropertyChangedAutomationEvent(IsMinimized);

        // Focus the primary content
        this.FocusPrimaryContent();
    }

    /// <summary>
    /// Does nothing unless the ribbon is minimized. The keyboard flag is stored before opening so
    /// that CloseMinimizedPopup can read it later.
    /// </summary>
    private void OnMinimizedFlyoutOpened(bool focusFlyoutItems)
    {
        if (!IsMinimized)
            return;

        using var scope = logger?.BeginScope();

        if (tabHeaderItemsControl is not null)
            tabHeaderItemsControl.WasPopupOpenedWithKeyboard = focusFlyoutItems;
        IsMinimizedPopupOpen = true;
    }

    /// <summary>
    /// No-op when the ribbon is not minimizable.
    /// </summary>
    internal void ToggleMinimized()
    {
        if (IsMinimizable)
            IsMinimized = !IsMinimized;
    }

    /// <summary>
    /// The same viaKeyboard value decides header scrolling on close and the keyboard flag on open.
    /// </summary>
    private void ToggleMinimizedPopupOpen(bool viaKeyboard)
    {
        // If the popup is open, close it; otherwise, open it
        if (IsMinimizedPopupOpen)
            CloseMinimizedPopup(viaKeyboard);
        else
            this.OnMinimizedFlyoutOpened(viaKeyboard);
    }

    /// <summary>
    /// Updates the primary content host so that it contains the expanded content, or moves that content to the minimized popup.
    /// </summary>
    private void UpdatePrimaryContent()
    {
        // A control can have only one visual parent, so primaryContent is removed from one parent
        // before being placed in the other. If the host is already empty while minimized, or
        // already filled while expanded, or no tab header control exists, nothing moves.
        if (primaryContentHost is null)
            return;

        if (IsMinimized)
        {
            // Detach from the primary content host before attaching to the minimized popup
            if ((primaryContentHost.Child is null) || (this.TabHeaderItemsControl is null))
                return;
            primaryContentHost.Child = null;
            this.TabHeaderItemsControl.MinimizedPopupContent = primaryContent;
        }
        else
        {
            // Detach from the minimized popup before attaching to the primary content host
            if ((primaryContentHost.Child is not null) || (this.TabHeaderItemsControl is null))
                return;
            this.TabHeaderItemsControl.MinimizedPopupContent = null;
            primaryContentHost.Child = primaryContent;
        }
    }

    /// <summary>
    /// Updates pseudo-classes when the <see cref="IsMinimized"/> property changes.
    /// </summary>
    private void UpdatePseudoClasses()
    {
        // Update minimized state
        PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":minimized", this.IsMinimized);
    }

    /// <summary>
    /// Updates the visible state of the tab content.
    /// </summary>
    private void UpdateTabHeaderItemsControlIsMinimizedPopupOpen()
    {
        // Tab content shows when the ribbon is expanded or its minimized popup is open. Example:
        // minimized with the popup closed gives false.
        if (tabHeaderItemsControl is null)
            return;

        tabHeaderItemsControl.IsTabContentVisible = (!this.IsMinimized || IsMinimizedPopupOpen);
    }

    /// <summary>
    /// Gets or sets whether the ribbon tabs may be toggled between expanded and collapsed.
    /// </summary>
    public bool IsMinimizable
    {
        get => GetValue(IsMinimizableProperty);
        set => SetValue(IsMinimizableProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the ribbon tabs are hidden or collapsed.
    /// </summary>
    public bool IsMinimized
    {
        get => this.GetValue(IsMinimizedProperty);
        set => this.SetValue(IsMinimizedProperty, value);
    }

    /// <summary>
    /// Gets whether the popup holding a minimized tab is displayed.
    /// </summary>
    public bool IsMinimizedPopupOpen
    {
        get => GetValue(IsMinimizedPopupOpenProperty);
        // The setter is private, so in this file the popup opens only through
        // OnMinimizedFlyoutOpened and closes only through CloseMinimizedPopup.
        private set => this.SetValue(IsMinimizedPopupOpenProperty, value);
    }

    /// <summary>
    /// Gets the command to set the <see cref="IsMinimized"/> property, which controls whether the ribbon is minimized.
    /// </summary>
    public ICommand SetIsMinimizedCommand => setIsMinimizedCommand ??= new DelegateCommand<bool>(this.SetIsMinimized);

    /// <summary>
    /// Replaces a null value with a new RibbonQuickAccessToolBar, so this coercion never yields
    /// null.
    /// </summary>
    private static object? QuickAccessToolBarCoerceProc(AvaloniaObject obj, object? value)
    {
        if (value == null)
            return new RibbonQuickAccessToolBar();
        return value;
    }

    /// <summary>
    /// Forces the mode to None while the ribbon has no quick access toolbar; otherwise the
    /// requested mode is kept.
    /// </summary>
    private static RibbonQuickAccessToolBarMode QuickAccessToolBarModeCoerceProc(AvaloniaObject obj, RibbonQuickAccessToolBarMode value)
    {
        if (((Ribbon)obj).QuickAccessToolBar == null)
            return RibbonQuickAccessToolBarMode.None;
        return value;
    }

    /// <summary>
    /// True only when the item's key matches a container in the quick access toolbar. A null item
    /// or a null toolbar gives false.
    /// </summary>
    private bool IsInternalQuickAccessToolBar(AvaloniaObject? item)
    {
        if (item != null)
        {
            string? key = BarControlService.GetKey(item);
            return QuickAccessToolBar?.FindItemContainerWithKey(key) != null;
        }
        return false;
    }

    /// <summary>
    /// Gets whether the quck access toolbar is visible above the ribbon tabs in the window title bar.
    /// </summary>
    /// <value>
    /// <c>true</c> if the the QAT is visible above the ribbon tabs in the window title bar; otherwise, <c>false</c>.
    /// </value>
    /// <remarks>
    /// The hosted <see cref="RibbonQuickAccessToolBar"/> appears in the window title bar when visible and located above
    /// the ribbon.  This property exposes that condition.
    /// </remarks>
    internal bool IsQuickAccessToolBarVisibleAboveInTitleBar
    {
        // Requires a toolbar, mode Visible, location Above, and the external host's child to be
        // that same toolbar. A null ExternalQuickAccessToolBarHost gives false.
        get
        {
            if (this.QuickAccessToolBar != null)
            {
                if (this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible)
                {
                    if (this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above)
                    {
                        return (this.ExternalQuickAccessToolBarHost?.Child == this.QuickAccessToolBar);
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Gets whether the quick access toolbar is visible below the ribbon.
    /// </summary>
    private bool IsQuickAccessToolBarVisibleBelow
    {
        // Unlike the title bar check, no host is consulted here; Visible mode with location Below
        // is enough.
        get
        {
            if (this.QuickAccessToolBar != null)
            {
                if (this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible)
                    return (this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below);
            }
            return false;
        }
    }
}
