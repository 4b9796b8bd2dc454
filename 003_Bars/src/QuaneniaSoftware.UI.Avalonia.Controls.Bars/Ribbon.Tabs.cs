using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
///   A control that hosts a ribbon.
/// </summary>
public partial class Ribbon : global::Avalonia.Controls.Primitives.SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {

	/// <summary>
	///   Gets or sets whether the tabs are visible.
	/// </summary>
	public bool AreTabsVisible {
		get => GetValue(AreTabsVisibleProperty);
		set => SetValue(AreTabsVisibleProperty, value);
	}

	/// <summary>
	///   Gets or sets whether the layout mode can be changed.
	/// </summary>
	public bool CanChangeLayoutMode {
		get => GetValue(CanChangeLayoutModeProperty);
		set => SetValue(CanChangeLayoutModeProperty, value);
	}

	/// <summary>
	///   Gets the footer control.
	/// </summary>
	/// <value>
	///   The container that wraps the footer content.
	/// </value>
	private RibbonFooterControl? FooterControl {
		get => GetValue(FooterControlProperty);
		set => SetValue(FooterControlProperty, value);
	}

	/// <summary>
	///   Gets the value of the <see cref="GroupLabelModeProperty"/> attached property for a specified <see cref="global::Avalonia.AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The target object.</param>
	/// <returns>The <see cref="RibbonGroupLabelMode"/> value of the property on the specified target object.</returns>
	internal static RibbonGroupLabelMode GetGroupLabelMode(global::Avalonia.AvaloniaObject obj) => obj.GetValue(GroupLabelModeProperty);

	/// <summary>
	///   Sets the value of the <see cref="GroupLabelModeProperty"/> attached property to a specified <see cref="global::Avalonia.AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The target object.</param>
	/// <param name="value">The value of the <see cref="RibbonGroupLabelMode"/> to set.</param>
	internal static void SetGroupLabelMode(global::Avalonia.AvaloniaObject obj, RibbonGroupLabelMode value) => obj.SetValue(GroupLabelModeProperty, value);

	/// <summary>
	///   Gets the value of the <see cref="LayoutModeProperty"/> attached property for a specified <see cref="Control"/>.
	/// </summary>
	/// <param name="obj">The target object.</param>
	/// <returns>The <see cref="RibbonLayoutMode"/> value of the property on the specified target object.</returns>
	internal static RibbonLayoutMode GetLayoutMode(global::Avalonia.AvaloniaObject obj) => obj.GetValue(LayoutModeProperty);

