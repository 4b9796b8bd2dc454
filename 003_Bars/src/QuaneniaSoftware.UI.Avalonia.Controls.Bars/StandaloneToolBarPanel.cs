using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Defines a panel for overflowing items for <see cref="StandaloneToolBar"/> and <see cref="StandaloneToolBarTray"/> controls.
/// </summary>
public class StandaloneToolBarPanel : OverflowingItemsControlPanel {
	/// <summary>
	/// Applies the variant size to the specified child element.
	/// </summary>
	/// <param name="childElement">The child element view in which to apply the variant size.</param>
	protected override void ApplyVariantSize(Control? childElement) {
		// Ensure the element supports variant size, otherwise done
		if (this.ItemsControl is IVariantSizeItemContainer container &&
			childElement is IVariantSizeItem item) {
			// Overflowed items never show as Large. They use Medium when supported and otherwise
			// Small, even if the item does not report Small as supported.
			if (item.IsVariantSizeSupported(container, VariantSize.Medium))
				// Set at medium size when supported
				item.VariantSize = VariantSize.Medium;
			else
				// Set at small size when not supported
				item.VariantSize = VariantSize.Small;
		}
	}
}
