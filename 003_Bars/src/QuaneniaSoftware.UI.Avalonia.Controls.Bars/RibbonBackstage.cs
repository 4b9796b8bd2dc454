using System;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a Ribbon backstage which is displayed as a full width/height overlay over
	/// an entire window when the Ribbon's application menu is shown.
	/// </summary>
	[TemplatePart(Name = "PART_CloseButton", Type = typeof(RibbonBackstageCloseButton))]
	[TemplatePart(Name = "PART_SelectedContentHost", Type = typeof(ContentPresenter))]
	public class RibbonBackstage : TabControl, ICustomKeyboardNavigation
	{
		#region Fields

		/// <summary>
		/// isOpenChangedByAttachedVisualTree marks an open request made before the ribbon was
		/// attached, to be replayed on attach. hasAttachedOnLoaded marks that replay. The
		/// WithoutAnimation flag records that animation was switched off on the overlay host and
		/// must be restored.
		/// </summary>
		private DelegateCommand<object>     closeCommand;
		private Boolean                     hasAttachedOnLoaded;
		private Boolean                     isOpenChangedByAttachedVisualTree;
		private Boolean                     isOpenChangedByAttachedVisualTreeWithoutAnimation;
		private Ribbon                      ribbon;
		private RibbonBackstageOverlayHost? ribbonBackstageOverlayHost;
		private ContentPresenter?           selectedContentPresenter;

		/// <summary>Identifies the <see cref="CanClose"/> property.</summary>
		public static readonly StyledProperty<Boolean> CanCloseProperty = AvaloniaProperty.Register<RibbonBackstage, Boolean>(
			"CanClose",
			true);

		/// <summary>Identifies the <see cref="CanSelectFirstTabOnOpen"/> property.</summary>
		public static readonly StyledProperty<Boolean> CanSelectFirstTabOnOpenProperty = AvaloniaProperty.Register<RibbonBackstage, Boolean>(
			nameof(CanSelectFirstTabOnOpen),
			true);

		/// <summary>Identifies the <see cref="HeaderAlignment"/> attached property.</summary>
		public static readonly AttachedProperty<RibbonBackstageHeaderAlignment> HeaderAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, RibbonBackstageHeaderAlignment>(
			"HeaderAlignment",
			typeof(RibbonBackstage),
			RibbonBackstageHeaderAlignment.Top);

		/// <summary>Identifies the <see cref="HeaderBackground"/> property.</summary>
		public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty = AvaloniaProperty.Register<RibbonBackstage, IBrush?>(
			nameof(HeaderBackground));

		/// <summary>Identifies the <see cref="IsCloseButtonVisible"/> property.</summary>
		public static readonly StyledProperty<Boolean> IsCloseButtonVisibleProperty = AvaloniaProperty.Register<RibbonBackstage, Boolean>(
			nameof(IsCloseButtonVisible),
			false);

		/// <summary>Identifies the <see cref="IsOpen"/> property.</summary>
		public static readonly StyledProperty<Boolean> IsOpenProperty = AvaloniaProperty.Register<RibbonBackstage, Boolean>(
			nameof(IsOpen),
			false,
			defaultBindingMode: global::Avalonia.Data.BindingMode.TwoWay);

		/// <summary>Identifies the <see cref="IsOpenChanged"/> routed event.</summary>
		public static readonly RoutedEvent<RoutedEventArgs> IsOpenChangedEvent = RoutedEvent.Register<RibbonBackstage, RoutedEventArgs>(
			nameof(IsOpenChanged),
			RoutingStrategies.Bubble);

		/// <summary>Identifies the <see cref="MaxHeaderWidth"/> property.</summary>
		public static readonly StyledProperty<Double> MaxHeaderWidthProperty = AvaloniaProperty.Register<RibbonBackstage, Double>(
			nameof(MaxHeaderWidth),
			180.0);

		/// <summary>Identifies the <see cref="MinHeaderWidth"/> property.</summary>
		public static readonly StyledProperty<Double> MinHeaderWidthProperty = AvaloniaProperty.Register<RibbonBackstage, Double>(
			nameof(MinHeaderWidth),
			140.0);

		/// <summary>Identifies the <see cref="Ribbon"/> direct property.</summary>
		public static readonly DirectProperty<RibbonBackstage, Ribbon> RibbonProperty = AvaloniaProperty.RegisterDirect<RibbonBackstage, Ribbon>(
			nameof(Ribbon),
			(o) => o.Ribbon);

		private RibbonBackstageCloseButton? closeButton;

		#endregion

		/// <summary>
		/// Initializes static members of the <see cref="RibbonBackstage"/> class.
		/// </summary>
		/// <remarks>
		/// The static constructor is responsible for initializing any static fields, properties, and overridden metadata.
		/// </remarks>
		static RibbonBackstage()
		{
			// Set default values
			SelectingItemsControl.SelectionModeProperty.OverrideDefaultValue<RibbonBackstage>(SelectionMode.Single);

			// Register property callbacks
			IsOpenProperty.Changed.AddClassHandler<RibbonBackstage>((x, e) => x.ProcessIsOpenChange());
			// The Ribbon reference follows changes of the root bar control.
			BarControlService.RootBarControlProperty.Changed.AddClassHandler<RibbonBackstage>((x, b) => x.ResolveRibbon());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstage"/> class.
		/// </summary>
		public RibbonBackstage()
		{
			// Validate license for evaluation
			Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);

			this.ResolveRibbon();
		}

		#region ICustomKeyboardNavigation Members

		(Boolean handled, IInputElement? next) ICustomKeyboardNavigation.GetNext(IInputElement element, NavigationDirection direction)
		{
			// Reports the event as handled only when the helper found a next element.
			var e2 = KeyboardNavigationHelper.GetNext(element, direction, this);
			return (e2 != null, e2);
		}

		#endregion

		/// <summary>
		/// Occurs when the <see cref="IsOpen"/> property value is changed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> IsOpenChanged
		{
			add => this.AddHandler(IsOpenChangedEvent, value);
			remove => this.RemoveHandler(IsOpenChangedEvent, value);
		}

		/// <summary>
		/// Gets the <see cref="RibbonBackstageCloseButton"/> close button.
		/// </summary>
		/// <value>The <see cref="RibbonBackstageCloseButton"/> close button.</value>
		internal RibbonBackstageCloseButton? CloseButton
		{
			get => this.closeButton;
			private set => this.closeButton = value;
		}

		/// <summary>
		/// Closes the backstage.
		/// </summary>
		/// <param name="removeFromVisualTree">A value indicating whether to remove the <see cref="RibbonBackstageOverlayHost"/> from the visual tree.</param>
		internal void CloseInternal(Boolean removeFromVisualTree = false)
		{
			// Cancels any deferred open, so a later attach does not reopen a backstage that was
			// closed.
			this.isOpenChangedByAttachedVisualTree = false;

			// Hide the RibbonBackstageOverlayHost by removing from the TopLevel's OverlayDecorator
			if (this.ribbonBackstageOverlayHost != null)
			{
				// Restores animation on the host if the replayed open turned it off.
				if (this.isOpenChangedByAttachedVisualTreeWithoutAnimation)
				{
					this.isOpenChangedByAttachedVisualTreeWithoutAnimation = false;
					this.ribbonBackstageOverlayHost.ClearValue(ThemeProperties.IsAnimationEnabledProperty);
				}

				// Hiding is skipped when no top level can be resolved.
				var topLevel = this.GetTopLevelInternal();
				if (topLevel != null)
					WindowOverlayManager.Hide(topLevel, this.ribbonBackstageOverlayHost);
			}
		}

		/// <summary>
		/// Executes the <see cref="IInputElement.Focus"/> method of the selected tab item, if any.
		/// </summary>
		private void EnsureSelectedTabItemFocus()
		{
			var tabItem = this.SelectedTabItem;
			if (tabItem != null)
				tabItem.Focus();
		}

		/// <summary>
		/// Opens the backstage with a fly-out animation.
		/// </summary>
		internal void OpenInternal()
		{
			// Opening is deferred until the ribbon is attached, and throws if no top level exists
			// at that point. Any previous showing is closed before the shared overlay host is
			// shown again.
			var ribbon = this.Ribbon;
			if ((ribbon == null) ||
				!ribbon.IsAttachedToVisualTree())
			{
				// Defer logic until attached to visual tree
				this.isOpenChangedByAttachedVisualTree = true;
				return;
			}

			// Resolve the top-level
			var topLevel = this.GetTopLevelInternal();
			if (topLevel == null)
				throw new InvalidOperationException("Backstage cannot be shown when TopLevel cannot be resolved.");

			// Hide if necessary
			this.CloseInternal(true);

			// Create the RibbonBackstageOverlayHost if needed
			this.ribbonBackstageOverlayHost ??= new RibbonBackstageOverlayHost(this);

			// A replayed open is shown without animation. The flag lets CloseInternal clear that
			// override later.
			if (this.hasAttachedOnLoaded)
			{
				this.hasAttachedOnLoaded                          = false;
				this.isOpenChangedByAttachedVisualTreeWithoutAnimation = true;
				ThemeProperties.SetIsAnimationEnabled(this.ribbonBackstageOverlayHost, false);
			}

			// Show the RibbonBackstageOverlayHost by adding to the TopLevel's OverlayDecorator
			WindowOverlayManager.Show(topLevel, this.ribbonBackstageOverlayHost);

			// Binds IsCloseButtonVisible to CanClose on each open.
			this[!IsCloseButtonVisibleProperty] = this[!CanCloseProperty];
		}

		/// <summary>
		/// Called when the <see cref="IsOpen"/> property has changed.
		/// </summary>
		internal void ProcessIsOpenChange()
		{
			// After the overlay state changes, the quick access toolbar re-coerces its visibility,
			// because ShouldHideQuickAccessToolBarWhenOpen affects it. IsOpenChanged is raised
			// even when the open was deferred.
			if (this.IsOpen)
				this.OpenInternal();
			else
				this.CloseInternal();

			var ribbon = this.Ribbon;
			if (ribbon != null)
			{
				var quickAccessToolBar = ribbon.QuickAccessToolBar;
				if (quickAccessToolBar != null)
					quickAccessToolBar.CoerceIsVisible();
			}

			this.OnIsOpenChanged(new RoutedEventArgs(IsOpenChangedEvent, this));
		}

		/// <summary>
		/// Ensures that selection indicates a valid tab that can be selected, clears it, or
		/// leaves it as it is depending on values of <see cref="CanSelectFirstTabOnOpen"/>
		/// and <see cref="SelectingItemsControl.SelectedIndex"/> properties, and then focuses the selected tab.
		/// </summary>
		private void SyncSelection()
		{
			// A selection is valid only if its container is a RibbonBackstageTabItem.
			var hasValidSelection = (this.SelectedIndex != -1) &&
				(this.ContainerFromIndex(this.SelectedIndex) is RibbonBackstageTabItem);

			// If the selection is not valid or first tab should be selected on open, select the first one
			// that is visible and enabled.
			if (!hasValidSelection || this.CanSelectFirstTabOnOpen)
			{
				// If no tab is both visible and enabled, the selection is cleared to -1, and the
				// focus step below then does nothing.
				Boolean selectionDone = this.SelectFirstEnabledAndVisibleTabItem();
				if (!selectionDone)
					this.SelectedIndex = -1;
			}

			this.EnsureSelectedTabItemFocus();
		}

		/// <summary>
		/// Sets up entire <see cref="Ribbon"/> property according to the relevant ancestor
		/// <see cref="BarControlService.RootBarControlProperty"/>.
		/// </summary>
		private void ResolveRibbon()
			=> this.Ribbon = BarControlService.GetRootBarControl(this) as Ribbon;

		/// <summary>
		/// Returns the <see cref="TopLevel"/> that contains this <see cref="RibbonBackstage"/>.
		/// </summary>
		/// <returns>The resolved <see cref="TopLevel"/>.</returns>
		private TopLevel? GetTopLevelInternal()
			=> TopLevel.GetTopLevel(this.Ribbon);

		/// <summary>
		/// Gets the <see cref="ContentPresenter"/> that hosts the currently selected
		/// <see cref="RibbonBackstageTabItem"/>.
		/// </summary>
		/// <value>The <see cref="ContentPresenter"/> object that hosts the currently
		/// selected <see cref="RibbonBackstageTabItem"/>.</value>
		internal ContentPresenter? SelectedContentPresenter
		{
			get => this.selectedContentPresenter;
			set
			{
				if (this.selectedContentPresenter != value)
				{
					this.selectedContentPresenter = value;

					// The new presenter becomes a key tip boundary. A replaced presenter keeps the
					// value it was given.
					if (this.selectedContentPresenter != null)
						KeyTipService.SetIsKeyTipBoundary(this.selectedContentPresenter, true);
				}
			}
		}

		/// <summary>
		/// Gets the currently selected <see cref="RibbonBackstageTabItem"/> object.
		/// </summary>
		/// <value>The currently selected <see cref="RibbonBackstageTabItem"/> object.</value>
		internal RibbonBackstageTabItem? SelectedTabItem
		{
			get {
				var selectedIndex = this.SelectedIndex;
				// Null when the index is out of range or the container is not a
				// RibbonBackstageTabItem.
				if ((selectedIndex < 0) ||
					(selectedIndex >= this.Items.Count))
					return null;

				return this.ContainerFromIndex(selectedIndex) as RibbonBackstageTabItem;
			}
		}

		/// <summary>
		/// Selects first enabled tab item.
		/// </summary>
		/// <returns>True if selection was successfully changed; otherwise false.</returns>
		private Boolean SelectFirstEnabledAndVisibleTabItem()
		{
			// Loop through forward looking for a TabItem that is visible and enabled.
			for (int i = 0; i < this.Items.Count; i++)
			{
				// If container can't be found, simply skip it.
				if (!(this.ContainerFromIndex(i) is RibbonBackstageTabItem tabItem))
					continue;

				// When valid TabItem is found, select it.
				if (tabItem.IsVisible &&
					tabItem.IsEnabled)
				{
					// Items without a realized container are skipped, so an earlier item can be
					// passed over.
					this.SelectedIndex = i;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets a value indicating whether the quick access toolbar should be hidden while the backstage is open.
		/// </summary>
		/// <value><c>true</c> if the quick access toolbar should be hidden; otherwise, <c>false</c>.</value>
		internal Boolean ShouldHideQuickAccessToolBarWhenOpen
			=> this.IsCloseButtonVisible;

		/// <summary>
		/// Gets or sets a value indicating whether the backstage can be closed.
		/// </summary>
		/// <value><c>true</c> if the backstage can be closed; otherwise, <c>false</c>.</value>
		public Boolean CanClose
		{
			get => this.GetValue(CanCloseProperty);
			set => this.SetValue(CanCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the first enabled and visible tab is selected when the backstage opens.
		/// </summary>
		/// <value><c>true</c> if the first tab is selected on open; otherwise, <c>false</c>.</value>
		public Boolean CanSelectFirstTabOnOpen
		{
			get => this.GetValue(CanSelectFirstTabOnOpenProperty);
			set => this.SetValue(CanSelectFirstTabOnOpenProperty, value);
		}

		/// <inheritdoc cref="ItemsControl.ClearContainerForItemOverride(Control)"/>
		protected override void ClearContainerForItemOverride(Control container)
		{
			BarsHelper.ClearCommonParentElementPropertyBindings(container);

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Gets the <see cref="ICommand"/> that, when raised, hides this <see cref="RibbonBackstage"/>.
		/// </summary>
		/// <value>The <see cref="ICommand"/> that, when raised, hides this <see cref="RibbonBackstage"/>.</value>
		public ICommand CloseCommand
			=> this.closeCommand ??= new DelegateCommand<object>((_) => this.IsOpen = false);

		/// <inheritdoc cref="ItemsControl.CreateContainerForItemOverride(Object, Int32, Object)"/>
		protected override Control CreateContainerForItemOverride(Object? item, Int32 index, Object? recycleKey)
		{
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			Control? result = itemContainerTemplateSelector != null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null;
			result ??= new RibbonBackstageTabItem();

			return result;
		}

		/// <summary>
		/// Gets the header alignment for the specified element.
		/// </summary>
		/// <param name="obj">The element from which to read the attached property.</param>
		/// <returns>The property value for the element.</returns>
		public static RibbonBackstageHeaderAlignment GetHeaderAlignment(AvaloniaObject obj)
			=> obj.GetValue(HeaderAlignmentProperty);

		/// <summary>
		/// Sets the header alignment for the specified element.
		/// </summary>
		/// <param name="obj">The element to which to attach the attached property.</param>
		/// <param name="value">The property value to set.</param>
		public static void SetHeaderAlignment(AvaloniaObject obj, RibbonBackstageHeaderAlignment value)
			=> obj.SetValue(HeaderAlignmentProperty, value);

		/// <summary>
		/// Gets or sets a brush that decorates the area containing header items.
		/// </summary>
		/// <value>An <see cref="IBrush"/> that decorates the area containing header items.</value>
		public IBrush? HeaderBackground
		{
			get => this.GetValue(HeaderBackgroundProperty);
			set => this.SetValue(HeaderBackgroundProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether the close button is visible.
		/// </summary>
		/// <value><c>true</c> if the close button is visible; otherwise, <c>false</c>.</value>
		public Boolean IsCloseButtonVisible
		{
			get => this.GetValue(IsCloseButtonVisibleProperty);
			private set => this.SetValue(IsCloseButtonVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the backstage is opened.
		/// </summary>
		/// <value><c>true</c> if the backstage is opened; otherwise, <c>false</c>.</value>
		public Boolean IsOpen
		{
			get => this.GetValue(IsOpenProperty);
			set => this.SetValue(IsOpenProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum width of the header area.
		/// </summary>
		/// <value>The maximum width of the header area.</value>
		public Double MaxHeaderWidth
		{
			get => this.GetValue(MaxHeaderWidthProperty);
			set => this.SetValue(MaxHeaderWidthProperty, value);
		}

		/// <summary>
		/// Gets or sets the mininum width of the header area.
		/// </summary>
		/// <value>The mininum width of the header area.</value>
		public Double MinHeaderWidth
		{
			get => this.GetValue(MinHeaderWidthProperty);
			set => this.SetValue(MinHeaderWidthProperty, value);
		}

		/// <inheritdoc cref="ItemsControl.NeedsContainerOverride" />
		protected override Boolean NeedsContainerOverride(Object? item, Int32 index, out Object? recycleKey)
		{
			if (item is Visual)
			{
				recycleKey = null;
				return false;
			}

			recycleKey = DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// Called when the visual tree is constructed by the templating engine.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			// Find returns null for a missing part, so both parts are optional.
			this.SelectedContentPresenter = e.NameScope.Find<ContentPresenter>("PART_SelectedContentHost");
			this.CloseButton = e.NameScope.Find< RibbonBackstageCloseButton>("PART_CloseButton");
		}

		/// <inheritdoc />
		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);
			this.ResolveRibbon();

			// Replays an open that was requested before attach, and marks it so that it shows
			// without animation.
			if (this.isOpenChangedByAttachedVisualTree)
			{
				this.isOpenChangedByAttachedVisualTree = false;
				this.hasAttachedOnLoaded = true;
				this.OpenInternal();
			}
		}

		/// <summary>
		/// Creates the <see cref="RibbonBackstageAutomationPeer"/> for this <see cref="RibbonBackstage"/>.
		/// </summary>
		/// <returns>A <see cref="RibbonBackstageAutomationPeer"/> for this <see cref="RibbonBackstage"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new RibbonBackstageAutomationPeer(this);

		/// <summary>
		/// Called before the <see cref="IsOpenChanged"/> event is raised.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the arguments for the event.</param>
		protected virtual void OnIsOpenChanged(RoutedEventArgs e)
			=> base.RaiseEvent(e);

		/// <inheritdoc cref="Control.OnLoaded" />
		protected override void OnLoaded(RoutedEventArgs e)
		{
			base.OnLoaded(e);
			// Selection and focus are synced on load only while the backstage is open.
			if (this.IsOpen)
				this.SyncSelection();
		}

		/// <summary>
		/// Invoked immediately before the <see cref="InputElement.PointerPressed"/> event is raised.
		/// </summary>
		/// <param name="e">A <see cref="PointerPressedEventArgs"/> that contains the arguments for the event.</param>
		/// <remarks>
		/// This override disallows selecting inactive (visually empty) contents
		/// as active item by pointer press.
		/// </remarks>
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
		}

		/// <summary>
		/// Invoked immediately before the <see cref="InputElement.PointerReleased"/> event is raised.
		/// </summary>
		/// <param name="e">A <see cref="PointerReleasedEventArgs"/> that contains the arguments for the event.</param>
		/// <remarks>
		/// This override disallows selecting inactive (visually empty) contents
		/// as active item by pointer release.
		/// </remarks>
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
		}

		/// <summary>
		/// Called when the <see cref="AvaloniaObject.PropertyChanged"/> event is raised on this object or another object to which it is attached.
		/// </summary>
		/// <param name="change">The event args.</param>
		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
		{
			// Ensure when a RibbonBackstageTabItem is tabbed to that the tab control header has keyboard focus
			if (change.Property == KeyboardNavigation.TabOnceActiveElementProperty)
			{
				// Changes of TabOnceActiveElementProperty to anything other than a
				// RibbonBackstageTabItem are withheld from the base class.
				if (!(change.NewValue is RibbonBackstageTabItem))
					return;
			}

			base.OnPropertyChanged(change);
		}

		/// <summary>
		/// Prepare specified container to display the specified item.
		/// </summary>
		/// <param name="container">The control which will serve as container for the item that will be shown.</param>
		/// <param name="item">The item that will be shown in the specified container.</param>
		/// <param name="index">The index of the item for which container is needed.</param>
		protected override void PrepareContainerForItemOverride(Control container, Object? item, Int32 index)
		{
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Gets the Ribbon.
		/// </summary>
		/// <value>The Ribbon to which this object is applied.</value>
		public Ribbon? Ribbon
		{
			get => this.ribbon;
			// SetAndRaise raises the RibbonProperty change only when the reference actually
			// changes.
			private set => this.SetAndRaise(RibbonProperty, ref this.ribbon, value);
		}
	}
}