	/// <summary>
	///   Sets the value of the <see cref="LayoutModeProperty"/> attached property to a specified <see cref="Control"/>.
	/// </summary>
	/// <param name="obj">The target object.</param>
	/// <param name="value">The value of the <see cref="RibbonLayoutMode"/> to set.</param>
	internal static void SetLayoutMode(global::Avalonia.AvaloniaObject obj, RibbonLayoutMode value) {
		obj.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	///   Coerces a <see langword="null"/> command to the ribbon's default command.
	/// </summary>
	/// <param name="obj">The target object.</param>
	/// <param name="command">The command to coerce.</param>
	/// <returns>The coerced command.</returns>
	private static System.Windows.Input.ICommand? CoerceCommand(global::Avalonia.AvaloniaObject obj, System.Windows.Input.ICommand? command) {
		// A non-null command is kept. Null on a Ribbon becomes the clear-footer command, and null
		// on any other object stays null.
		if (command != null)
			return command;
		if (obj is Ribbon ribbon)
			return ribbon.DefaultCommand;
		return command;
	}

	/// <summary>
	///   Gets the default command.
	/// </summary>
	private System.Windows.Input.ICommand? DefaultCommand => clearFooterCommand;

	/// <summary>
	///   Gets a size that depends on the current scale unit.
	/// </summary>
	private global::Avalonia.Size ScaledDefaultSize {
		get {
			var scaleUnit = LayoutSettings.Instance.ScaleUnit;
			// These are exact comparisons: only scale units of exactly 4 and 8 get the smaller
			// sizes. Any other value, such as 4.5, gets 310 by 230.
			if (scaleUnit == 4.0)
				return new global::Avalonia.Size(270.0, 170.0);
			if (scaleUnit == 8.0)
				return new global::Avalonia.Size(290.0, 200.0);
			return new global::Avalonia.Size(310.0, 230.0);
		}
	}

	/// <summary>
	///   Gets the minimum height of the items presenter for the current layout mode and user interface density.
	/// </summary>
	internal double ItemsPresenterMinHeight {
		get {
			var density = UserInterfaceDensity.Normal;
			// Density falls back to Normal when no modern theme or theme definition is available.
			if (ModernTheme.TryGetCurrent(out var theme) && (theme.Definition != null))
				density = theme.Definition.UserInterfaceDensity;

			// Simplified layout gives 44, 48 or 52 for compact, normal and spacious density;
			// classic layout gives 106, 128 or 140.
			if (GetLayoutMode(this) == RibbonLayoutMode.Simplified) {
				if (density == UserInterfaceDensity.Compact)
					return 44.0;
				if (density == UserInterfaceDensity.Spacious)
					return 52.0;
				return 48.0;
			}

			if (density == UserInterfaceDensity.Compact)
				return 106.0;
			if (density == UserInterfaceDensity.Spacious)
				return 140.0;
			return 128.0;
		}
	}

	/// <summary>
	///   Brings the tab header of the selected tab into view.
	/// </summary>
	/// <param name="focus">Whether to also focus the tab header.</param>
	private void BringSelectedTabHeaderIntoView(bool focus = false) {
		// Does nothing while headers are not generated, nothing is selected, or the selected tab
		// has no realized container or header.
		if (tabHeaderItemsControl == null)
			return;
		if (SelectedIndex == -1)
			return;
		if (ContainerFromIndex(SelectedIndex) is not RibbonTabItem tabItem)
			return;

		var tabHeader = GetTabHeaderForTabItem(tabItem);
		if (tabHeader == null)
			return;

		tabHeader.BringIntoView();
		if (focus)
			tabHeader.Focus();
	}

	/// <summary>
	///   Selects the first visible tab after the current one when no tab is selected.
	/// </summary>
	private void EnsureTabSelected() {
		// With nothing selected, the forward scan starts at index 0 and picks the first visible
		// tab; if no tab is visible, the selection stays at -1.
		if (SelectedIndex == -1)
			SelectAdjacentTab(true);
	}

	/// <summary>
	///   Occurs when an element prepares to display a container for an item.
	/// </summary>
	/// <param name="sender">The container for the item that was prepared to be displayed.</param>
	/// <param name="e">The <see cref="ContainerPreparedEventArgs"/> that contains the event data.</param>
	private void HandleContainerPrepared(object? sender, global::Avalonia.Controls.ContainerPreparedEventArgs e) {
		isContainerPrepared = true;
		CoerceValue(IsMinimizedProperty);
		EnsureTabSelected();
		SyncTabHeaderItems();
	}

	private void HandleContextualTabGroupsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => RequestUpdateContextualTabGroups();

	/// <summary>
	///   Handles a change of a collection that affects the contextual tab groups.
	/// </summary>
	/// <param name="e">Information about the property that changed and how it changed.</param>
	private void OnContextualTabGroupsChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		// The subscription moves from the old collection to the new one. An update is requested
		// only when either list has items, so swapping one empty list for another does nothing.
		var oldCollection = e.OldValue as INotifyCollectionChanged;
		if (oldCollection != null) oldCollection.CollectionChanged -= HandleContextualTabGroupsCollectionChanged;
		var newCollection = e.NewValue as INotifyCollectionChanged;
		if (newCollection != null) newCollection.CollectionChanged += HandleContextualTabGroupsCollectionChanged;
			// Update contextual tab groups
		var oldList = e.OldValue as IList;
		var newList = e.NewValue as IList;
		if ((oldList != null && oldList.Count > 0) || (newList != null && newList.Count > 0))
			RequestUpdateContextualTabGroups();
	}

