using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the header of a <see cref="RibbonTabItem"/>, shown in the tab row of a <see cref="Ribbon"/>.
/// </summary>
[ToolboxItem(false)]
[TemplatePart("PART_SelectionElement", typeof(Control))]
[PseudoClasses(":selected", ":contextual", ":first-in-group", ":last-in-group", ":truncated")]
public class RibbonTabHeader : ContentControl, ISupportsCoerceKeyTipText
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="ContextualTabGroup"/> property.
	/// </summary>
	public static readonly StyledProperty<RibbonContextualTabGroup?> ContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabHeader, RibbonContextualTabGroup?>(nameof(ContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="IsFirstTabInContextualTabGroup"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsFirstTabInContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsFirstTabInContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="IsLastTabInContextualTabGroup"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsLastTabInContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsLastTabInContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="IsSelected"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty =
		SelectingItemsControl.IsSelectedProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the <see cref="MaxPaddingExtent"/> property.
	/// </summary>
	public static readonly StyledProperty<double> MaxPaddingExtentProperty =
		AvaloniaProperty.Register<RibbonTabHeader, double>(nameof(MaxPaddingExtent), 12.0);

	/// <summary>
	/// Identifies the <see cref="MinPaddingExtent"/> property.
	/// </summary>
	public static readonly StyledProperty<double> MinPaddingExtentProperty =
		AvaloniaProperty.Register<RibbonTabHeader, double>(nameof(MinPaddingExtent), 4.0);

	/// <summary>
	/// Identifies the <see cref="SeparatorOpacity"/> property.
	/// </summary>
	public static readonly StyledProperty<double> SeparatorOpacityProperty =
		AvaloniaProperty.Register<RibbonTabHeader, double>(nameof(SeparatorOpacity));

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="RibbonTabHeader"/> class.
	/// </summary>
	static RibbonTabHeader()
	{
		FocusableProperty.OverrideDefaultValue<RibbonTabHeader>(true);
		// The header shows its label: a screen tip that only repeats it is not shown
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<RibbonTabHeader>(true);

		IsSelectedProperty.Changed.AddClassHandler<RibbonTabHeader>(static (x, _) => x.OnIsSelectedChanged());
		ContextualTabGroupProperty.Changed.AddClassHandler<RibbonTabHeader>(static (x, _) => x.PseudoClasses.SetWorkaround(":contextual", x.ContextualTabGroup is not null));
		IsFirstTabInContextualTabGroupProperty.Changed.AddClassHandler<RibbonTabHeader>(static (x, _) => x.PseudoClasses.SetWorkaround(":first-in-group", x.IsFirstTabInContextualTabGroup));
		IsLastTabInContextualTabGroupProperty.Changed.AddClassHandler<RibbonTabHeader>(static (x, _) => x.PseudoClasses.SetWorkaround(":last-in-group", x.IsLastTabInContextualTabGroup));

		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonTabHeader>(static (x, e) => x.OnKeyTipInvoked(e));

		ScreenTipService.ConfigureScreenTipProperties<RibbonTabHeader>();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets the contextual tab group of the tab.
	/// </summary>
	public RibbonContextualTabGroup? ContextualTabGroup
	{
		get => this.GetValue(ContextualTabGroupProperty);
		set => this.SetValue(ContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the tab is the first one of its contextual tab group.
	/// </summary>
	public bool IsFirstTabInContextualTabGroup
	{
		get => this.GetValue(IsFirstTabInContextualTabGroupProperty);
		set => this.SetValue(IsFirstTabInContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the tab is the last one of its contextual tab group.
	/// </summary>
	public bool IsLastTabInContextualTabGroup
	{
		get => this.GetValue(IsLastTabInContextualTabGroupProperty);
		set => this.SetValue(IsLastTabInContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the tab is selected; setting it to <c>true</c> selects the tab.
	/// </summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>
	/// Gets or sets the locator that identifies the tab.
	/// </summary>
	public string? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label.
	/// </summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the left and right padding the header gets when space is plentiful.
	/// </summary>
	public double MaxPaddingExtent
	{
		get => this.GetValue(MaxPaddingExtentProperty);
		set => this.SetValue(MaxPaddingExtentProperty, value);
	}

	/// <summary>
	/// Gets or sets the left and right padding the header keeps when space is short.
	/// </summary>
	public double MinPaddingExtent
	{
		get => this.GetValue(MinPaddingExtentProperty);
		set => this.SetValue(MinPaddingExtentProperty, value);
	}

	/// <summary>
	/// Gets the opacity of the separator shown between headers once they shrink.
	/// </summary>
	public double SeparatorOpacity
	{
		get => this.GetValue(SeparatorOpacityProperty);
		internal set => this.SetValue(SeparatorOpacityProperty, value);
	}

	#endregion

	#region Internal Properties

	/// <summary>
	/// Sets whether the label is cut short because the header has less than its preferred width.
	/// </summary>
	internal bool IsContentTruncated
	{
		set => this.PseudoClasses.SetWorkaround(":truncated", value);
	}

	/// <summary>
	/// Gets the element of the template that marks the selected tab.
	/// </summary>
	internal Control? SelectionElement { get; private set; }

	#endregion

	#region Internal Methods

	/// <summary>
	/// Measures the header with the specified left and right padding.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <param name="paddingExtent">The left and right padding.</param>
	/// <returns>The desired size.</returns>
	internal Size MeasureWithHorizontalPadding(Size availableSize, double paddingExtent)
	{
		var padding = this.Padding;
		this.SetCurrentValue(PaddingProperty, new Thickness(paddingExtent, padding.Top, paddingExtent, padding.Bottom));
		this.Measure(availableSize);
		return this.DesiredSize;
	}

	#endregion

	#region Protected Methods

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		this.SelectionElement = e.NameScope.Find<Control>("PART_SelectionElement");
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabHeaderAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		base.OnGotFocus(e);
		this.Ribbon?.NotifyTabHeaderFocused(this);
	}

	/// <summary>
	/// Called when a key tip is invoked for the header, which selects the tab and moves the key tips into it.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source != this)
			return;

		// A minimized ribbon shows the tab in its popup, which closes again when the key tips go back
		var ribbon = this.Ribbon;
		if ((ribbon is null) || !ribbon.IsMinimizedPopupOpen || !this.IsSelected)
			ribbon?.NotifyTabHeaderSelected(this, 0);
		if (this.DataContext is RibbonTabItem tabItem)
		{
			e.TargetScope = tabItem;
			if (ribbon?.IsMinimizedPopupOpen == true)
				e.PopScopeAction = () => ribbon.CloseMinimizedPopup(true);
		}
		e.Handled = true;
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// The caption of a contextual tab group spans the headers of its tabs
		if ((change.Property == BoundsProperty) && (this.ContextualTabGroup is not null))
			this.Ribbon?.RequestUpdateContextualTabGroups();
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		if (e.Handled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		this.Ribbon?.NotifyTabHeaderSelected(this, e.ClickCount);
		e.Handled = true;
	}

	#endregion

	#region Private Members

	/// <summary>
	/// Gets the <see cref="Ribbon"/> that owns the header.
	/// </summary>
	private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	/// <summary>
	/// Updates the pseudo-class, and selects the tab when the header is selected on its own (e.g. by automation).
	/// </summary>
	private void OnIsSelectedChanged()
	{
		this.PseudoClasses.SetWorkaround(":selected", this.IsSelected);
		if (this.IsSelected && (this.DataContext is RibbonTabItem { IsSelected: false }))
			this.Ribbon?.NotifyTabHeaderSelected(this);
	}

	#endregion
}
