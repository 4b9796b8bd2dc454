namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia.Controls.Primitives;
using Primitives;
using System;
using System.Linq;
using System.Windows.Input;
using global::Avalonia;
using global::Avalonia.Animation;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Converters;
using global::Avalonia.Controls.Generators;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Data;
using global::Avalonia.Data.Converters;
using global::Avalonia.Input;
using global::Avalonia.Input.Platform;
using global::Avalonia.Interactivity;
using global::Avalonia.LogicalTree;
using global::Avalonia.Rendering;
using global::Avalonia.Styling;
using global::Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Converters;
using QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Represents a ribbon on a window.
/// </summary>
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {
	/// <summary>
	/// Handles changes to the <see cref="QuickAccessToolBar" /> property.
	/// </summary>
	/// <param name="e">An <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
	private void OnQuickAccessToolBarPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		// The old toolbar is unhooked from the ribbon-level properties so it stops following the
		// ribbon once replaced.
		var oldToolBar = e.OldValue as RibbonQuickAccessToolBar;
		if (oldToolBar is not null) {
			// Clear bindings to the old attached properties
			BarsHelper.ClearCommonParentElementPropertyBindings(oldToolBar);

			// Clear the DataContext if it was assigned by the ribbon
			if (_isQuickAccessToolBarDataContextAssigned) {
				// Only a DataContext the ribbon assigned is removed. A toolbar supplied directly
				// keeps the one it had.
				oldToolBar.DataContext = null;
			}

			// Clear the properties that were bound to the ribbon
			oldToolBar.ClearValue(RibbonQuickAccessToolBar.AllowLabelsProperty);
			oldToolBar.ClearValue(RibbonQuickAccessToolBar.LocationProperty);
			oldToolBar.ClearValue(StyledElement.ThemeProperty);
		}

		var newToolBar = e.NewValue as RibbonQuickAccessToolBar;
		if (newToolBar is not null) {
			// Inherit the DataContext, theme, etc.
			BarsHelper.BindToCommonPropertiesFromParentElement(newToolBar, this);

			// Add quick access toolbar bindings to the ribbon attached properties
			newToolBar.BindToProperty(RibbonQuickAccessToolBar.AllowLabelsProperty, this, AllowLabelsOnQuickAccessToolBarProperty, BindingMode.OneWay);
			newToolBar.BindToProperty(RibbonQuickAccessToolBar.LocationProperty, this, QuickAccessToolBarLocationProperty, BindingMode.OneWay);
			newToolBar.BindToProperty(StyledElement.ThemeProperty, this, QuickAccessToolBarThemeProperty, BindingMode.OneWay);
		}

		// Coercion of the mode is re-run now that the toolbar has changed.
		CoerceValue(QuickAccessToolBarModeProperty);
	}

	/// <summary>
	/// Refreshes the ribbon after changes.
	/// </summary>
	private void RefreshAfterChanges() {
		// This also refreshes pseudo-classes, which RefreshAfterQuickAccessToolBarChanges does
		// not. That method updates commands instead.
		UpdateQuickAccessToolBarParent(true);
		UpdateContentContainerVisibility();
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Refreshes the ribbon after quick access toolbar changes.
	/// </summary>
	private void RefreshAfterQuickAccessToolBarChanges() {
		UpdateQuickAccessToolBarParent(true);
		UpdateContentContainerVisibility();
		UpdateQuickAccessToolBarCommands();
	}

	/// <summary>
	/// Gets or sets the presenter that hosts the <see cref="QuickAccessToolBar" /> above the ribbon.
	/// </summary>
	private ContentPresenter? QatAbovePresenter {
		get => _qatAbovePresenter;
		set => _qatAbovePresenter = value;
	}

	/// <summary>
	/// Gets or sets the presenter that hosts the <see cref="QuickAccessToolBar" /> below the ribbon.
	/// </summary>
	private ContentPresenter? QatBelowPresenter {
		get => _qatBelowPresenter;
		set => _qatBelowPresenter = value;
	}

	private void UpdateExternalQuickAccessToolBarHost() {
		// Only the first RibbonQuickAccessToolBarHost among the top-level's visual descendants is
		// used. The result is null when there is no top-level or external hosting is disallowed.
		var externalQATHost = ((AncestorTopLevel is not null) && AllowExternalQuickAccessToolBarHost)
			? AncestorTopLevel.GetVisualDescendants()
				.OfType<RibbonQuickAccessToolBarHost>()
				.FirstOrDefault()
			: null;

		// If the search finds the same host again, nothing is reassigned and the toolbar is not
		// moved.
		if (ExternalQuickAccessToolBarHost == externalQATHost) {
			return;
		}

		ExternalQuickAccessToolBarHost = externalQATHost;

		// The external host is only used for the Above location, so with Below there is nothing to
		// move.
		if (QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above) {
			UpdateQuickAccessToolBarParent(true);
		}
	}

	/// <summary>
	/// Updates the <see cref="QuickAccessToolBar" /> from the <see cref="QuickAccessToolBarContent" />.
	/// </summary>
	private void UpdateQuickAccessToolBar() {
		var content = QuickAccessToolBarContent;
		// The flag records whether this method set the DataContext of the current toolbar. It
		// starts false, so a toolbar supplied directly as content keeps its own DataContext.
		_isQuickAccessToolBarDataContextAssigned = false;

		// Content that is already a toolbar is used as is. Otherwise a container is generated. The
		// result is null when there is no template selector or the container is not a
		// RibbonQuickAccessToolBar.
		if (content is RibbonQuickAccessToolBar toolBar) {
			QuickAccessToolBar = toolBar;
		}
		else {
			var itemContainerTemplateSelector = ItemContainerTemplateSelector;
			var container = (itemContainerTemplateSelector is null
				? null
				: BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, content)) as RibbonQuickAccessToolBar;
			if (container is not null) {
				container.DataContext = content;
				_isQuickAccessToolBarDataContextAssigned = true;
				QuickAccessToolBar = container;
			}
			else {
				QuickAccessToolBar = null;
			}
		}

		UpdateQuickAccessToolBarParent(true);
	}

	/// <summary>
	/// Updates the parent of the <see cref="QuickAccessToolBar" />.
	/// </summary>
	/// <param name="updateVisibility">Whether to show the toolbar in its host.</param>
	private void UpdateQuickAccessToolBarParent(bool updateVisibility = true) {
		var quickAccessToolBar = QuickAccessToolBar;

		// Get the host
		Control? host = null;
		// The host stays null when updateVisibility is false, there is no toolbar, or the mode is
		// not Visible. In that case every host below is emptied and hidden, which is how callers
		// detach the toolbar.
		if (updateVisibility && (quickAccessToolBar is not null) && (QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible)) {
			if (QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above) {
				// An external host, such as one in a window title bar, takes precedence over the
				// presenter above the ribbon. The cast gives both operands of ?? the same type.
				host = (Control?)ExternalQuickAccessToolBarHost ?? QatAbovePresenter;
			}
			else {
				host = QatBelowPresenter;
			}
		}

		// Clear the other hosts
		if ((ExternalQuickAccessToolBarHost is not null) && (ExternalQuickAccessToolBarHost != host)) {
			// Setting false and then clearing the local value leaves this host without the
			// IsCollapsed-based visibility it got while it held the toolbar.
			ExternalQuickAccessToolBarHost.IsVisible = false;
			ExternalQuickAccessToolBarHost.Child = null;
			ExternalQuickAccessToolBarHost.ClearValue(IsVisibleProperty);
		}
		if ((QatAbovePresenter is not null) && (QatAbovePresenter != host)) {
			QatAbovePresenter.IsVisible = false;
			QatAbovePresenter.Content = null;
			QatAbovePresenter.ClearValue(IsVisibleProperty);
		}
		if ((QatBelowPresenter is not null) && (QatBelowPresenter != host)) {
			QatBelowPresenter.IsVisible = false;
			QatBelowPresenter.Content = null;
			QatBelowPresenter.ClearValue(IsVisibleProperty);
		}

		// If there is no host, bail
		if (host is null) {
			return;
		}

		// Bail if the host already contains the toolbar
		var isChanged = false;
		// The method returns early if the host already holds this toolbar. A host that is neither
		// a Decorator nor a ContentPresenter also leaves isChanged false, so it is never filled.
		if (host is Decorator decorator) {
			isChanged = (decorator.Child != quickAccessToolBar);
		}
		else if (host is ContentPresenter presenter) {
			isChanged = (presenter.Content != quickAccessToolBar);
		}
		if (!isChanged) {
			return;
		}

		if (quickAccessToolBar is not null) {
			// This is true only when the toolbar is placed in the external host. The above and
			// below presenters both set it to false.
			quickAccessToolBar.IsInWindowTitleBar = (host == ExternalQuickAccessToolBarHost);
			UpdateQuickAccessToolBarIsActive();
		}

		// Update content
		if (host is Decorator hostDecorator) {
			hostDecorator.Child = quickAccessToolBar;
		}
		else if (host is ContentPresenter hostPresenter) {
			hostPresenter.Content = quickAccessToolBar;
		}

		// Hide the host while the ribbon is collapsed
		host.BindToProperty(IsVisibleProperty, this, IsCollapsedProperty, BindingMode.OneWay,
			new ComparisonConverter() { Operator = ComparisonConverterOperator.LessThan, CompareTo = true }, null);
	}

	#region AddToQuickAccessToolBar

	/// <summary>
	/// Adds the specified element to the <see cref="QuickAccessToolBar" />.
	/// </summary>
	/// <param name="element">The element to add.</param>
	public void AddToQuickAccessToolBar(AvaloniaObject element) {
		// Passing true performs the add, while false only tests it, as in
		// CanAddToQuickAccessToolBar. Without a toolbar or on a refused add, the mode is left as
		// it is.
		if (!(QuickAccessToolBar?.TryAddElement(element, true) ?? false)) {
			return;
		}

		// If it's hidden, make it visible
		if (QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden) {
			// SetCurrentValue changes the mode without discarding a binding on
			// QuickAccessToolBarModeProperty.
			SetCurrentValue(QuickAccessToolBarModeProperty, RibbonQuickAccessToolBarMode.Visible);
		}
	}

	/// <summary>
	/// Gets the <see cref="ICommand" /> that adds a specified element to the <see cref="QuickAccessToolBar" />.
	/// </summary>
	public ICommand AddToQuickAccessToolBarCommand => _addToQuickAccessToolBarCommand ??= new DelegateCommand<AvaloniaObject>(AddToQuickAccessToolBar,
		CanExecuteAddToQuickAccessToolBar);

	#endregion

	#region AllowExternalQuickAccessToolBarHost

	/// <summary>
	/// Returns a value indicating whether the <see cref="RibbonQuickAccessToolBar" /> can be positioned in an external <see cref="RibbonQuickAccessToolBarHost" />, such as in a window's title
	/// bar.
	/// </summary>
	public bool AllowExternalQuickAccessToolBarHost {
		get => GetValue(AllowExternalQuickAccessToolBarHostProperty);
		set => SetValue(AllowExternalQuickAccessToolBarHostProperty, value);
	}

	#endregion

	#region AllowLabelsOnQuickAccessToolBar

	/// <summary>
	/// Returns a value indicating whether the <see cref="RibbonQuickAccessToolBar" /> allows labels on <see cref="IRibbonControl" /> instances that have <see cref="IHasSmallIconAndLabel.Label" />
	/// values.
	/// </summary>
	public bool AllowLabelsOnQuickAccessToolBar {
		get => GetValue(AllowLabelsOnQuickAccessToolBarProperty);
		set => SetValue(AllowLabelsOnQuickAccessToolBarProperty, value);
	}

	#endregion

	#region CanAddToQuickAccessToolBar

	/// <summary>
	/// Returns a value indicating whether the specified element can be added to the <see cref="QuickAccessToolBar" />.
	/// </summary>
	/// <param name="element">The element to add.</param>
	/// <returns>
	/// <c>true</c> if the specified element can be added to the <see cref="QuickAccessToolBar" />; otherwise, <c>false</c>.
	/// </returns>
	public virtual bool CanAddToQuickAccessToolBar(AvaloniaObject element) => QuickAccessToolBar?.TryAddElement(element, false) ?? false;

	#endregion

	#region CanRemoveFromQuickAccessToolBar

	/// <summary>
	/// Returns a value indicating whether the specified element can be removed from the <see cref="QuickAccessToolBar" />.
	/// </summary>
	/// <param name="element">The element to remove.</param>
	/// <returns>
	/// <c>true</c> if the specified element can be removed from the <see cref="QuickAccessToolBar" />; otherwise, <c>false</c>.
	/// </returns>
	public virtual bool CanRemoveFromQuickAccessToolBar(AvaloniaObject element) => QuickAccessToolBar?.TryRemoveElement(element, false) ?? false;

	#endregion

	#region IsQuickAccessToolBarSeparatorVisible

	/// <summary>
	/// Returns a value indicating whether the <see cref="RibbonQuickAccessToolBar" /> separator is visible.
	/// </summary>
	public bool IsQuickAccessToolBarSeparatorVisible {
		get => GetValue(IsQuickAccessToolBarSeparatorVisibleProperty);
		private set => SetValue(IsQuickAccessToolBarSeparatorVisibleProperty, value);
	}

	#endregion

	#region QuickAccessToolBar

	/// <summary>
	/// Gets the built quick access toolbar.
	/// </summary>
	internal RibbonQuickAccessToolBar? QuickAccessToolBar {
		get => GetValue(QuickAccessToolBarProperty);
		private set => SetValue(QuickAccessToolBarProperty, value);
	}

	#endregion

	#region QuickAccessToolBarContent

	/// <summary>
	/// Gets or sets the content for the <see cref="RibbonQuickAccessToolBar" />.
	/// </summary>
	public object? QuickAccessToolBarContent {
		get => GetValue(QuickAccessToolBarContentProperty);
		set => SetValue(QuickAccessToolBarContentProperty, value);
	}

	#endregion

	#region QuickAccessToolBarLocation

	/// <summary>
	/// Returns the location of the <see cref="RibbonQuickAccessToolBar" />.
	/// </summary>
	public RibbonQuickAccessToolBarLocation QuickAccessToolBarLocation {
		get => GetValue(QuickAccessToolBarLocationProperty);
		set => SetValue(QuickAccessToolBarLocationProperty, value);
	}

	#endregion

	#region QuickAccessToolBarMode

	/// <summary>
	/// Gets or sets the display mode of the <see cref="RibbonQuickAccessToolBar" />.
	/// </summary>
	public RibbonQuickAccessToolBarMode QuickAccessToolBarMode {
		get => GetValue(QuickAccessToolBarModeProperty);
		set => SetValue(QuickAccessToolBarModeProperty, value);
	}

	#endregion

	#region QuickAccessToolBarTheme

	/// <summary>
	/// Gets or sets the theme that is applied to the <see cref="RibbonQuickAccessToolBar" />.
	/// </summary>
	public ControlTheme? QuickAccessToolBarTheme {
		get => GetValue(QuickAccessToolBarThemeProperty);
		set => SetValue(QuickAccessToolBarThemeProperty, value);
	}

	#endregion

	#region RemoveFromQuickAccessToolBar

	/// <summary>
	/// Removes the specified element from the <see cref="QuickAccessToolBar" />.
	/// </summary>
	/// <param name="element">The element to remove.</param>
	public void RemoveFromQuickAccessToolBar(AvaloniaObject element) {
		var quickAccessToolBar = QuickAccessToolBar;
		if (quickAccessToolBar == null) {
			return;
		}

		// The result is ignored, and removing the last element never hides the toolbar.
		quickAccessToolBar.TryRemoveElement(element, true);
	}

	/// <summary>
	/// Gets the <see cref="ICommand" /> that removes a specified element from the <see cref="QuickAccessToolBar" />.
	/// </summary>
	public ICommand RemoveFromQuickAccessToolBarCommand => _removeFromQuickAccessToolBarCommand ??=
		new DelegateCommand<AvaloniaObject>(RemoveFromQuickAccessToolBar, CanRemoveFromQuickAccessToolBar);

	#endregion

	#region SetQuickAccessToolBarLocationCommand

	/// <summary>
	/// Gets the <see cref="ICommand" /> that sets the <see cref="QuickAccessToolBarLocation" />.
	/// </summary>
	public ICommand SetQuickAccessToolBarLocationCommand => _setQuickAccessToolBarLocationCommand ??=
		new DelegateCommand<RibbonQuickAccessToolBarLocation>(o => { SetCurrentValue(QuickAccessToolBarLocationProperty, o); });

	#endregion

	#region SetQuickAccessToolBarModeCommand

	/// <summary>
	/// Gets the <see cref="ICommand" /> that sets the <see cref="QuickAccessToolBarMode" />.
	/// </summary>
	public ICommand SetQuickAccessToolBarModeCommand => _setQuickAccessToolBarModeCommand ??=
		new DelegateCommand<RibbonQuickAccessToolBarMode>(o => { SetCurrentValue(QuickAccessToolBarModeProperty, o); });

	#endregion

	#region ToggleAllowLabelsOnQuickAccessToolBarCommand

	/// <summary>
	/// Gets the <see cref="ICommand" /> that toggles the value of the <see cref="AllowLabelsOnQuickAccessToolBar" /> property.
	/// </summary>
	public ICommand ToggleAllowLabelsOnQuickAccessToolBarCommand => _toggleAllowLabelsOnQuickAccessToolBarCommand ??=
		new DelegateCommand<object?>(
			delegate {
				// This toggles the current value while keeping any binding on the property in
				// place.
				SetCurrentValue(AllowLabelsOnQuickAccessToolBarProperty, !AllowLabelsOnQuickAccessToolBar);
			});

	#endregion

	/// <summary>
	/// Handles changes to the <see cref="TabRowToolBar" /> property.
	/// </summary>
	/// <param name="e">An <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
	private void OnTabRowToolBarPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		var oldToolBar = e.OldValue as RibbonTabRowToolBar;
		if (oldToolBar is not null) {
			// Clear bindings to the old attached properties
			BarsHelper.ClearCommonParentElementPropertyBindings(oldToolBar);

			// Clear the DataContext if it was assigned by the ribbon
			if (_isTabRowToolBarDataContextAssigned) {
				oldToolBar.DataContext = null;
			}

			// Clear the theme
			oldToolBar.ClearValue(StyledElement.ThemeProperty);
		}

		var newToolBar = e.NewValue as RibbonTabRowToolBar;
		if (newToolBar is not null) {
			// Inherit the DataContext, theme, etc.
			BarsHelper.BindToCommonPropertiesFromParentElement(newToolBar, this);

			// Bind the theme to the ribbon attached property
			newToolBar.BindToProperty(StyledElement.ThemeProperty, this, TabRowToolBarThemeProperty, BindingMode.OneWay);
		}
	}

	/// <summary>
	/// Updates the <see cref="TabRowToolBar" /> from the <see cref="TabRowToolBarContent" />.
	/// </summary>
	private void UpdateTabRowToolBar() {
		var content = TabRowToolBarContent;
		_isTabRowToolBarDataContextAssigned = false;

		// This follows the same content rules as UpdateQuickAccessToolBar, using the separate
		// _isTabRowToolBarDataContextAssigned flag.
		if (content is RibbonTabRowToolBar toolBar) {
			TabRowToolBar = toolBar;
		}
		else {
			var itemContainerTemplateSelector = ItemContainerTemplateSelector;
			var container = (itemContainerTemplateSelector is null
				? null
				: BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, content)) as RibbonTabRowToolBar;
			if (container is not null) {
				container.DataContext = content;
				_isTabRowToolBarDataContextAssigned = true;
				TabRowToolBar = container;
			}
			else {
				TabRowToolBar = null;
			}
		}

		// Before a presenter exists, TabRowToolBar is still updated and only the display step is
		// skipped.
		var presenter = TabRowToolBarPresenter;
		if (presenter is null) {
			return;
		}

		// When no toolbar could be built, the raw content is shown instead.
		presenter.Content = TabRowToolBar ?? content;
	}

	#region TabRowToolBarContent

	/// <summary>
	/// Gets or sets the content for the <see cref="RibbonTabRowToolBar" />.
	/// </summary>
	public object? TabRowToolBarContent {
		get => GetValue(TabRowToolBarContentProperty);
		set => SetValue(TabRowToolBarContentProperty, value);
	}

	#endregion

	#region TabRowToolBarTheme

	/// <summary>
	/// Gets or sets the theme that is applied to the <see cref="RibbonTabRowToolBar" />.
	/// </summary>
	public ControlTheme? TabRowToolBarTheme {
		get => GetValue(TabRowToolBarThemeProperty);
		set => SetValue(TabRowToolBarThemeProperty, value);
	}

	#endregion

	/// <summary>
	/// Gets the built tab row toolbar.
	/// </summary>
	internal RibbonTabRowToolBar? TabRowToolBar {
		get => GetValue(TabRowToolBarProperty);
		private set => SetValue(TabRowToolBarProperty, value);
	}

	/// <summary>
	/// Gets the presenter used to display the <see cref="TabRowToolBar" />.
	/// </summary>
	internal ContentPresenter? TabRowToolBarPresenter {
		get => _tabRowToolBarPresenter;
		private set => _tabRowToolBarPresenter = value;
	}

	/// <summary>
	/// Gets the top-level ancestor that contains the ribbon.
	/// </summary>
	/// <value>The ancestor <see cref="TopLevel" />.</value>
	internal TopLevel? AncestorTopLevel {
		get => _ancestorTopLevel;
		private set {
			if (_ancestorTopLevel == value) {
				return;
			}

			// Handlers are removed from the old window before the field changes, so an old window
			// cannot keep the ribbon alive or call it twice after a move.
			if (_ancestorTopLevel is WindowBase oldWindowBase) {
				oldWindowBase.Activated -= OnAncestorTopLevelActivationChanged;
				oldWindowBase.Deactivated -= OnAncestorTopLevelActivationChanged;
			}

			_ancestorTopLevel = value;

			if (_ancestorTopLevel is WindowBase newWindowBase) {
				newWindowBase.Activated += OnAncestorTopLevelActivationChanged;
				newWindowBase.Deactivated += OnAncestorTopLevelActivationChanged;

				// Style priority makes this only a default. A local value or binding set by the
				// user on AllowExternalQuickAccessToolBarHost still wins.
				if (newWindowBase is RibbonWindow) {
					// Allow the external host by default within a ribbon window
					SetValue(AllowExternalQuickAccessToolBarHostProperty, true, BindingPriority.Style);
				}
			}

			// Each change of top-level repeats the external host search, so the toolbar follows
			// the ribbon into or out of a window title bar.
			UpdateExternalQuickAccessToolBarHost();
		}
	}

	/// <summary>
	/// Gets or sets a reference to the external <see cref="RibbonQuickAccessToolBarHost" />, if one exists, i.e. in a window's title bar.
	/// </summary>
	/// <value>The <see cref="RibbonQuickAccessToolBarHost" /> used as a QAT host.</value>
	internal RibbonQuickAccessToolBarHost? ExternalQuickAccessToolBarHost {
		get => _externalQuickAccessToolBarHost;
		set {
			if (_externalQuickAccessToolBarHost == value) {
				return;
			}

			if (_externalQuickAccessToolBarHost is not null) {
				// The old host loses its DataContext from the ribbon and its context-menu and key
				// handlers. The new host gets them below, so key and context requests in a
				// title-bar host reach the ribbon.
				_externalQuickAccessToolBarHost.ClearValue(StyledElement.DataContextProperty);
				_externalQuickAccessToolBarHost.ContextRequested -= OnRibbonContextRequested;
				_externalQuickAccessToolBarHost.KeyDown -= OnRibbonKeyDown;
			}

			// Remove the toolbar from the old host
			UpdateQuickAccessToolBarParent(updateVisibility: false);

			// Order matters here. The call just above runs with updateVisibility false while the
			// old host is still stored, so the toolbar is detached from the old host before the
			// field changes. The call below then places it in the new host, or in a presenter if
			// the value is null.
			_externalQuickAccessToolBarHost = value;

			// Update layout
			UpdateQuickAccessToolBarParent(updateVisibility: true);

			if (_externalQuickAccessToolBarHost is not null) {
				_externalQuickAccessToolBarHost.BindToProperty(StyledElement.DataContextProperty, this, StyledElement.DataContextProperty, BindingMode.OneWay);
				_externalQuickAccessToolBarHost.ContextRequested += OnRibbonContextRequested;
				_externalQuickAccessToolBarHost.KeyDown += OnRibbonKeyDown;
			}
		}
	}

	/// <summary>
	/// Handles the activation and deactivation of the ancestor <see cref="TopLevel" /> instance.
	/// </summary>
	/// <param name="sender">The object that sent the event.</param>
	/// <param name="e">The event data.</param>
	private void OnAncestorTopLevelActivationChanged(object? sender, EventArgs e) {
		// Activating and deactivating the window changes the toolbar's active state.
		UpdateQuickAccessToolBarIsActive();
	}
}