	/// <summary>
	///   Called before the <see cref="OnPropertyChanged"/> method to handle any changes that affect the <see cref="FooterContent"/> property.
	/// </summary>
	/// <param name="e">Information about the <see cref="FooterContent"/> property that changed and how it changed.</param>
	private void OnFooterContentPropertyChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		var oldFooterControl = e.OldValue as RibbonFooterControl;
		if (oldFooterControl != null) {
				// Detach data context when it was directly set and no longer needed
			if (isFooterContainerGenerated) oldFooterControl.DataContext = null;
		}
	}

	private void UpdateStates() {
		OnApplicationButtonContentChange();
		OnBackstageContentChange();
		RefreshContainersIfTemplateSelector();
		UpdateFooterControl();
		UpdateQuickAccessToolBar();
	}

	private void HandleItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		// Additions are not handled here; new tabs reach the header list through
		// ContainerPrepared.
		switch (e.Action) {
			case NotifyCollectionChangedAction.Replace:
			case NotifyCollectionChangedAction.Reset:
				EnsureTabSelected();
				break;
			case NotifyCollectionChangedAction.Move:
				// A move resyncs the headers only when the moved item had a realized container at
				// its old index.
				if (e.OldStartingIndex != -1 && ContainerFromIndex(e.OldStartingIndex) != null)
					SyncTabHeaderItems();
				break;
			case NotifyCollectionChangedAction.Remove:
				EnsureTabSelected();
				SyncTabHeaderItems();
				break;
		}
	}

	private void HandleRequestBringIntoView(object? sender, global::Avalonia.Controls.RequestBringIntoViewEventArgs e) {
			// Don't allow tab items to respond to BringIntoView calls; this prevents things like popup child windows from jolting the UI into weird positions
		if (e.TargetObject is RibbonTabItem) {
			e.Handled = true;
		}
	}

	private void HandleSelectionChanged(object? sender, global::Avalonia.Controls.SelectionChangedEventArgs e) {
		// SelectionChanged bubbles up from selecting controls nested inside tabs, so only this
		// ribbon's own selection is handled.
		if (e.Source != this) return;
		BringSelectedTabHeaderIntoView(false);
		AnimateTabSelectionIndicator();
		AnimateConfirm();
		// The automation peer is notified only when the header control exists and its peer is the
		// ribbon tab header peer.
		if (tabHeaderItemsControl == null) return;
		var peer = ControlAutomationPeer.FromElement(tabHeaderItemsControl) as RibbonTabHeaderItemsControlAutomationPeer;
		if (peer != null) peer.NotifySelectionChanged();
	}

	private QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonContextualTabGroupItemsControl? ContextualTabGroupItemsControl {
		get {
			return contextualTabGroupItemsControl;
		}
		set {
			if (contextualTabGroupItemsControl == value)
				return;
			// Ribbon bindings are removed from the old control before the new one is bound;
			// assigning the same instance does nothing.
			if (contextualTabGroupItemsControl != null)
				global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarsHelper.ClearCommonParentElementPropertyBindings(contextualTabGroupItemsControl);

			contextualTabGroupItemsControl = value;
			if (contextualTabGroupItemsControl != null)
				global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarsHelper.BindToCommonPropertiesFromParentElement(contextualTabGroupItemsControl, this);
		}
	}

	private global::Avalonia.Controls.Control? PrimaryContent {
		get {
			return primaryContent;
		}
		set {
			primaryContent = value;
		}
	}

	private global::Avalonia.Controls.Presenters.ContentPresenter? FooterPresenter {
		get {
			return footerPresenter;
		}
		set {
			footerPresenter = value;
		}
	}

	private global::Avalonia.Controls.Decorator? PrimaryContentHost {
		get {
			return primaryContentHost;
		}
		set {
			primaryContentHost = value;
		}
	}

	/// <summary>
	///   Gets the contextual tab group that has the specified key.
	/// </summary>
	/// <param name="key">The key to match against.</param>
	/// <returns>The matching <see cref="RibbonContextualTabGroup"/>.</returns>
	internal RibbonContextualTabGroup GetContextualTabGroup(string key) {
		// Returns null, despite the non-nullable signature, when the group control is missing or
		// no realized group matches. Only realized containers are compared, and the first match
		// wins when keys are duplicated.
		if (ContextualTabGroupItemsControl == null)
			return null!;
		for (int index = 0; index < ContextualTabGroupItemsControl.Items.Count; index++) {
			if (ContextualTabGroupItemsControl.ContainerFromIndex(index) is RibbonContextualTabGroup tabGroup) {
				if (tabGroup.Key == key)
					return tabGroup;
			}
		}
		return null!;
	}

	/// <summary>
	///   Gets the tab header for a specified tab item.
	/// </summary>
	/// <param name="tabItem">A <see cref="RibbonTabItem"/>.</param>
	/// <returns>The <see cref="RibbonTabHeader"/> for a specified tab item.</returns>
	internal QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader? GetTabHeaderForTabItem(RibbonTabItem tabItem) => tabHeaderItemsControl?.ContainerFromItem(tabItem) as RibbonTabHeader;

	/// <summary>
	///   Notifies that a specified tab header got focus.
	/// </summary>
	/// <param name="tabHeader">The tab header that got focus.</param>
	internal void NotifyTabHeaderFocused(RibbonTabHeader tabHeader) {
		// The header index is used directly as the tab index, which holds only while
		// tabHeaderItems mirrors Items position for position.
		var index = tabHeaderItemsControl is not null ? tabHeaderItemsControl.IndexFromContainer(tabHeader) : -1;
		if (index != -1 && SelectedIndex != index)
			SelectedIndex = index;
	}

	/// <summary>
	///   Notifies that a specified tab header was selected.
	/// </summary>
	/// <param name="tabHeader">The tab header that was selected.</param>
	/// <param name="clickCount">The number of times the mouse button has been pressed. Default is 1.</param>
	internal void NotifyTabHeaderSelected(RibbonTabHeader? tabHeader, int clickCount = 1) {
		var focus = false;

		// The backstage is closed on every call, even when the header is not found or the click is
		// ignored below.
		IsBackstageOpen = false;

		var index = (tabHeader is not null && tabHeaderItemsControl is not null) ? tabHeaderItemsControl.IndexFromContainer(tabHeader) : -1;
		if (index == -1)
			return;

		// A count of 0 selects the tab and also focuses its header, while 1 is a plain click. Even
		// counts of 2 or more toggle minimization, so a double click toggles and a triple click
		// does nothing. Negative counts and odd counts above 1 are ignored.
		if (clickCount < 0 || clickCount >= 2) {
			if (clickCount >= 2 && clickCount % 2 == 0)
				ToggleMinimized();
			return;
		}

		focus = (clickCount == 0);

		// While minimized, a click shows the tab's content in the minimized popup
		if (IsMinimized) {
			SelectedIndex = index;
			ToggleMinimizedPopupOpen(focus);
			return;
		}

		// Clicking the tab that is already selected only brings its header into view.
		if (SelectedIndex == index) {
			BringSelectedTabHeaderIntoView(focus);
			return;
		}

		SelectedIndex = index;

		/* Work-around to fix issue where selecting an item during the KeyDown
		   will cause it to not set the focus onto the tab items properly.  It
		   seems to involve the currently running tooltip/popup. */
		global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(new System.Action(() => BringSelectedTabHeaderIntoView(focus)), global::Avalonia.Threading.DispatcherPriority.Input);
	}

	/// <summary>
	///   Requests an update of the visible contextual tab groups.
	/// </summary>
	/// <remarks>
	///   The update is performed asynchronously to restrict the rate at which this
	///   update code occurs.
	/// </remarks>
	internal void RequestUpdateContextualTabGroups() {
		// Requests made before the Render-priority callback runs collapse into a single update.
		// CompletePendingUpdate must clear isLayoutUpdatePending, or no later request schedules
		// anything.
		if (isLayoutUpdatePending)
			return;
		isLayoutUpdatePending = true;
		global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(CompletePendingUpdate, global::Avalonia.Threading.DispatcherPriority.Render);
	}

	/// <summary>
	///   Selects the first tab in the ribbon.
	/// </summary>
	internal void SelectFirstTab() {
		var count = Items.Count;
		for (int index = 0; index < count; index++) {
			// Only realized, visible tab containers are candidates; if none qualifies, the
			// selection is cleared to -1.
			if (ContainerFromIndex(index) is RibbonTabItem tabItem && tabItem.IsVisible) {
				SelectedIndex = index;
				return;
			}
		}
		SelectedIndex = -1;
	}

	/// <summary>
	/// When no visible tab exists in the given direction, the selection is left unchanged.
	/// </summary>
	private void SelectAdjacentTab(bool forward) {
		var selectedIndex = SelectedIndex;
		if (forward) {
			var count = Items.Count;
			for (int index = selectedIndex + 1; index < count; index++) {
				if (ContainerFromIndex(index) is RibbonTabItem tabItem && tabItem.IsVisible) {
					SelectedIndex = index;
					return;
				}
			}
		}
		else {
			for (int index = selectedIndex - 1; index >= 0; index--) {
				if (ContainerFromIndex(index) is RibbonTabItem tabItem && tabItem.IsVisible) {
					SelectedIndex = index;
					return;
				}
			}
		}
	}

	/// <summary>
	///   Gets the selected tab item.
	/// </summary>
	internal RibbonTabItem? SelectedTabItem {
		get {
			var index = SelectedIndex;
			// Out-of-range indices, including -1, give null instead of reaching
			// ContainerFromIndex.
			if (index < 0 || index >= Items.Count)
				return null;
			return ContainerFromIndex(index) as RibbonTabItem;
		}
	}

	private QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeaderItemsControl? TabHeaderItemsControl {
		get {
			return tabHeaderItemsControl;
		}
		set {
			if (tabHeaderItemsControl == value)
				return;
			// ItemsSource is cleared only if it still points at tabHeaderItems, and assigned only
			// when it is empty. This preserves a source set on the header control itself.
			if (tabHeaderItemsControl != null) {
				global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarsHelper.ClearCommonParentElementPropertyBindings(tabHeaderItemsControl);
				if (tabHeaderItemsControl.ItemsSource == tabHeaderItems)
					tabHeaderItemsControl.ItemsSource = null;
			}
			tabHeaderItemsControl = value;
			if (tabHeaderItemsControl != null) {
				global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarsHelper.BindToCommonPropertiesFromParentElement(tabHeaderItemsControl, this);
				if (tabHeaderItemsControl.ItemsSource == null)
					tabHeaderItemsControl.ItemsSource = tabHeaderItems;
			}
		}
	}

	private void UpdateContentContainerVisibility() {
		var isOffsetVisible = IsQuickAccessToolBarVisibleBelow;
		// The content container hides only when the ribbon is minimized with neither a footer nor
		// a quick access toolbar below. Example: minimized, toolbar below and no footer gives a
		// visible container with both separators hidden.
		IsContentContainerVisible = ((!IsMinimized) | isOffsetVisible || IsFooterVisible);
		IsQuickAccessToolBarSeparatorVisible = (!IsMinimized & isOffsetVisible);
		IsFooterSeparatorVisible = (IsFooterVisible ? ((!IsMinimized) | isOffsetVisible) : false);
	}

	private void RefreshContainersIfTemplateSelector() {
		if (ItemContainerTemplateSelector == null) return;
		RefreshContainers();
	}

	private void UpdateLastTabInContextualTabGroupFlags() {
		RibbonTabItem? lastTabItem = null;
		BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, (RibbonTabItem tabItem) => {
			if (lastTabItem != null)
				lastTabItem.IsLastTabInContextualTabGroup = !String.IsNullOrEmpty(lastTabItem.ContextualTabGroupKey) && (lastTabItem.ContextualTabGroupKey != tabItem.ContextualTabGroupKey);
			lastTabItem = tabItem;
		});
		if (lastTabItem != null)
			lastTabItem.IsLastTabInContextualTabGroup = !String.IsNullOrEmpty(lastTabItem.ContextualTabGroupKey);
	}

	private void UpdateFooterControl() {
		var content = FooterContent;
		isFooterContainerGenerated = false;
		// A RibbonFooterControl given as content is used as is. Otherwise the selector may create
		// a container; failing that, the content itself is used and, unless it is already a footer
		// control, wrapped in a new one. Null content means no footer.
		if (content is RibbonFooterControl contentFooterControl) {
			FooterControl = contentFooterControl;
		}
		else {
			var selector = ItemContainerTemplateSelector;
			object? container = (selector != null) ? BarsHelper.CreateItemsControlContainer(selector, this, content) : null;
			container ??= content;

			if (container is RibbonFooterControl containerFooterControl) {
				// A generated footer control receives the content as its DataContext, and
				// isFooterContainerGenerated records that it was generated.
				containerFooterControl.DataContext = content;
				isFooterContainerGenerated = true;
				FooterControl = containerFooterControl;
			}
			else if (container != null)
				FooterControl = new RibbonFooterControl() { Content = container };
			else
				FooterControl = null;
		}

		var presenter = FooterPresenter;
		// Without a footer presenter, that is before the template is applied, the footer is always
		// reported hidden.
		if (presenter != null) {
			presenter.Content = FooterControl;
			IsFooterVisible = presenter.Content != null;
		}
		else
			IsFooterVisible = false;
	}

	/// <summary>
	///   Synchronizes the <see cref="tabHeaderItems"/> list to contain the tab items
	///   in the ribbon's <see cref="SelectingItemsControl.Items"/> collection.
	/// </summary>
	/// <remarks>
	///   The <see cref="tabHeaderItems"/> list is used to populate the <see cref="Ribbon.tabHeaderItemsControl"/>
	///   control, which in turn causes headers to be generated for each item.
	/// </remarks>
	private void SyncTabHeaderItems() {
		// Entries are overwritten by position and then trimmed, so the list ends with one entry
		// per realized tab item. Items without a prepared RibbonTabItem container are skipped.
		int tabItemCount = 0;
		int count = Items.Count;
		for (int index = 0; index < count; index++) {
			var tabItem = ContainerFromIndex(index) as RibbonTabItem;
			if (tabItem == null)
				continue;
			tabItemCount++;
			if (index < tabHeaderItems.Count)
				tabHeaderItems[index] = tabItem;
			else
				tabHeaderItems.Add(tabItem);
		}
		// Example: 5 items with 4 tab containers leave 4 entries, and any entries left over from
		// an earlier, longer sync are removed from the end.
		for (int index = tabHeaderItems.Count - 1; index >= tabItemCount; index--) {
			tabHeaderItems.RemoveAt(index);
		}
	}
}
