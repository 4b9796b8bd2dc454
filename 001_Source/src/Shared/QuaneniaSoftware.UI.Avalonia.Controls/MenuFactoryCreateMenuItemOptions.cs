using System.Windows.Input;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides the options of a menu item created by <see cref="MenuFactory.CreateMenuItem"/>.
/// </summary>
public class MenuFactoryCreateMenuItemOptions
{
	/// <summary>
	/// Gets or sets whether an underscore in <see cref="Text"/> marks an access key; otherwise it is shown as is. The default is <c>true</c>.
	/// </summary>
	public bool AllowAccessKey { get; set; } = true;

	/// <summary>
	/// Gets or sets the command the menu item executes.
	/// </summary>
	public ICommand? Command { get; set; }

	/// <summary>
	/// Gets or sets the parameter passed to <see cref="Command"/>.
	/// </summary>
	public object? CommandParameter { get; set; }

	/// <summary>
	/// Gets or sets the icon: an image, a control, or content shown with <see cref="IconTemplate"/>.
	/// </summary>
	public object? Icon { get; set; }

	/// <summary>
	/// Gets or sets the template used to show <see cref="Icon"/>.
	/// </summary>
	public IDataTemplate? IconTemplate { get; set; }

	/// <summary>
	/// Gets or sets whether the menu item is checked.
	/// </summary>
	public bool IsChecked { get; set; }

	/// <summary>
	/// Gets or sets the name of the menu item.
	/// </summary>
	public string? Name { get; set; }

	/// <summary>
	/// Gets or sets the object the menu item acts on.
	/// </summary>
	public object? Owner { get; set; }

	/// <summary>
	/// Gets or sets the text of the menu item.
	/// </summary>
	public string? Text { get; set; }
}
