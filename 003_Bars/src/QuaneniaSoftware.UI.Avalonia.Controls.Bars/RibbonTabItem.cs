using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a tab of a <see cref="Ribbon"/>, which holds <see cref="RibbonGroup"/> controls.
/// </summary>
[TemplatePart("PART_OverflowButton", typeof(RibbonTabItemOverflowButton))]
[TemplatePart("PART_OverflowPresenter", typeof(ScrollableOverflowPresenter))]
[PseudoClasses(":selected")]
public class RibbonTabItem : ItemsControl, IVariantSizeItemContainer
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="ContextualTabGroup"/> property.
	/// </summary>
	public static readonly StyledProperty<RibbonContextualTabGroup?> ContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabItem, RibbonContextualTabGroup?>(nameof(ContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="ContextualTabGroupKey"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> ContextualTabGroupKeyProperty =
		AvaloniaProperty.Register<RibbonTabItem, string?>(nameof(ContextualTabGroupKey));

	/// <summary>
	/// Identifies the <see cref="HeaderToolTip"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderToolTipProperty =
		AvaloniaProperty.Register<RibbonTabItem, object?>(nameof(HeaderToolTip));

	/// <summary>
	/// Identifies the <see cref="IsFirstTabInContextualTabGroup"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsFirstTabInContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsFirstTabInContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="IsLastTabInContextualTabGroup"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsLastTabInContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsLastTabInContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="IsOverflowButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowButtonVisibleProperty =
		AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsOverflowButtonVisible));

	/// <summary>
	/// Identifies the <see cref="IsSelected"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty =
		SelectingItemsControl.IsSelectedProperty.AddOwner<RibbonTabItem>();

	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<RibbonTabItem>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		AvaloniaProperty.Register<RibbonTabItem, string?>(nameof(KeyTipText), validate: KeyTipService.ValidateKeyTipTextPropertyValue);

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<RibbonTabItem>();

	#endregion

	private readonly VariantSizeItemContainerHelper variantSizeHelper;
	private VariantCollection? variants;

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="RibbonTabItem"/> class.
	/// </summary>
	static RibbonTabItem()
	{
		IsSelectedProperty.Changed.AddClassHandler<RibbonTabItem>(static (x, _) => x.PseudoClasses.SetWorkaround(":selected", x.IsSelected));
		Ribbon.LayoutModeProperty.Changed.AddClassHandler<RibbonTabItem>(static (x, _) => x.InvalidateVariantSizing());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabItem"/> class.
	/// </summary>
	public RibbonTabItem()
	{
		this.variantSizeHelper = new VariantSizeItemContainerHelper(this);
		this.Items.CollectionChanged += (_, _) => this.InvalidateVariantSizing();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets the contextual tab group whose <see cref="RibbonContextualTabGroup.Key"/> matches <see cref="ContextualTabGroupKey"/>, if any.
	/// </summary>
	public RibbonContextualTabGroup? ContextualTabGroup
	{
		get => this.GetValue(ContextualTabGroupProperty);
		internal set => this.SetValue(ContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets or sets the key of the <see cref="RibbonContextualTabGroup"/> the tab belongs to.
	/// </summary>
	public string? ContextualTabGroupKey
	{
		get => this.GetValue(ContextualTabGroupKeyProperty);
		set => this.SetValue(ContextualTabGroupKeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip shown over the tab's header.
	/// </summary>
	public object? HeaderToolTip
	{
		get => this.GetValue(HeaderToolTipProperty);
		set => this.SetValue(HeaderToolTipProperty, value);
	}

	/// <summary>
	/// Gets whether the tab is the first one of its contextual tab group.
	/// </summary>
	public bool IsFirstTabInContextualTabGroup
	{
		get => this.GetValue(IsFirstTabInContextualTabGroupProperty);
		internal set => this.SetValue(IsFirstTabInContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets whether the tab is the last one of its contextual tab group.
	/// </summary>
	public bool IsLastTabInContextualTabGroup
	{
		get => this.GetValue(IsLastTabInContextualTabGroupProperty);
		internal set => this.SetValue(IsLastTabInContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets whether the overflow button, which holds the items that do not fit, is visible.
	/// </summary>
	public bool IsOverflowButtonVisible
	{
		get => this.GetValue(IsOverflowButtonVisibleProperty);
		private set => this.SetValue(IsOverflowButtonVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the tab is selected.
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
	/// Gets or sets the key tip text of the tab's header.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label shown in the tab's header.
	/// </summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets the custom variants that set the order in which the items of the tab change size as space runs out.
	/// </summary>
	public VariantCollection Variants
	{
		get
		{
			if (this.variants is null)
			{
				this.variants = new VariantCollection();
				this.variants.CollectionChanged += (_, _) => this.InvalidateVariantSizing();
			}
			return this.variants;
		}
	}

	#endregion

	#region Internal Properties

	/// <summary>
	/// Gets the overflow button of the template.
	/// </summary>
	internal Control? OverflowButton { get; private set; }

	/// <summary>
	/// Gets the presenter of the template that scrolls the groups that do not fit.
	/// </summary>
	internal ScrollableOverflowPresenter? OverflowPresenter { get; private set; }

	#endregion

	#region IVariantSizeItemContainer

	/// <inheritdoc/>
	Orientation IOrientedElement.Orientation => Orientation.Horizontal;

	/// <inheritdoc/>
	bool IVariantSizeItemContainer.HasOverflowedItems
	{
		get => this.IsOverflowButtonVisible;
		set => this.IsOverflowButtonVisible = value;
	}

	/// <inheritdoc/>
	IEnumerable<IVariantSizeItem> IVariantSizeItemContainer.Items
	{
		get
		{
			for (var index = 0; index < this.Items.Count; index++)
			{
				if ((this.ContainerFromIndex(index) ?? this.Items[index]) is not Control control)
					continue;

				if (control is RibbonGroup group)
				{
					yield return group;
					foreach (var item in group.GetContainedVariantSizeItems())
						yield return item;
				}
				else if (RibbonGroup.GetVariantSizeItem(control) is { } item)
					yield return item;
			}
		}
	}

	/// <inheritdoc/>
	IEnumerable<IVariant>? IVariantSizeItemContainer.Variants => this.variants;

	/// <inheritdoc/>
	Size IVariantSizeItemContainer.ApplyVariantSizing(Size availableSize) => this.variantSizeHelper.ApplyVariantSizing(availableSize);

	#endregion

	#region Protected Methods

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty, Ribbon.GroupLabelModeProperty);
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		return ((templateSelector != null) ? BarsHelper.CreateItemsControlContainer(templateSelector, this, item) : null) ?? new RibbonGroup();
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		if (this.OverflowButton is not null)
			BarsHelper.ClearCommonParentElementPropertyBindings(this.OverflowButton);

		this.OverflowButton = e.NameScope.Find<Control>("PART_OverflowButton");
		this.OverflowPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_OverflowPresenter");

		if (this.OverflowButton is not null)
			BarsHelper.BindToCommonPropertiesFromParentElement(this.OverflowButton, this, Ribbon.LayoutModeProperty);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabItemAutomationPeer(this);

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		BarsHelper.ValidateContainerForDefaultContext(container);
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty, Ribbon.GroupLabelModeProperty);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	#endregion

	#region Internal Methods

	/// <summary>
	/// Discards the computed size variants, so that they are computed again at the next measure.
	/// </summary>
	internal void InvalidateVariantSizing()
	{
		this.variantSizeHelper.InvalidateCache();
		this.ItemsPanelRoot?.InvalidateMeasure();
	}

	#endregion
}
