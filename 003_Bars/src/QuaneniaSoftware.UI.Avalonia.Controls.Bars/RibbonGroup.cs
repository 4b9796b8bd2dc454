using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a labeled group of controls in a <see cref="RibbonTabItem"/>, which collapses into a button when space runs out.
/// </summary>
[TemplatePart("PART_CollapsedButton", typeof(RibbonGroupCollapsedButton))]
[TemplatePart("PART_ItemsHost", typeof(Decorator))]
[TemplatePart("PART_PopupItemsHost", typeof(Decorator))]
[PseudoClasses(":collapsed", ":simplified", ":label-hidden", ":has-overflowed-items")]
public class RibbonGroup : ItemsControl, ISubContainerVariantSizeItem
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		AvaloniaProperty.Register<RibbonGroup, string?>(nameof(KeyTipText), validate: KeyTipService.ValidateKeyTipTextPropertyValue);

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="LauncherButton"/> property.
	/// </summary>
	public static readonly StyledProperty<RibbonGroupLauncherButton?> LauncherButtonProperty =
		AvaloniaProperty.Register<RibbonGroup, RibbonGroupLauncherButton?>(nameof(LauncherButton));

	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty =
		Ribbon.LayoutModeProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="OverflowsToSelf"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> OverflowsToSelfProperty =
		AvaloniaProperty.Register<RibbonGroup, bool>(nameof(OverflowsToSelf));

	/// <summary>
	/// Identifies the <see cref="SeparatorBrush"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> SeparatorBrushProperty =
		AvaloniaProperty.Register<RibbonGroup, IBrush?>(nameof(SeparatorBrush));

	/// <summary>
	/// Identifies the <see cref="SmallIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> SmallIconProperty =
		BarControlService.SmallIconProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<RibbonGroup>();

	#endregion

	private RibbonGroupCollapsedButton? collapsedButton;
	private bool hasOverflowedItems;
	private Decorator? itemsHost;
	private Decorator? popupItemsHost;

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGroup"/> class.
	/// </summary>
	static RibbonGroup()
	{
		VariantSizeProperty.OverrideDefaultValue<RibbonGroup>(VariantSize.Large);
		BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonGroup>(true);

		// The group shows its label: a screen tip that only repeats it is not shown
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<RibbonGroup>(true);

		VariantSizeProperty.Changed.AddClassHandler<RibbonGroup>(static (x, _) => x.UpdateCollapsedState());
		LayoutModeProperty.Changed.AddClassHandler<RibbonGroup>(static (x, _) => x.UpdatePseudoClasses());
		Ribbon.GroupLabelModeProperty.Changed.AddClassHandler<RibbonGroup>(static (x, _) => x.UpdatePseudoClasses());
		LauncherButtonProperty.Changed.AddClassHandler<RibbonGroup>(static (x, e) => x.OnLauncherButtonChanged(e));
		OverflowsToSelfProperty.Changed.AddClassHandler<RibbonGroup>(static (x, _) => x.InvalidateTabVariantSizing());

		AffectsRender<RibbonGroup>(SeparatorBrushProperty);

		KeyTipService.KeyTipOpeningEvent.AddClassHandler<RibbonGroup>(static (x, e) => x.OnKeyTipOpening(e));

		ScreenTipService.ConfigureScreenTipProperties<RibbonGroup>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGroup"/> class.
	/// </summary>
	public RibbonGroup()
	{
		this.Items.CollectionChanged += (_, _) => this.InvalidateTabVariantSizing();
		this.UpdatePseudoClasses();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets whether the popup of the collapsed group is open.
	/// </summary>
	public bool IsPopupOpen
	{
		get => this.collapsedButton?.IsPopupOpen ?? false;
		set
		{
			if (this.collapsedButton is not null)
				this.collapsedButton.IsPopupOpen = value;
		}
	}

	/// <summary>
	/// Gets or sets the locator that identifies the group.
	/// </summary>
	public string? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text of the group's collapsed button.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label shown below the group's items.
	/// </summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the dialog launcher button shown beside the label.
	/// </summary>
	public RibbonGroupLauncherButton? LauncherButton
	{
		get => this.GetValue(LauncherButtonProperty);
		set => this.SetValue(LauncherButtonProperty, value);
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
	/// Gets the orientation in which the items of the group stack: vertically in the classic layout, horizontally in the simplified one.
	/// </summary>
	public Orientation LayoutOrientation => (this.LayoutMode == RibbonLayoutMode.Simplified) ? Orientation.Horizontal : Orientation.Vertical;

	/// <summary>
	/// Gets or sets whether, in the simplified layout, the items that do not fit go to the group's own overflow button
	/// rather than to the tab's.
	/// </summary>
	public bool OverflowsToSelf
	{
		get => this.GetValue(OverflowsToSelfProperty);
		set => this.SetValue(OverflowsToSelfProperty, value);
	}

	/// <summary>
	/// Gets or sets the brush of the separators drawn between control groups.
	/// </summary>
	public IBrush? SeparatorBrush
	{
		get => this.GetValue(SeparatorBrushProperty);
		set => this.SetValue(SeparatorBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the small icon, shown by the collapsed group and in the Quick Access Toolbar.
	/// </summary>
	public object? SmallIcon
	{
		get => this.GetValue(SmallIconProperty);
		set => this.SetValue(SmallIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the variant size of the group: <see cref="VariantSize.Collapsed"/> shows the collapsed button.
	/// </summary>
	public VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set => this.SetValue(VariantSizeProperty, value);
	}

	#endregion

	#region Internal Methods

	/// <summary>
	/// Returns the variant size items of the group, in order: the items themselves, the wrapped plain controls, and the
	/// control groups (as one item in the classic layout, as their items in the simplified layout).
	/// </summary>
	/// <returns>The variant size items.</returns>
	internal IEnumerable<IVariantSizeItem> GetContainedVariantSizeItems()
	{
		for (var index = 0; index < this.Items.Count; index++)
		{
			if ((this.ContainerFromIndex(index) ?? this.Items[index]) is not Control control)
				continue;

			if (control is RibbonControlGroup controlGroup)
			{
				if (this.LayoutMode == RibbonLayoutMode.Classic)
				{
					yield return new ControlGroupVariantSizeItem(controlGroup);
					continue;
				}

				for (var childIndex = 0; childIndex < controlGroup.Items.Count; childIndex++)
				{
					if ((controlGroup.ContainerFromIndex(childIndex) ?? controlGroup.Items[childIndex]) is Control child)
					{
						if (GetVariantSizeItem(child) is { } childItem)
							yield return childItem;
					}
				}
			}
			else if (GetVariantSizeItem(control) is { } item)
				yield return item;
		}
	}

	/// <summary>
	/// Returns the variant size item for a control: the control itself, a wrapper, or <c>null</c>.
	/// </summary>
	internal static IVariantSizeItem? GetVariantSizeItem(Control control)
	{
		if (control is IVariantSizeItem item)
			return item;
		return ControlWrapperVariantSizeItem.IsSupported(control) ? new ControlWrapperVariantSizeItem(control) : null;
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
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		if (this.collapsedButton is not null)
			BarsHelper.ClearCommonParentElementPropertyBindings(this.collapsedButton);

		this.collapsedButton = e.NameScope.Find<RibbonGroupCollapsedButton>("PART_CollapsedButton");
		this.itemsHost = e.NameScope.Find<Decorator>("PART_ItemsHost");
		this.popupItemsHost = e.NameScope.Find<Decorator>("PART_PopupItemsHost");

		if (this.collapsedButton is not null)
			BarsHelper.BindToCommonPropertiesFromParentElement(this.collapsedButton, this, Ribbon.LayoutModeProperty);
		if (e.NameScope.Find<Control>("PART_OverflowButton") is { } overflowButton)
			BarsHelper.BindToCommonPropertiesFromParentElement(overflowButton, this, Ribbon.LayoutModeProperty);

		this.UpdateItemsPresenterHost();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupAutomationPeer(this);

	/// <summary>
	/// Called when the key tip of the group is opening: the group's key tip shows on its collapsed button only.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
		if (e.Source == this)
		{
			e.IsVisible = false;
			e.Handled = true;
		}
	}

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

		if ((this.ItemsPanelRoot is not IRenderingControl renderingControl) || (this.VariantSize == VariantSize.Collapsed))
			return;

		if (this.ItemsPanelRoot.TransformToVisual(this) is { } matrix)
		{
			using (context.PushTransform(matrix))
				renderingControl.Render(context);
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Returns the smallest variant size other than <see cref="VariantSize.Collapsed"/> that an item supports.
	/// </summary>
	private static VariantSize GetMinVariantSize(IVariantSizeItemContainer container, IVariantSizeItem item)
	{
		foreach (var variantSize in new[] { VariantSize.Small, VariantSize.Medium, VariantSize.Large })
		{
			if (item.IsVariantSizeSupported(container, variantSize))
				return variantSize;
		}
		return VariantSize.Small;
	}

	/// <summary>
	/// Asks the tab that holds the group to compute its size variants again.
	/// </summary>
	private void InvalidateTabVariantSizing()
	{
		if (ItemsControl.ItemsControlFromItemContainer(this) is RibbonTabItem tabItem)
			tabItem.InvalidateVariantSizing();
	}

	/// <summary>
	/// Binds the common properties into a new launcher button.
	/// </summary>
	private void OnLauncherButtonChanged(AvaloniaPropertyChangedEventArgs e)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(e.OldValue as AvaloniaObject);
		if (e.NewValue is AvaloniaObject launcherButton)
			BarsHelper.BindToCommonPropertiesFromParentElement(launcherButton, this);
	}

	/// <summary>
	/// Updates the pseudo-classes, the items host and the size of the contained items when the group collapses or expands.
	/// </summary>
	private void UpdateCollapsedState()
	{
		if (this.VariantSize != VariantSize.Collapsed)
			this.IsPopupOpen = false;

		this.UpdatePseudoClasses();
		this.UpdateItemsPresenterHost();
	}

	/// <summary>
	/// Moves the items presenter into the collapsed button's popup while the group is collapsed, and back otherwise.
	/// </summary>
	private void UpdateItemsPresenterHost()
	{
		var target = (this.VariantSize == VariantSize.Collapsed) ? this.popupItemsHost : this.itemsHost;
		var presenter = this.Presenter;
		if ((target is null) || (presenter is null) || (target.Child == presenter))
			return;

		if (presenter.GetVisualParent() is Decorator oldHost)
			oldHost.Child = null;
		target.Child = presenter;
	}

	/// <summary>
	/// Updates the pseudo-classes.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		this.PseudoClasses.SetWorkaround(":collapsed", this.VariantSize == VariantSize.Collapsed);
		this.PseudoClasses.SetWorkaround(":simplified", this.LayoutMode == RibbonLayoutMode.Simplified);

		// The label shows in the classic layout unless the ribbon's group label mode says otherwise
		var labelMode = Ribbon.GetGroupLabelMode(this);
		this.PseudoClasses.SetWorkaround(":label-hidden", (labelMode == RibbonGroupLabelMode.Hidden)
			|| ((labelMode == RibbonGroupLabelMode.Default) && (this.LayoutMode == RibbonLayoutMode.Simplified)));
		this.PseudoClasses.SetWorkaround(":has-overflowed-items", this.hasOverflowedItems);
	}

	#endregion

	#region ISubContainerVariantSizeItem

	/// <inheritdoc/>
	bool ISubContainerVariantSizeItem.HasOverflowedItems
	{
		get => this.hasOverflowedItems;
		set
		{
			this.hasOverflowedItems = value;
			this.UpdatePseudoClasses();
		}
	}

	/// <inheritdoc/>
	bool ISubContainerVariantSizeItem.IsSubContainer => true;

	/// <inheritdoc/>
	bool ISubContainerVariantSizeItem.OverflowsToSelf => this.OverflowsToSelf;

	/// <inheritdoc/>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <inheritdoc/>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize)
		=> (variantSize == VariantSize.Large) || ((variantSize == VariantSize.Collapsed) && (this.LayoutMode == RibbonLayoutMode.Classic));

	/// <inheritdoc/>
	/// <remarks>
	/// The container adds up the sizes of the group and of its items, so the group returns its own width less the widths
	/// of its items.
	/// </remarks>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		// An item that changed size invalidates its own template only, so the group's template is measured again
		this.InvalidateMeasureForAllVisualsInSameTemplate();
		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));

		var extent = container.GetSizeExtent(this.DesiredSize);
		foreach (var item in this.GetContainedVariantSizeItems())
			extent -= container.GetSizeExtent(item.MeasureDesiredSize(container, availableSize));

		return container.CreateSize(extent, container.GetSizeAscent(this.DesiredSize));
	}

	/// <inheritdoc/>
	VariantSize IVariantSizeItem.VariantSize
	{
		get => this.VariantSize;
		set
		{
			this.VariantSize = value;

			// The container sets the items before the group: the popup of a collapsed group shows the items in their largest
			// size, and in the classic layout the items of an expanded group stay shown until the whole group collapses
			var container = ItemsControl.ItemsControlFromItemContainer(this) as IVariantSizeItemContainer;
			if (container is null)
				return;

			foreach (var item in this.GetContainedVariantSizeItems())
			{
				if (value == VariantSize.Collapsed)
					item.VariantSize = VariantSizeItemContainerHelper.GetMaxVariantSize(container, item);
				else if ((item.VariantSize == VariantSize.Collapsed) && (this.LayoutMode == RibbonLayoutMode.Classic))
					item.VariantSize = GetMinVariantSize(container, item);
			}
		}
	}

	/// <inheritdoc/>
	int IVariantSizeItem.VariantStepIndex
	{
		get => 0;
		set { }
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Presents a <see cref="RibbonControlGroup"/> as one variant size item in the classic layout.
	/// </summary>
	private sealed class ControlGroupVariantSizeItem : IVariantSizeItem
	{
		private readonly RibbonControlGroup controlGroup;

		public ControlGroupVariantSizeItem(RibbonControlGroup controlGroup) => this.controlGroup = controlGroup;

		public string? Key => BarControlService.GetKey(this.controlGroup);

		public VariantSize VariantSize
		{
			get => this.controlGroup.VariantSize;
			set => this.controlGroup.VariantSize = value;
		}

		public int VariantStepIndex
		{
			get => 0;
			set { }
		}

		public int GetVariantStepCount(VariantSize variantSize) => 1;

		public bool IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize)
			=> this.controlGroup.IsVariantSizeSupported(container, variantSize);

		public Size MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
		{
			this.controlGroup.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
			return this.controlGroup.DesiredSize;
		}
	}

	#endregion
}
