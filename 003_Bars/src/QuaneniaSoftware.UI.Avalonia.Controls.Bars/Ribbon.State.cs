using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// The state and the updates of the <see cref="Ribbon"/> that its other parts use but do not declare.
/// </summary>
public partial class Ribbon
{
	#region Fields

	private bool isApplicationButtonContainerGenerated;
	private bool isBackstageContainerGenerated;
	private bool isBackstageDataContextBound;
	private bool isContainerPrepared;
	private bool isFooterContainerGenerated;
	private bool _isQuickAccessToolBarDataContextAssigned;
	private bool _isTabRowToolBarDataContextAssigned;
	private readonly ObservableCollection<RibbonTabItem> tabHeaderItems = new();
	private DelegateCommand<object?>? _toggleAllowLabelsOnQuickAccessToolBarCommand;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the command that opens or closes the menu of the options button passed as the parameter.
	/// </summary>
	internal ICommand? OptionsButtonClickCommand { get; private set; }

	#endregion

	#region Property Changes

	/// <summary>
	/// Raises <see cref="IsCollapsedChanged"/> when the <see cref="IsCollapsed"/> property changes.
	/// </summary>
	private void OnIsCollapsedChanged(AvaloniaPropertyChangedEventArgs e) => this.RaiseIsCollapsedChangedEvent();

	/// <summary>
	/// Updates the content visibility and raises <see cref="IsMinimizedChanged"/> when the <see cref="IsMinimized"/> property changes.
	/// </summary>
	private void OnIsMinimizedChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateContentContainerVisibility();
		this.RaiseIsMinimizedChangedEvent();
	}

	/// <summary>
	/// Measures the tabs again when the <see cref="LayoutMode"/> changes, since their minimum height depends on it.
	/// </summary>
	private void OnLayoutModeChanged(AvaloniaPropertyChangedEventArgs e) => this.ItemsPanelRoot?.InvalidateMeasure();

	/// <summary>
	/// Moves the Quick Access Toolbar to its new host and raises <see cref="QuickAccessToolBarLocationChanged"/>.
	/// </summary>
	private void OnQuickAccessToolBarLocationChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.RefreshAfterQuickAccessToolBarChanges();
		this.RaiseQuickAccessToolBarLocationChangedEvent();
	}

	/// <summary>
	/// Shows or hides the Quick Access Toolbar and raises <see cref="QuickAccessToolBarModeChanged"/>.
	/// </summary>
	private void OnQuickAccessToolBarModeChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.RefreshAfterQuickAccessToolBarChanges();
		this.RaiseQuickAccessToolBarModeChangedEvent();
	}

	/// <summary>
	/// Opens or closes the minimized popup of the tab header row to match <see cref="IsMinimizedPopupOpen"/>.
	/// </summary>
	/// <param name="wasOpen">Whether the popup was open before the change.</param>
	private void OnMinimizedPopupOpenChanged(bool wasOpen)
	{
		var isOpen = this.IsMinimized && this.IsMinimizedPopupOpen;
		if (this.tabHeaderItemsControl is not null)
			this.tabHeaderItemsControl.IsMinimizedPopupOpen = isOpen;
		if (!isOpen && this.IsMinimizedPopupOpen)
			this.IsMinimizedPopupOpen = false;

		this.UpdateTabHeaderItemsControlIsMinimizedPopupOpen();
		this.UpdateContentContainerVisibility();
	}

	#endregion

	#region Updates

	/// <summary>
	/// Links each tab to the contextual tab group its key names, shows the tabs of visible groups only, and places each
	/// group's caption over its tabs.
	/// </summary>
	private void UpdateContextualTabGroups()
	{
		var itemsControl = this.ContextualTabGroupItemsControl;
		if (itemsControl is null)
			return;

		// The containers exist once the groups have been laid out
		if ((itemsControl.Items.Count > 0) && (itemsControl.ContainerFromIndex(0) is null))
		{
			Dispatcher.UIThread.Post(this.RequestUpdateContextualTabGroups, DispatcherPriority.Loaded);
			return;
		}

		RibbonContextualTabGroup? previousGroup = null;
		BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem =>
		{
			var group = string.IsNullOrEmpty(tabItem.ContextualTabGroupKey) ? null : this.GetContextualTabGroup(tabItem.ContextualTabGroupKey);
			tabItem.ContextualTabGroup = group;
			tabItem.IsFirstTabInContextualTabGroup = (group is not null) && (group != previousGroup);
			if (group is not null)
				tabItem.IsVisible = group.IsVisible;
			previousGroup = group;
		});
		this.UpdateLastTabInContextualTabGroupFlags();

		// A tab hidden with its group gives the selection to the first visible tab
		if (this.SelectedTabItem is { IsVisible: false })
			this.SelectFirstTab();

		// Place the captions over the headers of their tabs
		for (var index = 0; index < itemsControl.Items.Count; index++)
		{
			if (itemsControl.ContainerFromIndex(index) is not RibbonContextualTabGroup group)
				continue;

			double? left = null, right = null;
			BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem =>
			{
				if ((tabItem.ContextualTabGroup != group) || !tabItem.IsVisible || (this.GetTabHeaderForTabItem(tabItem) is not { } header))
					return;
				if (header.TranslatePoint(default, itemsControl) is not { } origin)
					return;

				left = (left is null) ? origin.X : System.Math.Min(left.Value, origin.X);
				right = (right is null) ? origin.X + header.Bounds.Width : System.Math.Max(right.Value, origin.X + header.Bounds.Width);
			});

			Canvas.SetLeft(group, left ?? 0);
			group.Width = (left is null) ? 0 : right!.Value - left.Value;
		}
	}

	/// <summary>
	/// Applies the minimized state to the pseudo-classes, the tab header row and the place of the tabs' content.
	/// </summary>
	private void UpdateMinimizedState()
	{
		this.UpdatePseudoClasses();
		this.UpdateTabHeaderItemsControlIsMinimizedPopupOpen();
		this.UpdatePrimaryContent();
		this.UpdateContentContainerVisibility();
	}

	/// <summary>
	/// Updates whether the commands that add to and remove from the Quick Access Toolbar can run.
	/// </summary>
	private void UpdateQuickAccessToolBarCommands()
	{
		this._addToQuickAccessToolBarCommand?.RaiseCanExecuteChanged();
		this._removeFromQuickAccessToolBarCommand?.RaiseCanExecuteChanged();
	}

	#endregion

	#region Focus and Commands

	/// <summary>
	/// Moves the keyboard focus, when it is within the ribbon, to the first control of the selected tab's content.
	/// </summary>
	private void FocusPrimaryContent()
	{
		if (!this.IsKeyboardFocusWithin || this.IsMinimized)
			return;

		this.primaryContent?.GetFirstFocusableVisualDescendant()?.Focus();
	}

	/// <summary>
	/// Opens or closes the menu of an options button.
	/// </summary>
	/// <param name="parameter">The <see cref="BarPopupButtonBase"/> whose menu to open or close.</param>
	private void OptionsButtonClickCommandExecute(object parameter) => (parameter as BarPopupButtonBase)?.TogglePopup();

	#endregion
}
