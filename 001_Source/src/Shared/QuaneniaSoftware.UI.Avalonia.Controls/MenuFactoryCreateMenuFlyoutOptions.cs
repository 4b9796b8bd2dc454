using System.Collections.Generic;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides the options of a menu flyout created by <see cref="MenuFactory.CreateMenuFlyout"/>.
/// </summary>
public class MenuFactoryCreateMenuFlyoutOptions
{
	/// <summary>
	/// Gets or sets the menu items and separators of the menu.
	/// </summary>
	public IEnumerable<Control>? MenuItems { get; set; }

	/// <summary>
	/// Gets or sets the object the menu belongs to.
	/// </summary>
	public object? Owner { get; set; }
}
