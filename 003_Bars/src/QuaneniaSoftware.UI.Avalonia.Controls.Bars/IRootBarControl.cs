using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the root control of a bar hierarchy (a ribbon or a tool bar), which owns its menus.
/// </summary>
public interface IRootBarControl
{
	/// <summary>
	/// Notifies that the submenu of a menu item is opening.
	/// </summary>
	/// <param name="menuItem">The menu item.</param>
	/// <returns><c>true</c> if the menu may open; otherwise, <c>false</c>.</returns>
	bool NotifyMenuOpening(BarMenuItem menuItem);

	/// <summary>
	/// Notifies that the menu of a popup button is opening.
	/// </summary>
	/// <param name="popupButton">The popup button.</param>
	/// <returns><c>true</c> if the menu may open; otherwise, <c>false</c>.</returns>
	bool NotifyMenuOpening(BarPopupButtonBase popupButton);

	/// <summary>
	/// Opens the context menu for an element.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns><c>true</c> if a context menu was opened; otherwise, <c>false</c>.</returns>
	bool OpenContextMenuForElement(Control element);
}
