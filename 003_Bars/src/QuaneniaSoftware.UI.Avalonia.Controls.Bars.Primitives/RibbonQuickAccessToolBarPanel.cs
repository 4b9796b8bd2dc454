using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a panel for rendering overflowing <see cref="ItemsControl"/> items in the <see cref="RibbonQuickAccessToolBar"/>.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	public class RibbonQuickAccessToolBarPanel : OverflowingItemsControlPanel
	{
	}
}
