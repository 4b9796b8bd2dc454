using Avalonia;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides data for events raised before a menu opens, letting handlers supply or change the menu.
/// </summary>
public class MenuEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Gets or sets the menu (a <c>MenuFlyout</c> or <c>ContextMenu</c>) to show, or <c>null</c> to show none.
	/// </summary>
	public AvaloniaObject? Menu { get; set; }
}
