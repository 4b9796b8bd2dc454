using Avalonia.Controls;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Creates the menus, menu items and separators the controls show.
/// </summary>
public class MenuFactory
{
	/// <summary>
	/// Gets the menu factory the controls use.
	/// </summary>
	public static MenuFactory Current { get; } = new MenuFactory();

	/// <summary>
	/// Creates a menu flyout holding menu items.
	/// </summary>
	/// <param name="options">The options.</param>
	/// <returns>The menu flyout.</returns>
	public MenuFlyout CreateMenuFlyout(MenuFactoryCreateMenuFlyoutOptions options)
	{
		var menuFlyout = new MenuFlyout();
		if (options.MenuItems is not null)
		{
			foreach (var menuItem in options.MenuItems)
				menuFlyout.Items.Add(menuItem);
		}

		return menuFlyout;
	}

	/// <summary>
	/// Creates a menu item.
	/// </summary>
	/// <param name="options">The options.</param>
	/// <returns>The menu item.</returns>
	public MenuItem CreateMenuItem(MenuFactoryCreateMenuItemOptions options)
	{
		var menuItem = new MenuItem
		{
			Name = options.Name,
			Header = (options.AllowAccessKey || (options.Text is null)) ? options.Text : options.Text.Replace("_", "__"),
			Command = options.Command,
			CommandParameter = options.CommandParameter,
		};

		if (options.IconTemplate is not null)
			menuItem.Icon = new ContentControl { Content = options.Icon, ContentTemplate = options.IconTemplate };
		else if (options.Icon is IImage image)
			menuItem.Icon = new Image { Source = image };
		else
			menuItem.Icon = options.Icon;

		if (options.IsChecked)
		{
			menuItem.ToggleType = MenuItemToggleType.CheckBox;
			menuItem.IsChecked = true;
		}

		return menuItem;
	}

	/// <summary>
	/// Creates a menu separator.
	/// </summary>
	/// <returns>The separator.</returns>
	public Separator CreateMenuSeparator() => new Separator();
}
