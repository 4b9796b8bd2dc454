using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the small tool bar shown right of the tab headers of a <see cref="Ribbon"/>, for its
/// <see cref="Ribbon.TabRowToolBarContent"/>.
/// </summary>
public class RibbonTabRowToolBar : ItemsControl
{
	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(container);
		container.ClearValue(Ribbon.LayoutModeProperty);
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
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		BarsHelper.ValidateContainerForToolBarContext(container);
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

		// Items of the tab row are tool bar items, in their small variant
		Ribbon.SetLayoutMode(container, RibbonLayoutMode.Simplified);

		base.PrepareContainerForItemOverride(container, item, index);
	}
}
