
#nullable enable

using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A control that allows users to select different items from a bar of segments.
/// </summary>
[TemplatePart("PART_SelectionPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_ItemsPresenter", typeof(ItemsPresenter))]
[TemplatePart("PART_OverflowPresenter", typeof(ScrollableOverflowPresenter))]
[PseudoClasses(":horizontal", ":vertical")]
public class SegmentedBar : SelectingItemsControl, IOrientedElement {
	/// <summary>
	/// Shared by every move of the selection indicator. Each call to AdjustSelectionPresenter
	/// starts a new run on this runner.
	/// </summary>
	private readonly AnimationRunner selectionAnimationRunner = new();

	private ScrollableOverflowPresenter? overflowPresenter;
	private Control? selectionPresenter;

	/// <summary>
	/// Set while a deferred indicator adjustment is queued, so a burst of item size changes
	/// produces only one adjustment.
	/// </summary>
	private bool ignoreNextChildSizeChanged;
	/// <summary>
	/// True only during the flagged assignment in SelectAt. OnSelectionChanged reads it to move the
	/// indicator without animation.
	/// </summary>
	private bool updatingSelectionFromUI;

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
		ThemeProperties.IsAnimationEnabledProperty.AddOwner<SegmentedBar>();

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	/// <remarks>
	/// For <see cref="Orientation"/>, the SegmentedBar will rearrange its items horizontally or vertically based on the value.
	/// A value of <see cref="Orientation.Horizontal"/> will have the items arranged horizontally.
	/// A value of <see cref="Orientation.Vertical"/> will have the items arranged vertically.
	/// </remarks>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<SegmentedBar, Orientation>(
			nameof(SegmentedBar.Orientation),
			defaultValue: Orientation.Horizontal);

	/// <summary>
	/// Identifies the <see cref="ScrollButtonTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> ScrollButtonThemeProperty =
		AvaloniaProperty.Register<SegmentedBar, ControlTheme?>(nameof(SegmentedBar.ScrollButtonTheme));

	/// <summary>
	/// Identifies the <see cref="Spacing"/> property.
	/// </summary>
	public static readonly StyledProperty<double> SpacingProperty =
		AvaloniaProperty.Register<SegmentedBar, double>(
			nameof(SegmentedBar.Spacing),
			defaultValue: 0.0);

	/// <summary>
	/// Identifies the <see cref="SelectionTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> SelectionTemplateProperty =
		AvaloniaProperty.Register<SegmentedBar, IDataTemplate?>(nameof(SegmentedBar.SelectionTemplate));

	/// <summary>
	/// Occurs during static constructor execution.
	/// </summary>
	static SegmentedBar() {
		// The indicator follows SelectedItem, so by default the bar keeps a segment selected
		// instead of allowing none.
		SegmentedBar.SelectionModeProperty.OverrideDefaultValue(typeof(SegmentedBar), SelectionMode.AlwaysSelected);
		// Tab navigation is contained within the bar's segments by default. Arrow keys move the
		// selection in OnKeyDown.
		KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue(typeof(SegmentedBar), KeyboardNavigationMode.Contained);

		// Class handlers are registered once per type here rather than per instance.
		SegmentedBar.OrientationProperty.Changed.AddClassHandler<SegmentedBar>((x, e) => x.OnOrientationChanged_(e));
		SegmentedBar.ItemContainerThemeProperty.Changed.AddClassHandler<SegmentedBar>((x, e) => x.OnItemContainerThemeChanged(e));
	}

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public SegmentedBar() {
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);
		
		// The Orientation changed handler does not fire for the default value, so the
		// pseudo-classes must be set once at construction.
		this.UpdatePseudoClasses();
		this.SelectionChanged += this.OnSelectionChanged;
	}

	/// <summary>
	/// Adjusts the selection presenter by animating the transition from the old selection to the new selection.
	/// </summary>
	/// <param name="isAnimated">A value indicating if the changes should be animated.</param>
	private void AdjustSelectionPresenter(bool isAnimated) {
		// Positions are measured relative to Presenter, so nothing can be placed before the
		// template provides it.
		if (this.Presenter is null)
			return;

		if (this.selectionPresenter is null)
			return;

		// The indicator is hidden rather than left at a stale position when there is no selection.
		if (this.SelectedItem is not { } item) {
			this.selectionPresenter.Opacity = 0;
			return;
		}

		// The container may not be realized yet, so the indicator stays hidden until a later
		// adjustment finds it.
		if (this.ContainerFromItem(item) is not SegmentedBarItem container) {
			this.selectionPresenter.Opacity = 0;
			return;
		}

		// A container that is no longer a logical child of this bar is not used as the indicator
		// target.
		if (!this.IsLogicalAncestorOf(container)) {
			this.selectionPresenter.Opacity = 0;
			return;
		}

		// This is the container's offset in Presenter coordinates. It stays 0,0 if no transform
		// between the two can be computed.
		var x = 0.0;
		var y = 0.0;

		if (container.TransformToVisual(this.Presenter) is { } finalTransform) {
			// Transforming the origin gives the container's top-left corner. For example, the
			// third segment after two 80-wide segments gives x = 160 when Spacing is 0.
			var point = finalTransform.Transform(default);
			x += point.X;
			y += point.Y;
		}

		this.selectionPresenter.Opacity = 1;

		// M31 and M32 are the translation part of the current transform. They are the start
		// values, so the indicator moves from wherever it currently is, or from 0,0 if there is no
		// transform.
		var transform = this.selectionPresenter.RenderTransform;

		// Disable feature on browser to prevent flicker due to transition
		isAnimated &= !OperatingSystem.IsBrowser();

		// The non-animated path uses InstantDuration, so position and size are applied through the
		// same runner either way. For example, moving from x 80 / width 80 to x 160 / width 90
		// animates both values together.
		this.selectionAnimationRunner.RunAsync(this.selectionPresenter,
			new[] {
				new Setter(TranslateTransform.XProperty, transform?.Value.M31 ?? 0),
				new Setter(TranslateTransform.YProperty, transform?.Value.M32 ?? 0),
				new Setter(Layoutable.HeightProperty, this.selectionPresenter.Height),
				new Setter(Layoutable.WidthProperty, this.selectionPresenter.Width),
			},
			new[] {
				new Setter(TranslateTransform.XProperty, x),
				new Setter(TranslateTransform.YProperty, y),
				new Setter(Layoutable.HeightProperty, container.Bounds.Height),
				new Setter(Layoutable.WidthProperty, container.Bounds.Width),
			},
			isAnimated
				? AnimationSettings.Instance.StandardMoveDuration
				: AnimationSettings.Instance.InstantDuration,
			isAnimated
				? AnimationSettings.Instance.StandardMoveEasing
				: default);
	}

	/// <summary>
	/// Called to notify that one or more segmented bar items changed size.
	/// </summary>
	internal void NotifySegmentedBarItemSizeChanged() {
		if (this.ignoreNextChildSizeChanged)
			return;
		
		// The flag is cleared inside the deferred callback. Every size change before that callback
		// runs is therefore absorbed by one adjustment, made after all of them.
		this.ignoreNextChildSizeChanged = true;

		// Defer to avoid issues when there are multiple changes at the same time
		_ = Dispatcher.UIThread.InvokeAsync(() => {
			this.ignoreNextChildSizeChanged = false;
			this.AdjustSelectionPresenter(this.IsAnimationEnabled);
		});
	}

	/// <summary>
	/// Event handler for when <see cref="ItemsControl.ItemContainerTheme"/> changed.
	/// </summary>
	private void OnItemContainerThemeChanged(AvaloniaPropertyChangedEventArgs e) {
		// Defer to avoid issues when there are multiple changes at the same time
		_ = Dispatcher.UIThread.InvokeAsync(() => {
			this.AdjustSelectionPresenter(false);
		});
	}

	/// <summary>
	/// Event handler for when the <see cref="Orientation"/> property changed.
	/// </summary>
	private void OnOrientationChanged_(AvaloniaPropertyChangedEventArgs e) {
		// The pseudo-classes switch at once so styles re-layout the items. The deferred block
		// below runs after that layout.
		this.UpdatePseudoClasses();

		// Defer to avoid issues when there are multiple changes at the same time
		_ = Dispatcher.UIThread.InvokeAsync(() => {
			var selectedItem = this.SelectedItem;
			// An item that is itself a control is its own container, so it is brought into view
			// directly.
			if (selectedItem is Control control)
				control.BringIntoView();
			else if ((selectedItem is not null) && (this.ContainerFromItem(selectedItem) is { } container))
				container.BringIntoView();

			// The new positions come from the new layout, so the indicator snaps there without
			// animation.
			this.AdjustSelectionPresenter(false);
		});
	}

	/// <summary>
	/// Occurs when the scroll offset of the overflow presenter changes.
	/// </summary>
	private void OnOverflowPresenterScrollOffsetChanged(object? sender, RoutedEventArgs e) => this.AdjustSelectionPresenter(false);

	/// <summary>
	/// Occurs when the selection changes.
	/// </summary>
	private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
		=> this.AdjustSelectionPresenter(!this.updatingSelectionFromUI && this.IsAnimationEnabled);

	/// <summary>
	/// Gets or sets the overflow presenter to use.
	/// </summary>
	private ScrollableOverflowPresenter? OverflowPresenter {
		get => this.overflowPresenter;
		set {
			// Assigning the same presenter again must not subscribe a second time.
			if (this.overflowPresenter == value)
				return;

			// The handler is detached from the previous template's presenter, so it no longer
			// moves this bar's indicator.
			if (this.overflowPresenter is not null)
				this.overflowPresenter.ScrollOffsetChanged -= this.OnOverflowPresenterScrollOffsetChanged;

			this.overflowPresenter = value;

			if (this.overflowPresenter is not null)
				this.overflowPresenter.ScrollOffsetChanged += this.OnOverflowPresenterScrollOffsetChanged;
		}
	}

	/// <summary>
	/// In item selection mode, selects the item at a specified index.
	/// </summary>
	/// <param name="index">The index.</param>
	private void SelectAt(int index) {
		// Only a real change within 0..ItemCount-1 goes through the flagged path. The resulting
		// SelectionChanged then moves the indicator without animation.
		if ((this.SelectedIndex != index) && (0 <= index) && (index < this.ItemCount)) {
			// NOTE_AVALONIA: This work-around is to make sure item shows as selected in applicable item containers
			try {
				this.updatingSelectionFromUI = true;
				this.SelectedIndex = index;
			}
			finally {
				this.updatingSelectionFromUI = false;
			}
		}

		// This runs even when the guard above was false, for example for an unchanged index or one
		// outside the item range.
		this.SelectedIndex = index;
	}

	/// <summary>
	/// Gets or sets the selection presenter control to use as the animated selection indicator.
	/// </summary>
	private Control? SelectionPresenter {
		get => this.selectionPresenter;
		set => this.selectionPresenter = value;
	}

	/// <summary>
	/// Updates the pseudo classes for the control.
	/// </summary>
	private void UpdatePseudoClasses() {
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":horizontal", this.Orientation == Orientation.Horizontal);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":vertical", this.Orientation == Orientation.Vertical);
	}

	/// <summary>
	/// Updates the selection in response to a pointer event.
	/// </summary>
	internal bool UpdateSelectionFromPointerEvent(Control source, PointerEventArgs e) {
		// Range and toggle modifiers are passed as false, so Shift or Ctrl never extends the
		// selection. The right-button state is forwarded to the base logic.
		return this.UpdateSelectionFromEventSource(source, true, false, false, e.GetCurrentPoint(source).Properties.IsRightButtonPressed);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> new SegmentedBarItem();

	/// <summary>
	/// Gets or sets a property indicating if animations are enabled.
	/// </summary>
	public bool IsAnimationEnabled {
		get => this.GetValue(SegmentedBar.IsAnimationEnabledProperty);
		set => this.SetValue(SegmentedBar.IsAnimationEnabledProperty, value);
	}

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		=> this.NeedsContainer<SegmentedBarItem>(item, out recycleKey);

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// A custom template may omit either part. Find then yields null and the related behaviour
		// is simply skipped.
		this.SelectionPresenter = e.NameScope.Find<Control>("PART_SelectionPresenter");
		this.OverflowPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_OverflowPresenter");
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new SegmentedBarAutomationPeer(this);

	/// <inheritdoc />
	protected override void OnKeyDown(KeyEventArgs e) {
		var hotkeyConfiguration = Application.Current?.PlatformSettings?.HotkeyConfiguration;
		// With the platform command modifier held (for example Ctrl or Cmd), arrow keys are left
		// to the base class instead of moving the selection.
		var isControlDown = hotkeyConfiguration is null ? false : e.KeyModifiers.HasFlag(hotkeyConfiguration.CommandModifiers);

		if (!isControlDown && (e.Key.ToNavigationDirection() is { } direction) && direction.IsDirectional()) {
			// WrapSelection decides whether moving past the last segment wraps to the first. The
			// |= keeps Handled if something earlier already set it.
			e.Handled |= this.MoveSelection(direction, this.WrapSelection, false);
		}
		else if ((e.Key == Key.Space) || (e.Key == Key.Enter)) {
			// Space or Enter selects the item that is the source of the event
			this.UpdateSelectionFromEventSource(e.Source!, true, false, false);
		}

		// The base handler runs even when the key was handled above.
		base.OnKeyDown(e);
	}

	/// <inheritdoc />
	protected override void OnLoaded(RoutedEventArgs e) {
		base.OnLoaded(e);

		// The first placement after load is not animated.
		this.AdjustSelectionPresenter(false);
	}

	/// <inheritdoc />
	protected override void OnTemplateChanged(AvaloniaPropertyChangedEventArgs e) {
		// The index is captured before the base call, because applying a new template recreates
		// the containers.
		var selectedIndex = this.SelectedIndex;

		base.OnTemplateChanged(e);

		// Deferred so the new template exists. ApplyTemplate forces it to apply before the
		// selection is restored.
		_ = Dispatcher.UIThread.InvokeAsync(() => {
			this.ApplyTemplate();
			// The selection is restored through SelectAt so the indicator jumps rather than
			// animates.
			this.SelectAt(selectedIndex);
		});
	}

	/// <summary>
	/// Gets or sets a value that indicates the orientation of the control.
	/// </summary>
	public Orientation Orientation {
		get => this.GetValue(SegmentedBar.OrientationProperty);
		set => this.SetValue(SegmentedBar.OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the theme to use for the scroll buttons.
	/// </summary>
	public ControlTheme? ScrollButtonTheme {
		get => this.GetValue(SegmentedBar.ScrollButtonThemeProperty);
		set => this.SetValue(SegmentedBar.ScrollButtonThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets the DataTemplate used to display the Selection Indicator.
	/// </summary>
	public IDataTemplate? SelectionTemplate {
		get => this.GetValue(SegmentedBar.SelectionTemplateProperty);
		set => this.SetValue(SegmentedBar.SelectionTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the spacing to add between segments.
	/// </summary>
	public double Spacing {
		get => this.GetValue(SegmentedBar.SpacingProperty);
		set => this.SetValue(SegmentedBar.SpacingProperty, value);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString() => this.GetType().FullName ?? "";
}
