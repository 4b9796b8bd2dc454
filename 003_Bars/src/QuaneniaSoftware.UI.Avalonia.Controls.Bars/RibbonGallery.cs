using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a gallery shown in rows within a <see cref="RibbonGroup"/>, whose more button opens the full menu gallery
/// and which turns into a button as space runs out.
/// </summary>
[TemplatePart("PART_CollapsedButton", typeof(RibbonGalleryCollapsedButton))]
[TemplatePart("PART_ExpandedElement", typeof(Control))]
[TemplatePart("PART_MoreButton", typeof(RibbonGalleryMoreButton))]
[TemplatePart("PART_ScrollDownButton", typeof(RibbonGalleryScrollDownButton))]
[TemplatePart("PART_ScrollUpButton", typeof(RibbonGalleryScrollUpButton))]
[PseudoClasses(":collapsed", ":simplified")]
public class RibbonGallery : BarMenuGalleryHostBase, IVariantSizeItem, ISupportsCoerceKeyTipText
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<RibbonGallery>();

	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty =
		Ribbon.LayoutModeProperty.AddOwner<RibbonGallery>();

	/// <summary>
	/// Identifies the <see cref="MaxColumnCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty =
		AvaloniaProperty.Register<RibbonGallery, int>(nameof(MaxColumnCount), 7, validate: Int32Extensions.IsPositive);

	/// <summary>
	/// Identifies the <see cref="MinColumnCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> MinColumnCountProperty =
		AvaloniaProperty.Register<RibbonGallery, int>(nameof(MinColumnCount), 3, validate: Int32Extensions.IsPositive);

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<RibbonGallery>();

	#endregion

	private readonly DelegateCommand<object?> scrollDownCommand;
	private readonly DelegateCommand<object?> scrollUpCommand;
	/// <summary>
	/// Starts at int.MaxValue so that, until a container assigns a step, GetCurrentColumnCount
	/// clamps it to MaxColumnCount and the gallery shows its widest form.
	/// </summary>
	private int variantStepIndex = int.MaxValue;

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGallery"/> class.
	/// </summary>
	static RibbonGallery()
	{
		VariantSizeProperty.OverrideDefaultValue<RibbonGallery>(VariantSize.Large);
		// While VariantSize is Collapsed, IsVisible coerces to false whatever value is set.
		IsVisibleProperty.OverrideMetadata<RibbonGallery>(new StyledPropertyMetadata<bool>(true, coerce: static (o, value) => (((RibbonGallery)o).VariantSize != VariantSize.Collapsed) && value));

		VariantSizeProperty.Changed.AddClassHandler<RibbonGallery>(static (x, _) =>
		{
			x.UpdatePseudoClasses();
			// The shown button switches between the more button and the collapsed button, so the
			// menu items must follow it.
			x.UpdateMenuHost();
		});
		LayoutModeProperty.Changed.AddClassHandler<RibbonGallery>(static (x, _) => x.UpdatePseudoClasses());

		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonGallery>(static (x, e) => x.OnKeyTipInvoked(e));

		ScreenTipService.ConfigureScreenTipProperties<RibbonGallery>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGallery"/> class.
	/// </summary>
	public RibbonGallery()
	{
		// Both commands stay disabled while there is no gallery panel. Down runs only below
		// MaxFirstRowIndex, and up runs only above row 0.
		this.scrollDownCommand = new DelegateCommand<object?>(_ => this.Scroll(1), _ => this.GalleryPanel is { } panel && (panel.FirstRowIndex < panel.MaxFirstRowIndex));
		this.scrollUpCommand = new DelegateCommand<object?>(_ => this.Scroll(-1), _ => this.GalleryPanel is { } panel && (panel.FirstRowIndex > 0));
		this.CoerceValue(KeyProperty);
		this.UpdatePseudoClasses();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets whether the popup of the more button, or of the collapsed button, is open.
	/// </summary>
	public bool IsPopupOpen
	{
		get => (this.MoreButton?.IsOpen ?? false) || (this.CollapsedButton?.IsOpen ?? false);
		set
		{
			// The setter acts only on the button that the current variant size shows. The getter
			// reports either button, so it can be true while a different button is open.
			var button = (this.VariantSize == VariantSize.Large) ? (BarPopupButtonBase?)this.MoreButton : this.CollapsedButton;
			if (button is null || (button.IsOpen == value))
				return;

			if (value)
				button.Open();
			else
				button.Close();
		}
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
	/// Gets the layout mode of the ribbon that holds the gallery.
	/// </summary>
	public RibbonLayoutMode LayoutMode
	{
		get => this.GetValue(LayoutModeProperty);
		private set => this.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the largest number of columns the gallery shows in the ribbon.
	/// </summary>
	public int MaxColumnCount
	{
		get => this.GetValue(MaxColumnCountProperty);
		set => this.SetValue(MaxColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the smallest number of columns the gallery shows in the ribbon before it turns into a button.
	/// </summary>
	public int MinColumnCount
	{
		get => this.GetValue(MinColumnCountProperty);
		set => this.SetValue(MinColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the variant size: <see cref="VariantSize.Large"/> shows the items in rows, a smaller size shows a button.
	/// </summary>
	public VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set => this.SetValue(VariantSizeProperty, value);
	}

	#endregion

	#region Internal Properties

	/// <summary>
	/// Gets the button shown while the gallery is collapsed.
	/// </summary>
	internal RibbonGalleryCollapsedButton? CollapsedButton { get; private set; }

	/// <summary>
	/// Gets the element that shows the items in rows.
	/// </summary>
	internal Control? ExpandedElement { get; private set; }

	/// <summary>
	/// Gets the button that opens the full menu gallery.
	/// </summary>
	internal RibbonGalleryMoreButton? MoreButton { get; private set; }

	#endregion

	#region Internal Methods

	/// <summary>
	/// Returns the number of columns for the current variant step.
	/// </summary>
	/// <returns>The number of columns.</returns>
	internal int GetCurrentColumnCount()
	{
		var minColumnCount = Math.Min(this.MinColumnCount, this.MaxColumnCount);
		// Negative steps count as 0, and a MinColumnCount above MaxColumnCount is clamped down to
		// it. Example with Min 3 and Max 7: step 0 gives 3 columns, step 2 gives 5, step 10 gives
		// 7.
		return minColumnCount + Math.Min(this.MaxColumnCount - minColumnCount, Math.Max(0, this.variantStepIndex));
	}

	/// <summary>
	/// Updates whether the scroll buttons can run.
	/// </summary>
	internal void UpdateScrollCommands()
	{
		this.scrollDownCommand.RaiseCanExecuteChanged();
		this.scrollUpCommand.RaiseCanExecuteChanged();
	}

	#endregion

	#region Protected Methods

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Bindings on the parts of a previous template are cleared before those parts are
		// replaced.
		BarsHelper.ClearCommonParentElementPropertyBindings(this.CollapsedButton);
		BarsHelper.ClearCommonParentElementPropertyBindings(this.MoreButton);

		this.CollapsedButton = e.NameScope.Find<RibbonGalleryCollapsedButton>("PART_CollapsedButton");
		this.ExpandedElement = e.NameScope.Find<Control>("PART_ExpandedElement");
		this.MoreButton = e.NameScope.Find<RibbonGalleryMoreButton>("PART_MoreButton");

		if (this.CollapsedButton is not null)
			BarsHelper.BindToCommonPropertiesFromParentElement(this.CollapsedButton, this, Ribbon.LayoutModeProperty);
		if (this.MoreButton is not null)
			BarsHelper.BindToCommonPropertiesFromParentElement(this.MoreButton, this, Ribbon.LayoutModeProperty);
		this.UpdateMenuHost();

		if (e.NameScope.Find<Button>("PART_ScrollUpButton") is { } scrollUpButton)
			scrollUpButton.Command = this.scrollUpCommand;
		if (e.NameScope.Find<Button>("PART_ScrollDownButton") is { } scrollDownButton)
			scrollDownButton.Command = this.scrollDownCommand;
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGalleryAutomationPeer(this);

	/// <summary>
	/// Called when a key tip is invoked for the gallery, which opens its popup and moves the key tips into it.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		// Key tips routed up from descendants are ignored.
		if (e.Source != this)
			return;

		this.IsPopupOpen = true;
		var button = (this.VariantSize == VariantSize.Large) ? (BarPopupButtonBase?)this.MoreButton : this.CollapsedButton;
		// The key tip scope moves into the popup only when its child is an InputElement. The event
		// is marked handled either way.
		if (button?.Popup?.Child is InputElement scope)
		{
			e.TargetScope = scope;
			e.PopScopeAction = () => this.IsPopupOpen = false;
		}
		e.Handled = true;
	}

	#endregion

	#region Private Members

	/// <summary>
	/// Gets the panel that shows the items in rows.
	/// </summary>
	private RibbonGalleryPanel? GalleryPanel => this.ItemsPanelRoot as RibbonGalleryPanel;

	/// <summary>
	/// Scrolls the rows by a number of rows.
	/// </summary>
	private void Scroll(int rows)
	{
		this.GalleryPanel?.Scroll(rows);
		// FirstRowIndex has changed, so both buttons recheck whether they can run.
		this.UpdateScrollCommands();
	}

	/// <summary>
	/// Gives the menu items to the button that is shown: the more button, or the collapsed button (a control has one parent).
	/// </summary>
	private void UpdateMenuHost()
	{
		var isExpanded = this.VariantSize == VariantSize.Large;
		var hiddenButton = isExpanded ? (BarPopupButtonBase?)this.CollapsedButton : this.MoreButton;
		var shownButton = isExpanded ? (BarPopupButtonBase?)this.MoreButton : this.CollapsedButton;
		// The hidden button is cleared before the shown one is assigned, so the menu items are
		// released before they are handed to the other button.
		if (hiddenButton is not null)
			hiddenButton.ItemsSource = null;
		if (shownButton is not null)
			shownButton.ItemsSource = this.MenuItemsSource;
	}

	/// <summary>
	/// Updates the pseudo-classes.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		this.PseudoClasses.SetWorkaround(":collapsed", this.VariantSize != VariantSize.Large);
		this.PseudoClasses.SetWorkaround(":simplified", this.LayoutMode == RibbonLayoutMode.Simplified);
	}

	#endregion

	#region IVariantSizeItem

	/// <inheritdoc/>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize)
		=> (variantSize == VariantSize.Large) ? Math.Max(1, this.MaxColumnCount - Math.Min(this.MinColumnCount, this.MaxColumnCount) + 1) : 1;

	/// <inheritdoc/>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize) => true;

	/// <inheritdoc/>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		// The size is unbounded along the container's growth direction, so the desired size is not
		// limited by the space offered along it.
		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.DesiredSize;
	}

	/// <inheritdoc/>
	int IVariantSizeItem.VariantStepIndex
	{
		get => this.variantStepIndex;
		set
		{
			if (this.variantStepIndex == value)
				return;
			this.variantStepIndex = value;
			// The column count depends on the step index, so both the items panel and the gallery
			// must measure again.
			this.ItemsPanelRoot?.InvalidateMeasure();
			this.InvalidateMeasure();
		}
	}

	#endregion
}
