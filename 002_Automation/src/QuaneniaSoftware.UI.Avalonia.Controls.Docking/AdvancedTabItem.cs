namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
	using System;
	using System.Collections;
	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Metadata;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Controls.Templates;
	using global::Avalonia.Data;
	using global::Avalonia.Input;
	using global::Avalonia.Interactivity;
	using global::Avalonia.Layout;
	using global::Avalonia.Markup.Xaml.Templates;
	using global::Avalonia.Media;
	using global::Avalonia.Metadata;
	using global::Avalonia.Styling;
	using global::Avalonia.VisualTree;
	using QuaneniaSoftware.Internal;
	using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
	using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
	using QuaneniaSoftware.UI.Avalonia.Input;
	using QuaneniaSoftware.Logging;
	using QuaneniaSoftware.UI.Avalonia.Animation;
	using ICommand = System.Windows.Input.ICommand;

	/// <summary>
	/// Represents a tab item that provides an advanced visualization with support for close buttons, icons, layout controls, and visual highlighting.
	/// </summary>
	[PseudoClasses(":active", ":pinned", ":preview")]
	[TemplatePart(Name = "PART_TabChrome", Type = typeof(TabItemBorder))]
	public partial class AdvancedTabItem : TabItem
	{
		/// <summary>Identifies the <see cref="AreEmbeddedButtonsAlwaysVisible"/> property.</summary>
		public static readonly StyledProperty<bool> AreEmbeddedButtonsAlwaysVisibleProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(AreEmbeddedButtonsAlwaysVisible), false);
		/// <summary>Identifies the <see cref="BackgroundActiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BackgroundActiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundActiveSelected));
		/// <summary>Identifies the <see cref="BackgroundInactiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BackgroundInactiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundInactiveSelected));
		/// <summary>Identifies the <see cref="BackgroundPointerOver"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BackgroundPointerOverProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPointerOver));
		/// <summary>Identifies the <see cref="BackgroundPreview"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BackgroundPreviewProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPreview));
		/// <summary>Identifies the <see cref="BackgroundPreviewActiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BackgroundPreviewActiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPreviewActiveSelected));
		/// <summary>Identifies the <see cref="BackgroundPreviewPointerOver"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BackgroundPreviewPointerOverProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPreviewPointerOver));
		/// <summary>Identifies the <see cref="BorderBrushActiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BorderBrushActiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushActiveSelected));
		/// <summary>Identifies the <see cref="BorderBrushInactiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BorderBrushInactiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushInactiveSelected));
		/// <summary>Identifies the <see cref="BorderBrushPointerOver"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BorderBrushPointerOverProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPointerOver));
		/// <summary>Identifies the <see cref="BorderBrushPreview"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BorderBrushPreviewProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPreview));
		/// <summary>Identifies the <see cref="BorderBrushPreviewActiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BorderBrushPreviewActiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPreviewActiveSelected));
		/// <summary>Identifies the <see cref="BorderBrushPreviewPointerOver"/> property.</summary>
		public static readonly StyledProperty<IBrush?> BorderBrushPreviewPointerOverProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPreviewPointerOver));
		/// <summary>Identifies the <see cref="CanClose"/> property.</summary>
		public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanClose));
		/// <summary>Identifies the <see cref="CanHighlightOnPointerOverWhenInactive"/> property.</summary>
		public static readonly StyledProperty<bool> CanHighlightOnPointerOverWhenInactiveProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanHighlightOnPointerOverWhenInactive));
		/// <summary>Identifies the <see cref="CanPin"/> property.</summary>
		public static readonly StyledProperty<bool> CanPinProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanPin));
		/// <summary>Identifies the <see cref="CanPromote"/> property.</summary>
		public static readonly StyledProperty<bool> CanPromoteProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanPromote), true);
		/// <summary>Identifies the <see cref="CloseButtonContentTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> CloseButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(CloseButtonContentTemplate));
		/// <summary>Identifies the <see cref="ContextContent"/> property.</summary>
		public static readonly StyledProperty<object?> ContextContentProperty = AvaloniaProperty.Register<AdvancedTabItem, object?>(nameof(ContextContent));
		/// <summary>Identifies the <see cref="ContextContentTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> ContextContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(ContextContentTemplate), new DataTemplate());
		/// <summary>
		/// Internal only, with no public wrapper, so it is set and read from inside this assembly.
		/// </summary>
		internal static readonly StyledProperty<int> DragSortOrderProperty = AvaloniaProperty.Register<AdvancedTabItem, int>(nameof(DragSortOrder));
		/// <summary>Identifies the <see cref="EffectiveBackground"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, IBrush?> EffectiveBackgroundProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, IBrush?>(nameof(EffectiveBackground), o => o.EffectiveBackground);
		/// <summary>Identifies the <see cref="EffectiveBorderBrush"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, IBrush?> EffectiveBorderBrushProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, IBrush?>(nameof(EffectiveBorderBrush), o => o.EffectiveBorderBrush);
		/// <summary>Identifies the <see cref="EmbeddedButtonTheme"/> property.</summary>
		public static readonly StyledProperty<ControlTheme?> EmbeddedButtonThemeProperty = AvaloniaProperty.Register<AdvancedTabItem, ControlTheme?>(nameof(EmbeddedButtonTheme));
		/// <summary>Identifies the <see cref="FarSlantExtent"/> property.</summary>
		public static readonly StyledProperty<double> FarSlantExtentProperty = AvaloniaProperty.Register<AdvancedTabItem, double>(nameof(FarSlantExtent));
		/// <summary>Identifies the <see cref="FlashColor"/> property.</summary>
		public static readonly StyledProperty<Color> FlashColorProperty = AvaloniaProperty.Register<AdvancedTabItem, Color>(nameof(FlashColor), Color.FromArgb(128, 255, 160, 0));
		/// <summary>Identifies the <see cref="FlashMode"/> property.</summary>
		public static readonly StyledProperty<TabFlashMode> FlashModeProperty = AvaloniaProperty.Register<AdvancedTabItem, TabFlashMode>(nameof(FlashMode), TabFlashMode.None);
		/// <summary>Identifies the <see cref="ForegroundActiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> ForegroundActiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundActiveSelected));
		/// <summary>Identifies the <see cref="ForegroundInactiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> ForegroundInactiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundInactiveSelected));
		/// <summary>Identifies the <see cref="ForegroundPointerOver"/> property.</summary>
		public static readonly StyledProperty<IBrush?> ForegroundPointerOverProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPointerOver));
		/// <summary>Identifies the <see cref="ForegroundPreview"/> property.</summary>
		public static readonly StyledProperty<IBrush?> ForegroundPreviewProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPreview));
		/// <summary>Identifies the <see cref="ForegroundPreviewActiveSelected"/> property.</summary>
		public static readonly StyledProperty<IBrush?> ForegroundPreviewActiveSelectedProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPreviewActiveSelected));
		/// <summary>Identifies the <see cref="ForegroundPreviewPointerOver"/> property.</summary>
		public static readonly StyledProperty<IBrush?> ForegroundPreviewPointerOverProperty = AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPreviewPointerOver));
		/// <summary>Identifies the <see cref="HasCloseButton"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, bool> HasCloseButtonProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(HasCloseButton), o => o.HasCloseButton);
		/// <summary>Identifies the <see cref="HasToggleLayoutKindButton"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, bool> HasToggleLayoutKindButtonProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(HasToggleLayoutKindButton), o => o.HasToggleLayoutKindButton);
		/// <summary>Identifies the <see cref="HighlightKind"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, TabHighlightKind> HighlightKindProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, TabHighlightKind>(nameof(HighlightKind), o => o.HighlightKind, unsetValue: TabHighlightKind.None);
		/// <summary>Identifies the <see cref="Icon"/> property.</summary>
		public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<AdvancedTabItem, object?>(nameof(Icon));
		/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(IconTemplate));
		/// <summary>Identifies the <see cref="IsCloseButtonVisible"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, bool> IsCloseButtonVisibleProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(IsCloseButtonVisible), o => o.IsCloseButtonVisible);
		/// <summary>Identifies the <see cref="IsContentHorizontal"/> property.</summary>
		public static readonly StyledProperty<bool> IsContentHorizontalProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsContentHorizontal), true);
		/// <summary>Identifies the <see cref="IsIconVisible"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, bool> IsIconVisibleProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(IsIconVisible), o => o.IsIconVisible);
		/// <summary>Identifies the <see cref="IsLoadAnimationEnabled"/> property.</summary>
		public static readonly StyledProperty<bool> IsLoadAnimationEnabledProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsLoadAnimationEnabled));
		/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
		public static readonly StyledProperty<bool> IsReadOnlyProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsReadOnly));
		/// <summary>Identifies the <see cref="IsToggleLayoutKindButtonVisible"/> property.</summary>
		public static readonly DirectProperty<AdvancedTabItem, bool> IsToggleLayoutKindButtonVisibleProperty = AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(IsToggleLayoutKindButtonVisible), o => o.IsToggleLayoutKindButtonVisible);
		/// <summary>Identifies the <see cref="LayoutKind"/> property.</summary>
		public static readonly StyledProperty<TabLayoutKind> LayoutKindProperty = AvaloniaProperty.Register<AdvancedTabItem, TabLayoutKind>(nameof(LayoutKind), TabLayoutKind.Normal);
		/// <summary>Identifies the <see cref="NearSlantExtent"/> property.</summary>
		public static readonly StyledProperty<double> NearSlantExtentProperty = AvaloniaProperty.Register<AdvancedTabItem, double>(nameof(NearSlantExtent));
		/// <summary>Identifies the <see cref="PinButtonContentTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> PinButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(PinButtonContentTemplate));
		/// <summary>Identifies the <see cref="PromoteButtonContentTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> PromoteButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(PromoteButtonContentTemplate));
		/// <summary>Identifies the <see cref="ReadOnlyContextContentTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> ReadOnlyContextContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(ReadOnlyContextContentTemplate));
		/// <summary>Identifies the <see cref="TintColor"/> property.</summary>
		public static readonly StyledProperty<Color> TintColorProperty = AvaloniaProperty.Register<AdvancedTabItem, Color>(nameof(TintColor), Colors.Transparent);
		/// <summary>Identifies the <see cref="UnpinButtonContentTemplate"/> property.</summary>
		public static readonly StyledProperty<IDataTemplate?> UnpinButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(UnpinButtonContentTemplate));

		internal readonly SyncGate dragGate = new SyncGate();
		internal readonly SyncGate tabGate = new SyncGate();
		private bool isLayoutSuspended;
		private static readonly QuaneniaSoftware.Logging.Logger log = LoggerFactory.DefaultInstance.CreateLogger<AdvancedTabItem>();
		/// <summary>
		/// Created on first use of CloseCommand and then reused.
		/// </summary>
		private QuaneniaSoftware.UI.Avalonia.Input.DelegateCommand<object> closeCommand;
		private IBrush? effectiveBackground;
		private IBrush? effectiveBorderBrush;
		private bool hasCloseButton;
		private bool hasToggleLayoutKindButton;
		private TabHighlightKind highlightKind;
		private bool isCloseButtonVisible;
		private bool isIconVisible;
		private bool isToggleLayoutKindButtonVisible;
		/// <summary>
		/// Holding the focus target weakly keeps the tab from keeping an element alive after it
		/// leaves the content.
		/// </summary>
		private WeakReference<IInputElement>? focusTargetRef;
		private TabItemBorder? tabChrome;
		/// <summary>
		/// Starting at construction time means a DragOver with no earlier DragEnter measures its
		/// 500 ms from when the item was created.
		/// </summary>
		private DateTime dragEnterTime = DateTime.Now;
		/// <summary>
		/// Created on first use of ToggleLayoutKindCommand and then reused.
		/// </summary>
		private QuaneniaSoftware.UI.Avalonia.Input.DelegateCommand<object> toggleLayoutKindCommand;

		static AdvancedTabItem()
		{
			// These class handlers are registered once for the type and apply to every instance.
			AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.RefreshEmbeddedButtons());
			AdvancedTabItem.CanCloseProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.UpdateCloseButton());
			AdvancedTabItem.CanPinProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.UpdateToggleLayoutKindButton());
			AdvancedTabItem.CanPromoteProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.UpdateToggleLayoutKindButton());
			// Watching content changes keeps the focus-tracking subscription on the current
			// content.
			ContentControl.ContentProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.ProcessContentChanged(e));
			// The close and toggle buttons are visible only while highlighted, so a change in
			// highlight refreshes both.
			AdvancedTabItem.HighlightKindProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.RefreshButtonsForHighlight());
			AdvancedTabItem.IconProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.UpdateIconVisibility());
			AdvancedTabItem.IsLoadAnimationEnabledProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.UpdateLoadOpacity());
			// Pointer-over is one of the inputs to the highlight, so it is recomputed when
			// pointer-over changes.
			InputElement.IsPointerOverProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.UpdateHighlightKind());
			TabItem.IsSelectedProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.ProcessIsSelectedChanged());
			AdvancedTabItem.LayoutKindProperty.Changed.AddClassHandler<AdvancedTabItem>((item, e) => item.ProcessLayoutKindChanged());
			// Direct and Bubble routing lets the handlers run for drags over the tab's own
			// descendants as well as over the tab.
			DragDrop.DragEnterEvent.AddClassHandler<AdvancedTabItem>((item, e) => item.ProcessDragEnter(e), RoutingStrategies.Direct | RoutingStrategies.Bubble);
			DragDrop.DragOverEvent.AddClassHandler<AdvancedTabItem>((item, e) => item.ProcessDragOver(e), RoutingStrategies.Direct | RoutingStrategies.Bubble);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvancedTabItem"/> class.
		/// </summary>
		public AdvancedTabItem()
		{
			// Loaded runs the one-time fade and records the first focus target.
			this.Loaded += this.ProcessLoaded;
			this.ContextRequested += this.ProcessContextRequested;
			// Sets the pseudo classes from the default LayoutKind before any property change has
			// run.
			this.UpdatePseudoClasses();
			// Drops must be allowed on the tab, or it would get no drag events to time the hover
			// select.
			DragDrop.SetAllowDrop(this, true);
		}

		internal int DragSortOrder
		{
			get => this.GetValue(AdvancedTabItem.DragSortOrderProperty);
			set => this.SetValue(AdvancedTabItem.DragSortOrderProperty, value);
		}

		internal bool HasVisibleBackground()
		{
			var background = this.GetTabChrome()?.Background;
			// A solid color brush counts as visible only when its alpha is above zero. For
			// example, a brush with alpha 0 returns false and one with alpha 1 returns true. Any
			// other non-null brush, such as a gradient, always counts as visible, and a missing
			// chrome or null background counts as not visible.
			return ((background is ISolidColorBrush solidColorBrush) ? solidColorBrush.Color.A > 0 : background != null);
		}

		private void InvalidateParentArrange()
		{
			// There is no parent to re-arrange while the item is outside the visual tree.
			if (!(this.GetVisualParent<Layoutable>() is Layoutable visualParent))
				return;

			visualParent.InvalidateArrange();
		}

		internal bool GetLayoutSuspended() =>
			this.isLayoutSuspended;

		internal void SetLayoutSuspended(bool value) =>
			this.isLayoutSuspended = value;

		internal IInputElement? GetFocusTarget()
		{
			// The target is held weakly, so it may have been collected. In that case the dead
			// reference is dropped and null is returned.
			if ((this.focusTargetRef is not null) && this.focusTargetRef.TryGetTarget(out var target))
				return target;

			this.focusTargetRef = null;
			return null;
		}

		internal void SetFocusTarget(IInputElement? value) =>
			this.focusTargetRef = value == null ? null : new WeakReference<IInputElement>(value);

		internal void RequestHighlightUpdate()
		{
			this.UpdateHighlightKind();
		}

		/// <summary>
		/// Always-visible embedded buttons affect the visibility of both the close and the toggle
		/// button.
		/// </summary>
		private void RefreshEmbeddedButtons()
		{
			this.UpdateCloseButton();
			this.UpdateToggleLayoutKindButton();
		}

		/// <summary>
		/// Only the loss of keyboard focus within the content triggers a capture. Gaining focus is
		/// ignored.
		/// </summary>
		private void ProcessKeyboardFocusWithinChanged(bool e)
		{
			if (e)
				return;

			this.CaptureFocusTarget();
		}

		private void ProcessContentElementPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			// Of all property changes on the content, only keyboard focus within is of interest
			// here.
			if (e.Property != InputElement.IsKeyboardFocusWithinProperty)
				return;
			
			this.ProcessKeyboardFocusWithinChanged(e.GetNewValue<bool>());
		}

		private void ProcessContentChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// The old content is unsubscribed before the new one is hooked, so only the current
			// content reports focus changes. Content that is not an AvaloniaObject, such as a
			// plain data object, is not watched.
			if (e.OldValue is AvaloniaObject oldValue)
				oldValue.PropertyChanged -= this.ProcessContentElementPropertyChanged;

			if (!(e.NewValue is AvaloniaObject newValue))
				return;

			newValue.PropertyChanged += this.ProcessContentElementPropertyChanged;
		}

		private void ProcessContextRequested(object? sender, ContextRequestedEventArgs e)
		{
			// A request already handled by something inside the tab keeps its own menu and does
			// not open the tab menu.
			if (e.Handled)
				return;

			var advancedTabControl = this.GetOwnerTabControl();
			// No tab menu opens without an owner or while the item is hidden.
			if ((advancedTabControl is null) || !this.IsVisible)
				return;

			Point? element;
			// TryGetPosition fails for requests that come without a pointer position. The menu
			// then receives a null point instead of a location.
			if (e.TryGetPosition(advancedTabControl, out var point))
				element = new Point?(point);
			else
				element = new Point?();

			// Marked handled before showing the menu so ancestors don't open their own menu for
			// the same request.
			e.Handled = true;
			advancedTabControl.ShowTabContextMenu(this, element);
		}

		private void ProcessDragEnter(DragEventArgs e)
		{
			// The tab itself never accepts a drop. It only takes drag events to time the hover for
			// selection, and marking them handled stops other handlers that skip handled events
			// from seeing them.
			e.DragEffects = DragDropEffects.None;
			e.Handled = true;
			this.dragEnterTime = DateTime.Now;
		}

		private void ProcessDragOver(DragEventArgs e)
		{
			// A tab is selected by a drag only after the pointer has stayed over it for at least
			// 500 ms since the last DragEnter. It also must not already be selected, and the owner
			// must allow selection on drag over. For example, entering at 0 ms means no selection
			// at 300 ms, and selection on the first DragOver at or after 500 ms.
			if (!e.Handled && !this.IsSelected && (DateTime.Now.Subtract(this.dragEnterTime).TotalMilliseconds >= 500.0))
			{
				AdvancedTabControl? advancedTabControl = this.GetOwnerTabControl();
				if ((advancedTabControl != null) && advancedTabControl.CanTabsSelectOnDragOver)
					this.IsSelected = true;
			}

			// This runs even when the item was not selected, so every DragOver on the tab reports
			// no drop effect.
			e.DragEffects = DragDropEffects.None;
			e.Handled = true;
		}

		private void RefreshButtonsForHighlight()
		{
			this.UpdateCloseButton();
			this.UpdateToggleLayoutKindButton();
		}

		/// <summary>
		/// Fades the tab item in after it was added.
		/// </summary>
		private void PlayLoadAnimation() =>
			ControlAnimator.RunFadeAnimation(this, AnimationSettings.Instance.StandardEnterDuration, true, false, false, 0d, 1d);

		private void UpdateLoadOpacity()
		{
			// Before the first load with the animation enabled, opacity starts at 0 so the fade
			// begins from invisible. In every other case opacity is 1.
			this.Opacity = !this.IsLoaded && this.IsLoadAnimationEnabled ? 0.0 : 1.0;
		}

		/// <summary>
		/// A change in selection can alter the tab's size and highlight. The parent is asked to
		/// re-arrange, and the owner runs a layout pass at once.
		/// </summary>
		private void ProcessIsSelectedChanged()
		{
			this.UpdateHighlightKind();
			this.InvalidateParentArrange();
			if (!(this.GetOwnerTabControl() is AdvancedTabControl advancedTabControl))
				return;

			advancedTabControl.UpdateLayout();
		}

		private void ProcessLayoutKindChanged()
		{
			// The layout kind feeds the highlight, the toggle button rule and the pseudo classes,
			// so all three are refreshed before the parent re-arranges.
			this.UpdateHighlightKind();
			this.UpdateToggleLayoutKindButton();
			this.InvalidateParentArrange();
			// The tab is brought into view only when it is selected, and only after the layout
			// pass so its new position is used.
			AdvancedTabControl? advancedTabControl = this.GetOwnerTabControl();
			if ((advancedTabControl == null) || !this.IsSelected)
				return;

			advancedTabControl.UpdateLayout();
			advancedTabControl.BringTabIntoView(this);
		}

		private void ProcessLoaded(object? sender, RoutedEventArgs e)
		{
			// The fade is skipped when the owner has animations turned off. With no owner, it
			// still plays.
			if (this.IsLoadAnimationEnabled)
			{
				var advancedTabControl = this.GetOwnerTabControl();
				if ((advancedTabControl is null) || advancedTabControl.IsAnimationEnabled)
					this.PlayLoadAnimation();

				// Cleared after the first load whatever happened above, so a later reload of the
				// same item does not fade in again.
				this.IsLoadAnimationEnabled = false;
			}

			this.CaptureFocusTarget();
		}

		private void ProcessTabChromePropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			if ((e.Property == TabItemBorder.BackgroundProperty) || (e.Property == TabItemBorder.BorderBrushProperty))
				this.UpdateEffectiveBrushes();
		}

		internal AdvancedTabControl? GetOwnerTabControl() =>
			ItemsControl.ItemsControlFromItemContainer(this) as AdvancedTabControl;

		private void AttachTabChrome(TabItemBorder? element, bool toAttach)
		{
			if (element == null)
				return;

			if (toAttach)
			{
				// Detaching first keeps at most one subscription on the chrome. SetTabChrome and
				// OnAttachedToVisualTree can both attach the same element, and a second attach
				// without this would make every Background or BorderBrush change run
				// UpdateEffectiveBrushes twice.
				this.AttachTabChrome(element, false);
				element.PropertyChanged += this.ProcessTabChromePropertyChanged;
			}
			else
			{
				element.PropertyChanged -= this.ProcessTabChromePropertyChanged;
			}
		}

		private TabItemBorder? GetTabChrome() =>
			this.tabChrome;

		private void SetTabChrome(TabItemBorder? value)
		{
			if (this.tabChrome == value)
				return;

			// The order matters here. The old chrome is unsubscribed before the field changes, so
			// its later property changes no longer update this item's effective brushes. The new
			// chrome is subscribed next, and the brushes are refreshed last so they reflect the
			// new element, or null when the template has no chrome.
			this.AttachTabChrome(this.tabChrome, false);
			this.tabChrome = value;
			this.AttachTabChrome(value, true);
			this.UpdateEffectiveBrushes();
		}

		internal void UpdateCloseButton()
		{
			// Both conditions are needed: the item must allow closing and the owner must show
			// close buttons. With no owner, the item never has a close button.
			var hasCloseButton =
				this.CanClose &&
				(this.GetOwnerTabControl() is AdvancedTabControl advancedTabControl && advancedTabControl.HasTabCloseButtons);

			this.HasCloseButton = hasCloseButton;
			// Even when present, the close button is visible only while the tab has a highlight,
			// or when embedded buttons are always visible.
			this.IsCloseButtonVisible = hasCloseButton && ((this.HighlightKind != TabHighlightKind.None) || this.AreEmbeddedButtonsAlwaysVisible);
		}

		private void UpdateEffectiveBrushes()
		{
			var tabItemBorder = this.GetTabChrome();
			if (tabItemBorder == null)
			{
				this.EffectiveBackground = null;
				this.EffectiveBorderBrush = null;
			}
			else
			{
				this.EffectiveBackground = tabItemBorder.Background;
				this.EffectiveBorderBrush = tabItemBorder.BorderBrush;
			}

			// The owner re-derives its highlight brush from these effective brushes, so it is told
			// after every change.
			this.GetOwnerTabControl()?.CoerceHighlightBrush();
		}

		internal void UpdateIconVisibility()
		{
			var control = this.GetOwnerTabControl();
			// The icon shows only when an icon is set, there is an owner, and the owner enables
			// tab icons. This runs when Icon changes, and otherwise only when called from outside.
			this.IsIconVisible = (this.Icon != null) && (control is not null) && control.HasTabIcons;
		}

		private void CaptureFocusTarget()
		{
			// Records the focused element only when it is the content itself or inside it.
			// Otherwise the stored target is cleared.
			var focusedElement = FocusHelper.GetFocusedElement(this);
			if ((focusedElement is Visual visual)
				&& (this.Content is Visual content)
				&& ((content == visual) || content.IsVisualAncestorOf(visual)))
			{
				this.SetFocusTarget(focusedElement);
				return;
			}

			this.SetFocusTarget(null);
		}

		private void UpdatePseudoClasses()
		{
			// :active needs the item to be selected and the owner to be active. Without an owner
			// it is always false.
			var flag = this.IsSelected && (this.GetOwnerTabControl()?.IsActive ?? false);
			TabLayoutKind tabLayoutKind = this.LayoutKind;
			this.PseudoClasses.Set(":active", flag);
			this.PseudoClasses.Set(":pinned", tabLayoutKind == TabLayoutKind.Pinned);
			this.PseudoClasses.Set(":preview", tabLayoutKind == TabLayoutKind.Preview);
		}

		private void UpdateToggleLayoutKindButton()
		{
			var layoutKind = this.LayoutKind;
			// A pinned tab always has the toggle button so it can be unpinned. A preview tab has
			// it only when it can be promoted, and a normal tab only when it can be pinned.
			var flag = layoutKind == TabLayoutKind.Pinned
				? true
				: (layoutKind == TabLayoutKind.Preview ? this.CanPromote : this.CanPin);

			var hasToggleLayoutKindButton = flag;
			this.HasToggleLayoutKindButton = hasToggleLayoutKindButton;
			// On a pinned tab the toggle button shows even without highlight. On other tabs it
			// shows only while highlighted, or when embedded buttons are always visible.
			this.IsToggleLayoutKindButtonVisible = hasToggleLayoutKindButton && ((this.HighlightKind != TabHighlightKind.None) || this.AreEmbeddedButtonsAlwaysVisible || (this.LayoutKind == TabLayoutKind.Pinned)) ;
		}

		internal void UpdateHighlightKind()
		{
			// The highlight depends on selection, owner activity and pointer-over. A selected tab
			// in an inactive owner shows InactiveSelected, which has no preview variant, unless
			// pointer-over highlighting is allowed while inactive. A missing owner is treated as
			// active.
			var flag = this.LayoutKind == TabLayoutKind.Preview;
			if (this.IsSelected)
			{
				AdvancedTabControl? advancedTabControl = this.GetOwnerTabControl();
				if (advancedTabControl != null && !advancedTabControl.IsActive)
				{
					if (this.IsPointerOver && this.CanHighlightOnPointerOverWhenInactive)
						this.HighlightKind = flag ? TabHighlightKind.PointerOverPreview : TabHighlightKind.PointerOver;
					else
						this.HighlightKind = TabHighlightKind.InactiveSelected;
				}
				else
					this.HighlightKind = flag ? TabHighlightKind.ActiveSelectedPreview : TabHighlightKind.ActiveSelected;
			}
			else if (this.IsPointerOver)
				this.HighlightKind = flag ? TabHighlightKind.PointerOverPreview : TabHighlightKind.PointerOver;
			else
				this.HighlightKind = flag ? TabHighlightKind.Preview : TabHighlightKind.None;

			// Pseudo classes are refreshed after the highlight so :active, :pinned and :preview
			// match the same state the highlight was computed from.
			this.UpdatePseudoClasses();
		}

		/// <summary>
		/// Activates the tab item.
		/// </summary>
		public void Activate()
		{
			// Without an owner, Activate does nothing. An already selected tab is only scrolled
			// into view, while an unselected one is selected and then given focus.
			if (!(this.GetOwnerTabControl() is AdvancedTabControl advancedTabControl))
				return;

			if (this.IsSelected)
				advancedTabControl.BringTabIntoView(this);
			else
			{
				this.IsSelected = true;
				advancedTabControl.FocusSelectedTab();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether embedded buttons, such as close buttons, are always visible.
		/// </summary>
		/// <value><c>true</c> if embedded buttons are always visible; otherwise, <c>false</c>.</value>
		public bool AreEmbeddedButtonsAlwaysVisible
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the active selected background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the active selected background.</value>
		public IBrush? BackgroundActiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BackgroundActiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BackgroundActiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the inactive selected background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the inactive selected background.</value>
		public IBrush? BackgroundInactiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BackgroundInactiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BackgroundInactiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the pointer-over background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the pointer-over background.</value>
		public IBrush? BackgroundPointerOver
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BackgroundPointerOverProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BackgroundPointerOverProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview background.</value>
		public IBrush? BackgroundPreview
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BackgroundPreviewProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BackgroundPreviewProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview active selected background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview active selected background.</value>
		public IBrush? BackgroundPreviewActiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BackgroundPreviewActiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BackgroundPreviewActiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview pointer-over background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview pointer-over background.</value>
		public IBrush? BackgroundPreviewPointerOver
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BackgroundPreviewPointerOverProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BackgroundPreviewPointerOverProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the active selected border style.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the active selected border style.</value>
		public IBrush? BorderBrushActiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BorderBrushActiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BorderBrushActiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the inactive selected border style.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the inactive selected border style.</value>
		public IBrush? BorderBrushInactiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BorderBrushInactiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BorderBrushInactiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the pointer-over border style.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the pointer-over border style.</value>
		public IBrush? BorderBrushPointerOver
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BorderBrushPointerOverProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BorderBrushPointerOverProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview border brush.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview border brush.</value>
		public IBrush? BorderBrushPreview
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BorderBrushPreviewProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BorderBrushPreviewProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview active selected border brush.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview active selected border brush.</value>
		public IBrush? BorderBrushPreviewActiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BorderBrushPreviewActiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BorderBrushPreviewActiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview pointer-over border brush.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview pointer-over border brush.</value>
		public IBrush? BorderBrushPreviewPointerOver
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.BorderBrushPreviewPointerOverProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.BorderBrushPreviewPointerOverProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tab item can be closed.
		/// </summary>
		/// <value><c>true</c> if the tab item can be closed; otherwise, <c>false</c>.</value>
		public bool CanClose
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.CanCloseProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.CanCloseProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets a value indicating whether highlighting this tab item on pointer over is supported when not active.
		/// </summary>
		/// <value><c>true</c> if highlighting this tab item on pointer over is supported when not active; otherwise, <c>false</c>.</value>
		public bool CanHighlightOnPointerOverWhenInactive
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tab item can be pinned.
		/// </summary>
		/// <value><c>true</c> if the tab item can be pinned; otherwise, <c>false</c>.</value>
		public bool CanPin
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.CanPinProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.CanPinProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tab item can be promoted to a normal state from a preview state.
		/// </summary>
		/// <value><c>true</c> if the tab item can be promoted; otherwise, <c>false</c>.</value>
		public bool CanPromote
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.CanPromoteProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.CanPromoteProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Closes the tab item.
		/// </summary>
		public void Close()
		{
			AdvancedTabControl? advancedTabControl = this.GetOwnerTabControl();
			if (advancedTabControl == null)
				return;

			// The container maps back to its data item, and that item, not the container, is what
			// gets removed. When there is no item, nothing is removed.
			object? ownerItem = advancedTabControl.ItemFromContainer(this);
			if (ownerItem == null)
				return;

			// Without an ItemsSource, the item is removed from Items. With an ItemsSource, it is
			// removed only when the source implements IList. Any other enumerable is left
			// unchanged and the tab stays open.
			IEnumerable? itemsSourceReadOnly = advancedTabControl.ItemsSource;
			if (itemsSourceReadOnly == null)
			{
				if (advancedTabControl.Items.Count <= 0)
					return;

				int itemIndex = advancedTabControl.Items.IndexOf(ownerItem);
				// IndexOf returns -1 when the item is absent, and RemoveAt is skipped so no
				// exception is thrown.
				if (itemIndex != -1)
					advancedTabControl.Items.RemoveAt(itemIndex);
			}
			else if (itemsSourceReadOnly is IList list)
			{
				int sourceIndex = list.IndexOf(ownerItem);
				if (sourceIndex != -1)
					list.RemoveAt(sourceIndex);
			}
		}

		/// <summary>
		/// Gets or sets the template to use for the close button's content.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for the close button's content.</value>
		public IDataTemplate? CloseButtonContentTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.CloseButtonContentTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.CloseButtonContentTemplateProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets a command to close the tab item.
		/// </summary>
		public ICommand CloseCommand =>
			this.closeCommand ?? (this.closeCommand = new QuaneniaSoftware.UI.Avalonia.Input.DelegateCommand<object>(new Action<object>(this.ExecuteCloseCommand)));

		private void ExecuteCloseCommand(object? e)
		{
			var tabControl = this.GetOwnerTabControl();
			if (tabControl is null)
				return;

			// A true result from RaiseTabClosing cancels the close. Close runs only when no
			// handler cancelled it.
			if (!tabControl.RaiseTabClosing(this))
				this.Close();
		}

		/// <summary>
		/// Gets the content to display when a context menu is requested.
		/// </summary>
		/// <value>The <see cref="object"/> to use as a context content.</value>
		public object? ContextContent
		{
			get => 
				this.GetValue<object?>(AdvancedTabItem.ContextContentProperty);
			internal set => 
				this.SetValue<object?>(AdvancedTabItem.ContextContentProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the template to use for the context content.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for context content.</value>
		public IDataTemplate? ContextContentTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.ContextContentTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.ContextContentTemplateProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Moves the tab item.
		/// </summary>
		/// <param name="sourceEventArgs">The <see cref="PointerPressedEventArgs"/> that contains the event data.</param>
		public void DragMove(PointerPressedEventArgs sourceEventArgs)
		{
			if (!(this.GetOwnerTabControl() is AdvancedTabControl visual))
				return;

			// Only a left-button press starts the owner's drag handling. Other buttons leave the
			// tab where it is.
			if (sourceEventArgs.GetCurrentPoint(visual).Properties.IsLeftButtonPressed)
				AdvancedTabControl.HandleTabPointerPressed(this, sourceEventArgs);
		}

		/// <summary>
		/// Gets the effective background.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the effective background.</value>
		public IBrush? EffectiveBackground
		{
			get => 
				this.effectiveBackground;
			set => 
				this.SetAndRaise<IBrush?>(AdvancedTabItem.EffectiveBackgroundProperty, ref this.effectiveBackground, value);
		}

		/// <summary>
		/// Gets the effective border brush.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the effective border brush.</value>
		public IBrush? EffectiveBorderBrush
		{
			get => 
				this.effectiveBorderBrush;
			set => 
				this.SetAndRaise<IBrush?>(AdvancedTabItem.EffectiveBorderBrushProperty, ref this.effectiveBorderBrush, value);
		}

		/// <summary>
		/// Gets or sets the control theme to use for embedded buttons, such as close buttons.
		/// </summary>
		/// <value>The <see cref="ControlTheme"/> to use for embedded butons, such as close buttons.</value>
		public ControlTheme? EmbeddedButtonTheme
		{
			get => 
				this.GetValue<ControlTheme?>(AdvancedTabItem.EmbeddedButtonThemeProperty);
			set => 
				this.SetValue<ControlTheme?>(AdvancedTabItem.EmbeddedButtonThemeProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the extent, in device-independent units, of a subtracted area at the far side of the tab item (when in an active dock position).
		/// </summary>
		/// <value>The extent, in device-independent units, of a subtracted area at the far side of the tab item (when in an active dock position).</value>
		public double FarSlantExtent
		{
			get => 
				this.GetValue<double>(AdvancedTabItem.FarSlantExtentProperty);
			set => 
				this.SetValue<double>(AdvancedTabItem.FarSlantExtentProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the color of the flash when <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.Docking.AdvancedTabItem.FlashMode" /> is set to <see cref="F:QuaneniaSoftware.UI.Avalonia.Controls.Docking.TabFlashMode.Flash" />.
		/// </summary>
		/// <value>The <see cref="Color"/> to use for the flash color.</value>
		public Color FlashColor
		{
			get => 
				this.GetValue<Color>(AdvancedTabItem.FlashColorProperty);
			set => 
				this.SetValue<Color>(AdvancedTabItem.FlashColorProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the flash mode.
		/// </summary>
		/// <value>The <see cref="TabFlashMode"/> to use for the flash mode.</value>
		public TabFlashMode FlashMode
		{
			get => 
				this.GetValue<TabFlashMode>(AdvancedTabItem.FlashModeProperty);
			set => 
				this.SetValue<TabFlashMode>(AdvancedTabItem.FlashModeProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the active selected foreground.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the active selected foreground.</value>
		public IBrush? ForegroundActiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.ForegroundActiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.ForegroundActiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the inactive selected foreground.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the inactive selected foreground.</value>
		public IBrush? ForegroundInactiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.ForegroundInactiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.ForegroundInactiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the pointer-over foreground.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the pointer-over foreground.</value>
		public IBrush? ForegroundPointerOver
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.ForegroundPointerOverProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.ForegroundPointerOverProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview foreground.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview foreground.</value>
		public IBrush? ForegroundPreview
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.ForegroundPreviewProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.ForegroundPreviewProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview active selected foreground.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview active selected foreground.</value>
		public IBrush? ForegroundPreviewActiveSelected
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.ForegroundPreviewActiveSelectedProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.ForegroundPreviewActiveSelectedProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the preview pointer-over foreground.
		/// </summary>
		/// <value>The <see cref="IBrush"/> to use for the preview pointer-over foreground.</value>
		public IBrush? ForegroundPreviewPointerOver
		{
			get => 
				this.GetValue<IBrush?>(AdvancedTabItem.ForegroundPreviewPointerOverProperty);
			set => 
				this.SetValue<IBrush?>(AdvancedTabItem.ForegroundPreviewPointerOverProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets a value indicating whether the tab item has a close button.
		/// </summary>
		/// <value><c>true</c> if the tab item has a close button; otherwise, <c>false</c>.</value>
		public bool HasCloseButton
		{
			get => 
				this.hasCloseButton;
			private set => 
				this.SetAndRaise<bool>(AdvancedTabItem.HasCloseButtonProperty, ref this.hasCloseButton, value);
		}

		/// <summary>
		/// Gets a value indicating whether the tab item has a toggle layout button.
		/// </summary>
		/// <value><c>true</c> if the tab item has a toggle layout button; otherwise, <c>false</c>.</value>
		public bool HasToggleLayoutKindButton
		{
			get => 
				this.hasToggleLayoutKindButton;
			private set => 
				this.SetAndRaise<bool>(AdvancedTabItem.HasToggleLayoutKindButtonProperty, ref this.hasToggleLayoutKindButton, value);
		}

		/// <summary>
		/// Gets the highlight kind.
		/// </summary>
		/// <value>The <see cref="TabHighlightKind"/> that indicates the highlight kind.</value>
		public TabHighlightKind HighlightKind
		{
			get => 
				this.highlightKind;
			private set => 
				this.SetAndRaise<TabHighlightKind>(AdvancedTabItem.HighlightKindProperty, ref this.highlightKind, value);
		}

		/// <summary>
		/// Gets or sets the icon.
		/// </summary>
		/// <value>The icon.</value>
		[DependsOn("IconTemplate")]
		public object? Icon
		{
			get => 
				this.GetValue<object?>(AdvancedTabItem.IconProperty);
			set => 
				this.SetValue<object?>(AdvancedTabItem.IconProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the icon template.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for the icon template.</value>
		public IDataTemplate? IconTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.IconTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.IconTemplateProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets a value indicating whether the close button is visible.
		/// </summary>
		/// <value><c>true</c> if the close button is visible; otherwise, <c>false</c>.</value>
		public bool IsCloseButtonVisible
		{
			get => 
				this.isCloseButtonVisible;
			private set => 
				this.SetAndRaise<bool>(AdvancedTabItem.IsCloseButtonVisibleProperty, ref this.isCloseButtonVisible, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tab item's content is horizontal.
		/// </summary>
		/// <value><c>true</c> if the tab item's content is horizontal; otherwise, <c>false</c>.</value>
		public bool IsContentHorizontal
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.IsContentHorizontalProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.IsContentHorizontalProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets a value indicating whether the icon is visible.
		/// </summary>
		/// <value><c>true</c> if the icon is visible; otherwise, <c>false</c>.</value>
		public bool IsIconVisible
		{
			get => 
				this.isIconVisible;
			private set => 
				this.SetAndRaise<bool>(AdvancedTabItem.IsIconVisibleProperty, ref this.isIconVisible, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the load animation is enabled.
		/// </summary>
		/// <value><c>true</c> if the load animation is enabled; otherwise, <c>false</c>.</value>
		public bool IsLoadAnimationEnabled
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.IsLoadAnimationEnabledProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.IsLoadAnimationEnabledProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tab item is read-only.
		/// </summary>
		/// <value><c>true</c> if the tab item is read-only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get => 
				this.GetValue<bool>(AdvancedTabItem.IsReadOnlyProperty);
			set => 
				this.SetValue<bool>(AdvancedTabItem.IsReadOnlyProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets a value indicating whether the toggle layout button is visible.
		/// </summary>
		/// <value><c>true</c> if the toggle layout button is visible; otherwise, <c>false</c>.</value>
		public bool IsToggleLayoutKindButtonVisible
		{
			get => 
				this.isToggleLayoutKindButtonVisible;
			private set => 
				this.SetAndRaise<bool>(AdvancedTabItem.IsToggleLayoutKindButtonVisibleProperty, ref this.isToggleLayoutKindButtonVisible, value);
		}

		/// <summary>
		/// Gets or sets the layout kind.
		/// </summary>
		/// <value>The <see cref="TabLayoutKind"/> that indicates the layout kind.</value>
		public TabLayoutKind LayoutKind
		{
			get => 
				this.GetValue<TabLayoutKind>(AdvancedTabItem.LayoutKindProperty);
			set => 
				this.SetValue<TabLayoutKind>(AdvancedTabItem.LayoutKindProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the extent, in device-independent units, of the near-slanted side of the tab item.
		/// </summary>
		/// <value>The extent, in device-independent units, of the near-slanted side of the tab item.</value>
		public double NearSlantExtent
		{
			get => 
				this.GetValue<double>(AdvancedTabItem.NearSlantExtentProperty);
			set => 
				this.SetValue<double>(AdvancedTabItem.NearSlantExtentProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Called when <see cref="M:QuaneniaSoftware.UI.Avalonia.Controls.Docking.AdvancedTabItem.ApplyTemplate" /> is called.
		/// </summary>
		/// <param name="e">The <see cref="T:Avalonia.Controls.Primitives.TemplateAppliedEventArgs" /> that contains the event data.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);
			// Find returns null when the template has no PART_TabChrome. The effective brushes
			// then become null.
			this.SetTabChrome(e.NameScope.Find<TabItemBorder>("PART_TabChrome"));
			// These derived states read the owner and the template parts, which are both available
			// once the template is applied, so all of them are recomputed here.
			this.UpdateHighlightKind();
			this.UpdateIconVisibility();
			this.UpdateCloseButton();
			this.UpdateToggleLayoutKindButton();
		}

		/// <inheritdoc />
		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			// Re-subscribes the chrome kept from the last template when the item rejoins the
			// visual tree. AttachTabChrome detaches first, so this never adds a second handler.
			this.AttachTabChrome(this.tabChrome, true);
			base.OnAttachedToVisualTree(e);
		}

		/// <summary>
		/// Returns class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer" /> implementations for the unified automation property system.
		/// </summary>
		/// <returns>The Avalonia.Automation.Peers.AutomationPeer associated with this object.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() =>
			new AdvancedTabItemAutomationPeer(this);

		/// <inheritdoc />
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
		{
			// Drops the chrome subscription while the item is out of the visual tree. The
			// tabChrome field is kept so a later attach can restore it.
			this.AttachTabChrome(this.tabChrome, false);
			base.OnDetachedFromVisualTree(e);
		}


		/// <inheritdoc />
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			// Presses that are not over this item are ignored and left unhandled.
			if (!e.IsPointerOver(this))
				return;

			// Marked handled before any branch, so ancestors don't also act on a press that
			// selects, drags or closes the tab.
			e.Handled = true;
			var advancedTabControl = this.GetOwnerTabControl();
			// A middle click closes the tab only when the item can close and the owner enables
			// middle-click closing. It goes through the same cancellable closing event as the
			// close command, and it returns before selection so a closing tab is never selected.
			if (this.CanClose)
			{
				PointerPointProperties properties = e.GetCurrentPoint(this).Properties;
				if (properties.IsMiddleButtonPressed && (advancedTabControl?.CanTabsCloseOnMiddleClick ?? false))
				{
					// The null-forgiving operator relies on the condition above, which is true
					// only when the owner is non-null.
					if (!advancedTabControl!.RaiseTabClosing(this))
						this.Close();
					return;
				}
			}

			// Selection happens before DragMove, so a tab being dragged is already the selected
			// one.
			if (!this.IsSelected)
				this.IsSelected = true;

			if (advancedTabControl != null)
			{
				// Drag handling and focus need the owner. Without one, the press only selects the
				// item.
				this.DragMove(e);
				advancedTabControl.FocusSelectedTab();
			}

			base.OnPointerPressed(e);
		}

		/// <summary>
		/// Gets or sets the pin button content template.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for pin button content.</value>
		public IDataTemplate? PinButtonContentTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.PinButtonContentTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.PinButtonContentTemplateProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the promote button content template.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for promote button content.</value>
		public IDataTemplate? PromoteButtonContentTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.PromoteButtonContentTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.PromoteButtonContentTemplateProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the read-only context content template.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for read-only context content.</value>
		public IDataTemplate? ReadOnlyContextContentTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.ReadOnlyContextContentTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.ReadOnlyContextContentTemplateProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Gets or sets the tint color.
		/// </summary>
		/// <value>The <see cref="Color"/> to use for the tint color.</value>
		public Color TintColor
		{
			get => 
				this.GetValue<Color>(AdvancedTabItem.TintColorProperty);
			set => 
				this.SetValue<Color>(AdvancedTabItem.TintColorProperty, value, BindingPriority.LocalValue);
		}

		/// <summary>
		/// Toggles the layout kind.
		/// </summary>
		public void ToggleLayoutKind() => 
			this.LayoutKind = this.LayoutKind == TabLayoutKind.Normal ? TabLayoutKind.Pinned : TabLayoutKind.Normal;

		/// <summary>
		/// Gets a command to toggle the layout kind.
		/// </summary>
		public ICommand ToggleLayoutKindCommand =>
			this.toggleLayoutKindCommand ??
			(this.toggleLayoutKindCommand = new QuaneniaSoftware.UI.Avalonia.Input.DelegateCommand<object>(new Action<object>(this.ExecuteToggleLayoutKindCommand)));

		private void ExecuteToggleLayoutKindCommand(object? e) => 
			this.ToggleLayoutKind();

		/// <summary>
		/// Gets or sets the unpin button content template.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> to use for unpin button content.</value>
		public IDataTemplate? UnpinButtonContentTemplate
		{
			get => 
				this.GetValue<IDataTemplate?>(AdvancedTabItem.UnpinButtonContentTemplateProperty);
			set => 
				this.SetValue<IDataTemplate?>(AdvancedTabItem.UnpinButtonContentTemplateProperty, value, BindingPriority.LocalValue);
		}
	}
}
