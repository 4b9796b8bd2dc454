using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a group of controls arranged in two or three rows in the classic layout, and in one row in the simplified layout.
/// </summary>
public class RibbonMultiRowControlGroup : ItemsControl, IVariantSizeItem
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<RibbonMultiRowControlGroup>();

	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty =
		Ribbon.LayoutModeProperty.AddOwner<RibbonMultiRowControlGroup>();

	/// <summary>
	/// Identifies the <see cref="SeparatorBrush"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> SeparatorBrushProperty =
		AvaloniaProperty.Register<RibbonMultiRowControlGroup, IBrush?>(nameof(SeparatorBrush));

	/// <summary>
	/// Identifies the <see cref="ThreeRowItemSortOrder"/> property.
	/// </summary>
	public static readonly StyledProperty<IEnumerable<int>?> ThreeRowItemSortOrderProperty =
		AvaloniaProperty.Register<RibbonMultiRowControlGroup, IEnumerable<int>?>(nameof(ThreeRowItemSortOrder));

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<RibbonMultiRowControlGroup>();

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="RibbonMultiRowControlGroup"/> class.
	/// </summary>
	static RibbonMultiRowControlGroup()
	{
		VariantSizeProperty.OverrideDefaultValue<RibbonMultiRowControlGroup>(VariantSize.Large);

		VariantSizeProperty.Changed.AddClassHandler<RibbonMultiRowControlGroup>(static (x, _) => x.ItemsPanelRoot?.InvalidateMeasure());
		LayoutModeProperty.Changed.AddClassHandler<RibbonMultiRowControlGroup>(static (x, _) => x.ItemsPanelRoot?.InvalidateMeasure());
		ThreeRowItemSortOrderProperty.Changed.AddClassHandler<RibbonMultiRowControlGroup>(static (x, _) => x.ItemsPanelRoot?.InvalidateMeasure());

		AffectsRender<RibbonMultiRowControlGroup>(SeparatorBrushProperty);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonMultiRowControlGroup"/> class.
	/// </summary>
	public RibbonMultiRowControlGroup()
	{
		this.CoerceValue(KeyProperty);
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets the locator that identifies the group.
	/// </summary>
	public string? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets the layout mode of the ribbon that holds the group.
	/// </summary>
	public RibbonLayoutMode LayoutMode
	{
		get => this.GetValue(LayoutModeProperty);
		private set => this.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the brush of the separators drawn between rows.
	/// </summary>
	public IBrush? SeparatorBrush
	{
		get => this.GetValue(SeparatorBrushProperty);
		set => this.SetValue(SeparatorBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the order of the items (by index) in the three-row arrangement.
	/// </summary>
	public IEnumerable<int>? ThreeRowItemSortOrder
	{
		get => this.GetValue(ThreeRowItemSortOrderProperty);
		set => this.SetValue(ThreeRowItemSortOrderProperty, value);
	}

	/// <summary>
	/// Gets or sets the variant size: <see cref="VariantSize.Large"/> arranges the items in two rows, a smaller size in three.
	/// </summary>
	public VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set => this.SetValue(VariantSizeProperty, value);
	}

	#endregion

	#region Internal Properties

	/// <summary>
	/// Gets how the items panel arranges the items: in one row in the simplified layout, otherwise in two or three rows.
	/// </summary>
	internal RibbonGroupPanelLayoutMode PanelLayoutMode
	{
		get
		{
			if (this.LayoutMode == RibbonLayoutMode.Simplified)
				return RibbonGroupPanelLayoutMode.Stacking;
			return (this.VariantSize == VariantSize.Large) ? RibbonGroupPanelLayoutMode.TwoRow : RibbonGroupPanelLayoutMode.ThreeRow;
		}
	}

	#endregion

	#region Protected Methods

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty);
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		return ((templateSelector != null) ? BarsHelper.CreateItemsControlContainer(templateSelector, this, item) : null)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonMultiRowControlGroupAutomationPeer(this);

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		BarsHelper.ValidateContainerForDefaultContext(container);
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Draws the separators of the items panel.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	public override void Render(DrawingContext context)
	{
		base.Render(context);

		if ((this.ItemsPanelRoot is IRenderingControl renderingControl) && (this.ItemsPanelRoot.TransformToVisual(this) is { } matrix))
		{
			using (context.PushTransform(matrix))
				renderingControl.Render(context);
		}
	}

	#endregion

	#region IVariantSizeItem

	/// <inheritdoc/>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <inheritdoc/>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize)
	{
		if ((container is AvaloniaObject containerObject) && (Ribbon.GetLayoutMode(containerObject) == RibbonLayoutMode.Simplified))
			return variantSize == VariantSize.Small;
		return (variantSize >= VariantSize.Medium) || (variantSize == VariantSize.Collapsed);
	}

	/// <inheritdoc/>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.DesiredSize;
	}

	/// <inheritdoc/>
	int IVariantSizeItem.VariantStepIndex
	{
		get => 0;
		set { }
	}

	#endregion
}
