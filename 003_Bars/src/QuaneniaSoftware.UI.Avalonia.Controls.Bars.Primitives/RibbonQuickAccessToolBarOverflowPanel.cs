using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a panel for rendering overflowing <see cref="ItemsControl"/> items in the <see cref="RibbonQuickAccessToolBar"/>.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonQuickAccessToolBarOverflowPanel : OverflowingItemsControlOverflowPanel
	{
		private static RibbonQuickAccessToolBarOverflowPanel SingletonInstance = null;

		/// <summary>
		/// Initializes a new instance of the RibbonQuickAccessToolBarOverflowPanel class.
		/// </summary>
		public RibbonQuickAccessToolBarOverflowPanel()
		{
			// This sets a 2-unit gap between overflow items for every new instance; a value set
			// after construction replaces it.
			ItemSpacing = 2d;
		}
	}
}
