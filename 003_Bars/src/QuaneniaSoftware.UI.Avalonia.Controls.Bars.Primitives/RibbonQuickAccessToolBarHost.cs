using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a decorator that hosts the <see cref="RibbonQuickAccessToolBar"/>.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	public class RibbonQuickAccessToolBarHost : Decorator
	{
	}
}
